/*
 * Runs a mini-game building whose cycle pays out one unit at a time instead of everything at the
 * end. LaunchTimer splits the cycle duration by the cycle gain into a per-unit interval
 * (scrollDuration). UpdateTime then adds one unit to the cycle gain each time scrollTime fills
 * that interval. RestoreUsualCycle and RestoreCollect rebuild this count from elapsed time and the
 * saved Cycle.data after a reload. The play action cleans up shared audio and preload objects,
 * reports to the server or exports data offline, and reschedules hero notifications. It then loads
 * the scene for TypeOfGame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MiniGameManager : ComplexBuilding
{
    #region member vars

    public XMLStructure.TypeOfGame TypeOfGame;
    /// <summary>
    /// Seconds of cycle time already rewarded; LaunchTimer sets it to the full duration,
    /// RestoreUsualCycle to the rewarded units times the interval.
    /// </summary>
    private int nbSecondLastReward;

    /// <summary>
    /// Only reset here.
    /// </summary>
    private int amountToCollect;
    /// <summary>
    /// Units already taken from the current cycle; subtracted from the cycle gain when a cycle is
    /// finished early or restored.
    /// </summary>
    private int amountCollected;

    #endregion

    #region CityBuilderBuilding implementation

    public override bool ClickUp(bool isArchitect = false)
    {
        CityBuilderManager.AudioSFX.Play("select_building");
        return base.ClickUp(isArchitect);
    }

    public override bool Init(Transform t, XMLStructure.CityBuilderBuildingsSettings.Settings _b, bool reloadMap, ContextualAction context, bool isFlip = false)
    {
        bool isOk = base.Init(t, _b, reloadMap, context, isFlip);

        // A fresh placement during play must be constructed first; in Architect mode it is placed
        // already built.
        if (!reloadMap && this._PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect)
        {
            MustBeBuilded = true;
        }

        if (!isRelic)
        {
            CreateScaffold();

            if (!MustBeBuilded)
                scaffold.gameObject.SetActive(false);


            // In Architect mode the building shows its level instead of running. Example:
            // CurrentStep 2 shows level 3, and an unbuilt one shows 0.
            if (this._PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect)
            {
                amountCollected = 0;

                if (reloadMap)
                    StartCallBack(0);

                if (MustBeBuilded)
                    cBA.Lvl = 0;
                else
                    cBA.Lvl = (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1;

                CloseContext();
            }

        }

        return isOk;
    }

    /// <summary>
    /// Starts a cycle and closes the context menu that the start would otherwise leave open.
    /// </summary>
    public void SilentStartCallBack(int id)
    {
        StartCallBack(id);
        CloseContext();
    }

    public override void LaunchTimer()
    {
        nbSecondLastReward = (int)(BuildingSettings.CurrentBuildingSetting.CycleDuration * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1));

        _CycleCanBeCollected = false;
        amountCollected = 0;
        // Clears the shown gain and the saved collected count so the new cycle counts up from
        // zero.
        BuildingData.Cycle.gain[0].Amount = 0;
        BuildingData.Cycle.data = amountCollected.ToString();

        // Seconds per payout unit. Example: a 600 s cycle with gain 10 gives 60 s per unit, and
        // god mode multiplies it by MTimer.
        scrollDuration = (float)BuildingSettings.CurrentBuildingSetting.CycleDuration / (float)BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount;

        if (CityBuilderManager.TGodMode)
            scrollDuration *= CityBuilderManager.MTimer;

        SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle, default(TimeSpan));
        CBTimer.LaunchTimer(BuildingSettings.CurrentBuildingSetting.CycleDuration);
    }

    void UpdateTaskDeco()
    {
        // Only busy heroes with a task that were on the road are moved straight to their task; the
        // flag is then cleared for every busy hero.
        foreach (CityBuilderHero _Hero in _PlotManager.CBManager.BuilderHerosManager.Heros)
        {
            if (_Hero.currentTask != null && _Hero.myHeroSave.busy)
            {
                if (_Hero.onRoadForTask)
                {
                    if (_Hero.currentTask.name == "construct")
                    {
                        _Hero.UpdateConstructTask();
                    }
                    else if (_Hero.currentTask.name == "activity")
                    {
                        _Hero.UpdateActivityTask();
                    }
                    else
                    {
                        _Hero.UpdateTargetTask();
                    }
                }

                _Hero.onRoadForTask = false;
            }
        }
    }

    void CheckHeroTask()
    {
        // Clears every pending notification so that only the ones scheduled below remain.
        UTNotifications.Manager.Instance.CancelAllNotifications();

        int s = 0;
        foreach (CityBuilderHero _Hero in _PlotManager.CBManager.BuilderHerosManager.Heros)
        {
            // The notification id is the hero's position in the list, counted for every hero, so
            // ids start at 1 and stay stable.
            s ++;
            if (_Hero.currentTask != null && _Hero.myHeroSave.busy)
            {
                
                if (_Hero.currentTask.name == "construct")
                {
                    int sec = _Hero.CurrentBuilding.CBTimer.GetTimerSecond();
                    // A timer reading of 0 falls back to the next evolution step's TimeToUp, if
                    // one exists.
                    if (sec == 0 && _Hero.CurrentBuilding.BuildingData.EvolutionLvl < _Hero.CurrentBuilding.BuildingSettings.BuildingsEvolutionSettings.Count)
                    {
                        sec = _Hero.CurrentBuilding.BuildingSettings.BuildingsEvolutionSettings[_Hero.CurrentBuilding.BuildingData.EvolutionLvl].TimeToUp;
                    }

                    UTNotifications.Manager.Instance.ScheduleNotification(sec, "Camping Paradis", Localization.Instance.GetLabel(_Hero.Name) + Localization.Instance.GetLabel("push_hero_construct_over"), s, null);
                   
                }
                else if (_Hero.currentTask.name == "activity")
                {
                    int sec = _Hero.CurrentBuilding.CBTimer.GetTimerSecond();

                    if (sec == 0)
                    {
                        sec = _Hero.CurrentBuilding.BuildingSettings.CurrentBuildingSetting.CycleDuration;
                    }

                    UTNotifications.Manager.Instance.ScheduleNotification(sec, "Camping Paradis", Localization.Instance.GetLabel(_Hero.Name) + Localization.Instance.GetLabel("push_hero_activity_over"), s, null);
                }
                else
                {
                    int sec = _Hero.timer.GetTimerSecond();

                    if (sec == 0)
                    {
                        sec = _Hero.currentTask.TimeActionSecond;
                    }

                    UTNotifications.Manager.Instance.ScheduleNotification(sec, "Camping Paradis", Localization.Instance.GetLabel(_Hero.Name) + Localization.Instance.GetLabel("push_hero_task_over"), s, null);
                }


                if (_Hero.onRoadForTask)
                {
                    if (_Hero.currentTask.name == "construct")
                    {
                        _Hero.UpdateConstructTask();
                    }
                    else if(_Hero.currentTask.name == "activity")
                    {
                        _Hero.UpdateActivityTask();
                    }
                    else
                    {
                        _Hero.UpdateTargetTask();
                    }
                }

                _Hero.onRoadForTask = false;
            }
        }
    }

    protected override void UpdatePlayGamePhase()
    {
        base.UpdatePlayGamePhase();

        // Auto-collect buildings become collectable as soon as one interval has passed in a
        // running cycle.
        if ((_CycleInProgress == true && BuildingSettings.AutoCollect == true) && scrollTime >= scrollDuration)
            _CycleCanBeCollected = true;
    }

    protected override void UpdateTime(float deltaTime = -1)
    {
        // -1 means no explicit step was given, so the frame's delta time is used.
        if (deltaTime == -1)
            deltaTime = Time.deltaTime;

        // Nothing advances until LaunchTimer or a restore has set the interval, and this also
        // avoids comparing against a zero interval.
        if (scrollDuration == 0)
            return;

        //Acceleration 
        if (_OnAccelerationChoice == true)
        {
            if (scrollCancelTime <= scrollCancelDuration)
                scrollCancelTime += deltaTime;
        }
        //Cycle

        if (_CycleInProgress == true || _UpgradeInProgress == true || _CoolDownInProgress == true)
        {
            if (scrollTime < scrollDuration)
                scrollTime += deltaTime;
        }

        // Each full interval while collectable adds one unit and restarts the interval, so the
        // shown gain grows one unit at a time.
        if (_CycleCanBeCollected == true && scrollTime >= scrollDuration)
        {
            scrollTime = 0;
            BuildingData.Cycle.gain[0].Amount += 1;

            CityBuilderManager.AudioSFX.Play("end_cycle_building");

            SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
        }
    }

    protected override void UpdateFillOut()
    {
        if (_CycleInProgress == true)
        {
            // During a cycle, the fill uses the timer's remaining seconds against the full cycle
            // duration.
            _Context.UpdateFillOut(CBTimer.GetTimerSecond(), BuildingSettings.CurrentBuildingSetting.CycleDuration);
        }
        else if (_Context.cooldownImg.transform.parent.gameObject.activeSelf)
        {
            _Context.UpdateFillOut();
        }
    }

    protected override void CollectCallBack(int id)
    {
        base.CollectCallBack(id);

        _PlotManager.CBManager.SetEnergy.RefreshLabel();

        // Stops the current cycle and, unless a disaster is active, starts the next one at once,
        // so collecting keeps the building producing.
        StopCycle(false, false);

        if (BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None)
            StartCallBack(id);

        amountCollected = 0;


    }

    protected override void ConfirmAcceleration(bool ignoreDebit = false)
    {
        if (_CycleInProgress == true)
        {
            // Finishing early pays whatever the cycle had not yet paid. Example: gain 10 with 3
            // already collected sets the gain to 7.
            BuildingData.Cycle.gain[0].Amount = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount - amountCollected;
            BuildingData.Cycle.data = BuildingData.Cycle.gain[0].Amount.ToString();

            SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
        }

        base.ConfirmAcceleration(ignoreDebit);
    }

    protected override void StartCallBack(int id)
    {
        // Online, the building state is sent to the server before the base start runs.
        if (!ProfileManager.offline)
        {
            Client client = NetManager.Instance as Client;
            client.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON(BuildingData));
        }
        else
        {
        }

        base.StartCallBack(id);
    }

    protected override void CycleGain()
    {
        // Creates the gain entry only once; an existing list keeps its running count.
        if (BuildingData.Cycle.gain != null && BuildingData.Cycle.gain.Count > 0)
            return;

        BuildingData.Cycle.gain = new List<XMLStructure.Currencies.LocalCurrency>();

        XMLStructure.Currencies.LocalCurrency gain = new XMLStructure.Currencies.LocalCurrency();

        gain.Id = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Id;
        gain.Amount = 0;

        BuildingData.Cycle.gain.Add(gain);
        BuildingData.Cycle.data = "0";

        if (!ProfileManager.offline)
        {
            Client client = NetManager.Instance as Client;
            client.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON(BuildingData));
        }
        else
        {
        }
    }

    protected override void RestoreUsualCycle(TimeSpan t)
    {
        // Cycle.data holds the collected count; text that is not a number counts as 0.
        if (!int.TryParse(BuildingData.Cycle.data, out amountCollected))
            amountCollected = 0;
        
        _GainMultiplierOnStart = _GainMultiplier;
        
        // Time past the cycle length means the cycle finished while away, so the full remainder
        // becomes collectable.
        if (t.TotalSeconds > BuildingSettings.CurrentBuildingSetting.CycleDuration)
        {
            _CycleInProgress = false;
            _CycleCanBeCollected = true;
            BuildingData.Cycle.gain[0].Amount = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount - amountCollected;
            BuildingData.Cycle.data = BuildingData.Cycle.type.ToString();
            SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect, default(TimeSpan));

            SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
        }
        else
        {
            // Otherwise the timer resumes for the remaining seconds, and the count is rebuilt from
            // elapsed time. Example: 600 s, gain 10, 250 s elapsed gives a 60 s interval, 4 units,
            // scrollTime 10 and nbSecondLastReward 240.
            int time = BuildingSettings.CurrentBuildingSetting.CycleDuration - (int)t.TotalSeconds;
            CBTimer.LaunchTimer(time);
            _CycleInProgress = true;

            float scale = (float)BuildingSettings.CurrentBuildingSetting.CycleDuration / (float)BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount;
            
            if (CityBuilderManager.TGodMode)
                scale *= CityBuilderManager.MTimer;
            
            BuildingData.Cycle.gain[0].Amount = (int)(t.TotalSeconds / scale) - amountCollected;
            scrollDuration = scale;

            scrollTime = (int)t.TotalSeconds % scale;
            nbSecondLastReward = (BuildingData.Cycle.gain[0].Amount + amountCollected) * (int)scale;
            
            _CycleCanBeCollected = (BuildingData.Cycle.gain[0].Amount > 0) ? true : false;
            
            if (_CycleCanBeCollected)
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
        }
    }

    protected override void RestoreCollect(string[] dataSplit)
    {
        // After the base restore, a pending evolution puts the hero back in the building.
        // Otherwise the second field of the saved collect data is the collected count.
        base.RestoreCollect(dataSplit);

        if (_EvolutionMustBeValidated == true)
        {
            heroInBuilding = true;
        }
        else if (_CycleCanBeCollected)
        {

            if (dataSplit.Length < 2)
                amountCollected = 0;
            else
                amountCollected = int.Parse(dataSplit[1]);
        }
    }

    protected override void PlayMiniGameCallBack(int id)
    {
        // These objects are destroyed before the mini-game scene replaces this one.
        GameObject.Destroy(PreloadAssets.Instance.gameObject);
        GameObject.Destroy(CityBuilderManager.AudioMusic.gameObject);
        GameObject.Destroy(CityBuilderManager.AudioSFX.gameObject);
        GameObject.Destroy(CityBuilderManager.AudioInput.gameObject);

        if (!ProfileManager.offline)
        {
            Client client = NetManager.Instance as Client;
            client.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Analytics, "Minigame@" + this.TypeOfGame.ToString());

            if (_PlotManager.CBManager.TutoManager.startTuto)
                client.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.TutoStep, _PlotManager.CBManager.TutoManager.currentStep.ToString());
        }
        else if (ProfileManager.offline)
        {
            _PlotManager.CBManager.ClassicShop.CBPM.ExportData();
        }

        string scene = string.Empty;

        // Only MiniGolf, Runner and Petanque map to a scene name; other game types leave the name
        // unset.
        switch (TypeOfGame)
        {
            case XMLStructure.TypeOfGame.MiniGolf:
                scene = "Mini Golf";
                break;
            case XMLStructure.TypeOfGame.Runner:
                scene = "Runner";
                break;
			case XMLStructure.TypeOfGame.Petanque:
				scene = "Petanque";
				break;
            default:
                break;
        }

        _PlotManager.CBManager.wS.ShowScreen(scene);

        // Hero notifications are rescheduled and on-road heroes are moved to their tasks before
        // the scene changes, and an autosave is requested with a 0.1 delay before loading.
        CheckHeroTask();
        UpdateTaskDeco();

        GPGSCenter.RequestAutoSave(0.1f);
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
    }

    protected override void ValidUpgradeCallBack(int id)
    {
        base.ValidUpgradeCallBack(id);

        // Validating an upgrade credits 5 energy and starts a new cycle right away.
        amountToCollect = 0;

        this._PlotManager.CBManager.CreditCurrencyCB(XMLStructure.Currencies.TypeOfCurrency.Energy, 5, true);

        StartCallBack(id);
    }

    protected override void CycleContext()
    {
        // Collect is enabled only when at least one unit is waiting, and the mini-game can always
        // be launched.
        _Context.SetAction(ContextualAction.TypeOfAction.Collect, CollectCallBack, BuildingData.Cycle.gain[0].Amount > 0);
        _Context.SetAction(ContextualAction.TypeOfAction.PlayMiniGame, PlayMiniGameCallBack);
        SetSpeedUpContext();
    }

    protected override void UsualContext()
    {
        // Starting a cycle is offered at the current level's CycleCost.
        _Context.SetAction(ContextualAction.TypeOfAction.Start, StartCallBack, true, "_building", new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, BuildingSettings.CurrentBuildingSetting.CycleCost));
        _Context.SetAction(ContextualAction.TypeOfAction.PlayMiniGame, PlayMiniGameCallBack);
        SetSpeedUpContext();
    }

    protected override void GatherContext()
    {
        _Context.SetAction(ContextualAction.TypeOfAction.Collect, CollectCallBack, BuildingData.Cycle.gain[0].Amount > 0);
        _Context.SetAction(ContextualAction.TypeOfAction.PlayMiniGame, PlayMiniGameCallBack);
        SetSpeedUpContext();
        // Unlike the cycle context, the gather context also makes the menu visible.
        _Context.gameObject.SetActive(true);

    }

    #endregion
}
