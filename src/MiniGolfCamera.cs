/*
 * Adapts the base camera for mini golf. While OnFocus is set, LateUpdate follows a target;
 * otherwise it falls back to the base lerp and speeds up short moves. FocusTo stores the squared X
 * distance to the target, and ChangeXZOnFollow adds its square root to the destination, which is
 * always a non-negative offset. InterruptFocus and Reset clear the focus and lerp state.
 */
using UnityEngine;

public class MiniGolfCamera : CameraBehaviour 
{
	public Vector3 LastCamPos = new Vector3();

	protected override void LateUpdate()
	{
		if (transform.position != LastCamPos)
		{
			LastCamPos = transform.position;
		}

		if (OnFocus)
			FollowTarget(Time.deltaTime, false);
		else
		{
			// trick to accelerate for small displacements
			if (LerpTranslation)
			{
				// Uses CoeffSpeed while the camera is more than 0.1 past the destination in Z, or
				// else PinchSpeed while it is more than 0.1 past it in Y. In any other case, Speed
				// keeps its previous value.
				if (transform.position.z - lerpDestination.z > 0.1f)
				{
					Speed = CoeffSpeed;
				}
				else
					if (transform.position.y - lerpDestination.y > 0.1f)
					{
						Speed = PinchSpeed; 
					}
			}
			base.LateUpdate();
		}
	}
	protected override void ChangeXZOnFollow(ref Vector3 dest)
	{
		if (!followOnX)
			dest.x = transform.position.x;
		else
			dest.x += Mathf.Sqrt(initialDistanceOnXFocus); //Distance x to follow
	}
	protected override void OnEnable()
	{
		LerpTranslation = false; // On lerp pas forcement au debut de la partie minigolf donc ne pas enclenche une acceleration
		base.OnEnable();
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		ResetLerp();
	}

	public bool OnFocus
	{
		get;
		set;
	}

	public void InterruptFocus()
	{
		OnFocus = false;
		initialDistanceOnXFocus = -1f;
		ResetLerp();
	}
	protected override void FocusTo(GameObject go)
	{
		refHandler.HandlerActivate = false;
		ignoreBorder = true;
	
		initialDistanceOnXFocus = (go.transform.position.x - transform.position.x) * (go.transform.position.x - transform.position.x);
		OnFocus = true;
		lerpTarget = go;
		LerpTranslation = true;
	}
	protected override void MoveTo(Vector3 Destination)
	{
		lerpDestination = Destination;
		LerpTranslation = true;
	}

	public void Reset()
	{
		transform.position = CameraLimitMax;
		OnFocus = false;
		ResetLerp();
	}

	public override void ResetLerp()
	{
		lerpTarget = null;
		base.ResetLerp();
	}
}
