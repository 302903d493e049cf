// Stand-in for Standard Assets' CrossPlatformInputManager: a registry of named virtual axes that on-screen
// controls feed; GetAxisRaw reads the registered axis, or the engine's Input axis when none is registered.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();

        static CrossPlatformInputManager() { EngineLoop.Cleared += axes.Clear; }

        public class VirtualAxis
        {
            float value;
            public string name { get; private set; }
            public VirtualAxis(string name) { this.name = name; }
            public void Update(float v) { value = v; }
            public float GetValue { get { return value; } }
        }

        public static bool AxisExists(string name) { return axes.ContainsKey(name); }

        public static void RegisterVirtualAxis(VirtualAxis axis)
        {
            if (axes.ContainsKey(axis.name)) Debug.LogError("There is already a virtual axis named " + axis.name + " registered.");
            else axes.Add(axis.name, axis);
        }

        public static void UnRegisterVirtualAxis(string name)
        {
            if (name == null) throw new System.ArgumentNullException("name");
            axes.Remove(name);
        }

        public static float GetAxisRaw(string name) { VirtualAxis a; return axes.TryGetValue(name, out a) ? a.GetValue : Input.GetAxisRaw(name); }
    }
}
