/*
 * Runs a daily quest cycle of three tasks (a city mission, a petanque match against a target
 * opponent and a minigolf goal) and pays a hard-currency reward once all three are done.
 * InitDailyQuests is the entry point: it caches UI objects, loads the minigolf profile, decides
 * via CheckDailyQuest whether a new day has started, then either rolls new quests or restores
 * completion from the saved status. Completion lives in two places that must stay in step:
 * completionDico in memory and the persisted DailyStatus flags, which UpdateDailyQuestProgress
 * updates together before saving. UnlockDailyReward, UpdateDQUI and UpdateDQPopUp only render that
 * state, and they need InitDailyQuests to have run so the UI references are set.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class CityBuilderDailyQuest : MonoBehaviour {

	/// <summary>
	/// Set by the first instance to run Awake; later instances leave it unchanged.
	/// </summary>
	public static CityBuilderDailyQuest Instance;

	public enum DailyQuestType
	{
		None,
		CampingTask,
		MinigolfTask,
		PetanqueTask
	}
	public enum PetanqueTarget
	{
		None,
		Amandine,
		Tom,
		Andre
	}

	[Header("GD Values")]
	public int minigolfEnergyCost = 3;
	/// <summary>
	/// Credited as Hard currency in CollectDailyReward and written on the reward button label
	/// during init.
	/// </summary>
	public int dailyHCReward = 8;

	[Header("Dev Log")]
	public int dailyCompleted;

	private XMLStructure.MiniGolfProfile mGp;
	/// <summary>
	/// One entry per DailyQuestType, None included; None is never set true here, so the count of
	/// true values tops out at 3.
	/// </summary>
	private Dictionary<DailyQuestType, bool> completionDico;
	private XMLStructure.CityBuilderMission.Settings currentDailyCity;
	[SerializeField] private bool            isNewDay;
	private bool							initDone;

	/// <summary>
	/// Copy of DailyStatus.petanqueTarget, 1 to 3 once rolled, used as an index into
	/// PetanqueTarget.
	/// </summary>
	private int petanqueTarget;
	private string currentCityMission;
	/// <summary>
	/// Index of the daily mission, cycling through 1 to 108.
	/// </summary>
	private int currentDay;
	private GameObject dailyQuestPrefab;
	private GameObject dailyQuestPopup;
	private GameObject dailyQuestGainAnim;

	private Button dailyQuestRewardButton;
	[SerializeField] private bool displayHintPopup;
	[SerializeField] private bool rewardCollected;

	private void Awake()
	{
		if(Instance== null)
			Instance= this;
	}

	public void InitDailyQuests(GameObject dQPrefab, GameObject dQPopup)
	{
		if(completionDico == null)
		{
			// The loop casts each index to the enum, so this relies on the enum values running 0,
			// 1, 2, 3 with no gaps.
			completionDico = new Dictionary<DailyQuestType, bool>(Enum.GetNames(typeof(CityBuilderDailyQuest.DailyQuestType)).Length);
			for(int i=0; i< Enum.GetNames(typeof(CityBuilderDailyQuest.DailyQuestType)).Length; i++)
			{
				completionDico.Add((DailyQuestType)i, false);
			}
		}
		if(currentDailyCity == null)
		{
			currentDailyCity = new XMLStructure.CityBuilderMission.Settings();
		}
		if(dailyQuestPrefab == null)
		{
			dailyQuestPrefab = dQPrefab;
		}
		if(dailyQuestPopup == null)
		{
			dailyQuestPopup = dQPopup;
		}
		if(dailyQuestGainAnim == null)
		{
			// The gain animation is the fifth child of the popup's parent, found by position, so
			// reordering that hierarchy breaks this lookup.
			dailyQuestGainAnim = dQPopup.transform.parent.GetChild(4).gameObject;
		}
		// The null guard means the click listener is added only once per component lifetime, even
		// when init is called again.
		if(dailyQuestRewardButton == null)
		{
			dailyQuestRewardButton = dailyQuestPopup.transform.GetChild(1).GetChild(2).GetComponentInChildren<Button>();
			dailyQuestRewardButton.transform.GetChild(1).GetComponent<Text>().text = dailyHCReward.ToString();
			dailyQuestRewardButton.onClick.AddListener(CollectDailyReward);
		}

		// The profile load and day rollover run only once; repeat calls go straight to the hint
		// and UI refresh below.
		if(!initDone)
		{
			mGp = CityBuilderProfileManager.miniGolfProfile;
			if(mGp == null)
			{
				mGp = XMLManager.OpenSaveFile<XMLStructure.MiniGolfProfile>("MiniGolfProfile");
			}
			// New day: every task is reset, a new target is rolled and the mission index advances.
			if(CheckDailyQuest())
			{
				dailyCompleted = 0;
                rewardCollected = false;
                if (mGp.MiniGolfDailyStatus != null)
				{
					mGp.MiniGolfDailyStatus.status = false;
					mGp.MiniGolfDailyStatus.petanqueSuccess = false;
					mGp.MiniGolfDailyStatus.petanqueTarget = GetRandomPetanqueTarget();
					// The index wraps after 108, so lastDay 108 becomes 1 and 5 becomes 6.
					mGp.MiniGolfDailyStatus.lastDay = mGp.MiniGolfDailyStatus.lastDay + 1 > 108 ? 1 : mGp.MiniGolfDailyStatus.lastDay + 1;
					// Must run before the assignment on the next line, because it removes the
					// stock entry that matches the mission still held in mGp.dailyCityMission.
					RemoveOldDailyCityMission(mGp.dailyCityMission);
					mGp.dailyCityMission = ReworkDailyCityMissionProperties (CityBuilderProfileManager.dailyMissions.MissionSettings.Find(x => x.ID == "mission_daily_" + mGp.MiniGolfDailyStatus.lastDay));
					mGp.MiniGolfDailyStatus.dailyCityMissionDone = false;
					mGp.MiniGolfDailyStatus.rewardCollected = false;
					XMLManager.SaveXml<XMLStructure.MiniGolfProfile>(StorageDataPath.GetInternalDataPath(), "MiniGolfProfile", mGp);
				}
				else
				{
					InitDailyStatus();
					Debug.Log("DAILY STATUS NULL!");
				}
				isNewDay = true;
				Debug.Log("GET NEW DAILY QUESTS >> ");
			}
			else
			{
				// Same day: the saved flags are copied back into completionDico and missing or
				// out-of-sync data is repaired.
				if(mGp.MiniGolfDailyStatus != null)
				{
					// Without braces only the next line depends on this check; the flag copies
					// below run in every case.
					if(mGp.MiniGolfDailyStatus.lastDay == 0)
						mGp.MiniGolfDailyStatus.lastDay = 1;
						if(mGp.MiniGolfDailyStatus.status)
						{
							completionDico [DailyQuestType.MinigolfTask] = true;
						}
						// A zero target means no target was rolled, so a stored success only
						// counts when a target exists.
						if(mGp.MiniGolfDailyStatus.petanqueTarget > 0 && mGp.MiniGolfDailyStatus.petanqueSuccess)
						{
							completionDico [DailyQuestType.PetanqueTask] = true;
						}
						if(mGp.MiniGolfDailyStatus.dailyCityMissionDone)
						{
							completionDico[DailyQuestType.CampingTask] = true;
						}
						if (mGp.MiniGolfDailyStatus.petanqueTarget == 0) {
							Debug.Log("PETANQUE TARGET ZERO??");
							mGp.MiniGolfDailyStatus.petanqueTarget = GetRandomPetanqueTarget ();
							XMLManager.SaveXml<XMLStructure.MiniGolfProfile> (StorageDataPath.GetInternalDataPath (), "MiniGolfProfile", mGp);
						} if (mGp.dailyCityMission == null) {
							Debug.Log ("DAILY MISSION NULL??");
							mGp.dailyCityMission = CityBuilderProfileManager.dailyMissions.MissionSettings.Find (x => x.ID == "mission_daily_" + mGp.MiniGolfDailyStatus.lastDay);
							mGp.MiniGolfDailyStatus.dailyCityMissionDone = false;
							// ReworkDailyCityMissionProperties sets the amount to the player level
							// squared, and 99 is not a perfect square, so a mission that has been
							// through rework never matches this test.
							if (mGp.dailyCityMission.reward [0].Amount == 99) {
								Debug.Log ("QUATREVINGT DIX NEUF");
								mGp.dailyCityMission = ReworkDailyCityMissionProperties (CityBuilderProfileManager.dailyMissions.MissionSettings.Find (x => x.ID == "mission_daily_" + mGp.MiniGolfDailyStatus.lastDay));
							}
							XMLManager.SaveXml<XMLStructure.MiniGolfProfile> (StorageDataPath.GetInternalDataPath (), "MiniGolfProfile", mGp);
						} else if (mGp.dailyCityMission.ID.Contains ("mission_")) {
							// The numeric suffix of the saved mission ID is compared with lastDay.
							// On a mismatch the raw mission for lastDay is reloaded without being
							// reworked.
							if (int.Parse (mGp.dailyCityMission.ID.Replace ("mission_daily_", string.Empty)) == mGp.MiniGolfDailyStatus.lastDay) {
							} else {
								mGp.dailyCityMission = CityBuilderProfileManager.dailyMissions.MissionSettings.Find (x => x.ID == "mission_daily_" + mGp.MiniGolfDailyStatus.lastDay);
							}
							if (mGp.dailyCityMission.reward [0].Amount == 99) {
								Debug.Log ("QUATREVINGT DIX NEUF  -- " + mGp.dailyCityMission.reward [0].Amount);
								mGp.dailyCityMission = ReworkDailyCityMissionProperties (CityBuilderProfileManager.dailyMissions.MissionSettings.Find (x => x.ID == "mission_daily_" + mGp.MiniGolfDailyStatus.lastDay));
								XMLManager.SaveXml<XMLStructure.MiniGolfProfile> (StorageDataPath.GetInternalDataPath (), "MiniGolfProfile", mGp);
							}
						}
						dailyCompleted = completionDico.Count (kv => kv.Value.Equals(true));
				}
				else
				{
					InitDailyStatus();
					Debug.Log("DAILY STATUS NULL!");
				}
				isNewDay = false;
				Debug.Log("SHOW EXISTING DAILY QUESTS");
			}
			// Both branches leave mGp.MiniGolfDailyStatus and dailyCityMission set, and these
			// cached fields are read from them.
			petanqueTarget = mGp.MiniGolfDailyStatus.petanqueTarget;
			currentDailyCity = mGp.dailyCityMission;
			currentCityMission = currentDailyCity.goals[0].description;
			currentDay = mGp.MiniGolfDailyStatus.lastDay;
			rewardCollected = mGp.MiniGolfDailyStatus.rewardCollected;

			initDone = true;
		}

		if(mGp != null && PetanqueProfileManager.currentPetanqueProfile != null)
		{
			// The hint stays on until both the minigolf and the petanque tutorials have reached
			// Ended, and also when either profile is missing.
			if(mGp.MiniGolfTutorialStep == MiniGolfTutorialManager.TutorialStep.Ended
				&& PetanqueProfileManager.currentPetanqueProfile.PetanqueTutorialStep == PetanqueTutorialManager.TutorialStep.Ended)
			{
				displayHintPopup = false;
			}
			else
			{
				displayHintPopup = true;
			}
		}
		else
		{
			displayHintPopup = true;
		}

		Debug.Log("DAILY COLLECTED? >> " + mGp.MiniGolfDailyStatus.rewardCollected);
		UnlockDailyReward(dailyCompleted >= 3
					&& !rewardCollected);
		UpdateDQUI();
		UpdateDQPopUp();
	}

	/// <summary>
	/// A call with completed false does nothing. For the minigolf task the persisted status flag
	/// must already be true, because this method only mirrors it and does not set or save it.
	/// </summary>
	public void UpdateDailyQuestProgress(DailyQuestType dailyTask, bool completed)
	{
		if(completed)
		{
			switch(dailyTask)
			{
			case DailyQuestType.CampingTask:
				if(mGp.MiniGolfDailyStatus != null)
				{
					mGp.MiniGolfDailyStatus.dailyCityMissionDone = true;
					completionDico [DailyQuestType.CampingTask] = true;

					XMLManager.SaveXml<XMLStructure.MiniGolfProfile>(StorageDataPath.GetInternalDataPath(), "MiniGolfProfile", mGp);

					dailyCompleted = completionDico.Count (kv => kv.Value.Equals(true));
				}
				Debug.Log ("Camping daily DONE");
				break;
			case DailyQuestType.MinigolfTask:
				if(mGp.MiniGolfDailyStatus != null)
				{
					if (mGp.MiniGolfDailyStatus.status) {
						completionDico [DailyQuestType.MinigolfTask] = true;
					}
					dailyCompleted = completionDico.Count (kv => kv.Value.Equals(true));
				}
				Debug.Log ("Minigolf daily DONE");
				break;
			case DailyQuestType.PetanqueTask:
				if(mGp.MiniGolfDailyStatus != null)
				{
					mGp.MiniGolfDailyStatus.petanqueSuccess = true;
					completionDico [DailyQuestType.PetanqueTask] = true;

					XMLManager.SaveXml<XMLStructure.MiniGolfProfile>(StorageDataPath.GetInternalDataPath(), "MiniGolfProfile", mGp);

					dailyCompleted = completionDico.Count (kv => kv.Value.Equals(true));
				}
				Debug.Log ("Petanque daily DONE");
				break;
			default:
				break;
			}
			// The popup reference is only set by InitDailyQuests, so the unlock refresh is skipped
			// when init has not run.
			if(dailyQuestPopup != null)
			{
				UnlockDailyReward(dailyCompleted >= 3
					&& !rewardCollected);
			}
		}
	}

	/// <summary>
	/// Returns false below camping level 8. petanqueTarget.ToString() gives the number, not the
	/// enum name, so with target 2 any identifier containing "2" matches, until the petanque task
	/// is complete.
	/// </summary>
	public bool IsCurrentPetanqueTarget(string petanqueIA)
	{
		if(CityBuilderProfileManager.PlayerSave.player.levelCamping < 8)
		{
			return false;
		}
		if(petanqueIA.Contains(petanqueTarget.ToString())
			&& !completionDico[DailyQuestType.PetanqueTask])
		{
			return true;
		}
		return false;
	}

    public XMLStructure.MiniGolfProfile.DailyStatus GetMinigolfDailyStatus()
    {
        return mGp.MiniGolfDailyStatus;
    }

    public XMLStructure.MiniGolfProfile GetMinigolfProfile()
    {
        return mGp;
    }

	public int GetCurrentDay()
	{
		return currentDay;
	}

	public bool IsDailyCityMissionDone()
	{
		return mGp.MiniGolfDailyStatus.dailyCityMissionDone;
	}

	public XMLStructure.CityBuilderMission.Settings GetDailyCityMission()
	{
		if(currentDailyCity != null)
		{
			return currentDailyCity;
		}
		return mGp.dailyCityMission;
	}

	/// <summary>
	/// Side effect: currentDailyCity is replaced by the mission found by ID, so GetDailyCityMission
	/// returns it afterwards. countValide comes from the first goal only.
	/// </summary>
	public XMLStructure.CityBuilderMissionSaveData GetDailyCityData(string dailyMissionName)
	{
        Debug.LogError("GETTING DATA FROM " + dailyMissionName);
		XMLStructure.CityBuilderMissionSaveData _mSV = new XMLStructure.CityBuilderMissionSaveData();
		var _m = CityBuilderProfileManager.dailyMissions.MissionSettings.Find (x => x.ID == dailyMissionName);
		_mSV.active = _m.active;
		_mSV.countValide = _m.goals [0].countValide;
		_mSV.Finish = _m.Finish;
		_mSV.ID = _m.ID;
		currentDailyCity = _m;

		return _mSV;
	}

	public bool DailyQuestUpAndRunning()
	{
		return initDone;
	}

	/// <summary>
	/// A zero argument triggers a full refresh of the day label, the three task labels and the
	/// three progress bars. Any other value only sets the city mission bar to that fraction.
	/// </summary>
	public void UpdateDQPopUp(float dailyMissionProgress = 0f)
	{
		if(dailyMissionProgress == 0f)
		{
			dailyQuestPopup.transform.GetChild (1).GetChild (0).GetChild (5).GetComponent<Text> ().text = currentDay.ToString();

			dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(0).GetComponentInChildren<SetLabel>().SetLabelName("popup_obj_daily_city");
			// The suffix is the enum name picked by the stored target number.
			dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(1).GetComponentInChildren<SetLabel>().SetLabelNameWithSuffix("popup_obj_daily_petanque", ((PetanqueTarget)petanqueTarget).ToString());
			dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(2).GetComponentInChildren<SetLabel>().SetLabelName("popup_obj_daily_minigolf");

			if(mGp.MiniGolfDailyStatus.dailyCityMissionDone)
			{
				dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(0).GetComponentInChildren<Scrollbar>().size = 1;
			}
			else if(CityBuilderProfileManager.playerSave.player.MissionsStock.Find(x => x.ID == mGp.dailyCityMission.ID) == null)
			{
				dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(0).GetComponentInChildren<Scrollbar>().size = 0;
			}
			else
			{
                // Fraction of the goal count reached, e.g. countValide 3 of count 6 gives 0.5. A
                // mission that is absent from MissionsStock is shown as 0 by the branch above.
                dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(0).GetComponentInChildren<Scrollbar>().size = 
                    (float)CityBuilderProfileManager.playerSave.player.MissionsStock.Find(x => x.ID == mGp.dailyCityMission.ID).countValide / 
					currentDailyCity.goals[0].count;
			}

			dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(1).GetComponentInChildren<Scrollbar>().size = mGp.MiniGolfDailyStatus.petanqueSuccess ? 1 : 0;
			dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(2).GetComponentInChildren<Scrollbar>().size = mGp.MiniGolfDailyStatus.status ? 1 : 0;
		}
		else
		{
			dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(0).GetComponentInChildren<Scrollbar>().size = dailyMissionProgress;
		}

		if(displayHintPopup && dailyQuestPopup != null)
		{
			dailyQuestPopup.transform.GetChild(1).GetChild(1).GetChild(2).GetChild(4).gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// With no argument this compares today with the saved disconnection date. The task branches
	/// apply the same test to the minigolf status date, but the camping task always returns false.
	/// </summary>
	private bool CheckDailyQuest(DailyQuestType dailyTask = DailyQuestType.None)
	{
        if (dailyTask > 0)
        {
            switch (dailyTask)
            {
                case DailyQuestType.CampingTask:
                    return false;
                case DailyQuestType.MinigolfTask:
                    if ((System.DateTime.Today.Day == mGp.MiniGolfDailyStatus.Date.Day)
                        && System.DateTime.Today - mGp.MiniGolfDailyStatus.Date <= TimeSpan.FromDays(1))
                    {
                        return false;
                    }
                    else if (System.DateTime.Today.ToUniversalTime() - mGp.MiniGolfDailyStatus.Date <= TimeSpan.FromDays(1))
                    {
                        if (System.DateTime.UtcNow.Day != mGp.MiniGolfDailyStatus.Date.Day)
                        {
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                case DailyQuestType.PetanqueTask:
                    if ((System.DateTime.Today.Day == mGp.MiniGolfDailyStatus.Date.Day)
                        && System.DateTime.Today - mGp.MiniGolfDailyStatus.Date <= TimeSpan.FromDays(1))
                    {
                        return false;
                    }
                    else if (System.DateTime.Today.ToUniversalTime() - mGp.MiniGolfDailyStatus.Date <= TimeSpan.FromDays(1))
                    {
                        if (System.DateTime.UtcNow.Day != mGp.MiniGolfDailyStatus.Date.Day)
                        {
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                default:
                    return false;
            }
        }
        else
        {
            // Same day of month and no more than a day apart: no rollover. For example, a save at
            // 10:00 on the 14th that is checked later on the 14th returns false.
            if ((System.DateTime.Today.Day == CityBuilderProfileManager.timers.DisconnectionDate.Day)
                && System.DateTime.Today - CityBuilderProfileManager.timers.DisconnectionDate <= TimeSpan.FromDays(1))
            {
                return false;
            }
            // Local midnight converted to UTC is compared with the saved date. Within one day, a
            // rollover happens only if the current UTC day of month differs from the saved one.
            // Anything older returns true.
            if (System.DateTime.Today.ToUniversalTime() - CityBuilderProfileManager.timers.DisconnectionDate <= TimeSpan.FromDays(1))
            {
                if (System.DateTime.UtcNow.Day != CityBuilderProfileManager.timers.DisconnectionDate.Day)
                {
                    return true;
                }
                Debug.Log("Daily Q --> Cas GMT 00-02");
                return false;
            }
            return true;
        }
	}

	/// <summary>
	/// Never returns 0. A roll of 0.8 or more gives 3 (about 20%), 0.5 to below 0.8 gives 2 (about
	/// 30%), and the rest gives 1 (about 50%).
	/// </summary>
	private int GetRandomPetanqueTarget()
	{
		Debug.Log("GET RANDOM PETANQUE TARGET");
		int returnValue;
		float randomValue = UnityEngine.Random.Range(0.0f,1.0f);
		if(randomValue >= 0.8f)
		{
			returnValue = 3;
		}
		else if(randomValue >= 0.5f && randomValue < 0.8f)
		{
			returnValue = 2;
		}
		else
		{
			returnValue = 1;
		}
		return returnValue;
	}

	/// <summary>
	/// Builds a fresh status dated today on day 1 with a new target, assigns the first daily
	/// mission and saves. It replaces any existing status object.
	/// </summary>
	private void InitDailyStatus()
	{
		mGp.MiniGolfDailyStatus = new XMLStructure.MiniGolfProfile.DailyStatus();
		mGp.MiniGolfDailyStatus.Date = System.DateTime.Today;
		mGp.MiniGolfDailyStatus.lastDay = 1;
		mGp.MiniGolfDailyStatus.status = false;
		mGp.MiniGolfDailyStatus.petanqueSuccess = false;
		mGp.MiniGolfDailyStatus.petanqueTarget = GetRandomPetanqueTarget();
		Debug.Log (mGp.MiniGolfDailyStatus.lastDay);
		mGp.dailyCityMission = ReworkDailyCityMissionProperties (CityBuilderProfileManager.dailyMissions.MissionSettings.Find (x => x.ID == "mission_daily_" + mGp.MiniGolfDailyStatus.lastDay));
		mGp.MiniGolfDailyStatus.dailyCityMissionDone = false;

		XMLManager.SaveXml<XMLStructure.MiniGolfProfile>(StorageDataPath.GetInternalDataPath(), "MiniGolfProfile", mGp);
	}

	/// <summary>
	/// Scales the first goal and the first reward of the given mission to the player's camping
	/// level by changing that object directly, then returns it. Winning conditions and categories
	/// with no case here keep their goal count.
	/// </summary>
	private XMLStructure.CityBuilderMission.Settings ReworkDailyCityMissionProperties(XMLStructure.CityBuilderMission.Settings dailyCityMission)
	{
		int playerLvl = CityBuilderProfileManager.playerSave.player.levelCamping;
		switch(dailyCityMission.goals [0].WinCondition)
		{
		case XMLStructure.UNLOCKEDWIN.startBuilding:
			if(dailyCityMission.goals[0].categorieBulding== XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure)
			{
				dailyCityMission.goals [0].count = playerLvl <= 20 ? 2 : 3;
			}
			break;
		case XMLStructure.UNLOCKEDWIN.collectBuilding:
			if(dailyCityMission.goals[0].categorieBulding== XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business)
			{
				// Level 10 gives max(1, 4) = 4 collections, and level 1 gives max(1, 0) = 1. The
				// Essential case below grows with the square of the level, so level 10 gives 200.
				dailyCityMission.goals [0].count = Math.Max(1, (int)(playerLvl * 0.4));
			}
			else if(dailyCityMission.goals[0].categorieBulding== XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Essential)
			{
				dailyCityMission.goals [0].count = playerLvl * playerLvl * 2;
			}
			break;
		case XMLStructure.UNLOCKEDWIN.usePopInBuilding:
			if(dailyCityMission.goals[0].categorieBulding== XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business)
			{
				// Level 10 gives (int)(100 * 0.2) = 20. fillPopInHouse uses 0.4 instead, so level
				// 10 gives 40 there.
				dailyCityMission.goals [0].count = Math.Max(1, (int)(playerLvl * playerLvl * 0.2));
			}
			break;
		case XMLStructure.UNLOCKEDWIN.fillPopInHouse:
			dailyCityMission.goals [0].count = Math.Max(1, (int)(playerLvl * playerLvl * 0.4));
			break;
		case XMLStructure.UNLOCKEDWIN.CompleteTask:
			// Throws if no task matches the goal's ElementID. A duration of zero or less leaves
			// the count unchanged, while 8 hours (28800 s) or more means 1, 1 hour or more means
			// 2, and shorter tasks mean 4.
			int taskDurationSec = CityBuilderProfileManager.Tasks.TaskSettings.Find(x => x.ID == dailyCityMission.goals[0].ElementID).TimeActionSecond;
			if(taskDurationSec > 0)
			{
				if(taskDurationSec >= 28800)
				{
					dailyCityMission.goals [0].count = 1;
				}
				else if(taskDurationSec >= 3600)
				{
					dailyCityMission.goals [0].count = 2;
				}
				else
				{
					dailyCityMission.goals [0].count = 4;
				}
			}
			break;
		default:
			break;
		}

		// The reward is the level squared, e.g. 100 at level 10.
		dailyCityMission.reward[0].Amount = (int)Mathf.Pow(playerLvl, 2);

		XMLManager.SaveXml<XMLStructure.MiniGolfProfile>(StorageDataPath.GetInternalDataPath(), "MiniGolfProfile", mGp);

		return dailyCityMission;
	}

	/// <summary>
	/// Hidden only when all three tasks are done and the reward has been collected. Every other
	/// state shows the widget.
	/// </summary>
	private void UpdateDQUI()
	{
		if (dailyCompleted < 3)
        {
			ShowDQUI(true);
		}
		else if (dailyCompleted >= 3 && rewardCollected)
		{
			ShowDQUI(false);
		}
		else if(!rewardCollected)
		{
			ShowDQUI(true);
		}
	}

	private void UnlockDailyReward(bool unlock)
	{
		if(unlock)
		{
			dailyQuestPopup.transform.GetChild (1).GetChild (0).GetChild (0).gameObject.SetActive (true);
		}
		// The multiplication happens in float before dividing, so 2 completed tasks fill 2/3 of
		// the gauge instead of truncating to 0.
		dailyQuestPrefab.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image> ().fillAmount = (float)dailyCompleted * 1/3;
		dailyQuestPopup.transform.GetChild(1).GetChild(2).GetComponentInChildren<Button> ().interactable = unlock;
	}

	private void ShowDQUI(bool show)
	{
		dailyQuestPrefab.SetActive(show);
	}

	/// <summary>
	/// Uses mGp.dailyCityMission, not the argument, to find the stock entry to remove.
	/// </summary>
	private void RemoveOldDailyCityMission(XMLStructure.CityBuilderMission.Settings oldMission = null)
	{
		if(mGp.dailyCityMission != null && CityBuilderProfileManager.playerSave.player.MissionsStock.Find(x => x.ID == mGp.dailyCityMission.ID) != null)
		{
			XMLStructure.CityBuilderMissionSaveData previousDaily = CityBuilderProfileManager.playerSave.player.MissionsStock.Find(x => x.ID == mGp.dailyCityMission.ID);
			CityBuilderProfileManager.playerSave.player.MissionsStock.Remove(previousDaily);
			Debug.Log("OLD DAILY CITY REMOVED");
		}
	}

	/// <summary>
	/// Removing the listener first makes a second click in the same session do nothing. The flag is
	/// saved before the currency is credited.
	/// </summary>
	private void CollectDailyReward()
	{
		dailyQuestRewardButton.onClick.RemoveListener(CollectDailyReward);
		mGp.MiniGolfDailyStatus.rewardCollected = true;
		rewardCollected = mGp.MiniGolfDailyStatus.rewardCollected;
		XMLManager.SaveXml<XMLStructure.MiniGolfProfile>(StorageDataPath.GetInternalDataPath(), "MiniGolfProfile", mGp);
		Debug.Log("DAILY COLLECTED AND SAVED >> " + mGp.MiniGolfDailyStatus.rewardCollected);

		dailyQuestGainAnim.SetActive(true);
		CityBuilderManager.AudioInput.Play ("collect_hc");
		ProfileManager.CreditCurrency (XMLStructure.Currencies.TypeOfCurrency.Hard, dailyHCReward);
		UpdateDQUI();
		SaveDataInXml();
	}

	private void SaveDataInXml()
	{
		Debug.Log("SAVING DAILY DATA");
		// Asks GPGSCenter for an autosave with a 0.1 argument, in addition to the local XML save.
		GPGSCenter.RequestAutoSave(0.1f);
	}

}
