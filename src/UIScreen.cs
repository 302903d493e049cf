/*
 * Base class for full-screen UI panels that fade a CanvasGroup in and out over real time. Awake
 * calls FindComponents, which caches the components, sets alpha to 0, records the starting
 * interactable state and hides the screen one frame later, whatever screenActivated was serialized
 * as. ActivateScreen and DeactivateScreen return early when the screen is already in the requested
 * state. Otherwise they run the subclass hooks ActionsOnActivation or ActionsOnDeactivation and
 * show or hide either the whole GameObject or only the Canvas, as disableOnlyCanvas selects.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasGroup))]



public class UIScreen : MonoBehaviour {


	/// <summary>
	/// Unity serializes enum fields by their underlying number, so inserting or reordering members
	/// changes what existing screenType settings refer to.
	/// </summary>
	public enum UIScreenType
	{
		Empty,
		/// <summary>
		/// A request value that UIManager.ChangeMode resolves to a real screen; no screen is meant
		/// to carry it.
		/// </summary>
		Previous,

		//in game
		GameMainUI,
		GameLobbyUI,
		GamePauseUI,
		GameRespawnUIPVE,
		GameTutorialUI,
		GameGetCrystalsUI,
		GameGetCrystalsAdUI,
		GameNoAdUI,
		GameOrbitalSupportUI,
		GameLoginUI,
		GameRespawnUI,
		GameOverUI,
		GameMissionCompleteUI,

		Empty2,
		Empty3,
		Empty4,
		Empty5,


		MenuMainUI,
		MenuLevelSelectUI,
		MenuLevelSelectUIMp,
		MenuArmoryUI,
		MenuSupportUI,
		MenuNoAdUI,
		MenuMultiplayerUI,
		MenuGetCrystalsUI,
		MenuLoginUI,
		MenuSettingsUI


	}

	public UIScreenType screenType;
	public bool overlayScreen;
	public bool disableOnlyCanvas;
	public bool defaultAfterActivation;

	public float activateAnimTime = 0.2f;
	public float deactivateAnimTime = 0.2f;
	public float forcedTimeScale = 1.0f;

	/// <summary>
	/// Starts true, so a DeactivateScreen call before DisableWithDelay runs still fades the screen
	/// out.
	/// </summary>
	[SerializeField] private bool screenActivated = true;
    public bool ScreenActivated
    {
        get
        {
            return screenActivated;
        }
    }
	protected UIScreenType previousScreenType;

	private bool startInteractable;
	protected CanvasGroup canvasGroup;
	protected Canvas canvas;
	protected GameObject screenGameObject;
	protected UIManager uiManager;


	protected void Awake() {
		FindComponents();
	}


    public virtual void ActivateScreen()
    {
        if (screenActivated) {
			return;
		} else
        {
			screenActivated = true;
		}


		// Offline play applies this screen's forcedTimeScale; online play always resets the scale
		// to 1. This runs before ActionsOnActivation, so a hook that changes offlineMode affects
		// only the next activation.
		if (PhotonNetwork.offlineMode) {
			Time.timeScale = forcedTimeScale;
		}
		else {
			Time.timeScale = 1.0f;
		}

		ActionsOnActivation();

		if (!disableOnlyCanvas) {

			screenGameObject.SetActive(true);
		} else {
			canvas.enabled = true;
		}

		// Cancels a fade-out that is still running, which would otherwise hide the object after it
		// was shown.
		StopAllCoroutines();
		StartCoroutine(ActivateScreenCor());
	}

	public virtual void DeactivateScreen() {

		if (!screenActivated) {
			return;
		}

		ActionsOnDeactivation();

		screenActivated = false;
		// Stops a running fade-in so it cannot make the hiding screen clickable again.
		StopAllCoroutines();
		StartCoroutine(DeactivateScreenCor());
	}

	protected IEnumerator ActivateScreenCor() {
		float effectStartTime = Time.realtimeSinceStartup;
		float effectEndTime = Time.realtimeSinceStartup + activateAnimTime;
		canvas.enabled = true;

		while (Time.realtimeSinceStartup <= effectEndTime) {
			// Alpha rises linearly; with activateAnimTime 0.2, 0.1 s after the start it is 0.5.
			canvasGroup.alpha = (Time.realtimeSinceStartup - effectStartTime) / activateAnimTime;
			yield return null;
		}
		// Restores the interactable state recorded in FindComponents, because DeactivateScreenCor
		// switched it off.
		canvasGroup.interactable = startInteractable;
		canvasGroup.alpha = 1;
	}

	protected IEnumerator DeactivateScreenCor() {
		float effectStartTime = Time.realtimeSinceStartup;
		float effectEndTime = Time.realtimeSinceStartup + deactivateAnimTime;
		// Input is blocked at once, before the fade starts.
		canvasGroup.interactable = false;

		while (Time.realtimeSinceStartup <= effectEndTime) {
			canvasGroup.alpha = 1 - ((Time.realtimeSinceStartup - effectStartTime) / deactivateAnimTime);
			yield return null;
		}
		canvasGroup.alpha = 0;
		if (disableOnlyCanvas) {
			canvas.enabled = false;
		}
		else {
			screenGameObject.SetActive (false);
		}
	}

	protected virtual void ActionsOnActivation() {
	}

	protected virtual void ActionsOnDeactivation() {
	}

	protected virtual void FindComponents() {
		canvas = GetComponent<Canvas>();
		canvasGroup = GetComponent<CanvasGroup>();
		uiManager = ObjectFinder.GetGameManager();
		if (uiManager == null) {
			uiManager = ObjectFinder.GetMenuManager();
		}

		screenGameObject = gameObject;
		canvasGroup.alpha = 0;
		// Read before any fade coroutine changes it.
		startInteractable = canvasGroup.interactable;
		StartCoroutine(DisableWithDelay());
	}

	/// <summary>
	/// Hides the screen one frame after Awake, with no fade, and marks it inactive.
	/// </summary>
	protected IEnumerator DisableWithDelay() {
		yield return null;
			
		screenActivated = false;
		if (disableOnlyCanvas) {
			canvas.enabled = false;
		}
		else {
            screenGameObject.SetActive (false);
		}
	}
    private void OnDisable()
    {
        StopAllCoroutines();
    }

}
