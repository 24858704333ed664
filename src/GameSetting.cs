/// <summary>
/// Holds a default level and isLangGameOn, stored as an int rather than a bool.
/// </summary>
public class GameSetting
{
    public int defaultLevel;
    public int isLangGameOn;
}
