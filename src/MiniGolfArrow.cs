/*
 * Draws an aiming arrow in screen space between the ball and a raycast hit point. It rotates the
 * arrow along that line, tints it from the gradient and stretches it to the distance while power
 * is below 1. Reset hides the arrow and sets its tint back to the gradient's start colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniGolfArrow : MonoBehaviour
{
	public GameObject ArrowImage;
	public float thickness;
	public Gradient grad;
	public void DrawArrow(Transform ballPosition, RaycastHit obj, float currentPowerPercent, float currentGradientPercent, bool minigolfWay = true)
	{
		
		Vector3 pivotPoint = Camera.main.WorldToScreenPoint(ballPosition.position);
		Vector3 target = Camera.main.WorldToScreenPoint(obj.point);

		Vector3 Direction = pivotPoint - target;
		Direction.z = 0;
		float angle = Vector3.Angle(Direction, Vector3.up);

		// Vector3.Angle is unsigned, so the sign comes from the horizontal side, and a direction
		// pointing right gives a negative Z rotation.
		if (Vector3.Dot(Direction, Vector3.right) > 0)
		{
			angle *= -1;
		}

		ArrowImage.transform.rotation = Quaternion.Euler(0, 0, angle); //angle
		if (minigolfWay)
		{
			ArrowImage.GetComponent<Image>().rectTransform.position = pivotPoint;
		}
		else
		{
			ArrowImage.GetComponent<Image>().rectTransform.position = target;
		}

		ArrowImage.GetComponent<Image>().material.color = grad.Evaluate(currentGradientPercent);
		float dist = Vector3.Distance(pivotPoint, target);
		if (currentPowerPercent < 1f)
			ArrowImage.GetComponent<Image>().rectTransform.sizeDelta = new Vector2(thickness, dist);
	}

	public void Reset()
	{
		ArrowImage.SetActive(false);
		ArrowImage.GetComponent<Image>().material.color = grad.Evaluate(0);
	}
}
