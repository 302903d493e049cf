// Stand-in for UnityEngine.Collider, SphereCollider, BoxCollider and Rigidbody: world-space sphere and oriented
// box shapes from the transform (position, rotation, lossyScale); a Rigidbody moves its body by its velocity.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Shapes answer closest-point and ray queries for the Physics stub, and a Rigidbody adds
    /// gravity, queued acceleration and drag to its velocity each physics step; unlike Unity,
    /// bodies get no collision response and pass straight through non-trigger colliders, and no
    /// OnCollision messages are sent.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public abstract class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }
        internal Rigidbody attachedRigidbody { get { return go == null ? null : go.GetComponentInParent<Rigidbody>(); } }
        internal bool Live { get { return m_Enabled && !destroyed && go != null && !go.destroyed && go.activeInHierarchy; } }

        internal abstract Vector3 WorldCenter { get; }
        internal abstract Vector3 WorldExtents { get; }
        internal abstract Vector3 Closest(Vector3 p);
        // Ray with unit direction d: entry distance and surface normal; no hit when the origin is inside.
        internal abstract bool RayHit(Vector3 o, Vector3 d, out float t, out Vector3 n);

        protected internal override void OnEngineEnable() { PhysicsLoop.Ensure(); }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
        internal override Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal override Vector3 WorldExtents { get { return Vector3.one * WorldRadius; } }
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = WorldCenter, v = p - c;
            float r = WorldRadius;
            return v.sqrMagnitude <= r * r ? p : c + v.normalized * r;
        }
        internal override bool RayHit(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            Vector3 c = WorldCenter, m = o - c;
            float r = WorldRadius, b = Vector3.Dot(m, d), q = Vector3.Dot(m, m) - r * r, disc = b * b - q;
            t = 0f;
            n = Vector3.zero;
            if (q <= 0f || b > 0f || disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            n = (o + d * t - c).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }

        internal Vector3 Half
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            }
        }
        internal Vector3 Axis(int i)
        {
            return transform.rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);
        }
        internal override Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal override Vector3 WorldExtents
        {
            get
            {
                Vector3 h = Half, e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 a = Axis(i) * h[i];
                    e += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
                }
                return e;
            }
        }
        internal override Vector3 Closest(Vector3 p)
        {
            Quaternion r = transform.rotation;
            Vector3 c = WorldCenter, h = Half, l = Quaternion.Inverse(r) * (p - c);
            for (int i = 0; i < 3; i++) l[i] = Mathf.Clamp(l[i], -h[i], h[i]);
            return c + r * l;
        }
        internal override bool RayHit(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 h = Half, lo = inv * (o - WorldCenter), ld = inv * d;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity, sign = 0f;
            int axis = -1;
            t = 0f;
            n = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-9f)
                {
                    if (Math.Abs(lo[i]) > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i], s = -1f;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f) return false;
            t = tmin;
            n = Axis(axis) * sign;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        /// <summary>
        /// mass is private in this stub, unlike Unity, where scripts can read and set it.
        /// </summary>
        private float mass { get; set; } = 1f;
        public float drag { get; set; }
        private float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        [NonSerialized] Vector3 pendingAccel;

        /// <summary>
        /// AddForce is private in this stub, unlike Unity, where it is public; only
        /// AddRelativeForce reaches it from outside.
        /// </summary>
        private void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Impulse) velocity += force / mass;
            else if (mode == ForceMode.VelocityChange) velocity += force;
            else pendingAccel += mode == ForceMode.Force ? force / mass : force;
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }

        internal void Simulate(float dt)
        {
            Vector3 acc = pendingAccel;
            pendingAccel = Vector3.zero;
            if (isKinematic || dt <= 0f) return;
            if (useGravity) acc += Physics.gravity;
            velocity = (velocity + acc * dt) * Math.Max(0f, 1f - drag * dt);
            angularVelocity *= Math.Max(0f, 1f - angularDrag * dt);
            transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
        }

        protected internal override void OnEngineEnable() { PhysicsLoop.Ensure(); }
    }
}
