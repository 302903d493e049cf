// Stand-in for the engine's small static services: Time on a simulated clock, Debug (to a writer the host
// reads), Application, Screen, Input (states the host sets from typed commands), the inspector attributes,
// the UnityAction delegates and the enums the scripts name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        internal static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        internal static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        internal static int frameCount { get; private set; }
        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            time += deltaTime;
            unscaledTime += step;
            // Advances by the simulated step like the other clocks, whereas Unity's
            // realtimeSinceStartup follows wall-clock time.
            realtimeSinceStartup += step;
        }
        internal static void ResetClock() { timeScale = 1; deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0; frameCount = 0; }
    }

    public static class Debug
    {
        public static TextWriter Out = Console.Out;
        static void Write(string kind, object m) { Out.WriteLine(kind + (m == null ? "Null" : m.ToString())); }
        public static void Log(object m) { Write("[log] ", m); }
        public static void LogWarning(object m) { Write("[warning] ", m); }
        /// <summary>
        /// The context object is ignored here; Unity uses it to point at the object in the editor.
        /// </summary>
        public static void LogWarning(object m, Object context) { Write("[warning] ", m); }
        public static void LogError(object m) { Write("[error] ", m); }
        public static void LogError(object m, Object context) { Write("[error] ", m); }
        public static void LogException(Exception e) { Write("[exception] ", e); }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        /// <summary>
        /// Always reports LinuxPlayer, and identifier below is a fixed string, whereas Unity
        /// reports the running build's own values.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string identifier { get { return "com.vehicleshooter.game"; } }
        public static int targetFrameRate = -1;

        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LANGUAGE");
                if (string.IsNullOrEmpty(lang)) lang = Environment.GetEnvironmentVariable("LC_ALL");
                if (string.IsNullOrEmpty(lang)) lang = Environment.GetEnvironmentVariable("LANG");
                if (string.IsNullOrEmpty(lang) || lang == "C" || lang.StartsWith("C.") || lang == "POSIX") return SystemLanguage.English;
                string code = lang.Split(':')[0].Split('.')[0].Replace('_', '-');
                try
                {
                    string english = new CultureInfo(code).TwoLetterISOLanguageName == "iv" ? "" : new CultureInfo(code).Parent.EnglishName;
                    if (string.IsNullOrEmpty(english) || english.Contains("Invariant")) english = new CultureInfo(code).EnglishName;
                    english = english.Split(' ')[0];
                    if (english == "Norwegian" || english.StartsWith("Norwegian")) return SystemLanguage.Norwegian;
                    SystemLanguage l;
                    return Enum.TryParse(english, out l) ? l : SystemLanguage.Unknown;
                }
                catch (CultureNotFoundException) { return SystemLanguage.Unknown; }
            }
        }

        /// <summary>
        /// Only writes the address to the log, where Unity opens it in a browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Out.WriteLine("[url] " + url); }
        public static void Quit()
        {
            Debug.Out.WriteLine("[quit]");
            EngineLoop.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            // Does not end the process as Unity's player does: it only raises the flag, and the
            // host must check QuitRequested.
            EngineLoop.QuitRequested = true;
        }
    }


    public static class Screen
    {
        /// <summary>
        /// Plain writable fields with fixed defaults, unlike Unity's read-only values taken from
        /// the real display.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static float dpi = 160;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1, Alpha2, Alpha3, A = 97, D = 100, S = 115, W = 119, Mouse0 = 323 }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> buttons = new HashSet<string>(), buttonsDown = new HashSet<string>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        public static void SetAxis(string name, float value) { axes[name] = Mathf.Clamp(value, -1, 1); }
        public static void SetButton(string name, bool down)
        {
            if (down && buttons.Add(name)) buttonsDown.Add(name);
            if (!down) buttons.Remove(name);
        }
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) keys.Add(key);
            else keys.Remove(key);
        }
        internal static void EndFrame() { buttonsDown.Clear(); }
        internal static void Clear() { axes.Clear(); buttons.Clear(); keys.Clear(); EndFrame(); }

        /// <summary>
        /// An axis never set returns 0 here, where Unity throws for an axis that is not configured.
        /// No smoothing is applied, so GetAxisRaw and GetAxis give the same value, unlike Unity.
        /// </summary>
        public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }
        public static float GetAxisRaw(string name) { return GetAxis(name); }
        public static bool GetButtonDown(string name) { return buttonsDown.Contains(name); }
        public static bool GetKey(KeyCode k) { return keys.Contains(k); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float h) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string old) { } }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 a);
    public delegate void UnityAction<T0, T1>(T0 a, T1 b);
}
