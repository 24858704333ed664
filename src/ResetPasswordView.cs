/*
 * Runs a two-field new-password form. Awake sets both fields to open a custom on-screen password
 * keyboard. When either field finishes editing, it checks its own length and then re-checks the
 * other field. The confirm button passes the stored VerifyingLogin and both texts to the callback
 * given in Init. Until Init runs, onClickConfirm is null and clicking confirm only logs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ResetPasswordView : BaseLoginFlowView
{
	public InputField password;
	public InputField confirm_password;
	public Button confirm_btn;
	public GameObject password_Tips;
	public GameObject comfirm_password_Tips;
	/// <summary>
	/// Set by Init; receives the VerifyingLogin, the password text and the confirmation text, in
	/// that order.
	/// </summary>
	private Action<VerifyingLogin, string, string> onClickConfirm;
	private VerifyingLogin verifyLogin;

	protected override void Awake()
	{
		base.Awake();
		EventTrigger eventTrigger;
		EventTrigger.Entry entry = new EventTrigger.Entry();
		// Both fields get the same setup. Their 20-character cap matches the upper bound in
		// IsPasswordVaild, and the native mobile input line is hidden because text arrives through
		// TouchScreenKeyboardTool.
		password.keyboardType = TouchScreenKeyboardType.EmailAddress;
		password.characterValidation = InputField.CharacterValidation.EmailAddress;
		password.caretBlinkRate = 1f;//游標閃爍頻率
		password.caretWidth = 5;//游標粗度
		password.characterLimit = 20;//文字長度限制
		password.shouldHideMobileInput = true;
		password.onEndEdit.AddListener(CheckPassword);
		password.onValueChanged.AddListener(OnPasswordValueChange);

		eventTrigger = password.gameObject.GetComponent<EventTrigger>();
		if (eventTrigger == null)
		{
			eventTrigger = password.gameObject.AddComponent<EventTrigger>();
		}
		// Existing triggers are cleared before adding, so entries left from the prefab or an
		// earlier Awake do not open the keyboard twice.
		eventTrigger.triggers.Clear();
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.Select;
		entry.callback = new EventTrigger.TriggerEvent();
		// Select and PointerDown both open the keyboard with the field's current text, so it opens
		// on a tap or on focus from navigation.
		entry.callback.AddListener((eventData) => { TouchScreenKeyboardTool.OpenPassword(password.text, TouchScreenKeyboardType.EmailAddress, false, false, false, false, "輸入新密碼（6 至 20 個字元）"); });
		eventTrigger.triggers.Add(entry);
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback = new EventTrigger.TriggerEvent();
		entry.callback.AddListener((eventData) => { TouchScreenKeyboardTool.OpenPassword(password.text, TouchScreenKeyboardType.EmailAddress, false, false, false, false, "輸入新密碼（6 至 20 個字元）"); });
		eventTrigger.triggers.Add(entry);


		confirm_password.keyboardType = TouchScreenKeyboardType.EmailAddress;
		confirm_password.characterValidation = InputField.CharacterValidation.EmailAddress;
		confirm_password.caretBlinkRate = 1f;//游標閃爍頻率
		confirm_password.caretWidth = 5;//游標粗度
		confirm_password.characterLimit = 20;//文字長度限制
		confirm_password.shouldHideMobileInput = true;
		confirm_password.onEndEdit.AddListener(CheckPasswordConfirm);
		confirm_password.onValueChanged.AddListener(OnPasswordValueChange);

		eventTrigger = confirm_password.gameObject.GetComponent<EventTrigger>();
		if (eventTrigger == null)
		{
			eventTrigger = confirm_password.gameObject.AddComponent<EventTrigger>();
		}
		eventTrigger.triggers.Clear();
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.Select;
		entry.callback = new EventTrigger.TriggerEvent();
		// Same setup as the password field, but the keyboard is seeded with the confirmation text.
		entry.callback.AddListener((eventData) => { TouchScreenKeyboardTool.OpenPassword(confirm_password.text, TouchScreenKeyboardType.EmailAddress, false, false, false, false, "輸入新密碼（6 至 20 個字元）"); });
		eventTrigger.triggers.Add(entry);
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback = new EventTrigger.TriggerEvent();
		entry.callback.AddListener((eventData) => { TouchScreenKeyboardTool.OpenPassword(confirm_password.text, TouchScreenKeyboardType.EmailAddress, false, false, false, false, "輸入新密碼（6 至 20 個字元）"); });
		eventTrigger.triggers.Add(entry);

		confirm_btn.onClick.AddListener(OnClickConfirm);
	}

	public void Init(VerifyingLogin verifyLogin, Action onBack, Action<VerifyingLogin, string, string> onClickConfirm)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "ResetPasswordView::Init");

		this.verifyLogin = verifyLogin;
		// The inherited Init(Action) stores the back handler; verifyLogin is set before it and
		// onClickConfirm after it.
		Init(onBack);
		this.onClickConfirm = onClickConfirm;
	}


	private void OnClickConfirm()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "ResetPasswordView::OnClickConfirm");

		if (onClickConfirm != null)
		{
			onClickConfirm(verifyLogin, GetPassword(), GetPasswordConfirm());
		}
	}

	/// <summary>
	/// Entry point for onEndEdit; passing true lets this check trigger one re-check of the
	/// confirmation field.
	/// </summary>
	private void CheckPassword(string value)
	{
		CheckPassword(value, true);
	}

	/// <summary>
	/// Shows the tip only for non-empty text outside 6 to 20 characters; empty text hides it. For
	/// example, "abc" has length 3, so PasswordTipsOn runs. The cross-call passes false so the two
	/// checks do not call each other endlessly.
	/// </summary>
	private void CheckPassword(string value, bool needToCheckAllField)
	{
		bool isValid = IsPasswordVaild(value);
		if (string.IsNullOrEmpty(value))
		{
			PasswordTipsOff();
		}
		else if (isValid)
		{
			PasswordTipsOff();
		}
		else
		{
			PasswordTipsOn();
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

	/// <summary>
	/// Mirrors CheckPassword for the confirmation field; it tests only length, not whether it
	/// equals the password.
	/// </summary>
	private void CheckPasswordConfirm(string value, bool needToCheckAllField)
	{
		bool isValid = IsPasswordVaild(value);
		if (string.IsNullOrEmpty(value))
		{
			PasswordConfirmTipsOff();
		}
		else if (isValid)
		{
			PasswordConfirmTipsOff();
		}
		else
		{
			PasswordConfirmTipsOn();
		}

		if (needToCheckAllField)
		{
			CheckPassword(GetPassword(), false);
		}
	}

	/// <summary>
	/// Valid when 6 &lt;= length &lt;= 20; a length of 6 passes, 5 fails.
	/// </summary>
	private bool IsPasswordVaild(string value)
	{
		if(value.Length < 6 || value.Length > 20)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Both fields share this handler, pushing every edit to the keyboard tool so its text stays in
	/// sync.
	/// </summary>
	private void OnPasswordValueChange(string text)
	{
		TouchScreenKeyboardTool.UpdatePasswordText(text);
	}

	private string GetPasswordConfirm()
	{
		return confirm_password.text;
	}

	private string GetPassword()
	{
		return password.text;
	}

	public void PasswordTipsOn()
	{
		password_Tips.SetActive(true);
	}

	public void PasswordTipsOff()
	{
		password_Tips.SetActive(false);
	}

	public void PasswordConfirmTipsOn()
	{
		comfirm_password_Tips.SetActive(true);
	}

	public void PasswordConfirmTipsOff()
	{
		comfirm_password_Tips.SetActive(false);
	}
}
