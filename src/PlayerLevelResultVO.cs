/// <summary>
/// Holds the number of levels added, the new experience value and a float named precentage.
/// </summary>
public class PlayerLevelResultVO
{
	public int addedLevel;
	public int newExp;
	public float precentage;
}
