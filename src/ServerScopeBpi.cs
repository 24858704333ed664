/// <summary>
/// Average BPI for one scope within one age group string.
/// </summary>
public class ServerScopeBpi
{
	public string age_group;
	public string scope;
	public float avg_bpi;
}
