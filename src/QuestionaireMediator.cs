/*
 * Drives the training questionnaire screen. The mediator loads its own prefab whatever name is
 * passed and hands question data plus a confirm callback to the view. When the user confirms, it
 * broadcasts the answers and removes itself. It listens to no notifications, so all traffic goes
 * out through SendNotification.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class QuestionaireMediator : Mediator, IMediator
{
    public new const string NAME = "QuestionaireMediator";
    public const string PREFAB_NAME = "TrainingQuestionnaire";

    public QuestionaireMediator() : base(NAME)
    {
    }

    /// <summary>
    /// Casts ViewComponent on every access: if the component is null the view calls below throw,
    /// and if it is another type the cast throws InvalidCastException.
    /// </summary>
    QuestionaireView QuestionaireView => (QuestionaireView)ViewComponent;

    public override void OnRegist()
    {
        base.OnRegist();
    }
    public override void CreateView(Transform root, string prefabName= null)
    {
        base.CreateView(root, PREFAB_NAME);
    }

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

    public void Init(LocalQuestionInfo[] localQuestionInfos)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "QuestionaireMediator::Init");
        }
        QuestionaireView.Init(localQuestionInfos, OnClickConfirm);
    }

    void OnClickConfirm(Question[] ans)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "OnClickConfirm::Init");
        }
        // The answers go out before the close starts. The mediator is removed only when the view
        // invokes the Close callback, so it stays registered until then.
        SendNotification("E_OnClickConfirmQuestion", ans);
        QuestionaireView.Close(() =>
        {
            Facade.RemoveMediator(QuestionaireMediator.NAME);
        });
    }
}
