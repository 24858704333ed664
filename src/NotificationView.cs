/*
 * Edits a daily notification schedule: an hour from a dropdown and a seven-character string of 1s
 * and 0s for the weekday buttons. Open loads the stored NotificationSetting, or the defaults 13:00
 * and every day when none is set, and attaches the dropdown sound listener; Close and Out detach
 * it and hide the view. Confirm builds, stores and passes on a new setting, while Back compares
 * the controls with the stored setting and asks through onNeedConfirm when they differ.
 */
using System;
using System.Collections.Generic;
using PelraVio;
using UnityEngine;
using UnityEngine.UI;

public class NotificationView : BaseView
{
    public CanvasGroup rootCanvasGroup;
    public Animator animator;

    public Dropdown timeDropdown;
    public HighlightButton[] weekDayButton;

    public Button btnBack;
    public Button btnCancel;
    public Button btnComfirm;

    private Action<NotificationSetting> onClickConfirm;
    private Action<PopUpVO> onNeedConfirm;
    private Action onClose;

    private NotificationSetting notificationSetting;

    /// <summary>
    /// Pending coroutine from Out that zeroes the alpha after a delay; In and Close stop it so it
    /// cannot hide a view reopened in the meantime.
    /// </summary>
    private Coroutine coAlpha;

    protected override void Awake()
    {
        base.Awake();
        btnBack.onClick.AddListener(OnClickBack);
        btnCancel.onClick.AddListener(OnClickBack);
        btnComfirm.onClick.AddListener(OnClickConfirm);

        timeDropdown.options = new List<Dropdown.OptionData>();
        List<string> names = new List<string>();
        // Builds 17 options from 06:00 to 22:00; 13:00, the default, sits at index 7.
        for (int i = 6; i < 23; i++)
        {
            names.Add(i.ToString("00") + ":00");
        }

        timeDropdown.AddOptions(names);
    }

    public void Init(Action<NotificationSetting> onClickConfirm, Action<PopUpVO> onNeedConfirm, Action onClose)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "NotificationView::Init");
        }
        this.onClickConfirm = onClickConfirm;
        this.onNeedConfirm = onNeedConfirm;
        this.onClose = onClose;
        // Passes the field's own current value back to SetSetting, so the stored setting is left
        // as it was.
        SetSetting(notificationSetting);
    }

    public void SetSetting(NotificationSetting notificationSetting)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "NotificationView::SetSetting");
        }
        this.notificationSetting = notificationSetting;
    }

    public void Open()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "NotificationView::Open");
        }
        In();
        string dayList;
        if (notificationSetting != null)
        {
            timeDropdown.value = GetDropDownIndex(notificationSetting.time);
            dayList = notificationSetting.days;
        }
        else
        {
            timeDropdown.value = GetDropDownIndex("13:00");
            dayList = string.Empty;
        }
        timeDropdown.RefreshShownValue();
        // Pads a short day string with 1s to seven characters, so a stored 10 becomes 1011111 and
        // an empty default becomes 1111111; a string longer than seven is not trimmed.
        int addCount = 7 - dayList.Length;
        for (int i = 0; i < addCount; i++)
        {
            dayList += "1";
        }
        for (int i = 0; i < dayList.Length; i++)
        {
            // Characters past the last weekday button are skipped.
            if (weekDayButton.Length > i)
            {
                bool isOn = dayList.Substring(i, 1) == "1";
                weekDayButton[i].Init(i, i, PublicString.ChineseDay[i], isOn, OnWeekButtonClick);
            }
        }
        // Added after the dropdown value is set, so loading the value plays no sound; each Open
        // adds one more listener, which Close or Out removes.
        timeDropdown.onValueChanged.AddListener(OnDropDownValueChange);
    }

    public void Close()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "NotificationView::Close");
        }
        // Jumps straight to the end of the Out animation state instead of playing it, then hides
        // the root at once.
        animator.Play("Out", 0, 1f);
        FreeCoAlpha();
        rootCanvasGroup.alpha = 0f;
        timeDropdown.onValueChanged.RemoveAllListeners();
    }

    private void In()
    {
        FreeCoAlpha();
        rootCanvasGroup.alpha = 1f;
        animator.SetTrigger("in");
    }

    public void Out()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "NotificationView::Out");
        }
        animator.SetTrigger("out");
        FreeCoAlpha();
        // Keeps the handle so a later In or Close can cancel the delayed alpha change.
        coAlpha = Wait(WaitConst.Wait1000, () =>
        {
            rootCanvasGroup.alpha = 0f;
            coAlpha = null;
        });
        timeDropdown.onValueChanged.RemoveAllListeners();
    }

    private void FreeCoAlpha()
    {
        if (coAlpha != null)
        {
            StopCoroutine(coAlpha);
            coAlpha = null;
        }
    }

    private void OnDropDownValueChange(int value)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "NotificationView::OnDropDownValueChange");
        }
        PlayNormalButtonSound();
    }

    /// <summary>
    /// Only logs; each button's on/off state is read from its isOn when settings are compared or
    /// confirmed.
    /// </summary>
    private void OnWeekButtonClick(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "NotificationView::OnWeekButtonClick");
        }
    }

    private int GetDropDownIndex(string optionName)
    {
        for (int i = 0; i < timeDropdown.options.Count; i++)
        {
            if (timeDropdown.options[i].text == optionName)
            {
                return i;
            }
        }
        // No matching option text gives -1.
        return -1;
    }

    private void OnClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "NotificationView::OnClickBack");
        }
        if (IsSettingChanged())
        {
            if (onNeedConfirm != null)
            {
                // Only the first button, labelled 是, carries a callback, which runs onClose and
                // then Out; the second has no callback, so the view is left open.
                onNeedConfirm(new PopUpVO() { message = "你是否確認放棄變更？", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "是", clickCallback = (BaseClickContent content) => { if (onClose != null) { onClose(); } Out(); } }, new ActionStringPair() { name = "否" } } });
            }
        }
        else
        {
            PlayOtherButtonSound();
            // The root stays non-interactable until the Wait0261 delay ends.
            rootCanvasGroup.interactable = false;
            Wait(WaitConst.Wait0261, () =>
            {
                rootCanvasGroup.interactable = true;
            });
            if (onClose != null)
            {
                onClose();
            }
            Out();
        }
    }

    private bool IsSettingChanged()
    {
        if (this.notificationSetting == null)
        {
            // With no stored setting, the controls are compared with Open's defaults, 13:00 and
            // 1111111.
            return GetCurrentTime() != "13:00" || GetCurrentSelectDay() != "1111111";
        }
        // Compares whole strings, so a stored short day string such as 10 always counts as changed
        // against the padded 1011111 read back.
        return this.notificationSetting.time != GetCurrentTime() || this.notificationSetting.days != GetCurrentSelectDay();
    }

    private string GetCurrentTime()
    {
        return timeDropdown.options[timeDropdown.value].text;
    }

    private string GetCurrentSelectDay()
    {
        string days = string.Empty;
        // Always yields seven characters; days with no button count as on, so five unselected
        // buttons give 0000011.
        for (int i = 0; i < 7; i++)
        {
            if (i < weekDayButton.Length)
            {
                if (weekDayButton[i].isOn)
                {
                    days += "1";
                }
                else
                {
                    days += "0";
                }
            }
            else
            {
                days += "1";
            }
        }
        return days;
    }

    private void OnClickConfirm()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "NotificationView::OnClickConfirm");
        }
        if (onClickConfirm != null)
        {
            // The setting is built and stored only when a confirm listener exists, and later
            // change checks compare against it; this method does not close the view.
            notificationSetting = new NotificationSetting() { days = GetCurrentSelectDay(), time = GetCurrentTime() };
            onClickConfirm(notificationSetting);
        }
    }

    private void PlayNormalButtonSound()
    {
        SoundManager.instance.PlayNormalButtonClick();
    }

    private void PlayOtherButtonSound()
    {
        SoundManager.instance.PlayOtherButtonClick();
    }
}
