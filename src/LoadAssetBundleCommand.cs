/*
 * Loads every asset in the bundle named by the AssetBundleVO body asynchronously, then sends the
 * VO's follow-up notification once loading finishes.
 */
using System;
using AssetBundles;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class LoadAssetBundleCommand : SimpleCommand
{
    public LoadAssetBundleCommand() : base() { }
    // ======== ======== APIs ======== ======== //
    public override void Execute(INotification noti) {
        AssetBundleVO vo = (AssetBundleVO)noti.Body;
        AssetBundleManager.Instance.LoadAllAssetAsyncCallback(vo.assetBundleName, typeof(UnityEngine.Object), (prefabs)=> {
            // The loaded assets are not used here; the callback only passes on the next
            // notification, so vo.nextNotification must be non-null.
            SendNotification(vo.nextNotification.Name, vo.nextNotification.Body, vo.nextNotification.Type);
        });
    }
}
