/*
 * Scales the object in FixedUpdate with SmoothDamp, from its current scale toward a fixed base of
 * (0.75, 0.75, 1) plus the offset on x and y. With Loop, each leg of smoothTime restarts: without
 * Reverse the object snaps back to the base, and with Reverse the target alternates between the
 * grown scale and the base.
 */
using UnityEngine;

public class GrowSmooth : BasicAnim
{
	public bool Loop;
	public bool Reverse;
	protected Vector3 currentVelocity = Vector3.zero;
	float scaleOffset;
	float t;
	protected Vector3 dest;
	protected float smoothTime;
	protected Vector3 originalScale;
	protected bool originalWay;
	
	public override void Play(float s, float time)
	{
		// Example: Play(0.25, 0.5) targets a scale of (1, 1, 1) with a smooth time of 0.5 s.
		originalScale = new Vector3(0.75f, 0.75f, 1f);
		scaleOffset = s;
		smoothTime = time;
		dest = originalScale;
		dest.x += scaleOffset;
		dest.y += scaleOffset;
		base.Play();
	}

	public void Reset()
	{
		transform.localScale = originalScale;
		gameObject.SetActive(false);
	}
	
	void FixedUpdate()
	{
		if(!play)
		{
			return;
		}
		
		ChangeScale();
		
		// t advances until smoothTime; only with Loop does it then restart the leg.
		if(t < smoothTime)
		{
			t += Time.fixedDeltaTime;
		}
		
		else if(Loop)
		{
			t = 0;
			if(Reverse)
			{
				originalWay = !originalWay;
				if(originalWay)
				{
					dest = originalScale;
					dest.x += scaleOffset;
					dest.y += scaleOffset;
				}
				
				else
					dest = originalScale;
			}
			
			else
				transform.localScale = originalScale;
			
			// Clearing the velocity keeps the previous leg's speed from carrying into the new
			// target.
			currentVelocity = Vector3.zero;
		}
	}
	
	void OnEnable()
	{
		originalWay = true;
		Debug.Log(transform.localScale);
	}
	

	protected virtual void ChangeScale()
	{
		transform.localScale = Vector3.SmoothDamp(transform.localScale, dest, ref currentVelocity, smoothTime);
	}
}
