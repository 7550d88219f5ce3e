/*
 * Handles the runner's contact with the level: ground detection by downward rays, falling into
 * holes, running into ground blocks, pickups, spikes, enemies, switches and the end of the level.
 * Each frame Update refreshes ray origins from the BoxCollider bounds and casts the ground rays,
 * then watches for the player passing playerManager.endPosition, plays the victory clip and,
 * outside a daily quest course, calls Win once it ends, which stores a TrackRecord and unlocks the
 * level. FixedUpdate handles holes, OnTriggerEnter routes pickups and hazards by tag, and
 * OnCollisionEnter handles block edges. IsEnd, isWin and invulnerable gate these paths: after
 * IsEnd, triggers are ignored and FixedUpdate keeps the player invulnerable.
 */
#region

using UnityEngine;
using System.Collections.Generic;
using static XMLStructure.RunnerProfile;

#endregion

public class PlayerCollision : MonoBehaviour
{
    #region Raycast Contact

    private const float skinWidth = 0.15f;
    /// <summary>
    /// Both counts are clamped to at least 2 in CalculateRaySpacing; only verticalRayCount drives
    /// the ground rays.
    /// </summary>
    public int horizontalRayCount = 4; // Nombre de rayon horizontal lancés
    public int verticalRayCount = 4;
    // Vertical Rays

    #endregion

    private RunnerManager playerController;
    private PlayerManager playerManager;
    public GameObject screenEnd;
    public GameObject inGame;
    public LayerMask collisionMask;

    #region Raycast Vector3

    // -- Raycast Handler
    private float horizontalRaySpacing;
    private float verticalRaySpacing;
    private BoxCollider mcollider;
    private RaycastOrigins raycastOrigins;

    #endregion

    #region Invulnerabilité

    //Variable qui Précise si le joeur peut prendre des dégats ou non
    public bool invulnerable = false;
    public RunnerProfileManager refProfileManager;


    // -- Heart
    public float YMinBeforeDie = 0.4f;
    /// <summary>
    /// Passed to every TakeDamage call; after the first heart pickup it holds that heart object,
    /// which follows the player.
    /// </summary>
    public GameObject mHeart;

    // -- FX object
    public GameObject FXCoins;
    public GameObject FXHit;
    /// <summary>
    /// Instance ID of the last coin collected, so a second trigger from the same coin before its
    /// destruction is ignored.
    /// </summary>
    private int id;
    private Rigidbody myRigidbody;

    #endregion

    #region Is End

    public bool IsEnd
    {
        get;
        set;
    }

    public bool AnimVictoryInProgress
    {
        get;
        set;
    }

    /// <summary>
    /// Set once the victory animation has finished; Update then stops after the ground rays, so the
    /// end-of-level checks don't repeat.
    /// </summary>
    public bool isWin
    {
        get;
        set;
    }

    #endregion

    #region Raycast Surface

    // -- Raycast Origins
    private struct RaycastOrigins
    {
        public Vector3 topLeft, topRight;
        public Vector3 bottomLeft, bottomRight; // Les Quatres coins
    }

    #endregion

    #region On Start

    void Start()
    {
        playerController = GetComponent<RunnerManager>();
        playerManager = GetComponent<PlayerManager>();
        mcollider = GetComponent<BoxCollider>();
        myRigidbody = GetComponent<Rigidbody>();
        // Spacing is measured once from the collider bounds at Start; later size changes are not
        // picked up.
        CalculateRaySpacing(); // Calcul Espacement entre chaque rayon pour raycasting
    }

    #endregion

    void OnEnable()
    {
        // OnEnable runs before Start on the first enable, and each re-enable clears
        // invulnerability and removes any carried heart.
        invulnerable = false;

        Destroy(mHeart);
    }

    void Update()
    {
        // Origins come from the current bounds, so they must be refreshed before the ground rays
        // are cast.
        UpdateRaycastOrigins(); // Must Update pos des rayons selon position  du personnage
        VerticalCollisions();

        if (isWin)
            return;

        // Crossing endPosition starts the end sequence once; from then on FixedUpdate sets
        // invulnerable and OnTriggerEnter ignores every trigger.
        if ((transform.position.x > playerManager.endPosition) && !IsEnd)
        {
            IsEnd = true;

            // The jingle and the music pause run only when soundManagerFx exists, even though they
            // go through the player and music managers.
            if (RunnerProfileManager.soundManagerFx != null)
            {
                RunnerProfileManager.soundManagerPlayer.Play("jingle_victory", true);
                RunnerProfileManager.musicManager.Pause();
            }

            if (inGame != null)
            {
                inGame.SetActive(false);

                // The end-of-level flag and the camera handler are only switched off when an
                // in-game UI object is assigned.
                playerManager.endLevel = true;
                Camera.main.GetComponent<RunnerHandler>().HandlerActivate = false;
            }
        }

        if (IsEnd)
        {
            // The end sequence waits, frame after frame, while FXDash is null.
            if (playerManager.myRunnerManager.FXDash == null)
            {
                return;
            }

            // Requires an AnimIsEnded component on the animator's object; its IsEnded flag marks
            // the victory clip as finished.
            if (playerController.animator.gameObject.GetComponent<AnimIsEnded>().IsEnded)
            {
                isWin = true;

                // With a daily quest course loaded, Win is not called here, though isWin is still
                // set and stops further end checks.
                if (playerManager.RDM == null || playerManager.RDM.currentDailyQuest == null || playerManager.RDM.currentDailyQuest.Course == null)
                {
                    Win();
                }
            }
            else
            {
                if (playerController.onGround && !AnimVictoryInProgress)
                {
                    // The guard flag makes the victory clip start only once, and only after
                    // landing; layer 8 is raised to full weight so the clip shows.
                    AnimVictoryInProgress = true;
                    playerController.animator.SetLayerWeight(8, 1);
                    playerController.animator.Play("victory");
                }
            }
        }
    }

    // Fixed Update Handler
    void FixedUpdate()
    {
        if (IsEnd)
        {
            invulnerable = true;
        }

        // Below y 0.5 the player counts as being in a hole.
        if (transform.position.y < 0.5f)
        {
            if (playerManager.life >= 0)
            {
                // Descends automatically if player in hole
                mcollider.enabled = false;
                // With the collider off the player falls through; when OndashDown returns true the
                // player is instead placed back at y 1.
                if (playerController.OndashDown())
                {
                    Vector3 pos = transform.position;
                    pos.y = 1f;
                    transform.position = pos;
                }
            }

            // Damage is applied on each fixed tick the player stays below 0.5 without
            // invulnerability, not once per fall.
            if (!invulnerable)
                playerManager.TakeDamage(mHeart);
        }
    }

    // Horizontal Collision
    private void HorizontalCollisions()
    {
        float speed = (myRigidbody.velocity.x * 0.05f) * 0.5f;

        if (speed > 0.7f)
        {
            speed = 0.7f;
        }

        if (speed == 0)
        {
            speed = 0.1f;
        }
        Vector3 mposinit = raycastOrigins.bottomRight; // Debut du rayon
        RaycastHit hit;
        if (Physics.Raycast(mposinit, Vector3.right, out hit, speed, collisionMask)) // Organisation des rayons
        {
            float hitDistance = hit.point.y;

            if (((0.52f) - hitDistance) < 0.3f)
            {
                transform.Translate(0, (0.52f) - hitDistance, 0);
            }
            else
            {
                playerManager.TakeDamage(mHeart); // Vient taper le mur trop haut pour enjamber - Dégats
                mcollider.enabled = false;
            }
        }
    }


    //Collision sur la verticale (sol du circuit)
    private void VerticalCollisions()
    {
        // Mathf.Sign of a negative constant is -1, so every ground ray points straight down.
        float directionY = Mathf.Sign(-0.1f);

        float rayLength = 0.5f;

        for (int i = 0; i < verticalRayCount; i++)
        {
            Vector3 mVRay = raycastOrigins.bottomLeft;

            // Rays are spread evenly from the left edge across the width: with 4 rays and a
            // collider 0.9 wide the spacing is 0.3, and rays start at +0, +0.3, +0.6 and +0.9.
            mVRay += Vector3.right * (verticalRaySpacing * i);

            RaycastHit hit;

            if (Physics.Raycast(mVRay, Vector3.up * directionY, out hit, rayLength, collisionMask))
            {
                // Each hit shortens the length for later rays; a hit at 0.3 limits the remaining
                // rays to 0.3, so they only count closer ground.
                rayLength = hit.distance;
                if (rayLength < 0.2f)
                {
                    // Within 0.2 of ground the runner counts as landed; this can run several times
                    // in one frame, once per close ray.
                    playerController.ResetStatus();
                }
            }
        }
    }

    private void UpdateRaycastOrigins()
    {
        Bounds bounds = mcollider.bounds;
        // Origins sit in the z = 0 plane; the left origin is raised slightly and the right one is
        // moved 0.01 inward from the edge.
        raycastOrigins.bottomLeft = new Vector3(bounds.min.x, bounds.min.y + 0.0001f, 0);
        raycastOrigins.bottomRight = new Vector3(bounds.max.x - 0.01f, bounds.min.y, 0);
        raycastOrigins.topLeft = new Vector3(bounds.min.x, bounds.max.y, 0);
        raycastOrigins.topRight = new Vector3(bounds.max.x, bounds.max.y, 0);
    }

    private void CalculateRaySpacing()
    {
        Bounds bounds = mcollider.bounds;


        // At least 2 rays keeps the divisor (count - 1) from reaching zero; 4 rays over a height
        // of 1.2 give a spacing of 0.4.
        horizontalRayCount = Mathf.Clamp(horizontalRayCount, 2, int.MaxValue);
        verticalRayCount = Mathf.Clamp(verticalRayCount, 2, int.MaxValue);

        horizontalRaySpacing = bounds.size.y / (horizontalRayCount - 1);
        verticalRaySpacing = bounds.size.x / (verticalRayCount - 1);
    }


    void OnTriggerEnter(Collider collider)
    {
        if (collider.GetInstanceID() == id)
            return;

        if (IsEnd)
            return;

        if (collider.tag == "coin")
        {
            id = collider.GetInstanceID();
            // The collider is disabled at once because Destroy only takes effect at the end of the
            // frame, which could otherwise allow a second pickup.
            collider.enabled = false;
            if (RunnerProfileManager.soundManagerFx != null)
            {
                RunnerProfileManager.soundManagerFx.Play("runner_collect_coin", true);
            }
            playerManager.coins++;

            if (gameObject.GetComponent<AudioSource>() != null)
            {
                gameObject.GetComponent<AudioSource>()
                    .PlayOneShot(gameObject.GetComponent<AudioSource>().clip);
            }
            // A coin under a parent named "superCoin" is removed from that SuperCoin's list and
            // lowers its value, so a value of 5 with two coins taken singly drops to 3.
            if (collider.transform.parent.name == "superCoin")
            {
                collider.transform.parent.GetComponent<SuperCoin>().coins.Remove(collider.transform);
                collider.transform.parent.GetComponent<SuperCoin>().valueSuperCoin--;
            }
            playerManager.listCoins.Remove(collider.gameObject);

            Instantiate(FXCoins, collider.transform.position, Quaternion.identity);
            Destroy(collider.gameObject);
        }
        else
        {
            if (collider.tag == "SuperCoin")
            {
                if (RunnerProfileManager.soundManagerFx != null)
                {
                    RunnerProfileManager.soundManagerFx.Play("runner_collect_super_coin", true);
                }

                // Adds the remaining value, then drops every child coin and the super coin itself
                // from listCoins before destroying it.
                playerManager.coins += collider.GetComponent<SuperCoin>().valueSuperCoin;
                for (int i = 0; i < collider.transform.childCount; i++)
                {
                    playerManager.listCoins.Remove(collider.transform.GetChild(i).gameObject);
                }

                playerManager.listCoins.Remove(collider.gameObject);
                Instantiate(FXCoins, collider.transform.position, Quaternion.identity);
                Destroy(collider.gameObject);
            }
            else
            {
                // While invulnerable, a spike falls through the else chain and matches none of the
                // later tags, so nothing happens.
                if (collider.tag == "pique" && !invulnerable)
                {
                    // A dash with the boxing glove destroys the spike instead of costing damage.
                    if (playerController.DashActive() && playerManager.boxingGlove)
                    {
                        Instantiate(FXHit, collider.transform.position, Quaternion.identity);
                        Destroy(collider.gameObject);
                    }
                    else
                    {
                        playerManager.TakeDamage(mHeart);
                    }
                }
                else
                {
                    if (collider.tag == "enemy" || collider.tag == "SuperEnemy")
                    {
                        //Si le Joueur ( non Invulnerable ) touche un monstre..
                        if (!invulnerable)
                        {
                            //.. Soit le dash est Actif
                            if (playerController.DashActive() && playerManager.boxingGlove)
                            {
                                // Enemies carrying tokens (jeton > 0) get a distinct kill sound;
                                // their tokens are added to the coin count either way.
                                if (RunnerProfileManager.soundManagerFx != null && collider.GetComponent<EnemyInfo>().jeton > 0)
                                {
                                    // The dash-kill sounds here play only when soundManagerFx
                                    // exists, like the other sound calls.
                                    RunnerProfileManager.soundManagerFx.Play("runner_kill_enemy_coin");
                                }
                                else if (RunnerProfileManager.soundManagerFx != null)
                                {
                                    RunnerProfileManager.soundManagerFx.Play("runner_kill_enemy");
                                }

                                playerManager.coins += collider.GetComponent<EnemyInfo>().jeton;
                                Instantiate(FXHit, collider.transform.position, Quaternion.identity);
                                collider.GetComponent<EnemyInfo>().Dead();
                            }
                            else
                            {
                                //..Soit Il a transformé l'ennemie(collider)
                                //Des Lors on peut le tue si on le touche latéralement
                                if (playerController.DashActive())
                                {
                                    // Without the glove, a dash kills only an enemy not
                                    // transformed by its Interrupter; touching a transformed one
                                    // hurts the player.
                                    if (collider.GetComponent<EnemyInfo>().currentTransformation == false)
                                    {
                                        if (RunnerProfileManager.soundManagerFx != null)
                                        {
                                            RunnerProfileManager.soundManagerFx.Play("runner_kill_enemy", true);
                                        }
                                        playerManager.coins += collider.GetComponent<EnemyInfo>().jeton;
                                        Instantiate(FXHit, collider.transform.position + new Vector3(-0.19f, 0.57f, 0f),
                                            Quaternion.identity);
                                        collider.GetComponent<EnemyInfo>().Dead();
                                    }
                                    else
                                    {
                                        // The enemy's collider is turned off along with the
                                        // damage, so the same enemy cannot trigger another hit.
                                        collider.GetComponent<BoxCollider>().enabled = false;

                                        //..Sinon on se fait crame
                                        playerManager.TakeDamage(mHeart);
                                        collider.GetComponent<EnemyInfo>().Hit_Drone();
                                    }
                                }
                                else
                                {
                                    //..Sinon on se fait crame
                                    collider.GetComponent<BoxCollider>().enabled = false;

                                    //..Sinon on se fait crame
                                    playerManager.TakeDamage(mHeart);
                                    collider.GetComponent<EnemyInfo>().Hit_Drone();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (collider.tag == "life")
                        {
                            if (mHeart != null)
                            {
                                // A carried heart only restores life when it is named
                                // "gheart(Clone)"; otherwise the pickup is left untouched. With
                                // life 1 or 2, the heart child at that index is reset to "New
                                // State" before the life is added.
                                if (mHeart.name == "gheart(Clone)")
                                {
                                    //ajoute une vie au joueur et prend en charge que le coeur gameplay disparaisse
                                    if (playerManager.life == 1)
                                    {
                                        mHeart.transform.GetChild(0).GetChild(1).gameObject
                                            .GetComponent<Animator>()
                                            .Play("New State");
                                    }

                                    if (playerManager.life == 2)
                                    {
                                        mHeart.transform.GetChild(0).GetChild(2).gameObject
                                            .GetComponent<Animator>()
                                            .Play("New State");
                                    }

                                    playerManager.AddLife(1);
                                    Destroy(collider.gameObject);
                                    if (RunnerProfileManager.soundManagerFx != null)
                                    {
                                        RunnerProfileManager.soundManagerFx.Play("runner_collect_heart", true);
                                    }
                                }
                            }
                            else
                            {
                                if (RunnerProfileManager.soundManagerFx != null)
                                {
                                    RunnerProfileManager.soundManagerFx.Play("runner_collect_heart", true);
                                }

                                // First heart: it starts following the player, cannot trigger
                                // again, adds a life and becomes mHeart.
                                collider.GetComponent<RunnerHeart>().follow = true;
                                collider.GetComponent<BoxCollider>().enabled = false;
                                playerManager.AddLife(1);
                                mHeart = collider.gameObject;
                                // Moves the heart two levels up in the hierarchy, out from under
                                // its original parent.
                                collider.transform.parent = collider.transform.parent.parent.parent;
                            }
                        }
                        else
                        {
                            if (collider.tag == "interrupter")
                            {
                                if (RunnerProfileManager.soundManagerFx != null)
                                {
                                    RunnerProfileManager.soundManagerFx.Play("runner_collect_switch", true);
                                }

                                collider.GetComponent<Interrupter>().SwitchButton();
                                // Disabling the switch's collider after toggling stops this
                                // trigger from reaching it again while it stays disabled.
                                collider.GetComponent<BoxCollider>().enabled = false;
                            }
                        }
                    }
                }
            }
        }
    }


    public void OnCollisionEnter(Collision collision)
    {
        if (invulnerable)
            return;

        // Only colliders whose name contains "Ground" count, and nothing happens while
        // invulnerable.
        if (collision.collider.name.Contains("Ground"))
        {
            if (mcollider.bounds.min.y <= collision.collider.bounds.max.y)
            {
                // The check applies only when the player's center is left of the block's left edge
                // plus 0.1, that is, when running into its leading side.
                if (mcollider.bounds.center.x < collision.collider.bounds.min.x + 0.1f)
                {
                    // With YMinBeforeDie 0.4 and a block top at 1.0, feet at 0.5 are below 0.6 and
                    // cost damage, with the collider turned off.
                    if (mcollider.bounds.min.y < collision.collider.bounds.max.y - YMinBeforeDie)
                    {
                        // player to dead.
                        playerManager.TakeDamage(mHeart);
                        mcollider.enabled = false;
                    }
                    else
                    {
                        // Feet at 0.8 on a block top at 1.0 lift the player by (1.0 - 0.8) * 1.1 =
                        // 0.22, ending 0.02 above the top.
                        float distanceToY = (collision.collider.bounds.max.y - mcollider.bounds.min.y) * 1.1f;
                        transform.Translate(0, distanceToY, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Making the body kinematic stops physics from moving the player further. The end screen is
    /// shown only without a daily quest course, but the track record and unlock are saved in every
    /// case.
    /// </summary>
    protected void Win()
    {
        //if the player win, we want him to stop (not move) and run the event victory when he touch the end
        myRigidbody.isKinematic = true;

        if (playerManager.RDM == null || playerManager.RDM.currentDailyQuest == null ||
            playerManager.RDM.currentDailyQuest.Course == null)
        {
            screenEnd.SetActive(true);
            playerManager.loader.screenEnd.GetComponent<runnerWinScreen>()
                .start_Win(playerManager.coins, playerManager.rewardsLevel);
        }

        TrackRecord trackRecord = new TrackRecord();

        trackRecord.Course = playerManager.world.ToString();
        trackRecord.Index = playerManager.level.ToString();
        trackRecord.BestScore = playerManager.coins;

        trackRecord.Rewards = new List<Reward>();

        // One Reward per entry in rewardsLevel, in the same order; validate is set true only when
        // coins reach minCoin, so thresholds 10, 20 and 30 with 25 coins mark the first two.
        for (int i = 0; i < playerManager.rewardsLevel.Count; i++)
        {
            Reward reward = new Reward();

            if (playerManager.coins >= playerManager.rewardsLevel[i].minCoin)
            {
                reward.validate = true;
            }

            trackRecord.Rewards.Add(reward);
        }
        refProfileManager.UpdateRunnerProfile(trackRecord, null);
        refProfileManager.Unlock(playerManager.world, playerManager.level);
    }
}
