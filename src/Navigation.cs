/*
 * Moves an object in local space toward a destination by a fixed step each physics tick and picks
 * its facing animation from the travel direction. SetDestination stores a target; FixedUpdate sees
 * it is more than 0.1 away, calls Init once to fix a normalized direction, then adds direction *
 * speed each tick until within 0.1, where it snaps, clears initialize and raises OnDestination.
 * Movement is skipped while the player's menu is open. Interrupter zeroes speed to stop the object
 * and copies saveSpeed back to resume it.
 */
#region

using UnityEngine;

#endregion

public class Navigation : MonoBehaviour
{
    #region Handlers Movement

    // --- Speed Variables
    public float speed;
    public float saveSpeed;
    private float velocity;

    // --- Destinatation
    private Vector3 destination;
    private Vector3 direction;
    /// <summary>
    /// True while a leg is under way; cleared on arrival so the next destination triggers a fresh
    /// Init.
    /// </summary>
    private bool initialize;

    // ---- Acces
    private EnemyInfo eI;
    private PlayerManager player;

    #endregion


    #region Events

    /// <summary>
    /// Raised on every tick the object sits at its destination, not once per arrival, until a new
    /// destination moves it away.
    /// </summary>
    public event System.Action OnDestination; // Event On Destination Till Directional Point

    #endregion


    #region Start

    void Start()
    {
        // Starting at the current position means nothing moves until SetDestination supplies
        // another point.
        destination = transform.localPosition; // IN - Local Position
        initialize = false;
            //when object switch on.. initialize the "initialize" (bool) in order to move on the circuit
        saveSpeed = speed;
        eI = GetComponent<EnemyInfo>();
        // Needs an object tagged "Player" carrying PlayerManager when Start runs, otherwise the
        // lookup throws.
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerManager>();
    }

    #endregion


    #region Update

    void FixedUpdate()
    {
        //Verifie si le joueur a activé le pause menu ou non
        if (player.onMenu)
            return;

        if (Vector3.Distance(destination, transform.localPosition) > 0.1f)
        {
            if (!initialize)
            {
                // The heading is fixed here for the whole leg; a destination set mid-leg keeps the
                // old heading until arrival clears initialize.
                Init(); // Initialize Navigation Here
            }
        }
        else
        {
            initialize = false;
            transform.localPosition = destination;

            //Event On Destination
            if (OnDestination != null)
                OnDestination();
        }


        //Inverse la position en X des enemis afin d'avoir une orientation similaire
        if (direction.x > 0f)
        {
            // Objects without EnemyInfo only get their scale flipped, with no animation change.
            if (eI != null)
            {
                if (direction.y > 0)
                {
                    eI.SetAnimation("leftUp");
                }
                if (direction.y < 0)
                {
                    eI.SetAnimation("leftDown");
                }
                if (direction.y == 0)
                {
                    eI.SetAnimation("left");
                }
            }
            // Rightward travel reuses the "left" animations mirrored by a negative X scale; this
            // forces scale X to exactly -1 or 1 whatever its original size.
            transform.localScale = new Vector3(-1, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            if (direction.x < 0f)
            {
                if (eI != null)
                {
                    if (direction.y > 0)
                    {
                        eI.SetAnimation("leftUp");
                    }
                    if (direction.y < 0)
                    {
                        eI.SetAnimation("leftDown");
                    }
                    if (direction.y == 0)
                    {
                        eI.SetAnimation("left");
                    }
                }

                transform.localScale = new Vector3(1, transform.localScale.y, transform.localScale.z);
            }
            else
            {
                // Purely vertical travel leaves the current X scale, so the object keeps its last
                // horizontal facing.
                if (direction.y > 0f)
                {
                    if (eI != null)
                    {
                        eI.SetAnimation("up");
                    }
                }
                else
                {
                    if (direction.y < 0f)
                    {
                        if (eI != null)
                        {
                            eI.SetAnimation("down");
                        }
                    }
                }
            }
        }

        if (initialize)
        {
            Vector3 pos = transform.localPosition;

            // speed is distance per fixed tick, not per second: 0.05 at a 0.02 s fixed step gives
            // 2.5 units per second. Arrival is detected only when a step lands within 0.1, so
            // speed must stay small enough for that.
            pos += direction * speed;
            transform.localPosition = pos;
        }
    }

    #endregion

    #region Initialize Navigation

    void Init()
    {
        direction = (destination - transform.localPosition).normalized;
        // Calcul direction - normalized 
        initialize = true; // Set Initialize to true		
    }

    #endregion

    #region Get Directions Transforms

    public void SetDestination(Transform dest)
    {
        // Takes the local position, so the point matches this object's coordinates only when both
        // transforms share the same parent frame.
        this.destination = dest.localPosition; // IN - Local position 
    }

    #endregion
}
