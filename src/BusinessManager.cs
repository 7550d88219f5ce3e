/*
 * Runs a building whose production cycle reserves part of the player's free population.
 * StartCallBack starts a cycle only when enough free population exists, and then reserves it. The
 * same amount is released when the cycle is collected, or when it is stopped while running,
 * cooling down or awaiting collection. It is reserved again when a saved running or collectable
 * cycle is restored. The context-menu methods build the Start, upgrade and speed-up actions, with
 * the upgrade cost taken from the next evolution step, or null at the last step.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.CityBuilderBuildingInGrid;
using static NetworkLowAPI;


public class BusinessManager : ComplexBuilding
    {
		int nbSecondLastReward;

        /// <summary>
        /// A building placed during play (not a map reload and not in the Architect phase) starts
        /// unbuilt. Relics get no scaffold. In the Architect phase the animation level is 0 while
        /// unbuilt, otherwise the current step plus one, which matches the lvl_(step + 1) shape
        /// naming used by ComplexBuilding.
        /// </summary>
        public override bool Init(Transform t, CityBuilderBuildingsSettings.Settings _b, bool reloadMap, ContextualAction context , bool isFlip = false)
		{
            bool ret = base.Init(t, _b, reloadMap, context, isFlip );

            if (!reloadMap && _PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect)
                MustBeBuilded = true;

            if (!isRelic)
            {
                CreateScaffold();
                if (!MustBeBuilded)
                    scaffold.gameObject.SetActive(false);
                if (_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect)
                {
                    if (MustBeBuilded)
                        cBA.Lvl = 0;
                    else
                        cBA.Lvl = (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1;
                }
            }
            
			return ret;
		}

        bool flagPop = false;

        public override bool ClickUp(bool isArchitect = false)
        {
            CityBuilderManager.AudioSFX.Play("select_building");
            return base.ClickUp(isArchitect);
        }

        /// <summary>
        /// Population is released only when the building holds it: cycle running, cooling down or
        /// waiting to be collected. The flags are checked before base.StopCycle runs, so they still
        /// describe the state being stopped.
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
		/// On each update, the staff bubble is set to the shop's population sprite and shown when
		/// the building is idle and is not unbuilt, upgrading, waiting for evolution validation or
		/// in emergency.
		/// </summary>
		protected override void UpdatePlayGamePhase ()
		//manage pop button
		{
			base.UpdatePlayGamePhase ();
            if (!_CycleInProgress && !MustBeBuilded && !_UpgradeInProgress && !_EvolutionMustBeValidated && !BuildingData.Emergency)
            {
                StaffGUIImage.sprite = _PlotManager.CBManager.ClassicShop.Pop;
                _ShowStaffGUI = true;
            }
		}

		/// <summary>
		/// Reloading a running cycle reserves its population again, and the population text is
		/// refreshed to match.
		/// </summary>
		protected override void RestoreUsualCycle(TimeSpan t)
		{
            base.RestoreUsualCycle(t);
            CityBuilderProfileManager.UsePopulation(BuildingSettings.CurrentBuildingSetting.Population);
            _PlotManager.CBManager.RefreshPopText();
        }

        /// <summary>
        /// While an evolution awaits validation the hero is marked as inside. Otherwise a cycle
        /// awaiting collection still holds its population, so it is reserved again here and freed
        /// later in CollectCallBack.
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
        /// The upgrade cost comes from the next evolution entry. With 4 entries, step 2 gives entry
        /// 3's currency and step 3 (the last) gives null. Relics get neither the empty action slot
        /// nor the upgrade action. Every building gets speed-up, and the context is then shown.
        /// </summary>
        protected override void GatherContext()
        {
            LocalCurrency currencyUp;
            if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
                currencyUp = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;

            else
                currencyUp = null;

            if (!isRelic)
            {
                _Context.SetAction(ContextualAction.TypeOfAction.None, null, false);
                SetUpgradeContext(currencyUp);
            }

            SetSpeedUpContext();
            _Context.gameObject.SetActive(true);
        }

        /// <summary>
        /// The end-of-cycle sound plays after the base handling, once the cycle is no longer in
        /// progress.
        /// </summary>
        protected override void ManageCycle()
        {
            base.ManageCycle();
            if (!CycleInProgress)
                CityBuilderManager.AudioSFX.Play("end_cycle_building");
        }

        /// <summary>
        /// After collection the reserved population is returned. The menu is then refreshed if it
        /// is open, or opened if it is not.
        /// </summary>
        protected override void CollectCallBack(int id)
        {
            base.CollectCallBack(id);

            CityBuilderProfileManager.FreePopulation(BuildingSettings.CurrentBuildingSetting.Population);
            _PlotManager.CBManager.RefreshPopText();

            if (_OnContext)
                ManageContext();
            else
                OpenContext();
        }

        /// <summary>
        /// Start is enabled only when free population covers the cost. For relics, the population
        /// label is also red when it does not. Example: 3 free against a cost of 5 gives a disabled
        /// Start with a red 5.
        /// </summary>
        protected override void UsualContext()
        {
            bool startSet = CityBuilderProfileManager.PlayerSave.player.freePopulation >= BuildingSettings.CurrentBuildingSetting.Population;
            XMLStructure.Currencies.LocalCurrency currency;
            if (isRelic)
            {
                _Context.SetAction(ContextualAction.TypeOfAction.None);
                _Context.SetAction(ContextualAction.TypeOfAction.Start, StartCallBack, startSet, "_building", new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Pop, BuildingSettings.CurrentBuildingSetting.Population, startSet ? Color.white : Color.red));
            }
            else
            {
                _Context.SetAction(ContextualAction.TypeOfAction.Start, StartCallBack, startSet, "_building", new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Pop, BuildingSettings.CurrentBuildingSetting.Population));

                if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
                    currency = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;

                else
                    currency = null;

                SetUpgradeContext(currency);
            }

            SetSpeedUpContext();
        }

        /// <summary>
        /// While running, the start slot is set to None for non-relics, and the upgrade action uses
        /// the same next-step cost rule as GatherContext.
        /// </summary>
        protected override void CycleContext()
        {
            LocalCurrency currency;
            if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
                currency = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
            
            else
                currency = null;

            if (!isRelic)
            {
                _Context.SetAction(ContextualAction.TypeOfAction.None, null, false);
                SetUpgradeContext(currency);
            }

            SetSpeedUpContext();
        }

        /// <summary>
        /// The population check is repeated at click time. With too little population nothing
        /// happens, and base.StartCallBack is not reached. On success the mission tracker is told,
        /// the sound plays and the population is reserved before the base starts the cycle.
        /// </summary>
        protected override void StartCallBack(int id)
        {
            if (CityBuilderProfileManager.PlayerSave.player.freePopulation >= BuildingSettings.CurrentBuildingSetting.Population)
            {
                MissionManager.UsePopInBuilding(BuildingSettings.CurrentBuildingSetting.Population);
                CityBuilderManager.AudioInput.Play("start_building");
                CityBuilderProfileManager.UsePopulation(BuildingSettings.CurrentBuildingSetting.Population);
                _PlotManager.CBManager.RefreshPopText();
                base.StartCallBack(id);
            }
        }
	}
