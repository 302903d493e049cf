// Stand-in for UnityEngine.Animator and AvatarIKGoal: no animation is played; parameters, layer weights, the
// requested state and IK goals are kept for reading back, and OnAnimatorIK is sent to the object each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Values are kept in dictionaries keyed by hash, and the animator hooks FrameStart while
    /// enabled.
    /// </summary>
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public class Animator : Behaviour
    {
        public string[] layerNames = { "Base Layer" };
        [NonSerialized] readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        [NonSerialized] readonly HashSet<int> triggers = new HashSet<int>();
        [NonSerialized] readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<AvatarIKGoal, Vector3> ikPos = new Dictionary<AvatarIKGoal, Vector3>();
        [NonSerialized] readonly Dictionary<AvatarIKGoal, Quaternion> ikRot = new Dictionary<AvatarIKGoal, Quaternion>();
        [NonSerialized] readonly Dictionary<AvatarIKGoal, float> ikPosW = new Dictionary<AvatarIKGoal, float>();
        [NonSerialized] readonly Dictionary<AvatarIKGoal, float> ikRotW = new Dictionary<AvatarIKGoal, float>();
        [NonSerialized] public float lookAtWeight;
        [NonSerialized] public Vector3 lookAtPosition;
        [NonSerialized] public int currentStateHash;
        [NonSerialized] Action tick;

        // FNV-1a, so a name and its hash address the same parameter.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        static T Get<K, T>(Dictionary<K, T> d, K k, T def) { T v; return d.TryGetValue(k, out v) ? v : def; }
        public void SetFloat(int id, float v) { floats[id] = v; }
        public float GetFloat(int id) { return Get(floats, id, 0f); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public void SetInteger(int id, int v) { ints[id] = v; }
        public int GetInteger(int id) { return Get(ints, id, 0); }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public void SetTrigger(int id) { triggers.Add(id); }

        /// <summary>
        /// The state changes at once, and layer and normalizedTime are ignored, unlike Unity, which
        /// plays the state on the given layer from that time at its next update.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { currentStateHash = stateNameHash; }

        public int GetLayerIndex(string layerName) { return Array.IndexOf(layerNames, layerName); }
        public void SetLayerWeight(int index, float w)
        {
            if (index < 0 || index >= layerNames.Length) { Debug.LogError("Animator.SetLayerWeight: invalid layer index " + index); return; }
            layerWeights[index] = w;
        }
        public float GetLayerWeight(int index) { return Get(layerWeights, index, index == 0 ? 1f : 0f); }

        public void SetIKPosition(AvatarIKGoal g, Vector3 p) { ikPos[g] = p; }
        public void SetIKRotation(AvatarIKGoal g, Quaternion r) { ikRot[g] = r; }
        public void SetIKPositionWeight(AvatarIKGoal g, float w) { ikPosW[g] = Mathf.Clamp01(w); }
        public float GetIKPositionWeight(AvatarIKGoal g) { return Get(ikPosW, g, 0f); }
        public void SetIKRotationWeight(AvatarIKGoal g, float w) { ikRotW[g] = Mathf.Clamp01(w); }
        public void SetLookAtWeight(float w) { lookAtWeight = Mathf.Clamp01(w); }
        public void SetLookAtPosition(Vector3 p) { lookAtPosition = p; }

        protected internal override void OnEngineEnable()
        {
            if (tick == null) tick = Tick;
            EngineLoop.FrameStart -= tick;
            EngineLoop.FrameStart += tick;
        }
        protected internal override void OnEngineDisable() { EngineLoop.FrameStart -= tick; }
        protected internal override void OnEngineDestroy() { EngineLoop.FrameStart -= tick; }

        void Tick()
        {
            if (destroyed || gameObject == null) { EngineLoop.FrameStart -= tick; return; }
            // OnAnimatorIK goes out every frame for layer 0 only, unlike Unity, which calls it
            // only for layers with IK Pass on.
            gameObject.SendMessage("OnAnimatorIK", 0, SendMessageOptions.DontRequireReceiver);
        }
    }
}
