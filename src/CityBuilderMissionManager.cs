/*
 * Tracks the player's city-builder missions: it restores active missions from the save, registers
 * each goal in a per-type list, and advances progress when game events report actions. Data flows
 * from the static CityBuilderProfileManager save (MissionsStock entries with countValide and
 * Finish) and mission settings, with CityBuilderDailyQuest supplying settings for IDs containing
 * "daily". Event methods add to or overwrite countValide on matching save entries and then call
 * CheckEndMission, which marks completion, removes list entries, exports the save when offline and
 * refreshes the mission interface. Missions with several goals ("star" missions) instead pack
 * three sub-goal flags into the decimal digits of countValide. CheckLevelUp adds save entries for
 * missions unlocked by camping level or by a finished prerequisite.
 */
using UnityEngine;
using System.Collections.Generic;
using static XMLStructure;
using System;

public class CityBuilderMissionManager : MonoBehaviour
{

    /// <summary>
    /// One ElementID entry per remaining CompleteTask occurrence; FinshTask ignores IDs that are
    /// not present here.
    /// </summary>
    public List<string> taskInMissionActive;

    /// <summary>
    /// Entries are the goal's ElementID, or its building category name when ElementID is empty;
    /// BuyBulding returns early for IDs missing from this list.
    /// </summary>
    public List<string> BuyItemInMissionActive;

    /// <summary>
    /// Building category names, one per remaining start; StartBuilding returns early for categories
    /// missing from this list.
    /// </summary>
    public List<string> StartBuildingInMissionActive;

    /// <summary>
    /// Building category names added per remaining collection; CollectBuilding does not consult
    /// this list.
    /// </summary>
    public List<string> CollectBuildingInMissionActive;

    /// <summary>
    /// Each fillPopInHouse goal adds its target count here; FillPopInHouse does nothing while the
    /// list is empty.
    /// </summary>
    public List<int> FillPopInMissionActive;

    /// <summary>
    /// Each usePopInBuilding goal adds its target count here; UsePopInBuilding does nothing while
    /// the list is empty.
    /// </summary>
    public List<int> UsePopInMissionActive;

    /// <summary>
    /// Holds the marker "d" once per remaining disaster; DisasterMission only checks that at least
    /// one marker exists.
    /// </summary>
    public List<string> DisasterInMissionActive;

    /// <summary>
    /// Gets a 0 for every entry added to FillPopInMissionActive.
    /// </summary>
    public List<int> FillPopStartMissionActive;

    public List<int> UsePopStartMissionActive;

    /// <summary>
    /// ElementIDs of obstacles whose destruction counts; DestroyBuilding returns early for other
    /// IDs.
    /// </summary>
    public List<string> DestroyObstaclesMissionActive;

    /// <summary>
    /// ElementIDs of items to own; OwnItem is called right after registration so items already held
    /// count at once.
    /// </summary>
    public List<string> ownItemMissionActive;
    
    /// <summary>
    /// One entry per ownBuilding goal, parsed from the goal's ElementID by StartMission and used by
    /// FindAllBuildingOwn and OwnBulding.
    /// </summary>
    public List<ownBulding> ownBuldingMissionActive;

    public List<string> ownCharacterMissionActive;
    /// <summary>
    /// A building to own: name with any trailing "_N" level suffix removed, the parsed level, the
    /// required count and the owning mission's ID.
    /// </summary>
    [System.Serializable]
    public class ownBulding
    {
        public string name;
        /// <summary>
        /// -1 when the ElementID had no "_N" suffix; FindAllBuildingOwn then matches by name alone.
        /// </summary>
        public int level;
        public bool ok;
        public int count;
        /// <summary>
        /// Lets OwnBulding find the save entry and clearListActive find this entry once the mission
        /// finishes.
        /// </summary>
        public string IDMission;
    }

    /// <summary>
    /// Snapshot rebuilt by FindAllBuildingOwn: one item per tracked building with a positive total
    /// of placed plus inventory copies.
    /// </summary>
    public List<XMLStructure.CityBuilderInventory.Item> buildingOwn;

    /// <summary>
    /// Snapshot of the save's heroes, refreshed by FindAllCharacterOwn before each ownership check.
    /// </summary>
    public List<XMLStructure.HeroSave> CharacterOwn;

    public CityBuilderProfileManager profile;

    public bool onServer;

    /// <summary>
    /// Population, gold and energy thresholds of the last star mission started; zero makes
    /// CheckPopMax, CheckGold and CheckEnergy return immediately.
    /// </summary>
    public int starPop;
    public int starGold;
    public int starEnergy;

    public CityBuilderMissionInterface missionInterface;

    /// <summary>
    /// Lists created here start empty each session; the other public lists keep their serialized
    /// contents.
    /// </summary>
    void Start()
    {
        taskInMissionActive = new List<string>();
        BuyItemInMissionActive = new List<string>();
        ownBuldingMissionActive = new List<ownBulding>();
        buildingOwn = new List<XMLStructure.CityBuilderInventory.Item>();
        ownItemMissionActive = new List<string>();
        // The profile manager is looked up on a sibling object named "ProfileManager" under this
        // object's parent.
        profile = transform.parent.FindChild("ProfileManager").GetComponent<CityBuilderProfileManager>();
        listMissionLaunch = new List<string>();
       
    }
    /// <summary>
    /// IDs whose goals were already registered; StartMission checks it so a mission's list entries
    /// are not added twice.
    /// </summary>
    public List<string> listMissionLaunch;
    bool initialised = false;
    /// <summary>
    /// Restoration waits until the profile and save exist, the game is in the Play phase and the
    /// quest buttons are built, because StartMission updates those buttons; initialised keeps it to
    /// a single run.
    /// </summary>
    void Update()
    {
        if (profile != null && CityBuilderProfileManager.PlayerSave != null && !initialised && missionInterface.cm.CurrentGamePhase == CityBuilderManager.GamePhase.Play && missionInterface.listButtonQuest != null && missionInterface.listButtonQuest.Count > 0)
        {
            initialised = true;
            restorMission(CityBuilderProfileManager.PlayerSave.player.MissionsStock, CityBuilderProfileManager.Mission);
        }
       
    }

    /// <summary>
    /// Relaunches every save entry marked active, passing restore = true so StartMission
    /// re-registers goals without returning early on active missions and without exporting the
    /// save.
    /// </summary>
    public void restorMission(List<XMLStructure.CityBuilderMissionSaveData> missionData, XMLStructure.CityBuilderMission mission)
    {
        List<XMLStructure.CityBuilderMissionSaveData> allMissionActive = missionData.FindAll(x => x.active == true);

        for (int i = 0; i < allMissionActive.Count; i++)
        {
            // Daily missions have no entry in the regular settings, so the current daily mission
            // is used, with the countValide of its first goal as the number of tasks already done.
            if (allMissionActive[i].ID.Contains("daily"))
            {
                StartMission(CityBuilderDailyQuest.Instance.GetDailyCityMission(), CityBuilderDailyQuest.Instance.GetDailyCityMission().goals[0].countValide, true);
            }
            else
            {
                // For a regular mission the saved countValide becomes nbTaskOk, so only the
                // remaining goal occurrences are added to the lists.
                StartMission(mission.MissionSettings.Find(x => x.ID == allMissionActive[i].ID), allMissionActive[i].countValide, true);
            }
        }


    }

    /// <summary>
    /// Reads Finish from the save entry with this ID; a finished mission can unlock others, so
    /// CheckLevelUp runs before returning.
    /// </summary>
    public bool MissionIsFinish(string ID)
    {
        bool isFinish = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID == ID).Finish;
        if (isFinish)
        {
            CheckLevelUp();
        }
            return isFinish;

    }

    /// <summary>
    /// Completes single-goal missions: once countValide reaches the first goal's count and the
    /// mission is not yet finished, it marks Finish, removes its list entries and exports the save
    /// when offline; the fill bar is updated on every call.
    /// </summary>
    public void CheckEndMission(string idxMission)
    {
        XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == idxMission);
        XMLStructure.CityBuilderMissionSaveData myMissionSave = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID == idxMission);
        // Daily IDs are missing from the regular settings, so the current daily mission supplies
        // the goals.
        if (myMission == null && myMissionSave.ID.Contains("daily"))
        {
            myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
        }
        // The !Finish test keeps repeated progress events from reporting daily progress or
        // clearing lists a second time.
        if (myMissionSave.countValide >= myMission.goals[0].count && !myMissionSave.Finish)
        {

            if (myMissionSave.ID.Contains("daily"))
            {
                   CityBuilderDailyQuest.Instance.UpdateDailyQuestProgress(CityBuilderDailyQuest.DailyQuestType.CampingTask,true);
            }
            myMissionSave.Finish = true;
            // Removes this mission's entries from the per-type lists so later events stop matching
            // it.
            clearListActive(myMission);
            if (ProfileManager.offline)
            {
                CityBuilderProfileManager.ExportPlayerSave();
            }
        }
        // Passes raw progress and target, e.g. 3 of 5.
        GetComponent<CityBuilderMissionInterface>().UpdateFillAmout(idxMission, myMissionSave.countValide, myMission.goals[0].count);
        if (myMissionSave.countValide >= myMission.goals[0].count)
        {
            missionInterface.updateExclamation(false);
        }

    }

    /// <summary>
    /// Evaluates star missions, where countValide stores three flags as decimal digits: ones for
    /// population, tens for gold, hundreds for energy. Each goal met whose digit is still 0 adds 1,
    /// 10 or 100; three '1' digits mark the mission finished.
    /// </summary>
    public void CheckEndMissionStar(string idxMission,bool restore = false)
    {
        XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == idxMission);
        XMLStructure.CityBuilderMissionSaveData myMissionSave = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID == idxMission);
        if (myMission == null && myMissionSave.ID.Contains("daily"))
        {
            myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
        }
        int actifMission = 0;
        // The digit string is taken once before any increment, so all three checks read the
        // original flags.
        string amount = myMissionSave.countValide.ToString();
        // Population flag lives in the last digit. Example: countValide 0 gives "0"; with
        // population met it adds 1.
        if (CityBuilderProfileManager.playerSave.player.maxPopulation >= myMission.goals[0].count && amount[amount.Length - 1] == '0')
        {
            myMissionSave.countValide += 1;
            actifMission++;
        }
        if(CityBuilderProfileManager.playerSave.player.goldTotal >= myMission.goals[1].count)
        {
            // Gold flag is the tens digit; a one-digit string has no tens digit yet, so it counts
            // as 0. Example: "1" with gold met becomes 11.
            if ((amount.Length >1 && amount[amount.Length - 2] == '0')||amount.Length <= 1)
            {
                myMissionSave.countValide += 10;
                actifMission++;
            }
        }
        if (CityBuilderProfileManager.playerSave.player.energyTotal >= myMission.goals[2].count)
        {
            // Energy flag is the hundreds digit, treated as 0 for strings of two digits or fewer.
            // Example: "11" with energy met becomes 111.
            if ((amount.Length > 2 && amount[amount.Length - 3] == '0') || amount.Length <= 2)
            {
                myMissionSave.countValide += 100;
                actifMission++;
            }
        }
        if (!restore && ProfileManager.offline)
        {
            CityBuilderProfileManager.ExportPlayerSave();
        }
        // Re-reads the updated value and counts '1' digits to get the number of sub-goals met; 111
        // gives 3.
        amount = myMissionSave.countValide.ToString();
        int nbMissionComplete = 0;
        for (int i = 0; i < amount.Length; i++)
        {
            if (amount[i] == '1')
            {
                nbMissionComplete++;
            }
        }

        // Unlike CheckEndMission, reaching three flags sets Finish without clearing lists or
        // exporting the save.
        if (nbMissionComplete == 3)
        {
           myMissionSave.Finish = true;
            missionInterface.updateExclamation(true);
        }
 

        // Progress here is sub-goals met against the number of goals, e.g. 2 of 3.
        GetComponent<CityBuilderMissionInterface>().UpdateFillAmout(idxMission, nbMissionComplete, myMission.goals.Count);

    }

    /// <summary>
    /// Registers a mission's goals in the list for its win condition and marks its save entry
    /// active. nbTaskOk is the number of occurrences already done, so loops start there and only
    /// remaining ones are added. Returns the number of entries added when online and 0 offline.
    /// </summary>
    public int StartMission(XMLStructure.CityBuilderMission.Settings _mission, int nbTaskOk = 0,bool restore = false)
    {
        if (_mission == null)
            return 0;
        XMLStructure.CityBuilderMissionSaveData myMissionSave = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID == _mission.ID);
        int nbMissionLaunch = 0;
        if (myMissionSave == null)
            Debug.LogError("The Mission DATA were not found ! " + _mission.ID);
        // The fill bar is drawn from the saved progress before any early return.
        GetComponent<CityBuilderMissionInterface>().UpdateFillAmout(myMissionSave.ID, myMissionSave.countValide, _mission.goals[0].count);
        // A mission already active is only re-registered during restoration; a normal second start
        // stops here.
        if (myMissionSave != null && !restore && myMissionSave.active)
        {
            return 0;
        }
        myMissionSave.active = true;

        // With saved progress, the fill bar is recomputed: star missions count their '1' digits,
        // others show countValide against the first goal's count.
        if (myMissionSave.active && myMissionSave.countValide > 0)
        {
            if (_mission.goals.Count > 1)
            {
                string amount = myMissionSave.countValide.ToString();
                int nbMissionComplete = 0;
                for (int i = 0; i < amount.Length; i++)
                {
                    if (amount[i] == '1')
                    {
                        nbMissionComplete++;
                    }
                }

                if (nbMissionComplete == 3)
                {
                    myMissionSave.Finish = true;
                }
                GetComponent<CityBuilderMissionInterface>().UpdateFillAmout(myMissionSave.ID, nbMissionComplete, _mission.goals.Count);
            }
            else
            {
                GetComponent<CityBuilderMissionInterface>().UpdateFillAmout(myMissionSave.ID, myMissionSave.countValide, _mission.goals[0].count);
            }


            if (myMissionSave.Finish)
            {
                 missionInterface.updateExclamation(true);
            }

        }

        // A mission already registered this session adds nothing more.
        if (listMissionLaunch.Find(x => x == _mission.ID) != null)
        {
            return 0;
        }

        int idMission = CityBuilderProfileManager.PlayerSave.player.MissionsStock.FindIndex(x => x.ID == _mission.ID);

        // More than one goal means a star mission; its thresholds go into starPop, starGold and
        // starEnergy, and the post-increment return yields the value before incrementing, 0.
        if (_mission.goals.Count > 1)
        {
            starPop = _mission.goals[0].count;
            starGold = _mission.goals[1].count;
            starEnergy = _mission.goals[2].count;
            CheckEndMissionStar(myMissionSave.ID, true);
            return nbMissionLaunch++;
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.CompleteTask)
        {

            // Each goal adds count minus nbTaskOk entries. Example: count 5 and nbTaskOk 2 add
            // three copies of the ElementID.
            for (int i = 0; i < _mission.goals.Count; i++)
            {
                for (int j = nbTaskOk; j < _mission.goals[i].count; j++)
                {
                    taskInMissionActive.Add(_mission.goals[i].ElementID);
                    if (!ProfileManager.offline)
                    {
                        nbMissionLaunch++;
                    }
                }
            }
           
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.solveDisaster)
        {

            for (int i = 0; i < _mission.goals.Count; i++)
            {
                for (int j = nbTaskOk; j < _mission.goals[i].count; j++)
                {
                    // Disaster goals carry no element, so every remaining occurrence adds the same
                    // marker.
                    DisasterInMissionActive.Add("d");
			if (!ProfileManager.offline)
                    {
                        nbMissionLaunch++;
                    }
                }
            }
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.buyItem)
        {

            for (int i = 0; i < _mission.goals.Count; i++)
            {
                for (int j = nbTaskOk; j < _mission.goals[i].count; j++)
                {
                    // Goals without an ElementID are tracked by building category name.
                    if (_mission.goals[i].ElementID != string.Empty)
                    {
                        BuyItemInMissionActive.Add(_mission.goals[i].ElementID);
                    }
                    else
                    {
                        BuyItemInMissionActive.Add(_mission.goals[i].categorieBulding.ToString());
                    }
			if (!ProfileManager.offline)
                    {
                        nbMissionLaunch++;
                    }
                }
            }


        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.collectBuilding)
        {

            for (int i = 0; i < _mission.goals.Count; i++)
            {
                for (int j = nbTaskOk; j < _mission.goals[i].count; j++)
                {
                    CollectBuildingInMissionActive.Add(_mission.goals[i].categorieBulding.ToString());
			if (!ProfileManager.offline)
                    {
                        nbMissionLaunch++;
                    }
                }
            }
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.startBuilding)
        {


            for (int i = 0; i < _mission.goals.Count; i++)
            {
                for (int j = nbTaskOk; j < _mission.goals[i].count; j++)
                {
                    StartBuildingInMissionActive.Add(_mission.goals[i].categorieBulding.ToString());
			if (!ProfileManager.offline)
                    {
                        nbMissionLaunch++;
                    }
                }
            }
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.destroyObstacles)
        {


            for (int i = 0; i < _mission.goals.Count; i++)

            {
                for (int j = nbTaskOk; j < _mission.goals[i].count; j++)
                {
                    DestroyObstaclesMissionActive.Add(_mission.goals[i].ElementID.ToString());
			if (!ProfileManager.offline)
                    {
                        nbMissionLaunch++;
                    }
                }
            }
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.fillPopInHouse)
        {


            for (int i = 0; i < _mission.goals.Count; i++)

            {
                // Population goals register their target once per goal, not once per occurrence.
                FillPopInMissionActive.Add(_mission.goals[i].count);
                FillPopStartMissionActive.Add(0);
		if (!ProfileManager.offline)
                {
                    nbMissionLaunch++;
                }
            }
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.usePopInBuilding)
        {


            for (int i = 0; i < _mission.goals.Count; i++)

            {
                UsePopInMissionActive.Add(_mission.goals[i].count);
		if (!ProfileManager.offline)
                {
                    nbMissionLaunch++;
                }
            }
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.ownCharacter)
        {
            for (int i = 0; i < _mission.goals.Count; i++)

            {
                ownCharacterMissionActive.Add(_mission.goals[i].ElementID);
                if (!ProfileManager.offline)
                {
                    nbMissionLaunch++;
                }
                // Ownership goals are checked right away so items, heroes or buildings already
                // owned count toward progress.
                OwnCharacter(_mission.goals[i].ElementID);
            }
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.ownItem)
        {
            for (int i = 0; i < _mission.goals.Count; i++)

            {
                ownItemMissionActive.Add(_mission.goals[i].ElementID);
                if (!ProfileManager.offline)
                {
                    nbMissionLaunch++;
                }
                OwnItem(_mission.goals[i].ElementID);
            }
        }
        else if (_mission.goals[0].WinCondition == UNLOCKEDWIN.ownBuilding)
        {
            for (int i = 0; i < _mission.goals.Count; i++)

            {
                // ElementID "name_N" splits into name and a one-digit level N; without "_" in the
                // second-to-last position the whole ID is the name and '@' marks no level.
                // Example: "house_3" gives name "house" and level 3.
                ownBulding bd = new ownBulding();
                string tempName = _mission.goals[i].ElementID;
                char lvl = '@';
                if (tempName[tempName.Length - 2] == '_')
                {
                    lvl = tempName[tempName.Length - 1];
                    tempName = tempName.Remove(tempName.Length - 2);
                }
                bd.name = tempName;
                if(lvl == '@')
                {
                    bd.level = -1;
                }else
                {
                    bd.level = int.Parse(lvl.ToString());
                }
                bd.count = _mission.goals[i].count;
                bd.IDMission = _mission.ID;
                ownBuldingMissionActive.Add(bd);
                if (!ProfileManager.offline)
                {
                    nbMissionLaunch++;
                }
                OwnBulding(bd.name);
            }
        }
        // Recorded only after all branches so the duplicate check above covers every win
        // condition.
        listMissionLaunch.Add(_mission.ID);
        if (!restore && ProfileManager.offline)
        {
            CityBuilderProfileManager.ExportPlayerSave();
        }
        // Online the caller receives the count of entries added; offline the save has already been
        // exported and 0 is returned.
        if (!ProfileManager.offline)
        {
            return nbMissionLaunch;
        }
        else
        {
            return 0;
        }

    }

    /// <summary>
    /// Rebuilds the hero snapshot from the save so ownership checks see current heroes.
    /// </summary>
    void FindAllCharacterOwn()
    {
        CharacterOwn.Clear();
        CharacterOwn.AddRange(CityBuilderProfileManager.PlayerSave.player.heros);


    }

    /// <summary>
    /// For each tracked building, adds placed copies across all plots to copies in the inventory. A
    /// set level matches exactly; with no level, names containing "deco" match any level and other
    /// buildings only count levels above 0. Example: "house" with no level, two at level 1 and one
    /// at level 0 placed plus 3 in inventory gives 5.
    /// </summary>
    void FindAllBuildingOwn()
    {
        buildingOwn.Clear();
        CityBuilderManager cm = GetComponent<CityBuilderManager>();

        foreach(ownBulding own in ownBuldingMissionActive)
        {
            XMLStructure.CityBuilderInventory.Item temp = new XMLStructure.CityBuilderInventory.Item();
            temp.Lvl = own.level;
            temp.Name = own.name;
            temp.Quantity = 0;
            foreach (PlotManager plot in cm.Plots)
            {
                if (own.level >= 0)
                {
                    temp.Quantity += plot.Buildings.FindAll(x => x.BuildingData != null && x.BuildingData.ID == own.name && x.BuildingData.EvolutionLvl == own.level).Count;
                }
                else if (own.name.Contains("deco"))
                {
                    temp.Quantity += plot.Buildings.FindAll(x => x.BuildingData != null && x.BuildingData.ID == own.name).Count;
                }
                else
                {

                    temp.Quantity += plot.Buildings.FindAll(x => x.BuildingData != null && x.BuildingData.ID == own.name && x.BuildingData.EvolutionLvl > 0).Count;

                }


            }
            // With no level the inventory lookup takes the first item with that name.
            if(own.level >= 0)
            {
                XMLStructure.CityBuilderInventory.Item itemInventory = CityBuilderProfileManager.CurrentInventory.InventoryItem.Find(x => x.Name == own.name && x.Lvl == own.level);
                if (itemInventory != null)
                {
                    temp.Quantity += itemInventory.Quantity;
                }
            }else
            {
                XMLStructure.CityBuilderInventory.Item itemInventory = CityBuilderProfileManager.CurrentInventory.InventoryItem.Find(x => x.Name == own.name);
                if (itemInventory != null)
                {
                    temp.Quantity += itemInventory.Quantity;
                }
            }
           


            // Buildings with no copies are left out, so OwnBulding finds nothing for them and
            // leaves progress unchanged.
            if (temp.Quantity > 0)
            {
                buildingOwn.Add(temp);
            }


        }

    }

    /// <summary>
    /// Removes entries added by StartMission for a finished mission, dispatching on the first
    /// goal's win condition. List.Remove drops one matching entry per call, so loops run once per
    /// goal count.
    /// </summary>
    void clearListActive(XMLStructure.CityBuilderMission.Settings myMission)
    {
        if (myMission.goals[0].WinCondition == UNLOCKEDWIN.buyItem)
        {
            // Removes the ElementID, or the category name when ElementID is empty, matching what
            // StartMission added.
            for (int i = 0; i < myMission.goals[0].count; i++)
            {
                BuyItemInMissionActive.Remove(BuyItemInMissionActive.Find(x => x == (myMission.goals[0].ElementID != string.Empty ? myMission.goals[0].ElementID : myMission.goals[0].categorieBulding.ToString())));
            }
        }
        else if (myMission.goals[0].WinCondition == UNLOCKEDWIN.CompleteTask)
        {
            for (int i = 0; i < myMission.goals[0].count; i++)
            {
                taskInMissionActive.Remove(taskInMissionActive.Find(x => x == myMission.goals[0].ElementID));
            }


        }

        else if (myMission.goals[0].WinCondition == UNLOCKEDWIN.ownBuilding)
        {

            // Removes the first ownBuilding entry tied to this mission ID.
            ownBuldingMissionActive.Remove(ownBuldingMissionActive.Find(x => x.IDMission == myMission.ID));

        }

        else if (myMission.goals[0].WinCondition == UNLOCKEDWIN.collectBuilding)
        {
            for (int i = 0; i < myMission.goals[0].count; i++)
            {
                CollectBuildingInMissionActive.Remove(CollectBuildingInMissionActive.Find(x => x == myMission.goals[0].categorieBulding.ToString()));
            }
        }

        else if (myMission.goals[0].WinCondition == UNLOCKEDWIN.fillPopInHouse)
        {
            for (int i = 0; i < myMission.goals[0].count; i++)
            {
                FillPopInMissionActive.Remove(FillPopInMissionActive.Find(x => x == myMission.goals[0].count));
            }

        }

        else if (myMission.goals[0].WinCondition == UNLOCKEDWIN.usePopInBuilding)
        {
            for (int i = 0; i < myMission.goals[0].count; i++)
            {
                UsePopInMissionActive.Remove(UsePopInMissionActive.Find(x => x == myMission.goals[0].count));
            }
        }

        else if (myMission.goals[0].WinCondition == UNLOCKEDWIN.startBuilding)
        {
            for (int i = 0; i < myMission.goals[0].count; i++)
            {
                StartBuildingInMissionActive.Remove(StartBuildingInMissionActive.Find(x => x == myMission.goals[0].categorieBulding.ToString()));
            }
        }
        else if (myMission.goals[0].WinCondition == UNLOCKEDWIN.ownItem)
        {
            for (int i = 0; i < myMission.goals[0].count; i++)
            {
                ownItemMissionActive.Remove(ownItemMissionActive.Find(x => x == myMission.goals[0].ElementID));
            }
        }

    }

    /// <summary>
    /// Advances every active, unfinished buyItem mission whose first goal's ElementID equals ID by
    /// one, then checks completion.
    /// </summary>
    public void BuyBulding(string ID)
    {
        if (!BuyItemInMissionActive.Contains(ID))
            return;

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID  == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
            }
            // Save entries whose settings cannot be found and are not daily are skipped.
            if (myMission != null && myMission.goals[0].WinCondition == UNLOCKEDWIN.buyItem)
            {
                if (myMission.goals[0].ElementID == ID && myMissionSave.active && !myMissionSave.Finish)
                {
                    myMissionSave.countValide += 1;
                    CheckEndMission(myMissionSave.ID);
                }
            }
        }
    }

    /// <summary>
    /// Advances every CompleteTask mission whose first goal's ElementID equals ID;
    /// CheckEndMission's Finish test keeps finished missions from completing again.
    /// </summary>
    public void FinshTask(string ID)
    {
        if (!taskInMissionActive.Contains(ID))
            return;

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
            }
            if (myMission != null && myMission.goals[0].WinCondition == UNLOCKEDWIN.CompleteTask)
            {
                if (myMission.goals[0].ElementID == ID)
                {

                    myMissionSave.countValide += 1;
                    CheckEndMission(myMissionSave.ID);
                }
            }
        }

    }


    /// <summary>
    /// Adds progress to every collectBuilding mission whose category name equals ID, handling daily
    /// and regular missions the same way; there is no early return on the active lists.
    /// </summary>
    public void CollectBuilding(string ID,int nbRessource = 0)
    {
        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {

            if (myMissionSave.ID.Contains("daily"))
            {
                XMLStructure.CityBuilderMission.Settings settings = CityBuilderDailyQuest.Instance.GetDailyCityMission();
                if (settings.goals[0].WinCondition == UNLOCKEDWIN.collectBuilding)
                {
                    if (settings.goals[0].categorieBulding.ToString() == ID)
                    {
                        // A "Business" collection counts once; other categories count the
                        // resources collected. Example: collecting 30 from a matching category
                        // adds 30.
                        if (ID == "Business")
                        {
                            myMissionSave.countValide += 1;
                        }
                        else
                        {
                            myMissionSave.countValide += nbRessource;
                        }
                       
                        CheckEndMission(myMissionSave.ID);
                    }
                }
            }
            else
            {
                XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
                if (myMission != null && myMission.goals[0].WinCondition == UNLOCKEDWIN.collectBuilding)
                {
                    if (myMission.goals[0].categorieBulding.ToString() == ID)
                    {
                        if (ID == "Business")
                        {
                            myMissionSave.countValide += 1;
                        }
                        else
                        {
                            myMissionSave.countValide += nbRessource;
                        }
                       
                        CheckEndMission(myMissionSave.ID);
                    }
                }
            }




        }



    }

    /// <summary>
    /// When any disaster marker is registered, every mission save whose first goal is solveDisaster
    /// advances by one; the ID argument takes no part in the match.
    /// </summary>
    public void DisasterMission(string ID)
    {
        if (DisasterInMissionActive.Find(x => x == "d") != null)
        {
            foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
            {
                XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
                if (myMission == null && myMissionSave.ID.Contains("daily"))
                {
                    myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
                }
                if (myMission != null && myMission.goals[0].WinCondition == UNLOCKEDWIN.solveDisaster)
                {
                    myMissionSave.countValide += 1;
                    CheckEndMission(myMissionSave.ID);
                }
            }
        }
    }

    /// <summary>
    /// Adds nbPop to every mission save whose first goal is fillPopInHouse, then checks completion.
    /// </summary>
    public void FillPopInHouse(int nbPop)
    {
        if (FillPopInMissionActive.Count <= 0)
            return;

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
            }
            if (myMission != null && myMission.goals[0].WinCondition == UNLOCKEDWIN.fillPopInHouse)
            {

                myMissionSave.countValide += nbPop;

                CheckEndMission(myMissionSave.ID);
            }
        }


    }

    /// <summary>
    /// Adds nbPop to every mission save whose first goal is usePopInBuilding, then checks
    /// completion.
    /// </summary>
    public void UsePopInBuilding(int nbPop)
    {
        if (UsePopInMissionActive.Count <= 0)
            return;

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
            }
            if (myMission != null && myMission.goals[0].WinCondition == UNLOCKEDWIN.usePopInBuilding)
            {
                myMissionSave.countValide += nbPop;
                CheckEndMission(myMissionSave.ID);
            }
        }


    }

    public void StartBuilding(string ID)
    {
        // Find returns the match or null, so comparing it to ID works as a membership test.
        string idxActive = StartBuildingInMissionActive.Find(x => x == ID);
        if (idxActive != ID)
            return;

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
            }
            if (myMission != null && myMission.goals[0].WinCondition == UNLOCKEDWIN.startBuilding)
            {
                if (myMission.goals[0].categorieBulding.ToString() == ID)
                {
                    myMissionSave.countValide += 1;
                    CheckEndMission(myMissionSave.ID);
                }
            }
        }
    }

    public void DestroyBuilding(string ID)
    {
        if (!DestroyObstaclesMissionActive.Contains(ID))
            return;

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
            }
            if (myMission != null && myMission.goals[0].WinCondition == UNLOCKEDWIN.destroyObstacles)
            {
                if (myMission.goals[0].ElementID == ID)
                {
                    myMissionSave.countValide += 1;
                    CheckEndMission(myMissionSave.ID);
                }
            }
        }
    }

    /// <summary>
    /// Sets progress to 1 when a hero with this name is in the refreshed snapshot; otherwise
    /// progress is left as is and only the completion check runs.
    /// </summary>
    public void OwnCharacter(string ID)
    {
        if (ownCharacterMissionActive.Find(x => x == ID) == null)
            return;
        FindAllCharacterOwn();

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();

            }
            if (myMission != null && myMission.goals[0].WinCondition == UNLOCKEDWIN.ownCharacter && myMission.goals[0].ElementID == ID)
            {
                if (CharacterOwn.Find(x => x.name == ID) != null)
                {
                    myMissionSave.countValide =1;
                }
                CheckEndMission(myMissionSave.ID);
            }
        }
    }


    /// <summary>
    /// Overwrites progress of each ownBuilding entry named ID with the current total from
    /// FindAllBuildingOwn, so selling or losing buildings can lower countValide.
    /// </summary>
    public void OwnBulding(string ID)
    {
        List<ownBulding> idxActive = ownBuldingMissionActive.FindAll(x => x.name == ID);
        if (idxActive == null)
            return;
        FindAllBuildingOwn();
        
        foreach (ownBulding m in idxActive)
        {
            XMLStructure.CityBuilderMissionSaveData myMissionSave = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID == m.IDMission);
           
            CityBuilderInventory.Item tempItem;
            // Only levels above 0 require an exact level match; level 0 and -1 take the first
            // snapshot item with that name.
            if (m.level > 0)
                tempItem = buildingOwn.Find(x => x.Name == m.name && x.Lvl == m.level);
            else
                tempItem = buildingOwn.Find(x => x.Name == m.name);
            if (tempItem != null && myMissionSave!=null)
            {
                    myMissionSave.countValide = tempItem.Quantity;
            }
            CheckEndMission(m.IDMission);

        }
    }



    /// <summary>
    /// Sets the progress of ownItem missions for ID to the quantity held, so it can go down as well
    /// as up. Save entries that match no settings and are not daily are removed from MissionsStock.
    /// </summary>
    public void OwnItem(string ID)
    {
        List<string> idxActive = ownItemMissionActive.FindAll(x => x == ID);
        if (idxActive == null)
            return;

        // Entries to remove are collected and removed after the loop, because removing from a List
        // during foreach throws InvalidOperationException.
        List<XMLStructure.CityBuilderMissionSaveData> missionToDisable = null;
        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission != null)
            {
                if (myMission.goals[0].WinCondition == UNLOCKEDWIN.ownItem)
                {

                    if (myMission.goals[0].ElementID == ID)
                    {
                        myMissionSave.countValide = CityBuilderProfileManager.GetQuantityItem(ID);
                        CheckEndMission(myMissionSave.ID);
                    }
                }
            }
            else if(myMission==null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
                if (myMission.goals[0].WinCondition == UNLOCKEDWIN.ownItem)
                {

                    if (myMission.goals[0].ElementID == ID)
                    {
                        myMissionSave.countValide = CityBuilderProfileManager.GetQuantityItem(ID);
                        CheckEndMission(myMissionSave.ID);
                    }
                }
            }
            else
            {
                // Created only when needed, so the removal step runs only when such entries exist.
                if (missionToDisable == null)
                {
                    missionToDisable = new List<CityBuilderMissionSaveData>();
                }
                missionToDisable.Add(myMissionSave);
            }
        }
        if (missionToDisable != null)
        {
            Debug.LogError("OwnItem: Delete missions that do not exist anymore");
            for (int i=0;i<missionToDisable.Count;i++)
            {
                Debug.Log(missionToDisable[i].ID);
                CityBuilderProfileManager.PlayerSave.player.MissionsStock.Remove(missionToDisable[i]);
            }
        }
    }

    /// <summary>
    /// Re-evaluates every star mission save when population changes, unless no star mission has
    /// been started.
    /// </summary>
    public void CheckPopMax()
    {
        if (starPop == 0)
            return;
        

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
            }
            if (myMission != null && myMission.goals.Count > 1)
            {
                CheckEndMissionStar(myMissionSave.ID);
                
            }
        }
    }

    /// <summary>
    /// Same re-evaluation as CheckPopMax, triggered by gold and skipped while starGold is 0.
    /// </summary>
    public void CheckGold()
    {
        if (starGold == 0)
            return;
        

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
            }
            if (myMission != null && myMission.goals.Count > 1)
            {
                CheckEndMissionStar(myMissionSave.ID);
               
                
            }
        }
    }

    /// <summary>
    /// Same re-evaluation as CheckPopMax, triggered by energy and skipped while starEnergy is 0.
    /// </summary>
    public void CheckEnergy()
    {
        if (starEnergy == 0)
            return;
        

        foreach (XMLStructure.CityBuilderMissionSaveData myMissionSave in CityBuilderProfileManager.PlayerSave.player.MissionsStock)
        {
            XMLStructure.CityBuilderMission.Settings myMission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == myMissionSave.ID);
            if (myMission == null && myMissionSave.ID.Contains("daily"))
            {
                myMission = CityBuilderDailyQuest.Instance.GetDailyCityMission();
            }
            if (myMission != null && myMission.goals.Count > 1)
            {
                CheckEndMissionStar(myMissionSave.ID);
                
            }
        }
    }

    /// <summary>
    /// A new save entry starts inactive, unfinished and with zero progress; StartMission later
    /// activates it.
    /// </summary>
    static CityBuilderMissionSaveData createDataSaveMission(CityBuilderMission.Settings settingsMission)
    {
        CityBuilderMissionSaveData newMissionData = new CityBuilderMissionSaveData();
        newMissionData.active = false;
        newMissionData.countValide = 0;
        newMissionData.Finish = false;
        newMissionData.ID = settingsMission.ID;
        return newMissionData;
    }


    /// <summary>
    /// Adds a save entry for every mission at or below the camping level that is neither in
    /// MissionsStock nor in MissionComplete. A mission naming a prerequisite is added only when
    /// that prerequisite is in MissionComplete or finished in MissionsStock.
    /// </summary>
    public static int CheckLevelUp()
    {
        int level = CityBuilderProfileManager.PlayerSave.player.levelCamping;

        List<CityBuilderMission.Settings> newMissions = CityBuilderProfileManager.Mission.MissionSettings.FindAll(x => x.levelCampingForUnlock <= level);

        for (int i = 0; i < newMissions.Count; i++)
        {
            CityBuilderMissionSaveData missionInSave = CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID == newMissions[i].ID);
            // Already stored or completed missions are skipped, so repeated calls add no
            // duplicates.
            if (missionInSave == null && CityBuilderProfileManager.PlayerSave.player.MissionsStock.Find(x => x.ID == newMissions[i].ID) == null && CityBuilderProfileManager.PlayerSave.player.MissionComplete.Find(x => x == newMissions[i].ID) == null)
            {
                // An empty MissionFinishForUnlock means the level alone unlocks the mission.
                if (newMissions[i].MissionFinishForUnlock != string.Empty)
                {
                    if (CityBuilderProfileManager.PlayerSave.player.MissionComplete.Contains(newMissions[i].MissionFinishForUnlock) || CityBuilderProfileManager.PlayerSave.player.MissionsStock.Exists(x => x.Finish == true && x.ID == newMissions[i].MissionFinishForUnlock))
                    {
                        CityBuilderProfileManager.PlayerSave.player.MissionsStock.Add(createDataSaveMission(newMissions[i]));
                    }
                }
                else
                {
                    CityBuilderProfileManager.PlayerSave.player.MissionsStock.Add(createDataSaveMission(newMissions[i]));
                }

            }
        }
        // Returns the number of missions at or below the level, not the number added. Example:
        // five eligible missions with three already stored returns 5.
        return newMissions.Count;
    }


}
