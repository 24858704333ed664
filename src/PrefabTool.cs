/*
 * Loads assets either from asset bundles or from Resources under GameFolders/{game}/. Backgrounds,
 * the icon and the HUD icon are each cached in static fields, keyed by the last game name that
 * filled them, so repeat calls for the same non-empty name skip loading.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using AssetBundles;

/// <summary>
/// 取得某類型prefab的工具類
/// </summary>
public class PrefabTool {
	/// <summary>
	/// 取得prefab panel預置
	/// </summary>
	/// <param name="prefab_name">Prefab name.</param>
	public static T GetPrefab<T> (string prefab_name, string assetbundleName) where T : UnityEngine.Object {
		// The bundle name goes first and the asset name second, the reverse of this method's
		// parameters.
		T obj = AssetBundleManager.LoadAsset<T> (assetbundleName, prefab_name);
		return obj;
	}

	public static T GetPrefabApp<T>(string prefab_name, string assetbundleName) where T : UnityEngine.Object {
        T obj = AssetBundleManager.LoadAsset<T>(assetbundleName, prefab_name);
        return obj;
    }

	public static T GetPngSpriteApp<T>(string prefab_name, string assetbundleName) where T : UnityEngine.Object {
        T obj = AssetBundleManager.LoadAsset<T>(assetbundleName, prefab_name);
        return obj;
    }

	static string currentBGGameName;
	static string currentIconGameName;
	static string currentHUDIconGameName;
	static List<GameObject> bg;
	static Sprite spriteIcon;
	static Sprite spriteHUD;

	public static List<GameObject> GetBackgrounds(string gameName) {
		// A null or empty game name never hits the cache, so it reloads on every call.
		if(bg != null && !string.IsNullOrEmpty(gameName) &&  currentBGGameName == gameName) {
			return bg;
		}

		if(bg != null)	{
			// The same list instance is cleared and refilled, so a list returned earlier changes
			// under any caller still holding it.
			bg.Clear();
		}else{
			bg = new List<GameObject>();
		}

		GameObject b;
		int count = 0;

		// Loads Background0, Background1 and so on, stopping at the first missing index, so a gap
		// hides every later background.
		while(true) {
			b = GetBackground(gameName, count);
			if(b == null){
				break;
			}else {
				count ++;
				bg.Add(b);
			}
		}

		currentBGGameName = gameName;
		return bg;
	}

	static GameObject GetBackground(string gameName, int index)
	{
		return GetResources<GameObject>(gameName, string.Format("Background{0}",index.ToString()));
	}

	public static Sprite GetIcon(string gameName) {
		if(spriteIcon != null && !string.IsNullOrEmpty(gameName) &&  currentIconGameName == gameName) {
			return spriteIcon;
		}
		Sprite s = GetResources<Sprite>(gameName, "icon");
		// A failed load returns null yet keeps the earlier cached sprite and name.
		if(s != null){
			spriteIcon = s;
			currentIconGameName = gameName;
		}
		return s;
	}

	public static Sprite GetHUDIcon(string gameName) {
		if(spriteHUD != null && !string.IsNullOrEmpty(gameName) &&  currentHUDIconGameName == gameName) {
			return spriteHUD;
		}
		Sprite s = GetResources<Sprite>(gameName, "hud_icon");
		if(s != null){
			spriteHUD = s;
			currentHUDIconGameName = gameName;
		}
		return s;
	}

	public static T GetResources<T>(string gameName, string resourcesName) where T : UnityEngine.Object {
		return Resources.Load<T>(string.Format("GameFolders/{0}/{1}",gameName, resourcesName));
    }
}
