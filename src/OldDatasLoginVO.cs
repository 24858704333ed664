/// <summary>
/// Bundles older upload data with username, password and fbid strings.
/// </summary>
public class OldDatasLoginVO
{
    public OldSaveUploadServerDatas datas;
    public string username;
    public string password;
    public string fbid;
}
