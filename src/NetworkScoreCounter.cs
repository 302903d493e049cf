/*
 * Holds one player's name, team, score, kills, deaths and level on a networked object, and keeps a
 * static list of all enabled counters for team counts and level lookups. Only the owning client
 * changes team and stats, which reach others through OnPhotonSerializeView. Id and name go out
 * once, as a buffered RPC. Receivers refresh the player's health bar whenever the synced level
 * changes.
 */
using System.Collections.Generic;
using Photon;
using UnityEngine;

public class NetworkScoreCounter : PunBehaviour
{
    public string playerName;
    public int playerId;
    public int teamId;
    public int score;
    public int kills;
    public int deaths;
    public int level;

    /// <summary>
    /// Starts at -1 so the first received level, even 0, always triggers a health bar refresh.
    /// </summary>
    int lastLevel = -1;

    /// <summary>
    /// Captured from photonView.isMine in OnEnable. The Add and Set methods do nothing on other
    /// clients, where the stream overwrites these values anyway.
    /// </summary>
    bool localControl;

    /// <summary>
    /// Counters add themselves on enable and remove themselves on disable, so disabled ones are
    /// never counted.
    /// </summary>
    public static List<NetworkScoreCounter> NetworkScoreCounters = new List<NetworkScoreCounter>();

    /// <summary>
    /// Scratch fields shared by both static lookups.
    /// </summary>
    static int counter;
    static int count;
    static NetworkScoreCounter networkScoreCounter;

    private void OnEnable()
    {
        localControl = photonView.isMine;
        NetworkScoreCounters.Add(this);
    }

    private void OnDisable()
    {
        NetworkScoreCounters.Remove(this);
    }

    public void SetScoreCounter(int _playerId, int _teamId, string _playerName, int _playerLevel)
    {
        playerId = _playerId;
        teamId = _teamId;
        playerName = _playerName;
        level = _playerLevel;
        if (localControl)
        {
            // OthersBuffered keeps the RPC on the server, so players who join later still receive
            // id and name. Team and level reach others through serialization instead.
            photonView.RPC("SetScoreCounterRPC", PhotonTargets.OthersBuffered, playerId, playerName);
        }
    }

    public void SetTeam(int newTeamId)
    {
        if (localControl)
        {
            teamId = newTeamId;
        }
    }

    public void AddKills(int val)
    {
        if (localControl)
        {
            kills += val;
        }
    }

    public void AddKDeaths(int val)
    {
        if (localControl)
        {
            deaths += val;
        }
    }

    public void AddScore(int val)
    {
        if (localControl)
        {
            score += val;
        }
    }

    private void UpdateHealthBar()
    {
        CharacterStats playerCharacter = SearchableCharacter.GetPlayerCharacterStats(playerId);
        if (playerCharacter != null)
        {
            playerCharacter.ReInitializeHealthSlider();
        }
    }

    [PunRPC]
    public void SetScoreCounterRPC(int newPlayerId, string newPlayername)
    {
        playerId = newPlayerId;
        playerName = newPlayername;
    }

    /// <summary>
    /// Null entries, such as destroyed objects, are skipped. Example: teams 1, 2 and 1 with
    /// countByTeamId 1 returns 2.
    /// </summary>
    public static int CountScoreCounters(int countByTeamId)
    {
        counter = 0;
        count = NetworkScoreCounters.Count;

        for (int i = 0; i < count; i++)
        {
            networkScoreCounter = NetworkScoreCounters[i];

            if (networkScoreCounter == null) continue;

            if (networkScoreCounter.teamId == countByTeamId)
            {
                counter++;
            }
        }

        return counter;
    }

    /// <summary>
    /// Returns the level of the first counter with that player id, or 0 when none matches.
    /// </summary>
    public static int GetPlayerLevel(int _playerId)
    {
        count = NetworkScoreCounters.Count;

        for (int i = 0; i < count; i++)
        {
            networkScoreCounter = NetworkScoreCounters[i];

            if (networkScoreCounter == null) continue;

            if (networkScoreCounter.playerId == _playerId)
            {
                return networkScoreCounter.level;
            }
        }

        return 0;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(teamId);
            stream.SendNext(score);
            stream.SendNext(kills);
            stream.SendNext(deaths);
            stream.SendNext(level);
        }
        else
        {
            // The reads must keep the order and types of the writes above: team, score, kills,
            // deaths, level.
            teamId = (int)stream.ReceiveNext();
            score = (int)stream.ReceiveNext();
            kills = (int)stream.ReceiveNext();
            deaths = (int)stream.ReceiveNext();
            level = (int)stream.ReceiveNext();

            if (level != lastLevel)
            {
                UpdateHealthBar();
                lastLevel = level;
            }
        } 
    }
}
