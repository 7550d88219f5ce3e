/*
 * Runs a side-scrolling character whose Rigidbody is pushed forward at a fixed speed on every
 * physics step. The public input methods read two keys, build charge timers while a key is held,
 * and on release hand a requested state to JumpManager or DashManager. Those managers check the
 * shared state enums, the air counters and a progression gate (world above zero, or a minimum
 * level), then set a velocity or start one of the Dash, DashDown or Uppercut coroutines.
 * Collisions and the coroutines' endings reset that shared state. SetAnimation maps each move to
 * animator layer weights and a single bool parameter.
 */
using UnityEngine;
using System.Collections;

public class RunnerManager : MonoBehaviour
{
    /// <summary>
    /// Vertical action state. PLANE is gliding. Collisions reset it to NO, and so does the end of a
    /// ground dash or a dive; releasing the jump key clears PLANE.
    /// </summary>
    public enum STATEJUMP
    {
        NO,
        JUMP,
        JUMPCHARGE,
        DOUBLEJUMP,
        PLANE,
    }

    /// <summary>
    /// Special-move state. DASH and DASHCHARGE are driven by the Dash coroutine, DASHDOWN by
    /// DashDown and UPPERCUT by Uppercut. Any value other than NO blocks a new move in DashManager.
    /// </summary>
    public enum STATEDASH
    {
        NO,
        DASH,
        DASHCHARGE,
        DASHDOWN,
        UPPERCUT,
    }

    private STATEJUMP _stateJump;
    /// <summary>
    /// Set true by entering any collision and false by leaving any collision, so a side contact
    /// counts as ground too.
    /// </summary>
    public bool onGround;
    private STATEDASH _statDash;

    private RaycastHit _hit;

    /// <summary>
    /// True when the last CheckFall saw the height drop since the step before. Gliding, double
    /// jump, slow fall and the fall speed-up all depend on it.
    /// </summary>
    private bool _fall;

    /// <summary>
    /// Height from the previous physics step. It starts at -1, so at a spawn height above -1 the
    /// first check does not report a fall.
    /// </summary>
    private float _previousY;

    /// <summary>
    /// Air dash budget as a float, because an air charged dash adds 1.5. DASH needs at most 1.5,
    /// DASHCHARGE needs under 1.5, and a dash key release needs under 2. For example, one air dash
    /// (1) still allows one more plain dash but no charged one. A second air dash brings it to 2,
    /// and nothing more is allowed until landing or a ground jump.
    /// </summary>
    private float _compteurDash;

    /// <summary>
    /// Jumps since landing. JumpManager works only while this is at most 1. A charged jump adds 2,
    /// so no double jump can follow it.
    /// </summary>
    private int _compteurJump;

    /// <summary>
    /// Seconds spent gliding during the current jump press. Once it exceeds timePlaneJump,
    /// releasing the key no longer triggers a jump.
    /// </summary>
    public float timerPlaneJump;

    private Touch gauche;
    private Touch droite;

    /// <summary>
    /// Remaining seconds of slowed fall after an uppercut. It is set to 0.2 when the uppercut ends,
    /// counted down in ChangeSpeedFall only while falling, and zeroed by the other moves.
    /// </summary>
    private float afterUper;

    /// <summary>
    /// Seconds the jump key has been held on the ground while idle. It is compared against
    /// timerChargeJump and timerMaxChargeJump.
    /// </summary>
    public float _timerChargeJump;

    /// <summary>
    /// Seconds the dash key has been held while no dash is running. It is compared against
    /// timerChargeDash and timerMaxChargeDash.
    /// </summary>
    public float _timerChargeDash;

    private Rigidbody myRigidbody;

    /// <summary>
    /// Forward x velocity that Run imposes each step, and that each move restores when it ends.
    /// </summary>
    public float speed = 3.5f;

    public float powerJump = 7f;
    public float powerDoubleJump = 7f;
    public float powerChargeJump = 10f;
    /// <summary>
    /// Constant downward speed while gliding.
    /// </summary>
    public float powerPlane = .5f;

    /// <summary>
    /// Downward speed held for the whole dive.
    /// </summary>
    public float powerDashDown = 25f;
    /// <summary>
    /// Impulse along x at dash start. Velocity is zeroed first, so the resulting x speed is the
    /// power divided by the Rigidbody mass.
    /// </summary>
    public float powerDash = 600f;
    public float timeDash = .5f;
    public float powerChargeDash = 1000f;
    /// <summary>
    /// Longest glide time after which a jump key release still counts as a jump.
    /// </summary>
    public float timePlaneJump = .2f;

    public float powerUppercut = 500f;
    public float timeUppercute = .15f;

    public KeyCode jump = KeyCode.LeftArrow;

    public KeyCode dash = KeyCode.RightArrow;

    /// <summary>
    /// Set when the jump key goes down while grounded, and cleared on release. A ground jump or
    /// charged jump needs it, so a press started in the air and released after landing does
    /// nothing.
    /// </summary>
    public bool downGround;

    /// <summary>
    /// Hold time that turns a ground jump into a charged jump. Past timerMaxChargeJump the release
    /// does nothing. With the defaults, a 0.2 s hold jumps, a 1 s hold charges, and a 3 s hold is
    /// dropped.
    /// </summary>
    public float timerChargeJump = 0.35f;

    public float timerMaxChargeJump = 2.5f;

    /// <summary>
    /// Same window for the dash. A 0.2 s hold dashes, 1 s super-dashes, and 3 s is dropped.
    /// </summary>
    public float timerChargeDash = 0.35f;

    public float timerMaxChargeDash = 2.5f;

    /// <summary>
    /// Handle of the running Dash coroutine, kept so StopDash can end it. Uppercut and DashDown are
    /// started by name and are not stored here.
    /// </summary>
    private System.Collections.IEnumerator inst;

    public Animator animator;

    public PlayerManager pm;

    /// <summary>
    /// Set 0.3 s after a double jump by an Invoke. Until then CheckFall keeps showing the
    /// double-jump animation on the way down.
    /// </summary>
    private bool endjumpAnimation;

    /// <summary>
    /// While true, DashManager does nothing and SetAnimation ignores "fall" and "run".
    /// </summary>
    public bool hurtStatus;

    /// <summary>
    /// The offsets scale the matching powers. For example, the jump velocity is powerJump *
    /// offsetJump = 7 * 0.95 = 6.65.
    /// </summary>
    public float offsetDash = 1;

    public float offsetSuperDash = 1;

    public float offsetJump = .95f;

    public float offsetSuperJump = .95f;

    /// <summary>
    /// The non-prefab effects are toggled with SetActive. StartLevel and StopDash test only FXDash
    /// for null before toggling the others, so they are expected to be assigned together.
    /// </summary>
    public GameObject FXDash;

    public GameObject FXDashGround;

    public GameObject FXSuperDash;

    public GameObject FXSuperDashCircle;

    public GameObject FXSuperDashGround;

    public GameObject FXJumpDust;

    public GameObject FXGlide;

    public GameObject FXDoubleJump;

    public GameObject FXUppercut;

    public GameObject FXDive;

    public GameObject FXDiveGround;

    /// <summary>
    /// FXSuperJump, FXJumpDust and FXDoubleJump are instantiated as new objects one unit below the
    /// player rather than toggled.
    /// </summary>
    public GameObject FXSuperJump;

    private void Start()
    {
        this._previousY = -1f;
        Time.timeScale = 1;
    }

    /// <summary>
    /// Runs on every enable, so re-enabling the component also restarts the level state through
    /// StartLevel.
    /// </summary>
    public void OnEnable()
    {
        this.pm = base.GetComponent<PlayerManager>();
        myRigidbody = base.GetComponent<Rigidbody>();
        this.StartLevel();
    }

    /// <summary>
    /// Order matters here: the death check comes before any forward push, and CheckFall runs last.
    /// So ChangeSpeedFall in this step uses the _fall value computed in the previous step.
    /// </summary>
    private void FixedUpdate()
    {
        if(FXGlide != null)
        {
            if (this._stateJump == STATEJUMP.PLANE)
            {
                FXGlide.SetActive(true);
            }
            else
            {
                FXGlide.SetActive(false);
            }
        }
        
        // A life at or below -1 stops all moves and the forward push, but the fall speed-up keeps
        // acting on the body.
        if (this.pm.life <= -1)
        {
            base.StopAllCoroutines();
            ChangeSpeedFall();
            return;
        }
        if (!pm.endLevel)
        {
            this.Run();
        }
        ChangeSpeedFall();
        // The run animation is reasserted only when grounded with no jump or move active. This way
        // it does not override a dash or jump animation.
        if (this.onGround && this._statDash == STATEDASH.NO && this._stateJump == STATEJUMP.NO)
        {
            SetAnimation("run");
        }
        this.CheckFall();

    }

    /// <summary>
    /// Any collision counts as landing. It clears the glide timer, the jump counter and the air
    /// dash budget, which re-enables jumping and air dashes. The landing sound plays only when the
    /// effects source holds a clip that is not already the landing clip.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        this.onGround = true;
        this._stateJump = STATEJUMP.NO;
        this._compteurDash = 0f;
        this.timerPlaneJump = 0f;
        this._compteurJump = 0;
        endjumpAnimation = false;
        SetAnimation("run");
        if (RunnerProfileManager.soundManagerFx != null && RunnerProfileManager.soundManagerFx.ASource.clip != null)
        {
            if(RunnerProfileManager.soundManagerFx.ASource.clip.name != "runner_hero_landing")
                RunnerProfileManager.soundManagerFx.Play("runner_hero_landing",true);
        }
    }


    private void OnCollisionExit(Collision collisionInfo)
    {
        this.onGround = false;
    }

    
    /// <summary>
    /// Returns early while the animator is inactive or uninitialized. Layers 1, 2 and 3 select the
    /// move group, and layers 5 to 8 hold the normal variants. Layers 9 to 12 hold the same
    /// variants four indices higher, used when pm.boxingGlove is set. For example, "uppercut" with
    /// boxing enables layer 10 and layer 3.
    /// </summary>
    public void SetAnimation(string name)
    {
        if (!animator.gameObject.activeSelf)
            return;

        if (!animator.isInitialized)
            return;

        bool boxing = false;
        if (pm != null)
            boxing = pm.boxingGlove;

        // Keeps the hurt pose from being replaced by the per-step run or fall calls.
        if (hurtStatus)
        {
            if (name == "fall" || name == "run")
                return;
        }

        if (name == "jump" || name == "doubleJump" || name == "fall" || name == "run" && !hurtStatus)
        {
            // The boxing mapping never touches layer 5, so it is zeroed here to keep the normal
            // base layer from blending in.
            if (boxing)
            {
                animator.SetLayerWeight(5, 0);
                animator.SetLayerWeight(10, 0);
            }
            animator.SetLayerWeight(boxing ? 9 : 5, 1);
            animator.SetLayerWeight(boxing ? 10 : 6, 0);
            animator.SetLayerWeight(1, 1);
            animator.SetLayerWeight(2, 0);
            animator.SetLayerWeight(boxing ? 11 : 7, 0);
            animator.SetLayerWeight(3, 0);
        }

        // Only superDash uses the third variant layer (7 or 11). The other three moves in this
        // group use the base variant (5 or 9) under group layer 2.
        if (name == "superDash" || name == "victory" || name == "superJump" || name == "dive")
        {
            if(name == "superDash")
            {
                animator.SetLayerWeight(boxing ? 11 : 7, 1);
                animator.SetLayerWeight(boxing ? 10 : 6, 0);
                animator.SetLayerWeight(boxing ? 9 : 5, 0);
                animator.SetLayerWeight(boxing ? 12 : 8, 0);
            }
            else
            {
                animator.SetLayerWeight(boxing ? 11 : 7, 0);
                animator.SetLayerWeight(boxing ? 10 : 6, 0);
                animator.SetLayerWeight(boxing ? 9 : 5, 1);
                animator.SetLayerWeight(boxing ? 12 : 8, 0);
            }
            animator.SetLayerWeight(1, 0);
            animator.SetLayerWeight(boxing ? 12 : 8, 0);
            animator.SetLayerWeight(2, 1);
            animator.SetLayerWeight(3, 0);
        }

        // Uppercut uses the second variant layer (6 or 10). Dash and glide use the base variant
        // under group layer 3.
        if (name == "dash" || name == "uppercut" || name == "glide")
        {
            if (name == "uppercut")
            {
                animator.SetLayerWeight(boxing ? 9 : 5, 0);
                animator.SetLayerWeight(boxing ? 10 : 6, 1);
                animator.SetLayerWeight(boxing ? 11 : 7, 0);
            }
            else
            {
                animator.SetLayerWeight(boxing ? 10 : 6, 0);
                animator.SetLayerWeight(boxing ? 9 : 5, 1);
                animator.SetLayerWeight(boxing ? 11 : 7, 0);
            }
            animator.SetLayerWeight(1, 0);
            animator.SetLayerWeight(2, 0);
            animator.SetLayerWeight(3, 1);
        }

        string state = animator.GetCurrentAnimatorStateInfo(0).ToString();

        // Every listed bool is cleared before the requested one is set. So after
        // SetAnimation("dive"), dive is the only one of these parameters that is true.
        animator.SetBool("jump", false);
        animator.SetBool("superJump", false);
        animator.SetBool("dash", false);
        animator.SetBool("superDash", false);
        animator.SetBool("doubleJump", false);
        animator.SetBool("fall", false);
        animator.SetBool("glide", false);
        animator.SetBool("uppercut", false);
        animator.SetBool("dive", false);
        animator.SetBool("death", false);
        animator.SetBool("hurt", false);
        animator.SetBool("run", false);
        animator.SetBool("victory", false);
        animator.SetBool(name, true);

    }

    /// <summary>
    /// Indicators shown while a held key sits inside its charge window.
    /// </summary>
    public GameObject feedbackDash;
    public GameObject feedbackJump;

    /// <summary>
    /// Returns the runner to a neutral state. It stops every coroutine, restores gravity, hides the
    /// effects, then forces the layer weights so that only the base variant 5 stays on among layers
    /// 2 to 12. Layer 4 is set only here.
    /// </summary>
    public void StartLevel()
    {
        myRigidbody = GetComponent<Rigidbody>();
        _timerChargeDash = 0;
        _timerChargeJump = 0;
        this._previousY = -1f;
        Time.timeScale = 1f;
        this._stateJump = STATEJUMP.NO;
        this.onGround = false;
        this._statDash = STATEDASH.NO;
        base.StopAllCoroutines();
        this.myRigidbody.useGravity = true;
        SetAnimation("run");
        if (FXDash != null)
        {
            FXDash.SetActive(false);
            FXDashGround.SetActive(false);
            FXSuperDash.SetActive(false);
            FXSuperDashCircle.SetActive(false);
            FXSuperDashGround.SetActive(false);
            FXGlide.SetActive(false);
            FXUppercut.SetActive(false);
            FXDive.SetActive(false);
            FXDiveGround.SetActive(false);

        }
        
        if (animator == null)
            return;
        SetAnimation("run");
        if(!animator.isInitialized)
            return;

        animator.SetLayerWeight(2, 0);

        animator.SetLayerWeight(3, 0);
        animator.SetLayerWeight(4, 0);
        animator.SetLayerWeight(5, 1);
        animator.SetLayerWeight(6, 0);
        animator.SetLayerWeight(7, 0);
        animator.SetLayerWeight(8, 0);

        animator.SetLayerWeight(9, 0);
        animator.SetLayerWeight(10, 0);
        animator.SetLayerWeight(11, 0);
        animator.SetLayerWeight(12, 0);
    }

    /// <summary>
    /// Clears both states only when at least one jump has been counted and the body is falling.
    /// </summary>
    public void ResetStatus()
    {
        if (_compteurJump > 0 && this._fall)
        {
            _statDash = STATEDASH.NO;
            _stateJump = STATEJUMP.NO;
        }
    }

    public int GetWorld()
    {
        return pm.world;
    }

    public int GetLevel()
    {
        return pm.level;
    }

    /// <summary>
    /// Only leaves the glide state. It does not touch timerPlaneJump or the glide sound.
    /// </summary>
    public void StopPlane()
    {
        if (this._stateJump == STATEJUMP.PLANE)
        {
            _stateJump = STATEJUMP.NO;
        }
    }

    /// <summary>
    /// True for every move state, including uppercut and dive.
    /// </summary>
    public bool Ondash()
    {
        if (this._statDash == STATEDASH.NO)
        {
            return false;
        }

        return true;
    }

    public bool OndashDown()
    {
        if (this._statDash == STATEDASH.DASHDOWN)
        {
            return true;
        }

        return false;
    }
    
    public bool OnPlane()
    {
        if (this._stateJump == STATEJUMP.PLANE)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gliding counts as being in a jump.
    /// </summary>
    public bool OnJump()
    {
        if (this._stateJump != STATEJUMP.NO)
        {
            return true;
        }

        return false;
    }

    public bool DashActive()
    {
        if (this._statDash != STATEDASH.NO)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Holding the jump key cancels any dash charge. While the dash key is held with no move
    /// running, the charge grows once the charged dash is unlocked. The release then picks a plain
    /// or charged dash from the charge length.
    /// </summary>
    public void InputDash()
    {
        if (Input.GetKey(jump))
        {
            if (this.feedbackDash != null)
                if (this.feedbackDash.activeSelf) this.feedbackDash.SetActive(false);
            this._timerChargeDash = 0f;
        }

        if (Input.GetKey(dash))
        {
            if (this._statDash == STATEDASH.NO)
            {
                // Before the charged dash unlocks, the timer stays at 0, so every release picks a
                // plain dash.
                if (this.pm.world > 0 || this.pm.level >= 4)this._timerChargeDash += Time.deltaTime;
            }

            if (_timerChargeDash >= timerChargeDash && _timerChargeDash <= timerMaxChargeDash)
            {
                if (this.pm.world > 0 || this.pm.level >= 4)
                    if (this.feedbackDash != null)
                    {
                        if (!this.feedbackDash.activeSelf)
                            if (this.feedbackDash != null)
                            {
                                if (this.pm.world > 0 || this.pm.level >= 4)
                                {
                                    this.feedbackDash.SetActive(true);
                                    if (RunnerProfileManager.soundManagerPlayer != null)
                                    {
                                        // The charge sound starts only if the player source is not
                                        // already on it, so holding the key does not restart it
                                        // each frame.
                                        if(RunnerProfileManager.soundManagerPlayer.ASource.clip.name != "runner_hero_load_dash")
                                            RunnerProfileManager.soundManagerPlayer.Play("runner_hero_load_dash", true);
                                    }
                                }
                            }
                    }
            }
        }
        else
        {
            if (this.feedbackDash != null)
                if (this.feedbackDash.activeSelf) this.feedbackDash.SetActive(false);
        }

        // GetKeyUp is true only in the frame of release, so this branch runs once per press. The
        // dash sound plays even when DashManager later refuses the dash.
        if (Input.GetKeyUp(dash) && _compteurDash < 2)
        {
            if (this.pm.world > 0 || this.pm.level >= 1)
            {
                if (RunnerProfileManager.soundManagerPlayer != null)
                {
                    RunnerProfileManager.soundManagerPlayer.Play("runner_hero_dash", true);
                }

                if (_timerChargeDash < timerChargeDash)
                {
                    this.DashManager(STATEDASH.DASH);
                }
                else if (_timerChargeDash >= timerChargeDash && _timerChargeDash <= timerMaxChargeDash && (this.pm.world > 0 || pm.level >= 4))
                {
                    this.DashManager(STATEDASH.DASHCHARGE);
                }
                else
                    this._timerChargeDash = 0f;
            }
        }
    }

    public void InputDouble()
    {
        // Both keys released in the same frame make a combo: a dive in the air (level 6) or an
        // uppercut on the ground (level 5).
        if (Input.GetKeyUp(dash) && Input.GetKeyUp(jump) && !onGround)
        {
            if (this.pm.world > 0 || this.pm.level >= 6)
                this.DashManager(STATEDASH.DASHDOWN);
        }
        else if (Input.GetKeyUp(dash) && Input.GetKeyUp(jump) && onGround)
        {
            if (this.pm.world > 0 || this.pm.level >= 5)
                this.DashManager(STATEDASH.UPPERCUT);
        }

        // While gliding, releasing dash alone starts a dive.
        if (this._stateJump == STATEJUMP.PLANE)
        {
            if (Input.GetKeyUp(dash))
            {
                if (this.pm.world > 0 || this.pm.level >= 6)
                    this.DashManager(STATEDASH.DASHDOWN);
            }
        }

        // A short jump hold (under the charge threshold) followed by a dash release on the ground
        // gives an uppercut. The dash-then-jump case is the next check.
        if (_timerChargeJump > 0 && _timerChargeJump < timerChargeJump && Input.GetKeyUp(dash) && onGround)
        {
            if (this.pm.world > 0 || this.pm.level >= 5)
            this.DashManager(STATEDASH.UPPERCUT);
        }

        if (_timerChargeDash > 0 && _timerChargeDash < timerChargeDash && Input.GetKeyUp(jump) && onGround)
        {
            if (this.pm.world > 0 || this.pm.level >= 5)
            this.DashManager(STATEDASH.UPPERCUT);
        }

        // The same short dash hold with a jump release in the air gives a dive instead.
        if (_timerChargeDash > 0 && _timerChargeDash < timerChargeDash && Input.GetKeyUp(jump) && !onGround)
        {
            if (this.pm.world > 0 || this.pm.level >= 6)
            this.DashManager(STATEDASH.DASHDOWN);
        }
    }

    /// <summary>
    /// Holding dash cancels the jump charge. Holding jump either charges on the ground or, while
    /// falling in the air, glides. The release jumps, charge-jumps or does nothing, and always ends
    /// a glide.
    /// </summary>
    public void InputJump()
    {
        if (Input.GetKey(dash))
        {
            if (this.feedbackJump != null)
                if (this.feedbackJump.activeSelf) this.feedbackJump.SetActive(false);

            this._timerChargeJump = 0f;
        }

        // The charge indicator shows only while the hold is inside the window, started on the
        // ground, dash is not held, and the charged jump is unlocked.
        if (_timerChargeJump >= timerChargeJump && _timerChargeJump <= timerMaxChargeJump && downGround && !Input.GetKey(dash) && (this.pm.world > 0 || this.pm.level >= 3))
        {
            if (this.feedbackJump != null)
            {
                if (!this.feedbackJump.activeSelf)
                    if (this.feedbackJump != null)
                    {
                        this.feedbackJump.SetActive(true);
                        if (RunnerProfileManager.soundManagerPlayer != null)
                        {
                            if(RunnerProfileManager.soundManagerPlayer.ASource.clip.name != "runner_hero_load_jump")
                                RunnerProfileManager.soundManagerPlayer.Play("runner_hero_load_jump", true);
                        }
                    }
            }
        }
        else
        {
            if (this.feedbackJump != null)
                if (this.feedbackJump.activeSelf) this.feedbackJump.SetActive(false);
        }

        if (Input.GetKeyDown(jump) && onGround)
        {
            downGround = true;
        }

        if (Input.GetKey(jump))
        {
            if (onGround && _stateJump == STATEJUMP.NO)
            {
                if (this.pm.world > 0 || this.pm.level >= 3)
                    this._timerChargeJump += Time.deltaTime;
            }

            // The glide needs the body to be falling, not just airborne, so holding jump while
            // rising does nothing until the descent starts.
            if (!onGround && _fall)
            {
                if (_stateJump == STATEJUMP.DOUBLEJUMP || _stateJump == STATEJUMP.JUMPCHARGE || _stateJump == STATEJUMP.PLANE || _stateJump == STATEJUMP.JUMP || _fall)
                {
                   
                    if (_statDash == STATEDASH.NO)
                    {
                        if (this.pm.world > 0 || this.pm.level >= 2)
                        {
                                // The glide sets only the velocity and state. CheckFall picks the
                                // glide animation from the state on the next falling step.
                                this.myRigidbody.velocity = new Vector3(this.myRigidbody.velocity.x, -this.powerPlane, this.myRigidbody.velocity.z);
                                this._stateJump = STATEJUMP.PLANE;
                                if (RunnerProfileManager.soundManagerPlayer != null)
                            {
                                if (RunnerProfileManager.soundManagerPlayer.ASource.clip.name != "runner_hero_glide_loop")
                                    RunnerProfileManager.soundManagerPlayer.Play("runner_hero_glide_loop", true);
                            }
                                // Gliding discards any ground charge, and the glide time counted
                                // here later decides whether the release still jumps.
                                this._timerChargeJump = 0f;
                                timerPlaneJump += Time.deltaTime;
                            
                        }
                    }
                }
            }
        }

        if (Input.GetKeyUp(jump))
        {
            // For example, after a 0.1 s glide the release still jumps, and JumpManager turns it
            // into a double jump when one jump is already counted. After a 0.5 s glide the release
            // only ends the glide.
            if (timerPlaneJump <= timePlaneJump)
            {
                timerPlaneJump = 0;
                if (_timerChargeJump < timerChargeJump)
                {
                    this.JumpManager(STATEJUMP.JUMP);
                    this._timerChargeJump = 0f;
                }
                else if (_timerChargeJump >= timerChargeJump && _timerChargeJump <= timerMaxChargeJump)
                {
                    if (this.pm.world > 0 || this.pm.level >= 3)
                    {
                        this.JumpManager(STATEJUMP.JUMPCHARGE);
                        this._timerChargeJump = 0f;
                    }
                }
                else
                    this._timerChargeJump = 0f;
            }
            if (_stateJump == STATEJUMP.PLANE)
            {
                _stateJump = STATEJUMP.NO;
                RunnerProfileManager.soundManagerPlayer.Stop();
            }
            timerPlaneJump = 0;
            this._timerChargeJump = 0f;
            downGround = false;
        }
    }

    /// <summary>
    /// Ends only the coroutine held in inst. It restores gravity and forward speed, and charges 1
    /// to the air dash budget when airborne, even for a charged dash.
    /// </summary>
    public void StopDash()
    {
        if (inst != null)
            StopCoroutine(inst);
        if (FXDash != null)
        {
            FXDash.SetActive(false);
            FXDashGround.SetActive(false);
            FXSuperDash.SetActive(false);
            FXSuperDashCircle.SetActive(false);

            FXUppercut.SetActive(false);
        }
        if (onGround)
        {
            if (FXSuperDashGround != null)
                FXSuperDashGround.SetActive(false);
            SetAnimation("run");
            _stateJump = STATEJUMP.NO;
            _compteurJump = 0;
        }
        myRigidbody.useGravity = true;
        myRigidbody.velocity = new Vector3(speed, myRigidbody.velocity.y, myRigidbody.velocity.z);
        _statDash = STATEDASH.NO;
        if (!onGround)
            _compteurDash++;
    }

    /// <summary>
    /// A running plain or charged dash is cut short by StopDash before the new request is checked.
    /// An uppercut or dive is not interrupted, and because _statDash stays non-NO, every branch
    /// below rejects the request. The dash charge is reset whatever happens.
    /// </summary>
    public void DashManager(STATEDASH state)
    {
        if (hurtStatus)
            return;
        if (_statDash != STATEDASH.NO && _statDash != STATEDASH.UPPERCUT && _statDash != STATEDASH.DASHDOWN)
        {
            StopDash();
        }
        // Chaining example: an air dash starts with budget 0. Dashing again mid-dash stops the
        // first (budget 1) and is allowed. A third request finds budget 2 and is refused.
        if (state == STATEDASH.DASH && this._statDash == STATEDASH.NO && _compteurDash <= 1.5f)
        {
            if (this.pm.world > 0 || this.pm.level >= 1)
            {
                this.pm.tutov2.actionTuto(XMLStructure.RunnerTutoData.ExitCondition.dash);
                afterUper = 0;
                // The coroutine sets _statDash before its first yield, so the state is already
                // DASH when StartCoroutine returns.
                inst = Dash(STATEDASH.DASH, this.powerDash * offsetDash, this.timeDash);
                if (RunnerProfileManager.soundManagerPlayer != null)
                {
                    RunnerProfileManager.soundManagerPlayer.Play("runner_hero_dash", true);
                }
                this.StartCoroutine(inst);
            }
        }

        if (state == STATEDASH.DASHCHARGE && this._statDash == STATEDASH.NO && _compteurDash < 1.5f)
        {
            if (this.pm.world > 0 || this.pm.level >= 4)
            {
                pm.tutov2.actionTuto(XMLStructure.RunnerTutoData.ExitCondition.superDash);
                afterUper = 0;
                inst = Dash(STATEDASH.DASHCHARGE, this.powerChargeDash * offsetSuperDash, this.timeDash);
                StartCoroutine(inst);
                if (RunnerProfileManager.soundManagerPlayer != null)
                {
                    RunnerProfileManager.soundManagerPlayer.Play("runner_hero_super_dash", true);
                }
            }
        }

        if (state == STATEDASH.UPPERCUT && this._statDash == STATEDASH.NO && onGround)
        {
            if (this.pm.world > 0 || this.pm.level >= 5)
            {
                // Started by name, so StopDash cannot end it; only StopAllCoroutines in
                // FixedUpdate or StartLevel can.
                StartCoroutine("Uppercut");
                pm.tutov2.actionTuto(XMLStructure.RunnerTutoData.ExitCondition.uppercut);
                if (RunnerProfileManager.soundManagerPlayer != null)
                {
                    RunnerProfileManager.soundManagerPlayer.Play("runner_hero_dash", true);
                }
            }
        }

        if (state == STATEDASH.DASHDOWN && this._statDash == STATEDASH.NO)
        {
            if (this.pm.world > 0 || this.pm.level >= 6)
            {
                StartCoroutine("DashDown");
                pm.tutov2.actionTuto(XMLStructure.RunnerTutoData.ExitCondition.dashDown);
                if (RunnerProfileManager.soundManagerPlayer != null)
                {
                    RunnerProfileManager.soundManagerPlayer.Play("runner_hero_dash", true);
                }
                afterUper = 0;
            }
        }

        this._timerChargeDash = 0f;
    }

    /// <summary>
    /// Returns true when a jump was applied. A glide longer than timePlaneJump, or more than one
    /// counted jump, blocks everything. A running plain or charged dash is cancelled first. A JUMP
    /// request after one counted jump becomes a DOUBLEJUMP.
    /// </summary>
    public bool JumpManager(STATEJUMP state)
    {
        float jumpPower = powerJump * offsetJump;
        float chargeJumpPower = powerChargeJump * offsetSuperJump;
        if (timerPlaneJump <= timePlaneJump && _compteurJump <= 1)
        {
            if (_statDash != STATEDASH.NO && _statDash != STATEDASH.UPPERCUT && _statDash != STATEDASH.DASHDOWN)
            {
                StopDash();
            }
            
            if (_compteurJump >= 1 && state == STATEJUMP.JUMP)
            {
                state = STATEJUMP.DOUBLEJUMP;
            }
            else
            {
                // The run animation is set first. A branch below replaces it, or it stays if no
                // jump happens.
                SetAnimation("run");
            }

            // The charged jump needs a ground press (downGround), an idle grounded body and no
            // move. With the defaults it sets an upward velocity of 10 * 0.95 = 9.5.
            if (state == STATEJUMP.JUMPCHARGE && this.onGround && this._stateJump == STATEJUMP.NO && downGround && this._statDash == STATEDASH.NO)
            {
                if (this.pm.world > 0 || this.pm.level >= 3)
                {
                    afterUper = 0;
                    pm.tutov2.actionTuto(XMLStructure.RunnerTutoData.ExitCondition.superJump);
                    if (RunnerProfileManager.soundManagerPlayer != null)
                    {
                        RunnerProfileManager.soundManagerPlayer.Play("runner_hero_super_jump", true);
                    }
                    SetAnimation("superJump");
                    if (onGround || _compteurJump == 0)
                    {
                        this._compteurDash = 0;
                    }
                    // Replacing the whole velocity also zeroes x. Run restores the forward speed
                    // on the next physics step, since no move is active.
                    myRigidbody.velocity = Vector3.up * chargeJumpPower;
                    if (FXSuperJump != null)
                    {
                        Instantiate(FXSuperJump, transform.position - Vector3.up, Quaternion.identity);
                        Instantiate(FXJumpDust, transform.position - Vector3.up, Quaternion.identity);
                    }
                    _stateJump = STATEJUMP.JUMPCHARGE;
                    this._compteurJump += 2;
                    return true;
                }
            }

            if (state == STATEJUMP.JUMP)
            {
                // A plain jump is allowed from idle or from a glide. On the ground it also needs
                // downGround and resets the air dash budget.
                if (_stateJump == STATEJUMP.NO || _stateJump == STATEJUMP.PLANE)
                {
                    if (this._statDash == STATEDASH.NO)
                    {
                        if (onGround && !downGround)
                        {
                            return false;
                        }
                        pm.tutov2.actionTuto(XMLStructure.RunnerTutoData.ExitCondition.jump);
                        if (RunnerProfileManager.soundManagerPlayer != null)
                        {
                            RunnerProfileManager.soundManagerPlayer.Play("runner_hero_jump", true);
                        }
                        if (onGround)
                        {
                            this._compteurDash = 0;
                            if (FXJumpDust != null)
                            {
                                Instantiate(FXJumpDust, transform.position - Vector3.up, Quaternion.identity);
                            }
                        }
                        afterUper = 0;
                        SetAnimation("jump");
                        myRigidbody.velocity = Vector3.up * jumpPower;
                        _stateJump = STATEJUMP.JUMP;
                        _compteurJump++;
                        return true;
                    }
                }

            }



            // Needs to be airborne, after a jump, a glide, or while falling. It reuses the plain
            // jump power and schedules endDoublejumpanimation.
            if (state == STATEJUMP.DOUBLEJUMP)
            {
                if (_stateJump == STATEJUMP.JUMP || this._stateJump == STATEJUMP.PLANE || _fall)
                {
                    if (!onGround)
                    {
                        pm.tutov2.actionTuto(XMLStructure.RunnerTutoData.ExitCondition.jump);
                        Invoke("endDoublejumpanimation", 0.3f);
                        if (RunnerProfileManager.soundManagerPlayer != null)
                        {
                            RunnerProfileManager.soundManagerPlayer.Play("runner_hero_jump", true);
                        }
                        afterUper = 0;
                        
                        if(FXDoubleJump != null)
                        {
                            Instantiate(FXDoubleJump, transform.position - Vector3.up, Quaternion.identity);
                        }
                        
                        myRigidbody.velocity = Vector3.up * jumpPower;

                        _stateJump = STATEJUMP.DOUBLEJUMP;
                        _compteurJump++;
                        SetAnimation("doubleJump");
                        return true;
                    }
                }
            }

        }
        return false;
    }


    /// <summary>
    /// Same glide step as the held-key path in InputJump, but it also sets the glide animation and
    /// reports through its return value whether the glide was applied.
    /// </summary>
    public bool Plane()
    {
        if (!onGround && _fall)
        {
            if (_stateJump == STATEJUMP.DOUBLEJUMP || _stateJump == STATEJUMP.JUMPCHARGE || _stateJump == STATEJUMP.PLANE || _stateJump == STATEJUMP.JUMP || _fall)
            {
                if (_statDash == STATEDASH.NO)
                {
                    if (this.pm.world > 0 || this.pm.level >= 2)
                    {
                        
                        SetAnimation("glide");
                        if (RunnerProfileManager.soundManagerPlayer != null)
                        {
                            AudioClip clip = RunnerProfileManager.soundManagerPlayer.ASource.clip;
                            if (clip == null || clip.name != "runner_hero_glide_loop")
                                RunnerProfileManager.soundManagerPlayer.Play("runner_hero_glide_loop", true);
                        }
                        myRigidbody.velocity = new Vector3(myRigidbody.velocity.x, - this.powerPlane, myRigidbody.velocity.z);
                        _stateJump = STATEJUMP.PLANE;
                        timerPlaneJump += Time.deltaTime;
                        return true;
                    }
                }
            }
        }
        return false;
    }

    void endDoublejumpanimation()
    {
        endjumpAnimation = true;
    }

    /// <summary>
    /// Zeroes velocity, disables gravity and applies an x impulse. Each frame it lerps x toward
    /// speed with the elapsed time as the factor, so with the 0.5 s default the factor never passes
    /// about 0.5. At the end, gravity and forward speed return, and an air dash costs 1 (plain) or
    /// 1.5 (charged).
    /// </summary>
    IEnumerator Dash(STATEDASH statedash, float power, float duration)
    {
        float time = 0;
        myRigidbody.useGravity = false;
        myRigidbody.velocity = Vector3.zero;
        myRigidbody.AddForce(power, 0, 0, ForceMode.Impulse);
        if (statedash == STATEDASH.DASH)
        {
            if (FXDash != null)
            {
                FXDash.SetActive(true);
            }
            if (onGround)
            {
                if(FXDashGround != null)
                    FXDashGround.SetActive(true);
            }
            else
            {
                if(FXDashGround != null)
                    FXDashGround.SetActive(false);
            }
        }

        if (statedash == STATEDASH.DASHCHARGE)
        {
            if (FXSuperDash != null)
            {
                FXSuperDash.SetActive(true);
                FXSuperDashCircle.SetActive(true);
                if (onGround)
                {
                    FXSuperDashGround.SetActive(true);
                }
            }
        }


        // Advances per rendered frame with Time.deltaTime rather than per physics step.
        while (time <= duration)
        {
            if (statedash == STATEDASH.DASH)
            {
                SetAnimation("dash");
            }

            if (statedash == STATEDASH.DASHCHARGE)
            {
                SetAnimation("superDash");
            }

            myRigidbody.velocity = new Vector3(Mathf.Lerp(myRigidbody.velocity.x, this.speed, time), myRigidbody.velocity.y, myRigidbody.velocity.z);
            _statDash = statedash;
            time += Time.deltaTime;
            yield return null;
        }
        myRigidbody.useGravity = true;
        myRigidbody.velocity = new Vector3(speed, myRigidbody.velocity.y, myRigidbody.velocity.z);
        _statDash = STATEDASH.NO;
        if (!this.onGround && statedash == STATEDASH.DASH)
        {
            this._compteurDash++;
        }
        else if (!this.onGround && statedash == STATEDASH.DASHCHARGE)
        {
            this._compteurDash += 1.5f;
        }
        if (onGround)
        {
            SetAnimation("run");
            _stateJump = STATEJUMP.NO;
            _compteurJump = 0;
        }

        if(FXDashGround != null && FXSuperDashGround != null)
        {
            FXDash.SetActive(false);

            FXDashGround.SetActive(false);

            FXSuperDash.SetActive(false);
            FXSuperDashCircle.SetActive(false);
        }

        if(onGround && FXSuperDashGround != null)
        {
            FXSuperDashGround.SetActive(false);
        }

        yield return null;
    }

    /// <summary>
    /// Holds velocity at (speed, -powerDashDown) with gravity off until a collision sets onGround.
    /// It then zeroes the vertical speed and clears both states.
    /// </summary>
    IEnumerator DashDown()
    {
        SetAnimation("dive");

        if(FXDive != null)
        {
            FXDive.SetActive(true);
        }

        while (!onGround)
        {
            myRigidbody.useGravity = false;
            myRigidbody.velocity = new Vector3(speed, -this.powerDashDown, myRigidbody.velocity.z);
            _statDash = STATEDASH.DASHDOWN;
            yield return null;
        }
        myRigidbody.useGravity = true;
        myRigidbody.velocity = new Vector3(speed, 0, myRigidbody.velocity.z);
        _stateJump = STATEJUMP.NO;
        _statDash = STATEDASH.NO;
        if (FXDive != null)
        {
            FXDive.SetActive(false);
        }

        yield return null;
    }

    /// <summary>
    /// Applies an upward impulse with gravity off and waits until the world height exceeds 3.6. It
    /// then stops vertical motion, counts one jump and one air dash, and starts the 0.2 s slowed
    /// fall.
    /// </summary>
    IEnumerator Uppercut()
    {
        _statDash = STATEDASH.UPPERCUT;
        SetAnimation("uppercut");
        if(FXUppercut != null)
        {
            FXUppercut.SetActive(true);
        }

        float time = 0;
        myRigidbody.useGravity = false;
        myRigidbody.AddForce(0, this.powerUppercut, 0, ForceMode.Impulse);
        while (transform.position.y <= 3.6f)
        {
            SetAnimation("uppercut");
            _statDash = STATEDASH.UPPERCUT;
            time += Time.fixedDeltaTime;
            yield return null;
        }
        myRigidbody.useGravity = true;
        myRigidbody.velocity = new Vector3(speed, 0, myRigidbody.velocity.z);
        _compteurJump++;
        _compteurDash++;
        afterUper = .2f;
        if(FXUppercut != null)
        {
            FXUppercut.SetActive(false);         
        }
        _statDash = STATEDASH.NO;
        // Zeroes both uppercut variant layers directly and re-enables the matching base layer,
        // since SetAnimation is not called at this point.
        animator.SetLayerWeight(10, 0f);
        animator.SetLayerWeight(6, 0f);
        bool boxing;
        if (pm != null)
            boxing = pm.boxingGlove;
        else
            boxing = false;

        animator.SetLayerWeight(boxing ? 9 :5, 1f);
        yield return null;
    }

    /// <summary>
    /// Any drop in height since the previous step counts as falling. The descent animation is
    /// chosen by priority: glide, then double jump in its first 0.3 s, then uppercut, dive, and
    /// finally plain fall.
    /// </summary>
    void CheckFall()
    {
        if (this._previousY > base.transform.position.y)
        {
            _fall = true;
           if (animator != null)
            {
                if(this._stateJump == STATEJUMP.PLANE)
                {
                    SetAnimation("glide");
                }
                else if (_stateJump == STATEJUMP.DOUBLEJUMP && !endjumpAnimation)
                {
                    SetAnimation("doubleJump");
                }
                else if (_statDash == STATEDASH.UPPERCUT)
                {
                    SetAnimation("uppercut");
                }
                else if (_statDash == STATEDASH.DASHDOWN)
                {
                    SetAnimation("dive");
                }
                else
                {
                    SetAnimation("fall");
                }
            }
        }
        else
        {
            _fall = false;
        }
        _previousY = base.transform.position.y;
    }

    /// <summary>
    /// Pushes forward only with no move running or during a dive. The run loop starts only when the
    /// player source is silent and holds a clip other than the run loop.
    /// </summary>
    private void Run()
    {
        if (this._statDash == STATEDASH.NO || _statDash == STATEDASH.DASHDOWN)
        {
            myRigidbody.velocity = new Vector3(speed, myRigidbody.velocity.y, myRigidbody.velocity.z);

            if (onGround && _stateJump == STATEJUMP.NO)
            {
                if (RunnerProfileManager.soundManagerPlayer != null && !RunnerProfileManager.soundManagerPlayer.ASource.isPlaying)
                {

                    if (RunnerProfileManager.soundManagerPlayer != null && RunnerProfileManager.soundManagerPlayer.ASource.clip != null)
                    {
                        if (RunnerProfileManager.soundManagerPlayer.ASource.clip.name != "runner_hero_run_loop")
                        {
                            RunnerProfileManager.soundManagerPlayer.Play("runner_hero_run_loop", true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// While afterUper remains and the body is falling, the vertical speed is held at -0.5.
    /// Otherwise each falling step multiplies it by 1.1, which compounds: about 2.6 times faster
    /// after 10 steps.
    /// </summary>
    void ChangeSpeedFall()
    {
        if (afterUper > 0 && _fall)
        {
            myRigidbody.velocity = new Vector3(myRigidbody.velocity.x, -.5f, myRigidbody.velocity.z);
            afterUper -= Time.fixedDeltaTime;
        }
        else if(_fall)
        {
            myRigidbody.velocity = new Vector3(myRigidbody.velocity.x, myRigidbody.velocity.y * 1.1f, myRigidbody.velocity.z);
        }
    }
}
