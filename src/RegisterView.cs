/*
 * Runs a two-step sign-up screen. The first step takes a phone number or an email address, chosen
 * by tab, and the second takes a six-digit verification code. Input is checked here and then
 * handed to callbacks supplied through Init, and the caller moves between steps with GoStep.
 * GoStep also supplies the VerifyingLogin record that drives the resend countdown in Update. Tab
 * state lives in currentACIndex (-1 before the first selection, then 0 for phone and 1 for email),
 * and the visible step lives in currentStepNum, which indexes both stepCanvasGroup and stepPic.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using PelraVio;

public class RegisterView : BaseLoginFlowView
{
    /// <summary>
    /// One CanvasGroup per step, indexed by currentStepNum, faded out by StepExit and in by
    /// StepEnter.
    /// </summary>
    public CanvasGroup[] stepCanvasGroup;

    public Button readButton;

    /// <summary>
    /// Parallel to stepCanvasGroup: StepEnter activates the entered step's picture, and StepExit
    /// deactivates the old one once its fade ends.
    /// </summary>
    public GameObject[] stepPic;

    /// <summary>
    /// Index of the visible step, set only through SetStepNum, and reset to 0 by Show.
    /// </summary>
    private int currentStepNum;

    public Text usernamePlaceholder;

    public Text usernameTitle;

    public InputField usernameInputfield;

    public GameObject usernameTips;

    public Button registerNext;
    public Image registerPage1NextImg;  //輸入互動後綠色開啟
    public Image registerPage1NextBackImg;  //輸入互動後綠色開啟
    public Animator reg1Anim;

    public InputField verifyCode;

    public Button registerButton;

    public Toggle toggleAgree;

    public GameObject agreeHint;

    public Text verifyGuideText;

    public Text resendBtnText;

    public Button btnResend;

    /// <summary>
    /// Two tabs: index 0 is the phone tab and index 1 the email tab, as set up in Awake and used by
    /// GoPage.
    /// </summary>
    public BaseTabButton[] acTabButton;

    /// <summary>
    /// -1 means no tab is selected yet, and SetPageInfo then has no old tab to switch off.
    /// </summary>
    private int currentACIndex = -1;

    Action onClickBack;

    Action onClickRead;

    Action onClickRegisterButNotAgree;


    Action<string> onClickPhoneRegister;

    Action<string> onClickEmailRegister;

    Action onClickVerifyButVerifyCodeNotVaild;


    Action<VerifyingLoginAndCode> onClickVerify;

    Action<VerifyingLogin> onClickResend;

    /// <summary>
    /// Null until SetVerifyLogin or GoStep supplies one; while it is null, Update leaves the resend
    /// button and its text untouched.
    /// </summary>
    VerifyingLogin verifyLogin = null;

    protected override void Awake()
    {
        base.Awake();

        UsernameTipsOff();

        acTabButton[0].Init(0, "使用手機號碼", OnTabButtotClick);
        acTabButton[1].Init(1, "使用電郵地址", OnTabButtotClick);
        SetPageInfo(-1);

        toggleAgree.onValueChanged.AddListener(SetAgree);
        // AgreeToggleOn is called directly so the toggle colour and hint match the on state even
        // if this assignment raised no change event.
        toggleAgree.isOn = true;
        AgreeToggleOn();
        SetFirstPageNextButton(false);

        // The 6 here matches the exact length that IsVerifyCodeVaild demands.
        verifyCode.InitWord(TouchScreenKeyboardType.NumberPad, InputField.CharacterValidation.Digit, "輸入驗證碼", 6, () =>
        {

        });

        btnResend.onClick.AddListener(OnClickResend);

        registerButton.onClick.AddListener(OnClickRegister);

        registerNext.onClick.AddListener(OnClickNextRegister);

        readButton.onClick.AddListener(OnClickRead);
    }

    protected override void Update()
    {
        base.Update();

        // Each frame, if next_resend_datetime is still ahead of the current time, the text shows
        // the TimeOneDifferent countdown and resend is disabled. Once that time has passed, or
        // when no time is set, resend is enabled.
        if (verifyLogin != null)
        {
            if (verifyLogin.next_resend_datetime != null)
            {
                if (TimeTool.TimeOneEarly(TimeTool.CurrentTimeInTraining, verifyLogin.next_resend_datetime.Value))
                {
                    resendBtnText.text = $"<color=#bcbec0>重發驗證碼({TimeTool.TimeOneDifferent(TimeTool.CurrentTimeInTraining, verifyLogin.next_resend_datetime.Value)})</color>";

                    ResendOff();
                }
                else
                {
                    resendBtnText.text = $"<color=#115B74>重發驗證碼</color>";

                    ResendOn();
                }
            }
            else
            {
                resendBtnText.text = $"<color=#115B74>重發驗證碼</color>";

                ResendOn();
            }
        }

    }

    public void Init(Action onBack, Action onClickBack, Action onClickRead, Action onClickRegisterButNotAgree, Action<string> onClickPhoneRegister, Action<string> onClickEmailRegister, Action onClickVerifyButVerifyCodeNotVaild, Action<VerifyingLoginAndCode> onClickVerify, Action<VerifyingLogin> onClickResend)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::Init");

        // onBack goes to the base Init, and the other callbacks are kept in fields read by the
        // click handlers.
        Init(onBack);

        this.onClickBack = onClickBack;

        this.onClickRead = onClickRead;

        this.onClickRegisterButNotAgree = onClickRegisterButNotAgree;


        this.onClickPhoneRegister = onClickPhoneRegister;

        this.onClickEmailRegister = onClickEmailRegister;

        this.onClickVerifyButVerifyCodeNotVaild = onClickVerifyButVerifyCodeNotVaild;

        this.onClickVerify = onClickVerify;
        this.onClickResend = onClickResend;
    }

    private void OnClickRegister()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::OnClickRegister");

        // Only the length is checked. The code is bundled with the current verifyLogin, which is
        // still null if none has been set.
        var verify = IsVerifyCodeVaild(verifyCode.text);

        if (verify)
        {
            if (onClickVerify != null)
                onClickVerify(new VerifyingLoginAndCode() { verifyingLogin = verifyLogin, verifyCode = verifyCode.text });
        }
        else
        {
            if (onClickVerifyButVerifyCodeNotVaild != null)
                onClickVerifyButVerifyCodeNotVaild();
        }
    }

    private bool IsVerifyCodeVaild(string value)
    {
        // Exactly six characters are required: "12345" fails and "123456" passes. Digit-only
        // content is left to the input field's own validation.
        return !string.IsNullOrEmpty(value) && value.Length == 6;
    }

    private void OnClickResend()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::OnClickResend");

        // Passes the current verifyLogin, which is null if none has been set yet.
        if (onClickResend != null)
            onClickResend(verifyLogin);
    }

    private void SetAgree(bool isOn)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::SetAgree");

        PlayNormalSound();

        if (isOn)
        {
            AgreeToggleOn();
        }
        else
        {
            AgreeToggleOff();
        }
    }

    /// <summary>
    /// Used as the email field's callback through GoPage. The tip shows only for non-empty invalid
    /// text, so an empty field hides the tip but still leaves Next in its disabled look.
    /// </summary>
    private void CheckEmailUsername()
    {
        var verifyEmail = IsEmailVaild(usernameInputfield.text);

        if (!string.IsNullOrEmpty(usernameInputfield.text) && !verifyEmail)
        {
            UsernameTipsOn("*請輸入正確的 電郵地址 格式");
        }
        else
        {
            UsernameTipsOff();
        }

        // The Next look follows validity, and SetFirstPageNextButton further gates it by the agree
        // toggle.
        SetFirstPageNextButton(verifyEmail);
    }

    private bool IsEmailVaild(string value)
    {
        return (!string.IsNullOrEmpty(value) && Validation.isEmail(value));
    }

    /// <summary>
    /// Phone counterpart of CheckEmailUsername with the same rules, using Validation.isPhone; it is
    /// the phone field's callback.
    /// </summary>
    public void CheckTelephoneUsername()
    {
        var verifyPhone = IsPhoneValid(usernameInputfield.text);

        if (!string.IsNullOrEmpty(usernameInputfield.text) && !verifyPhone)
        {
            UsernameTipsOn("*請輸入正確的 手機號碼 格式");
        }
        else
        {
            UsernameTipsOff();
        }

        SetFirstPageNextButton(verifyPhone);
    }

    private bool IsPhoneValid(string value)
    {
        return (!string.IsNullOrEmpty(value) && Validation.isPhone(value));
    }

    private void OnClickRead()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::OnClickRead");

        if (onClickRead != null)
            onClickRead();
    }

    private void OnClickNextRegister()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::OnClickNextRegister");

        // verify starts true and is narrowed only for tab 0 or 1. With no tab selected it stays
        // true, but neither register branch below fires.
        var verify = true;

        if (currentACIndex == 0)
        {
            verify &= IsPhoneValid(GetUsername());
        }
        else if (currentACIndex == 1)
        {
            verify &= IsEmailVaild(GetUsername());
        }

        if (verify)
        {
            // Even with valid input, a cleared agree toggle routes to onClickRegisterButNotAgree
            // instead of a register callback.
            if (toggleAgree.isOn)
            {
                if (currentACIndex == 0)
                {
                    if (onClickPhoneRegister != null)
                        onClickPhoneRegister(GetUsername());
                }
                else if (currentACIndex == 1)
                {

                    if (onClickEmailRegister != null)
                        onClickEmailRegister(GetUsername());
                }
            }
            else
            {
                if (onClickRegisterButNotAgree != null)
                    onClickRegisterButNotAgree();
            }
        }

        // The click sound plays whether or not validation passed.
        PlayNormalSound();
    }

    public override void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::Show");

        base.Show();

        reg1Anim.SetTrigger("in");

        // Only the index is reset; the step CanvasGroups keep whatever alpha and interactability
        // they had.
        SetStepNum(0);

        // Selects the phone tab. If tab 0 is already current, SetPageInfo returns early, so the
        // field is not cleared on a repeat Show.
        SetPageInfo(0);
    }

    private void PageExit(Action onComplete)
    {
        stepCanvasGroup[currentStepNum].interactable = false;
        stepCanvasGroup[currentStepNum].blocksRaycasts = false;

        stepCanvasGroup[currentStepNum].DoFade(0f, 0.5f).OnComplete(() =>
        {
            if (onComplete != null)
                onComplete();
        });
    }

    /// <summary>
    /// Clears the username and reconfigures the single shared input field. Case 1 sets up email
    /// (255, email validation, CheckEmailUsername) and case 0 sets up phone (8, digits,
    /// CheckTelephoneUsername). Any other number only clears the text and resets Next.
    /// </summary>
    private void GoPage(int num)
    {
        usernameInputfield.text = string.Empty;

        switch (num)
        {
            case 1:
                {
                    usernameTitle.text = "電郵地址";

                    usernameInputfield.InitWord(TouchScreenKeyboardType.EmailAddress, InputField.CharacterValidation.EmailAddress, "輸入你的電郵地址", 255, CheckEmailUsername);

                    usernameInputfield.ActivateInputField();

                    // The tip text is preset to this mode's format message and hidden until a
                    // check finds invalid input.
                    usernameTips.GetComponent<Text>().text = "*請輸入正確的 電郵地址 格式";
                    UsernameTipsOff();
                    break;
                }
            case 0:
                {
                    usernameTitle.text = "手機號碼";
                    usernamePlaceholder.text = "輸入你的手機號碼";

                    usernameInputfield.InitWord(TouchScreenKeyboardType.NumberPad, InputField.CharacterValidation.Digit, "輸入你的手機號碼", 8, CheckTelephoneUsername);

                    usernameInputfield.ActivateInputField();

                    usernameTips.GetComponent<Text>().text = "*請輸入正確的 手機號碼 格式";
                    UsernameTipsOff();
                    break;
                }
            default:
                {
                    break;
                }
        }

        SetFirstPageNextButton(false);
    }

    /// <summary>
    /// Locks input on the current step at once, fades it out over 0.5, then hides its picture and
    /// runs onComplete. currentStepNum is read inside the callback, so changing it during the fade
    /// changes which picture gets hidden.
    /// </summary>
    private void StepExit(Action onComplete)
    {
        stepCanvasGroup[currentStepNum].interactable = false;
        stepCanvasGroup[currentStepNum].blocksRaycasts = false;

        stepCanvasGroup[currentStepNum].DoFade(0f, 0.5f).OnComplete(() =>
        {
            if (stepPic[currentStepNum].activeSelf)
                stepPic[currentStepNum].SetActive(false);

            if (onComplete != null)
                onComplete();
        });
    }

    /// <summary>
    /// The index is set before any component is touched. The step stays non-interactive while
    /// fading in and accepts input only after the fade completes, so taps during the 0.5 fade are
    /// blocked.
    /// </summary>
    private void StepEnter(int num)
    {
        SetStepNum(num);

        stepCanvasGroup[currentStepNum].interactable = false;
        stepCanvasGroup[currentStepNum].blocksRaycasts = false;

        stepPic[currentStepNum].SetActive(true);

        stepCanvasGroup[currentStepNum].DoFade(1f, 0.5f).OnComplete(() =>
        {
            stepCanvasGroup[currentStepNum].interactable = true;
            stepCanvasGroup[currentStepNum].blocksRaycasts = true;
        });
    }

    /// <summary>
    /// Stores the record first so the countdown and guide text are ready, then chains the exit of
    /// the current step and the entry of num. For example, GoStep(1, login) from step 0 fades step
    /// 0 out and then step 1 in, about one second in total.
    /// </summary>
    public void GoStep(int num, VerifyingLogin verifyLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::GoStep");

        SetVerifyLogin(verifyLogin);

        StepExit(() =>
        {
            StepEnter(num);
        });

    }

    /// <summary>
    /// The argument must be non-null, since its by and to are read right after it is stored.
    /// </summary>
    public void SetVerifyLogin(VerifyingLogin verifyLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::SetVerifyLogin");

        this.verifyLogin = verifyLogin;

        // The guide text changes only when both by and to are set and by is "phone" or "email";
        // otherwise the previous text stays.
        if (!string.IsNullOrEmpty(verifyLogin.by) && !string.IsNullOrEmpty(verifyLogin.to))
        {
            if (verifyLogin.by == "phone")
            {
                verifyGuideText.text = $"我們已透過短訊將驗證碼發送到你的手機<color=#115B74>{verifyLogin.to}</color>。\n此驗證碼將會是你用以登入智活無限的密碼。";
            }
            else if (verifyLogin.by == "email")
            {
                verifyGuideText.text = $"我們已發送驗證碼到你的電郵：\n<color=#115B74>{verifyLogin.to}</color>";
            }
        }
    }

    private void SetStepNum(int num)
    {
        currentStepNum = num;
    }

    public string GetUsername()
    {
        return usernameInputfield.text;
    }

    public void UsernameTipsOn(string _error_text = null)
    {
        // A null message keeps the current tip text, such as the one preset by GoPage.
        if (_error_text != null && usernameTips.GetComponent<Text>() != null)
        {
            usernameTips.GetComponent<Text>().text = _error_text;
        }

        usernameTips.SetActive(true);
    }

    public void UsernameTipsOff()
    {
        usernameTips.SetActive(false);
    }

    public void SetFirstPageNextButton(bool _active)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::SetFirstPageNextButton");

        // The button looks active only when input is valid and the agree toggle is on; for
        // example, a valid email with the toggle off still gets the disabled colours. Only colours
        // change, and OnClickNextRegister revalidates on click.
        _active &= toggleAgree.isOn;


        if (_active)
        {
            registerPage1NextImg.color = PublicColor.GenderBackOn;
            registerPage1NextBackImg.color = PublicColor.GenderShadowOn;
        }
        else
        {
            registerPage1NextImg.color = PublicColor.RegisterViewButtonDisable;
            registerPage1NextBackImg.color = PublicColor.RegisterButtonBackDisable;
        }
    }

    public void AgreeToggleOn()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::AgreeToggleOn");

        toggleAgree.image.color = PublicColor.GenderBackOn;

        agreeHint.SetActive(false);
    }

    public void AgreeToggleOff()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::AgreeToggleOff");

        toggleAgree.image.color = PublicColor.GenderBackOff;

        agreeHint.SetActive(true);
    }

    public void ResendOn()
    {
        btnResend.interactable = true;
    }

    public void ResendOff()
    {
        btnResend.interactable = false;
    }

    private void OnTabButtotClick(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::OnTabButtotClick");

        // Any tab tap blocks input on step 0 for WaitConst.Wait0500; the click sound plays only
        // when the tab actually changes.
        stepCanvasGroup[0].interactable = false;

        Wait(WaitConst.Wait0500, () => { stepCanvasGroup[0].interactable = true; });

        if (currentACIndex != index)
        {
            SoundManager.instance.PlayNormalButtonClick();
        }

        SetPageInfo(index);
    }

    private void SetPageInfo(int num)
    {
        // A repeat of the current index does nothing. A negative num switches off the current tab
        // but leaves currentACIndex unchanged.
        if (currentACIndex == num) return;

        if (currentACIndex >= 0)
        {
            acTabButton[currentACIndex].Off();
        }

        if (num >= 0)
        {
            currentACIndex = num;

            acTabButton[currentACIndex].On();

            GoPage(currentACIndex);
        }
    }

    /// <summary>
    /// Only forwards to the injected callback. Leaving happens through OnConfrimBack, which calls
    /// the base OnBack, so the caller decides when to go back.
    /// </summary>
    protected override void OnClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::OnClickBack");

        if (onClickBack != null)
            onClickBack();
    }

    public void OnConfrimBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "RegisterView::OnConfrimBack");

        OnBack();
    }

}
