using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using System;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;

#if UNITY_ANDROID && !NO_GPGS
using GooglePlayGames.BasicApi.Multiplayer;
#endif

public class GPGSCenter : MonoBehaviour, IGameCenter
{
    public int Lvl = 0;

    private float autoSaveDefaultDelay = 3.0f;
    private float autoSaveCurrentDelay = 3.0f;
    private float autoSaveCounter = -1;
    private static GPGSCenter instance;

    private bool authenticated;

    bool gameCenterLvlAttempted;
    bool launchLocalCheck;
    bool localLvlAttempted;
    bool gameCenterLvlWaitToAttempt;
	bool _isReady = false;

    public static GPGSCenter Instance
    {
        get { return instance; }
    }

    public List<IAchievement> AchievementInProgress { get; set; }
    public List<IAchievementDescription> Achievements { get; set; }

    public bool IsReady
    {
        get { return _isReady; }
    }

    public static bool IsAuthenticated
    {
        get
        {
            return (instance!=null && instance.authenticated);
        }
    }

    public bool IsSaving
    {
        get
        {
            return isSaving;
        }
    }


    Texture2D screenImage;

    bool isSaving;

    public UnityEngine.Events.UnityEvent displaySavingHint;


    #region API IGameCenter
    public void ReportProgress(string aID, double p)
    {
        if (authenticated)
        {
            #if UNITY_ANDROID && !NO_GPGS
            GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(aID, (int)p, OnReportProgress);
            #endif
        }
    }

    public void ReportProgress(string aID)
    {
        if (authenticated)
        {
            #if UNITY_ANDROID && !NO_GPGS
            GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(aID, 100.0f, OnReportProgress);
            #endif
        }
    }

    public void RevealAchievement(string aID)
    {
        if (authenticated)
        {
            #if UNITY_ANDROID && !NO_GPGS
            Social.ReportProgress(aID, 0, OnReveal);
            #endif
        }
    }

    public IAchievement GetCurrentIterationOfAchievement(List<string> lID, out int idx)
    {
        idx = -1;
        #if UNITY_ANDROID && !NO_GPGS
        if (AchievementInProgress == null || AchievementInProgress.Count == 0) return null;

        for (var idxL = 0; idxL < lID.Count; idxL++)
        {
            IAchievement aL = AchievementInProgress.Find(x => x.id == lID[idxL] && !x.completed );
            if (aL != null)
            {
                idx = idxL;
                return aL;
            }
        }
        #endif
        return null;
    }

    public void OnAuthentication(bool auth)
    {
        authenticated = auth;
        if(auth == true)
        {
            #if UNITY_ANDROID && !NO_GPGS
            GooglePlayGames.PlayGamesPlatform.Instance.LoadAchievementDescriptions(OnAchievementDescriptions);
            GooglePlayGames.PlayGamesPlatform.Instance.LoadAchievements(OnAchievements);
            #endif
        }
        else
        {
            Debug.LogError("cannot log");
            OnGameCenterReady(false);
        }
    }

    public void OnAchievements(IAchievement[] achievement)
    {
        if (AchievementInProgress == null) AchievementInProgress = new List<IAchievement>();
        else AchievementInProgress.Clear();

        if (achievement == null) return;

        foreach(PlayGamesAchievement a in achievement)
        {
            AchievementInProgress.Add(a);
        }
    }

    public void OnAchievementDescriptions(IAchievementDescription[] aDesc)
    {
        if (Achievements == null) Achievements = new List<IAchievementDescription>();
        else Achievements.Clear();
        if (aDesc == null) return;

        foreach (PlayGamesAchievement a in aDesc)
        {
            Achievements.Add(a);
        }
    }

    public void OnReveal(bool result)
    {
        Social.ShowAchievementsUI();
    }

    public void OnReportProgress(bool result)
    {
        if (result == true)
        {
            #if UNITY_ANDROID && !NO_GPGS
            GooglePlayGames.PlayGamesPlatform.Instance.LoadAchievements(OnAchievements);
            #endif
            return;
        }
        else
            Debug.LogError("process report failed");
    }

    public string GetGameCenterID()
    {
        if (authenticated == true)
        {
            #if UNITY_ANDROID && !NO_GPGS
            return ((GooglePlayGames.PlayGamesLocalUser)Social.localUser).id;
            #endif
        }

        return String.Empty;
    }

    public void Associate()
    {
    }
    #endregion

    #region Callbacks
    public void OnGameCenterReady(bool isReady)
    {
		isSaving = false;

        SavingIconManager.DisplayIsSaving(false);

        if (IsReady == true)
            return;

            _isReady = true;
            
			StartCoroutine(ProcessWhenReady());
    }
    #endregion

    void Update()
    {
        if(isSaving == false)
        {
            if (autoSaveCounter >= 0 && IsSavingAuthorized())
            {
                autoSaveCounter -= Time.deltaTime;
                if (autoSaveCounter < 0)
                    StartAutoSaving();
            }
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            _isReady = false;
            instance = this;
            instance.autoSaveCurrentDelay = instance.autoSaveDefaultDelay;
            displaySavingHint.Invoke();
        }
        else
        {
            instance._isReady = false;
            instance.autoSaveCurrentDelay = instance.autoSaveDefaultDelay;
            instance.OnGameCenterReady(false);
            GameObject.Destroy(this.transform.parent.gameObject, 0);
            return;
        }

        DontDestroyOnLoad(this.transform.parent.gameObject);
        startTime = Time.time;
        timeSpent = 0;
		StartCoroutine(GPGConnectionRoutine());
    }

    double startTime=0;
    double timeSpent=0;

	IEnumerator GPGConnectionRoutine()
	{

		yield return 0;

        #if UNITY_ANDROID && !NO_GPGS
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;

		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
		// Enable SavedGame to auto-manage the cloud-based save game data
		PlayGamesPlatform.InitializeInstance(config);

		PlayGamesPlatform.Activate();
        if (Social.localUser.authenticated == false)
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    OnAuthentication(success);
                    StartCoroutine(ShowSaveWhenReady());
                }
                else
                {
                    OnGameCenterReady(false);
                }
            });
        }
        else
        {
            OnAuthentication(true);
            OnGameCenterReady(false);
        }
        #else
        OnGameCenterReady(false);
        #endif
    }

    IEnumerator ProcessWhenReady()
    {
		yield return new WaitUntil(() => CityBuilderProfileManager.SaveIsReadyToProcess);
        
        CityBuilderProfileManager.ProcessAndRepairCurrentSave();
    }

    IEnumerator ShowSaveWhenReady()
    {
        while (CityBuilderProfileManager.SaveIsReadyToProcess == false)
        {
            yield return (0.1);
        }

        #if UNITY_ANDROID && !NO_GPGS
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.FetchAllSavedGames(GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, CheckAvailableSavesInCloud);
        #endif
    }

    private void CheckAvailableSavesInCloud(SavedGameRequestStatus status, List<ISavedGameMetadata> saves)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            string backupName = null;
            if (saves.Count > 0)
            {
                backupName = PlayerPrefs.GetString("AutoSave");
                if (backupName == null ||
                !saves.Exists(x => x.Filename == PlayerPrefs.GetString("AutoSave")))
                {
                    backupName = saves[0].Filename;
                }
            }

            if (backupName != null)
                OpenSavedGame(backupName, LoadOpenSave);
            else
                ShowSaveGameGUI();
        }
        else
            OnGameCenterReady(false);
    }

    void ShowLoadSaveUI()
    {
        #if UNITY_ANDROID && !NO_GPGS
        uint maxNumToDisplay = 5;
        bool allowCreateNew = true;
        bool allowDelete = true;

        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.ShowSelectSavedGameUI("Select saved game to load",
            maxNumToDisplay,
            allowCreateNew,
            allowDelete,
            OnLoadSavedGameSelected);
        #endif
    }

    public void OnLoadSavedGameSelected(SelectUIStatus status, ISavedGameMetadata game)
    {
        if (status == SelectUIStatus.SavedGameSelected)
        {
            string filename = game.Filename;
            if (filename == null || filename.Length == 0 || filename == string.Empty)
            {
                OnGameCenterReady(false);
                filename = "Sauvegarde" + System.DateTime.UtcNow.ToBinary();
                OpenSavedGame(filename, WriteOnOpenedSave);
            }
            else
                OpenSavedGame(filename, LoadOpenSave);
        }
        else
        {
            Debug.LogError("[GPGSCenter] OnSavedGameSelected Error: " + status);
            OnGameCenterReady(false);
        }
    }

    void LoadOpenSave(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            PlayerPrefs.SetString("AutoSave", game.Filename);
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            savedGameClient.ReadBinaryData(game, OnSavedGameDataRead);
        }
        else
            OnGameCenterReady(false);
    }

    public void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            CityBuilderProfileManager.FromBytes(data);
            OnGameCenterReady(true);
        }
        else
        {
            Debug.LogError("[GPGSCenter] OnSavedGameDataRead Error: " + status);
            OnGameCenterReady(false);
        }
    }

    void ShowSaveGameGUI()
    {
        isSaving = true;

        #if UNITY_ANDROID && !NO_GPGS
        uint maxNumToDisplay = 5;
        bool allowCreateNew = true;
        bool allowDelete = true;

        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.ShowSelectSavedGameUI("Save game",
            maxNumToDisplay,
            allowCreateNew,
            allowDelete,
            OnSavedGameSelected);
        #endif
    }

    public static bool IsSavingAuthorized()
    {
        bool res = true;

        if (!PlayerPrefs.HasKey("AutoSave") ||
             instance.authenticated == false ||
             instance.IsReady == false ||
             ((CityBuilderProfileManager.HasBeenLoadedOnce == false &&
             CityBuilderProfileManager.SaveHasBeenProcessed == false) || 
             FriendsProfileManager.IsNeighbourMapLoaded || 
             CityBuilderProfileManager.IsLoading) )
        {
                res = false;
        }

        return res;
    }

    public static void RequestAutoSave(float delay)
    {
        if (IsSavingAuthorized() == false)
            return;

        if (delay < instance.autoSaveCurrentDelay)
            instance.autoSaveCurrentDelay = delay;

        SavingIconManager.DisplayIsSaving(true);
        instance.autoSaveCounter = instance.autoSaveCurrentDelay;
    }

    public static void RequestAutoSave()
    {
        RequestAutoSave(instance.autoSaveDefaultDelay);
    }

    void StartAutoSaving()
    {
        if (IsSavingAuthorized() == false)
        {
            SavingIconManager.DisplaySavingError(true);
            return;
        }

        isSaving = true;
        instance.autoSaveCurrentDelay = instance.autoSaveDefaultDelay;

        OpenSavedGame(PlayerPrefs.GetString("AutoSave"), WriteOnOpenedSave);
    }

    public void OnSavedGameSelected(SelectUIStatus status, ISavedGameMetadata game)
    {
        if (status == SelectUIStatus.SavedGameSelected)
        {
            // handle selected game save
            string filename = game.Filename;
            if (filename == null || filename.Length == 0 || filename == string.Empty)
            {
                filename = "Sauvegarde" + System.DateTime.UtcNow.ToBinary();
            }
            OpenSavedGame(filename, WriteOnOpenedSave);
        }
        else
        {
            Debug.LogError("[GPGSCenter] OnSavedGameSelected Error: " + status);
            OnGameCenterReady(false);
        }
    }

    public void WriteOnOpenedSave(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (!FriendsProfileManager.IsNeighbourMapLoaded && status == SavedGameRequestStatus.Success)
        {
            PlayerPrefs.SetString("AutoSave", game.Filename);
            byte[] savedData = CityBuilderProfileManager.ToBytes();
            SaveGame(game, savedData);
        }
        else
        {
            if(FriendsProfileManager.IsNeighbourMapLoaded)
                Debug.LogError("[GPGSCenter] WriteOnOpenedSave Error: neighbour map is still loaded");
            else
                Debug.LogError("[GPGSCenter] WriteOnOpenedSave Error: " + status);
            
            SavingIconManager.DisplaySavingError(true);
            OnGameCenterReady(false);
            isSaving = false;
        }
    }

    private void SaveGame(ISavedGameMetadata game, byte[] savedData)
    {
        #if UNITY_ANDROID && !NO_GPGS
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        timeSpent = Time.time - startTime;
        TimeSpan ts = TimeSpan.FromSeconds(timeSpent);
        startTime = Time.time;
        Debug.LogFormat("time spent == {3} Calcul: {0} + {1} => {2} reset startTime == {4} <=> Time.time {5}", game.TotalTimePlayed, ts, game.TotalTimePlayed.Add(ts), timeSpent, startTime, Time.time);
        GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder builder = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder ();
        SavedGameMetadataUpdate updatedMetadata = builder
    .WithUpdatedDescription("Sauvegarde du "+System.DateTime.UtcNow)
    .WithUpdatedPlayedTime(game.TotalTimePlayed.Add(ts))
    .Build();

        savedGameClient.CommitUpdate(game, updatedMetadata, savedData, OnSavedGameWritten);
        #endif
    }

    public void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            OnGameCenterReady(true);
        }
        else
        {
            Debug.LogError("[GPGSCenter] OnSavedGameWritten Error: " + status);
            SavingIconManager.DisplaySavingError(true);
            OnGameCenterReady(false);
        }
        isSaving = false;
    }

    #region Open Save

    void OpenSavedGame(string filename, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
    {
        #if UNITY_ANDROID && !NO_GPGS
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, callback);
        #endif
    }
    #endregion

    #region Delete Save
    public static void DeleteAutosaveFromCloud()
    {
        if (!PlayerPrefs.HasKey("AutoSave") || !instance.authenticated || !instance.IsReady)
            return;

        instance.isSaving = true;
        DeleteGameData(PlayerPrefs.GetString("AutoSave"));
    }

    public static void DeleteGameData(string filename)
    {
        #if UNITY_ANDROID && !NO_GPGS
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, DeleteSavedGame);
        #endif
    }

    public static void DeleteSavedGame(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            #if UNITY_ANDROID && !NO_GPGS
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            savedGameClient.Delete(game);
            #endif
            instance.authenticated = false;
            CityBuilderProfileManager.doNotSaveOnExit = true;
            PlayerPrefs.DeleteAll();
            Application.Quit();
        }
        else
        {
            // handle error
            instance.isSaving = false;
        }
    }
    #endregion
}
