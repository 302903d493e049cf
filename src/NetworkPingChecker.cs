/*
 * Shows the Photon peer's round-trip time, its variance and its resent reliable command count in
 * three Text fields, refreshed every frame from the peer cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkPingChecker : MonoBehaviour {

    public Text roundTripTimeText;
    public Text roundTripTimeVarianceText;
    public Text rsentReliableCommandsText;
    NetworkingPeer networkingPeer;

	void Awake () {
        networkingPeer = PhotonNetwork.networkingPeer;
	}
	
	void Update () {
        roundTripTimeText.text = networkingPeer.RoundTripTime.ToString();
        roundTripTimeVarianceText.text = networkingPeer.RoundTripTimeVariance.ToString();
        rsentReliableCommandsText.text = networkingPeer.ResentReliableCommands.ToString();
    }
}
