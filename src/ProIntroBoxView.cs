/*
 * A pop-up offering three choices: learn more, become a full member, or close. Each click runs the
 * matching caller callback and then closes the pop-up. For the purchase choice, a second callback
 * is also handed to Close. Init both stores the callbacks and shows the pop-up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProIntroBoxView : PopUpBaseView
{
    #region Serializable Field
    public Button closeButton;
    public Button moreInfoButton;
    public Button goPurchasePopUpButton;
    #endregion

    /// <summary>
    /// Caller callbacks stored by Init. Any of them may be null and is then skipped, and
    /// onClickClose always receives false.
    /// </summary>
    System.Action onClickMoreIntro;                 //了解更多
    System.Action onClickGoPurchasePopUp;           //立即成為正式會員
    System.Action onClickGoPurchasePopUpClose;      //立即成為正式會員 且 購買頁關閉
    System.Action<bool> onClickClose;               //關閉


	/// <summary>
	/// Only wires the three buttons to their handlers.
	/// </summary>
	protected override void Awake()
    {
        closeButton.onClick.AddListener(OnClickClose);
        moreInfoButton.onClick.AddListener(OnClickMoreIntro);
        goPurchasePopUpButton.onClick.AddListener(OnClickGoPurchasePopUp);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="onClickGoPurchasePopUp">立即成為正式會員</param>
    /// <param name="onClickGoPurchasePopUpClose">立即成為正式會員 且 購買頁關閉</param>
    /// <param name="onClickMoreIntro">了解更多</param>
    /// <param name="onClickClose">關閉</param>
    /// <param name="onClose">動畫結束事件</param>
    /// <param name="onGameObjectRelease">物件Release 事件</param>
    public void Init(System.Action onClickGoPurchasePopUp, System.Action onClickGoPurchasePopUpClose, System.Action onClickMoreIntro, System.Action<bool> onClickClose, Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "ProIntroBoxView::Init");
        }
        // The callbacks are stored before the base Init and PopOn, so they are in place by the
        // time the pop-up shows.
        this.onClickMoreIntro = onClickMoreIntro;
        this.onClickGoPurchasePopUp = onClickGoPurchasePopUp;
        this.onClickGoPurchasePopUpClose = onClickGoPurchasePopUpClose;
        this.onClickClose = onClickClose;
        Init(onClose,onGameObjectRelease);
        PopOn();
    }

    /// <summary>
    /// 了解更多
    /// </summary>
    private void OnClickMoreIntro()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "ProIntroBoxView::OnClickMoreIntro");
        }
        if (onClickMoreIntro != null)
        {
            onClickMoreIntro();
        }
        // The callback runs before Close, so the caller acts while this pop-up is still on screen.
        Close();
    }

    /// <summary>
    /// 立即成為正式會員
    /// </summary>
    private void OnClickGoPurchasePopUp()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "ProIntroBoxView::OnClickGoPurchasePopUp");
        }
        if (onClickGoPurchasePopUp != null)
        {
            onClickGoPurchasePopUp();
        }
        // onClickGoPurchasePopUp has already run above. onClickGoPurchasePopUpClose is handed to
        // Close, so Close calls it instead of this handler.
        Close(() =>
        {
            if (onClickGoPurchasePopUpClose != null)
            {
                onClickGoPurchasePopUpClose();
            }
        });
    }

    /// <summary>
    /// 關閉
    /// </summary>
    private void OnClickClose()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "ProIntroBoxView::OnClickClose");
        }
        if (onClickClose != null)
        {
            // Reports false, then closes.
            onClickClose(false);
        }
        Close();
    }
}
