/*
 * Writes one player's in-memory profile (a PlayerProfileWrapper) into the GameBase database, and
 * the player's session count into the Analytics database, on a thread-pool thread. ThreadPoolWork
 * is the entry point: it logs, runs ExportProfile, and then signals the ManualResetEvent it was
 * given so that a waiting thread can continue. ExportProfile finds the player's GameBase row id
 * once and stores it in _DbId, then calls each feature export in a fixed order. Every one of those
 * exports builds its WHERE clause from that id. Most steps are plain UPDATEs of existing rows;
 * some first look up a reference id by name, and the minigame track records insert a row when none
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Export data on threaded task.
/// </summary>
public class ThreadedExportTask : IThreadedTask
{
	/// <summary>
	/// Log sink and SQL string helper. Every method here calls it, so it must be non-null before
	/// ThreadPoolWork runs.
	/// </summary>
	private Server					_Server;
	/// <summary>
	/// Set by ThreadPoolWork in its finally block, so whoever queued the task can wait on it
	/// whether the export succeeded or threw.
	/// </summary>
	private ManualResetEvent		_DoneEvent;
	/// <summary>
	/// Connection id handed in by the caller; in the shown code it is only read back through
	/// ConnId.
	/// </summary>
	private int						_ConnId;
	/// <summary>
	/// Player id given to the constructor. The database lookup in ExportProfile uses
	/// _PlayerData.pID rather than this value.
	/// </summary>
	private string					_PlayerID;
	/// <summary>
	/// Source of every value written to the database; the export methods only read from it.
	/// </summary>
	private ProfileWrapper.PlayerProfileWrapper	_PlayerData;
	/// <summary>
	/// GameBase Player.Id found by ExportProfile. It is null before that lookup and stays unset if
	/// the player is not found. Each export builds "Player_Id = &lt;_DbId&gt;" from it.
	/// </summary>
	private string					_DbId;

	#region getter/setter
	/// <summary>
	/// Exposed so a caller can wait on the same event the task signals when it finishes.
	/// </summary>
	public ManualResetEvent		DoneEvent		{ get { return _DoneEvent; } }
	public int					ConnId			{ get { return _ConnId; } }
	public string				PlayerId		{ get { return _PlayerID; } }
	/// <summary>
	/// After the task has run, this tells which GameBase player row was written; it is still null
	/// if the lookup found nothing.
	/// </summary>
	public string				DbId			{ get { return _DbId; } }
	#endregion

	#region constructor
	/// <summary>
	/// Leaves the server and the done event null. ThreadPoolWork dereferences both, so only the
	/// five-argument constructor yields a task that can be run.
	/// </summary>
	public ThreadedExportTask()
	{
		_Server			= null;
		_DoneEvent		= null;
		_ConnId			= 0;
		_PlayerID		= String.Empty;
		_PlayerData     = null;
	}

	/// <summary>
	/// Stores the given references as they are; no argument is checked here.
	/// </summary>
	public ThreadedExportTask(Server server, ManualResetEvent dE, int connId, string pID, ProfileWrapper.PlayerProfileWrapper playerData)
	{
		_Server			= server;
		_DoneEvent      = dE;
		_ConnId         = connId;
		_PlayerID       = pID;
		_PlayerData     = playerData;
    }
    #endregion

    #region Thread Interop
    /// <summary>
    /// Callback function of ThreadPool from the ThreadPool Singleton
    /// We start a task and export the player data
    /// </summary>
    public void ThreadPoolWork(System.Object threadContext)
    {
        int       iThreadIndex = 0;

		// The start message is logged before any database work, so a run that stalls inside
		// ExportProfile shows a start line with no matching end line.
		_Server.AddColorTextInLog(String.Format("thread {0} start saving...", iThreadIndex), UnityEngine.LogType.Exception);

		try
		{
			// Any exception thrown by a lookup, a parse or a request in here stops all remaining
			// export steps and is logged by the catch below. Rows already updated stay updated.
			ExportProfile();

			_Server.AddColorTextInLog(String.Format("thread {0} end saving...", iThreadIndex), UnityEngine.LogType.Exception);
		}
		catch (Exception e)
		{
			_Server.AddColorTextInLog(String.Format("thread {0} export failed: {1}", iThreadIndex, e), UnityEngine.LogType.Error);
		}
		finally
		{
			// Runs last so a waiter is released only after every export step has run. An
			// exception thrown by ExportProfile still releases the waiter.
			_DoneEvent.Set();
		}
    }
    #endregion

    /// <summary>
    /// Export all player data by calling all feature specific profile export
    /// </summary>
    private void ExportProfile()
    {
		//retreive the DB player id
		List<string> playerId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false,
			String.Format("Hardware_Id = {0} OR GameCenter_Id = {0}",_Server.EncapsulateForDB(_PlayerData.pID)), string.Empty, string.Empty, string.Empty);
		// If no Player row matches, nothing is written and the method returns normally.
		// ThreadPoolWork then still logs the end message and sets the event. When several rows
		// match, the first one returned is used.
		if (playerId.Count == 0)
		{
			_Server.AddColorTextInLog("ExportLogs : Cannot find " + _PlayerData.pID + " in DB", UnityEngine.LogType.Error);
			return;
		}
		// Must be assigned before any Export call below, because each one forms its filter from
		// it; for example an id of "42" gives "Player_Id = 42".
		_DbId = playerId[0];

		//Store all the player data relative to 
		ExportLogs();
		// The steps run one after another. A reference row missing inside one step only cuts that
		// step short, while a thrown exception skips every later step. ExportAnalytics runs last
		// and resolves its own id in the Analytics database.
		ExportCurrencies();
		ExportGlobalMap();
		ExportBuildingInGrid();
		ExportPlayerSave();
		ExportSocial();
		ExportPlayerTimer();
		ExportInventory();
		ExportGift();
		ExportDailyCombo();
		ExportMiniGolfProfile();
		ExportRunnerProfile();
		ExportPetanqueProfile();
		ExportPowerUpProfile();
		ExportAnalytics();
    }

	/// <summary>
	/// Inserts PlayerMission rows instead of updating them. It adds one row per stocked mission
	/// with its progress and its finish flag as "0" or "1", then one row per completed mission with
	/// progress "-1" and state "1" (from Convert.ToByte(true)). Each mission name is first mapped
	/// to a Mission.Id. The player id comes in as a parameter instead of being read from _DbId.
	/// </summary>
	private void ExportPlayerMissionToDb(int connId, string pId, XMLStructure.CityBuilderPlayerSave playerSave)
	{
		// Each stocked mission needs its own Mission lookup, because the save holds mission names
		// while PlayerMission stores Mission ids.
		foreach (XMLStructure.CityBuilderMissionSaveData currentMS in playerSave.player.MissionsStock)
		{
			// 1. Get the mission Id in the DB
			List<string> mId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Mission", false,
				String.Format("Name = {0}", _Server.EncapsulateForDB(currentMS.ID)), string.Empty, string.Empty, string.Empty);
			// The first mission name that is not found ends this loop with break, so later stocked
			// missions are not inserted. The completed-mission loop below still runs.
			if (mId == null || mId.Count == 0)
			{ _Server.AddColorTextInLog(connId, "ExportPlayerMissionToDb : Cannot find mission_Id in DB", UnityEngine.LogType.Error); break; }

			UnityEngine.Debug.Log("Insert Mission started");
			//2. Insert the new one
			DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerMission", new string[4] {
				pId, mId[0], currentMS.countValide.ToString(), Convert.ToByte(currentMS.Finish).ToString() });
			UnityEngine.Debug.Log("Insert Mission ended");
		}

		// Completed missions are stored as names only, so their progress is written as the fixed
		// value "-1".
		foreach (string missionComplete in playerSave.player.MissionComplete)
		{
			// 1. Get the mission Id in the DB
			List<string> mId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Mission", false,
				String.Format("Name = {0}", _Server.EncapsulateForDB(missionComplete)), string.Empty, string.Empty, string.Empty);
			// The same rule applies here: the first unknown completed mission ends this loop.
			if (mId == null || mId.Count == 0)
			{ _Server.AddColorTextInLog(connId, "ExportPlayerMissionToDb : Cannot find mission_Id in DB", UnityEngine.LogType.Error); break; }

			UnityEngine.Debug.Log("Insert Mission complete started");
			//2. Insert the new one
			DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerMission", new string[4] {
				pId, mId[0], "-1", Convert.ToByte(true).ToString() });
			UnityEngine.Debug.Log("Insert Mission complete ended");
		}
	}

	/// <summary>
	/// send SQL Request to export logs on database.
	/// </summary>
	private void ExportLogs()
	{
		// Filter for the single PlayerLog update. The log text is passed through EncapsulateForDB
		// before it is placed in the statement.
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		//------------------------------------------
		//LOGS
		//------------------------------------------
		UnityEngine.Debug.Log("Update log started");
		//Request GameBase.PlayerLog.Log
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerLog",
			new DatabaseManager.UpdateCol[1]
			{
				new DatabaseManager.UpdateCol("Log", _Server.EncapsulateForDB(_PlayerData.logs))
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update log ended");
	}

	/// <summary>
	/// Send SQL request to export currency data on the database.
	/// </summary>
	private void ExportCurrencies()
	{
		// Each currency update extends this filter with its own currency id; for example
		// "Player_Id = 42" becomes "Player_Id = 42 AND Currency_Id = 7".
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		// ------------------------------------------
		//  CURRENCIES
		//
		//  2. Check CurrencyXML exist in DB AND query id row
		//  3. Update value in DB
		// ------------------------------------------
		UnityEngine.Debug.Log("Update Currencies started");
		// A currency is matched by its Id, turned into a string, against Currency.Name. Its amount
		// is then written to the existing PlayerCurrency row; no row is inserted here.
		foreach (XMLStructure.Currencies.LocalCurrency currentCurrency in _PlayerData.currencies.listOfCurrency)
		{
			// 2. Check the localCurrency exist in GameBase.Currency
			List<string> currencyId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Currency", false,
				String.Format("Name = {0}", _Server.EncapsulateForDB(currentCurrency.Id.ToString())), string.Empty, string.Empty, string.Empty);
			// The first currency not found in Currency ends the loop, so currencies after it in
			// the list keep their stored values. Later export steps still run.
			if (currencyId == null || currencyId.Count == 0)
			{
				_Server.AddColorTextInLog("ExportCurrencies : Cannot find " + currentCurrency.Id + " in DB", UnityEngine.LogType.Error);
				break;
			}

			UnityEngine.Debug.Log("\tUpdate " + currentCurrency.Id + " started");
			//Update state
			DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerCurrency",
					new DatabaseManager.UpdateCol[1]
					{
						new DatabaseManager.UpdateCol("Value", currentCurrency.Amount.ToString())
					}
					, SQL_AND + " AND Currency_Id = " + currencyId[0]);
			UnityEngine.Debug.Log("\tUpdate " + currentCurrency.Id + " ended");
		}
		UnityEngine.Debug.Log("Update Currencies ended");
	}

	/// <summary>
	/// Send SQL Request to export Social Profile data
	/// </summary>
	private void ExportSocial()
	{
		// Used as-is for PlayerXP and, with a Visit_Id suffix, for each PlayerVisit row.
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		//------------------------------------------
		//Social EXP
		//------------------------------------------
		UnityEngine.Debug.Log("Update social XP started");
		//Request GameBase.PlayerXP
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerXP",
			new DatabaseManager.UpdateCol[2]
			{
				new DatabaseManager.UpdateCol("Social_Lvl", _PlayerData.social.socialLvl.ToString()),
				new DatabaseManager.UpdateCol("Social_XP", _PlayerData.social.socialXP.ToString())
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update social XP ended");

		//------------------------------------------
		//Players
		//------------------------------------------
		UnityEngine.Debug.Log("Update SocialPlayer started");
		// Each visited player updates the PlayerVisit row whose Visit_Id equals its playerId. The
		// visit time is written with the "s" pattern, yyyy-MM-ddTHH:mm:ss, wrapped by
		// EncapsulateForDB.
		foreach (XMLStructure.Social.SocialPlayer currentSP in _PlayerData.social.players)
		{
			// An entry whose playerId is -1 is matched the same way, against Visit_Id = -1.
			if(currentSP.playerId == -1)
			{
				DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerVisit", new DatabaseManager.UpdateCol[2]
				{
					new DatabaseManager.UpdateCol("Gift_Collected", currentSP.giftCollected.ToString()),
					new DatabaseManager.UpdateCol("Last_Visit", _Server.EncapsulateForDB(currentSP.LastVisit.ToString("s")))
				}, SQL_AND + string.Format(" AND Visit_Id = {0}", currentSP.playerId));
			}
			else
			{
				DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerVisit", new DatabaseManager.UpdateCol[2]
				{
					new DatabaseManager.UpdateCol("Gift_Collected", currentSP.giftCollected.ToString()),
					new DatabaseManager.UpdateCol("Last_Visit", _Server.EncapsulateForDB(currentSP.LastVisit.ToString("s")))
				}, SQL_AND + string.Format(" AND Visit_Id = {0}", currentSP.playerId));
			}
		}
		UnityEngine.Debug.Log("Update SocialPlayer ended");
	}

	/// <summary>
	/// Send SQL Request to export poisition of each building currently placed in the city (in pccity)
	/// </summary>
	private void ExportBuildingInGrid()
	{
		// All six plot columns of PlayerMap are sent in one UPDATE for this player.
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		//------------------------------------------
		// BUILDINGS
		//------------------------------------------
		UnityEngine.Debug.Log("Update Building started");
		//Request GameBase.PlayerMap.PlotBuilding
		DatabaseManager.UpdateCol[] toUpdate = new DatabaseManager.UpdateCol[6];
		// Column i+1 takes buildings[i]: i = 0 fills PlotBuilding_1 and i = 5 fills
		// PlotBuilding_6, so buildings must hold at least six entries.
		for (int i = 0; i < toUpdate.Length; ++i)
		{
			toUpdate[i] = new DatabaseManager.UpdateCol();
			toUpdate[i].column = "PlotBuilding_" + (i + 1).ToString();
			toUpdate[i].data = _Server.EncapsulateForDB(_PlayerData.buildings[i]);
		}
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerMap", toUpdate, SQL_AND);
		UnityEngine.Debug.Log("Update Building ended");
	}

	/// <summary>
	/// Send SQL Request to export Global Player map
	/// </summary>
	private void ExportGlobalMap()
	{
		// Only the Matrix column of PlayerMap is written here; the plot columns of the same row
		// are written by ExportBuildingInGrid.
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		//------------------------------------------
		//GLOBAL MAP
		//------------------------------------------
		UnityEngine.Debug.Log("Update Map started");
		//Request GameBase.PlayerMap.Matrix
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerMap",
			new DatabaseManager.UpdateCol[1]
			{
				new DatabaseManager.UpdateCol("Matrix", _Server.EncapsulateForDB(_PlayerData.map))
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update Map ended");
	}

	/// <summary>
	/// Send SQL request to export PlayerSave data on the database.
	/// </summary>
	public void ExportPlayerSave()
	{
		// This method is public, but it relies on _DbId, which only ExportProfile sets. Calling it
		// before that lookup builds the filter with no id after "Player_Id = ".
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		//------------------------------------------
		//XP
		//------------------------------------------
		UnityEngine.Debug.Log("Update XP started");
		//Request GameBase.PlayerXP
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerXP",
			new DatabaseManager.UpdateCol[2]
			{
				new DatabaseManager.UpdateCol("Lvl", _PlayerData.PlayerSave.player.levelCamping.ToString()),
				new DatabaseManager.UpdateCol("XP", _PlayerData.PlayerSave.player.xp.ToString())
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update XP ended");

		//------------------------------------------
		//POPULATION
		//------------------------------------------
		UnityEngine.Debug.Log("Update Pop started");
		//Request GameBase.PlayerPopulation
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerPopulation",
			new DatabaseManager.UpdateCol[2]
			{
				new DatabaseManager.UpdateCol("Population", _PlayerData.PlayerSave.player.freePopulation.ToString()),
				new DatabaseManager.UpdateCol("Max", _PlayerData.PlayerSave.player.maxPopulation.ToString())
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update Pop ended");

		//------------------------------------------
		//Tuto 2
		//------------------------------------------
		UnityEngine.Debug.Log("Update PlayerTuto started");
		//Request GameBase.PlayerTutorial
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerTutorial", new DatabaseManager.UpdateCol[1]
		{
			new DatabaseManager.UpdateCol("City", _PlayerData.PlayerSave.player.currentStepTuto.ToString())
		}, SQL_AND);
		UnityEngine.Debug.Log("Update PlayerTuto ended");


		//------------------------------------------
		//ADS
		//------------------------------------------
		UnityEngine.Debug.Log("Update PlayerAds started");
		// Only the city columns of PlayerDailyAds are set here. The runner, petanque and minigolf
		// ad counters in the same row are written by their own export methods.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyAds",
			new DatabaseManager.UpdateCol[2]
			{
				new DatabaseManager.UpdateCol("Last_Date", _Server.EncapsulateForDB(_PlayerData.PlayerSave.player.DailyAds.ToString("s"))),
				new DatabaseManager.UpdateCol("Consecutive_City_Ads", _PlayerData.PlayerSave.player.CurrentStepAds.ToString())
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update PlayerAds ended");

		//------------------------------------------
		//STAR
		//------------------------------------------
		UnityEngine.Debug.Log("Update pStar started");
		// Five running totals of one PlayerStar row, each written as the string form of its
		// number.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerStar", new DatabaseManager.UpdateCol[5]
		{
				new DatabaseManager.UpdateCol("Number_Star", _PlayerData.PlayerSave.player.nbStars.ToString()),
				new DatabaseManager.UpdateCol("Gold_Used", _PlayerData.PlayerSave.player.goldTotal.ToString()),
				new DatabaseManager.UpdateCol("HC_Used", _PlayerData.PlayerSave.player.hcTotal.ToString()),
				new DatabaseManager.UpdateCol("Smiley_Used", _PlayerData.PlayerSave.player.smileyTotal.ToString()),
				new DatabaseManager.UpdateCol("Energy_Used", _PlayerData.PlayerSave.player.energyTotal.ToString())
		}, SQL_AND);
		UnityEngine.Debug.Log("Update pStar ended");

		//------------------------------------------
		//pBt = playerBuildingType
		//------------------------------------------
		UnityEngine.Debug.Log("Update pBT started");
		// Each construct flag is a bool turned into "1" or "0" by Convert.ToByte before it is
		// written.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerBuildingType", new DatabaseManager.UpdateCol[6]
		{
				new DatabaseManager.UpdateCol("Relic", Convert.ToByte(_PlayerData.PlayerSave.player.ConstructRelic).ToString()),
				new DatabaseManager.UpdateCol("Special", Convert.ToByte(_PlayerData.PlayerSave.player.ConstructSpecial).ToString()),
				new DatabaseManager.UpdateCol("Minigame", Convert.ToByte(_PlayerData.PlayerSave.player.ConstructMinigame).ToString()),
				new DatabaseManager.UpdateCol("Essential", Convert.ToByte(_PlayerData.PlayerSave.player.ConstructEssantial).ToString()),
				new DatabaseManager.UpdateCol("Business", Convert.ToByte(_PlayerData.PlayerSave.player.ConstructBusiness).ToString()),
				new DatabaseManager.UpdateCol("Leisure", Convert.ToByte(_PlayerData.PlayerSave.player.ConstructLeisure).ToString())
		}, SQL_AND);
		UnityEngine.Debug.Log("Update pBT ended");

		UnityEngine.Debug.Log("Update MissionStock started");
		//------------------------------------------
		// missionStock
		//
		//  2. Check mission exist in DB AND query id row
		//  3. Update value in DB
		//------------------------------------------
		foreach (XMLStructure.CityBuilderMissionSaveData missionStock in _PlayerData.PlayerSave.player.MissionsStock)
		{
			// 2. Check the mission exist in GameBase.mission
			List<string> missionId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Mission", false,
				String.Format("Name = {0}", _Server.EncapsulateForDB(missionStock.ID)), string.Empty, string.Empty, string.Empty);
			// An unknown stocked mission name ends the stocked loop. The completed-mission and
			// hero sections below still run.
			if (missionId == null || missionId.Count == 0)
			{
				_Server.AddColorTextInLog("ExportPlayerSave: Cannot find " + missionStock.ID + " in DB", UnityEngine.LogType.Error);
				break;
			}

			UnityEngine.Debug.Log("\tUpdate mission " + missionStock.ID + " started");
			//Update state
			DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerMission",
					new DatabaseManager.UpdateCol[2]
					{
						new DatabaseManager.UpdateCol("Progress", missionStock.countValide.ToString()),
						new DatabaseManager.UpdateCol("State", Convert.ToByte(missionStock.Finish).ToString())
					}
					, SQL_AND + " AND Mission_Id = " + missionId[0]);
			UnityEngine.Debug.Log("\tUpdate mission " + missionStock.ID + " ended");
		}
		UnityEngine.Debug.Log("Update MissionStock ended");

		UnityEngine.Debug.Log("Update MissionComplete started");
		// Completed missions overwrite their existing PlayerMission row with Progress "-1" and
		// State "2". Stocked missions above write State from their finish flag, which gives "0" or
		// "1".
		foreach (string missionComplete in _PlayerData.PlayerSave.player.MissionComplete)
		{
			// 2. Check the mission exist in GameBase.mission
			List<string> missionId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Mission", false,
				String.Format("Name = {0}", _Server.EncapsulateForDB(missionComplete)), string.Empty, string.Empty, string.Empty);
			// The first completed mission not found in Mission ends this loop only.
			if (missionId == null || missionId.Count == 0)
			{
				_Server.AddColorTextInLog("ExportPlayerSave: Cannot find " + missionComplete + " in DB", UnityEngine.LogType.Error);
				break;
			}

			UnityEngine.Debug.Log("\tUpdate mission " + missionComplete + " started");
			//Update state
			DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerMission",
					new DatabaseManager.UpdateCol[2]
					{
						new DatabaseManager.UpdateCol("Progress", "-1"),
						new DatabaseManager.UpdateCol("State", "2")
					}
					, SQL_AND + " AND Mission_Id = " + missionId[0]);
			UnityEngine.Debug.Log("\tUpdate mission " + missionComplete + " ended");
		}
		UnityEngine.Debug.Log("Update MissionComplete ended");

		//------------------------------------------
		// Hero
		//
		//  1. Check Hero exist in DB AND query id row
		//  2. Update values in DB
		//------------------------------------------
		UnityEngine.Debug.Log("Update Hero started");
		// Heroes are matched by name to Hero.Id. The first unknown name ends the loop, and since
		// this is the last section, the method then returns.
		foreach (ProfileWrapper.PlayerProfileWrapper.HeroSaveWrapp heroSave in _PlayerData.PlayerSave.player.heros)
		{
			// 1. Check the hero exist in GameBase.Hero
			List<string> heroId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Hero", false,
				String.Format("Name = {0}", _Server.EncapsulateForDB(heroSave.name)), string.Empty, string.Empty, string.Empty);
			if (heroId == null || heroId.Count == 0)
			{
				_Server.AddColorTextInLog("ExportPlayerSave : Cannot find " + heroSave.name + " in DB", UnityEngine.LogType.Error);
				break;
			}

			UnityEngine.Debug.Log("\tUpdate HeroSave " + heroSave.name + " started");
			// The task save and head set are wrapped by EncapsulateForDB. The activity timer is
			// written in its ToString form, and the three flags are written as "0" or "1".
			DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerHero",
					new DatabaseManager.UpdateCol[6]
					{
						new DatabaseManager.UpdateCol("Task_Save", _Server.EncapsulateForDB(heroSave.taskSave)),
						new DatabaseManager.UpdateCol("Head_Set", _Server.EncapsulateForDB(heroSave.headSet)),
						new DatabaseManager.UpdateCol("Timer_Activity", heroSave.StartTimerActivity.ToString()),
						new DatabaseManager.UpdateCol("Busy", Convert.ToByte(heroSave.busy).ToString()),
						new DatabaseManager.UpdateCol("On_Road", Convert.ToByte(heroSave.onRoad).ToString()),
						new DatabaseManager.UpdateCol("Collect", Convert.ToByte(heroSave.Collect).ToString())
					}
					, SQL_AND + " AND Hero_Id = " + heroId[0]);
			UnityEngine.Debug.Log("\tUpdate HeroSave " + heroSave.name + " ended");
		}
		UnityEngine.Debug.Log("Update Hero ended");
	}

	/// <summary>
	/// Send SQL Request to export player data realted to Runner Minigame
	/// </summary>
	private void ExportRunnerProfile()
	{
		// This filter is also used in the record SELECT below, so track records are searched per
		// player.
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);
		
		UnityEngine.Debug.Log("Update Runner record started");
		foreach(XMLStructure.RunnerProfile.TrackRecord currentRec in _PlayerData.runnerProfile.RunnerRecord)
		{
			// The track key joins course and index with an underscore; for example Course 2 and
			// Index 3 give "2_3".
			string track = String.Format("{0}_{1}", currentRec.Course, currentRec.Index);

			// Only Track_Id is read back. A returned row matters only because it shows that an
			// UPDATE will find a match.
			List<string> recId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Track_Id", "PlayerRunner", false,
				SQL_AND + " AND Track_Id = " + _Server.EncapsulateForDB(track), string.Empty, string.Empty, string.Empty);
			// When this player has no row for the track, a PlayerRunner row is inserted with the
			// player id, the track key and the best score, in that order. Both the insert and the
			// update paths continue with the next record.
			if (recId == null || recId.Count == 0)
			{
				_Server.AddColorTextInLog("\tExportRunnerProfile : Cannot find " + track + " in DB -> new record", UnityEngine.LogType.Exception);
				DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerRunner", new string[3] {
				_DbId, _Server.EncapsulateForDB(track), currentRec.BestScore.ToString() });
			}
			else
			{
				UnityEngine.Debug.Log("\tUpdate Score started");
				// An existing row has its Best_Score overwritten with the in-memory value, whether
				// that value is higher or lower than the stored one.
				DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerRunner", new DatabaseManager.UpdateCol[1]
				{
					new DatabaseManager.UpdateCol("Best_Score", currentRec.BestScore.ToString())
				}, SQL_AND + " AND Track_Id = " + _Server.EncapsulateForDB(recId[0]));
				UnityEngine.Debug.Log("\tUpdate Score ended");
			}
		}
		UnityEngine.Debug.Log("Update Runner record ended");

		//------------------------------------------
		//ADS
		//------------------------------------------
		UnityEngine.Debug.Log("Update RunnerAds started");
		// Only the runner ad counter column of PlayerDailyAds is set here.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyAds", new DatabaseManager.UpdateCol[1]
		{
				new DatabaseManager.UpdateCol("Consecutive_Runner_Ads", _PlayerData.runnerProfile.CurrentStepAdsRunner.ToString())
		}, SQL_AND);
		UnityEngine.Debug.Log("Update RunnerAds ended");

		// Runner daily
		List<string> runnerId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "MiniGame", false,
			"Name = 'Runner'", string.Empty, string.Empty, string.Empty);
		// The daily quest row is keyed by the id of the MiniGame named 'Runner'. If that row is
		// missing, the method returns, which skips only this final update.
		if (runnerId == null || runnerId.Count == 0)
		{ _Server.AddColorTextInLog("ExportRunnerProfile : Cannot find Runner_Id in DB", UnityEngine.LogType.Error); return; }
		//------------------------------------------
		//DailyQuest
		//------------------------------------------
		UnityEngine.Debug.Log("Update runner daily started");
		// The daily status bool is stored as "0" or "1", and the date uses the "s" pattern.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyQuest",
			new DatabaseManager.UpdateCol[3]
			{
				new DatabaseManager.UpdateCol("Last_Daily_Id", _PlayerData.runnerProfile.RunnerDailyStatus.lastDay.ToString()),
				new DatabaseManager.UpdateCol("Status", Convert.ToByte(_PlayerData.runnerProfile.RunnerDailyStatus.status).ToString()),
				new DatabaseManager.UpdateCol("Date", _Server.EncapsulateForDB(_PlayerData.runnerProfile.RunnerDailyStatus.Date.ToString("s")))
			}, SQL_AND + string.Format(" AND MiniGame_Id = {0}", runnerId[0]));
		UnityEngine.Debug.Log("Update runner daily ended");
	}

	/// <summary>
	/// Send SQL Request to export player data realted to Petanque Minigame
	/// </summary>
	private void ExportPetanqueProfile()
	{
		// All four petanque updates share this filter; the IA updates append " and IA_Id =
		// <index>".
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		//------------------------------------------
		//PETANQUE INVENTORY
		//------------------------------------------
		UnityEngine.Debug.Log("Update Petanque Inventory started");
		// Petanque items go into their own column of the shared PlayerInventory row; the Inventory
		// and Nb_Gift columns of that row are written by other steps.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerInventory", new DatabaseManager.UpdateCol[1]
		{
				new DatabaseManager.UpdateCol("Petanque_Inventory",  _Server.EncapsulateForDB(_PlayerData.petanqueProfile.Items))
		}, SQL_AND);
		UnityEngine.Debug.Log("Update Petanque Inventory ended");

		//------------------------------------------
		//ADS
		//------------------------------------------
		UnityEngine.Debug.Log("Update PetanqueAds started");
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyAds", new DatabaseManager.UpdateCol[1]
		{
				new DatabaseManager.UpdateCol("Consecutive_Petanque_Ads", _PlayerData.petanqueProfile.CurrentStepAdsPetanque.ToString())
		}, SQL_AND);
		UnityEngine.Debug.Log("Update PetanqueAds ended");

		//------------------------------------------
		//Tuto1
		//------------------------------------------
		UnityEngine.Debug.Log("Update Petanque Tuto started");
		// The tutorial step is cast to int, so its numeric value is stored rather than its name.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerTutorial", new DatabaseManager.UpdateCol[1]
		{
			new DatabaseManager.UpdateCol("Petanque", ((int)_PlayerData.petanqueProfile.PetanqueTutorialStep).ToString())
		}, SQL_AND);
		UnityEngine.Debug.Log("Update Petanque Tuto ended");

		//------------------------------------------
		//PETANQUE IA
		//------------------------------------------
		UnityEngine.Debug.Log("Update Petanque IA Win started");
		// Sends one UPDATE per opponent entry, setting Win on the row whose IA_Id equals that
		// entry's iaIndex.
		foreach (XMLStructure.PetanqueProfile.IAWin currentWin in _PlayerData.petanqueProfile.PetanqueIA.l_IAWin)
		{
			DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerPetanque", new DatabaseManager.UpdateCol[1]
			{
				new DatabaseManager.UpdateCol("Win",  currentWin.nbWin.ToString())
			}, SQL_AND + " and IA_Id = " + currentWin.iaIndex);
		}
		UnityEngine.Debug.Log("Update Petanque IA Win ended");
	}

	/// <summary>
	/// Send SQL Request to export player power up
	/// </summary>
	private void ExportPowerUpProfile()
	{
		// Each power-up update extends this filter with " AND PowerUp_Id = <id>".
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		//------------------------------------------
		//PowerUp
		//------------------------------------------
		UnityEngine.Debug.Log("Update PowerUp started");
		//Request GameBase.PlayerPowerUp
		foreach (XMLStructure.PowerUpProfile.PowerUp currentPU in _PlayerData.powerUp._PowerUpProfile)
		{
			List<string> puId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "PowerUp", false,
				String.Format("Name = {0}", _Server.EncapsulateForDB(currentPU.PowerUpName)), string.Empty, string.Empty, string.Empty);
			// This lookup uses return instead of break, but because the loop is the whole method
			// the effect is the same: power-ups after the unknown one keep their stored quantity.
			if (puId == null || puId.Count == 0)
			{ _Server.AddColorTextInLog("ExportPowerUpProfile : Cannot find " + currentPU.PowerUpName + " in DB", UnityEngine.LogType.Error); return; }

			UnityEngine.Debug.Log("\tUpdate PU " + currentPU.PowerUpName + " started");
			//Update state
			DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerPowerUp",
				new DatabaseManager.UpdateCol[1] {
					new DatabaseManager.UpdateCol("Quantity", currentPU.nbAvailable.ToString())
				}
				, SQL_AND + " AND PowerUp_Id = " + puId[0]);
			UnityEngine.Debug.Log("\tUpdate PU " + currentPU.PowerUpName + " ended");
		}
		UnityEngine.Debug.Log("Update PowerUp ended");
	}
	/// <summary>
	/// Send SQL Request to export the player session count to analytics
	/// </summary>
	private void ExportAnalytics()
	{
		//------------------------------------------
		// Session
		//------------------------------------------
		UnityEngine.Debug.Log("Update Analytics started");

		// The Analytics database has its own Player table, so the id is looked up again there by
		// hardware or GameCenter id instead of reusing _DbId.
		List<string> analyticsId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "Player", false,
			String.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", _Server.EncapsulateForDB(_PlayerData.pID)), string.Empty, string.Empty, string.Empty);
		// Uses the first id returned; for example "17" gives "Player_Id = 17" for the
		// PlayerSession update.
		string SQL_AND = String.Format("Player_Id = {0}", analyticsId[0]);
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.Analytics, "PlayerSession",
			new DatabaseManager.UpdateCol[1]
			{
				new DatabaseManager.UpdateCol("Number", _PlayerData.analytics.Nb_Session.ToString())
			}
			, SQL_AND);
		
		UnityEngine.Debug.Log("Update Analytics ended");
	}

	/// <summary>
	/// Send SQL Request to export player data realted to MiniGolf Minigame
	/// </summary>
	private void ExportMiniGolfProfile()
	{
		// This filter is shared by the record lookup, the record update and the tutorial, ads and
		// daily quest updates below.
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		//------------------------------------------
		//TrackRecord
		//------------------------------------------
		UnityEngine.Debug.Log("Update Minigolf Record started");
		// 1. Check PlayerRecord exist in DB AND query id row
		foreach (XMLStructure.MiniGolfProfile.TrackRecord currentRec in _PlayerData.minigolfProfile.MiniGolfRecord)
		{
			// Built the same way as the runner key: Course 1 and Index 4 give "1_4".
			string track = String.Format("{0}_{1}", currentRec.Course, currentRec.Index);

			List<string> recId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Track_Id", "PlayerMiniGolf", false,
				SQL_AND + " AND Track_Id = " + _Server.EncapsulateForDB(track), string.Empty, string.Empty, string.Empty);
			// A missing record is inserted into PlayerMiniGolf as player id, track key and best
			// shot count.
			if (recId == null || recId.Count == 0)
			{
				_Server.AddColorTextInLog("\tExportMiniGolfProfile : Cannot find " + track + " in DB -> new record", UnityEngine.LogType.Exception);

				DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerMiniGolf", new string[3] {
				_DbId, _Server.EncapsulateForDB(track), currentRec.BestNbShots.ToString() });
			}
			else
			{
				UnityEngine.Debug.Log("\tUpdate record started");
				// An existing record has Best_Shot replaced by the in-memory value as it stands,
				// whether that count is lower or higher.
				DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerMiniGolf", new DatabaseManager.UpdateCol[1]
				{
					new DatabaseManager.UpdateCol("Best_Shot", currentRec.BestNbShots.ToString())
				}, SQL_AND + " AND Track_Id = " + _Server.EncapsulateForDB(recId[0]));
				UnityEngine.Debug.Log("\tUpdate record ended");
			}
		}
		UnityEngine.Debug.Log("Update Minigolf Record ended");

		//------------------------------------------
		//Tuto1
		//------------------------------------------
		UnityEngine.Debug.Log("Update Minigolf tuto started");
		// The minigolf tutorial step is stored as its int value in the Minigolf column of
		// PlayerTutorial.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerTutorial", new DatabaseManager.UpdateCol[1]
		{
			new DatabaseManager.UpdateCol("Minigolf", ((int)_PlayerData.minigolfProfile.MiniGolfTutorialStep).ToString())
		}, SQL_AND);
		UnityEngine.Debug.Log("Update Minigolf tuto ended");


		//------------------------------------------
		//ADS
		//------------------------------------------
		UnityEngine.Debug.Log("Update MiniGolfAds started");
		// Only the minigolf ad counter column of PlayerDailyAds is written here.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyAds",
			new DatabaseManager.UpdateCol[1]
			{
				new DatabaseManager.UpdateCol("Consecutive_MiniGolf_Ads", _PlayerData.minigolfProfile.CurrentStepAdsGolf.ToString())
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update PlayerAds ended");

		// ------------------------------------------
		//   Golf Daily
		// ------------------------------------------
		List<string> minigolfId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "MiniGame", false,
			"Name = 'Minigolf'", string.Empty, string.Empty, string.Empty);
		// A missing 'Minigolf' MiniGame row skips only the daily quest update below, since it is
		// the last step of this method.
		if (minigolfId == null || minigolfId.Count == 0)
		{ _Server.AddColorTextInLog("ExportMiniGolfProfile : Cannot find Minigolf_Id in DB", UnityEngine.LogType.Error); return; }
		//------------------------------------------
		//DailyQuest
		//------------------------------------------
		UnityEngine.Debug.Log("Update MiniGolf Daily started");
		// Keyed by player and minigame id, so the runner and minigolf daily quests occupy separate
		// PlayerDailyQuest rows.
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyQuest", 
			new DatabaseManager.UpdateCol[3]
			{
			new DatabaseManager.UpdateCol("Last_Daily_Id", _PlayerData.minigolfProfile.MiniGolfDailyStatus.lastDay.ToString()),
			new DatabaseManager.UpdateCol("Status", Convert.ToByte(_PlayerData.minigolfProfile.MiniGolfDailyStatus.status).ToString()),
			new DatabaseManager.UpdateCol("Date", _Server.EncapsulateForDB(_PlayerData.minigolfProfile.MiniGolfDailyStatus.Date.ToString("s")))
			},SQL_AND + string.Format(" AND MiniGame_Id = {0}", minigolfId[0]));
		UnityEngine.Debug.Log("Update MiniGolf Daily ended");
	}

	/// <summary>
	/// Send SQL request to export timer data on the database.
	/// </summary>
	private void ExportPlayerTimer()
	{
		// The disconnection date is written with the "s" pattern, and the remaining emergency time
		// in its ToString form.
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);
		//------------------------------------------
		//TIMERS
		//------------------------------------------
		UnityEngine.Debug.Log("Update Timer started");
		//Request GameBase.PlayerTimer
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerTimer",
			new DatabaseManager.UpdateCol[2]
			{
				new DatabaseManager.UpdateCol("Disconnection_Date", _Server.EncapsulateForDB(_PlayerData.timers.DisconnectionDate.ToString("s"))),
				new DatabaseManager.UpdateCol("Time_Before_Emergency", _PlayerData.timers.TimeRemainingForEmergency.ToString())
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update Timer ended");
	}

	/// <summary>
	/// Send SQL request to export daile gift combo on database.
	/// </summary>
	private void ExportDailyCombo()
	{
		// The streak length is written as a number, and the status bool as "0" or "1".
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		//------------------------------------------
		//DAILY COMBO
		//------------------------------------------
		UnityEngine.Debug.Log("Update DailyCombo started");
		//Request GameBase.PlayerDailyCombo
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyCombo",
			new DatabaseManager.UpdateCol[2]
			{
				new DatabaseManager.UpdateCol("Consecutive_Days", _PlayerData.dailyCombo.consecutiveDays.ToString()),
				new DatabaseManager.UpdateCol("Status", Convert.ToByte(_PlayerData.dailyCombo.status).ToString())
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update DailyCombo ended");
	}


	/// <summary>
	/// Send SQL request to export gift data on database.
	/// </summary>
	private void ExportGift()
	{
		// Filter for the read of the stored gift total and for the update that replaces it.
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		// ------------------------------------------
		// Gift
		//
		//  1. Check PlayerInventory Actual nb of available gift in Db (total and not the one created 
		//	every day)
		//  2. Update in Db --> Removing the number sent to player 
		// ------------------------------------------
		List<string> nbGift = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Nb_Gift", "PlayerInventory", false,
			SQL_AND, string.Empty, string.Empty, string.Empty);
		// Without a PlayerInventory row for the player, nothing is written and the gift count is
		// left as it is.
		if (nbGift.Count > 0)
		{
			// The stored total is reduced by the profile's gift count; for example a stored "10"
			// and nbGift 3 give 7. Int32.Parse throws on a non-numeric value, which ends the
			// export through the catch in ThreadPoolWork.
			int remain = Int32.Parse(nbGift[0]) - _PlayerData.nbGift;

			//Request GameBase.PlayerInventory 
			DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerInventory",
				new DatabaseManager.UpdateCol[1]
				{
					new DatabaseManager.UpdateCol("Nb_Gift", remain.ToString())
				}
				, SQL_AND);
		}
	}

	/// <summary>
	/// Send SQL request to export Inventory data on database.
	/// </summary>
	private void ExportInventory()
	{
		// The whole inventory is written as one encapsulated value in the Inventory column of the
		// player's PlayerInventory row.
		string SQL_AND = String.Format("Player_Id = {0}", _DbId);

		// ------------------------------------------
		//  INVENTORY
		//  All items and stock of item numbers
		// ------------------------------------------
		UnityEngine.Debug.Log("Update Inventory started");
		//Request GameBase.PlayerInventory 
		DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerInventory",
			new DatabaseManager.UpdateCol[1]
			{
				new DatabaseManager.UpdateCol("Inventory", _Server.EncapsulateForDB(_PlayerData.inventory))
			}
			, SQL_AND);
		UnityEngine.Debug.Log("Update Inventory ended");
	}
}
