/*
 * Respawn screen that fills itself from the Director on each activation. It shows the respawns
 * left, shows only the restart text after game over, and in team modes offers the team-switch
 * button and colors the respawn button by team. Team changes recolor the button while the screen
 * is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScreenRespawn : UIScreen
{
	public Text respawnsLeftCount;

	public Image respawnButtonImage;
	public Color respawnButtonColorDefault;
	public Color respawnButtonColorRed;
	public Color respawnButtonColorBlue;

	public GameObject gameRestartingTextGo;
	public GameObject respawnButtonGo;


	public GameObject switchTeamButton;

	bool teamChanged;

	Director director;

	protected override void ActionsOnActivation() {
		director = ObjectFinder.GetDirector();

		// The button is offered only while the stored TeamChanged flag is not 1.
		teamChanged = (PlayerPrefs.GetInt("TeamChanged", 0) == 1) ? true : false;

		if (gameRestartingTextGo != null) {
			gameRestartingTextGo.SetActive(false);
		}

		if (respawnsLeftCount != null) {
			respawnsLeftCount.text = director.RespawnCount.ToString();
		}

		if (switchTeamButton != null) {
			switchTeamButton.SetActive(false);
		}
			

		// After game over, this returns before subscribing to the event. The unsubscribe in
		// ActionsOnDeactivation is then harmless, because removing a handler that was never added
		// does nothing.
		if (director.GameOver) {
			if (respawnButtonGo != null) {
				respawnButtonGo.SetActive(false);
			}

            if (gameRestartingTextGo != null) {
				gameRestartingTextGo.SetActive(true);
			}
			return;
		}



		if (PlayerSpawner.MyGameMode == PlayerSpawner.GameMode.TeamDeathmatch || PlayerSpawner.MyGameMode == PlayerSpawner.GameMode.TeamAssault) {


			if (switchTeamButton != null  && !teamChanged) {
				switchTeamButton.SetActive (true);
			}


			if (respawnButtonImage != null) {
				// Team 0 gets the red color and any other id the blue one.
				respawnButtonImage.color = PlayerSpawner.TeamId == 0 ? respawnButtonColorRed : respawnButtonColorBlue;

			}


		} else {
			if (respawnButtonImage != null) {
				respawnButtonImage.color = respawnButtonColorDefault;
			}
				
		}

        // The base guard against a second activation keeps this from being added twice.
        PlayerSpawner.OnPlayerTeamChange += ChangeTeam;
	}

    /// <summary>
    /// Ignores its argument and reads PlayerSpawner.TeamId instead.
    /// </summary>
    void ChangeTeam(int newTeamId)
    {
        if (respawnButtonImage != null)
        {
            respawnButtonImage.color = PlayerSpawner.TeamId == 0 ? respawnButtonColorRed : respawnButtonColorBlue;

        }
    }

	protected override void ActionsOnDeactivation() {
        base.ActionsOnDeactivation();
        PlayerSpawner.OnPlayerTeamChange -= ChangeTeam;
    }
	

	protected override void FindComponents() {
        base.FindComponents();
    }
}
