/*
 * Collects settings for a new multiplayer room (name, password, map, mode, player limit), restores
 * earlier choices from PlayerPrefs, and saves each change back. CreateRoom then hands the current
 * values to the network launcher. Start restores values and attaches listeners, and the chosen
 * mode sets the player slider's upper limit through SetMaxPlayersCount.
 */
using UnityEngine;
using UnityEngine.UI;
public class MultiplayerUIServerCreate : MonoBehaviour
{
    public InputField serverNameInputField;
    public InputField serverPasswordInputField;
    public Slider playerCountSlider;
    public Text playerCountText;
    public Dropdown serverMapDropdown;
    public Dropdown serverModeDropdown;

    /// <summary>
    /// PlayerPrefs keys under which the last entered values are kept between sessions.
    /// </summary>
    static string serverNamePrefKey = "ServerName";
    static string serverPasswordPrefKey = "ServerPassword";
    static string serverMapPrefKey = "ServerMap";
    static string serverModePrefKey = "ServerMode";

    [SerializeField] string serverName;
    [SerializeField] string serverPassword;
    [SerializeField] int serverMapSelectedId;
    [SerializeField] int serverModeSelectedId;
    [SerializeField] int playerCount;
    [SerializeField] int sceneName;
    int maxPlayerCount;

    NetworkLauncher networkLauncher;

    private void Start()
    {
        if (serverNameInputField != null)
        {
            // Only a saved name is copied into the field; with no key, the field keeps its scene
            // text until the user finishes editing.
            if (PlayerPrefs.HasKey(serverNamePrefKey) == true)
            {
                serverName = PlayerPrefs.GetString(serverNamePrefKey);
                serverNameInputField.text = serverName;
            }

            InputField.SubmitEvent submitEvent = new InputField.SubmitEvent();
            submitEvent.AddListener(SetServerName);
            // Assigning a new SubmitEvent replaces any end-edit listeners set up in the scene,
            // leaving SetServerName as the only handler.
            serverNameInputField.onEndEdit = submitEvent;
        }

        if (serverPasswordInputField != null)
        {
            if (PlayerPrefs.HasKey(serverPasswordPrefKey) == true)
            {
                serverPassword = PlayerPrefs.GetString(serverPasswordPrefKey);
                serverPasswordInputField.text = serverPassword;
            }

            InputField.SubmitEvent submitEvent = new InputField.SubmitEvent();
            submitEvent.AddListener(SetServerPassword);
            serverPasswordInputField.onEndEdit = submitEvent;
        }

        if (serverMapDropdown != null)
        {
            // The saving listener is attached before value is set, so restoring a stored index
            // that differs from the current one fires it and re-saves that index.
            serverMapDropdown.onValueChanged.AddListener(delegate { ServerMapDropdownValChange(); });
            LocalisationManager.Initialise(serverMapDropdown.gameObject);
            serverMapSelectedId = PlayerPrefs.GetInt(serverMapPrefKey, 0);
            // A stored index past the option count, for example 9 with nine options, falls back to
            // the first map.
            if (serverMapSelectedId >= serverMapDropdown.options.Count)
            {
                serverMapSelectedId = 0;
            }
            // Relabels the first nine options with translated map names, which requires the
            // dropdown to hold at least nine entries.
            serverMapDropdown.options[0].text = LocalisationManager.Translate("IslandText");
            serverMapDropdown.options[1].text = LocalisationManager.Translate("DesertText");
            serverMapDropdown.options[2].text = LocalisationManager.Translate("IcebergText");
            serverMapDropdown.options[3].text = LocalisationManager.Translate("MoonText");
            serverMapDropdown.options[4].text = LocalisationManager.Translate("LavaText");
            serverMapDropdown.options[5].text = LocalisationManager.Translate("BridgeText");
            serverMapDropdown.options[6].text = LocalisationManager.Translate("MarsText");
            serverMapDropdown.options[7].text = LocalisationManager.Translate("TowerText");
            serverMapDropdown.options[8].text = LocalisationManager.Translate("MountainText");
            serverMapDropdown.value = serverMapSelectedId;
            // Setting value does not redraw the caption when the index is unchanged, so the
            // caption is copied from the relabeled option directly.
            serverMapDropdown.captionText.text = serverMapDropdown.options[serverMapSelectedId].text;
            // Added after value is restored, so the initial assignment does not trigger clickPlay;
            // only later changes do.
            serverMapDropdown.onValueChanged.AddListener(delegate { if (ObjectFinder.GetMenuManager() != null) ObjectFinder.GetMenuManager().clickPlay(); });
        }

        if(serverModeDropdown != null)
        {
            serverModeDropdown.onValueChanged.AddListener(delegate { ServerModeDropdownValChange(); });
            LocalisationManager.Initialise(serverModeDropdown.gameObject);
            serverModeSelectedId = PlayerPrefs.GetInt(serverModePrefKey, 0);
            if (serverModeSelectedId >= serverModeDropdown.options.Count)
            {
                serverModeSelectedId = 0;
            }
            // If this index differs from the dropdown's current one, the listener above runs,
            // saving the mode and resizing the slider before the slider setup below.
            serverModeDropdown.value = serverModeSelectedId;
            serverModeDropdown.onValueChanged.AddListener(delegate { if (ObjectFinder.GetMenuManager() != null) ObjectFinder.GetMenuManager().clickPlay(); });
        }

        if (playerCountSlider != null)
        {
            SetMaxPlayersCount();
            // Starts at half the mode's limit by integer division, so 8 gives 4 and 4 gives 2.
            // playerCount is set alongside because CreateRoom reads the field, not the slider.
            playerCountSlider.value = maxPlayerCount / 2;
            playerCount = maxPlayerCount / 2;
        }

        networkLauncher = FindObjectOfType<NetworkLauncher>();
    }

    public void CreateRoom()
    {
        // Map and mode are passed as their dropdown indices in string form, such as "2" for the
        // third option.
        networkLauncher.CreateRoom(playerCount, serverPassword, serverName, serverMapSelectedId.ToString(), serverModeSelectedId.ToString());
    }

    public void SetServerName(string value)
    {
        serverName = value;
        PlayerPrefs.SetString(serverNamePrefKey, serverName);
        Debug.Log("Set server name: " + value);
    }

    public void SetServerPassword(string value)
    {
        serverPassword = value;
        PlayerPrefs.SetString(serverPasswordPrefKey, serverPassword);
        Debug.Log("Set server password");
    }

    public void ServerMapDropdownValChange()
    {
        serverMapSelectedId = serverMapDropdown.value;
        PlayerPrefs.SetInt(serverMapPrefKey, serverMapSelectedId);
        PlayerPrefs.Save();
    }

    public void ServerModeDropdownValChange()
    {
        serverModeSelectedId = serverModeDropdown.value;
        SetMaxPlayersCount();
        PlayerPrefs.SetInt(serverModePrefKey, serverModeSelectedId);
        PlayerPrefs.Save();
    }

    public void ServerPlayerCountChange()
    {
        // Keeps the label and the integer count in step with the slider; the cast drops any
        // fraction.
        playerCountText.text = playerCountSlider.value.ToString();
        playerCount = (int)playerCountSlider.value;
    }

    void SetMaxPlayersCount()
    {
        // Modes 0, 1 and 4 allow 8 players, and modes 2 and 3 allow 4. Any other index leaves the
        // previous limit, which is 0 if none was set before.
        switch (serverModeSelectedId)
        {
            case 0:
                maxPlayerCount = 8;
                break;
            case 1:
                maxPlayerCount = 8;
                break;
            case 2:
                maxPlayerCount = 4;
                break;
            case 3:
                maxPlayerCount = 4;
                break;
            case 4:
                maxPlayerCount = 8;
                break;
            default:
                break;
        }
        // Lowering the limit with the slider above it, for example at 6 when switching to a
        // 4-player mode, brings the value down to 4.
        playerCountSlider.maxValue = maxPlayerCount;

        if (playerCountSlider.value > maxPlayerCount)
        {
            playerCountSlider.value = maxPlayerCount;
        }
    }
}
