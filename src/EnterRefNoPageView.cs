/*
 * Login-flow page where staff enter a case number. The old-user button requires non-empty text and
 * passes it to onClickOldUser, while the new-user button fires onClickNewUser with no checks.
 * SetOTUserName shows the staff account name in coloured rich text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EnterRefNoPageView : BaseLoginFlowView
{
    public InputField inputField;
    public Text txtWarning;
    public Text txtOTStaffNo;
    public Button btnOldUser;
    public Button btnNewUser;

    private Action<string> onClickOldUser;
    private Action onClickNewUser;

    protected override void Awake()
    {
        base.Awake();
        // The field uses the email-address keyboard and validation with a 255 limit. Its end-edit
        // handler is empty, so input is checked only on the old-user click.
        inputField.InitWord(TouchScreenKeyboardType.EmailAddress, InputField.CharacterValidation.EmailAddress, "請輸入個案編號", 255, () => { }, null);
        btnOldUser.onClick.AddListener(OnClickOldUser);
        btnNewUser.onClick.AddListener(OnClickNewUser);
    }

    public void Init(Action<string> onClickOldUser, Action onClickNewUser, Action onBack)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EnterRefNoPageView::Init");
        }
        this.onClickOldUser = onClickOldUser;
        this.onClickNewUser = onClickNewUser;
        // The back callback is handled by the base Init of BaseLoginFlowView.
        Init(onBack);
    }

    public void SetOTUserName(string otUserName)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EnterRefNoPageView::SetOTUserName");
        }
        txtOTStaffNo.text = string.Format("職員帳號：<color=#115B74FF>{0}</color>", otUserName);
    }

    void OnClickNewUser()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EnterRefNoPageView::OnClickNewUser");
        }
        SoundManager.instance.PlayNormalButtonClick();

        if (onClickNewUser != null) {
            onClickNewUser();
        }
    }
    
    /// <summary>
    /// The click sound plays even when validation then fails.
    /// </summary>
    void OnClickOldUser()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EnterRefNoPageView::OnClickOldUser");
        }
        SoundManager.instance.PlayNormalButtonClick();

        // Only empty text is rejected; any non-empty value is passed on as entered.
        if (string.IsNullOrEmpty(inputField.text))
        {
            txtWarning.gameObject.SetActive(true);
        }
        else
        {
            txtWarning.gameObject.SetActive(false);

            if (onClickOldUser != null) {
                onClickOldUser(inputField.text);
            }
        }
    }
}
