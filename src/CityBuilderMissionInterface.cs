/*
 * Keeps the mission HUD in step with the player's saved mission stock. During the Play phase,
 * FixedUpdate rebuilds whenever the stock count differs from the last count seen: it checks for a
 * level-up, then PrintMissionStockAndActive reorders the daily and xmas entries, spawns a quest
 * button for each mission that has none yet, and prunes obsolete and out-of-season entries from
 * the stock. UpdateFillAmout drives a button's clock and finish flag by mission ID, and
 * updateExclamation reads those flags. listButtonQuest is the shared record of which missions
 * already have a button.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using static XMLStructure;

public class CityBuilderMissionInterface : MonoBehaviour {
	public List<GameObject> listButtonQuest;
	public GameObject HUDListMissions;
	public GameObject popupStar;
	public GameObject PrefabMission;
	public Transform startPositionMissions;
	public GameObject popupQuest;
	public CityBuilderDial dialogue;
	public Text GoldText;
	private bool init = false;
	public GameObject exclamation;
	/// <summary>
	/// Starts at -1 so the first Play-phase FixedUpdate with a loaded save always rebuilds, even
	/// when the stock is empty.
	/// </summary>
	private int currentNbMission = -1;
	public CityBuilderManager cm;
	public GameObject holderQuest;
	public GameObject btnMissionFold;
	public GameObject btnMissionUnfold;
	public CityBuilderStarsInterface starsInterface;
    /// <summary>
    /// Matched case-insensitively as substrings of mission IDs. Matching missions are retired when
    /// no valid sale event and no "shop_banner_event" banner is running.
    /// </summary>
    private readonly string[] seasonalEvents = new string[]{"Easter", "Halloween", "Xmas"};

    /// <summary>
    /// While true, PrintMissionStockAndActive skips restoring hero tasks.
    /// </summary>
    public bool justLeveledUp = false;
	
	void FixedUpdate ()
	{
		if (CityBuilderProfileManager.PlayerSave != null)
		{
			// Only a change in count triggers a rebuild; reordering entries without changing the
			// count does not.
			if (CityBuilderProfileManager.PlayerSave.player.MissionsStock.Count != currentNbMission && cm.CurrentGamePhase == CityBuilderManager.GamePhase.Play)
			{
                CityBuilderMissionManager.CheckLevelUp();
				PrintMissionStockAndActive();
				// Read after the rebuild, because PrintMissionStockAndActive may itself insert or
				// remove entries.
				currentNbMission = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Count;
			}
		}
	}
	
	public void PrintMissionStockAndActive()
	{
		List<CityBuilderMissionSaveData> listMissionsCompleted = new List<CityBuilderMissionSaveData>();  
        List<CityBuilderMissionSaveData> toRM = new List<CityBuilderMissionSaveData>();
		bool daily = false;

		// Daily and xmas ordering applies only from camping level 8 and only while the daily quest
		// system is running.
		if (CityBuilderProfileManager.playerSave.player.levelCamping >= 8)
		{
			if(CityBuilderDailyQuest.Instance.DailyQuestUpAndRunning())
			{
                if (!CityBuilderDailyQuest.Instance.IsDailyCityMissionDone())
                {
                    // Today's daily is added when no stock ID contains "daily" or when the stored
                    // daily's ID differs from today's.
                    if (CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID.Contains("daily")) == null || string.Equals(CityBuilderDailyQuest.Instance.GetDailyCityMission().ID, CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID.Contains("daily")).ID) == false)
                    {
                        CityBuilderMissionSaveData msd = new CityBuilderMissionSaveData();
                        CityBuilderMission.Settings cbd = CityBuilderDailyQuest.Instance.GetDailyCityMission();
                        msd.active = cbd.active;
                        // Only the first goal's progress is copied into the save entry.
                        msd.countValide = cbd.goals[0].countValide;
                        msd.Finish = cbd.Finish;
                        msd.ID = cbd.ID;
                        if (CityBuilderProfileManager.PlayerSave.player.MissionsStock.Count == 0)
                            CityBuilderProfileManager.PlayerSave.player.MissionsStock.Add(msd);
                        else
                        {
                            if (CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID.Contains("daily")) != null)
                            {
                                // An outdated daily entry is removed wherever it sits before
                                // today's daily is inserted at index 0.
                                if (string.Equals(CityBuilderDailyQuest.Instance.GetDailyCityMission().ID, CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID.Contains("daily")).ID) == false)
                                    CityBuilderProfileManager.PlayerSave.player.MissionsStock.Remove(CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID.Contains("daily")));
                            }
                            CityBuilderProfileManager.PlayerSave.player.MissionsStock.Insert(0, msd);
                        }
                        Debug.Log("INSERTED DQ!!" + cbd.ID);
                    }
                    
                    if (CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID.Contains("xmas")) != null)
                    {
                        var currentXmas = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID.Contains("xmas"));
                        var currentIndex = CityBuilderProfileManager.PlayerSave.player.MissionsStock.FindIndex(x => x.ID.Contains("xmas"));
                        // While the daily is pending, xmas belongs at index 1, right after the
                        // daily at index 0. For example, [daily, a, xmas] has xmas at index 2,
                        // which is moved to give [daily, xmas, a]. Setting daily forces all
                        // buttons to be rebuilt in the new order.
                        if (currentIndex == 0 || currentIndex > 1)
                        {
                            CityBuilderProfileManager.PlayerSave.player.MissionsStock.RemoveAt(currentIndex);
                            CityBuilderProfileManager.PlayerSave.player.MissionsStock.Insert(1, currentXmas);
                            daily = true;
                        }
                    }
                }
                else
                {
                    if (CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID.Contains("xmas")) != null)
                    {
                        var currentXmas = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID.Contains("xmas"));
                        var currentIndex = CityBuilderProfileManager.PlayerSave.player.MissionsStock.FindIndex(x => x.ID.Contains("xmas"));
                        // Once the daily is done, xmas is moved to the front instead.
                        if (currentIndex > 0)
                        {
                            CityBuilderProfileManager.PlayerSave.player.MissionsStock.RemoveAt(currentIndex);
                            CityBuilderProfileManager.PlayerSave.player.MissionsStock.Insert(0, currentXmas);
                            daily = true;
                        }
                    }
                }
			}
		}
		

		
		// Clearing listButtonQuest makes the lookup below find no buttons, so every mission is
		// respawned in stock order. The loop stops before child 0, which stays in place, and
		// Destroy takes effect only at the end of the frame.
		if(daily)
		{
            // destroy all quests
			listButtonQuest.Clear();
			for (int i = HUDListMissions.transform.childCount - 1; i > 0; i--)
			{
				UnityEngine.Object.Destroy(HUDListMissions.transform.GetChild(i).gameObject);
			}
			Debug.LogError("MISSION MOVED");
			daily = false;
		}
		
        #region NORMAL_SYS
		for(int i=0; i< CityBuilderProfileManager.PlayerSave.player.MissionsStock.Count; i++)
		{
			// Used only to spot obsolete IDs. Daily IDs are absent from this list, so they are
			// exempt from pruning.
			XMLStructure.CityBuilderMission.Settings check = CityBuilderProfileManager.Mission.MissionSettings.Find(x=> x.ID == CityBuilderProfileManager.PlayerSave.player.MissionsStock[i].ID);

			bool isSeasonalEvent = false;
			if (check == null && !CityBuilderProfileManager.PlayerSave.player.MissionsStock[i].ID.Contains("daily"))
			{
				// Collected here and removed after the loop, because removing during indexed
				// iteration would shift later entries.
				listMissionsCompleted.Add (CityBuilderProfileManager.PlayerSave.player.MissionsStock[i]);
				Debug.Log("DELETED OBSOLETE MISSION ==> " + CityBuilderProfileManager.PlayerSave.player.MissionsStock[i].ID);
			}
			else 
			{
				// With no sale events, Find returns null, so the seasonal check still runs.
				if (cm.ClassicShop.CurrentSaleEvents.Count == 0 || !cm.ClassicShop.AreCurrentSaleEventsValid())
				{
					if (cm.ClassicShop.CurrentSaleEvents.Find(x => x.description.Contains ("shop_banner_event")) == null)
					{
                        for (int j = 0; j < seasonalEvents.Length; j++)
                        {
                            if (CityBuilderProfileManager.PlayerSave.player.MissionsStock[i].ID.CaseInsensitiveContains(seasonalEvents[j], StringComparison.CurrentCultureIgnoreCase))
                            {
                                Debug.LogError("FOUND SEASONAL > " + CityBuilderProfileManager.PlayerSave.player.MissionsStock[i].ID);
                                toRM.Add(CityBuilderProfileManager.PlayerSave.player.MissionsStock[i]);
                                isSeasonalEvent = true;
                                break;
                            }
                        }
					}
				}
				// Seasonal missions get no button; they are removed from the stock after the loop.
				if (isSeasonalEvent)
					isSeasonalEvent = false;
				else if (listButtonQuest.Find(x=> x.GetComponent<CityBuilderButtonQuest>().mission.ID == CityBuilderProfileManager.PlayerSave.player.MissionsStock[i].ID) == null)
				{
					GameObject child = UnityEngine.Object.Instantiate(PrefabMission);
					child.transform.SetParent(HUDListMissions.transform);
					// Scale is reset after reparenting under the HUD.
					child.transform.localScale = new Vector3(1f,1f,1f);
					child.GetComponent<CityBuilderButtonQuest>().myDialogue = dialogue;
					child.GetComponent<CityBuilderButtonQuest>().popupEtoile = popupStar;
					
					
					XMLStructure.CityBuilderMission.Settings myMission;
					if (CityBuilderProfileManager.PlayerSave.player.MissionsStock[i].ID.Contains("daily"))
					{
						// Daily settings come from the daily quest source, not from the mission
						// settings list.
						myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
					}
					else
					 	myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x=> x.ID == CityBuilderProfileManager.PlayerSave.player.MissionsStock[i].ID);

					if(myMission == null)
					{
						Debug.LogError("myMission is null, it's not possible -> bad mission ID");
					}
					else
					{
						child.GetComponent<CityBuilderButtonQuest>().mission = myMission;
						child.GetComponent<CityBuilderButtonQuest>().missionManager = GetComponent<CityBuilderMissionManager>();
						child.GetComponent<CityBuilderButtonQuest>().missionManagerInterface = this;

						Sprite sp;
						// The thumbnail is loaded from Resources under "City Builder/Thumb/" using
						// the mission's icon name.
						sp = Resources.Load<Sprite>("City Builder/Thumb/" + myMission.iconMission);
						child.transform.GetChild(0).GetChild(0).FindChild("icon").GetComponent<Image>().sprite = sp;
                        if (myMission.ID.Contains("daily")) {
                            // The button's second child is enabled only for daily missions.
                            child.transform.GetChild(1).gameObject.SetActive(true);
                        }
                        listButtonQuest.Add(child);

						// Activated only after the button is registered in listButtonQuest.
						child.GetComponent<CityBuilderButtonQuest>().activeMission();

                        // Test if an area buy mission should be skipped
                        int[] levelRequirements = LockedAreaPlayMakerHelper.GetLockedAreaRequirementsFromMission(myMission.ID);
                        // If the mission is tied to a locked area and the player already meets its
                        // first level requirement, the button is clicked at once with the area
                        // pop-up suppressed. For example, requirements [5] at level 7 trigger the
                        // auto-click.
                        if (levelRequirements != null && levelRequirements.Length > 0 && CityBuilderProfileManager.playerSave.player.levelCamping >= levelRequirements[0])
                        {
                            LockedAreaPlayMakerHelper.Instance.forceDismissPopUp = true;
                            CityBuilderButtonQuest _b = child.GetComponent<CityBuilderButtonQuest>();
                            if (_b != null)
                                _b.BehaviorOnClicked();
                        }
					}

			#endregion	
				}
			} 
		}

		// Obsolete entries are dropped from the stock without being recorded as completed.
		for (var i = 0; i < listMissionsCompleted.Count; i++) 
		{
			CityBuilderProfileManager.PlayerSave.player.MissionsStock.Remove(listMissionsCompleted[i]);
		}

        if(toRM.Count > 0) {
            foreach(CityBuilderMissionSaveData m in toRM) {
                // Each seasonal entry is recorded in MissionComplete by ID, then removed at the
                // index found by that ID.
                int index = CityBuilderProfileManager.PlayerSave.player.MissionsStock.FindIndex(x=> x.ID == m.ID);
                CityBuilderProfileManager.PlayerSave.player.MissionComplete.Add(m.ID);
                CityBuilderProfileManager.PlayerSave.player.MissionsStock.Remove(CityBuilderProfileManager.PlayerSave.player.MissionsStock[index]);
            }
        }

        // Hero tasks are restored after each rebuild unless a level-up was just flagged.
        if (cm.BuilderHerosManager != null)
        {
			if (!justLeveledUp)
                cm.BuilderHerosManager.RestoreHerosTasks();
        }
        
	}
	
	
	/// <summary>
	/// Looks up the button by mission ID and ignores IDs with no button. a/b is the progress
	/// fraction: a=3, b=4 gives a 0.75 fill.
	/// </summary>
	public void UpdateFillAmout(string idxMission, float a, float b)
	{
		int itt =  listButtonQuest.FindIndex(x=> x.GetComponent<CityBuilderButtonQuest>().mission.ID == idxMission);
		
		if(itt >= 0)
		{
			listButtonQuest[itt].transform.GetChild(0).GetChild(0).FindChild("clock").GetComponent<Image>().fillAmount = a/b;
			// The finish flag is only ever set here, never cleared.
			if(a/b >= 1)
			{
				listButtonQuest[itt].GetComponent<CityBuilderButtonQuest>().feedBackFinish = true;
			}
            if (idxMission.Contains("daily"))
            {
                // Daily progress is also forwarded to the daily quest pop-up.
                CityBuilderDailyQuest.Instance.UpdateDQPopUp(a / b);
            }
        }
		
	}
	
	
	//display or not the exclamation point about rewards and tasks
	public void updateExclamation(bool finishMission = false, bool newMission = false)
	{
		// With five or more buttons, only the first five are checked for a finish flag; otherwise
		// any button counts.
		GameObject isfinish = null;
		if (listButtonQuest.Count >= 5)
		{
			for (int i = 0; i < 5; i++)
			{
				if (listButtonQuest[i].GetComponent<CityBuilderButtonQuest>().feedBackFinish)
				{
					isfinish = listButtonQuest[i];
				}
			}	
		}
		else
		{
			isfinish = listButtonQuest.Find(x => x.GetComponent<CityBuilderButtonQuest>().feedBackFinish == true);
		}
		if(isfinish != null)
		{
			exclamation.SetActive(true);
		}
		// At camping level 4 or lower the marker is always shown.
		if(CityBuilderProfileManager.playerSave.player.levelCamping <= 4)
		{
			exclamation.SetActive(true);
		}
		// The finish and new-mission hints only show the marker when there are at most five
		// buttons. This method only ever turns the marker on, never off.
		if(finishMission == true)
		{
			if(listButtonQuest.Count <= 5)
			{
				exclamation.SetActive(true);
			}	
		}
		if(exclamation.activeSelf == false)
		{
			if(newMission == true)
			{
				if(listButtonQuest.Count <= 5)
				{
					exclamation.SetActive(true);
				}	
			}	
		}
		
	}
}
