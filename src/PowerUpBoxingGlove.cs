/*
 * Punch power-up: Play sets pm.boxingGlove (RestartGame clears it), cancels pending player
 * invokes, resumes time and physics, re-enables input after 0.1 s and plays the punch sound.
 * Update disables the button when nbAvailable is 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpBoxingGlove : PowerUpManager
{
		public PlayerManager pm;
	
		void HandlerActivate ()
		{
				Camera.main.GetComponent<Handler> ().HandlerActivate = true;
		}

		protected override void Play ()
		{
				base.Play ();
				pm.CancelInvoke ();
				Invoke ("HandlerActivate", 0.1f);
				pm.boxingGlove = true;
				Time.timeScale = 1;
				pm.GetComponent<Rigidbody> ().isKinematic = false;
				pm.onMenu = false;
				// The sound plays unless the effects source object's name already matches the clip
				// name.
				if (RunnerProfileManager.soundManagerFx != null && RunnerProfileManager.soundManagerFx.ASource.name != "runner_powerup_punch") {
						RunnerProfileManager.soundManagerFx.Play ("runner_powerup_punch", true);
				}
				Used ();
		}

		protected override void Update ()
		{
				base.Update ();
				if (PowerUpButton != null) {
						if (nbAvailable == 0) {
								PowerUpButton.interactable = false;

						} else {
								PowerUpButton.interactable = true;
						}
				}
		}


}
