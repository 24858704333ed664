/// <summary>
/// Holds mvi plus six lettered scope entries, each with target and max arrays of other users.
/// Scopes absent from the input stay null.
/// </summary>
public class ServerMemberBPIRanks
{
	public ServerMemverBPIRanksScope mvi;
	public ServerMemverBPIRanksScope a;
	public ServerMemverBPIRanksScope e;
	public ServerMemverBPIRanksScope f;
	public ServerMemverBPIRanksScope l;
	public ServerMemverBPIRanksScope m;
	public ServerMemverBPIRanksScope v;
}

public class ServerMemverBPIRanksScope
{
	public ServerOtherUserData[] target;
	public ServerOtherUserData[] max;
}
