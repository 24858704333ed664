/// <summary>
/// Member plus done and error strings. Unlike ServerBaseData replies, it has no now time.
/// </summary>
public class ServerConnectFacebookData
{
	public Member member;
	public string done;
	public string error;
}
