/// <summary>
/// Pairs a catalogue game entry with an integer score.
/// </summary>
public class GameScore
{
    public LocalGameInfo localGameInfo;
    public int score;
}
