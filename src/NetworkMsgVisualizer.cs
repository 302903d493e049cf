/*
 * Builds one text line per kill or chat event, taking names from the NetworkScoreCounter list. It
 * keeps the newest maxLines of them, each with an expiry time. Callers use the static methods,
 * which reach the one enabled feed. Update drops expired lines, and the whole list is rewritten
 * into feedText after every change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The HUD feed: kill and chat lines with the players' names, each shown for lineTime seconds.
public class NetworkMsgVisualizer : MonoBehaviour
{
    public Text feedText;
    public int maxLines = 5;
    public float lineTime = 5f;
    public string[] chatMessageKeys = { "ChatAttackText", "ChatDefendText", "ChatHelpText", "ChatThanksText" };

    /// <summary>
    /// Set by OnEnable and cleared on disable; GetInstance falls back to a scene search.
    /// </summary>
    static NetworkMsgVisualizer instance;
    List<KillMessage> lines = new List<KillMessage>();

    void Awake()
    {
        if (feedText == null)
        {
            feedText = GetComponentInChildren<Text>(true);
        }
        // With no lines yet, this empties the text shown.
        ShowLines();
    }

    void OnEnable()
    {
        instance = this;
    }

    void OnDisable()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        // Lines are appended in time order with the same lineTime, so the first one tells whether
        // any has expired; RemoveAll then clears every expired line.
        if (lines.Count > 0 && lines[0].endTime <= Time.time)
        {
            lines.RemoveAll(l => l.endTime <= Time.time);
            ShowLines();
        }
    }

    public static void ShowKillMessage(int killerId, int victimId, int victimTeamId, KillMessage.KillMessageType messageType)
    {
        string killed = LocalisationManager.Translate("KilledText");
        string line;
        switch (messageType)
        {
            case KillMessage.KillMessageType.MyFrag:
                line = LocalisationManager.Translate("YouText") + " " + killed + " " + GetPlayerName(victimId);
                break;
            case KillMessage.KillMessageType.MeFragged:
                // The translated word for you is lowercased because here it ends the sentence.
                line = GetPlayerName(killerId) + " " + killed + " " + LocalisationManager.Translate("YouText").ToLower();
                break;
            default:
                line = GetPlayerName(killerId) + " " + killed + " " + GetPlayerName(victimId);
                break;
        }
        AddLine(line);
    }

    public static void ShowChatMessage(int playerId, int teamId, int messageType)
    {
        NetworkMsgVisualizer v = GetInstance();
        // A message type outside chatMessageKeys is ignored.
        if (v == null || messageType < 0 || messageType >= v.chatMessageKeys.Length)
        {
            return;
        }
        AddLine(GetPlayerName(playerId) + ": " + LocalisationManager.Translate(v.chatMessageKeys[messageType]));
    }

    static void AddLine(string line)
    {
        NetworkMsgVisualizer v = GetInstance();
        if (v == null)
        {
            // Without a feed in the scene, the line only goes to the log.
            Debug.Log("Feed: " + line);
            return;
        }
        v.lines.Add(new KillMessage(line, Time.time + v.lineTime));
        // Oldest lines go first: with maxLines 5, a sixth line drops the first.
        while (v.lines.Count > v.maxLines)
        {
            v.lines.RemoveAt(0);
        }
        v.ShowLines();
    }

    void ShowLines()
    {
        if (feedText == null)
        {
            return;
        }
        string[] texts = new string[lines.Count];
        for (int i = 0; i < lines.Count; i++)
        {
            texts[i] = lines[i].text;
        }
        // Lines are joined with newlines, newest at the bottom.
        feedText.text = string.Join("\n", texts);
    }

    static NetworkMsgVisualizer GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<NetworkMsgVisualizer>();
        }
        return instance;
    }

    // Enemies (id 777) have no score counter.
    static string GetPlayerName(int playerId)
    {
        List<NetworkScoreCounter> counters = NetworkScoreCounter.NetworkScoreCounters;
        for (int i = 0; i < counters.Count; i++)
        {
            // The first counter with this id and a non-empty name wins; null counters are skipped.
            if (counters[i] != null && counters[i].playerId == playerId && !string.IsNullOrEmpty(counters[i].playerName))
            {
                return counters[i].playerName;
            }
        }
        // Unknown players show as Player followed by the id.
        return playerId == 777 ? LocalisationManager.Translate("EnemyText") : "Player " + playerId;
    }
}
