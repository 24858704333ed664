/*
 * Shows a photo preview with close and confirm buttons and reports the choice to callbacks given
 * by Init. Awake wires both buttons. Either click disables both buttons and then runs its callback
 * after the Wait0500 delay, so only one choice is reported.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PhotoPreviewView : BaseView
{
    public Button closeButton;
    public Button confirmButton;
    public Image image;

    /// <summary>
    /// Set by Init and left null until then. A click before Init still disables the buttons but
    /// reports nothing.
    /// </summary>
    Action onClose;
    Action onConfirm;

    #region Unity function
    protected override void Awake()
    {
        // 事件註冊
        closeButton.onClick.AddListener(OnClickClose);
        confirmButton.onClick.AddListener(OnClickComfirm);
    }
    #endregion

    #region Public function
    public void Init(Action onClose, Action onConfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PhotoPreviewView::Init");

        this.onClose = onClose;
        this.onConfirm = onConfirm;
    }
    #endregion

    #region Private function
    /// <summary>
    /// 點擊關閉紐
    /// </summary>
    void OnClickClose()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PhotoPreviewView::OnClickClose");

        // Both buttons go off before the delay, so a second tap on either one cannot queue another
        // callback. Nothing in this class turns them back on.
        DisableButton();
        Wait(WaitConst.Wait0500, () =>
        {
            onClose?.Invoke();
        });
    }

    /// <summary>
    /// 點擊確定鈕
    /// </summary>
    void OnClickComfirm()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PhotoPreviewView::OnClickComfirm");

        DisableButton();
        Wait(WaitConst.Wait0500, () =>
        {
            onConfirm?.Invoke();
        });
    }

    /// <summary>
    /// 讓按鈕不能按
    /// </summary>
    void DisableButton()
    {
        closeButton.interactable = false;
        confirmButton.interactable = false;
    }
    #endregion

    /// <summary>
    /// 打開提醒
    /// </summary>
    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void SetImage(Sprite sprite)
    {
        image.sprite = sprite;
    }
}
