/*
 * Magnet power-up that pulls the ball toward the hole's end point. Play activates the pull and
 * places a feedback object above the end point, offset by the loader's MagnetOffset. Once the game
 * reaches the move phase, Update adds an impulse toward the end point each frame while the ball is
 * near enough horizontally and vertically. Stop ends the pull and hides the feedback.
 */
using UnityEngine;

public class PowerUpMagnet : PowerUpManager {

	public MiniGolfManager mGM;

	public GameObject FeedBack;

	public float CoefficientPull;
	public bool addForce;

    private float originalYPos;

    public float DeltaPull = 2f;

    public override void Used()
    {
        base.Used();
        AManager.Play("magnet", true);
    }

    protected override void Play()
    {
        addForce = true;
        if (FeedBack != null)
        {
            Vector3 posFeedBack = mGM.cST.EndPoint.transform.position;
            posFeedBack.y += mGM.loader.MagnetOffset;
            FeedBack.transform.position = posFeedBack;
            // The x and z scale become twice DeltaPull, for example 4 with the default of 2.
            FeedBack.transform.localScale = new Vector3(DeltaPull * 2, FeedBack.transform.localScale.y, DeltaPull * 2);
            FeedBack.SetActive(true);
        }
        AManager.Play("magnet", true);
    }

    protected override void Stop()
    {
        base.Stop();
        addForce = false;
        if (FeedBack != null)
            FeedBack.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();

        // The button is enabled only while uses remain.
        if (PowerUpButton != null)
        {
            if (nbAvailable == 0)
            {
                PowerUpButton.interactable = false;
            }
            else
                PowerUpButton.interactable = true;
        }

		// Nothing is pulled until the ball and end point exist and the phase is OnMovePhase or
		// later in the enum order.
		if (mGM == null || mGM.cST == null || mGM.cST.EndPoint == null || mGM.Ball == null || mGM.CurrentGamePhase < MiniGolfManager.GamePhase.OnMovePhase)
			return;

        // The squared vertical gap must be under 0.25, so the ball must be within 0.5 units in
        // height. For example, a gap of 0.4 gives 0.16 and passes, while 0.6 gives 0.36 and fails.
        if (FeedBack != null && FeedBack.activeSelf && Vector3.Distance(mGM.Ball.transform.position, FeedBack.transform.position) < DeltaPull && addForce
            && (mGM.Ball.transform.position.y - FeedBack.transform.position.y) * (mGM.Ball.transform.position.y - FeedBack.transform.position.y) < 0.25f)
        {
            // The magnet sound restarts only when the current clip's name does not contain
            // "magnet".
            if (AManager != null && !AManager.ASource.clip.name.Contains("magnet"))
                AManager.Play("magnet", true);
            // The direction is normalized, so each frame's impulse has magnitude CoefficientPull
            // whatever the distance.
            mGM.Ball.GetComponent<Rigidbody>().AddForce((mGM.cST.EndPoint.transform.position - mGM.Ball.transform.position).normalized * CoefficientPull, ForceMode.Impulse);
        }
        else
        {
		    // Fallback measured from the end point itself, used when the feedback object is
		    // missing, inactive or out of range.
		    if (Vector3.Distance(mGM.Ball.transform.position, mGM.cST.EndPoint.transform.position) < DeltaPull && addForce)
		    {
                if ((mGM.Ball.transform.position.y - mGM.cST.EndPoint.transform.position.y) * (mGM.Ball.transform.position.y - mGM.cST.EndPoint.transform.position.y) < 0.25f)
                    mGM.Ball.GetComponent<Rigidbody>().AddForce((mGM.cST.EndPoint.transform.position - mGM.Ball.transform.position).normalized * CoefficientPull, ForceMode.Impulse);
		    }
        }
	}
}
