using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using SmartLocalization;

public class MenuManager : UIManager
{
    public UISingleScreenBase disconnectedNotificationScreen;
    public UISingleScreenBase disconnectedPingNotificationScreen;
    public UISingleScreenBase pleaseRateScreen;
    public UISingleScreenBase exitDialogPanel;
    public UISingleScreenBase getCrystalsPanel;
    public UISingleScreenBase getExpPanel;
    public UISingleScreenBase updateDialogPanel;

    public static string MidState { get { return "2x{G"; } }
    public static string EndState { get { return "f}Z3v"; } }

    public string startState = "menu";
    protected GameObject EventSystem;
    protected int _levelsUnlocked;
    protected int targetUnlocked;
    protected int currentModelPrice;
    protected AdManager adManager;

    #region MonoBeh
    void Awake()
    {
        Application.targetFrameRate = 60;
        CrystalsManager.Initialise();
        GooglePGSHelper.Initialise();
        LocalisationManager.Initialise();
        ObjectFinder.Initialise();
        FindComponents();
        UnlockStartContent();
        EventSystem.gameObject.SetActive(false);
        EventSystem.gameObject.SetActive(true);
        CheckDisconectedMessage();
    }

    void Start()
    {
        Time.timeScale = 1;

        StartCoroutine(StartUI());
    }

    public void ShowGetCrystalsScreen()
    {
        if (getCrystalsPanel.ScreenActivated == false)
        {
            getCrystalsPanel.Localize();
            getCrystalsPanel.ActivateScreen();
        }
        getExpPanel.transform.SetSiblingIndex(0);
    }

    public void HideGetCrystalsScreen()
    {
        if (getCrystalsPanel.ScreenActivated == true)
        {
            getCrystalsPanel.DeactivateScreen();
        }
    }

    public void ShowGetExpScreen()
    {
        if (getExpPanel.ScreenActivated == false)
        {
            getExpPanel.Localize();
            getExpPanel.ActivateScreen();
        }
        getCrystalsPanel.transform.SetSiblingIndex(0);
    }

    public void Rate()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.cybersphereonline");
    }

    public void ShowMoreGames()
    {
        Application.OpenURL("https://play.google.com/store/apps/dev?id=DEVELOPER_ID");
    }

    void CheckDisconectedMessage()
    {
        int disconnectFlag = PlayerPrefs.GetInt("DisconnectedMsg", 0);
        if(disconnectFlag > 0)
        {
            if(disconnectFlag == 1 && disconnectedNotificationScreen != null)
            {
                LocalisationManager.Initialise(disconnectedNotificationScreen.gameObject);
                disconnectedNotificationScreen.ActivateScreen();

            }
            else if(disconnectFlag == 2 && disconnectedPingNotificationScreen != null)
            {
                LocalisationManager.Initialise(disconnectedPingNotificationScreen.gameObject);
                disconnectedPingNotificationScreen.ActivateScreen();
            }

            PlayerPrefs.SetInt("DisconnectedMsg", 0);
            PlayerPrefs.Save();
        }
        else if(PlayerPrefs.GetInt("RatedOnStore", 0) == 0 &&
                PlayerPrefs.GetInt("VictoryCount", 0) > 9)
        {
            LocalisationManager.Initialise(pleaseRateScreen.gameObject);
            pleaseRateScreen.ActivateScreen();
            PlayerPrefs.SetInt("RatedOnStore", 1);
            PlayerPrefs.Save();
        }
    }
    #endregion

    #region AddRegion
    public void ShowAd(string type)
    {
        adManager.ShowVideoAds();
    }
    protected IEnumerator ShowFlashEffect(Image image)
    {
        CanvasGroup canvasGroup = image.GetComponent<CanvasGroup>();
        float showTime = 0;
        float maxShowTime = 1;
        while(showTime < maxShowTime)
        {
            canvasGroup.alpha = (maxShowTime - showTime) / maxShowTime;
            showTime += Time.deltaTime;
            yield return null;
        }
    }
    #endregion

    #region NotificationRegion

    public override void ShowNotification(string notificationType)
    {
        switch(notificationType)
        {
            case "loginFailed":
                NotificationsManager.ShowNotification(NotificationsManager.NotificationType.GPError, string.Empty);
                break;
            case "dataSynchronised":
                NotificationsManager.ShowNotification(NotificationsManager.NotificationType.DataSaved, string.Empty);
                break;
            default:
                break;
        }
    }

    #endregion

    #region GooglePlayRegion

    public override void ShowSignInButton(bool show)
    {
        for (int i = 0; i < uiScreens.Length; i++)
        {
            if (uiScreens[i].screenType == UIScreen.UIScreenType.MenuSettingsUI)
            {
                uiScreens[i].GetComponent<UIScreenSettings>().ShowSignInButton(show);
                break;
            }
        }
    }

    #endregion

    #region EventCallbacks

    public void ShowNotification(int changeCount)
    {
        if (changeCount > 0)
        {
            try
            {
                HideGetCrystalsScreen();
            }
            catch
            {
                Debug.Log("Mode change after purchasing failed");
            }
        }
    }

    IEnumerator StartUI()
    {
        yield return null;
        yield return null;
        ChangeMode(UIScreen.UIScreenType.MenuMainUI);

        if (RemoteSettingsManager.appVersion > PlayerSpawner.currentAppVersion)
        {
            Debug.Log("version is outdated. Installed version is: " + PlayerSpawner.currentAppVersion + " , newest version is " + RemoteSettingsManager.appVersion);
            if(RemoteSettingsManager.versionChecked == false)
            {
                RemoteSettingsManager.versionChecked = true;
                if (updateDialogPanel.ScreenActivated == false)
                {
                    updateDialogPanel.Localize();
                    updateDialogPanel.ActivateScreen();
                }
            }
        }
    }

    public void exit()
    {
        PlayerPrefs.SetInt("GetSplash", 1);
        PlayerPrefs.Save();
        Application.Quit();
    }

    public void videoAdSuccess()
    {
        Debug.Log("videoAdSuccess!");
        CrystalsManager.changeCrystalsCount(1);
    }

    public void videoAdFail()
    {
    }

    public void videoAdSkipped()
    {
    }

    public void Share()
    {
#if UNITY_ANDROID
        if (UnityEngine.Application.platform == RuntimePlatform.Android)
        {
            string shareMessage = LanguageManager.Instance.GetTextValue("ShareMessageText");
            AndroidJavaClass intentclass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentclass.GetStatic<string>("ACTION_SEND"));
            intentObject.Call<AndroidJavaObject>("setType", "text/plain");
            intentObject.Call<AndroidJavaObject>("putExtra", intentclass.GetStatic<string>("EXTRA_SUBJECT"), "SUBJECT");
            intentObject.Call<AndroidJavaObject>("putExtra", intentclass.GetStatic<string>("EXTRA_TEXT"), shareMessage);

            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("startActivity", intentObject);
        }
#endif
    }


    public override void ShowLeaderboard()
    {
        if(Social.Active.localUser.authenticated)
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            GooglePGSHelper.ShowLeaderboardAfterLogin = true;
            ChangeMode(UIScreen.UIScreenType.MenuLoginUI);
        }
    }

    public void SaveGameInCloud()
    {
        if(Social.Active.localUser.authenticated)
        {
            GooglePGSHelper.CloudSynchronise(false);
            ChangeMode(UIScreen.UIScreenType.MenuMainUI);
        }
        else
        {
            GooglePGSHelper.SaveAfterLogin = true;
            ChangeMode(UIScreen.UIScreenType.MenuLoginUI);
        }
    }

    public void ShowGPLoginDialog()
    {
        ChangeMode(UIScreen.UIScreenType.MenuLoginUI);
    }
    #endregion

    #region PrivateRegion
    void UnlockStartContent()
    {
        if (PlayerPrefs.GetInt("game_level" + 19, 0) == 0)
        {
            PlayerPrefs.SetInt("game_level" + 19, 1);
        }
        if (PlayerPrefs.GetInt("game_level" + 0, 0) == 0)
        {
            PlayerPrefs.SetInt("game_level" + 0, 1);
        }

        if (PlayerPrefs.GetInt(ArmoryManager.plUnl + 6, 0) == 0)
        {
            PlayerPrefs.SetInt(ArmoryManager.plUnl + 6, 1);
        }

        if (PlayerPrefs.GetInt(ArmoryManager.drUnl + 0, 0) == 0)
        {
            PlayerPrefs.SetInt(ArmoryManager.drUnl + 0, 1);
        }

        if (PlayerPrefs.GetInt(ArmoryManager.wpUnl + 0, 0) == 0)
        {
            PlayerPrefs.SetInt(ArmoryManager.wpUnl + 0, 1);
        }
        if (PlayerPrefs.GetInt(ArmoryManager.wpUnl + 20, 0) == 0)
        {
            PlayerPrefs.SetInt(ArmoryManager.wpUnl + 20, 1);
        }
        if (PlayerPrefs.GetInt(ArmoryManager.wpUnl + 30, 0) == 0)
        {
            PlayerPrefs.SetInt(ArmoryManager.wpUnl + 30, 1);
        }

        if (PlayerPrefs.GetInt(ArmoryManager.mwUnl + 0, 0) == 0)
        {
            PlayerPrefs.SetInt(ArmoryManager.mwUnl + 0, 1);
        }

        if (PlayerPrefs.GetInt(ArmoryManager.mtUnl + 0, 0) == 0)
        {
            PlayerPrefs.SetInt(ArmoryManager.mtUnl + 0, 1);
        }

        if (PlayerPrefs.GetInt(ArmoryManager.peUnl + 0, 0) == 0)
        {
            PlayerPrefs.SetInt(ArmoryManager.peUnl + 0, 1);
        }

        PlayerPrefs.Save();
    }
    #endregion

    #region EventsregistrationRegion
    void OnEnable()
    {
        eventsSubscribe();
    }

    void OnDisable()
    {
        eventsUnSubscribe();
        StopAllCoroutines();
    }

    public void Exit()
    {
        Application.Quit();
    }

    void eventsSubscribe()
    {
        AdManager.onVideoAdShowFinished += videoAdSuccess;
        CrystalsManager.OnChangeCrystalsCount += ShowNotification;
    }

    void eventsUnSubscribe()
    {
        AdManager.onVideoAdShowFinished -= videoAdSuccess;
        CrystalsManager.OnChangeCrystalsCount -= ShowNotification;
    }
    #endregion

    void Update()
    {
        if (Input.GetKey(KeyCode.Escape) && !escapeCooldown)
        {
            if (singleScreens.Count > 0)
            {
                CloseLastSingleScreen();
            }
            else if (activeUiScreen.screenType == defaultScreen)
            {
                // exit program
                if (exitDialogPanel.ScreenActivated == false)
                {
                    exitDialogPanel.Localize();
                    exitDialogPanel.ActivateScreen();
                }
            }
            else if (activeUiScreen.screenType != defaultScreen)
            {
                GoToDefaultScreen();
            }
            StartCoroutine(EscapeCooldownCor());
        }
    }

    void OnApplicationQuit()
    {
        PlayerPrefs.SetInt("GetSplash", 1);
        PlayerPrefs.Save();
    }

    public void OnApplicationPause(bool paused)
    {
        PlayerPrefs.SetInt("GetSplash", 1);
    }

    protected override void FindComponents()
    {
        base.FindComponents();
        EventSystem = GameObject.Find("EventSystem");
        adManager = FindObjectOfType<AdManager>();
        clickSource = transform.GetComponent<AudioSource>();
    }
}
