/*
 * Runs a building that produces its cycle gain one unit at a time instead of all at the end.
 * LaunchTimer divides the cycle duration by the configured gain amount to get a per-unit time.
 * Once the cycle is collectable, UpdateTime adds one unit to the stored gain each time that
 * per-unit time elapses. Collecting stops the cycle and restarts it at once unless a disaster is
 * active. amountCollected counts units already taken in the current cycle, is subtracted from
 * totals and is reloaded from saved cycle data; starting a cycle and creating the gain entry send
 * the building's data to the network client when online.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.CityBuilderBuildingInGrid;
using static XMLStructure.CityBuilderBuildingInGrid.PlotBuilding;
using static NetworkLowAPI;


public class EssentialManager : ComplexBuilding
    {
        int nbSecondLastReward;

        /// <summary>
        /// In the Architect phase the collected count is reset, reloaded buildings start their
        /// cycle at once, and the animation level is 0 while unbuilt, otherwise step + 1. The
        /// context is closed afterwards.
        /// </summary>
        public override bool Init(Transform t, CityBuilderBuildingsSettings.Settings _b, bool reloadMap, ContextualAction context ,bool isFlip = false)
		{
            bool ret = base.Init(t, _b, reloadMap, context,isFlip);

            if (!reloadMap && _PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect)
                MustBeBuilded = true;

            if (!isRelic) 
            {
                CreateScaffold();
                if(!MustBeBuilded)
                    scaffold.gameObject.SetActive(false);
                if (_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect)
                {
                    amountCollected = 0;
                    if(reloadMap)
                        StartCallBack(0);

                    if (MustBeBuilded)
                        cBA.Lvl = 0;
                    else
                        cBA.Lvl = (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1;

                    CloseContext();
                }
            }
            
			return ret;
		}

        public override bool ClickUp(bool isArchitect = false)
        {
            CityBuilderManager.AudioInput.Play("select_building");
            return base.ClickUp(isArchitect);
        }

        /// <summary>
        /// Starts the cycle like the Start action, then closes the context so no menu stays open.
        /// </summary>
        public void SilentStartCallBack(int id)
        {
            StartCallBack(id);
            CloseContext();
        }

        /// <summary>
        /// Example: CycleDuration 600 with a gain of 10 gives scrollDuration 60, one unit per
        /// minute; god mode multiplies it by MTimer. The stored gain and the collected count reset
        /// to 0, the cycle is recorded as UsualCycle, and the timer runs for the full unmultiplied
        /// duration.
        /// </summary>
        public override void LaunchTimer()
        {
            nbSecondLastReward = (int)(BuildingSettings.CurrentBuildingSetting.CycleDuration * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1f));
            _CycleCanBeCollected = false;
            amountCollected = 0;
            BuildingData.Cycle.gain[0].Amount = 0;
            scrollDuration = (float)BuildingSettings.CurrentBuildingSetting.CycleDuration / ((float)BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount);

            if (CityBuilderManager.TGodMode)
            {
                scrollDuration *= CityBuilderManager.MTimer;
            }
            SetCurrentCycleInGrid(BuildingData.CycleType.UsualCycle, default(TimeSpan));
            CBTimer.LaunchTimer(BuildingSettings.CurrentBuildingSetting.CycleDuration);
        }

        protected override void UpdatePlayGamePhase()
        {
            base.UpdatePlayGamePhase();
            // With auto-collect, no disaster and no emergency, the building becomes collectable
            // after its first unit of time. From then on UpdateTime keeps adding units.
            if (_CycleInProgress && BuildingSettings.AutoCollect && BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None && !BuildingData.Emergency)
            {
                if (scrollTime >= scrollDuration)
                    _CycleCanBeCollected = true;
            }
        }

        /// <summary>
        /// A deltaTime of -1 means the frame's deltaTime is used. No time advances until a per-unit
        /// duration exists.
        /// </summary>
        protected override void UpdateTime(float deltaTime = -1)
        {
            if (deltaTime == -1f)
                deltaTime = Time.deltaTime;

            if (scrollDuration == 0f)
                return;

            if (_OnAccelerationChoice && scrollCancelTime <= scrollCancelDuration)
                scrollCancelTime += deltaTime;

            // scrollTime stops at scrollDuration and is reset only when a unit is added below.
            if (_CycleInProgress || _UpgradeInProgress || _CoolDownInProgress)
                if (scrollTime < scrollDuration)
                    scrollTime += deltaTime;

            // Each full unit of time adds one to the stored gain, updates the gain label and
            // refreshes an open menu. At 60 s per unit, 180 s adds 3.
            if (_CycleCanBeCollected && scrollTime >= scrollDuration)
            {
                scrollTime = 0;
                BuildingData.Cycle.gain[0].Amount ++;
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
                if (_OnContext)
                    ManageContext();
            } 
         }

        /// <summary>
        /// While running, the menu bar shows the timer's seconds against CycleDuration. Otherwise
        /// it is refreshed only while the cooldown bar is visible.
        /// </summary>
        protected override void UpdateFillOut()
        {
            if (_CycleInProgress) 
            {
                _Context.UpdateFillOut(CBTimer.GetTimerSecond(), BuildingSettings.CurrentBuildingSetting.CycleDuration);
            }
            else if (_Context.cooldownImg.transform.parent.gameObject.activeSelf)
                _Context.UpdateFillOut();
        }

        /// <summary>
        /// Units already taken from the current cycle; subtracted whenever the remaining gain is
        /// derived from the full cycle gain.
        /// </summary>
        int amountCollected;
        /// <summary>
        /// After collecting, the cycle is stopped without the hero check and restarted at once
        /// unless a disaster is active. The collected count then restarts at 0.
        /// </summary>
        protected override void CollectCallBack(int id)
        {
            base.CollectCallBack(id);
            StopCycle(false, false);

            if (BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None)
                StartCallBack(id);
            amountCollected = 0;


        }

        /// <summary>
        /// Speeding up a running cycle grants the rest of the cycle before the base handling. A
        /// gain of 10 with 3 already collected sets the stored gain and data to 7.
        /// </summary>
        protected override void ConfirmAcceleration(bool ignoreDebit = false)
        {
            if (_CycleInProgress)
            {
                BuildingData.Cycle.gain[0].Amount = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount - amountCollected;
                BuildingData.Cycle.data = BuildingData.Cycle.gain[0].Amount.ToString();
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
            }
            base.ConfirmAcceleration(ignoreDebit);

        }

        /// <summary>
        /// When online, the building state is sent as a BuildingInGrid request before
        /// base.StartCallBack runs.
        /// </summary>
        protected override void StartCallBack(int id)
        {
            if (!ProfileManager.offline)
                (NetManager.Instance as Client).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON(BuildingData));

            base.StartCallBack(id);
        }

        /// <summary>
        /// Creates one gain entry with the configured currency and amount 0, which UpdateTime later
        /// increases unit by unit.
        /// </summary>
        protected override void CycleGain()
        {
            // in case of nothing to do (reload map)
            if (BuildingData.Cycle.gain != null && BuildingData.Cycle.gain.Count > 0)
                return;

            BuildingData.Cycle.gain = new List<LocalCurrency>();
            LocalCurrency gain = new LocalCurrency();
            gain.Id = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Id;
            gain.Amount = 0;
            BuildingData.Cycle.gain.Add(gain);
            BuildingData.Cycle.data = "0";
            if (!ProfileManager.offline)
                (NetManager.Instance as Client).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON(BuildingData));
        }

        /// <summary>
        /// t is the time elapsed in the cycle. The base restore is not called; this method rebuilds
        /// the whole state itself, starting from the collected count saved in Cycle.data (0 if it
        /// does not parse).
        /// </summary>
        protected override void RestoreUsualCycle(TimeSpan t)
        {
            if (!Int32.TryParse(BuildingData.Cycle.data, out amountCollected))
                amountCollected = 0;

            _GainMultiplierOnStart = _GainMultiplier;
            // Past the full duration the cycle ends. The rest of the gain (full minus collected)
            // is stored and the cycle switches to Collect. It is collectable only when no disaster
            // is active.
            if (t.TotalSeconds > BuildingSettings.CurrentBuildingSetting.CycleDuration)
            {
                _CycleInProgress = false;
                if(BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None)
                    _CycleCanBeCollected = true;
                else
                    _CycleCanBeCollected = false;
                Debug.LogError(BuildingData.ID);
                if (BuildingData.Cycle.gain.Count > 0)
                {
                    BuildingData.Cycle.gain[0].Amount = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount - amountCollected;
                }
                else
                {
                    BuildingData.Cycle.gain = new List<LocalCurrency>();
                    LocalCurrency gain = new LocalCurrency();
                    gain.Id = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Id;
                    gain.Amount = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount - amountCollected;
                    BuildingData.Cycle.gain.Add(gain);
                }
                BuildingData.Cycle.data = BuildingData.Cycle.type.ToString();
                SetCurrentCycleInGrid(BuildingData.CycleType.Collect, default(TimeSpan));
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
            }
            else
            {
                // Mid-cycle, the timer runs for the remaining seconds and units are counted from
                // elapsed time. Example: CycleDuration 600, gain 10, 250 s elapsed, 2 collected
                // gives timeForOne 60, gain 4 − 2 = 2, scrollTime 250 % 60 = 10 and
                // nbSecondLastReward 240, and the building is collectable.
                int secondeLeft = BuildingSettings.CurrentBuildingSetting.CycleDuration - (int)t.TotalSeconds;
                CBTimer.LaunchTimer(secondeLeft);
                _CycleInProgress = true;

                float timeForOne = (float)BuildingSettings.CurrentBuildingSetting.CycleDuration / BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount;
                if (CityBuilderManager.TGodMode)
                {
                    timeForOne *= CityBuilderManager.MTimer;
                }
                if (BuildingData.Cycle.gain.Count == 0)
                {
                    LocalCurrency gain = new LocalCurrency();
                    gain.Id = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Id;
                    BuildingData.Cycle.gain.Add(gain);
                }
                BuildingData.Cycle.gain[0].Amount = (int)(t.TotalSeconds / timeForOne) - amountCollected;

                scrollDuration = timeForOne;
                scrollTime = (int)t.TotalSeconds % timeForOne;
                nbSecondLastReward = (BuildingData.Cycle.gain[0].Amount + amountCollected) * (int)timeForOne;
                _CycleCanBeCollected = BuildingData.Cycle.gain[0].Amount > 0;
                if (_CycleCanBeCollected)
                    SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
            }
        }

        /// <summary>
        /// Empty saved data is treated as a UsualCycle entry, so the base always has a type to
        /// read.
        /// </summary>
        protected override void RestoreCollect(string[] dataSplit)
        {
            if (dataSplit == null || dataSplit.Length == 0 || dataSplit[0] == string.Empty)
                dataSplit = new string[] { "UsualCycle" };
            base.RestoreCollect(dataSplit);

            if (_EvolutionMustBeValidated)
            {
                // The hero at the building's position is reattached while the evolution awaits
                // validation.
                CurrentHero = HerosManager.FindHeroAtPosition(BuildingData.Position);
                heroInBuilding = true;
            }
            else if (_CycleCanBeCollected)
                {
                // The second field holds the collected count. A missing or empty field means 0; a
                // failed parse also leaves 0 and is logged.
                if (dataSplit.Length < 2)
                    amountCollected = 0;
                else if(dataSplit[1] == string.Empty)
                    amountCollected = 0;
                else
                {
                    bool ret = Int32.TryParse(dataSplit[1], out amountCollected);
                    if (!ret)
                        Debug.LogError("NOT PARSED (ESSENTIAL MANAGER) >>> data0:" + dataSplit[0] + " >>> data1:" + dataSplit[1]);
                }
                }

        }

        /// <summary>
        /// Relics get only Collect, enabled once at least one unit is stored. Other buildings get
        /// Collect when a gain entry exists, and the upgrade action while a next evolution step
        /// exists.
        /// </summary>
        protected override void CycleContext()
        {
            if (isRelic)
            {
                _Context.SetAction(ContextualAction.TypeOfAction.Collect, CollectCallBack, BuildingData.Cycle.gain[0].Amount > 0);
                _Context.SetAction(ContextualAction.TypeOfAction.None);

            }
            else {
                if (BuildingData.Cycle.gain.Count > 0)
                    _Context.SetAction(ContextualAction.TypeOfAction.Collect, CollectCallBack, BuildingData.Cycle.gain[0].Amount > 0);

                if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1 < BuildingSettings.BuildingsEvolutionSettings.Count)
                {
                    LocalCurrency currencyUp;
                    if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
                        currencyUp = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;

                    else
                        currencyUp = null;

                    SetUpgradeContext(currencyUp);
                }
            }
            SetSpeedUpContext();
        }

        protected override void UpgradeCallBack(int id)
        {
            base.UpgradeCallBack(id);

        }

        /// <summary>
        /// After a validated upgrade, Smiley currency equal to half the current setting's cycle
        /// gain is credited, using integer division (a gain of 7 gives 3). A fresh cycle then
        /// starts with 0 collected.
        /// </summary>
        protected override void ValidUpgradeCallBack(int id)
        {
            base.ValidUpgradeCallBack(id);
            LocalCurrency smiley = new LocalCurrency();
            smiley.Id = TypeOfCurrency.Smiley;
            smiley.Amount = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount / 2;
            _PlotManager.CBManager.CreditCurrencyCB(smiley, true);
            amountCollected = 0;
            StartCallBack(id);
        }

        /// <summary>
        /// Works like CycleContext, except that Collect is always set, the scroll is shown and
        /// activation is refreshed at the end. The upgrade cost is null at the last evolution step.
        /// </summary>
        protected override void GatherContext()
        {
            if (isRelic)
            {
                _Context.SetAction(ContextualAction.TypeOfAction.Collect, CollectCallBack, BuildingData.Cycle.gain[0].Amount > 0);
                _Context.SetAction(ContextualAction.TypeOfAction.None);

            } 
            else { 
                _Context.SetAction(ContextualAction.TypeOfAction.Collect, CollectCallBack, BuildingData.Cycle.gain[0].Amount > 0);
                LocalCurrency currencyUp;
                if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
                    currencyUp = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
            
                else
                    currencyUp = null; 

                SetUpgradeContext(currencyUp);
            }
            _Context.Scroll.gameObject.SetActive(true);
            SetSpeedUpContext();
            _Context.RefreshActivation();
        }
	}
