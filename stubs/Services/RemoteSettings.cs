// Stand-in for UnityEngine.RemoteSettings: values come from a local "key=value" file named by the
// REMOTE_SETTINGS_FILE environment variable. The file is read a frame after the first handler subscribes to
// Updated, which then fires once; without a file nothing is read, Updated does not fire and Get* give defaults.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        static UpdatedEventHandler handlers;
        static bool requested;
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        static RemoteSettings() { EngineLoop.Cleared += () => { handlers = null; requested = false; values.Clear(); }; }

        public static event UpdatedEventHandler Updated
        {
            add
            {
                handlers += value;
                if (requested) return;
                requested = true;
                NextFrame.Post(Fetch);
            }
            remove { handlers -= value; }
        }

        static void Fetch()
        {
            string path = Environment.GetEnvironmentVariable("REMOTE_SETTINGS_FILE");
            if (string.IsNullOrEmpty(path)) return;
            if (!File.Exists(path))
            {
                Debug.LogWarning("RemoteSettings: settings file " + path + " not found");
                return;
            }
            values.Clear();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0 || line.TrimStart().StartsWith("#")) continue;
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            if (handlers != null) handlers();
        }

        public static int GetInt(string key, int defaultValue)
        {
            string s; int v;
            return values.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string s; float v;
            return values.TryGetValue(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }
    }
}
