/*
 * Drives in-app purchases and restores. A purchase click checks the network, makes sure IAPManager
 * is initialised, and then starts the store purchase with one-shot success and failure handlers. A
 * successful store purchase comes back as E_ProcessPurchase, which stores the receipt on the
 * member card and uploads the last transaction receipt. The server reply sets the member's premium
 * expiry; an empty or unreadable reply makes it resend and raise an IAP warning. Restore
 * notifications initialise IAPManager when needed and hand the restored data to DataProxy. The
 * loading page is closed on failure and error paths and after a parsed server reply.
 */
using System;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class PurchaseCommand : SimpleCommand
{
    public PurchaseCommand() : base() {
    }

    public override void Execute(INotification noti)
    {
        if (noti.Name == "E_OnClickPurchase")
        {

            // Without a network the purchase stops with a network error, and no loading page is
            // shown.
            if (Server.instance.isNetworking)
            {
                SendNotification("E_ShowLoadingPage");
                if (IAPManager.instance.isInited)
                {
                    Purchase(noti.Body as string);
                }
                else
                {
                    // If initialisation fails, a network error is shown and the loading page
                    // opened above is closed.
                    IAPManager.instance.Init(() => { Purchase(noti.Body as string);},()=> { SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
                        SendNotification("E_CloseLoadingPage"); });
                }
            }
            else
            {

                SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
            }
        }
        else if (noti.Name == "E_ProcessPurchase")
        {
            PopUpMediator popUpMediator = (PopUpMediator)Facade.RetrieveMediator("PopUpMediator");
            ReceiptGroup receiptGroup = noti.Body as ReceiptGroup;
            DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");

            // An empty receipt is ignored, leaving the loading page open. Otherwise the receipt is
            // stored on the member card and saved locally before it is uploaded.
            if (!string.IsNullOrEmpty(receiptGroup.receipt))
            {
                dataProxy.GetMemberCard().AddReceipt(receiptGroup.productId,receiptGroup.receipt);
                dataProxy.SaveLocalData();
                SendPurchaseReceipt(null);
            }
        }
        else if(noti.Name == "OnPurchaseFailed")
        {
            SendNotification("E_CloseLoadingPage");
        }
        else if (noti.Name == "E_InitializeIAPWhenStartApp")
        {
            // Both outcomes route to the same empty handler, so start-up initialisation has no
            // follow-up either way.
            IAPManager.instance.Init(() => { OnIAPInitPass();}, () => {OnIAPInitPass();});
        }
        else if (noti.Name == "E_AutoRestorePurchase")
        {
            if (IAPManager.instance == null)
            {
                IAPManager.instance.Init(() => {
                    IAPManager.instance.Restore((IAPUpdateData[] iapUpdateDatas) =>
                    {
                        OnAutoRestorePurchaseCallback(iapUpdateDatas);
                    });
                }, () => {
                    OnAutoRestorePurchasePass();
                });
            }
            else
            {
                IAPManager.instance.Restore((IAPUpdateData[] iapUpdateDatas) =>
                {
                    OnAutoRestorePurchaseCallback(iapUpdateDatas);
                });
            }
        }
        else if (noti.Name == "E_OnClickRestorePurchase")
        {
            if (Server.instance.isNetworking)
            {
                SendNotification("E_ShowLoadingPage");
                // Initialisation starts only if it is neither done nor in progress. While it is
                // still in progress, the request is dropped and the loading page closed.
                if (!IAPManager.instance.isInited && !IAPManager.instance.isIniting)
                {
                    IAPManager.instance.Init(() => {
                        IAPManager.instance.Restore((IAPUpdateData[] iapUpdateDatas) =>
                        {
                            OnManualRestorePurchase(iapUpdateDatas);
                        });
                    },()=> { SendNotification("E_CloseLoadingPage"); });
                }
                else if(IAPManager.instance.isInited)
                {
                    IAPManager.instance.Restore((IAPUpdateData[] iapUpdateDatas) =>
                    {
                        OnManualRestorePurchase(iapUpdateDatas);
                    });
                }
                else
                {
                    SendNotification("E_CloseLoadingPage");
                }
            }
        }
    }

    private void OnIAPInitPass()
    {
    }

    private void OnAutoRestorePurchaseCallback(IAPUpdateData[] iapUpdateDatas)
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        dataProxy.OnAutoRestorePurchase(iapUpdateDatas);
    }

    /// <summary>
    /// Used when initialisation fails during auto restore, so login continues without restored
    /// data.
    /// </summary>
    private void OnAutoRestorePurchasePass()
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        dataProxy.NextLoginSuccessAction();
    }

    private void OnManualRestorePurchase(IAPUpdateData[] iapUpdateDatas)
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        dataProxy.OnManualRestorePurchase(iapUpdateDatas);
    }

    /// <summary>
    /// Takes a BaseClickContent only so it can serve as the retry button's callback. When offline,
    /// it shows a retry box that calls it again, and this repeats until a network is available.
    /// When online, it uploads the last transaction receipt if DataProxy has one, and does nothing
    /// otherwise.
    /// </summary>
    private void SendPurchaseReceipt(BaseClickContent baseClickContent)
    {
        if (Server.instance.isNetworking)
        {
            DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
            IAPUpdateData iAPUpdateData = dataProxy.GetLastTransactionReceipt();
            if (iAPUpdateData != null)
            {
                Server.instance.IapPurchase(dataProxy.GetLastTransactionReceipt(), OnPurchaseCallback);
            }
        }
        else
        {
            SendNotification("E_PopUpMessageBox", new PopUpVO
            {
                message = "請檢查網絡是否已經連線或到訊號較強的位置，然後重試",
                buttonCallbacks = new ActionStringPair[]{
                new ActionStringPair{
                    name ="重試",
                    clickCallback = SendPurchaseReceipt
                }
            }
            });
        }
    }

    private void OnPurchaseCallback(string json)
    {
        if (!string.IsNullOrEmpty(json))
        {
            ServerPurchaseData serverPurchaseData = PelraVio.JsonHandler.Deserialize<ServerPurchaseData>(json);
            DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
            if (serverPurchaseData != null)
            {
                if (serverPurchaseData.premium_expiry.HasValue)
                {

                    // The server time is shifted by eight hours only for the date shown, while the
                    // unshifted value is stored; for example, 20:00 on one day displays as the
                    // following day.
                    DateTime premium_expiry = serverPurchaseData.premium_expiry.Value.AddHours(8);
                    dataProxy.GetMember().premium_expiry = serverPurchaseData.premium_expiry.Value;
                    // Drops the final stored receipt now that the server has returned an expiry
                    // for it.
                    dataProxy.GetMemberCard().transactionReceipt.RemoveAt(dataProxy.GetMemberCard().transactionReceipt.Count - 1);
                    dataProxy.SaveLocalData();
                    PopUpMediator popUpMediator = (PopUpMediator)Facade.RetrieveMediator("PopUpMediator");
                    popUpMediator.AddPurchaseSuccesBox(string.Format("有效期將由即日起至{0}年{1}月{2}日。", premium_expiry.Year, premium_expiry.Month, premium_expiry.Day));
                    // Then switches the view from no current page to page 4.
                    SendNotification("E_PageActive", new DragPageInfo { currentPageNum = -1, nextPageNum = 4 });
                }
                else
                {
                    SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                }

                // Whether or not an expiry came back, a parsed reply clears the IAP warning and
                // closes the loading page.
                SendNotification("E_RemoveIAPWarning");
                SendNotification("E_CloseLoadingPage");
            }
            else
            {
                // A reply that parses to null is treated like no reply: the receipt is sent again
                // and the warning is shown.
                SendPurchaseReceipt(null);
                SendNotification("E_PopUpIAPWarning");
            }

        }
        else
        {
            SendPurchaseReceipt(null);
            SendNotification("E_PopUpIAPWarning");
        }
    }

    private void Purchase(string productID)
    {
        IAPManager iAPManager = IAPManager.instance;
        // Handlers are registered before each purchase and removed in either callback, so they
        // apply only to the purchase started here.
        iAPManager.RegistPurchaseEvent(OnPurchaseProgress, OnPurchaseFail);
        iAPManager.InitiatePurchase(productID);
    }

    private void OnPurchaseProgress(UnityEngine.Purchasing.PurchaseEventArgs e)
    {
        // Passes the store-specific product id and the raw receipt on to E_ProcessPurchase.
        SendNotification("E_ProcessPurchase", new ReceiptGroup { productId = e.purchasedProduct.definition.storeSpecificId, receipt = e.purchasedProduct.receipt });
        IAPManager iAPManager = IAPManager.instance;
        iAPManager.RemovePurchaseEvent();
    }

    private void OnPurchaseFail(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason)
    {

        // The failure is reported through OnPurchaseFailed, which closes the loading page.
        SendNotification("OnPurchaseFailed", new PurchaseFailResonGroup { product = product, reason = reason });
        IAPManager iAPManager = IAPManager.instance;
        iAPManager.RemovePurchaseEvent();
    }
}
