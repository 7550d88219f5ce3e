/*
 * Handles an obstacle that the player clears by running one build cycle. Starting the cycle,
 * whether from the clean action or from a restored save, turns on the dust effect. When the cycle
 * ends, the dust is turned off. Collecting grants XP, removes the obstacle from the plot and sets
 * checkAnim. While checkAnim is set, clicks are ignored, and once the gain popup has closed, the
 * update loop reports the destruction to the mission manager and destroys the obstacle again with
 * false.
 */
using UnityEngine;
using System;

public class CityBuilderObstacle : ComplexBuilding
{
    public GameObject Dust;

    #region CityBuilderBuilding implementation

    /// <summary>
    /// Set after collection and cleared once the final destruction runs; while set, the obstacle is
    /// waiting for the gain popup to close.
    /// </summary>
    bool checkAnim = false;
    public override bool Init(Transform t, XMLStructure.CityBuilderBuildingsSettings.Settings _b, bool reloadMap, ContextualAction context, bool isFlip = false)
    {
        return base.Init(t, _b, reloadMap, context, isFlip);
    }

    public override bool ClickUp(bool isArchitect)
    {
        // Ignores clicks during the post-collection wait, so no context menu opens on an obstacle
        // being removed.
        if (checkAnim == true)
            return false;
        
        CityBuilderManager.AudioInput.Play("select_generic");
        
        
        return base.ClickUp(isArchitect);
    }

    /// <summary>
    /// Starts the clearing cycle directly with id 0, skipping the clean action and its context
    /// refresh.
    /// </summary>
    public void TOTEST()
    {
        StartCallBack(0);
    }

    protected override void CleanCallBack(int id)
    {
        base.CleanCallBack(id);
        // Cleaning an obstacle is the act of starting its cycle, so the start runs right after the
        // base clean handling.
        StartCallBack(id);

        ManageContext();
    }

    protected override void ToBuildContext()
    {
        // Obstacles never need construction, so the to-build state falls back to the plain clean
        // context.
        MustBeBuilded = false;
        CleanObstacleContext();
    }

    protected override void UsualContext()
    {
        CleanObstacleContext();
    }

    protected override void ManageCycle()
    {
        base.ManageCycle();
    }

    protected override void UpgradeCallBack(int id)
    {
        base.UpgradeCallBack(id);
    }

    protected override void StartCallBack(int id)
    {
        base.StartCallBack(id);
        
        // Dust and sound follow the base result, so a start that the base refused does not show
        // the effect.
        if (_CycleInProgress == true)
        {
            CityBuilderManager.AudioSFX.Play("start_building");
            Dust.SetActive(true); 
        }
    }

    protected override void RestoreUsualCycle(TimeSpan t)
    {
        base.RestoreUsualCycle(t);
        
        // Restores the dust effect after reload when the saved cycle is still running.
        if (_CycleInProgress == true)
            Dust.SetActive(true);
    }

    protected override void CycleContext()
    {
        SetSpeedUpContext();
    }
    


    #endregion

    protected override void CollectCallBack(int id)
    {
        _PlotManager.CBManager.SetXPCampingCB(BuildingSettings.CurrentBuildingSetting.GainXP);
        _PlotManager.CBManager.SetXp.RefreshUI();

        base.CollectCallBack(id);
        
        this._PlotManager.CBManager.AM.OnBuilding(this, false);
        // Arms the deferred destruction in the update loop before the first removal call.
        checkAnim = true;
        _PlotManager.DestroyBuilding(this, true);
    }

    protected override void UpdatePlayGamePhase() {
        base.UpdatePlayGamePhase();
        
        // Fires once at cycle end: hiding the dust makes the check false on later frames.
        if (!_CycleInProgress && Dust.activeSelf)
        {
            Dust.SetActive(false);   
            CityBuilderManager.AudioSFX.Play("end_cycle_generic");
        }
        
        if (checkAnim && !GainGUICurrency1Parent.activeInHierarchy)
        {
            _PlotManager.CBManager.GetComponent<CityBuilderMissionManager>().DestroyBuilding(BuildingSettings.Name);
            _PlotManager.DestroyBuilding(this, false);
            checkAnim = false;
        }
    }
}
