/*
 * Shrinks the camera to a viewport box on enable, slides it along z to follow the jack while the
 * jack is in play, and restores the full-screen viewport and starting z on disable.
 */
using UnityEngine;

public class PetanqueOrthoCamSetup : MonoBehaviour {
	public GameObject Jack;
	public float speed;
	public float borderTop;
	public float borderLeft;
	public float width;
	public float height;
	public float followMinZ;
	public float followMaxZ;

	private float initialZ;
	private Camera cam;

	void OnEnable(){
		AdjustManager.Instance.RecordGameplayEvent (AdjustManager.MyAdjustEvents.LancementPetanque);
		initialZ = transform.position.z;
		cam = GetComponent<Camera> ();
		Rect r = cam.rect;		
		// Multiplying by Screen.width / Screen.height makes both height and width fractions of the
		// screen width, so the box keeps its shape on any aspect ratio; y puts its top edge
		// borderTop below the screen top.
		r.height = height * Screen.width / Screen.height;
		r.width = width;
		r.x = borderLeft;
		r.y = 1.0f - borderTop - r.height;
		cam.rect = r;
	}

	void Update () {
		if (Jack.tag != "InGame") {
			return;
		}
		// The squared z gap is compared to 0.01, so following stops within 0.1 units of the jack.
		if ((transform.position.z - Jack.transform.position.z) * (transform.position.z - Jack.transform.position.z) > 1.0f / 100.0f) {
			Vector3 tempPos = transform.position;
			tempPos.z = Mathf.Lerp (transform.position.z, Jack.transform.position.z, Time.deltaTime * speed);
			if (tempPos.z < followMinZ) {
				tempPos.z = followMinZ;
			} else if (tempPos.z > followMaxZ) {
				tempPos.z = followMaxZ;
			}
			transform.position = tempPos;
		}
	}

	void OnDisable(){
		cam.rect = new Rect (0, 0, 1, 1);
		transform.position = new Vector3 (transform.position.x, transform.position.y, initialZ);
	}
}
