/*
 * Multiplayer screen that turns Photon's offline mode off and connects through the NetworkLauncher
 * when shown, and disconnects when hidden.
 */
using UnityEngine;

public class UIScreenMultiplayer : UIScreen
{
    private NetworkLauncher networkLauncher;

    protected override void FindComponents()
    {
        base.FindComponents();
        networkLauncher = FindObjectOfType<NetworkLauncher>();
    }
    
    protected override void ActionsOnActivation()
    {
        base.ActionsOnActivation();
        // Runs after the base class has already set Time.timeScale from the old offlineMode value.
        PhotonNetwork.offlineMode = false;  
        networkLauncher.Connect();
    }
    protected override void ActionsOnDeactivation()
    {
        base.ActionsOnDeactivation();
        PhotonNetwork.Disconnect();
    }
}
