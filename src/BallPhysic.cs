/*
 * Moves a ball rigidbody through aiming, launch and slowdown. While Preview is set and
 * Coefficient.z is positive, each FixedUpdate samples a parabola built from Coefficient into
 * tableOfPosition and stretches the Drawer object to the depth of the last sample. When Launch is
 * set, Coefficient is applied once as a relative impulse. Half a second later a coroutine sets
 * MoveCanBeStop, and from then on CheckStop adjusts drag each physics step until the squared speed
 * drops to DeltaVelocity. Reset puts all of this state back to idle, and collisions play sounds
 * and pass contact points to the game manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BallPhysic : MonoBehaviour
{
		/// <summary>
		/// Upper bound, in simulated seconds, of the preview sampling loop.
		/// </summary>
		public float TimeLimitOfPreview = 2;
		/// <summary>
		/// Multiplied by Time.deltaTime to give the preview sampling step, so a larger value gives
		/// fewer, coarser samples.
		/// </summary>
		public float precisionOfPreview = 2;
		/// <summary>
		/// Used as the per-axis initial velocity in the preview and as the impulse in LaunchPhysic;
		/// neither runs unless z is positive.
		/// </summary>
		public Vector3 Coefficient;
		public bool Launch;
		public bool Preview;
		public GameObject Drawer;
		public GameManager mGM;

		/// <summary>
		/// Compared with the squared speed, not the speed; at or below it the ball counts as
		/// stopped.
		/// </summary>
		public float DeltaVelocity;
		/// <summary>
		/// Squared-speed boundary: below it drag grows each step, and at or above it drag shrinks
		/// while it is over 1.
		/// </summary>
		public float DeltaVelocityToUpDrag = 1f;
		public float deltaDrag = 0.025f;
		public float deltaY = .5f;
		public float deltaDragY = 0.05f;

		public bool MoveCanBeStop;

		public int DrawerOffsetWidth { get; set; }

		public float LastTime { get; set; }

		/// <summary>
		/// Preview samples keep accumulating across physics steps; only Reset clears them.
		/// </summary>
		List<Vector3> tableOfPosition = new List<Vector3> ();

		private Rigidbody currentRigidbody;
		/// <summary>
		/// Inspector override; OnEnable prefers it over the rigidbody on this object.
		/// </summary>
		public Rigidbody CurrentRigidbody;

		public Transform EndPoint;
		[HideInInspector]
		public Vector3 LastPointOfPreview;

		private Vector3 DrawerPos;

		public bool OnGround;

		public TypeOfPreview typeOfPreview = TypeOfPreview.XYZ;
		private bool onMove;
		public bool OnMove {
				get { return onMove; }
				set { onMove = value; }
		}

		public bool Win { get; set; }
		public AudioManager AManager;

		void OnEnable ()
		{
				if (CurrentRigidbody != null) {
						currentRigidbody = CurrentRigidbody;
				} else {
						currentRigidbody = GetComponent<Rigidbody> ();
				}
				OnMove = false;
				Win = false;
				if (typeOfPreview == TypeOfPreview.XZ) {
						// Casts from the camera through the ball and keeps the last hit named
						// Floor in the returned array.
						foreach (RaycastHit hit in Physics.RaycastAll (Camera.main.transform.position, transform.position - Camera.main.transform.position)) {
								if (hit.transform.name == "Floor") {
										DrawerPos = hit.point;
								}
						}
				}
		}

		/// <summary>
		/// The three checks run in order on the same step, and the first can clear OnMove so the
		/// later two are skipped. Example with DeltaVelocity 0.01 and DeltaVelocityToUpDrag 1:
		/// squared speed 0.5 at height 0.2 adds deltaDrag (0.025) to drag, and at height 0.8 adds
		/// deltaDragY (0.05).
		/// </summary>
		void CheckStop ()
		{
				if (OnMove) {
						if (currentRigidbody.velocity.sqrMagnitude <= DeltaVelocity) {
								currentRigidbody.drag = 1;
								OnMove = false;
						}
				}

				if (OnMove) {
						if (currentRigidbody.velocity.sqrMagnitude < DeltaVelocityToUpDrag) {
								if (transform.position.y > deltaY) {
										currentRigidbody.drag += deltaDragY;
								} else {
										currentRigidbody.drag += deltaDrag;
								}
						}
				}


				if (OnMove) {
						// Drag is only lowered while it is above 1, so a ball that speeds up again
						// sheds the extra drag it gained.
						if (currentRigidbody.velocity.sqrMagnitude >= DeltaVelocityToUpDrag && currentRigidbody.drag > 1) {
								if (transform.position.y > deltaY) {
										currentRigidbody.drag -= deltaDragY;
								} else {
										currentRigidbody.drag -= deltaDrag;
								}
						}
				}
		}

		void FixedUpdate ()
		{
				if (MoveCanBeStop) {
						CheckStop ();
				}

				if (Preview && Coefficient.z > 0) {
						float deltaT = 0;
						while (deltaT < TimeLimitOfPreview) {
								// Height at time t is t·Coefficient.y + 0.5·g·mass²·t² + current
								// height. Example: Coefficient.y 5, g −9.81, mass 1, start height
								// 0, t 0.5 gives 2.5 − 1.226 ≈ 1.27.
								float y = deltaT * Coefficient.y + Physics.gravity.y * currentRigidbody.mass * (currentRigidbody.mass) * 0.5f * deltaT * deltaT + transform.position.y;
								// The floor threshold is 1 in XZ mode and 0.25 otherwise. The
								// first sample below it ends the loop and records the last kept
								// point and its time.
								if (y > (typeOfPreview == TypeOfPreview.XZ ? 1f : 0.25f)) {
										// x and z start from zero and not from the ball's
										// position; only y includes the ball's height.
										Vector3 pos = new Vector3 (deltaT * Coefficient.x, y, deltaT * Coefficient.z);
										tableOfPosition.Add (pos);

								} else {
										// Vector3.zero when the very first sample is already below
										// the threshold.
										LastPointOfPreview = (tableOfPosition.Count > 0) ? tableOfPosition [tableOfPosition.Count - 1] : Vector3.zero;
										LastTime = deltaT;
										break;
								}
								// The step depends on the frame time. Example: precision 2 and
								// Time.deltaTime 0.02 give 0.04 s steps, at most 50 within a 2 s
								// limit.
								deltaT += precisionOfPreview * Time.deltaTime;
						}
						
						DrawMesh ();
				} else if (tag == "CanBeHit") {
						DeletePreview ();
				}
				if (Launch && Coefficient.z > 0) {
						LaunchPhysic ();
				}
		}

		void DrawMesh ()
		{
				Vector3 TmpLocalScaleDrawer = Drawer.transform.localScale;
				// The drawer's z scale is half the z of the newest stored sample.
				TmpLocalScaleDrawer.z = tableOfPosition [tableOfPosition.Count - 1].z * 0.5f;
				Drawer.transform.localScale = TmpLocalScaleDrawer;
				Drawer.transform.forward = this.transform.forward;
				if (!Drawer.activeSelf) {
						Drawer.SetActive (true);
				}
		}

		public void ColorDrawer (Gradient g, float gPercent)
		{
				Drawer.GetComponent<MeshRenderer> ().material.color = g.Evaluate (gPercent);
		}

		/// <summary>
		/// Turns on the circle and gives weight 1 to layer aID and 0 to the other first nbAnim
		/// layers. The circle's x becomes |Δz|·tan(drawer yaw), with Δz measured from the drawer to
		/// the preview end, and its y becomes 0.75. Example: Δz 4 and yaw 45° give x 4. These
		/// values are written back into LastPointOfPreview.
		/// </summary>
		public void DrawPrecisionCircle (GameObject circle, int aID, int nbAnim)
		{
				Animator aCircle = circle.GetComponent<Animator> ();
				circle.SetActive (true);
				if (aCircle != null) {
						for (int it = 0; it < nbAnim; it++) {
								if (it == aID) {
										aCircle.SetLayerWeight (it, 1);
								} else {
										aCircle.SetLayerWeight (it, 0);
								}
						}
				}
				aCircle.enabled = true;
				float tmpVA1 = (LastPointOfPreview.z - Drawer.transform.position.z) * (LastPointOfPreview.z - Drawer.transform.position.z);
				float DrawerYAxis = Drawer.transform.localEulerAngles.y;
				float magnitude = Mathf.Sqrt (tmpVA1) * Mathf.Tan (DrawerYAxis * Mathf.Deg2Rad);
				LastPointOfPreview.x = magnitude;
				LastPointOfPreview.y = 0.75f;
				circle.transform.position = LastPointOfPreview;
		}

		public void ChangeStatusCircleAnim (GameObject circle, bool enabled)
		{
				circle.GetComponent<Animator> ().enabled = enabled;
		}

		public void ResetCircle (GameObject circle)
		{
				circle.SetActive (false);
		}

		public void DeletePreview ()
		{
				Preview = false;
				Drawer.SetActive (false);
		}

		/// <summary>
		/// Returns the clip length of the current state on layer aID multiplied by the animator
		/// speed.
		/// </summary>
		public float GetCircleAnimTime (GameObject circle, int aID)
		{
				Animator anim = circle.GetComponent<Animator> ();
				return anim.speed * anim.GetCurrentAnimatorStateInfo (aID).length;

		}

		public void PlaySound (string name, bool isPartialName)
		{
				if (AManager != null) {
						AManager.Play (name, isPartialName);
				}
		}

    /// <summary>
    /// Clears the launch and preview flags and the samples, stops the rigidbody, sets drag back to
    /// 1, faces world forward and hides the drawer.
    /// </summary>
    public virtual void Reset()
		{
				Win = false;
				OnMove = false;
				MoveCanBeStop = false;
				Coefficient = Vector3.zero;
				Launch = false;
				Preview = false;
				tableOfPosition.Clear ();
				if (currentRigidbody != null) {
						currentRigidbody.isKinematic = false;
						currentRigidbody.velocity = Vector3.zero;
						currentRigidbody.angularVelocity = Vector3.zero;
						currentRigidbody.drag = 1;
				}
				transform.forward = Vector3.forward;
				if (Drawer != null) {
						Drawer.SetActive (false);
				}
		}

		/// <summary>
		/// Prefers the rigidbody chosen in OnEnable and falls back to the inspector one when
		/// OnEnable has not run yet.
		/// </summary>
		public void DoKinematic (bool kin = true)
		{
			if (currentRigidbody != null) {
				currentRigidbody.isKinematic = kin;
			} else if (CurrentRigidbody != null) {
				CurrentRigidbody.isKinematic = kin;
			}
		}

		public bool IsKinematic ()
		{
			return currentRigidbody.isKinematic;
		}

		public Rigidbody GetCurrentRigidbody ()
		{
				if (currentRigidbody != null) {
						return currentRigidbody;
				} else if (CurrentRigidbody != null) {
						return CurrentRigidbody;
				}
				return null;
		}

		/// <summary>
		/// Delays slowdown checks so the ball is not judged stopped at the moment the impulse is
		/// applied.
		/// </summary>
		protected IEnumerator canStopMove (float t)
		{
				yield return new WaitForSeconds (t);
				MoveCanBeStop = true;
		}


    protected virtual void LaunchPhysic()
		{
				OnMove = true;
				Preview = false;
				// The impulse is relative to the ball's rotation, so Coefficient is in local axes.
				// Clearing Launch afterwards makes each request fire only once.
				currentRigidbody.AddRelativeForce (Coefficient, ForceMode.Impulse);
				PlaySound ("launched", true);
				Launch = false;

				LaunchCoroutineCanStopMove ();
		}

    protected virtual void LaunchCoroutineCanStopMove() {
        StartCoroutine(canStopMove(0.5f));
    }

		protected virtual void OnCollisionEnter (Collision collision)
    {
				// Physic materials are matched by substring of their name into three groups, each
				// with its own sound. Every group reports the first contact point, and other
				// materials do nothing.
				if (collision.collider.material.name.Contains ("coating_edge") || collision.collider.material.name.Contains ("coating_obj")) {
						if (AManager != null) {
								AManager.Play ("hit", true);
						}
						mGM.pM.LaunchCollision (collision.contacts [0].point);
				} else if (collision.collider.material.name.Contains ("coating_grip") || collision.collider.material.name.Contains ("coating_sliding")) {
						if (AManager != null) {
								AManager.Play ("roll", true);
						}
						mGM.pM.LaunchCollision (collision.contacts [0].point);
				} else if(collision.collider.material.name.Contains ("coating_bouncy")) {
                if (AManager != null)
                {
                    AManager.Play("bounce", true);
                }
                mGM.pM.LaunchCollision(collision.contacts[0].point);
            }
    }

		/// <summary>
		/// Only XZ gets special handling, through the floor raycast and the higher preview
		/// threshold; any other value uses 0.25.
		/// </summary>
		public enum TypeOfPreview
				{
						None = -1,
						XZ = 0,
						XYZ = 1
				}
}
