/// <summary>
/// Base reply fields plus a password string returned by the edit.
/// </summary>
public class ServerEditPassword:ServerBaseData
{
	public string password;
}
