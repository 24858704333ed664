/*
 * Popup that reports false through its Action<bool> when the close button is tapped and then
 * closes through the PopUpBaseView base.
 */
using UnityEngine.UI;
using System;

public class AgreementTermsView : PopUpBaseView
{
    public Button btnClose;
    Action<bool> onClick;

    protected override void Awake()
    {
        base.Awake();
        btnClose.onClick.AddListener(OnClickClose);
    }

    public void Init(Action<bool> onClick, Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AgreementTermsView::Init");
        // The close and release callbacks go to the base popup first, and the choice callback is
        // stored after that.
        this.Init(onClose, onGameObjectRelease);
        this.onClick = onClick;
    }

    void OnClickClose()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AgreementTermsView::OnClickClose");
        // onClick is called with no null check, so Init must have supplied it before the close
        // button can be tapped.
        onClick(false);
        Close(null);
    }
}
