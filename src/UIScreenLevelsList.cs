/*
 * Level-selection screen that, on each activation, gives every LevelButton child the game mode
 * stored in UIManager.GameMode.
 */
using UnityEngine;

public class UIScreenLevelsList : UIScreen
{
    public GameObject singleplayerModeBannerPanel;

	LevelButton[] levelButtons;


	protected override void ActionsOnActivation() {
        PrepareLevelList();
	}
		
	protected override void ActionsOnDeactivation() {
	}

	protected void PrepareLevelList () {

		// uiManager is the game manager, or the menu manager when none is found, as resolved in
		// the base FindComponents.
		PlayerSpawner.GameMode myGameMode = uiManager.GameMode;

		foreach (LevelButton levelButton in levelButtons)  {
			levelButton.GameMode = myGameMode;
		}

        singleplayerModeBannerPanel.SetActive(true);

	}

	protected override void FindComponents() {

		base.FindComponents();
		// The true argument includes buttons on inactive children.
		levelButtons = GetComponentsInChildren<LevelButton>(true);

    }
}
