using UnityEngine;

// One entry of CharacterStats.searhableCharacters: what AIs, radars, beams and the spawner read
// about a character (or a dropped bonus, team 999) without looking up its components.
public class SearchableCharacter
{
    public Transform scTransform;
    public int scTeamId;
    public int scPlayerId;
    public bool scIsPlayer;
    public bool scIsBase;
    public bool scIsBoss;
    public bool scIsBonus;
    public bool scIsKamikadze;
    public bool IsInvisible;
    public CharacterStats csCharacterStats;
    public RadarArrow2 ScRadarArrow;

    public T GetComponent<T>()
    {
        return scTransform.GetComponent<T>();
    }

    // Moves everything the player owns (his vehicle and drones) to the team; the locally
    // controlled ones tell the other clients through their NetworkAgent.
    public static void SetTeam(int playerId, int teamId)
    {
        foreach (SearchableCharacter sc in CharacterStats.searhableCharacters.ToArray())
        {
            if (sc.scPlayerId != playerId || sc.scIsBonus)
            {
                continue;
            }
            sc.scTeamId = teamId;
            NetworkAgent networkAgent = sc.GetComponent<NetworkAgent>();
            if (networkAgent != null)
            {
                networkAgent.SetCharacter(playerId, teamId);
            }
        }
    }

    public static CharacterStats GetPlayerCharacterStats(int playerId)
    {
        foreach (SearchableCharacter sc in CharacterStats.searhableCharacters)
        {
            if (sc.scIsPlayer && sc.scPlayerId == playerId)
            {
                return sc.csCharacterStats;
            }
        }
        return null;
    }
}
