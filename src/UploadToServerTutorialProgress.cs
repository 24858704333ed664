/// <summary>
/// Tutorial progress as an int array for one member id and t_name.
/// </summary>
public class UploadToServerTutorialProgress
{
	public string m_id;
	public string t_name;
	public int[] tutorial_progress;
}
