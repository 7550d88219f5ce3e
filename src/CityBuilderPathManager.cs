/*
 * Handles a path tile that is finished as soon as it is placed outside the Architect phase,
 * granting its XP at once; StopCycle is emptied so the path never stops a cycle.
 */
using UnityEngine;

public class CityBuilderPathManager : Building {

    #region CityBuilderBuilding implementation

    public override bool Init(Transform t, XMLStructure.CityBuilderBuildingsSettings.Settings _b, bool reloadMap, ContextualAction context, bool isFlip = false)
    {
        bool isOk = base.Init(t, _b, reloadMap, context, isFlip);

        // Runs only for fresh placement during play; reloading a map or placing in Architect mode
        // grants no XP again.
        if (!reloadMap && this._PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect)
        {
            MustBeBuilded = false;
            GainXP();
            _PlotManager.CBManager.SetXPCampingCB(BuildingSettings.CurrentBuildingSetting.GainXP);
            _PlotManager.CBManager.SetXp.RefreshUI();
        }

        return isOk;
    }

    public override void StopCycle(bool checkHero = true, bool cycleEvenBeCollected = false)
    {
        
    }
    #endregion
}
