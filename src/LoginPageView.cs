/*
 * Extends the base login form with Facebook, QR, register and username-login buttons, and accepts
 * as username only an 8-character phone number or an email. Awake wires each button to its click
 * handler, and Init must then supply the callbacks those handlers invoke; a handler whose callback
 * is null still plays the click sound but calls nothing. Register and username login defer their
 * callback into Hide's callback, while Facebook and QR login fire theirs at once without calling
 * Hide.
 */
using System;
using UnityEngine.UI;
using UnityEngine.Events;

public class LoginPageView : BaseLoginView
{
    public Button fbLoginButton;
    public Button qrLoginButton;
    public Button registerButton;
    public Button loginUsernameButton;

    private Action onFBLogin;
    private Action onQRLogin;
    private Action onClickRegister;
    private Action onOldLogin;

    protected override string inputInfo
    {
        get
        {
            // Hint text for the base login view; it names phone number and email address, the two
            // formats CheckUsername accepts.
            return "手機號碼  / 電郵地址";
        }
    }

    protected override void Awake()
    {
        base.Awake();
        fbLoginButton.onClick.AddListener(OnClickFBLogin);
        qrLoginButton.onClick.AddListener(OnClickQRLogin);
        registerButton.onClick.AddListener(OnClickRegist);
        loginUsernameButton.onClick.AddListener(OnClickOldLogin);
    }

    /// <summary>
    /// Passes the three shared callbacks to the base Init and keeps the four extra ones for the
    /// button handlers; calling it again replaces the four kept here.
    /// </summary>
    public void Init(Action<string, string> onLogin, Action onForgotPassword, Action onBack, Action onFBLogin, Action onQRLogin, Action onClickRegister, Action onOldLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "LoginPageView::Init");
        }
        Init(onLogin, onForgotPassword, onBack);

        this.onFBLogin = onFBLogin;
        this.onQRLogin = onQRLogin;
        this.onClickRegister = onClickRegister;
        this.onOldLogin = onOldLogin;
    }

    public void SetUserNameAndPassword(LoginDataVO loginDataVO)
    {
        // Copies stored credentials into the base view's username and password fields; loginDataVO
        // must not be null.
        username.text = loginDataVO.name;
        password.text = loginDataVO.password;
    }

    protected override bool CheckUsername(string username)
    {
        // Phone input must also be exactly 8 characters long, so a 10-character string fails the
        // phone branch whatever isPhone returns and passes only if isEmail accepts it; the warning
        // is hidden on success and shown on failure.
        if ((PelraVio.Validation.isPhone(username) && username.Length == 8) || PelraVio.Validation.isEmail(username))
        {
            UsernameWarningHide();
            return true;
        }
        UsernameWarningShow();
        return false;
    }

    public void OnClickFBLogin()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "LoginPageView::OnClickFBLogin");
        }
        SoundManager.instance.PlayNormalButtonClick();
        if (onFBLogin != null)
        {
            onFBLogin();
        }
    }

    public void OnClickQRLogin()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "LoginPageView::OnClickQRLogin");
        }
        SoundManager.instance.PlayNormalButtonClick();
        if (onQRLogin != null)
        {
            onQRLogin();
        }
    }

    public void OnClickRegist()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "LoginPageView::OnClickRegist");
        }
        SoundManager.instance.PlayNormalButtonClick();
        // The register callback runs from inside Hide's callback, so it runs only when Hide
        // invokes it.
        Hide(() =>
        {
            if (onClickRegister != null)
            {
                onClickRegister();
            }
        });
    }

    public void OnClickOldLogin()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "LoginPageView::OnClickOldLogin");
        }
        SoundManager.instance.PlayNormalButtonClick();
        Hide(() =>
        {
            if (onOldLogin != null)
            {
                onOldLogin();
            }
        });
    }
}
