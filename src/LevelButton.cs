/*
 * Makes a level-select button that shows whether its scene is unlocked and how many stars it
 * earned, using PlayerPrefs entries keyed by the button object's name. UpdateButton runs on each
 * enable, upgrades progress saved under older game_level keys, sets the lock icon and rating bar,
 * and flashes the unlocked image for the level named in lastUnlockedLevel. LeadLevel stores the
 * game mode, enters Photon offline mode with a local room and loads the scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;

public class LevelButton : MonoBehaviour {

	private string sceneName;
	public PlayerSpawner.GameMode forcedGameMode = PlayerSpawner.GameMode.Empty;
	private Text levelPriceText;
	private Image lockedImg;
	private Image unlockedImg;
	private RectTransform ratingImageTransform;
	private bool loadingScene;

	private bool unlocked;
	private PlayerSpawner.GameMode gameMode;
    private int rating;
    private MenuManager menuManager;
    private int levNum;

	private void Awake () {
		// The object name doubles as the scene to load and as the PlayerPrefs key for its rating.
		sceneName = transform.name;
		// Inactive children are included so hidden icons are still found.
		foreach (var img in GetComponentsInChildren<Image>(true))
		{
			if(img.name == "LockedImage")
			{
				lockedImg = img;
			}
			if(img.name == "UnlockedImage")
			{
				unlockedImg = img;
			}
			if(img.name == "RatingImage")
			{
				ratingImageTransform = img.GetComponent<RectTransform>();
			}
		}

        menuManager = ObjectFinder.GetMenuManager();
	}
	
	private void OnEnable()
	{
		UpdateButton();
	}

	public PlayerSpawner.GameMode GameMode
    {
        get { return gameMode; }
        set { gameMode = value; }
    }

	public void UpdateButton()
	{
        lockedImg.gameObject.SetActive(true);

        #region Old save compatibility

        if (!PlayerPrefs.HasKey(sceneName))
        {
            // For old saves, the first number in the name is taken: Level5 checks game_level4, and
            // a value above 1 there unlocks Level5 with no stars. Level 1 has no predecessor and
            // is skipped.
            var match = Regex.Match(sceneName, @"(\d+)");
            if (match.Success)
            {
                var levelIndex = Int32.Parse(match.Groups[1].Value);
                var prevLevelIndex = levelIndex - 1;
                if (prevLevelIndex > 0)
                {
                    if (PlayerPrefs.GetInt("game_level" + prevLevelIndex, 0) > 1)
                    {
                        PlayerPrefs.SetInt(sceneName, 1);
                        PlayerPrefs.Save();
                    }
                }
            }
        }

        #endregion

		if (PlayerPrefs.HasKey(sceneName))
		{
		    // A stored value of 0 means locked, 1 means unlocked with no stars, and each extra
		    // point adds one star, so 4 gives 3 stars.
		    rating = PlayerPrefs.GetInt(sceneName);
            if (rating >= 1)
            {
                lockedImg.gameObject.SetActive(false);
                VisualiseRating(rating - 1);
                unlocked = true;
            }
            else
            {
                lockedImg.gameObject.SetActive(true);
                VisualiseRating(0);
            }
		}
		else
		{
			VisualiseRating(0);
		}

        if (PlayerPrefs.GetString("lastUnlockedLevel") == sceneName)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                GooglePGSHelper.CloudSynchronise(false);
            }

            StartCoroutine(ShowFlashEffect(unlockedImg));
        }

        if (unlockedImg != null)
        {
            unlockedImg.GetComponent<CanvasGroup>().alpha = 0;
        }
	}

	private void VisualiseRating(int starsCount)
	{
		if(ratingImageTransform != null)
		{
			// Each star is 32 units wide, so 3 stars set the bar to 96.
			ratingImageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 32 * starsCount);
		}
	}

	public void LeadLevel()
    {
        menuManager.clickPlay();

        // menuManager.clickPlay has already run even for a locked level; nothing else happens
        // then.
        if (!unlocked)
        {
            return;
        }

		if(!loadingScene)
		{
			loadingScene = true;
			if(forcedGameMode != PlayerSpawner.GameMode.Empty)
			{
				gameMode = forcedGameMode;
			}
			PlayerPrefs.SetInt("GameMode", (int)gameMode);
			PlayerPrefs.Save();
			// Offline mode is set before creating the room so the room is local.
			PhotonNetwork.offlineMode = true;

            if (!PhotonNetwork.inRoom)
            {
                PhotonNetwork.CreateRoom("oflineRoom");
            }

            SceneLoader.LoadLevel(sceneName, "11");

            loadingScene = false;
		}
	}

    private IEnumerator ShowFlashEffect(Image image)
    {
        image.gameObject.SetActive(true);
        var canvasGroup = image.GetComponent<CanvasGroup>();

        var currentFlashTime = 0f;
        var flashTime = 0.3f;
        while (currentFlashTime < flashTime)
        {
            canvasGroup.alpha = currentFlashTime / flashTime;
            currentFlashTime += Time.deltaTime;
            yield return null;
        }

        currentFlashTime = 0f;
        flashTime = 1.5f;
        // After the 0.3 s fade-in, the image fades out over 1.5 s. Clearing lastUnlockedLevel
        // afterwards makes the flash play only once, unless disabling stops it first.
        while (currentFlashTime < flashTime)
        {
            canvasGroup.alpha = (flashTime - currentFlashTime) / flashTime;
            currentFlashTime += Time.deltaTime;
            yield return null;
        }

        image.gameObject.SetActive(false);
        PlayerPrefs.SetString("lastUnlockedLevel", string.Empty);
        PlayerPrefs.Save();
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }
}
