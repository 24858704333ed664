/*
 * Handles three notifications for the password-reset verification screen: opening it, resending
 * the verification code and checking a code the user typed. Both server calls first require
 * Server.instance.isNetworking and open the loading page. In the callback they deserialize the
 * reply into ServerVerifyingLogin and branch on its done and error fields. Depending on those
 * fields they show popups, update or hide the registered RequestResetVerifyMediator, or move to
 * the login or reset-over screens. The callbacks rely on the mediator registered by
 * E_ShowRequestResetVerify still being present.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using PelraVio;

public class RequestResetVerifyCommand : SimpleCommand
{
	public RequestResetVerifyCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		if (noti.Name == "E_ShowRequestResetVerify")
		{
			// A second show request while the screen is registered is ignored, so only one
			// instance exists; the view is then created, initialized with the body's
			// VerifyingLogin and shown, in that order.
			if (Facade.HasMediator("RequestResetVerifyMediator"))
				return;
			VerifyingLogin model = noti.Body as VerifyingLogin;
			RequestResetVerifyMediator requestResetVerifyMediator = new RequestResetVerifyMediator();
			Facade.RegisterMediator(requestResetVerifyMediator);
			requestResetVerifyMediator.CreateView(UIRoot.ScreenDeafult);
			requestResetVerifyMediator.Init(model);
			requestResetVerifyMediator.Show();
		}
		else if (noti.Name == "E_ResendRequestResetVerify")
		{
			if (!Server.instance.isNetworking)
			{
				SendNotification("E_ErrorPopUp",ErrorType.no_network_error);
			}else {
				VerifyingLogin model = noti.Body as VerifyingLogin;
				SendNotification("E_ShowLoadingPage");
				// The resend is keyed by the v_id of the VerifyingLogin carried in the
				// notification body.
				Server.instance.ResendResetPwVcode(model.v_id, (string s) => {

					if (!string.IsNullOrEmpty(s))
					{
						ServerVerifyingLogin serverVerifyLogin = JsonHandler.Deserialize<ServerVerifyingLogin>(s);
						if (serverVerifyLogin != null)
						{
							// A non-empty done means the resend went through; the mediator
							// receives the refreshed VerifyingLogin from the reply before the
							// confirmation popup appears.
							if (!string.IsNullOrEmpty(serverVerifyLogin.done))
							{
								RequestResetVerifyMediator mediator = (RequestResetVerifyMediator)Facade.RetrieveMediator("RequestResetVerifyMediator");
								mediator.VerifyingLoginUpdate(serverVerifyLogin.GetVerifyingLogin());
								SendNotification("E_PopUpMessageBox", new PopUpVO()
								{
									title = "提交成功",
									message = "成功重發驗證碼",
									buttonCallbacks = new ActionStringPair[]{
										new ActionStringPair{
											name = "確認"
										}
									}
								});
							}
							else if (!string.IsNullOrEmpty(serverVerifyLogin.error))
							{
								if (serverVerifyLogin.error == "request_denied")
								{
									SendNotification("E_PopUpMessageBox", new PopUpVO()
									{
										title = "錯誤",
										message = "重發要求次數過多，請稍後再嘗試。",
										buttonCallbacks = new ActionStringPair[]{
										new ActionStringPair{
											name = "確認"
										}
									}
									});
								}
								else if (serverVerifyLogin.error == "exceed_resend_limit")
								{
									// exceed_resend_limit leaves this screen: the reset-over page
									// is opened and this mediator is hidden.
									SendNotification("E_ShowResetOver");
									RequestResetVerifyMediator mediator = (RequestResetVerifyMediator)Facade.RetrieveMediator("RequestResetVerifyMediator");
									mediator.Hide();
								}
								else if (serverVerifyLogin.error == "member_not_found")
								{
									// member_not_found uses the E_PopUpMessageBoxToNextAction
									// variant rather than the plain message box.
									SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO()
									{
										title = "錯誤",
										message = "找不到此帳戶，請重新輸入。",
										buttonCallbacks = new ActionStringPair[]{
										new ActionStringPair{
											name = "確認"
										}
									}
									});
								}
								else
								{
									SendNotification("E_ErrorPopUp", ErrorType.normal_error);
								}
							}
						}
						else
						{
							SendNotification("E_ErrorPopUp", ErrorType.unknown_error);
						}
					}
					else
					{
						SendNotification("E_ErrorPopUp", ErrorType.null_error);
					}
					// Runs after every branch above, so the loading page opened before the request
					// closes once any reply arrives.
					SendNotification("E_CloseLoadingPage");

				});
			}
		}
		else if(noti.Name == "E_VerifyRequestResetVerify")
		{
			if (!Server.instance.isNetworking)
			{
				SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
			}else{
				VerifyingLoginAndCode model = noti.Body as VerifyingLoginAndCode;
				SendNotification("E_ShowLoadingPage");
				// The typed code is checked against the v_id of the verifying login it was sent
				// for.
				Server.instance.VerifyMemberPwReset(model.verifyingLogin.v_id,model.verifyCode,(string s)=>{

					if (!string.IsNullOrEmpty(s))
					{
						ServerVerifyingLogin serverVerifyLogin = JsonHandler.Deserialize<ServerVerifyingLogin>(s);
						if (serverVerifyLogin != null)
						{
							if (serverVerifyLogin.done == "verified")
							{
								// Only a "verified" done value reaches this branch; other done values
								// are handled below.
								if (serverVerifyLogin.done == "verified")
								{
									// On success the popup shows verif_code, which the message
									// says becomes the login password. Its button closes the
									// loading page and opens the login page prefilled with the
									// reply's to and verif_code. The loading page therefore stays
									// open until that button is pressed, while this screen is
									// hidden right away.
									SendNotification("E_PopUpMessageBox", new PopUpVO()
									{
										title = "驗證成功",
										message = "恭喜你已驗證成功!\n你的驗證碼 <color=#115b74>" + serverVerifyLogin.verif_code + "</color> 將重設為你的登入密碼。\n如需更改密碼，可到我的帳戶頁更改。",
										buttonCallbacks = new ActionStringPair[]{
											new ActionStringPair{
												name = "回到登入頁",
												clickCallback = (content)=>{
													SendNotification("E_CloseLoadingPage");
													SendNotification("E_ShowLoginPage",new LoginDataVO{name=serverVerifyLogin.to,password = serverVerifyLogin.verif_code});
												}
											}
										}
									});
									RequestResetVerifyMediator mediator = (RequestResetVerifyMediator)Facade.RetrieveMediator("RequestResetVerifyMediator");
									mediator.Hide();
								}
							}
							else if (!string.IsNullOrEmpty(serverVerifyLogin.error))
							{
								if (serverVerifyLogin.error == "invalid_code")
								{
									SendNotification("E_PopUpMessageBox", new PopUpVO()
									{
										title = "錯誤",
										message = "驗證碼錯誤。",
										buttonCallbacks = new ActionStringPair[]{
										new ActionStringPair{
											name = "確認"
										}
									}
									});
								}
								else if (serverVerifyLogin.error == "exceed_limits")
								{
									SendNotification("E_PopUpMessageBox", new PopUpVO()
									{
										title = "認證失敗",
										message = "重新輸入次數超過上限",
										buttonCallbacks = new ActionStringPair[]{
										new ActionStringPair{
											name = "確定"
										}
									}
									});
								}
								else if (serverVerifyLogin.error == "exceed_retry_limit")
								{
									// The mediator's VerifyingLogin is replaced with the one from
									// the reply before any popup is shown.
									RequestResetVerifyMediator mediator = Facade.RetrieveMediator("RequestResetVerifyMediator") as RequestResetVerifyMediator;
									mediator.SetVerifyingLogin(serverVerifyLogin.GetVerifyingLogin());
									// done equal to "done" together with this error selects the
									// message saying a new code was sent. by picks the channel
									// named in that message: phone or email, or the combined label
									// for any other value.
									if (serverVerifyLogin.done == "done")
									{
										
										string by = "";
										if (serverVerifyLogin.by == "phone")
										{
											by = "手機";
										}
										else if (serverVerifyLogin.by == "email")
										{
											by = "電郵";
										}
										else{
											by = "電郵 / 手機";
										}
										SendNotification("E_PopUpMessageBox", new PopUpVO()
										{
											title = "錯誤",
											
											message = "超過重試驗證碼上限，你的驗證碼已失效，\n新的驗證碼已發送到你的" + by,
											buttonCallbacks = new ActionStringPair[]{
										new ActionStringPair{
											name = "確認"
										}
									}
										});
									}
									else
									{
										SendNotification("E_PopUpMessageBox", new PopUpVO()
										{
											title = "錯誤",
											message = "超過重試驗證碼上限，請稍後重發驗證碼。",
											buttonCallbacks = new ActionStringPair[]{
										new ActionStringPair{
											name = "確認"
										}
									}
										});
									}

								}
								else if (serverVerifyLogin.error == "member_not_found")
								{
									SendNotification("E_PopUpMessageBox", new PopUpVO()
									{
										title = "錯誤",
										message = "找不到此帳戶，請重新輸入。",
										buttonCallbacks = new ActionStringPair[]{
										new ActionStringPair{
											name = "確認"
										}
									}
									});
								}
								else
								{
									SendNotification("E_PopUpMessageBox", new PopUpVO()
									{
										title = "錯誤",
										message = "驗證碼失敗。",
										buttonCallbacks = new ActionStringPair[]{
										new ActionStringPair{
											name = "確認"
										}
									}
									});
								}
								// Closes the loading page for all error branches. A reply with
								// neither a "verified" done nor an error falls to the
								// unknown_error branch below, even if done holds some other value.
								SendNotification("E_CloseLoadingPage");
							}
							else
							{
								SendNotification("E_ErrorPopUp", ErrorType.unknown_error);
								SendNotification("E_CloseLoadingPage");
							}
						}
						else
						{
							SendNotification("E_ErrorPopUp", ErrorType.unknown_error);
							SendNotification("E_CloseLoadingPage");
						}
					}
					else
					{
						SendNotification("E_ErrorPopUp", ErrorType.null_error);
						SendNotification("E_CloseLoadingPage");
					}

				});
			}
		}
	}
}
