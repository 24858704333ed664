/*
 * Runs a login verification form in one of two modes. With a pending VerifyingLogin that has a
 * destination, it asks for a six-digit code and offers resend, remove and cancel; otherwise it
 * asks for a new phone number or email address. SetVerifyLogin picks the mode and sets up the
 * input field. Update keeps the resend button's label and interactability in step with
 * next_resend_datetime. OnClickConfirm validates the entry before passing the VerifyingLogin and
 * the raw text to the confirm callback, and errors and the cancel question go through the
 * onPopUpError callback given to Init.
 */
using System;
using PelraVio;
using UnityEngine;
using UnityEngine.UI;

public class VerifyComponent : MonoBehaviour 
{
    public InputField inputField;
    public Text title;
    public Text content;

    public Button backBtn;
    public Button cancelButton;
    public Button confirmButton;
    public Button resendButton;
    public Button removeButton;

    public Text removeText;
    public Text resendText;

    private Action onClickBack;
    private Action<VerifyingLogin> onClickResend;
    private Action<VerifyingLogin> onClickRemove;
    private Action<PopUpVO> onPopUpError;
    private Action<VerifyingLogin, string> onClickConfirm;

    private VerifyingLogin verifyingLogin;
    /// <summary>
    /// Public so the owning view can read which kind of link is being handled.
    /// </summary>
    public PublicEnum.VerifyLoginType verifyLoginType;
    /// <summary>
    /// Selects code-entry mode; it is set by SetVerifyLogin and read on confirm.
    /// </summary>
    private bool hasVerifyLogin = false;

    private void Awake()
    {
        backBtn.onClick.AddListener(OnClickBack);
        cancelButton.onClick.AddListener(OnClickCancel);
        confirmButton.onClick.AddListener(OnClickConfirm);
        resendButton.onClick.AddListener(OnClickResend);
        removeButton.onClick.AddListener(OnClickRemove);
    }

    private void Update()
    {
        // Runs only while a login is set and the resend button is shown. It rewrites resendText
        // every frame, overriding anything SetResend or SetBtnText wrote.
        if (verifyingLogin != null && resendButton.gameObject.activeSelf)
        {
            // When TimeOneEarly holds for the current training time against next_resend_datetime,
            // the label carries TimeOneDifferent's result and the button is disabled. A null
            // next_resend_datetime leaves resend enabled.
            if (verifyingLogin.next_resend_datetime != null && TimeTool.TimeOneEarly(TimeTool.CurrentTimeInTraining, verifyingLogin.next_resend_datetime.Value))
            {
                resendText.text = "<color=#bcbec0>重發驗證碼(" + TimeTool.TimeOneDifferent(TimeTool.CurrentTimeInTraining, verifyingLogin.next_resend_datetime.Value) + ")</color>";
                this.ResendOff();
            }
            else
            {
                resendText.text = "<color=#115b74>重發驗證碼</color>";
                this.ResendOn();
            }
        }
    }

    public void Init(Action onClickBack, Action<VerifyingLogin> onClickResend, Action<VerifyingLogin> onClickRemove, Action<PopUpVO> onPopUpError, Action<VerifyingLogin, string> onClickConfirm)
    {
        this.onClickBack = onClickBack;
        this.onClickResend = onClickResend;
        this.onClickRemove = onClickRemove;
        this.onPopUpError = onPopUpError;
        this.onClickConfirm = onClickConfirm;
    }

    public void SetVerifyLogin(VerifyingLogin verifyingLogin, PublicEnum.VerifyLoginType verifyLoginType)
    {
        this.verifyingLogin = verifyingLogin;
        this.verifyLoginType = verifyLoginType;

        // Code mode needs both a VerifyingLogin and a non-empty destination; a login whose to is
        // empty falls into add mode.
        hasVerifyLogin = verifyingLogin != null && !string.IsNullOrEmpty(verifyingLogin.to);
        if (hasVerifyLogin)
        {
            inputField.keyboardType = TouchScreenKeyboardType.NumberPad;
            inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.Integer;
            inputField.caretBlinkRate = 1f;
            inputField.caretWidth = 5;
            inputField.shouldHideMobileInput = false;
            // Six characters match the code length that OnClickConfirm requires.
            inputField.characterLimit = 6;

            SetTitle(string.Format("驗證{0}", GetLinkType()));
            SetRequest("已發送驗證碼至<color=#115b74>" + verifyingLogin.to + "</color>，\n請輸入你的驗證碼。", "在此輸入驗證碼");

            removeText.text = string.Format("刪除{0}", GetLinkType());

            removeButton.gameObject.SetActive(true);
            resendButton.gameObject.SetActive(true);
            cancelButton.gameObject.SetActive(true);
        }
        else
        {
            // Focuses the field so typing can start at once.
            inputField.ActivateInputField();
            inputField.caretBlinkRate = 1f;
            inputField.caretWidth = 5;
            inputField.shouldHideMobileInput = false;

            SetTitle(string.Format("新增{0}", GetLinkType()));

            removeText.text = string.Empty; ;

            // Only phone and email get input rules and a prompt. Any other type keeps the field's
            // previous settings and text, with an empty link label.
            if (verifyLoginType == PublicEnum.VerifyLoginType.phone)
            {
                inputField.keyboardType = TouchScreenKeyboardType.NumberPad;
                inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.Integer;
                inputField.characterLimit = 8;
                SetRequest("請輸入你的手機號碼，確定後你的手機會收到\n我們發送的短訊，然後進行驗證。", "輸入你的手機號碼");
            }
            else if (verifyLoginType == PublicEnum.VerifyLoginType.email)
            {
                inputField.keyboardType = TouchScreenKeyboardType.EmailAddress;
                inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.EmailAddress;
                inputField.characterLimit = 255;
                SetRequest("請輸入你的電郵地址，確定後你會收到我們\n發送的電郵，然後進行驗證。", "輸入你的電郵地址");
            }

            // Resend, remove and cancel only apply to a pending verification.
            removeButton.gameObject.SetActive(false);
            resendButton.gameObject.SetActive(false);
            cancelButton.gameObject.SetActive(false);
        }
    }

    public void SetTitle(string text)
    {
        title.text = text;
    }

    public void SetRequest(string content_text, string place_holder)
    {
        content.text = content_text;
        // Clears any earlier entry whenever a new prompt is shown.
        inputField.text = string.Empty;
        inputField.placeholder.GetComponent<Text>().text = place_holder;
    }

    public string GetInputValue()
    {
        return inputField.text;
    }

    public void SetResend(bool value)
    {
        resendButton.gameObject.SetActive(value);

        if (value)
        {
            resendText.text = "重新發送";
        }
    }

    public void SetBtnText()
    {
        resendText.text = "重新發送";
    }

    /// <summary>
    /// ResendOn and ResendOff change interactability and label colour together.
    /// </summary>
    public void ResendOn()
    {
        resendButton.interactable = true;
        resendText.color = PublicColor.ResendFocus;
    }

    public void ResendOff()
    {
        resendButton.interactable = false;
        resendText.color = PublicColor.ResendNotFocus;
    }

    private void OnClickConfirm()
    {
        string inputValue = GetInputValue();

        if (hasVerifyLogin)
        {
            int verifyCode = 0;
            // Code mode accepts exactly six characters that parse as an int. The raw string is
            // forwarded, so "012345" keeps its leading zero even though it parses to 12345.
            if (!string.IsNullOrEmpty(inputValue) 
                && inputValue.Length == 6 
                && int.TryParse(inputValue, out verifyCode))
            {
                if (onClickConfirm != null)
                {
                    onClickConfirm(this.verifyingLogin, inputValue);
                }
            }
            else
            {
                if (onPopUpError != null)
                {
                    // Error popups offer a single dismiss button with no callback.
                    onPopUpError(new PopUpVO()
                    {
                        title = "輸入錯誤",
                        message = "請輸入正確的6位數字驗證碼",
                        buttonCallbacks = new ActionStringPair[] {
                            new ActionStringPair(){ name = "確定" },
                        },
                    });
                }
            }
        }
        else
        {
            // Add mode checks the text with IsValue for the current link type.
            if (!string.IsNullOrEmpty(inputValue)
                && inputValue.Length > 0
                && IsValue(inputValue))
            {
                if (onClickConfirm != null)
                {
                    onClickConfirm(this.verifyingLogin, inputValue);
                }
            }
            else 
            {
                if (onPopUpError != null)
                {
                    onPopUpError(new PopUpVO()
                        {
                            title = "輸入錯誤",
                            message = string.Format("請輸入正確{0}", GetLinkType()),
                            buttonCallbacks = new ActionStringPair[] {
                            new ActionStringPair(){ name = "確定" },
                        },
                    });
                }
            }
        }
    }

    private void OnClickBack()
    {
        if (onClickBack != null)
        {
            onClickBack();
        }
    }

    /// <summary>
    /// With a popup callback this asks for confirmation, and only the yes button goes back; without
    /// one it goes back directly.
    /// </summary>
    protected virtual void OnClickCancel()
    {
        if (onPopUpError != null)
        {
            onPopUpError(new PopUpVO()
            {
                message = string.Format("你是否確定稍後認證{0}？", GetLinkType()),
                buttonCallbacks = new ActionStringPair[] {
                    new ActionStringPair(){ name = "是", clickCallback = content =>
                        {
                            OnClickBack();
                        }
                    },
                    new ActionStringPair(){ name = "否" }
                },
            });
        }
        else
        {
            OnClickBack();
        }
    }

    private void OnClickResend()
    {
        if (onClickResend != null)
        {
            onClickResend(verifyingLogin);
        }
    }

    private void OnClickRemove()
    {
        if (onClickRemove != null)
        {
            onClickRemove(verifyingLogin);
        }
    }

    /// <summary>
    /// Any type other than phone is checked as an email address.
    /// </summary>
    private bool IsValue(string inputValue)
    {
        if (verifyLoginType == PublicEnum.VerifyLoginType.phone)
        {
            return Validation.isPhone(inputValue);
        }

        return Validation.isEmail(inputValue);
    }

    /// <summary>
    /// Supplies the noun used in titles, the remove label and error text. An unknown type yields an
    /// empty string, which leaves just the verb.
    /// </summary>
    private string GetLinkType()
    {
        if (verifyLoginType == PublicEnum.VerifyLoginType.phone)
        {
            return "手機號碼";
        }
        else if (verifyLoginType == PublicEnum.VerifyLoginType.email)
        {
            return "電郵地址";
        }
        else
        {
            return string.Empty;
        }
    }
}
