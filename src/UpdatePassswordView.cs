/*
 * Runs a password-change form: Open clears it, length checks while typing show or hide hint
 * objects, and the change button hands both field values to the caller. Init stores three
 * callbacks. Cancel exits at once when both fields are empty; otherwise it asks the caller to show
 * a confirmation popup whose first button runs the same exit. Visibility is driven by the animator
 * together with the canvas group's alpha. coAlpha holds a pending delayed fade so that In, Out and
 * Close can cancel it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UpdatePassswordView : BaseView
{
    public CanvasGroup rootCanvasGroup;
    public Button returnButton;
    public Button backButton;
    public Button changeButton;
    public InputField newPasswordField;
    public InputField newPasswordConfirmField;
    public EventTrigger newPassWordEventTrigger;
    public EventTrigger newPasswordConfirmEventTrigger;
    public GameObject passwordTips;
    public GameObject passwordConfirmTips;
    public Animator animator;

    Action<string, string> onClickUpdatePassword;
    Action onClickCancel;
    Action<PopUpVO> onNeedComfirm;
    /// <summary>
    /// The pending delayed fade started by Out. It is null when none is running.
    /// </summary>
    Coroutine coAlpha;

    protected override void Awake()
    {
        base.Awake();

        returnButton.onClick.AddListener(OnClickCancel);
        backButton.onClick.AddListener(OnClickCancel);
        changeButton.onClick.AddListener(OnClickChange);
        // Both fields are limited to 20 characters with email-address validation. The delegate
        // passed to each one runs CheckPassword on newPasswordField's text.
        newPasswordField.InitPassword(TouchScreenKeyboardType.EmailAddress, InputField.CharacterValidation.EmailAddress, "輸入6至20個字元新密碼", 20, delegate { CheckPassword(newPasswordField.text); });
        newPasswordConfirmField.InitPassword(TouchScreenKeyboardType.EmailAddress, InputField.CharacterValidation.EmailAddress, "輸入6至20個字元新密碼", 20, delegate { CheckPassword(newPasswordField.text); });
    }

    public void Init(Action<string, string> onClickConfirm, Action onClickCancel, Action<PopUpVO> onNeedComfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UpdatePassswordView::Init");
        }
        onClickUpdatePassword = onClickConfirm;
        this.onClickCancel = onClickCancel;
        this.onNeedComfirm = onNeedComfirm;
    }

    public string GetPassword()
    {
        return newPasswordField.text;
    }

    public string GetPasswordConfirm()
    {
        return newPasswordConfirmField.text;
    }

    public void PasswordTipsOn()
    {
        passwordTips.SetActive(true);
    }

    public void PasswordTipsOff()
    {
        passwordTips.SetActive(false);
    }

    public void PasswordConfirmTipsOn()
    {
        passwordConfirmTips.SetActive(true);
    }

    public void PasswordConfirmTipsOff()
    {
        passwordConfirmTips.SetActive(false);
    }

    private void OnClickCancel()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UpdatePassswordView::OnClickCancel");
        }
        // With both fields empty there is nothing to lose, so the view exits without a prompt.
        if (string.IsNullOrEmpty(newPasswordField.text) && string.IsNullOrEmpty(newPasswordConfirmField.text))
        {
            onClickCancel?.Invoke();
            Out();
        }
        else
        {
            // The first button runs the cancel callback and then Out. The second button sets no
            // callback.
            onNeedComfirm?.Invoke(new PopUpVO()
            {
                message = "你是否確認放棄變更？",
                buttonCallbacks = new ActionStringPair[]
                {
                    new ActionStringPair
                    {
                        name = "是",
                            clickCallback = (arg) =>
                            {
                                onClickCancel?.Invoke();
                                Out();
                            },
                    },
                    new ActionStringPair
                    {
                        name = "否",
                    }
                }
            });
        }
    }

    private void OnClickChange()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UpdatePassswordView::OnClickChange");
        }
        // No length check happens here: the raw texts go to the caller, which can use the tip
        // toggles to report problems.
        onClickUpdatePassword?.Invoke(newPasswordField.text, newPasswordConfirmField.text);
    }

    private void CheckPassword(string value)
    {
        CheckPassword(value, true);
    }

    /// <summary>
    /// An empty value hides the tip, and a non-empty value shows it when its length is outside
    /// 6..20. Passing true checks the other field once with false, so the two fields cross-check
    /// without recursing endlessly.
    /// </summary>
    private void CheckPassword(string value, bool needToCheckAllField)
    {
        bool isPasswordVaild = IsPasswordVaild(value);
        if (string.IsNullOrEmpty(value))
        {
            PasswordTipsOff();
        }
        else
        {
            if (isPasswordVaild)
            {
                PasswordTipsOff();
            }
            else
            {
                PasswordTipsOn();
            }
        }

        if (needToCheckAllField)
        {
            CheckPasswordConfirm(GetPasswordConfirm(), false);
        }
    }

    private void CheckPasswordConfirm(string value)
    {
        CheckPasswordConfirm(value, true);
    }

    private void CheckPasswordConfirm(string value, bool needToCheckAllField)
    {
        bool isPasswordVaild = IsPasswordVaild(value);
        if (string.IsNullOrEmpty(value))
        {
            PasswordConfirmTipsOff();
        }
        else
        {
            if (isPasswordVaild)
            {
                PasswordConfirmTipsOff();
            }
            else
            {
                PasswordConfirmTipsOn();
            }
        }
        if (needToCheckAllField)
        {
            CheckPassword(GetPassword(), false);
        }
    }

    /// <summary>
    /// Both ends are inclusive: 5 characters fail, while 6 and 20 pass.
    /// </summary>
    bool IsPasswordVaild(string value)
    {
        return value.Length >= 6 && value.Length <= 20;
    }

    public void Open()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UpdatePassswordView::Open");
        }
        // Shows the view first, then clears both fields and hides both tips, so every open starts
        // blank.
        In();
        newPasswordField.text = string.Empty;
        newPasswordConfirmField.text = string.Empty;
        PasswordConfirmTipsOff();
        PasswordTipsOff();
    }

    /// <summary>
    /// Hides the view instantly: it cancels any pending fade, sets alpha to 0 and jumps the
    /// animator to the end of the Out state.
    /// </summary>
    public void Close()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UpdatePassswordView::Close");
        }
        FreeCoAlpha();
        rootCanvasGroup.alpha = 0;
        animator.Play("Out", 0, 1.0f);
    }

    void In()
    {
        FreeCoAlpha();
        rootCanvasGroup.alpha = 1;
        animator.SetTrigger("in");
    }

    public void Out()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UpdatePassswordView::Out");
        }
        animator.SetTrigger("out");
        FreeCoAlpha();
        // The alpha drops to 0 only after Wait1000 so the out animation stays visible. A later In
        // cancels this through FreeCoAlpha, so a reopened view is not faded out.
        coAlpha = Wait(WaitConst.Wait1000, () =>
        {
            rootCanvasGroup.alpha = 0;
        });
    }

    private void FreeCoAlpha()
    {
        if (coAlpha != null)
        {
            StopCoroutine(coAlpha);
            coAlpha = null;
        }
    }
}
