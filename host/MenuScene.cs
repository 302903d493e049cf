// The "menu" scene as the editor saved it: MenuCreator instantiating the menu prefab (MenuManager with its
// screens and panels, settings, controls layout, store, level buttons; the multiplayer screen's panels come
// from MultiplayerScene.cs), the camera, the demo battle's PlayerSpawner, the world and the scene services.
// Also the "LocalisationManager" Resources prefab.
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CompleteProject;
using SmartLocalization.Editor;
using S = UIScreen.UIScreenType;

public static partial class Scenes
{
    /// <summary>
    /// Scene names for the level grid, in grid order. BuildLevelSelect names each level button
    /// after its entry and treats the last entry as the training level, so the training level must
    /// stay last.
    /// </summary>
    public static readonly string[] MenuLevels =
        { "game_level0", "game_level1", "game_level2", "game_level3", "game_level4", "game_level5", "game_level6", "game_level7", "game_level8", "game_level19" };
    /// <summary>
    /// Localisation keys and labels for levels 0 to 8, matched to MenuLevels by index. There are
    /// nine because the tenth, training, entry takes its own text and never indexes these arrays.
    /// </summary>
    static readonly string[] mapKeys = { "IslandText", "DesertText", "IcebergText", "MoonText", "LavaText", "BridgeText", "MarsText", "TowerText", "MountainText" };
    static readonly string[] mapNames = { "Island", "Desert", "Iceberg", "Moon", "Lava", "Bridge", "Mars", "Tower", "Mountain" };
    // The store id PurchasesManager keeps in the given field, as the scene file would hold it.
    static string Product(string field)
    {
        // Reads a private static field through reflection, so each store id is defined only in
        // PurchasesManager. If a field name is misspelled, GetField returns null and the GetValue
        // call throws while the prefab is being built.
        return (string)typeof(PurchasesManager).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
    }

    /// <summary>
    /// Built once, when the scene is registered, and handed to every new MenuCreator, so each load
    /// of "menu" gets the same prefab.
    /// </summary>
    static GameObject menuPrefab;
    /// <summary>
    /// Assigned at the start of BuildMenuPrefab. Go and the other builders pass it as the click
    /// target, so they must run after that assignment.
    /// </summary>
    static MenuManager mm;
    /// <summary>
    /// MButton leaves out the click sound while this is null. BuildControlsPanels can point it at
    /// another UIManager, and it keeps that value after the call.
    /// </summary>
    static UIManager clicks;   // whose clickPlay the buttons being built call

    static partial void RegisterMenu()
    {
        // The LocalisationManager and the menu prefab are both created inside this scope, so they
        // are set up as prefabs; BuildMenu only hands menuPrefab on.
        using (Resources.PrefabScope())
        {
            var lm = new GameObject("LocalisationManager");
            lm.AddComponent<LocalisationManager>();
            Resources.RegisterPrefab("LocalisationManager", lm);
            menuPrefab = BuildMenuPrefab();
        }
        // The scene is registered only after menuPrefab exists, so BuildMenu never runs with it
        // unset.
        SceneManager.RegisterScene("menu", BuildMenu);
    }

    /// <summary>
    /// Runs on every load of "menu" and creates the live objects. The menu UI itself is not built
    /// here: it comes from menuPrefab through the MenuCreator added at the end.
    /// </summary>
    static void BuildMenu()
    {
        new GameObject("EventSystem", typeof(EventSystem));
        var cam = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener), typeof(CameraFollow));
        cam.tag = "MainCamera";
        // The camera starts 8 up and 14 back, tilted 25 degrees down. CameraMenu also gets a
        // closer pose (2 up, 5 back, tilted 10 degrees) for the armory.
        cam.transform.position = new Vector3(0, 8, -14);
        cam.transform.rotation = Quaternion.Euler(25, 0, 0);
        var armoryPoint = new GameObject("ArmoryCameraPoint").transform;
        armoryPoint.position = new Vector3(0, 2, -5);
        armoryPoint.rotation = Quaternion.Euler(10, 0, 0);
        cam.AddComponent<CameraMenu>().armoryCameraPoint = armoryPoint;
        new GameObject("GraphicsSettingsHelper", typeof(GraphicsSettingsHelper));
        new GameObject("RemoteSettingsManager", typeof(RemoteSettingsManager));
        new GameObject("AdManager", typeof(AdManager));
        var sun = new GameObject("Directional Light").AddComponent<Light>();
        sun.type = LightType.Directional;
        sun.transform.rotation = Quaternion.Euler(50, -30, 0);
        GameObject world = new GameObject("World");
        // With worldPositionStays false, the spawn point keeps its zero local position and so sits
        // at the World object's origin.
        new GameObject("PlayerSpawnPosPVE").transform.SetParent(world.transform, false);
        AddWorldEffects(world.transform);

        // PhotonView is added in the constructor, so it is already on the object when
        // AddPlayerSpawner receives it.
        AddPlayerSpawner(new GameObject("PlayerSpawner", typeof(PhotonView)));

        new GameObject("MenuCreator").AddComponent<MenuCreator>().menuPrefab = menuPrefab;
    }

    // A menu button: plays the click, then calls target.method(arg).
    static Button MButton(Transform p, string name, string key, string label, Object target, string method, object arg = null)
    {
        // onClick listeners run in the order they are added, so the click sound always plays
        // before the target method. With a null target the button only plays the click, and
        // callers such as Opens and Closes add the rest.
        Button b = UiKit.Button(p, name, key, label);
        if (clicks != null) UiKit.Call(b.onClick, clicks, "clickPlay");
        if (target != null) UiKit.Call(b.onClick, target, method, arg);
        return b;
    }

    /// <summary>
    /// The screen type is boxed as the single ChangeMode argument. Back buttons on the login and
    /// crystals screens pass S.Previous; the other back buttons call GoToDefaultScreen instead.
    /// </summary>
    static Button Go(Transform p, string name, string key, string label, S screen)
    {
        return MButton(p, name, key, label, mm, "ChangeMode", screen);
    }

    static T Panel<T>(Transform p, string name, string textKey, string text) where T : UISingleScreenBase
    {
        // Every panel built here gets exactly one text child, under textKey, carrying its message.
        T panel = UiKit.Panel<T>(p, name);
        UiKit.Text(panel.transform, textKey, text);
        return panel;
    }

    /// <summary>
    /// DeactivateScreen is added after any listeners already on b, so the button's own action, such
    /// as Save or Rate, runs before the panel hides.
    /// </summary>
    static void Closes(Button b, UISingleScreenBase panel) { UiKit.Call(b.onClick, panel, "DeactivateScreen"); }

    static void Opens(Button b, UISingleScreenBase panel)
    {
        // Localize is queued before ActivateScreen, so the panel's texts are localised by the time
        // it shows.
        UiKit.Call(b.onClick, panel, "Localize");
        UiKit.Call(b.onClick, panel, "ActivateScreen");
    }

    /// <summary>
    /// Builds the whole menu under one root. The MenuManager serves both as the click player and as
    /// the mm target. The managers come first, then the panels, then the screens. The panels must
    /// come before the screens because BuildMainScreen reads mm.exitDialogPanel.
    /// </summary>
    static GameObject BuildMenuPrefab()
    {
        GameObject root = UiKit.Group(null, "Menu");
        Transform r = root.transform;
        // Both fields must be set before any button is built: MButton reads clicks, and Go passes
        // mm.
        clicks = mm = root.AddComponent<MenuManager>();
        var click = root.AddComponent<AudioSource>();
        click.playOnAwake = false;
        // 4410 samples at 44100 Hz on one channel makes a 0.1 second clip that is not streamed.
        click.clip = AudioClip.Create("click", 4410, 1, 44100, false);
        mm.clickSource = click;
        mm.defaultScreen = S.MenuMainUI;

        PurchasesManager pm = new GameObject("PurchasesManager").AddComponent<PurchasesManager>();
        pm.transform.SetParent(r, false);
        var settings = UiKit.Group(r, "SettingsManager").AddComponent<SettingsManager>();
        var csm = UiKit.Group(r, "ControlsSettingsManager").AddComponent<ControlsSettingsManager>();
        GameObject notes = UiKit.Group(r, "NotificationsManager");
        notes.AddComponent<NotificationsManager>().notificationText = UiKit.Text(notes.transform, "NotificationText", "", false);

        // Single-screen panels (saved inactive) under one parent in front of the screens, so they can be put in
        // front of each other.
        Transform panels = UiKit.Group(r, "Panels").transform;
        // BuildPanels fills mm.exitDialogPanel and the other panel fields, which the screens built
        // below depend on, so this call must come first.
        BuildPanels(panels, pm);
        // This also sets clicks to mm again. BuildSettings later depends on clicks being set,
        // because it hooks controls to it directly.
        BuildControlsPanels(panels, csm, mm);

        // Screens
        BuildMainScreen(r);
        BuildLevelSelect(r);
        var armory = UiKit.Screen<UIScreenArmory>(r, "ArmoryScreen", S.MenuArmoryUI);
        var am = UiKit.Group(armory.transform, "ArmoryManager").AddComponent<ArmoryManager>();
        // An item button for each player model, then weapons the models hold (by armory number: the start model's three
        // and the slow gun) and a drone; each click calls ClickItem(its index).
        var items = Enumerable.Range(0, 12).Select(m => (ArmoryManager.ItemType.PlayerModel, m)).Concat(new[] { (ArmoryManager.ItemType.Weapon, 0),
            (ArmoryManager.ItemType.Weapon, 1), (ArmoryManager.ItemType.Explosive, 20), (ArmoryManager.ItemType.Energy, 30),
            (ArmoryManager.ItemType.SuppotDrone, 1) }).ToArray();
        // Seventeen items: twelve player models with ids 0 to 11, followed by the five fixed
        // entries. am.items uses the same index as the argument each button passes to ClickItem.
        am.items = new ArmoryItem[items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            // The name joins type and id, for example PlayerModel3 or Explosive20. The same string
            // also names the item's price text.
            string n = items[i].Item1.ToString() + items[i].Item2;
            Button b = MButton(armory.transform, "Item_" + n, null, null, am, "ClickItem", i);
            ((RectTransform)b.transform).anchoredPosition = new Vector2(-420 + 120 * (i % 8), -160 - 60 * (i / 8));
            am.items[i] = new ArmoryItem { itemType = items[i].Item1, itemId = items[i].Item2, priceText = UiKit.Text(b.transform, "Price_" + n, "", false) };
        }
        MButton(armory.transform, "GetCrystalsButton_Armory", "GetCrystalsText", "Get crystals", mm, "ShowGetCrystalsScreen");
        MButton(armory.transform, "GetExpButton_Armory", "GetExpText", "Get experience", mm, "ShowGetExpScreen");
        MButton(armory.transform, "BackButton_Armory", "BackText", "Back", mm, "GoToDefaultScreen");
        BuildMultiplayerUI(UiKit.Screen<UIScreenMultiplayer>(r, "MultiplayerScreen", S.MenuMultiplayerUI).transform);
        // BuildSettings hooks its toggles and dropdowns to clicks with no null check, so it has to
        // run after clicks is set above.
        BuildSettings(r, settings, csm);

        var login = UiKit.Screen<UIScreenSimple>(r, "LoginScreen", S.MenuLoginUI);
        UiKit.Text(login.transform, "LoginInfoText", "Sign in to use leaderboards and cloud save");
        // The GooglePGSHelper sits on the login screen's own GameObject, and the sign-in button
        // calls its SignIn.
        MButton(login.transform, "SignInButton_Login", "SignInText", "Sign in", login.gameObject.AddComponent<GooglePGSHelper>(), "SignIn");
        Go(login.transform, "BackButton_Login", "BackText", "Back", S.Previous);

        var crystals = UiKit.Screen<UIScreenSimple>(r, "GetCrystalsScreen", S.MenuGetCrystalsUI, true);
        // An empty suffix keeps these button names plain. The GetCrystalsPanel copy uses "_Panel",
        // so the two sets of buttons never share names.
        StoreButtons(crystals.transform, pm, "");
        MButton(crystals.transform, "RestorePurchasesButton", "RestorePurchasesText", "Restore purchases", pm, "RestorePurchases");
        Go(crystals.transform, "BackButton_GetCrystals", "BackText", "Back", S.Previous);
        // The Panels group was created before the screens. Moving it to the last sibling draws
        // every panel over the screens, because later UI siblings render on top.
        panels.SetAsLastSibling();
        return root;
    }

    static void BuildMainScreen(Transform r)
    {
        Transform m = UiKit.Screen<UIScreenSimple>(r, "MainMenuScreen", S.MenuMainUI).transform;
        UiKit.Text(m, "GameTitle", "Vehicle Shooter", false);
        Go(m, "PlayButton", "PlayText", "Play", S.MenuLevelSelectUI);
        Go(m, "MultiplayerButton", "MultiplayerText", "Multiplayer", S.MenuMultiplayerUI);
        Go(m, "ArmoryButton", "ArmoryText", "Armory", S.MenuArmoryUI);
        Go(m, "SettingsButton", "SettingsText", "Settings", S.MenuSettingsUI);
        Go(m, "GetCrystalsButton", "GetCrystalsText", "Get crystals", S.MenuGetCrystalsUI);
        MButton(m, "GetExpButton", "GetExpText", "Get experience", mm, "ShowGetExpScreen");
        MButton(m, "LeaderboardButton", "LeaderboardText", "Leaderboard", mm, "ShowLeaderboard");
        MButton(m, "CloudSaveButton", "CloudSaveText", "Save in cloud", mm, "SaveGameInCloud");
        MButton(m, "RateButton", "RateText", "Rate", mm, "Rate");
        MButton(m, "MoreGamesButton", "MoreGamesText", "More games", mm, "ShowMoreGames");
        MButton(m, "ShareButton", "ShareText", "Share", mm, "Share");
        // The exit button has no direct target: it plays the click, then localises and opens
        // mm.exitDialogPanel. BuildPanels has already set that panel by this point.
        Opens(MButton(m, "ExitButton", "ExitText", "Exit", null, null), mm.exitDialogPanel);
    }

    static void BuildLevelSelect(Transform r)
    {
        var ls = UiKit.Screen<UIScreenLevelsList>(r, "LevelSelectScreen", S.MenuLevelSelectUI);
        Transform t = ls.transform;
        ls.singleplayerModeBannerPanel = UiKit.Node(t, "SingleplayerBanner", 0, 300, 600, 60);
        UiKit.Text(ls.singleplayerModeBannerPanel.transform, "SingleplayerModeText", "Single player");
        Transform grid = UiKit.Group(t, "LevelsGrid").transform;
        for (int i = 0; i < MenuLevels.Length; i++)
        {
            // Five buttons per row, 150 apart. For example, level 7 is in column 2, row 1, so it
            // goes to (0, -50). Each button's GameObject is named after its scene.
            GameObject g = UiKit.Node(grid, MenuLevels[i], -300 + 150 * (i % 5), 100 - 150 * (i / 5), 128, 128);
            g.AddComponent<Image>();
            Button b = g.AddComponent<Button>();
            LevelButton lb = g.AddComponent<LevelButton>();
            // Only the last entry forces Training mode and uses TrainingText. Because of that,
            // mapKeys and mapNames are only ever indexed from 0 to 8.
            bool training = i == MenuLevels.Length - 1;
            lb.forcedGameMode = training ? PlayerSpawner.GameMode.Training : PlayerSpawner.GameMode.Single;
            UiKit.Call(b.onClick, lb, "LeadLevel");
            UiKit.Text(g.transform, training ? "TrainingText" : mapKeys[i], training ? "Training" : mapNames[i]);
            UiKit.Image(g.transform, "LockedImage", 0, 0, 64, 64);
            UiKit.Image(g.transform, "UnlockedImage", 0, 0, 128, 128).gameObject.AddComponent<CanvasGroup>();
            var stars = (RectTransform)UiKit.Image(g.transform, "RatingImage", 0, -50, 96, 32).transform;
            // The pivot is set at the left middle, so when the rating image's width changes it
            // grows or shrinks from a fixed left edge.
            stars.pivot = new Vector2(0, 0.5f);
        }
        MButton(t, "BackButton_Levels", "BackText", "Back", mm, "GoToDefaultScreen");
    }

    // The crystal packs with their PriceHelper labels, and the ad reward.
    static void StoreButtons(Transform p, PurchasesManager pm, string suffix)
    {
        // Worked example for n = "50": the product id comes from the field product50Crystals, the
        // button is Buy50CrystalsButton plus the suffix, the count text is Crystals50, and the
        // price label is Price50Crystals plus the suffix.
        foreach (string n in new[] { "10", "20", "50", "120" })
        {
            string pack = Product("product" + n + "Crystals");
            Button b = MButton(p, "Buy" + n + "CrystalsButton" + suffix, null, null, pm, "BuyProduct", pack);
            UiKit.Text(b.transform, "Crystals" + n, n, false);
            PriceLabel(b.transform, "Price" + n + "Crystals" + suffix, pm, pack);
        }
        MButton(p, "WatchAdButton" + suffix, "WatchAdText", "Watch a video: +1 crystal", mm, "ShowAd", "crystals");
    }

    static void PriceLabel(Transform p, string name, PurchasesManager pm, string product)
    {
        // The label starts as "?". The PriceHelper is given the PurchasesManager's GameObject and
        // the product id.
        Text t = UiKit.Text(p, name, "?", false);
        PriceHelper ph = t.gameObject.AddComponent<PriceHelper>();
        ph.PurchaseManager = pm.gameObject;
        ph.productId = product;
    }

    static void BuildPanels(Transform p, PurchasesManager pm)
    {
        // Each panel is stored in its MenuManager field once its buttons are wired. The exp shop
        // is the exception: it is reached only through the button on GetExpPanel.
        var exit = Panel<UISingleScreenBase>(p, "ExitDialogPanel", "ExitQuestionText", "Do you really want to exit?");
        MButton(exit.transform, "ExitYesButton", "YesText", "Yes", mm, "exit");
        Closes(MButton(exit.transform, "ExitNoButton", "NoText", "No", null, null), exit);
        mm.exitDialogPanel = exit;

        var getCrystals = Panel<UISingleScreenBase>(p, "GetCrystalsPanel", "NotEnoughCrystalsText", "Not enough crystals");
        StoreButtons(getCrystals.transform, pm, "_Panel");
        MButton(getCrystals.transform, "CloseButton_GetCrystals", "CloseText", "Close", mm, "HideGetCrystalsScreen");
        mm.getCrystalsPanel = getCrystals;

        var expShop = Panel<UISingleScreenExpShop>(p, "ExpShopPanel", "ExpShopText", "Buy the maximum level");
        UiKit.Text(expShop.transform, "LevelLabelText", "Level");
        expShop.levelText = UiKit.Text(expShop.transform, "LevelValue", "", false);
        UiKit.Text(expShop.transform, "ExperienceLabelText", "Experience");
        expShop.expText = UiKit.Text(expShop.transform, "ExperienceValue", "", false);
        // The max-level id is read twice, once for the purchase and once for the price label; both
        // reads return the same value.
        Button max = MButton(expShop.transform, "BuyMaxLevelButton", "BuyMaxLevelText", "Max level", pm, "BuyProduct", Product("productMaxLevel"));
        PriceLabel(max.transform, "PriceMaxLevel", pm, Product("productMaxLevel"));
        expShop.buyMaxButton = max.gameObject;
        Closes(MButton(expShop.transform, "CloseButton_ExpShop", "CloseText", "Close", null, null), expShop);

        var getExp = Panel<UISingleScreenBase>(p, "GetExpPanel", "NotEnoughExpText", "Not enough experience");
        // Opening the exp shop leaves GetExpPanel active, and the exp shop then sits in front of
        // it, since it was created earlier under the same parent.
        Opens(MButton(getExp.transform, "ExpShopButton", "ExpShopButtonText", "Get experience", null, null), expShop);
        Closes(MButton(getExp.transform, "CloseButton_GetExp", "CloseText", "Close", null, null), getExp);
        mm.getExpPanel = getExp;

        var update = Panel<UISingleScreenBase>(p, "UpdateDialogPanel", "UpdateAvailableText", "A new version is available");
        // The Rate call runs first, and the update panel closes afterwards.
        Closes(MButton(update.transform, "UpdateNowButton", "UpdateText", "Update", mm, "Rate"), update);
        Closes(MButton(update.transform, "UpdateLaterButton", "LaterText", "Later", null, null), update);
        mm.updateDialogPanel = update;

        var disc = Panel<UISingleScreenBase>(p, "DisconnectedPanel", "DisconnectedText", "You were disconnected from the server");
        Closes(MButton(disc.transform, "OkButton_Disconnected", "OkText", "OK", null, null), disc);
        mm.disconnectedNotificationScreen = disc;

        var ping = Panel<UISingleScreenBase>(p, "PingDisconnectedPanel", "PingDisconnectedText", "You were disconnected: your ping was too high");
        Closes(MButton(ping.transform, "OkButton_PingDisconnected", "OkText", "OK", null, null), ping);
        mm.disconnectedPingNotificationScreen = ping;

        var rate = Panel<UISingleScreenBase>(p, "PleaseRatePanel", "PleaseRateText", "Do you like the game? Please rate it!");
        Closes(MButton(rate.transform, "RateNowButton", "RateText", "Rate", mm, "Rate"), rate);
        Closes(MButton(rate.transform, "RateLaterButton", "LaterText", "Later", null, null), rate);
        mm.pleaseRateScreen = rate;
    }

    // The controls layout editor: one mirror per on-screen control (PlayerPrefs keys MoveJoy, LookJoy, FireBtn,
    // WeaponBtns, AbilityBtn), the selection marker, scale slider and camera mode dropdown, and its
    // unsaved-changes dialog. A level can build it too and fill in each element's live controls; ui plays the clicks.
    internal static void BuildControlsPanels(Transform p, ControlsSettingsManager csm, UIManager ui)
    {
        // Sets the click target for this call and for every later MButton call, and it is not
        // restored when the method returns.
        clicks = ui;
        var panel = Panel<UISingleScreenControlsSettings>(p, "ControlsSettingsPanel", "ControlsSettingsTitleText", "Controls layout");
        Transform layout = UiKit.Group(panel.transform, "ControlsLayout").transform;
        // Order matters here: indices 1 and 2 are read just below as the look joystick and the
        // fire button mirrors.
        csm.controlElements = new[]
        {
            Mirror(layout, "MoveJoy", "MoveJoystickMirror", -350, -200, 200, 200),
            Mirror(layout, "LookJoy", "LookJoystickMirror", 350, -200, 200, 200),
            Mirror(layout, "FireBtn", "FireButtonMirror", 350, -200, 140, 140),
            Mirror(layout, "WeaponBtns", "WeaponButtonsMirror", 0, 250, 360, 90),
            Mirror(layout, "AbilityBtn", "AbilityButtonMirror", 250, 0, 90, 90),
        };
        csm.lookJoystickMirrorGo = csm.controlElements[1].rectTransformMirror.gameObject;
        csm.fireButtonMirrorGo = csm.controlElements[2].rectTransformMirror.gameObject;
        // The selection marker starts at (0, -1000) in the layout.
        csm.marker = (RectTransform)UiKit.Image(layout, "SelectionMarker", 0, -1000).transform;
        // The size scale runs from 0.5 to 1.5 and starts at 1.
        csm.scaleSlider = UiKit.Slider(panel.transform, "ScaleSlider", 0.5f, 1.5f, 1f);
        UiKit.Text(panel.transform, "SetScaleText", "Size");
        csm.cameraModeDropdown = UiKit.Dropdown(panel.transform, "CameraModeDropdown", "Fire button", "Free aim");
        MButton(panel.transform, "SaveControlsButton", "SaveText", "Save", csm, "Save");
        MButton(panel.transform, "ResetControlsButton", "ResetText", "Reset", csm, "ResetToDefaults");
        MButton(panel.transform, "CloseControlsButton", "CloseText", "Close", csm, "CloseSettingsScreen");
        csm.controlsSettingsPanel = panel;

        var dialog = Panel<UISingleScreenBase>(p, "ControlsSettingsExitDialog", "UnsavedChangesText", "Save the changes?");
        // Listener order on this button is Save, then close the dialog, then close the layout
        // panel.
        Button save = MButton(dialog.transform, "SaveAndCloseButton", "SaveText", "Save", csm, "Save");
        Closes(save, dialog);
        Closes(save, panel);
        // Discarding calls ResetToSaved first and then closes both the dialog and the layout
        // panel.
        Button discard = MButton(dialog.transform, "DiscardChangesButton", "DontSaveText", "Don't save", csm, "ResetToSaved");
        Closes(discard, dialog);
        Closes(discard, panel);
        // Cancel closes only the dialog and leaves the layout panel open for more edits.
        Closes(MButton(dialog.transform, "CancelButton_ControlsExit", "CancelText", "Cancel", null, null), dialog);
        csm.controlsSettingsExitDialog = dialog;
    }

    static ControlElement Mirror(Transform p, string key, string name, float x, float y, float w, float h)
    {
        GameObject g = UiKit.Image(p, name, x, y, w, h).gameObject;
        g.AddComponent<ControlElementMirror>();
        var e = new ControlElement { ppKey = key, rectTransformMirror = (RectTransform)g.transform };
        // Only names containing "Joystick", meaning the two joystick mirrors, get a knob child at
        // half size; for example, the 200 by 200 move joystick gets a 100 by 100 knob. The other
        // mirrors leave rectTransformChildMirror unset.
        if (name.Contains("Joystick")) e.rectTransformChildMirror = (RectTransform)UiKit.Image(g.transform, name + "Knob", 0, 0, w / 2, h / 2).transform;
        return e;
    }

    static void BuildSettings(Transform r, SettingsManager sm, ControlsSettingsManager csm)
    {
        var s = UiKit.Screen<UIScreenSettings>(r, "SettingsScreen", S.MenuSettingsUI);
        Transform t = s.transform;
        // The title is created without localisation, and a LocalizedText with key SettingsText is
        // then added to the same object.
        UiKit.Text(t, "SettingsTitle", "Settings", false).gameObject.AddComponent<LocalizedText>().localizedKey = "SettingsText";
        sm.musicToggle = UiKit.Toggle(t, "MusicToggle", "MusicText", "Music", true);
        sm.soundsToggle = UiKit.Toggle(t, "SoundsToggle", "SoundsText", "Sounds", true);
        sm.dynJoyToggle = UiKit.Toggle(t, "DynamicJoystickToggle", "DynamicJoystickText", "Dynamic joystick", false);
        sm.thirdPersonModeToggle = UiKit.Toggle(t, "ThirdPersonToggle", "ThirdPersonText", "Third person camera", true);
        sm.sensitivitySlider = UiKit.Slider(t, "SensitivitySlider", 0.1f, 1f, 0.5f);
        UiKit.Text(t, "SensitivityText", "Look sensitivity");
        sm.graphicsDropdown = UiKit.Dropdown(t, "GraphicsDropdown", "Minimum", "Medium", "Maximum");
        UiKit.Text(t, "GraphicsText", "Graphics");
        // Nine region options, with Automatic last at index 8.
        sm.regionDropdown = UiKit.Dropdown(t, "RegionDropdown", "Europe", "USA", "South America", "Asia", "South Korea", "Australia", "India", "Russia", "Automatic");
        UiKit.Text(t, "RegionText", "Server region");
        // Every toggle and both dropdowns play the click on each value change, including changes
        // made by code.
        foreach (Toggle c in new[] { sm.musicToggle, sm.soundsToggle, sm.dynJoyToggle, sm.thirdPersonModeToggle })
            UiKit.Call(c.onValueChanged, clicks, "clickPlay");
        UiKit.Call(sm.graphicsDropdown.onValueChanged, clicks, "clickPlay");
        UiKit.Call(sm.regionDropdown.onValueChanged, clicks, "clickPlay");
        sm.masterMixer = new AudioMixer { name = "MasterMixer" };
        AddMenuEffects(t, sm.masterMixer);

        MButton(t, "ControlsSettingsButton", "ControlsSettingsText", "Controls layout", csm, "ShowControlsSettingsScreen");
        Transform gp = UiKit.Group(t, "GPPanels").transform;
        // Two separate groups, one for signing in and one for a signed-in player, are stored on
        // the settings screen, each with its own buttons.
        s.gpSignInPanel = UiKit.Group(gp, "GPSignInPanel");
        MButton(s.gpSignInPanel.transform, "SignInButton", "SignInText", "Sign in", mm, "ShowGPLoginDialog");
        s.gpSignedInPanel = UiKit.Group(gp, "GPSignedInPanel");
        MButton(s.gpSignedInPanel.transform, "CloudSaveButton_Settings", "CloudSaveText", "Save in cloud", mm, "SaveGameInCloud");
        MButton(s.gpSignedInPanel.transform, "LeaderboardButton_Settings", "LeaderboardText", "Leaderboard", mm, "ShowLeaderboard");
        MButton(t, "BackButton_Settings", "BackText", "Back", mm, "GoToDefaultScreen");
    }
}
