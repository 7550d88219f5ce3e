/*
 * Turns touch, mouse and scroll input into mini golf camera movement and ball interaction. The
 * base Handler raises OnDown, OnHold, OnStationary, OnUp and OnHoldUp with the raycast hit under
 * the pointer, and these methods are subscribed only while the component is enabled. Each handler
 * is gated by the manager's current game phase. It then sends taps on "CanBeHit" objects to the
 * manager, one-finger drags to camera panning and two-finger gestures to PinchMode. Every camera
 * move goes through Move, and InitialPosition, set on press or when the finger rests, is the
 * anchor that drag distances are measured from.
 */
using UnityEngine;

public class MiniGolfHandler : Handler {

	public MiniGolfCamera CameraHolder;
	public GameObject ObjectToFollow;

	public MiniGolfManager refMiniGolfManager;
	/// <summary>
	/// Smallest change in the distance between the two touches, in screen pixels, between samples
	/// that counts as a pinch; smaller changes move nothing.
	/// </summary>
	public float PinchDelta = 0.01f;


	public MiniGolfHandler() {}

	/// <summary>
	/// Touch distance from the previous pinch sample; 0 means there is no sample yet, so the next
	/// PinchMode call only records a value.
	/// </summary>
	private float LastPinchDelta { get; set; }
	/// <summary>
	/// World point where the current drag is anchored; hold distances are measured from it.
	/// </summary>
	private Vector3 InitialPosition { get; set; }
	private Vector3 PreviousPosition { get; set; }
	private float TimeBetweenClick { get; set; }
	private bool UpdateTimeBetweenClick { get; set; }

	//Events
	private void MiniGolfHandler_OnStationary (RaycastHit obj) {
		// Unlike OnDown and OnUp, this also runs during BallSelection, because the test is <
		// rather than <=.
		if (refMiniGolfManager.CurrentGamePhase < MiniGolfManager.GamePhase.BallSelection)
			return;

		if (Input.touchCount == 2)
			return;

		// A resting finger re-anchors the drag at the current hit and resets the camera lerp, so a
		// later hold pans relative to this point rather than to where the press began.
		if (!CameraHolder.OnFocus) {
			InitialPosition = obj.point;
			CameraHolder.ResetLerp ();
		}

	}


	private void MiniGolfHandler_OnUp (RaycastHit obj) {
		if (refMiniGolfManager.CurrentGamePhase <= MiniGolfManager.GamePhase.BallSelection)
			return;

		// Two fingers lifting end the pinch with one last zoom step. LastPinchDelta then goes back
		// to 0 so the next pinch starts fresh, DelayHandler runs with PinchExitDelay, and the
		// phase drops back to BallSelection.
		if (Input.touchCount == 2) {
			PinchMode ();
			LastPinchDelta = 0;

			StartCoroutine (DelayHandler (PinchExitDelay));
			refMiniGolfManager.CurrentGamePhase = MiniGolfManager.GamePhase.BallSelection;
			return;
		}

		// When the manager handles the release, the camera focuses on ObjectToFollow and makes no
		// coasting move.
		if (refMiniGolfManager.ClickUp (obj)) {
			CameraHolder.Focus (ObjectToFollow);
			return;
		}

		//Drag to normal cam
		if (Vector3.Distance(CameraHolder.lerpDestination, CameraHolder.transform.position) >= 0.1f && CameraHolder.CanPan) {
			float dist = CameraHolder.lerpDestination.z - CameraHolder.transform.position.z;
			Vector3 moveAmt = dist * Vector3.forward;
			moveAmt.z *= CameraHolder.Speed;
			if (moveAmt.z > 4) {
				moveAmt.z = 4;
			} else if (moveAmt.z < -4) {
				moveAmt.z = -4;
			}

			if (refMiniGolfManager.CanPanX) {
				dist = CameraHolder.lerpDestination.x - CameraHolder.transform.position.x;
				moveAmt.x = dist;
				moveAmt.x *= CameraHolder.Speed;

				if (moveAmt.x > 4) {
					moveAmt.x = 4;
				} else if (moveAmt.x < -4) {
					moveAmt.x = -4;
				}
			}

			Move(new Vector3(CameraHolder.transform.position.x + moveAmt.x, CameraHolder.transform.position.y, CameraHolder.transform.position.z + moveAmt.z));
		}
	}

	private void MiniGolfHandler_OnHoldUp(RaycastHit obj) {
		if (refMiniGolfManager.CurrentGamePhase <= MiniGolfManager.GamePhase.BallSelection)
			return;
	}

	private void MiniGolfHandler_OnHold(RaycastHit obj) {
		if (refMiniGolfManager.CurrentGamePhase < MiniGolfManager.GamePhase.BallSelection)
			return;

		if (Input.touchCount == 2) {
			PinchMode ();
			return;
		}


		// During the tutorial, panning is blocked until the CameraPan step is reached.
		if (refMiniGolfManager.mGTM.IsTutorial && refMiniGolfManager.mGTM.CurrentStep < MiniGolfTutorialManager.TutorialStep.CameraPan)
			return;

		if (refMiniGolfManager.CurrentGamePhase == MiniGolfManager.GamePhase.PowerPhase) {
			refMiniGolfManager.HoldWithBall(obj);
		} else {
			// A hit equal to a default RaycastHit means nothing was hit, and this is checked
			// before the tag is read. Drags over "CanBeHit" objects do not pan.
			if (!obj.Equals(new RaycastHit()) && obj.transform.tag != "CanBeHit" && CameraHolder.CanPan) {
				// The offset from the anchor, scaled by FactorHoldMovement, is added to the
				// camera's current position. For example, anchor z 5, hit z 3 and factor 0.5 move
				// the camera +1 on z.
				float distance = InitialPosition.z - obj.point.z;
				Vector3 moveTo = this.CameraHolder.transform.position;
				moveTo.z = moveTo.z + distance * CameraHolder.FactorHoldMovement;
				
				if (refMiniGolfManager.CanPanX) {
					float distanceX = InitialPosition.x - obj.point.x;
					moveTo.x = moveTo.x + distanceX * CameraHolder.FactorHoldMovement;
				}

				Move(moveTo);
				
			}
		}
	}

	private void MiniGolfHandler_OnDown(RaycastHit obj) {
		if (refMiniGolfManager.CurrentGamePhase <= MiniGolfManager.GamePhase.BallSelection)
			return;
		// Pins the lerp target to where the camera is now, so a target left over from an earlier
		// gesture does not carry into this touch.
		CameraHolder.lerpDestination = CameraHolder.transform.position;
		InitialPosition = obj.point;
		PreviousPosition = obj.point;

		if (Input.touchCount == 2) {
			UpdateTimeBetweenClick = false;
			PinchMode ();
			return;
		}
		
		if (!obj.Equals (new RaycastHit())) {
			if (obj.transform.tag == "CanBeHit") {
				refMiniGolfManager.ClickOn (obj);
			} else {
				if (!CameraHolder.OnFocus) {
					CameraHolder.LerpTranslation = false;
				}
			}
		}
	}

	/// <summary>
	/// Spreading the fingers moves the camera down by PinchSpeed and sideways by PinchSpeed times
	/// the sine of the camera's local rotation quaternion x component; pinching in does the
	/// reverse. A step is skipped if it would cross CameraLimitMin.y or CameraLimitMax.y.
	/// </summary>
	private void PinchMode() {
		if (refMiniGolfManager.CurrentGamePhase >= MiniGolfManager.GamePhase.PowerPhase)
			return;


		float Delta = Vector2.Distance(Input.GetTouch (0).position, Input.GetTouch (1).position);
		
		//Zoom in / Zoom Out
		if (LastPinchDelta == 0) {
			LastPinchDelta = Delta;
			return;
		}

		Vector3 v = Vector3.zero;
		// For example, a distance going from 200 to 210 pixels exceeds PinchDelta and moves the
		// camera down. A change of 0.005 moves nothing but still becomes the new sample.
		if (Delta - LastPinchDelta > PinchDelta) {
			v = CameraHolder.transform.position + Vector3.down * CameraHolder.PinchSpeed + Vector3.right * Mathf.Sin(Camera.main.transform.localRotation.x) * CameraHolder.PinchSpeed;
			if (v.y > CameraHolder.CameraLimitMin.y) {
				Move (v);
			}
		} else if (LastPinchDelta - Delta > PinchDelta) {
			v = CameraHolder.transform.position + Vector3.up * CameraHolder.PinchSpeed + Vector3.left * Mathf.Sin (Camera.main.transform.localRotation.x) * CameraHolder.PinchSpeed;
			if (v.y < CameraHolder.CameraLimitMax.y) {
				Move (v);
			}
		}
		
		LastPinchDelta = Delta;
	}

	/// <summary>
	/// Every camera move in this handler goes through here, so each one also clears
	/// UpdateTimeBetweenClick.
	/// </summary>
	private void Move(Vector3 point) {
		UpdateTimeBetweenClick = false;
		CameraHolder.Move (point);
	}


	#region MonoBehaviour Methods
	protected override void OnEnable () {
		base.OnEnable ();
		// Clears the pinch sample and drag anchor so a gesture from before disabling does not
		// carry over.
		LastPinchDelta = 0;
		InitialPosition = Vector3.zero;

		// Paired with the removals in OnDisable, so each event holds one subscription per enable
		// and the handlers never run twice.
		OnDown += MiniGolfHandler_OnDown;
		OnHold += MiniGolfHandler_OnHold;
		OnHoldUp += MiniGolfHandler_OnHoldUp;
		OnUp += MiniGolfHandler_OnUp;
		OnStationary += MiniGolfHandler_OnStationary;
	}
		
	protected override void OnDisable () {
		base.OnDisable ();
		PreviousPosition = Vector3.zero;

		OnDown -= MiniGolfHandler_OnDown;
		OnHold -= MiniGolfHandler_OnHold;
		OnHoldUp -= MiniGolfHandler_OnHoldUp;
		OnUp -= MiniGolfHandler_OnUp;
		OnStationary -= MiniGolfHandler_OnStationary;
	}

	protected override void Update () {
		base.Update ();

		if (ObjectToFollow != null) {
			CameraHolder.CheckVisibility (ObjectToFollow);
		}

		// The tutorial progress is the squared distance between LastCamPos and the current
		// position: height (y) for CameraPinch, depth (z) for CameraPan. E.g. a drop of 0.5 adds
		// 0.25.
		if (refMiniGolfManager.mGTM.IsTutorial && refMiniGolfManager.mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.CameraPinch) {
			(refMiniGolfManager.mGTM.currentTutorial [(int)refMiniGolfManager.mGTM.CurrentStep] as MiniGolfTutorialCamera).AddAmplitude((CameraHolder.LastCamPos.y - CameraHolder.transform.position.y) * (CameraHolder.LastCamPos.y - CameraHolder.transform.position.y));
		}
		else if (refMiniGolfManager.mGTM.IsTutorial && refMiniGolfManager.mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.CameraPan) {
			(refMiniGolfManager.mGTM.currentTutorial [(int)refMiniGolfManager.mGTM.CurrentStep] as MiniGolfTutorialCamera).AddAmplitude((CameraHolder.LastCamPos.z - CameraHolder.transform.position.z) * (CameraHolder.LastCamPos.z - CameraHolder.transform.position.z));
		}

	}
	#endregion



	protected override void ManageMobileInput(bool ignoreModule = false) {
		base.ManageMobileInput(ignoreModule);
	}

	protected override void ManageOtherInput(bool ignoreModule = false) {
		// The base is always called with ignoreModule true, whatever the caller passed; the scroll
		// wheel then stands in for pinching.
		base.ManageOtherInput (true);

		float delta = Input.GetAxis ("Mouse ScrollWheel");
		Vector3 v = Vector3.zero;
		// Scrolling up moves the camera up and left, like pinching in. It is ignored within 0.1 of
		// the limit, so with a max y of 10 and the camera at 9.95 nothing happens.
		if (delta > 0) {
			if (CameraHolder.CameraLimitMax.y - CameraHolder.transform.position.y < 0.1f)
				return;
			v = CameraHolder.transform.position + Vector3.up * CameraHolder.PinchSpeed + Vector3.left * Mathf.Sin(Camera.main.transform.localRotation.x) * CameraHolder.PinchSpeed;
			if (v.y < CameraHolder.CameraLimitMax.y) {
				Move (v);
			}
			// The CameraPinch tutorial step also gets the squared height change here, as it does
			// in Update.
			if (refMiniGolfManager.mGTM.IsTutorial && refMiniGolfManager.mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.CameraPinch) {
				(refMiniGolfManager.mGTM.currentTutorial [(int)refMiniGolfManager.mGTM.CurrentStep] as MiniGolfTutorialCamera).AddAmplitude((CameraHolder.LastCamPos.y - CameraHolder.transform.position.y) * (CameraHolder.LastCamPos.y - CameraHolder.transform.position.y));
			}
		} else if (delta < 0) { 
			if (CameraHolder.transform.position.y - CameraHolder.CameraLimitMin.y < 0.1f)
				return;
			v = CameraHolder.transform.position + Vector3.down * CameraHolder.PinchSpeed + Vector3.right * Mathf.Sin(Camera.main.transform.localRotation.x) * CameraHolder.PinchSpeed;
			if (v.y > CameraHolder.CameraLimitMin.y) {
				Move(v);
			}
			if (refMiniGolfManager.mGTM.IsTutorial && refMiniGolfManager.mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.CameraPinch) {
				(refMiniGolfManager.mGTM.currentTutorial [(int)refMiniGolfManager.mGTM.CurrentStep] as MiniGolfTutorialCamera).AddAmplitude((CameraHolder.LastCamPos.y - CameraHolder.transform.position.y) * (CameraHolder.LastCamPos.y - CameraHolder.transform.position.y));
			}
		}
	}

	/// <summary>
	/// Lets other components start DelayHandler as a coroutine on this component with time t.
	/// </summary>
	public void LaunchDelayHandler(float t) {
		StartCoroutine (DelayHandler (t));
	}

}
