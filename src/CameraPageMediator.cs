/*
 * Drives a camera page for the user's photo. Init hands the view three callbacks: a delete request
 * that first asks for confirmation, a photo update that forwards image bytes, and a close-end
 * signal on which the mediator removes itself from the facade. ShowPopUp and PopOff open and
 * dismiss the view on request, and PopOff is also called from the delete confirmation. Nothing is
 * subscribed, so the page reaches the app only by sending notifications.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class CameraPageMediator : Mediator, IMediator
{
    new public const string NAME = "CameraPageMediator";
    public const string PREFAB_NAME = "CameraPage";

    public CameraPageMediator () : base (NAME)
    {

    }

    private CameraPageView CameraPageView => (CameraPageView)ViewComponent;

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

    public void Init ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"CameraPageMediator::Init",null);
        }

        CameraPageView.Init(OnPopUpClickDeletePhoto, OnClickUpdatePhoto, OnCloseEnd);
    }

    public void ShowPopUp ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"CameraPageMediator::ShowPopUp",null);
        }

        CameraPageView.ShowCameraPopUp();
    }

    public void PopOff ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"CameraPageMediator::PopOff",null);
        }

        CameraPageView.PopOff();
    }

    private void OnPopUpClickDeletePhoto ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"CameraPageMediator::OnPopUpClickDeletePhoto",null);
        }

        // Asks the message box to show a yes/no confirmation. Only the yes button has a callback,
        // so choosing no sends nothing.
        SendNotification("E_PopUpMessageBox", new PopUpVO() {
            message = "你是否確認刪除現時的頭像？", 
            buttonCallbacks = new ActionStringPair[]
            {
                new ActionStringPair() {
                    name = "是",
                    clickCallback = ((BaseClickContent content) => {
                        // Dismisses the page before announcing the delete, so listeners act while
                        // the camera page is already popping off.
                        PopOff();
                        SendNotification("E_OnClickDetelePhoto");
                    })
                },
                new ActionStringPair() {
                    name = "否",
                    clickCallback = null,
                },
            }
        });
    }

    private void OnClickUpdatePhoto (byte[] data)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"CameraPageMediator::OnClickUpdatePhoto",null);
        }

        // The byte array is a reference type and is sent as the body without copying, so the view
        // should not change it after this call.
        SendNotification("E_OnClickUpdatePhoto", data);
    }

    private void OnCloseEnd ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"CameraPageMediator::OnCloseEnd",null);
        }

        // Unregisters this mediator by its NAME once the view reports that its close has ended.
        // After this, the view reference should not be used.
        Facade.RemoveMediator(NAME);
    }
}
