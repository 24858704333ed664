/*
 * Login form built on the flow base, with username and password fields, a login button and a
 * forgot-password button. Each field is validated when editing ends, which toggles its warning
 * object. Pressing login validates both fields again and passes the pair to onLogin only when both
 * pass. Forgot-password hides the view first and then calls its callback. Subclasses can change
 * the username rule through CheckUsername and the placeholder word through inputInfo.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BaseLoginView : BaseLoginFlowView
{
    public Button loginButton;
    public Button forgotPasswordButton;
    public InputField username;
    public InputField password;
    public GameObject usernameWarning;
    public GameObject passwordWarning;

    private Action<string, string> onLogin;

    private Action onBack;
    private Action onForgotPassword;

    /// <summary>
    /// Appended to the username placeholder; it is empty here, and subclasses can override it.
    /// </summary>
    protected virtual string inputInfo { get { return string.Empty; } }

    protected override void Awake()
    {
        base.Awake();

        loginButton.onClick.AddListener(OnClickLogin);
        forgotPasswordButton.onClick.AddListener(OnClickForgotPassword);

        // Both fields use the email keyboard and email character validation; the username is
        // capped at 255 characters and the password at 20.
        username.InitWord(
            TouchScreenKeyboardType.EmailAddress,
            InputField.CharacterValidation.EmailAddress,
            "輸入你的 " + inputInfo,
            255,
            OnEndEditUserName,
            null
        );
        password.InitPassword(
            TouchScreenKeyboardType.EmailAddress,
            InputField.CharacterValidation.EmailAddress,
            "輸入密碼（6 至 20 個字元）",
            20,
            OnEndEditPassword,
            null
        );
    }

    public void Init(Action<string, string> onLogin, Action onForgotPassword, Action onBack)
    {
        if(Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginView::Init");
        }

        this.onLogin = onLogin;
        this.onForgotPassword = onForgotPassword;

        // The back callback is handed to the base Init, which stores it for OnBack.
        Init(onBack);
    }

    public void PageReset()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginView::PageReset");
        }

        UsernameWarningHide();
        PasswordWarningHide();

        username.text = string.Empty;
        password.text = string.Empty;
    }

    protected void OnClickLogin()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginView::OnClickLogin");
        }

        var id = GetLoginUsername();
        var pw = GetLoginPassword();
  
        var idResult = false;
        var pwResult = false;

        // Both fields are checked even when the first fails, so both warnings can show at once.
        // Example: an empty username with password "abc" shows both warnings, and onLogin is not
        // called.
        if (string.IsNullOrEmpty(id))
        {
            UsernameWarningShow();
            idResult = false;
        }
        else
        {
            idResult = CheckUsername(id);
        }

        if(string.IsNullOrEmpty(pw))
        {
            PasswordWarningShow();
            pwResult = false;
        }
        else
        {
            pwResult = CheckPassword(pw);
        }

        // The click sound and input lock play whether or not validation passed.
        PlayNormalSound();

        if (idResult && pwResult)
        {
            if(onLogin != null)
            {
                onLogin(id, pw);
            }
        }
    }

    protected void OnClickForgotPassword()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginView::OnClickForgotPassword");
        }

        SoundManager.instance.PlayNormalButtonClick();
        Hide(() =>
        {
            if (onForgotPassword != null)
            {
                onForgotPassword();
            }
        });
    }

    private void OnEndEditUserName()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginView::OnEndEditUserName");
        }

        // Clearing a field hides its warning instead of flagging it; an empty field is only
        // reported when login is pressed.
        if (string.IsNullOrEmpty(username.text))
        {
            UsernameWarningHide();
        }
        else
        {
            CheckUsername(username.text);
        }
    }

    /// <summary>
    /// Accepts any username and clears its warning; subclasses can override this to add a rule.
    /// </summary>
    protected virtual bool CheckUsername(string username)
    {
        UsernameWarningHide();
        return true;
    }

    private void OnEndEditPassword()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginView::OnEndEditPassword");
        }

        if (string.IsNullOrEmpty(password.text))
        {
            PasswordWarningHide();
        }
        else
        {
            CheckPassword(password.text);
        }
    }

    private bool CheckPassword(string text)
    {
        // Only a minimum of 6 characters is checked here; the upper limit of 20 comes from the
        // field. Example: "abc12" shows the warning and returns false, while "abc123" hides it and
        // returns true.
        if (text.Length < 6)
        {
            PasswordWarningShow();
        }
        else
        {
            PasswordWarningHide();
            return true;
        }

        return false;
    }

    public string GetLoginUsername()
    {
        return username.text;
    }

    public string GetLoginPassword()
    {
        return password.text;
    }

    public void UsernameWarningShow()
    {
        usernameWarning.gameObject.SetActive(true);
    }

    public void UsernameWarningHide()
    {
        usernameWarning.gameObject.SetActive(false);
    }

    public void PasswordWarningShow()
    {
        passwordWarning.gameObject.SetActive(true);
    }

    public void PasswordWarningHide()
    {
        passwordWarning.gameObject.SetActive(false);
    }
}
