// Stand-in for UnityEngine.Social / UnityEngine.SocialPlatforms and Google Play Games' PlayGamesPlatform:
// there is no sign-in service here, so nobody is signed in, Authenticate answers false, score and achievement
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
        /// <summary>
        /// authenticated is always false and Authenticate always answers false, unlike Unity's
        /// Local platform, which signs in a local user. IsAuthenticated on PlayGamesPlatform
        /// therefore also stays false.
        /// </summary>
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
        public static PlayGamesPlatform Activate() { Social.Active = instance; return instance; }
        public bool IsAuthenticated() { return authenticated; }
    }
}
