/*
 * Runs a leisure building whose activity needs free population and a chosen hero, then goes
 * through a cooldown before it can start again. StartCallBack checks population and switches the
 * context to hero selection, which HeroContext fills. StartTaskCallBack then reserves population,
 * sends the hero off for a duration scaled by its LeisureTime effect and lets the base start the
 * cycle. LaunchTimer computes the gains once, through CycleGain, and stores the hero ID in
 * Cycle.data. When the cycle ends, ManageCycle starts the cooldown. Collecting frees the
 * population, and CreditGain clears the gains so the next cycle computes them again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;

public class LeisureManager : ComplexBuilding
{
    public GameObject CoolDownGUI;

    int nbSecondLastReward;
    bool flagPop;

    /// <summary>
    /// Name of the hero sent by StartTaskCallBack, which LaunchTimer stores as the cycle data.
    /// </summary>
    string heroID;
    bool canCollect;
    List<Currencies.LocalCurrency> lLC = new List<Currencies.LocalCurrency>();

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    /// <summary>
    /// In the architect phase the level field of cBA is set to 0 for an unbuilt building, or else
    /// to the 1-based evolution step. Example: step index 2 gives level 3.
    /// </summary>
    public override bool Init(Transform t, CityBuilderBuildingsSettings.Settings _b, bool reloadMap, ContextualAction context, bool isFlip = false)
    {
        bool result = base.Init(t, _b, reloadMap, context, isFlip);

        if (!reloadMap && _PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect)
        {
            MustBeBuilded = true;
        }

        if (!isRelic)
        {
            CreateScaffold();
            if (!MustBeBuilded)
            {
                scaffold.gameObject.SetActive(false);
            }

            if (_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect)
            {
                if (MustBeBuilded)
                {
                    cBA.Lvl = 0;
                }
                else
                {
                    cBA.Lvl = (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1;
                }


            }
        }

        return result;
    }

    /// <summary>
    /// Plays the selection sound and clears the hero-selection flag before the base handles the
    /// click.
    /// </summary>
    public override bool ClickUp(bool isArchitect = false)
    {
        CityBuilderManager.AudioSFX.Play("select_building");

        _CycleNeedHero = false;
        return base.ClickUp(isArchitect);
    }

    /// <summary>
    /// Population is held while the activity runs, during cooldown and until collection, so it is
    /// freed only in those states.
    /// </summary>
    public override void StopCycle(bool checkHero = true, bool cycleEvenBeCollected = false)
    {
        if (_CycleInProgress || _CoolDownInProgress || _CycleCanBeCollected)
        {
            CityBuilderProfileManager.FreePopulation(BuildingSettings.CurrentBuildingSetting.Population);
            _PlotManager.CBManager.RefreshPopText();
        }
        base.StopCycle(checkHero, cycleEvenBeCollected);
    }

    /// <summary>
    /// _CycleInProgress is set first, and gains are fixed before the base timer starts. The hero ID
    /// then replaces any earlier cycle data.
    /// </summary>
    public override void LaunchTimer()
    {
        _CycleInProgress = true;
        CycleGain();
        base.LaunchTimer();
        cBA.Play();
        BuildingData.Cycle.data = heroID;
        SetCurrentCycleInGrid(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle);
    }

    /// <summary>
    /// Gains are computed once per cycle: an existing non-empty list is kept, and only CreditGain
    /// clears it.
    /// </summary>
    protected override void CycleGain()
    {
        if (BuildingData.Cycle.gain != null && BuildingData.Cycle.gain.Count > 0)
        {
            return;
        }

        BuildingData.Cycle.gain = new List<Currencies.LocalCurrency>();
        foreach (Currencies.LocalCurrency c in BuildingSettings.CurrentBuildingSetting.CycleGain)
        {
            Currencies.LocalCurrency lc = new Currencies.LocalCurrency();
            lc.Id = c.Id;
            int amount = c.Amount;
            if (c.Id == Currencies.TypeOfCurrency.Soft)
            {
                amount = c.Amount;
            }

            float effect = 1f;
            if (CurrentHero != null)
            {
                effect = CurrentHero.GetHeroEffectValueFromType(HeroEffects.EffectType.LeisureGain);
            }
            // Example: a base amount of 100 with a start multiplier of 1.5 and a hero LeisureGain
            // effect of 1.2 gives 180. The cast truncates any fraction.
            lc.Amount = (int)(amount * _GainMultiplierOnStart*effect);

            BuildingData.Cycle.gain.Add(lc);
        }

        // The updated building data, including the new gains, is sent to the server unless the
        // profile is offline.
        if (!ProfileManager.offline)
        {
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON<CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(BuildingData));
        }
    }

    /// <summary>
    /// If acceleration made the activity collectable, the cooldown starts at once instead of
    /// waiting for ManageCycle.
    /// </summary>
    protected override void ConfirmAcceleration(bool ignoreDebit = false)
    {
        base.ConfirmAcceleration(ignoreDebit);
        if (_CycleCanBeCollected)
        {
            LaunchCoolDown();
        }
    }

    /// <summary>
    /// The base shows the first gain. A second gain, when there is one, gets its own bubble with
    /// its amount and coin sprite.
    /// </summary>
    protected override void SetGain(string text, Sprite icon)
    {
        base.SetGain(text, icon);
        if (BuildingData.Cycle.gain != null)
        {
            if (BuildingData.Cycle.gain.Count > 1)
            {
                GainGUICurrency2Text.transform.parent.gameObject.SetActive(true);
                GainGUICurrency2Text.text = BuildingData.Cycle.gain[1].Amount.ToString();
                GainGUICurrency2Image.sprite = ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[1].Id);
            }
        }
    }

    /// <summary>
    /// When nothing is collectable, the gain bubble is hidden only once the second currency image
    /// is fully transparent.
    /// </summary>
    protected override void UpdateGainGUIStatus()
    {
        if (_CycleCanBeCollected)
        {
            ShowUI(GainGUI, 1);
        }
        else
        {
            if (GainGUICurrency2Image.color.a == 0f)
            {
                ShowUI(GainGUI, 0);
            }
        }
    }

    /// <summary>
    /// A saved cycle implies a hero was in the building. If none is assigned, the hero at this
    /// building's position is looked up before the base restore.
    /// </summary>
    protected override void RestoreUsualCycle(System.TimeSpan t)
    {
        heroInBuilding = true;
        if (CurrentHero == null)
        {
            CurrentHero = HerosManager.FindHeroAtPosition(BuildingData.Position);
        }

        base.RestoreUsualCycle(t);

        CityBuilderProfileManager.UsePopulation(BuildingSettings.CurrentBuildingSetting.Population);
        _PlotManager.CBManager.RefreshPopText();

        // For a finished activity, the activity's own duration is subtracted from the elapsed time
        // to get the time spent in cooldown.
        if (!_CycleInProgress) //cooldown
        {
            t = t.Subtract(new System.TimeSpan(0, 0, BuildingSettings.CurrentBuildingSetting.CycleDuration));
            System.TimeSpan remain = new System.TimeSpan(0, 0, (int)(BuildingSettings.CurrentBuildingSetting.CooldownTime - t.TotalSeconds));
            // Example: CycleDuration 300, CooldownTime 600 and 500 seconds elapsed give 200
            // seconds of cooldown with 400 left. With 1000 seconds elapsed, 100 seconds are over
            // and no cooldown is restored.
            if (remain.TotalSeconds > 0)
            {
                _CoolDownInProgress = true;
                scrollDuration = BuildingSettings.CurrentBuildingSetting.CooldownTime * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1f);
                scrollTime = (float)t.TotalSeconds;
                CBTimer.LaunchTimer((int)(remain.TotalSeconds*(CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1f)));

                SetCurrentCycleInGrid(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown, t);
            }
        }
    }

    /// <summary>
    /// A collectable activity still holds its population after a restore. A pending evolution
    /// instead marks the hero as still inside.
    /// </summary>
    protected override void RestoreCollect(string[] dataSplit)
    {
        base.RestoreCollect(dataSplit);
        if (_EvolutionMustBeValidated)
        {
            heroInBuilding = true;
        }
        else if (_CycleCanBeCollected)
        {
            CityBuilderProfileManager.UsePopulation(BuildingSettings.CurrentBuildingSetting.Population);
            _PlotManager.CBManager.RefreshPopText();
        }
    }

    /// <summary>
    /// The cooldown overlay is toggled only when its state differs. An idle, built building offers
    /// a start through the staff bubble with the population icon.
    /// </summary>
    protected override void UpdatePlayGamePhase()
    {
        base.UpdatePlayGamePhase();

        if (_CoolDownInProgress)
        {
            if (!CoolDownGUI.activeSelf)
            {
                CoolDownGUI.SetActive(true);
            }
        }
        else
        {
            if (CoolDownGUI.activeSelf)
            {
                CoolDownGUI.SetActive(false);
            }
        }

        if (!_CycleInProgress && !_CoolDownInProgress && !MustBeBuilded && !_UpgradeInProgress && !_EvolutionMustBeValidated && !BuildingData.Emergency)
        {
            StaffGUIImage.sprite = _PlotManager.CBManager.ClassicShop.Pop;
            _ShowStaffGUI = true;
        }
    }

    /// <summary>
    /// When the base reports that the activity has ended, the cooldown follows directly.
    /// </summary>
    protected override void ManageCycle()
    {
        base.ManageCycle();
        if (!_CycleInProgress)
        {
            LaunchCoolDown();
        }
    }

    /// <summary>
    /// Example: CooldownTime 600 with a LeisureTime effect of 0.5 gives a 300-second cooldown. The
    /// 300 seconds removed are passed as the grid offset. In god mode only scrollDuration is
    /// multiplied by MTimer.
    /// </summary>
    protected void LaunchCoolDown()
    {
        float effect = CurrentHero == null ? 1f : CurrentHero.GetHeroEffectValueFromType(HeroEffects.EffectType.LeisureTime);
        int secondCoolDown =(int)(BuildingSettings.CurrentBuildingSetting.CooldownTime * effect); ;
        scrollDuration = secondCoolDown * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1f);
        _CoolDownInProgress = true;
        CBTimer.LaunchTimer(secondCoolDown);
        if (effect != 1f)
        {
            SetCurrentCycleInGrid(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown, System.TimeSpan.FromSeconds(BuildingSettings.CurrentBuildingSetting.CooldownTime- secondCoolDown));
        }
        else
        {
            SetCurrentCycleInGrid(CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown);
        }
    }

    #region context

    /// <summary>
    /// The main action collects. The upgrade and speed-up entries are added, and the context object
    /// is activated.
    /// </summary>
    protected override void GatherContext()
    {
        _Context.SetAction(ContextualAction.TypeOfAction.None, CollectCallBack);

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

        _Context.gameObject.SetActive(true);
    }

    /// <summary>
    /// Starting is enabled and its cost shown in white only if free population covers this
    /// building's need. Otherwise it is disabled and shown in red.
    /// </summary>
    protected override void UsualContext()
    {
        bool canStartActivity = CityBuilderProfileManager.PlayerSave.player.freePopulation >= BuildingSettings.CurrentBuildingSetting.Population;
        if (isRelic)
        {
            _Context.SetAction(ContextualAction.TypeOfAction.None, null);
            _Context.SetAction(ContextualAction.TypeOfAction.Start, StartCallBack, canStartActivity, "_building", new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Pop, BuildingSettings.CurrentBuildingSetting.Population, canStartActivity?Color.white:Color.red), null);
        }
        else
        {
            _Context.SetAction(ContextualAction.TypeOfAction.Start, StartCallBack, canStartActivity, "_building", new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Pop, BuildingSettings.CurrentBuildingSetting.Population, canStartActivity ? Color.white : Color.red), null);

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
        }

        SetSpeedUpContext();
    }

    /// <summary>
    /// While the activity runs, the main action is empty and disabled. The upgrade price comes from
    /// the next evolution step, or is null at the last step.
    /// </summary>
    protected override void CycleContext()
    {
        _Context.SetAction(ContextualAction.TypeOfAction.None, null, false);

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
    /// An already filled list is left as it is, so the hero entries are built only once per
    /// opening.
    /// </summary>
    protected override void HeroContext()
    {
        if (_Context.ListOfContext.Count > 0)
        {
            return;
        }

        CityBuilderHero cbh = null;
        HeroEffects he = null;
        // The loop runs GetHeroesCount() + 1 times. For each hero model it picks a LeisureTime
        // effect to show, falling back to LeisureGain.
        for (int i = 0; i < CityBuilderProfileManager.GetHeroesCount() + 1; i++)
        {
            string ID = CityBuilderProfileManager.HerosModel.listHero[i].name;
            cbh = HerosManager.Heros.Find(x => x.Name == ID);
            if (cbh != null)
            {
                he = cbh.GetHeroEffectFromType(HeroEffects.EffectType.LeisureTime);
                if (he == null)
                {
                    he = cbh.GetHeroEffectFromType(HeroEffects.EffectType.LeisureGain);
                }
            }

            // Index 0 needs no inventory item. Any other hero needs an inventory item with its
            // name. In both cases the saved hero must be neither busy nor collecting, or the entry
            // is added disabled and without an effect.
            if (i == 0 || CityBuilderProfileManager.CurrentInventory.InventoryItem.Find(x => x.Name == ID) != null)
            {
                if (CityBuilderProfileManager.PlayerSave.player.heros.Find(y => y.name == ID && !y.busy && !y.Collect) != null)
                {
                    _Context.SetAction(ContextualAction.TypeOfAction.Hero, StartTaskCallBack, true, string.Format("_{0}", i+1), null, he);
                    continue;
                }
            }
            _Context.SetAction(ContextualAction.TypeOfAction.Hero, StartTaskCallBack, false, string.Format("_{0}", i + 1),null, null);
        }
        _Context.RefreshActivation();
    }

    /// <summary>
    /// Nothing happens without enough free population. Otherwise the building waits for a hero, and
    /// the open context is rebuilt to show the choice.
    /// </summary>
    protected override void StartCallBack(int id)
    {
        if (CityBuilderProfileManager.PlayerSave.player.freePopulation >= BuildingSettings.CurrentBuildingSetting.Population)
        {
            _CycleNeedHero = true;
            if (_OnContext)
            {
                ManageContext();
            }
        }
    }

    protected override void CollectCallBack(int id)
    {
        // When the cycle data has an '@'-separated second part, that part is passed to CheckHero
        // with false.
        if (BuildingData.Cycle.data != null)
        {
            Debug.Log("collect cycle data not null > atm:" + BuildingData.Cycle.data);
            string[] data = BuildingData.Cycle.data.Split('@');
            if (data.Length > 1)
            {
                CheckHero(data[1], false);
            }
        }

        GainGUICurrency2Text.transform.parent.GetComponent<Animator>().Play("collect_bubble");
        base.CollectCallBack(id);
        // Population is freed only after the base collect, and the context is then refreshed or
        // opened.
        CityBuilderProfileManager.FreePopulation(BuildingSettings.CurrentBuildingSetting.Population);
        _PlotManager.CBManager.RefreshPopText();

        if (_OnContext)
        {
            ManageContext();
        }
        else
        {
            OpenContext();
        }
    }

    /// <summary>
    /// Emptying the list after crediting makes CycleGain compute new gains for the next cycle.
    /// </summary>
    protected override void CreditGain()
    {
        base.CreditGain();
        BuildingData.Cycle.gain.Clear();
    }

    /// <summary>
    /// The id is cast to CityBuilderHerosManager.HeroEnum, and its name selects the hero. Example:
    /// CycleDuration 300 with a LeisureTime effect of 0.8 sends the hero for 240 seconds.
    /// </summary>
    protected override void StartTaskCallBack(int id)
    {
        CityBuilderProfileManager.UsePopulation(BuildingSettings.CurrentBuildingSetting.Population);
        _PlotManager.CBManager.RefreshPopText();


        MissionManager.StartBuilding(CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure.ToString());

        CityBuilderHero hero;
        hero = _PlotManager.CBManager.BuilderHerosManager.Heros.Find(x => x.myHeroSave.name == ((CityBuilderHerosManager.HeroEnum)(id)).ToString());

        int time = (int)( BuildingSettings.CurrentBuildingSetting.CycleDuration * hero.GetHeroEffectValueFromType(HeroEffects.EffectType.LeisureTime));

        hero.myTaskManager.StartActivity(base.transform.position, time);
        // heroID is set, and the multiplier copied, before the base call, so LaunchTimer and
        // CycleGain read the values for this cycle.
        heroID = hero.myHeroSave.name;
        WaitForHero();
        _GainMultiplierOnStart = _GainMultiplier;
        _CycleNeedHero = false;
        base.StartTaskCallBack(id);
        if (_OnContext)
        {
            ManageContext();
        }
    }

    #endregion context
}
