/*
 * Switches between the UIScreen children of this object, shows and closes UISingleScreenBase
 * popups, reports scores and achievements through Unity's Social API, and plays the click sound.
 * ChangeMode, ActivateScreen and DeactivateScreen read uiScreens, which FindComponents fills from
 * the children, including inactive ones, so FindComponents must run before any of them. ChangeMode
 * also keeps previousScreen and defaultScreen, which back the Previous request and
 * GoToDefaultScreen. Leaderboard and achievement ids are picked from the active scene name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;


public class UIManager : MonoBehaviour
{
	protected UIScreen[] uiScreens;
	protected UIScreen activeUiScreen;
	/// <summary>
	/// Scratch reference for ActivateScreen and DeactivateScreen, so those calls leave
	/// activeUiScreen untouched.
	/// </summary>
	protected UIScreen activeUiScreenTemp;

    /// <summary>
    /// Kept in activation order; the last entry is the popup opened most recently.
    /// </summary>
    protected List<UISingleScreenBase> singleScreens = new List<UISingleScreenBase>();

	public AudioSource clickSource;

	public UIScreen.UIScreenType defaultScreen;
	/// <summary>
	/// The screen a Previous request returns to.
	/// </summary>
	protected UIScreen.UIScreenType previousScreen;

	protected PlayerSpawner.GameMode gameMode;
	public PlayerSpawner.GameMode GameMode {
		get {
			return gameMode;
		}
		set {
			gameMode = value;
		}
	}


	/// <summary>
	/// Set by EscapeCooldownCor for half a second of real time.
	/// </summary>
	protected bool escapeCooldown;

	public virtual void ChangeMode(UIScreen.UIScreenType targetScreen) {

		
		// A request for the screen that is already active changes nothing, and previousScreen is
		// kept.
		if (activeUiScreen != null && targetScreen == activeUiScreen.screenType) {
			return;
		}


		// Previous resolves to the stored screen and leaves previousScreen as it is. Example: from
		// Pause with previousScreen Main, Previous opens Main. A second Previous then finds
		// previousScreen equal to the active Main and goes to defaultScreen instead.
		if (targetScreen == UIScreen.UIScreenType.Previous) {
			targetScreen = previousScreen;

			if (previousScreen == activeUiScreen.screenType) {
				ChangeMode(defaultScreen);
				return;
			}
		}
		else if (activeUiScreen != null) {
			// Records the screen being left, so a later Previous can return to it.
			previousScreen = activeUiScreen.screenType;
		} else {
            previousScreen = defaultScreen;
        }


		//activate target screen deacitvating others
		for (int i = 0; i < uiScreens.Length; i++)  {
			activeUiScreen = uiScreens[i];
			if (activeUiScreen.screenType == targetScreen) {
				
				// A non-overlay screen hides every other screen. An overlay screen is shown on top
				// and leaves the others as they are.
				if (!activeUiScreen.overlayScreen) {
					for (int j = 0; j < uiScreens.Length; j++) {
						if (uiScreens[j] != activeUiScreen) {
							uiScreens[j].DeactivateScreen();
						}
					}
				} else {
				}


				activeUiScreen.ActivateScreen();

				// Screens with defaultAfterActivation become the target of GoToDefaultScreen and
				// of the Previous fallback.
				if (activeUiScreen.defaultAfterActivation)
					defaultScreen = activeUiScreen.screenType;

				return;
			}
		}
	}

    public void GoToDefaultScreen()
    {
        ChangeMode(defaultScreen);
    }

    /// <summary>
    /// Acts only on the first screen of the given type and updates neither activeUiScreen nor
    /// previousScreen.
    /// </summary>
    public virtual void DeactivateScreen(UIScreen.UIScreenType targetScreen)
    {
        for (int i = 0; i < uiScreens.Length; i++)
        {
            activeUiScreenTemp = uiScreens[i];
            if (activeUiScreenTemp.screenType == targetScreen)
            {
                activeUiScreenTemp.DeactivateScreen();
                return;
            }
        }
    }

    /// <summary>
    /// Same lookup as DeactivateScreen; the screen is shown without hiding the others.
    /// </summary>
    public virtual void ActivateScreen(UIScreen.UIScreenType targetScreen)
    {
        for (int i = 0; i < uiScreens.Length; i++)
        {
            activeUiScreenTemp = uiScreens[i];
            if (activeUiScreenTemp.screenType == targetScreen)
            {
                activeUiScreenTemp.ActivateScreen();
                return;
            }
        }
    }

	protected IEnumerator EscapeCooldownCor() {
		// Uses real time, so the cooldown still ends while Time.timeScale is 0.
		float cooldownEndTime = Time.realtimeSinceStartup + 0.5f;
		escapeCooldown = true;
		while (Time.realtimeSinceStartup <= cooldownEndTime) {
			yield return null;
		}
		escapeCooldown = false;
	}

	public virtual void ShowNotification(string notificationType) {

	}

	public virtual void ShowLeaderboard() {

	}


    /// <summary>
    /// List.Remove drops only the first match and ignores a screen that is not listed. Adding the
    /// same screen twice stores it twice.
    /// </summary>
    public void AddToActiveSingleScreens(UISingleScreenBase _singleScreen, bool _add)
    {
        if (_add)
            singleScreens.Add(_singleScreen);
        else
            singleScreens.Remove(_singleScreen);
    }

    /// <summary>
    /// Only starts the newest popup's deactivation; UISingleScreenBase then removes itself from the
    /// list in its own deactivation hook.
    /// </summary>
    protected void CloseLastSingleScreen()
    {
        int singleScreensCount = singleScreens.Count;
        if (singleScreensCount > 0)
        {
            singleScreens[singleScreensCount - 1].DeactivateScreen();
        }
    }


	/// <summary>
	/// Reports to the global board, then to the PVP board with the kill count when a PVP score
	/// counter exists, then to the scene board. In an unmapped scene GetLeaderboard also returns
	/// the global id, so endScore is sent to the global board twice. Failures are only logged.
	/// </summary>
	public void ReporScoreToLeaderboard(int endScore) {

		Social.ReportScore( endScore, "LEADERBOARD_GLOBAL_ID", (bool success) =>
			{
			if(success)
			{Debug.Log("report global score success"); }
			else
			{Debug.Log("fail to report global score"); }
			});

		if (PlayerSpawner.PvpGameMode && PlayerSpawner.myScoreCounter != null) {
			int pvpScore = PlayerSpawner.myScoreCounter.kills;

			Social.ReportScore(pvpScore, GetLeaderboardPVP(), (bool success) =>
				{
				if(success)
				{Debug.Log("report PVP score success"); }
				else
				{Debug.Log("fail to report PVP score"); }
				});
		}

		Social.ReportScore (endScore, GetLeaderboard (), (bool success) =>
			{
			if(success)
			{Debug.Log("report scene score success"); }
			else
			{Debug.Log("fail to report scene score"); }
			});
	}


	/// <summary>
	/// Only the scenes listed below have their own board; any other scene name falls back to the
	/// global id.
	/// </summary>
	public string GetLeaderboard() {
        string leaderboard;
        switch (SceneManager.GetActiveScene().name)
        {
            case "game_level0":
			leaderboard = "LEADERBOARD_LEVEL0_ID";
                break;
            case "game_level1":
			leaderboard = "LEADERBOARD_LEVEL1_ID";
                break;
            case "game_level2":
			leaderboard = "LEADERBOARD_LEVEL2_ID";
                break;
            case "game_level3":
			leaderboard = "LEADERBOARD_LEVEL3_ID";
                break;
            case "game_level4":
			leaderboard = "LEADERBOARD_LEVEL4_ID";
                break;
            case "game_level5":
			leaderboard = "LEADERBOARD_LEVEL5_ID";
                break;
            case "game_level6":
			leaderboard = "LEADERBOARD_LEVEL6_ID";
                break;
            case "game_level7":
			leaderboard = "LEADERBOARD_LEVEL7_ID";
                break;
            case "game_level8":
			leaderboard = "LEADERBOARD_LEVEL8_ID";
                break;
            case "game_level19":
			leaderboard = "LEADERBOARD_LEVEL19_ID";
                break;
            default:
			leaderboard = "LEADERBOARD_GLOBAL_ID";
				break;
        }

		return leaderboard;
	}

	public string GetLeaderboardPVP() {
        string leaderboard = "LEADERBOARD_PVP_ID";
		return leaderboard;
	}


	public void UnlockAchievement() {

		// Reports 100 percent progress only in CoopAssault. The callback logs the same message
		// whatever success is.
		if (PlayerSpawner.MyGameMode == PlayerSpawner.GameMode.CoopAssault) {
			Social.ReportProgress(GetAchievementAssault(), 100.0f, (bool success) => {
				Debug.Log("Achievent unlocked!");
			});
		}
	}

	public string GetAchievementAssault() {

        string achievement;
        switch (SceneManager.GetActiveScene().name)
        {
            case "game_level0":
			achievement = "ACHIEVEMENT_ASSAULT_LEVEL0_ID";
                break;
            case "game_level1":
			achievement = "ACHIEVEMENT_ASSAULT_LEVEL1_ID";
                break;
            case "game_level2":
			achievement ="ACHIEVEMENT_ASSAULT_LEVEL2_ID";
                break;
            case "game_level3":
			achievement = "ACHIEVEMENT_ASSAULT_LEVEL3_ID";
                break;
            case "game_level4":
			achievement = "ACHIEVEMENT_ASSAULT_LEVEL4_ID";
                break;
            case "game_level5":
			achievement = "ACHIEVEMENT_ASSAULT_LEVEL5_ID";
                break;
            case "game_level6":
			achievement = "ACHIEVEMENT_ASSAULT_LEVEL6_ID";
                break;
            case "game_level7":
			achievement = "ACHIEVEMENT_ASSAULT_LEVEL7_ID";
                break;
            case "game_level8":
			achievement = "ACHIEVEMENT_ASSAULT_LEVEL8_ID";
                break;
            default:
			// Unmapped scenes fall back to the level 0 achievement.
			achievement = "ACHIEVEMENT_ASSAULT_LEVEL0_ID";
				break;
        }

		return achievement;
	}



	public void clickPlay()
    {
        // Skips the sound while it is already playing, so rapid clicks don't restart it.
        if (SettingsManager.enableClicks && clickSource != null && !clickSource.isPlaying)
        {
            clickSource.Play();
        }
    }

    /// <summary>
    /// Empty hook for subclasses.
    /// </summary>
    public virtual void ShowSignInButton(bool show)
    {

    }
    public virtual void HideGPButtons()
    {

    }
    protected virtual void FindComponents()
    {
        // The true argument includes inactive children, which lets screens that start hidden still
        // be switched to.
        uiScreens = transform.GetComponentsInChildren<UIScreen>(true);
    }
}
