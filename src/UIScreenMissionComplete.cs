/*
 * Writes GameManager's UnlockBonus into the text field each time the mission-complete screen is
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScreenMissionComplete : UIScreen
{
	public Text unlockBonusText;

	private GameManager gameManager;

	protected override void ActionsOnActivation() {

		gameManager = ObjectFinder.GetGameManager();
		unlockBonusText.text = gameManager.UnlockBonus.ToString();
	}

	protected override void ActionsOnDeactivation()
	{
        
	}
}
