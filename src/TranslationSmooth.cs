/*
 * Moves the object with SmoothDamp from its local position at Play toward that position plus
 * translation. Each leg lasts smoothTime. Reverse takes precedence: the target alternates between
 * the two points. With Loop alone the object snaps back to the start, and otherwise play stops.
 * Stop returns the object to the start.
 */
using UnityEngine;

public class TranslationSmooth : BasicAnim
{
	public bool Loop;
	public bool Reverse;
	public Vector3 translation;
    public float t;
    public bool autoPlay;
	bool originalWay;
	protected float smoothTime;
	protected Vector3 dest;
	protected Vector3 originalPosition;
	protected Vector3 currentVelocity = Vector3.zero;
	
    void OnEnable()
    {
        originalWay = true;
    }

    protected virtual void Update()
    {
        // autoPlay sets play again every frame, so reaching the end of a leg never halts the
        // motion.
        if (autoPlay)
        {
            play = true;
        }

        if (!play)
        {
            return;
        }

        ChangePosition();

        if (t < smoothTime)
        {
            t += Time.deltaTime;
        }

        else
        {
            t = 0;

            if (Reverse)
            {
                originalWay = !originalWay;

                if (originalWay)
                {
                    dest = originalPosition + translation;
                }

                else
                    dest = originalPosition;
            }
            else if (Loop)
                transform.localPosition = originalPosition;

            else
            {
                play = false;
            }

            currentVelocity = Vector3.zero;
        }
    }

	public override void Stop()
	{
		// Stop snaps back to the position recorded at the last Play.
		transform.localPosition = originalPosition;
		base.Stop();
	}
	
	public override void Play(Vector3 t, float time)
	{
		originalPosition = transform.localPosition;
		translation = t;
		smoothTime = time;
		dest = originalPosition + translation;
		base.Play();
	}
	
	protected virtual void ChangePosition()
	{
		// Damping with half of smoothTime brings the object close to dest well before the leg
		// timer ends; for example, a 1 s leg is damped with 0.5 s.
		transform.localPosition = Vector3.SmoothDamp(transform.localPosition, dest, ref currentVelocity, smoothTime * 0.5f);
	}
}
