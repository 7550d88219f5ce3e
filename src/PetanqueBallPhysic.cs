/*
 * Reacts to a petanque ball's physics collisions. Contact with the floor marks the ball grounded.
 * Contact with an edge or "ground" puts the ball out of play, except for the jack during a
 * tutorial, which is pushed back instead. Contact with another ball's coating plays a hit sound
 * and reports where the balls touched. BallOut stays true until Reset clears it.
 */
using System;
using UnityEngine;

public class PetanqueBallPhysic : BallPhysic
{
    public Animator FxFume;
    private Vector3 center;
    public bool BallOut { get; set; }

    public override void Reset()
    {
        base.Reset();
        // Cleared after the base reset so a ball that went out earlier can be played again.
        BallOut = false;
    }

    protected override void OnCollisionEnter(Collision collision)
    {
        // vers le sol:
        if (collision.collider.gameObject.name == "Floor")
        {
            OnGround = true;
            ResetCircle(((PetanqueManager)(mGM)).PrecisionCircle);

            if (AManager != null)
            {
                AManager.Play("hit_floor", true);
            }
        }
        // vers les bords du terrain:
        if (collision.collider.gameObject.name.Contains("edge") || collision.collider.gameObject.name == "ground")
        {
            //vers la gauche/droite
            if (transform.name == "Jack" && ((PetanqueManager)(mGM)).PTM.IsTutorial)
            {
                // The three collision checks are separate ifs, so one contact can match several.
                // Here the tutorial jack moves 1 unit along x away from the edge, and 1 unit back
                // along z when the edge lies ahead of it.
                if (collision.collider.gameObject.transform.position.x > transform.position.x)
                {
                    transform.position = new Vector3(transform.position.x - 1f, transform.position.y, transform.position.z);
                }
                else if (collision.collider.gameObject.transform.position.x < transform.position.x)
                {
                    transform.position = new Vector3(transform.position.x + 1f, transform.position.y, transform.position.z);
                }

                //vers le haut
                if (collision.collider.gameObject.transform.position.z > transform.position.z)
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - 1f);
                }
            }
            else
            {
                if (FxFume != null)
                {
                    FxFume.transform.position = transform.position;
                    FxFume.gameObject.SetActive(true);
                }
                ResetCircle(((PetanqueManager)(mGM)).PrecisionCircle);
                // PetanqueIAManager.PlayerInArea only counts balls tagged "InGame", so once a ball
                // is tagged "Out" it no longer counts there.
                gameObject.tag = "Out";
                BallOut = true;
                if (AManager != null)
                {
                    AManager.Play("ball_out", true);
                }
            }
        }
        if (collision.collider.material.name.Contains("coating_ball"))
        {
            if (AManager != null)
            {
                if (collision.collider.transform.name == "Jack")
                {
                    AManager.Play("hit_jack", true);
                }
                else
                {
                    AManager.Play("hit_ball", true);
                }
            }
            if (mGM.pM != null)
            {
                // Only the first contact point is passed on, and the call is skipped when no pM is
                // set.
                mGM.pM.LaunchCollision(collision.contacts[0].point);
            }
        }
    }

    protected override void LaunchCoroutineCanStopMove()
    {
        StartCoroutine(canStopMove(0.25f));
    }
}
