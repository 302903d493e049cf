// Stand-in for UnityEngine.Object: names, fake null after destruction, Instantiate with the engine's
// cloning rules, Destroy at the end of the frame, DontDestroyOnLoad and the Find functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] static int nextId;
        [NonSerialized] readonly int instanceId = ++nextId;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        internal int GetInstanceID() { return instanceId; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && IsNull(this); }
        public override int GetHashCode() { return instanceId; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.QueueDestroy(obj, Time.time + t);
        }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type t) { return FindObjectsOfType(t).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type t)
        {
            var res = new List<Object>();
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (t.IsInstanceOfType(go)) res.Add(go);
                foreach (Component c in go.components) if (t.IsInstanceOfType(c)) res.Add(c);
            }
            return res.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, position, rotation, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, null, null, parent); }

        static Object Clone(Object original, Vector3? pos, Quaternion? rot, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // MemberwiseClone copies every field, the readonly instance id included, so such a
                // copy reports the same GetInstanceID and hash code as its original (though ==
                // still tells them apart by reference); in Unity every instantiated object gets an
                // id of its own.
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = Cloner.CloneStructure(srcGo, map);
            Cloner.CopyFields(map);
            clone.name = srcGo.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, false);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null) { t.localPosition = srcGo.transform.localPosition; t.localRotation = srcGo.transform.localRotation; }
            EngineLoop.Activate(clone);
            return original is GameObject ? (Object)clone : map[original];
        }
    }

    static class Cloner
    {
        internal static readonly Assembly StubAssembly = typeof(Object).Assembly;

        internal static GameObject CloneStructure(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType(), true);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelfRaw = src.activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform st = src.transform, ct = go.transform;
            ct.localPositionRaw = st.localPosition; ct.localRotationRaw = st.localRotation; ct.localScaleRaw = st.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CloneStructure(child.gameObject, map);
                cc.transform.AttachTo(ct);
            }
            return go;
        }

        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var kv in map.ToList())
                if (kv.Key is Component) CopyObject(kv.Key, kv.Value, map);
        }

        static void CopyObject(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool stub = t.Assembly == StubAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!stub && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            var o = v as Object;
            if ((object)o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) nl.Add(CopyValue(e, map));
                return nl;
            }
            // Dictionary fields are copied here entry by entry, with values that are cloned
            // objects remapped; Unity does not serialize dictionaries, so in a Unity clone such a
            // field holds only what the constructor and field initializers give it.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v) nd[e.Key] = CopyValue(e.Value, map);
                return nd;
            }
            if (t.IsSerializable && !(v is Delegate))
            {
                object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                CopyObject(v, n, map);
                return n;
            }
            // An instance of a class that is neither serializable nor an array, List or Dictionary
            // is shared between original and clone here; Unity does not serialize such a field, so
            // its clone gets the field's initial value instead.
            return v;
        }
    }
}
