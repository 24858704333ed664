/*
 * Handles periodic refresh notifications. The regular update runs on the data proxy only when
 * online. The daily update restarts the app: online after DailyUpdate completes, offline
 * immediately. Both restart paths remove mediators through a list naming LoadingPageMediator, kill
 * tweens without completing them, reset the proxy, and pass E_LoginToMainPage with the loading
 * close.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class RegularUpdateCommand : SimpleCommand {

    public RegularUpdateCommand() { }

    public override void Execute(INotification noti) {
		if(noti.Name == NotiConst.E_RegularUpdate) {
			if (Server.instance.isNetworking) { 
				var dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;
				dataProxy.RegularUpdate();
			}
		}
		else if (noti.Name == NotiConst.E_DailyUpdate) {
			var dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;

			if (Server.instance.isNetworking) { 
				SendNotification(NotiConst.E_ShowLoadingPage);
				dataProxy.DailyUpdate(RestartApp);
			}
			else {	
				OfflineRestartApp();
			}
		}
	}

	void RestartApp() {
		var dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;
		Facade.RemoveAllMediator(new List<string> { "LoadingPageMediator" });
		DOTween.KillAll(false);
		dataProxy.OnRestartApp();
		SendNotification(NotiConst.E_CloseLoadingPage, new Notification(NotiConst.E_LoginToMainPage));
	}

	void OfflineRestartApp() {
		var dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;
		Facade.RemoveAllMediator(new List<string> { "LoadingPageMediator" });
		DOTween.KillAll(false);
		SendNotification(NotiConst.E_ShowLoadingPage);
		dataProxy.OnRestartApp();
		// Offline also clears the last server access time, and opens the loading page here because
		// no update request opened it.
		dataProxy.lastServerAccessTime = null;
		SendNotification(NotiConst.E_CloseLoadingPage, new Notification(NotiConst.E_LoginToMainPage));
	}
}
