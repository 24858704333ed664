/*
 * Turns pop-up notifications into calls on a single PopUpMediator. The mediator is created,
 * registered and initialised the first time any of these notifications arrives, and reused
 * afterwards. Execute branches on the notification name: most branches pass the PopUpVO body
 * straight to a matching Add method, while others build the PopUpVO here, pull product ids or
 * level defaults from DataProxy, or wire button callbacks that send further notifications. The
 * private helpers build message boxes and send them back as E_PopUpMessageBox, so they end up on
 * the same mediator path. Several button callbacks finish with DataProxy.NextLoginSuccessAction to
 * resume the login sequence.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class PopUpCommand : SimpleCommand
{
    public PopUpCommand()
        : base()
    {
    }

    public override void Execute(INotification noti)
    {
        // Fetched once per call; the maintenance button lambdas below capture this instance and
        // read needToVersionCheck when clicked, not when the box is built.
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        // The body is cast before the name is checked, so a body of another type throws here even
        // for branches that never use it; a null body simply stays null.
        PopUpVO popUpVO = (PopUpVO)noti.Body;
        PopUpMediator popUpMediator;
        // The mediator is created lazily. CreateView places its view under UIRoot.ScreenPopUp and
        // Init runs after registration, so later notifications find it through RetrieveMediator
        // instead of building a second view.
        if (!Facade.HasMediator("PopUpMediator"))
        {
            popUpMediator = new PopUpMediator();
            Facade.RegisterMediator(popUpMediator);
            popUpMediator.CreateView(UIRoot.ScreenPopUp, null);
            popUpMediator.Init();
        }
        else
        {
            popUpMediator = (PopUpMediator)Facade.RetrieveMediator("PopUpMediator");
        }

        // Names are compared as exact strings in order; a name matching no branch does nothing
        // beyond the lazy mediator creation above.
        if (noti.Name == "E_PopUpMessageBox")
        {
            popUpMediator.AddMessageBox(popUpVO);
        }
        else if(noti.Name == "E_PopUpMessageBoxWithPassword")
        {
            popUpMediator.AddMessageBoxWithPassword(popUpVO);
        }
        else if (noti.Name == "E_PopUpMessageBoxToNextAction")
        {
            popUpMediator.AddMessageBoxToNextAction(popUpVO);
        }
        else if (noti.Name == "E_PopUpEnterMessageBoxToNextAction")
        {
            popUpMediator.AddEnterMessageBoxToNextAction(popUpVO);
        }
        else if (noti.Name == "E_PopUpEditGameSettingToNextAction")
        {
            // The edit-settings box also needs a default level, which DataProxy derives; the
            // caller's PopUpVO carries only the buttons.
            PublicEnum.GameDefaltLevelType defalutLevelType = dataProxy.GetDefaultLevelFormEducatonLevel();
            popUpMediator.AddEditGameSettingNextAction(popUpVO, defalutLevelType);
        }

        else if (noti.Name == "E_PopUpPurchaseBox")
        {
            // The body is ignored here; the three subscription product ids come from the saved
            // game data.
            PurchaseItemIdGroup purchaseItemIdGroup = dataProxy.gameData.purchaseItemIdGroup;   
            popUpMediator.AddPurchaseBox(purchaseItemIdGroup.monthProductId, purchaseItemIdGroup.sixMonthProuductId, purchaseItemIdGroup.yearProductId);
        }
        else if (noti.Name == "E_PopUpPurchaseIntroBox")
        {
            popUpMediator.AddPurchaseIntroBox();
        }
        else if (noti.Name == "E_PopUpMaintenanceBox")
        {
            popUpMediator.AddMaintenanceBox();
        }
        else if (noti.Name == "E_PopUpMaintenanceLoadingBox")
        {
            // The loading and warning maintenance boxes hand off to each other. The single button
            // here raises E_PopUpMaintenanceWarningBox, and that box's second button raises this
            // one again. Each hop happens only while needToVersionCheck is true, so once it is
            // cleared these buttons do nothing.
            PopUpVO maintenanceLoadingBox = new PopUpVO
            {
                title = "系統通知",
                message = "伺服器維護中，請稍後賞試。",
                buttonCallbacks = new ActionStringPair[]
                {
                    new ActionStringPair
                    {
                        name = "離線模式",
                        clickCallback = delegate(BaseClickContent content)
                        {
                            if (dataProxy.needToVersionCheck)
                            {
                                this.SendNotification("E_PopUpMaintenanceWarningBox");
                            }
                        }
                    }
                }
            };
            popUpMediator.AddMaintenceLoadingPopUp(maintenanceLoadingBox);
        }
        else if (noti.Name == "E_PopUpMaintenanceWarningBox")
        {
            PopUpVO maintenanceWarningBox = new PopUpVO
            {
                title = "系統通知",
                message = "如果進入離線模式，你的數據將無法即時更新，\n直至伺服器維護完成。",
                buttonCallbacks = new ActionStringPair[]
                {
                    new ActionStringPair
                    {
                        name = "進入離線模式",
                        clickCallback = delegate(BaseClickContent content)
                        {
                            // Confirming switches DataProxy to offline mode, again only while a
                            // version check is still pending.
                            if (dataProxy.needToVersionCheck)
                            {
                                dataProxy.OfflineMode();
                            }
                        }
                    },
                    new ActionStringPair
                    {
                        name = "取消",
                        clickCallback = delegate(BaseClickContent content)
                        {
                            if (dataProxy.needToVersionCheck)
                            {
                                this.SendNotification("E_PopUpMaintenanceLoadingBox");
                            }

                        }
                    }
                }
            };
            popUpMediator.AddMaintenanceWarningPopUp(maintenanceWarningBox);
        }
        else if (noti.Name == "E_CloseAllMaintenancePopUp")
        {
            popUpMediator.CloseAllMaintenanceBox();
        }
        else if (noti.Name == "E_PopUpAgreementBox")
        {
            // Agreeing marks the member as agreed and resumes login, while declining forces a
            // logout. The update variant below uses the same pair of outcomes.
            popUpMediator.AddAgreementBox(() => { OnClickAgreed(); }, () => { SendNotification("E_ForceLogout"); });
        }
        else if (noti.Name == "E_PopUpAgreementUpdateBox")
        {
            popUpMediator.AddAgreementUpdateBox(() => { OnClickAgreed(); }, () => { SendNotification("E_ForceLogout"); });
        }
        else if (noti.Name == "E_PopUpAgreementBoxFromFacebookRegister")
        {
            // When reached from Facebook registration, agreeing continues that registration and
            // declining only closes the loading page.
            popUpMediator.AddAgreementBox(() => { SendNotification("E_FacebookRegister");}, ()=> { SendNotification("E_CloseLoadingPage"); });
        }
        else if (noti.Name == "E_PopUpAgreementTermsBox")
        {
            popUpMediator.AddAgreementTermsBox();
        }
        else if(noti.Name == "E_PopUpGoToUpdateApp")
        {
            UpdateAppPopUp();
        }
        else if (noti.Name == "E_PopUpPleaseLinkAcount")
        {
            PleaseLinkAcountPopUp();
        }
        else if (noti.Name == "E_PopUpPleaseCheckSubscription")
        {
            PleaseCheckSubscription();
        }
        else if (noti.Name == "E_PopUpActiveTopBlock")
        {
            popUpMediator.ActiveTopBlock();
        }
        else if (noti.Name == "E_PopUpDisactiveTopBlock")
        {
            popUpMediator.DisactiveTopBlock();
        }
        else if (noti.Name == "E_PopUpIAPWarning")
        {
            popUpMediator.AddIAPWarning();
        }
        else if (noti.Name == "E_RemoveIAPWarning")
        {
            popUpMediator.RemoveIAPWarning();
        }
        else if (noti.Name == "E_PopUpProVersionExpired")
        {
            ProVersionExpiredPopUp();
        }
        else if (noti.Name == "E_PopUpOTNewUser")
        {
            // The new-user notice shows the reference code from DataProxy so it can be noted for
            // later logins.
            PopUpOTNewUser(dataProxy.GetRefCode());
        }
    }

    private void UpdateAppPopUp()
    {
        // Offers one button only, which opens the store page and quits, so this box has no path
        // back into the app.
        PopUpVO messageBox = new PopUpVO
        {
            title = "系統通知",
            message = "你的應用程式版本需要更新。",
            buttonCallbacks = new ActionStringPair[]{
                new ActionStringPair{
                    name ="前往更新",
                    clickCallback = OnUpdateClick
                }
            }
        };
        SendNotification("E_PopUpMessageBox", messageBox);
    }


    private void PleaseLinkAcountPopUp()
    {
        PopUpVO messageBox = new PopUpVO
        {
            message = "為了保障您帳戶資料的安全，請務必於個人資料頁輸入聯絡資訊",
            buttonCallbacks = new ActionStringPair[]{
                new ActionStringPair{
                    name ="確定",
                    clickCallback = (BaseClickContent content) =>
                    {
                        // Records the current training time as when this reminder was last
                        // acknowledged, saves it, then resumes the login sequence.
                        DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
                        dataProxy.gameData.localData.lastHasNotReadPleaseLinkAccountDateTime = TimeTool.CurrentTimeInTraining;
                        dataProxy.SaveLocalData();
                        dataProxy.NextLoginSuccessAction();
                    }
                }
            }
        };
        SendNotification("E_PopUpMessageBox", messageBox);
    }

    private void ProVersionExpiredPopUp()
    {
        PopUpVO messageBox = new PopUpVO
        {
            message = "您的專業版已經到期。",
            buttonCallbacks = new ActionStringPair[]{
                new ActionStringPair{
                    name ="確定",
                    clickCallback = (BaseClickContent content) =>
                    {
                        DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
                        // The flag is saved locally before login continues.
                        dataProxy.gameData.localData.hasReadProExpriedPopUp = true;
                        dataProxy.SaveLocalData();
                        dataProxy.NextLoginSuccessAction();
                    }
                }
            }
        };
        SendNotification("E_PopUpMessageBox", messageBox);
    }

    private void PleaseCheckSubscription()
    {
        PopUpVO messageBox = new PopUpVO
        {
            message = "為了保障您消費者的權益，\n請使用正確的 Apple ID 登入，\n以及查看訂閱項目的費用是否由該帳號支付。",
            buttonCallbacks = new ActionStringPair[]{
                new ActionStringPair{
                    name ="確定",
                    clickCallback = (BaseClickContent content) =>
                    {
                        // Both buttons resume login; the second one opens the help page in the
                        // browser first.
                        NextLoginSuccessAction();

                    }
                },new ActionStringPair{
                    name ="瞭解更多",
                    clickCallback = (BaseClickContent content) =>
                    {
                        Application.OpenURL("http://www.syrevia.com/help.html");
                        NextLoginSuccessAction();
                    }
                }
            }
        };
        SendNotification("E_PopUpMessageBox", messageBox);
    }

    private void PopUpOTNewUser(string refCode)
    {
        // refCode is inserted inside a color tag so the code stands out; the single button carries
        // no callback.
        PopUpVO messageBox = new PopUpVO
        {
            title = "新增個案成功",
            message = string.Format("已新增個案紀錄，請記下編號：<color=#F79349>{0}</color> 以作登入使用。", refCode),
            buttonCallbacks = new ActionStringPair[]{
                new ActionStringPair{
                    name ="確定"
                }
            }
        };
        SendNotification("E_PopUpMessageBox", messageBox);
    }

    private void NextLoginSuccessAction()
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        dataProxy.NextLoginSuccessAction();
    }

    private void OnClickAgreed()
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        Member member = dataProxy.GetMember();
        member.agreed = true;
        member.agreed_previous = true;
        dataProxy.SaveLocalData();

        // The agreement is sent to the server with an empty callback, and login continues at once
        // without waiting for the reply.
        Server.instance.EditMemberInfo(member.m_id, member.agreed, (string s) => { });
        dataProxy.NextLoginSuccessAction();
    }

    private void OnUpdateClick(BaseClickContent baseClickContent)
    {
        Application.OpenURL("market://details?id=com.syrevia.brainastic");
        // Quits right after opening the store link, so an outdated build does not keep running.
        Application.Quit();
    }
}
