/*
 * Drives the reference-number page. It shows the page with the member's user name, hands the
 * new-user choice to the proxy, and logs out when going back. An entered number goes to the
 * proxy's OT login behind a loading page. The error callback closes the loading page, and the
 * success callback passes control to the proxy.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class EnterRefNoPageCommand : SimpleCommand {
	public EnterRefNoPageCommand() {
		
	}

	public override void Execute(INotification noti){
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		if (noti.Name == NotiConst.E_OnClickOldUserRefNo) {
			// Without a network the login is not attempted and network_requries is raised instead.
			if (Server.instance.isNetworking) {
				string refNo = noti.Body as string;
				SendNotification (NotiConst.E_ShowLoadingPage);
				dataProxy.OTLogin (OnLoginSuccess, LoginErrorCallBack, refNo);
			} else {
				SendNotification (NotiConst.E_ErrorPopUp, ErrorType.network_requries);
			}
		} else if (noti.Name == NotiConst.E_OnClickNewUserRefNo) {
			dataProxy.OnEnterRefNoClickNewUser ();
		} else if (noti.Name == NotiConst.E_ShowEnterRefNoPage) {
			EnterRefNoPageMediator enterRefNoPageMediator = Facade.RetrieveMediator (EnterRefNoPageMediator.NAME) as EnterRefNoPageMediator;
			// The page mediator is built and initialised only when none is registered. Every show
			// then sets the user name again.
			if (enterRefNoPageMediator == null) {
				enterRefNoPageMediator = new EnterRefNoPageMediator ();
				enterRefNoPageMediator.CreateView (UIRoot.ScreenDeafult);
				enterRefNoPageMediator.Init ();
				Facade.RegisterMediator (enterRefNoPageMediator);
			}
			enterRefNoPageMediator.Show ();
			enterRefNoPageMediator.SetOTUserName (dataProxy.GetMember ().username);
		} else if (noti.Name == NotiConst.E_BackEnterRefNoPage) {
			// Logout runs before the old login page is shown.
			dataProxy.OnLogout ();
			SendNotification (NotiConst.E_ShowOldLoginPage);
		}
	}

	private void OnLoginSuccess(){
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		dataProxy.OnLoginPageLoginSuccess ();
	}

	/// <summary>
	/// Maps the server error text to a popup: "member_not_found" gives otmember_not_found, and
	/// "app_version_obsoleted" asks for an update. Any other text, or an empty reply, gives
	/// null_error. The loading page is closed in every case.
	/// </summary>
	private void LoginErrorCallBack(string s){
		if (!string.IsNullOrEmpty (s)) {
			if (s == "member_not_found") {
				SendNotification (NotiConst.E_ErrorPopUp, ErrorType.otmember_not_found);
			} else if (s == "app_version_obsoleted") {
				SendNotification (NotiConst.E_PopUpGoToUpdateApp);
			} else {
				SendNotification (NotiConst.E_ErrorPopUp, ErrorType.null_error);
			}
		} else {
			SendNotification (NotiConst.E_ErrorPopUp, ErrorType.null_error);
		}
		SendNotification (NotiConst.E_CloseLoadingPage);
	}
}
