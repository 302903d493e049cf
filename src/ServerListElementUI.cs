/*
 * Fills one server-browser row from a room's fields and reports a click to the owning list.
 * SetServerListElement is the entry point: it keeps the room's version, name and password on the
 * row for the list to read, writes the labels and icons, and clears any earlier highlight so
 * reused rows start plain. A map id is turned into a localised name through a fixed key table, and
 * anything it cannot resolve is shown as given.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// One row of the server browser. Clicking it selects its room through ServerListUI.
public class ServerListElementUI : MonoBehaviour, IPointerClickHandler
{
    public Text serverNameText;
    public Text playersText;
    public Text mapText;
    public Text modeText;
    public GameObject passwordIcon;
    public GameObject wrongVersionIcon;
    public Image background;
    public Color normalColor = Color.white;
    public Color highlightedColor = Color.yellow;

    /// <summary>
    /// Indexed by the numeric map id that GetMapName parses, so reordering these keys changes which
    /// name every id shows.
    /// </summary>
    static string[] mapKeys = { "IslandText", "DesertText", "IcebergText", "MoonText", "LavaText", "BridgeText", "MarsText", "TowerText", "MountainText" };

    public ServerListUI ServerListUI { get; set; }
    public string Version { get; private set; }
    public string RoomName { get; private set; }
    public string RoomPassword { get; private set; }

    public void SetServerListElement(bool versionCoincides, string roomName, string roomVersion, string pass, string serverName, string players, string map, string mode)
    {
        Version = roomVersion;
        RoomName = roomName;
        RoomPassword = pass;

        // An empty server name falls back to the room name, so the label is not left blank.
        SetText(serverNameText, string.IsNullOrEmpty(serverName) ? roomName : serverName);
        SetText(playersText, players);
        SetText(mapText, GetMapName(map));
        SetText(modeText, RoomPropsDecoder.GetModeType(mode).ToString());

        if (passwordIcon != null)
        {
            passwordIcon.SetActive(!string.IsNullOrEmpty(pass));
        }
        if (wrongVersionIcon != null)
        {
            wrongVersionIcon.SetActive(!versionCoincides);
        }
        SetHighlighted(false);
    }

    public void SetHighlighted(bool highlighted)
    {
        if (background == null)
        {
            // Falls back to an Image on the same object when none was assigned; with neither,
            // highlighting does nothing.
            background = GetComponent<Image>();
        }
        if (background != null)
        {
            background.color = highlighted ? highlightedColor : normalColor;
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        SetHighlighted(true);
        if (ServerListUI != null)
        {
            ServerListUI.SetHighlighedElement(this);
        }
    }

    static string GetMapName(string map)
    {
        int id;
        // Example: "1" shows the DesertText translation, while "9", "-1" or "abc" fail the parse
        // or range check and are shown unchanged.
        if (int.TryParse(map, out id) && id >= 0 && id < mapKeys.Length)
        {
            string name = LocalisationManager.Translate(mapKeys[id]);
            // An empty translation also falls back to the raw value.
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }
        }
        return map;
    }

    static void SetText(Text text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }
}
