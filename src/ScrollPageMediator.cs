/*
 * Owns the scrolling container page and passes a ScrollStepManager on to the view's scroll
 * conflict manager. It sends and receives no notifications, and it adds no logging.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ScrollPageMediator : Mediator, IMediator
{
    public new const string NAME = "ScrollPageMediator";
    public const string PREFAB_NAME = "ScrollPage";

    public ScrollPageMediator() :base(NAME)
    {
    }
    /// <summary>
    /// A custom name lets more than one instance be registered, since PureMVC keys mediators by
    /// name; the prefab stays PREFAB_NAME either way.
    /// </summary>
    public ScrollPageMediator(string name) : base(name)
    {
    }
    ScrollPageView ScrollPageView => (ScrollPageView)ViewComponent;

    public override void OnRegist()
    {
        base.OnRegist();
    }
    public override void CreateView(Transform root, string prefabName= null)
    {
        base.CreateView(root, PREFAB_NAME);
    }

    public void InitScrollConflictManager(ScrollStepManager scrollStepManager)
    {
        // Reaches straight into the view's scrollConflictManager field, so the view must already
        // be set and that field non-null before this call.
        ScrollPageView.scrollConflictManager.Init(scrollStepManager);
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
}
