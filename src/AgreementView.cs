/*
 * Agreement popup with detail, agree and disagree buttons. Agree and disagree each fire their own
 * callback, then report the choice as true or false through a shared Action<bool>, then close the
 * popup; detail only forwards its callback and leaves the popup open. Init passes the close and
 * release callbacks to PopUpBaseView and stores the rest, and any callback left null is skipped.
 */
using UnityEngine.UI;
using System;

public class AgreementView : PopUpBaseView
{
    public Button btnDetail;
    public Button btnAgree;
    public Button btnDisagress;

    Action onClickAgree = null;
    Action onClickDisagree = null;
    Action onClickDetail = null;
    Action<bool> onClick;

    protected override void Awake()
    {
        base.Awake();
        btnDetail.onClick.AddListener(OnClickDetail);
        btnAgree.onClick.AddListener(OnClickAgree);
        btnDisagress.onClick.AddListener(OnClickDisagress);
    }

    public void Init(Action onClickAgree, Action onClickDisagree, Action onClickDetail, Action<bool> onClick, Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AgreementView::Init");
        this.Init(onClose, onGameObjectRelease);
        this.onClickAgree = onClickAgree;
        this.onClickDisagree = onClickDisagree;
        this.onClickDetail = onClickDetail;
        this.onClick = onClick;
    }

    /// <summary>
    /// The popup stays open so the user can still agree or disagree after viewing the details.
    /// </summary>
    void OnClickDetail()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AgreementView::OnClickDetail");
        if (onClickDetail != null)
            onClickDetail();
    }

    /// <summary>
    /// Both callbacks run before Close, so they see the popup still open; the choice is reported as
    /// true.
    /// </summary>
    void OnClickAgree()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AgreementView::OnClickAgree");
        if (onClickAgree != null)
            onClickAgree();
        if (onClick != null)
            onClick(true);
        Close(null);
    }

    /// <summary>
    /// Mirrors OnClickAgree, but reports false.
    /// </summary>
    void OnClickDisagress()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "AgreementView::OnClickDisagress");
        if (onClickDisagree != null)
            onClickDisagree();
        if (onClick != null)
            onClick(false);
        Close(null);
    }
}
