/*
 * Handles game page clicks. Favourites go to the proxy, and scope tabs switch the page's scope. A
 * game button opens the game splash unless the premium check fails and the game is pro or beta; in
 * that case the purchase intro box is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class GamePageCommand : SimpleCommand {
	public GamePageCommand() {
		
	}

	public override void Execute(INotification noti){
		if (noti.Name == NotiConst.E_OnClickFavourite) {
			DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
			// The body must be the dictionary that SetFavourite takes; the cast throws otherwise.
			dataProxy.SetFavourite ((Dictionary<string, object>)noti.Body);
		} else if (noti.Name == NotiConst.E_OnClickChangeScopeTab) {
            GamePageMediator gamePageMediator = Facade.RetrieveMediator(GamePageMediator.NAME) as GamePageMediator;
            DataProxy dataProxy = Facade.RetrieveProxy(DataProxy.NAME) as DataProxy;
            gamePageMediator.ChangeScope((int)noti.Body, dataProxy.IsInPremiumExpiry);
		} else if (noti.Name == NotiConst.E_OnClickGameButton) {
			DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
			GameInfoGroupVO gameInfoGroupVO = noti.Body as GameInfoGroupVO;
			// When IsInPremiumExpiry is true every game opens; otherwise only games that are
			// neither pro nor beta do.
			if (dataProxy.IsInPremiumExpiry) {
				SendNotification (NotiConst.E_ShowGameSplash, new GameSplashVO () {
					isOTMode = dataProxy.IsOTMember,
					gameInfoGroupVO = gameInfoGroupVO
				});
			} else if (gameInfoGroupVO.localTrainingInfo.isPro || gameInfoGroupVO.localTrainingInfo.isBeta) {
				SendNotification (NotiConst.E_PopUpPurchaseIntroBox);
			} else {
				SendNotification (NotiConst.E_ShowGameSplash, new GameSplashVO () {
					isOTMode = dataProxy.IsOTMember,
					gameInfoGroupVO = gameInfoGroupVO
				});
			}
		}
	}
}
