/*
 * Sets up the shared DataProxy on first use, then steps through app start. Entering the scene
 * starts the logo animation, the animation's end is passed to the proxy, and the follow-up
 * notification moves to the next page and shows the machine status.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class EnterSceneCommand : SimpleCommand {
	public EnterSceneCommand() {
		
	}

	public override void Execute(INotification noti){
		DataProxy dataProxy;

		// Every notification handled here passes this check, so whichever one arrives first
		// creates and registers the proxy.
		if (!Facade.HasProxy (DataProxy.NAME)) {
			dataProxy = new DataProxy ();
			Facade.RegisterProxy (dataProxy);
		} else {
			dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		}

		if (noti.Name == NotiConst.E_EnterScene) {
			dataProxy.OnEnterScene ();
			LogoMediator logoMediator = new LogoMediator ();
			Facade.RegisterMediator (logoMediator);
			logoMediator.CreateView (UIRoot.ScreenDeafult);
			logoMediator.StartAnimation ();
		} else if (noti.Name == NotiConst.E_OnLogoAnimationEnd) {
			dataProxy.OnLogoAnimationEnd ();
		} else if (noti.Name == NotiConst.E_LogoAnimationEndNextAction) {
			dataProxy.NextPageAction ();
			SendNotification (NotiConst.E_ShowMachineStatus);
		}
	}
}
