/*
 * Links the logged-in member's account to Facebook from either the account page or the link page.
 * The two entries share one flow and differ only in the success callback. The network is checked
 * before the Facebook login and again inside its callback. The token and Facebook id then go to
 * the server, whose reply either updates and saves the member or raises an error popup. The
 * loading page shown first is closed on every path after the Facebook login returns.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class FBConnectCommand : SimpleCommand {
	public FBConnectCommand() {
		
	}

	public override void Execute(INotification noti){
		if (noti.Name == NotiConst.E_ConnectFacebookInAcountPage) {
			this.FBConnect (this.OnConnectFBSuccessInAcountPage);
		} else if (noti.Name == NotiConst.E_ConnectFBInLinkPage) {
			this.FBConnect (this.OnConnectFBSuccessInLinkPage);
		}
	}

	/// <summary>
	/// onSuccess runs only after the member is updated and saved and the success popup has been
	/// sent.
	/// </summary>
	private void FBConnect(System.Action onSuccess){
		if (Server.instance.isNetworking) {
			SendNotification (NotiConst.E_ShowLoadingPage);
			FBController.instance.Login (delegate (FBController.FBUserInfo fbUserInfo) {
				// The network is checked again because it may drop while the Facebook login is in
				// progress.
				if (Server.instance.isNetworking) {
					// All three parts are needed: both the token string and the Facebook id are
					// sent to the server.
					if (fbUserInfo != null && fbUserInfo.accessToken != null && fbUserInfo.fbLoginUserData != null) {
						DataProxy dataProxy = (Facade.RetrieveProxy (DataProxy.NAME) as DataProxy);
						Member member = dataProxy.GetMember();
						Server.instance.MemberConnectFb (member.m_id, fbUserInfo.fbLoginUserData.fbid, fbUserInfo.accessToken.TokenString, delegate (string s) {
							// Closing the loading page first means it goes away on every server
							// reply, good or bad.
							SendNotification (NotiConst.E_CloseLoadingPage);
							if (!string.IsNullOrEmpty (s)) {
								ServerConnectFacebookData data = PelraVio.JsonHandler.Deserialize<ServerConnectFacebookData> (s);
								if (data != null) {
									if (!string.IsNullOrEmpty (data.done)) {
										// A done reply without a member object sends no popup and
										// skips onSuccess.
										if (data.member != null) {
											dataProxy.UpdateMember (data.member);
											dataProxy.SaveLocalData ();
											SendNotification (NotiConst.E_PopUpMessageBoxToNextAction, new PopUpVO () {
												title = "連結成功",
												message = "你的Facebook已成功連結智活無限。",
												buttonCallbacks = new ActionStringPair[]{
													new ActionStringPair () { name = "確認" }
												}
											});
											if (onSuccess != null) {
												onSuccess ();
											}
										}
									} else if (!string.IsNullOrEmpty (data.error)) {
										// The two known error codes get their own popups. Any
										// other non-empty error, or a reply with neither done nor
										// error, shows normal_error.
										if (data.error == "member_not_found") {
											SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
												title = "錯誤",
												message = "找不到用戶",
												buttonCallbacks = new ActionStringPair[]{
													new ActionStringPair () { name = "確認" }
												}
											});
										} else if (data.error == "in_use") {
											SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
												title = "錯誤",
												message = "Facebook帳戶已被使用",
												buttonCallbacks = new ActionStringPair[]{
													new ActionStringPair () { name = "確認" }
												}
											});
										} else {
											SendNotification (NotiConst.E_ErrorPopUp, ErrorType.normal_error);
										}
									} else {
										SendNotification (NotiConst.E_ErrorPopUp, ErrorType.normal_error);
									}
								} else {
									SendNotification (NotiConst.E_ErrorPopUp, ErrorType.normal_error);
								}
							} else {
								SendNotification (NotiConst.E_ErrorPopUp, ErrorType.null_error);
							}
						});
					} else {
						SendNotification (NotiConst.E_ErrorPopUp, ErrorType.facebook_account_error);
						SendNotification (NotiConst.E_CloseLoadingPage);
					}
				} else {
					SendNotification (NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
					SendNotification (NotiConst.E_CloseLoadingPage);
				}
			});
		} else {
			SendNotification (NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
		}
	}

	private void OnConnectFBSuccessInAcountPage(){
		SendNotification ("UpdateAcountPageData");
	}

	/// <summary>
	/// After linking from the link page, login completes through the proxy and the link page
	/// mediator is removed.
	/// </summary>
	private void OnConnectFBSuccessInLinkPage(){
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		dataProxy.OnLoginPageLoginSuccess();
		Facade.RemoveMediator (LinkPageMediator.NAME);
	}
}
