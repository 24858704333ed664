/*
 * Shows a grid of game buttons filtered by one of seven tab buttons: tab 6 lists favourites, and
 * every other tab lists games whose short scope type equals the tab index. Init must run first,
 * because it creates the button list and sizes the grid cells. PageActive then stores the game
 * data and builds tab 0 at once. Later tab changes go through ChangeScope, which fades the grid
 * out, rebuilds it and fades it back in. Favourite toggles collect in a dictionary that Update
 * passes to the owner after one quiet second, or that ForceUploadNonUploadData passes on at once.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class GamePageView : BaseView {

	public CanvasGroup rootCanvasGroup;
	public GameObject tabButtonPrefab;
	public GameObject gameButtonPrefab;
	public RectTransform tabButtonGroup;
	public RectTransform gameButtonGruop;
	public RectTransform gameButtonViewport;
	public GridLayoutGroup gameButtonGridLayoutGroup;
	public CanvasGroup gameButtonCanvasGroup;
	public ScrollRect gamebuttonScrollRect;
	public Text txtNoFavouriteGame;
	private List<GameButton> gameButtons;
	private GameInfoGroupVO[] gameInfoGroupVOs;
	private FilterButton[] filterButton;
	/// <summary>
	/// Currently selected tab; -1 means none has been selected yet, so the first selection has no
	/// previous tab to switch off.
	/// </summary>
	private int index = -1;
	private Action<int> onClickChangeTab;
	private Action<Dictionary<string, object>> onFavouriteGameEdited;
	private Action<GameInfoGroupVO> onClickGameButton;
	/// <summary>
	/// Pending favourite edits keyed by the game's local name, each holding the favourite state
	/// shown in the UI at click time.
	/// </summary>
	private Dictionary<string, object> editedFavoriteGames = new Dictionary<string, object>();
	private const float editStableTime = 1f;
	/// <summary>
	/// Seconds since the last favourite edit; it only advances while edits are pending and is reset
	/// on each edit and each upload.
	/// </summary>
	private float editedStableTimer;

	#region MonoBehaviour
	protected override void Awake() {
		base.Awake();
		// Seven tabs, each given the ScopeTabType value cast from its loop index, so tab i reports
		// i back to OnClickTab.
		filterButton = new FilterButton[7];
		for (int i = 0; i < 7; i++) {
			var go = Instantiate(tabButtonPrefab);
			go.transform.SetParent(tabButtonGroup, false);
			filterButton[i] = go.GetComponent<FilterButton>();
			filterButton[i].Init(i, (PublicEnum.ScopeTabType)i, OnClickTab);
		}
		// The last tab hides its right divider line.
		if (filterButton.Length > 0) {
			filterButton[filterButton.Length - 1].goRightVerticalLine.SetActive(false);
		}
	}
	protected override void Update() {
		base.Update();
		// Debounce: while edits are pending the timer counts up, and the upload runs on the first
		// frame after it reaches one second. For example, edits at 0 s and 0.5 s each reset the
		// timer, so the upload happens about 1.5 s in.
		if (editedFavoriteGames.Count > 0) {
			if (editedStableTimer < editStableTime) {
				editedStableTimer += Time.deltaTime;
			} else {
				UploadNonUploadData();
			}
		}
	}
	#endregion MonoBehaviour

	public void Init(ScrollStepManager scrollStepManager, Action<int> onClickChangeTab, Action<Dictionary<string, object>> onFavouriteGameEdited, Action<GameInfoGroupVO> onClickGameButton) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GamePageView::Init");
		}
		// The list must exist before PageActive or ChangeScope add buttons to it.
		gameButtons = new List<GameButton>();
		Resize();
		this.onClickChangeTab = onClickChangeTab;
		this.onFavouriteGameEdited = onFavouriteGameEdited;
		this.onClickGameButton = onClickGameButton;
		// Adds a ScrollConflictManager to the grid's scroll view and passes it the step manager
		// given here.
		var scrollConflict = gamebuttonScrollRect.gameObject.AddComponent<ScrollConflictManager>();
		scrollConflict.Init(scrollStepManager);
	}

	public void ChangeScope(int index, bool isProUser) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GamePageView::ChangeScope");
		}
		// Only a different tab triggers a rebuild, so clicking the selected tab again does
		// nothing. gameInfoGroupVOs must already have been set by PageActive.
		if (this.index != index) {
			if (this.index != -1) {
				filterButton[this.index].Off();
			}
			filterButton[index].On();
			this.index = index;
			txtNoFavouriteGame.gameObject.SetActive(false);
			// The old buttons stay visible while alpha fades to 0 over 0.33 s. The grid is emptied
			// and rebuilt only in the completion callback, using the index captured from this
			// call.
			gameButtonCanvasGroup.DoFade(0f, 0.33f).OnComplete(() => {
				gameButtonGruop.Clear();
				gameButtons.Clear();
				// Tab 6 ignores scope and shows every game whose server info is marked favourite;
				// if there are none, the empty-favourites text is shown instead.
				if (index == 6) {
					bool findFavourite = false;
					for (int i = 0; i < gameInfoGroupVOs.Length; i++) {
						if (gameInfoGroupVOs[i].serverGameInfo.IsFavorite()) {
							var go = Instantiate(gameButtonPrefab);
							go.transform.SetParent(gameButtonGruop, false);
							var gameButton = go.GetComponent<GameButton>();
							gameButton.Set(gameInfoGroupVOs[i], isProUser, OnClickFavourite, OnClickGameButton);
							gameButtons.Add(gameButton);
							findFavourite = true;
						}
					}
					if (!findFavourite) {
						txtNoFavouriteGame.gameObject.SetActive(true);
					}
				} else {
					for (int i = 0; i < gameInfoGroupVOs.Length; i++) {
						// A game is matched by casting its short scope type to int and comparing
						// the result with the tab index.
						if ((int)PublicEnum.GetScopeTypeShort(gameInfoGroupVOs[i].localTrainingInfo.scope) == index) {
							var go = Instantiate(gameButtonPrefab);
							go.transform.SetParent(gameButtonGruop, false);
							var gameButton = go.GetComponent<GameButton>();
							gameButton.Set(gameInfoGroupVOs[i], isProUser, OnClickFavourite, OnClickGameButton);
							gameButtons.Add(gameButton);
						}
					}
				}
				gameButtonCanvasGroup.DoFade(1f, 0.33f);
				// Scrolls back to the top after each rebuild.
				gamebuttonScrollRect.verticalNormalizedPosition = 1f;
			});
		}
	}

	private void Resize() {
		// Three columns fill the screen width minus a fixed 270 units, the horizontal padding and
		// two column gaps; two rows fill the viewport height. For example, a width of 1920 with
		// padding 20/20 and spacing 30 gives (1920-270-40-60)/3 ≈ 516.7.
		var cellSizeWidth = (UIRoot.ScreenDeafult.rect.width - 270f - gameButtonGridLayoutGroup.padding.left - gameButtonGridLayoutGroup.padding.right - (gameButtonGridLayoutGroup.spacing.x * 2f)) / 3f;
		var cellSizeHeight = (gameButtonViewport.rect.height - gameButtonGridLayoutGroup.padding.top - gameButtonGridLayoutGroup.padding.bottom - gameButtonGridLayoutGroup.spacing.y) / 2f;
		gameButtonGridLayoutGroup.cellSize = new Vector2(cellSizeWidth, cellSizeHeight);
	}

	private void OnClickFavourite(GameInfoGroupVO gameInfoGroupVO, bool isFavInUI) {
		PlayOtherButtonSound();
		// A second click on the same game before upload removes the pending entry, so an even
		// number of toggles sends nothing for that game.
		if (editedFavoriteGames.ContainsKey(gameInfoGroupVO.localTrainingInfo.name)) {
			editedFavoriteGames.Remove(gameInfoGroupVO.localTrainingInfo.name);
		} else {
			editedFavoriteGames.Add(gameInfoGroupVO.localTrainingInfo.name, isFavInUI);
		}
		editedStableTimer = 0f;
	}

	private void OnClickTab(int index) {
		PlayNormalButtonSound();
		if (onClickChangeTab != null) {
			onClickChangeTab(index);
		}
	}

	/// <summary>
	/// Locked games skip the click sound and the input block, but the owner is still told about the
	/// click.
	/// </summary>
	private void OnClickGameButton(GameInfoGroupVO gameInfoGroupVO, bool isLock) {
		if (!isLock) {
			PlayNormalButtonSound();
		}
		if (onClickGameButton != null) {
			onClickGameButton(gameInfoGroupVO);
		}
	}

	private void PlayNormalButtonSound() {
		// Disables input on the whole page and turns it back on when the WaitConst delay scheduled
		// by Wait ends.
		rootCanvasGroup.interactable = false;
		SoundManager.instance.PlayNormalButtonClick();
		Wait(WaitConst.Wait0783, () => rootCanvasGroup.interactable = true);
	}

	private void PlayOtherButtonSound() {
		rootCanvasGroup.interactable = false;
		SoundManager.instance.PlayOtherButtonClick();
		Wait(WaitConst.Wait0261, () => rootCanvasGroup.interactable = true);
	}

	public void PageActive(GameInfoGroupVO[] gameInfoGroupVOs, bool isProUser) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GamePageView::PageActive");
		}
		// Always rebuilds as tab 0, without a fade.
		ForceChangeScope(0, gameInfoGroupVOs, isProUser);
	}

	/// <summary>
	/// Uses the same filtering as ChangeScope, but runs at once and even when the index is
	/// unchanged. The previous tab is switched off only if it differs from the new one, so a
	/// re-chosen tab stays on.
	/// </summary>
	private void ForceChangeScope(int index, GameInfoGroupVO[] gameInfoGroupVOs, bool isProUser) {
		// This stored array is the one ChangeScope later reads and UpdateServerGameInfo patches.
		this.gameInfoGroupVOs = gameInfoGroupVOs;
		if (this.index != -1 && this.index != index) {
			filterButton[this.index].Off();
		}
		filterButton[index].On();
		this.index = index;
		txtNoFavouriteGame.gameObject.SetActive(false);
		gameButtonGruop.Clear();
		gameButtons.Clear();
		if (index == 6) {
			bool findFavourite = false;
			for (int i = 0; i < gameInfoGroupVOs.Length; i++) {
				if (gameInfoGroupVOs[i].serverGameInfo.IsFavorite()) {
					var go = Instantiate(gameButtonPrefab);
					go.transform.SetParent(gameButtonGruop, false);
					var gameButton = go.GetComponent<GameButton>();
					gameButton.Set(gameInfoGroupVOs[i], isProUser, OnClickFavourite, OnClickGameButton);
					findFavourite = true;
					gameButtons.Add(gameButton);
				}
			}
			if (!findFavourite) {
				txtNoFavouriteGame.gameObject.SetActive(true);
			}
		} else {
			for (int i = 0; i < gameInfoGroupVOs.Length; i++) {
				if ((int)PublicEnum.GetScopeTypeShort(gameInfoGroupVOs[i].localTrainingInfo.scope) == index) {
					var go = Instantiate(gameButtonPrefab);
					go.transform.SetParent(gameButtonGruop, false);
					var gameButton = go.GetComponent<GameButton>();
					gameButton.Set(gameInfoGroupVOs[i], isProUser, OnClickFavourite, OnClickGameButton);
					gameButtons.Add(gameButton);
				}
			}
		}
		// Alpha is set directly to 1 because no fade runs on this path.
		gameButtonCanvasGroup.alpha = 1f;
		gamebuttonScrollRect.verticalNormalizedPosition = 1f;
	}

	private void UploadNonUploadData() {
		if (editedFavoriteGames.Count > 0) {
			editedStableTimer = 0f;
			if (onFavouriteGameEdited != null) {
				// The callback receives the same dictionary instance, which is cleared as soon as
				// it returns, so a receiver that needs the entries later must copy them.
				onFavouriteGameEdited(editedFavoriteGames);
			}
			editedFavoriteGames.Clear();
		}
	}

	public void ForceUploadNonUploadData() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GamePageView::ForceUploadNonUploadData");
		}
		// Sends pending edits now, without waiting for the one-second quiet period.
		UploadNonUploadData();
	}

	public void UpdateServerGameInfo(ServerGameInfo serverGameInfo) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) {
			Debugger.Log(Debugger.LogType.View, "GamePageView::UpdateServerGameInfo");
		}
		// Update data
		if (gameInfoGroupVOs != null) {
			for (int i = 0; i < gameInfoGroupVOs.Length; i++) {
				// Entries are matched by t_name and only the first match is replaced; the null
				// checks let this run before Init or PageActive.
				if (gameInfoGroupVOs[i].serverGameInfo.t_name == serverGameInfo.t_name) {
					gameInfoGroupVOs[i].serverGameInfo = serverGameInfo;
					break;
				}
			}
		}
		// Update game button
		if (gameButtons != null) {
			for (int i = 0; i < gameButtons.Count; i++) {
				// Only a button currently in the grid is refreshed; games on other tabs pick up
				// the new info from the array when the grid is rebuilt.
				if (gameButtons[i].gameInfoGroupVO.serverGameInfo.t_name == serverGameInfo.t_name) {
					gameButtons[i].UpdateServerGameLevel(serverGameInfo);
					break;
				}
			}
		}
	}
}
