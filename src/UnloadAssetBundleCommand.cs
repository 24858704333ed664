/*
 * Unloads the bundle named in the AssetBundleVO body and then sends the VO's follow-up
 * notification, so bundle steps can be chained; a null body does nothing.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using AssetBundles;

public class UnloadAssetBundleCommand : SimpleCommand
{
    public UnloadAssetBundleCommand()
    {

    }

    public override void Execute(INotification noti)
    {
        AssetBundleVO vo = (AssetBundleVO)noti.Body;

        if (vo != null)
        {
            AssetBundleManager.UnloadAssetBundle(vo.assetBundleName);
            Facade.SendNotification(vo.nextNotification);
        }
    }
}
