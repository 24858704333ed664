/*
 * Edits a game setting made of a default level and an on/off language flag, shown as a row of
 * highlight buttons and a switch. SetSetting must supply the stored setting before Open builds the
 * controls from it. Back compares the controls with that setting and either closes straight away
 * or asks the owner to show a discard confirmation. Confirm sends a new setting built from the
 * controls. Opening and closing drive an animator and the root alpha, with a delayed hide that can
 * be cancelled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingView : BaseView {

	public CanvasGroup rootCanvasGroup;
	public Animator animator;
	public HighlightButton[] gameLevelButton;
	public SwitchButton switchButton;
	public Button btnBack;
	public Button btnCancel;
	public Button btnComfirm;
	private Action<GameSetting> onClickConfirm;
	private Action<PopUpVO> onNeedConfirm;
	private Action onClose;
	/// <summary>
	/// Last saved setting; IsSettingChanged compares the controls against it, and OnConfirm
	/// replaces it.
	/// </summary>
	private GameSetting gameSetting;

	/// <summary>
	/// Pending delayed hide started by Out. It is cleared when it runs or when In or Close cancels
	/// it, so a late hide cannot blank a reopened view.
	/// </summary>
	private Coroutine coAlpha;

	protected override void Awake() {
		base.Awake();
		btnBack.onClick.AddListener(OnClickBack);
		btnCancel.onClick.AddListener(OnClickBack);
		btnComfirm.onClick.AddListener(OnClickConfirm);
	}

	public void Init(Action<GameSetting> onClickConfirm, Action<PopUpVO> onNeedConfirm, Action onClose) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSettingView::Init");
		}
		this.onClickConfirm = onClickConfirm;
		this.onNeedConfirm = onNeedConfirm;
		this.onClose = onClose;
	}

	public void SetSetting(GameSetting gameSetting) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSettingView::SetSetting");
		}
		this.gameSetting = gameSetting;
	}

	public void Open() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSettingView::Open");
		}
		In();
		var isHighlight = false;

		var index = 0;
		// One button per GameDefaltLevelType value, in the order Enum.GetValues gives, so
		// gameLevelButton and gameDefaultLevelName need at least that many entries. The button
		// whose value equals the saved defaultLevel starts highlighted.
		foreach (PublicEnum.GameDefaltLevelType gameDefaultLevel in Enum.GetValues(typeof(PublicEnum.GameDefaltLevelType))) {
			isHighlight = gameSetting.defaultLevel == (int)gameDefaultLevel;
			gameLevelButton[index].Init(index, (int)gameDefaultLevel, PublicString.gameDefaultLevelName[index], isHighlight, OnGameLevelButtonClick);
			index++;
		}

		// The flag is stored as an int, where 1 means on.
		isHighlight = gameSetting.isLangGameOn == 1;
		switchButton.Init(OnSwitchChange);
		switchButton.Set(isHighlight);

	}

	public void Close() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSettingView::Close");
		}
		// Jumps the Out state to its end and hides at once, whereas Out animates and hides only
		// after a delay.
		animator.Play("Out", 0, 1f);
		FreeCoAlpha();
		rootCanvasGroup.alpha = 0f;
	}

	private void In() {
		FreeCoAlpha();
		rootCanvasGroup.alpha = 1f;
		animator.SetTrigger("in");
	}

	public void Out() {
		animator.SetTrigger("out");
		FreeCoAlpha();
		coAlpha = Wait(WaitConst.Wait1000, () => {
			rootCanvasGroup.alpha = 0f;
			coAlpha = null;
		});
	}

	private void FreeCoAlpha() {
		if (coAlpha != null) {
			StopCoroutine(coAlpha);
			coAlpha = null;
		}
	}

	private void OnGameLevelButtonClick(int index) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSettingView::OnGameLevelButtonClick");
		}
		// Radio behaviour: the button whose index matches is turned on and all others are turned
		// off.
		for (int i = 0; i < gameLevelButton.Length; i++) {
			if (gameLevelButton[i].index != index) {
				gameLevelButton[i].Off();
			} else {
				gameLevelButton[i].On();
			}
		}
	}

	private void OnSwitchChange(bool isOn) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSettingView::OnSwitchChange");
		}
		// Only plays a sound; the switch state is read from switchButton.isOn when comparing or
		// confirming.
		PlayNormalButtonSound();
	}

	private void OnClickBack() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSettingView::OnClickBack");
		}
		if (IsSettingChanged()) {
			if (onNeedConfirm != null) {
				// The first button runs onClose and animates the view out, dropping the edits; the
				// second has no callback, so the view stays open.
				onNeedConfirm(new PopUpVO() { message = "你是否確認放棄變更？", buttonCallbacks = new ActionStringPair[] { new ActionStringPair {
								name = "是",
								clickCallback = content => {
									if (onClose != null) {
										onClose();
									}
									Out();
								}
							} ,
							new ActionStringPair {
								name = "否",
							}
						}
				});
			}
		} else {
			PlayOtherButtonSound();
			// Input is blocked for the WaitConst delay while the view animates out.
			rootCanvasGroup.interactable = false;
			Wait(WaitConst.Wait0261, () => rootCanvasGroup.interactable = true);
			if (onClose != null) {
				onClose();
			}
			Out();
		}

	}

	private bool IsSettingChanged() {
		// If no level button is highlighted, GetGameLevel returns -1, which counts as a change
		// unless the saved level is also -1.
		return gameSetting.defaultLevel != GetGameLevel() || gameSetting.isLangGameOn != GetLangIsOn();
	}

	private int GetGameLevel() {
		return GetHighLightButtonElementIndex(gameLevelButton);
	}

	private int GetLangIsOn() {
		if (switchButton.isOn) {
			return 1;
		}
		return 0;
	}

	private int GetHighLightButtonElementIndex(HighlightButton[] highlightButtons) {
		for (int i = 0; i < highlightButtons.Length; i++) {
			if (highlightButtons[i].isOn) {
				return highlightButtons[i].elementIndex;
			}
		}
		return -1;
	}

	private void OnClickConfirm() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSettingView::OnClickConfirm");
		}
		OnConfirm();
	}

	private void OnConfirm() {
		if (onClickConfirm != null) {
			// The new setting replaces the stored one, so a later Back compares against the
			// confirmed values; the view is not closed here. Nothing is built when no callback is
			// set.
			gameSetting = new GameSetting() {
				defaultLevel = GetGameLevel(),
				isLangGameOn = GetLangIsOn()
			};
			onClickConfirm(gameSetting);
		}
	}

	private void PlayNormalButtonSound() {
		SoundManager.instance.PlayNormalButtonClick();
	}

	private void PlayOtherButtonSound() {
		SoundManager.instance.PlayOtherButtonClick();
	}
}
