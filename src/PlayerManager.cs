/*
 * Holds the runner player's run state (coins, lives, score and flags for menus and power-ups) and
 * drives the HUD, section streaming and the death menu from it. Each frame, Update copies coins to
 * the HUD texts, lowers the effects volume while the lost-heart clip plays, and, as the player
 * passes each 20-unit boundary, hides the section behind and shows the one ahead. TakeDamage
 * spends a gold-heart life, or calls Die when life is 0 and no heart is given. RestartGame resets
 * all of this and reopens the tutorial or power-up menu, whose delayed invokes lock the body and
 * input until desactiveMenuPowerUp or a power-up's Play releases them.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlayerManager : MonoBehaviour
{

		public int coins;
		public int life;
		public int score;
		public Text HUDCoins;
		public Text HUDLife;
		public GameObject dieMenu;
		public Button restartInDie;
		public Text scoreFinal;
		public bool boxingGlove = false;
		public GameObject mylevel;
		public List<GameObject> listCoins;
		public List<GameObject> targets;
		public int world;
		public int level;
		public RunnerTutorialManagerV2 tutov2;
		public GameObject powerupMenu, tutoStartScreen, ingameMenu;
		public RunnerProfileManager refProfileManager;
		public LoadRunner loader;
		public bool endLevel = false;
		public AudioManager AManager;
		public RunnerDailyManager RDM;
		public float delayAfterVoidEntry;
		/// <summary>
		/// Next section boundary: Update acts once x passes currentSection * 20. Starting at 2, the
		/// first crossing is at x &gt; 40, which hides sections[0] and shows sections[3].
		/// </summary>
		private float currentSection = 2;
		private GameObject model;
		public GameObject elements;
		public float endPosition{ get; set; }
		public bool onMenu = false;
		/// <summary>
		/// Cached length of loader.sections. 0 means it has not been read yet, and RestartGame sets
		/// it back to 0.
		/// </summary>
		private int sizeSection = 0;
		public List<XMLStructure.Runner.reward> rewardsLevel;
		public GameObject mMagnet;
		public GameObject backPack;
		public Rigidbody myRigidbody;
		RunnerHandler runnerHandler;
		public RunnerManager myRunnerManager;
		PlayerCollision myPlayerCollision;
		/// <summary>
		/// Effects volume saved by TakeDamage just before the lost-heart clip plays, so Update can
		/// halve it and then restore it.
		/// </summary>
		float worldSFXVolume;
		public Text priceRestartInDead;

		public void Start ()
		{
				// Daily quest checking is armed only when a current quest with a Course exists;
				// RestartGame repeats this check.
				if (RDM != null && RDM.currentDailyQuest != null && RDM.currentDailyQuest.Course != null) {
						RDM.checkDQ = true;
				}
				// AfterDamage and RestartGame reach the skeleton child through this model object.
				model = transform.FindChild ("super_tom_04").gameObject;
		}
	
		void Update ()
		{
				// While the lost-heart sound plays, effects are halved from the volume saved in
				// TakeDamage, then set back to that saved value.
				if (RunnerProfileManager.soundManagerPlayer != null && RunnerProfileManager.soundManagerPlayer.ASource.clip != null && RunnerProfileManager.soundManagerPlayer.ASource.clip.name.Contains ("lost_heart")) {
						if (RunnerProfileManager.soundManagerPlayer.ASource.isPlaying) {
								RunnerProfileManager.soundManagerFx.ASource.volume = worldSFXVolume * 0.5f;
						} else {
								RunnerProfileManager.soundManagerFx.ASource.volume = worldSFXVolume;
						}
				}
				if (HUDCoins != null) {
						HUDCoins.text = coins.ToString ();
				}
				if (scoreFinal != null) {
						scoreFinal.text = coins.ToString ();
				}

				//display of the current section
				if (transform.position.x > currentSection * 20) {

						// Example: with currentSection 2 and x = 41, children of sections[0] other
						// than Ground_Main and Tuto are hidden, all children of sections[3] are
						// shown, and the next trigger is x > 60.
						if (sizeSection == 0) {
								sizeSection = loader.sections.Length;
						}
						// With no sections there is nothing to stream, and sizeSection stays 0, so
						// the length is read again next time.
						if (loader.sections.Length == 0) {
								return;
						}
						for (int i = 0; i < loader.sections [(int)currentSection - 2].transform.childCount; i++) {
								if (loader.sections [(int)currentSection - 2].transform.GetChild (i).name != "Ground_Main" && loader.sections [(int)currentSection - 2].transform.GetChild (i).name != "Tuto") {
										loader.sections [(int)currentSection - 2].transform.GetChild (i).gameObject.SetActive (false);
								}
						}
						// Past the last section nothing is shown and currentSection does not
						// advance, so the hiding loop above runs again on every later frame.
						if (((int)currentSection + 1) >= sizeSection) {
								return;
						}
						for (int i = 0; i<loader.sections [(int)currentSection + 1].transform.childCount; i++) {
								loader.sections [(int)currentSection + 1].transform.GetChild (i).gameObject.SetActive (true);
						}


						
						currentSection++;
				}
		}

		void OnEnable ()
		{
				// Components are cached here, and elements stays hidden for as long as the player
				// is enabled.
				myRigidbody = GetComponent<Rigidbody> ();
				runnerHandler = Camera.main.GetComponent<RunnerHandler> ();
				myRunnerManager = GetComponent<RunnerManager> ();
				myPlayerCollision = GetComponent<PlayerCollision> ();
				if (model == null) {
						model = transform.FindChild ("super_tom_04").gameObject;
				}
				elements.SetActive (false);
		}

		void OnDisable ()
		{
				// Clears any pause made by pausegame so time does not stay frozen after the player
				// is disabled.
				Time.timeScale = 1;
				if (elements != null) {
						elements.SetActive (true);
				}
		}

		/// <summary>
		/// Closes the start menus and releases the body at once; input comes back 0.1 s later
		/// through the HandlerActivate invoke.
		/// </summary>
		public void desactiveMenuPowerUp ()
		{
				onMenu = false;

				powerupMenu.SetActive (false);
				tutoStartScreen.SetActive (false);
				this.myRigidbody.isKinematic = false;
				Invoke ("HandlerActivate", 0.1f);

		}

		public void RestartGame ()
		{

				// Components are fetched again if they are not cached yet, because every later
				// step uses them.
				if (myRunnerManager == null) {
						myRunnerManager = GetComponent<RunnerManager> ();
				}
				if (runnerHandler == null) {
						runnerHandler = Camera.main.GetComponent<RunnerHandler> ();
				}
				if (myRigidbody == null) {
						myRigidbody = GetComponent<Rigidbody> ();
				}
				if (myPlayerCollision == null) {
						myPlayerCollision = GetComponent<PlayerCollision> ();
				}
				myPlayerCollision.invulnerable = false;
		
				
				Time.timeScale = 1;
		
				// Life 0 means no gold heart, so the next null-heart hit in TakeDamage leads to
				// Die.
				life = 0;
				onMenu = false;
				coins = 0;
				score = 0;
				sizeSection = 0;
				boxingGlove = false;
		
				// Removes the objects spawned by the gold-heart and magnet power-ups for the
				// previous run.
				Destroy (myPlayerCollision.mHeart);
				Destroy (mMagnet);
				listCoins.Clear ();
				if (backPack != null) {
						backPack.SetActive (false);
				}
		
				gameObject.transform.position = new Vector3 (0, 2.5f, 0);
				myRunnerManager.enabled = true;
				runnerHandler.restart ();
				this.myRigidbody.velocity = new Vector3 (0, 0, 0);
		
				GetComponent<BoxCollider> ().enabled = true;
				// Drops pending invokes from the last run before new ones are scheduled below.
				CancelInvoke ();
				powerupMenu.SetActive (false);
				if (powerupMenu != null) {
						// Example: world 0, level 3 gets the tutorial screen, locked after 0.1 s;
						// world 1 gets the power-up menu, locked after 0.3 s.
						if (world == 0 && level < 8) {
								Camera.main.GetComponent<Handler> ().HandlerActivate = false;
								Invoke ("activeMenuTuto", 0.1f);
								tutoStartScreen.SetActive (true);
						} else {
								Camera.main.GetComponent<Handler> ().HandlerActivate = false;
								Invoke ("activeMenuPowerUp", 0.3f);
								powerupMenu.SetActive (true);
						}
				}
				ingameMenu.SetActive (true);	
				endLevel = false;
				// Together with sizeSection = 0, this restarts section streaming from the first
				// boundary.
				currentSection = 2;
				Camera.main.GetComponent<RunnerCameraController> ().follow = true;
				this.myRigidbody.isKinematic = false;
				myPlayerCollision.IsEnd = false;
				myPlayerCollision.AnimVictoryInProgress = false;
				GetComponent<PlayerCollision> ().isWin = false;
				if (RDM != null && RDM.currentDailyQuest != null && RDM.currentDailyQuest.Course != null) {
						RDM.checkDQ = true;
				}
		
				if (model != null) {
						model.SetActive (true);
						model.transform.FindChild ("tom_rigged_ref:skeleton").gameObject.SetActive (true);
				}
				if (myRunnerManager.animator.isInitialized) {
						myRunnerManager.animator.Play ("run");
				}
		}

		/// <summary>
		/// Adds lives and clamps the result to 3 (life 2 + 2 gives 3); there is no lower bound.
		/// </summary>
		public void AddLife (int i)
		{
				life += i;
				if (life > 3) {
						life = 3;
				}
		}

		public void ActiveInvulnerable ()
		{
				StartCoroutine ("AfterDamage");
		}

		/// <summary>
		/// For a "gheart(Clone)" heart, the part of child index life - 1 animates, then life drops
		/// (3 plays child 2 and leaves 2); at life 1 the heart is destroyed after 0.7 s. A heart
		/// with any other name is used only at life 1. With a null heart, only life 0 acts.
		/// </summary>
		public void TakeDamage (GameObject heart)
		{
				if (heart != null) {
						if (heart.name == "gheart(Clone)") {
								if (life == 1) {
										heart.transform.GetChild (0).GetChild (0).GetComponent<Animator> ().Play ("gheart_part");
										Destroy (heart, 0.7f);
								}
								if (life == 2) {
										heart.transform.GetChild (0).GetChild (1).GetComponent<Animator> ().Play ("gheart_part");
								}

								if (life == 3) {
										heart.transform.GetChild (0).GetChild (2).GetComponent<Animator> ().Play ("gheart_part");
								}
								deathJump (); 
								myRunnerManager.SetAnimation ("hurt");
								if (RunnerProfileManager.soundManagerPlayer != null) {
										// Saves the effects volume before the clip starts, so
										// Update can restore this value afterwards.
										worldSFXVolume = RunnerProfileManager.soundManagerFx.ASource.volume;
										RunnerProfileManager.soundManagerPlayer.Play ("lost_heart", true);
								}

								life--;
						} else {
				
								if (life == 1) {
										deathJump ();
										heart.transform.GetChild (0).GetChild (0).GetComponent<Animator> ().Play ("gheart_part");
										Destroy (heart, 1.0f);
										life--;
										myRunnerManager.SetAnimation ("hurt");
										if (RunnerProfileManager.soundManagerPlayer != null) {
												worldSFXVolume = RunnerProfileManager.soundManagerFx.ASource.volume;
												RunnerProfileManager.soundManagerPlayer.Play ("lost_heart", true);
										}
								}
						}
			
				} else if (life == 0) { //game over
						// Life goes to -1, so further null-heart hits no longer match life == 0
						// and Die is not called again.
						life--;
						Die ();
				}
		}
		
		/// <summary>
		/// Does nothing unless dieMenu is assigned. Otherwise it stops the dash, music and follow
		/// camera, disables the collider and shows the death menu with its restart price.
		/// </summary>
		public void Die ()
		{
				//display die menu
				if (dieMenu != null) {
						myRunnerManager.StopDash ();
						if (RunnerProfileManager.musicManager != null) {
								RunnerProfileManager.musicManager.Pause ();
						}
						if (RunnerProfileManager.soundManagerPlayer != null) {
								RunnerProfileManager.soundManagerPlayer.Play ("defeat", true);
						}
						myRigidbody.velocity = new Vector3 (-1, -1, 5);
						runnerHandler.HandlerActivate = false;
						Camera.main.GetComponent<RunnerCameraController> ().follow = false;
						myRunnerManager.SetAnimation ("death");
						GetComponent<BoxCollider> ().enabled = false;
						dieMenu.SetActive (true);
						ingameMenu.SetActive (false);

						XMLStructure.Currencies.LocalCurrency currencyForDeath = new XMLStructure.Currencies.LocalCurrency ();
						currencyForDeath.Id = XMLStructure.Currencies.TypeOfCurrency.Energy;
						// A restart costs 1 energy in world 0 and 2 elsewhere, shown as "- 1" or
						// "- 2"; the button is disabled when CanBuy returns false.
						currencyForDeath.Amount = loader.world == 0 ? 1 : 2;
						priceRestartInDead.text = "- " + currencyForDeath.Amount.ToString ();
						Button b = priceRestartInDead.transform.GetComponentInParent<Button> ();
						if (b != null) {
								if (!ProfileManager.CanBuy (currencyForDeath, true)) {
										b.interactable = false;
								} else {
										b.interactable = true;
								}
						}
				}
		}

		public void Reset ()
		{
				if (RDM != null) {
						RDM.Reset ();
						RDM.ResetDQ ();
				}
		}

		void HandlerActivate ()
		{
				Camera.main.GetComponent<Handler> ().HandlerActivate = true;
		}

		/// <summary>
		/// Runs through Invoke from RestartGame. It freezes the body, blocks input and passes the
		/// level to the start screen's "level" animator parameter.
		/// </summary>
		void activeMenuTuto ()
		{
				this.myRigidbody.isKinematic = true;
				Camera.main.GetComponent<Handler> ().HandlerActivate = false;
				onMenu = true;
				tutoStartScreen.GetComponent<Animator> ().SetInteger ("level", level);
		}

		void activeMenuPowerUp ()
		{
				this.myRigidbody.isKinematic = true;
				Camera.main.GetComponent<Handler> ().HandlerActivate = false;
				onMenu = true;
		}

		/// <summary>
		/// Stops the runner's coroutines and dash, launches the body with velocity (1, 6, 0) under
		/// gravity, starts the invulnerable blink, and calls ResetStatus after delayAfterVoidEntry
		/// seconds.
		/// </summary>
		void deathJump ()
		{
				myRunnerManager.animator.SetLayerWeight (4, 1.0f);
				myRunnerManager.StopAllCoroutines ();
				if (myRunnerManager.Ondash ()) {
						myRunnerManager.StopDash ();
				}
				StartCoroutine (DelayAfterVoidEntry (delayAfterVoidEntry));
				this.myRigidbody.isKinematic = false;
				this.myRigidbody.velocity = Vector3.up * 6 + Vector3.right;
				this.myRigidbody.useGravity = true;
				ActiveInvulnerable ();

		}
		
		/// <summary>
		/// Freezes time; OnDisable and RestartGame set the scale back to 1.
		/// </summary>
		void pausegame ()
		{
				Time.timeScale = 0;
		}
		
		/// <summary>
		/// About one second of blinking: t falls from 1 by deltaTime. The skeleton is hidden above
		/// 0.9, shown to 0.7, hidden to 0.5 (and the collider is re-enabled), shown to 0.3, hidden
		/// to 0.1 and left hidden until the loop ends. It is then shown, and invulnerable and
		/// hurtStatus are cleared.
		/// </summary>
		IEnumerator AfterDamage ()
		{
				myRunnerManager.animator.SetLayerWeight (4, 1.0f);
				myPlayerCollision.invulnerable = true;
				myRunnerManager.hurtStatus = true;
		
				var collider = GetComponent<BoxCollider> ();
				var tomToDisable = model.transform.FindChild ("tom_rigged_ref:skeleton").gameObject;
				float t = 1;
				while (t > 0) {
						if (t > 0.9) {
								tomToDisable.SetActive (false);
						} else if (t > 0.7) {
								tomToDisable.SetActive (true);
						} else if (t > 0.5) {
								collider.enabled = true;
								tomToDisable.SetActive (false);
						} else if (t > 0.3) {
								tomToDisable.SetActive (true);
						} else if (t > 0.1) {
								tomToDisable.SetActive (false);
						}
						t -= Time.deltaTime;
						yield return null;
				}
				tomToDisable.SetActive (true);
				myPlayerCollision.invulnerable = false;
				myRunnerManager.hurtStatus = false;
				myRunnerManager.animator.SetLayerWeight (4, 0.0f);
		
				yield return null;
		}

		private IEnumerator DelayAfterVoidEntry (float t)
		{
				yield return new WaitForSeconds (t);
				myRunnerManager.ResetStatus ();
				
		}


}
