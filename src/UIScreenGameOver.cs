/*
 * Game-over screen that reads the result from GameManager on each activation. It shows the winner
 * or loser panel, the reward and the restart button as GameManager reports them.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScreenGameOver : UIScreen
{
	public GameObject winnerPanel;
	public GameObject looserPanel;

	public GameObject restartButton;

	public GameObject rewardGroup;
	public Text rewardText;

	private GameManager gameManager;
	private bool win;

	protected override void ActionsOnActivation() {

		gameManager = ObjectFinder.GetGameManager();
		win = gameManager.Win;

		if (win) {
			// Each activation after a win adds one to the stored VictoryCount and saves it
			// immediately, so showing the screen twice counts twice.
			int victoryCount = PlayerPrefs.GetInt ("VictoryCount", 0);
			PlayerPrefs.SetInt ("VictoryCount", victoryCount + 1);
			PlayerPrefs.Save ();
		}


		winnerPanel.SetActive (win);
		looserPanel.SetActive (!win);


		int reward = gameManager.GetReward();
        // The reward group is hidden for zero or negative rewards.
        if (reward > 0)
        {
            rewardGroup.SetActive(true);
            rewardText.text = reward.ToString();
        }
        else
        {
            rewardGroup.SetActive(false);
        }


		restartButton.SetActive(gameManager.GetRestartButtonStatus());


	}
		
	protected override void ActionsOnDeactivation()
	{
        
	}
}
