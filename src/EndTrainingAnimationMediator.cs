/*
 * Plays an end-of-training animation and relays its milestones as notifications. Init passes the
 * isOTMode flag, an experience percentage and four callbacks to the view. The view then reports a
 * screen click, which is only logged, a particle cue, an experience cue and the animation's end.
 * On the end cue the mediator removes itself and then announces OnEndTrainingAnimationEnd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class EndTrainingAnimationMediator : Mediator, IMediator
{
    new public const string NAME = "EndTrainingAnimationMediator";
    public const string PREFAB_NAME = "EndTrainingAnimation";

    public EndTrainingAnimationMediator () : base (NAME)
    {

    }

    private EndTrainingAnimationView EndTrainingAnimationView => (EndTrainingAnimationView)ViewComponent;

    public override void OnRegist ()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
        base.CreateView(root, PREFAB_NAME);
    }

    public override IList<string> ListNotificationInterests ()
    {
        IList<string> list = new List<string> ();

        return list;
    }

    public override void HandleNotification (INotification notification)
    {
        switch (notification.Name)
        {
            default:
                break;
        }
    }

    public override void OnRemove()
    {
        base.OnRemove();
    }

    /// <summary>
    /// expPercentage goes to the view untouched, with no range check here.
    /// </summary>
    public void Init (bool isOTMode, int expPercentage)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EndTrainingAnimationMediator::Init",null);
        }

        EndTrainingAnimationView.Init(isOTMode, expPercentage ,OnClickScreen, OnAnimationEnd, OnCallParticles, OnCallAddExp);
    }

    public void OnClickScreen ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EndTrainingAnimationMediator::OnClickScreen",null);
        }
    }

    public void OnAnimationEnd ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EndTrainingAnimationMediator::OnAnimationEnd",null);
        }

        // Removal comes before the notification, so listeners of OnEndTrainingAnimationEnd already
        // find this mediator unregistered.
        Facade.RemoveMediator(NAME);
        SendNotification("OnEndTrainingAnimationEnd");
    }

    private void RegisterCallback ()
    {
        
    }

    private void OnCallParticles ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EndTrainingAnimationMediator::OnCallParticles",null);
        }

        // Sends true as the body of V_UserInfoSetOverrideSorting at the particle cue, so the
        // listener must read the body as a bool.
        SendNotification("V_UserInfoSetOverrideSorting", true);
    }

    private void OnCallAddExp ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EndTrainingAnimationMediator::OnCallAddExp",null);
        }

        // At the experience cue, this sends E_PlayAnimationUserInfo with no body.
        SendNotification("E_PlayAnimationUserInfo");
    }
}
