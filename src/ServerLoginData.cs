/// <summary>
/// Login reply that extends the all-info data. GetMember returns member if set, else ot_member,
/// else ot_staff, which may itself be null.
/// </summary>
public class ServerLoginData : ServerAllInfoData
{
	public string role;
	public string loginMode;
	public Member member;
	public Member ot_staff;
	public Member ot_member;
	public int? dev_id;
	public int? last_ref_id;

	public Member GetMember()
	{
		if (member != null)
		{
			return member;
		}
		if (ot_member != null)
		{
			return ot_member;
		}
		return ot_staff;
	}
}
