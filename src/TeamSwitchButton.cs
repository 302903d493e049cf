/*
 * A team-switch button that asks the PlayerSpawner to move the local player to the other team and
 * tints itself by the current team id. Clicks are throttled by a one-second cooldown coroutine.
 * OnEnable subscribes SetColor to PlayerSpawner.OnPlayerTeamChange and starts a delayed setup that
 * hides the button outside team modes or after game over. OnDisable undoes the subscription, stops
 * the coroutines and clears the cooldown flag, so a button that is re-enabled never stays locked.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TeamSwitchButton : MonoBehaviour
{
    public Color redColor;
    public Color blueColor;

    [Header("Allow to switch team only if player count difference between teams is more ior equal to")]
    public int switchPlayerCountDifferenceThreshold = 1;

    Director director;
    PlayerSpawner playerSpawner;
    Image buttonImage;

    bool teamSwitchCooldown = false;

    private void OnEnable()
    {
        buttonImage = GetComponent<Image>();
        StartCoroutine(initializeCor());
        PlayerSpawner.OnPlayerTeamChange += SetColor;
    }

    public void TeamSwitch()
    {
        // Clicks that arrive while TeamSwitchCooldownCor is still running are ignored.
        if (!teamSwitchCooldown)
        {
            playerSpawner.TeamSwitch(switchPlayerCountDifferenceThreshold);
            StartCoroutine(TeamSwitchCooldownCor());
        }
    }


    IEnumerator TeamSwitchCooldownCor()
    {
        teamSwitchCooldown = true;
        // Counts down scaled game time, so the lockout lasts longer than one real second when
        // Time.timeScale is below 1.
        float cdTime = 1.0f;
        while (cdTime > 0)
        {
            cdTime -= Time.deltaTime;
            yield return null;
        }
        teamSwitchCooldown = false;
    }

    IEnumerator initializeCor()
    {

        // Waits one frame before reading PlayerSpawner's static state and looking up the spawner
        // and director.
        yield return null;
        if(!PlayerSpawner.TeamBasedGameMode)
        {
            // Deactivating the object runs OnDisable, which stops this coroutine, so none of the
            // later steps run for a hidden button.
            gameObject.SetActive(false);
        }

        if (playerSpawner == null)
            playerSpawner = ObjectFinder.GetPlayerSpawner();

        if (director == null)
            director = ObjectFinder.GetDirector();

        if (director.GameOver)
            gameObject.SetActive(false);

        yield return null;
        yield return null;
        // After two more frames, team 0 is shown in blueColor and any other id in redColor, the
        // same mapping SetColor uses for later changes.
        buttonImage.color = PlayerSpawner.TeamId == 0 ? blueColor : redColor;

    }

    void SetColor(int _teamId)
    {
        buttonImage.color = _teamId == 0 ? blueColor : redColor;
    }

    private void OnDisable()
    {
        PlayerSpawner.OnPlayerTeamChange -= SetColor;
        StopAllCoroutines();
        teamSwitchCooldown = false;
    }

}
