/*
 * Loads one player's saved state on a worker thread and hands the result to the server.
 * ThreadPoolWork calls LoadPlayerData. That method first resolves the raw player id to a
 * game-database row, then calls one per-feature loader after another. Each loader either runs its
 * own DatabaseManager.SelectRequest queries or, when the server's UseDB flag is off, usually reads
 * an XML file under Application.persistentDataPath. Most loaders return null, an empty string or a
 * -1 marker when their required rows are missing, so the assembled profile can have gaps. The
 * profile is stored in PlayerData and passed to Server.AddPlayer with the connection id, and
 * DoneEvent is set whether loading succeeded or threw.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// One instance carries one player's load: the server to report to, the event to signal, the
/// connection id, and the raw player id it was built with.
/// </summary>
public class ThreadedLoadTask : IThreadedTask
{
	/// <summary>
	/// Written by ThreadPoolWork with the result of LoadPlayerData. It stays null until then, and
	/// also stays null when loading throws or the player row is not found.
	/// </summary>
	private ProfileWrapper.PlayerProfileWrapper playerData;

	/// <summary>
	/// Shared server object. It supplies the UseDB flag, the xp and hero catalogues, the logger and
	/// AddPlayer. Every loader reads UseDB from it separately.
	/// </summary>
	private Server _Server;
	/// <summary>
	/// Received from the caller and set in ThreadPoolWork's finally block, so anything waiting on
	/// it is released even after a failed load.
	/// </summary>
	private ManualResetEvent _DoneEvent;
	/// <summary>
	/// Passed through to Server.AddPlayer and to every log call. In non-database mode its text form
	/// is also used as the id that picks XML file names.
	/// </summary>
	private int _ConnId;
	/// <summary>
	/// Raw external id as received. LoadPlayerData matches it against the Hardware_Id and
	/// GameCenter_Id columns; it is not the database primary key.
	/// </summary>
	private string _PlayerID = string.Empty;

	/// <summary>
	/// Meaningful only once DoneEvent has been set. Before that it returns null.
	/// </summary>
	public ProfileWrapper.PlayerProfileWrapper PlayerData
	{
		get { return playerData; }
	}

	public ManualResetEvent DoneEvent
	{
		get { return _DoneEvent; }
	}

	public int ConnId
	{
		get { return _ConnId; }
	}

	public string PlayerId
	{
		get { return _PlayerID; }
	}

	
	/// <summary>
	/// Parameterless form: every field gets its empty default, with no server, event or player id.
	/// </summary>
	public ThreadedLoadTask()
	{
		playerData = null;

		_Server = null;
		_DoneEvent = null;
		_ConnId = 0;
		_PlayerID = string.Empty;
	}

	/// <summary>
	/// Stores the references as given. The event object is shared with whoever created the task.
	/// </summary>
	public ThreadedLoadTask(Server serverRef, ManualResetEvent dE, int connId, string pID)
	{
		playerData = null;

		_Server = serverRef;
		_DoneEvent = dE;
		_ConnId = connId;
		_PlayerID = pID;
	}

	
	/// <summary>
	/// The signature fits System.Threading.WaitCallback, and threadContext is not read. Runs the
	/// full load, registers the result with the server, then signals DoneEvent.
	/// </summary>
	public void ThreadPoolWork(object threadContext)
	{
		int nb = 0;
		// An exception from any loader, such as a FormatException from int.Parse on a non-numeric
		// column, lands in the catch below. It is logged, AddPlayer is skipped, and playerData
		// keeps its earlier value.
		try
		{
		_Server.AddColorTextInLog(string.Format("thread {0} start loading...", nb), LogType.Exception);
		playerData = LoadPlayerData(_ConnId, _PlayerID);
		// Still called when LoadPlayerData returned null because the player id was not found, so
		// the server receives a null profile for this connection.
		_Server.AddPlayer(_ConnId, playerData);
		_Server.AddColorTextInLog(string.Format("thread {0} end loading...", nb), LogType.Exception);
		}
		catch (Exception e)
		{
		_Server.AddColorTextInLog(string.Format("thread {0} loading failed: {1}", nb, e), LogType.Error);
		}
		finally
		{
		// Set in finally so success and failure both signal the event. Without this, a thread
		// blocked on DoneEvent would never wake after an exception.
		_DoneEvent.Set();
		}
	}
	
	
	
	string LoadLogs(int connId, string pId)
	{
		string logFile = string.Empty;

		return logFile;
	}
    
	/// <summary>
	/// Returns the Matrix column of the player's PlayerMap row as an unparsed string. It returns
	/// empty when the database is off or no row exists, and only the first returned value is kept.
	/// </summary>
	string LoadCamping(int connId, string pId)
	{
		string camping = string.Empty;
		if (_Server.UseDB)
		{
			List<string> playerMap = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Matrix", "PlayerMap", false, "Player_Id = " + pId, string.Empty, string.Empty, string.Empty);
			if (playerMap.Count > 0)
			{
				camping = playerMap[0];
			}
		}

		return camping;
	}

    /// <summary>
    /// Gathers the six PlotBuilding columns of the player's PlayerMap row and drops empty values.
    /// Positions therefore shift: values "A", "", "C" in the first three columns give the list
    /// ["A", "C"], with no link back to the plot number.
    /// </summary>
    List<string> LoadBuildingInGrid(int connId, string pId, int size)
    {
        List<string> buildings = new List<string>();
        string condition = string.Format("Player_Id = {0}", pId);

        if (_Server.UseDB)
        {
            List<string> res = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "PlotBuilding_1, PlotBuilding_2, PlotBuilding_3, PlotBuilding_4, PlotBuilding_5, PlotBuilding_6", "PlayerMap", false,
                                                                condition, string.Empty, string.Empty, string.Empty);
            if (res.Count > 0)
            {
                // Iterates every returned value, so with more than one matching row the buildings
                // of all rows end up in one list.
                foreach (string s in res)
                {
                    if (s != string.Empty)
                    {
                        buildings.Add(s);
                    }
                }
            }
        }

        return buildings;
    }

    /// <summary>
    /// Builds the social profile from four kinds of query when UseDB is on, otherwise deserializes
    /// it from an XML file. With the database, null comes back when the XP row or every visit row
    /// is missing.
    /// </summary>
    XMLStructure.Social LoadSocial(int connId, string pId)
	{
		XMLStructure.Social social = null;
        string filter = string.Format("Player_Id = {0}", pId);
        #region DB Retrieve
        if (_Server.UseDB)
        {

            // Social_Lvl and Social_XP are read as a pair at indexes 0 and 1.
            List<string> PlayerXP = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Social_Lvl, Social_XP", "PlayerXP", false, filter,
                                                                    string.Empty, string.Empty, string.Empty);
            // Visits come back as triples of Visit_Id, Gift_Collected and Last_Visit.
            List<string> PlayerVisitation = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Visit_Id, Gift_Collected, Last_Visit", "PlayerVisit", false, filter,
                                                                            string.Empty, string.Empty, string.Empty);
            // Selects the ids of players whose PlayerInvitation row names this player as
            // Friend_Id, so the result lists who invited this player.
            List<string> PlayerInvitation = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Player_Id", "PlayerInvitation", false, "Friend_Id = " + pId,
                                                                            string.Empty, string.Empty, string.Empty);
            // Both XP and at least one visit are required. If either is missing, social stays null
            // and the invitation list is not built either.
            if (PlayerXP.Count > 0 && PlayerVisitation.Count > 0)
            {
                social = new XMLStructure.Social();
                social.players = new List<XMLStructure.Social.SocialPlayer>();
                social.socialLvl = int.Parse(PlayerXP[0]);
                social.socialXP = int.Parse(PlayerXP[1]);

                // Visit results are one flat list read three strings per visit, so i steps by 3.
                // With two visits the list holds six values, and i takes 0 and then 3.
                for (int i = 0; i < PlayerVisitation.Count; i += 3)
                {
                    XMLStructure.Social.SocialPlayer player = new XMLStructure.Social.SocialPlayer();
                    //Friend Data
                    List<string> PlayerFacebookId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Facebook_Id, Lvl, Number_Star", "Player, PlayerXP, PlayerStar", false, "Player.Id=" + PlayerVisitation[0 + i] + " AND Player.Id=PlayerXP.Player_Id AND  Player.Id=PlayerStar.Player_Id",
                                                                                    string.Empty, string.Empty, string.Empty);
                    // A Visit_Id of -1, or a friend with an empty Facebook id, gets fixed values:
                    // empty id, level 50 and five stars. The || short-circuits, so for -1 the
                    // friend result is never indexed, although its query has already run.
                    if (PlayerVisitation[i] == "-1" || PlayerFacebookId[0].Length == 0)
                    {
                        player.facebookId = string.Empty;
                        player.friendLvl = 50;
                        player.nbStars = 5;
                    }
                    else
                    {
                        // Friend data comes from the joined Player, PlayerXP and PlayerStar tables
                        // in the selected order: Facebook_Id, Lvl, Number_Star.
                        player.facebookId = PlayerFacebookId[0];
                        player.friendLvl = int.Parse(PlayerFacebookId[1]);
                        player.nbStars = int.Parse(PlayerFacebookId[2]);
                    }

                    // playerId keeps the raw Visit_Id, so the -1 entries carry -1 here too.
                    player.playerId = int.Parse(PlayerVisitation[i]);
                    player.giftCollected = int.Parse(PlayerVisitation[1 + i]);
                    // DateTime.Parse uses the current thread culture, so the stored date text must
                    // be in a format that culture accepts or the whole load throws.
                    player.LastVisit = DateTime.Parse(PlayerVisitation[2 + i]);
                    // ToBinary packs the ticks and the DateTimeKind into one long, which
                    // DateTime.FromBinary can turn back into the same date.
                    player.dateBinary = player.LastVisit.ToBinary();
                    social.players.Add(player);
                }
                social.socialInvitation = new List<string>();
                // Each inviter id costs one more query to turn it into that player's Facebook_Id,
                // and only the first returned value is taken.
                foreach (string s in PlayerInvitation)
                {
                    List<string> facebookId_player = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Facebook_Id", "Player", false, "id=" + s,
                                                                                    string.Empty, string.Empty, string.Empty);
                    social.socialInvitation.Add(facebookId_player[0]);

                }
            }


        }
        #endregion DB Retrieve
        else
        {
            _Server.AddColorTextInLog(connId, "LoadSocial : for Id = " + pId, LogType.Log );
            // Non-database mode reads <persistentDataPath>/SocialProfile_<pId>, with no extension
            // added. With pId "12" that is .../SocialProfile_12.
            string path = string.Format("{0}/{1}_{2}", Application.persistentDataPath, "SocialProfile", pId);
            social = XMLManager.OpenXml<XMLStructure.Social>(path);
        }

        return social;

	}

	/// <summary>
	/// Loads the owned power-ups with their quantities from the database or from a
	/// PowerUpProfile_&lt;pId&gt; XML file. With the database it returns null when the player has
	/// no PlayerPowerUp rows.
	/// </summary>
	XMLStructure.PowerUpProfile LoadPowerUp(int connId, string pId)
	{
		XMLStructure.PowerUpProfile powerUp = null;
        string filter = string.Format("Player_Id = {0}", pId);

        #region DB Retrieve

        if (_Server.UseDB)
        {
            List<string> PlayerPowerUp = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "PowerUp_Id, Quantity", "PlayerPowerUp", false, filter,
                                                                        string.Empty, string.Empty, string.Empty);
            if (PlayerPowerUp.Count > 0)
            {
                powerUp = new XMLStructure.PowerUpProfile();
                powerUp._PowerUpProfile = new List<XMLStructure.PowerUpProfile.PowerUp>();

                // Rows are pairs of PowerUp_Id and Quantity. Each id is resolved to its Name with
                // its own query, so n power-ups cost n extra round trips.
                for (int i = 0; i < PlayerPowerUp.Count; i += 2)
                {
                    XMLStructure.PowerUpProfile.PowerUp pw = new XMLStructure.PowerUpProfile.PowerUp();
                    List<string> Powerup_Name = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Name", "PowerUp", false, string.Format("Id = '{0}'",PlayerPowerUp[i]),
                                                                                    string.Empty, string.Empty, string.Empty);
                    // Only the first Name returned for the id is used.
                    pw.PowerUpName = Powerup_Name[0];
                    pw.nbAvailable = int.Parse(PlayerPowerUp[i + 1]);
                    powerUp._PowerUpProfile.Add(pw);
                }
            }
        }
        #endregion
        else
        {
            _Server.AddColorTextInLog(connId, "LoadPowerUp : for Id = " + pId, LogType.Log );
            string path = string.Format("{0}/{1}_{2}", Application.persistentDataPath, "PowerUpProfile", pId);
            powerUp = XMLManager.OpenXml<XMLStructure.PowerUpProfile>(path);
        }

        return powerUp;

	}

    #region Petanque
    /// <summary>
    /// Database only: this loader has no XML branch, so with UseDB off it returns null.
    /// </summary>
    ProfileWrapper.PlayerProfileWrapper.PetanqueProfileWrapp LoadPetanqueProfile(int connId, string pId)
    {

        ProfileWrapper.PlayerProfileWrapper.PetanqueProfileWrapp petanqueProfile = null;

        string filter = string.Format("Player_Id = {0}", pId);

        if (_Server.UseDB)
        {
            // Petanque_Inventory is kept as one unparsed string.
            List<string> PlayerInventory = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Petanque_Inventory", "PlayerInventory", false, filter,
                                                                            string.Empty, string.Empty, string.Empty);

            List<string> PlayerTutorial = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Petanque", "PlayerTutorial", false, filter,
                                                                            string.Empty, string.Empty, string.Empty);

            List<string> PlayerPetanque = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "IA_Id, Win", "PlayerPetanque", false, filter,
                                                                           string.Empty, string.Empty, string.Empty);

            List<string> PlayerDailyAds = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Consecutive_Petanque_Ads", "PlayerDailyAds", false, "Player_Id = " + pId,
                                                                           string.Empty, string.Empty, string.Empty);

            // All four sources must return rows, and the inventory string must be non-empty. Any
            // gap gives null rather than a partial profile.
            if (PlayerInventory.Count > 0 && PlayerInventory[0].Length > 0  && PlayerTutorial.Count > 0 && PlayerPetanque.Count > 0 && PlayerDailyAds.Count > 0)
            {
                petanqueProfile = new ProfileWrapper.PlayerProfileWrapper.PetanqueProfileWrapp();
                // The stored integer is cast straight to the enum. C# accepts any integer in such
                // a cast, named member or not.
                petanqueProfile.PetanqueTutorialStep = (PetanqueTutorialManager.TutorialStep)(int.Parse(PlayerTutorial[0]));
                petanqueProfile.Items = PlayerInventory[0];
                petanqueProfile.CurrentStepAdsPetanque = int.Parse(PlayerDailyAds[0]);
                petanqueProfile.PetanqueIA = new XMLStructure.PetanqueProfile.lIAWin();
                petanqueProfile.PetanqueIA.l_IAWin = new List<XMLStructure.PetanqueProfile.IAWin>();
                // IA_Id and Win come in pairs. For example, values 2, 5, 3, 0 give two entries:
                // opponent 2 with five wins and opponent 3 with none.
                for (int i = 0; i < PlayerPetanque.Count; i += 2)
                {
                    // Writes each pair to the Unity log from this worker thread.
                    Debug.Log("pIA : " + PlayerPetanque[i] + " " + PlayerPetanque[i + 1]);
                    XMLStructure.PetanqueProfile.IAWin w = new XMLStructure.PetanqueProfile.IAWin();
                    w.iaIndex = int.Parse(PlayerPetanque[i]);
                    w.nbWin = int.Parse(PlayerPetanque[i + 1]);
                    petanqueProfile.PetanqueIA.l_IAWin.Add(w);
                }
            }
        }

        return petanqueProfile;

    }
    #endregion

    #region Runner
    /// <summary>
    /// Loads runner track records, the latest daily-quest status and the ads step. It uses the
    /// database, or a RunnerProfile_&lt;pId&gt; XML file when UseDB is off.
    /// </summary>
    XMLStructure.RunnerProfile LoadRunnerProfile(int connId, string pId)
	{
		XMLStructure.RunnerProfile runnerProfile = null;

        string filter = string.Format("Player_Id = {0}", pId);
        List<string> minigame_Id = null;

        if (_Server.UseDB)
        {
            // Looks up the Runner minigame Id by name; it filters PlayerDailyQuest to this
            // minigame below. A missing row is only logged, and the second block still runs.
            minigame_Id = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "MiniGame", false, "Name = 'Runner'", string.Empty, string.Empty, string.Empty);
            if (minigame_Id == null || minigame_Id.Count == 0)
            {
                _Server.AddColorTextInLog(connId, "LoadRunnerProfile : Cannot find minigame_Id in DB", LogType.Error);
            }
        }
        #region DB Retrieve

        if (_Server.UseDB)
        {

            List<string> PlayerRunner = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Track_Id, Best_Score", "PlayerRunner", false, filter,
                                                                            string.Empty, string.Empty, string.Empty);

            // The minigame filter is appended to the player filter, so only quest rows for both
            // this player and the Runner minigame match.
            List<string> PlayerLastRunnerQuest = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Last_Daily_Id, Status, Date", "PlayerDailyQuest", false, filter + " AND MiniGame_Id = " + minigame_Id[0],
                                                                                string.Empty, string.Empty, string.Empty);

            List<string> PlayerDailyAds = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Consecutive_Runner_Ads", "PlayerDailyAds", false, "Player_Id = " + pId,
                                                                            string.Empty, string.Empty, string.Empty);


            // Track records are optional. A player with a daily-quest row and an ads row but no
            // PlayerRunner rows gets a profile with an empty record list.
            if (PlayerLastRunnerQuest.Count > 0 && PlayerDailyAds.Count > 0)
            {
                runnerProfile = new XMLStructure.RunnerProfile();
                runnerProfile.RunnerRecord = new List<XMLStructure.RunnerProfile.TrackRecord>();
                runnerProfile.RunnerDailyStatus = new XMLStructure.RunnerProfile.DailyStatus();
                runnerProfile.CurrentStepAdsRunner = int.Parse(PlayerDailyAds[0]);
                for (int i = 0; i < PlayerRunner.Count; i += 2)
                {
                    XMLStructure.RunnerProfile.TrackRecord tr = new XMLStructure.RunnerProfile.TrackRecord();
                    // Track_Id is split on '_' into course and index, both kept as strings. For
                    // example, "Beach_3" gives Course "Beach" and Index "3".
                    string[] track_Id = PlayerRunner[i].Split('_');
                    tr.Course = track_Id[0];
                    tr.Index = track_Id[1];
                    tr.BestScore = int.Parse(PlayerRunner[i+1]);
                    runnerProfile.RunnerRecord.Add(tr);
                }

                // Quest rows come in triples. Each pass replaces RunnerDailyStatus, so with
                // several rows only the last one returned survives.
                for (int i = 0; i < PlayerLastRunnerQuest.Count; i += 3)
                {
                    XMLStructure.RunnerProfile.DailyStatus status = new XMLStructure.RunnerProfile.DailyStatus();
                    status.lastDay = int.Parse(PlayerLastRunnerQuest[i]);
                    // A stored 1 becomes true, and any other integer becomes false.
                    status.status = int.Parse(PlayerLastRunnerQuest[i + 1]) == 1 ? true : false;
                    status.Date = DateTime.Parse(PlayerLastRunnerQuest[i + 2]);
                    runnerProfile.RunnerDailyStatus = status;
                }
            }
        }

        #endregion
        else
        {
            _Server.AddColorTextInLog(connId, "LoadRunnerProfile : for Id = " + pId, LogType.Log );
            string path = string.Format("{0}/{1}_{2}", Application.persistentDataPath, "RunnerProfile", pId);
            runnerProfile = XMLManager.OpenXml<XMLStructure.RunnerProfile>(path);
        }

        return runnerProfile;

	}
    #endregion

    #region MiniGolf
    /// <summary>
    /// Loads mini-golf track records, the latest daily-quest status, the tutorial step and the ads
    /// step. It uses the database, or a MiniGolfProfile_&lt;pId&gt; XML file when UseDB is off.
    /// </summary>
    XMLStructure.MiniGolfProfile LoadMiniGolfProfile(int connId, string pId)
    {
        XMLStructure.MiniGolfProfile minigolfProfile = null;

        string filter = string.Format("Player_Id = {0}", pId);


        List<string> minigame_Id = null;

        if (_Server.UseDB)
        {
            // Same name lookup as the runner loader, here for the MiniGolf minigame, to filter the
            // daily-quest query below.
            minigame_Id = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "MiniGame", false, "Name = 'MiniGolf'", string.Empty, string.Empty, string.Empty);
            if (minigame_Id == null || minigame_Id.Count == 0)
            {
                _Server.AddColorTextInLog(connId, "LoadMiniGolfProfile : Cannot find minigame_Id in DB", LogType.Error);
            }
        }

        #region DB Retrieve

        if (_Server.UseDB)
        {

            List<string> PlayerMiniGolf = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Track_Id, Best_Shot", "PlayerMiniGolf", false, filter,
                                                                            string.Empty, string.Empty, string.Empty);

            List<string> PlayerLastMiniGolfQuest = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Last_Daily_Id, Status, Date", "PlayerDailyQuest", false, filter + " AND MiniGame_Id = " + minigame_Id[0],
                                                                                    string.Empty, string.Empty, string.Empty);
            List<string> PlayerTutorial = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Minigolf", "PlayerTutorial", false, filter,
			                                                                            string.Empty, string.Empty, string.Empty);

            List<string> PlayerDailyAds = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Consecutive_MiniGolf_Ads", "PlayerDailyAds", false, "Player_Id = " + pId,
                                                                            string.Empty, string.Empty, string.Empty);


            // Unlike the runner loader, this one also requires a tutorial row. Track records
            // remain optional.
            if (PlayerLastMiniGolfQuest.Count >0 && PlayerTutorial.Count >0 && PlayerDailyAds.Count >0)
            {
                minigolfProfile = new XMLStructure.MiniGolfProfile();
                minigolfProfile.MiniGolfRecord = new List<XMLStructure.MiniGolfProfile.TrackRecord>();
                minigolfProfile.MiniGolfDailyStatus = new XMLStructure.MiniGolfProfile.DailyStatus();
                // Pairs of Track_Id and Best_Shot; each Track_Id is split on '_' into course and
                // index the same way as runner tracks.
                for (int i = 0; i < PlayerMiniGolf.Count; i += 2)
                {
                    XMLStructure.MiniGolfProfile.TrackRecord tr = new XMLStructure.MiniGolfProfile.TrackRecord();                    
                    string[] track_Id = PlayerMiniGolf[i].Split('_');
                    tr.Course = track_Id[0];
                    tr.Index = track_Id[1];
                    tr.BestNbShots = int.Parse(PlayerMiniGolf[i+1]);
                    minigolfProfile.MiniGolfRecord.Add(tr);
                }

                // Triples of Last_Daily_Id, Status and Date. Each pass overwrites
                // MiniGolfDailyStatus, so only the last row is kept.
                for (int i = 0; i < PlayerLastMiniGolfQuest.Count; i += 3)
                {
                    XMLStructure.MiniGolfProfile.DailyStatus status = new XMLStructure.MiniGolfProfile.DailyStatus();
                    status.lastDay = int.Parse(PlayerLastMiniGolfQuest[i]);
                    status.status = int.Parse(PlayerLastMiniGolfQuest[i + 1]) == 1 ? true : false;
                    status.Date = DateTime.Parse(PlayerLastMiniGolfQuest[i + 2]);
                    minigolfProfile.MiniGolfDailyStatus = status;
                }
				// Read after the loops, and only the first value of each result is used.
				minigolfProfile.MiniGolfTutorialStep = (MiniGolfTutorialManager.TutorialStep)(int.Parse(PlayerTutorial[0]));
                minigolfProfile.CurrentStepAdsGolf = int.Parse(PlayerDailyAds[0]);
            }
        }

        #endregion
        else
        {
            _Server.AddColorTextInLog(connId, "LoadMiniGolfProfile : for Id = " + pId, LogType.Log );
            string path = string.Format("{0}/{1}_{2}", Application.persistentDataPath, "MiniGolfProfile", pId);
            minigolfProfile = XMLManager.OpenXml<XMLStructure.MiniGolfProfile>(path);
        }

        return minigolfProfile;

    }
    #endregion

    #region Analytics
    /// <summary>
    /// Reads the session count from the separate Analytics database, or an Analytics_&lt;pId&gt;
    /// XML file when UseDB is off. LoadPlayerData passes the raw id here, not the game-database id.
    /// </summary>
    Server.PlayerAnalytics LoadAnalytics(int connId, string pId)
	{
		Server.PlayerAnalytics playerAnalytics = null;
		string filter = string.Empty;

		List<string> playerIdInAnalyticsDB = new List<string>();

		if (_Server.UseDB)
		{
			// Matches the raw pId, passed through EncapsulateForDB, against Hardware_Id or
			// GameCenter_Id in the Analytics Player table. The Id found there is independent of
			// the game database's Player Id.
			playerIdInAnalyticsDB = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", _Server.EncapsulateForDB( pId )),
																	string.Empty, string.Empty, string.Empty);
			// With no match it returns null at once, skipping the session query and the success
			// log.
			if (playerIdInAnalyticsDB == null || playerIdInAnalyticsDB.Count == 0)
			{
				_Server.AddColorTextInLog(connId, "LoadAnalytics : Cannot find player_Id in DB", LogType.Error);
				return playerAnalytics;
			}
			// From here on, the Analytics Player Id found above is what filters the session table.
			filter = string.Format("Player_Id = {0}", playerIdInAnalyticsDB[0]);
		}

		#region DB Retrieve
		if (_Server.UseDB)
		{
			List<string> PlayerSession = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Number", "PlayerSession", false, filter,
																		string.Empty, string.Empty, string.Empty);

			if (PlayerSession.Count > 0)
			{
                playerAnalytics = new Server.PlayerAnalytics();
				// The stored count plus one: a stored Number of 4 loads as Nb_Session 5. This
				// method writes nothing back.
				playerAnalytics.Nb_Session = int.Parse(PlayerSession[0]) + 1;
			}
		}

        #endregion DB Retrieve
        else
        {
            // In non-database mode pId here is the raw id LoadPlayerData received, while the other
            // loaders get the connection id.
            string path = string.Format("{0}/{1}_{2}", Application.persistentDataPath, "Analytics", pId);
            playerAnalytics = XMLManager.OpenXml<Server.PlayerAnalytics>(path);
            playerIdInAnalyticsDB.Add(pId);
        }

        if (playerAnalytics == null)
        {
        }
        else
        {
            // Logged only when something was actually loaded.
            _Server.AddColorTextInLog(connId, "LoadAnalytics : for Id = " + pId, LogType.Log );
        }

        return playerAnalytics;

    }
    #endregion Analytics

    #region Currencies
    /// <summary>
    /// Builds the currency list from the database, or from a Currencies_&lt;pId&gt; XML file when
    /// UseDB is off. With the database it returns null when the player has no currency rows.
    /// </summary>
    XMLStructure.Currencies LoadCurrencies(int connId, string pId)
    {
        XMLStructure.Currencies currencies = null;
        string filter = string.Format("Player_Id = {0}", pId);

        #region DB Retrieve
        if (_Server.UseDB)
        {

            // Joins PlayerCurrency to Currency through Currency_Id, so each row yields the
            // currency Name and the player's Value.
            List<string> CurrencyValue = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Name, Value", "PlayerCurrency, Currency", true, filter + " AND Currency_Id=Currency.Id",
                                                                        string.Empty, string.Empty, string.Empty);

            if (CurrencyValue.Count > 0)
            {
                currencies = new XMLStructure.Currencies();
                // Name and Value come in pairs. For example, four values give two currencies, read
                // at 0 and 1 and then at 2 and 3.
                for (int i = 0; i < CurrencyValue.Count; i += 2)
                {

                    XMLStructure.Currencies.LocalCurrency curr = new XMLStructure.Currencies.LocalCurrency();
                    // The Name text is converted to a TypeOfCurrency member by EnumParse. For
                    // example, "Gold" with Value "250" gives one entry, Gold with amount 250.
                    curr.Id = EnumParse.ParseEnum<XMLStructure.Currencies.TypeOfCurrency>(CurrencyValue[i]);
                    curr.Amount = int.Parse(CurrencyValue[i + 1]);
                    currencies.listOfCurrency.Add(curr);
                }
            }
        }

        #endregion

        #region XMLRetrieve
        else 
        {
            string path = string.Format("{0}/{1}_{2}", Application.persistentDataPath, "Currencies", pId);
           currencies = XMLManager.OpenXml<XMLStructure.Currencies>(path);
        }
        #endregion

        if (currencies == null)
        {
        }
        else
        {
            _Server.AddColorTextInLog(connId, "LoadCurrencies : for Id = " + pId, LogType.Log );
        }

        return currencies;

    }
    #endregion

    #region DailyCombo
    /// <summary>
    /// Always returns a Combo, never null. A consecutiveDays of -1 with status false means nothing
    /// was loaded, which is also the result in non-database mode.
    /// </summary>
    DailyCombo.Combo LoadDailyCombo(int connId, string pId)
    {
        DailyCombo.Combo d_combo = new DailyCombo.Combo();
        d_combo.consecutiveDays = -1;
        d_combo.status = false;
        if (_Server.UseDB)
        {

            List<string> PlayerDailyCombo = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Consecutive_Days, Status", "PlayerDailyCombo", false, "Player_Id = " + pId,
                                                                        string.Empty, string.Empty, string.Empty);

            if (PlayerDailyCombo.Count > 0)
            {
                d_combo.consecutiveDays = int.Parse(PlayerDailyCombo[0]);
                // A Status of 1 becomes true, and any other integer becomes false.
                d_combo.status = int.Parse(PlayerDailyCombo[1]) == 1 ? true : false;
            }
        }

        // The -1 marker decides whether the load is logged, so a real count of 0 still logs.
        if (d_combo.consecutiveDays < 0)
        {
            
        }
        else
        {
            _Server.AddColorTextInLog(connId, "LoadDailyCombo : consecutive Days for pId=" + pId, LogType.Log );
        }

        return d_combo;

    }
    #endregion

    #region Gifts
    /// <summary>
    /// Returns -1 when the database is off or the player has no PlayerInventory row. A value of 0
    /// or more is a real gift count.
    /// </summary>
    int LoadNbGift(int connId, string pId)
    {
        int nb_gift = -1;

        if (_Server.UseDB)
        {
            List<string> PlayerInventory = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Nb_Gift", "PlayerInventory", false, "Player_Id = " + pId,
                                                                        string.Empty, string.Empty, string.Empty);

            if (PlayerInventory.Count > 0)
            {
                nb_gift = int.Parse(PlayerInventory[0]);
            }
        }

        if (nb_gift < 0)
        {
           
        }
        else
        {
            _Server.AddColorTextInLog(connId, "LoadNbGift : for Id = " + pId, LogType.Log );
        }

        return nb_gift;
    }
    #endregion

    #region Inventory
    /// <summary>
    /// Returns the Inventory column of the first PlayerInventory row as unparsed text, or an empty
    /// string when there is no database or no row.
    /// </summary>
    string LoadInventory(int connId, string pId)
    {
        string inventory = string.Empty;

        if (_Server.UseDB)
        {
            List<string> PlayerInventory = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Inventory", "PlayerInventory", false, "Player_Id = " + pId,
                                                                        string.Empty, string.Empty, string.Empty);

            if (PlayerInventory.Count > 0)
            {
                inventory = PlayerInventory[0];
            }
        }

        return inventory;
    }
    #endregion Inventory

    #region Load Player Save From DB
    /// <summary>
    /// Builds the city-builder save from eight table reads, plus two extra queries per hero. It
    /// returns null, after logging an error, when any of the six required sources is empty.
    /// </summary>
    ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp LoadPlayerSaveFromDB(int connId, string pId)
    {
        ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp playerSaveFromDB = null;


        //Specific Camping Datas
        List<string> PlayerXP = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Lvl, XP, Social_Lvl", "PlayerXP", false, "Player_Id = " + pId,
                                                                string.Empty, string.Empty, string.Empty);
        List<string> PlayerPopulation = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Population, Max", "PlayerPopulation", false, "Player_Id = " + pId,
                                                                string.Empty, string.Empty, string.Empty);
        List<string> PlayerTutorial = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "City", "PlayerTutorial", false, "Player_Id = " + pId,
                                                                string.Empty, string.Empty, string.Empty);
        List<string> PlayerBuildingType = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Relic, Special, Minigame, Essential, Business, Leisure", "PlayerBuildingType", false, "Player_Id = " + pId,
                                                                string.Empty, string.Empty, string.Empty);
        List<string> PlayerStar = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Number_Star, Gold_Used, HC_Used, Smiley_Used, Energy_Used", "PlayerStar", false, "Player_Id = " + pId,
                                                                string.Empty, string.Empty, string.Empty);
        // Joins PlayerMission to Mission so each row carries the mission Name instead of its id.
        List<string> PlayerMission = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Name, Progress, State"
                                                        , "PlayerMission, Mission", false, "Player_Id = " + pId + " AND Mission.Id = PlayerMission.Mission_Id",
                                                                        string.Empty, string.Empty, string.Empty);
        List<string> PlayerHero = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Hero_Id, Task_Save, Head_Set, Timer_Activity, Busy, On_Road, Collect", "PlayerHero", false, "Player_Id = " + pId,
                                                                string.Empty, string.Empty, string.Empty);
        List<string> PlayerDailyAds = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Last_Date, Consecutive_City_Ads", "PlayerDailyAds", false, "Player_Id = " + pId,
                                                                        string.Empty, string.Empty, string.Empty);


        // Six sources are required. Missions and heroes are optional, so a player with neither
        // still gets a save, with no missions added and heros left null.
        if (PlayerXP.Count > 0 && PlayerPopulation.Count > 0 && PlayerTutorial.Count > 0 && PlayerBuildingType.Count > 0 && PlayerStar.Count > 0 && PlayerDailyAds.Count > 0)
        {
            playerSaveFromDB = new ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp();
            playerSaveFromDB.player = new ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp.PlayerWrapp();
            playerSaveFromDB.player.levelCamping = int.Parse(PlayerXP[0]);
            playerSaveFromDB.player.xp = int.Parse(PlayerXP[1]);
            // The xp cap is looked up in the server's table by camping level, so level 3 reads
            // xpCap[3]. A level past the table's end throws, and ThreadPoolWork's catch ends the
            // whole load.
            playerSaveFromDB.player.xpCap = _Server.XpCap.xpCap[playerSaveFromDB.player.levelCamping];
            playerSaveFromDB.player.socialLvl = int.Parse(PlayerXP[2]);
            playerSaveFromDB.player.freePopulation = int.Parse(PlayerPopulation[0]);
            playerSaveFromDB.player.maxPopulation = int.Parse(PlayerPopulation[1]);
            playerSaveFromDB.player.currentStepTuto = int.Parse(PlayerTutorial[0]);
            // Each building-type flag is true only for a stored 1. The six columns are read in the
            // order selected: Relic, Special, Minigame, Essential, Business, Leisure.
            playerSaveFromDB.player.ConstructRelic = int.Parse(PlayerBuildingType[0]) == 1 ? true : false;
            playerSaveFromDB.player.ConstructSpecial = int.Parse(PlayerBuildingType[1]) == 1 ? true : false;
            playerSaveFromDB.player.ConstructMinigame = int.Parse(PlayerBuildingType[2]) == 1 ? true : false;
            playerSaveFromDB.player.ConstructEssantial = int.Parse(PlayerBuildingType[3]) == 1 ? true : false;
            playerSaveFromDB.player.ConstructBusiness = int.Parse(PlayerBuildingType[4]) == 1 ? true : false;
            playerSaveFromDB.player.ConstructLeisure = int.Parse(PlayerBuildingType[5]) == 1 ? true : false;
            playerSaveFromDB.player.nbStars = int.Parse(PlayerStar[0]);
            playerSaveFromDB.player.goldTotal = int.Parse(PlayerStar[1]);
            playerSaveFromDB.player.hcTotal = int.Parse(PlayerStar[2]);
            playerSaveFromDB.player.smileyTotal = int.Parse(PlayerStar[3]);
            playerSaveFromDB.player.energyTotal = int.Parse(PlayerStar[4]);
            // Last_Date and Consecutive_City_Ads are read from the first PlayerDailyAds row.
            playerSaveFromDB.player.DailyAds = DateTime.Parse(PlayerDailyAds[0]);
            playerSaveFromDB.player.CurrentStepAds = int.Parse(PlayerDailyAds[1]);

            // Mission rows are triples of Name, Progress and State. For example, ("M1", "3", "2")
            // only adds M1 to MissionComplete, while ("M2", "1", "1") stores a full entry with
            // Finish true and countValide 1.
            for (int i = 0; i < PlayerMission.Count; i += 3)
            {
                string name = PlayerMission[i];
                int countValida = int.Parse(PlayerMission[i + 1]);
                int state = int.Parse(PlayerMission[i + 2]);

                if (state == 2)
                {
                    playerSaveFromDB.player.MissionComplete.Add(name);
                }
                else
                {
                    XMLStructure.CityBuilderMissionSaveData mission = new XMLStructure.CityBuilderMissionSaveData();
                    mission.Finish = (state == 1) ? true : false; // 1 = Finished , 0 = In Progress
                    mission.countValide = countValida;
                    mission.ID = name;

                    playerSaveFromDB.player.MissionsStock.Add(mission);
                }
            }


            // Hero rows are seven values each, matching the seven selected columns, so i steps by
            // 7.
            for (int i = 0; i < PlayerHero.Count; i += 7)
            {
                string hero_Id = PlayerHero[i];
                // An empty Task_Save becomes null, and that null is what later zeroes
                // StartTimerActivity.
                string taskSave = PlayerHero[i + 1].Length > 0 ? PlayerHero[i+1] : null;
                string headSet = PlayerHero[i + 2];
                int startTime = int.Parse(PlayerHero[i + 3]);
                bool busy = int.Parse(PlayerHero[i + 4]) == 1 ? true : false;
                bool onRoad = int.Parse(PlayerHero[i + 5]) == 1 ? true : false;
                bool collect = int.Parse(PlayerHero[i + 6]) == 1 ? true : false;

                // Reads this hero's skills as triples of Skill_Id, xP and Lvl.
                List<string> heroSkill = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Skill_Id, xP, Lvl", "PlayerHeroSkill", false, "player_Id = " + pId + " AND Hero_Id = " + hero_Id,
                                                                    string.Empty, string.Empty, string.Empty);

                ProfileWrapper.PlayerProfileWrapper.HeroSaveWrapp hSave = new ProfileWrapper.PlayerProfileWrapper.HeroSaveWrapp();
                // The hero's display name comes from the Hero table; only the first returned value
                // is taken.
                hSave.name = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Name", "Hero", false, "Id = " + hero_Id,
                                                                    string.Empty, string.Empty, string.Empty) [0];
                hSave.taskSave = taskSave;
                hSave.headSet = headSet;
				// Timer_Activity is kept only while the hero has a saved task. With no task the
				// start time is forced to 0, even if a value is stored.
				hSave.StartTimerActivity = (taskSave == null) ? 0 : startTime;
				hSave.busy = busy;
                hSave.onRoad = onRoad;
                hSave.Collect = collect;
                // Model, specialty and texture are copied from the server's hero catalogue entry
                // with the same name. List.Find returns the first match.
                XMLStructure.HerosModel.HeroModel hm = _Server.HerosModel.listHero.Find(x => x.name == hSave.name);
                hSave.model = hm.model;
                hSave.specialty = hm.specialty;
                hSave.texture = hm.texture;

                for (int j = 0; j < heroSkill.Count; j += 3)
                {
                    // Skill_Id is 1-based in the table, while the category is the 0-based enum
                    // value, so Skill_Id 1 maps to enum value 0.
                    int index = int.Parse(heroSkill[j]) - 1;
                    int xp = int.Parse(heroSkill[j + 1]);
                    int level = int.Parse(heroSkill[j + 2]);

                    XMLStructure.CompetenceHero cH = new XMLStructure.CompetenceHero();
                    cH.category = (XMLStructure.CATEGORYEXP)index;
                    cH.CurrentXp = xp;
                    cH.level = level;
                    // The cap grows by 5 per level above 1: level 1 gives xpStart and level 3
                    // gives xpStart + 10.
                    cH.xpCap = _Server.XpCapCompetence.xpStart + 5 * (level -1);
                }

                // The list is created lazily when the first hero row is read.
                if (playerSaveFromDB.player.heros == null)
                {
                    playerSaveFromDB.player.heros = new List<ProfileWrapper.PlayerProfileWrapper.HeroSaveWrapp>();
                }
                playerSaveFromDB.player.heros.Add(hSave);
            }
            

        }
        else
        {
            _Server.AddColorTextInLog(connId, "LoadPlayerSaveFromDB : Cannot get playerSave from DB", LogType.Error);
        }
        return playerSaveFromDB;
    }
    #endregion

    /// <summary>
    /// Database only: with UseDB off this returns null without reading any file.
    /// </summary>
    ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp LoadSavePlayer(int connId, string pId)
    {
        ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp playerSave = null;

        if (_Server.UseDB)
        {
            playerSave = LoadPlayerSaveFromDB(connId, pId);
        }

        return playerSave;
    }

    #region Timer
    /// <summary>
    /// Loads the disconnection date and the emergency countdown from the first PlayerTimer row, or
    /// from a CityBuilderPlayerTimer_&lt;pId&gt; XML file when UseDB is off.
    /// </summary>
    XMLStructure.PlayerTimer LoadPlayerTimer(int connId, string pId)
    {
        XMLStructure.PlayerTimer playerTimer = null;
        string filter = string.Format("Player_Id = {0}", pId);
        #region DB Retrieve
        if (_Server.UseDB)
        {
            List<string> PlayerTimer = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Disconnection_Date, Time_Before_Emergency", "PlayerTimer", false, filter,
                                                                        string.Empty, string.Empty, string.Empty);
            // Without a timer row the result stays null and nothing is logged.
            if (PlayerTimer.Count > 0)
            {
                playerTimer = new XMLStructure.PlayerTimer();
                playerTimer.DisconnectionDate = DateTime.Parse(PlayerTimer[0]);
                // Time_Before_Emergency is parsed as a plain integer. The unit is whatever the
                // table stores.
                playerTimer.TimeRemainingForEmergency = int.Parse(PlayerTimer[1]);
            }
        }
        #endregion DB Retrieve
        else
        {
            string path = string.Format("{0}/{1}_{2}", Application.persistentDataPath, "CityBuilderPlayerTimer", pId);
            playerTimer = XMLManager.OpenXml<XMLStructure.PlayerTimer>(path);
        }

        if (playerTimer == null)
        {
        }
        else
        {
            _Server.AddColorTextInLog(connId, "LoadPlayerTimer : for " + pId, LogType.Log );
        }

        return playerTimer;
    }
    #endregion

    #region Load Player Data
    /// <summary>
    /// Resolves the raw id once, then fills every section of the profile by calling the loaders in
    /// a fixed order. It returns null only when the database lookup finds no player.
    /// </summary>
    ProfileWrapper.PlayerProfileWrapper LoadPlayerData(int id, string pID)
	{
		ProfileWrapper.PlayerProfileWrapper player = new ProfileWrapper.PlayerProfileWrapper();

		player.pID = pID;
        List<string> playerIdInDB = null;
        if (_Server.UseDB)
        {
            // Index 0 of the result is the game-database Player Id, which every later loader uses
            // as pId. Index 1 is the Facebook_Id.
            playerIdInDB = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id, Facebook_Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", _Server.EncapsulateForDB ( pID ) ),
                                    string.Empty, string.Empty, string.Empty);

            if (playerIdInDB == null || playerIdInDB.Count == 0)
            {
                _Server.AddColorTextInLog(id, "LoadPlayerData : Cannot find player_Id", LogType.Error);
                // A missing player ends the load here with null, before any other query runs.
                return null;
            }
        else
        {
            _Server.AddColorTextInLog(id, string.Format("Player ID in DB : {0} -> {1}", pID, playerIdInDB[0]), LogType.Warning);
        }

        // Only the database branch sets fBID; in non-database mode it keeps its default.
        player.fBID = playerIdInDB[1];
        }
        else
        {
            // Without a database the connection id, as text, becomes the id passed to the loaders,
            // so XML files are named after the connection. For example, connection 5 reads
            // Currencies_5.
            playerIdInDB = new List<string>();
            playerIdInDB.Add(id.ToString());
        }

        // The loaders run one after another on this worker thread, each with its own queries. An
        // exception in any of them stops the rest, and playerData is not set.
        player.logs = LoadLogs(id, playerIdInDB[0]);
        player.map = LoadCamping(id, playerIdInDB[0]);
        player.inventory = LoadInventory(id, playerIdInDB[0]);
        player.nbGift = LoadNbGift(id, playerIdInDB[0]);
        player.dailyCombo = LoadDailyCombo(id, playerIdInDB[0]);
        player.buildings = LoadBuildingInGrid(id, playerIdInDB[0], _Server.BasePlotBuildingsJSON.Count);

        #region Currencies
		player.currencies = LoadCurrencies(id, playerIdInDB[0]);
        #endregion Currencies
        player.social = LoadSocial(id, playerIdInDB[0]);
        player.PlayerSave = LoadSavePlayer(id, playerIdInDB[0]);
        player.minigolfProfile = LoadMiniGolfProfile(id, playerIdInDB[0]);
        player.runnerProfile = LoadRunnerProfile(id, playerIdInDB[0]);
        player.petanqueProfile = LoadPetanqueProfile(id, playerIdInDB[0]);
        player.powerUp = LoadPowerUp(id, playerIdInDB[0]);
        player.timers = LoadPlayerTimer(id, playerIdInDB[0]);
        // Analytics gets the raw pID instead of the resolved id, because it does its own lookup in
        // the Analytics database.
        player.analytics = LoadAnalytics(id, pID);
        // Stamped in UTC after all other loaders have returned.
        player.connectionDate = DateTime.UtcNow;

        return player;

    }
    #endregion

}
