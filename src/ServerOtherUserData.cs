/// <summary>
/// Another user's id and names, with nullable bpi and rank for values that may be missing.
/// </summary>
public class ServerOtherUserData
{
	public string m_id;
	public float? bpi;
	public int? rank;
	public string firstname;
	public string lastname;
	public string name_display;
}
