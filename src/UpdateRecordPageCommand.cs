/*
 * Refreshes the record page calendar on E_UpdateCalendar and ignores every other notification
 * name.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
public class UpdateRecordPageCommand : SimpleCommand
{
    public UpdateRecordPageCommand()
    {

    }

    public override void Execute(INotification noti)
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        switch (noti.Name)
        {
            case "E_UpdateCalendar":
                //呼叫data的存取功能
                TrainingSuggestionFinishesInLifeTimeVO calendarVO = dataProxy.GetTrainingSuggestion((DateTime)noti.Body, dataProxy.GetTodayDateTime());
                RecordPageMediator mediator = (RecordPageMediator)Facade.RetrieveMediator("RecordPageMediator");
                //帶入calendarVO
                mediator.SetCalender(calendarVO, dataProxy.GetTodayDateTime());
                break;
            default:
				break;
        }
    }
}
