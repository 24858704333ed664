/*
 * Leaderboard reply shapes. The global board holds a single mvi scope with top, target and max
 * user arrays, and photos sit in a string-keyed map.
 */
using System.Collections.Generic;

public class ServerLeaderboard:ServerBaseData
{
	public ServerLeaderboardGlobal global;
	public Dictionary<string,string> photos;
}

public class ServerPhotos:ServerBaseData
{
	public Dictionary<string,string> photos;
}

public class ServerLeaderboardGlobal
{
	public ServerLeaderboardScope mvi;
}

public class ServerLeaderboardScope
{
	public ServerOtherUserData[] top;
	public ServerOtherUserData[] target;//max-14,max-7,today
	public ServerOtherUserData[] max;
}
