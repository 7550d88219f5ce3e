/*
 * Keeps this object over Target on x and z at its own height. Its box collider stays enabled only
 * while it is at least DeltaCollider from EndP and a downward ray of up to 10 units hits something
 * whose name contains "floor".
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour
{
	public GameObject Target, EndP;
	public BoxCollider MyCollider;
	public float DeltaCollider;

	public void SetPos()
	{
		Vector3 pos = Target.transform.position;
		// SetPos places the object at a fixed height of 0.4, while Update keeps whatever height it
		// already has.
		pos.y = 0.4f;
		transform.position = pos;
	}

	void Update()
	{
		if(Target == null || !this.gameObject.activeSelf)
			return;

		Vector3 pos = Target.transform.position;
		pos.y = transform.position.y;
		transform.position = pos;

		if(Vector3.Distance (transform.position, EndP.transform.position) < DeltaCollider)
		{
			MyCollider.enabled = false;
		}

		else if(!MyCollider.enabled)
			MyCollider.enabled = true;

		if(MyCollider.enabled)
		{
			RaycastHit[] hits = Physics.RaycastAll(transform.position, Vector3.down, 10);

			bool inCollision = false;

			foreach(RaycastHit h in hits)
			{
				// Contains is case-sensitive, so a name holding "Floor" but not "floor" does not
				// count.
				if(h.transform.name.Contains("floor"))
				{
					inCollision = true;
				}
			}

			if(!inCollision)
			{
				MyCollider.enabled = false;
			}
		}
	}
}
