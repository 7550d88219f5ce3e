/*
 * Turns touch, mouse and scroll input on the city view into camera panning, zooming and clicks
 * passed to the city builder manager. The base Handler raises the press, hold, stationary, release
 * and hold-release events with a raycast hit. OnEnable subscribes the five handlers here and
 * OnDisable removes them. A press records the anchor point and checks whether the pointer is over
 * UI, which sets on3DClick; hold and release only act on the world while that flag is set. Most
 * paths are gated by game phase and by whether the tutorial runs, with FriendsManager exempt from
 * the tutorial gate.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

public class CityBuilderHandler : Handler {

    public CityBuilderCamera CameraHolder;
    public GameObject ObjectToFollow;
    public CityBuilderManager refCityBuilderManager;
    /// <summary>
    /// Set when the pointer rests. A stationary release skips the drag push in the release handler,
    /// and a hold that pans clears it.
    /// </summary>
    bool isStationary;
    /// <summary>
    /// Minimum change in finger distance between two frames, in screen pixels, before a pinch
    /// counts as one zoom step.
    /// </summary>
    public float PinchDelta = 0.01f;
    public int next_step = -1;
    float timer = 0.1f;

    /// <summary>
    /// True when the current press landed on the world rather than on UI. InputIsOverGameObject or
    /// Force3DWorld set it, and a release in or after Play clears it.
    /// </summary>
    bool on3DClick;
    bool clickUp;
    GameObject tmpNextStep;
    string saveCurrentSelectedGameObject;

    /// <summary>
    /// Finger distance from the previous pinch frame. Zero means no pinch is in progress, so the
    /// next PinchMode call only records a baseline.
    /// </summary>
    private float LastPinchDelta { get; set; }
    /// <summary>
    /// World point under the pointer at press or rest time. Hold panning and the release drag
    /// distance are measured from it.
    /// </summary>
    private Vector3 InitialPosition { get; set; }
    private Vector3 PreviousPosition { get; set; }


    /// <summary>
    /// Resets the pinch baseline so a new pinch never compares against a distance left over from
    /// before the handler was disabled.
    /// </summary>
    protected override void OnEnable() {
        base.OnEnable();

        LastPinchDelta = 0;
        InitialPosition = Vector3.zero;
        OnDown += CityBuilderHandler_OnDown;
        OnHold += CityBuilderHandler_OnHold;
        OnHoldUp += CityBuilderHandler_OnHoldUp;
        OnUp += CityBuilderHandler_OnUp;
        OnStationary += CityBuilderHandler_OnStationary;
    }

    protected override void OnDisable() {
        base.OnDisable();

        PreviousPosition = Vector3.zero;
        OnDown -= CityBuilderHandler_OnDown;
        OnHold -= CityBuilderHandler_OnHold;
        OnHoldUp -= CityBuilderHandler_OnHoldUp;
        OnUp -= CityBuilderHandler_OnUp;
        OnStationary -= CityBuilderHandler_OnStationary;
    }

    public void LaunchDelayHandler(float t) {
        StartCoroutine(DelayHandler(t));
    }

    /// <summary>
    /// Lets other code mark the press as a world click without going through the UI check in the
    /// press handler.
    /// </summary>
    public void Force3DWorld(bool b) {
        on3DClick = b;
    }

    /// <summary>
    /// Makes the resting point the new pan anchor and stops the camera lerp, except while the
    /// camera is focused on a target. With two touches outside the tutorial, both must be
    /// stationary; if either moves, the flag is cleared and nothing else changes.
    /// </summary>
    void CityBuilderHandler_OnStationary(RaycastHit obj) {

        if (refCityBuilderManager.CurrentGamePhase < CityBuilderManager.GamePhase.Welcome) {

            return;
        }

        if (Input.touchCount >= 2 && (!refCityBuilderManager.TutoManager.startTuto || refCityBuilderManager is FriendsManager)) {
            for (int t = 0; t < 2; t++) {
                if (Input.touches[t].phase != TouchPhase.Stationary) {
                    isStationary = false;
                    return;
                }
            }
            isStationary = true;

            if (!CameraHolder.OnFocus) {
                InitialPosition = obj.point;
                CameraHolder.ResetLerp();
            }
        } else {
            isStationary = true;

            if (!CameraHolder.OnFocus) {
                InitialPosition = obj.point;
                CameraHolder.ResetLerp();
            }
        }
    }

    /// <summary>
    /// With a UI press, the release stops after setting clickUp. Before Play it stops the camera
    /// and resets state. If the camera was moving, the release ends a pinch or adds a drag push.
    /// Otherwise it is passed to the manager's ClickUp, and the camera focuses the returned target.
    /// </summary>
    void CityBuilderHandler_OnUp(RaycastHit obj) {

        if (refCityBuilderManager.TutoManager.startTuto) {
            if (refCityBuilderManager.TutoManager.currentStep < CityBuilderProfileManager.CityTuto.stepTuto.Count) {

                if (CityBuilderProfileManager.CityTuto.stepTuto[refCityBuilderManager.TutoManager.currentStep].altDetection) {
                    clickUp = true;
                }
            }
        }

        // A release whose press began over UI stops here and does not reach the world logic.
        if (!on3DClick) {
            clickUp = true;
            return;
        }
        if (refCityBuilderManager.CurrentGamePhase < CityBuilderManager.GamePhase.Play) {
            CameraHolder.ResetLerp();
            CameraHolder.OnMove = false;

            isStationary = false;
            on3DClick = false;
            return;
        }
        if (CameraHolder.OnMove) {
            CameraHolder.ResetLerp();
            CameraHolder.OnMove = false;
            if (Input.touchCount >= 2) {
                // Clearing the baseline makes the next pinch start by recording a distance instead
                // of zooming from this gesture's last value.
                PinchMode();
                LastPinchDelta = 0;
            } else {
                if (!isStationary) {
                    // The push scales with the drag length, capped at 2. With Speed 10 and a
                    // 3-unit drag, the camera moves 10 * 0.5 * 2 = 10 units toward its lerp
                    // destination. Drags no longer than TouchDeltaMoveToGoStationary add no push.
                    float dragDistance = Vector3.Distance(InitialPosition, obj.point);
                    if (dragDistance > TouchDeltaMoveToGoStationary) {
                        Vector3 cameraPosition = CameraHolder.transform.position;
                        Vector3 direction = (CameraHolder.lerpDestination - cameraPosition).normalized;
                        if (dragDistance > 2f) {
                            dragDistance = 2f;
                        }
                        Move(cameraPosition + direction * CameraHolder.Speed * 0.5f * dragDistance);
                    }
                }
            }
            return;
        } else {

            // During the tutorial, outside FriendsManager, a two-finger release counts as a click,
            // not a pinch.
            if (Input.touchCount >= 2) {
                if (!refCityBuilderManager.TutoManager.startTuto || refCityBuilderManager is FriendsManager) {
                    PinchMode();
                    LastPinchDelta = 0;
                } else {
                    GameObject target;
                    if (refCityBuilderManager.ClickUp(obj, out target)) {
                        if (target != null) {
                            // While the tutorial runs, focus happens only when the target's name
                            // matches the step's targetClick.
                            if (refCityBuilderManager.TutoManager.startTuto) {
                                if (refCityBuilderManager.TutoManager.currentStep < CityBuilderProfileManager.CityTuto.stepTuto.Count) {
                                    if (CityBuilderProfileManager.CityTuto.stepTuto[refCityBuilderManager.TutoManager.currentStep - 1].targetClick == target.gameObject.name) {
                                        CameraHolder.Focus(target);
                                    }
                                }
                            } else {
                                CameraHolder.Focus(target);
                            }
                        }
                    }
                }
            } else {
                GameObject target;
                if (refCityBuilderManager.ClickUp(obj, out target)) {
                    if (target != null) {
                        if (refCityBuilderManager.TutoManager.startTuto) {
                            if (refCityBuilderManager.TutoManager.currentStep < CityBuilderProfileManager.CityTuto.stepTuto.Count && CityBuilderProfileManager.CityTuto.stepTuto[refCityBuilderManager.TutoManager.currentStep - 1].targetClick == target.gameObject.name) {
                                CameraHolder.Focus(target);
                            }
                        } else {
                            CameraHolder.Focus(target);
                        }
                    }
                }
            }
        }
        // Both flags are cleared so the next press starts from a clean state.
        isStationary = false;
        on3DClick = false;
    }

    void CityBuilderHandler_OnHoldUp(RaycastHit obj) {

        if (refCityBuilderManager.CurrentGamePhase <= CityBuilderManager.GamePhase.Welcome) {
            return;
        }
    }

    /// <summary>
    /// Two fingers zoom, except during the tutorial. Otherwise, from Play on and with a world
    /// press, a selected preview in Build or Architect is moved to the hit. If none is moved, the
    /// camera pans.
    /// </summary>
    void CityBuilderHandler_OnHold(RaycastHit obj) {
        if (Input.touchCount >= 2) {
            if (!refCityBuilderManager.TutoManager.startTuto || refCityBuilderManager is FriendsManager) {
                PinchMode();
                return;
            }
        }
        if (refCityBuilderManager.CurrentGamePhase < CityBuilderManager.GamePhase.Play) {
            return;
        }
        if (!on3DClick)
            return;
        if (refCityBuilderManager.CurrentGamePhase == CityBuilderManager.GamePhase.Build || refCityBuilderManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
            if (refCityBuilderManager.PreviewSelected) {
                if (!refCityBuilderManager.TutoManager.startTuto || refCityBuilderManager is FriendsManager) {
                    refCityBuilderManager.Move(obj);
                    return;
                }
            }
        }
        // The default RaycastHit means the ray hit nothing, so there is no point to pan against.
        if (!obj.Equals(default(RaycastHit))) {
            if (CameraHolder.CanPan) {
                if (!refCityBuilderManager.TutoManager.startTuto || refCityBuilderManager is FriendsManager) {
                    // The camera pans by the offset between the anchor and the current hit, scaled
                    // by FactorHoldMovement. With anchor x 5, hit x 3 and factor 0.5, the camera
                    // moves +1 on x. Only x and z change, so the height stays.
                    float deltaz = InitialPosition.z - obj.point.z;
                    Vector3 newz = CameraHolder.transform.position;
                    newz.z += deltaz * CameraHolder.FactorHoldMovement;
                    float deltax = InitialPosition.x - obj.point.x;
                    newz.x += deltax * CameraHolder.FactorHoldMovement;
                    Move(newz);

                    isStationary = false;
                }
            }
        }
    }

    /// <summary>
    /// Stops a focus lerp outside the tutorial or in Architect. It then pins the lerp destination
    /// to the current position and records the anchor before any early return, so hold and release
    /// always use this press's point.
    /// </summary>
    void CityBuilderHandler_OnDown(RaycastHit obj) {
        if (CameraHolder.OnFocus) {
            if (!refCityBuilderManager.TutoManager.startTuto || refCityBuilderManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
                CameraHolder.ResetLerp();
            }
        }
        CameraHolder.lerpDestination = CameraHolder.transform.position;
        InitialPosition = obj.point;
        PreviousPosition = obj.point;
        isStationary = false;
        if (Input.touchCount >= 2) {
            if (!refCityBuilderManager.TutoManager.startTuto || refCityBuilderManager is FriendsManager) {
                PinchMode();
                return;
            }
        }
        // Besides the early exit, this call sets on3DClick, which the hold and release handlers
        // test later.
        if (!InputIsOverGameObject()) {
            return;
        }
        // Only a real hit on the world reaches the manager's ClickOn.
        if (!obj.Equals(default(RaycastHit))) {
            refCityBuilderManager.ClickOn(obj);
            if (!CameraHolder.OnFocus && !refCityBuilderManager.TutoManager.startTuto) {
                CameraHolder.LerpTranslation = false;
            }
        }
    }

    /// <summary>
    /// Returns true when the pointer is on the world. The first active touch over UI sets false and
    /// ends the loop; otherwise the last active touch decides. Ended and canceled touches are
    /// skipped, so on3DClick keeps its old value if no touch is active. Without touches, the mouse
    /// pointer is checked.
    /// </summary>
    private bool InputIsOverGameObject() {
        if (Input.touches.Length > 0) {
            foreach (Touch t in Input.touches) {


                if (t.phase != TouchPhase.Canceled && t.phase != TouchPhase.Ended) {
                    if (EventSystem.current.IsPointerOverGameObject(t.fingerId)) {
                        on3DClick = false;
                        break;
                    } else
                    {
                        on3DClick = true;
                    }
                }
            }
        } else {
            if (EventSystem.current.IsPointerOverGameObject()) {
                on3DClick = false;
            } else {
                on3DClick = true;
            }
        }
        return on3DClick;
    }

    /// <summary>
    /// Zooms only in Play, Architect, Build or Social. Growing finger distance moves the camera
    /// along (-0.7, -1, 0.7) * PinchSpeed, and shrinking distance along the opposite vector.
    /// Example: at y 5 with a minimum y of 2 and PinchSpeed 1, zooming in targets y 4.
    /// </summary>
    private void PinchMode() {

        if (refCityBuilderManager.CurrentGamePhase != CityBuilderManager.GamePhase.Play
            && refCityBuilderManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect
            && refCityBuilderManager.CurrentGamePhase != CityBuilderManager.GamePhase.Build
            && refCityBuilderManager.CurrentGamePhase != CityBuilderManager.GamePhase.Social)
            return;
        float delta = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
        if (LastPinchDelta == 0) {
            LastPinchDelta = delta;
            return;
        }
        Vector3 upmove = Vector3.zero;
        if (delta - LastPinchDelta > PinchDelta) {
            //ZoomIn
            if (CameraHolder.transform.position.y - CameraHolder.CameraLimitMin.y < 1f) {
                return;
            }
            upmove = CameraHolder.transform.position + new Vector3(-0.7f, -1.0f, 0.7f) * CameraHolder.PinchSpeed;
            if (upmove.y > CameraHolder.CameraLimitMin.y) {
                Move(upmove);
            }
        }
        else if (LastPinchDelta - delta > PinchDelta) {
            //ZoomOut
            if (CameraHolder.CameraLimitMax.y - CameraHolder.transform.position.y < 1f) {
                return;
            }
            upmove = CameraHolder.transform.position + new Vector3(0.7f, 1.0f, -0.7f) * CameraHolder.PinchSpeed;
            if (upmove.y < CameraHolder.CameraLimitMax.y) {
                Move(upmove);
            }
        }
        // The baseline advances each frame unless a height limit returned early, so each step is
        // measured against the previous frame, not the pinch start.
        LastPinchDelta = delta;
    }
    void Move(Vector3 point) {
        CameraHolder.Move(point);
    }

    /// <summary>
    /// Resets the tutorial button for the three listed parent names, then advances the tutorial
    /// with the parent's name as the step key.
    /// </summary>
    void nextActionCall() {
        if (tmpNextStep.transform.parent.name == "Item_1" || tmpNextStep.transform.parent.name == "Valid" || tmpNextStep.transform.parent.name == "Shop") {
            tmpNextStep.GetComponent<CityBuilderCustumBtn>().resetValue(false);
        }
        refCityBuilderManager.TutoManager.NextStep(tmpNextStep.transform.parent.name);
    }

    /// <summary>
    /// Casts through every collider under the mouse and keeps the hit with the highest y, so a
    /// raised surface wins over ground beneath it. No hit returns default(RaycastHit), which the
    /// handlers test against.
    /// </summary>
    protected override RaycastHit SendMouseRayCast(bool ignoreModule) {
        if (ignoreModule) {
            return base.SendMouseRayCast(ignoreModule);
        }

        Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] all = Physics.RaycastAll(r.origin, r.direction, float.PositiveInfinity);
        if (all.Length > 0) {
            RaycastHit res = all[0];
            for (int a = 1; a < all.Length; a++) {
                if (res.point.y < all[a].point.y) {
                    res = all[a];
                }
            }
            return res;
        }

        return default(RaycastHit);
    }

    /// <summary>
    /// Picks the highest hit along the mouse ray, the same way as SendMouseRayCast.
    /// </summary>
    protected override RaycastHit SendTouchRayCast(Touch t, bool ignoreModule) {
        if (!ignoreModule) {
            return base.SendMouseRayCast(ignoreModule);
        }

        Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] all = Physics.RaycastAll(r.origin, r.direction, float.PositiveInfinity);
        if (all.Length > 0) {
            RaycastHit res = all[0];
            for (int a = 1; a < all.Length; a++) {
                if (res.point.y < all[a].point.y) {
                    res = all[a];
                }
            }
            return res;
        }
        return default(RaycastHit);
    }

    /// <summary>
    /// Always passes true to the base, whatever the caller asked.
    /// </summary>
    protected override void ManageMobileInput(bool ignoreModule) {
        base.ManageMobileInput(true);
    }

    /// <summary>
    /// Wheel zoom, off during the tutorial outside FriendsManager. Scrolling up moves along (0.7,
    /// 1, -0.7) * PinchSpeed, which raises the camera, and scrolling down along the opposite
    /// vector. The margin to each height limit is 0.1 here, not the 1 used for pinch.
    /// </summary>
    protected override void ManageOtherInput(bool ignoreModule) {
        base.ManageOtherInput(true);
        float d = Input.GetAxis("Mouse ScrollWheel");
        Vector3 upmove = Vector3.zero;
        if (refCityBuilderManager.TutoManager.startTuto && !(refCityBuilderManager is FriendsManager)) {
            return;
        }
        
        if (d > 0f) {
            if (CameraHolder.CameraLimitMax.y - CameraHolder.transform.position.y < 0.1f) {
                return;
            }
            upmove = CameraHolder.transform.position + new Vector3(0.7f, 1.0f, -0.7f) * CameraHolder.PinchSpeed;
            if (upmove.y < CameraHolder.CameraLimitMax.y) {
                Move(upmove);
            }
        }
        else if (d < 0) {
            if (CameraHolder.transform.position.y - CameraHolder.CameraLimitMin.y < 0.1f) {
                return;
            }
            upmove = CameraHolder.transform.position + new Vector3(-0.7f, -1.0f, 0.7f) * CameraHolder.PinchSpeed;
            if (upmove.y > CameraHolder.CameraLimitMin.y) {
                Move(upmove);
            }
        }
    }
}
