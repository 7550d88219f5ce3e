/*
 * Runs one player's throws for the ball at CurrentBallID in Balls: aiming from raycast hits,
 * launching, and per-frame preview, drag and out-of-bounds handling. A turn needs InitTurn for the
 * power limits and ChangeAngle for the shot tweak before HoldWithBall, ClickUp or Update read
 * them. While the pointer is held, HoldWithBall either cancels the aim or calls CalcForce to set
 * power and direction; ClickUp either cancels or calls Launch. The tag "CanBeHit" marks a ball
 * still to throw and "InGame" one already thrown, and Reset returns every ball to the first state.
 */
using UnityEngine;
using static XMLStructure.Petanque;
using System.Collections.Generic;
using static XMLStructure.PetanqueProfile;

public class PetanquePlayerBehaviour : MonoBehaviour {

	public List <PetanqueBallPhysic> Balls;
	public MiniGolfBallSelection MGBS;
	public GameObject BallTrail;
	public GameObject[] BallUI;
	public Animator PlayerTurn;

	public GameObject[] AngleAnim;

	public Gradient GradientColor;

	public Material BallMaterial;

	public PhysicMaterial CoatingBall;
	public PhysicMaterial CoatingShot;

	protected int AngleID;
	protected GameObject precisionCircle;
	protected float currentPower;
	protected ShotTweak currentPetanqueShotTweak;
	protected float powerPerUnitOfSquareDistance;
	protected float maxPower;
	private bool hasBall = true;

	public int CurrentBallID {
		get;
		set;
	}

	public bool HasBall{
		get{
			return hasBall;
		}
	}

	public bool BallSelected{ get; set; }

	public bool Win { get;set;}

	public int Score { get;set;}

	public ShotTweak CurrentPetanqueShotTweak {
		get {
			return currentPetanqueShotTweak;
		}
	}

	public float CurrentPower {
		get {
			return currentPower;
		}
	}

	public void InitTurn(float m, float p, GameObject pC){
		// CurrentBallID equal to Balls.Count means no ball is left to throw, so nothing is set up.
		if (CurrentBallID == Balls.Count)
			return;
		precisionCircle = pC;
		Balls [CurrentBallID].gameObject.SetActive (true);
		maxPower = m;
		powerPerUnitOfSquareDistance = p;
	}

	public void PlayTurnAnim(string name){
		PlayerTurn.Play (name);
	}

	public void ManageUpdateBallSelection(){
		if (Balls [CurrentBallID].OnMove) {
			MGBS.BallSelection.SetActive (false);
		} else {
			MGBS.BallSelection.SetActive (true);
			MGBS.DrawSelection (Balls [CurrentBallID].transform);
		}
	}

	public void HoldWithBall(RaycastHit obj){
		// Aiming is ignored during a two-finger touch on mobile or while the current ball is still
		// moving.
		if ((Application.isMobilePlatform && Input.touchCount >= 2) || Balls [CurrentBallID].OnMove)
			return;
		// Pointing at the ball itself, or at a point with z below its drawer, cancels the aim and
		// resets power; any other point sets power and direction.
		if (obj.transform.name == Balls [CurrentBallID].name && obj.transform.tag == Balls [CurrentBallID].tag || obj.point.z < Balls[CurrentBallID].Drawer.transform.position.z) {
			MGBS.BallSelection.SetActive (true);
			ResetForce ();
		} else {
			MGBS.BallSelection.SetActive (false);
			CalcForce (obj);
		}
	}
	

	public PetanqueBallPhysic GetCurrentBall(){
		if (CurrentBallID < Balls.Count) {
			return Balls [CurrentBallID];
		}
		return null;
	}

	public void ClickUp(RaycastHit obj){
		// A default RaycastHit, meaning nothing was hit, falls to the else branch and launches the
		// ball.
		if (!obj.Equals (default(RaycastHit)) && ((obj.transform.name == Balls [CurrentBallID].name && obj.transform.tag == Balls [CurrentBallID].tag ) || obj.point.z < Balls[CurrentBallID].Drawer.transform.position.z)) {
			MGBS.BallSelection.SetActive (true);
			ResetForce ();
			BallSelected = false;
		} else {
			Launch ();
		}
	}

	public void ChangeStatusAngleAnim(bool enabled){
		foreach (GameObject anim in AngleAnim) {
			anim.GetComponent<UnityEngine.UI.Button>().interactable = enabled;
		}
	}

	public void ResetDrawerColor(){
		// The gradient position is the power fraction, so PowerMin 2 with maxPower 10 colours the
		// drawer at 0.2.
		Balls [CurrentBallID].ColorDrawer (GradientColor, CurrentPetanqueShotTweak.PowerMin / maxPower);
	}

	public void ColorDrawer(){
		Balls [CurrentBallID].ColorDrawer (GradientColor, currentPower / maxPower);
	}

	public virtual void Reset(){
		CurrentBallID = 0;
		currentPower = 0;
		hasBall = true;
		if(MGBS.BallSelection.activeSelf)
			MGBS.BallSelection.SetActive (false);
		foreach (PetanqueBallPhysic ball in Balls) {
			ball.gameObject.SetActive (false);
			// Each ball is hidden, parked at height 5, marked unthrown and made kinematic with
			// zero drag, so the next turn starts from a still state.
			ball.transform.position = new Vector3 (0, 5, 0);
			ball.tag = "CanBeHit";
			ball.Reset ();
			Rigidbody rb = ball.GetCurrentRigidbody ();
			if (rb != null) {
				rb.isKinematic = true;
				rb.drag = 0;
			}
			if (precisionCircle != null) {
				ball.ResetCircle (precisionCircle);
			}
			ball.OnGround = false;
		}
		UpdateBallUI ();
	}

	public void InitBallID(){
		// Picks the first ball still tagged "CanBeHit"; FindIndex gives -1 when every ball has
		// been thrown.
		CurrentBallID = Balls.FindIndex (x => x.tag == "CanBeHit");
	}

	public void ChangeAngle(ShotTweak pST, int aID){
		currentPetanqueShotTweak = pST;
		Balls [CurrentBallID].TimeLimitOfPreview = currentPetanqueShotTweak.TimePreview;
		Balls [CurrentBallID].DrawerOffsetWidth = currentPetanqueShotTweak.DrawerOffset;
		currentPower = currentPetanqueShotTweak.PowerMin;
		// The vertical launch coefficient is sin(angle) times maxPower, so 30 degrees with
		// maxPower 10 gives 5; InitTurn must have set maxPower first.
		Balls [CurrentBallID].Coefficient.y = Mathf.Sin (pST.Angle * Mathf.Deg2Rad) * maxPower;
		ResetDrawerColor ();

		for (int i = 0; i < AngleAnim.Length; i++) {
			if (i == aID) {
				AngleAnim [i].GetComponent<Animator> ().Play ("select");
			} else {
				AngleAnim [i].GetComponent<Animator> ().Play ("select_rev");
			}
		}

		// The angle button at index 2 gets the CoatingShot physic material, and the other angles
		// use CoatingBall.
		if (aID == 2) {
			Balls [CurrentBallID].GetComponent<Collider> ().material = CoatingShot;
		} else {
			Balls [CurrentBallID].GetComponent<Collider> ().material = CoatingBall;
		}

		AngleID = aID;
	}

	public void RestoreCoatingBall(){
		Balls [CurrentBallID].GetComponent<Collider> ().material = CoatingBall;
	}

	public virtual void UpdateBallUI(){
		for (int i = 0; i < BallUI.Length; i++) {
			// BallUI[i] shows the state of Balls[i], so BallUI must not be longer than Balls.
			if (Balls [i].tag == "CanBeHit") {
				BallUI [i].transform.FindChild ("Image").gameObject.SetActive (true);
				BallUI [i].transform.FindChild ("out").gameObject.SetActive (false);
			} else {
				BallUI [i].transform.FindChild ("Image").gameObject.SetActive (false);
				BallUI [i].transform.FindChild ("out").gameObject.SetActive (true);
			}
		}
	}

	private void RandomInCircle(){
		// The circle's x scale is taken as its diameter. The launch aims at a random point inside
		// it at the ball's height, and Coefficient.z is that point's z divided by the ball's
		// LastTime.
		float precisionCircleRadius = precisionCircle.transform.localScale.x * 0.5f;

		Vector2 randPos = Random.insideUnitCircle * (precisionCircleRadius);
		Vector3 tempPos = precisionCircle.transform.position;
		tempPos.x += randPos.x;
		tempPos.z += randPos.y;
		tempPos.y = Balls [CurrentBallID].transform.position.y;

		Balls [CurrentBallID].transform.forward = tempPos - Balls [CurrentBallID].transform.position;
		Balls [CurrentBallID].Coefficient.z = tempPos.z / Balls [CurrentBallID].LastTime;
	}

	private void CalcForce(RaycastHit obj){
		Vector2 p1 = new Vector2 (obj.point.x, obj.point.z);
		Vector2 p2 = new Vector2 (Balls[CurrentBallID].transform.position.x, Balls[CurrentBallID].transform.position.z);
		// Despite powerPerUnitOfSquareDistance's name, this is a plain distance, not a squared one.
		float distance = Vector2.Distance (p1, p2);

		// Power grows linearly with the flat distance from ball to pointer and is capped at
		// maxPower: PowerMin 2, distance 3, rate 1.5 and scale 2 give 11, which is cut to 10 when
		// maxPower is 10.
		float tempForce = currentPetanqueShotTweak.PowerMin + distance * powerPerUnitOfSquareDistance * currentPetanqueShotTweak.OffsetPowerScalePerUnit;
		currentPower = tempForce > maxPower ? maxPower : tempForce;
		Vector3 tempRot = obj.point - Balls [CurrentBallID].transform.position;
		tempRot.y = 0;
		Balls [CurrentBallID].transform.forward = tempRot;

		// Euler yaw runs from 0 to 360, so aims to the right are capped at YAngleLimit and aims to
		// the left are held above 360 - YAngleLimit; with a limit of 30, 45 becomes 30 and 300
		// becomes 330.
		if(obj.point.x > Balls [CurrentBallID].transform.position.x){
			if (Balls [CurrentBallID].transform.localEulerAngles.y > CurrentPetanqueShotTweak.YAngleLimit) 
			{
				Vector3 tempRotY = Balls [CurrentBallID].transform.localEulerAngles;
				tempRotY.y = CurrentPetanqueShotTweak.YAngleLimit;
				Balls [CurrentBallID].transform.localEulerAngles = tempRotY;
			}
		}else if(obj.point.x < Balls [CurrentBallID].transform.position.x){
			if (Balls [CurrentBallID].transform.localEulerAngles.y < 360.0f - CurrentPetanqueShotTweak.YAngleLimit) 
			{
				Vector3 tempRotY = Balls [CurrentBallID].transform.localEulerAngles;
				tempRotY.y = 360.0f - CurrentPetanqueShotTweak.YAngleLimit;
				Balls [CurrentBallID].transform.localEulerAngles = tempRotY;
			}
		}

		ColorDrawer ();
		Balls [CurrentBallID].DrawPrecisionCircle (precisionCircle, AngleID, AngleAnim.Length);
	}

	private void ResetForce(){
		Balls [CurrentBallID].Preview = false;
		Balls [CurrentBallID].Coefficient.z = 0;
		Balls [CurrentBallID].ResetCircle (precisionCircle);
		
		currentPower = currentPetanqueShotTweak.PowerMin;
	}

	protected virtual void OnEnable(){
		// This only runs once a material has been chosen, as the menu's SetBall does; every ball
		// except one named "Jack" takes it.
		if (BallMaterial != null) {
			foreach (PetanqueBallPhysic ball in Balls) {
				if(ball.name != "Jack")
					ball.GetComponent<MeshRenderer>().material = BallMaterial;
			}
		}
	}

	private void ManageBallOut(int bID){
		// The sound plays only when a sound manager exists; the ball is frozen, and its UI slot is
		// switched to out if that slot exists.
		if (PetanqueProfileManager.soundManager != null) {
			PetanqueProfileManager.soundManager.Play ("out");
		}
		Balls [bID].DoKinematic (true);
		
		if (bID < BallUI.Length) {
			BallUI [bID].transform.FindChild ("out").gameObject.SetActive (true);
			BallUI [bID].transform.FindChild ("Image").gameObject.SetActive (false);
		}
	}

	protected virtual void Update () {
		// The loop stops before the last list entry, and hasBall below follows whether the
		// second-to-last entry is still unthrown.
		for (int i = 0; i < Balls.Count-1; i++) {
			if(Balls[i].BallOut){
					ManageBallOut(i);
			}
		}
		if (hasBall && !Balls [CurrentBallID].gameObject.activeSelf)
			return;
		if(Balls[Balls.Count - 2].tag != "CanBeHit")
			hasBall = false;
		else 
			hasBall = true;

		if (CurrentBallID >= Balls.Count)
			return;

		// Only an unthrown ball gets a trajectory preview, with a forward coefficient from the
		// current power but never below PowerMin times PowerOffset.
		if (Balls [CurrentBallID].tag == "CanBeHit") {
			if (currentPower > currentPetanqueShotTweak.PowerMin) {
				Balls [CurrentBallID].Coefficient.z = currentPower * currentPetanqueShotTweak.PowerOffset;
			} else {
				Balls [CurrentBallID].Coefficient.z = currentPetanqueShotTweak.PowerMin * currentPetanqueShotTweak.PowerOffset;
			}

			Balls [CurrentBallID].Preview = true;
		}


		if (Balls [CurrentBallID].OnGround) {
			if (Balls [CurrentBallID].OnMove) {
				// While the ball rolls on the ground its drag grows every frame, so a DragOffset
				// of 0.5 reaches drag 2 after four frames; once the ball is still, drag is set to
				// 1 and the trail is hidden.
				Balls [CurrentBallID].GetCurrentRigidbody().drag += currentPetanqueShotTweak.DragOffset;
			} else {
				if (Balls[CurrentBallID].GetCurrentRigidbody().drag > 0) {
					Balls [CurrentBallID].GetCurrentRigidbody().drag = 1;
					if (hasBall)
						BallTrail.SetActive (false);
				}
			}
		}
	}

	protected virtual void Launch(){
		// The direction is drawn inside the precision circle before the ball turns non-kinematic,
		// and the trail is cleared before it is reparented so it does not streak from its previous
		// position.
		RandomInCircle ();
		BallTrail.GetComponent<TrailRenderer>().Clear();
		BallTrail.transform.parent = Balls[CurrentBallID].transform;
		BallTrail.transform.localPosition = Vector3.zero;
		BallTrail.SetActive (true);
		Balls [CurrentBallID].DoKinematic (false);
		Balls [CurrentBallID].Launch = true;
		Balls [CurrentBallID].DeletePreview ();
		if (CurrentBallID < BallUI.Length) {
			BallUI [CurrentBallID].transform.FindChild ("Image").gameObject.SetActive (false);
		}
		MGBS.BallSelection.SetActive (false);
		Balls [CurrentBallID].ChangeStatusCircleAnim (precisionCircle, false);
		// Tagging the ball "InGame" stops Update from previewing it and makes InitBallID skip it.
		Balls [CurrentBallID].gameObject.tag = "InGame";
	}
}
