/// <summary>
/// Pairs a password with its confirmation entry. Nothing here checks that the two match.
/// </summary>
public class PasswordVO
{
	public string password;
	public string confirmPassword;
}
