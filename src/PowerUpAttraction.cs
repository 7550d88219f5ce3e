/*
 * Magnet power-up: Play resumes the run, spawns magnetObj at the player's "target Magnet" child,
 * gathers coin objects from the level into pm.listCoins, and starts DoCheck. Every 0.1 s DoCheck
 * takes one listed coin within magnet units, removes it from the list and starts AttractionCoin,
 * which pulls that coin toward the player each frame until the coin is destroyed. Update greys out
 * the button when none are available.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PowerUpAttraction : PowerUpManager
{
		//Reserved to the AttractionPowerUp but the fundamentals can be used eslewhere
		public PlayerManager pm;
		public GameObject magnetObj;
		/// <summary>
		/// Pull radius in world units, measured in 3D against the player position.
		/// </summary>
		public float magnet = 2.5f;
	
		void HandlerActivate ()
		{
				Camera.main.GetComponent<Handler> ().HandlerActivate = true;
		}

		protected override void Play ()
		{
				base.Play ();
				Time.timeScale = 1;
				pm.GetComponent<Rigidbody> ().isKinematic = false;
				pm.onMenu = false;
				// Cancels pending player invokes, so a menu lock scheduled by RestartGame cannot
				// fire after the power-up starts.
				pm.CancelInvoke ();
				pm.mMagnet = Instantiate (magnetObj, pm.transform.FindChild ("target Magnet").position, Quaternion.identity) as GameObject;
				Invoke ("HandlerActivate", 0.1f);

				if (RunnerProfileManager.soundManagerFx != null && RunnerProfileManager.soundManagerFx.ASource.name != "runner_powerup_magnet") {
						RunnerProfileManager.soundManagerFx.Play ("runner_powerup_magnet", true);
				}

				// Scans two levels below mylevel. Name tests run in order, and "Buttons_Coins"
				// also contains "Coins", so it must be tested first. A child named "Coins_Move"
				// does not contain "Coin_Move", so it falls to the "Coins" branch.
				for (int i = 0; i<pm.mylevel.transform.childCount; i++) {
						for (int j = 0; j<pm.mylevel.transform.GetChild(i).childCount; j++) {

								if (pm.mylevel.transform.GetChild (i).GetChild (j).name.Contains ("Buttons_Coins")) {

										for (int c = 0; c < pm.mylevel.transform.GetChild (i).GetChild (j).childCount; c++) {
												var superCoins = pm.mylevel.transform.GetChild (i).GetChild (j).GetChild (c).FindChild ("superCoin");
												for (int k = 0; k < superCoins.childCount; k++) {
					
														pm.listCoins.Add (superCoins.GetChild (k).gameObject);
												}
										}	
					
								} else if (pm.mylevel.transform.GetChild (i).GetChild (j).name.Contains ("Coin_Move")) {
					
					
										for (int c = 0; c < pm.mylevel.transform.GetChild (i).GetChild (j).childCount; c++) {
												var coin = pm.mylevel.transform.GetChild (i).GetChild (j).GetChild (c).FindChild ("coin");
										}	
					
								} else if (pm.mylevel.transform.GetChild (i).GetChild (j).name.Contains ("Coins")) {
					

										for (int c = 0; c < pm.mylevel.transform.GetChild (i).GetChild (j).childCount; c++) {
												// Each direct child is listed as a coin; for
												// "Coins_Move" parents, AttractionCoin later
												// disables their moving child's Navigation.
												pm.listCoins.Add (pm.mylevel.transform.GetChild (i).GetChild (j).GetChild (c).gameObject);
										}	
								}
						}
				}
		
				StartCoroutine ("DoCheck");	
				Used ();
		}

	

	

		/// <summary>
		/// Returns the index of the first listed coin within range, or -1, so at most one coin
		/// starts moving per DoCheck tick.
		/// </summary>
		int ProximityCheck ()
		{
				for (int i=0; i<pm.listCoins.Count; i++) {
						if (Vector3.Distance (pm.transform.position, pm.listCoins [i].transform.position) < magnet) {
								return i;
						}
				}
				return -1;
		}

	
	
		IEnumerator DoCheck ()
		{
				while (true) {

						int find = ProximityCheck ();
						if (find != -1) {
								StartCoroutine ("AttractionCoin", pm.listCoins [find]);
								// Removing the coin from the list keeps later checks from starting
								// a second pull on it.
								pm.listCoins.RemoveAt (find);
						}
						yield return new WaitForSeconds (0.1f);
				}
				
		}
	
	
		/// <summary>
		/// The loop ends only once the coin is destroyed. Each frame the coin moves deltaTime * 5
		/// of the remaining way (about 8% at 60 fps); inactive coins wait in place.
		/// </summary>
		IEnumerator AttractionCoin (GameObject coin)
		{
				while (coin != null) {
						if (coin.transform.parent.name == "Coins_Move" && coin.transform.childCount > 1) {
								Transform child = coin.transform.FindChild ("coin");
								if (child.GetComponent<Navigation> ().enabled) {
										child.GetComponent<Navigation> ().enabled = false;
								}
						}
						if (coin.activeSelf) {
								coin.transform.position = Vector3.Lerp (coin.transform.position, pm.transform.position, Time.deltaTime * 5);
						}
			
						yield return null;
				}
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
