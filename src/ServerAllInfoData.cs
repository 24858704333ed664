using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// lots of data 大杂烩
/// </summary>
public class ServerAllInfoData:ServerBaseData 
{
	/// <summary>
	/// Every section is optional; a field is null when the server did not send it.
	/// </summary>
	public ServerAllInfos infos;
	/// <summary>
	/// 每个部分需要刷新的id
	/// </summary>
	public DataVersions data_versions;
	/// <summary>
	/// Per-section flags, keyed by section name, returned with the data.
	/// </summary>
	public Dictionary<string,bool[]> datas_response;
}
