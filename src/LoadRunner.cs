/*
 * Builds Runner levels at runtime from one parsed XML track file. LoadLvl is reached from Load,
 * RestartLevel, NextLevel or OnEnable; it tears down the previous level, turns camera control and
 * input on, and calls ConstructLvl. ConstructLvl creates a level root under scenes and a number of
 * sections derived from endPosition in steps of 20. For each section it calls one Load* helper per
 * non-empty object list, and each helper fills a named group under sections[i] with prefab
 * instances at the XML coordinates. Level indices are flat, nine per world, and the current index
 * also sets the energy price of restarting and advancing. LoadXml must have run before any level
 * is built.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
public class LoadRunner : MiniGameLoader {
    /// <summary>
    /// Parsed track data for every level, filled by LoadXml in OnEnable and read by each LoadLvl,
    /// so it must be set before the first build.
    /// </summary>
    private XMLStructure.Runner xmlRunner;

    public PlayerManager pm;
    public GameObject scenes;
    /// <summary>
    /// Flat index of the level last passed to LoadLvl; restart and next-level prices and
    /// NextLevel's target are derived from it.
    /// </summary>
    int current;
    /// <summary>
    /// Written by ConstructLvl together with mLevel as index / 9 and index % 9, so index 13 gives
    /// mworld 1 and mLevel 4.
    /// </summary>
    public int mworld;
    public int mLevel;
    /// <summary>
    /// Holds the RunnerCameraController and RunnerHandler that LoadLvl switches on and
    /// DestroyCurrent switches off.
    /// </summary>
    public GameObject MC;
    /// <summary>
    /// When set, OnEnable builds every level in turn, and LoadLvl skips resetting the player and
    /// camera.
    /// </summary>
    public bool allLevel;
    /// <summary>
    /// Section roots of the level being built, reallocated by ConstructLvl; every Load* helper
    /// parents its group to sections[i].
    /// </summary>
    public GameObject[] sections;
    public GameObject screenEnd;
    public RunnerTutorialManagerV2 tutoManager;
    public RunnerProfileManager Rpf;
    public GameObject defeat;

    /// <summary>
    /// Prefab references filled by LoadResources, which ConstructLvl calls again before every
    /// build.
    /// </summary>
    GameObject targetPrefab;
    GameObject borderPrefab;
    GameObject piquePrefab;
    GameObject heartPrefab;
    GameObject moveCoinPrefab;
    GameObject wayPoint;
    GameObject coinPrefab;
    GameObject enemyPrefab;
    GameObject groundPrefab;
    GameObject pillarPrefab;
    GameObject superCoinPrefab;
    GameObject enemy_MovePrefab;
    GameObject button_coinsPrefab;
    GameObject bMEPrefab;
    GameObject sEPrefab;

    /// <summary>
    /// Stays -1 until the first ConstructLvl, then holds index / 9, the same value as mworld.
    /// </summary>
    public int world = -1;


    void OnEnable() {
        LoadXml();
        if(allLevel)
        {
            // Builds indices 0 to 26, which under the nine-per-world split are worlds 0 to 2; each
            // LoadLvl call first runs DestroyCurrent on the scenes root.
            for (int i = 0; i < 27; i++)
            {
                LoadLvl(i);
            }
        }

    }
	
	/// <summary>
	/// Loads each fixed-path prefab from Runner/Prefabs in a Resources folder; a missing asset
	/// leaves its field null, which only shows when a helper instantiates it. Tutorial and prop
	/// prefabs are loaded by name in their own helpers instead.
	/// </summary>
	public void LoadResources(){
        targetPrefab = Resources.Load<GameObject>("Runner/Prefabs/target");
        piquePrefab = Resources.Load<GameObject>("Runner/Prefabs/Spikes");
        heartPrefab = Resources.Load<GameObject>("Runner/Prefabs/heart");
        moveCoinPrefab = Resources.Load<GameObject>("Runner/Prefabs/Coin_Move");
        wayPoint = Resources.Load<GameObject>("Runner/Prefabs/waypoint");
        coinPrefab = Resources.Load<GameObject>("Runner/Prefabs/coin");
        enemyPrefab = Resources.Load<GameObject>("Runner/Prefabs/Enemy");
        groundPrefab = Resources.Load<GameObject>("Runner/Prefabs/Ground");
        pillarPrefab = Resources.Load<GameObject>("Runner/Prefabs/Pillar");
        borderPrefab = Resources.Load<GameObject>("Runner/Prefabs/border");
        superCoinPrefab = Resources.Load<GameObject>("Runner/Prefabs/superCoin");
        enemy_MovePrefab = Resources.Load<GameObject>("Runner/Prefabs/Enemy_Move");
        button_coinsPrefab = Resources.Load<GameObject>("Runner/Prefabs/Button+coins");
        bMEPrefab = Resources.Load<GameObject>("Runner/Prefabs/Button+Move Enemy");
        sEPrefab = Resources.Load<GameObject>("Runner/Prefabs/Button+SuperEnemy");
    }

	
	/// <summary>
	/// Charges energy before rebuilding the same level: 1 for indices 0 to 8 (world 0) and 2
	/// otherwise. If DebitCurrency returns false, the defeat and end screens stay up and nothing is
	/// reloaded.
	/// </summary>
	public void RestartLevel(){
        int cost = 0;
        if (current < 9)
        {
            cost = 1;
        }
        else {
            cost = 2;
        }
        if(ProfileManager.DebitCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, cost))
        {
            defeat.SetActive(false);
            screenEnd.SetActive(false);
            tutoManager.setMyLevelTuto(current);
            LoadLvl(current);
            
        }
	}

    /// <summary>
    /// Uses the same price rule as RestartLevel, so callers can show the cost first; for example,
    /// current 12 gives 2.
    /// </summary>
    public int GetRestartCost()
    {
        return (current < 9 ? 1 : 2);
    }
	/// <summary>
	/// Removes only the first child of scenes, which is where ConstructLvl parents each level root.
	/// The tutorial is set to 10 even when no level exists.
	/// </summary>
	public void DestroyCurrent()
    {
        tutoManager.setMyLevelTuto(10);
        if (scenes != null && scenes.transform.childCount > 0){
			Destroy(scenes.transform.GetChild(0).gameObject);
			// Camera control, input and the switch to menu music happen only when a level was
			// actually present.
			MC.GetComponent<RunnerCameraController>().enabled=false;
            MC.GetComponent<RunnerHandler>().HandlerActivate = false;

            if (RunnerProfileManager.musicManager != null)
            {
                RunnerProfileManager.musicManager.Play("music_menu_runner", true);
                RunnerProfileManager.musicManager.Play(true);
            }
		}
	}
	
	/// <summary>
	/// Performs a full level switch: exports currencies, tears down the old level, starts gameplay
	/// music, enables camera and input, records index as current, then builds. The tutorial is
	/// shown and pointed at the new level only after construction.
	/// </summary>
	public void LoadLvl(int index)
    {
		ProfileManager.ExportCurrencies();
        DestroyCurrent();
        if (RunnerProfileManager.musicManager != null)
        {
            RunnerProfileManager.musicManager.Play("music_ingame_runner", true);
        }
        MC.GetComponent<RunnerCameraController>().enabled=true;
        MC.GetComponent<RunnerHandler>().HandlerActivate = true;
        current=index;
        if(ConstructLvl(xmlRunner,index)==false){
               ConstructLvl(xmlRunner,5);
                index=5;
                }
        // In all-levels mode only construction runs; otherwise the player is reset, the level is
        // started and the main camera is put back at the fixed start point (4.6, 4, -30).
        if (allLevel == false)
        {
            pm.RestartGame();
            pm.transform.GetComponent<RunnerManager>().StartLevel();
            Camera.main.transform.position = new Vector3(4.6f, 4f, -30.0f);
        }
        tutoManager.tuto.SetActive(true);
        tutoManager.setMyLevelTuto(current);
    }

    /// <summary>
    /// Rebuilds from the player's stored world and level, so world 2, level 3 gives index 21;
    /// nothing happens while either is still -1.
    /// </summary>
    public void LoadLvl()
    {
        if (pm.world != -1 && pm.level != -1)
            LoadLvl(pm.world * 9 + pm.level);
    }

	/// <summary>
	/// Parses Runner/XML/exportTrack through XMLManager into xmlRunner.
	/// </summary>
	public void LoadXml()
    {
    	string path = string.Format("Runner/XML/{0}","exportTrack");
    	xmlRunner = XMLManager.OpenXml<XMLStructure.Runner>(path);

	}
	
	/// <summary>
	/// Charges 2 energy while current is below 9 and 4 after that, then loads current + 1. From
	/// index 8 the next index is 9 (world 1, level 0), and the price follows the level being left.
	/// </summary>
	public void NextLevel(){
		int currency = 0;
        if (current < 9)
        {
            currency = 2;
        }
        else {
            currency = 4;
        }
        if(ProfileManager.DebitCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, currency))
        {
            screenEnd.SetActive(false);
            LoadLvl(current+1);
        }
	}

    public void test()
    {
        Debug.Log("test");
    }

    void InitEndScreen()
    {
    }	

		
	/// <summary>
	/// Spawns each spike at its XML position under a Spikes group, named by its Id.
	/// </summary>
	void LoadPique(XMLStructure.Runner.Section mySection,int i)
	{
		GameObject goPique = new GameObject("Spikes");
		// A new GameObject starts at the world origin, and assigning Transform.parent keeps world
		// position, so groups and their children sit at the absolute XML coordinates rather than
		// at offsets from the section's PosX.
		goPique.transform.parent = sections[i].transform;
		// Only the groups of sections 0 to 2 start active; in a 7-section level, the groups of
		// sections 3 to 6 are created disabled. Most helpers below repeat this rule.
		if (i >= 3) {
			goPique.SetActive(false);
				}



		int NbrPique = mySection.ListOfPique.Count;
		for (int j = 0; j< NbrPique; j++)
		{	

			XMLStructure.Runner.pique piqueCourant = mySection.ListOfPique[j];
			GameObject pique = GameObject.Instantiate(piquePrefab) as GameObject;
			pique.transform.position = new Vector3(piqueCourant.PosX, piqueCourant.PosY, 0);
			pique.name = (piqueCourant.Id);

			pique.transform.parent = goPique.transform;

		}
	}
	

	/// <summary>
	/// Same pattern as LoadPique, with heart prefabs under a Lifes group.
	/// </summary>
	void LoadLife(XMLStructure.Runner.Section mySection,int i)
	{
		GameObject goLife = new GameObject("Lifes");
		goLife.transform.parent = sections[i].transform;
		if (i >= 3) {
			goLife.SetActive(false);
				}



		int NbrLife = mySection.ListOfLife.Count;
		
		for (int j = 0; j< NbrLife; j++)
		{	

			XMLStructure.Runner.life lifeCourant = mySection.ListOfLife[j];
			GameObject life = GameObject.Instantiate(heartPrefab) as GameObject;
			life.transform.position = new Vector3(lifeCourant.PosX, lifeCourant.PosY, 0);
			life.name = (lifeCourant.Id);

			life.transform.parent = goLife.transform;
		}
	}


	/// <summary>
	/// Each moving coin prefab has a coin child driven by EnemyBehaviour and Navigation and a
	/// waypoint child holding its path. The XML supplies the speed, the wait per waypoint and the
	/// path, which needs at least two entries, because the first two overwrite the prefab's first
	/// two waypoint children.
	/// </summary>
	void LoadMoveCoin(XMLStructure.Runner.Section mySection,int i)
	{
		GameObject goMoveCoin = new GameObject("Coins_Move");
		goMoveCoin.transform.parent = sections[i].transform;
		if (i >= 3) {
			goMoveCoin.SetActive(false);
				}


		int moveCoinC = mySection.ListOfMoveCoin.Count;
		
		for (int j = 0; j< moveCoinC; j++)
		{	

			XMLStructure.Runner.moveCoin currentMoveCoin = mySection.ListOfMoveCoin[j];
			GameObject moveC = GameObject.Instantiate(moveCoinPrefab) as GameObject;
			moveC.transform.position = new Vector3(currentMoveCoin.PosX, currentMoveCoin.PosY, 0);
			moveC.name = currentMoveCoin.Id;

			Transform moveableCoin = moveC.transform.FindChild("coin");
			moveableCoin.GetComponent<EnemyBehaviour>().timeStayWP = currentMoveCoin.timeStayWp;
			moveableCoin.GetComponent<Navigation>().speed = currentMoveCoin.speed;


			var wayPoints = moveC.transform.FindChild("waypoint").gameObject;

			wayPoints.transform.GetChild(0).transform.position = new Vector3(currentMoveCoin.ListOfWaypoint[0].PosX,currentMoveCoin.ListOfWaypoint[0].PosY,0);
			wayPoints.transform.GetChild(1).transform.position = new Vector3(currentMoveCoin.ListOfWaypoint[1].PosX,currentMoveCoin.ListOfWaypoint[1].PosY,0);

			// Only the waypoints appended below are added to this list in this method.
			List<Transform> wPositions = moveableCoin.GetComponent<EnemyBehaviour>().wayPoints;
			
			// childCount both ends the loop and selects the next XML entry, so each new waypoint
			// must be parented inside the loop or the loop never ends. With 4 XML waypoints and 2
			// prefab children, entries 2 and 3 are created.
			while(wayPoints.transform.childCount < currentMoveCoin.ListOfWaypoint.Count)
			{
				GameObject go = GameObject.Instantiate(wayPoint) as GameObject;
				XMLStructure.Runner.waypoint currentWaypoint = currentMoveCoin.ListOfWaypoint[wayPoints.transform.childCount];
				go.transform.position = new Vector3(currentWaypoint.PosX, currentWaypoint.PosY, 0);
				wPositions.Add(go.transform);
				
				go.transform.parent = wayPoints.transform;
			}

			
			moveC.transform.parent = goMoveCoin.transform;
						
		}
	}
    /// <summary>
    /// Unlike the other groups, Target is active in every section. Each target sits at z 0.1 and is
    /// added to pm.RDM.RM.targets.
    /// </summary>
    void LoadTarget(XMLStructure.Runner.Section mySection, int i)
    {
        GameObject goTarget = new GameObject("Target");
        goTarget.transform.parent = sections[i].transform;
        goTarget.SetActive(true);

        int NbrTarget = mySection.ListOfTarget.Count;
        for (int j = 0; j < NbrTarget; j++)
        {
            GameObject target = GameObject.Instantiate(targetPrefab) as GameObject;
            XMLStructure.Runner.target targetCourant = mySection.ListOfTarget[j];
            target.transform.position = new Vector3(targetCourant.PosX, targetCourant.PosY, 0.1f);
            target.name = (targetCourant.Id);
            target.transform.parent = goTarget.transform;
            pm.RDM.RM.targets.Add(target);
        }
    }
	/// <summary>
	/// Plain coins under a Coins group, placed at z 0.1 like targets and super coins.
	/// </summary>
	void LoadCoins(XMLStructure.Runner.Section mySection,int i)
	{	
		GameObject goCoin = new GameObject("Coins");
		goCoin.transform.parent = sections[i].transform;
		if (i >= 3) {
			goCoin.SetActive(false);
				}

		int NbrCoin = mySection.ListOfCoins.Count;
		for (int j = 0; j< NbrCoin; j++)
		{	
			GameObject coin = GameObject.Instantiate(coinPrefab) as GameObject;
			XMLStructure.Runner.coin coinCourant = mySection.ListOfCoins[j];
			coin.transform.position = new Vector3(coinCourant.PosX, coinCourant.PosY, 0.1f);
			coin.name = (coinCourant.Id);
			coin.transform.parent = goCoin.transform;
		}
	}
	
	/// <summary>
	/// Static enemies: besides position and Id, copies the type, current transformation and jeton
	/// value into the prefab's EnemyInfo.
	/// </summary>
	void LoadEnemy(XMLStructure.Runner.Section mySection,int i)
	{
		GameObject goEnemy = new GameObject("Enemies");
		goEnemy.transform.parent = sections[i].transform;
		if (i >= 3) {
			goEnemy.SetActive(false);
				}

		int NbrEnemy = mySection.ListOfEnemys.Count;
		for (int j = 0; j<NbrEnemy; j++)
		{
			XMLStructure.Runner.enemy enemyCourant= mySection.ListOfEnemys[j];
			
			GameObject enemy = GameObject.Instantiate(enemyPrefab) as GameObject;
			EnemyInfo enemyInf = enemy.GetComponent<EnemyInfo>();
			
			enemy.transform.position = new Vector3(enemyCourant.PosX,enemyCourant.PosY,(float)0);
			enemy.name = enemyCourant.Id;
			
			enemyInf.superEnemy = enemyCourant.typeOfEnemy;
			enemyInf.currentTransformation = enemyCourant.currentTransformation;
			enemyInf.jeton = enemyCourant.jetonValue;
			
			enemy.transform.parent = goEnemy.transform;
		}
	}
	
	
	/// <summary>
	/// Ground blocks rest on y 0 and are stretched on X by ScaleX, with collider width ColliderX;
	/// this group stays active in every section.
	/// </summary>
	void LoadBlocs(XMLStructure.Runner.Section mySection,int i)
	{
		GameObject goGround = new GameObject("Ground_Main");
		goGround.transform.parent = sections[i].transform;
		
		int NbrBlocs = mySection.ListOfBlock.Count;
		for (int j = 0; j < NbrBlocs; j++){
			XMLStructure.Runner.block blocCourant= mySection.ListOfBlock[j];
			GameObject bloc;
			// Uses a pillar only when the collider is at most 1 wide and ScaleX truncates to 1,
			// that is, 1 ≤ ScaleX < 2. ColliderX 0.8 with ScaleX 1.5 gives a pillar; with ScaleX
			// 0.9, (int) gives 0 and the block is ground.
			if (blocCourant.ColliderX <= 1.0f && (int)blocCourant.ScaleX == 1){
				bloc = GameObject.Instantiate(pillarPrefab) as GameObject;
			}else{
				bloc = GameObject.Instantiate(groundPrefab) as GameObject;
			}
			
			// Blocks with ScaleX up to 0.2 hide the mesh of the prefab's first child, so that
			// prefab needs at least one child.
			if (blocCourant.ScaleX <= 0.2){
				var leftSquare = bloc.transform.GetChild(0).GetComponent<MeshRenderer>();
				leftSquare.enabled = false;
			}
			
			bloc.transform.position = new Vector3(blocCourant.PosX,(float)0,(float)0);
			bloc.transform.localScale = new Vector3(blocCourant.ScaleX,1,1);
			bloc.GetComponent<BoxCollider>().size = new Vector3(blocCourant.ColliderX,1,1);
			bloc.name = blocCourant.Id;
			
			bloc.transform.parent = goGround.transform;
		}
	}
	
	/// <summary>
	/// Instantiates each tutorial prefab by its XML name at the world origin; each name must match
	/// a prefab under Runner/Prefabs. This group is never deactivated.
	/// </summary>
	void LoadTuto(XMLStructure.Runner.Section mySection,int i)
	{
		GameObject goTuto = new GameObject("Tuto");
		goTuto.transform.parent = sections[i].transform;
		
		int NbrTuto = mySection.ListOfTuto.Count;
		for (int j = 0; j < NbrTuto; j++){
			XMLStructure.Runner.Tuto tuCourant= mySection.ListOfTuto[j];
			GameObject tuto = GameObject.Instantiate(Resources.Load("Runner/Prefabs/"+tuCourant.Prefab,typeof(GameObject))) as GameObject ;
			
			tuto.transform.position = new Vector3(0,0,0);
			
			tuto.name =(tuCourant.Id);
			
			tuto.transform.parent = goTuto.transform;
		}
	}
	
	/// <summary>
	/// Props are placed by PosX only, on y 0.
	/// </summary>
	void LoadProps(XMLStructure.Runner.Section mySection,int i)
	{
		GameObject goProps = new GameObject("Props");
		goProps.transform.parent = sections[i].transform;
		if (i >= 3){
			goProps.SetActive(false);
		}
		
		int NbrProps = mySection.ListOfProps.Count;
		for (int j = 0; j < NbrProps; j++){
			XMLStructure.Runner.props pCourant = mySection.ListOfProps[j];
			
			Object prop0 = Resources.Load("Runner/Prefabs/"+pCourant.Prefab);
			// A missing prefab logs an error, and break ends the whole loop, so every remaining
			// prop of this section is skipped, not just the missing one.
			if (prop0 == null){
				Debug.LogError("props merde "+pCourant.Prefab);
				break;
			}
			GameObject gameobject = GameObject.Instantiate(Resources.Load("Runner/Prefabs/"+pCourant.Prefab,typeof(GameObject))) as GameObject ;
			
			gameobject.transform.position = new Vector3(pCourant.PosX,0,0);
			
			gameobject.name =(pCourant.Id);
			
			gameobject.transform.parent = goProps.transform;
		}
	}

	/// <summary>
	/// Borders are positioned and scaled on X only and rest on y 0, like blocks.
	/// </summary>
	void LoadBorder(XMLStructure.Runner.Section mySection, int i)
	{
		GameObject goBorder = new GameObject("Ground_Borders");
		goBorder.transform.parent = sections [i].transform;
		if (i >= 3) {
			goBorder.SetActive(false);
				}

		int NbrBorders = mySection.ListOfBorder.Count;
		for (int j = 0; j < NbrBorders; j++) {
			XMLStructure.Runner.border BorderCourant = mySection.ListOfBorder [j];
			GameObject border = GameObject.Instantiate (borderPrefab) as GameObject;
			border.transform.position = new Vector3 (BorderCourant.PosX, 0, 0);
			border.transform.localScale = new Vector3 (BorderCourant.ScaleX, 1, 1);
			border.name = (BorderCourant.Id);
						
			border.transform.parent = goBorder.transform;
						
		}
	}

	/// <summary>
	/// Also copies each super coin's Value into its SuperCoin component.
	/// </summary>
	void LoadSuperCoin(XMLStructure.Runner.Section mySection,int i)
	{
		GameObject goSuperCoin = new GameObject("SuperCoins");
		goSuperCoin.transform.parent = sections[i].transform;
		if (i >= 3) {
			goSuperCoin.SetActive(false);
		}

		int nbSuperCoin = mySection.ListOfSuperCoin.Count;
		
		for (int j = 0; j< nbSuperCoin; j++)
		{	
			XMLStructure.Runner.superCoin superCoinCourant = mySection.ListOfSuperCoin[j];
			GameObject superC = GameObject.Instantiate(superCoinPrefab) as GameObject;
			superC.transform.position = new Vector3(superCoinCourant.PosX, superCoinCourant.PosY, 0.1f);
			
			superC.name = (superCoinCourant.Id);
			superC.GetComponent<SuperCoin>().valueSuperCoin = superCoinCourant.Value;
			superC.transform.parent = goSuperCoin.transform;
		}
	}

	/// <summary>
	/// Moving enemies combine the waypoint setup of LoadMoveCoin with the EnemyInfo fields of
	/// static enemies; jetonValue is cast to int here.
	/// </summary>
	void LoadMoveEnemy(XMLStructure.Runner.Section mySection, int i)
	{
		GameObject goME = new GameObject("Enemies_Move");
		goME.transform.parent = sections[i].transform;
		if (i >= 3) {
			goME.SetActive(false);
		}

		int NbrMoveEnemy = mySection.ListOfMoveEnemy.Count;
		for (int j = 0; j < NbrMoveEnemy; j++) {
			XMLStructure.Runner.moveEnemy MoveEnemyCourant = mySection.ListOfMoveEnemy [j];
			GameObject moveE = GameObject.Instantiate (enemy_MovePrefab) as GameObject;
			moveE.transform.position = new Vector3 (MoveEnemyCourant.PosX, MoveEnemyCourant.PosY, 0);
			moveE.name = MoveEnemyCourant.Id;

			Transform moveableEnemy = moveE.transform.FindChild("Enemy");
			moveableEnemy.GetComponent<EnemyBehaviour>().timeStayWP = MoveEnemyCourant.timeStayWp;
			moveableEnemy.GetComponent<Navigation>().speed = MoveEnemyCourant.speed;


			EnemyInfo moveableEnemyEInfo = moveableEnemy.GetComponent<EnemyInfo>();
			moveableEnemyEInfo.superEnemy = MoveEnemyCourant.typeOfEnemy;
			moveableEnemyEInfo.currentTransformation = MoveEnemyCourant.currentTransformation;
			moveableEnemyEInfo.jeton = (int) MoveEnemyCourant.jetonValue;

			var wayPoints = moveE.transform.FindChild ("waypoint").gameObject;

			wayPoints.transform.GetChild (0).transform.position = new Vector3 (MoveEnemyCourant.ListOfWaypoint [0].PosX, MoveEnemyCourant.ListOfWaypoint [0].PosY, 0);
			wayPoints.transform.GetChild (1).transform.position = new Vector3 (MoveEnemyCourant.ListOfWaypoint [1].PosX, MoveEnemyCourant.ListOfWaypoint [1].PosY, 0);

			List<Transform> wPositions = moveE.transform.FindChild ("Enemy").GetComponent<EnemyBehaviour> ().wayPoints;

			// Uses the same childCount-driven loop as LoadMoveCoin, so parenting inside the loop
			// is required.
			while (wayPoints.transform.childCount < MoveEnemyCourant.ListOfWaypoint.Count) {
				GameObject go = GameObject.Instantiate (wayPoint) as GameObject;
				XMLStructure.Runner.waypoint currentWaypoint = MoveEnemyCourant.ListOfWaypoint [wayPoints.transform.childCount];
				go.transform.position = new Vector3 (currentWaypoint.PosX, currentWaypoint.PosY, 0);
				wPositions.Add (go.transform);

				go.transform.parent = wayPoints.transform;
			}
			
			moveE.transform.parent = goME.transform;
			
			
			
			
		}
	}

	/// <summary>
	/// Builds a switch-plus-coins prefab: the button's Interrupter gets its start state and, as
	/// effect, the prefab child named by Button.effect. The superCoin child gets its position and
	/// one coin per XML entry; each coin is added to SuperCoin.coins with its attraction child
	/// switched on.
	/// </summary>
	void LoadButtonCoin(XMLStructure.Runner.Section mySection, int i)
	{
		GameObject goButton = new GameObject ("Buttons_Coins");
		goButton.transform.parent = sections [i].transform;
		if (i >= 3) {
			goButton.SetActive(false);
				}

		int NbrButton = mySection.ListOfButtonCoin.Count;
		
		for (int j = 0; j< NbrButton; j++)
		{	 
			XMLStructure.Runner.buttonCoin ButtonCoinCourant = mySection.ListOfButtonCoin[j];
			GameObject button = GameObject.Instantiate(button_coinsPrefab) as GameObject;
			button.transform.position = new Vector3(ButtonCoinCourant.PosX, ButtonCoinCourant.PosY, 0);

			Transform buttonInter = button.transform.FindChild("button");
			Interrupter buttonInt = buttonInter.GetComponent<Interrupter>();
			buttonInt.stateON = ButtonCoinCourant.Button.State;
			// The effect is found by name, so Button.effect must match a direct child of the
			// prefab.
			buttonInt.effect = button.transform.FindChild(ButtonCoinCourant.Button.effect).gameObject;
			buttonInter.position = new Vector3(ButtonCoinCourant.Button.PosX , ButtonCoinCourant.Button.PosY, 0);

			Transform superCoin = button.transform.FindChild ("superCoin");
			superCoin.position = new Vector3 (ButtonCoinCourant.SuperCoin.PosX, ButtonCoinCourant.SuperCoin.PosY, 0);

            // Index 1 requires the super coin to list at least two coins.
            superCoin.FindChild("GameObject").transform.position = new Vector3(ButtonCoinCourant.SuperCoin.ListOfCoins[1].PosX, ButtonCoinCourant.SuperCoin.ListOfCoins[1].PosY, 0);
			
			var AllCoins = button.transform.FindChild("superCoin").GetComponent<SuperCoin>().coins;
			
			int NbrCoin = ButtonCoinCourant.SuperCoin.ListOfCoins.Count;
			for (int k = 0; k< NbrCoin; k++)
			{	
				GameObject coin = GameObject.Instantiate(coinPrefab) as GameObject;
				XMLStructure.Runner.coin coinCourant = ButtonCoinCourant.SuperCoin.ListOfCoins[k];
				coin.transform.position = new Vector3(coinCourant.PosX, coinCourant.PosY, 0);

				AllCoins.Add(coin.transform);

				coin.transform.parent = superCoin.transform;
				
				coin.transform.FindChild("attraction").gameObject.SetActive(true);
			}
			 
			button.transform.parent = goButton.transform;		
		}
	}

	/// <summary>
	/// Builds a button that drives a moving enemy: the Interrupter's effect is the Enemy inside
	/// Enemy_Move. Enemy_Move is renamed to the XML Id, and the enemy gets position, speed,
	/// waypoint wait and type; only the type is written to EnemyInfo here.
	/// </summary>
	void LoadButtonME(XMLStructure.Runner.Section mySection, int i)
	{
		GameObject goButtonME = new GameObject("Buttons_Enemies_Move");
		goButtonME.transform.parent = sections[i].transform;
		if (i >= 3) {
			goButtonME.SetActive(false);
		}

		int NbrMEButt = mySection.ListOfButtonMoveEnemy.Count;
			
		for (int j = 0; j < NbrMEButt; j++)
		{
			XMLStructure.Runner.buttonMoveEnemy buttonMECourant = mySection.ListOfButtonMoveEnemy[j];
			GameObject button = GameObject.Instantiate(bMEPrefab) as GameObject;
			button.transform.position = new Vector3(buttonMECourant.PosX, buttonMECourant.PosY, 0);
			
			Transform internalButton = button.transform.FindChild("button");
			internalButton.GetComponent<Interrupter>().stateON = buttonMECourant.Button.State;
			internalButton.GetComponent<Interrupter>().effect = button.transform.FindChild("Enemy_Move").FindChild("Enemy").gameObject;
			internalButton.position = new Vector3(buttonMECourant.Button.PosX , buttonMECourant.Button.PosY, 0);

			GameObject movEnemy = button.transform.FindChild("Enemy_Move").gameObject;
			movEnemy.name = buttonMECourant.MoveEnemy.Id;
			
			Transform moveableEnemy = movEnemy.transform.FindChild("Enemy");
			moveableEnemy.transform.position = new Vector3(buttonMECourant.MoveEnemy.PosX , buttonMECourant.MoveEnemy.PosY, 0);
			moveableEnemy.GetComponent<EnemyBehaviour>().timeStayWP = buttonMECourant.MoveEnemy.timeStayWp;
			moveableEnemy.GetComponent<Navigation>().speed = buttonMECourant.MoveEnemy.speed;
			moveableEnemy.GetComponent<EnemyInfo>().superEnemy = buttonMECourant.MoveEnemy.typeOfEnemy;
			
			
			

			var wayPoints = movEnemy.transform.FindChild("waypoint").gameObject;

			wayPoints.transform.GetChild(0).transform.position = new Vector3(buttonMECourant.MoveEnemy.ListOfWaypoint[0].PosX,buttonMECourant.MoveEnemy.ListOfWaypoint[0].PosY,0);
			wayPoints.transform.GetChild(1).transform.position = new Vector3(buttonMECourant.MoveEnemy.ListOfWaypoint[1].PosX,buttonMECourant.MoveEnemy.ListOfWaypoint[1].PosY,0);
			
			// Same childCount-driven waypoint loop; the EnemyBehaviour list is looked up again on
			// every pass.
			while(wayPoints.transform.childCount < buttonMECourant.MoveEnemy.ListOfWaypoint.Count)
			{
				GameObject go = GameObject.Instantiate(wayPoint) as GameObject;
				XMLStructure.Runner.waypoint currentWaypoint = buttonMECourant.MoveEnemy.ListOfWaypoint[wayPoints.transform.childCount];
				go.transform.position = new Vector3(currentWaypoint.PosX, currentWaypoint.PosY, 0);

				movEnemy.transform.FindChild("Enemy").GetComponent<EnemyBehaviour>().wayPoints.Add(go.transform);
				
				go.transform.parent = wayPoints.transform;
			}

			
			button.transform.parent = goButtonME.transform;		
		}
	}

	/// <summary>
	/// Builds a button with a single enemy: the Interrupter's effect is the Enemy child, which
	/// takes the XML position, Id and all three EnemyInfo fields. No waypoints are set.
	/// </summary>
	void LoadButtonSE(XMLStructure.Runner.Section mySection, int i)
	{
		GameObject goButtonSE = new GameObject("Buttons_Enemies");
		goButtonSE.transform.parent = sections [i].transform;
		if (i >= 3) {
			goButtonSE.SetActive(false);
				}
		
		int NbrSEButt = mySection.ListOfButtonSuperEnemy.Count;
		
		for (int j = 0; j < NbrSEButt; j++)
		{
			XMLStructure.Runner.buttonSuperEnemy buttonSECourant = mySection.ListOfButtonSuperEnemy[j];
			GameObject button = GameObject.Instantiate(sEPrefab) as GameObject;
			button.transform.position = new Vector3(buttonSECourant.PosX, buttonSECourant.PosY, 0);
			
			Transform internalButton = button.transform.FindChild("button");
			internalButton.GetComponent<Interrupter>().stateON = buttonSECourant.Button.State;
			internalButton.GetComponent<Interrupter>().effect = button.transform.FindChild("Enemy").gameObject;
			internalButton.position = new Vector3(buttonSECourant.Button.PosX , buttonSECourant.Button.PosY, 0);

			GameObject superEnemy = button.transform.FindChild ("Enemy").gameObject;
			superEnemy.transform.position = new Vector3(buttonSECourant.SuperEnemy.PosX, buttonSECourant.SuperEnemy.PosY, 0);
			superEnemy.name = buttonSECourant.SuperEnemy.Id;

			EnemyInfo superEnemyInfo = superEnemy.GetComponent<EnemyInfo>();
			superEnemyInfo.superEnemy = buttonSECourant.SuperEnemy.typeOfEnemy;
			superEnemyInfo.currentTransformation = buttonSECourant.SuperEnemy.currentTransformation;
			superEnemyInfo.jeton = buttonSECourant.SuperEnemy.jetonValue;

			button.transform.parent = goButtonSE.transform;		
		}
	}
	
	
	/// <summary>
	/// Builds level index under scenes and pushes its rewards, world, level and end position to pm.
	/// Levels must contain index, Rewards must have at least as many entries as the end screen has
	/// reward rows, and ListOfSection must hold at least the computed section count.
	/// </summary>
	bool ConstructLvl(XMLStructure.Runner AllLvls, int index)
	{	//init ressource
		LoadResources();
		XMLStructure.Runner.level levelToLoad = AllLvls.Levels[index];
		GameObject levelParent = new GameObject(levelToLoad.Id);
		pm.mylevel = levelParent;
		// Nine levels per world: index 22 gives world 2, level 4.
		world = index / 9;
		mworld = index / 9;
		mLevel = index % 9;
		levelParent.transform.parent = scenes.transform;
		pm.rewardsLevel = levelToLoad.Rewards;
		pm.world = mworld;
		pm.level = mLevel;
		pm.endPosition = levelToLoad.EndPosition;
		// Writes one reward value per end-screen reward row, matched by position k.
		for (int k = 0; k < screenEnd.transform.FindChild("tab").FindChild ("rewards").childCount; k++) {
			screenEnd.transform.FindChild("tab").FindChild ("rewards").GetChild(k).FindChild ("value").GetComponent<Text>().text = levelToLoad.Rewards[k].value.ToString();

		}

		// One section per full 20 units of endPosition, plus one: endPosition 130 gives 6 + 1 = 7.
		// Any further XML sections are not built.
		int nbSections = (int)(pm.endPosition / 20f) + 1;
		sections = new GameObject[nbSections];

        // Counts sections given targets, not targets. Once it reaches the quest's Value, no more
        // sections load targets, so Value "2" gives targets only to the first two sections that
        // list any.
        int nbTarget = 0;
		for (int i = 0; i < nbSections; i++)
		{
			XMLStructure.Runner.Section currentSection =
				levelToLoad.ListOfSection[i];
			sections[i] = new GameObject(currentSection.Id);
			sections[i].transform.position = new Vector3(currentSection.PosX, (float)0, (float)0); 
			sections[i].transform.parent = levelParent.transform;
            if (pm.RDM.currentDailyQuest != null
                                   &&  pm.RDM.currentDailyQuest.Obj == XMLStructure.RunnerDailyQuest.DailyQuest.TypeOfDaily.target
                                   && nbTarget < int.Parse(pm.RDM.currentDailyQuest.Value) && currentSection.ListOfTarget.Count > 0)
            {
                LoadTarget(currentSection,i);
                nbTarget++;
            }
			// Each helper runs only for a non-empty list, so a section gets only the groups it
			// uses; the groups appear under the section in this call order.
			if(currentSection.ListOfBorder.Count>0)
				LoadBorder(currentSection,i);	
			if(currentSection.ListOfProps.Count>0)
				LoadProps(currentSection,i);	
			if(currentSection.ListOfTuto.Count>0)
				LoadTuto(currentSection,i);
			if(currentSection.ListOfBlock.Count>0)  		
				LoadBlocs(currentSection,i);
			if(currentSection.ListOfEnemys.Count>0)  		
				LoadEnemy(currentSection,i);
			if(currentSection.ListOfCoins.Count>0)  		
				LoadCoins(currentSection,i);
			if(currentSection.ListOfMoveCoin.Count>0)  		
				LoadMoveCoin(currentSection,i);  	  		
			if(currentSection.ListOfLife.Count>0)  		
				LoadLife(currentSection,i);			
			if(currentSection.ListOfPique.Count>0)  		
				LoadPique(currentSection,i);			
			if(currentSection.ListOfSuperCoin.Count>0)  		
				LoadSuperCoin(currentSection,i);
			if(currentSection.ListOfMoveEnemy.Count>0)  		
				LoadMoveEnemy(currentSection,i);
			if(currentSection.ListOfButtonCoin.Count>0)  		
				LoadButtonCoin(currentSection,i);
			if(currentSection.ListOfButtonMoveEnemy.Count>0)  		
				LoadButtonME(currentSection,i);
			if(currentSection.ListOfButtonSuperEnemy.Count>0)  		
				LoadButtonSE(currentSection,i);

		}
		// Frees assets no longer referenced, once every instance has been built.
		Resources.UnloadUnusedAssets();

		
		return true;
	}

    /// <summary>
    /// Runs the base loader first, then uses idx directly as the flat level index.
    /// </summary>
    public override void Load(int idx)
    {
        base.Load(idx);
        LoadLvl(idx);
    }



}
