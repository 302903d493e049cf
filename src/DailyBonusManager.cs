// Keys of the daily bonus data: TimeManager stores the server day of this launch under
// thisLaunchedDayKey, encrypted with dateFormat.
public static class DailyBonusManager
{
    public static string thisLaunchedDayKey = "ThisLaunchedDay";
    public static string dateFormat = "ddMMyyyy";
}
