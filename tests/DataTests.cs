using Assets.Scripts.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Job 26: B64X and the XML stats containers read through Resources.
public class DataTests
{
    [Fact]
    public void B64XRoundTripsWithAKeyAndContainersReadTheirXml()
    {
        string enc = B64X.Encrypt("12345", "key");
        Assert.NotEqual("12345", enc);
        Assert.Equal("12345", B64X.Decrypt(enc, "key"));
        Assert.Equal("level 3", B64X.Decode(B64X.Encode("level 3")));

        MapStatsContainer maps = MapStatsContainer.Load("Data/maps");
        Assert.Equal(2, maps.MapStatsList.Count);
        Assert.Equal("m1", maps.MapStatsList[0].CSIndex);
        Assert.Equal(250, maps.MapStatsList[0].Price);

        LevelsPVEStats level = LevelsPVEStatsContainer.Load("Data/levels").LevelsPVEStatsList[0];
        Assert.Equal(2, level.Lindex);
        Assert.Equal(9, level.MaxWaveNum);
        Assert.Equal(3, level.BossWaveEvery);
    }
}

// A new scratch file's path beside the test binaries (cleaned with the build output, not left in /tmp).
static class Scratch
{
    public static string File()
    {
        string dir = System.IO.Path.Combine(System.AppContext.BaseDirectory, "scratch");
        System.IO.Directory.CreateDirectory(dir);
        return System.IO.Path.Combine(dir, System.Guid.NewGuid().ToString("N") + ".txt");
    }
}
