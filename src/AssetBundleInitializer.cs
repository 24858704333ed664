using AssetBundles;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//系统启动初始化
public class AssetBundleInitializer : MonoBehaviour {

    public Action<bool> onAssetBundleManagerInitialized;

    protected void Awake()
    {
        InitSystemSettings();
    }

    /// <summary>
    /// Must be set before Start's initialisation finishes, or the result is never reported.
    /// </summary>
    public void Init(Action<bool> onAssetBundleManagerInitialized)
    {
        this.onAssetBundleManagerInitialized = onAssetBundleManagerInitialized;
    }

    IEnumerator Start()
    {
        yield return StartCoroutine(Initialize());
    }

    // Initialize the downloading url and AssetBundleManifest object.
    protected IEnumerator Initialize()
    {
        // Don't destroy this gameObject as we depend on it to run the loading script.
        DontDestroyOnLoad(gameObject);

        // Initialize AssetBundleManifest which loads the AssetBundleManifest object.
        var request = AssetBundleManager.Initialize();
        // The callback gets true only if the manifest request finished with no error, and false if
        // no request could be made.
        if (request != null)
        {
            yield return StartCoroutine(request);
            if (onAssetBundleManagerInitialized != null)
            {
                onAssetBundleManagerInitialized(request.haveError == false);
            }
        }
        else if (onAssetBundleManagerInitialized != null)
        {
            onAssetBundleManagerInitialized(false);
        }
    }

    private void InitializeSourceURL()
    {
        // If streaming assets is used.
        AssetBundleManager.SetSourceAssetBundleURL(Application.dataPath + "/");
    }

    private void InitSystemSettings()
    {
        // Keeps the screen from dimming while games run.
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
    }
}
