/*
 * Links the menu bar view to page navigation. Init gives the view the button types to show and a
 * click callback. A click becomes an E_JumpPage notification carrying the button index.
 * ChangeIndex, SetStartPageNumber and the show/hide methods push state the other way, from outside
 * code into the view. The mediator registers for no notifications, so those inbound calls must
 * come from code holding a reference to it.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class MenuBarMediator : Mediator, IMediator
{
    public new const string NAME = "MenuBarMediator";
    public const string PREFAB_NAME = "MenuBar";
    //------------------------------------------------------------------------------------
    public MenuBarMediator() : base(NAME) { }

    private MenuBarView MenuBarView { get { return (MenuBarView)ViewComponent; } }

    public override void OnRegist()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
        base.CreateView(root, PREFAB_NAME);
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> notificationList = new List<string>()
        {

        };

        return notificationList;
    }

    public override void HandleNotification(INotification notification)
    {
        string notificationName = notification.Name;
        switch (notificationName)
        {
            default:
                break;
        }
    }

    public override void OnRemove()
    {
        base.OnRemove();
    }

    private void RegisterCallback()
    {
    }

    public void Init(PublicEnum.MenuBarButtonType[] menuBarButtonTypes)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "MenuBarMediator::Init");

        // The array is passed through untouched; an empty or null array reaches the view as is.
        MenuBarView.Init(menuBarButtonTypes, OnMenuButtonClick);
    }

    public void SetStartPageNumber(int startPageNum)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "MenuBarMediator::SetStartPageNumber");

        MenuBarView.SetStartPageNumber(startPageNum);
    }

    public void PlayInAnimation()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "MenuBarMediator::PlayInAnimation");

        MenuBarView.In();
    }

    public void ForceHide()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "MenuBarMediator::ForceHide");

        MenuBarView.ForceHide();
    }

    public void ForceShow()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "MenuBarMediator::ForceShow");

        MenuBarView.ForceShow();
    }

    private void OnMenuButtonClick(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "MenuBarMediator::OnMenuButtonClick");

        // The index is boxed as the notification body, so receivers must unbox it as an int.
        // PopUpMediator sends the same notification name with a literal index.
        SendNotification(NotiConst.E_JumpPage, index);
    }

    public void ChangeIndex(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "MenuBarMediator::ChangeIndex");

        // This updates the view only; no notification is sent from here.
        MenuBarView.ChangeIndex(index);
    }

}
