/*
 * Collects the verification code for a reset request, with a six-digit field, a verify button and
 * a resend button that counts down. Init stores the back, resend and verify callbacks along with
 * the VerifyingLogin record. Update reads that record each frame to set the resend state, and
 * SetVerifyingLogin or VerifyingLoginUpdate replace it. Verify checks only the length locally: on
 * failure it shows a hint, otherwise it passes the record and code to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RequestResetVerifyView : BaseLoginFlowView
{
    public InputField ver_code;

    public Text intro_text;
    public Text resend_text;

    public Button resend_btn;

    public Button verify_btn;
    public Image verify_btn_img;
    public Image verify_btn_back_img;

    public Image resend_btn_img;

    public Image resend_btn_back_img;

    public GameObject verify_hint;

    VerifyingLogin verifyLogin;

    Action<VerifyingLogin> onClickResend;
    Action<VerifyingLogin, string> onClickVerify;

    protected override void Awake()
    {
        base.Awake();

        VerifyHintHide();

        resend_btn.onClick.AddListener(OnClickResend);
        verify_btn.onClick.AddListener(OnClickVerify);

        ver_code.InitWord(TouchScreenKeyboardType.NumberPad, InputField.CharacterValidation.Digit, "輸入驗證碼", 6, () =>
        {

        });
    }

    public void Init(Action onBack, Action<VerifyingLogin> onClickResend, Action<VerifyingLogin, string> onClickVerify, VerifyingLogin verifyingLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RequestResetVerifyView::Init");

        Init(onBack);

        this.verifyLogin = verifyingLogin;

        this.onClickResend = onClickResend;
        this.onClickVerify = onClickVerify;

        // The intro names the destination only when both to and by are set; otherwise it keeps its
        // existing text.
        if (verifyingLogin.to != null && verifyingLogin.by != null)
        {
            intro_text.text = $"已發送驗證碼至<color=#115b74>{verifyingLogin.to}</color>，\n請輸入你的驗證碼。";
        }
    }

    public void SetVerifyingLogin(VerifyingLogin verifyingLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RequestResetVerifyView::SetVerifyingLogin");

        verifyLogin = verifyingLogin;
    }

    protected override void Update()
    {
        base.Update();

        if (verifyLogin != null)
        {
            // next_resend_datetime.Value is read whenever a record is set, so the record needs a
            // resend time. A positive difference, such as 30, shows "(30)" and disables resend,
            // while zero or less enables it.
            int timeDiff = TimeTool.TimeOneDifferent(TimeTool.CurrentTimeInTraining, verifyLogin.next_resend_datetime.Value);
            if (timeDiff > 0)
            {
                resend_text.text = $"<color=#bcbec0>重發驗證碼({timeDiff})</color>";

                ResendOff();
            }
            else
            {
                resend_text.text = $"<color=#115B74>重發驗證碼</color>";

                ResendOn();
            }
        }
    }

    public void VerifyingLoginUpdate(VerifyingLogin verifyLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RequestResetVerifyView::VerifyingLoginUpdate");

        this.verifyLogin = verifyLogin;
    }

    public void ResendOn()
    {
        resend_btn.interactable = true;
    }

    public void ResendOff()
    {
        resend_btn.interactable = false;
    }

    public void VerifyOn()
    {
        verify_btn.interactable = true;

        verify_btn_img.color = PublicColor.VerifyActive;
        verify_btn_back_img.color = PublicColor.VerifyBackInactive;
    }

    public void VerifyOff()
    {
        verify_btn.interactable = false;

        verify_btn_img.color = PublicColor.VerifyInactive;
        verify_btn_back_img.color = PublicColor.VerifyBackInactive;
    }

    public void VerifyHintShow()
    {
        verify_hint.SetActive(true);
    }

    public void VerifyHintHide()
    {
        verify_hint.SetActive(false);
    }

    private void OnClickResend()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RequestResetVerifyView::OnClickResend");

        PlayNormalSound();

        // Passes the stored record, which is null until Init or a setter has supplied one.
        if (onClickResend != null)
            onClickResend(verifyLogin);
    }

    private void OnClickVerify()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RequestResetVerifyView::OnClickVerify");

        PlayNormalSound();

        // Passes only for exactly six characters. For example, "" or "12345" shows the hint, while
        // "123456" hides it and calls onClickVerify with the stored record.
        var verify = IsVerifyValue();

        if (verify)
        {
            VerifyHintHide();

            if (onClickVerify != null)
                onClickVerify(verifyLogin, ver_code.text);
        }
        else
        {
            VerifyHintShow();
        }
    }

    private bool IsVerifyValue()
    {
        return !(string.IsNullOrEmpty(ver_code.text) || ver_code.text.Length != 6);
    }
}
