using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using static NetworkLowAPI;
using System.Xml.Serialization;

#if UNITY_ANDROID && GPGC

using GooglePlayGames.BasicApi;
using GooglePlayGames;
#endif
using UnityEngine.SocialPlatforms.GameCenter;

public interface IGameCenter
{
    string GetGameCenterID();
    void Associate();
    bool IsReady { get; }
}

public class IOSGameCenter : MonoBehaviour, IGameCenter
{
    public int Lvl;
    private static IOSGameCenter instance = null;
    bool authenticated = false;
    internal bool gameCenterLvlAttempted = false;
    internal bool launchLocalCheck = false;
    internal bool localLvlAttempted = false;
    internal bool gameCenterLvlWaitToAttempt = false;
    bool _isReady = false;

    public static IOSGameCenter Instance
    {
        get
        {
            return instance;
        }
    }

    public List<IAchievement> AchievementInProgress { get; set; }
    public List<IAchievementDescription> Achievements { get; set; }
    public bool IsReady
    {
        get
        {
            return _isReady;
        }
    }

    public void ReportProgress(string aID, double p)
    {
        if (!authenticated)
            return;

        Social.ReportProgress(aID, p, OnReportProgress);
    }

    public void RevealAchievement(string aID)
    {
        if (!authenticated)
            return;

        Social.ReportProgress(aID, 0.0, OnReveal);
    }

    public IAchievement GetCurrentIterationOfAchievement(List<string> lID, out int idx)
    {
       
            idx = -1;
            Debug.Log("LID : ");
            foreach (string id in lID)
            {
                Debug.Log(id);
            }
            Debug.Log("AIP : ");
            if (null != AchievementInProgress)
            {
                foreach (IAchievement ai in AchievementInProgress)
                {
                    Debug.Log(ai);
                }
            }

            if (null == AchievementInProgress ||AchievementInProgress.Count == 0)
                return null;

            for (int idxL = 0; idxL < lID.Count; ++idxL)
            {
                IAchievement ret = AchievementInProgress.Find(x =>
                {
                    return (x.id == lID[idxL] && !x.completed);
                });

                if (null != ret)
                {
                    idx = idxL;
                    return ret;
                }
            }
            return null;
        
    }

    public IAchievementDescription GetCurrentIterationOfAchievementToUnlock(List<string> lID, out int idx)
    {
        
            idx = -1;
            for (int idxL = 0; idxL < lID.Count; ++idxL)
            {
                IAchievement currentAchv = AchievementInProgress.Find(x =>
                {
                    return x.id == lID[idxL];
                });

                if (null == currentAchv)
                {

                    IAchievementDescription ret = Achievements.Find(x =>
                        {
                            return (x.id == lID[idxL]);
                        });

                    if (null != ret)
                    {
                        idx = idxL;
                        return ret;
                    }
                }
            }
            return null;
        
    }

    public void OnReveal(bool result)
    {
        if (result)
            Debug.Log("reveal reported");
        else
            Debug.LogError("reveal failed");

        Social.ShowAchievementsUI();
    }

    public void OnAuthentication(bool auth)
    {
        Debug.Log("OnAuthentication " + authenticated);
        authenticated = auth;
        if (auth == true)
        {
            Debug.Log("My UID : " + Social.localUser.id);
            Social.LoadAchievementDescriptions(OnAchievementDescriptions);
            Social.LoadAchievements(OnAchievements);
            gameCenterLvlWaitToAttempt = true;
            OnGameCenterReady(true);
        }
        else
        {
            OnGameCenterReady(false);
            Debug.LogError("cannot log");
        }
    }

    public void OnAchievements(IAchievement[] achievement)
    {
        Debug.Log("OnAchievements");
        if (null == AchievementInProgress)
        {
            AchievementInProgress = new List<IAchievement>();
        }
        else
        {
            AchievementInProgress.Clear();
        }
        foreach (IAchievement ia in achievement)
        {
            AchievementInProgress.Add(ia);
            Debug.Log(ia);
        }
    }

    public void OnAchievementDescriptions(IAchievementDescription[] aDesc)
    {
        Debug.Log("OnAchievementDescriptions");
        if (null == Achievements)
        {
            Achievements = new List<IAchievementDescription>();
        }
        else
        {
            Achievements.Clear();
        }
        foreach (IAchievementDescription iad in aDesc)
        {
            Achievements.Add(iad);
            Debug.Log(iad);
        }
    }

    public void OnReportProgress(bool result)
    {
        if (result)
        {
            Debug.Log("process reported");
            Social.LoadAchievements(OnAchievements);
        }
        else
            Debug.LogError("process report failed");
    }

    public string GetGameCenterID()
    {
        if (authenticated)
        {
            return Social.localUser.id;
        }
        else
            return string.Empty;
    }

    public void Associate()
    {
		if (ProfileManager.offline)
			return;
		
        string data = string.Format("{0}@{1}", SystemInfo.deviceUniqueIdentifier, GetGameCenterID());
        ((Client)NetManager.Instance).SendRequestOfType(Request.TypeOfRequest.AssociateCamping, data);
        OnGameCenterReady(true);
    }

    public void OnGameCenterReady(bool isReady)
    {
        if (IsReady)
            return;


        Debug.LogError("OnGameCenterReady");
        _isReady = true;
    }
    void Update()
    {
        if (!authenticated || ProfileManager.offline)  
            return;

        if (gameCenterLvlWaitToAttempt && ((Client)NetManager.Instance).IsServerAvailable)
        {
            gameCenterLvlWaitToAttempt = false;
            gameCenterLvlAttempted = true;
            ((Client)NetManager.Instance).SendRequestOfType(Request.TypeOfRequest.GameCenterCampingLvl, GetGameCenterID());
        }

        if (gameCenterLvlAttempted && Lvl != 0 && !launchLocalCheck)
        {
            if (Lvl == -1)
            {
                Lvl = 0;
                launchLocalCheck = true;
            }
            else
            {
                OnGameCenterReady(true);
            }
        }
        if (launchLocalCheck)
        {
            if (!localLvlAttempted)
            {
                localLvlAttempted = true;
                ((Client)NetManager.Instance).SendRequestOfType(Request.TypeOfRequest.LocalCampingLvl, SystemInfo.deviceUniqueIdentifier);
            }
            else if (Lvl != 0)
            {
                if (Lvl == -1)
                {
                    OnGameCenterReady(true);
                }
                else
                {
                    Debug.Log("IOSGameCenter disable LoadGame");

                    OnGameCenterReady(false);

                    ((Client)NetManager.Instance).CBM.UserLvl.text = Lvl.ToString();
                    ((Client)NetManager.Instance).CBM.AssociateScreen.SetActive(true);
                    launchLocalCheck = false;
                }
            }
        }
    }

    void Awake()
    {
        _isReady = false;
        Destroy(gameObject, 0.0f);
    }


    static IEnumerator ProcessWhenReady()
    {
        //Wait until the save is ready to be processed
        yield return new WaitUntil(() => CityBuilderProfileManager.SaveIsReadyToProcess);
        CityBuilderProfileManager.ProcessAndRepairCurrentSave();
    }
}
