/*
 * Opens and closes the game splash page and applies level changes. Showing always rebuilds the
 * splash mediator and hides the menu bar. Closing restores the menu bar and page dragging. A level
 * change is saved through the proxy, and the resulting server game info is pushed to both the
 * splash and the game page.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class GameSplashCommand : SimpleCommand {
	public GameSplashCommand() {
		
	}

	public override void Execute(INotification noti){
		if (noti.Name == NotiConst.E_ShowGameSplash) {
			ShowGameSplashPage(noti.Body as GameSplashVO);
		}else if(noti.Name == NotiConst.E_CloseGameSplash){
			CloseGameSplashPage();
		}else if(noti.Name == NotiConst.E_OnChangeLevel){
			ChangeGameLevelVO changeGameLevelVO = noti.Body as ChangeGameLevelVO;
			DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
			// The level change is applied before the game info is read, so both mediators get the
			// values after the change.
			dataProxy.ChangeGameLevel (changeGameLevelVO);
			ServerGameInfo serverGameInfo = dataProxy.GetServerGameInfoByName(changeGameLevelVO.gameName);

			GameSplashMediator gameSplashMediator = Facade.RetrieveMediator (GameSplashMediator.NAME) as GameSplashMediator;
			gameSplashMediator.UpdateServerGameInfo (dataProxy.GetServerGameInfoByName (changeGameLevelVO.gameName));

			GamePageMediator gamePageMediator = Facade.RetrieveMediator (GamePageMediator.NAME) as GamePageMediator;
			gamePageMediator.UpdateServerGameInfo (serverGameInfo);
		}
	}

	private void ShowGameSplashPage(GameSplashVO gameSplashVO){
		// Any existing splash mediator is removed first, so each show starts from a new view built
		// with the VO passed in.
		if (Facade.HasMediator (GameSplashMediator.NAME)) {
			Facade.RemoveMediator (GameSplashMediator.NAME);
		}
		GameSplashMediator gameSplashMediator = new GameSplashMediator();
		Facade.RegisterMediator(gameSplashMediator);
		gameSplashMediator.CreateView (UIRoot.ScreenDeafult);
		gameSplashMediator.Init (gameSplashVO);
        SendNotification(NotiConst.E_ForceHideMenuBar);
	}

	private void CloseGameSplashPage(){
		if (Facade.HasMediator (GameSplashMediator.NAME)) {
			GameSplashMediator gameSplashMediator = Facade.RetrieveMediator (GameSplashMediator.NAME) as GameSplashMediator;
			gameSplashMediator.Close ();
		}
        // These run even when no splash is registered, so the menu bar and dragging come back in
        // any case.
        SendNotification(NotiConst.E_ForceShowMenuBar);
        SendNotification("E_EnableDragPage");
    }
}
