/*
 * Wraps a loaded AssetBundle with a reference count that starts at 1; OnUnload unloads the bundle
 * but keeps its loaded objects, then raises unload.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;
		public int m_ReferencedCount;


		public LoadedAssetBundle(AssetBundle assetBundle)
		{
			m_AssetBundle = assetBundle;
			m_ReferencedCount = 1;
		}

		internal event System.Action unload;

		internal void OnUnload()
		{
			m_AssetBundle.Unload(false);
			if (unload != null)
			{
				unload();
			}

		}
	}
}
