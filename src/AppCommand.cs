/*
 * Bootstraps the app when executed: it makes sure one "Singleton" game object carrying the core
 * service components and one UIRoot exist, then starts asset bundle setup. Loading continues
 * asynchronously: AssetBundleInitializer calls back OnAssetBundleManagerInitialized, which asks
 * for the "main" bundle and passes E_EnterScene along as the follow-up notification.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;


using Newtonsoft.Json.Utilities;
using Newtonsoft.Json.Serialization;

public class AppCommand : SimpleCommand, ICommand
{
    public AppCommand() : base()
    {

    }

    public override void Execute(INotification note)
    {
        SetupSingleton();
        SetupUIRoot();

        // Keeps the Dictionary<string, ServerScopeBpi> type available to Json.NET on ahead-of-time
        // compiled platforms.
        AotHelper.EnsureDictionary<string, ServerScopeBpi>();
    }

    void SetupSingleton()
    {
        GameObject singleton = GameObject.Find("Singleton");
        // Components are added only when no object named "Singleton" exists, so running the
        // command again neither duplicates them nor restarts asset bundle initialization.
        if (null == singleton)
        {
            singleton = new GameObject("Singleton");
            singleton.AddComponent<InputManager>();
            singleton.AddComponent<Log2File>();
            singleton.AddComponent<FBController>();
            singleton.AddComponent<GameController>();
            singleton.AddComponent<Server>();
			singleton.AddComponent<IAPManager>();
			singleton.AddComponent<NotificationService>();

            AssetBundleInitializer assetBundleScript = singleton.AddComponent<AssetBundleInitializer>();
            assetBundleScript.Init(OnAssetBundleManagerInitialized);
        }
    }

    private void SetupUIRoot()
    {
        UIRoot uiRoot = UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
        if (uiRoot == null)
        {
            GameObject go = new GameObject("UIRoot");
            uiRoot = go.AddComponent<UIRoot>();
        }
    }

    void OnAssetBundleManagerInitialized(bool isSuccess)
    {
        if (isSuccess)
        {
            
            Notification notification = new Notification("E_EnterScene");
            AssetBundleVO vo = new AssetBundleVO(notification, "main");
            Facade.SendNotification("E_LoadAssetBundle", vo);
        }
        else
        {
            Debug.Log("AssetBundleManagerInitialized Failed");
        }
    }
}
