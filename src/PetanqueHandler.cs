/*
 * Routes input raycast hits to the PetanqueManager. Releasing forwards the hit to ClickUp, and
 * holding forwards it to HoldWithBall only during the power phase. Down, hold-release and
 * stationary events are received but do nothing.
 */
using UnityEngine;

public class PetanqueHandler : Handler
{
    public PetanqueManager PM;
    Vector3 InitialPosition { get; set; }
    Vector3 PreviousPosition { get; set; }

    private void PetanqueHandler_OnStationary(RaycastHit obj)
    {
    }

    private void PetanqueHandler_OnUp(RaycastHit obj)
    {
        PM.ClickUp(obj);
    }

    private void PetanqueHandler_OnHoldUp(RaycastHit obj)
    {
    }

    private void PetanqueHandler_OnHold(RaycastHit obj)
    {
        if (PM.CurrentGamePhase == PetanqueManager.GamePhase.PowerPhase)
        {
            PM.HoldWithBall(obj);
        }
    }

    private void PetanqueHandler_OnDown(RaycastHit obj)
    {
    }

    protected override void ManageMobileInput(bool ignoreModule = true)
    {
        // Always passes false to the base, whatever value the caller gave.
        base.ManageMobileInput(false);
    }

    protected override void ManageOtherInput(bool ignoreModule = true)
    {
        base.ManageOtherInput(false);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        OnDown -= PetanqueHandler_OnDown;
        OnHold -= PetanqueHandler_OnHold;
        OnHoldUp -= PetanqueHandler_OnHoldUp;
        OnUp -= PetanqueHandler_OnUp;
        // Each handler removed here is added back in OnEnable, so toggling the component never
        // leaves a handler subscribed twice.
        OnStationary -= PetanqueHandler_OnStationary;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        OnDown += PetanqueHandler_OnDown;
        OnHold += PetanqueHandler_OnHold;
        OnHoldUp += PetanqueHandler_OnHoldUp;
        OnUp += PetanqueHandler_OnUp;
        OnStationary += PetanqueHandler_OnStationary;
    }

    protected override void Update()
    {
        base.Update();
    }
}
