/*
 * Photo picker flow that coordinates a pop-up menu, a live capture screen and a preview screen.
 * Init wires each child view's buttons to this class's handlers. Taking a photo checks camera
 * permission, opens the capture view and starts the camera; shooting stores the bytes in imageData
 * and opens the preview. Picking from the library fills imageData the same way and goes straight
 * to the preview. Confirming the preview hands imageData to onClickUpdatePhoto, and the closing
 * paths finish through OnCloseEnd.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CameraPageView : BaseCameraPageView
{
    public CanvasGroup rootCanvasGroup;
    public CameraPopUp cameraPopUp;
    public TakePhotoView takePhotoView;
    public PhotoPreviewView photoPreviewView;

    private Action onPopUpClickDeletePhoto;
    private Action<byte[]> onClickUpdatePhoto;
    private Action onCloseEnd;

    public void Init(Action onPopUpClickDeletePhoto, Action<byte[]> onClickUpdatePhoto, Action onCloseEnd)
    {
        if(Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::Init");
        }

        this.onPopUpClickDeletePhoto = onPopUpClickDeletePhoto;
        this.onClickUpdatePhoto = onClickUpdatePhoto;
        this.onCloseEnd = onCloseEnd;

        // Each child view gets its handlers here, so this needs to run before the pop-up is shown.
        cameraPopUp.Init(OnPopUpClickTakePhoto, OnPopUpClickPhotoLibrary, OnPopUpClickDeletePhoto, OnPopUpClose, OnPopUpCloseEnd);
        takePhotoView.Init(OnCloseTakePhoto, OnClickShoot, OnClickSwitch);
        photoPreviewView.Init(OnPreviewClose, OnPreviewComfirm);
    }

    public void ShowCameraPopUp()
    {
        if(Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::ShowCameraPopUp");
        }

        cameraPopUp.PopOut();
        PlayPopUpSound();
    }

    public void PopOff()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::PopOff");
        }

        cameraPopUp.PopOff();
        // Waits WaitConst.Wait0500 after starting the pop-up's close animation, then reports the
        // close.
        Wait(WaitConst.Wait0500, () =>
        {
            OnCloseEnd();
        });
    }

    private void OnPopUpClickTakePhoto()
    {
        if(Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::OnPopUpClickTakePhoto");
        }

        PlayNormalButtonSound();

        // If permission is refused, the pop-up closes and the flow ends through PopOff.
        ReadyPremission(()=> 
        {
            //於onPremissionPass時需要的工作內容
            takePhotoView.Open();
            StartCam();
        }, ()=> 
        {
            //於onPremissionFail時需要的工作內容
            PopOff();
        });
    }

    private void OnPopUpClickPhotoLibrary()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::OnPopUpClickPhotoLibrary");
        }

        PlayNormalButtonSound();

        // Of the three callbacks, the first does nothing, the second closes the flow, and the
        // third receives the picked image bytes. Those bytes go into imageData so confirm can send
        // them like a camera shot.
        PhotoLibraryTool.instance.RequestImage(() =>
        {
        }, () =>
        {
            PopOff();

        }, (rawData) =>
        {
            imageData = rawData;
            Sprite image = TextureConvertTool.CreateSpriteFromRawBytes(rawData);
            photoPreviewView.SetImage(image);
            photoPreviewView.Open();
            cameraPopUp.PopOff();
        });
    }

    private void OnPopUpClickDeletePhoto()
    {
        if(Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::OnPopUpClickDeletePhoto");
        }

        if (onPopUpClickDeletePhoto != null)
        {
            onPopUpClickDeletePhoto();
        }
    }

    private void OnPopUpClose()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::OnPopUpClose");
        }

        // Only plays the sound; the close itself is reported later through OnPopUpCloseEnd.
        PlayOtherButtonSound();
    }

    private void OnPopUpCloseEnd()
    {
        OnCloseEnd();
    }

    private void OnCloseTakePhoto()
    {
        // The camera is stopped before the close is reported.
        StopCam();
        OnCloseEnd();
    }

    private void OnClickShoot()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::OnClickShoot");
        }

        // ShootCam fills imageData and stops the camera; the preview opens only after the capture
        // view has finished closing.
        ShootCam();

        takePhotoView.Close(()=>
        {
            photoPreviewView.Open();
            photoPreviewView.SetImage(TextureConvertTool.CreateSpriteFromRawBytes(imageData));
        });
    }

    private void OnClickSwitch()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::OnClickSwitch");
        }

        SwitchCam();
    }

    private void OnCloseEnd()
    {
        if (onCloseEnd != null)
        {
            onCloseEnd();
        }
    }

    private void OnPreviewClose()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::OnPreviewClose");
        }

        OnCloseEnd();
        PlayOtherButtonSound();
    }

    private void OnPreviewComfirm()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "CameraPageView::OnPreviewComfirm");
        }

        PlayNormalButtonSound();

        // The flow is closed here only when an update callback was given.
        if (onClickUpdatePhoto != null)
        {
            onClickUpdatePhoto(imageData);
            OnCloseEnd();
        }
    }

    protected override void Update()
    {
        // The base class's camera orientation and aspect updates run only while the capture view
        // is active.
        if (takePhotoView.gameObject.activeSelf)
        {
            base.Update();
        }
    }

    /// <summary>
    /// Each of these sound helpers locks the whole canvas for its WaitConst delay, so clicks during
    /// the sound are ignored.
    /// </summary>
    private void PlayPopUpSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayPopUpAppear();
        Wait(WaitConst.Wait1000, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }

    private void PlayOtherButtonSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayOtherButtonClick();
        Wait(WaitConst.Wait0261, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }

    private void PlayNormalButtonSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayNormalButtonClick();
        Wait(WaitConst.Wait0783, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }
}
