/// <summary>
/// Photo edit reply that adds a photo string and a hash to the base reply fields.
/// </summary>
public class ServerEditMemberPhotoData:ServerBaseData
{
	public string photo;
	public string hash;
}
