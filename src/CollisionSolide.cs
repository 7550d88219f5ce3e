/*
 * Casts rays from the corners of the object's box collider to find obstacles in collisionMask
 * along a fixed test velocity. Start measures the spacing between rays once from the collider
 * bounds. Each physics step then refreshes the corner origins and fans horizontal rays from the
 * leading side. Each hit shortens the ray length, so later rays in the same sweep only report
 * obstacles that are closer. Vertical casting works the same way, spreading rays along x from the
 * bottom or top edge.
 */
using UnityEngine;

public class CollisionSolide : MonoBehaviour {

	public LayerMask collisionMask;

	/// <summary>
	/// Rays start at the bounds edge and reach skinWidth past the move distance, so with velocity.x
	/// of 0.1 each horizontal ray is 0.25 long.
	/// </summary>
	private const float skinWidth = .15f;

	public int horizontalRayCount = 4;
	public int verticalRayCount = 4;

	private float horizontalRaySpacing;
	private float verticalRaySpacing;

	private BoxCollider MyCollider;


	private RaycastOrigins raycastOrigins;


	struct RaycastOrigins {
		public Vector3 topLeft, topRight;
		public Vector3 bottomLeft, bottomRight;
	}

	void Start() {
		MyCollider = GetComponent<BoxCollider>();
		
		CalculateRaySpacing ();
	}

	void FixedUpdate() {
		
		Vector3 velocity = new Vector3 (.1f, -.1f, 0);
		UpdateRaycastOrigins ();
		HorizontalCollisions (velocity);
	}
	
	void HorizontalCollisions(Vector3 velocity) {
		float directionX = Mathf.Sign (velocity.x);
		float rayLength = Mathf.Abs (velocity.x) + skinWidth;

		for (int i = 0; i < horizontalRayCount; i ++) {
			// Mathf.Sign returns 1 for zero, so zero velocity casts from bottomRight towards the
			// right.
			Vector2 rayOrigin = (directionX == -1)?raycastOrigins.bottomLeft:raycastOrigins.bottomRight;
			// Each ray climbs by one spacing. With 4 rays on a collider 1.5 tall, the spacing is
			// 0.5 and the offsets are 0, 0.5, 1.0 and 1.5, so the last ray starts at the top
			// corner.
			rayOrigin += Vector2.up * (horizontalRaySpacing * i);
			RaycastHit hit;

			if (Physics.Raycast(rayOrigin, Vector3.right * directionX, out hit, rayLength, collisionMask)){

				// Shortening to the hit distance keeps the nearest hit found so far as the limit
				// for the remaining rays.
				rayLength = hit.distance;
			}
		}
	}
	

	void VerticalCollisions(Vector3 velocity) {
		float directionY = Mathf.Sign (velocity.y);
		float rayLength = Mathf.Abs (velocity.y) + skinWidth;
		
		for (int i = 0; i < verticalRayCount; i ++) {
			Vector3 rayOrigin = (directionY == -1)?raycastOrigins.bottomLeft:raycastOrigins.topLeft;
			rayOrigin += Vector3.right * (verticalRaySpacing * i);
			RaycastHit hit;
			
			if (Physics.Raycast(rayOrigin, Vector3.up * directionY, out hit, rayLength, collisionMask)){

				rayLength = hit.distance;
			}
		}
	}
	

	
	void UpdateRaycastOrigins() {
		Bounds bounds = MyCollider.bounds;

		// Every corner uses z 0, so the rays are cast in the z=0 plane whatever the object's
		// depth.
		raycastOrigins.bottomLeft = new Vector3 (bounds.min.x, bounds.min.y, 0);
		raycastOrigins.bottomRight = new Vector3 (bounds.max.x, bounds.min.y, 0);
		raycastOrigins.topLeft = new Vector3 (bounds.min.x, bounds.max.y, 0);
		raycastOrigins.topRight = new Vector3 (bounds.max.x, bounds.max.y, 0);
	}
	

	void CalculateRaySpacing() {
		Bounds bounds = MyCollider.bounds;
		
		// A minimum of 2 keeps the divisor (count - 1) above zero. Spacing is computed only in
		// Start, so later changes to the collider size do not update it.
		horizontalRayCount = Mathf.Clamp (horizontalRayCount, 2, int.MaxValue);
		verticalRayCount = Mathf.Clamp (verticalRayCount, 2, int.MaxValue);
		
		horizontalRaySpacing = bounds.size.y / (horizontalRayCount - 1);
		verticalRaySpacing = bounds.size.x / (verticalRayCount - 1);
	}
}
