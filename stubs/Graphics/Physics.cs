// Stand-in for UnityEngine.Collider and its shapes, PhysicsMaterial, RaycastHit and Physics (Unity engine): collider values kept; with no geometry, a ray hits the colliders of the object the host says is under the pointer.
// Trigger contacts: after each fixed step, colliders whose box and sphere shapes begin to overlap, one of them a
// trigger, send OnTriggerEnter (the stand-in has no rigidbodies, so no rigidbody is asked for).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityStandIn
{
    // Host hook: the GameObject under the pointer; Physics ray casts hit its colliders and those of its parents.
    public static class PointerHits
    {
        public static GameObject Target;
    }
}

namespace UnityEngine
{
    public class PhysicsMaterial : Object
    {
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        [SerializeField] PhysicsMaterial m_Material;

        public Collider() => UnityStandIn.Triggers.Add(this);

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public PhysicsMaterial material { get => m_Material; set => m_Material = value; }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public int direction { get => m_Direction; set => m_Direction = value; }
    }

    [System.Flags]
    public enum MeshColliderCookingOptions { }

    public class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;
        [SerializeField] bool m_Convex;
        [SerializeField] MeshColliderCookingOptions m_CookingOptions;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public bool convex { get => m_Convex; set => m_Convex = value; }
        public MeshColliderCookingOptions cookingOptions { get => m_CookingOptions; set => m_CookingOptions = value; }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal float m_Distance;

        public Collider collider => m_Collider;
        public float distance => m_Distance;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) => Cast(origin, float.PositiveInfinity).ToArray();

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance)
        {
            var count = 0;
            foreach (var hit in Cast(ray.origin, maxDistance))
            {
                if (count == results.Length) break;
                results[count++] = hit;
            }
            return count;
        }

        // The enabled colliders of the pointed-at object and its parents, nearest first; the distance runs from the
        // ray origin to each collider's transform.
        static List<RaycastHit> Cast(Vector3 origin, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            var target = UnityStandIn.PointerHits.Target;
            if (target == null || !target.activeInHierarchy) return hits;
            for (var t = target.transform; t != null; t = t.parent)
            {
                foreach (var collider in t.GetComponents<Collider>())
                {
                    var distance = Vector3.Distance(origin, collider.transform.position);
                    if (collider.enabled && distance <= maxDistance) hits.Add(new RaycastHit { m_Collider = collider, m_Distance = distance });
                }
            }
            return hits.OrderBy(h => h.m_Distance).ToList();
        }
    }
}

namespace UnityStandIn
{
    // The physics step's trigger contacts: each pair of enabled colliders on active objects, one of them a trigger,
    // whose world bounds (axis-aligned, from the box or sphere shape) begin to overlap sends OnTriggerEnter to the
    // MonoBehaviours of both objects, each with the other's collider.
    public static class Triggers
    {
        static readonly List<Collider> s_Colliders = new List<Collider>();
        static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        internal static void Add(Collider collider) => s_Colliders.Add(collider);

        internal static void Simulate()
        {
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            var live = s_Colliders.Where(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy).ToList();
            var touching = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (var i = 0; i < live.Count; i++)
            {
                for (var j = i + 1; j < live.Count; j++)
                {
                    var pair = (live[i], live[j]);
                    if ((live[i].isTrigger || live[j].isTrigger) && Overlap(live[i], live[j]) && touching.Add(pair) && !s_Touching.Contains(pair))
                    {
                        entered.Add(pair);
                    }
                }
            }
            s_Touching = touching;
            foreach (var (a, b) in entered)
            {
                Send(a, b);
                Send(b, a);
            }
        }

        static void Send(Collider to, Collider other)
        {
            if (to && other)
            {
                foreach (var behaviour in to.GetComponents<MonoBehaviour>())
                {
                    Messages.Call(behaviour, "OnTriggerEnter", other);
                }
            }
        }

        static bool Overlap(Collider a, Collider b)
        {
            var (centreA, halfA) = Shape(a);
            var (centreB, halfB) = Shape(b);
            return Mathf.Abs(centreA.x - centreB.x) <= halfA.x + halfB.x && Mathf.Abs(centreA.y - centreB.y) <= halfA.y + halfB.y &&
                Mathf.Abs(centreA.z - centreB.z) <= halfA.z + halfB.z;
        }

        static (Vector3 centre, Vector3 half) Shape(Collider collider)
        {
            var t = collider.transform;
            var scale = t.lossyScale;
            scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
            switch (collider)
            {
                case BoxCollider box:
                    return (t.TransformPoint(box.center), Vector3.Scale(box.size * 0.5f, scale));
                case SphereCollider sphere:
                    return (t.TransformPoint(sphere.center), Vector3.one * (sphere.radius * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z))));
                default:
                    return (t.position, Vector3.zero);
            }
        }
    }
}
