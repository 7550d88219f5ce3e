/*
 * When an object named "Ball" hits this collider more than 2 units from the course end point, the
 * manager rewinds the last shot, restarts camera lerping and plays the "cancelled" sound.
 */
using UnityEngine;

public class OutOfArea : MonoBehaviour {

	private void OnCollisionEnter(Collision collision)
	{
		if(collision.gameObject.name == "Ball")
		{
			GameObject gManager = GameObject.Find("GameManager");

			if (gManager != null)
			{
				MiniGolfManager miniGolfManager = gManager.GetComponent<MiniGolfManager>();
				
				if (miniGolfManager != null)
				{
					if(Vector3.Distance(collision.gameObject.transform.position, miniGolfManager.cST.EndPoint.transform.position) > 2)
					{
						miniGolfManager.ReDoLastShot();
						miniGolfManager.CurrentCameraHolder.LerpTranslation = true;
						miniGolfManager.AManager.Play("cancelled", true);
					}
				}
			}
		}
	}
}
