// Players in the game: each one spawns its NetworkScoreCounter.
public static class NetworkScoreManager
{
    public static int PlayersCount
    {
        get
        {
            return NetworkScoreCounter.NetworkScoreCounters.Count;
        }
    }
}
