/*
 * Animated menu with take-photo, photo-library, delete and close buttons. Awake binds the buttons
 * and Init stores one callback per action; each click forwards to its callback when one is set.
 * Closing happens in two steps: onClose fires right after the PopOff trigger, and onCloseEnd fires
 * after a WaitConst.Wait0500 delay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CameraPopUp : BaseView
{
    public Animator animator;
    public Button btnTakePhoto;
    public Button btnPhotoLibrary;
    public Button btnDeletePhoto;
    public Button btnClose;

    private Action onClickTakePhoto;
    private Action onClickPhotoLibrary;
    private Action onClickDeletePhoto;
    private Action onClose;
    private Action onCloseEnd;

    protected override void Awake()
    {
        base.Awake();

        btnTakePhoto.onClick.AddListener(OnClickTakePhoto);
        btnPhotoLibrary.onClick.AddListener(OnClickPhotoLibrary);
        btnDeletePhoto.onClick.AddListener(OnClickDeletePhoto);
        btnClose.onClick.AddListener(OnClickClose);
    }

    /// <summary>
    /// Replaces any callbacks from an earlier Init; until this is called, all callbacks are null
    /// and clicks do nothing.
    /// </summary>
    public void Init(Action onClickTakePhoto, Action onClickPhotoLibrary, Action onClickDeletePhoto, Action onClose, Action onCloseEnd)
    {
        if(Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPopUp::Init");
        }

        this.onClickTakePhoto = onClickTakePhoto;
        this.onClickPhotoLibrary = onClickPhotoLibrary;
        this.onClickDeletePhoto = onClickDeletePhoto;
        this.onClose = onClose;
        this.onCloseEnd = onCloseEnd;
    }

    public void PopOut()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPopUp::PopOut");
        }

        // PopOut and PopOff only set Animator triggers; showing and hiding the menu is left to the
        // animation states.
        animator.SetTrigger("PopOut");
    }

    public void PopOff()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPopUp::PopOff");
        }

        animator.SetTrigger("PopOff");
    }

    private void OnClickTakePhoto()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPopUp::OnClickTakePhoto");
        }

        // Unlike close, these buttons do not dismiss the menu themselves; the owner decides
        // whether to call PopOff.
        if (onClickTakePhoto != null)
        {
            onClickTakePhoto();
        }
    }

    private void OnClickPhotoLibrary()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPopUp::OnClickPhotoLibrary");
        }

        if(onClickPhotoLibrary != null)
        {
            onClickPhotoLibrary();
        }
    }

    private void OnClickDeletePhoto()
    {
        if(Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPopUp::OnClickDeletePhoto");
        }

        if(onClickDeletePhoto != null)
        {
            onClickDeletePhoto();
        }
    }

    private void OnClickClose()
    {
        if(Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPopUp::OnClickClose");
        }

        // The off animation starts before onClose runs, and onCloseEnd still follows after the
        // delay even if onClose is null.
        PopOff();
        if (onClose != null)
        {
            onClose();
        }

        Wait(WaitConst.Wait0500, ()=> 
        {
            if(onCloseEnd != null)
            {
                onCloseEnd();
            }
        });
    }
}
