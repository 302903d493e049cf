// Stand-in for SmartLocalization's LanguageManager: keeps one language's key/value texts, read from the
// TextAsset "Localization/Language.<code>" shipped in src/Resources (lines "key=value", "#" comments,
// "\n" in a value is a line break). English ("en") loads first; an unknown language code keeps the current one.
using System.Collections.Generic;
using UnityEngine;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class LanguageManager
    {
        const string DefaultLanguage = "en";
        static LanguageManager instance;
        Dictionary<string, string> texts = new Dictionary<string, string>();
        string language;

        public event ChangeLanguageEventHandler OnChangeLanguage;

        static LanguageManager() { EngineLoop.Cleared += () => instance = null; }

        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LanguageManager();
                    instance.ChangeLanguage(DefaultLanguage);
                }
                return instance;
            }
        }

        public static bool HasInstance { get { return instance != null; } }

        public void ChangeLanguage(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode) || languageCode == language) return;
            TextAsset file = Resources.Load<TextAsset>("Localization/Language." + languageCode);
            if (file == null)
            {
                Debug.LogWarning("LanguageManager: no language file for '" + languageCode + "', keeping '" + language + "'");
                return;
            }
            texts = Parse(file.text);
            language = languageCode;
            if (OnChangeLanguage != null) OnChangeLanguage(this);
        }

        public string GetTextValue(string key)
        {
            string v;
            return key != null && texts.TryGetValue(key, out v) ? v : null;
        }

        static Dictionary<string, string> Parse(string text)
        {
            var d = new Dictionary<string, string>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                int eq = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || eq <= 0) continue;
                d[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
            }
            return d;
        }
    }
}
