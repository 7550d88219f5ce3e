/*
 * Moves the object along its own x axis at speed units per second and wraps it from below -10 back
 * to 30.
 */
using UnityEngine;

public class scrolling : MonoBehaviour {

	public float speed;

	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		transform.Translate (new Vector3 (speed* Time.deltaTime, 0,0));
		if (transform.localPosition.x < -10)
			transform.localPosition = new Vector3 (30, transform.localPosition.y,transform.localPosition.z);
		
		
	}
}
