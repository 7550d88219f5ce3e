/*
 * Runs a rentable house building on top of ComplexBuilding, with a single timed rent cycle whose
 * population totals are kept in CityBuilderProfileManager. Init marks a newly placed building as
 * needing construction, shows or hides its scaffold and, in the architect phase, adds its
 * population to the global total at once. In the play phase, Update starts the first upgrade of a
 * level-0 building with no cycle; once built, StartCallBack starts rent, adds population and plays
 * the light animation. UpdatePlayGamePhase marks the cycle collectable once scrollTime reaches
 * scrollDuration, and ManageCycle consumes the population when the cycle ends. RestoreUsualCycle
 * rebuilds the timer and progress from the time elapsed since saving.
 */
using UnityEngine;
using static XMLStructure;

public class HousingManager : ComplexBuilding
{
    public Animator LightGUI;

    int nbSecondLastReward;
    bool flagPop;

    Sprite rent;
    /// <summary>
    /// Checked every frame, so a level-0 building with no cycle keeps retrying LaunchUpgrade until
    /// the base call sets a cycle type.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Play)
        {
            if (BuildingData.EvolutionLvl == 0 && BuildingData.Cycle.type == CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None)
            {
                LaunchUpgrade();
            }
        }
    }

    /// <summary>
    /// Returns the base result unchanged. The rent icon is loaded once here and reused by
    /// UpdatePlayGamePhase whenever the staff bubble offers rent.
    /// </summary>
    public override bool Init(Transform t, CityBuilderBuildingsSettings.Settings _b, bool reloadMap, ContextualAction context, bool isFlip = false)
    {
        bool result = base.Init(t, _b, reloadMap, context, isFlip);

        // Only a fresh placement outside the architect phase needs construction; reloaded maps and
        // architect placements count as already built.
        if (!reloadMap && _PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect)
        {
            MustBeBuilded = true;
        }

        FlipLight();

        if (!isRelic)
        {
            CreateScaffold();
            if (!MustBeBuilded)
            {
                scaffold.gameObject.SetActive(false);
            }

            // In the architect phase the house counts toward global population as soon as it is
            // placed, and the mission manager rechecks the population cap.
            if (_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect)
            {
                CityBuilderProfileManager.AddGlobalPopulation(BuildingSettings.CurrentBuildingSetting.Population);
                _PlotManager.CBManager.GetComponent<CityBuilderMissionManager>().CheckPopMax();
                _PlotManager.CBManager.RefreshPopText();
            }
        }

        rent = Resources.Load<Sprite>(string.Format("City Builder/Thumb/Icons/{0}", "rent"));

        return result;
    }

    /// <summary>
    /// Mirrors the light overlay for flipped buildings: the x scale is negated, the overlay is
    /// turned 90 degrees and its anchored position (x, y) becomes (-y, -x), so (10, 20) becomes
    /// (-20, -10).
    /// </summary>
    public override void FlipLight()
    {
        if (IsFlip)
        {
            Vector3 locScale = LightGUI.transform.localScale;
            locScale.x *= -1;
            LightGUI.transform.localScale = locScale;
            LightGUI.transform.Rotate(0f, 0f, 90f, Space.Self);
            RectTransform rTransform = LightGUI.GetComponent<RectTransform>();
            rTransform.anchoredPosition = new Vector2(-rTransform.anchoredPosition.y, -rTransform.anchoredPosition.x);
        }
        else
        {
            // A z rotation above 45 degrees means the overlay is still flipped. Applying the same
            // swap again restores it: (-20, -10) goes back to (10, 20), and the -90 degree turn
            // undoes the earlier rotation.
            if (LightGUI.transform.localRotation.eulerAngles.z > 45f)
            {
                Vector3 locScale = LightGUI.transform.localScale;
                locScale.x *= -1;
                LightGUI.transform.localScale = locScale;
                LightGUI.transform.Rotate(0f, 0f, -90f, Space.Self);
                RectTransform rTransform = LightGUI.GetComponent<RectTransform>();
                rTransform.anchoredPosition = new Vector2(-rTransform.anchoredPosition.y, -rTransform.anchoredPosition.x);
            }
        }
    }

    public override bool ClickUp(bool isArchitect = false)
    {
        return base.ClickUp(isArchitect);
    }

    /// <summary>
    /// Population is removed before the base stops the cycle, so _CycleInProgress still holds the
    /// state from before the stop when it is passed along.
    /// </summary>
    public override void StopCycle(bool checkHero = true, bool cycleEvenBeCollected = false)
    {
        CityBuilderProfileManager.LooseGlobalPopulation(BuildingSettings.CurrentBuildingSetting.Population, _CycleInProgress);
        _PlotManager.CBManager.RefreshPopText();

        base.StopCycle(checkHero, cycleEvenBeCollected);
    }

    /// <summary>
    /// Re-adds this building's global population after the base restores the cycle.
    /// </summary>
    public override void RestoreCycle()
    {
        base.RestoreCycle();
        CityBuilderProfileManager.AddGlobalPopulation(BuildingSettings.CurrentBuildingSetting.Population, true);
    }

    /// <summary>
    /// The staff bubble is shown only when the base actually started the upgrade.
    /// </summary>
    public override bool LaunchUpgrade()
    {
        bool result = base.LaunchUpgrade();
        if (result)
        {
            ShowUI(StaffGUI, 0);
        }
        return result;
    }

    /// <summary>
    /// Enabling or disabling the collider can change which UI is shown, so the staff bubble is
    /// shown again while a rent cycle runs.
    /// </summary>
    public override void EnableCollider()
    {
        base.EnableCollider();

        if (_CycleInProgress)
        {
            ShowUI(StaffGUI, 0);
        }
    }
    public override void DisableCollider()
    {
        base.DisableCollider();

        if (_CycleInProgress)
        {
            ShowUI(StaffGUI, 0);
        }
    }

    /// <summary>
    /// In god mode the cooldown and scroll duration are multiplied by MTimer. Moving the grid to
    /// UsualCycle also clears Cycle.data through SetCurrentCycleInGrid.
    /// </summary>
    public override void LaunchTimer()
    {
        nbSecondLastReward = (int)(BuildingSettings.CurrentBuildingSetting.CooldownTime * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1f));
        _CycleCanBeCollected = false;
        scrollDuration = (float)BuildingSettings.CurrentBuildingSetting.CycleDuration;
        if (CityBuilderManager.TGodMode)
        {
            scrollDuration *= CityBuilderManager.MTimer;
        }
        SetCurrentCycleInGrid(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle);
        CBTimer.LaunchTimer(BuildingSettings.CurrentBuildingSetting.CooldownTime);
    }

    protected override void RestoreBuilding(System.TimeSpan t)
    {
        base.RestoreBuilding(t);
    }

    /// <summary>
    /// The saved gain multiplier is copied first so a restored cycle keeps the multiplier it
    /// started with.
    /// </summary>
    protected override void RestoreUsualCycle(System.TimeSpan t)
    {
        _GainMultiplierOnStart = _GainMultiplier;

        // If the elapsed time is longer than the whole cooldown, the rent is finished: the cycle
        // stops, the gain is shown and the grid moves to Collect.
        if (t.TotalSeconds > BuildingSettings.CurrentBuildingSetting.CooldownTime)
        {
            _CycleInProgress = false;
            _CycleCanBeCollected = true;
            SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
            _PlotManager.CBManager.RefreshPopText();
            BuildingData.Cycle.data = BuildingData.Cycle.type.ToString();
            SetCurrentCycleInGrid(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
        }
        else
        {
            CityBuilderProfileManager.AddPopulation(BuildingSettings.CurrentBuildingSetting.Population, true);
            _PlotManager.CBManager.RefreshPopText();
            // Example: with CooldownTime 600 and 250 seconds elapsed, the timer restarts with 350
            // seconds left.
            int secondLeft = BuildingSettings.CurrentBuildingSetting.CooldownTime - (int)t.TotalSeconds;
            CBTimer.LaunchTimer(secondLeft);

            //Met à jour le temps écoulé
            scrollDuration = BuildingSettings.CurrentBuildingSetting.CycleDuration;
            int cycleNumber = 0;
            // The cycle count comes from the last '@'-separated part of Cycle.data. If that part
            // is not a number, TryParse leaves cycleNumber at 0.
            if (BuildingData.Cycle.data != null && BuildingData.Cycle.data != string.Empty)
            {
                string[] dataProps = BuildingData.Cycle.data.Split('@');
                int.TryParse(dataProps[dataProps.Length - 1], out cycleNumber);
            }
            // Example with CycleDuration 100 and 250 seconds elapsed: if cycleNumber is 0, 2.5 - 0
            // > 1, so the rent is collectable and scrollTime = 250 % 100 = 50; if cycleNumber is
            // 2, 0.5 is not > 1 and scrollTime = 250 - 200 = 50.
            if (t.TotalSeconds / scrollDuration - cycleNumber > 1)
            {
                //le recolte est dispo
                _CycleCanBeCollected = true;
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
                scrollTime = (int)(t.TotalSeconds - scrollDuration * cycleNumber) % scrollDuration;
            }
            else
            {
                scrollTime = (int)(t.TotalSeconds - scrollDuration * cycleNumber);
            }
            _CycleInProgress = true;
            // Light clips are named by building and 1-based evolution step, for example step index
            // 1 plays "<Name>_light_2".
            string clipName = string.Format("{0}_light_{1}", BuildingSettings.Name, (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1);
            LightGUI.Play(clipName);
        }
    }

    /// <summary>
    /// Nothing happens unless the debit succeeds or ignoreDebit is set. An upgrade takes priority
    /// over a running rent cycle.
    /// </summary>
    protected override void ConfirmAcceleration(bool ignoreDebit = false)
    {
        if (ignoreDebit || _PlotManager.CBManager.DebitCurrencyCB(accelerationAmount))
        {
            if (_UpgradeInProgress)
            {
                CBTimer.SkipTimer();
                _UpgradeInProgress = false;
                _EvolutionMustBeValidated = true;
                // With a hero in the building, the existing data is kept after an '@' behind the
                // cycle type, so it survives the move to the Collect state.
                string data;
                if (heroInBuilding)
                {
                    data = string.Format("{0}@{1}", BuildingData.Cycle.type, BuildingData.Cycle.data);
                }
                else
                {
                    data = BuildingData.Cycle.type.ToString();
                }
                BuildingData.Cycle.data = data;
                SetCurrentCycleInGrid(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
                ShowUI(BuildGUI, 0);

                // Resetting both scroll values clears the progress of the upgrade that was
                // skipped.
                scrollDuration = 0f;
                scrollTime = 0f;
            }
            else if (_CycleInProgress)
            {
                _CycleCanBeCollected = true;
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
            }

            CloseContext();
        }
    }

    /// <summary>
    /// Always allows the staff bubble, leaving UpdatePlayGamePhase to decide when it shows.
    /// </summary>
    protected override bool CheckStaffGUI()
    {
        return true;
    }

    /// <summary>
    /// Emergency or missing data leaves the staff bubble in whatever state it already had.
    /// </summary>
    protected override void UpdatePlayGamePhase()
    {
        base.UpdatePlayGamePhase();

        if (BuildingData == null)
        {
            return;
        }

        if (BuildingData.Emergency)
        {
            return;
        }

        if (_CycleInProgress)
        {
            _ShowStaffGUI = false;
            // This is where a running rent becomes collectable during play, once scroll progress
            // reaches the cycle duration.
            if (scrollTime >= scrollDuration)
            {
                _CycleCanBeCollected = true;
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
            }
        }
        else if (!MustBeBuilded && !_UpgradeInProgress && !_EvolutionMustBeValidated && !BuildingData.Emergency)
        {
            StaffGUIImage.sprite = rent;
            _ShowStaffGUI = true;
        }
        else
        {
            _ShowStaffGUI = false;
        }
    }

    /// <summary>
    /// While rent runs, the cooldown fill shows the timer seconds against CooldownTime. Otherwise a
    /// visible fill is cleared once by sending -1.
    /// </summary>
    protected override void UpdateFillOut()
    {
        if (_CycleInProgress)
        {
            _Context.UpdateFillOut(CBTimer.GetTimerSecond(), BuildingSettings.CurrentBuildingSetting.CooldownTime);
        }
        else if (_Context.cooldownImg.transform.parent.gameObject.activeSelf)
        {
            _Context.UpdateFillOut(-1, 0);
        }
    }
    #region context
    /// <summary>
    /// A relic gets an empty action and then a Rent action with the "_house" suffix, without the
    /// upgrade entry. Other houses tint the cost red when the player cannot pay it.
    /// </summary>
    protected override void UsualContext()
    {
        if (isRelic)
        {
            _Context.SetAction(ContextualAction.TypeOfAction.None, null);
            _Context.SetAction(ContextualAction.TypeOfAction.Rent, StartCallBack, true, "_house", new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, BuildingSettings.CurrentBuildingSetting.CycleCost), null);
        }
        else
        {
            Color currencyCubeColor = CityBuilderProfileManager.CanBuy(BuildingSettings.CurrentBuildingSetting.CycleCost, true) ? Color.white : Color.red;
            _Context.SetAction(ContextualAction.TypeOfAction.Rent, StartCallBack, true, string.Empty, new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, BuildingSettings.CurrentBuildingSetting.CycleCost, currencyCubeColor), null);

            Currencies.LocalCurrency curr;
            // The upgrade price is the next evolution step's currency. Example with three
            // evolution settings: step 1 < 2 gives the price of index 2, while step 2 gives null,
            // meaning no further upgrade.
            if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
            {
                curr = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
            }
            else
            {
                curr = null;
            }
            SetUpgradeContext(curr);
        }

        SetSpeedUpContext();
    }

    /// <summary>
    /// Scroll progress is reset before the base collects so the next rent starts from zero.
    /// </summary>
    protected override void CollectCallBack(int id)
    {
        scrollTime = 0f;
        base.CollectCallBack(id);
    }

    /// <summary>
    /// While rent runs, the RentCycle action is shown disabled, next to the upgrade and speed-up
    /// entries.
    /// </summary>
    protected override void CycleContext()
    {
        _Context.SetAction(ContextualAction.TypeOfAction.RentCycle, null, false);

        Currencies.LocalCurrency curr;
        if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
        {
            curr = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
        }
        else
        {
            curr = null;
        }
        SetUpgradeContext(curr);

        SetSpeedUpContext();
    }

    /// <summary>
    /// After the base validates the evolution, the population of the current building setting is
    /// added to the global total and the cap is rechecked.
    /// </summary>
    protected override void ValidUpgradeCallBack(int id)
    {
        base.ValidUpgradeCallBack(id);
        CityBuilderProfileManager.AddGlobalPopulation(BuildingSettings.CurrentBuildingSetting.Population);
        _PlotManager.CBManager.GetComponent<CityBuilderMissionManager>().CheckPopMax();
        _PlotManager.CBManager.RefreshPopText();
    }
    #endregion context

    /// <summary>
    /// Runs after the base advances the cycle. Once rent has ended, the population is consumed, the
    /// light goes back to idle and the end sound plays.
    /// </summary>
    protected override void ManageCycle()
    {
        base.ManageCycle();
        if (!_CycleInProgress)
        {
            // Increments the peon manager's destroyPeon counter.
            _PlotManager.GetComponent<CityBuilderPeonManager>().destroyPeon++;
            CityBuilderProfileManager.UsePopulation(BuildingSettings.CurrentBuildingSetting.Population);
            _PlotManager.CBManager.RefreshPopText();

            string clipName = string.Format("{0}_light_idle", BuildingSettings.Name);
            LightGUI.Play(clipName);

            // The end sound is started only if the source is silent or is playing a different
            // clip, so several houses ending together do not restart it.
            if (!CityBuilderManager.AudioSFX.ASource.isPlaying || !CityBuilderManager.AudioSFX.ASource.clip.name.Contains("end_cycle_house"))
            {
                CityBuilderManager.AudioSFX.Play("end_cycle_house");
            }
        }
    }

    protected override void UpgradeCallBack(int id)
    {
        base.UpgradeCallBack(id);
    }

    /// <summary>
    /// Everything after the base call depends on the base having started the cycle. Otherwise the
    /// click changes nothing here.
    /// </summary>
    protected override void StartCallBack(int id)
    {
        base.StartCallBack(id);
        if (_CycleInProgress)
        {
            string clipName = string.Format("{0}_light_{1}", BuildingSettings.Name, (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1);
            LightGUI.Play(clipName);

            CityBuilderManager.AudioInput.Play("start_house");

            ShowUI(StaffGUI, 0);

            CityBuilderProfileManager.AddPopulation(BuildingSettings.CurrentBuildingSetting.Population);

            _PlotManager.CBManager.RefreshPopText();
            // The mission manager gets the same population count for houses that are filled.
            // flagPop is set here and is not read in this class.
            _PlotManager.CBManager.GetComponent<CityBuilderMissionManager>().FillPopInHouse(BuildingSettings.CurrentBuildingSetting.Population);
            flagPop = true;
            _PlotManager.CBManager.SetXp.RefreshUI();
            _PlotManager.CBPManager.CreateTmpPeon(BuildingData.Position);
        }
    }

    /// <summary>
    /// Starting a UsualCycle clears Cycle.data, so a later restore reads no cycle count and starts
    /// from cycleNumber 0.
    /// </summary>
    protected override void SetCurrentCycleInGrid(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType t = CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None, System.TimeSpan offset = default(System.TimeSpan))
    {
        if (t == CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle)
        {
            _BuildingData.Cycle.data = null;
        }
        base.SetCurrentCycleInGrid(t, offset);
    }

    protected override void ToBuildContext()
    {
        base.ToBuildContext();
    }

    /// <summary>
    /// If construction or upgrade starts while rent is running, the light goes back to idle.
    /// </summary>
    protected override void ToBuildCallBack(int id)
    {
        if (LaunchUpgrade())
        {
            if (_CycleInProgress)
            {
                string clipName = string.Format("{0}_light_idle", BuildingSettings.Name);
                LightGUI.Play(clipName);
            }
        }
    }

    /// <summary>
    /// Repairing reuses the upgrade flow. Its result is ignored.
    /// </summary>
    protected override void RepairCallBack(int obj)
    {
        LaunchUpgrade();
    }
}
