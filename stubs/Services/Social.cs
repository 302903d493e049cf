// Stand-in for UnityEngine.Social / UnityEngine.SocialPlatforms, Google Play Games' PlayGamesPlatform and the
// game's GooglePGSHelper sign-in helper: there is no sign-in service here, so nobody is signed in,
// Authenticate answers false (the helper shows the UI's "loginFailed" notification), score and achievement
// reports answer false, and the UI calls only log.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowLeaderboardUI();
    }

    public class Local : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser { get { return this; } }
        public bool authenticated { get { return false; } }

        public void Authenticate(Action<bool> callback)
        {
            Debug.Log(GetType().Name + ": sign-in failed, no account on this device");
            if (callback != null) callback(false);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log(GetType().Name + ": score " + score + " for " + board + " not reported, nobody is signed in");
            if (callback != null) callback(false);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log(GetType().Name + ": progress " + progress + " for " + achievementID + " not reported, nobody is signed in");
            if (callback != null) callback(false);
        }

        public void ShowLeaderboardUI() { Debug.Log(GetType().Name + ": leaderboard UI not shown, nobody is signed in"); }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform active;
        static Social() { EngineLoop.Cleared += () => active = null; }

        public static ISocialPlatform Active
        {
            get { return active ?? (active = new Local()); }
            set { active = value; }
        }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        static readonly PlayGamesPlatform instance = new PlayGamesPlatform();
        public static PlayGamesPlatform Instance { get { return instance; } }
        internal static PlayGamesPlatform Activate() { Social.Active = instance; return instance; }
        public bool IsAuthenticated() { return authenticated; }
    }
}

// The helper is also a scene component, so that the login screen's sign-in button can call SignIn.
public class GooglePGSHelper : MonoBehaviour
{
    public static bool ShowLeaderboardAfterLogin;
    public static bool SaveAfterLogin;

    static GooglePGSHelper() { EngineLoop.Cleared += () => ShowLeaderboardAfterLogin = SaveAfterLogin = false; }

    public static void Initialise()
    {
        GooglePlayGames.PlayGamesPlatform.Activate();
        Social.localUser.Authenticate(OnAuthenticated);
    }

    public void SignIn() { Initialise(); }

    // Nobody can sign in here: a failed sign-in is shown through the game's UI manager, ShowNotification("loginFailed").
    static void OnAuthenticated(bool success)
    {
        if (success) return;
        foreach (MonoBehaviour ui in EngineLoop.All<MonoBehaviour>())
        {
            System.Reflection.MethodInfo show = ui.GetType().GetMethod("ShowNotification", new[] { typeof(string) });
            if (show != null) show.Invoke(ui, new object[] { "loginFailed" });
        }
    }

    public static void CloudSynchronise(bool load)
    {
        if (!Social.localUser.authenticated) Debug.Log("GooglePGSHelper: cloud synchronisation skipped, nobody is signed in");
    }
}
