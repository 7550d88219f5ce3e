/*
 * While follow is set, moves smoothly toward a named child of the Player-tagged object found at
 * Start, and shrinks its x and y scale each physics step until x is no more than 0.7.
 */
using UnityEngine;

public class RunnerHeart : MonoBehaviour {

	public bool follow;
	public Transform target;
	public string nameTarget;
	Vector3 speedref = Vector3.zero;
	
	void Start() {
		target = GameObject.FindGameObjectWithTag("Player").transform.FindChild (nameTarget);
	}

	void FixedUpdate() {
		if (follow) {
			transform.position = Vector3.SmoothDamp (transform.position, target.position,ref speedref, 5f * Time.smoothDeltaTime);
			
			if(transform.localScale.x > .7f)
				transform.localScale = new Vector3(transform.localScale.x -Time.smoothDeltaTime,
				                                   transform.localScale.y -Time.smoothDeltaTime, 
				                                   1);
		}
	}
}
