using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

/// <summary>
/// Handles game-list taps: favourites, scope tabs and choosing a game.
/// </summary>
public class GamePageCommand : SimpleCommand {
	public GamePageCommand() {
		
	}

	public override void Execute(INotification noti){
		if (noti.Name == PublicNotice.E_OnClickFavourite) {
			DataProxy dataProxy = Facade.RetrieveProxy (PublicNotice.P_DataProxy) as DataProxy;
			dataProxy.SetFavourite ((Dictionary<string, object>)noti.Body);
		} else if (noti.Name == PublicNotice.E_OnClickChangeScopeTab) {
            GamePageMediator gamePageMediator = Facade.RetrieveMediator(PublicNotice.M_GamePageMediator) as GamePageMediator;
            DataProxy dataProxy = Facade.RetrieveProxy(PublicNotice.P_DataProxy) as DataProxy;
            gamePageMediator.ChangeScope((int)noti.Body, dataProxy.IsInPremiumExpiry);
		} else if (noti.Name == PublicNotice.E_OnClickGameButton) {
			DataProxy dataProxy = Facade.RetrieveProxy (PublicNotice.P_DataProxy) as DataProxy;
			GameInfoGroupVO gameInfoGroupVO = noti.Body as GameInfoGroupVO;
			// Members within premium expiry can open any game; others hitting a pro or beta game
			// get the purchase intro.
			if (dataProxy.IsInPremiumExpiry) {
				SendNotification (PublicNotice.E_ShowGameSplash, new GameSplashVO () {
					isOTMode = dataProxy.IsOTMember,
					gameInfoGroupVO = gameInfoGroupVO
				});
			} else if (gameInfoGroupVO.localTrainingInfo.isPro || gameInfoGroupVO.localTrainingInfo.isBeta) {
				SendNotification (PublicNotice.E_PopUpPurchaseIntroBox);
			} else {
				SendNotification (PublicNotice.E_ShowGameSplash, new GameSplashVO () {
					isOTMode = dataProxy.IsOTMember,
					gameInfoGroupVO = gameInfoGroupVO
				});
			}
		}
	}
}
