// Stand-in for PlayerPrefs (kept in one file named by the PLAYERPREFS_FILE environment variable, written on
// Save and on quit), Resources (prefabs the host registers by name, TextAssets read from the Resources
// folder shipped beside the program) and SceneManager (scenes the host builds in code, by name).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string path;

        public static void Open(string file)
        {
            path = file;
            values = new Dictionary<string, object>();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                string k = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                if (p[0] == "i") values[k] = int.Parse(v, CultureInfo.InvariantCulture);
                else if (p[0] == "f") values[k] = float.Parse(v, CultureInfo.InvariantCulture);
                else values[k] = v;
            }
        }
        static void Load()
        {
            if (values != null) return;
            Open(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.txt"));
        }
        public static IEnumerable<KeyValuePair<string, object>> All() { Load(); return values.OrderBy(k => k.Key, StringComparer.Ordinal).ToList(); }

        public static void Save()
        {
            Load();
            File.WriteAllLines(path, values.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" +
                Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }
        public static bool HasKey(string key) { Load(); return values.ContainsKey(key); }
        public static void SetInt(string key, int v) { Load(); values[key] = v; }
        public static void SetFloat(string key, float v) { Load(); values[key] = v; }
        public static void SetString(string key, string v) { Load(); values[key] = v ?? ""; }
        public static int GetInt(string key, int def = 0) { Load(); object v; return values.TryGetValue(key, out v) && v is int ? (int)v : def; }
        public static float GetFloat(string key, float def = 0) { Load(); object v; return values.TryGetValue(key, out v) && v is float ? (float)v : def; }
        public static string GetString(string key, string def = "") { Load(); object v; return values.TryGetValue(key, out v) && v is string ? (string)v : def; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(byte[] data) { this.data = data; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        private static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        sealed class Scope : IDisposable { public void Dispose() { EngineLoop.assetDepth--; } }
        public static IDisposable PrefabScope() { EngineLoop.assetDepth++; return new Scope(); }
        public static void RegisterPrefab(string path, Object prefab) { prefabs[path] = prefab; }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            Object o;
            if (prefabs.TryGetValue(path, out o) && type.IsInstanceOfType(o)) return o;
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
        static Scene active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void RegisterScene(string name, Action build)
        {
            builders.RemoveAll(b => b.Key == name);
            builders.Add(new KeyValuePair<string, Action>(name, build));
        }
        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            if (builders.FindIndex(b => b.Key == name) < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            // Called outside a frame, the scene is built at once, before LoadScene returns; Unity
            // always loads it on the next frame.
            if (EngineLoop.InFrame) EngineLoop.pendingScene = name;
            else LoadNow(name);
        }

        internal static void LoadNow(string name)
        {
            int i = builders.FindIndex(b => b.Key == name);
            active = new Scene { name = name, buildIndex = i };
            EngineLoop.LoadScene(name, builders[i].Value);
            // The mode argument goes no further than LoadScene: every load here replaces the scene
            // and sceneLoaded always reports Single, where Unity adds an Additive scene to the
            // ones already loaded.
            if (sceneLoaded != null) sceneLoaded(active, LoadSceneMode.Single);
        }
    }
}
