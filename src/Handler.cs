/*
 * Turns left-button mouse input on desktop, or touches on mobile, into OnDown, OnHold, OnUp and
 * OnStationary events. Each event carries the raycast hit under the pointer, or a default
 * RaycastHit when nothing is hit. Update does nothing while HandlerActivate is false. DelayHandler
 * switches it off for a set time, and CameraBehaviour.ResetLerp switches it back on.
 */
using UnityEngine;
using System.Collections;

public class Handler : MonoBehaviour
{
    bool mouseClicked = false;
	public float TouchDeltaMoveToGoStationary = 2; //distance du doigt en dessous de laquelle le toucher est considéré stationnaire
	public float PinchExitDelay = 0.25f;
	string canBeHit = "CanBeHit";
	string floorStart = "floor_start";
	string floor = "Floor";

	public bool HandlerActivate
	{
		get;
		set;
	}

	public event System.Action<RaycastHit> OnDown;
	public event System.Action<RaycastHit> OnUp;
	public event System.Action<RaycastHit> OnHold;
	public event System.Action<RaycastHit> OnHoldUp;
	public event System.Action<RaycastHit> OnStationary;

	protected virtual void OnEnable()
	{
		HandlerActivate = true;
        // With mouseClicked cleared, a button held since before enabling raises no OnHold or OnUp
        // until a new press.
        mouseClicked = false;
	}
	
	protected virtual void OnDisable()
	{
	}
	
	protected virtual void Update()
	{
		if (!HandlerActivate)
		{
			return;
		}

		if(!Application.isMobilePlatform)
		{
            ManageOtherInput(true);
		}

		else
		{
            ManageMobileInput(true);
		}

	}

	/// <summary>
	/// Must run as a coroutine. It blocks input for t seconds, then re-enables it regardless of any
	/// other change made meanwhile.
	/// </summary>
	protected IEnumerator DelayHandler(float t)
	{
		HandlerActivate = false;
		yield return new WaitForSeconds(t);
		HandlerActivate = true;
	}

	protected virtual void ManageMobileInput(bool ignoreModule)
	{
		if(HandlerActivate)
		{
			foreach (Touch t in Input.touches) {
				// Each touch raises its own event in the same frame. A canceled touch is reported
				// like an ended one, through OnUp.
				switch (t.phase) {
				case TouchPhase.Began:
					if (OnDown != null)
					{
						OnDown(SendTouchRayCast(t, ignoreModule));
					}
					break;
				case TouchPhase.Canceled:
				case TouchPhase.Ended:
					if (OnUp != null)
					{
						OnUp(SendTouchRayCast(t, ignoreModule));
					}
					break;

				case TouchPhase.Moved:
					// A move smaller than TouchDeltaMoveToGoStationary pixels in one frame counts
					// as stationary. With the default of 2, a 1.5-pixel move raises OnStationary
					// and a 3-pixel move raises OnHold.
					if (t.deltaPosition.magnitude < TouchDeltaMoveToGoStationary) {
						if (OnStationary != null) {
							OnStationary(SendTouchRayCast(t, ignoreModule));
						}
					} else {
						if (OnHold != null) {
							OnHold(SendTouchRayCast(t, ignoreModule));
						}
					}
					break;

				case TouchPhase.Stationary:
					if (OnStationary != null)
					{
						OnStationary(SendTouchRayCast(t, ignoreModule));
					}
					break;
				}
			}
		}
		
	}
	
	protected virtual void ManageOtherInput(bool ignoreModule)
	{
		// Only one branch runs per frame, so the press frame raises OnDown but not OnHold.
		// mouseClicked keeps a release with no seen press from raising OnUp.
		if(Input.GetMouseButtonDown(0)){
            mouseClicked = true;
            if (OnDown != null)
            {
                OnDown(SendMouseRayCast(ignoreModule));
            }
		}
		else if(Input.GetMouseButton(0) && mouseClicked) // on clique
		{
			if (OnHold != null)
			{
				OnHold(SendMouseRayCast(ignoreModule));
			}
		}
		else if(Input.GetMouseButtonUp(0) && mouseClicked)
		{
            mouseClicked = false;
			if (OnUp != null)
			{
				OnUp(SendMouseRayCast(ignoreModule));
			}
		}
	}

	protected virtual RaycastHit SendMouseRayCast(bool ignoreModule)
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		ignoreModule = false;
		if(ignoreModule)
		{
			RaycastHit[] hits = Physics.RaycastAll(ray.origin, ray.direction);
			
			foreach(RaycastHit h in hits)
			{
				if (h.transform.CompareTag(canBeHit))
				{
					return h;
				}

				if (h.transform.name.Contains(floorStart))
				{
					return h;
				}

				if (h.transform.name.Contains(floor))
				{
					return h;
				}
			}
		}
		
		else
		{
			RaycastHit h;
			
			if(Physics.Raycast(ray.origin, ray.direction, out h))
			{
				return h;
			}
		}
		
		return default(RaycastHit);
	}

    protected virtual RaycastHit SendTouchRayCast(Touch t, bool ignoreModule)
    {
        Ray ray = Camera.main.ScreenPointToRay(t.position);

        // RaycastAll returns hits in no guaranteed order. The first hit in the array that is
        // tagged CanBeHit or has "Floor" in its name is returned, not necessarily the nearest, and
        // other colliders are passed over.
        if(ignoreModule)
        {
            RaycastHit[] hits = Physics.RaycastAll(ray.origin, ray.direction);

            foreach (RaycastHit h in hits)
            {
                if (h.transform.tag == "CanBeHit")
                {
                    return h;
                }

                if (h.transform.name.Contains("Floor"))
                {
                    return h;
                }

            }
            
        }

        else
        {
            RaycastHit h;

            // Without filtering, the nearest collider along the ray is returned.
            if (Physics.Raycast(ray.origin, ray.direction, out h))
            {
                return h;
            }
        }

        return default(RaycastHit);
    }

    /// <summary>
    /// These parameterless overloads are plain nearest-hit casts with no filtering.
    /// </summary>
    protected RaycastHit SendTouchRayCast(Touch t)
    {
        Ray ray = Camera.main.ScreenPointToRay(t.position);
        RaycastHit hit;

        if (Physics.Raycast(ray.origin, ray.direction, out hit))
        {
            return hit;
        }

        return default(RaycastHit);
    }

    protected RaycastHit SendMouseRayCast()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray.origin, ray.direction, out hit))
        {
            return hit;
        }

        return default(RaycastHit);
    }
}
