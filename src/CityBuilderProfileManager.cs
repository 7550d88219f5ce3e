/*
 * Keeps the city-builder profile: OnEnable loads the static configuration XML into static fields
 * and, in offline mode, the local save files, after which ProcessAndRepairCurrentSave fills
 * missing parts with defaults, makes grid cells agree with per-plot building lists, rebuilds level
 * and heroes, and marks the save processed. All state lives in static fields reached through
 * static accessors, while `instance`, set in Awake, gives the static methods the scene references.
 * Changes are written to local XML files offline or sent as network requests online, and
 * ToBytes/FromBytes pack the same objects into one "/name§json" string for cloud saves. ExportData
 * writes nothing until SaveIsReadyToProcess is set and ProcessAndRepairCurrentSave has finished.
 */
using static DailyCombo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static XMLStructure;
using static XMLStructure.ShopItems;
using System.Linq;

/// <summary>
/// Derives from ProfileManager; OnEnable, ExportData, OnApplicationFocus, OnApplicationPause and
/// OnApplicationQuit each call the base version before doing their own work.
/// </summary>
public class CityBuilderProfileManager : ProfileManager
{
    /// <summary>
    /// Inspector copy only; OnEnable copies it into the static xPIcon so GetXPSprite can return it
    /// without an instance.
    /// </summary>
    public Sprite XPIcon;

    public CityBuilderPopupLvlUp popupLevelUp;
    public CityBuilderMissionInterface CBMI;
    public CityBuilderTutoManager tutoManager;
    public Toggle toggleNotification;
    public Button DeleteCloudSaveButton;

    /// <summary>
    /// Set in OnEnable from the "notif" PlayerPrefs key and updated by setNotification; when false,
    /// losing focus or pausing schedules no notifications.
    /// </summary>
    public bool ActiveNotification = true;

    /// <summary>
    /// Deactivated by OnEnable in offline mode only; null entries are skipped.
    /// </summary>
    public List<UnityEngine.GameObject> ObjectsDeactivatedOnLoad;

    public GameObject dailyQuestPrefab;
    public GameObject dailyQuestPopup;

    /// <summary>
    /// Static copies of the two inspector fields, made in OnEnable, so the static
    /// ProcessAndRepairCurrentSave can pass them to the daily quests.
    /// </summary>
    static GameObject DailyQuestPrefab;
    static GameObject DailyQuestPopup;

    /// <summary>
    /// Passed with BasePercentDisaster and DiminishingPercent to Disaster.SetDisasterParameters
    /// right before the disaster check in ProcessAndRepairCurrentSave.
    /// </summary>
    public int NbMaxDisaster = 2;
    public int BasePercentDisaster = 50;

    /// <summary>
    /// Side length of a plot grid; the fallback in CreateFakeGrid gives each plot GridSize *
    /// GridSize cells, 400 for the value 20.
    /// </summary>
    public static int GridSize = 20;

    /// <summary>
    /// When set, ExportData returns at once, so QuitGameCoroutine also writes no local files.
    /// </summary>
    public static bool doNotSaveOnExit = false;
    /// <summary>
    /// Set by CreateFakeGrid when globalMap comes from the base map instead of a save;
    /// ProcessAndRepairCurrentSave uses it to decide whether grid cells or building lists get
    /// rebuilt.
    /// </summary>
    public static bool isNewGrid = false;
    /// <summary>
    /// One flag per plot, written by CreateBuildingData: true when that plot's building list did
    /// not come from a local save. Its six entries match the six plots of the fallback grid, so
    /// globalMap may hold at most six plot grids.
    /// </summary>
    public static List<bool> isNewPlot = new List<bool>() { false, false, false, false, false, false };

    /// <summary>
    /// saveIsReadyToProcess is set by OnEnable in offline mode or from outside through the setter;
    /// saveHasBeenProcessed is set only at the end of ProcessAndRepairCurrentSave, and ExportData
    /// needs both. OnDestroy clears these two but not hasBeenLoadedOnce, which keeps its value for
    /// the rest of the run.
    /// </summary>
    static bool saveIsReadyToProcess = false;
    static bool saveHasBeenProcessed = false;
    static bool hasBeenLoadedOnce = false;

    public GameObject buyMoreCurrencyPopup;

    public Emergency EmergencyBehaviour;

    /// <summary>
    /// True from Awake until the end of ProcessAndRepairCurrentSave.
    /// </summary>
    static bool isLoading = false;

    /// <summary>
    /// Read by ToBytes and by the cup counters; when null at load, ProcessAndRepairCurrentSave
    /// creates empty ones.
    /// </summary>
    public static RunnerProfile runnerProfile;
    public static MiniGolfProfile miniGolfProfile;

    public GameObject TextPressToContinue;

    /// <summary>
    /// Configuration read from XML resources in each OnEnable and exposed through read-only
    /// accessors.
    /// </summary>
    static CityBuilderShopInterface shopInterface;
    public static CityBuilderShopInterface ShopInterface
    {

        get { return shopInterface; }
    }

    static CityBuilderBuildingsSettings buildings;
    public static CityBuilderBuildingsSettings Buildings
    {
        get { return buildings; }
    }

    static HeroAccessories heroAccessories;
    public static HeroAccessories HeroAccessories
    {
        get { return heroAccessories; }
    }

    static CityBuilderMission mission;
    /// <summary>
    /// Loaded from the DailyMission resource into the same type as mission; unlike the other
    /// configuration fields it is public and writable.
    /// </summary>
    public static CityBuilderMission dailyMissions;

    // Data to be saved and loaded
    public static CityBuilderInventory currentInventory;
    public static CityBuilderInventory CurrentInventory
    {
        get { return currentInventory; }
    }
    /// <summary>
    /// One PlotGrid per plot, each a flat array of short cell values; ProcessAndRepairCurrentSave
    /// keeps it in step with globalBuildingInGrid.
    /// </summary>
    public static CityBuilderGrid globalMap;
    public static CityBuilderGrid GlobalMap
    {
        get
        {
            return globalMap;
        }
    }
    /// <summary>
    /// Base map read from the fakeGrid resource in OnEnable; CreateFakeGrid and
    /// RestoreFirstCheckpoint load globalMap from the same path separately.
    /// </summary>
    public static CityBuilderGrid fakeMap;
    public static CityBuilderGrid FakeMap
    {
        get
        {
            return fakeMap;
        }
    }
    public static List<string> listHeros;
    public static List<string> listHats;

    static CityBuilderTasks tasks;
    public static CityBuilderTasks Tasks
    {
        get
        {
            return tasks;
        }
    }

    /// <summary>
    /// One PlotBuilding per plot, at the same index as globalMap.globalGrid; saved locally as
    /// PlotBuilding0, PlotBuilding1 and so on.
    /// </summary>
    public static CityBuilderBuildingInGrid globalBuildingInGrid;
    public static CityBuilderBuildingInGrid GlobalBuildingInGrid
    {
        get
        {
            return globalBuildingInGrid;
        }
    }

    public static CityBuilderPlayerSave playerSave;
    public static CityBuilderPlayerSave PlayerSave
    {
        get
        {
            return playerSave;
        }
    }

    public int DiminishingPercent;
    public static Disasters disasters;
    public static Disasters Disasters
    {
        get
        {
            return disasters;
        }
    }

    /// <summary>
    /// Carries DisconnectionDate and TimeRemainingForEmergency; ExportData and ToBytes refresh both
    /// before writing, and the disaster check at load reads DisconnectionDate.
    /// </summary>
    public static PlayerTimer timers;
    public static PlayerTimer Timers
    {
        get
        {
            return timers;
        }
    }

    static HerosModel herosModel;
    public static HerosModel HerosModel
    {
        get { return herosModel; }
    }

    static XpCap xpCap;
    public static XpCap XpCap
    {
        get { return xpCap; }
    }

    static TutoCityData cityTuto;
    public static TutoCityData CityTuto
    {
        get { return cityTuto; }
    }

    static List<Set> dailyRewards;
    public static List<Set> DailyRewards
    {
        get { return dailyRewards; }
    }

    static XpCapCompetence xpCapCompetence;
    public static XpCapCompetence XpCapCompetence
    {
        get { return xpCapCompetence; }
    }

    public static CityBuilderMission Mission
    {
        get { return mission; }
    }

    static MicroGame microGame;
    public static MicroGame MicroGame
    {
        get { return microGame; }
    }

    static DialogueEditor dial;
    public static DialogueEditor Dial
    {
        get { return dial; }
    }

    static ElementsCity elements;
    public static ElementsCity Elements
    {
        get { return elements; }
    }

    static NewGameData newGameData;
    public static NewGameData NewGameData
    {
        get { return newGameData; }
    }

    static DisasterFX disastersFX;
    public static DisasterFX DisastersFX
    {
        get { return disastersFX; }
    }

    static Sprite xPIcon;

    static GameObject textPressToContinue;

    /// <summary>
    /// Set in Awake; the static methods that touch the scene (level-up popup, tutorial manager,
    /// emergency timers, hero manager, delete button) all go through it and need it live.
    /// </summary>
    static CityBuilderProfileManager instance;

    #region StringFile
    /// <summary>
    /// Everything under sB is a resource path built in OnEnable; sMap, sBIG, sCI, sPS, sLC, sPR and
    /// sPMG are plain names of local save files read with OpenSaveFile and written with SaveXml.
    /// </summary>
    static string sB;               // base
    static string sI;               // shopInterface
    static string sBS;              // buildings
    static string sHAccessories;
    static string sMap;             // globalMap
    static string sCI;              // currentInventory
    static string sT;               // tasks
    static string sPS;              // playerSave
    static string sM;               // mission
    static string sDM;              // daily mission
    static string sH;               // herosModel
    static string sMG;              // microGame
    static string sO;               // obstacle
    static string sCap;             // Xp Cap
    static string sCapC;            // Xp Cap Competence
    static string sNGD;             // New Game Data
    static string fMap;             // fakeMap
    static string sBIG;             // globalBuildingInGrid
    static string fBIG;             // fakeBuildingInGrid
    static string sLC;              // timer, Latest known connection
    static string sD;               // Disasters
    static string sDial;            // Dialogues
    static string sTuto;            // tutorial
    static string sPR;              // runner profile
    static string sPMG;             // minigolf profile
    #endregion

    /// <summary>
    /// Writable from outside; in this class only OnEnable's offline branch sets it to true and
    /// OnDestroy clears it.
    /// </summary>
    public static bool SaveIsReadyToProcess
    {
        get { return saveIsReadyToProcess; }
        set { saveIsReadyToProcess = value; }
    }

    public static bool SaveHasBeenProcessed
    {
        get { return saveHasBeenProcessed; }
    }
    public static bool HasBeenLoadedOnce
    {
        get
        {
            return hasBeenLoadedOnce;
        }
    }

    public static bool IsLoading
    {
        get { return isLoading; }
    }

    public static bool HasInstance
    {
        get { return instance != null; }
    }

    /// <summary>
    /// Awake runs before OnEnable, so instance is already set when OnEnable's offline branch reads
    /// instance.tutoManager.
    /// </summary>
    void Awake()
    {
        instance = this;
        isLoading = true;
    }

    /// <summary>
    /// Loads every configuration file, then in offline mode the local saves, then applies the
    /// notification preference. HeroAccessories.Init runs right after its own load, before anything
    /// else reads it.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        xPIcon = XPIcon;
        // Local save file names, the same ones the Export methods and AddInventoryItem write.
        sMap = "CityBuilderGrid";
        sBIG = "PlotBuilding";
        sCI = "CityBuilderInventory";
        sPS = "CityBuilderSavePlayer";
        sLC = "CityBuilderPlayerTimer";

        sPR = "RunnerProfile";
        sPMG = "MiniGolfProfile";

        // Each path is sB plus a file name, e.g. sI becomes "City Builder/XML/shopInterface".
        sB = "City Builder/XML";
        sI = string.Format("{0}/{1}", sB, "shopInterface");
        sBS = string.Format("{0}/{1}", sB, "buildings");
        sHAccessories = string.Format("{0}/{1}", sB, "HeroAccessories");
        fMap = string.Format("{0}/BaseMap/{1}", sB, "fakeGrid");
        fBIG = string.Format("{0}/BaseMap/{1}", sB, "PlotBuilding");
        sT = string.Format("{0}/{1}", sB, "task");
        sM = string.Format("{0}/{1}", sB, "mission");
        sDM = string.Format("{0}/{1}", sB, "DailyMission");
        sH = string.Format("{0}/{1}", sB, "Heros");
        sMG = string.Format("{0}/{1}", sB, "MicroGame");
        sO = string.Format("{0}/{1}", sB, "Obstacle");
        sCap = string.Format("{0}/{1}", sB, "XpCap");
        sCapC = string.Format("{0}/{1}", sB, "XpCapCompetence");
        sNGD = string.Format("{0}/{1}", sB, "NewGameData");
        sD = string.Format("{0}/{1}", sB, "DisasterFX");
        sDial = string.Format("{0}/{1}", sB, "Dial");
        sTuto = string.Format("{0}/{1}", sB, "TutorielCity");

        string sDailyCombo = string.Format("{0}/{1}", sB, "DailyCombo");
        dailyRewards = XMLManager.OpenXml<List<Set>>(sDailyCombo);
        cityTuto = XMLManager.OpenXml<TutoCityData>(sTuto);
        shopInterface = XMLManager.OpenXml<CityBuilderShopInterface>(sI);
        buildings = XMLManager.OpenXml<CityBuilderBuildingsSettings>(sBS);
        heroAccessories = XMLManager.OpenXml<HeroAccessories>(sHAccessories);
        heroAccessories.Init();
        tasks = XMLManager.OpenXml<CityBuilderTasks>(sT);
        xpCap = XMLManager.OpenXml<XpCap>(sCap);
        xpCapCompetence = XMLManager.OpenXml<XpCapCompetence>(sCapC);

        newGameData = XMLManager.OpenXml<NewGameData>(sNGD);
        disastersFX = XMLManager.OpenXml<DisasterFX>(sD);
        herosModel = XMLManager.OpenXml<HerosModel>(sH);
        mission = XMLManager.OpenXml<CityBuilderMission>(sM);
        dailyMissions = XMLManager.OpenXml<CityBuilderMission>(sDM);
        microGame = XMLManager.OpenXml<MicroGame>(sMG);
        elements = XMLManager.OpenXml<ElementsCity>(sO);
        dial = XMLManager.OpenXml<DialogueEditor>(sDial);
        fakeMap = XMLManager.OpenXml<CityBuilderGrid>(fMap);

        textPressToContinue = TextPressToContinue;

        DailyQuestPrefab = dailyQuestPrefab;
        DailyQuestPopup = dailyQuestPopup;
        // Offline: read each local save, build plot building data from local files where they
        // exist, show the loading bar and mark the save ready; gaps are filled later by
        // ProcessAndRepairCurrentSave. cloudSaveString is cleared so a stuck-load report carries
        // no earlier cloud text.
        if (OfflineMode)
        {
            cloudSaveString = null;
            // Shows the bug report button if the loading bar stays unchanged for 120 seconds while
            // still visible.
            StartCoroutine(ReportBugIfStuck(120f));

            InitCurrencies(NewGameData);
            currentInventory = XMLManager.OpenSaveFile<CityBuilderInventory>(sCI);
            globalMap = XMLManager.OpenSaveFile<CityBuilderGrid>(sMap);
            // Created empty so CreateBuildingData(true) keeps this object and fills its plot list
            // from the PlotBuilding files, with base data per missing plot.
            globalBuildingInGrid = new CityBuilderBuildingInGrid();
            CreateBuildingData(true);
            timers = XMLManager.OpenSaveFile<PlayerTimer>(sLC);
            playerSave = XMLManager.OpenSaveFile<CityBuilderPlayerSave>(sPS);
            // As online, the population is counted again by the loading steps that follow.
            if (playerSave != null)
            {
                playerSave.player.freePopulation = 0;
                playerSave.player.maxPopulation = 0;
            }
            PetanqueProfileManager.currentPetanqueProfile = XMLManager.OpenSaveFile<XMLStructure.PetanqueProfile>("PetanqueProfile");
            miniGolfProfile = XMLManager.OpenSaveFile<MiniGolfProfile>(sPMG);
            runnerProfile = XMLManager.OpenSaveFile<RunnerProfile>(sPR);
            string sS = "SocialProfile";
            FriendsProfileManager.socialProfile = XMLManager.OpenSaveFile<XMLStructure.Social>(sS);

            foreach (GameObject g in ObjectsDeactivatedOnLoad)
            {
                if (g != null)
                    g.SetActive(false);
            }

            // Shows the bar's parent and adds 0.2, capped at 1; ProcessAndRepairCurrentSave adds
            // another 0.2 the same way, so 0.5 becomes 0.7 and then 0.9.
            tutoManager.CM.loadingToFill.transform.parent.gameObject.SetActive(true);

            float size = instance.tutoManager.CM.loadingToFill.size;
            instance.tutoManager.CM.loadingToFill.size = Mathf.Min(1.0f, size + 0.2f);
            saveIsReadyToProcess = true;
        }
        // Notifications stay on unless the key exists with value 0, so a first launch has them
        // enabled.
        if (PlayerPrefs.HasKey("notif") && PlayerPrefs.GetInt("notif") == 0)
        {
            toggleNotification.isOn = false;
            ActiveNotification = false;
        }
        else
        {
            toggleNotification.isOn = true;
            ActiveNotification = true;
        }
    }

    /// <summary>
    /// Clears both gates, so after a new scene load ExportData writes nothing until that load's
    /// save is processed again.
    /// </summary>
    void OnDestroy()
    {
        saveIsReadyToProcess = false;
        saveHasBeenProcessed = false;
    }

    void OnApplicationQuit()
    {
        base.OnApplicationQuit();
    }

    /// <summary>
    /// With CBMI set and notifications on, losing focus reschedules every task notification with
    /// the non-Apple title; gaining focus does nothing here.
    /// </summary>
    public override void OnApplicationFocus(bool focus)
    {
        base.OnApplicationFocus(focus);
        if (CBMI != null && ActiveNotification)
        {
            if (ActiveNotification)
            {
                if (!focus)
                {
                    NotificationTaskUpdate(false, "FOCUS", focus);
                }
            }
            else
            {
                UpdateTaskDeco();
            }
        }
    }

    /// <summary>
    /// Same as focus: entering pause reschedules the notifications, resuming does nothing here.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        base.OnApplicationPause(pauseStatus);
        if (CBMI != null && ActiveNotification)
        {
            if (ActiveNotification)
            {
                if (pauseStatus)
                {
                    NotificationTaskUpdate(false, "PAUSE", pauseStatus);
                }
            }
            else
            {
                UpdateTaskDeco();
            }
        }
    }

    /// <summary>
    /// Toggle callback; the stored 1 or 0 is what OnEnable reads back on the next start.
    /// </summary>
    public void setNotification()
    {
        ActiveNotification = toggleNotification.isOn;
        PlayerPrefs.SetInt("notif", toggleNotification.isOn ? 1 : 0);
    }

    /// <summary>
    /// Returns true when at least one level was gained. Each pass takes the cap off xp, raises the
    /// level and reads the next cap from XpCap.xpCap indexed by the new level: xp 250 with cap 100
    /// at level 3, and a level-4 cap of 150, gives level 4 with xp 150, then level 5 with xp 0. A
    /// stored cap of 0 is first replaced by the level-1 cap; at level 50 or more nothing changes.
    /// </summary>
    public bool checkLvlUpCamping()
    {
        bool levelUp = false;
        if (PlayerSave.player.levelCamping >= 50)
        {
            return false;
        }
        if (PlayerSave.player.xp >= PlayerSave.player.xpCap)
        {
            if (PlayerSave.player.xpCap == 0)
            {
                PlayerSave.player.xpCap = XpCap.xpCap[1];
            }
            while (PlayerSave.player.xp >= PlayerSave.player.xpCap)
            {
                PlayerSave.player.xp -= PlayerSave.player.xpCap;
                PlayerSave.player.levelCamping++;
                PlayerSave.player.xpCap = XpCap.xpCap[PlayerSave.player.levelCamping];
                // Runs once per level gained, not once per call.
                CityBuilderMissionManager.CheckLevelUp();
                levelUp = true;
            }
        }
        // Popup, sound and analytics event fire once, with the final level, however many levels
        // were gained.
        if (levelUp)
        {
            popupLevelUp.SetActive(true);
            popupLevelUp.UpdatePopup(PlayerSave.player.levelCamping);
            CityBuilderManager.AudioSFX.Play("level_up_camping");
            AdjustManager.Instance.RecordLevelUpEvent(AdjustManager.MyAdjustEvents.LevelUp, PlayerSave.player.levelCamping);
        }
        return levelUp;
    }

    #region Save And Load

    /// <summary>
    /// Writes nothing until the save is marked ready and processed, or when doNotSaveOnExit is set,
    /// so a half-loaded profile does not overwrite the files. Only offline mode writes the timer,
    /// grid, plot and player files here.
    /// </summary>
    public override void ExportData()
    {
        if (!SaveIsReadyToProcess || !SaveHasBeenProcessed)
        {
            return;
        }
        if (doNotSaveOnExit)
        {
            return;
        }
        base.ExportData();
        if (ProfileManager.offline)
        {
            // Stamps leaving time in UTC and the remaining emergency seconds so the next load's
            // disaster check and emergency timer start from them.
            timers.DisconnectionDate = System.DateTime.UtcNow;
            timers.TimeRemainingForEmergency = EmergencyBehaviour.Timers.GetTimerSecond();

            XMLManager.SaveXml<PlayerTimer>(StorageDataPath.GetInternalDataPath(), "CityBuilderPlayerTimer", timers);

            ExportGlobalMap();

            ExportGlobalBuildingInGrid();

            ExportPlayerSave();
        }
    }

    /// <summary>
    /// QuitGameCoroutine saves before it quits.
    /// </summary>
    public void QuitGame()
    {
        StartCoroutine(QuitGameCoroutine());
    }

    public void DeleteAllTheData()
    {
        GPGSCenter.DeleteAutosaveFromCloud();
    }

    /// <summary>
    /// Cancels every pending notification, then schedules one per busy hero with the seconds left
    /// on its timer, using the hero's 1-based position in the list as id, since i counts idle
    /// heroes too. The apple flag only chooses an empty title. Heroes still walking to their task
    /// are then put straight into it, and onRoadForTask is cleared for every busy hero.
    /// </summary>
    public virtual void NotificationTaskUpdate(bool apple, string pauseOrFocus, bool status)
    {
        UTNotifications.Manager.Instance.CancelAllNotifications();
        int i = 0;
        foreach (CityBuilderHero h in CBMI.cm.BuilderHerosManager.Heros)
        {
            i++;
            if (h.currentTask != null && h.myHeroSave.busy)
            {
                if (h.currentTask.name == "construct")
                {
                    // A reading of 0 means no running time is known, so the full time of the
                    // evolution step is used, with the level clamped to the last entry:
                    // EvolutionLvl 5 with 3 entries reads entry 2.
                    int time = h.CurrentBuilding.CBTimer.GetTimerSecond();
                    if (time == 0)
                    {
                        time = h.CurrentBuilding.BuildingSettings.BuildingsEvolutionSettings[Math.Min(h.CurrentBuilding.BuildingData.EvolutionLvl, h.CurrentBuilding.BuildingSettings.BuildingsEvolutionSettings.Count - 1)].TimeToUp;
                    }
                    if (apple)
                    {
                        UTNotifications.Manager.Instance.ScheduleNotification(
                            time,
                            string.Empty,
                            Localization.Instance.GetLabel(h.Name) + Localization.Instance.GetLabel("push_hero_construct_over"),
                            i);
                    }
                    else
                        UTNotifications.Manager.Instance.ScheduleNotification(
                        time,
                        "Camping Paradis",
                        Localization.Instance.GetLabel(h.Name) + Localization.Instance.GetLabel("push_hero_construct_over"),
                        i);
                }
                else if (h.currentTask.name == "activity")
                {
                    // An activity with no running time uses one full cycle of the building's
                    // current setting.
                    int time = h.CurrentBuilding.CBTimer.GetTimerSecond();
                    if (time == 0)
                    {
                        time = h.CurrentBuilding.BuildingSettings.CurrentBuildingSetting.CycleDuration;
                    }
                    if (apple)
                    {
                        UTNotifications.Manager.Instance.ScheduleNotification(time,
                        string.Empty,
                        Localization.Instance.GetLabel(h.Name) + Localization.Instance.GetLabel("push_hero_activity_over"),
                        i);
                    }
                    else
                        UTNotifications.Manager.Instance.ScheduleNotification(time,
                        "Camping Paradis",
                        Localization.Instance.GetLabel(h.Name) + Localization.Instance.GetLabel("push_hero_activity_over"),
                        i);
                }
                else
                {
                    // Other tasks use the hero's own timer, or the task's full action time when
                    // that reads 0.
                    int time = h.timer.GetTimerSecond();
                    if (time == 0)
                    {
                        time = h.currentTask.TimeActionSecond;
                    }
                    if (apple)
                    {
                        UTNotifications.Manager.Instance.ScheduleNotification(time,
                        string.Empty,
                        Localization.Instance.GetLabel(h.Name) + Localization.Instance.GetLabel("push_hero_task_over"),
                        i);
                    }
                    else
                        UTNotifications.Manager.Instance.ScheduleNotification(time,
                        "Camping Paradis",
                        Localization.Instance.GetLabel(h.Name) + Localization.Instance.GetLabel("push_hero_task_over"),
                        i);
                }

                // A hero on its way is switched into the task by the update method that matches
                // the task name.
                if (h.onRoadForTask)
                {
                    if (h.currentTask.name == "construct")
                    {
                        h.UpdateConstructTask();
                    }
                    else if (h.currentTask.name == "activity")
                    {
                        h.UpdateActivityTask();
                    }
                    else
                    {
                        h.UpdateTargetTask();
                    }
                }
                h.onRoadForTask = false;
            }
        }

        // Repeating daily-gift notification with id 4; it has to be scheduled again on each call
        // because CancelAllNotifications removed it above.
        UTNotifications.Manager.Instance.ScheduleNotificationRepeating(
            86400,
            86400,
            "Camping Paradis",
            Localization.Instance.GetLabel("push_daily_gift"),
            4);
    }
    /// <summary>
    /// Resets to the first tutorial checkpoint: player save, currencies and inventory come from
    /// CheckPoint0 resources, only plot 0's buildings are replaced, the emergency timer is set to
    /// 600 and the grid is reloaded from the base map. globalBuildingInGrid and timers must already
    /// exist.
    /// </summary>
    void RestoreFirstCheckpoint()
    {
        playerSave = XMLManager.OpenXml<CityBuilderPlayerSave>("City Builder/XML/CheckPoint0/CityBuilderSavePlayer_1");
        currentCurrencies = XMLManager.OpenXml<Currencies>("City Builder/XML/CheckPoint0/Currencies_1");
        currentInventory = XMLManager.OpenXml<CityBuilderInventory>("City Builder/XML/CheckPoint0/CityBuilderInventory_1");
        globalBuildingInGrid.ListPlotBuilding[0] = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>("City Builder/XML/CheckPoint0/PlotBuilding0_1");
        timers.TimeRemainingForEmergency = 600;
        globalMap = XMLManager.OpenXml<CityBuilderGrid>(fMap);
    }
    /// <summary>
    /// CheckPoint1 version: it also loads that checkpoint's own grid, and leaves the emergency
    /// timer as it is.
    /// </summary>
    void RestoreSecondCheckpoint()
    {
        playerSave = XMLManager.OpenXml<CityBuilderPlayerSave>("City Builder/XML/CheckPoint1/CityBuilderSavePlayer_1");
        currentCurrencies = XMLManager.OpenXml<Currencies>("City Builder/XML/CheckPoint1/Currencies_1");
        currentInventory = XMLManager.OpenXml<CityBuilderInventory>("City Builder/XML/CheckPoint1/CityBuilderInventory_1");
        globalBuildingInGrid.ListPlotBuilding[0] = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>("City Builder/XML/CheckPoint1/PlotBuilding0_1");
        globalMap = XMLManager.OpenXml<CityBuilderGrid>("City Builder/XML/CheckPoint1/CityBuilderGrid_1");
    }

    /// <summary>
    /// CheckPoint2 version of the same restore, loading that checkpoint's grid and leaving the
    /// timer unchanged.
    /// </summary>
    void RestoreThirdCheckpoint()
    {
        playerSave = XMLManager.OpenXml<CityBuilderPlayerSave>("City Builder/XML/CheckPoint2/CityBuilderSavePlayer_1");
        currentCurrencies = XMLManager.OpenXml<Currencies>("City Builder/XML/CheckPoint2/Currencies_1");
        currentInventory = XMLManager.OpenXml<CityBuilderInventory>("City Builder/XML/CheckPoint2/CityBuilderInventory_1");
        globalBuildingInGrid.ListPlotBuilding[0] = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>("City Builder/XML/CheckPoint2/PlotBuilding0_1");
        globalMap = XMLManager.OpenXml<CityBuilderGrid>("City Builder/XML/CheckPoint2/CityBuilderGrid_1");
    }
    /// <summary>
    /// Raw text of the last cloud save passed to FromBytes; attached to a stuck-load bug report and
    /// cleared when ReportBugIfStuck ends.
    /// </summary>
    static string cloudSaveString = null;

    /// <summary>
    /// Samples the bar every second; any change in size restores the full countdown, otherwise one
    /// second is taken off. With pDelay 120 and no movement the loop ends after 120 samples; it
    /// ends early once the bar is hidden.
    /// </summary>
    IEnumerator ReportBugIfStuck(float pDelay)
    {
        float currentDelay = pDelay;
        GameObject loadingBar = instance.tutoManager.CM.loadingToFill.gameObject;
        float previousLoadingBarSize = instance.tutoManager.CM.loadingToFill.size;
        do
        {
            yield return new WaitForSeconds(1.0f);
            float delta = (instance.tutoManager.CM.loadingToFill.size - previousLoadingBarSize);
            previousLoadingBarSize = instance.tutoManager.CM.loadingToFill.size;
            if (delta != 0)
            {
                currentDelay = pDelay;
            }
        }
        while (0 < (currentDelay -= 1.0f) && loadingBar.activeInHierarchy);
        // The bar still showing after the countdown means loading stalled; the cloud text, if any,
        // goes into the report before the button is shown.
        if (loadingBar.activeInHierarchy)
        {
            if (cloudSaveString != null)
            {
                EmailManager.SetBugReportContent(cloudSaveString);
            }
            EmailManager.ActivateBugReportButtonOnLoad();
        }
        cloudSaveString = null;
    }
    #endregion


    #region DECO UPDATE TASK

    /// <summary>
    /// Moves every busy hero that is walking to its task into the task and clears onRoadForTask,
    /// the same as the end of NotificationTaskUpdate but with no notifications.
    /// </summary>
    void UpdateTaskDeco()
    {
        Debug.Log("UPDATE TASK DECO");
        foreach (CityBuilderHero h in CBMI.cm.BuilderHerosManager.Heros)
        {
            if (h.currentTask != null && h.myHeroSave.busy)
            {
                if (h.onRoadForTask)
                {
                    if (h.currentTask.name == "construct")
                    {
                        Debug.Log(h.currentTask.description);
                        h.UpdateConstructTask();
                    }
                    else if (h.currentTask.name == "activity")
                    {
                        Debug.Log(h.currentTask.description);
                        h.UpdateActivityTask();
                    }
                    else
                    {
                        Debug.Log(h.currentTask.description);
                        h.UpdateTargetTask();
                    }
                }
                h.onRoadForTask = false;
            }
        }
    }

    #endregion

    /// <summary>
    /// Asks for an immediate cloud autosave, writes the local files, then polls every 0.1 seconds
    /// until GPGSCenter reports it is done saving before quitting.
    /// </summary>
    IEnumerator QuitGameCoroutine()
    {
        GPGSCenter.RequestAutoSave(0.0f);
        ExportData();

        do
        {
            yield return new WaitForSeconds(0.1f);
        }
        while (GPGSCenter.Instance.IsSaving);
        Application.Quit();
    }

    /// <summary>
    /// Calls SetActive only when the state differs from v; before OnEnable has copied the object it
    /// does nothing.
    /// </summary>
    public static void ActivePressToContinue(bool v)
    {
        if (textPressToContinue != null && textPressToContinue.activeSelf == !v)
        {
            textPressToContinue.SetActive(v);
        }
    }

    /// <summary>
    /// Wraps id and amount in a LocalCurrency and forwards them, passing the amount again as the
    /// separate argument the other overload tests.
    /// </summary>
    public static void PlayCurrencySFX(Currencies.TypeOfCurrency id, int amount, bool credit)
    {
        PlayCurrencySFX(new Currencies.LocalCurrency { Id = id, Amount = amount }, credit, amount);
    }

    /// <summary>
    /// Sound depends on currency and direction: energy only on credit, soft currency only with a
    /// positive amount, hard currency only when spent, smileys both ways; other currencies are
    /// silent.
    /// </summary>
    public static void PlayCurrencySFX(Currencies.LocalCurrency lC, bool credit, int amount)
    {
        switch (lC.Id)
        {
            case Currencies.TypeOfCurrency.Energy:
                if (credit) CityBuilderManager.AudioInput.Play("collect_energy");
                break;
            case Currencies.TypeOfCurrency.Soft:
                if (credit)
                {
                    if (amount > 0) CityBuilderManager.AudioInput.Play("collect_gold");
                }
                else
                {
                    if (amount > 0) CityBuilderManager.AudioInput.Play("use_gold");
                }
                break;
            case Currencies.TypeOfCurrency.Hard:
                if (credit) { }
                else
                {
                    CityBuilderManager.AudioInput.Play("use_hc");
                }
                break;
            case Currencies.TypeOfCurrency.Smiley:
                if (credit)
                    CityBuilderManager.AudioInput.Play("collect_smileys");
                else
                    CityBuilderManager.AudioInput.Play("use_smileys");
                break;
            default:
                break;
        }
    }

    #region CityBuilder Item Methods
    /// <summary>
    /// Counts shop items whose Id contains "hero", not heroes the player owns.
    /// </summary>
    public static int GetHeroesCount()
    {
        return currentShop.CityBuilderShopItem.Items.FindAll(x => x.Id.Contains("hero")).Count;
    }

    /// <summary>
    /// Returns null when buildings is not loaded yet or no setting matches both type and network
    /// value.
    /// </summary>
    public static CityBuilderBuildingsSettings.Settings GetBuildingSettings(CityBuilderBuildingsSettings.Settings.TypeOfBuilding type, short IDNetwork)
    {
        if (buildings == null)
        {
            return null;
        }
        CityBuilderBuildingsSettings.Settings building = buildings.BuildingsSettings.Find(
            x => x.CurrentType == type && x.Value == IDNetwork);

        return building;
    }

    /// <summary>
    /// Grid values pack type and id: the last three digits are the network id and the rest is the
    /// enum value, so 3012 gives id 12 and type value 3000.
    /// </summary>
    public static CityBuilderBuildingsSettings.Settings GetBuildingSettingsFromValueInGrid(int valueInGrid)
    {
        int IDNetwork = valueInGrid % 1000;
        var type = (CityBuilderBuildingsSettings.Settings.TypeOfBuilding)(valueInGrid - IDNetwork);
        return GetBuildingSettings(type, (short)IDNetwork);
    }
    #endregion

    #region Save Things
    /// <summary>
    /// Writes the whole grid to the local file OnEnable reads back as sMap.
    /// </summary>
    public static void ExportGlobalMap()
    {
        XMLManager.SaveXml<CityBuilderGrid>(StorageDataPath.GetInternalDataPath(), "CityBuilderGrid", globalMap);
    }

    /// <summary>
    /// One file per plot, named like the sBIG + i files CreateBuildingData reads.
    /// </summary>
    public static void ExportGlobalBuildingInGrid()
    {
        for (int i = 0; i < globalBuildingInGrid.ListPlotBuilding.Count; i++)
        {
            // Null plots are not written, so their old files stay on disk.
            if (globalBuildingInGrid.ListPlotBuilding[i] == null)
                continue;

            XMLManager.SaveXml<CityBuilderBuildingInGrid.PlotBuilding>(StorageDataPath.GetInternalDataPath(),
                "PlotBuilding" + i,
                                                                           globalBuildingInGrid.ListPlotBuilding[i]);
        }
    }

    /// <summary>
    /// Writes playerSave under the name OnEnable reads as sPS.
    /// </summary>
    public static void ExportPlayerSave()
    {
        XMLManager.SaveXml<CityBuilderPlayerSave>(StorageDataPath.GetInternalDataPath(),
            "CityBuilderSavePlayer",
                                        playerSave);
    }
    #endregion


    #region Inventory

    /// <summary>
    /// Counts the occurrence of a certain Item in your inventory
    /// </summary>
    /// <returns>The O ccurrence.</returns>
    /// <param name="name">Item name</param>
    public static int GetQuantityItem(string name, int lvl = 0)
    {
        // With lvl 0 any level matches and the first stack found gives the answer; an item not in
        // the inventory counts as 0.
        XMLStructure.CityBuilderInventory.Item item;
        if (lvl > 0)
        {
            item = currentInventory.InventoryItem.Find(x => x.Name == name && x.Lvl == lvl);
        }
        else
        {
            item = currentInventory.InventoryItem.Find(x => x.Name == name);
        }

        if (item != null)
        {
            return item.Quantity;
        }
        return 0;
    }

    /// <summary>
    /// Removes all the occurrence of the item in the inventory
    /// </summary>
    /// <param name="name">Item name</param>
    public static void RemoveAllThisItemFromInventory(string name, int lvl = 0)
    {
        // Finds one stack, at any level when lvl is 0, and takes it out of the inventory; offline
        // the inventory file is rewritten, online a RemoveFromInventory request carries name@lvl,
        // e.g. "road@0".
        XMLStructure.CityBuilderInventory.Item item;
        if (lvl > 0)
        {
            item = currentInventory.InventoryItem.Find(x => x.Name == name && x.Lvl == lvl);
        }
        else
        {
            item = currentInventory.InventoryItem.Find(x => x.Name == name);
        }

        if (item != null)
        {
            for (int i = 0; i < item.Quantity; i++)
            {
                currentInventory.InventoryItem.Remove(item);
            }

            if (ProfileManager.offline)
            {
                // save the modif on the inventory
                XMLManager.SaveXml<CityBuilderInventory>(StorageDataPath.GetInternalDataPath(), "CityBuilderInventory", currentInventory);
            }
            else
            {
                ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.RemoveFromInventory, name + "@" + lvl);
            }
        }
    }

    /// <summary>
    /// The the first item from your inventory with the specified name.
    /// </summary>
    /// <param name="name">Item name</param>
    public static void RemoveItemFromInventory(string name, int lvl = 0)
    {
        XMLStructure.CityBuilderInventory.Item item;
        if (lvl > 0)
        {
            item = currentInventory.InventoryItem.Find(x => x.Name == name && x.Lvl == lvl);
        }
        else
        {
            item = currentInventory.InventoryItem.Find(x => x.Name == name);
        }

        if (item != null)
        {
            // A stack of 1 is removed rather than left at 0; larger stacks lose one.
            if (item.Quantity == 1)
            {
                currentInventory.InventoryItem.Remove(item);
            }
            else
            {
                item.Quantity -= 1;
            }

            // Offline the whole inventory file is rewritten; online only a removal request goes
            // out, with the lvl passed in, which is 0 when any level matched.
            if (ProfileManager.offline)
            {
                // save the modif on the inventory
                XMLManager.SaveXml<CityBuilderInventory>(StorageDataPath.GetInternalDataPath(), "CityBuilderInventory", currentInventory);
            }
            else
            {
                ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.RemoveFromInventory, name + "@" + lvl);
            }
        }
    }

    /// <summary>
    /// Keeps only inventory items that also exist in the shop and have a category whose Id contains
    /// buildings, houses, deco, rewards or roads, then sorts them with SortArchiItem.
    /// </summary>
    public static List<CityBuilderInventory.Item> GetItemsForArchitect()
    {
        List<CityBuilderInventory.Item> list = new List<XMLStructure.CityBuilderInventory.Item>();
        foreach (CityBuilderInventory.Item iInventory in currentInventory.InventoryItem)
        {
            CityBuilderShop.Item itemInShop = currentShop.CityBuilderShopItem.Items.Find(x => x.Id == iInventory.Name);
            if (itemInShop != null)
            {
                if (itemInShop.Categories.Find(x => x.Id.Contains("buildings")) == null
                    && itemInShop.Categories.Find(x => x.Id.Contains("houses")) == null
                    && itemInShop.Categories.Find(x => x.Id.Contains("deco")) == null
                    && itemInShop.Categories.Find(x => x.Id.Contains("rewards")) == null
                    && itemInShop.Categories.Find(x => x.Id.Contains("roads")) == null)
                {
                    continue;
                }
                list.Add(iInventory);
            }
        }
        list.Sort(SortArchiItem);
        return list;
    }

    /// <summary>
    /// Name ascending, then level descending: ("a",1), ("a",3), ("b",1) sort to ("a",3), ("a",1),
    /// ("b",1).
    /// </summary>
    public static int SortArchiItem(CityBuilderInventory.Item i1, CityBuilderInventory.Item i2)
    {
        int comp = i1.Name.CompareTo(i2.Name);
        return comp != 0 ? comp : -i1.Lvl.CompareTo(i2.Lvl);
    }
    #endregion

    /// <summary>
    /// Plays the warning sound before the base class shows the text.
    /// </summary>
    public static void SetWarningText(string label)
    {
        CityBuilderManager.AudioInput.Play("feedback_warning");
        ProfileManager.SetWarningText(label);
    }

    #region Camping man Data And XP

    /// <summary>
    /// Online only: sends the current maximum population as a string.
    /// </summary>
    public static void SendMaxPop()
    {
        if (!ProfileManager.offline)
        {
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.MaxPopulation, playerSave.player.maxPopulation.ToString());
        }
    }

    public static void SendPop()
    {
        if (!ProfileManager.offline)
        {
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.UpdatePopulation, playerSave.player.freePopulation.ToString());
        }
    }

    /// <summary>
    /// With reload set, the new maximum is kept locally and not sent.
    /// </summary>
    public static void AddGlobalPopulation(int pop, bool reload = false)
    {
        playerSave.player.maxPopulation += pop;

        if (!ProfileManager.offline && !reload)
        {
            SendMaxPop();
        }
    }

    /// <summary>
    /// Outside reload, free population is capped at the maximum: max 10, free 8, pop 5 gives 10.
    /// With reload it may pass the maximum for the moment and nothing is sent.
    /// </summary>
    public static void AddPopulation(int pop, bool reload = false)
    {
        playerSave.player.freePopulation += pop;
        if (!reload && playerSave.player.freePopulation > playerSave.player.maxPopulation)
        {
            playerSave.player.freePopulation = playerSave.player.maxPopulation;
        }

        if (!ProfileManager.offline && !reload)
        {
            SendPop();
        }
    }

    /// <summary>
    /// Lowers the maximum, and with cleanFree the free count by the same amount; only the maximum
    /// is floored at 0. Online it sends the maximum, and the free count too when cleanFree is set.
    /// </summary>
    public static void LooseGlobalPopulation(int pop, bool cleanFree = false)
    {
        playerSave.player.maxPopulation -= pop;
        if (cleanFree)
        {
            playerSave.player.freePopulation -= pop;
        }
        if (playerSave.player.maxPopulation < 0)
        {
            playerSave.player.maxPopulation = 0;
        }

        if (!ProfileManager.offline)
        {
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.MaxPopulation, playerSave.player.maxPopulation.ToString());

            if (cleanFree)
                ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.UpdatePopulation, playerSave.player.freePopulation.ToString());
        }
    }
    /// <summary>
    /// Subtracts as given, with no clamp, then sends the new free count online.
    /// </summary>
    public static void UsePopulation(int pop)
    {
        playerSave.player.freePopulation -= pop;

        if (!ProfileManager.offline)
        {
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.UpdatePopulation, playerSave.player.freePopulation.ToString());
        }
    }

    /// <summary>
    /// Returns 0 before a player save exists, unlike the two getters below, which need one.
    /// </summary>
    public static int GetLevelCamping()
    {
        int lvl = 0;
        if (playerSave != null && playerSave.player != null)
            lvl = playerSave.player.levelCamping;
        return lvl;
    }

    public static int GetXPCamping()
    {
        return playerSave.player.xp;
    }

    public static int GetXPCapCamping()
    {
        return playerSave.player.xpCap;
    }



    /// <summary>
    /// Adds back free population capped at the maximum: max 10, free 8, pop 5 gives 10. Online the
    /// result is always sent.
    /// </summary>
    public static void FreePopulation(int pop)
    {
        if (playerSave.player.freePopulation + pop > playerSave.player.maxPopulation)
        {
            playerSave.player.freePopulation = playerSave.player.maxPopulation;
        }
        else
        {
            playerSave.player.freePopulation += pop;
        }

        if (!ProfileManager.offline)
        {
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.UpdatePopulation, playerSave.player.freePopulation.ToString());
        }
    }

    /// <summary>
    /// Moves every non-plot building item stored at level 0 to level 1 and merges it into any
    /// level-1 stack. The loop walks a copy because its body removes and re-adds items in the live
    /// list.
    /// </summary>
    public static void RepairInventory()
    {
        List<CityBuilderInventory.Item> allItemInInventory = currentInventory.InventoryItem.ToArray().Cast<CityBuilderInventory.Item>().ToList();
        foreach (CityBuilderInventory.Item item in allItemInInventory)
        {
            CityBuilderBuildingsSettings.Settings buildingSetting = buildings.BuildingsSettings.Find(
                x => item.Name == x.Name);
            if (buildingSetting != null)
            {
                if (!buildingSetting.Name.Contains("plot"))
                {
                    if (item.Lvl.Equals(0))
                    {
                        item.Lvl = 0;
                        currentInventory.InventoryItem.Remove(item);
                        item.Lvl = 1;
                        // AddInventoryItem merges it with matching level-1 stacks and then saves
                        // or sends the change.
                        AddInventoryItem(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Merges every stack with the same name and level into the given item and stores it as one
    /// stack: stacks of 2 and 3 plus an item of 1 leave one stack of 6. The passed object itself is
    /// stored and changed.
    /// </summary>
    public static void AddInventoryItem(XMLStructure.CityBuilderInventory.Item item)
    {
        List<XMLStructure.CityBuilderInventory.Item> itemsInInventory =
            currentInventory.InventoryItem.FindAll(x => x.Name == item.Name && x.Lvl == item.Lvl);

        if (itemsInInventory.Count >= 1)
        {
            // cleaning inventory
            int quantity = 0;
            foreach (CityBuilderInventory.Item itemInInventory in itemsInInventory)
            {
                quantity += itemInInventory.Quantity;
                currentInventory.InventoryItem.Remove(itemInInventory);
            }
            // creating one stack
            item.Quantity += quantity;
            currentInventory.InventoryItem.Add(item);
        }
        else
        {
            currentInventory.InventoryItem.Add(item);
        }
        // Online the request holds only name@lvl, not the quantity.
        if (ProfileManager.offline)
        {
            XMLManager.SaveXml<CityBuilderInventory>(StorageDataPath.GetInternalDataPath(), "CityBuilderInventory", currentInventory);
        }
        else
        {
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.AddInInventory, item.Name + "@" + item.Lvl);
        }
    }
    /// <summary>
    /// Adds to the first stack found, at any level when lvl is 0, or creates one. Gambling rewards
    /// give 5 of a name containing "road", 3 of a "deco" name without "statue" or "fountain", and 1
    /// of anything else.
    /// </summary>
    public static void AddInventoryItem(string name, int lvl = 0, bool isGambling = false)
    {
        XMLStructure.CityBuilderInventory.Item item;
        if (lvl > 0)
        {
            item = currentInventory.InventoryItem.Find(x => x.Name == name && x.Lvl == lvl);
        }
        else
        {
            item = currentInventory.InventoryItem.Find(x => x.Name == name);
        }

        if (item != null)
        {
            if (isGambling && name.Contains("road"))
            {
                item.Quantity += 5;
            }
            else if (isGambling && name.Contains("deco") && !name.Contains("statue") && !name.Contains("fountain"))
            {
                item.Quantity += 3;
            }
            else
            {
                item.Quantity += 1;
            }
        }
        else
        {
            item = new XMLStructure.CityBuilderInventory.Item();
            item.Name = name;

            if (isGambling && name.Contains("road"))
            {
                item.Quantity = 5;
            }
            else if (isGambling && name.Contains("deco") && !name.Contains("statue") && !name.Contains("fountain"))
            {
                item.Quantity = 3;
            }
            else
            {
                item.Quantity = 1;
            }

            // A new stack keeps the lvl passed, 0 included.
            item.Lvl = lvl;
            currentInventory.InventoryItem.Add(item);
        }


        if (ProfileManager.offline)
        {
            XMLManager.SaveXml<CityBuilderInventory>(StorageDataPath.GetInternalDataPath(), "CityBuilderInventory", currentInventory);
        }
        else
        {
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.AddInInventory, name + "@" + lvl);
        }
    }

    public static Sprite GetXPSprite()
    {
        return xPIcon;
    }

    /// <summary>
    /// Returns false with no change when there is no instance or the level is already 50 or more.
    /// Offline it asks GPGSCenter for an autosave; online it sends only the xp gained, not the
    /// total.
    /// </summary>
    public static bool SetXPCamping(int xp)
    {
        if (instance == null) return false;
        bool didLevelUp = false;
        if (playerSave.player.levelCamping < 50)
        {
            playerSave.player.xp += xp;
        }
        else
        {
            return false;
        }
        didLevelUp = instance.checkLvlUpCamping();

        if (ProfileManager.offline)
        {
            GPGSCenter.RequestAutoSave();
        }
        else
        {
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.SetXp, xp.ToString());
        }

        instance.tutoManager.CM.SetXp.RefreshUI();

        return didLevelUp;
    }
    #endregion
    #region Cloud Save
    /// <summary>
    /// Needs a live instance; it only enables the button when one is assigned.
    /// </summary>
    public static void DisplayDeleteCloudSaveButton()
    {
        if (instance.DeleteCloudSaveButton != null)
        {
            instance.DeleteCloudSaveButton.interactable = true;
        }
    }
    #endregion

    #region Serialization
    /// <summary>
    /// Packs the saved objects into one string of "/name§json" parts, e.g.
    /// "/CityBuilderInventory§{...}/CityBuilderGrid§{...}", and encodes it with Encoding.Default.
    /// Timers are stamped first: the leaving date always, the emergency time only when GPGSCenter
    /// and the emergency behaviour both exist.
    /// </summary>
    public static byte[] ToBytes()
    {
        if (timers != null)
        {
            timers.DisconnectionDate = DateTime.UtcNow;
            if (GPGSCenter.Instance != null && instance.EmergencyBehaviour != null)
            {
                timers.TimeRemainingForEmergency = instance.EmergencyBehaviour.Timers.GetTimerSecond();
            }
        }
        StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendFormat("/{0}§{1}", "CityBuilderInventory", NetManager.SerializeJSON(currentInventory));
        sb.AppendFormat("/{0}§{1}", "CityBuilderGrid", NetManager.SerializeJSON(globalMap));
        sb.AppendFormat("/{0}§{1}", "CityBuilderBuildingInGrid", NetManager.SerializeJSON(globalBuildingInGrid));
        sb.AppendFormat("/{0}§{1}", "PlayerTimer", NetManager.SerializeJSON(timers));
        sb.AppendFormat("/{0}§{1}", "CityBuilderPlayerSave", NetManager.SerializeJSON(playerSave));
        sb.AppendFormat("/{0}§{1}", "Currencies", NetManager.SerializeJSON(currentCurrencies));
        sb.AppendFormat("/{0}§{1}", "MiniGolfProfile", NetManager.SerializeJSON(miniGolfProfile));
        sb.AppendFormat("/{0}§{1}", "RunnerProfile", NetManager.SerializeJSON(runnerProfile));
        sb.AppendFormat("/{0}§{1}", "PowerUpProfile", NetManager.SerializeJSON(currentPowerUpProfile));
        sb.AppendFormat("/{0}§{1}", "PetanqueProfile", NetManager.SerializeJSON(PetanqueProfileManager.currentPetanqueProfile));
        sb.AppendFormat("/{0}§{1}", "Social", NetManager.SerializeJSON(FriendsProfileManager.socialProfile));
        return Encoding.Default.GetBytes(sb.ToString());
    }

    /// <summary>
    /// Keeps the decoded text in cloudSaveString for a possible stuck-load report, then applies it;
    /// decoding uses Encoding.Default, as ToBytes does.
    /// </summary>
    public static void FromBytes(byte[] bytesData)
    {
        cloudSaveString = Encoding.Default.GetString(bytesData);
        FromStringData(cloudSaveString);
    }

    /// <summary>
    /// Splits on '/' and each part on '§'. The leading '/' from ToBytes gives an empty first part,
    /// which fails the two-piece check and is logged and skipped. Each known name replaces its
    /// static object and unknown names are logged; objects missing from the string keep their
    /// current values.
    /// </summary>
    public static void FromStringData(string allDataFile)
    {
        string[] data = allDataFile.Split('/');
        for (int i = 0; i < data.Length; i++)
        {
            string[] split = data[i].Split('§');
            if (split.Length != 2)
            {
                Debug.LogError(string.Format("FromBytes error: {0}", data[i]));
                continue;
            }
            Debug.LogError(string.Format("Opening {0}", split[0]));
            switch (split[0])
            {
                case "CityBuilderInventory":
                    {
                        currentInventory = NetManager.DeserializeJSON<CityBuilderInventory>(split[1]);
                    }
                    break;
                case "CityBuilderGrid":
                    {
                        globalMap = NetManager.DeserializeJSON<CityBuilderGrid>(split[1]);
                    }
                    break;
                case "CityBuilderBuildingInGrid":
                    {
                        globalBuildingInGrid = NetManager.DeserializeJSON<CityBuilderBuildingInGrid>(split[1]);
                    }
                    break;
                case "PlayerTimer":
                    {
                        timers = NetManager.DeserializeJSON<PlayerTimer>(split[1]);
                    }
                    break;
                case "CityBuilderPlayerSave":
                    {
                        playerSave = NetManager.DeserializeJSON<CityBuilderPlayerSave>(split[1]);
                    }
                    break;
                case "MiniGolfProfile":
                    {
                        miniGolfProfile = NetManager.DeserializeJSON<MiniGolfProfile>(split[1]);
                    }
                    break;
                case "RunnerProfile":
                    {
                        runnerProfile = NetManager.DeserializeJSON<RunnerProfile>(split[1]);
                    }
                    break;
                case "Currencies":
                    {
                        currentCurrencies = NetManager.DeserializeJSON<Currencies>(split[1]);
                    }
                    break;
                case "PowerUpProfile":
                    {
                        currentPowerUpProfile = NetManager.DeserializeJSON<PowerUpProfile>(split[1]);
                    }
                    break;
                case "PetanqueProfile":
                    {
                        PetanqueProfileManager.currentPetanqueProfile = NetManager.DeserializeJSON<PetanqueProfile>(split[1]);
                    }
                    break;
                case "Social":
                    {
                        FriendsProfileManager.socialProfile = NetManager.DeserializeJSON<XMLStructure.Social>(split[1]);
                    }
                    break;
                default:
                    Debug.LogErrorFormat("FromBytes error, what is that supposed to be? {0}", split[0]);
                    break;
            }
        }
    }

    #endregion

    #region MISSION MINIGOLF, RUNNER
    /// <summary>
    /// Counts, per course, the records whose best shot count is at or under the track's minShot,
    /// with tracks found at course * LoadMiniGolf.MaxTrackPerCourse + index in the exportTrack
    /// resource. cupPerWorld grows by at most one entry per record, so course numbers must arrive
    /// in ascending order with no gaps.
    /// </summary>
    public static MiniGameReward MiniGolfCup()
    {
        if (miniGolfProfile == null)
            return null;
        MiniGameReward reward = new MiniGameReward();
        reward.minigame = "minigolf";
        reward.cups = new MiniGameReward.Cups();
        reward.cups.cupPerWorld = new List<int>();
        string path = string.Empty;
        path = string.Format("Mini Golf/XML/{0}", "exportTrack");
        MiniGolf per = XMLManager.OpenXml<MiniGolf>(path);

        foreach (MiniGolfProfile.TrackRecord elem in miniGolfProfile.MiniGolfRecord)
        {
            int nC = int.Parse(elem.Course);
            int nI = int.Parse(elem.Index);
            if (reward.cups.cupPerWorld.Count < nC + 1)
            {
                reward.cups.cupPerWorld.Add(0);
            }
            if (elem.BestNbShots <= per.Tracks[nC * LoadMiniGolf.MaxTrackPerCourse + nI].Rewards.minShot)
            {
                reward.cups.cupPerWorld[nC]++;
            }
        }
        return reward;
    }

    /// <summary>
    /// Runner version: the level sits at course * 9 + index, so course 1 index 2 reads level 11,
    /// and a cup counts when the best score equals the minCoin of that level's last reward.
    /// </summary>
    public static MiniGameReward RunnerCup()
    {
        if (runnerProfile == null)
            return null;
        MiniGameReward reward = new MiniGameReward();
        reward.minigame = "runner";
        reward.cups = new MiniGameReward.Cups();
        reward.cups.cupPerWorld = new List<int>();
        string path = string.Empty;
        path = string.Format("{0}/{1}", "Runner/XML", "exportTrack");
        Runner per = XMLManager.OpenXml<Runner>(path);

        foreach (RunnerProfile.TrackRecord elem in runnerProfile.RunnerRecord)
        {
            int nC = int.Parse(elem.Course);
            int nI = int.Parse(elem.Index);
            if (reward.cups.cupPerWorld.Count < nC + 1)
            {
                reward.cups.cupPerWorld.Add(0);
            }
            if (elem.BestScore == per.Levels[nC * 9 + nI].Rewards[per.Levels[nC * 9 + nI].Rewards.Count - 1].minCoin)
            {
                reward.cups.cupPerWorld[nC]++;
            }
        }
        return reward;
    }
    #endregion

    /// <summary>
    /// True only when an instance exists and the save has been processed; Unity's object test also
    /// treats a destroyed instance as absent.
    /// </summary>
    public static bool IsUpAndRunning()
    {
        bool val = false;
        if (instance)
        {
            val = SaveHasBeenProcessed;
        }
        return val;
    }

    /// <summary>
    /// Opens the same popup whatever the currency; without an instance or popup it only logs.
    /// </summary>
    public static void DisplayBuyCurrencyPopup(Currencies.TypeOfCurrency currencyType)
    {
        if (instance != null && instance.buyMoreCurrencyPopup != null)
        {
            instance.buyMoreCurrencyPopup.SetActive(true);
        }
        else
        {
            Debug.LogError("Error: buyMoreCurrencyPopup has not been set in the inspector!");
        }
    }

    /// <summary>
    /// Checks the discounted price, floored: amount 99 with discount 0.5 checks 49. When the player
    /// cannot pay and noWarning is false, the buy-currency popup opens.
    /// </summary>
    public static bool CanBuy(CityBuilderShop.Item item, bool noWarning = false)
    {
        bool canBuy = false;

        canBuy = ProfileManager.CanBuy(new Currencies.LocalCurrency { Amount = Mathf.FloorToInt(item.Currency.Amount * (1.0f - item.DiscountAmount)),
            Id = item.Currency.Id},
            true);

        if(!canBuy && !noWarning)
        {
            DisplayBuyCurrencyPopup(item.Currency.Id);
        }

        return canBuy;
    }

    /// <summary>
    /// Same check on a given cost, with no discount applied.
    /// </summary>
    public static bool CanBuy(Currencies.LocalCurrency cost, bool noWarning = false)
    {
        bool canBuy = false;

        canBuy = ProfileManager.CanBuy(cost, true);

        if (!canBuy && !noWarning)
        {
            DisplayBuyCurrencyPopup(cost.Id);
        }

        return canBuy;
    }

    /// <summary>
    /// Does its work only once per processed state: completes and repairs the loaded save, sets up
    /// heroes and the city, then marks the save processed. Inventory, grid, plot data, timers,
    /// player save and minigame profiles each get defaults when null.
    /// </summary>
    public static void ProcessAndRepairCurrentSave()
    {
        if (SaveHasBeenProcessed) return;

        //Setting null values with defaults
        if (currentInventory == null)
        {
            Debug.LogError("Empty Inventory");
            // A fresh inventory gets each item of NewGameData.IdObjInventory at level 1;
            // AddInventoryItem saves or sends each one as it goes.
            currentInventory = new CityBuilderInventory();
            currentInventory.InventoryItem = new List<CityBuilderInventory.Item>();
            foreach (string i in newGameData.IdObjInventory)
            {
                AddInventoryItem(i, 1);
            }

        }
        if (globalMap == null)
        {
            CreateFakeGrid();
        }
        if (globalBuildingInGrid == null)
        {
            CreateBuildingData(false);
        }
        // Keeps cells and building lists in step. With a saved grid, a plot whose buildings came
        // from defaults has its list cleared to match the saved cells. With a new base grid, a
        // plot whose buildings came from a save has its cells zeroed and rebuilt from that list.
        if (!isNewGrid)
        {
            for (int i = 0; i < isNewPlot.Count; i++)
            {
                if (isNewPlot[i])
                {
                    globalBuildingInGrid.ListPlotBuilding[i].ListBuilding.Clear();
                }
            }
        }
        else
        {
            for (int i = 0; i < isNewPlot.Count; i++)
            {
                if (!isNewPlot[i])
                {
                    for (int j = 0; j < globalMap.globalGrid[i].grid.Length; j++)
                    {
                        globalMap.globalGrid[i].grid[j] = 0;
                    }
                    instance.tutoManager.CM.RestoreGridFromBuildingData(i, globalBuildingInGrid.ListPlotBuilding[i].ListBuilding);
                }
            }
        }
        // Missing timers get the emergency base time; a saved emergency time under 60 seconds is
        // raised to 60.
        if (timers == null)
        {
            timers = new PlayerTimer();
            timers.TimeRemainingForEmergency = instance.EmergencyBehaviour.BaseTime;
        }
        else if (timers.TimeRemainingForEmergency < 60)
        {
            timers.TimeRemainingForEmergency = 60;
        }
        // No player save: the camping level is rebuilt as the highest unlock level among placed
        // buildings, obstacles excluded, starting from 1. Plot 0 always counts; another plot
        // counts only when the inventory holds "plot_" plus its number from one, so index 2 needs
        // "plot_3". Plots load their maps first so their Buildings lists exist.
        if (playerSave == null)
        {
            playerSave = new CityBuilderPlayerSave();
            playerSave.player = new CityBuilderPlayerSave.Player();

            int levelCamping = 1;

            if (playerSave.player.gambleProgress == null)
            {
                playerSave.player.gambleProgress = new CityBuilderPlayerSave.GamblerProgress();
            }
            // setting level by all the buildings owned
            // create the map from the BuildingData of saves and then check the level required with the settings
            for (int i = 0; i < instance.tutoManager.CM.Plots.Count; i++)
            {
                instance.tutoManager.CM.Plots[i].LoadMap();
            }
            for (int id = 0; id < globalBuildingInGrid.ListPlotBuilding.Count; id++)
            {
                if (id != 0 && currentInventory.InventoryItem.Find(x => x.Name == "plot_" + (id + 1)) == null)
                {
                    continue;
                }
                foreach (Building bd in instance.tutoManager.CM.Plots[id].Buildings)
                {
                    if (bd.BuildingData == null || bd.BuildingData.ID == null)
                    {
                        continue;
                    }
                    CityBuilderBuildingsSettings.Settings settings = buildings.BuildingsSettings.Find(x => x.Name == bd.BuildingData.ID);

                    if (settings != null && settings.CurrentBuildingSetting != null && settings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles)
                    {
                        levelCamping = settings.CurrentBuildingSetting.UnlockLvl > levelCamping ? settings.CurrentBuildingSetting.UnlockLvl : levelCamping;
                    }
                    else if (settings != null)
                    {
                        // The evolution index is EvolutionLvl - 1 floored at 0: level 0 or 1 reads
                        // entry 0, level 3 reads entry 2.
                        if (settings.BuildingsEvolutionSettings[bd.BuildingData.EvolutionLvl - 1 < 0 ? 0 : bd.BuildingData.EvolutionLvl - 1] != null && settings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles)
                        {
                            levelCamping = settings.BuildingsEvolutionSettings[bd.BuildingData.EvolutionLvl - 1 < 0 ? 0 : bd.BuildingData.EvolutionLvl - 1].UnlockLvl > levelCamping ? settings.BuildingsEvolutionSettings[bd.BuildingData.EvolutionLvl - 1 < 0 ? 0 : bd.BuildingData.EvolutionLvl - 1].UnlockLvl : levelCamping;
                        }
                    }
                }
            }
            playerSave.player.heros = new List<HeroSave>();
            playerSave.player.levelCamping = levelCamping;
            // A rebuilt level above 1 puts the tutorial at step 40 and marks earlier missions
            // complete.
            if (levelCamping > 1)
            {
                playerSave.player.currentStepTuto = 40;
                ValidateMissionsToCampingLvl();
            }
            // Cap read for the rebuilt level, with the same indexing by level as
            // checkLvlUpCamping.
            playerSave.player.xpCap = xpCap.xpCap[levelCamping];
            playerSave.player.gambleProgress = new CityBuilderPlayerSave.GamblerProgress();
            ExportPlayerSave();
        }
        else if (playerSave.player.currentStepTuto < 40)
        {
            // A save still inside the tutorial, step under 40, is reset to the first checkpoint
            // and step 0, then written again.
            instance.RestoreFirstCheckpoint();
            playerSave.player.currentStepTuto = 0;

            // And saving again;
            ExportPlayerSave();
        }

        if (playerSave.player.gambleProgress == null)
        {
            playerSave.player.gambleProgress = new CityBuilderPlayerSave.GamblerProgress();
        }

        // Uses the stored leaving date and every plot's buildings; the result is kept in
        // disasters.
        Disaster.SetDisasterParameters(instance.NbMaxDisaster, instance.BasePercentDisaster, instance.DiminishingPercent);
        disasters = Disaster.CheckIfDisaster(timers.DisconnectionDate, globalBuildingInGrid.ListPlotBuilding);

        // True when the profile was just created here; such a profile is then not written to its
        // file below.
        bool fromMiniGame = false;
        if (miniGolfProfile == null)
        {
            fromMiniGame = true;
            miniGolfProfile = new MiniGolfProfile();
            miniGolfProfile.MiniGolfRecord = new List<MiniGolfProfile.TrackRecord>();
            miniGolfProfile.MiniGolfTutorialStep = MiniGolfTutorialManager.TutorialStep.CameraPan;
        }

        bool fromRunnerGame = false;
        if (runnerProfile == null)
        {
            fromRunnerGame = true;
            runnerProfile = new RunnerProfile();
            runnerProfile.RunnerRecord = new List<RunnerProfile.TrackRecord>();
        }

        #region InventoryAndHero

        // The daily ad count resets when the stored day, kept as midnight, differs from today in
        // the sortable "s" format.
        DateTime dt = playerSave.player.DailyAds;
        if (dt.ToString("s") != System.DateTime.Today.ToString("s"))
        {
            playerSave.player.DailyAds = System.DateTime.Today;
            playerSave.player.CurrentStepAds = 0;
        }

        // hero_1 is skipped; any other hero missing from the inventory is added to it, and later
        // repeats of a name are collected and removed after the loop, since the list cannot change
        // inside foreach. An empty task id clears that hero's task save.
        List<HeroSave> heroUnique = new List<XMLStructure.HeroSave>();
        List<HeroSave> heroToErase = new List<XMLStructure.HeroSave>();
        foreach (HeroSave hero in playerSave.player.heros)
        {
            if (hero.name == "hero_1")
            {
                continue;
            }
            CityBuilderInventory.Item item = currentInventory.InventoryItem.Find(x => x.Name == hero.name);
            if (item == null)
            {
                AddInventoryItem(hero.name);
            }
            HeroSave valid = heroUnique.Find(x => x.name == hero.name);
            if (valid != null)
            {
                heroToErase.Add(hero);
            }
            else
            {
                heroUnique.Add(hero);
                if (hero.taskSave != null && string.IsNullOrEmpty(hero.taskSave.idTask))
                {
                    hero.taskSave = null;
                }
            }
        }

        foreach (HeroSave hero in heroToErase)
        {
            playerSave.player.heros.Remove(hero);
        }
        #endregion

        // Then every "hero_" inventory item without save data gets some, and hero_1 is added if
        // missing.
        RestoreHeroesFromInventory();

        if (GPGSCenter.IsAuthenticated)
        {
            DisplayDeleteCloudSaveButton();
        }

        // From here ExportData no longer waits on processing, and IsUpAndRunning turns true before
        // the hero manager and city data init below.
        saveHasBeenProcessed = true;
        hasBeenLoadedOnce = true;

        instance.CBMI.cm.BuilderHerosManager.init();
        instance.tutoManager.CM.GetCityData();

        float size = instance.tutoManager.CM.loadingToFill.size;
        instance.tutoManager.CM.loadingToFill.size = Mathf.Min(1.0f, size + 0.2f);

        isLoading = false;
        // Signed in: rewrite the inventory and the minigame profiles that were loaded rather than
        // created, then ask for a cloud autosave with argument 3.0.
        if (GPGSCenter.IsAuthenticated)
        {
            XMLManager.SaveXml<CityBuilderInventory>(StorageDataPath.GetInternalDataPath(), "CityBuilderInventory", currentInventory);
            if (!fromMiniGame) XMLManager.SaveXml<MiniGolfProfile>(StorageDataPath.GetInternalDataPath(), "MiniGolfProfile", miniGolfProfile);
            if (!fromRunnerGame) XMLManager.SaveXml<RunnerProfile>(StorageDataPath.GetInternalDataPath(), "RunnerProfile", runnerProfile);
            Debug.LogError("FriendsProfileManager: NeighbourMap Unloaded");
            FriendsProfileManager.IsNeighbourMapLoaded = false;
            GPGSCenter.RequestAutoSave(3.0f);
        }

        instance.tutoManager.CM.CheckDailyCombo();

        // Daily quests start at camping level 8.
        if (playerSave.player.levelCamping >= 8)
        {
            CityBuilderDailyQuest.Instance.InitDailyQuests(DailyQuestPrefab, DailyQuestPopup);
        }

        // Sends one milestone event, the highest reached of 10, 20, 30 and 40 below level 50, or
        // 50 at the cap; none is sent once the "easterLevelSurveyA" key exists.
        if (playerSave.player.levelCamping < 50)
        {
            if (playerSave.player.levelCamping >= 40 && !PlayerPrefs.HasKey("easterLevelSurveyA"))
            {
                AdjustManager.Instance.RecordUniqueLevelEvent(AdjustManager.MyAdjustEvents.UniqueLevel, 40);
            }
            else if (playerSave.player.levelCamping >= 30 && !PlayerPrefs.HasKey("easterLevelSurveyA"))
            {
                AdjustManager.Instance.RecordUniqueLevelEvent(AdjustManager.MyAdjustEvents.UniqueLevel, 30);

            }
            else if (playerSave.player.levelCamping >= 20 && !PlayerPrefs.HasKey("easterLevelSurveyA"))
            {
                AdjustManager.Instance.RecordUniqueLevelEvent(AdjustManager.MyAdjustEvents.UniqueLevel, 20);
            }
            else if (playerSave.player.levelCamping >= 10 && !PlayerPrefs.HasKey("easterLevelSurveyA"))
            {
                AdjustManager.Instance.RecordUniqueLevelEvent(AdjustManager.MyAdjustEvents.UniqueLevel, 10);
            }
        }
        else if (!PlayerPrefs.HasKey("easterLevelSurveyA"))
        {
            AdjustManager.Instance.RecordUniqueLevelEvent(AdjustManager.MyAdjustEvents.UniqueLevel, 50);
        }

        // Runs once per key: the key is stored first, then the gift currencies are credited only
        // when the level is at least lvlMini and the platform is listed, so failing either still
        // uses up the key.
        if (!PlayerPrefs.HasKey(NewGameData.rewardGift.playprefsKey))
        {
            PlayerPrefs.SetString(NewGameData.rewardGift.playprefsKey, NewGameData.rewardGift.playprefsKey);
            if (PlayerSave.player.levelCamping >= NewGameData.rewardGift.lvlMini
                && NewGameData.rewardGift.platformsTypeGift.Exists(x => x == Application.platform))
            {
                foreach (var gift in NewGameData.rewardGift.gift)
                {
                    CreditCurrency(gift);

                    Debug.LogFormat("{0} {1} has given on {2} platform and level's player is {3}"
                        , gift.Amount, gift.Id.ToString(), Application.platform.ToString(), PlayerSave.player.levelCamping);
                }
            }
            else
            {
                Debug.LogFormat("{0} is the platform and level's player is {1}", Application.platform.ToString(), PlayerSave.player.levelCamping);

            }
        }
    }

    #region Camping level validate

    /// <summary>
    /// Marks missions complete for a rebuilt level: star missions with an unlock level under level
    /// - 5, others under level - 1. At level 12 that is star missions up to 6 and others up to 10;
    /// each star mission adds one star.
    /// </summary>
    static void ValidateMissionsToCampingLvl()
    {
        if (playerSave.player.MissionComplete == null)
        {
            playerSave.player.MissionComplete = new List<string>();
        }
        List<CityBuilderMission.Settings> listmission = mission.MissionSettings.FindAll(x => (x.ID.Contains("star") && x.levelCampingForUnlock < GetLevelCamping() - 5) || (x.levelCampingForUnlock < GetLevelCamping() - 1 && !x.ID.Contains("star")));
        foreach (CityBuilderMission.Settings m in listmission)
        {
            if (m.ID.Contains("star"))
            {
                playerSave.player.nbStars += 1;
            }
            playerSave.player.MissionComplete.Add(m.ID);
        }
    }
    #endregion

    #region Heros

    /// <summary>
    /// Creates hero save data for each inventory item starting with "hero_" that has none, then
    /// creates hero_1 if it is still missing.
    /// </summary>
    static void RestoreHeroesFromInventory()
    {
        foreach (CityBuilderInventory.Item item in currentInventory.InventoryItem)
        {
            if (item.Name.StartsWith("hero_") && playerSave.player.heros.Find(x => x.name == item.Name) == null)
            {
                instance.tutoManager.CM.BuilderHerosManager.CreateHeroInData(item.Name);
            }
        }
        if (!playerSave.player.heros.Exists(x => x.name == "hero_1"))
        {
            Debug.LogError("RESTORING TOM IN PLAYERSAVE");
            instance.tutoManager.CM.BuilderHerosManager.CreateHeroInData("hero_1");
        }
    }

    #endregion

    #region Creaters

    /// <summary>
    /// Loads the base grid into globalMap and sets isNewGrid; if that resource is missing, builds
    /// six empty plots of GridSize * GridSize cells.
    /// </summary>
    static void CreateFakeGrid()
    {
        isNewGrid = true;
        globalMap = XMLManager.OpenXml<CityBuilderGrid>(fMap);

        if (globalMap == null)
        {
            globalMap = new CityBuilderGrid();
            globalMap.globalGrid = new List<CityBuilderGrid.PlotGrid>();

            for (int i = 0; i <= 5; i++)
            {
                CityBuilderGrid.PlotGrid plot = new CityBuilderGrid.PlotGrid();
                plot.grid = new short[GridSize * GridSize];

                for (int j = 0; j < plot.grid.Length; j++)
                {
                    plot.grid[j] = 0;
                }
                globalMap.globalGrid.Add(plot);
            }
        }
    }

    /// <summary>
    /// Rebuilds the plot list with one entry per globalMap plot, creating a grid first when none
    /// exists. With fromLocalSave each plot reads its PlotBuilding file; a plot without one, or
    /// every plot when fromLocalSave is false, uses the base PlotBuilding resource, then an empty
    /// list.
    /// </summary>
    static void CreateBuildingData(bool fromLocalSave)
    {
        if (globalMap == null)
        {
            CreateFakeGrid();
        }

        if (globalBuildingInGrid == null)
        {
            globalBuildingInGrid = new CityBuilderBuildingInGrid();
        }
        globalBuildingInGrid.ListPlotBuilding = new List<CityBuilderBuildingInGrid.PlotBuilding>();
        for (int i = 0; i < globalMap.globalGrid.Count; i++)
        {
            CityBuilderBuildingInGrid.PlotBuilding building = null;

            if (fromLocalSave)
            {
                building = XMLManager.OpenSaveFile<CityBuilderBuildingInGrid.PlotBuilding>(sBIG + i);
            }

            // Set before the fallback so it records whether local data existed; when fromLocalSave
            // is false every entry becomes true.
            isNewPlot[i] = building == null;

            if (!fromLocalSave || building == null)
            {
                building = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>(fBIG + i);
                if (building == null)
                {
                    building = new CityBuilderBuildingInGrid.PlotBuilding();
                    building.ListBuilding = new List<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>();
                }
            }

            if (building != null)
            {
                globalBuildingInGrid.ListPlotBuilding.Add(building);
            }
            else
            {
                Debug.LogError("CreateBuildingData Error: building in grid is null");
            }
        }
    }

    #endregion

}
