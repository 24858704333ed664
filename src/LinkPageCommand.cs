/*
 * Shows the account link page and the email and phone verify pages, and clears game data when
 * going back to login. Both page mediators are created and initialised on first use and reused
 * afterwards. Each show then loads current data from the proxy.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class LinkPageCommand : SimpleCommand {
	public LinkPageCommand(){

	}

	public override void Execute(INotification noti){
		if (noti.Name == NotiConst.E_ShowLinkPage) {
			LinkPageMediator linkPageMediator;
			if (!Facade.HasMediator (LinkPageMediator.NAME)) {
				linkPageMediator = new LinkPageMediator ();
				Facade.RegisterMediator(linkPageMediator);
				linkPageMediator.CreateView (UIRoot.ScreenDeafult);
				linkPageMediator.Init ();
			} else {
				linkPageMediator = Facade.RetrieveMediator (LinkPageMediator.NAME) as LinkPageMediator;
			}
			DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
			List<VerifyingLogin> verifyingLogins = dataProxy.GetVerifyingLogins ();
			// A null list of verifying logins is passed on as null rather than as an empty array.
			if (verifyingLogins != null) {
				linkPageMediator.SetData (dataProxy.GetMember (), verifyingLogins.ToArray ());
			} else {
				linkPageMediator.SetData (dataProxy.GetMember (), null);
			}
			linkPageMediator.Show ();

		} else if (noti.Name == NotiConst.E_ShowLinkEmailPage) {
			DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
			LinkVerifyMediator linkVerifyMediator = GetLinkVerifyMediator ();
			linkVerifyMediator.Show ();
			// Email and phone share one verify mediator, and the type passed tells it which
			// verifying login it received. Show runs before SetVerifyLogin.
			linkVerifyMediator.SetVerifyLogin (dataProxy.GetVerifyingLogin("email"), PublicEnum.VerifyLoginType.email);
		} else if (noti.Name == NotiConst.E_ShowLinkPhonePage) {
			DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
			LinkVerifyMediator linkVerifyMediator = GetLinkVerifyMediator ();
			linkVerifyMediator.Show ();
			linkVerifyMediator.SetVerifyLogin (dataProxy.GetVerifyingLogin("phone"), PublicEnum.VerifyLoginType.phone);
		} else if (noti.Name == NotiConst.E_OnLinkPageBackToLoginPage) {
			DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
			// Clearing gameData drops the data the proxy holds when leaving for the login page.
			dataProxy.gameData = null;
		}
	}

	/// <summary>
	/// Returns the single verify mediator, creating and initialising it when none is registered.
	/// </summary>
	private LinkVerifyMediator GetLinkVerifyMediator(){
		LinkVerifyMediator linkVerifyMediator;
		if (!Facade.HasMediator (LinkVerifyMediator.NAME)) {
			linkVerifyMediator = new LinkVerifyMediator ();
			Facade.RegisterMediator(linkVerifyMediator);
			linkVerifyMediator.CreateView (UIRoot.ScreenDeafult);
			linkVerifyMediator.Init ();
		} else {
			linkVerifyMediator = Facade.RetrieveMediator (LinkVerifyMediator.NAME) as LinkVerifyMediator;
		}
		return linkVerifyMediator;
	}
}
