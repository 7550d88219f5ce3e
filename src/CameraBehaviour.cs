/*
 * Moves a camera by direct translation, by focusing, and by a lerp toward lerpDestination that
 * LateUpdate drives each frame. That destination is kept inside the CameraLimitMin/CameraLimitMax
 * box unless ignoreBorder is set. When the lerp arrives within DeltaToStopMove, ResetLerp turns
 * refHandler's input back on and clears the move flags. Panning is allowed only at or below
 * yBlockPan. CheckVisibility casts a ray from the main camera to an object, fades the first
 * blocking ChangeAlphaObject above that object, and a coroutine restores the blocker once the ray
 * is clear.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CameraBehaviour : MonoBehaviour
{
	/// <summary>
	/// Speed scales both MoveTo's translation and the per-frame lerp factor.
	/// </summary>
	[HideInInspector] public float Speed = 10;
	[HideInInspector] public float ratio;
	public float PinchSpeed;
	public float CoeffSpeed = 1;
	public float FactorDiffDistanceClamping = 4;
	public float FactorHoldMovement = 10;
	public int RefreshCheckVisibility = 10;
	public float DeltaToStopMove = 0.1f;
	public Vector3 CameraLimitMin;
	public Vector3 CameraLimitMax;
	public Vector3 lerpDestination;
	protected GameObject lerpTarget;
	public Handler refHandler;
	protected float initialDistanceOnXFocus = -1;
	
	public float BaseCoeffSpeed
	{
		get;
		set;
	}

	public bool LerpTranslation
	{
		get;
		set;
	}

	public bool followOnX
	{
		get;
		set;
	}

	public bool CanPan
	{
		get;
		set;
	}

	public bool ignoreBorder
	{
		get;
		set;
	}

	public float yBlockPan
	{
		get;
		set;
	}

	public bool OnMove
	{
		get;
		set;
	}

	public void Move(Vector3 destination)
	{
		MoveTo(destination);
	}
	
	public void Focus(GameObject go, float yZoom)
	{
		FocusTo(go, yZoom);
	}
	
	public void Focus(GameObject go)
	{
		FocusTo(go);
	}
	
	public void Focus(Vector3 go)
	{
		FocusTo(go);
	}
	
	/// <summary>
	/// Returns true only when it had to change lerpDestination, which also starts a lerp. Example:
	/// with x limits 0..10 and a destination at x 12, a camera at x 9.95 gets a destination of x
	/// 9.9 and the method returns true. A camera at x 5 leaves the destination unchanged and the
	/// method returns false.
	/// </summary>
	public virtual bool CheckCamPos()
	{
		bool isExceeding = false;

		Vector3 desti = lerpDestination;
		
		// A destination anywhere inside the box, limits included, needs no correction.
		if(desti.x >= CameraLimitMin.x && desti.x <= CameraLimitMax.x && 
		   desti.y >= CameraLimitMin.y && desti.y <= CameraLimitMax.y && 
		   desti.z >= CameraLimitMin.z && desti.z <= CameraLimitMax.z)
		{
			return isExceeding;
		}
		
		// Each axis test uses the camera's current position, not the destination, with a 0.1
		// margin inside the limits.
		if(transform.position.x < CameraLimitMin.x + 0.1f)
		{
			desti.x = CameraLimitMin.x + 0.1f;
		}
		
		else if(transform.position.x > CameraLimitMax.x  - 0.1f)
		{
			desti.x = CameraLimitMax.x - 0.1f;
		}
		
		if(transform.position.y < CameraLimitMin.y + 0.1f)
		{
			desti.y = CameraLimitMin.y + 0.1f;
		}
		
		else if(transform.position.y > CameraLimitMax.y  - 0.1f)
		{
			desti.y = CameraLimitMax.y - 0.1f;
		}
		
		if(transform.position.z < CameraLimitMin.z + 0.1f)
		{
			desti.z = CameraLimitMin.z + 0.1f;
		}
		
		else if(transform.position.z > CameraLimitMax.z  - 0.1f)
		{
			desti.z = CameraLimitMax.z - 0.1f;
		}
		
		if(desti != lerpDestination)
		{
			lerpDestination = desti;
			LerpTranslation = true;
			isExceeding = true;
		}

		return isExceeding;
	}

	/// <summary>
	/// Returns at once when ignoreBorder is set. Otherwise each axis of nxtPos is pulled to 0.1
	/// inside the limits.
	/// </summary>
	public virtual void CheckCamPos(Vector3 nxtPos)
	{
		if(ignoreBorder)
			return;

		if(nxtPos.x < CameraLimitMin.x + 0.1f)
		{
			nxtPos.x = CameraLimitMin.x + 0.1f;
		}
		
		else if(nxtPos.x > CameraLimitMax.x  - 0.1f)
		{
			nxtPos.x = CameraLimitMax.x - 0.1f;
		}
		
		if(nxtPos.y < CameraLimitMin.y + 0.1f)
		{
			nxtPos.y = CameraLimitMin.y + 0.1f;
		}
		
		else if(nxtPos.y > CameraLimitMax.y  - 0.1f)
		{
			nxtPos.y = CameraLimitMax.y - 0.1f;
		}
		
		if(nxtPos.z < CameraLimitMin.z + 0.1f)
		{
			nxtPos.z = CameraLimitMin.z + 0.1f;
		}
		
		else if(nxtPos.z > CameraLimitMax.z  - 0.1f)
		{
			nxtPos.z = CameraLimitMax.z - 0.1f;
		}
	}

	public void Rotate(Vector3 axis, float angle)
	{
		RotateTo(axis, angle);
	}
	
	/// <summary>
	/// Called by LateUpdate when the lerp arrives. It re-enables the input handler and clears the
	/// lerp, border-override and moving flags.
	/// </summary>
	public virtual void ResetLerp()
	{
		refHandler.HandlerActivate = true;
		LerpTranslation = false;
		ignoreBorder = false;
		OnMove = false;
	}
	
	// Vérifie si le RayCast partant de la caméra et allant au centre de l'objet entre en collision avec des objet bloquant, 
	// le cas echeant ces objets change leur alpha
	public void CheckVisibility(GameObject go)
	{
		CheckVisibilityTo(go);
	}

	/// <summary>
	/// Returns at most one hit: the first collider on the ray from the main camera toward the
	/// centre of go's renderer bounds. The list is empty when nothing is hit. go must have a
	/// Renderer.
	/// </summary>
	private List<RaycastHit> LaunchRayCast(GameObject go)
	{
		List<RaycastHit> listRayHit = new List<RaycastHit>();
		
		Vector3 dest;

		Bounds b;
		b = go.GetComponent<Renderer>().bounds; dest = b.center;
		
		RaycastHit obst;
		
		obst = RayCast(Camera.main.transform.position, dest);
		// A miss comes back as default(RaycastHit), and comparing with the default filters it out.
		if(!obst.Equals(default(RaycastHit)))
		{
			listRayHit.Add(obst);
		}

		return listRayHit;
	}
	
	private RaycastHit RayCast(Vector3 ori, Vector3 dest)
	{
		RaycastHit obj;
		
		if(Physics.Raycast(ori, dest - ori, out obj))
		{
			return obj;
		}
		
		return default(RaycastHit);
	}

	/// <summary>
	/// Any move other than exactly Vector3.up or Vector3.down loses its y part. For example, (1,
	/// 0.5, 0) becomes (1, 0, 0), which is scaled by Speed and deltaTime and applied in local axes.
	/// </summary>
	protected virtual void MoveTo(Vector3 Destination)
	{
		if(Destination != Vector3.up && Destination != Vector3.down)
			Destination.y = 0;
		
		transform.Translate(Destination * Speed * Time.deltaTime);
	}

	protected virtual void OnEnable()
	{
		// Saves the inspector CoeffSpeed so OnDisable can put it back after any change made while
		// enabled.
		BaseCoeffSpeed = CoeffSpeed;
		ignoreBorder = false;
	}
	
	protected virtual void OnDisable()
	{
		CoeffSpeed = BaseCoeffSpeed;
	}

	void Update()
	{
		// ratio is the squared ratio of the full height range to the camera's height above the
		// minimum. For example, y limits of 5..25 and a camera at y 15 give 20²/10² = 4. At y
		// equal to CameraLimitMin.y the divisor is 0, and float division gives infinity, or NaN
		// when the range is also 0.
		ratio = ((CameraLimitMax.y - CameraLimitMin.y) * (CameraLimitMax.y - CameraLimitMin.y)) / ((transform.position.y - CameraLimitMin.y) * (transform.position.y - CameraLimitMin.y));
	}
	
	protected virtual void LateUpdate()
	{	
		//Borne la camera
		if(!ignoreBorder)
			if(CheckCamPos())
			{
			}
		
		//Bouge vers la focusCamera
		if(LerpTranslation)
		{
			//Tant que la focusCamera n'est pas arrivé a destination
			if(Vector3.Distance(transform.position, lerpDestination) >= DeltaToStopMove)
			{
				// A lerp factor of deltaTime*Speed covers a fixed share of the remaining distance
				// each frame, about 0.17 at 60 fps with Speed 10. The motion therefore slows on
				// approach and ends within DeltaToStopMove.
				Vector3 nxt = Vector3.Lerp(transform.position, lerpDestination, Time.deltaTime * Speed);
				CheckCamPos(nxt);
				transform.position = nxt;
				OnMove = true;
			}
			
			else
			{
				ResetLerp();
			}
		}

		// yBlockPan defaults to 0, so until it is set any camera height above 0 blocks panning.
		if(transform.position.y > yBlockPan)
		{
			CanPan = false;
		}

		else
			CanPan = true;
	}

	/// <summary>
	/// Follows lerpTarget on x and z at the camera's current height, after the ChangeXZOnFollow
	/// hook adjusts the point. forceZoom hands the move to the CustomLerp hook instead of the plain
	/// lerp. Without a target the method does nothing.
	/// </summary>
	protected virtual void FollowTarget(float deltaTime, bool forceZoom)
	{
		if(lerpTarget == null)
			return;

		Vector3 focus = lerpTarget.transform.position;
		focus.y = transform.position.y;

		ChangeXZOnFollow(ref focus);
		
		if(forceZoom)
		{
			CustomLerp(deltaTime, focus);
		}
		
		else
		{
			transform.position = Vector3.Lerp(transform.position, focus, deltaTime * Speed);
		}
	}

	protected virtual void CustomLerp(float deltaTime, Vector3 dest)
	{
	}

	protected virtual void ChangeXZOnFollow(ref Vector3 dest)
	{
	}

	protected virtual void FocusTo(GameObject go, float yZoom)
	{
	}
	
	/// <summary>
	/// The horizontal offset is measured in world space and applied with Translate's default local
	/// space.
	/// </summary>
	protected virtual void FocusTo(GameObject go)
	{
		Vector3 tmp = go.transform.position - transform.position;
		tmp.y = 0;

		transform.Translate(tmp);
	}
	
	protected virtual void FocusTo(Vector3 target)
	{
		Vector3 tmp = target - transform.position;
		tmp.y = 0;

		transform.Translate(tmp);
	}
	
	protected virtual void RotateTo(Vector3 axis, float angle)
	{
		transform.Rotate(axis, angle);
	}
	
	/// <summary>
	/// Only hits on another object that lie above go's pivot and carry a ChangeAlphaObject are
	/// faded. The first such hit starts the restore coroutine and ends the loop.
	/// </summary>
	protected virtual void CheckVisibilityTo(GameObject go)
	{
		List<RaycastHit> lstRayCastHit = new List<RaycastHit>();
		lstRayCastHit = LaunchRayCast(go);

		foreach(RaycastHit rcHit in lstRayCastHit)
		{
			// Objects are compared by name, so a blocker that shares go's name is never faded.
			if(rcHit.transform.name != go.transform.name)
			{
				if(rcHit.point.y > go.transform.position.y)
				{
					ChangeAlphaObject cAObj = rcHit.transform.GetComponent<ChangeAlphaObject>();
					if(cAObj != null)
					{
						cAObj.ChangeAlpha();
						StartCoroutine(CheckVisibilityObject(go.transform, rcHit.transform, cAObj));
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Polls RefreshCheckVisibility times a second, clamped to 1..30. A value of 10 polls every 0.1
	/// s, and 0 or less polls once a second. The alpha is restored once the ray toward target no
	/// longer hits ObjectChangingAlpha.
	/// </summary>
	protected virtual IEnumerator CheckVisibilityObject(Transform target, Transform ObjectChangingAlpha, ChangeAlphaObject cAO)
	{
		int refresh;
		
		if(RefreshCheckVisibility <= 0)
		{
			refresh = 1;
		}
		
		else if(RefreshCheckVisibility > 30)
		{
			refresh = 30;
		}
		
		else
			refresh = RefreshCheckVisibility;
		
		yield return new WaitForSeconds(1f/refresh);
		
		while(LaunchRayCast(target.gameObject).Exists(x => x.transform == ObjectChangingAlpha))
		{
			yield return new WaitForSeconds(1f/refresh);
		}
		
		cAO.RestoreAlpha();
	}
}
