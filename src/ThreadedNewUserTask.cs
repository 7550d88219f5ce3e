/*
 * Builds a new player's starting profile on a thread-pool thread and, when the server's UseDB flag
 * is set, writes the matching starting rows to the database. ThreadPoolWork calls
 * CreateNewProfile, which fills each part of _PlayerData through one New* method; each returns the
 * in-memory default and inserts or updates its tables keyed by _DatabaseID. On success the profile
 * goes to Server.AddPlayer; otherwise the exception is logged, and DoneEvent is set either way.
 * Call order matters, because several methods update rows (PlayerInventory, PlayerMap,
 * PlayerTutorial, PlayerDailyAds, PlayerXP) that earlier calls insert.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

public class ThreadedNewUserTask : IThreadedTask
{
    //manual reset event used to signal when the task is completed
    private ManualResetEvent _DoneEvent;

    //Parameter
    private Server _Server;
    /// <summary>
    /// Connection the finished profile is delivered to through AddPlayer, and the tag on most log
    /// lines.
    /// </summary>
    int _ConnId;
    /// <summary>
    /// External player id, copied into the profile's pID and matched against Hardware_Id or
    /// GameCenter_Id in the analytics lookup.
    /// </summary>
    string _PlayerID;
    /// <summary>
    /// Database key of the player. It is the first value of every inserted row and is concatenated
    /// unquoted into each "Player_Id = " condition.
    /// </summary>
    string _DatabaseID;
    /// <summary>
    /// Profile filled in place by CreateNewProfile and handed to the server only after every step
    /// succeeds.
    /// </summary>
    ProfileWrapper.PlayerProfileWrapper _PlayerData;

    /// <summary>
    /// Leaves the server and event unset, so only the parameterised constructor produces an
    /// instance that ThreadPoolWork can run.
    /// </summary>
    public ThreadedNewUserTask()
    {
        _Server = null;
        _DoneEvent = null;
        _ConnId = 0;
        _PlayerID = string.Empty;
        _PlayerData = null;
    }

    /// <summary>
    /// The caller keeps dE and waits on it; pID is the external player id and dBID the database key
    /// used in every write.
    /// </summary>
    public ThreadedNewUserTask(Server server, ManualResetEvent dE, int connId, string pID, string dBID)
    {
        _Server = server;
        _DoneEvent = dE;
        _ConnId = connId;
        _PlayerID = pID;
        _DatabaseID = dBID;
        _PlayerData = new ProfileWrapper.PlayerProfileWrapper();
    }

    public ManualResetEvent DoneEvent
    {
        get
        {
            return _DoneEvent;
        }
    }

    public int ConnId
    {
        get
        {
            return _ConnId;
        }
    }

    public string PlayerId
    {
        get
        {
            return _PlayerID;
        }
    }

    public void ThreadPoolWork(object threadContext)
    {
        int threadIndex = 0;
        _Server.AddColorTextInLog(string.Format("thread {0} generate new profile...", threadIndex), LogType.Exception);
        try
        {
            // Any exception from a New* step, such as indexing an empty lookup result, lands in
            // the catch below, so AddPlayer is skipped. Rows already written are not removed here.
            CreateNewProfile();
            _Server.AddColorTextInLog(string.Format("thread {0} end of generation...", threadIndex), LogType.Exception);
            _Server.AddPlayer(_ConnId, _PlayerData);
        }
        catch (Exception e)
        {
            _Server.AddColorTextInLog(string.Format("thread {0} profile generation failed: {1}", threadIndex, e), LogType.Error);
        }
        finally
        {
            // Set on success and on failure, so a thread waiting on DoneEvent is always released
            // once the try block is entered.
            _DoneEvent.Set();
        }
    }

    void CreateNewProfile()
    {
        _PlayerData.pID = _PlayerID;
        _PlayerData.fBID = string.Empty;
        // Order matters: NewInventory and NewCamping insert the rows that NewGift and
        // NewBuildingInGrid update. NewSocial inserts the PlayerXP row, and NewSavePlayer then
        // updates it and inserts the PlayerTutorial and PlayerDailyAds rows that the minigame
        // profiles update.
        _PlayerData.logs = NewLogs();
        _PlayerData.map = NewCamping();
        _PlayerData.inventory = NewInventory();
        _PlayerData.nbGift = NewGift();
        _PlayerData.dailyCombo = NewDailyCombo();
        _PlayerData.buildings = NewBuildingInGrid();
        _PlayerData.currencies = NewCurrencies();
        _PlayerData.social = NewSocial();
        _PlayerData.PlayerSave = NewSavePlayer();
        _PlayerData.minigolfProfile = NewMiniGolfProfile();
        _PlayerData.runnerProfile = NewRunnerProfile();
        _PlayerData.petanqueProfile = NewPetanqueProfile();
        _PlayerData.powerUp = NewPowerUpProfile();
        _PlayerData.timers = NewTimerProfile();
        _PlayerData.analytics = NewAnalytics();

        // last connection date in UTC
        _PlayerData.connectionDate = DateTime.UtcNow;
    }

    Server.PlayerAnalytics NewAnalytics()
    {
        Server.PlayerAnalytics analytics = new Server.PlayerAnalytics();
        // The first session is counted as 1, and that value is recorded in the PlayerSession row.
        analytics.Nb_Session = 1;

        List<string> playerAnalyticsId = new List<string>();
        if( _Server.UseDB)
        {
            // Finds the Analytics Player row whose hardware or Game Center id equals the player
            // id. An empty result makes playerAnalyticsId[0] throw, which aborts the whole
            // profile.
            playerAnalyticsId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", _Server.EncapsulateForDB(_PlayerID)));
            _Server.AddColorTextInLog(_ConnId, "NewAnalytics : for " + playerAnalyticsId[0], LogType.Assert);

            string[] colToIn = {playerAnalyticsId[0], analytics.Nb_Session.ToString()};
            // Records session 1 against the analytics player id found above.
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "PlayerSession", colToIn);
        }

        return analytics;
    }

    XMLStructure.PlayerTimer NewTimerProfile()
    {
        _Server.AddColorTextInLog(_ConnId, "NewTimerProfile : for " + _PlayerID, LogType.Assert);

        XMLStructure.PlayerTimer timerProfile = new XMLStructure.PlayerTimer();
        timerProfile.DisconnectionDate = System.DateTime.UtcNow;
        timerProfile.TimeRemainingForEmergency = 600;

        if (_Server.UseDB)
        {
            // Dates are stored in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss) and wrapped by
            // EncapsulateForDB, while numeric values go in bare.
            string[] colToIn = { _DatabaseID, _Server.EncapsulateForDB(timerProfile.DisconnectionDate.ToString("s")), timerProfile.TimeRemainingForEmergency.ToString() };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerTimer", colToIn);
        }

        return timerProfile;
    }

    XMLStructure.PowerUpProfile NewPowerUpProfile()
    {
        _Server.AddColorTextInLog(_ConnId, "NewPowerUpProfile : for " + _PlayerID, LogType.Assert);

        XMLStructure.PowerUpProfile powerUpProfile = new XMLStructure.PowerUpProfile();
        powerUpProfile._PowerUpProfile = new List<XMLStructure.PowerUpProfile.PowerUp>();

        // This catalogue is read whether or not UseDB is set, because the power-up names come from
        // it. With two columns the result is a flat list alternating id and name.
        List<string> powerUpId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "id, name", "PowerUp");

        // Steps by 2 through the flat list: [id0, name0, id1, name1] visits i = 0 and i = 2, using
        // powerUpId[i] as the id and powerUpId[i + 1] as the name.
        for( int i = 0; i < powerUpId.Count; i += 2)
        {
            XMLStructure.PowerUpProfile.PowerUp power = new XMLStructure.PowerUpProfile.PowerUp();

            // Each power-up starts with NewGameData.basePowerUp units, both in the database row
            // and in the returned profile.
            string[] colToIn = { _DatabaseID, powerUpId[i], _Server.NewGameData.basePowerUp.ToString() };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerPowerUp", colToIn);
            power.PowerUpName = powerUpId[i + 1];
            power.nbAvailable = _Server.NewGameData.basePowerUp;
            powerUpProfile._PowerUpProfile.Add(power);
        }

        return powerUpProfile;
    }

    ProfileWrapper.PlayerProfileWrapper.PetanqueProfileWrapp NewPetanqueProfile()
    {
        _Server.AddColorTextInLog(_ConnId, "NewPetanqueProfile : for " + _PlayerID, LogType.Assert);

        ProfileWrapper.PlayerProfileWrapper.PetanqueProfileWrapp petanqueProfile = new ProfileWrapper.PlayerProfileWrapper.PetanqueProfileWrapp();
		petanqueProfile.PetanqueTutorialStep = PetanqueTutorialManager.TutorialStep.Initialisation;
        petanqueProfile.Items = _Server.BasePetanqueInventoryJSON;
        petanqueProfile.CurrentStepAdsPetanque = 0;

        petanqueProfile.PetanqueIA = new XMLStructure.PetanqueProfile.lIAWin();
        petanqueProfile.PetanqueIA.l_IAWin = new List<XMLStructure.PetanqueProfile.IAWin>();

        if (_Server.UseDB)
        {
            // Updates the PlayerInventory row that NewInventory inserted earlier, so it needs that
            // call to have run first.
            DatabaseManager.UpdateCol[] upCol = new DatabaseManager.UpdateCol[] { new DatabaseManager.UpdateCol("Petanque_Inventory", _Server.EncapsulateForDB(_Server.BasePetanqueInventoryJSON)) };
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerInventory", upCol, "Player_Id = " + _DatabaseID);

            DatabaseManager.UpdateCol[] upCol2 = new DatabaseManager.UpdateCol[] { new DatabaseManager.UpdateCol("Petanque", ((int)petanqueProfile.PetanqueTutorialStep).ToString()) };
            // The tutorial step is stored as its integer enum value in the Petanque column of the
            // PlayerTutorial row inserted by ExportPlayerSaveToDB.
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerTutorial", upCol2, "Player_Id = " + _DatabaseID);

            // Adds one PlayerPetanque row and one IAWin entry with zero wins for each configured
            // AI, indexed 0 to Count - 1. Without UseDB the win list stays empty.
            for (int i = 0; i < _Server.PetanqueSettings.IASettings.Count; i++)
            {
                string[] colToIn = { _DatabaseID, i.ToString(), "0" };
                DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerPetanque", colToIn);

                XMLStructure.PetanqueProfile.IAWin ia = new XMLStructure.PetanqueProfile.IAWin();
                ia.iaIndex = i;
                ia.nbWin = 0;
                petanqueProfile.PetanqueIA.l_IAWin.Add(ia);
            }

            DatabaseManager.UpdateCol[] upCol3 = new DatabaseManager.UpdateCol[] { new DatabaseManager.UpdateCol("Consecutive_Petanque_Ads", petanqueProfile.CurrentStepAdsPetanque.ToString()) };
            // Resets the petanque ad counter on the PlayerDailyAds row inserted by
            // ExportPlayerSaveToDB.
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyAds", upCol3, "Player_Id = " + _DatabaseID);
        }

        return petanqueProfile;
    }

    XMLStructure.RunnerProfile NewRunnerProfile()
    {
        _Server.AddColorTextInLog(_ConnId, "NewRunnerProfile : for " + _PlayerID, LogType.Assert);

        List<string> gameId = null;

        if (_Server.UseDB)
        {
            gameId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "MiniGame", false, "Name = 'Runner'");

            if (gameId == null || gameId.Count == 0)
            {
                _Server.AddColorTextInLog(_ConnId, "LoadRunnerProfile : Cannot find minigame_Id in DB", LogType.Error);
            }
        }

        XMLStructure.RunnerProfile runnerProfile = new XMLStructure.RunnerProfile();
        runnerProfile.RunnerDailyStatus = new XMLStructure.RunnerProfile.DailyStatus();
        runnerProfile.RunnerDailyStatus.lastDay = 0;
        runnerProfile.RunnerDailyStatus.Date = System.DateTime.UtcNow;
        runnerProfile.RunnerDailyStatus.status = false;
        runnerProfile.CurrentStepAdsRunner = 0;

        if (_Server.UseDB)
        {
            // Convert.ToByte turns the bool into 0 or 1, so a new runner row stores lastDay "0"
            // and status "0" along with the current UTC date.
            string[] colToIn = new string[] { _DatabaseID, gameId[0], runnerProfile.RunnerDailyStatus.lastDay.ToString(), Convert.ToByte(runnerProfile.RunnerDailyStatus.status).ToString(), _Server.EncapsulateForDB(runnerProfile.RunnerDailyStatus.Date.ToString("s")) };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyQuest", colToIn);

            DatabaseManager.UpdateCol[] upCol = new DatabaseManager.UpdateCol[] { new DatabaseManager.UpdateCol("Consecutive_Runner_Ads", runnerProfile.CurrentStepAdsRunner.ToString()) };
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyAds", upCol, "Player_Id = " + _DatabaseID);
        }

        return runnerProfile;
    }

    XMLStructure.MiniGolfProfile NewMiniGolfProfile()
    {
        _Server.AddColorTextInLog(_ConnId, "NewMiniGolfProfile : for " + _PlayerID, LogType.Assert);

        List<string> gameId = null;

        if (_Server.UseDB)
        {
            gameId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "MiniGame", false, "Name = 'MiniGolf'");

            if (gameId == null || gameId.Count == 0)
            {
                _Server.AddColorTextInLog(_ConnId, "LoadRunnerProfile : Cannot find minigame_Id in DB", LogType.Error);
            }
        }

        XMLStructure.MiniGolfProfile miniGolfProfile = new XMLStructure.MiniGolfProfile();
        miniGolfProfile.MiniGolfRecord = new List<XMLStructure.MiniGolfProfile.TrackRecord>();
        // New players start the minigolf tutorial at its CameraPinch step.
        miniGolfProfile.MiniGolfTutorialStep = MiniGolfTutorialManager.TutorialStep.CameraPinch;
        miniGolfProfile.MiniGolfDailyStatus = new XMLStructure.MiniGolfProfile.DailyStatus();
        miniGolfProfile.MiniGolfDailyStatus = new XMLStructure.MiniGolfProfile.DailyStatus();
        miniGolfProfile.MiniGolfDailyStatus.lastDay = 0;
        miniGolfProfile.MiniGolfDailyStatus.Date = System.DateTime.UtcNow;
        miniGolfProfile.MiniGolfDailyStatus.status = false;
        miniGolfProfile.CurrentStepAdsGolf = 0;

        if (_Server.UseDB)
        {
            // Writes the step's integer value into the Minigolf column of the existing
            // PlayerTutorial row.
            DatabaseManager.UpdateCol[] upCol = new DatabaseManager.UpdateCol[] { new DatabaseManager.UpdateCol("Minigolf", ((int)miniGolfProfile.MiniGolfTutorialStep).ToString()) };
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerTutorial", upCol, "Player_Id = " + _DatabaseID);

            // A second PlayerDailyQuest row for the same player, told apart from the runner row by
            // the minigame id.
            string[] colToIn = new string[] { _DatabaseID, gameId[0], miniGolfProfile.MiniGolfDailyStatus.lastDay.ToString(), Convert.ToByte(miniGolfProfile.MiniGolfDailyStatus.status).ToString(), _Server.EncapsulateForDB(miniGolfProfile.MiniGolfDailyStatus.Date.ToString("s")) };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyQuest", colToIn);

            DatabaseManager.UpdateCol[] upCol2 = new DatabaseManager.UpdateCol[] { new DatabaseManager.UpdateCol("Consecutive_MiniGolf_Ads", miniGolfProfile.CurrentStepAdsGolf.ToString()) };
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyAds", upCol2, "Player_Id = " + _DatabaseID);
        }

        return miniGolfProfile;
    }

    ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp NewSavePlayer()
    {
        _Server.AddColorTextInLog(_ConnId, "NewSavePlayer : for " + _PlayerID, LogType.Assert);

        // The single starting hero copies its head set, model, name, specialty and texture from
        // the hero_1 template.
        XMLStructure.HerosModel.HeroModel heroModel = _Server.HerosModel.listHero.Find(x => x.name == "hero_1");

        ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp playerSave = new ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp();
        playerSave.player = new ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp.PlayerWrapp();
        playerSave.player.heros = new List<ProfileWrapper.PlayerProfileWrapper.HeroSaveWrapp>();
        playerSave.player.levelCamping = 1;
        playerSave.player.xp = 0;
        playerSave.player.freePopulation = 0;
        playerSave.player.maxPopulation = 0;
        playerSave.player.currentStepTuto = 0;
        playerSave.player.nbStars = 0;
        playerSave.player.goldTotal = 0;
        playerSave.player.hcTotal = 0;
        playerSave.player.smileyTotal = 0;
        playerSave.player.energyTotal = 0;
        playerSave.player.socialLvl = 1;
        playerSave.player.ConstructRelic = false;
        playerSave.player.ConstructSpecial = false;
        playerSave.player.ConstructMinigame = false;
        playerSave.player.ConstructEssantial = false;
        playerSave.player.ConstructBusiness = false;
        playerSave.player.ConstructLeisure = false;
        // xpCap is indexed by level, so a level-1 player gets xpCap[1]; the table needs at least
        // two entries.
        playerSave.player.xpCap = _Server.XpCap.xpCap[playerSave.player.levelCamping];
        // DateTime.Today is a local date, unlike the UTC timestamps used elsewhere in this task.
        playerSave.player.DailyAds = DateTime.Today;
        playerSave.player.CurrentStepAds = 0;

        playerSave.player.heros = new List<ProfileWrapper.PlayerProfileWrapper.HeroSaveWrapp>();

        ProfileWrapper.PlayerProfileWrapper.HeroSaveWrapp hero = new ProfileWrapper.PlayerProfileWrapper.HeroSaveWrapp();
        hero.busy = false;
        hero.Collect = false;
        hero.currentActivity = string.Empty;
        hero.headSet = heroModel.headSet;
        hero.idHat = 0;
        hero.model = heroModel.model;
        hero.name = heroModel.name;
        hero.onRoad = false;
        hero.specialty = heroModel.specialty;
        hero.StartTimerActivity = 0;
        hero.taskSave = string.Empty;
        hero.texture = heroModel.texture;
        hero.Unlock = false;

        playerSave.player.heros.Add(hero);

        if (_Server.UseDB)
        {
            ExportPlayerSaveToDB(_DatabaseID, playerSave);
        }

        return playerSave;
    }

    /// <summary>
    /// pId is the database key; every row written here is tied to it.
    /// </summary>
    void ExportPlayerSaveToDB(string pId,ProfileWrapper.PlayerProfileWrapper.PlayerSaveWrapp playerSave)
    {
        DatabaseManager.UpdateCol[] colToUp = new DatabaseManager.UpdateCol[] { new DatabaseManager.UpdateCol("Lvl", playerSave.player.levelCamping.ToString()), new DatabaseManager.UpdateCol("XP", playerSave.player.xp.ToString()) };
        // Updates the PlayerXP row that NewSocial inserted, which is why NewSocial runs first in
        // CreateNewProfile.
        DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerXP", colToUp, "Player_Id = " + pId);

        string[] colToIn = new string[] { pId, playerSave.player.freePopulation.ToString(), playerSave.player.maxPopulation.ToString() };
        DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerPopulation", colToIn);

        string[] colToIn2 = new string[] { pId, playerSave.player.currentStepTuto.ToString(), "0", "0", "0" };
        // The three trailing zeros start the other tutorial columns, which the minigolf and
        // petanque profiles later overwrite through updates.
        DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerTutorial", colToIn2);

        string[] colToIn3 = new string[] { pId, playerSave.player.nbStars.ToString(), playerSave.player.goldTotal.ToString(), playerSave.player.hcTotal.ToString(), playerSave.player.smileyTotal.ToString(), playerSave.player.energyTotal.ToString() };
        DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerStar", colToIn3);

        string[] colToIn4 = new string[] { pId, _Server.EncapsulateForDB(playerSave.player.DailyAds.ToString("s")), playerSave.player.CurrentStepAds.ToString(), "0", "0", "0" };
        // The three trailing zeros seed the per-minigame ad counters that the runner, minigolf and
        // petanque profiles later update.
        DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyAds", colToIn4);

        // Each construction flag is stored as a 0 or 1 byte, in the fixed column order of
        // PlayerBuildingType.
        string[] colToIn5 = new string[] { pId, Convert.ToByte(playerSave.player.ConstructRelic).ToString(), Convert.ToByte(playerSave.player.ConstructSpecial).ToString(), Convert.ToByte(playerSave.player.ConstructMinigame).ToString(), Convert.ToByte(playerSave.player.ConstructEssantial).ToString(), Convert.ToByte(playerSave.player.ConstructBusiness).ToString(), Convert.ToByte(playerSave.player.ConstructLeisure).ToString() };
        DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerBuildingType", colToIn5);

        // heros[0] is the only hero NewSavePlayer added. Its database id is looked up by name, and
        // a missing Hero row makes heroId[0] throw.
        List<string> heroId = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Hero", false, string.Format("Name = {0}", _Server.EncapsulateForDB(playerSave.player.heros[0].name)));
        // The hero row starts now in UTC with an empty current activity and the hero's head set,
        // timer and status flags.
        string[] colToIn6 = new string[] { pId, heroId[0], _Server.EncapsulateForDB(System.DateTime.UtcNow.ToString("s")), _Server.EncapsulateForDB(string.Empty), _Server.EncapsulateForDB(playerSave.player.heros[0].headSet), playerSave.player.heros[0].StartTimerActivity.ToString(), Convert.ToByte(playerSave.player.heros[0].busy).ToString(), Convert.ToByte(playerSave.player.heros[0].onRoad).ToString(), Convert.ToByte(playerSave.player.heros[0].Collect).ToString() };
        DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerHero", colToIn6);
    }

    XMLStructure.Social NewSocial()
    {
        _Server.AddColorTextInLog(_ConnId, "NewSocial : for " + _PlayerID, LogType.Assert);

        XMLStructure.Social soc = new XMLStructure.Social();
        soc.players = new List<XMLStructure.Social.SocialPlayer>();
        XMLStructure.Social.SocialPlayer player = new XMLStructure.Social.SocialPlayer();
        // The social list starts with a single placeholder entry with playerId -1 and a fixed
        // early LastVisit. The same values go into the PlayerVisit row below.
        player.playerId = -1;
        player.giftCollected = 0;
        player.LastVisit = new DateTime(1753, 1, 1);
        player.facebookId = string.Empty;
        player.friendLvl = 50; // starting friend level
        player.nbStars = 5;
        soc.players.Add(player);
        soc.socialXP = 0;
        soc.socialLvl = 1;
        soc.socialInvitation = new List<string>();

        if (_Server.UseDB)
        {
            //Fill "PlayerXP" table 
            string[] colToIn = new string[] { _DatabaseID, "1", "0", soc.socialLvl.ToString(), soc.socialXP.ToString()};
            // Inserts the PlayerXP row that ExportPlayerSaveToDB later updates with Lvl and XP,
            // along with the social level and XP.
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerXP", colToIn);
            _Server.AddColorTextInLog("LoadSocial: Insert PlayerXP", LogType.Error);

            // create record in PlayerVisit table
            string[] colToIn2 = new string[] { _DatabaseID, soc.players[0].playerId.ToString(), soc.players[0].giftCollected.ToString(), _Server.EncapsulateForDB(soc.players[0].LastVisit.ToString("s")) };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerVisit", colToIn2);
        }

        return soc;
    }

    XMLStructure.Currencies NewCurrencies()
    {
        _Server.AddColorTextInLog(_ConnId, "NewCurrencies : for " + _PlayerID, LogType.Assert);

        XMLStructure.Currencies tempCurrencies = new XMLStructure.Currencies();

        // Soft, hard, smiley and energy balances are all added at 0, in that order.
        XMLStructure.Currencies.LocalCurrency soft = new XMLStructure.Currencies.LocalCurrency();
        soft.Id = XMLStructure.Currencies.TypeOfCurrency.Soft;
        soft.Amount = 0;

        tempCurrencies.listOfCurrency.Add(soft);

        XMLStructure.Currencies.LocalCurrency hard = new XMLStructure.Currencies.LocalCurrency();
        hard.Id = XMLStructure.Currencies.TypeOfCurrency.Hard;
        hard.Amount = 0;

        tempCurrencies.listOfCurrency.Add(hard);
       
        XMLStructure.Currencies.LocalCurrency smiley = new XMLStructure.Currencies.LocalCurrency();
        smiley.Id = XMLStructure.Currencies.TypeOfCurrency.Smiley;
        smiley.Amount = 0;
       
        tempCurrencies.listOfCurrency.Add(smiley);

        XMLStructure.Currencies.LocalCurrency energie = new XMLStructure.Currencies.LocalCurrency();
        energie.Id = XMLStructure.Currencies.TypeOfCurrency.Energy;
        energie.Amount = 0;

        tempCurrencies.listOfCurrency.Add(energie);

        if (_Server.UseDB)
        {
            foreach (XMLStructure.Currencies.LocalCurrency currency in tempCurrencies.listOfCurrency)
            {
                // The enum name, for example "Soft", is the lookup key in the Currency table. The
                // [0] on the next line throws if no row has that name.
                string wCond = string.Format("Name={0}", _Server.EncapsulateForDB(currency.Id.ToString()));
                string[] colToIn = new string[] { _DatabaseID, DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Currency", false, wCond)[0], currency.Amount.ToString() };
                DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerCurrency", colToIn);
            }
        }

        return tempCurrencies;
    }

    List<string> NewBuildingInGrid()
    {
        _Server.AddColorTextInLog(_ConnId, "NewBuildingInGrid : for " + _PlayerID, LogType.Assert);

        if (_Server.UseDB)
        {
            // Needs at least six base plot entries: columns PlotBuilding_1 to PlotBuilding_6 take
            // BasePlotBuildingsJSON[0] to [5], replacing the six empty placeholders NewCamping
            // inserted.
            DatabaseManager.UpdateCol[] colToUp = new DatabaseManager.UpdateCol[] { new DatabaseManager.UpdateCol(string.Format("PlotBuilding_{0}", 1), _Server.EncapsulateForDB(_Server.BasePlotBuildingsJSON[0])),
                new DatabaseManager.UpdateCol(string.Format("PlotBuilding_{0}", 2), _Server.EncapsulateForDB(_Server.BasePlotBuildingsJSON[1])),
                new DatabaseManager.UpdateCol(string.Format("PlotBuilding_{0}", 3), _Server.EncapsulateForDB(_Server.BasePlotBuildingsJSON[2])),
                new DatabaseManager.UpdateCol(string.Format("PlotBuilding_{0}", 4), _Server.EncapsulateForDB(_Server.BasePlotBuildingsJSON[3])),
                new DatabaseManager.UpdateCol(string.Format("PlotBuilding_{0}", 5), _Server.EncapsulateForDB(_Server.BasePlotBuildingsJSON[4])),
                new DatabaseManager.UpdateCol(string.Format("PlotBuilding_{0}", 6), _Server.EncapsulateForDB(_Server.BasePlotBuildingsJSON[5])) };

            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerMap", colToUp, "Player_Id = " + _DatabaseID);
        }
               
        // Returns the server's own list object, so the profile's buildings and the base list are
        // the same instance.
        return _Server.BasePlotBuildingsJSON;
    }

    DailyCombo.Combo NewDailyCombo()
    {
        _Server.AddColorTextInLog(_ConnId, "NewDailyCombo : for " + _PlayerID, LogType.Assert);

        DailyCombo.Combo dailyCombo = new global::DailyCombo.Combo();
        // The -1 is overwritten below, so a new combo starts at 0 consecutive days with status
        // false.
        dailyCombo.consecutiveDays = -1;
        dailyCombo.status = false;

        dailyCombo.consecutiveDays = 0;

        if (_Server.UseDB)
        {
            //Fill "PlayerDailyCombo" table 
            string[] colToIn = new string[] { _DatabaseID, dailyCombo.consecutiveDays.ToString(), Convert.ToByte(dailyCombo.status).ToString() };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyCombo", colToIn);
        }

        return dailyCombo;
    }

    int NewGift()
    {
        _Server.AddColorTextInLog(_ConnId, "NewGift : for " + _PlayerID, LogType.Assert);
        int nbGift = 0;

        if (_Server.UseDB)
        {
            DatabaseManager.UpdateCol[] colToUp = new DatabaseManager.UpdateCol[] { new DatabaseManager.UpdateCol("Nb_Gift", nbGift.ToString()) };
            // Updates the PlayerInventory row NewInventory inserted, so NewGift must run after it.
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerInventory", colToUp, "Player_Id = " + _DatabaseID);
        }

        return nbGift;
    }

    string NewInventory()
    {
        _Server.AddColorTextInLog(_ConnId, "NewInventory : for " + _PlayerID, LogType.Assert);

        if (_Server.UseDB)
        {
            // "''" is already a quoted SQL empty string, so it is passed as is rather than through
            // EncapsulateForDB.
            string[] colToIn = new string[] { _DatabaseID, _Server.EncapsulateForDB(_Server.BaseInventoryJSON), "''", "0" };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerInventory", colToIn);
        }

        return _Server.BaseInventoryJSON;
    }

    string NewCamping()
    {
        _Server.AddColorTextInLog(_ConnId, "NewCamping : for " + _PlayerID, LogType.Assert);

        if (_Server.UseDB)
        {
            // The map row holds the base matrix plus six empty plot columns, which
            // NewBuildingInGrid fills next.
            string[] colToIn = new string[] { _DatabaseID, _Server.EncapsulateForDB(_Server.BaseMatrixJSON), "''","''", "''", "''", "''", "''" };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerMap", colToIn);
        }

        return _Server.BaseMatrixJSON;
    }

    string NewLogs()
    {
        _Server.AddColorTextInLog(_ConnId, "NewLogs : for " + _PlayerID, LogType.Assert);

        if (_Server.UseDB)
        {
            //Fill "PlayerLog" table 
            string[] colToIn = new string[] { _DatabaseID, "''" };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerLog", colToIn);
        }
        // A new player starts with an empty log, matching the "''" stored in PlayerLog.
        return string.Empty;
    }
}
