/*
 * Shows a game's splash popup with its name, scope, description and level. From it the player can
 * start the game, open its tutorial, go back, or ask to raise or lower the level. RegistEvent
 * supplies the callbacks, and Init fills the popup for one game and plays the splash-in animation.
 * UpdateServerGameInfo later swaps in new server info and refreshes the level text. Every button
 * plays a sound, and starting, opening or closing blocks input for a fixed delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameSplashView : BaseView {

	public CanvasGroup rootCanvasGroup;
	public RectTransform rtBackground;
	public Image icon;
	public Text txtName;
	public Text txtScope;
	public Image imgScope;
	public Text txtDescription;
	public Text txtLevel;
	public Text txtStartGame;
	public Button btnStart;
	public Button btnBack;
	public Button btnTutorial;
	public Animator popupAnimator;
	public Animator bgAnimator;
	public GameObject backButtonGroup;
	public GameObject block;
	public Button btnAddLevel;
	public Button btnDropLevel;

	/// <summary>
	/// Receives the splash data, the background objects moved under rtBackground, the icon sprite
	/// and whether the tutorial was chosen.
	/// </summary>
	private Action<GameSplashVO, List<GameObject>, Sprite, bool> onClickGoGame;
	private Action onClickBackButton;
	private Action<ChangeGameLevelVO> onChangeLevel;
	private GameSplashVO gameSplashVO;
	private List<GameObject> goBackground;

	protected override void Awake() {
		base.Awake();
		btnAddLevel.onClick.AddListener(OnClickAddLevel);
		btnDropLevel.onClick.AddListener(OnClickDropLevel);
		btnStart.onClick.AddListener(OnClickStartButton);
		btnBack.onClick.AddListener(OnClickBackButton);
		btnTutorial.onClick.AddListener(OnClickTutorial);
	}

	#region Button
	private void OnClickAddLevel() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSplashView::OnClickAddLevel");
		}
		PlayNormalButtonSound();
		if (onChangeLevel != null) {
			// Requests a one-step level change; this view's level text is refreshed only by Init
			// or UpdateServerGameInfo.
			onChangeLevel(new ChangeGameLevelVO() { changeGameLevel = 1, gameName = gameSplashVO.gameInfoGroupVO.localTrainingInfo.name });
		}
	}

	private void OnClickDropLevel() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSplashView::OnClickDropLevel");
		}
		PlayNormalButtonSound();
		if (onChangeLevel != null) {
			onChangeLevel(new ChangeGameLevelVO() { changeGameLevel = -1, gameName = gameSplashVO.gameInfoGroupVO.localTrainingInfo.name });
		}
	}

	private void OnClickStartButton() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSplashView::OnClickStartButton");
		}
		PlayNormalButtonSound();
		GoGame(false);
	}

	private void OnClickBackButton() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSplashView::OnClickBackButton");
		}
		PlayOtherButtonSound();
		// Close runs before the callback, so the splash-out animation starts first.
		Close();
		if (onClickBackButton != null) {
			onClickBackButton();
		}
	}

	private void OnClickTutorial() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSplashView::OnClickTutorial");
		}
		PlayOtherButtonSound();
		GoGame(true);
	}

	private void GoGame(bool isTutorial) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSplashView::GoGame");
		}
		// Both start and tutorial go through here; the tutorial flag is passed to the owner
		// together with the current icon sprite.
		popupAnimator.SetTrigger("start");
		Interdeactive();
		if (onClickGoGame != null) {
			onClickGoGame(gameSplashVO, goBackground, icon.sprite, isTutorial);
		}
	}
	#endregion Button

	#region GamePage Interface
	public void Init(
		List<GameObject> bg,
		Sprite iconSprite,
		GameSplashVO gameSplashVO
	)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSplashView::Init");
		}
		// A null list leaves goBackground as it was; otherwise each object is reparented under
		// rtBackground without keeping its world position.
		if (bg != null) {
			goBackground = bg;
			for (int i = 0; i < goBackground.Count; i++) {
				goBackground[i].transform.SetParent(rtBackground, false);
			}
		}
		icon.sprite = iconSprite;
		txtName.text = gameSplashVO.gameInfoGroupVO.localTrainingInfo.nameChinese;
		// The short scope type cast to int indexes both the scope name table and the scope colour
		// table.
		var scope = (int)PublicEnum.GetScopeTypeShort(gameSplashVO.gameInfoGroupVO.localTrainingInfo.scope);
		txtScope.text = PublicString.ScopeName[scope];
		imgScope.color = PublicColor.ScopeGameButton[scope];
		txtDescription.text = gameSplashVO.gameInfoGroupVO.localTrainingInfo.description;
		this.gameSplashVO = gameSplashVO;
		UpdateLevelText();
		SplashInAnimation();
		// The level buttons show only in OT mode and only when there is no training progress.
		var isLevelButtonOn = gameSplashVO.isOTMode && gameSplashVO.trainingProgress == null;
		btnAddLevel.gameObject.SetActive(isLevelButtonOn);
		btnDropLevel.gameObject.SetActive(isLevelButtonOn);
	}

	public Sprite GetIcon() {
		return icon.sprite;
	}

	private void SplashInAnimation() {
		// Input stays off and the blocker is shown while the popup plays its entry animation.
		Interdeactive();
		block.SetActive(true);
		bgAnimator.SetTrigger("SplashIn");
		popupAnimator.SetTrigger("back");
	}

	private void SplashOutAnimation() {
		bgAnimator.SetTrigger("SplashOut");
		// The blocker stays in place until the WaitConst delay ends.
		Wait(WaitConst.Wait0500, () => {
			block.SetActive(false);
		});
	}

	public void Close() {
		SplashOutAnimation();
		// Interdeactive turns input back on after its own delay.
		Interdeactive();
	}

	public void RegistEvent(
		Action<GameSplashVO, List<GameObject>, Sprite, bool> onClickGoGame,
		Action onClickBackButton,
		Action<ChangeGameLevelVO> onChangeLevel
	) {
		this.onClickGoGame = onClickGoGame;
		this.onClickBackButton = onClickBackButton;
		this.onChangeLevel = onChangeLevel;
	}
	#endregion GamePage Interface

	public void UpdateServerGameInfo(ServerGameInfo serverGameInfo) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GameSplashView::UpdateServerGameInfo");
		}
		// Init must already have set gameSplashVO.
		gameSplashVO.gameInfoGroupVO.serverGameInfo = serverGameInfo;
		UpdateLevelText();
	}

	/// <summary>
	/// For level-select games, the shown level is the unlocked level when it is above 1 and
	/// otherwise 1: an unlock_level of 5 shows 5, while 1 or null shows 1. Other games show
	/// end_level, which must have a value because .Value throws on null.
	/// </summary>
	private void UpdateLevelText() {
		var game = gameSplashVO.gameInfoGroupVO.serverGameInfo;
		var lv = 1;
		if (gameSplashVO.gameInfoGroupVO.localTrainingInfo.isLevelSelect) {
			// 根據解鎖關卡
			var gl = game.GetGameLevel().unlock_level;
			if (gl.HasValue && gl.Value > 1) {// 關卡解過，則顯示下關
				lv = gl.Value;
			}
		} else {
			// 顯示玩家最高關卡
			lv = game.GetGameLevel().end_level.Value;
		}
		txtLevel.text = lv.ToString();
	}

	#region Sound
	private void PlayNormalButtonSound() {
		SoundManager.instance.PlayNormalButtonClick();
	}

	private void PlayOtherButtonSound() {
		SoundManager.instance.PlayOtherButtonClick();
	}
	#endregion Sound

	#region Interdeactive 
	private void Interdeactive() {
		// Disables input on the popup and turns it back on after the WaitConst delay; overlapping
		// calls each schedule their own re-enable.
		rootCanvasGroup.interactable = false;
		Wait(WaitConst.Wait1150, () => {
			rootCanvasGroup.interactable = true;
		});
	}
	#endregion Interdeactive 
}
