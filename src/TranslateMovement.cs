/*
 * Copies Target's position every frame and hides the sprite while Target is tagged Out, showing it
 * again otherwise; with no Target nothing happens.
 */
using UnityEngine;

public class TranslateMovement : MonoBehaviour
{
		public GameObject Target;
		SpriteRenderer sR;

		void OnEnable ()
		{
				sR = GetComponent<SpriteRenderer> ();
		}

		void Update ()
		{
				if (Target != null) {
						transform.position = Target.transform.position;
						if (Target.tag == "Out") {
								sR.enabled = false;
						} else if (!sR.enabled) {
								sR.enabled = true;
						}
				}
		}
}
