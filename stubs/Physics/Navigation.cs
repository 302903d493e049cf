// Stand-in for UnityEngine.AI (NavMeshAgent, NavMesh, NavMeshHit): the nav mesh is the flat ground plane y=0;
// an enabled agent stands on it at baseOffset and walks straight toward its destination at speed each frame.
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// The nav mesh here is the whole plane y=0, so SamplePosition measures only vertical distance
    /// and reads only bit 0 of areaMask, unlike Unity, which finds the nearest point on a baked
    /// mesh.
    /// </summary>
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            float d = Math.Abs(sourcePosition.y);
            bool ok = (areaMask & 1) != 0 && d <= maxDistance;
            hit = new NavMeshHit
            {
                position = ok ? new Vector3(sourcePosition.x, 0f, sourcePosition.z) : Vector3.one * float.PositiveInfinity,
                normal = ok ? Vector3.up : Vector3.zero,
                distance = ok ? d : float.PositiveInfinity,
                mask = ok ? 1 : 0,
                hit = ok
            };
            return ok;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        private float stoppingDistance { get; set; }
        public float baseOffset { get; set; }
        private bool updatePosition { get; set; } = true;
        private bool updateRotation { get; set; } = true;
        [field: NonSerialized] public bool isStopped { get; set; }
        [field: NonSerialized] public bool hasPath { get; private set; }
        [field: NonSerialized] public Vector3 velocity { get; set; }
        [NonSerialized] Vector3 m_Destination;

        private bool isOnNavMesh { get { return isActiveAndEnabled; } }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            m_Destination = new Vector3(target.x, 0f, target.z);
            hasPath = true;
            return true;
        }
        private void ResetPath() { hasPath = false; velocity = Vector3.zero; }

        static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

        protected internal override void OnEngineEnable()
        {
            PhysicsLoop.Ensure();
            Vector3 p = transform.position;
            transform.position = new Vector3(p.x, baseOffset, p.z);
        }
        protected internal override void OnEngineDisable() { ResetPath(); }

        internal void Tick(float dt)
        {
            if (!hasPath || isStopped || dt <= 0f) { velocity = Vector3.zero; return; }
            Vector3 pos = transform.position, to = Flat(m_Destination - pos);
            float dist = to.magnitude;
            if (dist < 1e-4f) { ResetPath(); return; }
            if (dist <= stoppingDistance) { velocity = Vector3.zero; return; }
            Vector3 dir = to / dist;
            float step = Math.Min(speed * dt, dist);
            // The agent reaches full speed at once, unlike Unity's agent, which speeds up and
            // slows down by its acceleration.
            velocity = dir * speed;
            if (updatePosition) transform.position = new Vector3(pos.x, baseOffset, pos.z) + dir * step;
            if (updateRotation && angularSpeed > 0f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), angularSpeed * dt);
        }
    }
}
