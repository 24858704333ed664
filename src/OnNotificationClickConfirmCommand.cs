/*
 * Saves the training-reminder settings that the user confirmed. The notification view is closed
 * first. When online, the setting from the notification body, stamped with the member's id, is
 * sent to Server.EditNotiSetting. A reply whose done field equals the member's id is treated as
 * success, and the returned setting is then pushed to DataProxy, AcountMediator and
 * NotificationService and saved locally. Error strings and empty or unreadable replies map to
 * error popups. The loading page closes after every reply.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;
using static PublicEnum;
using PelraVio;
using UnityEngine;
using PureMVC.Core;
public class OnNotificationClickConfirmCommand : SimpleCommand
{
	public override void Execute(INotification noti)
	{
		// close UI
		AcountMediator acountMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
		// The view closes before the network check, so it is also closed when offline.
		acountMediator.CloseNotification();

		if (Server.instance.isNetworking)
        {
            SendNotification("E_ShowLoadingPage");
            DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
            // upload to server
			NotificationSetting notificationSetting = (NotificationSetting)noti.Body;
			// The member id is written into the setting before it is sent.
			notificationSetting.m_id = dataProxy.GetMember().m_id;
             
            Server.instance.EditNotiSetting(dataProxy.GetMember().m_id,(NotificationSetting)noti.Body, (json) =>
            {
                if (!string.IsNullOrEmpty(json))
                {
                    ServerNotificationSetting serverNotificationSetting = JsonHandler.Deserialize<ServerNotificationSetting>(json);
                    if (serverNotificationSetting != null)
                    {
                        if (serverNotificationSetting.done != null)
                        {
                            // A done value that is not null but differs from the member's id shows
                            // no popup at all; only the loading page closes.
                            if (serverNotificationSetting.done == dataProxy.GetMember().m_id)
                            {
                                // The server's returned setting is used everywhere, not the one
                                // the user submitted, so the proxy, the view and scheduled
                                // reminders all match the server.
                                dataProxy.UpdateNotificationSetting(serverNotificationSetting.setting);
                                acountMediator.SetNotificationSetting(serverNotificationSetting.setting);
                                NotificationService.instance.SetNotificationSetting(serverNotificationSetting.setting);
                                SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO()
                                    {
                                        title = "更改成功"
                                        ,message = "已成功變更訓練提醒設定。"
                                        ,buttonCallbacks = new ActionStringPair[]
                                        {
                                            new ActionStringPair()
                                            {
                                                name = "確定"
                                            }
                                        }
                                    });
                                dataProxy.SaveLocalData();
                            }
                        }
                        else if (serverNotificationSetting.error != null)
                        {
                            // member_not_found and invalid_setting both map to app_error; any
                            // other error string gives normal_error.
                            if (serverNotificationSetting.error == "member_not_found")
                            {
                                SendNotification("E_ErrorPopUp", ErrorType.app_error);
                            }
                            else if (serverNotificationSetting.error == "invalid_setting")
                            {
                                SendNotification("E_ErrorPopUp", ErrorType.app_error);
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
                    else
                    {
                        SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                    }
                }
                else
                {
                    SendNotification("E_ErrorPopUp", ErrorType.null_error);
                }
                // Runs after every reply path, including empty or unreadable replies, so the
                // loading page never stays open.
                SendNotification("E_CloseLoadingPage");
            });
        }
        else
        {
            // When offline, nothing is sent, and the view has already been closed above.
            SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
        }
	}
}
