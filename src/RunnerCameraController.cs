/*
 * Moves the camera along x only, smoothing it toward the target's x plus DecalageCamera in
 * FixedUpdate, while follow is set.
 */
using UnityEngine;

public class RunnerCameraController : MonoBehaviour
{
		public Transform start;
		public Transform target;
		/// <summary>
		/// SmoothDamp velocity state, updated through ref on every call.
		/// </summary>
		float speedref = 15f;
		public float speed = 15.0f;
		public bool follow = true;
		public float DecalageCamera = 6f;

		void Start ()
		{
				// Aspect ratios below 1.4, such as 4:3 (1.33), bring the offset 0.7 closer.
				if (GetComponent<Camera>().aspect < 1.4f) {
						DecalageCamera -= 0.7f;
				}
				AdjustManager.Instance.RecordGameplayEvent(AdjustManager.MyAdjustEvents.LancementRunner);
		}
	
		void FixedUpdate ()
		{				
				if (follow) {
		
						// Smooth time is fixedDeltaTime * speed: with a 0.02 s step and speed 15,
						// that gives 0.3 s.
						this.transform.position = new Vector3 (Mathf.SmoothDamp (this.transform.position.x, target.transform.position.x + DecalageCamera, ref speedref, Time.fixedDeltaTime * speed), this.transform.position.y, this.transform.position.z);

				}
		}

		void OnEnable ()
		{
				// Die turns following off and RestartGame turns it back on; re-enabling the camera
				// also resumes it.
				follow = true;
		}
}
