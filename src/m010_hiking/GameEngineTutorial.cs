/*
 * Runs the scripted tutorial for the hiking game. Init caches presenters from the GameGM singleton
 * and wires grid and common-UI events. TutorialStart then either drops the player into a goal or
 * shows the finish window. Goal 0 is a fixed script of steps 0–7 in TutorialStepSetup; NextStep
 * (the continue callback) and Clicked (a grid click) each advance tutStepNum, refresh the text and
 * restart that coroutine. Input is gated per group through inputEnableList, the HUD interactable
 * flag and the common-UI raycast blocker, and pause and window transitions switch these on and
 * off. Per-chapter progress in tutorialDataModel.tutorialProgress is reconciled, advanced and
 * reported through onTutorialProgressUpdate, and leaving ends in onEngineExit or onEngineSwitch.
 */
using DG.Tweening;
using GameCommonUI;
using PelraVio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace m010_hiking
{
	/// <summary>
	/// tutGoalNum, tutStepNum, goalsCount, availableTutBigChapter and the two stored step and
	/// finish enumerators are not declared in this class, so they come from GameTutEngineBase and
	/// are shared with it.
	/// </summary>
	public class GameEngineTutorial : GameTutEngineBase
	{
		#region Variables

		/// <summary>
		/// The five references below are null until SetupShortCut runs inside Init, so no other
		/// method here may run before Init.
		/// </summary>
		TutorialDataModel tutDataModel;
		GridViewPresenter gridPresenter;
		MapView mapView;
		BackgroundViewPresenter backgroundPresenter;
		CommonUI ui;
		/// <summary>
		/// Taken from the RectTransform on the root of the hint parent's hierarchy.
		/// </summary>
		RectTransform uiCanvasRect;

		// Input Control
		bool stepNeedGameInput;
		/// <summary>
		/// Init creates this list; EnableInput, DisableInput and CheckInputEnabled all dereference
		/// it and need Init to have run.
		/// </summary>
		List<InputGroupType> inputEnableList;

		#endregion


		#region Unity Functions

		protected override void Start()
		{
			base.Start();
		}

		protected override void Update()
		{
			base.Update();
		}

		/// <summary>
		/// Removes every listener from the five engine events so nothing subscribed by the owner is
		/// called once this component is gone.
		/// </summary>
		private void OnDestroy()
		{
			onEngineReady.RemoveAllListeners();
			onEngineRestart.RemoveAllListeners();
			onEngineExit.RemoveAllListeners();
			onTutorialProgressUpdate.RemoveAllListeners();
			onEngineSwitch.RemoveAllListeners();
		}

		#endregion


		#region Input control

		/// <summary>
		/// A group is added at most once, so a single DisableInput fully removes it. Only hud and
		/// commonUI change real UI state here; the game group only changes the list.
		/// </summary>
		void EnableInput(InputGroupType theType)
		{
			if (!inputEnableList.Contains(theType))
			{
				inputEnableList.Add(theType);
			}

			if (theType == InputGroupType.hud)
			{
				HUDViewInputUpdate(true);
			}

			if (theType == InputGroupType.commonUI)
			{
				GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = true;
			}
		}

		/// <summary>
		/// Removing a group that is absent is a no-op on the list, but the HUD or blocker side
		/// effect is still applied.
		/// </summary>
		void DisableInput(InputGroupType theType)
		{
			inputEnableList.Remove(theType);

			if (theType == InputGroupType.hud)
			{
				HUDViewInputUpdate(false);
			}

			if (theType == InputGroupType.commonUI)
			{
				GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = false;
			}
		}

		void HUDViewInputUpdate(bool canInput)
		{
			GameGMBase<GameGM>.instance.commonUI.hud.SetInteractable(canInput);
		}

		/// <summary>
		/// TutorialGoalStartFromWindow uses this as a one-shot guard. Its first pass disables
		/// commonUI, so a second call does nothing until a window enables the group again.
		/// </summary>
		bool CheckInputEnabled(InputGroupType theType)
		{
			if (inputEnableList.Contains(theType))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion


		#region Game Setup 

		/// <summary>
		/// The order matters. The base init runs first, then SetupShortCut fills the fields that
		/// the next three Init calls use. The background list is applied only when no background is
		/// current, and onEngineReady fires last, so its listeners see a fully wired engine.
		/// </summary>
		public IEnumerator Init(List<GameObject> background)
		{
			yield return StartCoroutine(base.Init());


			// Setup shortcut
			SetupShortCut();

			// BG plane setup
			backgroundPresenter.Init();

			// Grid setup
			gridPresenter.Init();

			mapView.Init();

			if (
				!backgroundPresenter.GetCurrentBackground()
			)
			{
				backgroundPresenter.SetupBackground(background);
			}

			// Variable setup
			inputEnableList = new List<InputGroupType>();
			// -1 means no goal or step is chosen yet. DetermineProgress or a TutorialGoalStart
			// argument sets the goal later.
			tutGoalNum = -1;
			tutStepNum = -1;
			goalsCount = 0;

			// Event setup
			AssignViewEvents();

			// Common UI setup
			SetupCommonUI();

			if (onEngineReady != null)
			{
				onEngineReady.Invoke();
			}
		}

		void SetupShortCut()
		{
			backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;
			gridPresenter = GameGMBase<GameGM>.instance.gridViewPresenter;
			tutDataModel = GameGMBase<GameGM>.instance.tutorialDataModel;
			ui = GameGMBase<GameGM>.instance.commonUI;
			mapView = GameGMBase<GameGM>.instance.mapView;
			uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
		}

		/// <summary>
		/// Clearing first keeps a repeated Init from stacking Clicked handlers, which would advance
		/// two steps per click.
		/// </summary>
		void AssignViewEvents()
		{
			// Grid View
			gridPresenter.onGridClickedListener.RemoveAllListeners();
			gridPresenter.onGridClickedListener.AddListener(Clicked);
		}

		#region CommonUI Setup

		/// <summary>
		/// The pause and skip buttons both go to PauseTutorial and differ only in the window they
		/// request. NextStep is handed to SetupTutorialCommonUI as its callback.
		/// </summary>
		void SetupCommonUI()
		{
			HUDDataClass data = new HUDDataClass();
			data.hudType = HUDTypeName.TutType0;

			GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
			GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.AddListener(delegate () {
				PauseTutorial(TutorialWindowType.progressWindow);
			});

			GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
			GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.AddListener(delegate () {
				PauseTutorial(TutorialWindowType.skipWindow);
			});

			GameGMBase<GameGM>.instance.commonUI.SetupTutorialCommonUI(data, NextStep);
		}

		#endregion

		#endregion


		#region Tutorial Setup

		/// <summary>
		/// Aligns the local progress list to totalList, which has one entry per chapter. With a
		/// negative serverLevel the list is only padded with -1, and a longer local list is left as
		/// is.
		/// </summary>
		public void SetTutorialProgress(int[] totalList)
		{
			if (GameGMBase<GameGM>.instance.serverLevel < 0)
			{
				if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();

				// For example, 3 chapters against 1 local entry gives dif 2, and two -1 entries
				// are appended.
				int dif = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;

				for (int i = 0; i < dif; i++)
				{
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
				}
			}
			else
			{
				// 如果本地有, 則跟後端的資料進行比較, 看看是否有差異...
				if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();

				// Otherwise the local values are checked against the server totals. Example:
				// totalList {8,5,6} and local {8,9} give dif 1. Entry 1 holds 9, which is more
				// than 5, so it is reset to 0, and one -1 is appended, giving {8,0,-1}.
				int dif = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;

				// 比後端資料多, 或是一樣多的話, 則進行值的確認
				if (dif < 0)
				{
					// A local list longer than the server's is discarded, and dif is recomputed so
					// the loop below refills every chapter with -1.
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
					dif = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
				}
				else if (dif == 0)
				{
					for (int i = 0; i < totalList.Length; i++)
					{
						if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
						{
							GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
						}
					}
				}
				else
				{
					for (int i = 0; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
					{
						if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
						{
							GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
						}
					}
				}

				// 後端較多的數量, 加入到本地的暫存中
				for (int i = 0; i < dif; i++)
				{
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
				}
			}
		}

		/// <summary>
		/// Returns true when chapter 0 is still -1. With a positive server level it also returns
		/// true when any later chapter whose unlock level tutLevelList[i] is at or below
		/// serverLevel is still -1. Example: level 5, levels {0,3,7} and progress {2,-1,-1} give
		/// true through chapter 1. A null or empty list gives false.
		/// </summary>
		public bool CheckIfForceTutorial()
		{
			if (
				GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress != null
				&& GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count > 0
			)
			{
				if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[0] == -1)
				{
					return true;
				}

				if (GameGMBase<GameGM>.instance.serverLevel > 0)
				{
					for (int i = 1; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
					{
						if (
							GameGMBase<GameGM>.instance.serverLevel >= GameGMBase<GameGM>.instance.tutorialDataModel.tutLevelList[i]
							&& GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] == -1
						)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Two passes. The first pass, only when forced, picks tutGoalNum. The second counts goals
		/// and turns unlocked -1 entries into 0. The pick must come first, because it looks for
		/// exactly the -1 values the second pass overwrites.
		/// </summary>
		void DetermineProgress(bool wasForcedToTutorial)
		{
			bool hasUpdate = false;

			if (
				wasForcedToTutorial
				&& tutDataModel.tutorialProgress != null
				&& tutDataModel.tutorialProgress.Count > 0
			)
			{
				if (tutDataModel.tutorialProgress[0] == -1)
				{
					tutGoalNum = 0;
				}

				// Later chapters overwrite earlier ones, so the highest unlocked chapter still at
				// -1 becomes the goal.
				if (GameGMBase<GameGM>.instance.serverLevel > 0)
				{
					for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
					{
						if (
							GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i]
							&& tutDataModel.tutorialProgress[i] == -1
						)
						{
							tutGoalNum = i;
						}
					}
				}
			}

			// Calculate the total goals' count
			if (
				tutDataModel.tutorialProgress != null
				&& tutDataModel.tutorialProgress.Count > 0
			)
			{
				// goalsCount sums the totals of unlocked chapters, and availableTutBigChapter ends
				// at the highest unlocked index. Example: level 5, levels {0,3,7} and totals
				// {8,5,6} give 13 and 1.
				goalsCount = 0;

				if (GameGMBase<GameGM>.instance.serverLevel > 0)
				{
					for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
					{
						if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
						{
							goalsCount += tutDataModel.totalList[i];
							availableTutBigChapter = i;

							if (tutDataModel.tutorialProgress[i] == -1)
							{
								tutDataModel.tutorialProgress[i] = 0;
								hasUpdate = true;
							}
						}
					}

					Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize<List<int>>(tutDataModel.tutorialProgress));
					Debug.Log("Goals count = " + goalsCount);
				}
				else
				{
					// With no positive level only chapter 0 is counted, started or not, and it is
					// changed from -1 to 0 only when it is still -1.
					for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
					{
						if (
							i == 0
							&& GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i]
						)
						{
							goalsCount += tutDataModel.totalList[i];
							availableTutBigChapter = i;

							if (tutDataModel.tutorialProgress[i] == -1)
							{
								tutDataModel.tutorialProgress[i] = 0;
								hasUpdate = true;
							}
						}
					}
				}
			}

			// Fires once per call, however many entries changed.
			if (hasUpdate)
			{
				if (onTutorialProgressUpdate != null)
				{
					onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
				}
			}
		}

		/// <summary>
		/// DetermineProgress must run before either branch. ForcedTutorial reads tutGoalNum, and
		/// SetupFinishWindow reads goalsCount and availableTutBigChapter. The one-second wait
		/// before the map starts uses scaled time.
		/// </summary>
		public IEnumerator TutorialStart(bool isForcedToTutorial)
		{
			yield return StartCoroutine(GameStart());

			ui.PlayBGM(backgroundPresenter.bgm);

			// BG Fade In
			backgroundPresenter.PlayStartAnim();

			// Determine progress
			DetermineProgress(isForcedToTutorial);

			if (isForcedToTutorial)
			{
				ForcedTutorial();
			}
			else
			{
				StartCoroutine(SetupFinishWindow());
			}

			yield return new WaitForSeconds(1);

			mapView.MapStart();
			ui.PlaySFX(mapView.flipPages);
		}

		/// <summary>
		/// Passes no goal, so TutorialGoalStart keeps the tutGoalNum chosen by DetermineProgress
		/// and also enables commonUI.
		/// </summary>
		void ForcedTutorial()
		{
			TutorialGoalStart();
		}

		/// <summary>
		/// Clears the board and hints before starting the chosen goal, so objects from the
		/// interrupted run do not remain.
		/// </summary>
		void TutorialGoalStartFromWindow(int goalNum)
		{
			if (CheckInputEnabled(InputGroupType.commonUI))
			{
				DisableInput(InputGroupType.commonUI);

				ui.TutorialGoalStartFromWindow();

				SceneClear();

				TutorialGoalStart(goalNum);
			}
		}

		/// <summary>
		/// Stops any running step or finish-animation coroutine first, so an older step cannot keep
		/// driving the UI after the restart. It then resets to step 0. An out-of-range goal only
		/// logs an error.
		/// </summary>
		void TutorialGoalStart(int? goal = null)
		{
			ui.hud.PlayHUDAnim("in");

			// Stop coroutine
			if (tutStepIEumerator != null)
			{
				StopCoroutine(tutStepIEumerator);
			}

			if (tutFinishTickIEnumerator != null)
			{
				StopCoroutine(tutFinishTickIEnumerator);
			}

			// Goal data setup
			if (goal != null)
			{
				tutGoalNum = (int)goal;
			}

			// Step number setup
			tutStepNum = 0;

			// Goal num update
			if (
				tutGoalNum >= 0
				&& tutGoalNum < tutDataModel.tutorialTitles.Length
			)
			{
				ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
			}
			else
			{
				Debug.LogError("Incorrect \"tutGoalNum\" !!!");
			}


			// Text setup
			TextSetup();

			// Tutorial step 1 setup
			tutStepIEumerator = TutorialStepSetup();
			StartCoroutine(tutStepIEumerator);

			// Allow game continue
			TimeScaleControl(1);

			// Disable grid input
			AllowGameInput(false);

			// HUD View input enable
			EnableInput(InputGroupType.hud);

			// When a goal comes from a window, commonUI stays off here. Goal 0's step 0 enables it
			// after its first frame.
			if (goal == null)
			{
				// Common UI Input Enable
				EnableInput(InputGroupType.commonUI);
			}
		}

		/// <summary>
		/// Waits one frame end and then runs the script for the current goal and step. Only goal 0
		/// has steps. Most steps reveal the continue button after a delay, but step 6 instead turns
		/// on grid input and waits for Clicked, which moves to step 7.
		/// </summary>
		public IEnumerator TutorialStepSetup()
		{
			yield return new WaitForEndOfFrame();

			switch (tutGoalNum)
			{
				case 0:
					switch (tutStepNum)
					{
						case 0:
							// Turn On tutor dialog
							EnableInput(InputGroupType.commonUI);
							// The continue button is hidden for one second after the dialog opens
							// and then shown.
							ui.TutorialDialogActive(true);

							// Hide continous button
							ui.TutorialContinueBtnActive(false);

							yield return new WaitForSeconds(1f);

							// Show continous button
							ui.TutorialContinueBtnActive(true);
							break;

						case 1:
							TutorialGameObjecSetup1();

							yield return new WaitForSeconds(1f);

							// Show continous button
							ui.TutorialContinueBtnActive(true);
							break;

						case 2:
							RectTransform hintRect;

							Vector2 targetPos = gridPresenter.listOfItems[2].transform.position;
							// Highlights item 2 with a 1275 by 425 texture mask. The mask is added
							// to the shared hint list so the next ClearShownTutorialHints removes
							// it.
							Vector2 targetSize = new Vector2(1275, 425);

							hintRect = ui.CreateTextureMask(
								Camera.main,
								new Vector2[] { targetPos }, new Vector2[] { targetSize },
								ui.tutorHintsParent
							);

							AddTutorialHintsToList(hintRect);

							yield return new WaitForSeconds(1f);

							// Show continous button
							ui.TutorialContinueBtnActive(true);
							break;

						case 3:
							// Clear all shown tutorial hints
							ClearShownTutorialHints();
							// Step 3 clears hints and grid labels, flips the map page and, after
							// half a second, builds the second board.
							ClearAllTutorialObjects();

							mapView.MapNextSet();
							ui.PlaySFX(mapView.flipPages);

							yield return new WaitForSeconds(0.5f);

							mapView.MapContinue();

							TutorialGameObjecSetup2();

							yield return new WaitForSeconds(1f);

							// Show continous button
							ui.TutorialContinueBtnActive(true);
							break;

						case 4:
							// Clear all shown tutorial hints
							ClearShownTutorialHints();

							// targetPos and targetSize were declared in case 2. A switch block is
							// one scope, so later cases reuse them but must assign them first.
							targetPos = gridPresenter.listOfItems[1].transform.position;
							targetSize = new Vector2(425, 425);

							hintRect = ui.CreateTextureMask(
								Camera.main,
								new Vector2[] { targetPos }, new Vector2[] { targetSize },
								ui.tutorHintsParent
							);

							AddTutorialHintsToList(hintRect);

							yield return new WaitForSeconds(1f);

							// Show continous button
							ui.TutorialContinueBtnActive(true);
							break;

						case 5:
							// Clear all shown tutorial hints
							ClearShownTutorialHints();

							targetPos = gridPresenter.listOfItems[2].transform.position;
							targetSize = new Vector2(425, 425);

							hintRect = ui.CreateTextureMask(
								Camera.main,
								new Vector2[] { targetPos }, new Vector2[] { targetSize },
								ui.tutorHintsParent
							);

							AddTutorialHintsToList(hintRect);

							yield return new WaitForSeconds(1f);

							// Show continous button
							ui.TutorialContinueBtnActive(true);
							break;

						case 6:
							// Clear all shown tutorial hints
							ClearShownTutorialHints();

							targetPos = gridPresenter.listOfItems[3].transform.position;

							// Places a click hand on item 3, turns only that item's button on and
							// enables grid input, so the player's click reaches Clicked.
							RectTransform handRect = ui.CreateClickHand(
								Camera.main,
								targetPos,
								null,
								ui.tutorHintsParent
							);
							gridPresenter.listOfItems[3].OnButton();

							AddTutorialHintsToList(handRect);
							AllowGameInput(true);
							break;

						case 7:
							// Input goes off before the finish animation. The stored enumerator
							// lets TutorialGoalStart stop the animation if a goal restarts
							// mid-play.
							AllowGameInput(false);

							gridPresenter.listOfItems[3].AfterClick();
							gridPresenter.listOfItems[3].OffButton();
							ClearShownTutorialHints();

							ui.AnswerCorrect(gridPresenter.listOfItems[3].transform.position, Vector3.one, 0, true);

							yield return new WaitForSeconds(0.5f);

							tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
							yield return StartCoroutine(tutFinishTickIEnumerator);

							// Show continue button
							ui.TutorialContinueBtnActive(true);
							break;

						default:
							break;
					}
					break;

				default:
					break;
			}

		}

		/// <summary>
		/// Only goal 0 is handled. Step 7 closes the dialog and records part 0 as finished; any
		/// other step advances by one and reruns the step coroutine.
		/// </summary>
		public void NextStep()
		{
			switch (tutGoalNum)
			{
				case 0:
					switch (tutStepNum)
					{
						case 7:
							ui.TutorialDialogActive(false);
							FinishTutPart(0);
							break;

						default:
							// Resume the next step
							ui.TutorialNextStep();
							tutStepNum++;
							TextSetup();

							tutStepIEumerator = TutorialStepSetup();
							StartCoroutine(tutStepIEumerator);

							break;
					}

					break;
			}
		}

		/// <summary>
		/// Indexes tutString[tutGoalNum].hintTxt[tutStepNum], so the step must stay below the hint
		/// count. The counter shows tutStepNum + 1 over that count: step index 2 with 8 hints shows
		/// 3 / 8.
		/// </summary>
		private void TextSetup()
		{
			ui.TutorialTextSetup(
				tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum],
				"步驟 " + (tutStepNum + 1) + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length
			);
		}

		#endregion


		#region Game Event

		/// <summary>
		/// Records the flag in both directions, so a pause followed by a resume restores exactly
		/// what the step asked for.
		/// </summary>
		void AllowGameInput(bool allow)
		{
			if (allow)
			{
				EnableInput(InputGroupType.game);
			}
			else
			{
				DisableInput(InputGroupType.game);
			}

			stepNeedGameInput = allow;
		}

		#endregion


		#region Tutorial Object Setup Functions

		void AddTutorialHintsToList(RectTransform theObject)
		{
			ui.shownTutorHintList.Add(theObject);
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries not yet visited. It then destroys
		/// every child of the hint parent, which also covers hints never added to the list.
		/// </summary>
		void ClearShownTutorialHints()
		{
			for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
			{
				GameObject soon_to_be_destroyed = ui.shownTutorHintList[i].gameObject;

				ui.shownTutorHintList.RemoveAt(i);

				Destroy(soon_to_be_destroyed);
			}

			for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
			{
				Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
			}
		}

		void ClearAllTutorialObjects()
		{
			gridPresenter.ResetLabel();
		}

		/// <summary>
		/// Hides hints without destroying them, so a resume can show the same objects again.
		/// </summary>
		void ShowShownTutorialHints(bool isShow)
		{
			for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
			{
				ui.shownTutorHintList[i].gameObject.SetActive(isShow);
			}
		}

		void ShowAllTutorialObjects(bool isShow)
		{
		}

		#endregion


		#region Tutorial ending

		/// <summary>
		/// Sets every chapter before tutGoalNum that is still negative to 0. It then opens the
		/// progress window in finished mode, where GoalStateSetup advances the progress for this
		/// part.
		/// </summary>
		void FinishTutPart(int part)
		{
			for (int i = 0; i < tutGoalNum; i++)
			{
				if (tutDataModel.tutorialProgress[i] < 0)
				{
					tutDataModel.tutorialProgress[i] = 0;
				}
			}

			StartCoroutine(SetupProgressWindow(part, true, true));
		}

		#endregion


		#region Pause Tutorial

		/// <summary>
		/// Uses DisableInput instead of AllowGameInput so stepNeedGameInput keeps the step's wish
		/// for the resume. Each window coroutine enables commonUI again once it is set up.
		/// </summary>
		void PauseTutorial(TutorialWindowType _type)
		{
			Debug.Log("PauseTutorial: " + _type);

			DisableInput(InputGroupType.game);
			DisableInput(InputGroupType.commonUI);
			DisableInput(InputGroupType.hud);

			TimeScaleControl(0);

			ui.hud.PlayHUDAnim("out");
			ui.TutorialDialogActive(false);

			ShowShownTutorialHints(false);
			ShowAllTutorialObjects(false);

			switch (_type)
			{
				case TutorialWindowType.progressWindow:
					StartCoroutine(SetupProgressWindow(tutGoalNum, false));
					break;
				case TutorialWindowType.skipWindow:
					StartCoroutine(SetupSkipWindow());
					break;

				default:
					break;
			}
		}

		#endregion


		#region Resume Tutorial

		void ResumeTutorial()
		{
			StartCoroutine(_ResumeTutorial());
		}

		/// <summary>
		/// The listener is replaced before ui.ResumeTutorial so only this coroutine's flag is set.
		/// The HUD, dialog, hints and time scale are restored after the window-out event, and the
		/// game group returns only if the step needs it.
		/// </summary>
		IEnumerator _ResumeTutorial()
		{
			DisableInput(InputGroupType.commonUI);

			bool finishAnim = false;

			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(delegate () {
				finishAnim = true;
			});

			ui.ResumeTutorial();

			yield return new WaitUntil(() => finishAnim);

			ui.hud.PlayHUDAnim("in");
			ui.TutorialDialogActive(true);

			ShowShownTutorialHints(true);
			ShowAllTutorialObjects(true);

			TimeScaleControl(1);

			EnableInput(InputGroupType.commonUI);

			if (stepNeedGameInput)
			{
				EnableInput(InputGroupType.game);
			}

			EnableInput(InputGroupType.hud);
		}

		#endregion


		#region Window Functions

		#region Progress Window

		/// <summary>
		/// Builds the progress window. GoalStateSetup runs before the count below, so a goal it
		/// marks as finished is already counted.
		/// </summary>
		IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
		{
			if (playHUDAnim)
			{
				ui.hud.PlayHUDAnim("out");
			}

			DisableInput(InputGroupType.hud);

			TutorialWindowDataClass data = new TutorialWindowDataClass();

			data.scrollStringArray = GameGMBase<GameGM>.instance.tutorialDataModel.tutorialTitles;
			data.goalStates = GoalStateSetup((int?)currentPart, finished);
			data.progressList = tutDataModel.tutorialProgress;
			data.totalList = GameGMBase<GameGM>.instance.tutorialDataModel.totalList;
			data.place = ui.tutorWindowList[0].layoutGroupParent;
			data.subtitleTxt = GameGMBase<GameGM>.instance.tutorialDataModel.gameChineseName;

			// Sums the progress of unlocked chapters that are at least 1. With progress {8,3},
			// availableTutBigChapter 1 and goalsCount 13, the window reads 11 / 13.
			int count = 0;
			for (int i = 0; i < availableTutBigChapter + 1; i++)
			{
				if (tutDataModel.tutorialProgress[i] >= 1)
				{
					count += tutDataModel.tutorialProgress[i];
				}
			}

			data.progressTxt = "教學進度  " + "<size=60><color=#115B74FF>" + count + " / " + goalsCount + "</color></size>";

			data.currentGoal = currentPart;
			data.bigChapterCount = availableTutBigChapter + 1;

			ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
			ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

			// In finished mode, an unfinished last unlocked chapter offers exit or the next goal
			// (currentPart + 1). A completed last chapter offers only a move to the finish window.
			// In pause mode the buttons lead to the leave window or resume.
			if (finished)
			{
				// 按「左」可離開
				if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
				{
					data.leftAction = new UnityAction(ExitEngine);
					data.leftString = "離開";

					data.rightAction = new UnityAction(delegate () {
						ui.CloseActiveWindow();
						TutorialGoalStartFromWindow(currentPart + 1);
					});
					data.rightString = "下一項教學";
				}
				else
				{
					data.rightAction = new UnityAction(ProgressWindowToFinishWindow);
					data.rightString = "按此繼續";
				}
			}
			else
			{
				data.leftAction = new UnityAction(SwitchWindowToLeaveWindow);
				data.leftString = "離開";

				data.rightAction = new UnityAction(delegate () {
					ResumeTutorial();
				});
				data.rightString = "繼續教學";
			}

			yield return StartCoroutine(ui.SetupProgressWindow(data));

			// commonUI is enabled only after the window's setup coroutine completes, so its
			// buttons do not respond during the opening animation.
			EnableInput(InputGroupType.commonUI);
		}

		#endregion


		#region Finish Window

		/// <summary>
		/// Called with no arguments, GoalStateSetup only reads progress here. This window uses
		/// tutorWindowList[1], while the progress window uses index 0.
		/// </summary>
		IEnumerator SetupFinishWindow()
		{
			TutorialWindowDataClass data = new TutorialWindowDataClass();

			data.scrollStringArray = tutDataModel.tutorialTitles;
			data.goalStates = GoalStateSetup();
			data.progressList = tutDataModel.tutorialProgress;
			data.totalList = tutDataModel.totalList;
			data.place = ui.tutorWindowList[1].layoutGroupParent;
			data.bigChapterCount = availableTutBigChapter + 1;

			bool allFinish = false;

			// Breaks at the first unlocked chapter below its total. allFinish is set only when the
			// loop reaches the last unlocked index. Example: progress {8,5} and totals {8,5} give
			// true; {8,4} gives false.
			for (int i = 0; i < availableTutBigChapter + 1; i++)
			{
				if (tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i])
				{
					break;
				}

				if (i == availableTutBigChapter)
				{
					allFinish = true;
				}
			}

			if (allFinish)
			{
				data.progressTxt = "此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
			}
			else
			{
				data.progressTxt = "此遊戲的互動教學尚未完成。\n你可點選「教學」或「重溫」以進行該教學部份";
			}

			ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
			ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

			// 按「左」可離開
			data.leftAction = new UnityAction(ExitEngine);
			data.leftString = "離開";

			data.rightAction = new UnityAction(LeaveTutToGameFromFinishWindow);
			data.rightString = "開始遊戲";

			yield return StartCoroutine(ui.FinishWindowSetup(data));

			EnableInput(InputGroupType.commonUI);
		}

		#endregion


		#region Skip Window

		/// <summary>
		/// Confirming the skip leaves for the game through the skip pop-up path, and declining
		/// resumes. SkipWindowSetting is not declared in this class.
		/// </summary>
		IEnumerator SetupSkipWindow()
		{
			yield return new WaitForEndOfFrame();

			TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

			yield return StartCoroutine(ui.SetupSkipTutWindow(data));

			EnableInput(InputGroupType.commonUI);
		}

		#endregion


		#region Leave Window

		/// <summary>
		/// Confirming exits the engine. Cancelling returns to the progress window for the current
		/// goal in unfinished mode.
		/// </summary>
		IEnumerator SetupLeaveWindow()
		{
			yield return new WaitForEndOfFrame();

			TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine,
				() => SwitchWindowToProgressWindow(tutGoalNum, false)
			);

			yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

			EnableInput(InputGroupType.commonUI);
		}

		#endregion


		// To be shared by these 3 windows
		TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
		{
			// Gives each flat goal index i below goalsCount its chapter by subtracting chapter
			// totals in turn. progressedCount is the number of goals in earlier chapters. The
			// state comes from progress[chapter] against the local index i - progressedCount:
			// above it is finished, equal to it is notFinished, below it is notOpened. Example:
			// totals {8,5}, i 10 → chapter 1, local 2; progress 3 → finished.
			TutorialGoalStateType[] goalStates_array = new TutorialGoalStateType[goalsCount];
			int bigChapter = 0;

			bool hasBeenUpdated = false;

			for (int i = 0; i < goalsCount; i++)
			{
				int goal = i;

				for (int j = 0; j < availableTutBigChapter + 1; j++)
				{
					if (goal >= tutDataModel.totalList[j])
					{
						goal -= tutDataModel.totalList[j];
					}
					else
					{
						bigChapter = j;
						break;
					}
				}

				// Both branches sum the totals of chapters before bigChapter.
				int progressedCount = 0;

				if (_currentPart != null && i == (int)_currentPart)
				{
					for (int j = 0; j < bigChapter; j++)
					{
						progressedCount += tutDataModel.totalList[j];
					}
				}
				else
				{
					for (int j = 0; j < bigChapter; j++)
					{
						progressedCount += tutDataModel.totalList[j];
					}
				}

				// In finished mode the current part's chapter is advanced by one when its progress
				// is at most the part's local index, and the goal is marked waitForFinishAnim.
				// After that update, a later goal whose local index equals the new progress shows
				// notOpened instead of notFinished.
				if (setupForFinishedTutorial)
				{
					if (
						_currentPart != null && i == (int)_currentPart
						&& tutDataModel.tutorialProgress[bigChapter] < (int)_currentPart - progressedCount + 1
					)
					{
						tutDataModel.tutorialProgress[bigChapter] += 1;
						goalStates_array[i] = TutorialGoalStateType.waitForFinishAnim;
						hasBeenUpdated = true;
					}
					else if (tutDataModel.tutorialProgress[bigChapter] > i - progressedCount)
					{
						goalStates_array[i] = TutorialGoalStateType.finished;
					}
					else if (tutDataModel.tutorialProgress[bigChapter] == i - progressedCount && !hasBeenUpdated)
					{
						goalStates_array[i] = TutorialGoalStateType.notFinished;
					}
					else
					{
						goalStates_array[i] = TutorialGoalStateType.notOpened;
					}
				}
				else
				{
					// In pause mode the advance happens only when progress is strictly below the
					// part's local index. Otherwise the ordinary comparison sets the state.
					if (
						_currentPart != null && i == (int)_currentPart
						&& tutDataModel.tutorialProgress[bigChapter] < (int)_currentPart - progressedCount
					)
					{
						tutDataModel.tutorialProgress[bigChapter] += 1;
						goalStates_array[i] = TutorialGoalStateType.waitForFinishAnim;
						hasBeenUpdated = true;
					}
					else if (tutDataModel.tutorialProgress[bigChapter] > i - progressedCount)
					{
						goalStates_array[i] = TutorialGoalStateType.finished;
					}
					else if (tutDataModel.tutorialProgress[bigChapter] == i - progressedCount)
					{
						goalStates_array[i] = TutorialGoalStateType.notFinished;
					}
					else
					{
						goalStates_array[i] = TutorialGoalStateType.notOpened;
					}
				}
			}
			// The update event fires once, after the whole array is built.
			if (hasBeenUpdated)
			{
				if (onTutorialProgressUpdate != null)
				{
					onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
				}
			}

			return goalStates_array;
		}

		#endregion


		#region Window Animation Setup

		// Switch progress window to finish window
		void ProgressWindowToFinishWindow()
		{
			StartCoroutine(_ProgressWindowToFinishWindow());
		}

		/// <summary>
		/// Each switch follows the same pattern: commonUI goes off, the UI transition plays, then a
		/// 0.8-second WaitForSecondsRealtime, which keeps running under a zero time scale. The next
		/// window's coroutine enables commonUI again.
		/// </summary>
		IEnumerator _ProgressWindowToFinishWindow()
		{
			DisableInput(InputGroupType.commonUI);
			ui.ProgressWindowToFinishWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			StartCoroutine(SetupFinishWindow());
		}

		// Switch other window to leave window
		void SwitchWindowToLeaveWindow()
		{
			StartCoroutine(_SwitchWindowToLeaveWindow());
		}

		IEnumerator _SwitchWindowToLeaveWindow()
		{
			DisableInput(InputGroupType.commonUI);
			ui.SwitchWindowToLeaveWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			StartCoroutine(SetupLeaveWindow());
		}

		// Switch other window to progress window
		void SwitchWindowToProgressWindow(int currentPart, bool finished)
		{
			StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
		}

		IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished)
		{
			DisableInput(InputGroupType.commonUI);
			ui.SwitchWindowToProgressWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			// playHUDAnim is false because the HUD was already animated out when the first window
			// opened.
			StartCoroutine(SetupProgressWindow(currentPart, finished, false));
		}

		#endregion


		#region Way Out Functions

		// Exit the engine
		void ExitEngine()
		{
			StartCoroutine(_ExitEngine());
		}

		/// <summary>
		/// Lets the exit transition play for half a real-time second before onEngineExit tells the
		/// owner to close the engine.
		/// </summary>
		IEnumerator _ExitEngine()
		{
			ui.TutorialExitEngine();
			yield return new WaitForSecondsRealtime(0.5f);

			if (onEngineExit != null)
			{
				onEngineExit.Invoke();
			}
		}

		// Leave and play game
		void LeaveTutToGameFromFinishWindow()
		{
			StartCoroutine(_LeaveTutToGameFromFinishWindow());
		}

		IEnumerator _LeaveTutToGameFromFinishWindow()
		{
			// Each flag is set by a listener and polled every frame by WaitUntil. Both events are
			// cleared first, so handlers left by other windows do not stack up.
			bool finishAnim = false;
			bool afterRestartPopupShown = false;

			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(delegate () {
				finishAnim = true;
			});

			ui.StartGameFromFinishWindow();

			yield return new WaitUntil(() => finishAnim);

			// BG reset
			backgroundPresenter.PlayRestartAnim();

			yield return new WaitForSecondsRealtime(0.5f);

			GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
			GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(delegate () {
				afterRestartPopupShown = true;
			});

			GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

			yield return new WaitUntil(() => afterRestartPopupShown);

			// GameReset resets the board and stops all coroutines, this one
			// included, so the switch event must come after this line. Any code after
			// StopAllCoroutines in this coroutine must not rely on further yields.
			GameReset();

			TimeScaleControl(1);

			if (onEngineSwitch != null)
			{
				onEngineSwitch.Invoke();
			}

		}

		// Leave and play game
		void LeaveTutToGameFromSkipPopUp()
		{
			StartCoroutine(_LeaveTutToGameFromSkipPopUp());
		}

		/// <summary>
		/// Same sequence as the finish-window path, starting from the skip pop-up's own transition.
		/// </summary>
		IEnumerator _LeaveTutToGameFromSkipPopUp()
		{
			bool finishAnim = false;
			bool afterRestartPopupShown = false;

			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(delegate () {
				finishAnim = true;
			});

			ui.StartGameFromSkipPopUp();

			yield return new WaitUntil(() => finishAnim);

			// BG reset
			backgroundPresenter.PlayRestartAnim();

			yield return new WaitForSecondsRealtime(0.5f);

			GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
			GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(delegate () {
				afterRestartPopupShown = true;
			});

			GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

			yield return new WaitUntil(() => afterRestartPopupShown);

			GameReset();

			TimeScaleControl(1);

			if (onEngineSwitch != null)
			{
				onEngineSwitch.Invoke();
			}
		}

		/// Reset the game to initial state.
		void GameReset()
		{
			// StopAllCoroutines comes last, after the map and scene are cleared, and stops every
			// coroutine started on this component, including the step and finish animations.
			Debug.Log("Reset Game");

			mapView.MapEndGame();
			SceneClear();
			StopAllCoroutines();
		}

		/// <summary>
		/// Used before a goal is started from a window and during GameReset. It clears grid labels
		/// and then every tutorial hint.
		/// </summary>
		void SceneClear()
		{
			ClearAllTutorialObjects();
			ClearShownTutorialHints();
		}

		#endregion


		/// <summary>
		/// Both parameters are ignored. Game input is turned off before the step advances, which at
		/// step 6 moves the script to step 7.
		/// </summary>
		void Clicked(GridView gv, Vector3 _pos)
		{
			AllowGameInput(false);

			tutStepNum++;
			TextSetup();

			tutStepIEumerator = TutorialStepSetup();
			StartCoroutine(tutStepIEumerator);
		}

		IEnumerator _AnswerCheck()
		{

			yield return StartCoroutine(CheckAnswer());
		}

		int CountMatchedConnectPoints()
		{

			int counter = 0;

			return counter;
		}


		#region Tutorial Game Object Setup

		/// <summary>
		/// Builds ten slots, 0–9, with items only in slots 1, 2 and 3 and spaces elsewhere. Every
		/// item's button is switched off until step 6 enables item 3. The drop-down animation is
		/// started without waiting for it.
		/// </summary>
		void TutorialGameObjecSetup1()
		{
			gridPresenter.CreateSpace(0);
			gridPresenter.CreateItem(1, 2);
			gridPresenter.CreateItem(2, 11);
			gridPresenter.CreateItem(3, 5);
			gridPresenter.CreateSpace(4);
			gridPresenter.CreateSpace(5);
			gridPresenter.CreateSpace(6);
			gridPresenter.CreateSpace(7);
			gridPresenter.CreateSpace(8);
			gridPresenter.CreateSpace(9);

			foreach (var grid in gridPresenter.listOfItems)
			{
				grid.OffButton();
			}

			StartCoroutine(gridPresenter.DropDownAnimation());
		}
		/// <summary>
		/// Same layout as TutorialGameObjecSetup1 except slot 3 is created with 6 instead of 5.
		/// </summary>
		void TutorialGameObjecSetup2()
		{
			gridPresenter.CreateSpace(0);
			gridPresenter.CreateItem(1, 2);
			gridPresenter.CreateItem(2, 11);
			gridPresenter.CreateItem(3, 6);
			gridPresenter.CreateSpace(4);
			gridPresenter.CreateSpace(5);
			gridPresenter.CreateSpace(6);
			gridPresenter.CreateSpace(7);
			gridPresenter.CreateSpace(8);
			gridPresenter.CreateSpace(9);

			foreach (var grid in gridPresenter.listOfItems)
			{
				grid.OffButton();
			}

			StartCoroutine(gridPresenter.DropDownAnimation());
		}

		#endregion
	}
}
