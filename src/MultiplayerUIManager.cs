/*
 * Switches the multiplayer menu among three panels (main, server browser, server create) so
 * exactly one is active at a time. Each switch calls clickPlay on the menu manager when one was
 * found, and opening the browser also asks the server list to fill itself.
 */
using UnityEngine;

public class MultiplayerUIManager : MonoBehaviour
{
    public GameObject multiplayerUiPanelMain;
    public GameObject multiplayerUiPanelServerBrowser;
    public GameObject multiplayerUiPanelServerCreate;

    public ServerListUI serverListUi;
    MenuManager menuManager;

    /// <summary>
    /// Starts with only the main panel shown and caches the menu manager; the null checks below
    /// cover a lookup that finds none.
    /// </summary>
    private void Awake()
    {
        LocalisationManager.Initialise(gameObject);
        multiplayerUiPanelMain.SetActive(true);
        multiplayerUiPanelServerBrowser.SetActive(false);
        multiplayerUiPanelServerCreate.SetActive(false);
        menuManager = ObjectFinder.GetMenuManager();
    }

    public void ActivateMainMultiplayerScreen()
    {
        multiplayerUiPanelMain.SetActive(true);
        multiplayerUiPanelServerBrowser.SetActive(false);
        multiplayerUiPanelServerCreate.SetActive(false);

        if (menuManager != null)
        {
            menuManager.clickPlay();
        }
    }

    public void ActivateServerBrowserScreen()
    {
        multiplayerUiPanelMain.SetActive(false);
        multiplayerUiPanelServerBrowser.SetActive(true);
        multiplayerUiPanelServerCreate.SetActive(false);

        if (menuManager != null)
        {
            menuManager.clickPlay();
        }

        // Runs after the browser panel is active, so the list is rebuilt each time this method
        // opens it.
        serverListUi.PopulateServerList();
    }

    public void ActivateServerCreateScreen()
    {
        multiplayerUiPanelMain.SetActive(false);
        multiplayerUiPanelServerBrowser.SetActive(false);
        multiplayerUiPanelServerCreate.SetActive(true);
        if (menuManager != null)
        {
            menuManager.clickPlay();
        }
    }
}
