using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The game mode's rules (one prefab per mode): the local player's respawns, the team scores and the
// end of the game. A team score counts the team's losses (NetworkAgent reports each player death);
// the team that reaches scoreLimit loses. PVE modes are won when no enemy is left, base modes when
// the enemy bases fall (lost with one's own), timed ones at the end of the time (won or lost by
// winOnTimeout in PVE, by fewer losses in PVP). The master client decides the end and tells the
// others.
public class Director : Photon.PunBehaviour
{
    public int respawnCount = 3;
    public bool unlimitedRespawns;
    public int scoreLimit;
    public float timeLimit;
    public bool winOnTimeout = true;
    public bool winWhenNoEnemies;
    public bool checkBases;
    public bool endless;

    private const int enemyTeamId = 777;

    private bool gameOver;
    private float elapsed;
    private bool enemiesSeen;
    private bool myBaseSeen;
    private bool enemyBaseSeen;
    private Dictionary<int, int> teamScores = new Dictionary<int, int>();

    public bool GameOver
    {
        get { return gameOver; }
    }

    public int RespawnCount
    {
        get { return unlimitedRespawns ? 99 : respawnCount; }
    }

    void Start()
    {
        if (!endless)
        {
            StartCoroutine(CheckCor());
        }
    }

    public void UpdateTeamScore(int teamId, int score)
    {
        int total;
        teamScores.TryGetValue(teamId, out total);
        teamScores[teamId] = total + score;
        if (!endless && scoreLimit > 0 && total + score >= scoreLimit)
        {
            EndGame(teamId);
        }
    }

    // The local player died: he uses a respawn, or with none left his game is over.
    public void PlayerDied()
    {
        if (unlimitedRespawns || gameOver || endless)
        {
            return;
        }
        if (respawnCount > 0)
        {
            respawnCount--;
        }
        else
        {
            GameOverRPC(PlayerSpawner.TeamId);
        }
    }

    IEnumerator CheckCor()
    {
        while (!gameOver)
        {
            yield return new WaitForSeconds(0.5f);
            elapsed += 0.5f;
            if (PhotonNetwork.isMasterClient)
            {
                CheckGameEnd();
            }
        }
    }

    private void CheckGameEnd()
    {
        int myTeamId = PlayerSpawner.TeamId;
        int enemies = 0, myBases = 0, enemyBases = 0;
        foreach (SearchableCharacter sc in CharacterStats.searhableCharacters)
        {
            if (sc.scIsBonus)
            {
                continue;
            }
            bool mine = sc.scTeamId == myTeamId;
            if (!mine && !sc.scIsPlayer)
            {
                enemies++;
            }
            if (sc.scIsBase)
            {
                if (mine)
                {
                    myBases++;
                }
                else
                {
                    enemyBases++;
                }
            }
        }
        enemiesSeen |= enemies > 0;
        myBaseSeen |= myBases > 0;
        enemyBaseSeen |= enemyBases > 0;

        if (checkBases && myBaseSeen && myBases == 0)
        {
            EndGame(myTeamId);
        }
        else if ((checkBases && enemyBaseSeen && enemyBases == 0) || (winWhenNoEnemies && enemiesSeen && enemies == 0))
        {
            EndGame(PlayerSpawner.PvpGameMode ? LosingTeam() : enemyTeamId);
        }
        else if (timeLimit > 0f && elapsed >= timeLimit)
        {
            EndGame(PlayerSpawner.PvpGameMode ? LosingTeam() : winOnTimeout ? enemyTeamId : myTeamId);
        }
    }

    // The team with the most losses; -1 (nobody loses) when no one has lost yet.
    private int LosingTeam()
    {
        int loser = -1, most = 0;
        foreach (KeyValuePair<int, int> team in teamScores)
        {
            if (team.Value > most)
            {
                most = team.Value;
                loser = team.Key;
            }
        }
        return loser;
    }

    private void EndGame(int loserTeamId)
    {
        if (gameOver)
        {
            return;
        }
        if (PhotonNetwork.offlineMode)
        {
            GameOverRPC(loserTeamId);
        }
        else
        {
            photonView.RPC("GameOverRPC", PhotonTargets.All, loserTeamId);
        }
    }

    [PunRPC]
    public void GameOverRPC(int loserTeamId)
    {
        if (gameOver)
        {
            return;
        }
        gameOver = true;
        GameManager gameManager = ObjectFinder.GetGameManager();
        if (gameManager != null)
        {
            gameManager.EndGame(PlayerSpawner.TeamId != loserTeamId);
        }
    }
}
