/*
 * Runs a scripted interactive tutorial with four goals for a mushroom-picking game, built on
 * GameTutEngineBase. Init caches presenters and UI from the GameGM singleton and resets the
 * counters. TutorialStart reconciles saved progress, then either starts the goal the player is
 * forced into or opens the finish window that lists every goal. Inside a goal, the step number is
 * advanced either by the continue button (NextStep) or by a matching mushroom click
 * (MushroomClicked), and each advance restarts TutorialStepSetup to build that step's mushrooms,
 * highlight masks and pointing hands. Input is gated per group through inputEnableList, and pause,
 * skip, leave and progress windows are chained by coroutines that block common UI while they
 * animate.
 */
using System.Collections;
using System.Collections.Generic;
using PelraVio;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using GameCommonUI;
using Pathfinding;

namespace v006_set
{
	/// <summary>
	/// Holds the tutorial's position as tutGoalNum/tutStepNum, both inherited and both -1 after
	/// Init. It also holds the per-chapter progress in tutDataModel.tutorialProgress, where -1
	/// means never opened and any other value is the number of goals already finished in that
	/// chapter.
	/// </summary>
	public class GameEngineTutorial : GameTutEngineBase
	{	
		/// <summary>
		/// Shortcut to GameGM's tutorialDataModel, filled by SetupShortCut. Methods that run before
		/// Init, such as SetTutorialProgress and CheckIfForceTutorial, go through the singleton
		/// instead.
		/// </summary>
		private TutorialDataModel tutDataModel;

		private BackgroundViewPresenter backgroundPresenter;
		private MushroomViewPresenter mushroomPresenter;

		private GameCommonUI.CommonUI ui;
		private RectTransform uiCanvasRect;	
		/// <summary>
		/// Remembers whether the current step wanted mushroom clicks, so that _ResumeTutorial can
		/// restore game input after a pause, which clears it. Only AllowGameInput writes this
		/// field.
		/// </summary>
		private bool stepNeedGameInput;
		/// <summary>
		/// Set of input groups that are currently allowed; a group is either in it or not, and is
		/// never listed twice. It is created in Init, so EnableInput, DisableInput and
		/// MushroomClicked must not run before Init.
		/// </summary>
		private List<InputGroupType> inputEnableList;

		/// <summary>
		/// Adds the group only if it is absent, so repeated calls are harmless. The hud and
		/// commonUI groups also switch the matching Unity state: HUD interactability and the
		/// raycast blocking of the common UI blocker. The game group has no side effect here; only
		/// MushroomClicked checks it.
		/// </summary>
		private void EnableInput(InputGroupType theType){
			if(!inputEnableList.Contains(theType)){
				inputEnableList.Add(theType);
			}
			if(theType == InputGroupType.hud){
				HUDViewInputUpdate(true);
			}
			if(theType == InputGroupType.commonUI){
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = true;
			}
		}

		/// <summary>
		/// Mirror of EnableInput. List.Remove returns false and does nothing when the group was
		/// never enabled, so this is safe to call unconditionally, as PauseTutorial does for all
		/// three groups.
		/// </summary>
		private void DisableInput(InputGroupType theType){
			inputEnableList.Remove(theType);
			if(theType == InputGroupType.hud){
				HUDViewInputUpdate(false);
			}
			if(theType == InputGroupType.commonUI){
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = false;
			}
		}

		private void HUDViewInputUpdate(bool canInput){
            GameGMBase<GameGM>.instance.commonUI.hud.SetInteractable(canInput);
		}

		/// <summary>
		/// Used to ignore a window button press while common UI is locked for a transition.
		/// </summary>
		private bool CheckInputEnabled(InputGroupType theType){
			if(inputEnableList.Contains(theType)){return true;}
			return false;
		}

		protected override void Start(){
			base.Start();
		}

		protected override void Update(){
			base.Update();
		}

		/// <summary>
		/// Drops every listener on the base engine events so that nothing outside still calls into
		/// this destroyed component.
		/// </summary>
		private void OnDestroy(){
			onEngineReady.RemoveAllListeners();
			onEngineRestart.RemoveAllListeners();
			onEngineExit.RemoveAllListeners();
			onTutorialProgressUpdate.RemoveAllListeners();
			onEngineSwitch.RemoveAllListeners();
		}

		/// <summary>
		/// Must be run as a coroutine and completed before TutorialStart. The base Init runs first,
		/// then references are cached, because every later step uses the cached presenters and ui.
		/// </summary>
		public IEnumerator Init(List<GameObject> background){
			yield return StartCoroutine(base.Init());
			SetupShortCut();

			mushroomPresenter.Init();
			backgroundPresenter.Init();
			// Keeps an already present background and only builds one from the passed objects when
			// the presenter has none.
			if(!backgroundPresenter.GetCurrentBackground()){
				backgroundPresenter.SetupBackground(background);
			}


			// Fresh input set and sentinel -1 position: no goal or step is active until
			// DetermineProgress or a window chooses one.
			inputEnableList = new List<InputGroupType>();
			tutGoalNum = -1;
			tutStepNum = -1;
			goalsCount = 0;
			// Listeners and UI callbacks are wired only after the counters are reset, and
			// onEngineReady fires last so subscribers see a fully prepared engine.
			AssignViewEvents();
			SetupCommonUI();

			if(onEngineReady != null){onEngineReady.Invoke();}
		}

		private void SetupShortCut(){
			tutDataModel = GameGMBase<GameGM>.instance.tutorialDataModel;
			mushroomPresenter = GameGMBase<GameGM>.instance.mushroomPresenter;
			backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;
            ui = GameGMBase<GameGM>.instance.commonUI;
            // Takes the RectTransform from the root of the hints parent's hierarchy, not from the
            // hints parent itself.
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
		}

		private void AssignViewEvents(){
			// Clearing first keeps re-Init from stacking a second MushroomClicked handler, which
			// would process every click twice.
			mushroomPresenter.onMushroomClicked.RemoveAllListeners();
			mushroomPresenter.onMushroomClicked.AddListener(MushroomClicked);
		}
			
		/// <summary>
		/// Hooks the pause and skip buttons to PauseTutorial with the matching window type, and
		/// gives NextStep to the common UI as the tutorial advance callback. The same
		/// clear-then-add pattern keeps repeated Init calls from doubling the handlers.
		/// </summary>
		private void SetupCommonUI(){
			HUDDataClass thisHudData = new HUDDataClass();
			thisHudData.hudType = HUDTypeName.TutType0;

			GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
			GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.AddListener(()=>{
				PauseTutorial(TutorialWindowType.progressWindow);
			});

			GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
			GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.AddListener(()=>{
				PauseTutorial(TutorialWindowType.skipWindow);
			});

			GameGMBase<GameGM>.instance.commonUI.SetupTutorialCommonUI(thisHudData, NextStep);
		}

		/// <summary>
		/// Aligns tutorialProgress with totalList, one entry per chapter, and creates the list if
		/// it is null. Missing trailing entries are always appended as -1 (unopened).
		/// </summary>
		public void SetTutorialProgress(int[] totalList){
			// A negative serverLevel only pads. A stored list longer than totalList is kept as it
			// is, because diff is then negative and the loop does not run.
			if(GameGMBase<GameGM>.instance.serverLevel < 0){
				if(GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null){
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
				}
				int diff = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
				for(int i = 0; i < diff; i++){
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
				}
			}else{
				if(GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null){
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
				}
				int diff = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;

				if(diff < 0){
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
					// Recomputed against the new empty list, so diff equals totalList.Length and
					// the loop below fills every chapter with -1.
					diff = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
				}else if(diff == 0){
					for(int i = 0; i < totalList.Length; i++){
						if(totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i]){
							GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
						}
					}
				}else{
					for(int i = 0; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++){
						if(totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i]){
							GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
						}
					}
				}
				for(int i = 0; i < diff; i++){
					GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
				}
			}
		}

		/// <summary>
		/// Reports whether the player must be sent into the tutorial. That is true when chapter 0
		/// was never opened, or when serverLevel is positive and some later chapter whose
		/// tutLevelList threshold is at or below serverLevel is still -1. Example: serverLevel 3,
		/// tutLevelList {0,2,5}, progress {2,-1,-1} returns true because of chapter 1. An empty or
		/// null list returns false.
		/// </summary>
		public bool CheckIfForceTutorial(){
			if(GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress != null &&
				GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count > 0){
				if(GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[0] == -1){
					return true;
				}
				if(GameGMBase<GameGM>.instance.serverLevel > 0){
					// Starts at 1 because chapter 0 was already decided above. Only the first
					// unopened, unlocked chapter is needed to answer true.
					for(int i = 1; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++){
						if(GameGMBase<GameGM>.instance.serverLevel >= GameGMBase<GameGM>.instance.tutorialDataModel.tutLevelList[i] &&
							GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] == -1){
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Picks the forced goal and computes goalsCount and availableTutBigChapter, which the
		/// windows and GoalStateSetup depend on. It must run before any window is built.
		/// </summary>
		private void DetermineProgress(bool wasForcedToTutorial){
			bool isChange = false;
			if(wasForcedToTutorial &&
				tutDataModel.tutorialProgress != null &&
				tutDataModel.tutorialProgress.Count > 0){
				// The forced goal is read while the -1 markers still exist; the second block below
				// turns them into 0, so reversing the two blocks would lose the choice.
				if(tutDataModel.tutorialProgress[0] == -1){
					tutGoalNum = 0;
				}

				if(GameGMBase<GameGM>.instance.serverLevel > 0){
					// No break, so a later match overrides both an earlier one and the chapter-0
					// choice. With progress {-1,-1,-1} and chapters 1 and 2 unlocked, tutGoalNum
					// ends as 2.
					for(int i = 1; i < tutDataModel.tutorialProgress.Count; i++){
						if(GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i] &&
							tutDataModel.tutorialProgress[i] == -1){
							tutGoalNum  = i;
						}
					}
				}
			}
			if(tutDataModel.tutorialProgress != null &&
				tutDataModel.tutorialProgress.Count > 0){
				// goalsCount becomes the sum of totalList over unlocked chapters, and
				// availableTutBigChapter the highest unlocked index. Example: serverLevel 3,
				// tutLevelList {0,2,5}, totalList {16,14,14} give goalsCount 30 and
				// availableTutBigChapter 1.
				goalsCount = 0;
				if(GameGMBase<GameGM>.instance.serverLevel > 0){
					for(int i = 0; i < tutDataModel.tutorialProgress.Count; i++){
						if(GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i]){
							goalsCount += tutDataModel.totalList[i];
							availableTutBigChapter = i;


							// Opening an unlocked chapter moves it from -1 to 0 finished goals;
							// isChange makes sure listeners hear about it once at the end.
							if(tutDataModel.tutorialProgress[i] == -1){
								tutDataModel.tutorialProgress[i] = 0;
								isChange = true;
							}
						}
					}
					Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize<List<int>>(tutDataModel.tutorialProgress));


					Debug.Log("Goals count = " + goalsCount);
				}else{
					// With serverLevel zero or below only index 0 is considered, and only if
					// serverLevel meets its threshold. Otherwise goalsCount stays 0 and
					// availableTutBigChapter keeps its previous value.
					for(int i = 0; i < tutDataModel.tutorialProgress.Count; i++){
						if(i == 0 && GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i]){
							goalsCount += tutDataModel.totalList[i];
							availableTutBigChapter = i;
							if(tutDataModel.tutorialProgress[i] == -1){
								tutDataModel.tutorialProgress[i] = 0;
								isChange = true;
							}
						}
					}
				}
			}
			if(isChange && onTutorialProgressUpdate != null){
				onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
			}
		}

		/// <summary>
		/// Entry point after Init. The base GameStart is awaited, then music and the background
		/// start animation run, and progress is resolved before choosing between a forced goal and
		/// the finish window.
		/// </summary>
		public IEnumerator TutorialStart(bool isForcedToTutorial){
			yield return StartCoroutine(base.GameStart());
			ui.PlayBGM(backgroundPresenter.bgm);
			backgroundPresenter.PlayStartAnim();
			DetermineProgress(isForcedToTutorial);
			if(isForcedToTutorial){
				ForcedTutorial();
			}else{
				StartCoroutine(SetupFinishWindow());
			}
		}

		/// <summary>
		/// Starts with no goal argument, so TutorialGoalStart uses the tutGoalNum chosen by
		/// DetermineProgress and also enables common UI.
		/// </summary>
		private void ForcedTutorial(){
			TutorialGoalStart();
		}

		/// <summary>
		/// Button handler from the progress and finish windows. The commonUI check makes a press
		/// during a window transition, or a second quick press, do nothing, and the group is
		/// disabled at once so that only the first press starts a goal.
		/// </summary>
		private void TutorialGoalStartFromWindow(int goalNum){
			if(CheckInputEnabled(InputGroupType.commonUI)){
				DisableInput(InputGroupType.commonUI);
				ui.TutorialGoalStartFromWindow();
				// Removes mushrooms and hints from whatever step was shown before the new goal
				// starts.
				SceneClear();
				TutorialGoalStart(goalNum);
			}
		}

		/// <summary>
		/// Restarts a goal at step 0. The optional argument overrides tutGoalNum when the goal is
		/// chosen from a window.
		/// </summary>
		private void TutorialGoalStart(int? goal = null){
			ui.hud.PlayHUDAnim("in");
			// Stops a step coroutine or finish animation that is still running, so that their
			// delayed UI calls cannot act on the new goal.
			if(tutStepIEumerator != null){
				StopCoroutine(tutStepIEumerator);
			}
			if(tutFinishTickIEnumerator != null){
				StopCoroutine(tutFinishTickIEnumerator);
			}
			if(goal.HasValue){
				tutGoalNum = goal.Value;
			}
			tutStepNum = 0;
			if(tutGoalNum >= 0 &&
				tutGoalNum < tutDataModel.tutorialTitles.Length){
				// An out-of-range goal only logs an error here and leaves the HUD title unchanged.
				ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
			}else{
				Debug.LogError("Incorrect \"tutGoalNum\" !!!");
			}

			TextSetup();

			tutStepIEumerator = TutorialStepSetup();
			StartCoroutine(tutStepIEumerator);
			// Normal time, no mushroom clicks, HUD usable. Common UI is enabled here only for the
			// forced path; after a window start it stays disabled until step 0 of the goal enables
			// it.
			TimeScaleControl(1f);
			AllowGameInput(false);
			EnableInput(InputGroupType.hud);
			if(!goal.HasValue){
				EnableInput(InputGroupType.commonUI);
			}
		}

		/// <summary>
		/// One coroutine per step, selected by tutGoalNum and then tutStepNum; any pair without a
		/// case does nothing. Most steps show the dialog and reveal the continue button after one
		/// second, which NextStep then advances. Click steps show a hand and enable game input, and
		/// MushroomClicked advances them instead. Every WaitForSeconds here uses scaled time.
		/// </summary>
		public IEnumerator TutorialStepSetup(){
			// Everything the step does is deferred to the end of the current frame.
			yield return new WaitForEndOfFrame();
			switch(tutGoalNum){
			case 0:
				switch(tutStepNum){
				// Step 0 of every goal re-enables common UI, which TutorialGoalStartFromWindow
				// left disabled.
				case 0:
					{
						EnableInput(InputGroupType.commonUI);
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 1:
					{
						// Spawns this goal's first four mushrooms; the later steps read
						// listOfMushroom[0] to [3], so those four entries must exist by then.
						TutorialGameObjectSetup1Part1();
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 2:
					{
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 3:
					{
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 4:
					{
						// Highlights all four mushrooms with a 250 by 300 mask each. The continue
						// button is re-enabled after one second without being hidden first, so it
						// keeps whatever state the previous step left.
						ClearShownTutorialHints();

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetPos4 = mushroomPresenter.listOfMushroom[3].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3, targetPos4},
							new Vector2[]{targetSize, targetSize, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 5:
					{
						// Removes the previous mask, waits one second, then highlights only the
						// first three mushrooms.
						ClearShownTutorialHints();

						yield return new WaitForSeconds(1f);

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3},
							new Vector2[]{targetSize, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 6:
					{
						// First click step: a hand points at listOfMushroom[0] and game input is
						// opened. The step advances only through MushroomClicked when positionId 0
						// is clicked.
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 7:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[1].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 8:
					{
						ClearShownTutorialHints();

						// Passes default(Vector2?), the same null value the other hand steps pass.
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[2].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							default(Vector2?),
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 9:
					{
						// Answer feedback for the three clicked mushrooms. After one second the
						// whole set is removed, so the next step must spawn a new set before
						// indexing listOfMushroom.
						ClearShownTutorialHints();

						ui.AnswerCorrect(0);
						List<MushroomView> correct = new List<MushroomView>();
						correct.Add(mushroomPresenter.listOfMushroom[2]);
						correct.Add(mushroomPresenter.listOfMushroom[1]);
						correct.Add(mushroomPresenter.listOfMushroom[0]);
						foreach(MushroomView target in correct){
							target.CorrectAnim();
						}

						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ClearAllTutorialObjects();
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 10:
					{
						ClearShownTutorialHints();

						// Second mushroom set, followed by one second before it is masked.
						TutorialGameObjectSetup1Part2();
						yield return new WaitForSeconds(1f);

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetPos4 = mushroomPresenter.listOfMushroom[3].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3, targetPos4},
							new Vector2[]{targetSize, targetSize, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 11:
					{
						ClearShownTutorialHints();

						yield return new WaitForSeconds(1f);

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						// This mask covers index 3 instead of 0, which matches the three mushrooms
						// clicked in steps 12 to 14.
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[3].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3},
							new Vector2[]{targetSize, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 12:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[3].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 13:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[2].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 14:
					{
						// Unlike its siblings, this step opens game input before clearing the
						// hints, with the same result.
						AllowGameInput(true);
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[1].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							default(Vector2?),
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);
					}
					break;
				case 15:
					{
						ClearShownTutorialHints();

						ui.AnswerCorrect(0);
						List<MushroomView> correct = new List<MushroomView>();
						correct.Add(mushroomPresenter.listOfMushroom[2]);
						correct.Add(mushroomPresenter.listOfMushroom[1]);
						correct.Add(mushroomPresenter.listOfMushroom[3]);
						foreach(MushroomView target in correct){
							target.CorrectAnim();
						}

						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						// After the scaled one-second wait, the final step also waits for the
						// common UI finish animation before it clears the mushrooms. NextStep
						// treats step 15 as the end of goal 0.
						yield return new WaitForSeconds(1f);

						//finish anim...
						yield return StartCoroutine(ui.PlayFinishTutAnim());
						ClearAllTutorialObjects();
						ui.TutorialContinueBtnActive(true);
					}
					break;
				}
				break;
			// Goals 1 to 3 use the same layout with 14 steps (0 to 13): two dialog steps, a first
			// set of three clicks in steps 4 to 6, a feedback step, a second set in step 8, three
			// clicks in steps 10 to 12, and the finish in step 13.
			case 1:
				switch(tutStepNum){
				case 0:
					{
						EnableInput(InputGroupType.commonUI);
						// Only goal 1 explicitly closes game input at step 0; TutorialGoalStart
						// has already closed it for every goal.
						AllowGameInput(false);
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 1:
					{
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 2:
					{
						TutorialGameObjectSetup2Part1();
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 3:
					{
						ClearShownTutorialHints();

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3},
							new Vector2[]{targetSize, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 4:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 5:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[1].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 6:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[2].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							default(Vector2?),
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 7:
					{
						ClearShownTutorialHints();

						ui.AnswerCorrect(0);
						List<MushroomView> correct = new List<MushroomView>();
						correct.Add(mushroomPresenter.listOfMushroom[2]);
						correct.Add(mushroomPresenter.listOfMushroom[1]);
						correct.Add(mushroomPresenter.listOfMushroom[0]);
						foreach(MushroomView target in correct){
							target.CorrectAnim();
						}

						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ClearAllTutorialObjects();
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 8:
					{
						TutorialGameObjectSetup2Part2();
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 9:
					{
						ClearShownTutorialHints();

						yield return new WaitForSeconds(1f);

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[3].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3},
							new Vector2[]{targetSize, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 10:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[3].transform.position;
						// Moves the hand 0.3 world units left and down from the mushroom's
						// position before it is placed.
						targetPos1.x -= 0.3f;
						targetPos1.y -= 0.3f;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 11:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[2].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 12:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[1].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 13:
					{
						ClearShownTutorialHints();

						ui.AnswerCorrect(0);
						List<MushroomView> correct = new List<MushroomView>();
						correct.Add(mushroomPresenter.listOfMushroom[2]);
						correct.Add(mushroomPresenter.listOfMushroom[1]);
						correct.Add(mushroomPresenter.listOfMushroom[3]);
						foreach(MushroomView target in correct){
							target.CorrectAnim();
						}

						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);

						//finish anim...
						yield return StartCoroutine(ui.PlayFinishTutAnim());
						ClearAllTutorialObjects();
						ui.TutorialContinueBtnActive(true);
					}
					break;
				}
				break;
			case 2:
				switch(tutStepNum){
				case 0:
					{
						EnableInput(InputGroupType.commonUI);
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 1:
					{
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 2:
					{
						TutorialGameObjectSetup3Part1();
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 3:
					{
						ClearShownTutorialHints();

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3},
							new Vector2[]{targetSize, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 4:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 5:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[1].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 6:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[2].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 7:
					{
						ClearShownTutorialHints();

						ui.AnswerCorrect(0);
						List<MushroomView> correct = new List<MushroomView>();
						correct.Add(mushroomPresenter.listOfMushroom[2]);
						correct.Add(mushroomPresenter.listOfMushroom[1]);
						correct.Add(mushroomPresenter.listOfMushroom[0]);
						foreach(MushroomView target in correct){
							target.CorrectAnim();
						}

						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ClearAllTutorialObjects();
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 8:
					{
						TutorialGameObjectSetup3Part2();
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 9:
					{
						ClearShownTutorialHints();

						yield return new WaitForSeconds(1f);

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[3].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3},
							new Vector2[]{targetSize, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 10:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[3].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 11:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[2].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 12:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[1].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 13:
					{
						ClearShownTutorialHints();

						ui.AnswerCorrect(0);
						List<MushroomView> correct = new List<MushroomView>();
						correct.Add(mushroomPresenter.listOfMushroom[2]);
						correct.Add(mushroomPresenter.listOfMushroom[1]);
						correct.Add(mushroomPresenter.listOfMushroom[3]);
						foreach(MushroomView target in correct){
							target.CorrectAnim();
						}

						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);

						//finish anim...
						yield return StartCoroutine(ui.PlayFinishTutAnim());
						ClearAllTutorialObjects();
						ui.TutorialContinueBtnActive(true);
					}
					break;
				}
				break;
			case 3:
				switch(tutStepNum){
				case 0:
					{
						EnableInput(InputGroupType.commonUI);
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 1:
					{
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 2:
					{
						TutorialGameObjectSetup4Part1();
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 3:
					{
						ClearShownTutorialHints();

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3},
							new Vector2[]{targetSize, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 4:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[0].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 5:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[1].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 6:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[2].transform.position;
						// Same 0.3 world-unit left and down shift as goal 1, step 10.
						targetPos1.x -= 0.3f;
						targetPos1.y -= 0.3f;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 7:
					{
						ClearShownTutorialHints();

						ui.AnswerCorrect(0);
						List<MushroomView> correct = new List<MushroomView>();
						correct.Add(mushroomPresenter.listOfMushroom[2]);
						correct.Add(mushroomPresenter.listOfMushroom[1]);
						correct.Add(mushroomPresenter.listOfMushroom[0]);
						foreach(MushroomView target in correct){
							target.CorrectAnim();
						}

						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ClearAllTutorialObjects();
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 8:
					{
						TutorialGameObjectSetup4Part2();
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 9:
					{
						ClearShownTutorialHints();

						yield return new WaitForSeconds(1f);

						RectTransform hintRect = null;
						TextureMask_RoundedRectangle blackMask = null;
						Rect brightArea = new Rect();
						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[3].transform.position;
						Vector2 targetPos2 = mushroomPresenter.listOfMushroom[1].transform.position;
						Vector2 targetPos3 = mushroomPresenter.listOfMushroom[2].transform.position;
						Vector2 targetSize = new Vector2(250, 300);
						// The first highlight is 1.6 times wider, 400 by 300, while the other two
						// stay 250 by 300.
						Vector2 targetSize2 = new Vector2(250 * 1.6f, 300);
						hintRect = ui.CreateTextureMask(
							Camera.main,
							new Vector2[]{targetPos1, targetPos2, targetPos3},
							new Vector2[]{targetSize2, targetSize, targetSize},
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
					}
					break;
				case 10:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[1].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 11:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[2].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 12:
					{
						ClearShownTutorialHints();

						Vector2 targetPos1 = mushroomPresenter.listOfMushroom[3].transform.position;
						RectTransform hintRect = ui.CreateClickHand(
							Camera.main,
							targetPos1,
							null,
							ui.tutorHintsParent
						);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);
					}
					break;
				case 13:
					{
						ClearShownTutorialHints();

						ui.AnswerCorrect(0);
						List<MushroomView> correct = new List<MushroomView>();
						correct.Add(mushroomPresenter.listOfMushroom[2]);
						correct.Add(mushroomPresenter.listOfMushroom[1]);
						correct.Add(mushroomPresenter.listOfMushroom[3]);
						foreach(MushroomView target in correct){
							target.CorrectAnim();
						}

						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);

						//finish anim...
						tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
						yield return StartCoroutine(tutFinishTickIEnumerator);
						ClearAllTutorialObjects();
						ui.TutorialContinueBtnActive(true);
					}
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Callback of the common UI continue button, registered in SetupCommonUI. On a goal's last
		/// step (15 for goal 0, 13 for goals 1 to 3) it closes the dialog and records completion;
		/// otherwise it advances one step and starts a new step coroutine. A tutGoalNum outside 0
		/// to 3 does nothing.
		/// </summary>
		public void NextStep(){
			switch(tutGoalNum){
			case 0:
				switch(tutStepNum){
				case 15:
					{
						ui.TutorialDialogActive(false);
						FinishTutPart(0);
					}
					break;
				default:
					{
						// The UI transition comes first, then the counter is incremented, so
						// TextSetup and TutorialStepSetup both read the new step.
						ui.TutorialNextStep();
						tutStepNum++;
						TextSetup();
						tutStepIEumerator = TutorialStepSetup();
						StartCoroutine(tutStepIEumerator);
					}
					break;
				}
				break;
			case 1:
				switch(tutStepNum){
				case 13:
					{
						ui.TutorialDialogActive(false);
						FinishTutPart(1);
					}
					break;
				default:
					{
						ui.TutorialNextStep();
						tutStepNum++;
						TextSetup();
						tutStepIEumerator = TutorialStepSetup();
						StartCoroutine(tutStepIEumerator);
					}
					break;
				}
				break;
			case 2:
				switch(tutStepNum){
				case 13:
					{
						ui.TutorialDialogActive(false);
						FinishTutPart(2);
					}
					break;
				default:
					{
						ui.TutorialNextStep();
						tutStepNum++;
						TextSetup();
						tutStepIEumerator = TutorialStepSetup();
						StartCoroutine(tutStepIEumerator);
					}
					break;
				}
				break;
			case 3:
				switch(tutStepNum){
				case 13:
					{
						ui.TutorialDialogActive(false);
						FinishTutPart(3);
					}
					break;
				default:
					{
						ui.TutorialNextStep();
						tutStepNum++;
						TextSetup();
						tutStepIEumerator = TutorialStepSetup();
						StartCoroutine(tutStepIEumerator);
					}
					break;
				}
				break;
			}
		}
			
		/// <summary>
		/// Shows the hint for the current goal and step with a counter of step+1 over the number of
		/// hints; step 3 of a goal with 14 hints shows 4 / 14. Both indexes must be valid for
		/// tutString.
		/// </summary>
		private void TextSetup(){
			ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
		}

		/// <summary>
		/// The single way to change game input from the steps, so that stepNeedGameInput always
		/// matches the last request and a resume restores it correctly.
		/// </summary>
		private void AllowGameInput(bool allow){
			if(allow){
				EnableInput(InputGroupType.game);
			}else{
				DisableInput(InputGroupType.game);
			}
			stepNeedGameInput = allow;
		}

		/// <summary>
		/// Records a created hint so that it can be hidden during a pause and destroyed on the next
		/// step.
		/// </summary>
		private void AddTutorialHintsToList(RectTransform theObject){
            ui.shownTutorHintList.Add(theObject);
		}

		/// <summary>
		/// Destroys the tracked hints from the end of the list so that RemoveAt does not shift
		/// unvisited items, then destroys every remaining child of the hints parent, including ones
		/// that were never tracked.
		/// </summary>
		private void ClearShownTutorialHints(){
            for(int i = ui.shownTutorHintList.Count-1; i >= 0; i--){
                GameObject thisObj = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(thisObj);
			}
            for(int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--){
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
			}

		}

		/// <summary>
		/// Removes every mushroom through the presenter; SceneClear also calls it when a goal is
		/// restarted or the game is reset.
		/// </summary>
		private void ClearAllTutorialObjects(){
			mushroomPresenter.RemoveAllMushroom();
		}

		private void ShowShownTutorialHints(bool isShow){
            for(int i = ui.shownTutorHintList.Count-1; i >= 0; i--){
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
			}
		}

		private void ShowAllTutorialObjects(bool isShow){
		}

		/// <summary>
		/// Ends a goal: any entry of tutorialProgress below index tutGoalNum that is still -1
		/// becomes 0, then the progress window opens in finished mode, where GoalStateSetup credits
		/// the goal.
		/// </summary>
		private void FinishTutPart(int part){
			for(int i = 0; i < tutGoalNum; i++){
				if(tutDataModel.tutorialProgress[i] < 0){
					tutDataModel.tutorialProgress[i] = 0;
				}
			}
			StartCoroutine(SetupProgressWindow(part, true));
		}

		/// <summary>
		/// Freezes the tutorial before a window appears. All three input groups are closed, time
		/// scale is set to 0, and the HUD, dialog and hints are hidden without being destroyed, so
		/// _ResumeTutorial can show them again. stepNeedGameInput is left alone on purpose, since
		/// DisableInput does not touch it.
		/// </summary>
		private void PauseTutorial(TutorialWindowType _type){
			Debug.Log("PauseTutorial: " + _type);
			DisableInput(InputGroupType.game);
			DisableInput(InputGroupType.commonUI);
			DisableInput(InputGroupType.hud);
			TimeScaleControl(0f);
			ui.hud.PlayHUDAnim("out");
			ui.TutorialDialogActive(false);
			ShowShownTutorialHints(false);
			ShowAllTutorialObjects(false);

			switch(_type){
			case TutorialWindowType.progressWindow:
				// Pausing shows progress for the current goal, not finished, so no goal is
				// credited.
				StartCoroutine(SetupProgressWindow(tutGoalNum, false));
				break;
			case TutorialWindowType.skipWindow:
				StartCoroutine(SetupSkipWindow());
				break;
			default:
				break;
			}
		}

		private void ResumeTutorial(){
			StartCoroutine(_ResumeTutorial());
		}

		/// <summary>
		/// Waits for the common UI to report that the window has animated out before the tutorial
		/// is restored. The listener is replaced, not added, so an earlier window's flag cannot be
		/// set twice.
		/// </summary>
		private IEnumerator _ResumeTutorial(){
			DisableInput(InputGroupType.commonUI);

			bool finishAnim = false;
			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(()=>{
				finishAnim = true;
			});
			ui.ResumeTutorial();

			yield return new WaitUntil(()=>{return finishAnim;});

			ui.hud.PlayHUDAnim("in");
			ui.TutorialDialogActive(true);

			ShowShownTutorialHints(true);
			ShowAllTutorialObjects(true);
			// Order matters: time resumes before input is re-enabled. Game input comes back only
			// if the paused step was a click step.
			TimeScaleControl(1f);

			EnableInput(InputGroupType.commonUI);
			if(stepNeedGameInput){
				EnableInput(InputGroupType.game);
			}
			EnableInput(InputGroupType.hud);
		}
			
		/// <summary>
		/// Fills and shows the progress window. When finished is true, the GoalStateSetup call
		/// below may increment tutorialProgress for currentPart, so the count and the button choice
		/// below already include the goal just completed. playHUDAnim is false when coming from the
		/// leave window, where the HUD is already out.
		/// </summary>
		private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true){
			if(playHUDAnim){
				ui.hud.PlayHUDAnim("out");
			}
			DisableInput(InputGroupType.hud);
			TutorialWindowDataClass data = new TutorialWindowDataClass();
			data.scrollStringArray = GameGMBase<GameGM>.instance.tutorialDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup(currentPart, finished);
			data.progressList = tutDataModel.tutorialProgress;
			data.totalList = GameGMBase<GameGM>.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;
			data.subtitleTxt = GameGMBase<GameGM>.instance.tutorialDataModel.gameChineseName;


			// Sums the finished goals over unlocked chapters, skipping -1 and 0. Example: progress
			// {16,3,-1} with availableTutBigChapter 1 gives 19, shown against goalsCount.
			int count = 0;
			for(int i = 0; i < availableTutBigChapter + 1; i++){
				if(tutDataModel.tutorialProgress[i] >= 1){
					count += tutDataModel.tutorialProgress[i];
				}
			}
			data.progressTxt = "教學進度  <size=60><color=#115B74FF>" +count.ToString() + " / " + goalsCount.ToString() + "</color></size>";

			data.currentGoal = currentPart;
			data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            // Replaced, not added, so a goal button press starts exactly one goal.
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);
			if(finished){
				// Only the highest unlocked chapter decides the buttons. If it still has goals
				// left, the player can exit or go on to currentPart+1; otherwise the only action
				// leads to the finish window.
				if(tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter]){
					data.leftAction = ExitEngine;
					data.leftString = "離開";
					data.rightAction = ()=>{
						ui.CloseActiveWindow();
						TutorialGoalStartFromWindow(currentPart+1);
					};
					data.rightString = "下一項教學";
				}else{
					data.rightAction = ProgressWindowToFinishWindow;
					data.rightString = "按此繼續";
				}
			}else{
				// Paused, not finished: the left button swaps to the leave confirmation and the
				// right one resumes.
				data.leftAction = SwitchWindowToLeaveWindow;
				data.leftString = "離開";
				data.rightAction = ()=>{
					ResumeTutorial();
				};
				data.rightString = "繼續教學";
			}
			yield return StartCoroutine(ui.SetupProgressWindow(data));
			// Common UI opens only after the window's setup coroutine completes, so a press during
			// the entrance animation is ignored.
			EnableInput(InputGroupType.commonUI);
		}

		/// <summary>
		/// Window shown when the tutorial is not forced or after the last goal. It uses the second
		/// window entry and does not credit any goal, because GoalStateSetup is called without a
		/// current part.
		/// </summary>
		private IEnumerator SetupFinishWindow(){
			TutorialWindowDataClass data = new TutorialWindowDataClass();
			data.scrollStringArray = tutDataModel.tutorialTitles;
			data.goalStates = GoalStateSetup();
			data.progressList = tutDataModel.tutorialProgress;
			data.totalList = tutDataModel.totalList;
			data.place = ui.tutorWindowList[1].layoutGroupParent;
			data.bigChapterCount = availableTutBigChapter + 1;

			bool allFinish = false;
			// allFinish becomes true only when the loop reaches the last unlocked chapter without
			// finding a chapter below its total. Example: progress {16,14} with totals {16,14}
			// gives true, and {16,13} breaks at index 1 and gives false.
			for(int i = 0; i < availableTutBigChapter + 1; i++){
				if(tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i]){
					break;
				}
				if(i == availableTutBigChapter){
					allFinish = true;
				}
			}
			if(allFinish){
				data.progressTxt = "此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
			}else{
				data.progressTxt = "此遊戲的互動教學尚未完成。\n你可點選「教學」或「重溫」以進行該教學部份";
			}

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

			data.leftAction = ExitEngine;
			data.leftString = "離開";
			data.rightAction = LeaveTutToGameFromFinishWindow;
			data.rightString = "開始遊戲";
			yield return StartCoroutine(ui.FinishWindowSetup(data));
			EnableInput(InputGroupType.commonUI);
		}

		/// <summary>
		/// After one end-of-frame delay, the skip confirmation is built through the base
		/// SkipWindowSetting with leave-to-game as the first action and resume as the second.
		/// </summary>
		private IEnumerator SetupSkipWindow(){
			yield return new WaitForEndOfFrame();
			TutorialWindowDataClass data = SkipWindowSetting(
				LeaveTutToGameFromSkipPopUp,
				ResumeTutorial
			);

			yield return StartCoroutine(ui.SetupSkipTutWindow(data));
			EnableInput(InputGroupType.commonUI);
		}

		/// <summary>
		/// Leave confirmation: the first action exits the engine, the second goes back to the
		/// unfinished progress window for the current goal.
		/// </summary>
		private IEnumerator SetupLeaveWindow(){
			yield return new WaitForEndOfFrame();
			TutorialWindowDataClass data = LeaveWindowSetting(
				ExitEngine,
				()=>{
					SwitchWindowToProgressWindow(tutGoalNum, false);
				}
			);

			yield return StartCoroutine(ui.SetupLeaveTutWindow(data));
			EnableInput(InputGroupType.commonUI);
		}

        /// <summary>
        /// Builds one state per goal across every unlocked chapter (goalsCount entries). Each
        /// global index is mapped to a chapter and to a local index by subtracting earlier chapter
        /// totals. Example: totals {3,3}, index 4 gives chapter 1 and local 1. If _currentPart
        /// names a goal that is not yet counted, its chapter is incremented and the goal is marked
        /// waitForFinishAnim.
        /// </summary>
        private TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false){
            TutorialGoalStateType[] goalStates = new TutorialGoalStateType[goalsCount];

			int tutBigChapterId = 0;
			bool isChange = false;
			for(int i = 0; i < goalsCount; i++){
				int goalInd = i;

				// Subtracts the chapter totals until the index fits. Because goalsCount is the sum
				// of the unlocked totals, every index below goalsCount finds a chapter.
				for(int j = 0; j < availableTutBigChapter + 1; j++){
					if(goalInd >= tutDataModel.totalList[j]){
						goalInd -= tutDataModel.totalList[j];
					}else{
						tutBigChapterId = j;
						break;
					}
				}
				int indSubtraction = 0;


				// indSubtraction is the sum of totals before the goal's chapter, so i -
				// indSubtraction is the local index inside that chapter; both branches compute it
				// the same way.
				if(_currentPart.HasValue && i == _currentPart.Value){
					for(int j = 0; j < tutBigChapterId; j++){
						indSubtraction += tutDataModel.totalList[j];
					}
				}else{
					for(int j = 0; j < tutBigChapterId; j++){
						indSubtraction += tutDataModel.totalList[j];
					}
				}

				if(setupForFinishedTutorial){
					// Finished mode credits the current goal when its chapter has fewer than
					// local+1 goals done. Example: totals {3,3}, progress {1,-1}, current 1 gives
					// progress 2 and waitForFinishAnim. Goal 0 is then finished. Goal 2 has
					// progress equal to its local index, but isChange is set, so it stays
					// notOpened during the animation.
					if(_currentPart.HasValue && i == _currentPart.Value && tutDataModel.tutorialProgress[tutBigChapterId] < (_currentPart.Value - indSubtraction + 1)){
						tutDataModel.tutorialProgress[tutBigChapterId]++;
						goalStates[i] = TutorialGoalStateType.waitForFinishAnim;
						isChange = true;
					}else if(tutDataModel.tutorialProgress[tutBigChapterId] > i - indSubtraction){
						goalStates[i] = TutorialGoalStateType.finished;
					}else if(tutDataModel.tutorialProgress[tutBigChapterId] == i - indSubtraction && !isChange){
						goalStates[i] = TutorialGoalStateType.notFinished;
					}else{
						goalStates[i] = TutorialGoalStateType.notOpened;
					}
				}else{
					// Paused mode credits the current goal only when progress is below its local
					// index, and the notFinished test below ignores isChange.
					if(_currentPart.HasValue && i == _currentPart.Value && tutDataModel.tutorialProgress[tutBigChapterId] < (_currentPart.Value - indSubtraction)){
						tutDataModel.tutorialProgress[tutBigChapterId]++;
						goalStates[i] = TutorialGoalStateType.waitForFinishAnim;
						isChange = true;
					}else if(tutDataModel.tutorialProgress[tutBigChapterId] > i - indSubtraction){
						goalStates[i] = TutorialGoalStateType.finished;
					}else if(tutDataModel.tutorialProgress[tutBigChapterId] == i - indSubtraction){
                        goalStates[i] = TutorialGoalStateType.notFinished;
					}else{
                        goalStates[i] = TutorialGoalStateType.notOpened;
					}
				}
			}

			// One event for the whole pass, sent only if some progress was incremented, so that
			// saved progress can follow.
			if(isChange){
				if(onTutorialProgressUpdate != null){
					onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
				}
			}
            return goalStates;
		}

		private void ProgressWindowToFinishWindow(){
			StartCoroutine(_ProgressWindowToFinishWindow());
		}

		/// <summary>
		/// Locks common UI while the progress window animates out. The wait uses real time, so it
		/// still finishes while time scale is 0 during a pause; the next window re-enables input
		/// itself.
		/// </summary>
		private IEnumerator _ProgressWindowToFinishWindow(){
			DisableInput(InputGroupType.commonUI);
			ui.ProgressWindowToFinishWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			StartCoroutine(SetupFinishWindow());
		}

		private void SwitchWindowToLeaveWindow(){
			StartCoroutine(_SwitchWindowToLeaveWindow());
		}

		private IEnumerator _SwitchWindowToLeaveWindow(){
			DisableInput(InputGroupType.commonUI);
			ui.SwitchWindowToLeaveWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			StartCoroutine(SetupLeaveWindow());
		}

		private void SwitchWindowToProgressWindow(int currentPart, bool finished){
			StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
		}

		/// <summary>
		/// Passes playHUDAnim false, because the HUD was already animated out when the first window
		/// opened.
		/// </summary>
		private IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished){
			DisableInput(InputGroupType.commonUI);
			ui.SwitchWindowToProgressWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			StartCoroutine(SetupProgressWindow(currentPart, finished, false));
		}

		private void ExitEngine(){
			StartCoroutine(_ExitEngine());
		}

		/// <summary>
		/// Lets the exit animation run for half a second of real time before onEngineExit, so the
		/// exit also works while time scale is 0.
		/// </summary>
		private IEnumerator _ExitEngine(){
			ui.TutorialExitEngine();
			yield return new WaitForSecondsRealtime(0.5f);
			if(onEngineExit != null){
				onEngineExit.Invoke();
			}

		}

		private void LeaveTutToGameFromFinishWindow(){
			StartCoroutine(_LeaveTutToGameFromFinishWindow());
		}

		/// <summary>
		/// Leaves the tutorial for the game. It waits for the window to animate out, plays the
		/// background restart animation, then waits for the restart popup to finish. Only then is
		/// the scene cleared, time restored and onEngineSwitch raised. Each flag is set by a
		/// listener that replaces earlier ones.
		/// </summary>
		private IEnumerator _LeaveTutToGameFromFinishWindow(){
			bool finishAnim = false;
			bool afterRestartPopupShown = false;
			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(()=>{
				finishAnim = true;
			});
			ui.StartGameFromFinishWindow();

			yield return new WaitUntil(()=>{return finishAnim;});
			backgroundPresenter.PlayRestartAnim();
			yield return new WaitForSecondsRealtime(0.5f);

            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(()=>{
				afterRestartPopupShown = true;
			});
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

			yield return new WaitUntil(()=>{return afterRestartPopupShown;});

			GameReset();
			TimeScaleControl(1f);
			if(onEngineSwitch != null){onEngineSwitch.Invoke();}
		}

		private void LeaveTutToGameFromSkipPopUp(){
			StartCoroutine(_LeaveTutToGameFromSkipPopUp());
		}

		/// <summary>
		/// Same sequence as _LeaveTutToGameFromFinishWindow, but started from the skip popup's UI
		/// transition.
		/// </summary>
		private IEnumerator _LeaveTutToGameFromSkipPopUp(){
			bool finishAnim = false;
			bool afterRestartPopupShown = false;
			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(()=>{
				finishAnim = true;
			});
			ui.StartGameFromSkipPopUp();

			yield return new WaitUntil(()=>{return finishAnim;});
			backgroundPresenter.PlayRestartAnim();
			yield return new WaitForSecondsRealtime(0.5f);

            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(()=>{
				afterRestartPopupShown = true;
			});
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

			yield return new WaitUntil(()=>{return afterRestartPopupShown;});

			GameReset();
			TimeScaleControl(1f);
			if(onEngineSwitch != null){onEngineSwitch.Invoke();}
		}

		/// <summary>
		/// Clears the mushrooms and hints, then stops every coroutine on this component, including
		/// any step or window coroutine that is still waiting.
		/// </summary>
		private void GameReset(){
            Debug.Log("Reset Game");
			SceneClear();
			StopAllCoroutines();
		}

		private void SceneClear(){
			ClearAllTutorialObjects();
			ClearShownTutorialHints();
		}
			
		private IEnumerator _AnswerCheck(){
			yield return StartCoroutine(base.CheckAnswer());
		}

		private int CountMatchedConnectPoints(){
			int count = 0;
			return count;
		}

		/// <summary>
		/// Click handler for every mushroom. It does nothing unless game input is open, which
		/// happens only on click steps. A click matches only if its positionId is the one expected
		/// for the current goal and step; the ids 0, 1, 4 and 8 are the values passed last to each
		/// MushroomAttr in the setup methods. Wrong clicks are ignored with no feedback.
		/// </summary>
		private void MushroomClicked(MushroomView mv, PointerEventData data){
			if(inputEnableList.Contains(InputGroupType.game)){
				bool match = false;
				switch(tutGoalNum){
				case 0:
					switch(tutStepNum){
					case 6:
						if(mv.attr.positionId == 0){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 7:
						if(mv.attr.positionId == 1){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 8:
						// The third click of each sequence plays no select sound here.
						if(mv.attr.positionId == 4){
							match = true;
						}
						break;
					case 12:
						if(mv.attr.positionId == 8){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 13:
						if(mv.attr.positionId == 4){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 14:
						if(mv.attr.positionId == 1){
							match = true;
						}
						break;
					}
					break;
				case 1:
					switch(tutStepNum){
					case 4:
						if(mv.attr.positionId == 0){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 5:
						if(mv.attr.positionId == 1){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 6:
						if(mv.attr.positionId == 4){
							match = true;
						}
						break;
					case 10:
						if(mv.attr.positionId == 8){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 11:
						if(mv.attr.positionId == 4){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 12:
						if(mv.attr.positionId == 1){
							match = true;
						}
						break;
					}
					break;
				case 2:
					switch(tutStepNum){
					case 4:
						if(mv.attr.positionId == 0){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 5:
						if(mv.attr.positionId == 1){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 6:
						if(mv.attr.positionId == 4){
							match = true;
						}
						break;
					case 10:
						if(mv.attr.positionId == 8){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 11:
						if(mv.attr.positionId == 4){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 12:
						if(mv.attr.positionId == 1){
							match = true;
						}
						break;
					}
					break;
				case 3:
					switch(tutStepNum){
					case 4:
						if(mv.attr.positionId == 0){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 5:
						if(mv.attr.positionId == 1){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 6:
						if(mv.attr.positionId == 4){
							match = true;
						}
						break;
					// Goal 3's second sequence is 1, 4, 8 instead of 8, 4, 1 as in goals 0 to 2,
					// which matches the hands on listOfMushroom[1], [2] and [3].
					case 10:
						if(mv.attr.positionId == 1){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 11:
						if(mv.attr.positionId == 4){
							match = true;
							ui.PlaySFX(CommonGameSoundType.selectDeselect);
						}
						break;
					case 12:
						if(mv.attr.positionId == 8){
							match = true;
						}
						break;
					}
					break;
				}


				if(match){
					// Game input is closed before anything else, so a quick second click cannot
					// advance two steps. The next click step opens it again.
					AllowGameInput(false);
					mv.SelectAnim();
					tutStepNum++;
					TextSetup();
					tutStepIEumerator = TutorialStepSetup();
					StartCoroutine(tutStepIEumerator);
				}
			}
		}

		/// <summary>
		/// Each setup method creates four mushrooms in a fixed order, with last arguments 0, 1, 4
		/// and 8, which MushroomClicked compares against positionId. The step coroutines then read
		/// them as listOfMushroom[0] to [3].
		/// </summary>
		private void TutorialGameObjectSetup1Part1(){
			List<MushroomAttr> attrList = new List<MushroomAttr>();

			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.tree, PatternPool.plain, 0, 0));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.tree, PatternPool.plain, 0, 1));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.tree, PatternPool.plain, 0, 4));
			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.tree, PatternPool.plain, 0, 8));

			foreach(MushroomAttr mv in attrList){
				mushroomPresenter.CreateMushroom(mv);
			}
		}

		private void TutorialGameObjectSetup1Part2(){
			List<MushroomAttr> attrList = new List<MushroomAttr>();

			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.tree, PatternPool.plain, 0, 0));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.tree, PatternPool.plain, 0, 1));
			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.tree, PatternPool.plain, 0, 4));
			attrList.Add(new MushroomAttr(ColorPool.red, ShapePool.tree, PatternPool.plain, 0, 8));

			foreach(MushroomAttr mv in attrList){
				mushroomPresenter.CreateMushroom(mv);
			}
		}

		private void TutorialGameObjectSetup2Part1(){
			List<MushroomAttr> attrList = new List<MushroomAttr>();

			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.little, PatternPool.plain, 0, 0));
			attrList.Add(new MushroomAttr(ColorPool.red, ShapePool.little, PatternPool.plain, 0, 1));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.little, PatternPool.plain, 0, 4));
			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.tree, PatternPool.plain, 0, 8));

			foreach(MushroomAttr mv in attrList){
				mushroomPresenter.CreateMushroom(mv);
			}
		}

		private void TutorialGameObjectSetup2Part2(){
			List<MushroomAttr> attrList = new List<MushroomAttr>();

			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.little, PatternPool.plain, 0, 0));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.little, PatternPool.plain, 0, 1));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.tall, PatternPool.plain, 0, 4));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.tree, PatternPool.plain, 0, 8));

			foreach(MushroomAttr mv in attrList){
				mushroomPresenter.CreateMushroom(mv);
			}
		}

		private void TutorialGameObjectSetup3Part1(){
			List<MushroomAttr> attrList = new List<MushroomAttr>();

			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.little, PatternPool.dots, 0, 0));
			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.tree, PatternPool.dots, 0, 1));
			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.tall, PatternPool.dots, 0, 4));
			attrList.Add(new MushroomAttr(ColorPool.red, ShapePool.tall, PatternPool.dots, 0, 8));

			foreach(MushroomAttr mv in attrList){
				mushroomPresenter.CreateMushroom(mv);
			}
		}

		private void TutorialGameObjectSetup3Part2(){
			List<MushroomAttr> attrList = new List<MushroomAttr>();

			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.little, PatternPool.dots, 0, 0));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.little, PatternPool.strip, 0, 1));
			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.little, PatternPool.dots, 0, 4));
			attrList.Add(new MushroomAttr(ColorPool.red, ShapePool.little, PatternPool.plain, 0, 8));

			foreach(MushroomAttr mv in attrList){
				mushroomPresenter.CreateMushroom(mv);
			}
		}

		private void TutorialGameObjectSetup4Part1(){
			List<MushroomAttr> attrList = new List<MushroomAttr>();

			// Unlike the earlier sets, goal 3's mushrooms pass 1 or 2 as the fourth constructor
			// argument instead of 0.
			attrList.Add(new MushroomAttr(ColorPool.red, ShapePool.tall, PatternPool.strip, 1, 0));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.tall, PatternPool.strip, 1, 1));
			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.tall, PatternPool.strip, 1, 4));
			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.tall, PatternPool.dots, 1, 8));

			foreach(MushroomAttr mv in attrList){
				mushroomPresenter.CreateMushroom(mv);
			}
		}

		private void TutorialGameObjectSetup4Part2(){
			List<MushroomAttr> attrList = new List<MushroomAttr>();

			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.tall, PatternPool.strip, 2, 0));
			attrList.Add(new MushroomAttr(ColorPool.red, ShapePool.tree, PatternPool.dots, 0, 1));
			attrList.Add(new MushroomAttr(ColorPool.yellow, ShapePool.little, PatternPool.dots, 1, 4));
			attrList.Add(new MushroomAttr(ColorPool.blue, ShapePool.tall, PatternPool.dots, 2, 8));

			foreach(MushroomAttr mv in attrList){
				mushroomPresenter.CreateMushroom(mv);
			}
		}

	}
}
