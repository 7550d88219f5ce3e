/*
 * Runs a tap-to-defend mini-game for a building emergency: enemies spawn on a circle around a
 * target and walk inward until tapped or until they reach it. launchMicroGame switches the game
 * phase, focuses the camera, calls InitGame to load the rules and choose an enemy, and opens the
 * intro dialogue. FixedUpdate then spawns units, which report back through DestroyUnit and
 * TakeDamage. Win, Loose and QuitMigroGame return to the Play phase, call restartMicroGame and
 * deactivate this object.
 */
using UnityEngine;
using System.Collections.Generic;
using static XMLStructure;
using UnityEngine.UI;

public class CityBuilderMicroGame : MonoBehaviour {


	public CityBuilderManager CBM;

	public Text countEnemyHud,
	textIntro,
	textToPay,
	textToPricePay;

	public float speed,
	distanceKill,
	timerStart,
	distanceSpawn,
	distanceNextWave;

	public int 
	life = 3,
	nbEnemy = 50,
	nbWave = 5;

	int currentWave;

	public float timeSpawn = 0.2f;
	float timerSpawn;

	public List<GameObject> listEnemy,
	listModelEnemy;

	public GameObject target,
	targetCanvas3D;

	GameObject modelEnemy;

	MicroGame.Enemy myEnemy;

	int nbEnemyKill,
	nbEnemySpawn;

	public GameObject hudInGame,
	hudMicroGame;

	Building currentBuilding;

	public Image 
	life1Hud,
	life2Hud,
	life3Hud,
	iconeEnemyHud,
	iconeBuildingHud;

	public string messageWin,
	messageEnd;

	public Button payToWin;

	/// <summary>
	/// Nothing advances while the shared dialogue is open, so the intro and win dialogues freeze
	/// the countdown and spawning. Once timerStart runs out, one enemy spawns each time timerSpawn
	/// reaches timeSpawn. With 0.2 s and a 0.02 s fixed step, that is one enemy every ten steps, so
	/// 50 enemies take about ten seconds.
	/// </summary>
	void FixedUpdate()
	{
		if (CBM.dial.dialGo.activeSelf)
			return;
		
		if (CBM.CurrentGamePhase == CityBuilderManager.GamePhase.MicroGame)
		{
			if(timerStart >= 0)
			{
				timerStart -= Time.fixedDeltaTime;
			}
			else
			{
				if (nbEnemySpawn < nbEnemy)
				{
					timerSpawn += Time.fixedDeltaTime;
					
					if (timerSpawn >= timeSpawn)
					{
						timerSpawn = 0;
						nbEnemySpawn ++;
						newEnemy();
					}
				}
				countEnemyHud.text = (nbEnemy - nbEnemyKill).ToString();
			}
		}
	}

	public void SetText(string v)
	{
		textIntro.text = v;

		if (!textIntro.gameObject.activeSelf) 
		{
			textIntro.gameObject.SetActive(true);
		} 
		else if (textIntro.color.a < 1f)
		{
			Color myColor = textIntro.color;
			myColor.a = 1f;
			textIntro.color = myColor;
		}
	}
	
	public void QuitMigroGame()
	{
		CBM.CurrentGamePhase = CityBuilderManager.GamePhase.Play;
		CityBuilderManager.AudioMusic.Play ("music_ingame_city");
		restartMicroGame ();
		
		gameObject.SetActive (false);
		
		currentBuilding.CleanEmergency(false);
		
		CBM.dial.ActiveMask(false);
	}
	
	/// <summary>
	/// This costs 2 hard currency, the same threshold launchMicroGame uses to enable the pay
	/// button; with less, nothing happens.
	/// </summary>
	public void PayToWin()
	{
		List<Currencies.LocalCurrency> hardCurrency = ProfileManager.currentCurrencies.listOfCurrency.FindAll(x => x.Id == Currencies.TypeOfCurrency.Hard);
		
		if (hardCurrency.Find(x => x.Id == Currencies.TypeOfCurrency.Hard).Amount >= 2)
		{
			CBM.DebitCurrencyCB(Currencies.TypeOfCurrency.Hard, 2);
			Win ();
		}
	}

	public void HideText()
	{
		if(textIntro.gameObject.activeSelf)
		{
			textIntro.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Units that reached the target are counted here as well as tapped ones. When the count
	/// reaches nbEnemy the round is won; otherwise the unit is only dropped from listEnemy, because
	/// it destroys its own GameObject.
	/// </summary>
	public void DestroyUnit(GameObject enemy)
	{
		nbEnemyKill ++;

		if (nbEnemyKill >= nbEnemy) 
		{
			Win();
		} 
		else 
		{
			listEnemy.Remove (enemy);		
		}
	}

	/// <summary>
	/// b is stored before InitGame, because InitGame reads and writes its EnemyMicroGame to choose
	/// the enemy. The chosen enemy then supplies the intro dialogue's character, text and icon.
	/// </summary>
	public void launchMicroGame(Building b)
	{	
		CityBuilderManager.AudioMusic.Play ("music_microgame");
		CBM.CurrentGamePhase = CityBuilderManager.GamePhase.MicroGame;
		
		CBM.CurrentCameraHolder.refHandler.HandlerActivate = false;
		CBM.CurrentCameraHolder.Focus(b.gameObject);
		
		currentBuilding = b;
		
		gameObject.SetActive(true);
		
		List<Currencies.LocalCurrency> hardCurrency = ProfileManager.currentCurrencies.listOfCurrency.FindAll(x => x.Id == Currencies.TypeOfCurrency.Hard);
	
		// Below 2 hard currency, the pay-to-win button is disabled and its price labels turn red;
		// otherwise they are enabled and white.
		if(hardCurrency.Find(x => x.Id == Currencies.TypeOfCurrency.Hard).Amount < 2)
		{
			if(payToWin != null)
				payToWin.interactable = false;
			if(textToPay != null)
				textToPay.color = Color.red;
			if(textToPricePay != null)
				textToPricePay.color = Color.red;
		}
		else
		{
			if(payToWin != null)
				payToWin.interactable = true;
			if(textToPay != null)
				textToPay.color = Color.white;
			if(textToPricePay != null)
				textToPricePay.color = Color.white;
		}
		
		iconeBuildingHud.sprite = Resources.Load<Sprite>(ShopManagerV2.GetThumbPath(b, 1));
		
		InitGame ();
		
		CBM.dial.SetDialogueCharacter(myEnemy.npc);
		CBM.dial.SetPositionDial(CityBuilderDial.PosDial.mid);
		CBM.dial.SetText(myEnemy.label, string.Empty, string.Empty);
		CBM.dial.actionAfterDial = CityBuilderDial.AfterDial.microGame;
		CBM.dial.objAfterDial = gameObject;
		CBM.dial.SetActive(true);
		CBM.dial.ActiveCollect(false);
		CBM.dial.ActiveReward(false);
		CBM.dial.ActiveObjectifCounter(false);
		
		CBM.dial.SetIcon ("Icons/" + myEnemy.name);
	}

	/// <summary>
	/// This variant focuses on the building named relic_reception in the first plot. It does not
	/// set currentBuilding, so InitGame relies on the building set by an earlier launch.
	/// </summary>
	public void launchMicroGame()
	{	
		CityBuilderManager.AudioMusic.Play ("music_microgame");
		CBM.CurrentGamePhase = CityBuilderManager.GamePhase.MicroGame;
		
		CBM.CurrentCameraHolder.refHandler.HandlerActivate = false;
		CBM.CurrentCameraHolder.Focus(CBM.Plots[0].Buildings.Find(x => x.name == "relic_reception").gameObject);
		
		gameObject.SetActive(true);
		
		InitGame ();
		
		CBM.dial.SetDialogueCharacter(myEnemy.npc);
		CBM.dial.SetPositionDial(CityBuilderDial.PosDial.mid);
		CBM.dial.SetText(myEnemy.label, string.Empty, string.Empty);
		CBM.dial.actionAfterDial = CityBuilderDial.AfterDial.microGame;
		CBM.dial.objAfterDial = gameObject;
		CBM.dial.SetActive(true);
		CBM.dial.ActiveCollect(false);
		CBM.dial.ActiveReward(false);
		CBM.dial.ActiveObjectifCounter(false);
	}

	/// <summary>
	/// On a loss the building's EnemyMicroGame is kept, so a retry faces the same enemy, and
	/// CleanEmergency receives false.
	/// </summary>
	public void Loose()
	{	
		CBM.CurrentGamePhase = CityBuilderManager.GamePhase.Play;
		CityBuilderManager.AudioMusic.Play ("music_ingame_city");
		restartMicroGame ();
		
		gameObject.SetActive (false);
		
		currentBuilding.CleanEmergency(false);

		CBM.dial.ActiveMask(false);
	}

	/// <summary>
	/// Normalising a sample from the unit disc gives a random direction, scaled to radius in the XY
	/// plane. A zero sample stays zero after Normalize and yields the origin.
	/// </summary>
	public Vector3 RandomOnUnitCircle2(float radius) {
		Vector2 ret = Random.insideUnitCircle;
		ret.Normalize();
		ret*= radius;
		Vector3 vec3 = new Vector3(ret.x, ret.y, 0);
		return vec3;
	}

	/// <summary>
	/// The intro text hides after 2.5 s, just before the 2.6 s start timer set by InitGame runs
	/// out.
	/// </summary>
	public void StartGame()
	{
		hudInGame.SetActive (false);
		hudMicroGame.SetActive (true);
		Invoke ("HideText", 2.5f);
		Invoke ("newWave", 2.5f);
		currentWave ++;
	}

	/// <summary>
	/// Each hit dims one life icon, from the third down to the first, for a remaining life of 2, 1
	/// or 0. At zero the round is lost; otherwise reaching the kill target still wins.
	/// </summary>
	public void TakeDamage()
	{
		life -= 1;

		if (life == 2) 
		{
			life3Hud.color = new Color(0.3f, 0.3f, 0.3f, 255);
		} 
		else if (life == 1) 
		{
			life2Hud.color = new Color(0.3f, 0.3f,0.3f, 255);
		}
		else if (life == 0) 
		{
			life1Hud.color = new Color(0.3f, 0.3f, 0.3f, 255);
		}

		if (life <= 0) 
		{
			Loose();
		}
		else
		{
			if(nbEnemyKill >= nbEnemy)
			{
				Win();
			}
		}
	}

	/// <summary>
	/// The reward is the camping level times 5 smileys, so level 6 gives 30. The credit itself is
	/// deferred to CreditReward, which runs when the dialogue finishes. Clearing EnemyMicroGame
	/// makes the next emergency pick a new random enemy.
	/// </summary>
	public void Win()
	{
		CBM.dial.SetText(CityBuilderProfileManager.MicroGame.rules.dialEnd,"","");
		CBM.dial.actionAfterDial = CityBuilderDial.AfterDial.functionCall;
		CBM.dial.funcAfterDial = CreditReward;
		CBM.dial.SetRewardIcon(Currencies.TypeOfCurrency.Smiley);
		
		CBM.dial.SetReward(((CityBuilderProfileManager.GetLevelCamping()) * 5).ToString());
		CBM.dial.ActiveReward(true);
		
		CBM.dial.objAfterDial = null;
		
		CBM.dial.SetActive(true);
		
		CBM.CurrentGamePhase = CityBuilderManager.GamePhase.Play;
		CBM.GetComponent<CityBuilderMissionManager>().DisasterMission("microGame");
		restartMicroGame ();
		CityBuilderManager.AudioMusic.Play ("music_ingame_city");
		
		currentBuilding.EnemyMicroGame = string.Empty;
		
		gameObject.SetActive(false);
		
		currentBuilding.CleanEmergency(true);
	}

	public void CreditReward()
	{	
		CBM.CreditCurrencyCB(Currencies.TypeOfCurrency.Smiley, CityBuilderProfileManager.GetLevelCamping () * 5, true);
	}

	/// <summary>
	/// The count starts from the low-level count and gains one enemy per camping level above
	/// limiteNbLowLevel, capped at MaxEnemy. For example, a base of 10, a threshold of 5 and level
	/// 8 give 10 + 3 = 13.
	/// </summary>
	void CalculNbEnemy()
	{	
		nbEnemy = CityBuilderProfileManager.MicroGame.rules.limiteNbEnemyLowLevel;
		
		if (CityBuilderProfileManager.PlayerSave.player.levelCamping > CityBuilderProfileManager.MicroGame.rules.limiteNbLowLevel)
		{
			nbEnemy += CityBuilderProfileManager.PlayerSave.player.levelCamping - CityBuilderProfileManager.MicroGame.rules.limiteNbLowLevel;
		}
		
		if (nbEnemy > CityBuilderProfileManager.MicroGame.rules.MaxEnemy)
		{
			nbEnemy = CityBuilderProfileManager.MicroGame.rules.MaxEnemy;
		}
	}

	/// <summary>
	/// An enemy already stored on the building is reused; otherwise one is drawn at random and
	/// stored. Its name selects the prefab and HUD icon to load.
	/// </summary>
	void InitGame()
	{
		CBM.dial.ActiveMask(true);
		life = CityBuilderProfileManager.MicroGame.rules.nbLife;
		CalculNbEnemy ();
		
		if(currentBuilding.EnemyMicroGame != string.Empty)
			myEnemy = CityBuilderProfileManager.MicroGame.listEnemy.Find(x => x.name == currentBuilding.EnemyMicroGame);
		else
		{
			myEnemy = CityBuilderProfileManager.MicroGame.listEnemy[Random.Range(0, CityBuilderProfileManager.MicroGame.listEnemy.Count)];
			currentBuilding.EnemyMicroGame = myEnemy.name;
		}
		
		modelEnemy = Resources.Load("City Builder/Prefabs/MicroGame/" + myEnemy.name) as GameObject;
		
		iconeEnemyHud.sprite = Resources.Load<Sprite>("City Builder/Thumb/Icons/" + myEnemy.name);
		
		distanceSpawn = CityBuilderProfileManager.MicroGame.rules.distanceSpawn;
		distanceNextWave = (CityBuilderProfileManager.MicroGame.rules.distanceSpawn/2) + myEnemy.speed;
		distanceKill = CityBuilderProfileManager.MicroGame.rules.DistanceDead;
		
		nbWave = CityBuilderProfileManager.MicroGame.rules.nbWave;
		currentWave = 0;
		nbEnemyKill = 0;
		
		life1Hud.color = Color.white;
		life2Hud.color = Color.white;
		life3Hud.color = Color.white;
		speed = myEnemy.speed;
		
		nbEnemySpawn = 0;
		timerStart = 2.6f;
		
		restartMicroGame ();
	}

	/// <summary>
	/// The new unit is parented under this object, turned toward the 3D canvas target and given its
	/// speed, target, kill distance and a back-reference for reporting.
	/// </summary>
	void newEnemy()
	{
		GameObject newEnemy = Instantiate(modelEnemy);
		newEnemy.transform.SetParent(transform);
		newEnemy.transform.localPosition = RandomOnUnitCircle2(distanceSpawn);
		newEnemy.transform.localScale = Vector3.one;

		newEnemy.transform.LookAt(targetCanvas3D.transform.position, - Camera.main.transform.forward);

		CityBuilderMicroUnit iBMU = newEnemy.GetComponent<CityBuilderMicroUnit>();
		iBMU.speed = speed;
		iBMU.targetPos = target.transform.localPosition;
		iBMU.distanceKill = distanceKill;
		iBMU.microGame = this;

		listEnemy.Add (newEnemy);
		listEnemy.Reverse();

		if(myEnemy.name == "emergency_3")
		{
			newEnemy.transform.FindChild("holder").localScale = Vector3.one * 50;
		}
		else
		{
			newEnemy.transform.FindChild("holder").localScale = Vector3.one * 35;
		}
	}

	void newWave()
	{
	}

	/// <summary>
	/// Every tracked unit is destroyed and the list emptied, life and the counters are reset, and
	/// the in-game HUD comes back.
	/// </summary>
	void restartMicroGame()
	{
		for(int i=0; i < listEnemy.Count; i++)
			Destroy(listEnemy[i]);

		listEnemy.Clear();

		life = 3;
		currentWave = 0;
		nbEnemyKill = 0;

		hudInGame.SetActive (true);
		hudMicroGame.SetActive (false);
	}
}
