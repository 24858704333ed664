/*
 * Fronts the pop-up layer. Other code calls the Add methods to show message boxes, purchase and
 * agreement dialogs, maintenance notices and a personal-info form, and each forwards to the
 * PopUpGroupView after optional logging. Buttons inside those dialogs report back through private
 * callbacks, which close dialogs where needed and turn choices into notifications such as
 * E_OnClickPurchase, E_PopUpPurchaseBox and E_JumpPage. The two purchase-intro callbacks are
 * handed over only in Init, not in AddPurchaseIntroBox. The mediator subscribes to no
 * notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class PopUpMediator : Mediator, IMediator
{
    public new const string NAME = "PopUpMediator";
    public const string PREFAB_NAME = "PopUpView";
    //------------------------------------------------------------------------------------
    public PopUpMediator() : base(NAME) { }

    /// <summary>
    /// Having no access modifier, this property is private; it casts ViewComponent on every access.
    /// </summary>
    PopUpGroupView PopUpGroupView { get { return (PopUpGroupView)ViewComponent; } }

    public override void OnRegist()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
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

    private void RegisterCallback()
    {
    }

    public void Init()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::Init");

        // These are the only callbacks given to the view up front; other dialogs receive theirs
        // when they are added.
        PopUpGroupView.Init(OnPurchaseIntroBoxClickGoPurchase, OnPurchaseIntroBoxClickMoreIntro);
    }

    public void AddMessageBoxToNextAction(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddMessageBoxToNextAction");

        // The NextAction variants pass the VO to view methods separate from AddMessageBox; any
        // difference in behaviour is decided in the view.
        PopUpGroupView.AddMessageBoxToNextAction(popUpVO);
    }
    public void AddEnterMessageBoxToNextAction(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddEnterMessageBoxToNextAction");

        PopUpGroupView.AddEnterMessageBoxToNextAction(popUpVO);
    }

    public void AddEditGameSettingNextAction(PopUpVO popUpVO, PublicEnum.GameDefaltLevelType gameDefaltLevelType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddEditGameSettingNextAction");

        PopUpGroupView.AddEditGameSettingNextAction(popUpVO, gameDefaltLevelType);
    }

    public void AddMessageBox(PopUpVO popUpVO)
	{
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddMessageBox");

        PopUpGroupView.AddMessageBox(popUpVO);
    }

    public void PopUpMessageWithLoading(PopUpVO popUpVO)
	{
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::PopUpMessageWithLoading");

        // This calls the same view method as AddMaintenceLoadingPopUp, so the two public entry
        // points behave identically.
        PopUpGroupView.AddMaintenanceLoadingPopUp(popUpVO);
    }

    public void AddPurchaseBox(string product1Month, string product6Month, string product1Year)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddPurchaseBox");

        // The three product strings pass through unchanged; a product id comes back through
        // OnClickPurchase.
        PopUpGroupView.AddPurchaseBox(product1Month, product6Month, product1Year, OnClickPurchase);
    }

    public void AddPurchaseIntroBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddPurchaseIntroBox");

        PopUpGroupView.AddPurchaseIntroBox();
    }

    public void AddPurchaseSuccesBox(string content)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddPurchaseSuccesBox");

        PopUpGroupView.AddPurchaseSuccesBox(content);
    }

    public void AddMaintenceLoadingPopUp(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddMaintenceLoadingPopUp");

        PopUpGroupView.AddMaintenanceLoadingPopUp(popUpVO);
    }

    public void AddMaintenanceWarningPopUp(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddMaintenanceWarningPopUp");

        PopUpGroupView.AddMaintenanceWarningPopUp(popUpVO);
    }

    public void AddMessageBoxWithPassword(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddMessageBoxWithPassword");

        PopUpGroupView.AddMessageBoxWithPassword(popUpVO);
    }

    public void AddMaintenanceBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddMaintenanceBox");

        PopUpGroupView.AddMaintenanceBox();
    }

    public void CloseAllMaintenanceBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::CloseAllMaintenanceBox");

        PopUpGroupView.CloseAllMaintenanceBox();
    }

    private void OnClickPurchase(string productId)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::OnClickPurchase");

        // The purchase pop-up closes on every click. Only a non-null, non-empty productId is then
        // sent on, so a null or empty id closes the pop-up without notifying.
        ClosePurchasePopUp();
        if (!string.IsNullOrEmpty(productId))
        {
            SendNotification(NotiConst.E_OnClickPurchase, productId);
        }
    }

    public void ClosePurchasePopUp()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::ClosePurchasePopUp");

        PopUpGroupView.ClosePurchasePopUp();
    }

    private void OnPurchaseIntroBoxClickGoPurchase()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::OnPurchaseIntroBoxClickGoPurchase");

        // The purchase box is requested by notification rather than by calling AddPurchaseBox,
        // which needs three product strings this mediator does not hold.
        SendNotification(NotiConst.E_PopUpPurchaseBox);
    }

    private void OnPurchaseIntroBoxClickMoreIntro()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::OnPurchaseIntroBoxClickMoreIntro");

        // Sends the literal page index 4 as the E_JumpPage body, the same notification
        // MenuBarMediator sends on a button click.
        SendNotification(NotiConst.E_JumpPage, 4);
    }

    public void AddPopUpUpgrade(PopUpVO popUpVO, string association, string expiry_date, string price)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddPopUpUpgrade");

        PopUpGroupView.AddPopUpUpgradePopUp(popUpVO, association, expiry_date, price);
    }

    public void AddAgreementBox(Action onClickAgree = null, Action onClickDisagree = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddAgreementBox");

        // Both callbacks default to null and are passed on as null.
        PopUpGroupView.AddAgreementBox(onClickAgree, onClickDisagree);
    }

    public void AddAgreementUpdateBox(Action onClickAgree = null, Action onClickDisagree = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddAgreementUpdateBox");

        PopUpGroupView.AddAgreementUpdateBox(onClickAgree, onClickDisagree);
    }

    public void AddAgreementTermsBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddAgreementTermsBox");

        PopUpGroupView.AddAgreementTermsBox();
    }

    public void AddPresonalInfoBox(EditProfileVO editProfileVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddPresonalInfoBox");

        // The skip and confirm callbacks are bound here, each time the box is added.
        PopUpGroupView.AddPresonalInfoBox(editProfileVO, OnClickSkipEditMemberInfo, OnClickConfirmEditMemberInfo);
    }

    public void ClosePresonalInfoBox()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::ClosePresonalInfoBox");

        PopUpGroupView.ClosePresonalInfoBox();
    }

    public void ActiveTopBlock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::ActiveTopBlock");

        PopUpGroupView.ActiveTopBlock();
    }
    public void DisactiveTopBlock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::DisactiveTopBlock");

        PopUpGroupView.DisactiveTopBlock();
    }

    public void AddIAPWarning()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::AddIAPWarning");

        PopUpGroupView.AddIAPWarning();
    }

    public void RemoveIAPWarning()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::RemoveIAPWarning");

        PopUpGroupView.RemoveIAPWarning();
    }

    private void OnClickConfirmEditMemberInfo(EditProfileVO editProfileVO, bool isDataPass)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::OnClickConfirmEditMemberInfo");

        // isDataPass comes from the view. When it is true the edited profile is sent on; otherwise
        // a message box is raised and the profile is not forwarded.
        if (isDataPass)
        {
            SendNotification(NotiConst.E_OnConfirmEditMemberInfoInLogin, editProfileVO);
        }
        else
        {
            // The message box is requested by notification rather than through AddMessageBox. Its
            // single button sets only a name, leaving its action unset.
            SendNotification(NotiConst.E_PopUpMessageBox,
              new PopUpVO
              {
                  message = "請輸入所有資料",
                  buttonCallbacks = new ActionStringPair[]
                  {
                      new ActionStringPair
                      {
                          name = "確定",
                      },
                  }
              });
        }
    }

    private void OnClickSkipEditMemberInfo()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "PopUpMediator::OnClickSkipEditMemberInfo");

        // Skipping sends no profile data, only the close notification.
        SendNotification(NotiConst.E_OnCloseEditMemberInfoInLogin);
    }
}
