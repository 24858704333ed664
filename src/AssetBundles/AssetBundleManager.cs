using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
	/// <summary>
	/// Loads bundles from files under the source URL (the streaming assets folder unless set); the
	/// instance keeps each loaded one, counted, until it is unloaded as often as it was loaded.
	/// </summary>
	public class AssetBundleManager : MonoBehaviour
	{
		static string m_BaseDownloadingURL = Application.streamingAssetsPath + "/";
		static AssetBundleManager m_Instance;

		Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();

		// Made on first use, on its own object that survives scene loads, to run the loads.
		public static AssetBundleManager Instance
		{
			get
			{
				if (m_Instance == null)
				{
					GameObject go = new GameObject("AssetBundleManager");
					DontDestroyOnLoad(go);
					m_Instance = go.AddComponent<AssetBundleManager>();
				}
				return m_Instance;
			}
		}

		public static void SetSourceAssetBundleURL(string absolutePath)
		{
			m_BaseDownloadingURL = absolutePath;
		}

		// Makes the instance. No manifest is read (no bundle here depends on another), so the
		// operation is done at once.
		public static AssetBundleLoadOperation Initialize()
		{
			AssetBundleManager instance = Instance;
			return new InitializeOperation();
		}

		// Null if the bundle is not loaded or has no such asset.
		public static T LoadAsset<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
		{
			LoadedAssetBundle bundle;
			if (!Instance.m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle))
			{
				return null;
			}
			return bundle.m_AssetBundle.LoadAsset<T>(assetName);
		}

		// Loads the bundle (or counts one more use of it) and all its assets of the type; onLoaded
		// is not called if the bundle cannot be loaded.
		public void LoadAllAssetAsyncCallback(string assetBundleName, Type type, Action<UnityEngine.Object[]> onLoaded)
		{
			StartCoroutine(LoadAllAssetAsync(assetBundleName, type, onLoaded));
		}

		IEnumerator LoadAllAssetAsync(string assetBundleName, Type type, Action<UnityEngine.Object[]> onLoaded)
		{
			LoadedAssetBundle bundle = LoadAssetBundle(assetBundleName);
			if (bundle == null)
			{
				Debug.LogError("Failed to load AssetBundle " + assetBundleName);
				yield break;
			}

			AssetBundleRequest request = bundle.m_AssetBundle.LoadAllAssetsAsync(type);
			yield return request;

			if (onLoaded != null)
			{
				onLoaded(request.allAssets);
			}
		}

		LoadedAssetBundle LoadAssetBundle(string assetBundleName)
		{
			LoadedAssetBundle bundle;
			if (m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle))
			{
				bundle.m_ReferencedCount++;
				return bundle;
			}

			AssetBundle assetBundle = AssetBundle.LoadFromFile(m_BaseDownloadingURL + assetBundleName);
			if (assetBundle == null)
			{
				return null;
			}
			bundle = new LoadedAssetBundle(assetBundle);
			m_LoadedAssetBundles.Add(assetBundleName, bundle);
			return bundle;
		}

		// Only the last of as many unloads as loads frees the bundle; an unknown name does nothing.
		public static void UnloadAssetBundle(string assetBundleName)
		{
			LoadedAssetBundle bundle;
			if (!Instance.m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle))
			{
				return;
			}

			if (--bundle.m_ReferencedCount == 0)
			{
				bundle.OnUnload();
				Instance.m_LoadedAssetBundles.Remove(assetBundleName);
			}
		}

		class InitializeOperation : AssetBundleLoadOperation
		{
			public override bool Update()
			{
				return false;
			}

			public override bool IsDone()
			{
				return true;
			}
		}
	}
}
