/*
 * A pop-up form that collects first and last name, a birth date typed as separate day, month and
 * year, gender and education level into an EditProfileVO supplied by the caller. SetEditProfileVO
 * must run before the user edits anything, because the end-edit, gender and dropdown handlers
 * write into that object. While editing, each handler shows or hides a warning tip for its field
 * and moves focus to the next empty field. The full validation runs only on confirm, in
 * ConfirmCheckData, and its pass/fail result is passed to the confirm callback together with the
 * object. Skip reports false and closes the pop-up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 教育程度、性別、基本資料頁面
/// </summary>
public class PresonalInfoView : PopUpBaseView
{
	#region Serializable Field
	public Button btnConfirm;
	public Button btnSkip;
	public InputField firstNameField;
	public InputField lastNameField;
	public InputField dayField;
	public InputField monthField;
	public InputField yearField;
	public Button maleButton;
	public Button femaleButton;
	public Image maleButtonBack;
	public Image femaleButtonBack;
	public Text maleText;
	public Text femaleText;
	public Dropdown educationLeveDropdown;
    public GameObject firstnameTips;
    public GameObject lastnameTips;
    public GameObject birthdayTips;
    public GameObject genderTips;
    public GameObject elTips;
	#endregion

	EditProfileVO editProfileVO;
	/// <summary>
	/// Maps dropdown positions to el_id values. Index 0 is the prompt entry and index i+1 holds
	/// educationOption[i], so dropdown index 2 stands for el_id 13. The same el_id values, minus
	/// one, index the labels in PublicString.EducationalLevel.
	/// </summary>
	int[] educationOption = new int[] {1,13,14,11,12};

	/// <summary>
	/// Set by Init. Skip is always called with false; confirm receives the profile object and the
	/// result of ConfirmCheckData.
	/// </summary>
	System.Action<bool> onClickSkip;
	System.Action<EditProfileVO,bool> onClickConfirm;

	/// <summary>
	/// Wires every button, field and dropdown once, and builds the dropdown options in the order
	/// that educationOption expects.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		btnConfirm.onClick.AddListener (OnClickConfirm);
		btnSkip.onClick.AddListener (OnClickSkip);
		// The name fields get the default keyboard and no character validation. The date fields
		// get the number pad with integer validation, and 2, 2 and 4 are passed for day, month and
		// year.
		firstNameField.InitWord (TouchScreenKeyboardType.Default, InputField.CharacterValidation.None, "輸入名字", 20, OnFirstNameEndEdit);
		lastNameField.InitWord (TouchScreenKeyboardType.Default, InputField.CharacterValidation.None, "輸入姓氏", 20, OnLastNameEndEdit);
		dayField.InitWord (TouchScreenKeyboardType.NumberPad, InputField.CharacterValidation.Integer, "輸入日期", 2, OnDayEndEdit);
		monthField.InitWord (TouchScreenKeyboardType.NumberPad, InputField.CharacterValidation.Integer, "輸入月份", 2, OnMonthEndEdit);
		yearField.InitWord (TouchScreenKeyboardType.NumberPad, InputField.CharacterValidation.Integer, "輸入年份", 4, OnYearEndEdit);
		maleButton.onClick.AddListener (OnClickMale);
		femaleButton.onClick.AddListener (OnClickFemale);
		educationLeveDropdown.onValueChanged.AddListener (OnDropDownValueChange);

		// The prompt goes first so that dropdown value 0 means "nothing chosen"; the five labels
		// follow in educationOption order.
		var _options = new List<string> ();
		_options.Add ("請選擇教育程度");
		for(int i=0;i<educationOption.Length;i++)
		{
			// Labels are indexed by el_id - 1, so el_id 1 reads EducationalLevel[0] and el_id 14
			// reads EducationalLevel[13].
			_options.Add(PublicString.EducationalLevel[educationOption[i]-1]);
		}
		educationLeveDropdown.AddOptions (_options);
	}

	/// <summary>
	/// Keeps the object that later handlers write into and copies its values into the UI. An empty
	/// name leaves the field text unchanged, and a gender other than "M" or "F" leaves both gender
	/// buttons as they are.
	/// </summary>
	public void SetEditProfileVO(EditProfileVO editProfileVO)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::SetEditProfileVO");
		}
		this.editProfileVO = editProfileVO;
		if (!string.IsNullOrEmpty (editProfileVO.firstname)) {
			firstNameField.text = editProfileVO.firstname;
		}
		if (!string.IsNullOrEmpty (editProfileVO.lastname)) {
			lastNameField.text = editProfileVO.lastname;
		}
		if (editProfileVO.gender == "M") {
			MaleActive ();
		} else if (editProfileVO.gender == "F") {
			FemaleActive ();
		}
		if (editProfileVO.birthdate != null) {
			dayField.text = editProfileVO.birthdate.Value.Day.ToString();
			monthField.text = editProfileVO.birthdate.Value.Month.ToString();
			yearField.text = editProfileVO.birthdate.Value.Year.ToString();
		}
		// Stays 0, the prompt entry, when el_id is null or not in educationOption. For example,
		// el_id 14 matches i = 2, which gives index 3.
		int _index = 0;
		if (editProfileVO.el_id != null) {
			for (int i = 0; i < educationOption.Length; i++) {
				if (educationOption [i] == editProfileVO.el_id.Value) {
					_index = i + 1;
					break;
				}
			}
		}
		// Assigning a different value makes the Dropdown raise onValueChanged, which runs
		// OnDropDownValueChange; landing on index 0 therefore shows the education tip.
		educationLeveDropdown.value = _index;
		educationLeveDropdown.RefreshShownValue ();
	}

	/// <summary>
	/// Hands the close and release callbacks to the base Init, then stores the skip and confirm
	/// callbacks.
	/// </summary>
	public void Init(System.Action<bool> onClickSkip,Action<PopUpBaseView> onClose,Action<PopUpBaseView> onGameObjectReleas,System.Action<EditProfileVO,bool> onClickConfirm)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::Init");
		}
		Init (onClose, onGameObjectReleas);
		this.onClickConfirm = onClickConfirm;
		this.onClickSkip = onClickSkip;
	}

	private void OnClickConfirm()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnClickConfirm");
		}
		// ConfirmCheckData runs while the argument is evaluated, copying the fields into the
		// object and setting every tip. If no confirm callback is set, no validation runs. The
		// view does not close itself here; the callback acts on the result.
		if(onClickConfirm != null)
			onClickConfirm (editProfileVO,ConfirmCheckData());
	}

	private void OnClickSkip()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnClickSkip");
		}
		// Reports false, then closes with no completion action.
		if(onClickSkip != null)
			onClickSkip (false);
		Close (null);
	}

	private void OnFirstNameEndEdit()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnFirstNameEndEdit");
		}
		// Focus moves on first; after that the typed name is copied into the object.
		CallNextInputField (firstNameField);
		editProfileVO.firstname = GetFirstname ();
		// An empty name hides the tip here; only ConfirmCheckData flags an empty name.
		if (string.IsNullOrEmpty (editProfileVO.firstname) || (editProfileVO.firstname.Length >= 1 && editProfileVO.firstname.Length <= 20)) {
			FirstnameTipsOff ();
		} else {
			FirstnameTipsOn ();
		}
	}

	private void OnLastNameEndEdit()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnLastNameEndEdit");
		}
		// This check reads the lastname already held in editProfileVO. The field text is copied
		// there only by ConfirmCheckData.
		CallNextInputField (lastNameField);
		if (string.IsNullOrEmpty (editProfileVO.lastname) || (editProfileVO.lastname.Length >= 1 && editProfileVO.lastname.Length <= 20)) {
			LastNameTipsOff ();
		} else {
			LastNameTipsOn ();
		}
	}

	private void OnDayEndEdit()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnDayEndEdit");
		}
		// All three date handlers share one birthday tip, so the field edited last decides whether
		// it shows. Text that cannot be parsed reads as 0 and shows the tip.
		CallNextInputField (dayField);
		var _day = GetDay ();
		// Accepts 1 to 31 whatever the month; ConfirmCheckData applies the real month length.
		if (_day > 0 && _day <= 31) {
			BirthdayTipsOff ();
		} else {
			BirthdayTipsOn ();
		}
	}

	private void OnMonthEndEdit()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View))
		{
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnMonthEndEdit");
		}
		CallNextInputField (monthField);
		var _month = GetMonth ();
		if (_month > 0 && _month <= 12) {
			BirthdayTipsOff ();
		} else {
			BirthdayTipsOn ();
		}
	}

	private void OnYearEndEdit()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnYearEndEdit");
		}
		CallNextInputField (yearField);
		var _year = GetYear ();
		// Accepts 1901 through the current year.
		if (_year > 1900 && _year <= DateTime.Now.Year) {
			BirthdayTipsOff ();
		} else {
			BirthdayTipsOn ();
		}
	}

	private void OnDropDownValueChange(int value)
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnDropDownValueChange");
		}
		// Reads the dropdown's own value rather than the argument. Index 0 shows the tip but
		// leaves any earlier el_id in place.
		if (educationLeveDropdown.value > 0)
		{
			editProfileVO.el_id = educationOption [educationLeveDropdown.value - 1];
			ELTipsOff ();
		} else
		{
			ELTipsOn ();
		}
	}

	/// <summary>
	/// 呼叫下一個沒有輸入資料的 InputField
	/// </summary>
	private void CallNextInputField(InputField current_field)
	{
		// Runs only after a non-empty entry. It checks last name, first name, year, month and day
		// in that order, skips the field just edited, and focuses the first empty one. For
		// example, finishing the first name while the last name is filled and the year is empty
		// moves focus to the year.
		if (current_field.text.Length > 0) {
			if (current_field != lastNameField) {
				if (lastNameField.text.Length == 0) {
					lastNameField.Select ();
					lastNameField.ActivateInputField ();
					return;
				}
			}
			if (current_field != firstNameField) {
				if (firstNameField.text.Length == 0) 
				{
					firstNameField.Select ();
					firstNameField.ActivateInputField ();
					return;
				}
			}
			if (current_field != yearField) {
				if (yearField.text.Length == 0) 
				{
					yearField.Select ();
					yearField.ActivateInputField ();
					return;
				}
			}
			if (current_field != monthField) {
				if (monthField.text.Length == 0) 
				{
					monthField.Select ();
					monthField.ActivateInputField ();
					return;
				}
			}
			if (current_field != dayField) {
				if (dayField.text.Length == 0) 
				{
					dayField.Select ();
					dayField.ActivateInputField ();
					return;
				}
			}
		}
	}

	/// <summary>
	/// 確認輸入資料是否正確
	/// </summary>
	private bool ConfirmCheckData()
	{
		// Each section runs even after an earlier failure, so every invalid field shows its tip at
		// the same time; any single failure makes the result false. A name passes when it is
		// non-empty and at most 20 characters long.
		var _success = true;
		//firstname
		editProfileVO.firstname = GetFirstname ();
		if (!string.IsNullOrEmpty (editProfileVO.firstname) && (editProfileVO.firstname.Length >= 1 && editProfileVO.firstname.Length <= 20)) {
			FirstnameTipsOff ();
		} else
		{
			FirstnameTipsOn ();
			_success = false;
		}
		//lastname
		editProfileVO.lastname = GetLastname ();
		if (!string.IsNullOrEmpty (editProfileVO.lastname) && (editProfileVO.lastname.Length >= 1 && editProfileVO.lastname.Length <= 20)) {
			LastNameTipsOff ();
		} else
		{
			LastNameTipsOn ();
			_success = false;
		}
		//gender
		if (string.IsNullOrEmpty (editProfileVO.gender))
		{
			// Gender is not read from the UI here. Only the gender buttons or the loaded object
			// set it.
			GenderTipsOn ();
			_success = false;
		} else
		{
			GenderTipsOff ();
		}
		//day
		var _day = GetDay ();
		//month
		var _month = GetMonth ();
		//year
		var _year = GetYear ();
        // Passes years 1900 through the year before the current one. The month is checked before
        // DaysInMonth, which throws for a month outside 1–12. Days are checked against the real
        // month length, so 2001-02-29 fails and 2000-02-29 passes. The birthdate is written only
        // when all three parts pass; on failure the old value stays.
        if (_year >= 1900 && _year < DateTime.Now.Year)
        {
            if (_month >= 1 && _month <= 12)
            {
                if (_day > 0 && _day <= DateTime.DaysInMonth(_year, _month))
                {
                    editProfileVO.birthdate = new DateTime(_year, _month, _day);
                    BirthdayTipsOff();
                }
                else
                {
                    BirthdayTipsOn();
                    _success = false;
                }
            } else
            {
                BirthdayTipsOn ();
                _success = false;
            }
        } else
        {
            BirthdayTipsOn ();
            _success = false;
        }
		//education level
		if (educationLeveDropdown.value > 0)
		{
			editProfileVO.el_id = educationOption [educationLeveDropdown.value - 1];
			ELTipsOff ();
		}
		else
		{
			// Unlike OnDropDownValueChange, choosing the prompt here clears el_id.
			editProfileVO.el_id = null;
			ELTipsOn ();
			_success = false;
		}

		return _success;
	}

	public string GetFirstname()
	{
		return firstNameField.text;
	}

	public string GetLastname()
	{
		return lastNameField.text;
	}

	public int GetDay()
	{
		// When TryParse fails it leaves 0, and every range check rejects 0.
		int _result = 0;
		int.TryParse (dayField.text, out _result);
		return _result;
	}

	public int GetMonth()
	{
		int _result = 0;
		int.TryParse (monthField.text, out _result);
		return _result;
	}

	public int GetYear()
	{
		int _result = 0;
		int.TryParse (yearField.text, out _result);
		return _result;
	}
		
	/// <summary>
	/// Changes colours only: male is highlighted and female reset. The gender value is set by the
	/// click handlers.
	/// </summary>
	public void MaleActive()
	{
		maleButton.targetGraphic.color = PublicColor.HighlightedButtonBg;
		maleButtonBack.color = PublicColor.HighlightedButtonFront;
		maleText.color = PublicColor.HighlightedText;
		femaleButton.targetGraphic.color = PublicColor.NormalButtonBg;
		femaleButtonBack.color = PublicColor.NormalButtonFornt;
		femaleText.color = PublicColor.NormalText;
	}

	public void FemaleActive()
	{
		femaleButton.targetGraphic.color = PublicColor.HighlightedButtonBg;
		femaleButtonBack.color = PublicColor.HighlightedButtonFront;
		femaleText.color = PublicColor.HighlightedText;
		maleButton.targetGraphic.color = PublicColor.NormalButtonBg;
		maleButtonBack.color = PublicColor.NormalButtonFornt;
		maleText.color = PublicColor.NormalText;
	}

	/// <summary>
	/// Returns the dropdown index, not the el_id; 0 means the prompt is selected.
	/// </summary>
	public int GetEducationLevel()
	{
		return educationLeveDropdown.value;
	}

    /// <summary>
    /// Each On/Off pair toggles one warning object; On means that field failed its check.
    /// </summary>
    public void FirstnameTipsOn()
    {
        firstnameTips.SetActive(true);
    }

    public void FirstnameTipsOff()
    {
        firstnameTips.SetActive(false);
    }

    public void LastNameTipsOn()
    {
        lastnameTips.SetActive(true);
    }

    public void LastNameTipsOff()
    {
        lastnameTips.SetActive(false);
    }

    public void BirthdayTipsOn()
    {
        birthdayTips.SetActive(true);
    }

    public void BirthdayTipsOff()
    {
        birthdayTips.SetActive(false);
    }

    public void GenderTipsOn()
    {
        genderTips.SetActive(true);
    }

    public void GenderTipsOff()
    {
        genderTips.SetActive(false);
    }

    public void ELTipsOn()
    {
        elTips.SetActive(true);
    }

    public void ELTipsOff()
    {
        elTips.SetActive(false);
    }

	private void OnClickMale()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnClickMale");
		}
		PlayNormalButtonSound ();
		// Stores the code that ConfirmCheckData accepts as a chosen gender, so its tip is hidden
		// at once.
		editProfileVO.gender = "M";
		MaleActive ();
		GenderTipsOff ();
	}

	private void OnClickFemale()
	{
		if (Debugger.IsShowLog (Debugger.LogType.View)) {
			Debugger.Log (Debugger.LogType.View, "PresonalInfoView::OnClickFemale");
		}
		PlayNormalButtonSound ();
		editProfileVO.gender = "F";
		FemaleActive ();
		GenderTipsOff ();
	}

	/// <summary>
	/// Blocks input on the whole pop-up while the click sound plays. The Wait callback turns input
	/// back on after WaitConst.Wait0783.
	/// </summary>
	private void PlayNormalButtonSound(){
		rootCanvasGroup.interactable = false;
		SoundManager.instance.PlayNormalButtonClick ();
        Wait(WaitConst.Wait0783, () => { rootCanvasGroup.interactable = true; });
	}
}
