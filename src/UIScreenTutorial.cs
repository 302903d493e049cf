/*
 * Tutorial screen that asks its child TutorialUIManager, found in Awake, to show the tutorial on
 * each activation. It does nothing extra on deactivation.
 */
using UnityEngine;

public class UIScreenTutorial : UIScreen
{
	private TutorialUIManager tutorialUiManager;

	protected override void ActionsOnActivation() {
		tutorialUiManager.ShowTutorial();
	}

	protected override void ActionsOnDeactivation() {
		return;
	}

	protected override void FindComponents() {
		base.FindComponents();
		tutorialUiManager = GetComponentInChildren<TutorialUIManager>();
	}
}
