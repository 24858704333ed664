/// <summary>
/// One scope's BPI value beside its bpi_limit, listed per date in ServerAllInfos.
/// </summary>
public class ServerBPIsInDateRange
{
	public string scope;
	public float bpi;
	public float bpi_limit;
}
