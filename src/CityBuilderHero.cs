/*
 * Runs one city-builder hero. On each physics tick it keeps the mesh upright, advances the
 * progress scroll and, while the save marks the hero busy, acts on arrival at a building or
 * finishes a timed task once its timer stops. On load, RestoreHeroSave rebuilds currentTask and
 * CurrentBuilding from the saved task. For construct and activity it sets onRoadForTask, pathEnd
 * and restoringSave, so the next FixedUpdate runs the matching update routine in restore mode. The
 * contextual panel offers stats, tasks, a paid speed-up with a five-second cancel window, or
 * collecting a finished task's reward. Effect multipliers combine base effects, equipped
 * accessories and a full accessory set, cached until ChangeHead, ChangeChest or ChangeTool marks
 * it dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake fetches UnitV2 and CityBuilderTaskInGame from the same GameObject. Init must run before
/// the first FixedUpdate, because FixedUpdate reads cityManager and mesh, which only Init assigns.
/// </summary>
public class CityBuilderHero : MonoBehaviour
{
    public string Name;
    public Renderer myhaair;

    /// <summary>
    /// Panel handed in by Init. CloseContext and the arrival code compare its Label.LabelName with
    /// Name before closing or resetting it, so a panel showing another hero is left alone.
    /// </summary>
    private ContextualAction _Context;
    public CityBuilderMissionManager missionManager;

    /// <summary>
    /// Persisted hero state: the busy, Collect and onRoad flags, the taskSave and the equipped
    /// accessory ids. Restore and save logic read and write these fields directly.
    /// </summary>
    public XMLStructure.HeroSave myHeroSave;
    /// <summary>
    /// True while the hero walks to a task building, or set by RestoreHeroSave to trigger arrival
    /// at once. FixedUpdate runs its arrival branch only while this is set, and clears it after one
    /// run.
    /// </summary>
    public bool onRoadForTask;
    public GameObject currentHeadSet;
    public GameObject currentChestSet;
    public GameObject currentToolSet;
    /// <summary>
    /// Second tool instance, parented to mirroredTool. ChangeTool creates it only for accessories
    /// flagged DualWielding and destroys it on every tool change.
    /// </summary>
    public GameObject currentToolSetDuplicate;

    /// <summary>
    /// Starts true so the first read of CurrentActiveSet computes the set. Each Change* method sets
    /// it again after writing a new accessory id.
    /// </summary>
    private bool currentSetDirtyFlag = true;
    private XMLStructure.HeroAccessories.Set currentActiveSet;

    /// <summary>
    /// Lazily caches GetCurrentSet. A null result is cached too and is reused until the next
    /// equipment change marks the cache dirty.
    /// </summary>
    public XMLStructure.HeroAccessories.Set CurrentActiveSet
    {
        get
        {
            if (currentSetDirtyFlag)
            {
                currentActiveSet = GetCurrentSet();
                currentSetDirtyFlag = false;
            }
            return currentActiveSet;
        }
    }

    /// <summary>
    /// Filled with the timer text when H is released (FixedUpdate debug key).
    /// </summary>
    public string timerDebug;
    /// <summary>
    /// Child named "mesh", found in Init. It is hidden when the hero enters a task building and
    /// shown again by SetSaveBusy(false) during the Play phase.
    /// </summary>
    private GameObject mesh;
    public GameObject body;

    /// <summary>
    /// Drives the notifNewTask badge each time OpenContext runs.
    /// </summary>
    public bool newComp;
    public XMLStructure.CompetenceHero newTask;
    public bool newtaskB;
    /// <summary>
    /// True after OpenContext opens this hero's panel. UpdateScroll writes progress only while it
    /// is set; CloseContext clears it, and so does ManageContext for construct or activity tasks,
    /// which use the building's own panel.
    /// </summary>
    private bool _OnContext;

    public CityBuilderTaskInGame myTaskManager;
    public UnitV2 myUnit;
    public CityBuilderManager cityManager;
    public XMLStructure.CityBuilderTasks.Settings currentTask;
    /// <summary>
    /// Building the current task runs in. It is set by both setCurrentTask overloads and by
    /// RestoreHeroSave's position search.
    /// </summary>
    public Building CurrentBuilding;
    public GameObject FxSelection;
    public GameObject rake;
    public GameObject rakeFx;
    public GameObject saluteFX;
    public GameObject levelUpFX;
    /// <summary>
    /// Completion clock for classic tasks: FixedUpdate calls FinishClassicTask once
    /// TimerIsInProgress turns false for a busy hero whose task is neither construct nor activity.
    /// </summary>
    public CityBuilderTimer timer;

    private GameObject rakeTmp;
    private GameObject rakeFxTmp;
    /// <summary>
    /// Set by SetTaskSaveDebugTPHero. UpdateConstructTask and UpdateActivityTask read it on arrival
    /// to restore the saved cycle instead of starting a new one, then clear it.
    /// </summary>
    private bool restoringSave;
    /// <summary>
    /// Set by RestoreHeroSave when the building already holds a running or collectable cycle.
    /// UpdateConstructTask then stops that cycle before restoring, and clears the flag.
    /// </summary>
    private bool upgradeCase;

    /// <summary>
    /// True during the cancel window that follows a speed-up request. ManageScrollTime counts
    /// scrollCancelTime up to scrollCancelDuration and then calls ConfirmAcceleration, unless
    /// CancelCallBack clears it first.
    /// </summary>
    private bool _OnAccelerationChoice;

    private bool _OnCancelChoice;
    /// <summary>
    /// Seconds of the busy progress bar. UpdateScroll shows scrollTime / scrollDuration as its
    /// fill.
    /// </summary>
    private float scrollDuration;
    private float scrollTime;

    /// <summary>
    /// Length in seconds of the window in which a speed-up can still be cancelled.
    /// </summary>
    private float scrollCancelDuration = 5f;
    private float scrollCancelTime;
    /// <summary>
    /// Whether the speed-up action is enabled, recomputed by DetermineCanSpeed.
    /// </summary>
    private bool canSpeed;

    /// <summary>
    /// Price of a speed-up. Init sets its currency to Hard, and DetermineCanSpeed sets Amount from
    /// the remaining time.
    /// </summary>
    private XMLStructure.Currencies.LocalCurrency accelerationAmount = new XMLStructure.Currencies.LocalCurrency();

    public Animator myAnimator;
    public PlotManager myPlot;
    private CityBuilderInterfaceHeros _CBIH;
    public bool focusHero;
    /// <summary>
    /// Static, so every hero shares it. The first hero that reads HeroManager resolves it from its
    /// own cityManager. Unity's overloaded bool test treats a destroyed manager as false, so it is
    /// fetched again in that case.
    /// </summary>
    private static CityBuilderHerosManager heroManager;
    private CityBuilderHerosManager HeroManager
    {
        get { return heroManager ? heroManager : heroManager = cityManager.GetComponent<CityBuilderHerosManager>(); }
    }

    /// <summary>
    /// Only the first entry of each EffectType counts in GetHeroEffectValueFromType, because it
    /// uses List.Find.
    /// </summary>
    public List<XMLStructure.HeroEffects> BaseEffectList;

    /// <summary>
    /// Runs before Init. It marks the unit as a hero and caches the task component that later sends
    /// task results.
    /// </summary>
    private void Awake()
    {
        myUnit = GetComponent<UnitV2>();
        myUnit.IAmHero = true;
        myTaskManager = GetComponent<CityBuilderTaskInGame>();
    }
    void FixedUpdate()
    {
        // Clears any pitch on the mesh while keeping yaw and roll, so the model stays upright.
        if (mesh != null)
        {
            if (mesh.transform.eulerAngles.x != 0)
            { 
                mesh.transform.eulerAngles = new Vector3(0, mesh.transform.eulerAngles.y, mesh.transform.eulerAngles.z);
            }   

        }

        // Runs before the busy checks so a pending speed-up countdown advances even on ticks that
        // take no other branch.
        ManageScrollTime();

        if (myHeroSave.busy)
        {
            if (onRoadForTask)
            {
                // pathEnd turns true when the unit reaches its destination. RestoreHeroSave sets
                // it directly, so a restored hero is treated as arrived on its first tick.
                if (myUnit.pathEnd)
                {
                    if (currentTask.name == "construct")
                    {
                        // Both branches run the update. When the save records a speed-up, the
                        // building's ConfirmAccelerationForced is called after the hero has been
                        // registered inside it.
                        if (!myHeroSave.taskSave.hasSpeedUp)
                        {
                            UpdateConstructTask();
                        }
                        else
                        {
                            UpdateConstructTask();
                            CurrentBuilding.ConfirmAccelerationForced();
                        }
                    }
                    else if (currentTask.name == "activity")
                    {
                        if (!myHeroSave.taskSave.hasSpeedUp)
                        {
                            UpdateActivityTask();
                        }
                        else
                        {
                            UpdateActivityTask();
                            CurrentBuilding.ConfirmAccelerationForced();
                        }
                    }
                    else
                    {
                        // Any other task name is a building-targeted classic task, timed by this
                        // hero's own timer.
                        UpdateTargetTask();
                    }

                    // After arrival the shared panel is reset only when it shows this hero and no
                    // tutorial is running. If HeroManager cannot be resolved, it is reset
                    // regardless.
                    if(_Context == null || _Context.Label == null || _Context.Label.LabelName == null)
                        Debug.Log("Context NULL");
                    else
                    {
                        if (Name == null)
                            Debug.Log("Name NULL");

                        if (HeroManager != null)
                        {
                            if (!HeroManager.CBM.TutoManager.startTuto && _Context.Label.LabelName == Name)
                            {
                                _Context.Reset();
                            }
                        }
                        else
                        {
                            Debug.Log("Heromanager NULL > Context Reset");
                            _Context.Reset();
                        }
                    }
                    // Cleared so the arrival handling above runs once per trip.
                    onRoadForTask = false;
                }
            }
            else if (!timer.TimerIsInProgress() && currentTask.name != "construct" && currentTask.name != "activity")
            {
                FinishClassicTask();
            }
            else if (currentTask.ID == "task_04")
            {
                if (myAnimator.isInitialized)
                {
                    myAnimator.SetInteger("state", 3);
                }
            }
            else if (currentTask.ID == "task_23")
            {
                myAnimator.SetInteger("state", 4);
            }
        }
        else
        {
            // Idle heroes return to animator state 0 each tick.
            if (myAnimator.isInitialized)
            {
                myAnimator.SetInteger("state", 0);
            }
        }

        // Debug key: re-runs the overlap check and copies the timer text into timerDebug.
        if (Input.GetKeyUp(KeyCode.H))
        {
            checkPosition();
            timerDebug = timer.GetTimer();
        }

        // On the first tick of the Play phase, heroes sharing a cell are separated once.
        // checkPosStart stops this from repeating.
        if (cityManager.CurrentGamePhase == CityBuilderManager.GamePhase.Play && !checkPosStart)
        {
            checkPosStart = true;
            checkPosition();
        }
    }

    /// <summary>
    /// Called on arrival at a construct or repair building. It registers the hero inside the
    /// building, syncs the building online, then either restores the saved cycle or launches a new
    /// upgrade, and finally hides the hero's mesh.
    /// </summary>
    public void UpdateConstructTask()
    {
        // Index of this hero in the player save list, matched by Name; List.FindIndex gives -1 if
        // no entry matches.
        CurrentBuilding.BuildingSettings.IdxheroInHeroSave = CityBuilderProfileManager.PlayerSave.player.heros.FindIndex(x => x.name == Name);

        CurrentBuilding.heroInBuilding = true;
        CurrentBuilding.CurrentHero = this;
        FxSelection.SetActive(false);

        // A restored repair on a building whose disaster already reads None gets Boar assigned, so
        // CurrentDisaster is non-None for the rest of the flow.
        if (myHeroSave.taskSave.isRepairing && CurrentBuilding.BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None)
        {
            CurrentBuilding.BuildingData.CurrentDisaster = XMLStructure.DisasterFX.TypeOfDisaster.Boar;
        }

        // Online only: the building data is serialized to JSON and sent as a BuildingInGrid
        // request.
        if (!ProfileManager.offline)
        {
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(CurrentBuilding.BuildingData));
        }

        //AND HIS PNJ INSIDE
        CurrentBuilding.DontWaitForHero();

        // The seconds elapsed since the saved cycle date are compared with TimeToUp. For example,
        // with TimeToUp 600, a start 200 s ago resumes the cycle through RestoreCycleDebug with a
        // 200 s span, while a start 700 s ago goes to RestoreCycle as finished.
        if (restoringSave)
        {
            //le timer
            if ((DateTime.UtcNow - CurrentBuilding.BuildingData.Cycle.Date).TotalSeconds < CurrentBuilding.BuildingSettings.CurrentBuildingSetting.TimeToUp)
            {
                onRoadForTask = false;

                // A cycle that was already running on the building is stopped first, so the
                // restore starts from a stopped state.
                if (upgradeCase)
                {
                    Debug.Log("Upgrade CASE NOT FINISHED");
                    CurrentBuilding.StopCycle(false, false);
                    upgradeCase = false;
                }

                Debug.Log("Restoring construct !!! data >>> " + CurrentBuilding.BuildingData.Cycle.data + " >>> date >>> " + CurrentBuilding.BuildingData.Cycle.Date + " NOT FINISHED");
                CurrentBuilding.RestoreCycleDebug((DateTime.UtcNow - CurrentBuilding.BuildingData.Cycle.Date));
            }
            else
            {
                onRoadForTask = false;
                Debug.Log("Restoring construct !!! data >>> " + CurrentBuilding.BuildingData.Cycle.data + " >>> date >>> " + CurrentBuilding.BuildingData.Cycle.Date + " FINISHED");
                // The hero name is written into Cycle.data, and written again after StopCycle, so
                // it is what RestoreCycle sees.
                CurrentBuilding.BuildingData.Cycle.data = myHeroSave.name;
                if (upgradeCase)
                {
                    Debug.Log("Upgrade CASE FINISHED");
                    CurrentBuilding.StopCycle(false, false);
                    CurrentBuilding.BuildingData.Cycle.data = myHeroSave.name;
                    upgradeCase = false;
                }
                CurrentBuilding.RestoreCycle();
            }

            // Both restore outcomes refresh the building shape and clear restoringSave, so later
            // arrivals launch a normal upgrade.
            CurrentBuilding.DebugRestoreBuildingShape();
            restoringSave = false;
        }
        else
        {
            Debug.Log("classic upgrade launch");
            // Not restoring: a fresh upgrade starts on the building.
            CurrentBuilding.LaunchUpgrade();
        }

        if (!mesh)
            Debug.Log("Mesh NULL");

        // The hero is now inside the building, so its mesh is hidden; SetSaveBusy(false) shows it
        // again.
        mesh.SetActive(false);
    }

    /// <summary>
    /// Called on arrival at an activity building. It registers the hero, tags the cycle with the
    /// hero's name, syncs online, starts the building timer, and in restore mode rebuilds the cycle
    /// from the saved task date.
    /// </summary>
    public void UpdateActivityTask()
    {
        CurrentBuilding.heroInBuilding = true;
        CurrentBuilding.CurrentHero = this;
        FxSelection.SetActive(false);

        // RestoreHeroSave later finds this hero's building by checking that Cycle.data contains
        // the hero's name, so the tag is written before the online sync.
        CurrentBuilding.BuildingData.Cycle.data = myHeroSave.name;
        if (!ProfileManager.offline)
        {
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(CurrentBuilding.BuildingData));
        }

        //AND HIS PNJ INSIDE
        CurrentBuilding.DontWaitForHero();
        CurrentBuilding.LaunchTimer();

        // Restore rebuilds a UsualCycle from the saved task date with two gains. The first is
        // CycleGain[0] times a random factor between 1 and 3, truncated: base 10 × 2.37 gives 23.
        // The second copies CycleGain[1] unchanged. CycleGain must hold at least two entries.
        if (restoringSave)
        {
            //le timer
            Debug.Log("Restore Activity !!! " + myHeroSave.name + "/" + CurrentBuilding.BuildingData.Cycle.data);
            CurrentBuilding.StopCycle(false, false);
            CurrentBuilding.BuildingData.Cycle.data = myHeroSave.name;
            CurrentBuilding.BuildingData.Cycle.Date = myHeroSave.taskSave.Date;
            CurrentBuilding.BuildingData.Cycle.type = XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle;
            CurrentBuilding.BuildingData.Cycle.gain = new List<XMLStructure.Currencies.LocalCurrency>();

            XMLStructure.Currencies.LocalCurrency lc = new XMLStructure.Currencies.LocalCurrency();
            XMLStructure.Currencies.LocalCurrency lc1 = new XMLStructure.Currencies.LocalCurrency();

            lc.Id = CurrentBuilding.BuildingSettings.CurrentBuildingSetting.CycleGain[0].Id;
            lc.Amount = (int)(CurrentBuilding.BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount * UnityEngine.Random.Range(1f, 3f));

            CurrentBuilding.BuildingData.Cycle.gain.Add(lc);

            lc1.Id = CurrentBuilding.BuildingSettings.CurrentBuildingSetting.CycleGain[1].Id;
            lc1.Amount = (int)(CurrentBuilding.BuildingSettings.CurrentBuildingSetting.CycleGain[1].Amount * 1f);

            CurrentBuilding.BuildingData.Cycle.gain.Add(lc1);

            // If a full CycleDuration has passed since the saved date, the cycle is restored as a
            // CoolDown with "UsualCycle@" prefixed to its data. For example, with duration 300 and
            // a start 400 s ago it becomes a CoolDown; at 120 s it stays a running UsualCycle.
            if ((DateTime.UtcNow - CurrentBuilding.BuildingData.Cycle.Date).TotalSeconds >= CurrentBuilding.BuildingSettings.CurrentBuildingSetting.CycleDuration)
            {
                onRoadForTask = false;
                Debug.Log("Restoring activity !!! data >>> " + CurrentBuilding.BuildingData.Cycle.data + " >>> date >>> " + CurrentBuilding.BuildingData.Cycle.Date + "FINISHED");
                CurrentBuilding.BuildingData.Cycle.data = "UsualCycle@" + CurrentBuilding.BuildingData.Cycle.data;
                CurrentBuilding.BuildingData.Cycle.type = XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown;
                CurrentBuilding.RestoreCycle();
            }
            else
            {
                onRoadForTask = false;
                Debug.Log("Restoring activity !!! data >>> " + CurrentBuilding.BuildingData.Cycle.data + " >>> date >>> " + CurrentBuilding.BuildingData.Cycle.Date + "NOT FINISHED");
                CurrentBuilding.RestoreCycle();
            }
            restoringSave = false;
            Debug.Log("Activity Restored !!! " + myHeroSave.name + "/" + CurrentBuilding.BuildingData.Cycle.data);
        }

        // Staff activation and the second DontWaitForHero come after the restore, so they act on
        // the rebuilt cycle.
        CurrentBuilding.ActiveStaff(myHeroSave.name);

        CurrentBuilding.DontWaitForHero();

        //POUR L'AFFICHAGE DE TEXT
        timer.LaunchTimer(myHeroSave.StartTimerActivity);

        //SOUND
        CityBuilderManager.AudioSFX.Play("start_building");

        mesh.SetActive(false);
    }
    /// <summary>
    /// Arrival at a building-targeted classic task. The result is sent to the server, the hero goes
    /// inside, and both the scroll and the timer start at TimeActionSecond. FixedUpdate finishes
    /// the task once the timer stops.
    /// </summary>
    public void UpdateTargetTask()
    {
        CurrentBuilding.ActiveStaff(myHeroSave.name);
        //apply the collect in slot list
        if (!ProfileManager.offline)
        {
            myTaskManager.SendServer();
        }
        mesh.SetActive(false);

        CurrentBuilding.heroInBuilding = true;
        CurrentBuilding.CurrentHero = this;
        FxSelection.SetActive(false);
        CurrentBuilding.DontWaitForHero();

        myHeroSave.StartTimerActivity = currentTask.TimeActionSecond;
        SetScrollDuration(currentTask.TimeActionSecond);
        // Scroll restarts at zero, so the bar fills from empty over TimeActionSecond seconds.
        scrollTime = 0f;
        timer.LaunchTimer(myHeroSave.StartTimerActivity);

        myHeroSave.onRoad = false;
    }
    /// <summary>
    /// Writes the busy flag and refreshes the heroes counter. When the hero becomes free during the
    /// Play phase, its hidden mesh is shown again.
    /// </summary>
    public void SetSaveBusy(bool b)
    {
        myHeroSave.busy = b;

        cityManager.GetComponent<CityBuilderHerosManager>().RefreshHeroCounter();
        if (!b && !mesh.activeSelf && cityManager.CurrentGamePhase == CityBuilderManager.GamePhase.Play)
            mesh.SetActive(true);
    }
    /// <summary>
    /// Sets the Collect flag. Only a change to true plays the end-of-cycle sound.
    /// </summary>
    public void SetCollect(bool b)
    {
        if (!b)
        {
            myHeroSave.Collect = b;
        }

        myHeroSave.Collect = b;

        if (b)
        {
            CityBuilderManager.AudioSFX.Play("end_cycle_task");
        }
    }

    //check if there is a path under the head
    public bool checkPathUnderHero()
    {
        // Probes the point offset by (-0.5, 0, 0.5) from the hero, the same half-tile offset
        // findNewPosHero applies. It is true when GetBuildingAtPos returns an object.
        if (myPlot.GetBuildingAtPos(transform.position + new Vector3(-0.5f, 0f, 0.5f), true, true))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sends the hero back to the first plot's spawn. It is reparented under "Plot1/Character",
    /// looked up from three levels above its parent, so it needs that depth of hierarchy.
    /// </summary>
    public void restartPosition()
    {
        myPlot = cityManager.Plots[0];
        transform.parent = transform.parent.parent.parent.FindChild("Plot1").FindChild("Character");
        transform.position = HeroManager.Spawn.transform.position;
    }

    /// <summary>
    /// Searches outward from the grid cell in a cross. At distance i it tests +x, +y, -x, -y in
    /// that order and accepts a cell whose value is 0 or in [2000, 3000) and that no other hero
    /// occupies. With GridSize 40 and cell (5,7), i=1 tests (6,7), (5,8), (4,7), (5,6). If nothing
    /// is found by GridSize-1, the position is unchanged.
    /// </summary>
    private void findNewPosHero(Vector2 myPos)
    {
        int i = 1;

        // Grid coordinates are made non-negative before indexing. The grid is row-major, at x *
        // GridSize + y.
        myPos = new Vector2(Mathf.Abs(myPos.x), Mathf.Abs(myPos.y));

        while (i < CityBuilderProfileManager.GridSize)
        {
            if ((int) myPos.x + i < CityBuilderProfileManager.GridSize)
            {
                if ((myPlot.LocalGrid.grid[((int) myPos.x + i)*CityBuilderProfileManager.GridSize + ((int) myPos.y)] >=
                     2000 &&
                     myPlot.LocalGrid.grid[((int) myPos.x + i)*CityBuilderProfileManager.GridSize + ((int) myPos.y)] <
                     3000) ||
                    myPlot.LocalGrid.grid[((int) myPos.x + i)*CityBuilderProfileManager.GridSize + ((int) myPos.y)] == 0)
                {
                    Vector2 tempPos = new Vector2(myPos.x + i, myPos.y);
                    Vector3 tempPos1 = myPlot.GetPositionInWorld(tempPos);
                    // World coordinates come back with x negated and a half-tile offset, the
                    // inverse convention of this plot's grid mapping used here. The hero is then
                    // lifted 0.1 above the ground.
                    tempPos1 = new Vector3(-tempPos1.x - 0.5f, 0, tempPos1.z + 0.5f);
                    if (!heroInThisCase(tempPos1))
                    {
                        transform.position = tempPos1 + Vector3.up*0.1f;
                        return;
                    }
                }
            }

            if ((int) myPos.y + i < CityBuilderProfileManager.GridSize)
            {
                if ((myPlot.LocalGrid.grid[((int) myPos.x)*CityBuilderProfileManager.GridSize + ((int) myPos.y + i)] >=
                     2000 &&
                     myPlot.LocalGrid.grid[((int) myPos.x)*CityBuilderProfileManager.GridSize + ((int) myPos.y + i)] <
                     3000) ||
                    myPlot.LocalGrid.grid[((int) myPos.x)*CityBuilderProfileManager.GridSize + ((int) myPos.y + i)] == 0)
                {
                    Vector2 tempPos = new Vector2(myPos.x, myPos.y + i);
                    Vector3 tempPos1 = myPlot.GetPositionInWorld(tempPos);
                    tempPos1 = new Vector3(-tempPos1.x - 0.5f, 0, tempPos1.z + 0.5f);
                    if (!heroInThisCase(tempPos1))
                    {
                        transform.position = tempPos1 + Vector3.up*0.1f;
                        return;
                    }
                }
            }
            if ((int) myPos.x - i >= 0)
            {
                if ((myPlot.LocalGrid.grid[((int) myPos.x - i)*CityBuilderProfileManager.GridSize + ((int) myPos.y)] >=
                     2000 &&
                     myPlot.LocalGrid.grid[((int) myPos.x - i)*CityBuilderProfileManager.GridSize + ((int) myPos.y)] <
                     3000) ||
                    myPlot.LocalGrid.grid[((int) myPos.x - i)*CityBuilderProfileManager.GridSize + ((int) myPos.y)] == 0)
                {
                    Vector2 tempPos = new Vector2(myPos.x - i, myPos.y);
                    Vector3 tempPos1 = myPlot.GetPositionInWorld(tempPos);
                    tempPos1 = new Vector3(-tempPos1.x - 0.5f, 0, tempPos1.z + 0.5f);
                    if (!heroInThisCase(tempPos1))
                    {
                        transform.position = tempPos1 + Vector3.up*0.1f;
                        return;
                    }
                }
            }
            if ((int) myPos.y - i >= 0)
            {
                if ((myPlot.LocalGrid.grid[((int) myPos.x)*CityBuilderProfileManager.GridSize + ((int) myPos.y - i)] >=
                     2000 &&
                     myPlot.LocalGrid.grid[((int) myPos.x)*CityBuilderProfileManager.GridSize + ((int) myPos.y - i)] <
                     3000) ||
                    myPlot.LocalGrid.grid[((int) myPos.x)*CityBuilderProfileManager.GridSize + ((int) myPos.y - i)] == 0)
                {
                    Vector2 tempPos = new Vector2(myPos.x, myPos.y - i);
                    Vector3 tempPos1 = myPlot.GetPositionInWorld(tempPos);
                    tempPos1 = new Vector3(-tempPos1.x - 0.5f, 0, tempPos1.z + 0.5f);
                    if (!heroInThisCase(tempPos1))
                    {
                        transform.position = tempPos1 + Vector3.up*0.1f;
                        return;
                    }
                }
            }
            i++;
        }
    }

    /// <summary>
    /// Two heroes share a cell when their x and z, cast to int, are equal. The cast truncates
    /// toward zero, so -0.3 and 0.3 both give 0. The hero itself is excluded.
    /// </summary>
    private bool heroInThisCase(Vector3 position)
    {
        for (int i = 0; i < HeroManager.Heros.Count; i++)
        {
            if ((int) HeroManager.Heros[i].transform.position.x == (int) position.x)
            {
                if ((int) HeroManager.Heros[i].transform.position.z == (int) position.z && HeroManager.Heros[i] != this)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Prepares a restored task. A taskSave is created only when none exists, and the saved start
    /// date is written back into the building cycle. For construct the cycle becomes Building-type
    /// and owned by this hero; otherwise it becomes UsualCycle. restoringSave is then set for the
    /// arrival handling.
    /// </summary>
    private void SetTaskSaveDebugTPHero(string id, Vector3 dest, DateTime beforeQuitTaskDate, bool isConstruct)
    {
        if (myHeroSave.taskSave == null)
        {
            myHeroSave.taskSave = new XMLStructure.HeroSave.TaskSave();
            myHeroSave.taskSave.Date = beforeQuitTaskDate;
            myHeroSave.taskSave.idTask = id;
            myHeroSave.taskSave.destination = dest;
            myHeroSave.taskSave.PosBuilding = CurrentBuilding.transform.position;
        }

        CurrentBuilding.BuildingData.Cycle.Date = beforeQuitTaskDate;

        if (isConstruct)
        {
            CurrentBuilding.BuildingData.Cycle.type = XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Building;
            string cycleData = CurrentBuilding.BuildingData.Cycle.data;

            //ANOTHER HERO IS REGISTERED ON THIS BUILDING > RESET HIM
            if (cycleData != null && cycleData.Contains("hero") && !cycleData.Contains(myHeroSave.name))
            {
                CityBuilderHero otherHero = HeroManager.Heros.Find(x => x.name == cycleData);
                if (otherHero != null)
                {
                    otherHero.ResetHero(true);
                }
            }
            CurrentBuilding.BuildingData.Cycle.data = myHeroSave.name;
        }
        else
        {
            CurrentBuilding.BuildingData.Cycle.type = XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle;
        }

        if (CurrentBuilding == null)
        {
            Debug.Log("BUILDING NULL (Debug TP hero)");
        }

        restoringSave = true;
    }

    /// <summary>
    /// Skipped while walking to a task. Otherwise it refreshes myPlot from the grandparent and
    /// separates overlapping heroes.
    /// </summary>
    public void checkMyFeet()
    {
        if (onRoadForTask)
            return;

        myPlot = transform.parent.parent.GetComponent<PlotManager>();
        checkPosition();
    }

    /// <summary>
    /// Set on the first Play-phase tick so the startup overlap check runs once.
    /// </summary>
    private bool checkPosStart;

    /// <summary>
    /// The grid position is computed before the check. A new cell is searched only when another
    /// hero stands in the same integer cell.
    /// </summary>
    public void checkPosition()
    {
        myPlot = transform.parent.parent.GetComponent<PlotManager>();

        //GET MY POS
        Vector2 myPos = myPlot.GetPositionInGrid(transform.position);

        if (heroInThisCase(transform.position))
        {
            findNewPosHero(myPos);
        }
    }

    /// <summary>
    /// The task is deep-copied, so changes made here do not reach the shared settings. A null task
    /// only sets CurrentBuilding, which is how ResetHero clears both. Tasks with an empty
    /// targetBuildingID play in place: task_04 uses state 3, a -45° turn and the salute FX, and
    /// task_23 uses state 4 with rake and rake FX spawned as children. Building tasks use walking
    /// state 1.
    /// </summary>
    public void setCurrentTask(XMLStructure.CityBuilderTasks.Settings newTask, Building building)
    {
        currentTask = XMLStructure.CityBuilderTasks.Settings.deepCopy(newTask);

        CurrentBuilding = building;
        if (newTask == null)
        {
            return;
        }

        if (newTask.targetBuildingID == string.Empty)
        {
            if (newTask.ID == "task_04")
            {
                myAnimator.SetInteger("state", 3);
                transform.FindChild("mesh").gameObject.transform.eulerAngles = new Vector3(0, -45, 0);

                if (saluteFX != null)
                    saluteFX.SetActive(true);
            }
            else if (newTask.ID == "task_23")
            {
                transform.FindChild("mesh").gameObject.transform.eulerAngles = new Vector3(0, 0, 0);
                myAnimator.SetInteger("state", 4);
                rakeTmp = Instantiate(rake);
                rakeTmp.transform.parent = this.transform;
                rakeTmp.transform.localPosition = Vector3.zero;
                rakeTmp.transform.localEulerAngles = new Vector3(0, 0, 0);

                rakeFxTmp = Instantiate(rakeFx);
                rakeFxTmp.transform.parent = this.transform;
                rakeFxTmp.transform.localPosition = Vector3.zero;
                rakeFxTmp.transform.localEulerAngles = new Vector3(0, 0, 0);

            }
        }
        else
            myAnimator.SetInteger("state", 1);
    }

    /// <summary>
    /// Overload used when restoring construct or activity. It reuses an existing currentTask. For
    /// name "task" the timer is scaled by the TaskTime effect of the category, so 600 × 0.8 gives
    /// 480. The hero name goes into Cycle.data before the building loads.
    /// </summary>
    public void setCurrentTask(string name, int timer, Building building)
    {
        if (currentTask == null)
        {
            currentTask = new XMLStructure.CityBuilderTasks.Settings();
        }
        currentTask.name = name;
        if (name == "task")
        {
            currentTask.TimeActionSecond = (int)(timer * GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.TaskTime, currentTask.category.ToString()));
        }
        else
        {
            currentTask.TimeActionSecond = timer;
        }

        CurrentBuilding = building;

        //IN CASE OF LOADING TO AVOID HERO REMINDING AT THIRD CASE IN THE WORLD
        CurrentBuilding.BuildingData.Cycle.data = myHeroSave.name;

        myAnimator.SetInteger("state", 1);
    }

    /// <summary>
    /// A null building saves nothing. A construct on a building with an active disaster is flagged
    /// as a repair after the base save.
    /// </summary>
    public void SetTaskSave(string id, XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData buildingData)
    {
        if (buildingData == null)
        {
            return;
        }

        SetTaskSave(id, buildingData.Position);

        if (id == "construct")
        {
            if (buildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
            {
                myHeroSave.taskSave.isRepairing = true;
            }
        }
    }

    /// <summary>
    /// Stamps the task with the current UTC time, id and destination, then requests an auto-save.
    /// An existing taskSave keeps its isRepairing and hasSpeedUp values.
    /// </summary>
    public void SetTaskSave(string id, Vector3 dest)
    {
        if (myHeroSave.taskSave == null)
        {
            myHeroSave.taskSave = new XMLStructure.HeroSave.TaskSave();
        }
        myHeroSave.taskSave.Date = DateTime.UtcNow;
        myHeroSave.taskSave.idTask = id;
        myHeroSave.taskSave.destination = dest;

        if (CurrentBuilding == null)
        {
            Debug.Log("BUILDING NULL (Set task save)");
        }

        GPGSCenter.RequestAutoSave();
    }

    /// <summary>
    /// ManageContext runs first, so the panel is filled for this hero even when OpenContext skips
    /// it because focusHero is false.
    /// </summary>
    public void OpenContextFromCBIH()
    {
        ManageContext();
        OpenContext(true);
    }

    //RESTORE HERO STATE
    public void RestoreHeroSave()
    {
        Debug.Log("RESTORE HERO SAVE =========================== " + Name + " is busy? " + myHeroSave.busy + " >> on road for task? " + myHeroSave.onRoad + " >>> " + myHeroSave.taskSave.idTask + " >> is repairing? " + myHeroSave.taskSave.isRepairing);


        TimeSpan timeSpentSinceStartTask;

        if (ProfileManager.offline)
        {
            // With SkipTime, the saved date is moved back by TimeElapsedSinceLastTime seconds, so
            // the task looks further along. For example, 3600 makes it an hour older.
            if (PreloadAssets.Instance.SkipTime)
            {
                TimeSpan toSubstract = new TimeSpan(0, 0, PreloadAssets.Instance.TimeElapsedSinceLastTime);

                if (myHeroSave.taskSave != null && myHeroSave.taskSave.Date != default(DateTime))
                    myHeroSave.taskSave.Date -= toSubstract;
            }

            timeSpentSinceStartTask = DateTime.UtcNow - myHeroSave.taskSave.Date;
            Debug.LogError("TIME SPAN SINCE TASK SAVE >> " + timeSpentSinceStartTask.Hours + "h" + timeSpentSinceStartTask.Minutes + "m");
        }
        else
        {
            // Online play measures elapsed time against the server date instead of the device
            // clock.
            timeSpentSinceStartTask = NetManager.Instance.ServerDate - myHeroSave.taskSave.Date;
        }

        //useful for check position case destination
        if (myHeroSave.taskSave.destination != Vector3.zero)
        {
            transform.position = myHeroSave.taskSave.destination;
            //just need the plot and the world position to be right
            if (cityManager.Vector3InPlot(transform.position) == -1)
            {
                restartPosition();
                Debug.LogError("NOT FOUND IN PLOTS");
            }
            else
            {
                transform.parent = cityManager.Plots[cityManager.Vector3InPlot(transform.position)].gameObject.transform.FindChild("Character");
                myPlot = transform.parent.parent.GetComponent<PlotManager>();
            }
        }

        //If UPGRADE OR ACTIVITY
        if (myHeroSave.taskSave.idTask == "construct" || myHeroSave.taskSave.idTask == "activity")
        {
            //FIND THE CORESPONDING BUILDING CORRESPONDING TO THE TASK DESTINATION (WHEN LOADING)
            for (int j = 0; j < myPlot.CBManager.Plots.Count; j++)
            {
                // The task building is the first one whose integer x and z match the destination
                // and whose type lies strictly between 3000 and 10000. A plot without a match
                // leaves CurrentBuilding null, so the loop ends either at the first match or with
                // null.
                CurrentBuilding = myPlot.CBManager.Plots[j].Buildings.Find(x => x.BuildingData != null && (int) x.BuildingData.Position.x == (int) myHeroSave.taskSave.destination.x && (int) x.BuildingData.Position.z == (int) myHeroSave.taskSave.destination.z);
                if (CurrentBuilding != null && (int) CurrentBuilding.BuildingSettings.CurrentType > 3000 && (int) CurrentBuilding.BuildingSettings.CurrentType < 10000)
                {
                    if (CurrentBuilding.BuildingData.Cycle != null)
                    {
                        if (CurrentBuilding.BuildingData.Cycle.data == null || CurrentBuilding.BuildingData.Cycle.data=="")
                        {
                            Debug.Log("Cycle data is NULL ---------");
                            Debug.Log("Cycle Date => " + CurrentBuilding.BuildingData.Cycle.Date.ToString());
                            if (CurrentBuilding.BuildingData.Cycle.type != 0)
                                Debug.Log("Cycle Type => " + CurrentBuilding.BuildingData.Cycle.type.ToString());
                            if (CurrentBuilding.BuildingData.Cycle.gain != null)
                                if (CurrentBuilding.BuildingData.Cycle.gain.Count > 0)
                                    Debug.Log("Cycle Gain count => " + CurrentBuilding.BuildingData.Cycle.gain.Count.ToString());
                        }
                        else
                        {
                            if (myHeroSave.taskSave.idTask == "construct")
                            {
                                Debug.Log("(RHS) !CONSTRUCT CASE! " + CurrentBuilding.name + " > data > " + CurrentBuilding.BuildingData.Cycle.data + " > " + myPlot.CBManager.Plots[j].name);
                                if (CurrentBuilding.BuildingData.Cycle.gain.Count > 0)
                                {
                                    Debug.Log("Count? " + CurrentBuilding.BuildingData.Cycle.gain.Count + " / " + CurrentBuilding.BuildingData.Cycle.gain[0].Id + " / " + CurrentBuilding.BuildingData.Cycle.gain[0].Amount);
                                }
                            }
                            if (myHeroSave.taskSave.idTask == "activity")
                            {
                                Debug.Log("(RHS) !ACTIVITY CASE! " + CurrentBuilding.name + " > " + myPlot.CBManager.Plots[j].name);
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Cycle is NULL !?!  " + CurrentBuilding.name);
                    }

                    break;
                }
                else
                {
                    Debug.LogError("(ERROR) The current building at the given task Pos couldn't be found (either NULL or not the right TYPE) ON " + myPlot.CBManager.Plots[j].name);
                    CurrentBuilding = null;
                }
            }

            transform.FindChild("mesh").gameObject.SetActive(false);

            currentTask = new XMLStructure.CityBuilderTasks.Settings();
            currentTask.ID = myHeroSave.taskSave.idTask;
            currentTask.name = myHeroSave.taskSave.idTask;

            // No building found: the save is cleared and the hero is freed and shown.
            if (CurrentBuilding == null)
            {
                Debug.LogError("(ERROR) Current building is NULL !!!");
                myHeroSave.taskSave = null;
                myHeroSave.busy = false;
                Show();
            }
            else if (CurrentBuilding.BuildingData.Cycle.data == null || !CurrentBuilding.BuildingData.Cycle.data.Contains(myHeroSave.name))
            {
                //Si la tache en cours est de construire
                Debug.Log("Cycle data NULL && Cosntructing OR Activity ??? >>> " + Name);
                if (myHeroSave.taskSave.idTask == "construct" && !myHeroSave.taskSave.isRepairing)
                {
                    Debug.LogError("CONSTRUCT/UPGRADE >> " + myHeroSave.name + " > " + CurrentBuilding.name);

                    if (CurrentBuilding.BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect || (CurrentBuilding.BuildingData.Cycle.data != null && (CurrentBuilding.BuildingData.Cycle.data == "0" || CurrentBuilding.BuildingData.Cycle.data == "UsualCycle")))
                    {
                        upgradeCase = true;
                    }
                    setCurrentTask(myHeroSave.taskSave.idTask, CurrentBuilding.BuildingSettings.CurrentBuildingSetting.TimeToUp, CurrentBuilding);
                    SetTaskSaveDebugTPHero(myHeroSave.taskSave.idTask, myHeroSave.taskSave.destination, myHeroSave.taskSave.Date, true);
                    onRoadForTask = true;
                    myUnit.pathEnd = true;
                }
                else if (myHeroSave.taskSave.idTask == "construct" && myHeroSave.taskSave.isRepairing)
                {
                    Debug.LogError("REPAIRING >> " + myHeroSave.name + " > " + CurrentBuilding.name);
                    SetTaskSaveDebugTPHero(myHeroSave.taskSave.idTask, myHeroSave.taskSave.destination, myHeroSave.taskSave.Date, true);
                    onRoadForTask = true;
                    myUnit.pathEnd = true;
                }
                //Si la tache en cours est une activité
                else if (myHeroSave.taskSave.idTask == "activity")
                {
                    // An activity whose building has already entered cooldown has nothing left to
                    // resume, so the hero is freed.
                    if (CurrentBuilding.BuildingData.Cycle != null && CurrentBuilding.BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown)
                    {
                        myHeroSave.taskSave = null;
                        myHeroSave.busy = false;
                        Show();
                    }
                    else
                    {
                        setCurrentTask(myHeroSave.taskSave.idTask, CurrentBuilding.BuildingSettings.CurrentBuildingSetting.TimeToUp, CurrentBuilding);
                        SetTaskSaveDebugTPHero(myHeroSave.taskSave.idTask, myHeroSave.taskSave.destination, myHeroSave.taskSave.Date, false);
                        onRoadForTask = true;
                        myUnit.pathEnd = true;
                    }
                }
                else
                {
                    //je suis perdu >> reset le hero
                    myHeroSave.taskSave = null;
                    myHeroSave.busy = false;
                    Show();
                }
            }
            else if (CurrentBuilding.BuildingData.Cycle.data.Contains(myHeroSave.name) && !myHeroSave.taskSave.isRepairing)
            {
                //finish the upgrade in slot list not the one with claim gain
                if (CurrentBuilding.BuildingData.Cycle.gain.Count == 1 || CurrentBuilding.BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown)
                {
                    setCurrentTask(myHeroSave.taskSave.idTask, CurrentBuilding.BuildingSettings.CurrentBuildingSetting.TimeToUp, CurrentBuilding);
                    SetTaskSaveDebugTPHero(myHeroSave.taskSave.idTask, myHeroSave.taskSave.destination, myHeroSave.taskSave.Date, true);
                    onRoadForTask = true;
                    myUnit.pathEnd = true;

                    upgradeCase = true;
                }
                else
                {
                    setCurrentTask(myHeroSave.taskSave.idTask, CurrentBuilding.BuildingSettings.CurrentBuildingSetting.TimeToUp, CurrentBuilding);
                    SetTaskSaveDebugTPHero(myHeroSave.taskSave.idTask, myHeroSave.taskSave.destination, myHeroSave.taskSave.Date, true);
                    onRoadForTask = true;
                    myUnit.pathEnd = true;
                }
            }
            else
            {
                //FALLBACK LAST
                myUnit.pathEnd = true;

                Debug.Log("My unit path END >>> " + Name);
            }
            return;
        }

        // Other tasks are looked up by id. An id missing from the task settings resets the hero.
        XMLStructure.CityBuilderTasks.Settings tempSettings = CityBuilderProfileManager.Tasks.TaskSettings.Find(x => x.ID == myHeroSave.taskSave.idTask);

        if (tempSettings == null)
        {
            Debug.Log("NO TASK IN SAVED FILE " + Name);

            ResetHero();
            return;
        }
        else
        {
            Debug.Log("Not construct nor activity");
        }

        // Only the reward, experience, category and date fields are copied. TimeActionSecond is
        // set further down from the remaining time.
        currentTask = new XMLStructure.CityBuilderTasks.Settings();

        currentTask.reward = tempSettings.reward;
        currentTask.rewardExp = tempSettings.rewardExp;
        currentTask.category = tempSettings.category;
        currentTask.categoryTargetBuilding = tempSettings.categoryTargetBuilding;
        currentTask.Date = tempSettings.Date;

        currentTask.ID = myHeroSave.taskSave.idTask;
        currentTask.name = myHeroSave.taskSave.idTask;
        myUnit.pathEnd = true;

        //TASK TARGET A BUILDING
        if (tempSettings.targetBuildingID.Length > 0)
        {
            // A building-targeted task hides the hero and registers it in the first building at
            // the saved integer position. The search runs only while CurrentBuilding is still
            // null.
            Hide();
            foreach (PlotManager plot in cityManager.Plots)
            {
                if (CurrentBuilding == null)
                {
                    foreach (Building building in plot.Buildings)
                    {
                        if (building.BuildingData != null && (int) building.BuildingData.Position.x == (int) myHeroSave.taskSave.destination.x && (int) building.BuildingData.Position.z == (int) myHeroSave.taskSave.destination.z)
                        {
                            CurrentBuilding = building;
                            CurrentBuilding.heroInBuilding = true;
                            CurrentBuilding.CurrentHero = this;
                            break;
                        }
                    }
                }
            }
        }

        //---------------------------------------
        //FINISH TASK BEFORE IN TIME
        //---------------------------------------
        //NOT IN SLOT LIST or SLOT LIST WITH THE GAIN TO CLAIM
        if (myHeroSave.Collect)
        {
            // Reward display uses the first reward entry for both amount and coin sprite.
            myTaskManager.SetGain(myTaskManager.FormuleRewardTask(tempSettings.reward[0].Amount).ToString(), ProfileManager.GetCoinSprite((int)tempSettings.reward[0].Id));

            Show();
        }
        //IN SLOT LIST TO WAIT AND TO RECLAIM
        else if (myHeroSave.busy)
        {
            // Effective duration is TimeActionSecond scaled by the TaskTime effect and truncated.
            // For example, 600 × 0.8 gives 480.
            int tempTime = (int)(tempSettings.TimeActionSecond * GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.TaskTime, tempSettings.category.ToString()));

            if (timeSpentSinceStartTask.TotalSeconds > tempTime)
            {
                if (!ProfileManager.offline)
                {
                    // Online: a FinishTask request is sent with the form name@taskId@1 before the
                    // hero switches to collect mode.
                    Client.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.FinishTask, myHeroSave.name + "@" + myHeroSave.taskSave.idTask + "@1");
                }

                SetCollect(true);
                SetSaveBusy(false);

                myTaskManager.SetGain(myTaskManager.FormuleRewardTask(tempSettings.reward[0].Amount).ToString(), ProfileManager.GetCoinSprite((int)tempSettings.reward[0].Id));

                Show();
            }
            else
            {
                if (CurrentBuilding == null)
                {
                    Show();
                }

                // The timer resumes with the remaining seconds and the bar with the elapsed ones.
                // With tempTime 600 and 250 s elapsed, the timer starts at 350 and the bar at
                // 250/600.
                currentTask.TimeActionSecond = tempTime - (int)timeSpentSinceStartTask.TotalSeconds;
                myHeroSave.StartTimerActivity = currentTask.TimeActionSecond;
                SetScrollDuration(tempTime);
                scrollTime = (int)timeSpentSinceStartTask.TotalSeconds;
                timer.LaunchTimer(myHeroSave.StartTimerActivity);
                //FOR ANIM FOR PRIEST
                if (currentTask.ID == "task_23")
                {
                    rakeTmp = Instantiate(rake);
                    rakeTmp.transform.parent = this.transform;
                    rakeTmp.transform.localPosition = Vector3.zero;
                    rakeTmp.transform.localEulerAngles = new Vector3(0, 0, 0);

                    rakeFxTmp = Instantiate(rakeFx);
                    rakeFxTmp.transform.parent = this.transform;
                    rakeFxTmp.transform.localPosition = Vector3.zero;
                    rakeFxTmp.transform.localEulerAngles = new Vector3(0, 0, 0);
                }
                else
                {
                    body.transform.eulerAngles = new Vector3(0, -45, 0);
                }
            }
        }
    }

    /// <summary>
    /// A negative time zeroes the bar and refreshes the panel when it is open on the focused hero.
    /// scrollDuration is then set from timeActionSecond, scaled by MTimer when TGodMode is on: 600
    /// with MTimer 0.1 gives 60.
    /// </summary>
    public void SetScrollDuration(int timeActionSecond)
    {
        if(timeActionSecond < 0)
        {
            scrollDuration = 0f;
            scrollTime = 0f;

            if(_Context && focusHero)
            {
                ManageContext();
            }
        }

        scrollDuration = timeActionSecond * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1f);
    }

    /// <summary>
    /// Wires the managers and panel and locates the mesh and animator. It then equips the saved
    /// accessories, falling back to the hero model's default head and to the "chest" and "tool"
    /// placeholders, which ChangeChest and ChangeTool treat as no prefab.
    /// </summary>
    public void Init(CityBuilderManager cBM, ContextualAction cA, CityBuilderInterfaceHeros cBIH)
    {
        cityManager = cBM;
        missionManager = cityManager.GetComponent<CityBuilderMissionManager>();
        _Context = cA;
        _CBIH = cBIH;
        accelerationAmount.Id = XMLStructure.Currencies.TypeOfCurrency.Hard;
        mesh = transform.FindChild("mesh").gameObject;
        myAnimator = transform.FindChild("mesh").GetComponent<Animator>();

        if (myHeroSave.headSet != null)
        {
            ChangeHead(myHeroSave.headSet);
        }

        else
        {
            ChangeHead(CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == myHeroSave.name).headSet);
        }

        if (myHeroSave.chestSet != null)
        {
            ChangeChest(myHeroSave.chestSet);
        }
        else
        {
            ChangeChest("chest");
        }

        if (myHeroSave.toolSet != null)
        {
            ChangeTool(myHeroSave.toolSet);
        }
        else
        {
            ChangeTool("tool");
        }
    }

    public void ClickUpGUI()
    {
        ClickUp(true);
    }

    /// <summary>
    /// Focuses the hero and plays the select sound. While the hero walks to a task the panel is not
    /// opened. It returns true either way.
    /// </summary>
    public bool ClickUp(bool ingame = true)
    {
        HeroManager.SetFocusHero(myHeroSave.name);
        CityBuilderManager.AudioInput.Play("select_staff");

        if (onRoadForTask)
        {
            return true;
        }

        OpenContext(ingame);
        return true;
    }

    public void ResetContext()
    {
        _Context.Reset();
    }

    /// <summary>
    /// Hides the body, the task-specific props of task_23 and task_04, and the currency popup.
    /// </summary>
    public void Hide()
    {
        body.SetActive(false);

        if (currentTask != null)
        {
            if (currentTask.ID == "task_23")
            {
                if (rakeTmp != null)
                {
                    rakeTmp.SetActive(false);
                }
                if (rakeFxTmp != null)
                {
                    rakeFxTmp.SetActive(false);
                }
            }

            if (currentTask.ID == "task_04" && saluteFX != null)
            {
                saluteFX.SetActive(false);
            }
        }
        myTaskManager.CurrencyGUI.SetActive(false);
    }

    /// <summary>
    /// The body is shown only when the hero is free, when a reward waits to be collected, or for
    /// the in-place tasks task_23 and task_04, whose props are shown with it. Busy heroes inside
    /// buildings stay hidden.
    /// </summary>
    public void Show()
    {
        if (!myHeroSave.busy)
        {
            body.SetActive(true);
        }
        if (myHeroSave.Collect)
        {
            if (!body.activeInHierarchy)
            {
                body.SetActive(true);
            }

            myTaskManager.CurrencyGUI.SetActive(true);
        }
        else if (currentTask != null)
        {
            if (currentTask.ID == "task_23")
            {
                if (!body.activeInHierarchy)
                {
                    body.SetActive(true);
                }

                if (rakeTmp != null)
                {
                    rakeTmp.SetActive(true);
                }
                if (rakeFxTmp != null)
                {
                    rakeFxTmp.SetActive(true);
                }
            }
            if (currentTask.ID == "task_04")
            {
                if (!body.activeInHierarchy)
                {
                    body.SetActive(true);
                }
                if (saluteFX != null)
                {
                    saluteFX.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// The action id is ignored. The interface opens this hero's task list and the panel closes.
    /// </summary>
    private void TasksCallBack(Int32 id)
    {
        _CBIH.ClickTask(Name);
        CloseContext();
    }

    private void StatsCallBack(Int32 id)
    {
        _CBIH.ClickMenuHero(Name);
        CloseContext();
    }

    public void CloseContext()
    {
        // Acts only when this hero opened the panel and the label still names it, so a panel
        // showing another hero stays open.
        if (_OnContext && _Context.Label.LabelName == Name)
        {
            _OnContext = false;
            _Context.Scroll.gameObject.SetActive(false);
            _Context.gameObject.SetActive(false);
            focusHero = false;
        }
    }

    //MY CURRENTBONUS

    public XMLStructure.HeroEffects GetHeroEffectFromType(XMLStructure.HeroEffects.EffectType pEffectType, string pSkillEffect = null)
    {
        XMLStructure.HeroEffects effect = null;
        float temp = GetHeroEffectValueFromType(pEffectType, pSkillEffect);
        if (temp != 1f)
        {
            effect = new XMLStructure.HeroEffects(pEffectType, temp, pSkillEffect);
        }
        return effect;
    }

    /// <summary>
    /// Combines effects into one multiplier. The base effect is multiplied in; TaskGain and
    /// TaskTime apply only when their skill is "All" or matches. Accessories add up as 1 + Σ(value
    /// − 1), plus the set bonus. For example, base 0.9 with head 0.9 and tool 0.8 gives 1 − 0.1 −
    /// 0.2 = 0.7, then 0.9 × 0.7 = 0.63.
    /// </summary>
    public float GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType pEffectType, string pSkillEffect = null)
    {
        float overallEffectValue = 1f;

        if (BaseEffectList.Count != 0)
        {
            XMLStructure.HeroEffects tempBonus;

            tempBonus = BaseEffectList.Find(x => x.Type == pEffectType);

            if (tempBonus != null)
            {
                if ((tempBonus.Type != XMLStructure.HeroEffects.EffectType.TaskGain && tempBonus.Type != XMLStructure.HeroEffects.EffectType.TaskTime) || (tempBonus.SkillEffect == "All" || tempBonus.SkillEffect == pSkillEffect))
                {
                    overallEffectValue *= tempBonus.EffectValue;                  
                }
            }
        }

		
	    float temporaryOldMultiplier = 1f;	
        temporaryOldMultiplier += GetCorrespondingEffectValueFromAccessories(myHeroSave.headSet, pEffectType, pSkillEffect) - 1;
        temporaryOldMultiplier += GetCorrespondingEffectValueFromAccessories(myHeroSave.chestSet, pEffectType, pSkillEffect) - 1;
        temporaryOldMultiplier += GetCorrespondingEffectValueFromAccessories(myHeroSave.toolSet, pEffectType, pSkillEffect) - 1;
		//"temporaryOldMultiplier" is here for backward compatibility

        //testing effect from sets
        if(CurrentActiveSet != null)
        {
            // The set bonus counts when the active set's first accessory carries a matching
            // effect. A set with EffectBonus 0.9 turns the 0.7 above into 0.6.
            if (GetCorrespondingEffectValueFromAccessories(CurrentActiveSet.SetAccessories[0], pEffectType, pSkillEffect) != 1)
            {
                temporaryOldMultiplier += CurrentActiveSet.EffectBonus - 1;
            }
        }
        
        overallEffectValue *= temporaryOldMultiplier;

        // The result is rounded to two decimals and kept at 0.01 or above, so a multiplier never
        // reaches zero or goes negative.
        overallEffectValue = Mathf.RoundToInt(overallEffectValue * 100) / 100f; //to avoid floating point approximation value in front
        return Mathf.Max(overallEffectValue, 0.01f);
    }

    /// <summary>
    /// Returns 1 for an empty id, an unknown accessory, another effect type, or a TaskGain or
    /// TaskTime skill that does not match.
    /// </summary>
    public float GetCorrespondingEffectValueFromAccessories(string accessoryId, XMLStructure.HeroEffects.EffectType pEffectType, string pSkillEffect = null)
    {
        float toReturn = 1;
        if (!string.IsNullOrEmpty(accessoryId))
        {
            XMLStructure.HeroAccessories.Accessory tempAccessory = CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(x => x.Id == accessoryId);

            if (tempAccessory != null && tempAccessory.Effect.Type == pEffectType)
            {
                if (tempAccessory.Effect.Type != XMLStructure.HeroEffects.EffectType.TaskGain && tempAccessory.Effect.Type != XMLStructure.HeroEffects.EffectType.TaskTime
                    || (tempAccessory.Effect.SkillEffect == "All" || tempAccessory.Effect.SkillEffect == pSkillEffect))
                    toReturn *= tempAccessory.Effect.EffectValue;
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Collects the candidate sets listed by the equipped accessories; the HashSet removes
    /// duplicates. It returns the first set whose accessory ids are all equipped, or null. A set
    /// with no accessories is never returned. HashSet order is unspecified, so if several sets
    /// match, which one returns is not defined.
    /// </summary>
    public XMLStructure.HeroAccessories.Set GetCurrentSet()
    {
        HashSet<XMLStructure.HeroAccessories.Set> relevantSet = new HashSet<XMLStructure.HeroAccessories.Set>();
        //Get Valid Set
        List<string> equipment = new List<string> { myHeroSave.headSet, myHeroSave.chestSet, myHeroSave.toolSet };
        for (int i = 0; i < equipment.Count; i++)
        {
            XMLStructure.HeroAccessories.Accessory tempAccessory = CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(x => x.Id == equipment[i]);
            if (tempAccessory != null)
            {
                if (tempAccessory.relevantSet != null)
                {
                    for (int j = 0; j < tempAccessory.relevantSet.Count; j++)
                    {
                        relevantSet.Add(tempAccessory.relevantSet[j]);
                    }
                }
            }
        }

        foreach (XMLStructure.HeroAccessories.Set set in relevantSet)
        {
            for (int i = 0; i < set.SetAccessories.Count; i++)
            {
                if (!equipment.Exists(x => x == set.SetAccessories[i]))
                {
                    break;
                }
                else if (i == set.SetAccessories.Count - 1)
                {
                    return set;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Frees the hero in this order: clears the busy and road flags, releases the building it
    /// occupies, clears the task and the save, and optionally sends it back to spawn. taskSave must
    /// be non-null on entry, because hasSpeedUp is written first.
    /// </summary>
    public void ResetHero(bool resetPos = true)
    {
        SetSaveBusy(false);
        onRoadForTask = false;
        myHeroSave.onRoad = false;
        myHeroSave.taskSave.hasSpeedUp = false;

        //INFORM THE CORRESPONDING BUILDING THAT THE HERO IS NOT INSIDE ANYMORE
        if (currentTask != null && myTaskManager != null && myTaskManager.currentBuilding != null && myTaskManager.currentBuilding.CurrentHero == this)
        {
            myTaskManager.currentBuilding.CheckHero(myHeroSave.name, false);
        }
        // Calls the Settings overload with null, which clears currentTask and CurrentBuilding.
        setCurrentTask(null, null);
        myHeroSave.taskSave = null;

        if (resetPos)
        {
            restartPosition();
            checkPosition();
            transform.FindChild("mesh").gameObject.transform.eulerAngles = new Vector3(0, -45, 0);
            Vector3 currentPos = transform.position; 
            // A small offset of -0.2 on x and +0.2 on z moves the hero off the exact spawn point
            // after the overlap check.
            currentPos.x -= 0.2f;
            currentPos.z += 0.2f;
            transform.position = currentPos;
        }
    }

    private void UsualContext()
    {
        _Context.SetAction(ContextualAction.TypeOfAction.None, null, true);
        _Context.SetAction(ContextualAction.TypeOfAction.Stats, StatsCallBack, true);
        _Context.SetAction(ContextualAction.TypeOfAction.Tasks, TasksCallBack, true);
    }

    /// <summary>
    /// When Amount is non-zero the speed-up shows its Hard cost, tinted white if affordable and red
    /// if not. Otherwise the action is enabled by canSpeed alone; this happens when
    /// DetermineCanSpeed returned before pricing.
    /// </summary>
    private void AccelerateContext()
    {
        _Context.SetAction(ContextualAction.TypeOfAction.None, null, true);
        _Context.SetAction(ContextualAction.TypeOfAction.Stats, StatsCallBack, true);

        if (accelerationAmount.Amount != 0)
        {
            _Context.SetAction(ContextualAction.TypeOfAction.SpeedUp, AccelerateCallBack, true, string.Empty, new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, accelerationAmount, canSpeed ? Color.white : Color.red));
        }
        else
        {
            _Context.SetAction(ContextualAction.TypeOfAction.SpeedUp, AccelerateCallBack, canSpeed, string.Empty);
        }
    }

    private void CancelContext()
    {
        _Context.SetAction(ContextualAction.TypeOfAction.Cancel, CancelCallBack, true);
    }

    /// <summary>
    /// Fills the panel for this hero and picks its layout. A pending speed-up shows Cancel with the
    /// countdown. A busy construct or activity defers to the building's own panel and clears
    /// _OnContext. Another busy task shows the speed-up, and a free hero shows stats and tasks. The
    /// selection FX is shown only for a focused hero whose mesh is visible.
    /// </summary>
    private void ManageContext()
    {
        _Context.Init(myHeroSave.name, this);

        _Context.Label.LabelName = Name;
        _Context.Label.toConcat = string.Empty;
        _Context.Label.ForceRefresh();

        if (transform.FindChild("mesh").gameObject.activeSelf && focusHero)
        {
            FxSelection.SetActive(true);
        }

        DetermineCanSpeed();

        if (_OnAccelerationChoice)
        {
            _Context.Scroll.gameObject.SetActive(true);
            CancelContext();
        }
        else if (myHeroSave.busy)
        {
            if (currentTask.name == "construct" || currentTask.name == "activity")
            {
                _OnContext = false;
                _Context.gameObject.SetActive(true);
                if (CurrentBuilding != null)
                {
                    CurrentBuilding.ClickUp(false);
                }
            }
            else
            {
                _Context.Scroll.gameObject.SetActive(true);
                AccelerateContext();
            }
        }
        else
        {
            _Context.Scroll.gameObject.SetActive(false);
            UsualContext();
        }

        _Context.RefreshActivation();
    }

    /// <summary>
    /// During a speed-up request it counts the five-second cancel window and confirms when the
    /// window ends. Otherwise, for a busy hero, it advances the task bar. Once canSpeed turns
    /// false, for example when fewer than 10 s remain, the panel is rebuilt.
    /// </summary>
    private void ManageScrollTime()
    {
        if (_OnAccelerationChoice)
        {
            if (scrollCancelTime < scrollCancelDuration)
            {
                UpdateScroll("Accélération", scrollCancelTime, scrollCancelDuration);
                if (scrollCancelTime <= scrollCancelDuration)
                {
                    scrollCancelTime += Time.deltaTime;
                }
            }
            else
            {
                ConfirmAcceleration();
                scrollCancelTime = 0f;
                _OnAccelerationChoice = false;
            }
        }
        else if (myHeroSave.busy)
        {
            UpdateScroll("Tâche terminée", scrollTime, scrollDuration);
            if (scrollTime <= scrollDuration)
            {
                scrollTime += Time.deltaTime;

                if (canSpeed)
                {
                    DetermineCanSpeed();
                    if (!canSpeed)
                    {
                        ManageContext();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Formats seconds for the scroll text. 90061 gives "01j01:01", 3725 gives "01:02:05", 125
    /// gives "02:05" and 45 gives "45". Zero gives an empty string.
    /// </summary>
    private string GetTimer(int t)
    {
        TimeSpan time = new TimeSpan(0, 0, t);
        string lol = string.Empty;
        if (time.Days > 0)
        {
            lol = string.Format("{0:00}j{1:00}:{2:00}", time.Days, time.Hours, time.Minutes);
        }
        else if (time.Hours > 0)
        {
            lol = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
        }
        else if (time.Minutes > 0)
        {
            lol = string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
        }
        else if (time.Seconds > 0)
        {
            lol = string.Format("{0:00}", time.Seconds);
        }
        return lol;
    }

    /// <summary>
    /// Writes the bar only while this hero's panel is open. The remaining time is rounded up: d 600
    /// and t 249.2 give 351 s, shown as "05:51".
    /// </summary>
    private void UpdateScroll(string label, float t, float d)
    {
        if (_OnContext)
        {
            _Context.SetScroll(t / d);
            _Context.SetScrollText(string.Format("{0} dans {1}s", label, GetTimer((int)Math.Ceiling(d - t))));
        }
    }

    /// <summary>
    /// Drops the pending speed-up and rewinds its countdown. The panel is then rebuilt for a
    /// focused hero.
    /// </summary>
    private void CancelCallBack(Int32 id)
    {
        _OnAccelerationChoice = false;
        scrollCancelTime = 0f;
        if (focusHero)
            ManageContext();
    }

    /// <summary>
    /// Only a successful debit skips the timer. It also removes the rake props of state 4, hides
    /// the salute FX, finishes the task and closes the panel. The pending flag is cleared whether
    /// or not the debit succeeded.
    /// </summary>
    protected virtual void ConfirmAcceleration()
    {
        if (cityManager.DebitCurrencyCB(accelerationAmount))
        {
            timer.SkipTimer();
	        		
			if(myAnimator.GetInteger("state") == 4)
	        {
		        if (rakeTmp != null)
			        Destroy(rakeTmp);
		        if (rakeFxTmp != null)
			        Destroy(rakeFxTmp);
		        myAnimator.SetInteger("state", 0);
	        }
			
	        if (saluteFX != null)
	        {
		        saluteFX.SetActive(false);
    	        }
			
            myTaskManager.FinishTask();

            CloseContext();
        }
        _OnAccelerationChoice = false;

        if (_OnContext && focusHero)
            ManageContext();
    }

    /// <summary>
    /// An unaffordable price closes the panel. Otherwise the five-second cancel window starts and
    /// the panel switches to the Cancel layout, or opens if it was closed.
    /// </summary>
    private void AccelerateCallBack(Int32 obj)
    {
        if (!CityBuilderProfileManager.CanBuy(accelerationAmount, false))
        {
            CloseContext();
            return;
        }

        _OnAccelerationChoice = true;
        scrollCancelTime = 0f;

        if (_OnContext && focusHero)
            ManageContext();
        else
            OpenContext();
    }

    /// <summary>
    /// Completes a timed classic task. It reports the result, removes task props, returns the
    /// animator to state 0 and resets the start timer. During the tutorial the panel stays open.
    /// </summary>
    private void FinishClassicTask()
    {
        myTaskManager.FinishTask();

        if(!myPlot.CBManager.TutoManager.startTuto)
        {
            CloseContext();
        }

        if (myAnimator.GetInteger("state") == 4)
        {
            if (rakeFxTmp != null)
                Destroy(rakeFxTmp);
            if (rakeTmp != null)
                Destroy(rakeTmp);
        }

        if (saluteFX)
        {
            saluteFX.SetActive(false);
        }

        myAnimator.SetInteger("state", 0);
        myTaskManager.sendclient = false;
        myHeroSave.StartTimerActivity = 0;
    }

    /// <summary>
    /// Updates the interface focus, previews the next hero's thumbnail and applies tutorial gating.
    /// It collects a pending reward, then opens the panel. ManageContext runs only for a focused
    /// hero.
    /// </summary>
    protected virtual void OpenContext(bool ingame = true)
    {
        _CBIH.currentFocusHero = _CBIH.listHero.FindIndex(x => x.myHeroSave.name == myHeroSave.name);

        //KEEP LAST HERO FOR NEXT
        string heroSpriteToPreview = "";

        // The preview path is built from the last character of the next hero's name and wraps to
        // the first hero. A hero missing from the list gives index -1, so index 0 is previewed.
        if (_CBIH.listHero.Count > _CBIH.currentFocusHero + 1)
        {
            heroSpriteToPreview = "City Builder/Thumb/Heros/hero_" + _CBIH.listHero[(_CBIH.currentFocusHero + 1)].Name.Substring(_CBIH.listHero[_CBIH.currentFocusHero + 1].Name.Length - 1) + "_neutral";
        }
        else
        {
            // The preview suffix is the last character of the first hero's name.
            heroSpriteToPreview = "City Builder/Thumb/Heros/hero_" + _CBIH.listHero[0].Name.Substring(_CBIH.listHero[0].Name.Length - 1) + "_neutral";
        }

        _CBIH.HUDIcon.sprite = Resources.Load<Sprite>(heroSpriteToPreview);


        if (!ingame)
        {
            if (_CBIH.listHero.Count > _CBIH.currentFocusHero)
            {
                _CBIH.currentFocusHero = _CBIH.currentFocusHero;
            }
            else
            {
                _CBIH.currentFocusHero = 0;
            }
        }
        else
        {
            // In game the focus moves to the next hero, wrapping to 0 at the end of the list.
            // Outside the game it stays on this hero.
            _CBIH.currentFocusHero++;
            if (_CBIH.listHero.Count > _CBIH.currentFocusHero)
            {
                _CBIH.currentFocusHero = _CBIH.currentFocusHero;
            }
            else
            {
                _CBIH.currentFocusHero = 0;
            }
        }

        //TUTORIAL RESTRICTION CHECK POINT
        //On peut juste cliquer sur sa personne et sur le block si stuff
        if (myPlot.CBManager.TutoManager.startTuto)
        {
            // stepTuto is indexed by currentStep − 1. Before step 34 only a click whose target
            // equals this GameObject's name gets through; from step 34 the target must be "Staff".
            if (CityBuilderProfileManager.CityTuto.stepTuto[myPlot.CBManager.TutoManager.currentStep - 1].targetClick != gameObject.name && myPlot.CBManager.TutoManager.currentStep < 34)
            {
                return;
            }
            else if (CityBuilderProfileManager.CityTuto.stepTuto[myPlot.CBManager.TutoManager.currentStep - 1].targetClick != "Staff" && myPlot.CBManager.TutoManager.currentStep >= 34)
            {
                return;
            }
        }

        //HIS TASK MANAGER
        if (!myHeroSave.busy || currentTask == null)
            myPlot.CBManager.TutoManager.NextStep(myHeroSave.name);

        // && binds tighter than ||, so the camera focuses when there is no tutorial, when the
        // tutorial runs and the hero is free, or when there is no task.
        if (!myPlot.CBManager.TutoManager.startTuto || (myPlot.CBManager.TutoManager.startTuto && !myHeroSave.busy || currentTask == null))
            cityManager.CurrentCameraHolder.Focus(gameObject);

        if (currentTask == null)
        {
            //normal
            transform.FindChild("mesh").gameObject.transform.eulerAngles = new Vector3(0, -45, 0);
        }
        else if(currentTask.ID != "task_23")
        {
            transform.FindChild("mesh").gameObject.transform.eulerAngles = new Vector3(0, -45, 0);
        }

        // Collecting a reward sends CollectHero online and returns the hero to spawn if it stands
        // on an unwalkable node. It then completes the mission task, grants the reward, clears the
        // save and releases the building. currentTask must be set here.
        if (myHeroSave.Collect)
        {
            //Reward effective part
            if (!ProfileManager.offline)
            {
                Client.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.CollectHero, myHeroSave.name + "@" + currentTask.name + "@1");
            }
            myTaskManager.sendclient = false;

            if (!myPlot.MyGrid.NodeFromWorldPoint(transform.position).walkable)
            {
                restartPosition();
            }

            //finish task
            missionManager.FinshTask(currentTask.ID);
            myTaskManager.GiveRewardTask();

            //CLEAR SAVE BUILDING DEPARTMENT
            myHeroSave.taskSave = null;

            SetCollect(false);
            if (CurrentBuilding != null)
            {
                CurrentBuilding.CheckHero(myHeroSave.name, false);
            }

            checkPosition();
        }

        //OPEN CONTEXT
        _OnContext = true;
        _Context.gameObject.SetActive(true);
        if (focusHero)
        {
            ManageContext();
        }

        if (newComp)
        {
            _Context.notifNewTask.SetActive(true);
        }
        else
        {
            _Context.notifNewTask.SetActive(false);
        }
    }

    /// <summary>
    /// Prices the speed-up in Hard currency. Under 10 s left it is unavailable. Up to 900 s it
    /// costs 1, plus 1 for every started 900 s beyond that: 1800 s costs 2, 2700 s costs 3, 2701 s
    /// costs 4. Currency god mode enables it without pricing, and free heroes cannot speed up.
    /// </summary>
    protected virtual void DetermineCanSpeed()
    {
        //GOD MODE
        if (myPlot.CBManager.CurrencyGodMode)
        {
            canSpeed = true;
            return;
        }

        if (!myHeroSave.busy)
        {
            canSpeed = false;
            return;
        }

        int tempTimeRemaining = timer.GetTimerSecond();
        accelerationAmount.Amount = 1;
        // DON'T SPEED UP IF HERO HAS 9 SEC OR LESS FOR BE FINISHED
        if (tempTimeRemaining < 10)
        {
            canSpeed = false;
            return;
        }
        // ONE MORE UNIT OF COST FOR EVERY STARTED 900 SECONDS AFTER THE FIRST 900
        else if (tempTimeRemaining > 900)
        {
            tempTimeRemaining -= 900;
            for (; tempTimeRemaining > 0; tempTimeRemaining -= 900)
            {
                accelerationAmount.Amount++;
            }
        }

        // check if the player has enough currency to speed up
        canSpeed = (ProfileManager.GetCurrencyAmount(XMLStructure.Currencies.TypeOfCurrency.Hard) != null && ProfileManager.GetCurrencyAmount(XMLStructure.Currencies.TypeOfCurrency.Hard) >= accelerationAmount.Amount);
    }

    /// <summary>
    /// Replaces the head prefab. An empty id falls back to the hero model's default head. The new
    /// head is placed on the head bone at scale 1, its id is saved and the set cache is marked
    /// dirty.
    /// </summary>
    public void ChangeHead(string hatID)
    {
        Destroy(currentHeadSet);
        
        if (string.IsNullOrEmpty(hatID))
        {
            hatID = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == myHeroSave.name).headSet;
        }
		
        currentHeadSet = Instantiate(Resources.Load("City Builder/Prefabs/HeadSets/" + hatID) as GameObject);
        currentHeadSet.transform.parent = body.GetComponent<CityBuilderRefHead>().myHead.transform;
        currentHeadSet.transform.position = currentHeadSet.transform.parent.transform.position;
        currentHeadSet.transform.localScale = Vector3.one;
        currentHeadSet.transform.localEulerAngles = new Vector3(0, 0, 0);

        myHeroSave.headSet = hatID;
        currentSetDirtyFlag = true;
    }
    /// <summary>
    /// "chest" means no prefab: the old chest is destroyed and nothing is spawned. When the body
    /// lacks a chest anchor, LoadHetSetPreview runs before the new piece is parented to it.
    /// </summary>
    public void ChangeChest(string chestID)
    {
        Destroy(currentChestSet);

        if (string.IsNullOrEmpty(chestID))
        {
            chestID = "chest";
        }
        if(chestID != "chest")
        {
            currentChestSet = Instantiate(Resources.Load("City Builder/Prefabs/Sets/" + chestID) as GameObject);
            if (body.GetComponent<CityBuilderRefHead>().myChest == null)
                _CBIH.LoadHetSetPreview(Name);
            currentChestSet.transform.parent = body.GetComponent<CityBuilderRefHead>().myChest.transform;
            currentChestSet.transform.localPosition = Vector3.zero;
            currentChestSet.transform.localEulerAngles = Vector3.zero;
            currentChestSet.transform.localScale = Vector3.one;
        }
        myHeroSave.chestSet = chestID;
        currentSetDirtyFlag = true;
    }
    /// <summary>
    /// Works like ChangeChest with the "tool" placeholder. An accessory flagged DualWielding gets a
    /// second copy on the mirrored anchor. A real tool id must exist in AccessoriesList.
    /// </summary>
    public void ChangeTool(string toolID)
    {
        Destroy(currentToolSet);
        if (currentToolSetDuplicate != null)
        {
            Destroy(currentToolSetDuplicate);
        }

        if (string.IsNullOrEmpty(toolID))
        {
            toolID = "tool";
        }
        if(toolID != "tool")
        {
            currentToolSet = Instantiate(Resources.Load("City Builder/Prefabs/Sets/" + toolID) as GameObject);
            if (body.GetComponent<CityBuilderRefHead>().myTool == null)
                _CBIH.LoadHetSetPreview(Name);
            currentToolSet.transform.parent = body.GetComponent<CityBuilderRefHead>().myTool.transform;
            currentToolSet.transform.localPosition = Vector3.zero;
            currentToolSet.transform.localEulerAngles = Vector3.zero;
            currentToolSet.transform.localScale = Vector3.one;
            if (CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(x => x.Id == toolID).DualWielding)
            {
                currentToolSetDuplicate = Instantiate(Resources.Load("City Builder/Prefabs/Sets/" + toolID) as GameObject);
                currentToolSetDuplicate.transform.parent = body.GetComponent<CityBuilderRefHead>().mirroredTool.transform;
                currentToolSetDuplicate.transform.localPosition = Vector3.zero;
                currentToolSetDuplicate.transform.localEulerAngles = Vector3.zero;
                currentToolSetDuplicate.transform.localScale = Vector3.one;
            }
        }
        myHeroSave.toolSet = toolID;
        currentSetDirtyFlag = true;
    }

    /// <summary>
    /// Compares the last nine characters of the three spawned piece names. Unity appends "(Clone)"
    /// to instantiated names, so a piece named "x_a1" gives "a1(Clone)". A missing piece returns
    /// false, and a name shorter than nine characters would make Substring throw.
    /// </summary>
    public bool HasFullSetEquipped()
    {
        Debug.Log("CHECKING SET EQUIPPED ON " + Name);
        if(currentHeadSet != null && currentChestSet != null && currentToolSet != null)
        {
            if(currentHeadSet.name.Substring(currentHeadSet.name.Length - 9) == currentChestSet.name.Substring(currentChestSet.name.Length - 9) && currentChestSet.name.Substring(currentChestSet.name.Length - 9) == currentToolSet.name.Substring(currentToolSet.name.Length - 9))
            {
                Debug.Log(Name + " HAS SET EQUIPPED");
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
}
