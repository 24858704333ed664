/*
 * Drives the new-password screen of the reset flow. E_ShowResetPasswordPage registers and shows a
 * single ResetPasswordMediator initialized with the VerifyingLogin body.
 * E_OnClickConfirmResetPassword validates the two typed passwords and sends the new one to the
 * server with the member id, verification id and token. It then maps the reply's done or error
 * field to popups, and on success hands the new credentials to the login page through
 * E_LoginPageLoginFailToInitPage.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using PelraVio;

public class ResetPasswordCommand : SimpleCommand
{
	public ResetPasswordCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		if (noti.Name == "E_ShowResetPasswordPage")
		{
			if (Facade.HasMediator("ResetPasswordMediator"))
				return;
			VerifyingLogin model = noti.Body as VerifyingLogin;
			ResetPasswordMediator resetPasswordMediator = new ResetPasswordMediator();
			Facade.RegisterMediator(resetPasswordMediator);
			resetPasswordMediator.CreateView(UIRoot.ScreenDeafult);
			resetPasswordMediator.Init(model);
			resetPasswordMediator.Show();
		}
		else if(noti.Name == "E_OnClickConfirmResetPassword")
		{
			VerifyingLoginAndPassword verifyLoginAndPassword = noti.Body as VerifyingLoginAndPassword;
			// A missing passwordVO or a mismatch between password and confirmPassword stops here
			// with an error popup and no request; "abc1" against "abc2" fails, while two identical
			// strings pass.
			if (verifyLoginAndPassword.passwordVO!=null && verifyLoginAndPassword.passwordVO.password == verifyLoginAndPassword.passwordVO.confirmPassword)
			{
				if (Server.instance.isNetworking)
				{
					SendNotification("E_ShowLoadingPage");
					// The loading page is opened just before the request, and every branch of the
					// callback closes it.
					Server.instance.MemberResetPw(
						verifyLoginAndPassword.verifyingLogin.m_id,
						verifyLoginAndPassword.passwordVO.password,
						verifyLoginAndPassword.verifyingLogin.v_id,
						verifyLoginAndPassword.verifyingLogin.token, (string s) =>
						{
							if (!string.IsNullOrEmpty(s))
							{
								ServerVerifyingLogin serverVerifyLogin = JsonHandler.Deserialize<ServerVerifyingLogin>(s);
								// Any non-empty done counts as success. The login notification
								// pairs the reply's to field with the password the user typed, not
								// with a value from the server.
								if (!string.IsNullOrEmpty(serverVerifyLogin.done))
								{
									SendNotification("E_PopUpMessageBox", new PopUpVO()
									{
										title = "更改成功",
										message = "重置密碼成功。",
										buttonCallbacks = new ActionStringPair[]{
											new ActionStringPair{
												name = "確認"
											}
										}
									});

									// Closed before the login below shows its own loading page.
									SendNotification("E_CloseLoadingPage");
									// send notification
									SendNotification("E_LoginPageLoginFailToInitPage", new LoginDataVO
									{
										name = serverVerifyLogin.to,
										password = verifyLoginAndPassword.passwordVO.password
									});

									ResetPasswordMediator mediator = Facade.RetrieveMediator("ResetPasswordMediator") as ResetPasswordMediator;
									// The reset page is hidden once the reply has arrived.
									mediator.Hide();
								}else if(!string.IsNullOrEmpty(serverVerifyLogin.error))
								{
									// verif_expired and not_verified get their own messages; any
									// other error text shows the generic reset-failed popup.
									if (serverVerifyLogin.error == "verif_expired")
									{
										SendNotification("E_PopUpMessageBox", new PopUpVO()
										{
											title = "錯誤",
											message = "驗證碼過期，請重新要求驗証碼。",
											buttonCallbacks = new ActionStringPair[]{
												new ActionStringPair{
													name = "確認"
												}
											}
										});
									}else if(serverVerifyLogin.error == "not_verified")
									{
										SendNotification("E_PopUpMessageBox", new PopUpVO()
										{
											title = "錯誤",
											message = "驗證失敗。",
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
											message = "重置密碼失敗。",
											buttonCallbacks = new ActionStringPair[]{
												new ActionStringPair{
													name = "確認"
												}
											}
										});
									}
									SendNotification("E_CloseLoadingPage");
								}else
								{
									// Reached when the reply has neither done nor error set.
									SendNotification("E_ErrorPopUp", ErrorType.unknown_error);
									SendNotification("E_CloseLoadingPage");
								}

							}else
							{
								SendNotification("E_ErrorPopUp", ErrorType.null_error);
								SendNotification("E_CloseLoadingPage");
							}
						});
				}else{
					SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
					// No request is pending here, so the loading page can be closed at once.
					SendNotification("E_CloseLoadingPage");
				}
			}
			else{
				SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO()
				{
					title="錯誤",
					message = "請確認你兩次輸入的密碼一致。",
					buttonCallbacks = new ActionStringPair[]{
						new ActionStringPair{
							name = "確認"
						}
					}
				});	
			}
		}
	}
}
