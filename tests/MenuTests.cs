/*
 * Drives the menu scene through the host's text commands and checks the printed output, the live
 * scene objects and the saved PlayerPrefs. Run and RunWith point the static prefs path at a new
 * scratch file holding the given saved lines and start a fresh launch. Again starts another launch
 * on that same file, and Exec keeps running commands in the current session while it captures
 * Debug.Out. Outputs are often split at a command's echo, such as "> click", so that an assertion
 * sees only what followed one step. Because prefs and the loaded scene are shared statics, a test
 * must call Run or RunWith before Again or Exec.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Common;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Jobs 1-10: host/'s menu scene through typed commands (several in a string, separated by ';'), then the
// rules they rest on.
public class MenuTests
{
    // The store id the game names in the given PurchasesManager field.
    static string Product(string field)
    {
        // Reads a private static field by reflection, so the test uses the same store id as the
        // game; GetValue(null) works here only because the field is static.
        return (string)typeof(CompleteProject.PurchasesManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }
    /// <summary>
    /// Path of the PlayerPrefs file made by the latest RunWith; Again reuses it, and every Run
    /// replaces it.
    /// </summary>
    static string prefs;

    // A launch with a fresh PlayerPrefs file holding the saved lines.
    static string RunWith(string[] saved, string commands)
    {
        prefs = Scratch.File();
        // Each saved string becomes one line of the file; the tests write them as type, key and
        // value separated by tabs, e.g. "i\tVictoryCount\t10".
        File.WriteAllLines(prefs, saved);
        return Again(commands);
    }

    /// <summary>
    /// An empty saved array gives an empty prefs file, so the launch starts with no saved keys.
    /// </summary>
    static string Run(string commands) { return RunWith(new string[0], commands); }

    // The next launch, with the same PlayerPrefs file.
    static string Again(string commands) { return Commands.Run(commands.Split(';'), prefs); }

    /// <summary>
    /// Runs commands in the live session without relaunching; Debug.Out is swapped for a
    /// StringWriter and restored in finally, so a throwing command still leaves the previous writer
    /// in place for later tests.
    /// </summary>
    static string Exec(string commands)
    {
        var w = new StringWriter();
        TextWriter old = Debug.Out;
        Debug.Out = w;
        try { foreach (string l in commands.Split(';')) Commands.Execute(l); }
        finally { Debug.Out = old; }
        return w.ToString();
    }

    /// <summary>
    /// Each part only has to appear somewhere in the output; their order is not checked.
    /// </summary>
    static void Has(string output, params string[] parts) { foreach (string p in parts) Assert.Contains(p, output); }

    static T Find<T>(string name) where T : Component { return Commands.FindObject(name).GetComponent<T>(); }

    /// <summary>
    /// Checks the child's own activeSelf flag, so a child that is enabled under an inactive parent
    /// still counts as shown.
    /// </summary>
    static bool Shown(string parent, string child) { return Commands.FindObject(parent).transform.Find(child).gameObject.activeSelf; }

    static MenuManager Menu { get { return UnityEngine.Object.FindObjectOfType<MenuManager>(); } }

    static int Crystals
    {
        // Reads the crystal count the way the game stores it: the "CrystalsCountK" string is
        // decrypted with CrystalsManager.ep and parsed; a missing key counts as 0.
        get { return PlayerPrefs.HasKey("CrystalsCountK") ? int.Parse(B64X.Decrypt(PlayerPrefs.GetString("CrystalsCountK"), CrystalsManager.ep)) : 0; }
    }

    /// <summary>
    /// The variable holds value only while run executes; the old value is put back in finally, even
    /// when run throws.
    /// </summary>
    static string WithEnv(string name, string value, Func<string> run)
    {
        string old = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
        try { return run(); }
        finally { Environment.SetEnvironmentVariable(name, old); }
    }

    [Fact]
    public void Job1_LaunchShowsTheMainMenuOverTheDemo()
    {
        // A first launch writes default progress: game_level19, model 6 and weapon 30 come out
        // unlocked, and the radar line for the demo character ends right after its colon.
        string o = Run("frames 3; show; prefs");
        Has(o, "screen MenuMainUI", "char PlayerModel6(Clone) team 0", "radar PlayerModel6(Clone): \n", "pref ProgrConstCountK = ", "game_level19 = 1", "plUnl6 = 1", "wpUnl30 = 1");
        Assert.NotNull(GameObject.Find("directorDemo(Clone)"));
        // The demo's active player is driven by its enabled Ai component.
        Assert.True(PlayerSpawner.myActivePlayer.GetComponent<Ai>().enabled);

        string remote = Scratch.File();
        File.WriteAllLines(remote, new[] { "AppVersionAndroid=60" });
        // Clears the static flag so this launch reads the remote version again instead of keeping
        // the earlier launch's result.
        RemoteSettingsManager.versionChecked = false;
        // The remote settings file and ten saved victories make the first menu show both the rate
        // and update panels; after reloading menu in the same launch, p[1] lists no panel.
        string[] p = WithEnv("REMOTE_SETTINGS_FILE", remote,
            () => RunWith(new[] { "i\tVictoryCount\t10" }, "frames 3; screens; load menu; frames 3; screens")).Split("> load menu");
        Has(p[0], "panel PleaseRatePanel", "panel UpdateDialogPanel");
        Assert.DoesNotContain("panel ", p[1]);
        // A saved DisconnectedMsg flag shows its panel once and is written back as 0.
        Has(RunWith(new[] { "i\tDisconnectedMsg\t1" }, "frames 3; screens; prefs"), "panel DisconnectedPanel", "pref DisconnectedMsg = 0");
    }

    [Fact]
    public void Job2_ButtonsChangeScreens()
    {
        Run("frames 3; click PlayButton");
        Assert.True(Menu.clickSource.isPlaying);
        // p[0] ends with the screens listing taken after PlayButton, and p[1] holds the listing
        // taken after the back button.
        string[] p = Exec("seconds 0.5; screens; click BackButton_Levels; seconds 0.5; screens").Split("> click");
        Assert.EndsWith("scene menu\nscreen MenuLevelSelectUI\n", p[0]);
        Assert.Contains("screen MenuMainUI", p[1]);
        // The get-crystals screen opens over the main menu, so both screens are listed.
        Has(Exec("click GetCrystalsButton; seconds 0.5; screens"), "screen MenuMainUI", "screen MenuGetCrystalsUI");
        Assert.DoesNotContain("GetCrystalsUI", Exec("click BackButton_GetCrystals; seconds 0.5; screens"));
        // Rate and more games only print the URL they open; Exit opens a dialog, and its Yes
        // button prints the quit marker.
        Has(Exec("click RateButton; click MoreGamesButton; click ExitButton; frames 2; screens; click ExitYesButton"),
            "[url] https://play.google.com/store/apps/details?id=", "[url] https://play.google.com/store/apps/dev?id=",
            "panel ExitDialogPanel", "[quit]");
        // The exit path leaves GetSplash saved as 1.
        Assert.Equal(1, PlayerPrefs.GetInt("GetSplash"));
    }

    [Fact]
    public void Job3_SettingsAreStoredAppliedAndRestored()
    {
        string o = Run("frames 3; click SettingsButton; seconds 0.5; toggle MusicToggle off; toggle SoundsToggle off; toggle DynamicJoystickToggle on;" +
            "toggle ThirdPersonToggle off; slider SensitivitySlider 0.8; dropdown GraphicsDropdown 0; dropdown RegionDropdown 3; effects; prefs");
        // Music off shows up as a mixer volume of -80.0, region entry 3 is stored as "asia", and
        // quality 0 turns the weather off and swaps the water to its low version.
        Has(o, "pref enableMusic = 0", "pref enableSounds = 0", "pref enableDynJoy = 1", "pref enableThirdPerson = 0", "pref lookSensitivity = 0.8",
            "pref graphicsQuality = 0", "Region = asia", "musicVol -80.0", "Weather: off", "water: high hidden, low shown");
        // Quality 0 also removes the directional light's shadows.
        Assert.Equal(LightShadows.None, Find<Light>("Directional Light").shadows);

        // Again relaunches on the same prefs file, so every stored setting must be read back into
        // both the controls and the effects.
        Has(Again("frames 3; click SettingsButton; seconds 0.5; texts; effects"), "GraphicsDropdownLabel: Minimum", "RegionDropdownLabel: Asia",
            "musicVol -80.0", "Weather: off");
        Assert.False(Find<Toggle>("MusicToggle").isOn || Find<Toggle>("SoundsToggle").isOn || Find<Toggle>("ThirdPersonToggle").isOn);
        Assert.True(Find<Toggle>("DynamicJoystickToggle").isOn);
        Assert.Equal(0.8f, Find<Slider>("SensitivitySlider").value);
        // Turning sounds off also clears the static click flag.
        Assert.False(SettingsManager.enableClicks);
    }

    [Fact]
    public void Job4_ControlsLayoutSavesAndResets()
    {
        const string open = "frames 3; click SettingsButton; seconds 0.5; click ControlsSettingsButton; frames 2; dropdown CameraModeDropdown 1;";
        // Pressing a mirror selects it; dragging by (50,20) moves the move joystick from its
        // default (-350,-200) to (-300,-180), the slider sets its scale, and Save writes
        // MoveJoyX1, MoveJoyY1 and MoveJoyS1.
        string[] p = Run(open + "down MoveJoystickMirror; drag MoveJoystickMirror 50 20; slider ScaleSlider 1.2; click SaveControlsButton; prefs;" +
            "click CloseControlsButton; seconds 0.5; screens").Split("> click CloseControlsButton");
        Has(p[0], "pref MoveJoyX1 = -300", "pref MoveJoyY1 = -180", "pref MoveJoyS1 = 1.2");
        // Closing right after a save asks nothing and closes the controls panel.
        Assert.DoesNotContain("panel Controls", p[1]);

        // An unsaved drag makes Close open the exit dialog, while the move joystick keeps its
        // saved position.
        string o = Again(open + "down LookJoystickMirror; drag LookJoystickMirror -30 10; click CloseControlsButton; frames 2; screens");
        Assert.Contains("panel ControlsSettingsExitDialog", o);
        Assert.Equal(new Vector2(-300, -180), Find<RectTransform>("MoveJoystickMirror").anchoredPosition);
        // In camera mode 1 the fire button's mirror is hidden.
        Assert.False(Shown("ControlsLayout", "FireButtonMirror"));
        Assert.DoesNotContain("panel Controls", Exec("click DiscardChangesButton; seconds 0.5; screens"));
        Exec(open.Substring(9));
        // On reopening, the look joystick is back at its default (350,-200), so the discarded drag
        // was not kept.
        Assert.Equal(new Vector2(350, -200), Find<RectTransform>("LookJoystickMirror").anchoredPosition);

        // Reset returns the layout to its defaults; Close then asks, and SaveAndClose writes them,
        // giving X -350 and scale 1.
        o = Exec("click ResetControlsButton; click CloseControlsButton; frames 2; click SaveAndCloseButton; seconds 0.5; screens; prefs");
        Assert.DoesNotContain("panel Controls", o);
        Assert.Contains("pref MoveJoyX1 = -350", o);
        Assert.Equal(1f, PlayerPrefs.GetFloat("MoveJoyS1"));

        // The live controls are the level's HUD: Save from the pause screen moves them, the next start reads the layout.
        Exec("load game_level0; frames 10; click RespawnButton; frames 15");
        RectTransform stick = Find<RectTransform>("MoveJoystick");
        // On first respawn the HUD stick sits at the saved default layout position.
        Assert.Equal(new Vector2(-350, -200), stick.anchoredPosition);
        Exec("click PauseButton; seconds 0.5; click ControlsSettingsButton; frames 2; down MoveJoystickMirror; drag MoveJoystickMirror 50 20;" +
            "slider ScaleSlider 1.2; click SaveControlsButton");
        Assert.Equal(new Vector2(-300, -180), stick.anchoredPosition);
        // A 1.2 scale makes the stick 240 wide, i.e. 1.2 times a base width of 200.
        Assert.Equal(240f, stick.sizeDelta.x, 3);
        // A new launch reads the saved layout, so the stick starts at the position that was saved.
        Again("load game_level0; frames 10; click RespawnButton; frames 15");
        Assert.Equal(new Vector2(-300, -180), Find<RectTransform>("MoveJoystick").anchoredPosition);

        // The control selected before Reset or Save stays the one the slider scales and the drag moves.
        p = Run(open + "down MoveJoystickMirror; click ResetControlsButton; slider ScaleSlider 1.2; click SaveControlsButton; prefs;" +
            "drag MoveJoystickMirror 10 10; slider ScaleSlider 0.8; click SaveControlsButton; prefs").Split("> drag");
        // After Reset the move joystick is still selected, so its scale saves as 1.2 while the
        // ability button stays at 1.
        Has(p[0], "pref AbilityBtnS1 = 1\n", "pref MoveJoyS1 = 1.2");
        // The (10,10) drag starts from the reset default of -350, which gives X -340.
        Has(p[1], "pref AbilityBtnS1 = 1\n", "pref MoveJoyS1 = 0.8", "pref MoveJoyX1 = -340");
        // Reopened while it still fades out, the panel stays open.
        Assert.Contains("panel ControlsSettingsPanel", Exec("click CloseControlsButton; frames 2; click ControlsSettingsButton; seconds 0.5; screens"));
    }

    [Fact]
    public void Job5_TextsComeFromTheLanguageFile()
    {
        // With LANGUAGE set to a French locale, the checked texts still come out as these English
        // strings.
        Has(WithEnv("LANGUAGE", "fr_FR.UTF-8", () => Run("frames 3; click SettingsButton; seconds 0.5; click ControlsSettingsButton; frames 2; texts")),
            "text SettingsTitle: Settings", "text CameraModeDropdownLabel: Fire button");
        LanguageManager lm = LanguageManager.Instance;
        foreach (string scene in new[] { "menu", "game_level0" })
        {
            Exec("load " + scene + "; frames 2");
            // Every TranslatableText object in both scenes needs a non-empty entry under its own
            // name; only active ones are also required to display exactly that entry.
            foreach (GameObject g in EngineLoop.SceneObjects().Where(g => g.CompareTag("TranslatableText")))
            {
                Assert.False(string.IsNullOrEmpty(lm.GetTextValue(g.name)), g.name);
                if (g.activeInHierarchy) Assert.Equal(lm.GetTextValue(g.name), g.GetComponent<Text>().text);
            }
        }
        // Respawning in the level shows the chat help text.
        Has(Exec("click RespawnButton; frames 15; texts"), "text ChatHelpText: Help me!");
    }

    [Fact]
    public void Job6_LevelButtonsShowLocksAndStars()
    {
        // Three stars on game_level1, which is also marked as last unlocked.
        RunWith(new[] { "i\tgame_level1\t3", "s\tlastUnlockedLevel\tgame_level1" }, "frames 3; click PlayButton; frames 5");
        Transform l1 = Commands.FindObject("game_level1").transform;
        Assert.True(!Shown("game_level1", "LockedImage") && Shown("game_level3", "LockedImage"));
        // Three stars give a rating image 64 wide.
        Assert.Equal(64, ((RectTransform)l1.Find("RatingImage")).rect.width);
        // The newly unlocked level's image is visible at first; after two seconds it is hidden and
        // lastUnlockedLevel is cleared, so the effect plays once.
        Assert.True(l1.Find("UnlockedImage").GetComponent<CanvasGroup>().alpha > 0);
        Exec("seconds 2");
        Assert.False(Shown("game_level1", "UnlockedImage"));
        Assert.Equal("", PlayerPrefs.GetString("lastUnlockedLevel"));

        // Clicking a locked level keeps the menu scene; clicking an unlocked one loads its scene
        // in single mode inside an offline room.
        string[] p = Exec("click game_level3; frames 3; screens; click game_level1; frames 3; screens").Split("> click game_level1");
        Assert.Contains("scene menu", p[0]);
        Assert.Contains("scene game_level1", p[1]);
        Assert.Equal((int)PlayerSpawner.GameMode.Single, PlayerPrefs.GetInt("GameMode"));
        Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
    }

    [Fact]
    public void Job7_ArmoryShowsPricesBuysWithCrystalsAndChoosesTheVehicle()
    {
        // Eight ad rewards; a weapon bought in the frame the armory opens (3 crystals), before its price shows.
        string o = Run("frames 3; click GetCrystalsButton; seconds 0.5" + string.Concat(Enumerable.Repeat("; click WatchAdButton; frames 2", 8)) +
            "; click BackButton_GetCrystals; seconds 0.5; click MultiplayerButton; frames 3; click BackButton_Multiplayer; seconds 0.5;" +
            "click ArmoryButton; click Item_Weapon1; seconds 3; texts");
        // The armory runs in an offline room with the follow camera disabled and the camera parked
        // within 0.1 of ArmoryCameraPoint.
        Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
        Assert.False(Camera.main.GetComponent<CameraFollow>().enabled);
        Assert.True(Vector3.Distance(Camera.main.transform.position, GameObject.Find("ArmoryCameraPoint").transform.position) < 0.1f);
        // Eight ad rewards give 8 crystals; Weapon1 costs 3 of them, which leaves 5.
        Has(o, "Price_PlayerModel6: Owned", "Price_PlayerModel1: 5", "Price_PlayerModel2: 10", "Price_Weapon0: Owned", "Price_Weapon1: Owned",
            "Price_SuppotDrone1: 5");
        // An owned weapon of the demo's start model (armory number 20) becomes its active weapon.
        Assert.Contains("weapon 20", Exec("click Item_Explosive20; frames 2; chars"));

        // The first click buys model 1 with the remaining 5 crystals, the second makes it the demo
        // character, and model 2 at 10 opens the get-crystals panel instead; p[1], p[2] and p[3]
        // follow each click in turn.
        string[] p = Exec("click Item_PlayerModel1; frames 2; texts; click Item_PlayerModel1; frames 2; chars; click Item_PlayerModel2; frames 2;" +
            "screens").Split("> click Item_PlayerModel");
        Assert.Contains("Price_PlayerModel1: Owned", p[1]);
        Assert.Contains("char PlayerModel1(Clone) team 0", p[2]);
        Assert.Contains("panel GetCrystalsPanel", p[3]);
        Assert.Equal(0, Crystals);
        // The chosen model number 1 is saved, and model 2 gets no unlock key.
        Assert.Equal(1, PlayerPrefs.GetInt(ArmoryManager.playerKey));
        Assert.False(PlayerPrefs.HasKey(ArmoryManager.plUnl + 2));
    }

    [Fact]
    public void Job8_StorePricesAndAnUnpaidPurchase()
    {
        // A new process has no store connection yet.
        foreach (string f in new[] { "m_StoreController", "m_StoreExtensionProvider" })
            typeof(CompleteProject.PurchasesManager).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Before the first frames the store has no prices, shown as "?"; afterwards the price
        // reads as digits with two decimals and a dollar sign.
        string o = Run("texts; frames 3; click GetCrystalsButton; seconds 0.5; texts; click Buy10CrystalsButton; frames 3;" +
            "click RestorePurchasesButton");
        string[] p = o.Split("> frames 3");
        Assert.Contains("text Price10Crystals: ?", p[0]);
        Assert.Matches(@"text Price10Crystals: \d+\.\d\d \$", p[1]);
        // An unpaid purchase fails with PaymentDeclined, restore is reported as unsupported, and
        // no crystals are granted.
        Has(o, "Product: '" + Product("product10Crystals") + "', PurchaseFailureReason: PaymentDeclined", "RestorePurchases FAIL. Not supported on this platform");
        Assert.Equal(0, Crystals);
    }

    [Fact]
    public void Job9_AdRewardClosesTheGetCrystalsPanel()
    {
        Run("frames 3; click ArmoryButton; seconds 0.5");
        Text label = Menu.getCrystalsPanel.transform.Find("NotEnoughCrystalsText").GetComponent<Text>();
        // Overwriting the label shows whether opening the panel rewrites it: the first opening
        // writes "Not enough crystals", and after the exp panel is closed the same button leaves
        // it untouched.
        label.text = "stale";
        Has(Exec("click GetCrystalsButton_Armory; frames 2; texts; click GetExpButton_Armory; frames 2; screens"),
            "text NotEnoughCrystalsText: Not enough crystals", "panel GetExpPanel");
        // The exp panel comes after the crystals panel among their siblings, so it is drawn on
        // top.
        Assert.True(Menu.getCrystalsPanel.transform.GetSiblingIndex() < Menu.getExpPanel.transform.GetSiblingIndex());
        Exec("click CloseButton_GetExp; seconds 0.5");
        label.text = "stale";
        // One watched ad closes the panel and grants 1 crystal.
        string[] p = Exec("click GetCrystalsButton_Armory; frames 2; texts; click WatchAdButton_Panel; seconds 0.5; screens").Split("> click WatchAd");
        Assert.Contains("text NotEnoughCrystalsText: stale", p[0]);
        Assert.DoesNotContain("panel ", p[1]);
        Assert.Equal(1, Crystals);
    }

    [Fact]
    public void Job10_SignInFeaturesOpenTheLogin()
    {
        // When not signed in, leaderboard and cloud save both open the login screen, and each sets
        // its GooglePGSHelper flag.
        Has(Run("frames 3; click LeaderboardButton; seconds 0.5; screens"), "screen MenuLoginUI");
        Has(Exec("click BackButton_Login; seconds 0.5; screens; click CloudSaveButton; seconds 0.5; screens"), "screen MenuMainUI", "screen MenuLoginUI");
        Assert.True(GooglePGSHelper.ShowLeaderboardAfterLogin && GooglePGSHelper.SaveAfterLogin);
        // Signing in fails in this host and shows a notification.
        Has(Exec("click SignInButton_Login; frames 1; texts"), "text NotificationText: Sign-in failed");
    }

    [Fact]
    public void ChoosingTheBestRegionOrAutomaticClearsTheManualRegion()
    {
        // A saved best region of "us" labels the automatic entry "USA (AUTO)".
        Assert.Contains("Label: USA (AUTO)", RunWith(new[] { "s\tPUNCloudBestRegion\tus" }, "frames 3; click SettingsButton; seconds 0.5; texts"));
        foreach (int i in new[] { 1, 8 })
        {
            // After manual region 7, choosing entry 1 or 8 clears PUNCloudManualRegion, and after
            // a reload the dropdown shows entry 1.
            Exec("dropdown RegionDropdown 7; dropdown RegionDropdown " + i + "; load menu; frames 3; click SettingsButton; seconds 0.5");
            Assert.Equal("", PlayerPrefs.GetString("PUNCloudManualRegion"));
            Assert.Equal(1, Find<Dropdown>("RegionDropdown").value);
        }
    }

    [Fact]
    public void OldSavesUnlockALevelAfterOneWithStars()
    {
        // Only game_level3 gains a key, set to 1 and unlocked; game_level1 and game_level5 get no
        // key and stay locked.
        RunWith(new[] { "i\tgame_level0\t4", "i\tgame_level2\t3", "i\tgame_level4\t1" }, "frames 3; click PlayButton; frames 3");
        Assert.Equal(1, PlayerPrefs.GetInt("game_level3"));
        Assert.False(Shown("game_level3", "LockedImage"));
        foreach (string level in new[] { "game_level1", "game_level5" })
        {
            Assert.False(PlayerPrefs.HasKey(level));
            Assert.True(Shown(level, "LockedImage"));
        }
    }

    [Fact]
    public void PaidPurchasesGrantCrystalsOrMaximumExperience()
    {
        Run("frames 3; click GetCrystalsButton; seconds 0.5");
        // Marks both products as paid in the store, so the purchases below succeed.
        foreach (string p in new[] { "50Crystals", "MaxLevel" }) StandInStore.MarkPaid(Product("product" + p));
        string o = Exec("click Buy50CrystalsButton; frames 2; click BackButton_GetCrystals; seconds 0.5; click GetExpButton; frames 2;" +
            "click ExpShopButton; frames 2; click BuyMaxLevelButton; frames 2; texts");
        Assert.Equal(50, Crystals);
        // Buying the max level sets experience to the maximum, shows it as max/max, and hides the
        // buy button.
        int max = ExperienceVisualizer.GetMaxExpCount();
        Assert.Equal(max, CrystalsManager.ExperienceCount);
        Assert.Contains("text ExperienceValue: " + max + "/" + max, o);
        Assert.False(Shown("ExpShopPanel", "BuyMaxLevelButton"));
    }

    [Fact]
    public void EscapeClosesAPanelElseAsksToExitElseGoesToTheDefaultScreen()
    {
        // Four Escape presses, each followed by 0.6 s: the first closes the panel over the armory,
        // the second leaves the armory, the third opens the exit dialog on the main menu, and the
        // fourth closes it.
        string[] s = Run("frames 3; click ArmoryButton; seconds 0.5; click GetCrystalsButton_Armory; frames 2" +
            string.Concat(Enumerable.Repeat("; press Escape; seconds 0.6; screens", 4))).Split("> press Escape");
        Assert.Contains("screen MenuArmoryUI", s[1]);
        Assert.DoesNotContain("panel ", s[1]);
        Assert.DoesNotContain("screen MenuArmoryUI", s[2]);
        Assert.Contains("panel ExitDialogPanel", s[3]);
        Assert.DoesNotContain("panel ", s[4]);
    }
}
