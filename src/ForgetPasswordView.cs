/*
 * Forgotten-password page with one account field that must hold an email address or a phone number
 * according to PelraVio's Validation. Ending an edit shows or hides the account hint. Confirming
 * runs the same check and either passes the text to onConfirm or shows the hint.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PelraVio;

public class ForgetPasswordView : BaseLoginFlowView
{
    #region public
    public InputField user_name;
    public Button confirm_button;
    #endregion

    #region field
    private Action<string> onConfirm;
    #endregion

    public GameObject account_hint;

    #region unity stuff
    protected override void Awake()
    {
        base.Awake();
        confirm_button.onClick.AddListener(OnClickConfirm);
        // Called as a static method so the end-edit handler can re-check input as soon as editing
        // stops, with a limit of 255 characters.
        InputFieldExtention.InitWord(user_name, TouchScreenKeyboardType.EmailAddress, InputField.CharacterValidation.EmailAddress, "輸入你的 手機號碼  / 電郵地址", 255, OnEndEdit, null);
    }
    #endregion

    #region method
    /// <summary>
    /// The base Init receives onBack before onConfirm is stored.
    /// </summary>
    public void Init(Action onBack, Action<string> onConfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "LinkPageView::Init");
        }
        Init(onBack);
        this.onConfirm = onConfirm;
    }

    public void AccountWarningHide()
    {
        account_hint.SetActive(false);
    }

    public void AccountWarningShow()
    {
        account_hint.SetActive(true);
    }
    #endregion

    #region event
    private void OnClickConfirm()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "LinkPageView::OnClickConfirm");
        }
        PlayNormalButtonClick();

        // The text is validated again on confirm, so a value that was never end-edited is still
        // checked before onConfirm runs.
        if (IsInputValid(user_name.text))
        {
            AccountWarningHide();
            if (onConfirm != null) onConfirm(user_name.text);
        }
        else
        {
            AccountWarningShow();
        }
    }

    private void OnEndEdit()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "LinkPageView::OnEndEdit");
        }

        if (IsInputValid(user_name.text))
        {
            AccountWarningHide();
        }
        else
        {
            AccountWarningShow();
        }
    }

    /// <summary>
    /// Valid when the text passes either the email or the phone check.
    /// </summary>
    private bool IsInputValid(string s)
    {
        // Empty or null text is rejected before either PelraVio Validation check runs.
        return (!string.IsNullOrEmpty(s) && ((Validation.isEmail(s) || Validation.isPhone(s))));
    }
    #endregion
    
    #region sound
    private void PlayNormalButtonClick() {
        SoundManager.instance.PlayNormalButtonClick();
    }
    #endregion
}
