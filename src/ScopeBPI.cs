/// <summary>
/// Named scope's BPI value with a rank that defaults to -1 until one is assigned.
/// </summary>
public class ScopeBPI
{
	public string name;
	public float bpi;
	public int rank = -1;
}
