/*
 * When play is set, puts obj's image at its stored local position and rotation, then starts its
 * BasicAnim with the stored movement and smooth time. play is then cleared, so each request runs
 * once.
 */
using UnityEngine;

public class SetupAnim : MonoBehaviour
{
	public Tutorial.WorldObject obj;
	public bool play;

	void Update()
	{
		if(play)
		{
			obj.img.transform.localPosition = obj.position;
			obj.img.transform.localEulerAngles = obj.rotation;
			
			obj.img.GetComponent<BasicAnim>().Play(obj.movementAnim, obj.smoothTimeAnim);
			play = false;
		}
	}
}
