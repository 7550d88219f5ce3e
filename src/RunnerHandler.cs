/*
 * Turns touches on the screen's Left and Right zones into jump and dash moves on a RunnerManager.
 * The inherited handler raises down, hold, stationary and up events with the raycast hit. Down,
 * hold and stationary set the jump and dash flags and grow the shared charge timers on RM; release
 * then picks a plain or charged move from how long the timer ran. Update clears the flags when no
 * finger is down and shows the charge feedback objects with their sounds, while restart zeroes the
 * timers, flags and feedback.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunnerHandler : Handler
{

    public RunnerManager RM;
    private bool jump;
    private bool dash;
    /// <summary>
    /// When true, Update calls RM's own input methods instead of the touch logic below.
    /// </summary>
    public static bool IsPC;

    public void restart()
    {
        RM.timerPlaneJump = 0f;
        RM._timerChargeDash = 0f;
        RM._timerChargeJump = 0f;
        jump = false;
        dash = false;
        RM.timerPlaneJump = 0f;
        RM.feedbackDash.SetActive(false);
        RM.feedbackJump.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();

        if (!HandlerActivate)
            return;
        if (IsPC)
        {
            RM.InputDouble();
            RM.InputJump();
            RM.InputDash();
            return;
        }

        // Keyboard W acts as the double action: uppercut on the ground, dash down in the air.
        if (Input.GetKeyUp(KeyCode.W))
        {
            if (RM.onGround)
                RM.DashManager(RunnerManager.STATEDASH.UPPERCUT);

            if (!RM.onGround)
                RM.DashManager(RunnerManager.STATEDASH.DASHDOWN);
        }

        // Glide time only builds up while airborne.
        if (RM.onGround)
            RM.timerPlaneJump = 0f;

        if (Input.touchCount == 0)
        {
            dash = false;
            jump = false;
        }

        // Dash feedback shows while the charge timer sits between the charge threshold and its
        // maximum and no jump is held; the sound starts only if it isn't already the loaded clip.
        if (RM._timerChargeDash >= RM.timerChargeDash && RM._timerChargeDash <= RM.timerMaxChargeDash && !jump)
        {
            if (!RM.feedbackDash.activeSelf)
            {
                // Charged dash is gated to any world after the first or level index 4 and above,
                // the same gate used in the hold handlers.
                if (RM.pm.world > 0 || RM.pm.level >= 4)
                {
                    RM.feedbackDash.SetActive(true);
                    if (RunnerProfileManager.soundManagerPlayer != null && RunnerProfileManager.soundManagerPlayer.ASource.clip.name != "runner_hero_load_dash")
                    {
                        RunnerProfileManager.soundManagerPlayer.Play("runner_hero_load_dash", true);
                    }
                }
            }
        }
        else
        {
            RM.feedbackDash.SetActive(false);
        }
        // Jump feedback also needs downGround, which is set when the Left press began on the
        // ground.
        if (RM._timerChargeJump >= RM.timerChargeJump && RM._timerChargeJump <= RM.timerMaxChargeJump && RM.downGround && !dash)
        {
            if (!RM.feedbackJump.activeSelf)
            {
                if (RunnerProfileManager.soundManagerPlayer != null && RunnerProfileManager.soundManagerPlayer.ASource.clip.name != "runner_hero_load_jump")
                {
                    RunnerProfileManager.soundManagerPlayer.Play("runner_hero_load_jump", true);
                }
                RM.feedbackJump.SetActive(true);
            }
        }
        else
        {
            RM.feedbackJump.SetActive(false);
        }
    }

    protected override void OnEnable()
    {
        IsPC = false;
        base.OnEnable();
        // Gravity is -9.81 while this handler is enabled and -19.62 after it is disabled.
        Physics.gravity = new Vector3(0, -9.81f, 0);
        if (!IsPC)
        {
            OnDown += RunnerHandlerOnDown;
            OnHold += RunnerHandlerOnHold;
            OnHoldUp += RunnerHandlerOnHoldUp;
            OnUp += RunnerHandlerOnUp;
            OnStationary += RunnerHandlerOnStationary;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Physics.gravity = new Vector3(0, -19.62f, 0);
        if (!IsPC)
        {
            OnDown -= RunnerHandlerOnDown;
            OnHold -= RunnerHandlerOnHold;
            OnHoldUp -= RunnerHandlerOnHoldUp;
            OnUp -= RunnerHandlerOnUp;
            OnStationary -= RunnerHandlerOnStationary;
        }
    }

    private void RunnerHandlerOnUp(RaycastHit obj)
    {
        if (!RM.isActiveAndEnabled)
            return;

        // Releasing while both zones are held fires the double action before the zone's own
        // release handling below.
        if (jump && dash)
        {
            if (RunnerProfileManager.soundManagerPlayer != null)
                RunnerProfileManager.soundManagerPlayer.Play("runner_action_double", true);

            if (!RM.onGround)
                RM.DashManager(RunnerManager.STATEDASH.DASHDOWN);
            else
                RM.DashManager(RunnerManager.STATEDASH.UPPERCUT);
        }

        if (obj.transform.name == "Right")
        {
            if (RunnerProfileManager.soundManagerPlayer != null)
                RunnerProfileManager.soundManagerPlayer.Play("runner_action_dash", true);

            // With one finger left, releasing Right also clears jump; with two, the other finger's
            // jump flag is kept.
            if (Input.touchCount == 1)
                jump = false;

            dash = false;
            if (RM.OnPlane())
                RM.DashManager(RunnerManager.STATEDASH.DASHDOWN);

            // The held time picks the move: with, say, a threshold of 0.5 and a maximum of 1.5, a
            // release at 0.3 dashes, at 0.8 does a charged dash, and at 2.0 only resets the timer.
            if (RM._timerChargeDash < RM.timerChargeDash)
            {
                RM.DashManager(RunnerManager.STATEDASH.DASH);
                RM._timerChargeDash = 0;
            }
            else if (RM._timerChargeDash >= RM.timerChargeDash && RM._timerChargeDash <= RM.timerMaxChargeDash)
            {
                RM.DashManager(RunnerManager.STATEDASH.DASHCHARGE);
                RM._timerChargeDash = 0f;
            }
            else
            {
                RM._timerChargeDash = 0;
            }
            // A short jump press still under its charge threshold, combined with this dash on the
            // ground, becomes an uppercut.
            if (RM._timerChargeJump > 0 && RM._timerChargeJump < RM.timerChargeJump && jump && RM.onGround)
                RM.DashManager(RunnerManager.STATEDASH.UPPERCUT);
        }

        if (obj.transform.name == "Left")
        {
            if (Input.touchCount == 1)
                dash = false;
            jump = false;
            if (RM._timerChargeDash > 0 && RM._timerChargeDash < RM.timerChargeDash && dash && RM.onGround)
                RM.DashManager(RunnerManager.STATEDASH.UPPERCUT);

            if (RM._timerChargeDash > 0 && RM._timerChargeDash < RM.timerChargeDash && dash && !RM.onGround)
                RM.DashManager(RunnerManager.STATEDASH.DASHDOWN);

            // A jump fires only if the glide time stays within timePlaneJump, so releasing after a
            // long glide doesn't jump; the jump timer uses the same three-way choice as the dash.
            if (RM.timerPlaneJump <= RM.timePlaneJump)
            {
                RM.timerPlaneJump = 0;
                if (RM._timerChargeJump < RM.timerChargeJump)
                {
                    RM.JumpManager(RunnerManager.STATEJUMP.JUMP);
                    RM._timerChargeJump = 0;
                }
                else if (RM._timerChargeJump >= RM.timerChargeJump && RM._timerChargeJump <= RM.timerMaxChargeJump)
                {
                    RM.JumpManager(RunnerManager.STATEJUMP.JUMPCHARGE);
                    RM._timerChargeJump = 0f;
                }
                else
                {
                    RM._timerChargeJump = 0;
                }
            }

            // Any Left release ends gliding and clears the ground-press and glide state.
            RM.StopPlane();
            RM.downGround = false;
            RM.timerPlaneJump = 0;
        }

        if (obj.transform.name == "None")
        {
            dash = false;
            jump = false;
            RM.timerPlaneJump = 0f;
        }
    }

    private void RunnerHandlerOnHoldUp(RaycastHit obj)
    {
    }

    private void RunnerHandlerOnHold(RaycastHit obj)
    {
        if (!RM.isActiveAndEnabled)
            return;

        if (obj.transform.name == "Right")
        {
            dash = true;
            // Holding Right charges only while no dash is running, and a held jump keeps the dash
            // charge at zero.
            if (RM.pm.world > 0 || RM.pm.level >= 4)
            {
                if (!RM.Ondash())
                    RM._timerChargeDash += Time.deltaTime;

                if (jump)
                    RM._timerChargeDash = 0f;
            }
        }
        if (obj.transform.name == "Left")
        {
            jump = true;
            // Left does nothing below level index 2 in the first world, and jump charging needs
            // index 3; in the air a hold glides and accumulates timerPlaneJump.
            if (RM.pm.world > 0 || RM.pm.level >= 2)
            {
                if (RM.onGround)
                {
                    if (RM.pm.world > 0 || RM.pm.level >= 3)
                        RM._timerChargeJump += Time.deltaTime;

                    if (dash)
                        RM._timerChargeJump = 0f;
                }
                else if (RM.Plane())
                {
                    if (RunnerProfileManager.soundManagerPlayer != null && RunnerProfileManager.soundManagerPlayer.ASource.clip.name != "runner_hero_glide_loop")
                    {
                        RunnerProfileManager.soundManagerPlayer.Play("runner_hero_glide_loop", true);
                    }
                    RM.timerPlaneJump += Time.deltaTime;
                }
            }
        }

        if (obj.transform.name == "None")
        {
            dash = false;
            jump = false;
        }
    }

    /// <summary>
    /// Same logic as the hold handler, without the glide sound.
    /// </summary>
    private void RunnerHandlerOnStationary(RaycastHit obj)
    {
        if (!RM.isActiveAndEnabled)
            return;

        if (obj.transform.name == "Right")
        {
            if (RM.pm.world > 0 || RM.pm.level >= 4)
            {
                if (!RM.Ondash())
                    RM._timerChargeDash += Time.deltaTime;

                if (jump)
                    RM._timerChargeDash = 0f;
            }
            dash = true;
        }
        if (obj.transform.name == "Left")
        {
            jump = true;
            if (RM.pm.world > 0 || RM.pm.level >= 2)
            {
                if (RM.onGround)
                {
                    if (RM.pm.world > 0 || RM.pm.level >= 3)
                        RM._timerChargeJump += Time.deltaTime;
                    if (dash)
                        RM._timerChargeJump = 0f;
                }
                else if (RM.Plane())
                    RM.timerPlaneJump += Time.deltaTime;
            }
        }

        if (obj.transform.name == "None")
        {
            dash = false;
            jump = false;
        }
    }

    private void RunnerHandlerOnDown(RaycastHit obj)
    {
        if (!RM.isActiveAndEnabled)
            return;

        if (obj.transform.name == "Right")
            dash = true;
        if (obj.transform.name == "Left")
        {
            jump = true;
            // downGround records that the press started on the ground, which the jump feedback in
            // Update requires.
            if (RM.onGround)
                RM.downGround = true;
        }

        if (obj.transform.name == "None")
        {
            dash = false;
            jump = false;
        }
    }

    /// <summary>
    /// Both input paths call the base with ignoreModule forced to false, whatever the caller
    /// passed.
    /// </summary>
    protected override void ManageMobileInput(bool ignoreModule)
    {
        base.ManageMobileInput(false);
    }

    protected override void ManageOtherInput(bool ignoreModule)
    {
        base.ManageOtherInput(false);
    }
}
