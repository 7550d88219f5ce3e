/*
 * Gold heart power-up: Play resumes time and physics, sets pm.life to 3 and spawns gHeart at the
 * player's "target heart" child as PlayerCollision.mHeart.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpGoldHeart : PowerUpManager
{
		public PlayerManager pm;
		public GameObject gHeart;
	
		void HandlerActivate ()
		{
				Camera.main.GetComponent<Handler> ().HandlerActivate = true;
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

		protected override void Play ()
		{
				base.Play ();
				Invoke ("HandlerActivate", 0.1f);
				pm.CancelInvoke ();
				Time.timeScale = 1;
				// Three lives match the three heart children that TakeDamage animates at indices 0
				// to 2; RestartGame destroys this heart.
				pm.life = 3;
				pm.onMenu = false;
				pm.GetComponent<Rigidbody> ().isKinematic = false;
				pm.GetComponent<PlayerCollision> ().mHeart = Instantiate (gHeart, pm.transform.FindChild ("target heart").position, Quaternion.identity) as GameObject;
				if (RunnerProfileManager.soundManagerFx != null && RunnerProfileManager.soundManagerFx.ASource.name != "runner_powerup_heart") {
						RunnerProfileManager.soundManagerFx.Play ("runner_powerup_heart", true);
				}

				Used ();
		}


}
