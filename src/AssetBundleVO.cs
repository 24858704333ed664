/*
 * Pairs an asset bundle name with a PureMVC INotification; the constructor stores both as given.
 */
using UnityEngine;
using PureMVC.Interfaces;

public class AssetBundleVO
{
    public INotification nextNotification;
    public string assetBundleName;

    public AssetBundleVO(INotification nextNotification, string assetBundleName)
    {
        this.nextNotification = nextNotification;
        this.assetBundleName = assetBundleName;
    }
}
