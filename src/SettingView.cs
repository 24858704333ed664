/*
 * Settings menu. Awake wires each button to a handler that logs, sometimes plays a click sound,
 * and invokes the matching Action stored by Init. Init also adapts the layout for isOTMode by
 * hiding the notice and upgrade zones and shrinking the settings area. Open and Close show or hide
 * the menu through the root CanvasGroup and Animator. The sound helpers briefly disable
 * interaction on the whole panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingView : BaseView
{
	public CanvasGroup rootCanvasGroup;
	public RectTransform scrollTransform;
	public Animator animator;
	public Button btnBack;
	public Button btnNotice;
	public Button btnUpgrade;
	public Button btnGiftCard;
	public Button btnEditPassword;
	public Button btnFAQ;
	public Button btnTerms;
	public Button btnWebsite;
	public Button btnAboutus;
	public Button btnContactus;
	public Button btnLogout;
	/// <summary>
	/// Reports toggles through OnSoundSwitch, registered in Awake; SetSoundEffect sets its state
	/// from outside.
	/// </summary>
	public SwitchButton btnSound;
	public GameObject noticeZone;
	public GameObject noticeZoneSpace;
	public GameObject upgradeZone;
	public GameObject upgradeZoneSpace;
	public RectTransform rtSettingZone;
	public GameObject goEditPasswordButton;
	public GameObject goSettingZoneCutOffLine;
	/// <summary>
	/// All callbacks stay null until Init runs. Each handler checks for null, so clicks before Init
	/// only log, and some also play a sound.
	/// </summary>
	private Action onClickNotice;
	private Action onClickUpgrade;
	private Action onClickGiftCard;
	private Action onClickEditPassword;
	private Action onClickFAQ;
	private Action onClickBack;
	private Action onClickTerms;
	private Action onClickWebsite;
	private Action onClickAboutUs;
	private Action onClickContactus;
	private Action onClickLogout;
	private Action<bool> onSoundButtonSwitch;

	protected override void Awake()
	{
		btnBack.onClick.AddListener(OnClickBack);
		btnNotice.onClick.AddListener(OnClickNotice);
		btnUpgrade.onClick.AddListener(OnClickUpgrade);
		btnGiftCard.onClick.AddListener(OnClickGiftCard);
		btnEditPassword.onClick.AddListener(OnClickEditPassword);
		btnFAQ.onClick.AddListener(OnClickFAQ);
		btnTerms.onClick.AddListener(OnClickTerms);
		btnWebsite.onClick.AddListener(OnClickWebsite);
		btnAboutus.onClick.AddListener(OnClickAboutUs);
		btnContactus.onClick.AddListener(OnClickContactus);
		btnLogout.onClick.AddListener(OnClickLogout);
		btnSound.Init(OnSoundSwitch);
	}

	public void Init(bool isOTMode, Action onClickBack, Action onClickNotice, Action onClickUpgrade, Action onClickGiftCard, Action onClickEditPassword, Action onClickFAQ, Action onClickTerms, Action onClickWebsite, Action onClickAboutUs, Action onClickContactus, Action onClickLogout, Action<bool> onSoundButtonSwitch)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::Init");

		this.onClickBack = onClickBack;
		this.onClickNotice = onClickNotice;
		this.onClickUpgrade = onClickUpgrade;
		this.onClickGiftCard = onClickGiftCard;
		this.onClickEditPassword = onClickEditPassword;
		this.onClickFAQ = onClickFAQ;
		this.onClickTerms = onClickTerms;
		this.onClickWebsite = onClickWebsite;
		this.onClickAboutUs = onClickAboutUs;
		this.onClickContactus = onClickContactus;
		this.onClickLogout = onClickLogout;
		this.onSoundButtonSwitch = onSoundButtonSwitch;

		// The notice and upgrade zones and their spacers are shown exactly when isOTMode is false.
		noticeZoneSpace.SetActive(!isOTMode);
		noticeZone.SetActive(!isOTMode);
		upgradeZoneSpace.SetActive(!isOTMode);
		upgradeZone.SetActive(!isOTMode);
		if (isOTMode)
		{
			// Halves the settings area height, for example 600 to 300, and hides the edit-password
			// button and its divider. Each call with isOTMode true halves the current height
			// again, so two calls turn 600 into 150.
			rtSettingZone.sizeDelta = new Vector2(rtSettingZone.sizeDelta.x, rtSettingZone.sizeDelta.y / 2);
			goEditPasswordButton.SetActive(false);
			goSettingZoneCutOffLine.SetActive(false);
		}
	}

	public void SetSoundEffect(bool isOn)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::SetSoundEffect");

		btnSound.Set(isOn);
	}

	public void Open()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::Open");

		In();
	}

	public void Close()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::Close");

		// Hides immediately: alpha 0 and the "Out" state jumped to its end, with no wait.
		rootCanvasGroup.alpha = 0;
		animator.Play("Out", 0, 1);
	}

	private void In()
	{
		rootCanvasGroup.alpha = 1;
		animator.SetTrigger("in");
	}

	public void Out()
	{
		animator.SetTrigger("out");
		// Lets the "out" animation play and clears alpha only after WaitConst.Wait1000.
		Wait(WaitConst.Wait1000, () =>
		{
			rootCanvasGroup.alpha = 0;
		});
	}

	public void OnClickBack()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickBack");

		// Back plays no click sound; it starts the out animation, then calls the handler.
		Out();
		if (onClickBack != null)
		{
			onClickBack();
		}
	}

	public void OnClickNotice()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickNotice");

		// Notice calls its handler before the sound. Gift card, edit password, FAQ, terms, about
		// and contact play the sound first. Upgrade, website and logout play none.
		if (onClickNotice != null)
		{
			onClickNotice();
		}

		PlayOtherButtonSound();
	}

	public void OnClickUpgrade()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickUpgrade");

		if (onClickUpgrade != null)
		{
			onClickUpgrade();
		}
	}

	public void OnClickGiftCard()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickGiftCard");

		PlayOtherButtonSound();

		if (onClickGiftCard != null)
		{
			onClickGiftCard();
		}
	}

	public void OnClickEditPassword()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickEditPassword");

		PlayOtherButtonSound();

		if (onClickEditPassword != null)
		{
			onClickEditPassword();
		}
	}

	public void OnClickFAQ()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickFAQ");

		PlayOtherButtonSound();

		if (onClickFAQ != null)
		{
			onClickFAQ();
		}
	}

	public void OnClickTerms()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickTerms");

		PlayOtherButtonSound();

		if (onClickTerms != null)
		{
			onClickTerms();
		}
	}

	public void OnClickWebsite()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickWebsite");

		if (onClickWebsite != null)
		{
			onClickWebsite();
		}
	}

	public void OnClickAboutUs()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickAboutUs");

		PlayOtherButtonSound();

		if (onClickAboutUs != null)
		{
			onClickAboutUs();
		}
	}

	public void OnClickContactus()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickContactus");

		PlayOtherButtonSound();

		if (onClickContactus != null)
		{
			onClickContactus();
		}
	}

	public void OnClickLogout()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnClickLogout");

		if (onClickLogout != null)
		{
			onClickLogout();
		}
	}

	public void OnSoundSwitch(bool isTurnOn)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingView::OnSoundSwitch");

		if (onSoundButtonSwitch != null)
		{
			onSoundButtonSwitch(isTurnOn);
		}

		// The sound switch plays the normal click after forwarding the new state.
		PlayNormalButtonSound();
	}
	/// <summary>
	/// Both sound helpers set interactable to false on the root CanvasGroup. Further clicks are
	/// blocked until the wait for that sound (Wait0783 or Wait0261) turns it back on, so rapid taps
	/// cannot fire several handlers.
	/// </summary>
	private void PlayNormalButtonSound()
	{
		rootCanvasGroup.interactable = false;
		SoundManager.instance.PlayNormalButtonClick();
		Wait(WaitConst.Wait0783, () => { rootCanvasGroup.interactable = true; });
	}

	private void PlayOtherButtonSound()
	{
		rootCanvasGroup.interactable = false;
		SoundManager.instance.PlayOtherButtonClick();
		Wait(WaitConst.Wait0261, () => { rootCanvasGroup.interactable = true; });
	}
}
