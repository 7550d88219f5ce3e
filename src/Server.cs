/*
 * Runs the game server for a city-builder with minigames. It keeps one PlayerProfile per client
 * connection in networkMap, answers client requests that read or change that profile, and writes
 * account and analytics rows through DatabaseManager. Client messages reach ManageReception
 * through callbacks registered in Awake; a handler parses the '@'-separated data, and usually one
 * reply is sent. Master-server messages go to ManageReceptionMasterServer instead. Profiles are
 * created, loaded and exported by threaded tasks held in three ConcurrentQueues, which FixedUpdate
 * starts and completes one at a time. StartServer must run first, because it creates networkMap
 * and the queues and loads the XML settings the handlers read.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using static XMLStructure;
using Social = XMLStructure.Social;

public partial class Server : NetManager
{
    /// <summary>
    /// Per-player analytics counters. Nb_Session is written as text into analytics rows (level
    /// checkpoints, purchases, hero buys, first minigame launches) next to the camping level.
    /// </summary>
    [Serializable]
    public class PlayerAnalytics
    {
        public int Nb_Session;
    }

    /// <summary>
    /// Per-profile log history. AddColorTextInLog(connId, ...) appends a Log here for that
    /// connection's profile, in addition to writing the shared server log.
    /// </summary>
    [Serializable]
    public class Logs
    {
        public List<Log> _Logs;

        [Serializable]
        public class Log
        {
            public UnityEngine.LogType _Type;
            public string _Msg;

            /// <summary>
            /// The default values give a Log-type entry with an empty message instead of a null
            /// one, so ToString also works on a default instance.
            /// </summary>
            public Log()
            {
                _Type = LogType.Log;
                _Msg = string.Empty;
            }

            public Log(UnityEngine.LogType lT, string msg)
            {
                _Type = lT;
                _Msg = msg;
            }

            /// <summary>
            /// Formats as the type name, a bar and the message: type Error with message "x" gives
            /// "Error| x". _Msg must not be null.
            /// </summary>
            public override string ToString()
            {
                return _Type.ToString() + "| " + _Msg.ToString();
            }
        }
    }

    /// <summary>
    /// In-memory state for one connected player, stored in networkMap under its connection id. pID
    /// is the hardware or game-center id that the account queries match against Hardware_Id and
    /// GameCenter_Id. The other fields hold the game state that the request handlers read and
    /// change, until DelayToExport hands the profile to an export task.
    /// </summary>
    public class PlayerProfile
    {
        public string pID;
        public string fBID;
        public CityBuilderGrid map;
        public CityBuilderBuildingInGrid buildings;
        public CityBuilderInventory inventory;
        public CityBuilderPlayerSave PlayerSave;
        public Currencies currencies;
        public Social social;
        public MiniGolfProfile minigolfProfile;
        public RunnerProfile runnerProfile;
        public PetanqueProfile petanqueProfile;
        public PowerUpProfile powerUp;
        public int nbGift;
        public DailyCombo.Combo dailyCombo;
        public PlayerTimer timers;
        public DateTime connectionDate;
        public PlayerAnalytics analytics;
        public Logs logs;
    }

    private const uint major = 1;
    private const uint minor = 2;
    private const uint release = 0;
    private const uint build = 0;

    /// <summary>
    /// When false, the database branches in the purchase, mission, level-up, hero and social
    /// handlers are skipped, and SendDailyCombo answers "-1". Some handlers still query the
    /// database regardless, such as NewUser, the friend lookups, the camping-level queries and
    /// ResetCurrencies.
    /// </summary>
    public bool UseDB = false;
    /// <summary>
    /// Filled from XML by StartServer and hidden in the Inspector. The handlers in this class read
    /// these settings and never write them.
    /// </summary>
    [HideInInspector]
    public MiniGolf MiniGolfTracks;
    [HideInInspector]
    public Runner RunnerTracks;
    [HideInInspector]
    public CityBuilderBuildingsSettings Buildings;
    [HideInInspector]
    public CityBuilderMission Missions;
    [HideInInspector]
    public CityBuilderTasks Tasks;
    [HideInInspector]
    public NewGameData NewGameData;
    [HideInInspector]
    public ShopItems Shop;
    [HideInInspector]
    public HerosModel HerosModel;
    [HideInInspector]
    public XpCap XpCap;
    [HideInInspector]
    public XpCapCompetence XpCapCompetence;
    [HideInInspector]
    public Petanque PetanqueSettings;
    [HideInInspector]
    public SocialXPCap socialXPCap;
    [HideInInspector]
    public List<DailyCombo.Set> dailyCombo;
    /// <summary>
    /// Pending profile tasks. FixedUpdate starts at most one per call, taking a new-user task
    /// first, then a load task, then an export task.
    /// </summary>
    private ConcurrentQueue<ThreadedNewUserTask> _ThreadedNewUserTask;
    private ConcurrentQueue<ThreadedLoadTask> _ThreadedLoadTask;
    private ConcurrentQueue<ThreadedExportTask> _ThreadedExportTask;
    /// <summary>
    /// _CurrentThreadedTask and _DoneEvent are parallel lists: a task and its DoneEvent share one
    /// index. Both lists must be added to and removed from together, or FixedUpdate would report
    /// the wrong task as finished.
    /// </summary>
    private List<IThreadedTask> _CurrentThreadedTask;
    private List<ManualResetEvent> _DoneEvent;
    /// <summary>
    /// Upper bound on tasks in flight. While _CurrentThreadedTask holds this many, FixedUpdate
    /// starts nothing new and queued tasks wait.
    /// </summary>
    private int _ThreadPoolSize = 100;
    /// <summary>
    /// JSON templates built once in StartServer from the base XML and shop data, exposed through
    /// the read-only properties below.
    /// </summary>
    private string _BasePetanqueInventoryJSON;
    private string _BaseInventoryJSON;
    private List<string> _BasePlotBuildingsJSON;
    private string _BaseMatrixJSON;
    /// <summary>
    /// Countdown armed by a "shutdown@seconds" broadcast from the master server. Update adds
    /// Time.deltaTime to _STime until it reaches _ShutdownTimer, then calls ShutDown.
    /// </summary>
    private bool _OnShutdownTimer = false;
    private float _ShutdownTimer = 0;
    private float _STime = 0;

    protected string _InternIPMasterServer = "169.254.14.75";

    public bool IsServer { get { return _isServer; } }

    public bool IsStarted { get { return _isStarted; } }

    public string BasePetanqueInventoryJSON { get { return _BasePetanqueInventoryJSON; } }
    public string BaseInventoryJSON { get { return _BaseInventoryJSON; } }
    public List<string> BasePlotBuildingsJSON { get { return _BasePlotBuildingsJSON; } }
    public string BaseMatrixJSON { get { return _BaseMatrixJSON; } }

    /// <summary>
    /// Static, so SetLog switches it for every Server instance at once. It is exposed read-only
    /// through SaveLog.
    /// </summary>
    private static bool _SaveLog = false;

    public static bool SaveLog
    {
        get
        {
            return _SaveLog;
        }
    }

    /// <summary>
    /// Maps a connection id to its profile. NewUser stores a null placeholder while the profile is
    /// created or loaded, which is why PlayerIsConnected and YetConnected skip null values.
    /// DelayToExport removes the entry after a disconnect.
    /// </summary>
    private Dictionary<int, PlayerProfile> networkMap;
    /// <summary>
    /// Converts between PlayerProfile and PlayerProfileWrapper: ProcessToImport is used in
    /// AddPlayer, and ProcessToExport in DelayToExport.
    /// </summary>
    private ProfileWrapper profileWrapper;

    public string GetVersion()
    {
        string str = string.Format("{0}.{1}.{2}.{3}", major, minor, release, build);
        return str;
    }

    /// <summary>
    /// Admin command dispatcher. dataSplit[1] must be "generate" and dataSplit[2] a table name,
    /// both case-insensitive; for example {"x", "GENERATE", "PlayerPetanque"} runs
    /// GeneratePlayerPetanque. Unknown words do nothing. With "generate", a third element must
    /// exist or indexing throws.
    /// </summary>
    public void SqlTable(string[] dataSplit)
    {
        switch (dataSplit[1].ToLower())
        {
            case "generate":
                switch (dataSplit[2].ToLower())
                {
                    case "playerdailyads":
                        GeneratePlayerDailyAds();
                        break;
                    case "playerpetanque":
                        GeneratePlayerPetanque();
                        break;
                    default:
                        break;
                }
                
                break;

            default:
                break;
        }
    }

    public void SetLog(bool isActivated)
    {
        _SaveLog = isActivated;
    }

    /// <summary>
    /// Converts an imported wrapper into a PlayerProfile and stores it, overwriting any null
    /// placeholder NewUser left. Unlike the PlayerProfile overload, it does not run
    /// CheckDailyCombo.
    /// </summary>
    public void AddPlayer(int connId, ProfileWrapper.PlayerProfileWrapper playerData)
    {
        PlayerProfile playerD = profileWrapper.ProcessToImport(playerData);
        Debug.Log("end of wrap");
        networkMap[connId] = playerD;
        Debug.Log("end of attrib pP");
    }

    /// <summary>
    /// Stores a ready profile and immediately sends its daily-combo state, so PlayerSave, timers
    /// and dailyCombo must already be filled in.
    /// </summary>
    public void AddPlayer(int connId, PlayerProfile playerData)
    {
        networkMap[connId] = playerData;
        CheckDailyCombo(connId);
    }

    /// <summary>
    /// Appends each loaded profile's summary to ../Logs/mapfull.log, reopening the file in append
    /// mode for every entry. The relative path resolves against the process working directory.
    /// </summary>
    public void PrintFull()
    {
        if (networkMap != null)
        {
            foreach (KeyValuePair<int, PlayerProfile> pair in networkMap)
            {
                using (StreamWriter sw = new StreamWriter("../Logs/mapfull.log", true))
                {
                    sw.Write(ProfileToString(pair.Value));
                }
            }
        }
    }

    /// <summary>
    /// Builds a tab-indented multi-line summary: the id, then the date, one "\tSoft : 500"-style
    /// line per currency, then the level, stars, population, social level and session count. Every
    /// nested object it reads must be non-null.
    /// </summary>
    public string ProfileToString(PlayerProfile p)
    {
        string msg = p.pID + "\n";
        msg += "\tdate : " + p.connectionDate + "\n";
        foreach (Currencies.LocalCurrency c in p.currencies.listOfCurrency)
        {
            msg += "\t" + c.Id + " : " + c.Amount + "\n";
        }
        msg += "\tLvlCamping : " + p.PlayerSave.player.levelCamping + "\n";
        msg += "\tNbStar : " + p.PlayerSave.player.nbStars + "\n";
        msg += "\tPop : " + p.PlayerSave.player.freePopulation + "/" + p.PlayerSave.player.maxPopulation + "\n";
        msg += "\tLvlSocial : " + p.PlayerSave.player.socialLvl + "\n";
        msg += "\tNbSession :" + p.analytics.Nb_Session + "\n";

        return msg;
    }

    /// <summary>
    /// Logs each connection id in networkMap with LogType.Exception as the colour type. Nothing is
    /// thrown.
    /// </summary>
    public void PrintKey()
    {
        if (networkMap.Keys.Count > 0)
        {
            foreach (int key in networkMap.Keys)
            {
                AddColorTextInLog("k : " + key, LogType.Exception);
            }
        }
    }

    /// <summary>
    /// Logs the entry count against a fixed literal, for example "42 / 10000". The literal is not
    /// read from the connection settings.
    /// </summary>
    public void PrintSizeMap()
    {
        string msg = string.Format("{0} / {1}", networkMap.Keys.Count, 10000);
        AddColorTextInLog(msg, LogType.Log);
    }

    /// <summary>
    /// networkMap[k] throws KeyNotFoundException for an unknown id. The null check only skips
    /// placeholders.
    /// </summary>
    public void PrintMap(int k)
    {
        if (networkMap[k] != null)
        {
            AddColorTextInLog(ProfileToString(networkMap[k]), LogType.Exception);
        }
    }

    /// <summary>
    /// Builds a 100000-character string, then issues 100 rounds of six UpdateRequest calls. Each
    /// call writes that string, quoted, into one PlotBuilding_n column of PlayerMap with an empty
    /// filter string.
    /// </summary>
    public void FakeRequest()
    {
        string msg = string.Empty;
        for (int i = 0; i < 100000; ++i)
        {
            msg += 'a';
        }
        for (int i = 0; i < 100; ++i)
        {
            UnityEngine.Debug.Log("process : " + i + "...");
            for (int j = 0; j < 6; ++j)
            {
                DatabaseManager.UpdateCol[] colTest = new DatabaseManager.UpdateCol[1];
                colTest[0] = new DatabaseManager.UpdateCol("PlotBuilding_" + (j + 1).ToString(), EncapsulateForDB(msg));
                DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerMap", colTest, string.Empty);
            }
        }
    }

    /// <summary>
    /// Adds the message to the connection's own Logs when its profile is loaded, then forwards it
    /// to the base logger. Unknown ids and null placeholders reach only the base log.
    /// </summary>
    public void AddColorTextInLog(int connId, string s, LogType lT)
    {  
        if (networkMap.ContainsKey(connId) && networkMap[connId] != null)
        {
            networkMap[connId].logs._Logs.Add(new Logs.Log(lT, s));
        }
        base.AddColorTextInLog(s, lT);
    }

    /// <summary>
    /// Turns a value into a single-quoted SQL string literal by doubling embedded quotes, so l'eau
    /// becomes 'l''eau'. A null value becomes '' and logs an error. String values in this file's
    /// queries go through it, while numeric ids are concatenated as they are.
    /// </summary>
    public string EncapsulateForDB(string s)
    {
        if (s == null)
        {
            s = string.Empty;
            AddColorTextInLog("EncapsulateForDB : s is null", LogType.Error);
        }
        return string.Format("'{0}'", s.Replace("'", "''"));
    }

    /// <summary>
    /// Sends Disconnect to every mapped connection and starts its export through
    /// OnDisconnectClient, then shuts down the base transport. The loop walks a copy of networkMap,
    /// so map changes made during disconnect handling cannot disturb the enumeration.
    /// </summary>
    public override void ShutDown()
    {
        if (networkMap.Count > 0)
        {
            foreach (KeyValuePair<int, PlayerProfile> pair in new List<KeyValuePair<int, PlayerProfile>>(networkMap))
            {
                Send(pair.Key, MsgType.Disconnect, null, false);
                OnDisconnectClient(pair.Key, true);
            }
        }
        base.ShutDown();
        AddColorTextInLog("Server Shutdown", LogType.Assert);
    }


    /// <summary>
    /// Returns at once if the server is already started, so a repeated call (StartClient also calls
    /// this) keeps the existing maps and queues. The collections are created before any settings
    /// load. The templates at the end depend on the Shop, NewGameData and grid settings loaded just
    /// above them.
    /// </summary>
    public override void StartServer()
    {
        if (_isStarted) return;
        base.StartServer();
        profileWrapper = new ProfileWrapper();
        networkMap = new Dictionary<int, PlayerProfile>();
        _ThreadedNewUserTask = new ConcurrentQueue<ThreadedNewUserTask>();
        _ThreadedLoadTask = new ConcurrentQueue<ThreadedLoadTask>();
        _ThreadedExportTask = new ConcurrentQueue<ThreadedExportTask>();
        _CurrentThreadedTask = new List<IThreadedTask>();
        _DoneEvent = new List<ManualResetEvent>();


        AddColorTextInLog("Start Server on port " + Port + " ", LogType.Assert);
        //Load Serrvetr
        string cityBuilderPath0 = "City Builder/XML";
        // These are relative resource names passed to XMLManager.OpenXml. The shop file sits under
        // Base, not City Builder.
        string cityBuilderPath1 = string.Format("{0}/{1}", cityBuilderPath0, "buildings");
        string cityBuilderPath2 = string.Format("{0}/{1}", cityBuilderPath0, "mission");
        string cityBuilderPath3 = string.Format("{0}/{1}", cityBuilderPath0, "task");
        string cityBuilderPath4 = string.Format("{0}/{1}", cityBuilderPath0, "NewGameData");
        string cityBuilderPath5 = string.Format("Base/XML/{0}", "shop");
        string cityBuilderPath6 = string.Format("{0}/{1}", cityBuilderPath0, "XpCap");
        string cityBuilderPath7 = string.Format("{0}/{1}", cityBuilderPath0, "XpCapCompetence");
        string cityBuilderPath8 = string.Format("{0}/{1}", cityBuilderPath0, "Heros");
        string cityBuilderPath9 = string.Format("{0}/{1}", cityBuilderPath0, "DailyCombo");
        string minigolfpath0 = string.Format("{0}/{1}", "Mini Golf/XML", "exportTrack");
        string runnerpath0 = string.Format("{0}/{1}", "Runner/XML", "exportTrack");
        string cityBuilderPath10 = string.Format("{0}/{1}", cityBuilderPath0, "SocialCap");
        string petanquePath0 = string.Format("{0}/{1}", "Petanque/XML", "settings");

        // Each settings object loads into its own public field, and none of these loads depends on
        // another. dailyCombo is a list of sets; SendDailyCombo treats set 0's reward count as the
        // length of every set.
        Missions = XMLManager.OpenXml<CityBuilderMission>(cityBuilderPath2);
        Buildings = XMLManager.OpenXml<CityBuilderBuildingsSettings>(cityBuilderPath1);
        Tasks = XMLManager.OpenXml<CityBuilderTasks>(cityBuilderPath3);
        NewGameData = XMLManager.OpenXml<NewGameData>(cityBuilderPath4);
        Shop = XMLManager.OpenXml<ShopItems>(cityBuilderPath5);
        XpCap = XMLManager.OpenXml<XpCap>(cityBuilderPath6);
        XpCapCompetence = XMLManager.OpenXml<XpCapCompetence>(cityBuilderPath7);
        HerosModel = XMLManager.OpenXml<HerosModel>(cityBuilderPath8);
        dailyCombo = XMLManager.OpenXml<List<DailyCombo.Set>>(cityBuilderPath9);
        MiniGolfTracks = XMLManager.OpenXml<MiniGolf>(minigolfpath0);
        RunnerTracks = XMLManager.OpenXml<Runner>(runnerpath0);
        socialXPCap = XMLManager.OpenXml<SocialXPCap>(cityBuilderPath10);
        PetanqueSettings = XMLManager.OpenXml<Petanque>(petanquePath0);

        // fakeGrid is used twice: its JSON becomes the base matrix for new players, and its
        // globalGrid count decides how many PlotBuilding files are read at the end.
        CityBuilderGrid defaultGrid = XMLManager.OpenXml<CityBuilderGrid>("City Builder/XML/BaseMap/fakeGrid");
        _BaseMatrixJSON = ReturnJSONToString(defaultGrid);

        // Every petanque shop item gets an inventory entry. Ball_02, Ball_11 and Theme_01 start
        // purchased and dated with the current UTC time; all other items start unpurchased.
        PetanqueProfile.lItem newPetanqueInventory = new PetanqueProfile.lItem();
        newPetanqueInventory.pItem = new List<PetanqueProfile.PetanqueItem>();

        foreach (ShopItems.PetanqueShop.Item i in Shop.PetanqueShopItem.Items)
        {
            PetanqueProfile.PetanqueItem newItem = new PetanqueProfile.PetanqueItem();
            newItem.Id = i.Id;
            if (newItem.Id == "Ball_02" || newItem.Id == "Ball_11" || newItem.Id == "Theme_01")
            {
                newItem.Purchased = true;
                newItem.Date = DateTime.UtcNow;
            }
            else
            {
                newItem.Purchased = false;
            }

            newPetanqueInventory.pItem.Add(newItem);
        }

        _BasePetanqueInventoryJSON = ReturnJSONToString(newPetanqueInventory);


        // Each id in NewGameData.IdObjInventory adds one level-1 item. A repeated id raises that
        // item's Quantity instead of adding a second entry.
        CityBuilderInventory newInventory = new CityBuilderInventory();
        newInventory.InventoryItem = new List<CityBuilderInventory.Item>();
        foreach (string s in NewGameData.IdObjInventory)
        {
            AddInventoryItem(s, newInventory, 1);
        }
        _BaseInventoryJSON = ReturnJSONToString(newInventory);

        // PlotBuildingData
        _BasePlotBuildingsJSON = new List<string>();
        // Reads one PlotBuilding template per plot in the default grid, from PlotBuilding0,
        // PlotBuilding1 and so on, so a template's list index equals its plot index.
        for (int i = 0; i < defaultGrid.globalGrid.Count; ++i)
        {
            string path = "City Builder/XML/BaseMap/PlotBuilding" + i;
            CityBuilderBuildingInGrid.PlotBuilding defaultPlotBuilding = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>(path);
            _BasePlotBuildingsJSON.Add(ReturnJSONToString(defaultPlotBuilding));
        }
    }

    /// <summary>
    /// Subtracts only when the player holds that currency and at least the requested amount. Soft
    /// 100 minus 30 leaves 70 and returns true; 100 minus 130 changes nothing and returns false.
    /// Soft and Energy spends are also added to goldTotal and energyTotal as running totals.
    /// </summary>
    public bool DebitCurrency(int connId, Currencies.LocalCurrency lC)
    {
        if (networkMap[connId].currencies.listOfCurrency.Count == 0)
        {
            return false;
        }
        Currencies.LocalCurrency c = networkMap[connId].currencies.listOfCurrency.Find(x => x.Id == lC.Id);
        if (c != null && c.Amount >= lC.Amount)
        {
            c.Amount -= lC.Amount;
            if (lC.Id == Currencies.TypeOfCurrency.Soft)
            {
                networkMap[connId].PlayerSave.player.goldTotal += lC.Amount;
            }

            if (lC.Id == Currencies.TypeOfCurrency.Energy)
            {
                networkMap[connId].PlayerSave.player.energyTotal += lC.Amount;
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Turns excess xp into camping levels. An xpCap of 0 is first replaced by XpCap.xpCap[1]. Each
    /// pass subtracts the cap, raises the level and reads the next cap from xpCap at the new level,
    /// so the table needs an entry for every reachable level. Example: xp 250, cap 100, level 1,
    /// xpCap[2] = 120 gives xp 150, level 2, cap 120, then xp 30, level 3. Returns true once a
    /// level is gained.
    /// </summary>
    public bool checkLvlUpCamping(int connId)
    {
        bool ret = false;
        if (networkMap[connId].PlayerSave.player.xp >= networkMap[connId].PlayerSave.player.xpCap)
        {

            if (networkMap[connId].PlayerSave.player.xpCap == 0)
            {
                networkMap[connId].PlayerSave.player.xpCap = XpCap.xpCap[1];
            }
            while (networkMap[connId].PlayerSave.player.xp >= networkMap[connId].PlayerSave.player.xpCap)
            {
                networkMap[connId].PlayerSave.player.xp -= networkMap[connId].PlayerSave.player.xpCap;
                networkMap[connId].PlayerSave.player.levelCamping++;
                networkMap[connId].PlayerSave.player.xpCap = XpCap.xpCap[networkMap[connId].PlayerSave.player.levelCamping];
                Debug.Log("levelUp");
                // Every tenth level, when the database is on, writes a PlayerCheckLvl analytics
                // row: player id, the CheckLvl id for that level, and the session count. If the
                // player row is missing, the loop stops and leaves the remaining xp for a later
                // call.
                if (networkMap[connId].PlayerSave.player.levelCamping % 10 == 0 && UseDB)
                {
                    List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connId].pID)));
                    if (playerRes0 == null || playerRes0.Count == 0)
                    {
                        AddColorTextInLog(connId, "checkLvlUpCamping : Cannot find player_Id in DB", LogType.Error);
                        break;
                    }

                    string[] colCheckLvl = new string[3];
                    colCheckLvl[0] = playerRes0[0];
                    // The CheckLvl table needs a row whose Value equals the new level; the first
                    // Id found is used.
                    colCheckLvl[1] = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "CheckLvl", false, "Value = " + networkMap[connId].PlayerSave.player.levelCamping)[0];
                    colCheckLvl[2] = networkMap[connId].analytics.Nb_Session.ToString();
                    DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "PlayerCheckLvl", colCheckLvl);
                }
                ret = true;
            }

        }
        return ret;
    }

    /// <summary>
    /// Connect and disconnect notifications from the master server are skipped. Every other message
    /// is read as a Request and handled with the sender's connection id.
    /// </summary>
    private void OnRequestFromServer(NetworkMessage obj)
    {
        if (obj.msgType != MsgType.Disconnect && obj.msgType != MsgType.Connect)
        {
            NetworkLowAPI.Request r = new NetworkLowAPI.Request();
            r.Deserialize(obj.reader);
            ManageReceptionMasterServer(r, obj.conn.connectionId);
        }
    }

    private void OnRequestFromClient(NetworkMessage obj)
    {
        Receive(obj);
    }

    /// <summary>
    /// A transport error on a mapped connection is treated as that client disconnecting, which
    /// starts its export. Errors on unknown connections are only logged, with their message type
    /// and address.
    /// </summary>
    private void OnError(NetworkMessage nMsg)
    {
        if (networkMap.ContainsKey(nMsg.conn.connectionId))
        {
            OnDisconnectClient(nMsg.conn.connectionId, false);
            AddColorTextInLog("Deconnection " + nMsg.conn.connectionId, LogType.Warning);
        }
        else
        {
            AddColorTextInLog("Error " + nMsg.msgType + " -> " + nMsg.conn.connectionId + " | " + nMsg.conn.address, LogType.Error);
        }
    }

    /// <summary>
    /// Tells the master server the client left, sending "IP@Port@playerDbId" under
    /// ClientDisconnected, then schedules DelayToExport to remove the profile and queue its export.
    /// Returns early for ids not in networkMap, so once the entry is gone a further disconnect for
    /// that id does nothing.
    /// </summary>
    private void OnDisconnectClient(int connectionId, bool shutdown)
    {
        if (!networkMap.ContainsKey(connectionId))
        {
            return;
        }
        List<string> playerRes = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
        Send(m_ConnectionId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.ClientDisconnected, IP + "@" + Port + "@" + playerRes[0], true);
        StartCoroutine(DelayToExport(0f, connectionId, shutdown));
    }

    /// <summary>
    /// Stamps DisconnectionDate with the current UTC time on the given timers. The Disaster request
    /// calls this right after CheckIfDisaster, so the next check measures from this moment.
    /// </summary>
    private void ExportTimeOnDisconnectedPlayer(int id, PlayerTimer timers)
    {
        int timeBeetweenDisco = (networkMap[id].connectionDate - DateTime.UtcNow).Seconds;
        timers.DisconnectionDate = DateTime.UtcNow;
    }

    /// <summary>
    /// Only disconnects on the client host (m_GenericHostId) are handled. Master-server link events
    /// are ignored here, and only mapped connections go on to the export path.
    /// </summary>
    private void OnDisconnectClient(NetworkMessage nMsg)
    {
        if (nMsg.conn.hostId != m_GenericHostId)
        {
            return;
        }
        if (networkMap.ContainsKey(nMsg.conn.connectionId))
        {
            OnDisconnectClient(nMsg.conn.connectionId, false);
        }
    }

    /// <summary>
    /// Acknowledges a new client on the generic host by sending Connect back. Profiles are created
    /// later, when a Connection request reaches ManageReception.
    /// </summary>
    private void OnConnectClient(NetworkMessage nMsg)
    {
        if (nMsg.conn.hostId == m_GenericHostId)
        {
            Send(nMsg.conn.connectionId, MsgType.Connect, null, false);
        }
        else
        {
            Debug.Log("MasterServer host");
        }
    }

    /// <summary>
    /// Destroying the component runs the full shutdown path, which exports every mapped profile.
    /// </summary>
    private void OnDestroy()
    {
        ShutDown();
    }

    /// <summary>
    /// Adds the parsed xp and lets checkLvlUpCamping turn any excess into levels. The reply is "1"
    /// whether or not a level was gained. Non-numeric data throws FormatException.
    /// </summary>
    private string SetXp(string data, int connId)
    {
        networkMap[connId].PlayerSave.player.xp += int.Parse(data);
        bool lvlupcampingcheck = checkLvlUpCamping(connId);
        return "1";
    }

    /// <summary>
    /// Upserts a building on plot item.PlotID, matching by ID and by x and z truncated to int. The
    /// incoming cycle is first stamped with the server's UTC time, which replaces any date the
    /// client sent. A match receives the cycle fields, a copied gain list and the evolution level;
    /// otherwise the item object itself is added. With resendClient the reply is "1@" plus the
    /// item's JSON, otherwise "1".
    /// </summary>
    private string SetBuildingInGrid(CityBuilderBuildingInGrid.PlotBuilding.BuildingData item, int connId, bool resendClient = false)
    {
        item.Cycle.Date = DateTime.UtcNow;
        item.Cycle.dateBinary = item.Cycle.Date.ToBinary();
        CityBuilderBuildingInGrid.PlotBuilding.BuildingData buildingInGrid = networkMap[connId].buildings.ListPlotBuilding[(int)item.PlotID].ListBuilding.Find(x => x.ID == item.ID && (int)x.Position.x == (int)item.Position.x && (int)x.Position.z == (int)item.Position.z);

        if (buildingInGrid != null)
        {
            buildingInGrid.Cycle.data = item.Cycle.data;
            buildingInGrid.Cycle.Date = item.Cycle.Date;
            buildingInGrid.Cycle.dateBinary = item.Cycle.dateBinary;
            buildingInGrid.Cycle.type = item.Cycle.type;
            // Gain is rebuilt entry by entry so the stored building shares no LocalCurrency
            // objects with item. When item is the stored building itself, as when called from
            // CollectBuilding, the new empty list replaces the list being read, so gain ends up
            // empty.
            buildingInGrid.Cycle.gain = new List<Currencies.LocalCurrency>();
            foreach (Currencies.LocalCurrency slL in item.Cycle.gain)
            {
                Currencies.LocalCurrency c = new Currencies.LocalCurrency(); ;
                c.Id = slL.Id;
                c.Amount = slL.Amount;
                buildingInGrid.Cycle.gain.Add(c);
            }
            buildingInGrid.EvolutionLvl = item.EvolutionLvl;
            AddColorTextInLog(connId, string.Format("SetBuildingInGrid : Player {0} set {1} in BuildingInGrid", networkMap[connId].pID, buildingInGrid. ToString()), LogType.Log);
        }
        else
        {
            networkMap[connId].buildings.ListPlotBuilding[(int)item.PlotID].ListBuilding.Add(item);
            AddColorTextInLog(connId, string.Format("SetBuildingInGrid : Player {0} add {1} in BuildingInGrid", networkMap[connId].pID, item.ToString()), LogType.Log);
        }

        if (resendClient)
        {
            string json = "1@" + ReturnJSONToString(item);
            return json;
        }
        return "1";
    }

    /// <summary>
    /// Request "plotId@id@posX@posZ". Replies "0" when no building matches, "-1" when the id has no
    /// BuildingsSettings entry, and "2" in every other case.
    /// </summary>
    private string CollectBuilding(string data, int connId)
    {
        string[] dataSplit = data.Split('@');
        int plotId = int.Parse(dataSplit[0]);
        string id = dataSplit[1];
        int posX = int.Parse(dataSplit[2]);
        int posZ = int.Parse(dataSplit[3]);
        CityBuilderBuildingInGrid.PlotBuilding.BuildingData buildingInGrid = networkMap[connId].buildings.ListPlotBuilding[plotId].ListBuilding.Find(x => x.ID == id && (int)x.Position.x == posX && (int)x.Position.z == posZ);

        if (buildingInGrid != null)
        {
            CityBuilderBuildingsSettings.Settings buildingSetting = Buildings.BuildingsSettings.Find(x => x.Name == id);
            if (buildingSetting != null)
            {
                // The settings index is EvolutionLvl - 1, floored at 0, so levels 0 and 1 both
                // read the first evolution entry.
                int targetIndex = buildingInGrid.EvolutionLvl - 1;
                if (targetIndex < 0) targetIndex = 0;
                // A house on its usual cycle whose cooldown has not yet passed is only partly
                // collected. Cycle.data receives the number of whole CycleDuration periods since
                // Cycle.Date, and the cycle keeps running. Example: 150 s elapsed, cooldown 600,
                // cycle 60 gives data "2".
                if (buildingSetting.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House &&
                    buildingInGrid.Cycle.type == CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle)
                {
                    if (buildingSetting.BuildingsEvolutionSettings[targetIndex].CooldownTime > DateTime.UtcNow.Subtract(buildingInGrid.Cycle.Date).TotalSeconds)
                    {
                        int cycles = (int)(DateTime.UtcNow.Subtract(buildingInGrid.Cycle.Date).TotalSeconds / buildingSetting.BuildingsEvolutionSettings[targetIndex].CycleDuration);
                        buildingInGrid.Cycle.data = cycles.ToString();
                        return "2";
                    }

                }
                // Otherwise the cycle is cleared and the building is saved again through
                // SetBuildingInGrid, which restarts Cycle.Date at now. That call's JSON reply is
                // discarded.
                buildingInGrid.Cycle.data = null;
                buildingInGrid.Cycle.type = CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None;
                SetBuildingInGrid(buildingInGrid, connId, true);
                return "2";
            }

            return "-1";

        }
        return "0";
    }

    /// <summary>
    /// Request "type@width@height@plot@posX@posZ@json". The JSON may contain '@' itself, so every
    /// field from index 6 on is joined back together. The reply is a count: 1 for an empty JSON
    /// field or a removed building record, plus 1 for each grid cell cleared. A found 2-by-3
    /// building on a fully occupied footprint gives "7".
    /// </summary>
    private string DestroyBuilding(string data, int connId)
    {
        string[] dataSplit = data.Split('@');
        int typeBuilding = int.Parse(dataSplit[0]);
        int width = int.Parse(dataSplit[1]);
        int height = int.Parse(dataSplit[2]);
        int currentPlot = int.Parse(dataSplit[3]);
        int posX = int.Parse(dataSplit[4]);
        int posZ = int.Parse(dataSplit[5]);
        int isSafe = 0;

        string gD = dataSplit[6];

        for (int i = 7; i < dataSplit.Length; i++)
            gD += "@" + dataSplit[i];

        if (gD == string.Empty)
        {
            isSafe = 1;
        }
        else
        {
            CityBuilderBuildingInGrid.PlotBuilding.BuildingData destroyedBuildingData = DeserializeJSON<CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(gD);

            // Types whose absolute value is 4000 to 4999 get "-1" before anything changes. This
            // check runs only when building JSON is sent.
            if (Mathf.Abs(typeBuilding) >= 4000 && Mathf.Abs(typeBuilding) < 5000)
            {
                return "-1";
            }
            // Position is compared with Vector3 ==, which Unity evaluates as an approximate match.
            // The other lookups here compare positions truncated to int instead.
            CityBuilderBuildingInGrid.PlotBuilding.BuildingData buildingDataList = networkMap[connId].buildings.ListPlotBuilding[currentPlot].ListBuilding.Find(x => x.ID == destroyedBuildingData.ID && x.Position == destroyedBuildingData.Position);

            if (buildingDataList != null)
            {
                networkMap[connId].buildings.ListPlotBuilding[currentPlot].ListBuilding.Remove(buildingDataList);
                isSafe++;
            }
        }

        // A negative type swaps the footprint, iterating height by width instead of width by
        // height. Cells are row-major at (|posX| + i) * GridSize + (|posZ| + j); for a GridSize of
        // 40, posX 2 and posZ 3, the first cell is 83.
        bool negativeWidth = typeBuilding < 0;
        for (int i = 0; i < (negativeWidth ? height : width); ++i)
        {
            for (int j = 0; j < (negativeWidth ? width : height); ++j)
            {
                // Cells that are already 0 are logged and skipped, not counted, so a partly empty
                // footprint returns a smaller count.
                if (networkMap[connId].map.globalGrid[currentPlot].grid[(Mathf.Abs(posX) + i) * CityBuilderProfileManager.GridSize + (Mathf.Abs(posZ) + j)] == 0)
                {
                    AddColorTextInLog(connId, string.Format("DestroyBuilding : {0} try to destroy {1} at a bad position [{2}, {3}] which equals to {4}",
                                                    networkMap[connId].pID, typeBuilding, posX, posZ,
                                                    networkMap[connId].map.globalGrid[currentPlot].grid[(Mathf.Abs(posX) + i) * CityBuilderProfileManager.GridSize + (Mathf.Abs(posZ) + j)]), LogType.Error);
                    continue;
                }
                networkMap[connId].map.globalGrid[currentPlot].grid[(Mathf.Abs(posX) + i) * CityBuilderProfileManager.GridSize + (Mathf.Abs(posZ) + j)] = 0;
                ++isSafe;
            }
        }
        return isSafe.ToString();
    }

    /// <summary>
    /// Request "type@width@height@plot@posX@posZ@oldPosX@oldPosZ@json". Writes the type into each
    /// footprint cell and replies "0" at the first cell that is not 0. Footprint size and cell
    /// index follow the same rules as DestroyBuilding.
    /// </summary>
    private string StartConstruct(string data, int connId)
    {
        string[] dataSplit = data.Split('@');

        int typeBuilding = int.Parse(dataSplit[0]);
        int width = int.Parse(dataSplit[1]);
        int height = int.Parse(dataSplit[2]);
        int currentPlot = int.Parse(dataSplit[3]);
        int posX = int.Parse(dataSplit[4]);
        int posZ = int.Parse(dataSplit[5]);
        int oPosX = int.Parse(dataSplit[6]);
        int oPosZ = int.Parse(dataSplit[7]);
        string gD = dataSplit[8];

        // A ten-field request means the JSON held one '@', so fields 8 and 9 are joined again.
        if (dataSplit.Length == 10)
            gD += "@" + dataSplit[9];

        CityBuilderBuildingInGrid.PlotBuilding.BuildingData newBuildingData = DeserializeJSON<CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(gD);

        bool negativeWidth = typeBuilding < 0;
        for (int i = 0; i < (negativeWidth ? height : width); ++i)
        {
            for (int j = 0; j < (negativeWidth ? width : height); ++j)
            {
                if (networkMap[connId].map.globalGrid[currentPlot].grid[(Mathf.Abs(posX) + i) * CityBuilderProfileManager.GridSize + (Mathf.Abs(posZ) + j)] != 0)
                {
                    AddColorTextInLog(connId, string.Format("StartConstruct : {0} try to build {1} at a bad position [{2}, {3}]",
                                                networkMap[connId].pID, typeBuilding, posX, posZ), LogType.Error);
                    return "0";
                }
                // Grid cells store the type as a 16-bit value. Convert.ToInt16 throws
                // OverflowException for types outside -32768 to 32767.
                networkMap[connId].map.globalGrid[currentPlot].grid[(Mathf.Abs(posX) + i) * CityBuilderProfileManager.GridSize + (Mathf.Abs(posZ) + j)] = Convert.ToInt16(typeBuilding);
            }
        }

        // Types of 4000 and above also set the construction flag for their thousand range (5000s
        // through 9000s) and are stored in the plot's building list. Lower types only mark the
        // grid.
        int type = Mathf.Abs(typeBuilding);
        if (type >= 4000)
        {
            if (type >= 8000 && type < 9000)
            {
                networkMap[connId].PlayerSave.player.ConstructBusiness = true;
            }
            if (type >= 7000 && type < 8000)
            {
                // maison
                networkMap[connId].PlayerSave.player.ConstructEssantial = true;
            }
            if (type >= 9000 && type < 10000)
            {
                // loisir
                networkMap[connId].PlayerSave.player.ConstructLeisure = true;
            }
            if (type >= 6000 && type < 7000)
            {
                // minigame
                networkMap[connId].PlayerSave.player.ConstructMinigame = true;
            }
            if (type >= 5000 && type < 6000)
            {
                // special
                networkMap[connId].PlayerSave.player.ConstructSpecial = true;
            }

            // The existing record is looked up at the old position, so a moved building replaces
            // its record in place. With no match, the new data is appended.
            CityBuilderBuildingInGrid.PlotBuilding.BuildingData eP = networkMap[connId].buildings.ListPlotBuilding[currentPlot].ListBuilding.Find(x => x.ID == newBuildingData.ID && (int)x.Position.x == oPosX && (int)x.Position.z == oPosZ);
            if (eP != null)
                networkMap[connId].buildings.ListPlotBuilding[currentPlot].ListBuilding[networkMap[connId].buildings.ListPlotBuilding[currentPlot].ListBuilding.IndexOf(eP)] = newBuildingData;
            else
                networkMap[connId].buildings.ListPlotBuilding[currentPlot].ListBuilding.Add(newBuildingData);
        }
        AddColorTextInLog(connId, string.Format("StartConstruct : {0} build {1} at position [{2}, {3}]",
                            networkMap[connId].pID, typeBuilding, posX, posZ), LogType.Log);
        return "1";
    }

    /// <summary>
    /// Moves mission dataSplit[0] from MissionsStock to MissionComplete without checking Finish,
    /// unlike ValidateMission. The reply is empty.
    /// </summary>
    private string UpdateSaveMission(string data, int connId)
    {
        string[] dataSplit = data.Split('@');
        networkMap[connId].PlayerSave.player.MissionComplete.Add(dataSplit[0]);
        networkMap[connId].PlayerSave.player.MissionsStock.Remove(networkMap[connId].PlayerSave.player.MissionsStock.Find(x => x.ID == dataSplit[0]));
        return string.Empty;
    }

    /// <summary>
    /// Writes analytics only, and only when UseDB is on; the player's profile does not change.
    /// Everything from the last '_' onward is dropped before the ItemRealCurrency lookup, so
    /// gems_pack_2 becomes gems_pack. An id with no '_' makes Remove throw.
    /// </summary>
    private void BuyRealMoney(string I_Id, int connId)
    {
        if (UseDB)
        {
            //find the corresponding playerRealCurrency
            I_Id = I_Id.Remove(I_Id.LastIndexOf('_'));
            List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connId].pID)));
            if (playerRes0 == null || playerRes0.Count == 0)
            {
                AddColorTextInLog(connId, "BuyRealMoney : Cannot find player_Id in DB", LogType.Error);
                return;
            }
            string filter = "Player_Id = " + playerRes0[0];
            // The existence check filters on Player_Id alone. PlayerRealCurrency therefore gets a
            // row only for the player's first real-money purchase, storing that item, the camping
            // level and the session count.
            List<string> result = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "PlayerRealCurrency", false, filter);
            string r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "ItemRealCurrency", false, "Name = " + EncapsulateForDB(I_Id))[0];
            if (result.Count > 0 && result[0].Length > 0)
            {
                //already exisi, do nothing
            }
            else
            {
                // doesn't exist
                string[] col = { playerRes0[0], r0, networkMap[connId].PlayerSave.player.levelCamping.ToString(), networkMap[connId].analytics.Nb_Session.ToString() };
                DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "PlayerRealCurrency", col);

            }

            //find the corresponding Item
            List<string> resultItem = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Nb_Purchased", "RealCurrencyPurchased", false, "ItemRealCurrency_Id = " + EncapsulateForDB(r0));
            if (resultItem.Count > 0 && resultItem[0].Length > 0)
            {
                //already exisi, increment purchased
                int updatePurchased = int.Parse(resultItem[0]);
                updatePurchased++;
                DatabaseManager.UpdateCol[] cols = new DatabaseManager.UpdateCol[1];
                cols[0] = new DatabaseManager.UpdateCol("Nb_Purchased", updatePurchased.ToString());
                DatabaseManager.UpdateRequest(DatabaseManager.DataBase.Analytics, "RealCurrencyPurchased", cols, "ItemRealCurrency_Id = " + EncapsulateForDB(r0));
            }
            else
            {
                // doesn't exist
                string[] col = { r0, "1" };
                DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "RealCurrencyPurchased", col);
            }
        }
    }

    /// <summary>
    /// Keeps a per-player, per-item count in PlayerItemHC. The existing Nb_Purchased is read,
    /// incremented and written back, or a row starting at 1 is inserted. Runs only when UseDB is
    /// on, and the ItemHC table needs a row named I_Id.
    /// </summary>
    private void BuyItemHC(string I_Id, int connId)
    {
        if (UseDB)
        {
            List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connId].pID)));
            if (playerRes0 == null || playerRes0.Count == 0)
            {
                AddColorTextInLog(connId, "BuyItemHC : Cannot find player_Id in DB", LogType.Error);
                return;
            }
            int Id = int.Parse(DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "ItemHC", false, "Name = " + EncapsulateForDB(I_Id))[0]);
            string filter = string.Format("Player_Id = {0} AND ItemHC_Id = {1}", playerRes0[0], Id);
            List<string> result = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Nb_Purchased", "PlayerItemHC", false, filter);
            if (result.Count > 0 && result[0].Length > 0)
            {
                //already exisit, increment purchased
                DatabaseManager.UpdateCol[] cols = new DatabaseManager.UpdateCol[1];
                cols[0] = new DatabaseManager.UpdateCol("Nb_Purchased", (int.Parse(result[0]) + 1).ToString());
                DatabaseManager.UpdateRequest(DatabaseManager.DataBase.Analytics, "PlayerItemHC", cols, filter);
            }
            else
            {
                // doesn't exist
                string[] col = { playerRes0[0], Id.ToString(), "1" };
                DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "PlayerItemHC", col);
            }
        }
    }

    /// <summary>
    /// Looks up the first '@' field in each shop in turn and logs the purchase to analytics
    /// according to the item's currency. Profile currencies and inventory are not changed here.
    /// Replies "1", except when the purchase is passed on to BuyHero.
    /// </summary>
    private string Buy(string data, int connId)
    {
        string[] dataSplit = data.Split('@');
        ShopItems.CityBuilderShop.Item cBitem = Shop.CityBuilderShopItem.Items.Find(x => x.Id == dataSplit[0]);
        if (cBitem != null)
        {
            // A character item whose first category filter contains "staff" is a hero and the
            // request ends in BuyHero. Other character items are counted as hard-currency
            // purchases, and are counted again below if their currency is Hard.
            if (cBitem.Categories.Find(x => x.Id.Contains("character")) != null)
            {
                if (cBitem.Categories[0].filter.Contains("staff"))
                {
                    return BuyHero(data, connId);
                }
                else
                {
                    BuyItemHC(cBitem.Id, connId);
                }
            }

            if (cBitem.Currency.Id == Currencies.TypeOfCurrency.RealMoney)
            {
                BuyRealMoney(cBitem.Id, connId);
            }

            if (cBitem.Currency.Id == Currencies.TypeOfCurrency.Hard)
            {
                BuyItemHC(cBitem.Id, connId);
            }
        }
        else if (dataSplit[0] == "hero_1")
        {
            // hero_1 is bought as a hero even though it is not in the city-builder shop list.
            return BuyHero(dataSplit[0], connId);
        }

        // The minigame shops are checked even after a city-builder match, so an id found in
        // several shops is logged once per shop.
        ShopItems.MiniGolfShop.Item mIitem = Shop.MiniGolfShopItem.Items.Find(x => x.Id == dataSplit[0]);
        if (mIitem != null)
        {
            if (mIitem.Currency.Id == Currencies.TypeOfCurrency.Hard)
            {
                BuyItemHC(mIitem.Id, connId);
            }
        }

        ShopItems.RunnerShop.Item rIitem = Shop.RunnerShopItem.Items.Find(x => x.Id == dataSplit[0]);
        if (rIitem != null)
        {
            if (rIitem.Currency.Id == Currencies.TypeOfCurrency.Hard)
            {
                BuyItemHC(rIitem.Id, connId);
            }
        }

        ShopItems.PetanqueShop.Item psIitem = Shop.PetanqueShopItem.Items.Find(x => x.Id == dataSplit[0]);
        if (psIitem != null)
        {
            if (psIitem.Currency.Id == Currencies.TypeOfCurrency.Hard)
            {
                BuyItemHC(psIitem.Id, connId);
            }
        }

        return "1";
    }

    /// <summary>
    /// Adds a HeroSave copied from the HerosModel entry named in the request. With UseDB, it first
    /// records the hero's first purchase in PlayerHeroPurchased and then inserts the PlayerHero
    /// game row. Replies "0" when a player row is missing: before the hero is added if the
    /// analytics lookup fails, after it is added if the game lookup fails.
    /// </summary>
    private string BuyHero(string data, int connId)
    {
        string[] dataSplit = data.Split('@');

        HerosModel.HeroModel heroModel = HerosModel.listHero.Find(x => x.name == dataSplit[0]);
        if (UseDB)
        {
            List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connId].pID)));
            if (playerRes0 == null || playerRes0.Count == 0)
            {
                AddColorTextInLog(connId, "BuyHero : Cannot find player_Id in DB", LogType.Error);
                return "0";
            }
            // Hero_Id is compared with the quoted hero name. A row is inserted only when none
            // exists, so repeat purchases are not counted here.
            List<string> r1 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "PlayerHeroPurchased", false, "Hero_Id = " + EncapsulateForDB(heroModel.name) + " AND Player_id = " + playerRes0[0]);

            if (r1.Count == 0 || r1[0].Length == 0)
            {
                string[] newRow = new string[4] { playerRes0[0], EncapsulateForDB(heroModel.name), networkMap[connId].PlayerSave.player.levelCamping.ToString(), networkMap[connId].analytics.Nb_Session.ToString() };
                DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "PlayerHeroPurchased", newRow);
            }
        }
        // A new hero starts idle and uncollected; its task fields stay at their defaults until
        // StartTask.
        HeroSave newHero = new HeroSave();
        newHero.busy = false;
        newHero.Collect = false;
        newHero.name = heroModel.name;
        newHero.specialty = heroModel.specialty;
        newHero.headSet = heroModel.headSet;
        newHero.model = heroModel.model;
        newHero.texture = heroModel.texture;
        networkMap[connId].PlayerSave.player.heros.Add(newHero);

        if (!UseDB)
        {
            return "1";
        }
        List<string> playerRes = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connId].pID)));
        if (playerRes == null || playerRes.Count == 0)
        {
            AddColorTextInLog(connId, "BuyHero : Cannot find player_Id in DB", LogType.Error);
            return "0";
        }
        ExportPlayerNewHeroSaveToDB(connId, playerRes[0], newHero);
        return "1";
    }

    /// <summary>
    /// Inserts one PlayerHero row, in table column order: player id, the Hero id for the name, an
    /// ISO "s" timestamp, quoted taskSave JSON, quoted headSet, StartTimerActivity, then busy,
    /// onRoad and Collect as 0 or 1. A name with no Hero row is logged and nothing is written.
    /// </summary>
    private void ExportPlayerNewHeroSaveToDB(int connId, string pId, HeroSave heroSave)
    {
        List<string> heroRes = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Hero", false, string.Format("Name = {0}", EncapsulateForDB(heroSave.name)));
        if (heroRes == null || heroRes.Count == 0)
        {
            AddColorTextInLog(connId, "ExportPlayerNewHeroSaveToDB : Cannot find hero_Id in DB", LogType.Error);
            return;
        }

        string[] newRow = new string[9] {
                                    pId, heroRes[0], EncapsulateForDB(DateTime.UtcNow.ToString("s")),
                                    EncapsulateForDB(ReturnJSONToString(heroSave.taskSave)), EncapsulateForDB(heroSave.headSet),
                                    heroSave.StartTimerActivity.ToString(), Convert.ToByte(heroSave.busy).ToString(), Convert.ToByte(heroSave.onRoad).ToString(),
                                    Convert.ToByte(heroSave.Collect).ToString() };

        DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerHero", newRow);
    }

    /// <summary>
    /// Detaches the account whose Facebook_Id equals data. It deletes that player's outgoing
    /// PlayerVisit rows (except Visit_Id -1) and every visit row pointing at them, then sets
    /// Facebook_Id to the unquoted literal NULL. Replies "1" even when no player matches.
    /// </summary>
    private string RemoveFriends(string data)
    {
        List<string> id = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Facebook_Id = {0}", EncapsulateForDB(data)));
        if (id.Count > 0)
        {
            DatabaseManager.DeleteRequest(DatabaseManager.DataBase.GameBase, "PlayerVisit", "Player_Id = " + id[0] + " and Visit_Id != -1");
            DatabaseManager.DeleteRequest(DatabaseManager.DataBase.GameBase, "PlayerVisit", "Visit_Id = " + id[0]);
            DatabaseManager.UpdateCol[] cols = new DatabaseManager.UpdateCol[1];
            cols[0] = new DatabaseManager.UpdateCol("Facebook_Id", "NULL");
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "Player", cols, "Id = " + id[0]);
        }
        return "1";
    }

    /// <summary>
    /// Request "missionId@countValide@active@finish"; 1 means true and any other number means
    /// false. The mission must already be in MissionsStock. The reply echoes the id.
    /// </summary>
    private string UpdateMission(string data, int ID)
    {
        string[] dataSplit = data.Split('@');
        CityBuilderMissionSaveData mission = networkMap[ID].PlayerSave.player.MissionsStock.Find(x => x.ID == dataSplit[0]);
        mission.countValide = int.Parse(dataSplit[1]);
        mission.active = int.Parse(dataSplit[2]) == 1 ? true : false;
        mission.Finish = int.Parse(dataSplit[3]) == 1 ? true : false;
        return dataSplit[0];
    }

    /// <summary>
    /// Moves the mission to MissionComplete only when Finish is already set, for example by
    /// UpdateMission. The reply echoes the id either way.
    /// </summary>
    private string ValidateMission(string data, int ID)
    {
        string[] dataSplit = data.Split('@');
        CityBuilderMissionSaveData currentMission = networkMap[ID].PlayerSave.player.MissionsStock.Find(x => x.ID == dataSplit[0]);
        if (currentMission.Finish)
        {
            networkMap[ID].PlayerSave.player.MissionComplete.Add(currentMission.ID);
            networkMap[ID].PlayerSave.player.MissionsStock.Remove(networkMap[ID].PlayerSave.player.MissionsStock.Find(x => x.ID == currentMission.ID));
        }
        return dataSplit[0];
    }

    /// <summary>
    /// Adds a fresh active mission with count 0 unless that id is already stocked, and writes the
    /// PlayerMission row only in that case. The reply is "id@0" either way.
    /// </summary>
    private string StartMission(string data, int ID)
    {
        string[] dataSplit = data.Split('@');
        if (networkMap[ID].PlayerSave.player.MissionsStock.Find(x => x.ID == dataSplit[0]) == null)
        {
            CityBuilderMissionSaveData newMission = new CityBuilderMissionSaveData();
            newMission.ID = dataSplit[0];
            newMission.countValide = 0;
            newMission.active = true;
            newMission.Finish = false;
            networkMap[ID].PlayerSave.player.MissionsStock.Add(newMission);
            string ret0 = newMission.ID;
            ExportNewMission(ID, ret0);
        }
        return dataSplit[0] + "@" + 0;
    }
    /// <summary>
    /// Inserts PlayerMission (player id, Mission id, 0, 0) when UseDB is on. A missing player or
    /// mission row is logged and nothing is written.
    /// </summary>
    private void ExportNewMission(int connId, string missionId)
    {
        if (UseDB)
        {
            List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connId].pID)));
            if (playerRes0 == null || playerRes0.Count == 0)
            {
                AddColorTextInLog(connId, "ExportNewMission : Cannot find player_Id in DB", LogType.Error);
                return;
            }

            List<string> missionRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Mission", false, string.Format("Name = {0}", EncapsulateForDB(missionId)));
            if (missionRes0 == null || missionRes0.Count == 0)
            {
                AddColorTextInLog(connId, "ExportNewMission : Cannot find mission_Id in DB", LogType.Error);
                return;
            }

            string[] col = new string[4] { playerRes0[0], missionRes0[0], 0.ToString(), 0.ToString() };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerMission", col);
        }
    }

    /// <summary>
    /// Last step of the hero task cycle: StartTask sets busy, FinishTask sets Collect, and this
    /// clears the task and both flags, replying "name@1". The hero must exist; each of the three
    /// lines looks it up again by name.
    /// </summary>
    private string CollectHero(string data, int ID)
    {
        string[] dataSplit = data.Split('@');
        networkMap[ID].PlayerSave.player.heros.Find(x => x.name == dataSplit[0]).taskSave = null;
        networkMap[ID].PlayerSave.player.heros.Find(x => x.name == dataSplit[0]).busy = false;
        networkMap[ID].PlayerSave.player.heros.Find(x => x.name == dataSplit[0]).Collect = false;
        return dataSplit[0] + "@" + 1;
    }

    /// <summary>
    /// Overwrites nbStars with the sent value instead of adding to it, and replies "stars@1".
    /// </summary>
    private string UpdateStarsPlayerSave(string data, int ID)
    {
        string[] dataSplit = data.Split('@');
        networkMap[ID].PlayerSave.player.nbStars = int.Parse(dataSplit[0]);
        return dataSplit[0] + "@" + 1;
    }

    /// <summary>
    /// Marks the hero's task done but not yet collected (busy false, Collect true) and replies
    /// "name@0". CollectHero then clears it.
    /// </summary>
    private string FinishTask(string data, int ID)
    {
        string[] dataSplit = data.Split('@');
        networkMap[ID].PlayerSave.player.heros.Find(x => x.name == dataSplit[0]).busy = false;
        networkMap[ID].PlayerSave.player.heros.Find(x => x.name == dataSplit[0]).Collect = true;
        return dataSplit[0] + "@" + 0;
    }

    /// <summary>
    /// Handles "hero@taskId@posX@posZ@date". An unknown task id replies "hero@-1" before anything
    /// changes. The date is parsed with DateTime.Parse under the current culture and kept both as
    /// Date and in ToBinary form; the destination's y is 0.2. The hero takes the task, becomes
    /// busy, and StartTimerActivity is set to the task's TimeActionSecond. The reply is "name@".
    /// </summary>
    private string StartStaticTask(string[] data, int connectionId)
    {
        HeroSave.TaskSave newTask = new HeroSave.TaskSave();
        CityBuilderTasks.Settings settingsTask = Tasks.TaskSettings.Find(x => x.ID == data[1]);
        if (settingsTask == null)
        {
            return data[0] + "@-1";
        }
        newTask.idTask = settingsTask.ID;
        newTask.Date = DateTime.Parse(data[4]);
        newTask.dateBinary = newTask.Date.ToBinary();
        newTask.destination = new Vector3(float.Parse(data[2]), 0.2f, float.Parse(data[3]));
        HeroSave hS = networkMap[connectionId].PlayerSave.player.heros.Find(x => x.name == data[0]);
        hS.taskSave = newTask;
        hS.busy = true;
        hS.Collect = false;
        hS.StartTimerActivity = settingsTask.TimeActionSecond;
        return hS.name + "@";
    }

    /// <summary>
    /// Handles "hero@taskId@posX@posZ@buildX@buildZ@date", storing the destination and the building
    /// position with y set to 0. The ids construct and activity are used as they are and leave
    /// StartTimerActivity unchanged. Any other id must exist in TaskSettings, which supplies the
    /// timer.
    /// </summary>
    private string StartTargetTask(string[] data, int connectionId)
    {
        HeroSave.TaskSave newTask = new HeroSave.TaskSave();
        HeroSave newSave = networkMap[connectionId].PlayerSave.player.heros.Find(x => x.name == data[0]);
        newSave.taskSave = newTask;
        newSave.busy = true;
        newSave.Collect = false;
        newTask.Date = DateTime.Parse(data[6]);
        newTask.dateBinary = newTask.Date.ToBinary();
        newTask.destination = new Vector3(float.Parse(data[2]), 0, float.Parse(data[3]));
        newTask.PosBuilding = new Vector3(float.Parse(data[4]), 0, float.Parse(data[5]));
        if (data[1] == "construct" || data[1] == "activity")
        {
            newTask.idTask = data[1];
        }
        else
        {
            CityBuilderTasks.Settings settingsTask = Tasks.TaskSettings.Find(x => x.ID == data[1]);
            if (settingsTask == null)
            {
                return data[0] + "@-1";
            }
            newTask.idTask = settingsTask.ID;
            newSave.StartTimerActivity = settingsTask.TimeActionSecond;
        }
        return newSave.name + "@";
    }

    /// <summary>
    /// Request "hero@hat". An unknown hero is ignored, and the reply is empty either way.
    /// </summary>
    private string EquipeHat(string data, int ID)
    {
        string[] dataSplit = data.Split('@');
        HeroSave hero = networkMap[ID].PlayerSave.player.heros.Find(x => x.name == dataSplit[0]);
        if (hero != null)
        {
            hero.headSet = dataSplit[1];
        }
        return string.Empty;
    }

    /// <summary>
    /// Picks the task form from the field count: five fields is a static task, seven a targeted
    /// task, and anything else replies "-1".
    /// </summary>
    private string StartTask(string data, int ID)
    {
        string[] dataSplit = data.Split('@');
        switch (dataSplit.Length)
        {
            case 5:
                return StartStaticTask(dataSplit, ID);

            case 7:
                return StartTargetTask(dataSplit, ID);

            default:
                return "-1";
        }
    }

    /// <summary>
    /// For each Player row, inserts a PlayerDailyAds row with today's local date at midnight in "s"
    /// format, followed by three zero counters.
    /// </summary>
    private void GeneratePlayerDailyAds()
    {
        List<string> r = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false);
        if (r.Count > 0)
        {
            for (int i = 0; i < r.Count; ++i)
            {
                UnityEngine.Debug.Log("Insert PlayerAds started " + i);
                string[] col = { r[i], EncapsulateForDB(DateTime.Today.ToString("s")), 0.ToString(), 0.ToString(), 0.ToString() };
                DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerDailyAds", col);
                UnityEngine.Debug.Log("Insert PlayerAds ended ");
            }
        }
    }

    /// <summary>
    /// Inserts one PlayerPetanque row per player and per AI entry in PetanqueSettings.IASettings,
    /// keyed by the AI's list index and starting at 0. Three players and four AIs give 12 inserts.
    /// </summary>
    private void GeneratePlayerPetanque()
    {
        List<string> r = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false);
        if (r.Count > 0)
        {
            for (int i = 0; i < r.Count; ++i)
            {
                UnityEngine.Debug.Log("Insert PlayerPetanque started " + i);
                for (int j = 0; j < PetanqueSettings.IASettings.Count; ++j)
                {
                    //generare all PlayerPetanque for each IA
                    string[] col = { r[i], j.ToString(), 0.ToString() };
                    DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerPetanque", col);
                }
                
                UnityEngine.Debug.Log("Insert PlayerPetanque ended ");
            }
        }
    }

    /// <summary>
    /// With lvl above 0, an item matches on both name and level; with lvl 0, the first item of that
    /// name at any level matches. A match gains one Quantity; otherwise a new entry with Quantity 1
    /// and the given level is added, so lvl 0 creates a level-0 entry.
    /// </summary>
    public void AddInventoryItem(string name, CityBuilderInventory inventory, int lvl = 0)
    {
        CityBuilderInventory.Item item;

        if (lvl > 0)
        {
            item = inventory.InventoryItem.Find(x => x.Name == name && x.Lvl == lvl);
        }
        else
        {
            item = inventory.InventoryItem.Find(x => x.Name == name);

        }
        if (item != null)
        {
            item.Quantity++;
        }
        else
        {
            item = new CityBuilderInventory.Item();
            item.Name = name;
            item.Quantity = 1;
            item.Lvl = lvl;
            inventory.InventoryItem.Add(item);
        }
    }

    /// <summary>
    /// Matches items the same way as AddInventoryItem. A quantity of 1 removes the entry; any other
    /// quantity drops by one. Returns false only when nothing matches.
    /// </summary>
    public bool RemoveItemFromInventory(string name, CityBuilderInventory inventory, int lvl = 0)
    {
        CityBuilderInventory.Item item;
        if (lvl > 0)
        {
            item = inventory.InventoryItem.Find(x => x.Name == name && x.Lvl == lvl);
        }
        else
        {
            item = inventory.InventoryItem.Find(x => x.Name == name);

        }
        if (item != null)
        {
            if (item.Quantity == 1)
            {
                inventory.InventoryItem.Remove(item);
            }
            else
            {
                item.Quantity--;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// This handler and the path, parent and child handlers below ignore the request data, change
    /// nothing and reply "1".
    /// </summary>
    private string AddParent(string data, int connectionId)
    {
        return "1";
    }

    private string SetPathPos(string data, int connectionId)
    {
        return "1";
    }

    private string UpdateParent(string data, int connectionId)
    {
        return "1";
    }

    private string UpdateChild(string data, int connectionId)
    {
        return "1";
    }

    private string AddChildren(string data, int connectionId)
    {
        return "1";
    }

    private string RemoveParent(string data, int connectionId)
    {
        return "1";
    }

    private string RemoveChildren(string data, int connectionId)
    {
        return "1";
    }

    /// <summary>
    /// Stores the time with a floor of 60: "30" stores 60 and "90" stores 90.
    /// </summary>
    private string SetTimerEmergency(string data, int connectionId)
    {
        int time = int.Parse(data);
        networkMap[connectionId].timers.TimeRemainingForEmergency = time > 60 ? time : 60;
        return "1";
    }

    /// <summary>
    /// CheckDailyCombo reads this step: below 69, no daily combo is offered.
    /// </summary>
    private string SetTutoStep(string data, int connectionId)
    {
        int step = int.Parse(data);
        networkMap[connectionId].PlayerSave.player.currentStepTuto = step;
        return "1";
    }

    /// <summary>
    /// Only the first '@' field, the visited player's id, is read. Resets that player's gift count
    /// to 0 and stamps LastVisit. An unknown id changes nothing but still replies "1".
    /// </summary>
    private string ResetGift(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        int vID = int.Parse(dataSplit[0]);
        Social.SocialPlayer pl = networkMap[connectionId].social.players.Find(x => x.playerId == vID);
        if (pl != null)
        {
            pl.giftCollected = 0;
            pl.LastVisit = DateTime.UtcNow;
        }
        return "1";
    }

    /// <summary>
    /// Request "visitedPlayerId@count". Adds count to that visited player's gift tally, creating
    /// the entry if needed, and grants 5 social xp per gift.
    /// </summary>
    private string SocialCollect(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        int vID = int.Parse(dataSplit[0]);
        int sC = int.Parse(dataSplit[1]);
        Social.SocialPlayer pl = networkMap[connectionId].social.players.Find(x => x.playerId == vID);
        if (pl != null)
        {
            pl.giftCollected += sC;
            pl.LastVisit = DateTime.UtcNow;
            pl.dateBinary = pl.LastVisit.ToBinary();
        }
        else
        {
            pl = new Social.SocialPlayer();
            pl.playerId = vID;
            pl.giftCollected = sC;
            pl.LastVisit = DateTime.UtcNow;
            pl.dateBinary = pl.LastVisit.ToBinary();
            networkMap[connectionId].social.players.Add(pl);
        }

        // The visited player's Nb_Gift in PlayerInventory goes up by one only when the tally lands
        // exactly on 3: 2 then 1 does, 2 then 2 does not. Ids of 0 or below are skipped.
        if (pl.giftCollected == 3 && pl.playerId > 0 && UseDB)
        {
            List<string> nbGiftResult = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Nb_Gift", "PlayerInventory", false, "Player_Id = " + pl.playerId);
            if (nbGiftResult[0].Length > 0)
            {
                int nbGift = int.Parse(nbGiftResult[0]);
                nbGift += 1;
                DatabaseManager.UpdateCol[] col = new DatabaseManager.UpdateCol[1];
                col[0] = new DatabaseManager.UpdateCol("Nb_Gift", nbGift.ToString());
                DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerInventory", col, "Player_Id = " + pl.playerId);
            }
        }

        // At most one social level is gained per call, and xp above the cap at index socialLvl - 1
        // carries over. Level 1, cap 20, xp 18 plus one gift gives 23, so xp becomes 3 and the
        // level 2. socialLvl must be at least 1.
        networkMap[connectionId].social.socialXP += 5 * sC;
        if (networkMap[connectionId].social.socialXP >= socialXPCap.xPStep[networkMap[connectionId].social.socialLvl - 1].cap)
        {
            networkMap[connectionId].social.socialXP -= socialXPCap.xPStep[networkMap[connectionId].social.socialLvl - 1].cap;
            networkMap[connectionId].social.socialLvl++;
        }
        return "1";
    }

    private string UpdateRunner(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        // Request "recordJson@dailyJson". The literal "null" means that part is absent; anything
        // else is parsed as JSON.
        RunnerProfile.TrackRecord newRecord = dataSplit[0] == "null" ? null : DeserializeJSON<RunnerProfile.TrackRecord>(dataSplit[0]);
        RunnerProfile.DailyStatus newDailyStatus = dataSplit[1] == "null" ? null : DeserializeJSON<RunnerProfile.DailyStatus>(dataSplit[1]);

        // A daily status replaces the stored one and is dated today at local midnight.
        if (newDailyStatus != null)
        {
            networkMap[connectionId].runnerProfile.RunnerDailyStatus = newDailyStatus;
            networkMap[connectionId].runnerProfile.RunnerDailyStatus.Date = DateTime.Today;
        }
        // A record with no validated reward is dropped with reply "0", after any daily status has
        // been applied. Otherwise it is added for a new course and index, or raises the stored
        // BestScore when higher.
        if (newRecord != null)
        {
            int index_Claimable = newRecord.Rewards.FindIndex(x => x.validate);
            if (index_Claimable < 0)
            {
                return "0";
            }
            if (networkMap[connectionId].runnerProfile.RunnerRecord.Count > 0)
            {
                RunnerProfile.TrackRecord currentTrackGP = networkMap[connectionId].runnerProfile.RunnerRecord.Find(x => x.Course == newRecord.Course && x.Index == newRecord.Index);
                if (currentTrackGP == null)
                {
                    networkMap[connectionId].runnerProfile.RunnerRecord.Add(newRecord);
                }
                else
                {
                    if (currentTrackGP.BestScore < newRecord.BestScore)
                    {
                        currentTrackGP.BestScore = newRecord.BestScore;
                    }
                }

            }
            else
            {
                networkMap[connectionId].runnerProfile.RunnerRecord.Add(newRecord);
            }
        }
        return "1";
    }

    /// <summary>
    /// The whole request is one PowerUp JSON; a null result replies "0". An existing power-up with
    /// the same name takes the new nbAvailable; otherwise the object is appended.
    /// </summary>
    private string UpdatePowerUp(string data, int connectionId)
    {
        PowerUpProfile.PowerUp powerUp = DeserializeJSON<PowerUpProfile.PowerUp>(data);
        if (powerUp == null)
        {
            return "0";
        }
        if (networkMap[connectionId].powerUp._PowerUpProfile.Count > 0)
        {
            PowerUpProfile.PowerUp currentPowerUp = networkMap[connectionId].powerUp._PowerUpProfile.Find(x => x.PowerUpName == powerUp.PowerUpName);
            if (currentPowerUp != null)
            {
                currentPowerUp.nbAvailable = powerUp.nbAvailable;
            }
            else
            {
                networkMap[connectionId].powerUp._PowerUpProfile.Add(powerUp);
            }
        }
        else
        {
            networkMap[connectionId].powerUp._PowerUpProfile.Add(powerUp);
        }
        return "1";
    }

    /// <summary>
    /// Request "itemJson@stepJson", with "null" for an absent part. A tutorial step other than None
    /// is stored. A sent item is dated with the current UTC time and either updates Purchased and
    /// Date on the item with the same Id or is appended.
    /// </summary>
    private string UpdatePetanque(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        PetanqueProfile.PetanqueItem newItemBuy = dataSplit[0] == "null" ? null : DeserializeJSON<PetanqueProfile.PetanqueItem>(dataSplit[0]);
        PetanqueTutorialManager.TutorialStep step = dataSplit[1] == "null" ? PetanqueTutorialManager.TutorialStep.None : DeserializeJSON<PetanqueTutorialManager.TutorialStep>(dataSplit[1]);

        if (step != PetanqueTutorialManager.TutorialStep.None)
        {
            networkMap[connectionId].petanqueProfile.PetanqueTutorialStep = step;
        }
        if (newItemBuy != null)
        {
            newItemBuy.Date = DateTime.UtcNow;
            if (networkMap[connectionId].petanqueProfile.Items.pItem.Count > 0)
            {
                PetanqueProfile.PetanqueItem currentITem = networkMap[connectionId].petanqueProfile.Items.pItem.Find(x => x.Id == newItemBuy.Id);
                if (currentITem != null)
                {
                    currentITem.Purchased = newItemBuy.Purchased;
                    currentITem.Date = newItemBuy.Date;
                }
                else
                {
                    networkMap[connectionId].petanqueProfile.Items.pItem.Add(newItemBuy);
                }
            }
            else
                networkMap[connectionId].petanqueProfile.Items.pItem.Add(newItemBuy);
        }
        return "1";
    }

    /// <summary>
    /// Request "recordJson@dailyJson@stepJson". The step is always deserialized and stored, so the
    /// third field must be present. The daily status is dated with the current UTC time, whereas
    /// the runner uses the local date.
    /// </summary>
    private string UpdateMiniGolf(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        MiniGolfProfile.TrackRecord newRecord = dataSplit[0] == "null" ? null : DeserializeJSON<MiniGolfProfile.TrackRecord>(dataSplit[0]);
        MiniGolfProfile.DailyStatus newDailyStatus = dataSplit[1] == "null" ? null : DeserializeJSON<MiniGolfProfile.DailyStatus>(dataSplit[1]);
        MiniGolfTutorialManager.TutorialStep step = DeserializeJSON<MiniGolfTutorialManager.TutorialStep>(dataSplit[2]);
        if (newDailyStatus != null)
        {
            networkMap[connectionId].minigolfProfile.MiniGolfDailyStatus = newDailyStatus;
            networkMap[connectionId].minigolfProfile.MiniGolfDailyStatus.Date = DateTime.UtcNow;
        }
        networkMap[connectionId].minigolfProfile.MiniGolfTutorialStep = step;
        if (newRecord != null)
        {
            // Without a validated reward the record is ignored, and the reply is still "1". Fewer
            // shots is better, so BestNbShots only goes down. The reward at the new record's first
            // validated index is then marked validated on the stored record, which must have at
            // least that many rewards.
            int index_Claimable = newRecord.Rewards.FindIndex(x => x.validate);
            if (index_Claimable < 0)
            {
                return "1";
            }
            if (networkMap[connectionId].minigolfProfile.MiniGolfRecord.Count > 0)
            {
                MiniGolfProfile.TrackRecord currentTrackGP = networkMap[connectionId].minigolfProfile.MiniGolfRecord.Find(x => x.Course == newRecord.Course && x.Index == newRecord.Index);
                if (currentTrackGP == null)
                {
                    networkMap[connectionId].minigolfProfile.MiniGolfRecord.Add(newRecord);
                }
                else
                {
                    if (currentTrackGP.BestNbShots > newRecord.BestNbShots)
                    {
                        currentTrackGP.BestNbShots = newRecord.BestNbShots;
                    }

                    if (currentTrackGP.Rewards[index_Claimable].validate != newRecord.Rewards[index_Claimable].validate)
                    {
                        currentTrackGP.Rewards[index_Claimable].validate = true;
                    }
                }

            }
            else
            {
                networkMap[connectionId].minigolfProfile.MiniGolfRecord.Add(newRecord);
            }
        }
        return "1";
    }





    /// <summary>
    /// Request "plotId@buildingId@posX@posZ@type". The integer type is cast to TypeOfDisaster
    /// without a range check, and "0" means no building was found at that spot.
    /// </summary>
    private string SetDisaster(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        int plotId = int.Parse(dataSplit[0]);
        string id = dataSplit[1];
        int posX = int.Parse(dataSplit[2]);
        int posZ = int.Parse(dataSplit[3]);
        int type = int.Parse(dataSplit[4]);
        CityBuilderBuildingInGrid.PlotBuilding.BuildingData buildingInGrid = networkMap[connectionId].buildings.ListPlotBuilding[plotId].ListBuilding.Find(x => x.ID == id && (int)x.Position.x == posX && (int)x.Position.z == posZ);
        if (buildingInGrid != null)
        {
            buildingInGrid.CurrentDisaster = (XMLStructure.DisasterFX.TypeOfDisaster)type;
            return "1";
        }
        return "0";
    }

    /// <summary>
    /// Uses the same lookup as SetDisaster. The fifth field goes through bool.Parse, so it must
    /// read true or false, in any case.
    /// </summary>
    private string SetEmergency(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        int plotId = int.Parse(dataSplit[0]);
        string id = dataSplit[1];
        int posX = int.Parse(dataSplit[2]);
        int posZ = int.Parse(dataSplit[3]);
        bool b = bool.Parse(dataSplit[4]);
        CityBuilderBuildingInGrid.PlotBuilding.BuildingData buildingInGrid = networkMap[connectionId].buildings.ListPlotBuilding[plotId].ListBuilding.Find(x => x.ID == id && (int)x.Position.x == posX && (int)x.Position.z == posZ);
        if (buildingInGrid != null)
        {
            buildingInGrid.Emergency = b;
            return "1";
        }
        return "0";
    }

    /// <summary>
    /// Request "currencyNumber@amount", where the number is a TypeOfCurrency value. Wraps the
    /// profile overload and replies "1" on success, "0" otherwise.
    /// </summary>
    private string DebitCurrency(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        Currencies.LocalCurrency lC = new Currencies.LocalCurrency();
        lC.Id = (Currencies.TypeOfCurrency)int.Parse(dataSplit[0]);
        lC.Amount = int.Parse(dataSplit[1]);
        if (DebitCurrency(connectionId, lC))
        {
            return "1";
        }
        return "0";
    }

    /// <summary>
    /// Request "hero@x@y@z" in whole numbers, since int.Parse rejects decimals. The hero must
    /// already have a taskSave.
    /// </summary>
    private string UpdatePositionTask(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        Debug.Log("UpdatePositionTask");
        networkMap[connectionId].PlayerSave.player.heros.Find(x => x.name == dataSplit[0]).taskSave.destination = new Vector3(int.Parse(dataSplit[1]), int.Parse(dataSplit[2]), int.Parse(dataSplit[3]));

        return "1";
    }

    /// <summary>
    /// Request "step@code". Code c sets PlayerSave's CurrentStepAds; m, r and p set the minigolf,
    /// runner and petanque steps. Each known code also stamps DailyAds with today, so the daily
    /// reset in ManageReception leaves the steps alone for the rest of the day. Unknown codes
    /// change nothing.
    /// </summary>
    private string UpdateAds(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        Debug.Log("UpdateAds");
        if (dataSplit[1] == "c")
        {
            networkMap[connectionId].PlayerSave.player.CurrentStepAds = int.Parse(dataSplit[0]);
            networkMap[connectionId].PlayerSave.player.DailyAds = DateTime.Today;
        }
        else if (dataSplit[1] == "m")
        {
            networkMap[connectionId].minigolfProfile.CurrentStepAdsGolf = int.Parse(dataSplit[0]);
            networkMap[connectionId].PlayerSave.player.DailyAds = DateTime.Today;
        }
        else if (dataSplit[1] == "r")
        {
            networkMap[connectionId].runnerProfile.CurrentStepAdsRunner = int.Parse(dataSplit[0]);
            networkMap[connectionId].PlayerSave.player.DailyAds = DateTime.Today;
        }
        else if (dataSplit[1] == "p")
        {
            networkMap[connectionId].petanqueProfile.CurrentStepAdsPetanque = int.Parse(dataSplit[0]);
            networkMap[connectionId].PlayerSave.player.DailyAds = DateTime.Today;
        }

        return "1";
    }

    /// <summary>
    /// Request "currencyNumber@amount". Adds the amount to the currency with that TypeOfCurrency
    /// value, and replies "0" when the player lacks that currency.
    /// </summary>
    private string CreditCurrency(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        int id = int.Parse(dataSplit[0]);
        int amount = int.Parse(dataSplit[1]);
        Currencies.LocalCurrency lC = networkMap[connectionId].currencies.listOfCurrency.Find(x => (int)x.Id == id);
        if (lC != null)
        {
            lC.Amount += amount;
            return "1";
        }
        return "0";
    }

    /// <summary>
    /// Sets free population capped at maxPopulation: with a maximum of 50, "70" stores 50 and "20"
    /// stores 20. Non-numeric data replies "0".
    /// </summary>
    private string UpdatePop(string data, int connectionId)
    {
        int pop = 0;
        if (int.TryParse(data, out pop))
        {
            if (pop > networkMap[connectionId].PlayerSave.player.maxPopulation)
                pop = networkMap[connectionId].PlayerSave.player.maxPopulation;
            networkMap[connectionId].PlayerSave.player.freePopulation = pop;
            return "1";
        }

        return "0";
    }

    /// <summary>
    /// Loads the six PlotBuilding columns of the player whose Facebook_Id equals data and
    /// deserializes each non-empty one. The select result is read as a flat list of column values.
    /// </summary>
    private CityBuilderBuildingInGrid GetFriendBuildingInGrid (string data)
    {
        List<string> playerRes = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Facebook_Id = {0}", EncapsulateForDB(data)));
        CityBuilderBuildingInGrid ret = new CityBuilderBuildingInGrid();
        ret.ListPlotBuilding = new List<CityBuilderBuildingInGrid.PlotBuilding>();

        string filter = string.Format("Player_Id = {0}", playerRes[0]);
        List<string> result2 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "PlotBuilding_1, PlotBuilding_2, PlotBuilding_3, PlotBuilding_4, PlotBuilding_5, PlotBuilding_6", "PlayerMap", false, filter);
        if (result2.Count > 0)
        {
            foreach (string r2 in result2)
            {
                if (r2 != string.Empty)
                {
                    ret.ListPlotBuilding.Add(DeserializeJSON<CityBuilderBuildingInGrid.PlotBuilding>(r2));
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Considers only accounts linked to the game-center id and not to hardware, and replies with
    /// that player's PlayerXP level, or "-1".
    /// </summary>
    private string GetGameCenterCampingLvl(string data, int connectionId)
    {
        List<string> playerRes = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id IS NULL AND GameCenter_Id = {0}", EncapsulateForDB(data)));
        if (playerRes.Count > 0)
        {
            List<string> lvlOfPlayer = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Lvl", "PlayerXP", false, "Player_Id = " + playerRes[0]);
            return lvlOfPlayer[0];
        }
        return "-1";
    }

    /// <summary>
    /// Mirror of GetGameCenterCampingLvl: considers only hardware-only accounts and replies the
    /// level or "-1".
    /// </summary>
    private string GetLocalCampingLvl(string data, int connectionId)
    {
        List<string> playerRes = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} AND GameCenter_Id IS NULL", EncapsulateForDB(data)));
        if (playerRes.Count > 0)
        {
            List<string> lvlOfPlayer = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Lvl", "PlayerXP", false, "Player_Id = " + playerRes[0]);
            return lvlOfPlayer[0];
        }
        return "-1";
    }

    /// <summary>
    /// Counts, for each course, the tracks where the player hit the best reward threshold, for
    /// minigolf and runner separately.
    /// </summary>
    private string MiniGameCup(string data, int connectionId)
    {
        MiniGameReward miniGolf = new MiniGameReward();
        miniGolf.minigame = "minigolf";
        miniGolf.cups = new MiniGameReward.Cups();
        miniGolf.cups.cupPerWorld = new List<int>();
        foreach (MiniGolfProfile.TrackRecord record in networkMap[connectionId].minigolfProfile.MiniGolfRecord)
        {
            // Course and Index are numeric strings. A record earns a cup when BestNbShots equals
            // the track's minShot, at track index course * MaxTrackPerCourse + index.
            int cId = int.Parse(record.Course);
            int rId = int.Parse(record.Index);
            // cupPerWorld is padded with zeros up to the course, so a first record on course 2
            // yields [0, 0, 0] before counting.
            while (miniGolf.cups.cupPerWorld.Count < cId + 1)
            {
                miniGolf.cups.cupPerWorld.Add(0);
            }
            if (record.BestNbShots == MiniGolfTracks.Tracks[cId * LoadMiniGolf.MaxTrackPerCourse + rId].Rewards.minShot)
            {
                miniGolf.cups.cupPerWorld[cId]++;
            }
        }
        MiniGameReward miniRunner = new MiniGameReward();
        miniRunner.minigame = "runner";
        miniRunner.cups = new MiniGameReward.Cups();
        miniRunner.cups.cupPerWorld = new List<int>();
        foreach (RunnerProfile.TrackRecord record in networkMap[connectionId].runnerProfile.RunnerRecord)
        {
            int cId = int.Parse(record.Course);
            int rId = int.Parse(record.Index);
            while (miniRunner.cups.cupPerWorld.Count < cId + 1)
            {
                miniRunner.cups.cupPerWorld.Add(0);
            }
            // Runner levels assume nine per course, so course 1 index 2 is level 11. A cup needs
            // BestScore equal to the minCoin of that level's last reward.
            if (record.BestScore == RunnerTracks.Levels[cId * 9 + rId].Rewards[RunnerTracks.Levels[cId * 9 + rId].Rewards.Count - 1].minCoin)
            {
                miniRunner.cups.cupPerWorld[cId]++;
            }
        }

        string miniGolfJson = SerializeJSON(miniGolf);
        string miniRunnerJson = SerializeJSON(miniRunner);

        // The reply is the minigolf JSON and the runner JSON joined by '@'.
        return string.Format("{0}@{1}", miniGolfJson, miniRunnerJson);
    }

    /// <summary>
    /// Request "hardwareId@gameCenterId". In both the game and analytics databases, the
    /// hardware-only account is switched to the game-center id and its Hardware_Id cleared. Replies
    /// "1" even when no row matched.
    /// </summary>
    private string AssociateCamping(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        DatabaseManager.UpdateCol[] col0 = new DatabaseManager.UpdateCol[2];
        col0[0] = new DatabaseManager.UpdateCol("Hardware_Id", "NULL");
        col0[1] = new DatabaseManager.UpdateCol("GameCenter_Id", EncapsulateForDB(dataSplit[1]));
        DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "Player", col0, "Hardware_Id = " + EncapsulateForDB(dataSplit[0]) + " and GameCenter_Id IS NULL");
        DatabaseManager.UpdateRequest(DatabaseManager.DataBase.Analytics, "Player", col0, "Hardware_Id = " + EncapsulateForDB(dataSplit[0]) + " and GameCenter_Id IS NULL");
        return "1";
    }

    /// <summary>
    /// Returns the stored Matrix of the player with that Facebook_Id, or null when PlayerMap has no
    /// row; ManageReception then sends that null as the reply data.
    /// </summary>
    private string GetFriendMap(string data)
    {
        List<string> playerRes = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Facebook_Id = {0}", EncapsulateForDB(data)));
        List<string> r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Matrix", "PlayerMap", false, "Player_Id = " + playerRes[0]);
        if (r0.Count > 0)
        {
            return r0[0];
        }
        return null;
    }

    /// <summary>
    /// The select returns hero id and head set as consecutive list entries per row, so the loop
    /// steps by two: rows (3, capA) and (5, capB) give "3@capA@5@capB". No rows gives null.
    /// </summary>
    private string GetFriendHero(string data)
    {
        List<string> playerRes = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Facebook_Id = {0}", EncapsulateForDB(data)));
        List<string> r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Hero_id , Head_Set", "PlayerHero", false, "Player_Id = " + playerRes[0]);
        string ret = string.Empty;
        if (r0.Count > 0)
        {
            for (int i = 0; i < r0.Count; i = i + 2)
            {
                if (ret.Length > 0)
                    ret += "@";
                ret += r0[i] + "@" + r0[i + 1];
            }
            return ret;
        }
        return null;
    }

    /// <summary>
    /// Writes data into the current player's Facebook_Id when no account uses it yet or it already
    /// belongs to this player. Replies "-1" when another account holds it.
    /// </summary>
    private string FacebookSign(string data , int connectionId)
    {
        List<string> r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Facebook_Id = {0}", EncapsulateForDB(data)));
        List<string> p0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
        if (r0.Count == 0 || r0[0] == p0[0])
        {
            DatabaseManager.UpdateCol[] col = new DatabaseManager.UpdateCol[1];
            col[0] = new DatabaseManager.UpdateCol("Facebook_Id", EncapsulateForDB(data));
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "Player", col, "Id = " + p0[0]);
            return "1";
        }

        return "-1";
    }

    /// <summary>
    /// Deletes the PlayerVisit rows in both directions between the current player and the player
    /// with that Facebook_Id.
    /// </summary>
    private string RemoveFriend(string data, int connectionId)
    {
        List<string> p1 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
        List<string> p0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Facebook_Id = {0}", EncapsulateForDB(data)));

        DatabaseManager.DeleteRequest(DatabaseManager.DataBase.GameBase, "PlayerVisit", "Player_Id=" + p1[0] + " AND Visit_Id=" + p0[0]);
        DatabaseManager.DeleteRequest(DatabaseManager.DataBase.GameBase, "PlayerVisit", "Player_Id=" + p0[0] + " AND Visit_Id=" + p1[0]);
        return "1";
    }

    /// <summary>
    /// Deletes the invitation that the player named by data sent to the current player. Player_Id
    /// is the sender and Friend_Id the receiver, as LaunchInvit inserts them.
    /// </summary>
    private string CancelInvite(string data, int connectionId)
    {
        List<string> p0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
        List<string> p1 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Facebook_Id = {0}", EncapsulateForDB(data)));
        DatabaseManager.DeleteRequest(DatabaseManager.DataBase.GameBase, "PlayerInvitation", "Player_Id=" + p1[0] + " AND Friend_Id=" + p0[0]);
        return "1";
    }

    /// <summary>
    /// A numeric request is treated as a Player Id, whose Facebook_Id is looked up; anything else
    /// is used as a Facebook_Id and checked to exist. Either way, LaunchInvit receives a
    /// Facebook_Id. Without UseDB it replies "1" and does nothing.
    /// </summary>
    private string InvitFriend(string data, int connectionId)
    {
        if (!UseDB) return "1";
        int id = 0;
        if (int.TryParse(data, out id))
        {
            List<string> r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Facebook_Id", "Player", false, "Id = " + id);
            if (r0[0].Length > 0)
            {
                return LaunchInvit(r0[0], connectionId);
            }
        }
        else
        {
            List<string> r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, "Facebook_Id = " + EncapsulateForDB(data));
            if (r0[0].Length > 0)
            {
                return LaunchInvit(data, connectionId);
            }
        }
        return "0";
    }

    /// <summary>
    /// r0 holds the sender's Id and Facebook_Id, and r1 the receiver's Id, Hardware_Id and
    /// Facebook_Id, as flat lists. An existing invitation from sender to receiver ends with "0".
    /// Otherwise a PlayerInvitation row is inserted, and an online receiver is sent an Invitation
    /// message carrying the sender's Facebook_Id. The reply is "0" on both paths.
    /// </summary>
    private string LaunchInvit(string data, int connectionId)
    {
        List<string> r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id, Facebook_Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
        List<string> r1 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id, Hardware_Id, Facebook_Id", "Player", false, "Facebook_Id=" + EncapsulateForDB(data));
        List<string> r2 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "PlayerInvitation", false, "Player_Id=" + r0[0] + " AND Friend_Id=" + r1[0]);
        if (r2.Count > 0)
        {
            return "0"; //already invit
        }

        string[] col = new string[2] { r0[0], r1[0] };
        DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerInvitation", col);

        int otherPlayerId = PlayerIsConnected(r1[1], r1[2]);
        if (otherPlayerId != -1)
        {
            Send(otherPlayerId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.Invitation, r0[1], false);
        }

        return "0";
    }

    /// <summary>
    /// Returns the first connection whose loaded profile's pID equals either id, or -1. Null
    /// placeholders are skipped.
    /// </summary>
    private int PlayerIsConnected(string hId, string fID)
    {
        foreach (KeyValuePair<int, PlayerProfile> p in networkMap)
        {
            if (p.Value != null && (p.Value.pID == hId || p.Value.pID == fID))
            {
                AddColorTextInLog("PlayerIsConnected : already Connected " + p.Key, LogType.Warning);
                return p.Key;
            }
        }
        AddColorTextInLog("PlayerIsConnected : new connection", LogType.Log);
        return -1;
    }

    /// <summary>
    /// Accepts an invitation from the player whose Facebook_Id is data. It inserts a PlayerVisit
    /// row from the current player to them and deletes their invitation, then replies with
    /// SocialPlayer JSON holding their level from PlayerXP and stars from PlayerStar. Replies "0"
    /// when UseDB is off or either player is missing.
    /// </summary>
    private string AcceptFriends(string data, int connectionId)
    {
        if (!UseDB) return "0";
        List<string> r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id, Hardware_Id", "Player", false, "Facebook_Id = " + EncapsulateForDB(data));
        List<string> p0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id, Facebook_Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
        if (r0.Count > 0 && p0.Count > 0)
        {
            // The same fixed date and the count 3 go into both the visit row and the returned
            // SocialPlayer, so the database and the client start from the same values.
            DateTime time = new DateTime(1753, 1, 1, 0, 0, 0);
            string[] col = new string[4] { p0[0], r0[0], 3.ToString(), EncapsulateForDB(time.ToString("s")) };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "PlayerVisit", col);
            DatabaseManager.DeleteRequest(DatabaseManager.DataBase.GameBase, "PlayerInvitation", "Player_Id =" + r0[0] + " AND Friend_Id = " + p0[0]);
            Social.SocialPlayer newFriend = new Social.SocialPlayer();
            newFriend.playerId = int.Parse(r0[0]);
            newFriend.facebookId = data;
            newFriend.giftCollected = 3;
            newFriend.LastVisit = time;
            newFriend.dateBinary = time.ToBinary();
            List<string> r1 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Lvl", "PlayerXP", false, "Player_Id=" + r0[0]);
            newFriend.friendLvl = int.Parse(r1[0]);
            List<string> r2 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Number_Star", "PlayerStar", false, "Player_Id=" + r0[0]);
            newFriend.nbStars = int.Parse(r2[0]);

            return ReturnJSONToString(newFriend);
        }
        else
        {
            return "0";
        }
    }

    /// <summary>
    /// Request "kind@value", recorded only with UseDB. Minigame logs a first launch once per player
    /// and minigame; PetanqueTuto inserts a 0 or 1 row on each call; PetanqueTheme counts uses per
    /// theme. Unknown kinds and UseDB off reply "1"; a missing player, minigame or theme replies
    /// "0".
    /// </summary>
    private string AnalyticsRequest(string data, int connId)
    {
        if (UseDB)
        {
            string[] dataSplit = data.Split('@');
            List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connId].pID)));
            if (playerRes0 == null || playerRes0.Count == 0)
            {
                AddColorTextInLog(connId, "AnalyticsRequest : Cannot find player_Id in DB", LogType.Error);
                return "0";
            }
            switch (dataSplit[0])
            {
                case "Minigame":
                    {
                        List<string> minigameRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "MiniGame", false, "Name = " + EncapsulateForDB(dataSplit[1]));
                        if (minigameRes0 == null || minigameRes0.Count == 0)
                        {
                            AddColorTextInLog(connId, "AnalyticsRequest : Cannot find minigame_Id in DB", LogType.Error);

                            return "0";
                        }
                        List<string> result = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "PlayerMiniGameFirstLaunch", false, "Player_Id = " + playerRes0[0] + " AND Minigame_Id = " + minigameRes0[0]);
                        if (result.Count == 0)
                        {
                            //no record fond
                            string[] col = new string[4] { playerRes0[0], minigameRes0[0], networkMap[connId].PlayerSave.player.levelCamping.ToString(), networkMap[connId].analytics.Nb_Session.ToString() };
                            DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "PlayerMiniGameFirstLaunch", col);
                        }
                        break;
                    }
                case "PetanqueTuto":
                    {
                        bool b = bool.Parse(dataSplit[1]);
                        string[] col = new string[2]{playerRes0[0], Convert.ToByte(b).ToString()};
                        DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "PlayerPetanqueTutorial", col);
                        break;
                    }
                case "PetanqueTheme":
                    {
                        List<string> petanqueThemeRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Id", "PetanqueTheme", false, "Name = " + EncapsulateForDB(dataSplit[1]));
                        if (petanqueThemeRes0 == null || petanqueThemeRes0.Count == 0)
                        {
                            AddColorTextInLog(connId, "AnalyticsRequest : Cannot find petanqueTheme_Id in DB", LogType.Error);

                            return "0";
                        }
                        List<string> result = DatabaseManager.SelectRequest(DatabaseManager.DataBase.Analytics, "Nb", "PlayerPetanqueTheme", false, "Player_Id = " + playerRes0[0] + " AND Theme_Id = " + petanqueThemeRes0[0]);
                        if (result.Count > 0 && result[0].Length > 0) //exist do update
                        {
                            DatabaseManager.UpdateCol[] cols = new DatabaseManager.UpdateCol[1];
                            cols[0] = new DatabaseManager.UpdateCol("Nb", (int.Parse(result[0]) + 1).ToString());
                            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.Analytics, "PlayerPetanqueTheme", cols, "Player_Id = " + playerRes0[0] + " AND Theme_Id = " + petanqueThemeRes0[0]);
                        }
                        else //new record
                        {
                            string[] col = new string[3] { playerRes0[0], petanqueThemeRes0[0], 1.ToString() };
                            DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "PlayerPetanqueTheme", col);
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        return "1";
    }

    /// <summary>
    /// Accepts only whole numbers of 0 or more. freePopulation is not lowered to the new maximum
    /// here; only UpdatePop caps it.
    /// </summary>
    private string SetMaxPop(string data, int connectionId)
    {
        int max = 0;

        if (int.TryParse(data, out max) && max >= 0)
        {
            networkMap[connectionId].PlayerSave.player.maxPopulation = max;
            return "1";
        }
        return "0";
    }

    /// <summary>
    /// Request "name" or "name@lvl"; a level that fails to parse stays 0, meaning any level.
    /// Replies with the item's JSON after the add, found with the same name and level rule.
    /// </summary>
    private string AddObjectInInventory(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        int lvl = 0;
        if (dataSplit.Length > 1)
        {
            int.TryParse(dataSplit[1], out lvl);
        }
        AddInventoryItem(dataSplit[0], networkMap[connectionId].inventory, lvl);
        CityBuilderInventory.Item item = lvl == 0 ? networkMap[connectionId].inventory.InventoryItem.Find(x => x.Name == dataSplit[0]) : networkMap[connectionId].inventory.InventoryItem.Find(x => x.Name == dataSplit[0] && x.Lvl == lvl);
        return ReturnJSONToString(item);
    }

    /// <summary>
    /// Same request form as AddObjectInInventory. Replies "1" when an item was removed or
    /// decremented, "0" when nothing matched.
    /// </summary>
    private string RemoveObjectFromInventory(string data, int connectionId)
    {
        string[] dataSplit = data.Split('@');
        int lvl = 0;
        if (dataSplit.Length > 1)
        {
            int.TryParse(dataSplit[1], out lvl);
        }
        if (RemoveItemFromInventory(dataSplit[0], networkMap[connectionId].inventory, lvl))
        {
            return "1";
        }
        return "0";
    }

    //Petanque IA module for online (confrontation) mode 
    private string UpdatePetanqueResult(string data, int connectionId)
    {
        // Request "aiIndex@won". A win adds one to l_IAWin at that index, a loss changes nothing,
        // and the reply is "1" either way.
        string[] dataSplit = data.Split('@');
        int aIid = int.Parse(dataSplit[0]);
        bool playerWin = bool.Parse(dataSplit[1]);
        if (playerWin)
            networkMap[connectionId].petanqueProfile.PetanqueIA.l_IAWin[aIid].nbWin++;

        return "1";
    }

    /// <summary>
    /// Reads the Request from the message and passes it to ManageReception with the sender's
    /// connection id.
    /// </summary>
    private void OnReceiptRequest(NetworkMessage netMsg)
    {
        NetworkLowAPI.Request r = new NetworkLowAPI.Request();
        r.Deserialize(netMsg.reader);
        ManageReception(r, netMsg.conn.connectionId);
    }

    /// <summary>
    /// Request data is "hardwareId@gameCenterId", with the literal NULL standing for the missing
    /// one. Finds or creates the account, then gets the profile built or loaded off the main
    /// thread.
    /// </summary>
    private void NewUser(int connectionId, string data)
    {
        string[] dataSplit = data.Split('@');
        // The null placeholder marks the connection as known while its profile is built. Add
        // throws if the id is already mapped; ManageReception checks for that before calling.
        networkMap.Add(connectionId, null);
        List<string> r;
        string hId = string.Empty;
        // A hardware id only matches accounts with no game-center id, and a game-center id only
        // matches accounts with no hardware id.
        if (dataSplit[0] == "NULL")
        {
            r = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("GameCenter_Id = {0} AND Hardware_Id IS NULL", EncapsulateForDB(dataSplit[1])));
        }
        else
        {
            r = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} AND GameCenter_Id IS NULL", EncapsulateForDB(dataSplit[0])));
        }

        // No account found: the Player row is inserted into both databases, selected again for its
        // Id, and a ThreadedNewUserTask is queued. FixedUpdate starts that task and sends
        // ProfilIsReady once it completes.
        if (r == null || r.Count == 0)
        {
            AddColorTextInLog("NewUser : Cannot find player_Id in DB, new profile", LogType.Assert);
            // A NULL id becomes a null column value instead of a quoted string; the third column
            // is left null.
            string[] col = { dataSplit[0] != "NULL" ? EncapsulateForDB(dataSplit[0]) : null, dataSplit[1] != "NULL" ? EncapsulateForDB(dataSplit[1]) : null, null };
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.GameBase, "Player", col);
            DatabaseManager.InsertRequest(DatabaseManager.DataBase.Analytics, "Player", col);
            if (dataSplit[0] == "NULL")
            {
                hId = dataSplit[1];
                r = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("GameCenter_Id = {0} AND Hardware_Id IS NULL", EncapsulateForDB(dataSplit[1])));
            }
            else
            {
                hId = dataSplit[0];
                r = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} AND GameCenter_Id IS NULL", EncapsulateForDB(dataSplit[0])));
            }

            ManualResetEvent doneEvent = new ManualResetEvent(false);
            ThreadedNewUserTask task = new ThreadedNewUserTask(this, doneEvent, connectionId, hId, r[0]);
            _ThreadedNewUserTask.Enqueue(task);
        }
        else
        {
            // Existing account: the master server is asked with "connectionId@playerDbId", and its
            // PlayerCanLoad answer, handled in ManageReceptionMasterServer, starts the load.
            Send(m_ConnectionId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.PlayerCanLoad, connectionId + "@" + r[0], true);
        }
    }

    /// <summary>
    /// Queues a load task. FixedUpdate starts it and sends ProfilIsReady once its DoneEvent is
    /// signalled.
    /// </summary>
    private void PlayerLoadThread(int connectionId, string pID)
    {
        ManualResetEvent doneEvent = new ManualResetEvent(false);
        ThreadedLoadTask task = new ThreadedLoadTask(this, doneEvent, connectionId, pID);
        _ThreadedLoadTask.Enqueue(task);
    }

    /// <summary>
    /// Chooses what daily combo to send. Below tutorial step 69 nothing is offered ("-1"). On the
    /// same calendar day as the last disconnection, it sends "-1" if today's reward was collected
    /// and offers it otherwise. Otherwise, a collected reward within a day of the disconnection
    /// extends the streak; any other case restarts it at 0. Both of those branches clear status and
    /// offer the reward.
    /// </summary>
    private void CheckDailyCombo(int connectionId)
    {
        if (networkMap[connectionId].PlayerSave.player.currentStepTuto < 69)
        {
            SendDailyCombo(connectionId, "-1");
            return;
        }
        // Date.ToString("s") has a zeroed time part, so this is a same-day comparison: 9 am and 2
        // pm on one day match.
        if (networkMap[connectionId].timers.DisconnectionDate.Date.ToString("s") == DateTime.Today.ToString("s"))
        {
            if (networkMap[connectionId].dailyCombo.status)
            {
                SendDailyCombo(connectionId, "-1");
            }
            else
            {
                SendDailyCombo(connectionId, string.Empty);
            }
        }
        else if (DateTime.Today - networkMap[connectionId].timers.DisconnectionDate <= TimeSpan.FromDays(1) && networkMap[connectionId].dailyCombo.status)
        {
            // DateTime.Today is midnight, so a disconnection at 18:00 yesterday is 6 hours back
            // and counts, while one at 23:00 two days ago is 25 hours back and does not.
            networkMap[connectionId].dailyCombo.consecutiveDays++;
            networkMap[connectionId].dailyCombo.status = false;
            SendDailyCombo(connectionId, string.Empty);
        }
        else
        {
            networkMap[connectionId].dailyCombo.consecutiveDays = 0;
            networkMap[connectionId].dailyCombo.status = false;
            SendDailyCombo(connectionId, string.Empty);
        }
    }

    /// <summary>
    /// Sends the daily-combo message, which is always "-1" when UseDB is off. For an empty d it
    /// builds "1@set@day@rewards@gift@streak" on a random-gift day and "0@set@day@rewards@streak"
    /// otherwise. Here rewards is every reward JSON of the set joined by '@'.
    /// </summary>
    private void SendDailyCombo(int connectionId, string d)
    {
        if (UseDB == false) d = "-1";
        string json = d;
        if (json.Length == 0)
        {
            int nbConsDays = networkMap[connectionId].dailyCombo.consecutiveDays;
            // Set and day come from the streak, with set 0's reward count used as every set's
            // length. With 7 rewards and 3 sets, streak 9 gives set 1, day 2. Streak 30 gives set
            // 4, clamped to 2, and day 2, so the last set repeats.
            int currentSetIndex = Mathf.FloorToInt(nbConsDays / dailyCombo[0].Reward.rewards.Count);
            if (currentSetIndex >= dailyCombo.Count)
                currentSetIndex = dailyCombo.Count - 1;
            int currentDayIndex = nbConsDays % dailyCombo[0].Reward.rewards.Count;
            if (dailyCombo[currentSetIndex].Reward.rewards[currentDayIndex].reward.id == DailyCombo.DayReward.TypeOfReward.RandomGift)
            {
                // Weighted draw: each gift's percent is subtracted from the random value until the
                // value falls below the next percent. With percents 0.5, 0.3, 0.2 and a draw of
                // 0.65, the first is skipped (0.15 left) and the second is chosen.
                float prob = UnityEngine.Random.Range(0, 1f);
                int i = 0;
                for (; i < dailyCombo[currentSetIndex].Gifts.Count; ++i)
                {
                    if (prob < dailyCombo[currentSetIndex].Gifts[i].gift.percent)
                        break;
                    prob -= dailyCombo[currentSetIndex].Gifts[i].gift.percent;
                }
                string serializeReward = rewardCustomSerialization(dailyCombo[currentSetIndex].Reward);
                string serializeGift = giftCustomSerialization(dailyCombo[currentSetIndex].Gifts[i].gift);
                json = "1@" + currentSetIndex + "@" + currentDayIndex + "@" + serializeReward + "@" + serializeGift + "@" + networkMap[connectionId].dailyCombo.consecutiveDays;
            }
            else
            {
                string serializeReward = rewardCustomSerialization(dailyCombo[currentSetIndex].Reward);
                json = "0@" + currentSetIndex + "@" + currentDayIndex + "@" + serializeReward + "@" + networkMap[connectionId].dailyCombo.consecutiveDays;
            }
        }
        Send(connectionId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.DailyCombo, json, false);
    }

    private string giftCustomSerialization(DailyCombo.RandomGift.Gift gift)
    {
        string r = string.Empty;
        r += ReturnJSONToString(gift);
        return r;
    }

    /// <summary>
    /// Joins each day's reward JSON with '@', so a set of 7 rewards adds 6 separators inside the
    /// daily-combo message. The receiver needs the reward count to split it correctly.
    /// </summary>
    private string rewardCustomSerialization(DailyCombo.lDayReward reward)
    {
        string r = string.Empty;
        for (int i = 0; i < reward.rewards.Count; ++i)
        {
            r += ReturnJSONToString(reward.rewards[i].reward);
            if (i < reward.rewards.Count - 1)
                r += "@";
        }
        return r;
    }
    /// <summary>
    /// Builds the starting inventory the same way StartServer builds BaseInventoryJSON, but returns
    /// a new object on each call.
    /// </summary>
    private CityBuilderInventory newInventory()
    {
        CityBuilderInventory newInventory = null;
        newInventory = new CityBuilderInventory();
        newInventory.InventoryItem = new List<CityBuilderInventory.Item>();
        foreach (string s in NewGameData.IdObjInventory)
        {
            AddInventoryItem(s, newInventory, 1);
        }
        return newInventory;
    }

    /// <summary>
    /// Starting wallet: Soft, Hard and Smiley amounts from NewGameData, and Energy at 0, added in
    /// that list order.
    /// </summary>
    private Currencies newCurrencieSave()
    {
        Currencies newCurrencieSave = null;
        newCurrencieSave = new Currencies();
        Currencies.LocalCurrency newSoft = new Currencies.LocalCurrency();
        newSoft.Id = Currencies.TypeOfCurrency.Soft;
        newSoft.Amount = NewGameData.baseSc;
        newCurrencieSave.listOfCurrency.Add(newSoft);

        Currencies.LocalCurrency newHard = new Currencies.LocalCurrency();
        newHard.Id = Currencies.TypeOfCurrency.Hard;
        newHard.Amount = NewGameData.baseHc;
        newCurrencieSave.listOfCurrency.Add(newHard);

        Currencies.LocalCurrency newSmiley = new Currencies.LocalCurrency();
        newSmiley.Id = Currencies.TypeOfCurrency.Smiley;
        newSmiley.Amount = NewGameData.baseSmiley;
        newCurrencieSave.listOfCurrency.Add(newSmiley);

        Currencies.LocalCurrency newEnergy = new Currencies.LocalCurrency();
        newEnergy.Id = Currencies.TypeOfCurrency.Energy;
        newEnergy.Amount = 0;
        newCurrencieSave.listOfCurrency.Add(newEnergy);

        return newCurrencieSave;
    }

    /// <summary>
    /// Create a new CityBuilderBuildingInGrid from the base buildings grid plot
    /// </summary>
    /// <returns> the new CityBuilderBuildingInGrid </returns>
    private CityBuilderBuildingInGrid newBuildingData()
    {
        CityBuilderBuildingInGrid buildlingD = new CityBuilderBuildingInGrid();
        buildlingD.ListPlotBuilding = new List<CityBuilderBuildingInGrid.PlotBuilding>();
        // Reads a fixed six plot files, PlotBuilding0 to PlotBuilding5, whereas StartServer reads
        // as many as fakeGrid has plots.
        for (int i = 0; i < 6; ++i)
        {
            string path = "City Builder/XML/BaseMap/PlotBuilding" + i;
            CityBuilderBuildingInGrid.PlotBuilding defaultBuildlingP = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>(path);
            buildlingD.ListPlotBuilding.Add(defaultBuildlingP);
        }
        return buildlingD;
    }

    /// <summary>
    /// Brings the database in line with a profile just reset to a checkpoint. It empties the stored
    /// inventory column, sets the city tutorial value to 0, and rewrites each PlayerMission row:
    /// completed missions get Progress -1 and State 2, stocked ones get countValide and active as 0
    /// or 1. It then deletes the player's hero, first-launch and hard-currency analytics rows. A
    /// mission with no Mission row stops the method before any later updates and deletes.
    /// </summary>
    private void RestoreCityTutoErase(int connectionId)
    {
        if (UseDB)
        {
            List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
            if (playerRes0 == null || playerRes0.Count == 0)
            {
                AddColorTextInLog(connectionId, "RestoreCityTutoErase : Cannot find player_Id in DB", LogType.Error);
                return;
            }
            string filter = string.Format("Player_Id = {0}", playerRes0[0]);
            DatabaseManager.UpdateCol[] col = new DatabaseManager.UpdateCol[1];
            col[0] = new DatabaseManager.UpdateCol("inventory", "''");
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerInventory", col, filter);
            DatabaseManager.UpdateCol[] colT = new DatabaseManager.UpdateCol[1];
            colT[0] = new DatabaseManager.UpdateCol("City", "0");
            DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerTutorial", colT, filter);
            foreach (string e in networkMap[connectionId].PlayerSave.player.MissionComplete)
            {
                List<string> result0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "id", "Mission", false, "Name=" + EncapsulateForDB(e));
                if (result0 == null || result0.Count == 0)
                {
                    AddColorTextInLog(connectionId, "RestoreCityTutoErase : Cannot find mission_Id in DB", LogType.Error);

                    return;
                }
                DatabaseManager.UpdateCol[] colUpdt = new DatabaseManager.UpdateCol[2];
                colUpdt[0] = new DatabaseManager.UpdateCol("Progress", (-1).ToString());
                colUpdt[1] = new DatabaseManager.UpdateCol("State", 2.ToString());
                DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerMission", colUpdt, filter + " AND Mission_Id = " + result0[0]);
            }
            foreach (CityBuilderMissionSaveData e in networkMap[connectionId].PlayerSave.player.MissionsStock)
            {
                List<string> result1 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "id", "Mission", false, "Name=" + EncapsulateForDB(e.ID));
                if (result1 == null || result1.Count == 0)
                {
                    AddColorTextInLog(connectionId, "RestoreCityTutoErase : Cannot find mission_Id in DB", LogType.Error);
                    return;
                }
                DatabaseManager.UpdateCol[] colUpdt = new DatabaseManager.UpdateCol[2];
                colUpdt[0] = new DatabaseManager.UpdateCol("Progress", e.countValide.ToString());
                colUpdt[1] = new DatabaseManager.UpdateCol("State", Convert.ToByte(e.active).ToString());
                DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerMission", colUpdt, filter + " AND Mission_Id = " + result1[0]);
            }

            List<string> playerRes1 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
            if (playerRes1 == null || playerRes1.Count == 0)
            {
                AddColorTextInLog(connectionId, "RestoreCityTutoErase : Cannot find player_Id in DB", LogType.Error);
                return;
            }
            string filter2 = string.Format("Player_Id = {0}", playerRes1[0]);
            DatabaseManager.DeleteRequest(DatabaseManager.DataBase.Analytics, "PlayerHeroPurchased", filter2);
            DatabaseManager.DeleteRequest(DatabaseManager.DataBase.Analytics, "PlayerMiniGameFirstLaunch", filter2);
            DatabaseManager.DeleteRequest(DatabaseManager.DataBase.Analytics, "PlayerItemHC", filter2);
        }
    }

    /// <summary>
    /// Resets the profile to the checkpoint 0 files: save, currencies, inventory, plot 0 buildings,
    /// the base grid, and an emergency timer of 600. The profile is replaced before
    /// RestoreCityTutoErase runs, so that method sees the checkpoint's missions. The player's
    /// PlayerMission rows are deleted both before and after that call.
    /// </summary>
    private void RestoreFirstPart(int connectionId)
    {
        AddColorTextInLog(connectionId, "RestoreFirstPart : restart save for " + networkMap[connectionId].pID, LogType.Assert);
        networkMap[connectionId].PlayerSave = XMLManager.OpenXml<CityBuilderPlayerSave>("City Builder/XML/CheckPoint0/CityBuilderSavePlayer_1");
        networkMap[connectionId].currencies = XMLManager.OpenXml<Currencies>("City Builder/XML/CheckPoint0/Currencies_1");
        networkMap[connectionId].inventory = XMLManager.OpenXml<CityBuilderInventory>("City Builder/XML/CheckPoint0/CityBuilderInventory_1");
        networkMap[connectionId].buildings.ListPlotBuilding[0] = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>("City Builder/XML/CheckPoint0/PlotBuilding0_1");
        networkMap[connectionId].timers.TimeRemainingForEmergency = 600;
        string path0 = "City Builder/XML/BaseMap/fakeGrid";
        networkMap[connectionId].map = XMLManager.OpenXml<CityBuilderGrid>(path0);
        if (UseDB)
        {
            List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
            if (playerRes0 == null || playerRes0.Count == 0)
            {
                AddColorTextInLog(connectionId, "RestoreCityTutoErase : Cannot find player_Id in DB", LogType.Error);
                return;
            }
            string filter = string.Format("Player_Id = {0}", playerRes0[0]);
            DatabaseManager.DeleteRequest(DatabaseManager.DataBase.GameBase, "PlayerMission", filter);
        }
        RestoreCityTutoErase(connectionId);

        if (UseDB)
        {
            List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
            if (playerRes0 == null || playerRes0.Count == 0)
            {
                AddColorTextInLog(connectionId, "RestoreCityTutoErase : Cannot find player_Id in DB", LogType.Error);
                return;
            }
            string filter = string.Format("Player_Id = {0}", playerRes0[0]);
            DatabaseManager.DeleteRequest(DatabaseManager.DataBase.GameBase, "PlayerMission", filter);
        }
    }

    /// <summary>
    /// Same as RestoreFirstPart but with the checkpoint 1 files, including a saved grid. It leaves
    /// the emergency timer unchanged and does not delete PlayerMission rows.
    /// </summary>
    private void RestoreSecondPart(int connectionId)
    {
        AddColorTextInLog(connectionId, "RestoreSecondPart : restart checkpoint 1 for " + networkMap[connectionId].pID, LogType.Assert);
        networkMap[connectionId].PlayerSave = XMLManager.OpenXml<CityBuilderPlayerSave>("City Builder/XML/CheckPoint1/CityBuilderSavePlayer_1");
        networkMap[connectionId].currencies = XMLManager.OpenXml<Currencies>("City Builder/XML/CheckPoint1/Currencies_1");
        networkMap[connectionId].inventory = XMLManager.OpenXml<CityBuilderInventory>("City Builder/XML/CheckPoint1/CityBuilderInventory_1");
        networkMap[connectionId].buildings.ListPlotBuilding[0] = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>("City Builder/XML/CheckPoint1/PlotBuilding0_1");
        networkMap[connectionId].map = XMLManager.OpenXml<CityBuilderGrid>("City Builder/XML/CheckPoint1/CityBuilderGrid_1");
        RestoreCityTutoErase(connectionId);
    }

    /// <summary>
    /// Checkpoint 2 counterpart of RestoreSecondPart, with the same steps and different files.
    /// </summary>
    private void RestoreThirdPart(int connectionId)
    {
        AddColorTextInLog(connectionId, "RestoreThirdPart : restart checkpoint 2 for " + networkMap[connectionId].pID, LogType.Assert);
        networkMap[connectionId].PlayerSave = XMLManager.OpenXml<CityBuilderPlayerSave>("City Builder/XML/CheckPoint2/CityBuilderSavePlayer_1");
        networkMap[connectionId].currencies = XMLManager.OpenXml<Currencies>("City Builder/XML/CheckPoint2/Currencies_1");
        networkMap[connectionId].inventory = XMLManager.OpenXml<CityBuilderInventory>("City Builder/XML/CheckPoint2/CityBuilderInventory_1");
        networkMap[connectionId].buildings.ListPlotBuilding[0] = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>("City Builder/XML/CheckPoint2/PlotBuilding0_1");
        networkMap[connectionId].map = XMLManager.OpenXml<CityBuilderGrid>("City Builder/XML/CheckPoint2/CityBuilderGrid_1");
        RestoreCityTutoErase(connectionId);
    }

    /// <summary>
    /// Only game-center logins ("NULL@id") are checked against existing connections by pID;
    /// hardware logins return -1 here.
    /// </summary>
    private int YetConnected(string data)
    {
        string[] dataSplit = data.Split('@');
        if (dataSplit[0] != "NULL")
        {
            return -1;
        }

        foreach (KeyValuePair<int, PlayerProfile> p in networkMap)
        {
            if (p.Value != null && p.Value.pID == dataSplit[1])
            {
                return p.Key;
            }
        }
        return -1;
    }

    private void ProcessProfilToExport()
    {
    }

    private void ProcessProfilFromImport()
    {
    }

    /// <summary>
    /// After waitTime (0 when called from OnDisconnectClient), removes the profile from networkMap,
    /// converts it with ProcessToExport and queues the export task. FixedUpdate starts that task
    /// and reports PlayerExportEnded to the master server. The ContainsKey check makes a repeated
    /// disconnect for the same id export only once.
    /// </summary>
    private IEnumerator DelayToExport(float waitTime, int connectionId, bool shutdown)
    {
        yield return new WaitForSeconds(waitTime);
        if (networkMap.ContainsKey(connectionId))
        {
            PlayerProfile pP = networkMap[connectionId];
            networkMap.Remove(connectionId);
            ManualResetEvent doneEvent = new ManualResetEvent(false);
            ProfileWrapper.PlayerProfileWrapper pPW = profileWrapper.ProcessToExport(pP);
            ThreadedExportTask tET = new ThreadedExportTask(this, doneEvent, connectionId, pP.pID, pPW);
            _ThreadedExportTask.Enqueue(tET);
            AddColorTextInLog("Client Disconnected with Id = " + connectionId, LogType.Exception);
            yield break;
        }
    }

    /// <summary>
    /// Waits waitTime seconds, then queues the load. ManageReceptionMasterServer uses 15 s when the
    /// master server reports firsto as 0.
    /// </summary>
    private IEnumerator DelayLoadThread(float waitTime, int connectionId, string pID)
    {
        bool disco = false;
        yield return new WaitForSeconds(waitTime);
        if (disco == false)
        {
            disco = true;
            PlayerLoadThread(connectionId, pID);
            yield break;
        }
    }

    /// <summary>
    /// Handles requests from the master server, logging each one with its data first.
    /// </summary>
    protected void ManageReceptionMasterServer(NetworkLowAPI.Request r, int connectionId)
    {
        string msg = string.Format("Manage {0}...", r.Id);
        if (!string.IsNullOrEmpty(r.Data))
        {
            msg += string.Format(" with Data :\n{0}", r.Data);
        }
        AddColorTextInLog(msg, LogType.Log);
        string[] dataSplit;
        switch (r.Id)
        {
            case NetworkLowAPI.Request.TypeOfRequest.ServerData:
            case NetworkLowAPI.Request.TypeOfRequest.Connection:
                // ServerData and Connection both get the reply "IP@Port@maxConnections".
                Send(connectionId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.ServerData, IP + "@" + Port + "@" + maxDefaultConnection, true);
                break;

            // Drops the master-server link and marks its host id as -1.
            case NetworkLowAPI.Request.TypeOfRequest.Disconnection:
                byte e;
                UnityEngine.Networking.NetworkTransport.Disconnect(m_MasterServerHostId, m_ConnectionId, out e);
                m_MasterServerHostId = -1;
                break;

            case NetworkLowAPI.Request.TypeOfRequest.BroadCast:
                // Broadcast data "shutdown@seconds" arms the countdown in Update, so "shutdown@30"
                // shuts the server down about 30 s later. The message is relayed unchanged to
                // every connection in networkMap.
                dataSplit = r.Data.Split('@');
                if (dataSplit[0].ToLower() == "shutdown")
                {
                    _OnShutdownTimer = true;
                    _ShutdownTimer = float.Parse(dataSplit[1]);
                }
                foreach (KeyValuePair<int, PlayerProfile> pair in networkMap)
                {
                    Send(pair.Key, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.BroadCast, r.Data, false);
                }
                break;

            case NetworkLowAPI.Request.TypeOfRequest.PlayerCanLoad:
                // Data is "firsto@connectionId@playerDbId". The select returns Hardware_Id then
                // GameCenter_Id as a flat list, so pID is the hardware id unless it is empty.
                // firsto 0 delays the load by 15 s; any other value loads at once.
                dataSplit = r.Data.Split('@');
                int firsto = int.Parse(dataSplit[0]);
                int connectionID = int.Parse(dataSplit[1]);
                List<string> playerRes0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Hardware_Id, GameCenter_Id", "Player", false, "id=" + dataSplit[2]);
                string pID = (playerRes0[0] == string.Empty ? playerRes0[1] : playerRes0[0]);
                if (firsto == 0)
                {
                    StartCoroutine(DelayLoadThread(15f, connectionID, pID));
                }
                else
                {
                    PlayerLoadThread(connectionID, pID);
                }

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Adds frame time while a shutdown is pending. Once the time has elapsed, it shuts down and
    /// clears the countdown so a later broadcast can arm it again.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (_OnShutdownTimer)
        {
            if (_STime < _ShutdownTimer)
            {
                _STime += Time.deltaTime;
            }
            else
            {
                ShutDown();

                _OnShutdownTimer = false;
                _STime = 0;
                _ShutdownTimer = 0;
            }
        }
    }

    /// <summary>
    /// Handles one client request. The reply type starts as Connection with empty data, each case
    /// sets type and data, and a single Send at the end answers. Requests with no case, and
    /// Disconnection, therefore get an empty Connection reply. A duplicate Connection,
    /// GetFriendBuildingInGrid and DailyCombo return early instead. Most cases read
    /// networkMap[connectionId] and need the loaded profile, not NewUser's null placeholder.
    /// </summary>
    protected override void ManageReception(NetworkLowAPI.Request r, int connectionId)
    {
        base.ManageReception(r, connectionId);
        NetworkLowAPI.Request.TypeOfRequest type = NetworkLowAPI.Request.TypeOfRequest.Connection;
        string data = string.Empty;
        string msg = string.Format("Manage {0}...", r.Id);
        if (!string.IsNullOrEmpty(r.Data))
        {
            msg += string.Format(" with Data :\n{0}", r.Data);
        }
        AddColorTextInLog(connectionId, msg, LogType.Log);

        switch (r.Id)
        {
            case NetworkLowAPI.Request.TypeOfRequest.Ping:
                type = NetworkLowAPI.Request.TypeOfRequest.Ping;
                data = DateTime.UtcNow.ToString();
                break;

            case NetworkLowAPI.Request.TypeOfRequest.Connection:

                // A first Connection either runs NewUser or, when YetConnected finds another
                // connection with this game-center id, sends Disconnect to that older connection
                // and returns. In that case there is no reply and the new connection is not
                // mapped.
                if (!networkMap.ContainsKey(connectionId))
                {
                    int o = YetConnected(r.Data);
                    if (o == -1)
                        NewUser(connectionId, r.Data);
                    else
                    {
                        Send(o, MsgType.Disconnect, null, false);
                        return;
                    }
                }
                type = NetworkLowAPI.Request.TypeOfRequest.Connection;
                data = string.Empty;
                break;

            case NetworkLowAPI.Request.TypeOfRequest.Version:
                type = NetworkLowAPI.Request.TypeOfRequest.Version;
                data = r.Data == GetVersion() ? "1" : "-1";
                break;

            // Start the specified active or static task to a specified hero or for none in particular
            // i.e; hero@task@[posX]@[posZ]@[date] | hero@task@[posX]@[posZ]@[posXb]@[posZb]@[date]
            case NetworkLowAPI.Request.TypeOfRequest.StartTask:
                type = NetworkLowAPI.Request.TypeOfRequest.StartTask;
                data = StartTask(r.Data, connectionId);
                break;

            // Change the Hat of the specified hero
            // i.e; hero@[hatName]
            case NetworkLowAPI.Request.TypeOfRequest.EquipeHat:
                type = NetworkLowAPI.Request.TypeOfRequest.EquipeHat;
                data = EquipeHat(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.MiniGameCup:
                type = NetworkLowAPI.Request.TypeOfRequest.MiniGameCup;
                data = MiniGameCup(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.FinishTask:
                type = NetworkLowAPI.Request.TypeOfRequest.FinishTask;
                data = FinishTask(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.CollectHero:
                type = NetworkLowAPI.Request.TypeOfRequest.CollectHero;
                data = CollectHero(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.UpdateStarsPlayerSave:
                type = NetworkLowAPI.Request.TypeOfRequest.UpdateStarsPlayerSave;
                data = UpdateStarsPlayerSave(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.StartMission:
                type = NetworkLowAPI.Request.TypeOfRequest.StartMission;
                data = StartMission(r.Data, connectionId);
                break;

            // To use when the player wants to place a building
            // i.e; type@width@height@currentPlot@posX@posZ@oldPosX@oldPosZ@[gridDataJSON]

            case NetworkLowAPI.Request.TypeOfRequest.Construct:
                type = NetworkLowAPI.Request.TypeOfRequest.Construct;
                data = StartConstruct(r.Data, connectionId);
                break;

            // To use when the player wants to destroy a building
            // i.e; type@width@height@currentPlot@posX@posZ[@gridDataJSON]
            case NetworkLowAPI.Request.TypeOfRequest.Destroy:
                type = NetworkLowAPI.Request.TypeOfRequest.Destroy;
                data = DestroyBuilding(r.Data, connectionId);
                break;

            // To use when the player wants to collect from a building
            // i.e; plotId@id@posX@posZ
            case NetworkLowAPI.Request.TypeOfRequest.Collect:
                type = NetworkLowAPI.Request.TypeOfRequest.Collect;
                data = CollectBuilding(r.Data, connectionId);
                break;

            // Update a mission of the player Save
            // i.e; missionId@countValide@active@finish
            case NetworkLowAPI.Request.TypeOfRequest.UpdateMission:
                type = NetworkLowAPI.Request.TypeOfRequest.UpdateMission;
                data = UpdateMission(r.Data, connectionId);
                break;

            // Validate a mission | Finish and Collect
            case NetworkLowAPI.Request.TypeOfRequest.ValidateMission:
                type = NetworkLowAPI.Request.TypeOfRequest.ValidateMission;
                data = ValidateMission(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.Buy:
                type = NetworkLowAPI.Request.TypeOfRequest.Buy;
                data = Buy(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.UpdateSaveMission:
                type = NetworkLowAPI.Request.TypeOfRequest.UpdateSaveMission;
                data = UpdateSaveMission(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.SetXp:
                type = NetworkLowAPI.Request.TypeOfRequest.SetXp;
                data = SetXp(r.Data, connectionId);
                break;

            // Get the plot grid of the player in a JSON format
            case NetworkLowAPI.Request.TypeOfRequest.Camping:
                type = NetworkLowAPI.Request.TypeOfRequest.Camping;
                data = ReturnJSONToString(networkMap[connectionId].map);
                break;

            // Get the player currency in a JSON format
            case NetworkLowAPI.Request.TypeOfRequest.Currency:
                type = NetworkLowAPI.Request.TypeOfRequest.Currency;
                data = ReturnJSONToString(networkMap[connectionId].currencies);
                break;

            // Get the player save in a JSON format
            case NetworkLowAPI.Request.TypeOfRequest.PlayerSave:
                type = NetworkLowAPI.Request.TypeOfRequest.PlayerSave;
                // Daily ad reset: when DailyAds is not today's midnight, all four ad step counters
                // return to 0, and the date and its binary form move to today. The MiniGolf,
                // Runner and Petanque requests run the same block before replying.
                if (networkMap[connectionId].PlayerSave.player.DailyAds.ToString("s") != System.DateTime.Today.ToString("s"))
                {
                    networkMap[connectionId].PlayerSave.player.DailyAds = System.DateTime.Today;
                    networkMap[connectionId].PlayerSave.player.dateAdsBinary = networkMap[connectionId].PlayerSave.player.DailyAds.ToBinary();
                    networkMap[connectionId].PlayerSave.player.CurrentStepAds = 0;
                    networkMap[connectionId].minigolfProfile.CurrentStepAdsGolf = 0;
                    networkMap[connectionId].runnerProfile.CurrentStepAdsRunner = 0;
                    networkMap[connectionId].petanqueProfile.CurrentStepAdsPetanque = 0;
                }
                data = ReturnJSONToString(networkMap[connectionId].PlayerSave);
                break;

            // init cd building
            case NetworkLowAPI.Request.TypeOfRequest.InitBuildingInGrid:
                // Request "plotIndex@buildingIndex". Cycle.Date is rebuilt from dateBinary before
                // serializing. The reply "plot@index@count@json" carries the plot's building count
                // next to the building JSON.
                string[] dataSplit = r.Data.Split('@');
                int plotIdx = int.Parse(dataSplit[0]);
                int bIdx = int.Parse(dataSplit[1]);
                type = NetworkLowAPI.Request.TypeOfRequest.InitBuildingInGrid;
                networkMap[connectionId].buildings.ListPlotBuilding[plotIdx].ListBuilding[bIdx].Cycle.Date = DateTime.FromBinary(networkMap[connectionId].buildings.ListPlotBuilding[plotIdx].ListBuilding[bIdx].Cycle.dateBinary);
                data = string.Format("{0}@{1}@{2}@{3}", plotIdx, bIdx, networkMap[connectionId].buildings.ListPlotBuilding[plotIdx].ListBuilding.Count, ReturnJSONToString(networkMap[connectionId].buildings.ListPlotBuilding[plotIdx].ListBuilding[bIdx]));
                break;
            case NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid:
                type = NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid;
                // The building JSON goes through SetBuildingInGrid without resend, so the reply is
                // "1".
                data = SetBuildingInGrid(DeserializeJSON<CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(r.Data), connectionId);
                break;

            // Get the player timers in a JSON format
            case NetworkLowAPI.Request.TypeOfRequest.PlayerTimers:
                type = NetworkLowAPI.Request.TypeOfRequest.PlayerTimers;
                data = ReturnJSONToString(networkMap[connectionId].timers);
                break;

            // Get the player inventory in a JSON format
            case NetworkLowAPI.Request.TypeOfRequest.Inventory:
                type = NetworkLowAPI.Request.TypeOfRequest.Inventory;
                data = ReturnJSONToString(networkMap[connectionId].inventory);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.AddInInventory:
                type = NetworkLowAPI.Request.TypeOfRequest.AddInInventory;
                data = AddObjectInInventory(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.RemoveFromInventory:
                type = NetworkLowAPI.Request.TypeOfRequest.RemoveFromInventory;
                data = RemoveObjectFromInventory(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.SetPathPos:
                type = NetworkLowAPI.Request.TypeOfRequest.SetPathPos;
                data = SetPathPos(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.AddChildren:
                type = NetworkLowAPI.Request.TypeOfRequest.AddChildren;
                data = AddChildren(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.RemoveChildren:
                type = NetworkLowAPI.Request.TypeOfRequest.RemoveChildren;
                data = RemoveChildren(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.AddParent:
                type = NetworkLowAPI.Request.TypeOfRequest.AddParent;
                data = AddParent(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.RemoveParent:
                type = NetworkLowAPI.Request.TypeOfRequest.RemoveParent;
                data = RemoveParent(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.CreditCurrency:
                type = NetworkLowAPI.Request.TypeOfRequest.CreditCurrency;
                data = CreditCurrency(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.DebitCurrency:
                type = NetworkLowAPI.Request.TypeOfRequest.DebitCurrency;
                data = DebitCurrency(r.Data, connectionId);
                break;

            // Retrieve all Disaster on the specified plotBuilding and specified building
            case NetworkLowAPI.Request.TypeOfRequest.Disaster:
                type = NetworkLowAPI.Request.TypeOfRequest.Disaster;
                // CheckIfDisaster must see the previous DisconnectionDate, so
                // ExportTimeOnDisconnectedPlayer overwrites it only afterwards; the next Disaster
                // request then measures from now.
                Disasters disasters = Disaster.CheckIfDisaster(networkMap[connectionId].timers.DisconnectionDate, networkMap[connectionId].buildings.ListPlotBuilding);
                ExportTimeOnDisconnectedPlayer(connectionId, networkMap[connectionId].timers);
                data = ReturnJSONToString(disasters);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.SetDisaster:
                type = NetworkLowAPI.Request.TypeOfRequest.SetDisaster;
                data = SetDisaster(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.Emergency:
                type = NetworkLowAPI.Request.TypeOfRequest.Emergency;
                data = SetEmergency(r.Data, connectionId);
                break;

            // No handler here, so the final Send uses the default Connection type and empty data.
            case NetworkLowAPI.Request.TypeOfRequest.Disconnection:
                break;

            case NetworkLowAPI.Request.TypeOfRequest.TimerEmergency:
                type = NetworkLowAPI.Request.TypeOfRequest.TimerEmergency;
                data = SetTimerEmergency(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.TutoStep:
                type = NetworkLowAPI.Request.TypeOfRequest.TutoStep;
                data = SetTutoStep(r.Data, connectionId);
                break;

            // Get the social in a JSON format
            case NetworkLowAPI.Request.TypeOfRequest.Social:
                type = NetworkLowAPI.Request.TypeOfRequest.Social;
                data = ReturnJSONToString(networkMap[connectionId].social);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.SocialCollect:
                type = NetworkLowAPI.Request.TypeOfRequest.SocialCollect;
                data = SocialCollect(r.Data, connectionId);
                break;

            // Reset the gift status on zero
            case NetworkLowAPI.Request.TypeOfRequest.ResetGift:
                type = NetworkLowAPI.Request.TypeOfRequest.ResetGift;
                data = ResetGift(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.MiniGolf:
                type = NetworkLowAPI.Request.TypeOfRequest.MiniGolf;
                if (networkMap[connectionId].PlayerSave.player.DailyAds.ToString("s") != System.DateTime.Today.ToString("s"))
                {
                    networkMap[connectionId].PlayerSave.player.DailyAds = System.DateTime.Today;
                    networkMap[connectionId].PlayerSave.player.dateAdsBinary = networkMap[connectionId].PlayerSave.player.DailyAds.ToBinary();
                    networkMap[connectionId].PlayerSave.player.CurrentStepAds = 0;
                    networkMap[connectionId].minigolfProfile.CurrentStepAdsGolf = 0;
                    networkMap[connectionId].runnerProfile.CurrentStepAdsRunner = 0;
                    networkMap[connectionId].petanqueProfile.CurrentStepAdsPetanque = 0;
                }
                data = ReturnJSONToString(networkMap[connectionId].minigolfProfile);


                break;

            case NetworkLowAPI.Request.TypeOfRequest.UpdateMiniGolf:
                type = NetworkLowAPI.Request.TypeOfRequest.UpdateMiniGolf;
                data = UpdateMiniGolf(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.Runner:
                type = NetworkLowAPI.Request.TypeOfRequest.Runner;
                if (networkMap[connectionId].PlayerSave.player.DailyAds.ToString("s") != System.DateTime.Today.ToString("s"))
                {
                    networkMap[connectionId].PlayerSave.player.DailyAds = System.DateTime.Today;
                    networkMap[connectionId].PlayerSave.player.dateAdsBinary = networkMap[connectionId].PlayerSave.player.DailyAds.ToBinary();
                    networkMap[connectionId].PlayerSave.player.CurrentStepAds = 0;
                    networkMap[connectionId].minigolfProfile.CurrentStepAdsGolf = 0;
                    networkMap[connectionId].runnerProfile.CurrentStepAdsRunner = 0;
                    networkMap[connectionId].petanqueProfile.CurrentStepAdsPetanque = 0;
                }
                data = ReturnJSONToString(networkMap[connectionId].runnerProfile);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.UpdateRunner:
                type = NetworkLowAPI.Request.TypeOfRequest.UpdateRunner;
                data = UpdateRunner(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.Petanque:
                type = NetworkLowAPI.Request.TypeOfRequest.Petanque;
                if (networkMap[connectionId].PlayerSave.player.DailyAds.ToString("s") != System.DateTime.Today.ToString("s"))
                {
                    networkMap[connectionId].PlayerSave.player.DailyAds = System.DateTime.Today;
                    networkMap[connectionId].PlayerSave.player.dateAdsBinary = networkMap[connectionId].PlayerSave.player.DailyAds.ToBinary();
                    networkMap[connectionId].PlayerSave.player.CurrentStepAds = 0;
                    networkMap[connectionId].minigolfProfile.CurrentStepAdsGolf = 0;
                    networkMap[connectionId].runnerProfile.CurrentStepAdsRunner = 0;
                    networkMap[connectionId].petanqueProfile.CurrentStepAdsPetanque = 0;
                }
                data = ReturnJSONToString(networkMap[connectionId].petanqueProfile);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.UpdatePetanque:
                type = NetworkLowAPI.Request.TypeOfRequest.UpdatePetanque;
                data = UpdatePetanque(r.Data, connectionId);
                break;

            //petanque IA on line
            case NetworkLowAPI.Request.TypeOfRequest.PetanqueResult:
                type = NetworkLowAPI.Request.TypeOfRequest.PetanqueResult;
                data = UpdatePetanqueResult(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.PowerUp:
                type = NetworkLowAPI.Request.TypeOfRequest.PowerUp;
                data = ReturnJSONToString(networkMap[connectionId].powerUp);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.UpdatePowerUp:
                type = NetworkLowAPI.Request.TypeOfRequest.UpdatePowerUp;
                data = UpdatePowerUp(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.MaxPopulation:
                type = NetworkLowAPI.Request.TypeOfRequest.MaxPopulation;
                data = SetMaxPop(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.UpdatePopulation:
                type = NetworkLowAPI.Request.TypeOfRequest.UpdatePopulation;
                data = UpdatePop(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.Analytics:
                type = NetworkLowAPI.Request.TypeOfRequest.Analytics;
                data = AnalyticsRequest(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.AcceptFriend:
                type = NetworkLowAPI.Request.TypeOfRequest.AcceptFriend;
                data = AcceptFriends(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.Invitation:
                type = NetworkLowAPI.Request.TypeOfRequest.Invitation;
                data = InvitFriend(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.CancelInvite:
                type = NetworkLowAPI.Request.TypeOfRequest.CancelInvite;
                data = CancelInvite(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.RemoveFriend:
                type = NetworkLowAPI.Request.TypeOfRequest.RemoveFriend;
                data = RemoveFriend(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.FacebookSign:
                type = NetworkLowAPI.Request.TypeOfRequest.FacebookSign;
                data = FacebookSign(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.GetFriendMap:
                type = NetworkLowAPI.Request.TypeOfRequest.GetFriendMap;
                data = GetFriendMap(r.Data);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.GetFriendHero:
                type = NetworkLowAPI.Request.TypeOfRequest.GetFriendHero;
                data = GetFriendHero(r.Data);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.GetFriendBuildingInGrid:
                // Each plot goes out as its own "index@json" message, and the case returns without
                // the final reply.
                CityBuilderBuildingInGrid ret = GetFriendBuildingInGrid(r.Data);
                for (int i = 0; i < ret.ListPlotBuilding.Count; ++i)
                {
                    string j = string.Format("{0}@{1}", i, ReturnJSONToString(ret.ListPlotBuilding[i]));
                    Send(connectionId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.GetFriendBuildingInGrid, j, false);
                }
                return;

            case NetworkLowAPI.Request.TypeOfRequest.LocalCampingLvl:
                type = NetworkLowAPI.Request.TypeOfRequest.LocalCampingLvl;
                data = GetLocalCampingLvl(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.GameCenterCampingLvl:
                type = NetworkLowAPI.Request.TypeOfRequest.GameCenterCampingLvl;
                data = GetGameCenterCampingLvl(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.AssociateCamping:
                type = NetworkLowAPI.Request.TypeOfRequest.AssociateCamping;
                data = AssociateCamping(r.Data, connectionId);
                break;

            case NetworkLowAPI.Request.TypeOfRequest.DailyCombo:
                // Empty data asks for the combo, and CheckDailyCombo sends its own message. "1"
                // marks today's reward as collected. Neither path sends the final reply.
                if (r.Data == string.Empty)
                {
                    // Ask for dailyCombo
                    CheckDailyCombo(connectionId);
                }
                else if (r.Data == "1") // Reward collected
                {
                    networkMap[connectionId].dailyCombo.status = true;
                }
                return;
            case NetworkLowAPI.Request.TypeOfRequest.StepAds:
                type = NetworkLowAPI.Request.TypeOfRequest.StepAds;
                data = UpdateAds(r.Data, connectionId);
                break;
            case NetworkLowAPI.Request.TypeOfRequest.NewPositionTask:
                type = NetworkLowAPI.Request.TypeOfRequest.NewPositionTask;
                data = UpdatePositionTask(r.Data, connectionId);
                break;
            case NetworkLowAPI.Request.TypeOfRequest.RemoveFriends:
                type = NetworkLowAPI.Request.TypeOfRequest.RemoveFriends;
                data = RemoveFriends(r.Data);
                break;
            case NetworkLowAPI.Request.TypeOfRequest.AddFriends:
                type = NetworkLowAPI.Request.TypeOfRequest.AddFriends;
                data = AddFriends(r.Data, connectionId);
                break;
            case NetworkLowAPI.Request.TypeOfRequest.ResetCurrencies:
                // Sets every PlayerCurrency Value for this player to 0 in the game database and
                // every currency amount in the profile to 0, then replies with empty data.
                List<string> r0 = DatabaseManager.SelectRequest(DatabaseManager.DataBase.GameBase, "Id", "Player", false, string.Format("Hardware_Id = {0} OR GameCenter_Id = {0}", EncapsulateForDB(networkMap[connectionId].pID)));
                DatabaseManager.UpdateCol[] col = new DatabaseManager.UpdateCol[1];
                col[0] = new DatabaseManager.UpdateCol("Value", 0.ToString());
                DatabaseManager.UpdateRequest(DatabaseManager.DataBase.GameBase, "PlayerCurrency", col, string.Format("Player_Id = {0}", r0[0]));
                networkMap[connectionId].currencies.listOfCurrency.ForEach(c => c.Amount = 0);
                type = NetworkLowAPI.Request.TypeOfRequest.ResetCurrencies;
                data = string.Empty;
                break;
            default:
                break;
        }

        Send(connectionId, NetworkLowAPI.CampingMsgType.FromServer, type, data, false);
    }

    /// <summary>
    /// Tells the master server that this server, identified as "IP@Port", is leaving.
    /// </summary>
    public void DisconnectFromMasterServer()
    {
        Send(m_ConnectionId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.Disconnection, IP + "@" + Port, true);
    }

    /// <summary>
    /// Stores the port, then connects to the master server and starts the game server through
    /// StartClient.
    /// </summary>
    public void StartClientOnPort(int pPort)
    {
        port = pPort;
        StartClient();
    }

    /// <summary>
    /// Opens a transport host for up to 10 connections for the master-server link and connects to
    /// _IPMasterServer on _PortMasterServer. Connection errors are only logged. The game server is
    /// started afterwards if it is not running yet.
    /// </summary>
    public override void StartClient()
    {
        NetworkTransport.Init();

        var topo = new HostTopology(m_Config, 10);
        m_MasterServerHostId = NetworkTransport.AddHost(topo, 0);

        Debug.Log("Start Connection to MasterServer on port " + port + "...");

        byte error;
        string ip = _IPMasterServer;
        m_ConnectionId = NetworkTransport.Connect(m_MasterServerHostId, ip, _PortMasterServer, 0, out error);
        switch ((NetworkConnectionError)error)
        {
            case NetworkConnectionError.ConnectionFailed:
                {
                    Debug.Log("Connection Failed");
                    break;
                }
            case NetworkConnectionError.ConnectionBanned:
                {
                    Debug.Log("Connection Banned");
                    break;
                }
            case NetworkConnectionError.AlreadyConnectedToServer:
                {
                    Debug.Log("Already Connected To Server");
                    break;
                }
            case NetworkConnectionError.AlreadyConnectedToAnotherServer:
                {
                    Debug.Log("Already Connected To Another Server");
                    break;
                }
            case NetworkConnectionError.TooManyConnectedPlayers:
                {
                    Debug.Log("Too Many Connected Players");
                    break;
                }
        }
        if (!_isStarted)
        {
            StartServer();
        }
    }

    /// <summary>
    /// Registers the handlers for connect, disconnect and error events, for client requests, and
    /// for master-server requests.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        RegisterCallback(MsgType.Connect, OnConnectClient);
        RegisterCallback(MsgType.Disconnect, OnDisconnectClient);
        RegisterCallback(MsgType.Error, OnError);

        RegisterCallback(NetworkLowAPI.CampingMsgType.FromClient, OnRequestFromClient);
        RegisterCallback(NetworkLowAPI.CampingMsgType.FromMasterServer, OnRequestFromServer);
    }

    /// <summary>
    /// Runs the profile task pool once per physics step, and does nothing until StartServer has
    /// created the queues and lists. At most one queued task is handed to the .NET ThreadPool per
    /// call.
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (this._ThreadedNewUserTask == null || this._ThreadedLoadTask == null || this._ThreadedExportTask == null || this._CurrentThreadedTask == null)
        {
            return;
        }
        // for new player or load player
        if (_CurrentThreadedTask.Count < _ThreadPoolSize)
        {
            ThreadedNewUserTask newUserTask = null;
            ThreadedLoadTask loadTask = null;
            ThreadedExportTask expTask = null;
            if (_ThreadedNewUserTask.TryDequeue(out newUserTask))
            {
                _DoneEvent.Add(newUserTask.DoneEvent);
                _CurrentThreadedTask.Add(newUserTask);
                System.Threading.ThreadPool.QueueUserWorkItem(newUserTask.ThreadPoolWork);
            }
            else if (_ThreadedLoadTask.TryDequeue(out loadTask))
            {
                _DoneEvent.Add(loadTask.DoneEvent);
                _CurrentThreadedTask.Add(loadTask);
                System.Threading.ThreadPool.QueueUserWorkItem(loadTask.ThreadPoolWork);
            }
            else if (_ThreadedExportTask.TryDequeue(out expTask))
            {
                _DoneEvent.Add(expTask.DoneEvent);
                _CurrentThreadedTask.Add(expTask);
                System.Threading.ThreadPool.QueueUserWorkItem(expTask.ThreadPoolWork);
            }
        }

        // WaitAny with a 0 ms timeout only polls. It returns the lowest index among signalled
        // events, so one finished task is handled per call and the others wait for later calls.
        if (_DoneEvent.Count == 0)
        {
            return;
        }
        int index = WaitHandle.WaitAny(_DoneEvent.ToArray(), 0);
        if (index == WaitHandle.WaitTimeout)
        {
            return;
        }
        // New-user and load tasks tell their client ProfilIsReady; export tasks tell the master
        // server PlayerExportEnded with the task's DbId. In every branch, the task and its event
        // are removed from both parallel lists at the same index.
        if (_CurrentThreadedTask[index] is ThreadedNewUserTask)
        {
            Send(_CurrentThreadedTask[index].ConnId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.ProfilIsReady, string.Empty, false);
            Debug.Log("new profil is ready");
            _CurrentThreadedTask.RemoveAt(index);
            _DoneEvent.RemoveAt(index);

        }
        else if (_CurrentThreadedTask[index] is ThreadedLoadTask)
        {
            Send(_CurrentThreadedTask[index].ConnId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.ProfilIsReady, string.Empty, false);
            Debug.Log("profil is ready");
            _CurrentThreadedTask.RemoveAt(index);
            _DoneEvent.RemoveAt(index);

        }
        else if (_CurrentThreadedTask[index] is ThreadedExportTask)
        {
            Debug.Log("profil is exported");
            Send(m_ConnectionId, NetworkLowAPI.CampingMsgType.FromServer, NetworkLowAPI.Request.TypeOfRequest.PlayerExportEnded, ((ThreadedExportTask)_CurrentThreadedTask[index]).DbId.ToString(), true);
            _CurrentThreadedTask.RemoveAt(index);
            _DoneEvent.RemoveAt(index);
        }
    }
}
