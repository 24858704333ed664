/*
 * Runs the display-name editor. Init gives the view the current name and three callbacks: OnClose
 * unregisters the mediator, OnClickClose decides whether to ask before dismissing, and OnComfirm
 * sends the entered name out as E_EditName. Confirming a name does not close the page, and this
 * mediator dismisses the view only through PopOff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class EditNameMediator : Mediator, IMediator
{
    new public const string NAME = "EditNameMediator";
    public const string PREFAB_NAME = "EditDisplayNameView";

    public EditNameMediator () : base (NAME)
    {

    }

    private EditNameView EditNameView => (EditNameView)ViewComponent;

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

    private void RegisterCallback ()
    {
        
    }

    public void Init (string name)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EditNameMediator::Init",null);
        }

        EditNameView.Init(name, OnClose, OnClickClose, OnComfirm);
    }

    private void OnClose ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EditNameMediator::OnClose",null);
        }

        // Bound as the view's close callback, this removes the mediator by its NAME.
        Facade.RemoveMediator(NAME);
    }

    private void OnClickClose (bool needComfirm)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EditNameMediator::OnClickClose",null);
        }

        // When needComfirm is true, the mediator asks first through E_PopUpMessageBoxToNextAction:
        // yes pops the view off, and no leaves the edit open. When it is false, the view pops off
        // at once.
        if(needComfirm)
        {
            SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO() {
                message = "你是否確認放棄變更？", 
                buttonCallbacks = new ActionStringPair[]
                {
                    new ActionStringPair() {
                        name = "是",
                        clickCallback = ((BaseClickContent content) => {
                            EditNameView.PopOff();
                        })
                    },
                    new ActionStringPair() {
                        name = "否",
                        clickCallback = null,
                    },
                }
            });
        }
        else
        {
            EditNameView.PopOff();
        }
    }

    private void OnComfirm (string name)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EditNameMediator::OnComfirm",null);
        }

        // Only announces the name. No trimming or validation happens here, and the page stays open
        // until something pops it off.
        SendNotification("E_EditName", name);
    }
}
