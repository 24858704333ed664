/// <summary>
/// Carries a game name together with an integer level value for that game.
/// </summary>
public class ChangeGameLevelVO
{
    public int changeGameLevel;
    public string gameName;
}
