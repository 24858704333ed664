/*
 * Runs the QR scanner page. Init hands the view success, failure and close callbacks, and OpenPage
 * passes it a QRPageType. A successful scan is routed by page type into either an upgrade or a
 * login notification carrying the result string. A failed scan raises an error message box through
 * E_PopUpMessageBox. Closing only logs, and the mediator listens for no notifications.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

public class QRScanMediator : Mediator, IMediator
{
    public new const string NAME = "QRScanMediator";
    public const string PREFAB_NAME = "QRScanner";
    //------------------------------------------------------------------------------------
    public QRScanMediator() : base(NAME) { }

    private QRScanView QRScanView { get { return (QRScanView)ViewComponent; } }

    public override void OnRegist()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
        // The prefabName argument is ignored; PREFAB_NAME is always used.
        base.CreateView(root, PREFAB_NAME);
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> notificationList = new List<string>()
        {
        };

        return notificationList;
    }

    public override void HandleNotification(INotification notification)
    {
        string notificationName = notification.Name;
        switch (notificationName)
        {
            default:
                break;
        }
    }

    public override void OnRemove()
    {
        base.OnRemove();
    }

    public void Init()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "QRScanMediator::Init");

        // The argument order must match the view's Init: success, failure, close.
        QRScanView.Init(OnQRSuccess, OnQRFail, OnClose);
    }

    public void OpenPage(PublicEnum.QRPageType qrPageType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "QRScanMediator::OpenPage");

        // OnQRSuccess receives a QRPageType from the view and routes on it.
        QRScanView.OpenPage(qrPageType);
    }

    private void RegisterCallback()
    {
    }

    /// <summary>
    /// This only logs; closing sends no notification and does not unregister the mediator.
    /// </summary>
    private void OnClose()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "QRScanMediator::OnClose");
    }

    private void OnQRSuccess(string result, PublicEnum.QRPageType qrPageType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "QRScanMediator::OnQRSuccess");

        // Only Upgrade is singled out. Every other QRPageType value, including any added later,
        // falls through to E_QRLogin.
        if (qrPageType == PublicEnum.QRPageType.Upgrade)
        {
            SendNotification(NotiConst.E_OnQRUpgradeScanSuccess, result);
        }
        else
        {
            SendNotification(NotiConst.E_QRLogin, result);
        }
    }

    private void OnQRFail()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "QRScanMediator::OnQRFail");

        // The title and message are fixed strings. The single button sets only its name, so no
        // action is attached to it here.
        SendNotification(NotiConst.E_PopUpMessageBox,
                                               new PopUpVO
                                               {
                                                   title = "讀取錯誤",
                                                   message = "QR條碼無法讀取，\n以上條碼並非示例科技提供之條碼，\n無法使用。",
                                                   buttonCallbacks = new ActionStringPair[]
                                                   {
                                                       new ActionStringPair
                                                       {
                                                           name = "確認",
                                                       }
                                                   },
                                               });
    }
}
