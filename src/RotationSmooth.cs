/*
 * Turns the object's local Euler angles in FixedUpdate with SmoothDamp, from their value at Play
 * toward that start plus the given angles. With Loop and Reverse, each leg of smoothTime swaps the
 * target between the start and the turned angles. With Loop alone, the leg timer restarts and the
 * target stays the same.
 */
using UnityEngine;

public class RotationSmooth : BasicAnim
{
	public bool Loop;
	public bool Reverse;
	Vector3 currentVelocity = Vector3.zero;
	Vector3 eulerAngles;
	Vector3 originalEulerAngles;
	Vector3 dest;
	float smoothTime;
	float t;
	bool originalWay;
	
	public override void Play(Vector3 eA, float time)
	{
		// The start is read at every Play, so calling Play again mid-turn measures from the
		// current angles.
		originalEulerAngles = transform.localEulerAngles;
		smoothTime = time;
		eulerAngles = eA;
		dest = originalEulerAngles + eulerAngles;
		base.Play();
	}
	
	void FixedUpdate()
	{
		if(!play)
		{
			return;
		}
		
		transform.localEulerAngles =  Vector3.SmoothDamp(transform.localEulerAngles, dest, ref currentVelocity, smoothTime);
		
		if(t <= smoothTime)
		{
			t += Time.fixedDeltaTime;
		}
		
		else if(Loop)
		{
			t = 0;
			if(Reverse)
			{
				originalWay = !originalWay;
				currentVelocity = new Vector3(0, 0, 0);
				if(originalWay)
				{
					dest = originalEulerAngles + eulerAngles;
				}
				
				else
					dest = originalEulerAngles;
			}
		}
	}
	
	void OnEnable()
	{
		originalWay = true;
	}
}
