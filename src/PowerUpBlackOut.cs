/*
 * Blackout power-up: Play shows the backpack, hands it to pm so RestartGame can hide it, resumes
 * time and input, and sets play. While play is set, Update maps the player's x to a section index,
 * reloads enemies from that section and the next whenever the index changes, and each frame kills
 * those within IEMRange in the XY plane. Killed enemies get a shock effect and their positive
 * jeton is added to pm.coins. Stop clears the state and also runs whenever the player object is
 * inactive.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PowerUpBlackOut : PowerUpManager
{

		public PlayerManager pm;
		public GameObject shock;
		public float IEMRange ;
		/// <summary>
		/// EnemyInfo transforms from the current and next sections, inactive ones included.
		/// </summary>
		private List<Transform> enemy = new List<Transform>();
		/// <summary>
		/// -1 matches no real index, so the first Update with play set always loads enemies.
		/// </summary>
		private int currentSection = -1;
		public GameObject BackPack;
		bool play = false;


		void HandlerActivate ()
		{
				Camera.main.GetComponent<Handler> ().HandlerActivate = true;
		}

		public void OnDrawGizmos ()
		{
		}

		void FindEnemy ()
		{
				enemy.Clear ();
				var curren = pm.loader.sections [currentSection];
				var other = pm.loader.sections [currentSection + 1];
				var enemyInCurrentSect = curren.GetComponentsInChildren<EnemyInfo> (true);
				var enemyInNextSect = other.GetComponentsInChildren<EnemyInfo> (true);
				foreach (var item in enemyInCurrentSect) {
						enemy.Add (item.transform);
				}
				foreach (var item in enemyInNextSect) {
						enemy.Add (item.transform);
				}
		}

		void DisableEnemyInRange ()
		{
				Vector2 player = new Vector2 (pm.transform.position.x, pm.transform.position.y);
				// Hits are removed after the loop, since the list cannot change during foreach.
				List<Transform> itemToRemove = new List<Transform> ();
				foreach (var item in enemy) {
						Vector2 enem = new Vector2 (item.transform.position.x, item.transform.position.y); 
						if (Vector2.Distance (player, enem) < IEMRange) {
								GameObject iem = Instantiate (shock, item.transform.transform.position, Quaternion.identity) as GameObject;
								iem.transform.parent = item.transform.GetChild(0).GetChild(0).GetChild(2);
								EnemyInfo info = item.GetComponent<EnemyInfo> ();
								if (info.jeton > 0) {
										pm.coins += info.jeton;
								}
								info.Dead(0.5f);
								itemToRemove.Add (item);
						}
				}
				foreach (var item in itemToRemove) {
						enemy.Remove (item);
				}
				itemToRemove.Clear ();
		}

		protected override void Play ()
		{
				base.Play ();
				BackPack.SetActive (true);
				pm.backPack = BackPack;
				pm.CancelInvoke ();
				Invoke ("HandlerActivate", 0.1f);
				Time.timeScale = 1;
				pm.onMenu = false;
				pm.GetComponent<Rigidbody> ().isKinematic = false;
				play = true;
				if (RunnerProfileManager.soundManagerFx != null && RunnerProfileManager.soundManagerFx.ASource.name != "runner_powerup_blackout") {
						RunnerProfileManager.soundManagerFx.Play ("runner_powerup_blackout", true);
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
		
				if (!pm.gameObject.activeSelf) {
						Stop ();
				}
				if (!play) {
						return;
				}
				// Twenty units per section, e.g. x = 47 gives 2.35, truncated to 2.
				int currentpos = (int)(pm.transform.position.x * 0.05f);

				if (currentpos != currentSection) {
						//carefull overflow
						if (currentpos < pm.loader.sections.Length - 1) {

								currentSection = currentpos;
								FindEnemy ();
						}
				}
				if (enemy.Count > 0) {		
						DisableEnemyInRange ();
				}
				
		}

		protected override void Stop ()
		{
				enemy.Clear ();
				currentSection = -1;
				
				play = false;
		}

		


}
