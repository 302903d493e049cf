// Reads the room properties NetworkLauncher.CreateRoom writes: map and mode as numeric ids.
public static class RoomPropsDecoder
{
    public static string GetSceneName(string mapId)
    {
        return "game_level" + mapId;
    }

    // The create-server mode list 0..4 follows the enum: TeamDeathmatch .. TeamAssault.
    public static PlayerSpawner.GameMode GetModeType(string modeId)
    {
        int id;
        if (int.TryParse(modeId, out id) && System.Enum.IsDefined(typeof(PlayerSpawner.GameMode), id))
        {
            return (PlayerSpawner.GameMode)id;
        }
        return PlayerSpawner.GameMode.Empty;
    }
}
