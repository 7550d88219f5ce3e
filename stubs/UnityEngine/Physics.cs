// Stands in for Unity's physics (Physics, Rigidbody, colliders, collisions, raycasts): values are held and nothing moves; Raycast hits the nearest sphere or box collider on the ray.
using System.Linq;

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
        // Every object is on the Default layer (0): a mask without it hits nothing. A collider that holds the origin is
        // not hit, as in Unity.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            if ((layerMask & 1) == 0 || direction == Vector3.zero) return false;
            Vector3 d = direction.normalized;
            float best = maxDistance;
            foreach (var c in Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()))
            {
                float? t = c.enabled && !c.bounds.Contains(origin) ? Distance(c, origin, d) : null;
                if (t is float hit && hit <= best)
                {
                    best = hit;
                    hitInfo = new RaycastHit { point = origin + d * hit, distance = hit, transform = c.transform };
                }
            }
            return hitInfo.transform != null;
        }

        // How far along the ray it enters the collider: a sphere of its scale's diameter, a box of its size times its scale.
        static float? Distance(Collider c, Vector3 o, Vector3 d)
        {
            Bounds b = c.bounds;
            if (c is SphereCollider)
            {
                float r = b.size.x / 2, along = Vector3.Dot(b.center - o, d), miss = (b.center - o - d * along).sqrMagnitude;
                return along < 0 || miss > r * r ? null : along - Mathf.Sqrt(r * r - miss);
            }
            if (!(c is BoxCollider)) return null;
            float near = 0, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float od = i == 0 ? o.x : i == 1 ? o.y : o.z, dd = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? b.min.x : i == 1 ? b.min.y : b.min.z, hi = i == 0 ? b.max.x : i == 1 ? b.max.y : b.max.z;
                if (dd == 0)
                {
                    if (od < lo || od > hi) return null;
                    continue;
                }
                float t1 = (lo - od) / dd, t2 = (hi - od) / dd;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            return near <= far ? near : null;
        }
        /// <summary>
        /// Returns no hits for any ray, unlike Unity's RaycastAll, which gives every collider the
        /// ray passes through.
        /// </summary>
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

        /// <summary>
        /// Leaves velocity as it is. In Unity, an impulse changes the body's velocity by the force
        /// divided by its mass.
        /// </summary>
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
        public override Bounds bounds => new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale));
    }

    public class SphereCollider : Collider
    {
        public override Bounds bounds => new Bounds(transform.position, Vector3.one * Mathf.Max(transform.lossyScale.x, Mathf.Max(transform.lossyScale.y, transform.lossyScale.z)));
    }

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
