/*
 * Drives the city builder camera on top of CameraBehaviour. The X/Z movement limits and the focus
 * offset are interpolated between a zoomed-out box and a zoomed-in box according to the camera's
 * height. Each LateUpdate either follows a focused target or runs the base movement with a speed
 * picked from the pending lerp. OnEnable precomputes the per-height ratios that UpdateMoveBox then
 * uses. ResetLerp ends any focus and restores input and border handling.
 */
using UnityEngine;

public class CityBuilderCamera : CameraBehaviour
{
    public bool OnFocus { get; set; }

    public Vector3 LastCamPos;

    public Vector3 BoxCamMinOnDeZoom;
    public Vector3 BoxCamMaxOnDeZoom;
    public Vector3 BoxCamMinOnZoom;
    public Vector3 BoxCamMaxOnZoom;
    public Vector2 BaseOffsetToFocusOnDeZoom;
    public Vector2 BaseOffsetToFocusOnZoom;

    private Vector2 BaseOffsetToFocus;

    private float deltaY;
    private Vector2 deltaX;
    private Vector2 deltaZ;
    private Vector2 deltaFocus;

    /// <summary>
    /// Change of each limit per unit of height, set in OnEnable; UpdateMoveBox needs these, so it
    /// gives meaningful results only after the camera has been enabled.
    /// </summary>
    private Vector2 ratioX;
    private Vector2 ratioZ;
    private Vector2 ratioFocus;

    private bool forceZoom = false;
    private float yZoom;

    protected override void LateUpdate()
    {
        // The box is refreshed only while the camera is pinch-zooming or doing a forced-zoom
        // focus, since only then does the height change.
        if (Speed == PinchSpeed || (OnFocus && forceZoom))
            UpdateMoveBox();


        if (transform.position != LastCamPos)
            LastCamPos = transform.position;

        if (OnFocus)
        {
            this.OnMove = true;
            
            this.FollowTarget(Time.deltaTime, forceZoom);
        }
        else
        {
            // A pending lerp with more than 0.1 of height left moves at pinch speed and ignores
            // the border; one with only X/Z distance left moves at CoeffSpeed.
            if (LerpTranslation && Mathf.Abs(transform.position.y - lerpDestination.y) > 0.1f)
            {
                Speed = PinchSpeed;
                ignoreBorder = true;
            }
            else if(LerpTranslation && (Mathf.Abs(transform.position.z - lerpDestination.z) > 0.1f || Mathf.Abs(transform.position.x - lerpDestination.x) > 0.1f))
            {
                Speed = CoeffSpeed;
            }

            base.LateUpdate();
        }
    }

    protected override void OnEnable()
    {
        LerpTranslation = false;

        deltaY = CameraLimitMax.y - CameraLimitMin.y;

        deltaX = new Vector2(BoxCamMinOnZoom.x - BoxCamMinOnDeZoom.x, BoxCamMaxOnZoom.x - BoxCamMaxOnDeZoom.x);
        deltaZ = new Vector2(BoxCamMinOnZoom.z - BoxCamMinOnDeZoom.z, BoxCamMaxOnZoom.z - BoxCamMaxOnDeZoom.z);
        deltaFocus = new Vector2(BaseOffsetToFocusOnZoom.x - BaseOffsetToFocusOnDeZoom.x, BaseOffsetToFocusOnZoom.y - BaseOffsetToFocusOnDeZoom.y);

        ratioX = new Vector2(deltaX.x / deltaY, deltaX.y / deltaY);
        ratioZ = new Vector2(deltaZ.x / deltaY, deltaZ.y / deltaY);
        ratioFocus = new Vector2(deltaFocus.x / deltaY, deltaFocus.y / deltaY);


        UpdateMoveBox();

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        ResetLerp();

    }

    public void InterruptFocus()
    {
        OnFocus = false;
        ResetLerp();
    }

    /// <summary>
    /// Snaps to CameraLimitMax, whose X and Z are whatever UpdateMoveBox last computed.
    /// </summary>
    public void Reset()
    {
        transform.position = CameraLimitMax;
        ResetLerp();
    }

    /// <summary>
    /// Besides ending a focus and hiding the target hero's selection effect, this always re-enables
    /// the input handler and restores border checks.
    /// </summary>
    public override void ResetLerp()
    {
        if (OnFocus)
        {
            OnMove = false;
            OnFocus = false;

            if (lerpTarget != null)
            {
				CityBuilderHero chara = lerpTarget.GetComponent<CityBuilderHero>();
				if(chara != null && chara.FxSelection.activeSelf)
				{
					chara.FxSelection.SetActive(false);
				}
				lerpTarget = null;
			}
		}

        refHandler.HandlerActivate = true;

        LerpTranslation = false;

        ignoreBorder = false;
	}
	
	/// <summary>
	/// y is the depth below the top height: at y = 0 the limits equal the zoomed-out box, and at y
	/// = deltaY they equal the zoomed-in box. For example, a min X of -10 out and -20 in, with
	/// deltaY 10 and the camera 5 below the top, gives -15.
	/// </summary>
	public void UpdateMoveBox()
    {
        float y = CameraLimitMax.y - transform.position.y;

        CameraLimitMin.x = BoxCamMinOnDeZoom.x + y * ratioX.x;
        CameraLimitMax.x = BoxCamMaxOnDeZoom.x + y * ratioX.y; 

        CameraLimitMin.z = BoxCamMinOnDeZoom.z + y * ratioZ.x;
        CameraLimitMax.z = BoxCamMaxOnDeZoom.z + y * ratioZ.y;

        BaseOffsetToFocus.x = BaseOffsetToFocusOnDeZoom.x + y * ratioFocus.x;
        BaseOffsetToFocus.y = BaseOffsetToFocusOnDeZoom.y + y * ratioFocus.y;
    }

	private void FixFocusOnBuilding(Building b, ref Vector3 dest, float zoomLvl, float offset)
    {
        float offsetX;
        float offsetZ;

        if (b.IsFlip)
        {
            offsetX = -b.BuildingSettings.ScaleZ * 0.5f;
            offsetZ = b.BuildingSettings.ScaleX * 0.5f;
        }
        else
        {
            offsetX = -b.BuildingSettings.ScaleX * 0.5f;
            offsetZ = b.BuildingSettings.ScaleZ * 0.5f;
        }

        // The focus point moves by the base offset plus 10 / offset * zoomLvl, positive on X and
        // negative on Z.
        dest.x += BaseOffsetToFocus.x + (10f / offset) * zoomLvl;
        dest.z += BaseOffsetToFocus.y - (10f / offset) * zoomLvl;
    }

    protected override void CustomLerp(float deltaTime, Vector3 dest)
    {
        Vector2 placeHolder = Vector2.zero;
        Vector2 CurrentPos = new Vector2(this.transform.position.x, this.transform.position.z);
        Vector2 DestOnPlane = new Vector2(dest.x, dest.z);

        placeHolder = Vector2.Lerp(CurrentPos, DestOnPlane, 0.1f);

        // Each call covers a fixed share of the remaining distance per axis, 40% on X, 10% on Y
        // and 20% on Z; X from 0 to 10 goes to 4, then 7.6.
        float posX = Mathf.Lerp(transform.position.x, dest.x, 0.4f);
        float posY = Mathf.Lerp(transform.position.y, dest.y, 0.1f);
        float posZ = Mathf.Lerp(transform.position.z, dest.z, 0.2f);

        transform.position = new Vector3(posX, posY, posZ);
    }

    protected override void ChangeXZOnFollow(ref Vector3 dest)
    {
        float y = transform.position.y - CameraLimitMin.y;
        float deltaY = CameraLimitMax.y - CameraLimitMin.y;

        // The extra offset grows from 0 at the lowest height to 10 at the highest: +X and -Z.
        dest.x += BaseOffsetToFocus.x + ((10f / deltaY) * y);
        dest.z += BaseOffsetToFocus.y - ((10f / deltaY) * y);

        if (forceZoom)
        {
            dest.y = yZoom;
        }
    }

    /// <summary>
    /// Sets a forced zoom: ChangeXZOnFollow then holds the destination height at yZoom, and
    /// LateUpdate keeps refreshing the box.
    /// </summary>
    protected override void FocusTo(GameObject go, float zoom)
    {
        forceZoom = true;
        yZoom = zoom;
        FocusTo(go);
    }

    protected override void FocusTo(GameObject go)
    {		
		ignoreBorder = true;
        OnFocus = true;
        lerpTarget = go;
        LerpTranslation = true;
	}

    protected override void MoveTo(Vector3 Destination)
    {
        lerpDestination = Destination;
        LerpTranslation = true;
    }
}
