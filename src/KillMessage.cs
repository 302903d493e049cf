// One line of the HUD feed and how long it stays.
public class KillMessage
{
    public enum KillMessageType { Regular, MyFrag, MeFragged }

    public string text;
    public float endTime;

    public KillMessage(string text, float endTime)
    {
        this.text = text;
        this.endTime = endTime;
    }
}
