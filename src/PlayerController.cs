/*
 * Drives an auto-running character through its rigidbody. Each frame, Update checks for falling,
 * forces forward speed, then reads two-finger touch input and the two keys, turning hold times
 * into jump, charged jump, glide, dash, charged dash, dive and uppercut. Hold timers grow while a
 * key or screen half is held and are compared with the charge thresholds on release. JumpManager
 * and DashManager start an action only when the state enums allow it, while the counters limit air
 * actions and are reset by OnCollisionEnter, which also sets the ground flag that OnCollisionExit
 * clears.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Forward x velocity that Run imposes each frame and that dashes and the uppercut restore when
    /// they end.
    /// </summary>
    public float speed = 3.5f;
    public float powerJump = 7;
    public float powerDoubleJump = 7;
    public float powerChargeJump = 10;
    /// <summary>
    /// On release, a jump hold shorter than this gives a plain jump and one up to
    /// timerMaxChargeJump gives a charged jump. For example, 0.5 s gives a charged jump and 0.9 s
    /// gives nothing, because the timer is just reset.
    /// </summary>
    public float timerChargeJump = 0.4f ;
    public float timerMaxChargeJump = 0.8f;
    /// <summary>
    /// Downward speed held while gliding; it replaces the y velocity and does not add to it.
    /// </summary>
    public float powerPlane = 0.5f ;
    public float powerDashDown = 25;
    /// <summary>
    /// Applied as an x impulse after the velocity is zeroed, so the resulting speed is this value
    /// divided by the rigidbody mass.
    /// </summary>
    public float powerDash = 600;
    public float timeDash = 0.5f;
    public float powerChargeDash = 1000;
    public float timeChargeDash= 0.75f;
    public float timerChargeDash = 0.4f;
    public float timerMaxChargeDash = 0.8f;
    /// <summary>
    /// If the glide lasts longer than this, releasing jump ends the glide without starting a jump.
    /// </summary>
    public float timePlaneJump = 0.2f;
    public float powerUppercut = 500;
    public float timeUppercute = 0.15f;
    /// <summary>
    /// The keyboard defaults match the touch layout, where the left half of the screen jumps and
    /// the right half dashes.
    /// </summary>
    public KeyCode jump = KeyCode.LeftArrow;
    public KeyCode dash = KeyCode.RightArrow;
    public enum STATEJUMP
    {
        NO, JUMP, JUMPCHARGE,DOUBLEJUMP,PLANE
    }

    public enum STATEDASH
    {
        NO,DASH,DASHCHARGE,DASHDOWN,UPPERCUT
    }

    /// <summary>
    /// Set to NO by landing, the dive ending or a glide release, and set by JumpManager or the
    /// glide code otherwise; plain and charged jumps require NO.
    /// </summary>
    STATEJUMP _stateJump;
    public bool onGround;
    /// <summary>
    /// Non-NO while any dash coroutine runs; DashManager starts a new action only from NO.
    /// </summary>
    STATEDASH _statDash = STATEDASH.NO;
    float _timerChargeJump = 0;
    RaycastHit _hit;
    /// <summary>
    /// True when y went down since the previous frame; gates gliding, double jumps and the faster
    /// fall.
    /// </summary>
    bool _fall = false;
    float _previousY = 0;
    float _timerChargeDash = 0;
    /// <summary>
    /// Air dash usage. Keyboard and touch dash releases require it below two, and landing resets it
    /// to zero.
    /// </summary>
    int _compteurDash = 0;
    /// <summary>
    /// Jump units used since landing: a plain or double jump counts one and a charged jump counts
    /// two, and releases require fewer than two.
    /// </summary>
    int _compteurJump = 0;
    /// <summary>
    /// Glide time accumulated while holding jump; cleared on release and on landing.
    /// </summary>
    float timerPlaneJump;

    /// <summary>
    /// The touches last sorted into the left and right halves; they are only reassigned when two
    /// touches sit on opposite halves.
    /// </summary>
    Touch gauche;
    Touch droite;

    private void Start()
    {
        // Starting at -1 makes the first CheckFall report no fall unless the character starts
        // below -1.
        _previousY = -1;
        Time.timeScale = 1;
    }

    private void OnEnable()
    {
        // Puts every state back to neutral so a re-enabled player starts airborne and idle until
        // its next collision.
        _previousY = -1;
        Time.timeScale = 1;
        _stateJump = STATEJUMP.NO;
        onGround = false;
        _statDash = STATEDASH.NO;
        _compteurDash = 0;
        _compteurJump = 0;
        _timerChargeDash = 0;
        _timerChargeJump = 0;
    }

    //Dire au reste du jeu si on dash ou nn.
    public bool DashActive()
    {
       // True during any dash state, including the dive and the uppercut.
       if(_statDash == STATEDASH.NO)
        {
            return false;
        }
       else
        {
            return true;
        }
    }

    //Stop le dash.
    void StopDash()
    {
        // Only the coroutine held in inst is stopped, and only normal and charged dashes are
        // stored there. Gravity and run speed are restored as the dash end would restore them, and
        // the interruption counts one air dash if airborne.
        StopCoroutine(inst);
        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<Rigidbody>().velocity = new Vector3(speed,GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z);
        _statDash = STATEDASH.NO;
        if (!onGround)
        {
            _compteurDash++;
        }
    }


    //Dash classique et charge
    IEnumerator inst;
    IEnumerator Dash(STATEDASH statedash, float power, float duration)
    {
        // The velocity is zeroed and gravity turned off, so the impulse drives a flat horizontal
        // burst.
        float time = 0;
        GetComponent<Rigidbody>().useGravity = false;
        GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
        GetComponent<Rigidbody>().AddForce(power,0,0, ForceMode.Impulse);
        while (time <= duration)
        {
            // The lerp factor is the elapsed time, so x eases back toward speed faster as the dash
            // goes on. For example, at 0.25 s x moves a quarter of the remaining gap each frame.
            GetComponent<Rigidbody>().velocity = new Vector3(Mathf.Lerp(GetComponent<Rigidbody>().velocity.x, speed, time), GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z);
            // Set inside the loop, which first runs within the StartCoroutine call itself, so a
            // second DashManager request in the same frame is already blocked.
            _statDash = statedash;
            time += Time.deltaTime;
            yield return null;
        }
        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<Rigidbody>().velocity = new Vector3(speed, GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z);
        _statDash = STATEDASH.NO;
        // A plain dash that ends airborne adds one. A charged dash, or any dash ending on the
        // ground, adds two, which blocks further dash releases until OnCollisionEnter resets the
        // count.
        if (!onGround && statedash == STATEDASH.DASH)
        {
            _compteurDash ++;
        }else
        {
            _compteurDash += 2;
        }
        yield return null;
    }
    //Dash Down style MegaManClassic
    IEnumerator DashDown()
    {
        // Loops until OnCollisionEnter sets onGround, forcing a fixed dive speed and forward speed
        // each frame. If started on the ground, it resets immediately.
        while (!onGround)
        {
            GetComponent<Rigidbody>().useGravity = false;
            GetComponent<Rigidbody>().velocity = new Vector3(speed, -powerDashDown, GetComponent<Rigidbody>().velocity.z);
            _statDash = STATEDASH.DASHDOWN;
            yield return null;
        }
        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<Rigidbody>().velocity = new Vector3(speed, 0, GetComponent<Rigidbody>().velocity.z);
        // Landing from a dive also clears the jump state, so a jump can start again.
        _stateJump = STATEJUMP.NO;
        _statDash = STATEDASH.NO;
        yield return null;
    }

    //Dash Up style DBZ
    IEnumerator Uppercut()
    {
        // Set before the impulse so DashManager rejects other dashes during the rise.
        _statDash = STATEDASH.UPPERCUT;
        float time = 0;
        GetComponent<Rigidbody>().useGravity = false;
        // Gravity stays off for timeUppercute, so the upward impulse carries the body unopposed
        // until the loop ends.
        GetComponent<Rigidbody>().AddForce(0, powerUppercut, 0, ForceMode.Impulse);
        while (time <= timeUppercute)
        {
            _statDash = STATEDASH.UPPERCUT;
            time += Time.deltaTime;
            yield return null;
        }
        GetComponent<Rigidbody>().useGravity = true;
        // Zeroing y ends the rise abruptly, and gravity then pulls the character down from that
        // height.
        GetComponent<Rigidbody>().velocity = new Vector3(speed, 0, GetComponent<Rigidbody>().velocity.z);
        _statDash = STATEDASH.NO;
        if (!onGround)
        {
            _compteurDash ++;
        }
        yield return null;
    }

    //Fonction pilote des dash.
    void DashManager(STATEDASH state)
    {
        //DashNormal
        if (state == STATEDASH.DASH && _statDash == STATEDASH.NO )
        {
            //Sound
            if(RunnerProfileManager.soundManagerPlayer!=null)
            {
                // Each branch needs _statDash at NO, and the state is a single value, so at most
                // one action starts per call.
                RunnerProfileManager.soundManagerPlayer.Play("runner_action_dash",true);
            }
            // Kept in inst so StopDash can cancel this specific dash when a jump interrupts it.
            inst = Dash((STATEDASH.DASH), powerDash, timeDash);
            StartCoroutine(inst);
        }

        //Dash charger
        if (state == STATEDASH.DASHCHARGE && _statDash == STATEDASH.NO )
        {
            //Sound
            if (RunnerProfileManager.soundManagerPlayer != null)
            {
                RunnerProfileManager.soundManagerPlayer.Play("runner_hero_super_dash", true);
            }
            inst = Dash((STATEDASH.DASHCHARGE), powerChargeDash, timeChargeDash);
            StartCoroutine(inst) ;
        }

        //Dash Down
        if (state == STATEDASH.DASHDOWN && _statDash == STATEDASH.NO )
        {
            //Sound
            if (RunnerProfileManager.soundManagerPlayer != null)
            {
                RunnerProfileManager.soundManagerPlayer.Play("runner_action_dash", true);
            }
            // Started by name and not stored in inst, so StopDash cannot cancel a dive or an
            // uppercut.
            StartCoroutine("DashDown");
        }
        //Uppercut
        if (state == STATEDASH.UPPERCUT && _statDash == STATEDASH.NO && onGround)
        {
            //Sound
            if (RunnerProfileManager.soundManagerPlayer != null)
            {
                RunnerProfileManager.soundManagerPlayer.Play("runner_action_dash", true);
            }
            StartCoroutine("Uppercut");
        }

        //RAZ des timer de charges.
        _timerChargeDash = 0;
        _timerChargeJump = 0;
    }

  public   Animator animator;
    bool downGround;
    /// <summary>
    /// Returns true only when a jump was applied; callers add to _compteurJump only in that case.
    /// </summary>
    bool JumpManager(STATEJUMP state)
    {

        //Stop dash si pendant une action de dash
        if (_statDash != STATEDASH.NO && _statDash != STATEDASH.UPPERCUT && _statDash!= STATEDASH.DASHDOWN )
        {
           StopDash();
        }
            //Deuxieme Jump si on est en l'air
            if ((_stateJump == STATEJUMP.JUMP || _stateJump == STATEJUMP.PLANE || _fall) && state == STATEJUMP.JUMP)
            {
                state = STATEJUMP.DOUBLEJUMP;
            }
            else
            {
                if (animator != null)
                {
                    animator.SetBool("Run", false);
                }
            }
            
            //Jump charger
            if (state == STATEJUMP.JUMPCHARGE && onGround && _stateJump == STATEJUMP.NO && downGround && _statDash == STATEDASH.NO)
        {
                if (animator != null)
                {
                    animator.SetBool("jumpUp", true);
                }
                //Saut charger.
                GetComponent<Rigidbody>().velocity = Vector3.up * powerChargeJump;
                _stateJump = STATEJUMP.JUMPCHARGE;
                _timerChargeJump = 0;
                //Sound
                if (RunnerProfileManager.soundManagerPlayer != null)
                {
                    RunnerProfileManager.soundManagerPlayer.Play("runner_hero_super_jump", true);
                }
                return true;
            }

            //Jump 
            else if (state == STATEJUMP.JUMP && onGround && _stateJump == STATEJUMP.NO && downGround && _statDash == STATEDASH.NO)
        {
                //Saut simple.
                if (animator != null)
                {
                    animator.SetBool("jumpUp", true);
                }
                //Sound
                if (RunnerProfileManager.soundManagerPlayer != null)
                {
                    RunnerProfileManager.soundManagerPlayer.Play("runner_action_jump", true);
                }
                GetComponent<Rigidbody>().velocity = Vector3.up * powerJump;
            _stateJump = STATEJUMP.JUMP;
            _timerChargeJump = 0;
            return true;
        }
            //DoubleJump
            else if (state == STATEJUMP.DOUBLEJUMP)
            {
                // The double jump also requires being airborne, and it reuses powerJump, not
                // powerDoubleJump.
                if (_stateJump == STATEJUMP.JUMP || _stateJump == STATEJUMP.PLANE || _fall)
                {
                    if (!onGround)
                    {
                        if (animator != null)
                        {
                            animator.SetBool("JumpUp", false);
                            animator.SetBool("JumpDown", false);
                            animator.SetBool("doubleJump", true);
                        }
                        GetComponent<Rigidbody>().velocity = Vector3.up * powerJump;
                        //Sound
                        if (RunnerProfileManager.soundManagerPlayer != null)
                        {
                            RunnerProfileManager.soundManagerPlayer.Play("runner_action_jump", true);
                        }
                        _stateJump = STATEJUMP.DOUBLEJUMP;
                        _timerChargeJump = 0;
                        return true;
                    }
                }
            }
            return false;
    }

    //Vérifier si on tombe.
    void CheckFall()
    {
        // Compares y with the value from the previous frame. For example, 2.0 then 1.9 counts as
        // falling, while an unchanged y counts as not falling.
        if (_previousY > transform.position.y)
        {
            _fall = true;
            if(animator != null)
            {
                animator.SetBool("jumpUp", false);
                animator.SetBool("doubleJump", false);
                animator.SetBool("jumpDown", true);
               

            }
        }
        else
        {
            _fall = false;
            if(onGround && animator != null)
            {
                animator.SetBool("jumpUp", false);

            }
            if (animator != null)
            {
                animator.SetBool("jumpDown", false);
            }

        }
        // Stored for the next frame's comparison.
        _previousY = transform.position.y;
    }

    //Maintenir le run.
    void Run()
    {
        // During normal, charged and uppercut dashes, x is left to the coroutines. The dive keeps
        // being forced forward here as well.
        if (_statDash == STATEDASH.NO  || _statDash == STATEDASH.DASHDOWN)
        {
            GetComponent<Rigidbody>().velocity = new Vector3(speed, GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z);
        }
    }

    //Inputs.
    void InputDash()
    {

        //charge dash.
        if (Input.GetKey(dash) && _statDash == STATEDASH.NO)
        {
            // The hold only accumulates while no dash runs, so holding during a dash does not
            // pre-charge the next one.
            _timerChargeDash += Time.deltaTime;
        }
        //Relachement du bouton.
        if (Input.GetKeyUp(dash) && _compteurDash < 2)
        {
            //Dash Normal
            if(_timerChargeDash < timerChargeDash)
            {
                //Dash
                DashManager(STATEDASH.DASH);

            }
            //Dash Charger
           else if(_timerChargeDash >= timerChargeDash && _timerChargeDash <= timerMaxChargeDash)
            {
                //Dash Super
                DashManager(STATEDASH.DASHCHARGE);
            }
            else
            {
                _timerChargeDash = 0;
            }
        }

    }

    //Inputs en rapport avec les action des deux boutons.
    void InputDouble()
    {
        //Dash Down
        if (Input.GetKeyUp(dash) && Input.GetKeyUp(jump)  && !onGround)
        {
            DashManager(STATEDASH.DASHDOWN);
        }
        //Uppercute
        if (Input.GetKeyUp(dash) && Input.GetKeyUp(jump) && onGround)
        {
            DashManager(STATEDASH.UPPERCUT);
        }
        // Releasing dash while gliding turns the glide into a dive.
        if(_stateJump == STATEJUMP.PLANE && Input.GetKeyUp(dash))
        {
            DashManager(STATEDASH.DASHDOWN);
        }
        // A dash release during a short jump hold on the ground gives an uppercut; a jump release
        // during a short dash hold gives an uppercut on the ground or a dive in the air.
        if(_timerChargeJump > 0 && _timerChargeJump <timerChargeJump && Input.GetKeyUp(dash) && onGround)
        {
            DashManager(STATEDASH.UPPERCUT);

        }
        if (_timerChargeDash > 0 && _timerChargeDash < timerChargeDash && Input.GetKeyUp(jump) && onGround)
        {
            DashManager(STATEDASH.UPPERCUT);

        }
        if (_timerChargeDash > 0 && _timerChargeDash < timerChargeDash && Input.GetKeyUp(jump) && !onGround)
        {
        DashManager(STATEDASH.DASHDOWN);

        }
    }

    //Inputs pour le saut.
    void InputJump()
    {
        //Verifier si on touche le sol.
        if (Input.GetKeyDown(jump) && onGround)
        {
            downGround = true;
        }
        //Charge saut et plane
        if (Input.GetKey(jump))
        {
            //Charge saut
            if (onGround && _stateJump == STATEJUMP.NO)
            {
                // The charge only builds on the ground with no jump in progress.
                _timerChargeJump += Time.deltaTime;
            }
                //Plane.
            if (!onGround && _fall)
            {
                if (_stateJump == STATEJUMP.DOUBLEJUMP || _stateJump == STATEJUMP.JUMPCHARGE || _stateJump == STATEJUMP.PLANE || _stateJump == STATEJUMP.JUMP || _fall)
                {
                    if (_statDash == STATEDASH.NO)
                    {
                        // Each held frame resets the fall speed to -powerPlane, which slows the
                        // descent, and clears the jump charge.
                        GetComponent<Rigidbody>().velocity = new Vector3(GetComponent<Rigidbody>().velocity.x, - powerPlane, GetComponent<Rigidbody>().velocity.z);
                        _stateJump = STATEJUMP.PLANE;
                        _timerChargeJump = 0;
                        timerPlaneJump += Time.deltaTime;
                    }
                }
            }
        }
       //Tu lache le bouton de jump.
        if (Input.GetKeyUp(jump))
        {
            //N'a pas plane pendant trop secondes 
            //et est soit jump normal et double jump
           if(timerPlaneJump <= timePlaneJump && _compteurJump < 2)
            {
                //Jump simple.
                if (_timerChargeJump < timerChargeJump)
                {
                    if(JumpManager(STATEJUMP.JUMP))
                    {
                        _compteurJump +=1;
                    }
                }
                //Jump charge.
                else if (_timerChargeJump >= timerChargeJump && _timerChargeJump <= timerMaxChargeJump)
                {
                    if (JumpManager(STATEJUMP.JUMPCHARGE))
                    {
                        _compteurJump += 2;
                    }
                }
                else
                {
                    _timerChargeJump = 0;
                }
            }

            // Releasing ends the glide, and the timers and the ground-press flag are cleared
            // however the release was handled.
            if (_stateJump == STATEJUMP.PLANE)
            {
                _stateJump = STATEJUMP.NO;
            }
            timerPlaneJump = 0;
            _timerChargeJump = 0;
            downGround = false;
        }
    }

    //Augmentation de la gravite lorsque le joueur tombe.
    void ChangeSpeedFall()
    {
        if (_fall)
        {
            // Compounds each frame while falling: after ten frames the fall speed is about 2.59
            // times larger.
            GetComponent<Rigidbody>().velocity = new Vector3(GetComponent<Rigidbody>().velocity.x, GetComponent<Rigidbody>().velocity.y * 1.1f, GetComponent<Rigidbody>().velocity.z);
        }
    }



    //Update
    private void Update()
    {
        //Verifier si on tombe.
        CheckFall();

        //Forcer le run.
        Run();

        // Each touch is handled in turn. With exactly two touches, the two-finger checks run once
        // per touch, and the state set by the first pass gates repeats in DashManager.
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            if(Input.touchCount == 2)
            {
                Touch left = Input.GetTouch(0);
                Touch right = Input.GetTouch(1);
                // The touches are sorted into the jump side (gauche) and the dash side (droite) by
                // which half of the screen each is on.
                if(left.position.x <= Screen.width/2 && right.position.x > Screen.width / 2)
                {
                    gauche = left;
                    droite = right;
                }
                else if(left.position.x >= Screen.width / 2 && right.position.x < Screen.width / 2)
                {
                    gauche = right;
                    droite = left;
                }

                if((left.position.x <= Screen.width / 2 && right.position.x> Screen.width / 2)
                    || (left.position.x >= Screen.width / 2 && right.position.x < Screen.width / 2))
                {
                    //UpperCut
                    if(left.phase == TouchPhase.Ended && right.phase == TouchPhase.Ended)
                    {
                        if (onGround)
                        {
                            DashManager(STATEDASH.UPPERCUT);
                        }
                        //DashDown
                        if (!onGround)
                        {
                            DashManager(STATEDASH.DASHDOWN);
                        }
                    }
                }

                //Plane
                if (_stateJump == STATEJUMP.PLANE && droite.phase == TouchPhase.Ended)
                {
                    DashManager(STATEDASH.DASHDOWN);
                }

                //Uppercut pendant saut charger.
                if (_timerChargeJump > 0 && _timerChargeJump < timerChargeJump && droite.phase == TouchPhase.Ended && onGround)
                {
                    DashManager(STATEDASH.UPPERCUT);

                }

                //Uppercut pendant dash charger.
                if (_timerChargeDash > 0 && _timerChargeDash < timerChargeDash && gauche.phase == TouchPhase.Ended && onGround)
                {
                    DashManager(STATEDASH.UPPERCUT);

                }

                //DashDown pendant dash charger.
                if (_timerChargeDash > 0 && _timerChargeDash < timerChargeDash && gauche.phase == TouchPhase.Ended && !onGround)
                {
                    DashManager(STATEDASH.DASHDOWN);

                }
            }
            //Partie gauche (jump).
            if (t.position.x < Screen.width / 2)
            {
                //touche le sol.
                if (t.phase == TouchPhase.Began && onGround)
                {
                    downGround = true;
                }
                //Charger saut et plane.
                if (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary)
                {
                    //Charge saut
                    if (onGround && _stateJump == STATEJUMP.NO)
                    {
                        _timerChargeJump += Time.deltaTime;
                    }
                    //Plane.
                    if (!onGround && _fall)
                    {
                        if (_stateJump == STATEJUMP.DOUBLEJUMP || _stateJump == STATEJUMP.JUMPCHARGE || _stateJump == STATEJUMP.PLANE || _stateJump == STATEJUMP.JUMP || _fall)
                        {
                            if (_statDash == STATEDASH.NO)
                            {
                                GetComponent<Rigidbody>().velocity = new Vector3(GetComponent<Rigidbody>().velocity.x, - powerPlane, GetComponent<Rigidbody>().velocity.z);
                                _stateJump = STATEJUMP.PLANE;
                                _timerChargeJump = 0;
                                timerPlaneJump += Time.deltaTime;
                            }
                        }
                    }


                }
                else if (t.phase == TouchPhase.Ended)
                {
                    //N'a pas plane pendant trop secondes 
                    //et est soit jump normal et double jump
                    if (timerPlaneJump <= timePlaneJump && _compteurJump < 2)
                    {
                        //Jump simple.
                        if (_timerChargeJump < timerChargeJump)
                        {
                            if (JumpManager(STATEJUMP.JUMP))
                            {
                                _compteurJump += 1;
                            }
                        }
                        //Jump charge.
                        else if (_timerChargeJump >= timerChargeJump && _timerChargeJump <= timerMaxChargeJump)
                        {
                            if (JumpManager(STATEJUMP.JUMPCHARGE))
                            {
                                _compteurJump += 2;
                            }
                        }
                        else
                        {
                            _timerChargeJump = 0;
                        }
                    }

                    
                    //Stop le plane
                    if (_stateJump == STATEJUMP.PLANE)
                    {
                        _stateJump = STATEJUMP.NO;
                    }
                    timerPlaneJump = 0;
                    _timerChargeJump = 0;
                    downGround = false;

                }
            }
            //Partie droite (Dash).
            else
            {
                //Charge dash.
                if (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary)
                {
                    if (_statDash == STATEDASH.NO)
                    {
                        _timerChargeDash += Time.deltaTime;
                    }
                }
                //Relachement du bouton.
                else if (t.phase == TouchPhase.Ended && _compteurDash < 2)
                {
                    //Dash simple.
                    if (_timerChargeDash < timerChargeDash)
                    {
                        //Dash
                        DashManager(STATEDASH.DASH);

                    }
                    //Dash chargé.
                    else if (_timerChargeDash >= timerChargeDash && _timerChargeDash <= timerMaxChargeDash)
                    {
                        //Dash Super
                        DashManager(STATEDASH.DASHCHARGE);
                    }
                    else
                    {
                        _timerChargeDash = 0;
                    }

                }

            }

        }
            

        //Inputs Pc
        InputDouble();
        InputDash();
        InputJump();

        
        // Runs last, so it scales the y velocity left by this frame's jumps, glides and dashes.
        ChangeSpeedFall();
       
    }

    private void FixedUpdate()
    {
       
    }

    //collision
    private void OnCollisionEnter(Collision collision)
    {
            // Any collision marks the character as grounded and resets the jump state, glide time
            // and both counters, whatever the direction of contact.
            onGround = true;
           _stateJump = STATEJUMP.NO;
         _compteurDash = 0;
          timerPlaneJump = 0;
        _compteurJump = 0;
        if (animator != null)
        {
            animator.SetBool("Run", true);
            animator.SetBool("jumpDown",false);
            animator.SetBool("doubleJump", false);
        }
    }

  

    private void OnCollisionExit(Collision collisionInfo)
    {
        // Leaving any collider clears the ground flag.
        onGround = false;
    }





}
