/*
 * Asks for confirmation before switching cases: the first popup button runs OnLogout and the
 * second has no callback, so it only closes the box. OnLogout removes every mediator except the
 * loading page's, kills all tweens, shows the loading page, then logs the OT user out and opens
 * the reference number entry page.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using DG.Tweening;


public class OnClickChangeRefNoCommand : SimpleCommand 
{
	/**
	 * @see puremvc.as.interfaces.ICommand#execute()
	 */
	public override void Execute( INotification noti )
	{
        SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO(){
            title = "切換個案",
            message = "是否確認切換個案並退出至輸入編號頁面？",
            buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "是", destroyCallback = OnLogout }, new ActionStringPair() { name = "否" } }
        }); 
	}

    private void PopUpEnterRefNo()
    {
        SendNotification("E_PopUpEnterRefNoCanBack", 
            new System.Action<BaseClickContent>[]{
                OnEnterRefNoClickOladUser,
                OnEnterRefNoClickOladUser,
                OnEnterRefNoClickBack
            });
    }
    private void OnEnterRefNoClickOladUser(BaseClickContent baseClickContent)
    {
        Facade.RemoveAllMediator(new List<string>() { "LoadingPageMediator" });
        DOTween.KillAll();

        SendNotification("E_ShowLoadingPage");
        OnOldLogin();
    }

    private void OnEnterRefNiClickNewUser(BaseClickContent baseClickContent)
    {
        Facade.RemoveAllMediator(new List<string>() { "LoadingPageMediator" });
        DOTween.KillAll();

        SendNotification("E_ShowLoadingPage");
    }

    private void OnEnterRefNoClickBack(BaseClickContent baseClickContent)
    {
        SendNotification("E_CloseLoadingPage");
    }

    private void OnOldLogin()
	{
        DataProxy proxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
        proxy.OnChangeRefNo();
	}

    private void OnNewLogin()
    {
        DataProxy proxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
        proxy.GenNewUser();
        proxy.OnChangeRefNo();
    }

    private void OnLogout()
    {
        // LoadingPageMediator is excluded from removal so the loading page can be shown right
        // after. DOTween.KillAll stops every running tween, including those on views of the
        // removed pages.
        Facade.RemoveAllMediator(new List<string>() { "LoadingPageMediator" });
        DOTween.KillAll();

        SendNotification("E_ShowLoadingPage");

        DataProxy proxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
        proxy.OnOTLogout();
        proxy.ShowEnterRefNoPage();
    }
}
