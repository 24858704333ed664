/*
 * Wraps the scrolling page group. Init configures the view with a page count, an optional next
 * daily update time and four callbacks, then sizes the scroll content to fit all pages. The view's
 * scroll, page-activation, idle and daily-update events come back as notifications. JumpPage,
 * scroll enable/disable and GetCurrentPage forward calls straight to the view. Unlike the other
 * mediators here, its view property is public.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class PageGroupMediator : Mediator, IMediator
{
    public new const string NAME = "PageGroupMediator";
    public const string PREFAB_NAME = "HSS";
    //------------------------------------------------------------------------------------
    public PageGroupMediator() : base(NAME) { }

    public PageGroupView PageGroupView { get { return (PageGroupView)ViewComponent; } }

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

    public void Init(int pageNum, DateTime? nextDailyUpdateTime)
    {
        int temp = pageNum;

        // nextDailyUpdateTime may be null and is passed on without checking.
        PageGroupView.Init(temp, nextDailyUpdateTime, OnValueChange, OnPageActive, OnNoInputTrigger, OnDailyUpdate);

        // Content width is pageNum screen widths plus a gap of 0.23 screen width between each pair
        // of pages. For example, a 1080-wide screen with 3 pages gives 3240 + 1080*0.23*2 =
        // 3736.8. One page gives exactly one screen width. Height matches the screen, and this
        // sizing runs after the view's Init.
        PageGroupView.content.sizeDelta = new Vector2(UIRoot.ScreenDeafult.rect.width * temp + UIRoot.ScreenDeafult.rect.width * 0.23f * (temp - 1), UIRoot.ScreenDeafult.rect.height);
    }

    private void OnValueChange(float value)
    {
        // Forwards the raw scroll value as a boxed float body.
        SendNotification(NotiConst.E_PageGroupScrollValueChange, value);
    }

    private void OnPageActive(DragPageInfo dragPageInfo)
    {
        SendNotification(NotiConst.E_PageActive, dragPageInfo);
    }

    public void JumpPage(int index)
    {
        PageGroupView.JumpPage(index);
    }

    public void ForceJumpPage(int index)
    {
        PageGroupView.ForceJumpPage(index);
    }

    public void EnableScrollRect()
    {
        PageGroupView.EnableScrollRect();
    }

    public void DisableScrollRect()
    {
        PageGroupView.DisableScrollRect();
    }

    public void OnNoInputTrigger()
    {
        // The view's idle trigger is reported as E_RegularUpdate.
        SendNotification(NotiConst.E_RegularUpdate);
    }

    public void OnDailyUpdate()
    {
        SendNotification(NotiConst.E_DailyUpdate);
    }

    public void ResetIsDailyUpdating()
    {
        PageGroupView.ResetIsDailyUpdating();
    }

    public int GetCurrentPage()
    {
        return PageGroupView.GetCurrentPage();
    }
}
