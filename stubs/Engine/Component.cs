// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the lifecycle (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy) is run by EngineLoop; coroutines and Invoke live here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken, started, running;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) { return go.tag == t; }
        internal virtual bool IsEnabled { get { return true; } }

        protected internal virtual void OnEngineEnable() { }
        protected internal virtual void OnEngineDisable() { }
        protected internal virtual void OnEngineDestroy() { }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type t) { return go.GetComponent(t); }
        public Component GetComponent(string t) { return go.GetComponent(t); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        internal T[] GetComponentsInParent<T>() { return go.GetComponentsInParent<T>(); }
        internal void SendMessage(string method) { go.SendMessage(method); }
        internal void SendMessage(string method, object value) { go.SendMessage(method, value); }
        internal void SendMessage(string method, object value, SendMessageOptions o) { go.SendMessage(method, value, o); }
        internal void BroadcastMessage(string method, object value = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(method, value, o); }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal override bool IsEnabled { get { return m_Enabled; } }
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (go == null || destroyed) return;
                if (value) EngineLoop.Activate(go, this);
                else if (running) EngineLoop.StopComponent(this);
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal List<EngineLoop.Invocation> invokes = new List<EngineLoop.Invocation>();

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName);
            return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine c) { if (c != null) { c.done = true; coroutines.Remove(c); } }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.Where(c => c.root == routine).ToList()) StopCoroutine(c);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines.Where(c => c.root.GetType().Name.Contains("<" + methodName + ">")).ToList()) StopCoroutine(c);
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
        }

        internal void Invoke(string method, float time) { invokes.Add(new EngineLoop.Invocation { method = method, at = Time.time + time }); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object wait;
        float waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            if (wait == null) return true;
            if (wait is WaitForSeconds) return Time.time >= waitUntil;
            if (wait is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= waitUntil;
            if (wait is Coroutine) return ((Coroutine)wait).done;
            if (wait is CustomYieldInstruction) return !((CustomYieldInstruction)wait).keepWaiting;
            return true;
        }

        internal void Advance()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); done = true; break; }
                if (done) break;
                if (!more) { stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction)) { stack.Push((IEnumerator)y); continue; }
                wait = y;
                if (y is WaitForSeconds) waitUntil = Time.time + ((WaitForSeconds)y).seconds;
                if (y is WaitForSecondsRealtime) waitUntil = Time.realtimeSinceStartup + ((WaitForSecondsRealtime)y).seconds;
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }
}
