// Stand-in for UnityEngine.GameObject: components, active state through the hierarchy, tags and layers,
// SendMessage and the static Find functions. Prefab assets (made inside Resources.PrefabScope) run nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps components in a plain list and reads activity up the Transform parent chain; scene
    /// objects register with EngineLoop, and the activation, add-component and message calls are
    /// passed on to it.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] Transform m_transform;
        [NonSerialized] internal bool activeSelfRaw = true;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool dontDestroy;
        public string tag = "Untagged";
        /// <summary>
        /// Plain field with no range check, while Unity's layer setter rejects values outside 0 to
        /// 31.
        /// </summary>
        public int layer;

        public GameObject(string name) : this(name, typeof(Transform), false) { }
        public GameObject(string name, params Type[] types) : this(name, typeof(Transform), false)
        {
            foreach (Type t in types) AddComponent(t);
        }
        internal GameObject(string name, Type transformType, bool clone)
        {
            this.name = name;
            isAsset = EngineLoop.assetDepth > 0;
            m_transform = (Transform)Activator.CreateInstance(transformType, true);
            Attach(m_transform);
            if (!isAsset) EngineLoop.Register(this);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfRaw; } }
        public bool activeInHierarchy
        {
            get { return !isAsset && !destroyed && activeSelfRaw && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfRaw == value) return;
            if (!value)
            {
                if (activeInHierarchy) EngineLoop.Deactivate(this);
                activeSelfRaw = false;
            }
            else
            {
                activeSelfRaw = true;
                EngineLoop.Activate(this);
            }
        }

        /// <summary>
        /// Compares strings only, so an undefined tag just gives false, while Unity reports an
        /// undefined tag as an error.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t.IsInstanceOfType(m_transform)) return m_transform;
                var nt = (Transform)Activator.CreateInstance(t, true);
                nt.go = this;
                m_transform.ReplaceWith(nt);
                components[components.IndexOf(m_transform)] = nt;
                m_transform = nt;
                return nt;
            }
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type t)
        {
            foreach (Component c in components) if (t.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive)
        {
            var res = new List<Component>();
            Collect(this, t, includeInactive, res);
            return res.ToArray();
        }
        static void Collect(GameObject g, Type t, bool inactive, List<Component> res)
        {
            if (!inactive && !g.activeSelf) return;
            foreach (Component c in g.components) if (t.IsInstanceOfType(c) && !c.destroyed) res.Add(c);
            foreach (Transform ch in g.transform.children) Collect(ch.gameObject, t, inactive, res);
        }
        /// <summary>
        /// Ignores active state, while Unity's default overload skips components on inactive
        /// GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform p = m_transform; p != null; p = p.parent)
            {
                T c = p.gameObject.GetComponent<T>();
                if (c != null && !(c is Object && !(Object)(object)c)) return c;
            }
            return default(T);
        }

        internal void SendMessage(string method, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool found = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) found |= EngineLoop.Call((MonoBehaviour)c, method, value == null ? null : new[] { value });
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject root in EngineLoop.SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
                {
                    if (root.name != parts[0]) continue;
                    Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineLoop.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// An undefined tag gives an empty array here, while Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }
}
