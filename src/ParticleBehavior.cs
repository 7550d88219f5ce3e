/*
 * Animates one pooled billboard particle. LaunchAnim activates it at a point, picks a random
 * destination near that point and stores its scale range and spin. Update then scales it, spins it
 * about its local z axis and moves it toward the destination. When its lifetime ends or it
 * arrives, it deactivates itself and clears OnUse.
 */
using UnityEngine;

public class ParticleBehavior : MonoBehaviour
{
	public bool						OnUse;

	private float					time;
	private float					duration;
	private Vector3					initialPos;
	private Vector3					dest;
	private float					angularSpeed;

	private Vector3					initialScale;
	private Vector3					finalScale;

	/// <summary>
	/// Launchs the animation.
	/// </summary>
	/// <param name="pos">Position.</param>
	/// <param name="lifeTime">Life time.</param>
	/// <param name="rotation">Rotation.</param>
	/// <param name="scaleMin">Scale minimum.</param>
	/// <param name="scaleMax">Scale max.</param>
	public void					LaunchAnim(Vector3 pos, float lifeTime, float rotation, float scaleMin, float scaleMax)
	{
		gameObject.SetActive(true);

		OnUse = true;
		time = 0.0f;
		duration = lifeTime;
		transform.position = pos;
		initialPos = pos;
		dest = new Vector3(Random.Range(initialPos.x - 3.1f, initialPos.x + 3.0f), Random.Range(initialPos.y, initialPos.y + 3.0f), Random.Range(initialPos.z - 3.1f, initialPos.z + 3.0f));
		// z starts at 0 until the first Update writes a scale whose z is 1.
		transform.localScale = new Vector3(scaleMin, scaleMin, 0f);
		angularSpeed = rotation;
		transform.LookAt(Camera.main.transform.position, -Vector3.up);
		initialScale = new Vector3(scaleMin, scaleMin, 1f);
		finalScale = new Vector3(scaleMax, scaleMax, 1f);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	protected virtual void		Update()
	{
		if(time < duration && Vector3.Distance(transform.position, dest) > 0.01f)
		{
			// In the first half of the lifetime the scale grows from min to max; with duration 2
			// and time 0.5, t is 0.5, so the scale is halfway.
			if(time <= duration * 0.5f)
			{
				transform.localScale = Vector3.Lerp(initialScale, finalScale, time / (duration * 0.5f));
			}
			else
			{
				transform.localScale = Vector3.Lerp(finalScale, initialScale, time / (duration));
			}
			transform.Rotate(0f, 0f, angularSpeed * Time.deltaTime);
			// t is raw elapsed seconds and Slerp clamps it, so the particle reaches dest one
			// second after launch, which then ends it through the distance check.
			transform.position = Vector3.Slerp(initialPos, dest, time);
			time += Time.deltaTime;
		}
		else
		{
			OnUse = false;
			gameObject.SetActive(false);
			time = 0.0f;
		}
	}
}
