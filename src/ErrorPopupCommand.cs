/*
 * Turns an ErrorType carried in the notification body into a message-box popup. Each known type
 * maps to its own fixed title and message, plus a single confirm button with no callback. A type
 * with no branch here shows nothing.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ErrorPopupCommand : SimpleCommand {
	public ErrorPopupCommand() {

	}

	public override void Execute(INotification noti){
		// The body must be a boxed ErrorType; the cast throws if it is null or of another type.
		ErrorType errorType = (ErrorType)noti.Body;

		// no_network_error and network_requries show nearly the same text. The first is raised by
		// the edit-member, Facebook and password flows, and the second by the reference-number
		// login.
		if (errorType == ErrorType.no_network_error) {
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				title = "無法連接網絡",
				message = "此功能需要網絡連線，請先開啟網絡功能。",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.function_disabled) {
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				title = "錯誤",
				message = "功能已停止使用。",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.member_not_found_or_wrong_password) {
			// This case and the reference-number case set no title, so the popup gets whatever
			// title a fresh PopUpVO holds.
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				message = "找不到此帳戶或密碼不正確，請重新輸入。",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.otmember_not_found) {
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				message = "參考編號錯誤",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.normal_error) {
			// Callers raise normal_error for a reply that fails to parse or lacks a done field.
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				title = "錯誤",
				message = "發生錯誤，請重新嘗試。",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.null_error) {
			// Callers raise null_error for an empty server reply or an unrecognised login error
			// text.
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				title = "錯誤",
				message = "伺服器沒有回應，請重新嘗試。",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.unknown_error) {
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				title = "錯誤",
				message = "無法連接伺服器，請重新嘗試。",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.app_error) {
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				title = "應用程式錯誤",
				message = "請完全關閉應用程式，重新起動再嘗試。",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.member_not_found) {
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				title = "錯誤",
				message = "找不到此帳戶，請重新輸入。",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.network_requries) {
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				title = "無法連接網絡",
				message = "此功能需要網絡連線，請先開啟網絡功能",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		} else if (errorType == ErrorType.facebook_account_error) {
			// Raised when the Facebook login returns no user info, token or user data.
			SendNotification (NotiConst.E_PopUpMessageBox, new PopUpVO () {
				title = "登入錯誤",
				message = "無法連結Facebook，請重試。",
				buttonCallbacks = new ActionStringPair[]{
					new ActionStringPair () { name = "確認" }
				}
			});
		}

	}

}
