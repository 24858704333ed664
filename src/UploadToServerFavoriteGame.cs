/// <summary>
/// Marks whether one t_name is a favorite for a member id.
/// </summary>
public class UploadToServerFavoriteGame
{
	public string m_id;
	public string t_name;
	public bool is_favorite;
}
