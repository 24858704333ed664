/*
 * Saves the questionnaire answers carried in the notification body, then branches on today's
 * question count. A count of 2 readies today's schedule. Otherwise OT members go back from the
 * training result, other users see the training report at a count of 3, and any other count sends
 * nothing.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class OnClickConfirmQuestionCommand : SimpleCommand 
{
	/**
	 * @see puremvc.as.interfaces.ICommand#execute()
	 */
	public override void Execute( INotification noti )
	{
        DataProxy proxy = (DataProxy)Facade.RetrieveProxy("DataProxy");

        proxy.SetQuestionnaireAnswer((Question[]) noti.Body);

        if (proxy.GetTodayQuestionCount() == 2)
        {
            SendNotification("E_ReadyTodaySchedule");
        }
        else
        {
            if (proxy.IsOTMember)
            {
                SendNotification("E_OnClickTrainingResultBack");
            }
            else
            {
                if (proxy.GetTodayQuestionCount() == 3)
                {
                    SendNotification("E_ShowTrainingReport");
                }
            }
        }
	}
}
