/*
 * Shows the init page. It creates, registers and initialises the mediator on first use and reuses
 * it afterwards; Show runs on every E_ShowInitPage.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class InitPageCommand : SimpleCommand {
	public InitPageCommand() {
		
	}

	public override void Execute(INotification noti){
		if (noti.Name == NotiConst.E_ShowInitPage) {
			InitPageMediator initPageMediator;
			if (Facade.HasMediator (InitPageMediator.NAME)) {
				initPageMediator = Facade.RetrieveMediator (InitPageMediator.NAME) as InitPageMediator;
			} else {
				initPageMediator = new InitPageMediator ();
				Facade.RegisterMediator (initPageMediator);
				initPageMediator.CreateView (UIRoot.ScreenDeafult);
				initPageMediator.Init ();
			}
			initPageMediator.Show ();
		}
	}
}
