// Stand-in for UnityEngine.Events.UnityEvent (Unity): runtime listeners plus persistent (scene-wired) calls that survive Instantiate.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public int argKind;
        public int intArg;
        public float floatArg;
        public string stringArg;
        public bool boolArg;
        public Object objectArg;

        internal object StoredArg()
        {
            switch (argKind)
            {
                case 1: return intArg;
                case 2: return floatArg;
                case 3: return stringArg;
                case 4: return boolArg;
                case 5: return objectArg;
                default: return null;
            }
        }

        internal void Invoke(object[] eventArgs)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) return;
            object[] args = argKind != 0 ? new[] { StoredArg() } : eventArgs;
            MethodInfo m = Find(target.GetType(), args);
            if (m == null && argKind == 0 && args.Length > 0) m = Find(target.GetType(), args = new object[0]);
            if (m == null)
            {
                Debug.LogError("UnityEvent: no method " + methodName + " on " + target);
                return;
            }
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        MethodInfo Find(Type t, object[] args)
        {
            for (; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                    {
                        if (args[i] is int && ps[i].ParameterType.IsEnum) args[i] = Enum.ToObject(ps[i].ParameterType, args[i]);
                        ok = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                    }
                    if (ok) return m;
                }
            return null;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> m_Calls;

        List<Delegate> Calls { get { return m_Calls ?? (m_Calls = new List<Delegate>()); } }

        public void AddPersistentListener(Object target, string method, object arg = null)
        {
            var c = new PersistentCall { target = target, methodName = method };
            if (arg is int) { c.argKind = 1; c.intArg = (int)arg; }
            else if (arg is float) { c.argKind = 2; c.floatArg = (float)arg; }
            else if (arg is string) { c.argKind = 3; c.stringArg = (string)arg; }
            else if (arg is bool) { c.argKind = 4; c.boolArg = (bool)arg; }
            else if (arg is Object) { c.argKind = 5; c.objectArg = (Object)arg; }
            else if (arg != null) throw new ArgumentException("Unsupported persistent argument type " + arg.GetType());
            m_PersistentCalls.Add(c);
        }
        public void RemoveAllListeners() { Calls.Clear(); }

        protected void AddCall(Delegate d) { if (d != null) Calls.Add(d); }
        protected Delegate[] Prepare(object[] args)
        {
            foreach (PersistentCall c in m_PersistentCalls.ToArray()) c.Invoke(args);
            return Calls.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// This UnityEvent has no AddListener, so only persistent calls ever run. Invoke here is
        /// also internal, while Unity's UnityEvent.Invoke and UnityEvent&lt;T0&gt;.Invoke are
        /// public.
        /// </summary>
        internal void Invoke() { Prepare(new object[0]); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        internal void Invoke(T0 arg0)
        {
            foreach (Delegate d in Prepare(new object[] { arg0 })) ((UnityAction<T0>)d)(arg0);
        }
    }
}
