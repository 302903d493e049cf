// Stand-in for UnityEngine.AndroidJavaObject / AndroidJavaClass: this is no Android device, so creating a
// class throws, as it would without an Android runtime; the game's signature checks catch it and stay in force.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected static Exception NoRuntime() { return new Exception("AndroidJavaObject: no Android runtime"); }

        public T Call<T>(string methodName, params object[] args) { throw NoRuntime(); }
        public T Get<T>(string fieldName) { throw NoRuntime(); }
        public T GetStatic<T>(string fieldName) { throw NoRuntime(); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw new Exception("AndroidJavaClass: no Android runtime"); }
    }
}
