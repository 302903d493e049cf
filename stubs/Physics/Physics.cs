// Stand-in for UnityEngine.Physics, RaycastHit, LayerMask and the per-frame physics step: raycasts and
// overlap queries over live colliders filtered by layer mask, rigidbody motion and OnTriggerEnter/Stay/Exit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Queries test every candidate collider in turn and sort the hits by distance, and each frame
    /// the loop moves rigidbodies, ticks agents and then compares trigger overlaps with those of
    /// the previous frame.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
    }

    public static class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2);
        private const int AllLayers = -1;
        internal static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        private static bool queriesHitTriggers = true;

        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in EngineLoop.All<Collider>())
                if (c.enabled && (mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude < 0.5f || maxDistance < 0f) return hits;
            foreach (Collider c in Candidates(mask, q))
            {
                float t;
                Vector3 n;
                if (c.RayHit(origin, d, out t, out n) && t <= maxDistance)
                    hits.Add(new RaycastHit { m_Collider = c, point = origin + d * t, normal = n, distance = t });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Candidates(layerMask, queryTriggerInteraction)
                .Where(c => (c.Closest(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }

        internal static bool Overlap(Collider a, Collider b)
        {
            var sa = a as SphereCollider;
            var sb = b as SphereCollider;
            if (sa != null || sb != null)
            {
                SphereCollider s = sa ?? sb;
                Collider o = sa != null ? b : a;
                Vector3 c = s.WorldCenter;
                float r = s.WorldRadius;
                return (o.Closest(c) - c).sqrMagnitude <= r * r;
            }
            var ba = a as BoxCollider;
            var bb = b as BoxCollider;
            return ba != null && bb != null && BoxesOverlap(ba, bb);
        }

        static bool BoxesOverlap(BoxCollider a, BoxCollider b)
        {
            Vector3[] ax = { a.Axis(0), a.Axis(1), a.Axis(2) }, bx = { b.Axis(0), b.Axis(1), b.Axis(2) };
            Vector3 ha = a.Half, hb = b.Half, d = b.WorldCenter - a.WorldCenter;
            var axes = new List<Vector3>(ax.Concat(bx));
            foreach (Vector3 u in ax)
                foreach (Vector3 v in bx)
                {
                    Vector3 c = Vector3.Cross(u, v);
                    if (c.sqrMagnitude > 1e-8f) axes.Add(c);
                }
            foreach (Vector3 l in axes)
            {
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += ha[i] * Math.Abs(Vector3.Dot(ax[i], l));
                    rb += hb[i] * Math.Abs(Vector3.Dot(bx[i], l));
                }
                if (Math.Abs(Vector3.Dot(d, l)) > ra + rb) return false;
            }
            return true;
        }
    }

    internal static class PhysicsLoop
    {
        static bool hooked;
        static Dictionary<long, KeyValuePair<Collider, Collider>> previous = new Dictionary<long, KeyValuePair<Collider, Collider>>();

        internal static void Ensure()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.PhysicsStep += Step;
            EngineLoop.Cleared += () => previous.Clear();
        }

        static void Step()
        {
            // Physics steps once per frame by Time.deltaTime, unlike Unity, which steps at its
            // fixed timestep, possibly several times per frame.
            float dt = Time.deltaTime;
            foreach (Rigidbody rb in EngineLoop.All<Rigidbody>().ToList())
                if (rb) rb.Simulate(dt);
            foreach (AI.NavMeshAgent agent in EngineLoop.All<AI.NavMeshAgent>().ToList())
                if (agent && agent.isActiveAndEnabled) agent.Tick(dt);
            Triggers();
        }

        static void Triggers()
        {
            List<Collider> cols = EngineLoop.All<Collider>().Where(c => c.enabled).ToList();
            int n = cols.Count;
            var centers = new Vector3[n];
            var ext = new Vector3[n];
            var bodies = new Rigidbody[n];
            for (int i = 0; i < n; i++)
            {
                centers[i] = cols[i].WorldCenter;
                ext[i] = cols[i].WorldExtents;
                bodies[i] = cols[i].attachedRigidbody;
            }
            var now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    // Trigger messages go to any overlapping pair where one collider is a trigger,
                    // unlike Unity, which also needs a Rigidbody on one of the two.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObject == b.gameObject || (bodies[i] != null && bodies[i] == bodies[j])) continue;
                    Vector3 d = centers[i] - centers[j], e = ext[i] + ext[j];
                    if (Math.Abs(d.x) > e.x || Math.Abs(d.y) > e.y || Math.Abs(d.z) > e.z) continue;
                    if (!Physics.Overlap(a, b)) continue;
                    if (a.GetInstanceID() > b.GetInstanceID()) { Collider x = a; a = b; b = x; }
                    now[Key(a, b)] = new KeyValuePair<Collider, Collider>(a, b);
                }
            foreach (var p in now)
                Send(p.Value.Key, p.Value.Value, previous.ContainsKey(p.Key) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in previous)
                if (!now.ContainsKey(p.Key)) Send(p.Value.Key, p.Value.Value, "OnTriggerExit");
            previous = now;
        }

        static long Key(Collider a, Collider b) { return ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID(); }

        static void Send(Collider a, Collider b, string message)
        {
            Deliver(a, b, message);
            Deliver(b, a, message);
        }

        static void Deliver(Collider to, Collider other, string message)
        {
            if (!to.Live || !other.Live) return;
            to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = to.attachedRigidbody;
            if (rb != null && rb.gameObject != to.gameObject && to.Live && other.Live)
                rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
