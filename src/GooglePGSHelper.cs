using UnityEngine;

// Google Play Games sign-in: activates the platform and signs the local user in; a failed sign-in
// shows the UI's "loginFailed" notification. Also a scene component, so that the login screen's
// sign-in button can call SignIn.
public class GooglePGSHelper : MonoBehaviour
{
    public static bool ShowLeaderboardAfterLogin;
    public static bool SaveAfterLogin;

    public static void Initialise()
    {
        GooglePlayGames.PlayGamesPlatform.Activate();
        Social.localUser.Authenticate(OnAuthenticated);
    }

    public void SignIn()
    {
        Initialise();
    }

    static void OnAuthenticated(bool success)
    {
        if (!success)
        {
            ObjectFinder.GetUIManager().ShowNotification("loginFailed");
        }
    }

    public static void CloudSynchronise(bool load)
    {
        if (!Social.localUser.authenticated)
        {
            Debug.Log("GooglePGSHelper: cloud synchronisation skipped, nobody is signed in");
        }
    }
}
