/*
 * Laser aim power-up. While it is active, DrawAim places the aim image at the ball and stretches
 * it along the horizontal shot direction. The image reaches the first collider hit within 100
 * units, or distanceAim when nothing is hit. Stop hides the image and resets its scale, and Update
 * keeps the button interactable only while uses remain.
 */
using UnityEngine;

public class PowerUpAim : PowerUpManager {

    public GameObject AimImage;

    public bool drawAim = false;

    public float thickness = 10f;
    public float distanceAim = 30f;

    public override void Used()
    {
        base.Used();
        AManager.Play("laser", true);
    }

    public void DrawAim(Transform ball, Vector3 forward)
    {
        AimImage.transform.position = ball.position;
        // Zeroing y keeps the aim horizontal, and the raycast below uses this flattened direction
        // too.
        forward.y = 0f;
        AimImage.transform.forward = forward.normalized;

        RaycastHit hit;
        if (Physics.Raycast(ball.position, forward, out hit, 100f))
        {
            // The z scale becomes the distance to the hit point; for example, a wall 7 units away
            // gives a z scale of 7.
            AimImage.transform.localScale = new Vector3(AimImage.transform.localScale.x, AimImage.transform.localScale.y, ((hit.point - AimImage.transform.position).magnitude));
        }
        else
        {
            AimImage.transform.localScale = new Vector3(AimImage.transform.localScale.x, AimImage.transform.localScale.y, distanceAim);
        }
    }

    protected override void Play()
    {
        drawAim = true;
        AimImage.SetActive(true);
        AManager.Play("laser", true);
    }

    protected override void Stop()
    {
        base.Stop();
        drawAim = false;
        AimImage.transform.localScale = Vector3.one;
        AimImage.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();
        if (nbAvailable == 0)
        {
            PowerUpButton.interactable = false;
        }
        else
            PowerUpButton.interactable = true;
    }
}
