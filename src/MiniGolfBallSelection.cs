/*
 * Places a selection image over the ball's screen position and keeps it upright. Its size is twice
 * radius on each side, so a radius of 20 gives a 40 by 40 image.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniGolfBallSelection : MonoBehaviour
{
	public GameObject BallSelection;
    public float radius;

	public void DrawSelection(Transform ballPosition)
	{
		BallSelection.GetComponent<Image>().rectTransform.position = Camera.main.WorldToScreenPoint(ballPosition.position);
		BallSelection.transform.up = Vector3.up;
		BallSelection.GetComponent<Image>().rectTransform.sizeDelta = new Vector2(radius*2f, radius * 2f);
	}

}
