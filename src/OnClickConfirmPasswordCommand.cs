/*
 * Checks a new password and its confirmation taken from the notification body, then asks the
 * server to change the member's password when the client is online. The checks run in a fixed
 * order: both fields present, each 6 to 20 characters long, then both equal. Any failed check
 * shows a popup and returns. Online, the member's id, the stored password and a hash of the new
 * password go to Server.EditMemberPw. The reply callback maps the result to a popup, and on
 * success it stores and saves the password the server returns. After any reply it closes the
 * update-password view and the loading page.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;
using static PublicEnum;
using PelraVio;
using UnityEngine;

public class OnClickConfirmPasswordCommand : SimpleCommand
{
	public override void Execute(INotification noti)
	{
		PasswordVO newPasswordVO = (PasswordVO)noti.Body;

		// This test comes first so that IsPasswordVaild never receives null, because it reads
		// value.Length directly.
		if (string.IsNullOrEmpty(newPasswordVO.password) || string.IsNullOrEmpty(newPasswordVO.confirmPassword))
		{            
			SendNotification("E_PopUpMessageBox", new PopUpVO()
			{
				title = "更改失敗"
				,message = "請先輸入及確認新密碼"
				,buttonCallbacks = new ActionStringPair[]
				{
					new ActionStringPair()
					{
						name = "確定"
					}
				}
			});
			return;
		}
		else if (!IsPasswordVaild(newPasswordVO.password) || !IsPasswordVaild(newPasswordVO.confirmPassword))
		{
			SendNotification("E_PopUpMessageBox", new PopUpVO()
			{
				title = "更改失敗"
				,message = "新密碼格式不正確"
				,buttonCallbacks = new ActionStringPair[]
				{
					new ActionStringPair()
					{
						name = "離開"
						,clickCallback = (content)=>
						{
							// Only the 離開 button has a callback that closes the password view; 重試
							// has none, so the view stays as it is for another try.
							CloseUpdatePasswordView();
						}
					}
					,new ActionStringPair()
					{
						name = "重試"
					}
				}
			});
			return;
		}
		else if (newPasswordVO.password != newPasswordVO.confirmPassword)
		{
			SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO()
			{
				title = "更改失敗"
				,message = "密碼與確認密碼不相符"
				,buttonCallbacks = new ActionStringPair[]
				{
					new ActionStringPair()
					{
						name = "離開"
						,clickCallback = (content)=>
						{
							CloseUpdatePasswordView();
						}
					}
					,new ActionStringPair()
					{
						name = "重試"
					}
				}
			});
			return;
		}
		else
		{
			// When offline, the no-network error popup is shown and the password view stays open.
			if (Server.instance.isNetworking)
			{
                SendNotification("E_ShowLoadingPage");
				DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
				Member member = dataProxy.GetMember();
				string identity = member.m_id;
				// The old password is sent exactly as stored on the member, while the new one is
				// hashed. The stored value is whatever the server returned on the last successful
				// change.
				string oldPW = member.password;
				string newPW = Sec.GetHashString(newPasswordVO.password);
				Server.instance.EditMemberPw(identity, oldPW, newPW, (json)=>
				{
					if (!string.IsNullOrEmpty(json))
		            {
		                // If deserialization yields null, no popup is shown, but the view and
		                // loading page are still closed below.
		                ServerEditPassword serverEditPassword = JsonHandler.Deserialize<ServerEditPassword>(json);
		                if (serverEditPassword != null)
		                {
		                    // Success requires both done and password to be non-empty. The
		                    // server's password field, not the locally hashed newPW, becomes the
		                    // member's stored password.
		                    if (!string.IsNullOrEmpty(serverEditPassword.done) && !string.IsNullOrEmpty(serverEditPassword.password))
		                    {
								dataProxy.GetMember().password = serverEditPassword.password;
								SendNotification("E_PopUpMessageBox", new PopUpVO()
									{
										title = "更改成功"
										,message = "我們已成功更新你的密碼。"
										,buttonCallbacks = new ActionStringPair[]
										{
											new ActionStringPair()
											{
												name = "確定"
											}
										}
									});
								// The save runs after the member's password is updated, so the
								// persisted data holds the new value.
								dataProxy.SaveLocalData();
		                    }
		                    else if (serverEditPassword.error != null)
		                    {
		                        // Only "member_not_found" and "invalid_setting" get their own
		                        // messages; any other error string falls through to normal_error.
		                        if (serverEditPassword.error == "member_not_found")
		                        {
									SendNotification("E_PopUpMessageBox", new PopUpVO()
											{
												title = "更改失敗"
												,message = "請先登入有效的會員帳戶。"
												,buttonCallbacks = new ActionStringPair[]
												{
													new ActionStringPair()
													{
														name = "確定"
													}
												}
											});
		                        }
		                        else if (serverEditPassword.error == "invalid_setting")
		                        {
		                            SendNotification("E_PopUpMessageBox", new PopUpVO()
											{
												title = "更改失敗"
												,message = "新密碼格式不正確。"
												,buttonCallbacks = new ActionStringPair[]
												{
													new ActionStringPair()
													{
														name = "確定"
													}
												}
											});
		                        }
		                        else
		                        {
		                            SendNotification("E_ErrorPopUp", ErrorType.normal_error);
		                        }
		                    }
		                    else
		                    {
		                        SendNotification("E_ErrorPopUp", ErrorType.normal_error);
		                    }
		                }
                    }
                    else
                    {
                        SendNotification("E_ErrorPopUp", ErrorType.null_error);
                    }
                    // Runs for every reply, whether empty, failed or successful, so the loading
                    // page never stays open after the server answers.
                    CloseUpdatePasswordView();
                    SendNotification("E_CloseLoadingPage");
				});
			}
			else
            {
                // no network error
                SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
            }
		}			
	}

	/// <summary>
	/// Counts characters only, with inclusive bounds: lengths 6 through 20 are accepted. The
	/// content of the string is not checked.
	/// </summary>
	bool IsPasswordVaild(string value)
	{
		return value.Length >= 6 && value.Length <= 20;
	}

	/// <summary>
	/// Looks up AcountMediator by name on every call, so it works from inside the popup and server
	/// callbacks.
	/// </summary>
	void CloseUpdatePasswordView()
	{
		AcountMediator acountMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
		acountMediator.CloseUpdatePassword();
	}
}
