// Stand-in for the engine's player loop: the host calls Step() once a frame on a simulated clock. It runs
// Start, FixedUpdate, the physics hook, Update, coroutines, LateUpdate, then destroys what was
// queued and loads a requested scene. Message methods are found by name, public or not.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static int assetDepth, loadDepth;
        static readonly List<GameObject> deferred = new List<GameObject>();
        internal static string pendingScene;
        internal static bool InFrame { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static float FrameStep = 0.02f;

        internal static event Action FrameStart;
        internal static event Action PhysicsStep;
        internal static event Action Cleared;

        internal static void Register(GameObject go) { objects.Add(go); if (loadDepth > 0) deferred.Add(go); }
        public static IEnumerable<GameObject> SceneObjects() { return objects.Where(o => !o.destroyed).ToList(); }

        public static IEnumerable<T> All<T>() where T : class
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is T && !c.destroyed) yield return (T)(object)c;
        }

        internal static MethodInfo FindMethod(Type t, string name)
        {
            string key = t.FullName + ":" + name;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type b = t; b != null && b != typeof(MonoBehaviour); b = b.BaseType)
            {
                m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
                if (m != null) break;
            }
            methods[key] = m;
            return m;
        }

        internal static bool Call(MonoBehaviour b, string name, object[] args = null)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null) return false;
            int want = args == null ? 0 : args.Length;
            if (m.GetParameters().Length != want)
                m = m.DeclaringType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == want) ?? m;
            int n = m.GetParameters().Length;
            object[] a = n == 0 ? null : args != null && args.Length >= n ? args.Take(n).ToArray()
                : m.GetParameters().Select((p, i) => args != null && i < args.Length ? args[i] : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            try
            {
                object r = m.Invoke(b, a);
                if (r is System.Collections.IEnumerator && b.go.activeInHierarchy) b.StartCoroutine((System.Collections.IEnumerator)r);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static void Broadcast(string method, params object[] args)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.running && !b.destroyed && FindMethod(b.GetType(), method) != null) Call(b, method, args);
        }

        // Lifecycle ----------------------------------------------------------------------------------

        internal static void ComponentAdded(Component c)
        {
            if (loadDepth == 0 && c.go.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            if (c.destroyed || !c.go.activeInHierarchy) return;
            var b = c as MonoBehaviour;
            if (!c.awoken)
            {
                c.awoken = true;
                if (b != null) { behaviours.Add(b); Call(b, "Awake"); }
            }
            if (!c.running && c.IsEnabled && !c.destroyed && c.go.activeInHierarchy)
            {
                c.running = true;
                c.OnEngineEnable();
                if (b != null) Call(b, "OnEnable");
            }
        }

        internal static void Activate(GameObject go, Component only = null)
        {
            if (loadDepth > 0 || !go.activeInHierarchy) return;
            if (only != null) { Wake(only); return; }
            foreach (Component c in go.components.ToArray()) Wake(c);
            foreach (Transform ch in go.transform.children.ToArray()) Activate(ch.gameObject);
        }

        internal static void StopComponent(Component c)
        {
            if (!c.running) return;
            c.running = false;
            c.OnEngineDisable();
            var b = c as MonoBehaviour;
            if (b != null) Call(b, "OnDisable");
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Transform ch in go.transform.children.ToArray()) if (ch.gameObject.activeSelf) Deactivate(ch.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                StopComponent(c);
                var b = c as MonoBehaviour;
                if (b != null) b.StopAllCoroutines();
            }
        }

        internal static void QueueDestroy(Object o, float at) { destroyQueue.Add(new KeyValuePair<Object, float>(o, at)); }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (Transform ch in go.transform.children.ToArray()) DestroyNow(ch.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyNow(c);
                go.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                objects.Remove(go);
                return;
            }
            var comp = o as Component;
            if (comp == null) { o.destroyed = true; return; }
            StopComponent(comp);
            var b = comp as MonoBehaviour;
            if (b != null)
            {
                b.StopAllCoroutines();
                if (comp.awoken) Call(b, "OnDestroy");
                behaviours.Remove(b);
            }
            comp.OnEngineDestroy();
            comp.destroyed = true;
            if (!(comp is Transform)) comp.go.components.Remove(comp);
        }

        // Scenes ---------------------------------------------------------------------------------------

        internal static void LoadScene(string name, Action build)
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.dontDestroy && !g.destroyed).ToList())
                DestroyNow(go);
            destroyQueue.RemoveAll(d => d.Key.destroyed);
            loadDepth++;
            try { build(); }
            finally { loadDepth--; }
            List<GameObject> made = deferred.ToList();
            deferred.Clear();
            foreach (GameObject go in made)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray()) Wake(c);
        }

        // The frame ------------------------------------------------------------------------------------

        public static void Step()
        {
            InFrame = true;
            try
            {
                Time.Advance(FrameStep);
                FrameStart?.Invoke();
                RunStarts();
                // FixedUpdate runs exactly once per Step here, whereas Unity calls it zero or more
                // times per frame to keep pace with its fixed timestep.
                ForEachRunning("FixedUpdate");
                PhysicsStep?.Invoke();
                ForEachRunning("Update");
                RunCoroutines();
                ForEachRunning("LateUpdate");
                var due = destroyQueue.Where(d => d.Value <= Time.time).ToList();
                foreach (var d in due) { destroyQueue.Remove(d); DestroyNow(d.Key); }
                Input.EndFrame();
            }
            finally { InFrame = false; }
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                SceneManagement.SceneManager.LoadNow(s);
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.running || b.started || b.destroyed) continue;
                b.started = true;
                Call(b, "Start");
            }
        }

        static void ForEachRunning(string method)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.running || b.destroyed) continue;
                if (!b.started) continue;
                if (FindMethod(b.GetType(), method) != null) Call(b, method);
            }
        }

        static void RunCoroutines()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.destroyed || b.coroutines.Count == 0) continue;
                foreach (Coroutine c in b.coroutines.ToArray())
                {
                    if (c.done || !b.go.activeInHierarchy) continue;
                    if (c.Ready()) c.Advance();
                }
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) go.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            deferred.Clear();
            pendingScene = null;
            QuitRequested = false;
            loadDepth = assetDepth = 0;
            Time.ResetClock();
            Input.Clear();
            Cleared?.Invoke();
        }
    }
}
