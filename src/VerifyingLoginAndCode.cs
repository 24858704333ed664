/// <summary>
/// Pairs a verifying login with an entered code, and another type pairs one with a new password.
/// </summary>
public class VerifyingLoginAndCode
{
	public VerifyingLogin verifyingLogin;
	public string verifyCode;
}

public class VerifyingLoginAndPassword
{
	public VerifyingLogin verifyingLogin;
	public PasswordVO passwordVO;
}
