/*
 * Shows the training result screen from the TrainingResult prefab and handles its back action. It
 * subscribes to no notifications. Init hands the view a TrainingTargetBPIRecordVO together with
 * OnClickBack. A back click unregisters this mediator and then sends E_OnClickTrainingResultBack.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class TrainingReportMediator : Mediator, IMediator
{
    public new const string NAME = "TrainingReportMediator";
    public const string PREFAB_NAME = "TrainingResult";

    public TrainingReportMediator() : base(NAME)
    {
        // leave empty
    }

    /// <summary>
    /// Typed access to ViewComponent; the cast throws if the component is another view type.
    /// </summary>
    private TrainingReportView TrainingReportView { get { return (TrainingReportView)ViewComponent; } }

    #region struct function
    public override void OnRegist()
    {
        base.OnRegist();
        // leave empty
    }
    /// <summary>
    /// The prefabName argument is ignored in favour of TrainingResult.
    /// </summary>
    public override void CreateView(Transform root, string prefabName = null)
    {
        base.CreateView(root, PREFAB_NAME);
    }
    /// <summary>
    /// The list is empty, so PureMVC never routes any notification to HandleNotification.
    /// </summary>
    public override IList<string> ListNotificationInterests()
    {
        IList<string> notifications = new List<string>();
        return notifications;
    }
    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
        }
    }
    public override void OnRemove()
    {
        base.OnRemove();
    }
    private void RegisterCallback()
    {
        // leave empty
    }
    #endregion
    public void Init(TrainingTargetBPIRecordVO trainingTargetBPIRecordVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingReportMediator::Init");
        }
        // The record VO is passed through unchanged; the view fills the report from it.
        TrainingReportView.Init(trainingTargetBPIRecordVO, OnClickBack);
    }
    public void OnClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingReportMediator::OnClickBack");
        }
        // The mediator removes itself before notifying, so listeners of
        // E_OnClickTrainingResultBack already find nothing registered under this NAME.
        Facade.RemoveMediator(TrainingReportMediator.NAME);
        SendNotification(NotiConst.E_OnClickTrainingResultBack);
    }
}
