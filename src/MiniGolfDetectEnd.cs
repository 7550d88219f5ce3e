/*
 * When an object named Ball enters this trigger, marks its BallPhysic as won and hides the ball.
 */
using UnityEngine;
public class MiniGolfDetectEnd : DetectEnd
{
	protected override void OnTriggerEnter(Collider other)
	{
		if(other.gameObject.name == "Ball")
		{
			BallPhysic bp = other.GetComponent<BallPhysic>();
			if(bp != null)
				bp.Win = true;
			other.gameObject.SetActive(false);
		}
	}
}
