/*
 * Handles the forgotten-password page: it shows the page once and sends the entered account to the
 * server's reset request. The network is checked first. The reply either moves on to reset
 * verification, shows the reset-limit page, or raises an error popup. The loading page closes
 * after every reply.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ForgetPasswordCommand : SimpleCommand {
	public ForgetPasswordCommand() {
		
	}

	public override void Execute(INotification noti){
		if (noti.Name == NotiConst.E_ForgetPassword) {
			if (Server.instance.isNetworking) {
				SendNotification (NotiConst.E_ShowLoadingPage);
				Server.instance.MemberResetPwRequest(noti.Body as string, (string s)=>{
					if(!string.IsNullOrEmpty(s)){
						// The mediator is looked up inside the callback, so it must still be
						// registered when the reply arrives.
						ForgetPasswordMediator forgetPasswordMediator = Facade.RetrieveMediator(ForgetPasswordMediator.NAME) as ForgetPasswordMediator;
						ServerVerifyingLogin data = PelraVio.JsonHandler.Deserialize<ServerVerifyingLogin>(s);
						if(data != null){
							if(!string.IsNullOrEmpty(data.done)){
								forgetPasswordMediator.Hide();
								// The page is hidden before verification starts, and the verifying
								// login from the reply is passed along.
								SendNotification(NotiConst.E_ShowRequestResetVerify, data.GetVerifyingLogin());

							} else if(!string.IsNullOrEmpty(data.error)){
								// An error code other than these three shows no popup; only the
								// loading page closes.
								if(data.error == "member_not_found"){
									SendNotification(NotiConst.E_ErrorPopUp, ErrorType.member_not_found);
								} else if(data.error == "exceed_reset_limit"){
									SendNotification(NotiConst.E_ShowResetOver);
									forgetPasswordMediator.Hide();
								} else if(data.error == "exceed_limits"){
									SendNotification(NotiConst.E_ShowResetOver);
									forgetPasswordMediator.Hide();
								}
							} else {
								SendNotification(NotiConst.E_ErrorPopUp, ErrorType.normal_error);
							}
						} else {
							SendNotification(NotiConst.E_ErrorPopUp, ErrorType.null_error);
						}
					} else {
						SendNotification(NotiConst.E_ErrorPopUp, ErrorType.null_error);
					}
					SendNotification (NotiConst.E_CloseLoadingPage);
				});
			} else {
				SendNotification (NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
			}
		}else if(noti.Name == NotiConst.E_ShowForgetPassword){
			// If the page mediator already exists nothing happens, so Show runs only on the first
			// request.
			if(!Facade.HasMediator(ForgetPasswordMediator.NAME)){
				ForgetPasswordMediator forgetPasswordMediator = new ForgetPasswordMediator();
				Facade.RegisterMediator(forgetPasswordMediator);
				forgetPasswordMediator.CreateView(UIRoot.ScreenDeafult);
				forgetPasswordMediator.Init();
				forgetPasswordMediator.Show();
			}
		}
	}
}
