// Stand-in for the game's ad-network component (AdManager): there is no ad network here, so a requested
// video ad "plays" at once and reports it finished through onVideoAdShowFinished.
using System;
using UnityEngine;

public class AdManager : MonoBehaviour
{
    public static event Action onVideoAdShowFinished;

    static AdManager() { EngineLoop.Cleared += () => onVideoAdShowFinished = null; }

    public void ShowVideoAds()
    {
        Debug.Log("AdManager: video ad shown (stand-in, no ad network)");
        if (onVideoAdShowFinished != null) onVideoAdShowFinished();
    }
}
