using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// The level's UI manager: the respawn screen at the start and after the local player dies, the HUD
// while he is alive, game over (or mission complete for a first PVE win, which unlocks the next
// level) at the end. It pays the crystals earned, leaves to the menu, and raises the bonus events
// for the local player's vehicle.
public class GameManager : UIManager
{
    public delegate void BonusAction();
    public static event BonusAction OnRecieveBonus;
    public static event BonusAction OnRepair;

    public int winReward = 10;
    public int scorePerCrystal = 100;
    public int unlockBonus = 20;

    private bool started;
    private bool gameIsOver;
    private bool win;
    private bool playerAlive;
    private bool leaving;
    private int reward;

    public bool Win
    {
        get { return win; }
    }

    public bool GameIsOver
    {
        get { return gameIsOver; }
    }

    public int UnlockBonus
    {
        get { return unlockBonus; }
    }

    public static void RecieveBonus()
    {
        if (OnRecieveBonus != null)
        {
            OnRecieveBonus();
        }
    }

    public static void Repair()
    {
        if (OnRepair != null)
        {
            OnRepair();
        }
    }

    public int GetReward()
    {
        return reward;
    }

    // Only the master client can restart the level (PlayerSpawner.RestartGame).
    public bool GetRestartButtonStatus()
    {
        return PhotonNetwork.isMasterClient;
    }

    void Awake()
    {
        LocalisationManager.Initialise();
        FindComponents();
    }

    void Start()
    {
        Time.timeScale = 1f;
        StartCoroutine(StartUI());
    }

    // Screens hide themselves a frame after Awake, and the respawn screen needs the director.
    IEnumerator StartUI()
    {
        yield return null;
        yield return null;
        while (ObjectFinder.GetDirector() == null)
        {
            yield return null;
        }
        ChangeMode(UIScreen.UIScreenType.GameRespawnUI);
        started = true;
    }

    void Update()
    {
        if (!started)
        {
            return;
        }
        bool alive = PlayerSpawner.myActivePlayer != null;
        if (!gameIsOver && alive != playerAlive)
        {
            if (alive)
            {
                ChangeMode(UIScreen.UIScreenType.GameMainUI);
            }
            else if (ObjectFinder.GetDirector() != null) // gone with the room on a disconnect
            {
                ObjectFinder.GetDirector().PlayerDied();
                if (!gameIsOver)
                {
                    ChangeMode(UIScreen.UIScreenType.GameRespawnUI);
                }
            }
        }
        playerAlive = alive;

        if (Input.GetKey(KeyCode.Escape) && !escapeCooldown)
        {
            if (singleScreens.Count > 0)
            {
                CloseLastSingleScreen();
            }
            else if (activeUiScreen.screenType == UIScreen.UIScreenType.GameMainUI)
            {
                ChangeMode(UIScreen.UIScreenType.GamePauseUI);
            }
            else if (activeUiScreen.screenType == UIScreen.UIScreenType.GamePauseUI)
            {
                ChangeMode(UIScreen.UIScreenType.GameMainUI);
            }
            StartCoroutine(EscapeCooldownCor());
        }
    }

    // Called by the Director once the game is decided for this client.
    public void EndGame(bool won)
    {
        if (gameIsOver)
        {
            return;
        }
        gameIsOver = true;
        win = won;
        int score = PlayerSpawner.myScoreCounter != null ? PlayerSpawner.myScoreCounter.score : 0;
        reward = score / Mathf.Max(1, scorePerCrystal) + (won ? winReward : 0);
        bool missionComplete = won && !PlayerSpawner.PvpGameMode && UnlockNextLevel();
        int crystals = reward + (missionComplete ? unlockBonus : 0);
        if (crystals > 0)
        {
            CrystalsManager.changeCrystalsCount(crystals);
        }
        ReporScoreToLeaderboard(score);
        if (won)
        {
            UnlockAchievement();
        }
        ChangeMode(missionComplete ? UIScreen.UIScreenType.GameMissionCompleteUI : UIScreen.UIScreenType.GameOverUI);
    }

    // Rates this level (1 + stars, stars from the respawns left) and unlocks the next one. True on
    // the first completion.
    private bool UnlockNextLevel()
    {
        string scene = SceneManager.GetActiveScene().name;
        int levelNum;
        if (!scene.StartsWith("game_level") || !int.TryParse(scene.Substring(10), out levelNum))
        {
            return false;
        }
        int rating = PlayerPrefs.GetInt(scene, 1);
        int stars = Mathf.Clamp(ObjectFinder.GetDirector().RespawnCount + 1, 1, 3);
        PlayerPrefs.SetInt(scene, Mathf.Max(rating, 1 + stars));
        string next = "game_level" + (levelNum + 1);
        if (PlayerPrefs.GetInt(next, 0) < 1)
        {
            PlayerPrefs.SetInt(next, 1);
            PlayerPrefs.SetString("lastUnlockedLevel", next);
        }
        PlayerPrefs.Save();
        return rating < 2;
    }

    public void LeaveGame()
    {
        leaving = true;
        Time.timeScale = 1f;
        if (!PhotonNetwork.offlineMode && PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }
        SceneManager.LoadScene("menu");
    }

    // A lost connection (not our own leaving) returns to the menu, which then shows why: 1 for a
    // dropped connection, 2 for a ping over the limit.
    public void ExitOnDisconnect(bool localGame, bool maxPingExceeded)
    {
        if (leaving)
        {
            return;
        }
        if (!localGame)
        {
            PlayerPrefs.SetInt("DisconnectedMsg", maxPingExceeded ? 2 : 1);
            PlayerPrefs.Save();
        }
        LeaveGame();
    }
}
