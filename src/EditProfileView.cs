/*
 * Drives a profile-editing screen in which the user enters first and last name, birth day, month
 * and year, gender and education level. SetEditProfileVO must run before Open, because Open fills
 * the widgets from the stored original and every edit writes into a separate clone. Each end-edit,
 * button or dropdown event funnels into CheckData, which copies the widget values into the clone
 * and toggles one warning object per field. Leaving compares the clone with the original and asks
 * for confirmation through onNeedConfirm when they differ. Saving passes the clone to
 * onClickChange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EditProfileView : BaseView
{
    #region public
    public CanvasGroup rootCanvasGroup = null;
    public Animator animator = null;
    public RectTransform scrollTransform = null;
    public Button returnButton = null;
    public Button backButton = null;
    public Button changeButton = null;
    public InputField firstNameField = null;
    public InputField lastNameField = null;
    public InputField dayField = null;
    public InputField monthField = null;
    public InputField yearField = null;
    public Button maleButton = null;
    public Button femaleButton = null;
    public Image maleButtonBack = null;
    public Image femaleButtonBack = null;
    public Text maleText = null;
    public Text femaleText = null;
    public Dropdown educationLeveDropdown = null;
    public GameObject firstnameTips = null;
    public GameObject lastnameTips = null;
    public GameObject birthdayTips = null;
    public GameObject genderTips = null;
    public GameObject elTips = null;
    #endregion

    #region field
    /// <summary>
    /// Original profile as handed in, read by Open to fill the widgets and by OnClickBack as the
    /// reference for detecting changes.
    /// </summary>
    private EditProfileVO editProfileVO;
    /// <summary>
    /// Working copy that CheckData and the gender buttons update; it is what gets compared on back
    /// and sent on change.
    /// </summary>
    private EditProfileVO editedProfileVO;

    private Action onBack;
    private Action<PopUpVO> onNeedConfirm;
    private Action<EditProfileVO> onClickChange;

    /// <summary>
    /// Education ids in the order they appear in the dropdown after its placeholder entry, so
    /// dropdown value v maps to educationOption[v - 1]; for example, value 3 means id 14.
    /// </summary>
    private int[] educationOption = new int[]
    {
        1,
        13,
        14,
        11,
        12
    };
    #endregion

    #region unity stuff
    /// <summary>
    /// Wires buttons and fields, then builds the dropdown list once. Element 0 is a placeholder
    /// prompt, so the real options occupy indices 1 to 5.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Both the return and back buttons share the same exit path, including the unsaved-changes
        // check.
        returnButton.onClick.AddListener(OnClickBack);
        backButton.onClick.AddListener(OnClickBack);
        changeButton.onClick.AddListener(OnClickChange);

        // Names are initialised with a length of 20, which matches the 1 to 20 range that
        // CheckData accepts.
        firstNameField.InitWord(TouchScreenKeyboardType.Default, InputField.CharacterValidation.None, "輸入名字", 20, OnFirstNameEndEdit, null);
        lastNameField.InitWord(TouchScreenKeyboardType.Default, InputField.CharacterValidation.None, "輸入姓氏", 20, OnLastNameEndEdit, null);

        dayField.InitWord(TouchScreenKeyboardType.NumberPad, InputField.CharacterValidation.Integer, "輸入日期", 2, OnDayEndEdit, null);
        monthField.InitWord(TouchScreenKeyboardType.NumberPad, InputField.CharacterValidation.Integer, "輸入月份", 2, OnMonthEndEdit, null);
        yearField.InitWord(TouchScreenKeyboardType.NumberPad, InputField.CharacterValidation.Integer, "輸入年份", 4, OnYearEndEdit, null);

        maleButton.onClick.AddListener(OnClickMale);
        femaleButton.onClick.AddListener(OnClickFemale);
        educationLeveDropdown.onValueChanged.AddListener(OnDropDownValueChange);

        List<string> list = new List<string>();
        list.Add("請選擇教育程度");
        for (var i = 0; i < educationOption.Length; i++)
        {
            // EducationalLevel is indexed by id minus one, so id 13 reads element 12.
            list.Add(PublicString.EducationalLevel[educationOption[i]-1]);
        }
        educationLeveDropdown.AddOptions(list);
    }
    #endregion

    #region public method
    /// <summary>
    /// Stores the three callbacks. Each one is null-checked before it is called, so any of them may
    /// be omitted.
    /// </summary>
    public void Init(Action onBack, Action<PopUpVO> onNeedConfirm, Action<EditProfileVO> onClickChange)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::Init");
        }
        this.onBack = onBack;
        this.onNeedConfirm = onNeedConfirm;
        this.onClickChange = onClickChange;
    }

    public void SetEditProfileVO(EditProfileVO editProfileVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::SetEditProfileVO");
        }
        this.editProfileVO = editProfileVO;
        // The clone keeps edits separate from the original, so OnClickBack can tell whether
        // anything changed.
        this.editedProfileVO = editProfileVO.Clone();
    }

    /// <summary>
    /// Shows the view and copies the original's values into the widgets, then runs CheckData so the
    /// warnings and the working copy match what is displayed.
    /// </summary>
    public void Open()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::Open");
        }
        In();

        // Empty or null names leave whatever text the field already holds.
        if (!string.IsNullOrEmpty(editProfileVO.firstname)) firstNameField.text = editProfileVO.firstname;
        if (!string.IsNullOrEmpty(editProfileVO.lastname)) lastNameField.text = editProfileVO.lastname;
        // Gender is shown only through button colours. Values other than "M" or "F" highlight
        // neither button.
        if (editProfileVO.gender == "M")
        {
            MaleActive();
        }
        else if (editProfileVO.gender == "F")
        {
            FemaleActive();
        }
        if (editProfileVO.birthdate.HasValue)
        {
            dayField.text = editProfileVO.birthdate.Value.Day.ToString();
            monthField.text = editProfileVO.birthdate.Value.Month.ToString();
            yearField.text = editProfileVO.birthdate.Value.Year.ToString();
        }

        // Defaults to 0, the placeholder, when there is no el_id or the id is not in
        // educationOption.
        var value = 0;
        if (editProfileVO.el_id.HasValue)
        {
            for (var i = 0; i < educationOption.Length; i++)
            {
                if (educationOption[i] == editProfileVO.el_id.Value)
                {
                    // Adds one to skip the placeholder; for example, el_id 11 at array index 3
                    // becomes dropdown value 4.
                    value = i + 1;
                    break;
                }
            }
        }
        educationLeveDropdown.value = value;
        // Setting value from code may not redraw the caption, so the shown label is refreshed
        // explicitly.
        educationLeveDropdown.RefreshShownValue();

        CheckData();
    }

    /// <summary>
    /// Hides the view immediately: it makes it transparent and jumps the animator to the end of the
    /// "Out" state at normalized time 1, with no fade.
    /// </summary>
    public void Close()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::Close");
        }
        rootCanvasGroup.alpha = 0;
        animator.Play("Out", 0, 1f);
    }

    private void In()
    {
        rootCanvasGroup.alpha = 1;
        animator.SetTrigger("in");
    }

    /// <summary>
    /// Starts the exit animation and only makes the group transparent after the Wait1000 delay, so
    /// the animation can play visibly first.
    /// </summary>
    public void Out()
    {
        animator.SetTrigger("out");
        Wait(WaitConst.Wait1000, () => {
            rootCanvasGroup.alpha = 0;
        });
    }

    private void OnBack()
    {
        Out();
        if (onBack != null) onBack();
    }

    /// <summary>
    /// Exits directly, with a click sound, when the working copy equals the original. Otherwise it
    /// asks through onNeedConfirm, whose "是" button exits and whose "否" button only dismisses.
    /// </summary>
    private void OnClickBack()
    {
        if (editedProfileVO.Equals(editProfileVO))
        {
            OnBack();
            PlayOtherButtonSound();
        }
        else
        {
            // Nothing happens on a changed profile if no confirm handler was given.
            if (onNeedConfirm != null) onNeedConfirm(new PopUpVO {
                message = "你是否確認放棄變更？",
                buttonCallbacks = new ActionStringPair[] {
                    new ActionStringPair {
                        name = "是",
                        clickCallback = (content) => { OnBack(); }
                    },
                    new ActionStringPair {
                        name = "否",
                    },
                },
            });
        }
    }
    #endregion

    #region event
    /// <summary>
    /// Passes the working copy as CheckData last left it. No validation is enforced here, so values
    /// with active warnings are sent as they are.
    /// </summary>
    private void OnClickChange()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::OnClickChange");
        }
        if (onClickChange != null) onClickChange(editedProfileVO);
    }

    private void OnFirstNameEndEdit()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::OnFirstNameEndEdit");
        }
        // Focus is moved before CheckData, so validation runs after the next field is activated.
        CallNextInputField(firstNameField);
        CheckData();
    }

    private void OnLastNameEndEdit()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::OnLastNameEndEdit");
        }
        CallNextInputField(lastNameField);
        CheckData();
    }

    private void OnDayEndEdit()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::OnDayEndEdit");
        }
        CallNextInputField(dayField);
        CheckData();
    }

    private void OnMonthEndEdit()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::OnMonthEndEdit");
        }
        CallNextInputField(monthField);
        CheckData();
    }

    private void OnYearEndEdit()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::OnYearEndEdit");
        }
        CallNextInputField(yearField);
        CheckData();
    }

    private void OnDropDownValueChange(int value)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::OnDropDownValueChange");
        }
        CheckData();
    }
    #endregion
    
    #region helper
    /// <summary>
    /// Focuses the first empty field in the fixed order last name, first name, year, month, day,
    /// skipping the field just edited. It does nothing when the edited field is empty or every
    /// other field is filled. For example, finishing the first name with the last name filled and
    /// the year empty focuses the year.
    /// </summary>
    private void CallNextInputField(InputField current_field)
    {
        if (current_field.text.Length > 0)
        {
            if (current_field != lastNameField && lastNameField.text.Length == 0)
            {
                lastNameField.Select();
                lastNameField.ActivateInputField();
            }
            else if (current_field != firstNameField && firstNameField.text.Length == 0)
            {
                firstNameField.Select();
                firstNameField.ActivateInputField();
            }
            else if (current_field != yearField && yearField.text.Length == 0)
            {
                yearField.Select();
                yearField.ActivateInputField();
            }
            else if (current_field != monthField && monthField.text.Length == 0)
            {
                monthField.Select();
                monthField.ActivateInputField();
            }
            else if (current_field != dayField && dayField.text.Length == 0)
            {
                dayField.Select();
                dayField.ActivateInputField();
            }
            return;
        }
    }

    /// <summary>
    /// Copies widget values into editedProfileVO and shows or hides each warning. It runs after
    /// every edit and on Open.
    /// </summary>
    private void CheckData()
    {
        editedProfileVO.firstname = GetFirstname();
        // A name is valid when it has 1 to 20 characters; the empty case fails the IsNullOrEmpty
        // test.
        if (!string.IsNullOrEmpty(editedProfileVO.firstname) && editedProfileVO.firstname.Length >= 1 && editedProfileVO.firstname.Length <= 20)
        {
            FirstnameTipsOff();
        }
        else
        {
            FirstnameTipsOn();
        }

        editedProfileVO.lastname = GetLastname();
        if (!string.IsNullOrEmpty(editedProfileVO.lastname) && editedProfileVO.lastname.Length >= 1 && editedProfileVO.lastname.Length <= 20)
        {
            LastNameTipsOff();
        }
        else
        {
            LastNameTipsOn();
        }

        // Gender is not read from the widgets here; it is set by OnClickMale and OnClickFemale or
        // inherited from the clone.
        if (string.IsNullOrEmpty(editedProfileVO.gender))
        {
            GenderTipsOn();
        }
        else
        {
            GenderTipsOff();
        }

        // Unparsable or empty fields read as 0, which fails the range checks below.
        var day = GetDay();
        var month = GetMonth();
        var year = GetYear();
        // Accepts years from 1900 up to, but not including, the current year, and checks the day
        // against the real month length. For example, 29/2/2001 fails because February 2001 has 28
        // days.
        if (year >= 1900 && year < DateTime.Now.Year)
        {
            if (month >= 1 && month <= 12)
            {
                if (day > 0 && day <= DateTime.DaysInMonth(year, month)) 
                {
                    // birthdate is written only when all three parts are valid; on failure only
                    // the warning is shown.
                    editedProfileVO.birthdate = new DateTime(year, month, day);
                    BirthdayTipsOff();
                } 
                else 
                {
                    BirthdayTipsOn();
                }
            }
            else
            {
                BirthdayTipsOn();
            }
        }
        else
        {
            BirthdayTipsOn();
        }


        // Value 0 is the placeholder and clears el_id; any other value maps through
        // educationOption with an offset of one.
        if (educationLeveDropdown.value > 0)
        {
            editedProfileVO.el_id = educationOption[educationLeveDropdown.value - 1];
            ELTipsOff();
        }
        else
        {
            editedProfileVO.el_id = null;
            ELTipsOn();
        }
    }

    public string GetFirstname()
    {
        return firstNameField.text;
    }

    public string GetLastname()
    {
        return lastNameField.text;
    }

    /// <summary>
    /// Returns 0 when the text is not an integer, because TryParse sets the out value to 0 on
    /// failure.
    /// </summary>
    public int GetDay()
    {
        var day = 0;
        int.TryParse(dayField.text, out day);
        return day;
    }

    public int GetMonth()
    {
        var month = 0;
        int.TryParse(monthField.text, out month);
        return month;
    }

    public int GetYear()
    {
        var year = 0;
        int.TryParse(yearField.text, out year);
        return year;
    }

    /// <summary>
    /// Highlights male and resets female, so only one button looks selected at a time.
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
    /// Returns the raw dropdown index, including the placeholder offset, not an education id.
    /// </summary>
    public int GetEducationLevel()
    {
        return educationLeveDropdown.value;
    }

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
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::OnClickMale");
        }
        PlayNormalButtonSound();
        // The gender is written before CheckData so that the gender warning clears on this same
        // click.
        editedProfileVO.gender = "M";
        MaleActive();
        CheckData();
    }

    private void OnClickFemale()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditProfileView::OnClickFemale");
        }
        PlayNormalButtonSound();
        editedProfileVO.gender = "F";
        FemaleActive();
        CheckData();
    }
    #endregion

    #region sound
    private void PlayNormalButtonSound()
    {
        SoundManager.instance.PlayNormalButtonClick();
    }

    private void PlayOtherButtonSound()
    {
        SoundManager.instance.PlayOtherButtonClick();
    }
    #endregion
}
