/*
 * Defines a decoration building with no production cycle or context menu. When placed during play
 * it needs no construction and grants its XP at once. The empty overrides make opening the
 * context, stopping a cycle and building the usual context do nothing.
 */
using UnityEngine;
using System.Xml.Serialization;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.CityBuilderBuildingInGrid;
using static NetworkLowAPI;

public class DecoManager : Building
{

        public override bool Init(Transform t, CityBuilderBuildingsSettings.Settings _b, bool reloadMap, ContextualAction context,bool isFlip = false)
	{
            bool ret = base.Init(t, _b, reloadMap, context,isFlip);

            if (!reloadMap && _PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect)
            {
                MustBeBuilded = false;
                GainXP();
				_PlotManager.CBManager.SetXPCampingCB(BuildingSettings.CurrentBuildingSetting.GainXP);
                _PlotManager.CBManager.SetXp.RefreshUI();
            }

            return ret;
	}



        public override void OpenContext ()
        {
            
        }

        public override void StopCycle(bool checkHero = true, bool cycleEvenBeCollected = false)
        {
            
        }

        protected override void UsualContext ()
		{
		}



	}
