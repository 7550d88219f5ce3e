/*
 * Runs a gambling building whose cycle hands out one play at a time and whose context action opens
 * the gamble screen. When the player holds no free ticket, UpdatePlayGamePhase grants one at once
 * if the cycle is idle or the player has never played. Otherwise a timed cycle runs, and
 * StartCallBack and RestoreUsualCycle act only in that no-ticket, already-played state. A cycle of
 * CycleDuration seconds is split into CycleGain[0].Amount steps of scrollDuration seconds;
 * UpdateTime advances them and UpdatePlayGamePhase marks the cycle collectable. amountCollected
 * counts steps already taken and is kept as text in BuildingData.Cycle.data, so a reload can
 * subtract it.
 */
using static XMLStructure.CityBuilderBuildingInGrid.PlotBuilding;
using static XMLStructure.Currencies;
using System.Collections.Generic;
using static XMLStructure;
using static XMLStructure.CityBuilderBuildingsSettings;
using static XMLStructure.DisasterFX;

public class GambleManager : ComplexBuilding {

    /// <summary>
    /// Seconds after the cycle start at which the latest step was earned; LaunchTimer sets it to
    /// the whole cycle and RestoreUsualCycle to the number of earned steps times the step length.
    /// </summary>
    int nbSecondLastReward;
    int amountToCollect;
    /// <summary>
    /// Steps of the current cycle already taken, restored from Cycle.data or from the second field
    /// of collect data; it is subtracted from the earned steps to give what is still pending.
    /// </summary>
    int amountCollected;
    /// <summary>
    /// Makes UpdateTime play the end-of-cycle sound and show the gain only once per collectable
    /// period.
    /// </summary>
    bool gainShown;
	
	public GambleManager(){
		
	}
	
	public override bool ClickUp(bool isArchitect = false){
    CityBuilderManager.AudioSFX.Play("select_building");
        return base.ClickUp(isArchitect);
    }
	
	/// <summary>
	/// Besides the base setup, makes sure the profile holds a FreeTicket entry, added with amount 0
	/// if absent, so later lookups by that id find one.
	/// </summary>
	public override bool Init(UnityEngine.Transform t, Settings _b, bool reloadMap, ContextualAction context, bool isFlip = false){
    bool bInit = base.Init(t, _b, reloadMap, context, isFlip);

    // A building placed fresh outside the Architect phase must go through construction; a reloaded
    // one keeps its saved state.
    if(!reloadMap && _PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect)
    {
      MustBeBuilded = true;
    }

    LocalCurrency localCurrency = new LocalCurrency(XMLStructure.Currencies.TypeOfCurrency.FreeTicket, 0);
    if (ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == TypeOfCurrency.FreeTicket) == null)
        {
            ProfileManager.currentCurrencies.listOfCurrency.Add(localCurrency);
        }

    if (!isRelic)
    {
      CreateScaffold();

      if (!MustBeBuilded)
      {
        scaffold.gameObject.SetActive(false);   
      }

      // In the Architect phase cBA shows level 0 while the building is still unbuilt and
      // CurrentStep + 1 otherwise, so step 2 shows 3. The context is closed because no play
      // happens in this phase.
      if(_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect)
      {
        amountCollected = 0;
        if(reloadMap) StartCallBack(0);
        if (MustBeBuilded)
          cBA.Lvl = 0;
        else
          cBA.Lvl = (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1;
        CloseContext();
      }
    }

    return bInit;
  }

  /// <summary>
  /// Starts the cycle and then closes the context, so no menu stays open.
  /// </summary>
  public void SilentStartCallBack(int id)
  {
      StartCallBack(id);
      CloseContext();
  }
	
	public override void LaunchTimer()
  {
    // In god mode the duration is multiplied by MTimer; otherwise the factor is 1.
    nbSecondLastReward = (int)(BuildingSettings.CurrentBuildingSetting.CycleDuration * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1));
    _CycleCanBeCollected = false;

    amountCollected = 0;
    BuildingData.Cycle.gain[0].Amount = 0;
    BuildingData.Cycle.data = amountCollected.ToString();

    // Length of one step: CycleDuration 600 with CycleGain[0].Amount 3 gives 200 seconds, scaled
    // by MTimer in god mode, while CBTimer below still runs the unscaled CycleDuration.
    scrollDuration = (float)BuildingSettings.CurrentBuildingSetting.CycleDuration / (float)BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount;
    if (CityBuilderManager.TGodMode)
    {
      scrollDuration *= CityBuilderManager.MTimer;
    }

    SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle,default(System.TimeSpan));
    CBTimer.LaunchTimer(BuildingSettings.CurrentBuildingSetting.CycleDuration);
  }
  
  /// <summary>
  /// For each busy hero whose task is on the road, re-runs the update that matches the task name
  /// ("construct", "activity" or any other), then clears the on-road flag.
  /// </summary>
  void UpdateTaskDeco()
  {
    foreach (CityBuilderHero h in _PlotManager.CBManager.BuilderHerosManager.Heros)
    {
      if (h.currentTask != null && h.myHeroSave.busy)
      {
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
  }

  /// <summary>
  /// Replaces all scheduled push notifications with one per busy hero, due when that hero's task
  /// ends. It then re-runs on-road task updates in the same way as UpdateTaskDeco.
  /// </summary>
  void CheckHeroTask()
  {
    UTNotifications.Manager.Instance.CancelAllNotifications();
    int cpt = 0;
    foreach (CityBuilderHero h in this.PlotManager.CBManager.BuilderHerosManager.Heros)
    {
      

      // The counter grows for every hero, busy or not, so each notification id is the hero's
      // 1-based position in the list.
      cpt++;
      if (h.currentTask != null && h.myHeroSave.busy)
      {
        

        if(h.currentTask.name == "construct")
        {
                        int remainningTime = h.CurrentBuilding.CBTimer.GetTimerSecond();
                        // A stopped timer reads 0, so the wait falls back to the TimeToUp of the
                        // building's current evolution level, when that level lies inside the
                        // evolution list.
                        if (remainningTime == 0 && h.CurrentBuilding.BuildingData.EvolutionLvl < h.CurrentBuilding.BuildingSettings.BuildingsEvolutionSettings.Count)
                        {
                            remainningTime = h.CurrentBuilding.BuildingSettings.BuildingsEvolutionSettings[(int)h.CurrentBuilding.BuildingData.EvolutionLvl].TimeToUp;
                        }
          UTNotifications.Manager.Instance.ScheduleNotification(remainningTime, "Camping Paradis", Localization.Instance.GetLabel(h.Name) + Localization.Instance.GetLabel("push_hero_construct_over"), cpt);
        }
        else if(h.currentTask.name == "activity")
        {
                        int remainningTime = h.CurrentBuilding.CBTimer.GetTimerSecond();
                        // Same fallback for activities, using the full cycle duration.
                        if(remainningTime == 0)
                            remainningTime = h.CurrentBuilding.BuildingSettings.CurrentBuildingSetting.CycleDuration;
          UTNotifications.Manager.Instance.ScheduleNotification(remainningTime, "Camping Paradis", Localization.Instance.GetLabel(h.Name) + Localization.Instance.GetLabel("push_hero_activity_over"), cpt);
        }
        else
        {
                        int remainningTime = h.timer.GetTimerSecond();
                        // Other tasks use the hero's own timer and fall back to the task's
                        // TimeActionSecond.
                        if(remainningTime == 0)
                            remainningTime = h.currentTask.TimeActionSecond;
          UTNotifications.Manager.Instance.ScheduleNotification(remainningTime, "Camping Paradis", Localization.Instance.GetLabel(h.Name) + Localization.Instance.GetLabel("push_hero_task_over"), cpt);
        }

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
  }
  
  protected override void UpdatePlayGamePhase()
  {
    base.UpdatePlayGamePhase();

    // With no ticket left, a fresh grant happens when the cycle is idle (type None) or the player
    // has never played, except during the tutorial. The building becomes collectable, shows a gain
    // of "1", and the ticket balance is set to 1.
    if (ProfileManager.GetCurrencyAmount(TypeOfCurrency.FreeTicket) == 0)
    {
      if (BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None || !CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed)
      {
        if (!HerosManager.CBM.TutoManager.startTuto)
        {
          _CycleInProgress = false;
          _CycleCanBeCollected = true;
          SetGain("1",ProfileManager.GetCoinSprite(TypeOfCurrency.FreeTicket));
          ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == TypeOfCurrency.FreeTicket).Amount = 1;
        }
      }
    }
    
    // With auto-collect the gauge follows scrollTime, and the cycle becomes collectable once a
    // full step has elapsed.
    if (_CycleInProgress && BuildingSettings.AutoCollect)
    {
      UpdateScroll("gamble_context_gauge", scrollTime, scrollDuration, false);

      if (scrollTime >= scrollDuration)
      {    
        _CycleCanBeCollected = true;
      }
    }
    else if(BuildingSettings.CurrentBuildingSetting.CurrentStep == 0)
    {
      cBA.Stop();
    }
  }

  protected override void UpdateTime(float deltaTime = -1)
  {
    // -1 is a sentinel meaning "use this frame's delta"; callers may pass another elapsed time
    // instead.
    if (deltaTime == -1)
    {
      deltaTime = UnityEngine.Time.deltaTime;
    }

    // Nothing advances until LaunchTimer or RestoreUsualCycle has set a step length.
    if (scrollDuration == 0)
      return;

    if (_OnAccelerationChoice)
    {
      if (scrollCancelTime <= scrollCancelDuration)
        scrollCancelTime += deltaTime;
    }

    if(_CycleInProgress || _UpgradeInProgress || _CoolDownInProgress)
    {
      // Stops adding once the step length is reached, though the last frame can push scrollTime
      // slightly past it.
      if (scrollTime < scrollDuration)
      {
        scrollTime += deltaTime;
      }
    }

    // Runs once on entering the collectable state: it resets the gauge, sets the pending gain to a
    // single play and plays the end-of-cycle sound. Leaving that state re-arms it.
    if(_CycleCanBeCollected && !gainShown)
    {
      gainShown = true;
      scrollTime = 0;

          int amount = 1;

      BuildingData.Cycle.gain[0].Amount = amount;
      CityBuilderManager.AudioSFX.Play("end_cycle_building");

      SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
    }
    else if (!_CycleCanBeCollected)
    {
      gainShown = false;
    }

  }

  protected override void UpdateFillOut()
  {
    if (_CycleInProgress)
    {
      // Shows the timer's remaining seconds against the cycle length. Outside a cycle, a -1, 0
      // update is sent only while the cooldown image's parent is visible.
      _Context.UpdateFillOut(CBTimer.GetTimerSecond(), BuildingSettings.CurrentBuildingSetting.CycleDuration);
    }
    else if (_Context.cooldownImg.transform.parent.gameObject.activeSelf)
    {
      _Context.UpdateFillOut(-1, 0);
    }
  }

  /// <summary>
  /// After the base collect, refreshes the energy label, stops the cycle and starts the next one
  /// unless a disaster is active. StartCallBack still starts only when no ticket is held and the
  /// player has already played.
  /// </summary>
  protected override void CollectCallBack(int id)
  {
    base.CollectCallBack(id);

    _PlotManager.CBManager.SetEnergy.RefreshLabel();

    StopCycle(false,false);

    if (BuildingData.CurrentDisaster == TypeOfDisaster.None)
    {
      StartCallBack(id);
    }

    amountCollected = 0;
    ManageContext();
  }

  protected override void ConfirmAcceleration(bool ignoreDebit = false)
  {
    if (_CycleInProgress)
    {
      // Acceleration finishes the cycle, so the pending gain becomes every step not yet taken: 3
      // steps with 1 collected gives 2. The value is also saved as text in Cycle.data.
      BuildingData.Cycle.gain[0].Amount = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount - amountCollected;
      BuildingData.Cycle.data = BuildingData.Cycle.gain[0].Amount.ToString();

      SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
    }

    base.ConfirmAcceleration(ignoreDebit);
  }

  protected override void StartCallBack(int id)
  {
    // Acts only when no ticket is held and the player has already played; otherwise the call does
    // nothing. When online, the building data is sent to the server before the base start.
    if (ProfileManager.GetCurrencyAmount(TypeOfCurrency.FreeTicket) == 0 && CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed)
    {
      if (!ProfileManager.offline)
      {
        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(this.BuildingData));
      }

      base.StartCallBack(id);
    }
  }

  protected override void CycleGain()
  {
    // Existing gains are kept. Otherwise a single zero entry for the configured currency is
    // created, Cycle.data is reset to "0" and, when online, the data is sent to the server.
    if (BuildingData.Cycle.gain != null && BuildingData.Cycle.gain.Count > 0)
    {
      return;
    }

    BuildingData.Cycle.gain = new List<LocalCurrency>();
    LocalCurrency lc = new LocalCurrency();
    lc.Id = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Id;
    lc.Amount = 0;
    BuildingData.Cycle.gain.Add(lc);
    BuildingData.Cycle.data = "0";

    if (!ProfileManager.offline)
    {
      NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(this.BuildingData));
    }
  }

  protected override void RestoreUsualCycle(System.TimeSpan t)
  {
    // Rebuilds the cycle state from the elapsed span t, only in the no-ticket, already-played
    // state. Cycle.data that fails to parse counts as 0 collected.
    if (ProfileManager.GetCurrencyAmount(TypeOfCurrency.FreeTicket) == 0 && CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed)
    {
      if (!int.TryParse(BuildingData.Cycle.data, out amountCollected))
      {
        amountCollected = 0;
      }

      _GainMultiplierOnStart = _GainMultiplier;

      // Past the full duration the cycle is over: every step not yet collected is pending, and the
      // building switches to a Collect cycle.
      if (t.TotalSeconds > BuildingSettings.CurrentBuildingSetting.CycleDuration)
      {
        _CycleInProgress = false;
        _CycleCanBeCollected = true;
        BuildingData.Cycle.gain[0].Amount = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount - amountCollected;
        BuildingData.Cycle.data = BuildingData.Cycle.type.ToString();
        SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect,default(System.TimeSpan));
        SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
      }
      else
      {
        // Mid-cycle example with CycleDuration 600, 3 steps and t = 450 s: the timer gets 150 s
        // and each step lasts 200 s, so 2 steps are earned. With 1 already collected, 1 is
        // pending, the gauge resumes at 450 % 200 = 50 s, and nbSecondLastReward becomes 400.
        int cycleTime = BuildingSettings.CurrentBuildingSetting.CycleDuration - (int)t.TotalSeconds;
        CBTimer.LaunchTimer(cycleTime);
        _CycleInProgress = true;

        float timeByStep = (float)BuildingSettings.CurrentBuildingSetting.CycleDuration / (float)BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount;
        if (CityBuilderManager.TGodMode)
        {
          timeByStep *= CityBuilderManager.MTimer;
        }
        BuildingData.Cycle.gain[0].Amount = (int)(t.TotalSeconds / timeByStep) - amountCollected;
        scrollDuration = timeByStep;
        scrollTime = (int)t.TotalSeconds % timeByStep;

        nbSecondLastReward = (BuildingData.Cycle.gain[0].Amount + amountCollected) * (int)timeByStep; 
       
        // The gain is shown only when at least one step is pending.
        _CycleCanBeCollected = BuildingData.Cycle.gain[0].Amount > 0;
        if(_CycleCanBeCollected)
          SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
      }
    }
  }

  protected override void RestoreCollect(string[] dataSplit)
  {
    // Restores collect state only when no ticket is held. A pending evolution keeps a hero in the
    // building. Otherwise a collectable state takes amountCollected from the second data field,
    // using 0 when the field is missing or fails to parse; a parse failure is logged.
    if (ProfileManager.GetCurrencyAmount(TypeOfCurrency.FreeTicket) == 0)
    {
      base.RestoreCollect(dataSplit);

      if (_EvolutionMustBeValidated)
      {
        heroInBuilding = true;
      }
      else if (_CycleCanBeCollected)
      {
        if (dataSplit.Length < 2)
        {
          amountCollected = 0;
        }
        else if (!int.TryParse(dataSplit[1], out amountCollected))
        {
          UnityEngine.Debug.LogError("Error Parse Int Gamble > " + dataSplit[1]);
          amountCollected = 0;
        }
      }
    }
  }

  /// <summary>
  /// After an upgrade, clears amountToCollect and starts a new cycle through the gated
  /// StartCallBack.
  /// </summary>
  protected override void ValidUpgradeCallBack(int id)
  {
    base.ValidUpgradeCallBack(id);
    amountToCollect = 0;
    StartCallBack(id);
  }
	
  /// <summary>
  /// The cycle, usual and gather states all offer the same PlayGambling action, which opens the
  /// gamble screen.
  /// </summary>
  protected override void CycleContext()
  {
    _Context.SetAction(ContextualAction.TypeOfAction.PlayGambling, OpenGambleCallBack);
    _Context.gameObject.SetActive(true);
  }

  protected override void UsualContext()
  {
    _Context.SetAction(ContextualAction.TypeOfAction.PlayGambling, OpenGambleCallBack);    
    // The context stays hidden during the tutorial.
    if (MissionManager.missionInterface.cm.TutoManager.startTuto)
    {
      _Context.gameObject.SetActive(false);
    }
    else
    {
      _Context.gameObject.SetActive(true);
    }
  }

  protected override void GatherContext()
  {
    _Context.SetAction(ContextualAction.TypeOfAction.PlayGambling, OpenGambleCallBack);
    _Context.gameObject.SetActive(true);
  }
}
