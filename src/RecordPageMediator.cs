/*
 * Bridges the record page view and the rest of the app. Callers push calendar, today's training,
 * sleep, emotion and weekly graph data through the public setters, and each setter logs when
 * mediator logging is on, then forwards its data unchanged to the view. User actions flow back the
 * other way: Init hands the view two callbacks, which turn a calendar change into E_UpdateCalendar
 * and a tap on the locked page into E_PopUpPurchaseIntroBox. Init and the setters depend on
 * ViewComponent already being a RecordPageView.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class RecordPageMediator : Mediator, IMediator
{
    public new const string NAME = "RecordPageMediator";
    public const string PREFAB_NAME = "RecordPage";

    public RecordPageMediator() : base(NAME)
    {
    }

    RecordPageView RecordPageView => (RecordPageView)ViewComponent;

    public override void OnRegist()
    {
        base.OnRegist();
    }
    /// <summary>
    /// The prefabName argument is ignored; the view always comes from PREFAB_NAME.
    /// </summary>
    public override void CreateView(Transform root, string prefabName= null)
    {
        base.CreateView(root, PREFAB_NAME);
    }

    /// <summary>
    /// Returns an empty list, so PureMVC routes no notifications here and the empty switch in
    /// HandleNotification never has a case to match.
    /// </summary>
    public override IList<string> ListNotificationInterests()
    {
        IList<string> interests = new List<string>();

        return interests;
    }

    public override void HandleNotification(INotification notification)
    {
        string noteName = notification.Name;
        switch (noteName)
        {

        }
    }
    public override void OnRemove()
    {
        base.OnRemove();
    }
    private void RegisterCallback()
    {
    }


    public void SetCalender(TrainingSuggestionFinishesInLifeTimeVO trainingSuggestionFinishesInLifeTimeVO, DateTime today)
    {
        // The IsShowLog check keeps the Log call and its message out of the path when mediator
        // logging is off; every method below follows the same guard.
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::SetCalender");
        }
        RecordPageView.SetCalender(trainingSuggestionFinishesInLifeTimeVO, today);
    }

    public void Init(ScrollStepManager scrollStepManager)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::Init");
        }
        // Callbacks are positional: the date handler comes first, then the parameterless lock
        // handler, matching RecordPageView.Init.
        RecordPageView.Init(scrollStepManager, OnCalendarUpdate, OnClickLock);
    }
    public void OnCalendarUpdate(DateTime date)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::OnCalendarUpdate");
        }
        // The selected date travels as the notification body; this mediator does nothing else with
        // it.
        SendNotification("E_UpdateCalendar", date);
    }
    public void SetTodayTraining(DateTime date, int continueDay,int todayProgress)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::SetTodayTraining");
        }
        RecordPageView.SetTodayTraining(date, continueDay, todayProgress);
    }
    public void SetSleepTime(int count)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::SetSleepTime");
        }
        RecordPageView.SetSleepTime(count);
    }
    public void SetEmotion(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::SetEmotion");
        }
        RecordPageView.SetEmotion(index);
    }
    /// <summary>
    /// There are two overloads. This one takes a prepared weekly VO; the next takes raw per-day
    /// times plus today's date. Both log the same message, so the log does not tell them apart.
    /// </summary>
    public void SetGraph(WeekTraingingProgressTotalTimeVO weekTraingingProgressTotalTimeVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::SetGraph");
        }
        RecordPageView.SetGraph(weekTraingingProgressTotalTimeVO);
    }
    public void SetGraph(float[] thisWeekTrainingTime, DateTime today)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::SetGraph");
        }
        RecordPageView.SetGraph(thisWeekTrainingTime, today);
    }

    /// <summary>
    /// LockPage and ActivePage only switch the view's state, and while the page is locked, taps
    /// come back through OnClickLock.
    /// </summary>
    public void LockPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::LockPage");
        }
        RecordPageView.LockPage();
    }
    public void ActivePage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::ActivePage");
        }
        RecordPageView.ActivePage();
    }

    /// <summary>
    /// Private, so it is reachable only through the delegate handed to the view in Init.
    /// </summary>
    void OnClickLock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::OnClickLock");
        }
        SendNotification("E_PopUpPurchaseIntroBox");
    }
}
