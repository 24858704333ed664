/*
 * Returns a random GUID stored in PlayerPrefs under "uuid", generated and saved on first call.
 */
using UnityEngine;

public static class NetworkTool
{
	public static string GetMacAddress()
    {
		string uuid = PlayerPrefs.GetString("uuid", null);
		if(string.IsNullOrEmpty(uuid))
        {
			uuid = System.Guid.NewGuid().ToString();
			PlayerPrefs.SetString("uuid", uuid);
        }
		return uuid;
    }
}
