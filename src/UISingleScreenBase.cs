/*
 * Popup panel that fades a CanvasGroup over real time and registers itself with UIManager while
 * open, so UIManager.CloseLastSingleScreen can close the newest one. Unlike UIScreen, Awake only
 * sets alpha to 0 and leaves the object active. Activation turns the GameObject on and makes the
 * panel interactable at once. Deactivation blocks input at once and turns the GameObject off after
 * the fade.
 */
using UnityEngine;
using System.Collections;

public class UISingleScreenBase : MonoBehaviour
{
    
    public float activateAnimTime = 0.2f;
    public float deactivateAnimTime = 0.2f;

    /// <summary>
    /// False by default, so the first ActivateScreen call always proceeds.
    /// </summary>
    private bool screenActivated;
    public bool ScreenActivated
    {
        get
        {
            return screenActivated;
        }
    }

    bool screenLocalized;

	private CanvasGroup canvasGroup;
    private UIManager uiManager;

    protected void Awake()
    {
        FindComponents();
    }


    public virtual void ActivateScreen()
    {
        if (screenActivated)
        {
            return;
        }

        // Awake has not run yet if the object started inactive, so the CanvasGroup is fetched
        // here.
        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();

        canvasGroup.interactable = true;
        screenActivated = true;
        // Activating the object runs Awake on first use, which sets uiManager before
        // ActionsOnActivation registers the panel. Awake also sets alpha to 0, and the fade-in
        // then starts from there.
        gameObject.SetActive(true);

        ActionsOnActivation();


        // Cancels a running fade-out that would otherwise turn the object off after it was shown.
        StopAllCoroutines();
        StartCoroutine(ActivateScreenCor());
    }

    public virtual void DeactivateScreen()
    {
        if (!screenActivated)
        {
            return;
        }

        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();

        canvasGroup.interactable = false;

        ActionsOnDeactivation();

        screenActivated = false;
        // Unlike ActivateScreen, running coroutines are not stopped first.
        StartCoroutine(DeactivateScreenCor());
    }
    public virtual void Localize()
    {
        // The flag limits LocalisationManager.Initialise to one call per instance.
        if (!screenLocalized)
        {
            LocalisationManager.Initialise(gameObject);
            screenLocalized = true;
        }
    }

    protected IEnumerator ActivateScreenCor()
    {
        float effectStartTime = Time.realtimeSinceStartup;
        float effectEndTime = Time.realtimeSinceStartup + activateAnimTime;

        while (Time.realtimeSinceStartup <= effectEndTime)
        {
            // With activateAnimTime 0.2, alpha is 0.5 after 0.1 s of real time.
            canvasGroup.alpha = (Time.realtimeSinceStartup - effectStartTime) / activateAnimTime;
            yield return null;
        }
        canvasGroup.alpha = 1;
    }

    protected IEnumerator DeactivateScreenCor()
    {
        float effectStartTime = Time.realtimeSinceStartup;
        float effectEndTime = Time.realtimeSinceStartup + deactivateAnimTime;

        while (Time.realtimeSinceStartup <= effectEndTime)
        {
            canvasGroup.alpha = 1 - ((Time.realtimeSinceStartup - effectStartTime) / deactivateAnimTime);
            yield return null;
        }
        canvasGroup.alpha = 0;
        // Turning the object off runs OnDisable, which stops the coroutines.
        gameObject.SetActive(false);
    }

    protected virtual void ActionsOnActivation()
    {
        if (uiManager != null)
            uiManager.AddToActiveSingleScreens(this, true);
    }

    protected virtual void ActionsOnDeactivation()
    {
        if (uiManager != null)
            uiManager.AddToActiveSingleScreens(this, false);
    }


    protected virtual void FindComponents()
    {
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0;
        // May return null; the hooks check for this before registering.
        uiManager = ObjectFinder.GetUIManager();
    }


    private void OnDisable()
    {
        StopAllCoroutines();
    }

   
}
