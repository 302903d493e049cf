/*
 * In-game HUD screen. It shows the health-bar canvas while active and hides it on deactivation.
 * The extra game UI is shown in every scene except "lobby".
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIScreenGame : UIScreen
{
    public GameObject gameAdditionalUI;
    public Canvas HealthBarsCanvas;

    private bool showAdditionalUi;

    protected override void ActionsOnActivation() {
        gameAdditionalUI.SetActive(showAdditionalUi);
        HealthBarsCanvas.enabled = true;
    }

    protected override void ActionsOnDeactivation()
    {
        HealthBarsCanvas.enabled = false;
    }
    private void SetControlType(bool dynamic)
    { 
        
    }
	
	protected override void FindComponents() {
		base.FindComponents();
        // Decided once in Awake; the scene name is not checked again on later activations.
        if (SceneManager.GetActiveScene().name != "lobby")
        {
            showAdditionalUi = true;
        }
        else
        {
            showAdditionalUi = false;
        }

	}
}
