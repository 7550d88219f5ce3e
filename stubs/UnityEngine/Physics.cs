// Stands in for Unity's physics (Physics, Rigidbody, colliders, collisions, raycasts): values are held, nothing moves and no ray hits.
namespace UnityEngine
{
    public enum ForceMode { Impulse = 1 }

    public struct LayerMask
    {
        int mask;
        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
    }

    public class PhysicMaterial : Object { }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, -1);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) => new RaycastHit[0];
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => new RaycastHit[0];
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get; internal set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float drag { get; set; }
        public float mass { get; set; } = 1;

        public void AddForce(Vector3 force, ForceMode mode) { }
        public void AddForce(float x, float y, float z, ForceMode mode) { }
        public void AddRelativeForce(Vector3 force, ForceMode mode) { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get => material; set => material = value; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.position, size);
    }

    public class SphereCollider : Collider { }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        public GameObject gameObject => collider ? collider.gameObject : null;
    }
}
