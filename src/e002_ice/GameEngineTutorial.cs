/*
 * Runs the interactive tutorial for the "Ice" game. Init takes its presenters and UI from the
 * GameGM singleton and wires ice clicks and HUD buttons. TutorialStart then picks a chapter (goal)
 * from the saved progress and the server level. Each goal is a run of numbered steps:
 * TutorialStepSetup builds the scene for the current tutGoalNum/tutStepNum, and NextStep (continue
 * button) or IceClicked (correct ice tapped) advance the step and restart that coroutine. Input is
 * gated by inputEnableList, which step, pause and window code switch on and off. Window coroutines
 * chain into each other and end by exiting the engine or switching to the real game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using GameCommonUI;

namespace e002_ice {
	/// <summary>
	/// Logic control of the game "Ice"
	/// </summary>
	public class GameEngineTutorial : GameTutEngineBase {
		// Game Module variables
		private TutorialDataModel tutDataModel;
			
		/// <summary>
		/// These are filled from GameGM.instance by SetupShortCut during Init and stay null until
		/// then.
		/// </summary>
		private BackgroundViewPresenter backgroundPresenter;
		private IceViewPresenter        icePresenter;
		private QuestionTagViewPresenter questionPresenter;
		private CommonUI                ui;
		
		// Touch marks parent "RectTransform"
		private RectTransform uiCanvasRect;
		
		private Vector2 gridDefaultCellSize;

		/// <summary>
		/// Ice views tapped correctly in the current goal, in tap order. Their values are
		/// concatenated into the answer text, and step 5 deletes them from the board.
		/// </summary>
		private List<IceView> inputAnswer;

		/// <summary>
		/// Records whether the current step wants ice taps. PauseTutorial always disables game
		/// input, so _ResumeTutorial uses this to decide whether to turn it back on.
		/// </summary>
		private bool stepNeedGameInput;

		/// <summary>
		/// Input groups currently allowed. EnableInput never adds a duplicate, so the single Remove
		/// in DisableInput fully closes a group. The list is created in Init; calling these helpers
		/// before Init fails on null.
		/// </summary>
		private List<InputGroupType> inputEnableList;

		/// <summary>
		/// The hud and commonUI groups also flip real UI switches. The game group is only recorded
		/// here and is checked later by IceClicked.
		/// </summary>
		private void EnableInput(InputGroupType theType) {
			if(! inputEnableList.Contains(theType)) {
				inputEnableList.Add(theType);
			}

			if(theType == InputGroupType.hud) {
				HUDViewInputUpdate(true);
			}
			if(theType == InputGroupType.commonUI) {
				GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
			}
		}

		/// <summary>
		/// Removing a group that is not present does nothing, so disabling twice is harmless.
		/// </summary>
		private void DisableInput(InputGroupType theType) {
			inputEnableList.Remove(theType);

			if(theType == InputGroupType.hud) {
				HUDViewInputUpdate(false);
			}
			if(theType == InputGroupType.commonUI) {
				GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
			}
		}

		private void HUDViewInputUpdate(bool canInput) {
			GameGM.instance.commonUI.hud.SetInteractable(canInput);
		}

		private bool CheckInputEnabled(InputGroupType theType) {
			if(inputEnableList.Contains(theType)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Initialization
		/// </summary>
		protected override void Start() {
			base.Start();

		}
		
		/// <summary>
		/// Perframe loop
		/// </summary>
		protected override void Update() {
			base.Update();
		}
		
		/// <summary>
		/// Class destroy
		/// </summary>
		private void OnDestroy() {
			// Drops every subscriber of the engine's events when the component is destroyed, so no
			// outside listener stays attached.
			onEngineReady.RemoveAllListeners();
			onEngineRestart.RemoveAllListeners();
			onEngineExit.RemoveAllListeners();
			onTutorialProgressUpdate.RemoveAllListeners();
			onEngineSwitch.RemoveAllListeners();
		}
		
		/// <summary>
		/// Engine initialization
		/// </summary>
		public IEnumerator Init(List<GameObject> background) {
			// Base initialisation must finish first. SetupShortCut must run before the presenter
			// Init calls, because it is what fills the presenter fields.
			yield return StartCoroutine(Init());
			// Components setup
			SetupShortCut();
			backgroundPresenter.Init();
			questionPresenter.Init();
			icePresenter.Init();
			// A background is set up only if none exists yet, so running Init again keeps the
			// existing one.
			if( ! backgroundPresenter.GetCurrentBackground()) {
				backgroundPresenter.SetupBackground(background);
			}
			
			// Recreating the list forgets earlier enabled groups, but it does not reset the HUD
			// interactable state or the UI blocker.
			inputEnableList = new List<InputGroupType>();
			// Temporary variables
			tutGoalNum = -1;
			// A value of -1 means no goal or step has been chosen yet; DetermineProgress or a
			// window button sets the real goal later.
			tutStepNum = -1;
			goalsCount = 0;
			// Event connection
			AssignViewEvents();
			// HUD & UI setup
			SetupCommonUI();
			
			// Fires only after presenters, events and HUD are all set up.
			if(onEngineReady != null) {
				onEngineReady.Invoke();
			}
		}

		/// <summary>
		/// Setup easy-access-pointers
		/// </summary>
		private void SetupShortCut() {
			tutDataModel = GameGM.instance.tutorialDataModel;
			
			// Modules
			icePresenter        = GameGM.instance.iceViewPresenter;
			questionPresenter = GameGM.instance.questionViewPresenter;

			backgroundPresenter = GameGM.instance.backgroundViewPresenter;
			ui = GameGM.instance.commonUI;
			
			// Touch marks are parented under the root of the tutorial hints container.
			uiCanvasRect            = ui.tutorHintsParent.root.GetComponent<RectTransform>();
		}
		
		
		/// <summary>
		/// Event connection between Presenter & Engine.
		/// </summary>
		private void AssignViewEvents() {
			// Clearing the listeners first keeps IceClicked attached exactly once, even if Init
			// runs again. The button wiring in SetupCommonUI follows the same pattern.
			icePresenter.onIceClickedListener.RemoveAllListeners();
			icePresenter.onIceClickedListener.AddListener(IceClicked);
		}
		
		/// <summary>
		/// Setup CommonUI Components
		/// </summary>
		private void SetupCommonUI() {
			// Pause opens the progress window and skip opens the skip window. NextStep is handed
			// to the UI as the continue-button callback.
			HUDDataClass _hudData = new HUDDataClass();
			_hudData.hudType = HUDTypeName.TutType0;
			
			( ui ).onPauseBtnClick.RemoveAllListeners();
			( ui ).onPauseBtnClick.AddListener(() => {
				PauseTutorial(TutorialWindowType.progressWindow);
			});
			
			( ui ).onSkipTutBtnClick.RemoveAllListeners();
			( ui ).onSkipTutBtnClick.AddListener(() => {
				PauseTutorial(TutorialWindowType.skipWindow);
			});
			
			( ui ).SetupTutorialCommonUI(_hudData, NextStep);
		}
		
		
		/// <summary>
		/// Reconciles the saved per-chapter progress list with totalList, which holds the goal
		/// count per chapter; missing chapters are appended as -1 (unseen). With a negative server
		/// level the list is only padded, never shrunk or clamped. Otherwise, a longer saved list
		/// is thrown away and rebuilt as all -1, and a chapter whose saved value exceeds its total
		/// is reset to 0. Example: totalList {8,7}, saved {9} gives diff 1, 9&gt;8 resets entry 0
		/// to 0, then -1 is appended to give {0,-1}.
		/// </summary>
		public void SetTutorialProgress(int[] totalList) {
			if(GameGM.instance.serverLevel < 0) {
				if(GameGM.instance.tutorialDataModel.tutorialProgress == null) {
					GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
				}
				
				int _diff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
				for(int i=0; i<_diff; ++i) {
					GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
				}
				
			} else {
				if(GameGM.instance.tutorialDataModel.tutorialProgress == null) {
					GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
				}
				
				int _diff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
				
				// The saved list has more chapters than totalList: start over from an empty list,
				// so every chapter is re-added as -1 below.
				if(_diff < 0) {
					GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
					_diff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
				} else if(_diff == 0) {
					for(int i=0; i<totalList.Length; ++i) {
						if(totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i]) {
							GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
						}
					}
				} else {
					for(int i=0; i<GameGM.instance.tutorialDataModel.tutorialProgress.Count; ++i) {
						if(totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i]) {
							GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
						}
					}
				}
				for(int i=0; i<_diff; ++i) {
					GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
				}
			}
		}

		/// <summary>
		/// Returns true when chapter 0 is unseen (-1). With a positive server level it also returns
		/// true for any later chapter whose unlock level in tutLevelList is reached and is still
		/// -1. A null or empty list returns false.
		/// </summary>
		public bool CheckIfForceTutorial() {
			if(GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0) {
				if(GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1) {
					return true;
				}
				if(GameGM.instance.serverLevel > 0) {
					for(int i=1; i<GameGM.instance.tutorialDataModel.tutorialProgress.Count; ++i) {
						if(GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i] &&
								GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// When forced, chapter 0 is picked if unseen, then every later unlocked, unseen chapter
		/// overwrites it, so the highest such index wins. Example: progress {0,-1,-1}, levels
		/// {0,3,5}, server level 6 gives tutGoalNum 2. If nothing qualifies, tutGoalNum keeps its
		/// earlier value (-1 after Init).
		/// </summary>
		private void DetermineProgress(bool wasForcedToTutorial) {
			bool _needToSaveFlag = false;
			
			if(wasForcedToTutorial && tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0) {
				if(tutDataModel.tutorialProgress[0] == -1) {
					tutGoalNum = 0;
				}
				if(GameGM.instance.serverLevel > 0) {
					for(int i=1; i<tutDataModel.tutorialProgress.Count; ++i) {
						if(GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i] &&
								tutDataModel.tutorialProgress[i] == -1) {
							tutGoalNum = i;
						}
					}
				}
			}
			
			// goalsCount becomes the sum of totalList over unlocked chapters, and
			// availableTutBigChapter the last unlocked index. Example: totals {8,7,5}, levels
			// {0,3,5}, server level 4 gives goalsCount 15 and availableTutBigChapter 1. Unlocked
			// chapters still at -1 are promoted to 0.
			if(tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0) {
				goalsCount = 0;
				if(GameGM.instance.serverLevel > 0) {
					
					for(int i=0; i<tutDataModel.tutorialProgress.Count; ++i) {
						if(GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i]) {
							
							goalsCount += tutDataModel.totalList[i];
							availableTutBigChapter = i;
							
							if(tutDataModel.tutorialProgress[i] == -1) {
								tutDataModel.tutorialProgress[i] = 0;
								_needToSaveFlag = true;
							}
						}
					}
					
					Debug.Log("DetermineProgress: progress_list = " + PelraVio.JsonHandler.Serialize(tutDataModel.tutorialProgress));
					Debug.Log("Goals count = " + goalsCount);
				} else {
					// Without a positive server level only chapter 0 is considered. It always adds
					// to goalsCount, and is promoted from -1 to 0 and saved if still unseen.
					for(int i=0; i<tutDataModel.tutorialProgress.Count; ++i) {
						// If tutLevelList[0] is above the server level, nothing is counted and
						// goalsCount stays 0.
						if(i == 0 && GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i]) {
							goalsCount += tutDataModel.totalList[i];
							availableTutBigChapter = i;
							if(tutDataModel.tutorialProgress[i] == -1) {
								tutDataModel.tutorialProgress[i] = 0;
								_needToSaveFlag = true;
							}
						}
					}
				}
			}
			
			// The save event fires only when at least one chapter was promoted from -1.
			if(_needToSaveFlag && onTutorialProgressUpdate != null) {
				onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
			}
		}
		

		/// <summary>
		/// Start the tutorial from beginning for the first time
		/// </summary>
		public IEnumerator TutorialStart(bool isForcedToTutorial) {
			// DetermineProgress must run before ForcedTutorial, because it sets the goal number
			// and counts used there. A non-forced start opens the finish window, which lists the
			// chapters.
			yield return StartCoroutine(GameStart());
			ui.PlayBGM(backgroundPresenter.bgm);
			backgroundPresenter.PlayStartAnim();
			DetermineProgress(isForcedToTutorial);

			if(isForcedToTutorial) {
				ForcedTutorial();
			} else {
				StartCoroutine(SetupFinishWindow());
			}
		}

		/// <summary>
		/// Passes no goal, so TutorialGoalStart keeps the goal chosen by DetermineProgress and also
		/// enables commonUI input.
		/// </summary>
		private void ForcedTutorial() {
			TutorialGoalStart();
		}
		
		/// <summary>
		/// Acts only while commonUI input is on, and turns it off first, so repeated clicks on a
		/// window button start one goal only. The scene is cleared before the new goal builds its
		/// objects.
		/// </summary>
		private void TutorialGoalStartFromWindow(int goalNum) {
			if(CheckInputEnabled(InputGroupType.commonUI)) {
				DisableInput(InputGroupType.commonUI);
				ui.TutorialGoalStartFromWindow();
				SceneClear();
				TutorialGoalStart(goalNum);
			}
		}

		/// <summary>
		/// Stopping the running step and finish-animation coroutines keeps an old step from
		/// touching the new goal's scene. An out-of-range goal only logs an error and carries on.
		/// Game input stays off until a tap step. commonUI is enabled here only on the forced path;
		/// on the window path, step 0 of each goal enables it itself.
		/// </summary>
		private void TutorialGoalStart(int? goal = null) {
			ui.hud.PlayHUDAnim("in");
			if(tutStepIEumerator != null) {
				StopCoroutine(tutStepIEumerator);
			}
			if(tutFinishTickIEnumerator != null) {
				StopCoroutine(tutFinishTickIEnumerator);
			}

			if(goal != null) {
				tutGoalNum = goal.Value;
			}
			tutStepNum = 0;
			if(tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length) {
				ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
			} else {
				Debug.LogError("Incorrect \"tutGoalNum\" !!!");
			}

			// TextSetup indexes tutString by tutGoalNum and tutStepNum, so both must be valid at
			// this point.
			TextSetup();
			tutStepIEumerator = TutorialStepSetup();
			StartCoroutine(tutStepIEumerator);
			TimeScaleControl(1f);
			AllowGameInput(false);
			EnableInput(InputGroupType.hud);
			if(goal == null) {
				EnableInput(InputGroupType.commonUI);
			}
		}

		/// <summary>
		/// Each step in the tutorial
		/// </summary>
		public IEnumerator TutorialStepSetup() {
			yield return new WaitForEndOfFrame();
			// Goal 0 runs: 0 intro; 1 builds the board and masks the deadline; 2 shows "4+6" with
			// a blinking hint; 3 and 4 ask for taps; 5 removes the answered cubes; 6 masks the
			// reset button; 7 plays the finish animation. Tap steps do not turn on the continue
			// button and advance through IceClicked instead.
			switch(tutGoalNum) {
				case 0:
					switch(tutStepNum) {
						case 0:
							EnableInput(InputGroupType.commonUI);
							TutorialGameObjecSetup1Step1();
							ui.TutorialDialogActive(true);
							ui.TutorialContinueBtnActive(false);
							yield return new WaitForSeconds(1f);
							ui.TutorialContinueBtnActive(true);
							break;
						
						case 1:
							TutorialGameObjecSetup1Step2();
							yield return new WaitForSeconds(2f);
							// Locals declared in a switch section belong to the whole switch
							// block, so cases 3 to 6 reuse _targetPos, _targetSize and _hintRect
							// without redeclaring them.
							RectTransform _hintRect = null;
							Vector2 _targetPos = backgroundPresenter.deadline.transform.position;
							Vector2 _targetSize = new Vector2(2500f, 50f);
							_hintRect = ui.CreateTextureMask(Camera.main, new Vector2[]{_targetPos}, new Vector2[]{_targetSize}, ui.tutorHintsParent);
							AddTutorialHintsToList(_hintRect);
							yield return new WaitForSeconds(0.5f);
							ui.TutorialContinueBtnActive(true);
							break;

						case 2:
							ClearShownTutorialHints();
							questionPresenter.SetQuestionText("4+6");
							// The hint box toggles every 0.5 s and ends visible: three visible
							// phases over about 2 s, then the continue button appears.
							RectTransform TutHintBox = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], ui.tutorHintsParent);
							AddTutorialHintsToList(TutHintBox);
							TutHintBox.gameObject.SetActive(true);

							yield return new WaitForSeconds(0.5f);
							TutHintBox.gameObject.SetActive(false);
							yield return new WaitForSeconds(0.5f);
							TutHintBox.gameObject.SetActive(true);
							yield return new WaitForSeconds(0.5f);
							TutHintBox.gameObject.SetActive(false);
							yield return new WaitForSeconds(0.5f);
							TutHintBox.gameObject.SetActive(true);
							ui.TutorialContinueBtnActive(true);
							break;

						case 3:
							ClearShownTutorialHints();
							// The click hand points at the first ice of list 4. IceClicked expects
							// value 1 here and 0 in step 4, so the answer reads "10", the sum of
							// 4+6.
							_targetPos = icePresenter.listOfIce[4][0].transform.position;
							RectTransform _hintRect3 = ui.CreateClickHand(Camera.main, _targetPos, null, ui.tutorHintsParent);
							AddTutorialHintsToList(_hintRect3);
							// Records that this step needs taps and opens game input; progress now
							// comes only from a correct tap.
							AllowGameInput(true);
							break;

						case 4:
							ClearShownTutorialHints();
							_targetPos = icePresenter.listOfIce[0][0].transform.position;
							RectTransform _hintRect4 = ui.CreateClickHand(Camera.main, _targetPos, null, ui.tutorHintsParent);
							AddTutorialHintsToList(_hintRect4);
							AllowGameInput(true);
							break;

						case 5:
							ClearShownTutorialHints();
							// Deletes the cubes collected in inputAnswer, then starts a fresh list
							// so later taps don't include them.
							icePresenter.DeleteIceFromList(inputAnswer);
							questionPresenter.SetAnswerText(string.Empty);
							questionPresenter.SetQuestionText(string.Empty);
							inputAnswer = new List<IceView>();
							ui.AnswerCorrect(0, true);
							ui.TutorialDialogActive(true);
							ui.TutorialContinueBtnActive(false);
							yield return new WaitForSeconds(1f);
							ui.TutorialContinueBtnActive(true);
							break;
						
						case 6:
							_targetPos = questionPresenter.tagView.reset.transform.position;
							_targetSize = new Vector2(100f, 100f);
							_hintRect = ui.CreateTextureMask(Camera.main, new Vector2[]{_targetPos}, new Vector2[]{_targetSize}, ui.tutorHintsParent);
							AddTutorialHintsToList(_hintRect);
							yield return new WaitForSeconds(0.5f);
							ui.TutorialContinueBtnActive(true);
							break;
						
						case 7:
							ClearShownTutorialHints();

							yield return new WaitForSeconds(0.5f);
							// The enumerator is kept so that TutorialGoalStart can stop the finish
							// animation if another goal starts first.
							tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
							yield return StartCoroutine(tutFinishTickIEnumerator);
							ui.TutorialContinueBtnActive(true);
							break;
					}
					break;
				
				case 1:
					switch(tutStepNum) {
						case 0:
							// Goal 1 builds everything in step 0: the tag animation, then 0.5 s
							// later the goal-1 board, then a 200×200 mask over the first ice of
							// list 3. Its taps are 1 then 2, giving "12" for "7+5".
							EnableInput(InputGroupType.commonUI);
							ui.TutorialDialogActive(true);
							ui.TutorialContinueBtnActive(false);
							TutorialGameObjecSetup1Step1();
							yield return new WaitForSeconds(0.5f);
							TutorialGameObjecSetup2();
							yield return new WaitForSeconds(1.5f);
							RectTransform _hintRect = null;
							Vector2 _targetPos = icePresenter.listOfIce[3][0].transform.position;
							Vector2 _targetSize = new Vector2(200f, 200f);
							_hintRect = ui.CreateTextureMask(Camera.main, new Vector2[]{_targetPos}, new Vector2[]{_targetSize}, ui.tutorHintsParent);
							AddTutorialHintsToList(_hintRect);
							yield return new WaitForSeconds(0.5f);
							ui.TutorialContinueBtnActive(true);
							break;
							
						case 1:
							yield return new WaitForSeconds(0.5f);
							ui.TutorialContinueBtnActive(true);
							break;
						
						case 2:
							ClearShownTutorialHints();
							questionPresenter.SetQuestionText("7+5");
							RectTransform TutHintBox = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], ui.tutorHintsParent);
							AddTutorialHintsToList(TutHintBox);
							TutHintBox.gameObject.SetActive(true);

							yield return new WaitForSeconds(0.5f);
							TutHintBox.gameObject.SetActive(false);
							yield return new WaitForSeconds(0.5f);
							TutHintBox.gameObject.SetActive(true);
							yield return new WaitForSeconds(0.5f);
							TutHintBox.gameObject.SetActive(false);
							yield return new WaitForSeconds(0.5f);
							TutHintBox.gameObject.SetActive(true);
							ui.TutorialContinueBtnActive(true);
							break;

						case 3:
							ClearShownTutorialHints();
							_targetPos = icePresenter.listOfIce[0][0].transform.position;
							RectTransform _hintRect3 = ui.CreateClickHand(Camera.main, _targetPos, null, ui.tutorHintsParent);
							AddTutorialHintsToList(_hintRect3);
							AllowGameInput(true);
							break;

						case 4:
							ClearShownTutorialHints();
							_targetPos = icePresenter.listOfIce[3][0].transform.position;
							RectTransform _hintRect4 = ui.CreateClickHand(Camera.main, _targetPos, null, ui.tutorHintsParent);
							AddTutorialHintsToList(_hintRect4);
							AllowGameInput(true);
							break;

						case 5:
							ClearShownTutorialHints();
							// Two more ice views are added to the tapped ones so that
							// DeleteIceFromList removes all of them together, while the ice of
							// list 3 gets the smoke animation.
							inputAnswer.Add(icePresenter.listOfIce[4][0]);
							inputAnswer.Add(icePresenter.listOfIce[2][0]);
							
							icePresenter.SmokeAnimationForBomb(icePresenter.listOfIce[3][0]);
							
							icePresenter.DeleteIceFromList(inputAnswer);
							questionPresenter.SetAnswerText(string.Empty);
							questionPresenter.SetQuestionText(string.Empty);
							inputAnswer = new List<IceView>();
							ui.AnswerCorrect(0, true);
							ui.TutorialDialogActive(true);
							ui.TutorialContinueBtnActive(false);
							yield return new WaitForSeconds(1f);
							ui.TutorialContinueBtnActive(true);
							break;
						
						case 6:
							ClearShownTutorialHints();
							yield return new WaitForSeconds(0.5f);
							// Stored for the same reason as in goal 0's step 7.
							tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
							yield return StartCoroutine(tutFinishTickIEnumerator);
							ui.TutorialContinueBtnActive(true);
							break;
					}
					break;
			}
		}
		
		
		/// <summary>
		/// Skip to next step
		/// </summary>
		public void NextStep() {
			// The continue button calls this. On the last step of a goal (7 for goal 0, 6 for goal
			// 1) it hides the dialog and finishes that part; on any other step it advances one
			// step, refreshes the text and restarts the step coroutine. Any other goal number does
			// nothing.
			switch(tutGoalNum) {
				case 0:
					switch(tutStepNum) {
						case 7:
							ui.TutorialDialogActive(false);
							FinishTutPart(0);
							break;
						
						default:
							ui.TutorialNextStep();
							tutStepNum++;
							TextSetup();
							tutStepIEumerator = TutorialStepSetup();
							StartCoroutine(tutStepIEumerator);
							break;
					}
					break;
				
				case 1:
					switch(tutStepNum) {
						case 6:
							ui.TutorialDialogActive(false);
							FinishTutPart(1);
							break;
						
						default:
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
		/// Dialog Text Setup
		/// </summary>
		private void TextSetup() {
			// The step counter is 1-based over the goal's hint count, so step 0 of a goal with 8
			// hints shows 1 / 8.
			ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1) + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
		}
		
		/// <summary>
		/// Keeps the enabled list and stepNeedGameInput in agreement, so a later resume restores
		/// the same game-input state.
		/// </summary>
		private void AllowGameInput(bool allow) {
			if(allow) {
				EnableInput(InputGroupType.game);
			} else {
				DisableInput(InputGroupType.game);
			}
			stepNeedGameInput = allow;
		}
		
		private void AddTutorialHintsToList(RectTransform theObject) {
			ui.shownTutorHintList.Add(theObject);
		}
		
		/// <summary>
		/// Tracked hints are destroyed in reverse order so RemoveAt does not shift entries not yet
		/// visited. The second loop then destroys every remaining child of the hints parent, which
		/// catches hints that were never registered.
		/// </summary>
		private void ClearShownTutorialHints() {
			for(int i=ui.shownTutorHintList.Count-1; i>=0; --i) {
				GameObject _hintObj = ui.shownTutorHintList[i].gameObject;
				ui.shownTutorHintList.RemoveAt(i);
				Destroy(_hintObj);
			}
			for(int i=ui.tutorHintsParent.transform.childCount-1; i>=0; --i) {
				Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
			}
		}

		/// <summary>
		/// Empties the question tag and resets the ice lists and columns, so the next goal starts
		/// from an empty board and an empty answer.
		/// </summary>
		private void ClearAllTutorialObjects() {
			questionPresenter.SetAnswerText(string.Empty);
			questionPresenter.SetQuestionText(string.Empty);
			questionPresenter.TagEndAnim();
			icePresenter.ResetList();
			icePresenter.ResetColumn();
			inputAnswer = new List<IceView>();
		}
		
		/// <summary>
		/// Only tracked hints are toggled; untracked children of the hints parent stay as they are.
		/// </summary>
		private void ShowShownTutorialHints(bool isShow) {
			for(int i=ui.shownTutorHintList.Count-1; i>=0; --i) {
				ui.shownTutorHintList[i].gameObject.SetActive(isShow);
			}
		}

		private void ShowAllTutorialObjects(bool isShow) {
			
		}
		
		/// <summary>
		/// Every chapter before the current goal is raised to at least 0, so it counts as seen. The
		/// progress window then opens in finished mode, where GoalStateSetup may advance the
		/// progress.
		/// </summary>
		private void FinishTutPart(int part) {
			for(int i=0; i<tutGoalNum; ++i) {
				if(tutDataModel.tutorialProgress[i] < 0) {
					tutDataModel.tutorialProgress[i] = 0;
				}
			}
			StartCoroutine(SetupProgressWindow(part, true));
		}
		
		/// <summary>
		/// Closes all three input groups and freezes time before any window opens. Whether game
		/// input should come back is kept in stepNeedGameInput.
		/// </summary>
		private void PauseTutorial(TutorialWindowType _type) {
			Debug.Log("PauseTutorial: " + _type);
			DisableInput(InputGroupType.game);
			DisableInput(InputGroupType.commonUI);
			DisableInput(InputGroupType.hud);
			// The window-switch coroutines below use WaitForSecondsRealtime, which counts
			// independently of Time.timeScale.
			TimeScaleControl(0f);
			ui.hud.PlayHUDAnim("out");
			ui.TutorialDialogActive(false);
			ShowShownTutorialHints(false);
			ShowAllTutorialObjects(false);
			switch(_type) {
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
		
		private void ResumeTutorial() {
			StartCoroutine(_ResumeTutorial());
		}
		/// <summary>
		/// The listener is replaced before the UI call, so only this wait reacts to the window-out
		/// event. Then the HUD, dialog and hints come back, time runs again and input reopens; game
		/// input returns only if the paused step wanted it.
		/// </summary>
		private IEnumerator _ResumeTutorial() {
			DisableInput(InputGroupType.commonUI);
			bool _finishAnim = false;
			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(() => {
				_finishAnim = true;
			});
			ui.ResumeTutorial();
			yield return new WaitUntil(() => _finishAnim);
			ui.hud.PlayHUDAnim("in");
			ui.TutorialDialogActive(true);
			ShowShownTutorialHints(true);
			ShowAllTutorialObjects(true);
			TimeScaleControl(1f);
			EnableInput(InputGroupType.commonUI);
			if(stepNeedGameInput) {
				EnableInput(InputGroupType.game);
			 }
			EnableInput(InputGroupType.hud);
		}
		
		/// <summary>
		/// data.goalStates is filled before the count loop because GoalStateSetup can increment
		/// progress for the part just finished, and the count should include it. The count sums
		/// progress values of at least 1 over unlocked chapters, so 0 and -1 add nothing. Example:
		/// progress {8,3} with goalsCount 15 gives "11 / 15".
		/// </summary>
		private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true) {
			if(playHUDAnim) {
				(ui).hud.PlayHUDAnim("out");
			}
			DisableInput(InputGroupType.hud);
			
			TutorialWindowDataClass data = new TutorialWindowDataClass();
			
			data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
			data.goalStates = GoalStateSetup(currentPart, finished);
			data.progressList = tutDataModel.tutorialProgress;
			data.totalList = GameGM.instance.tutorialDataModel.totalList;
			data.place = ui.tutorWindowList[0].layoutGroupParent;

			data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;
			int _count = 0;
			for(int i=0; i<availableTutBigChapter+1; ++i) {
				if(tutDataModel.tutorialProgress[i] >= 1)	_count += tutDataModel.tutorialProgress[i];
			}
			data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + _count + " / " + goalsCount + "</color></size>";
			data.currentGoal = currentPart;
			data.bigChapterCount = availableTutBigChapter + 1;

			ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
			ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);
			
			// In finished mode, if the last unlocked chapter is still short of its total, the
			// window offers exit or the next goal (currentPart+1); otherwise it only offers the
			// way on to the finish window. In paused mode it offers the leave window or resuming.
			if(finished) {
				if(tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter]) {
					data.leftAction = ExitEngine;
					data.leftString = "離開";
					data.rightAction = () => {
						ui.CloseActiveWindow();
						TutorialGoalStartFromWindow(currentPart + 1);
					};
					data.rightString = "下一項教學";
				} else {
					data.rightAction = ProgressWindowToFinishWindow;
					data.rightString = "按此繼續";
				}
			} else {
				data.leftAction = SwitchWindowToLeaveWindow;
				data.leftString = "離開";
				data.rightAction = () => {
					ResumeTutorial();
				};
				data.rightString = "繼續教學";
			}
			yield return StartCoroutine(ui.SetupProgressWindow(data));
			// commonUI input opens only after the UI has finished setting up the window, so
			// buttons cannot be clicked during its entry.
			EnableInput(InputGroupType.commonUI);
		}
		
		/// <summary>
		/// Goal states are built with no current part, so opening this window never changes
		/// progress.
		/// </summary>
		private IEnumerator SetupFinishWindow() {
			TutorialWindowDataClass data = new TutorialWindowDataClass();
			
			data.scrollStringArray = tutDataModel.tutorialTitles;
			data.goalStates = GoalStateSetup();
			data.progressList = tutDataModel.tutorialProgress;
			data.totalList = tutDataModel.totalList;
			data.place = ui.tutorWindowList[1].layoutGroupParent;
			data.bigChapterCount = availableTutBigChapter + 1;

			// allFinish becomes true only when the loop reaches the last unlocked chapter without
			// hitting a short one. Example: totals {8,7} and progress {8,7} set it at i=1;
			// progress {8,6} breaks at i=1 and leaves it false.
			bool allFinish = false;
			for(int i=0; i<availableTutBigChapter+1; ++i) {
				if(tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i])	break;
				if(i == availableTutBigChapter)	allFinish = true;
			}

			if(allFinish) {
				data.progressTxt = "此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
			} else {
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
		/// Confirming the skip leaves the tutorial for the game; cancelling resumes it.
		/// </summary>
		private IEnumerator SetupSkipWindow() {
			yield return new WaitForEndOfFrame();
			TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);
			
			yield return StartCoroutine(ui.SetupSkipTutWindow(data));
			EnableInput(InputGroupType.commonUI);
		}
		
		/// <summary>
		/// Confirming exits the engine; going back reopens the progress window in paused mode for
		/// the current goal.
		/// </summary>
		private IEnumerator SetupLeaveWindow() {
			yield return new WaitForEndOfFrame();
			TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, () => {
				SwitchWindowToProgressWindow(tutGoalNum, false);
			});
			
			yield return StartCoroutine(ui.SetupLeaveTutWindow(data));
			EnableInput(InputGroupType.commonUI);
		}

		/// <summary>
		/// Builds one state per goal across unlocked chapters. Global index i is mapped to chapter
		/// _bigChapterNum and local index i-_bigChapterOffset; with totals {8,7}, i=10 becomes
		/// chapter 1, offset 8, local 2. A chapter's progress counts its finished goals: local
		/// below it is finished, equal is notFinished, above is notOpened. For currentPart, if its
		/// goal is not yet counted, progress is incremented, the state is waitForFinishAnim and a
		/// save is raised. goalsCount 0 returns an empty array.
		/// </summary>
		private TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false) {
			TutorialGoalStateType[] _goalTypeArray = new TutorialGoalStateType[goalsCount];
			int _bigChapterNum = 0;
			bool _invokeProgressUpdate = false;
			for(int i=0; i<goalsCount; ++i) {
				int _goalNum = i;
				for(int j=0; j<availableTutBigChapter+1; ++j) {
					if(_goalNum >= tutDataModel.totalList[j]) {
						_goalNum -= tutDataModel.totalList[j];
					} else {
						_bigChapterNum = j;
						break;
					}
				}
				int _bigChapterOffset = 0;
				if(_currentPart.HasValue && i == _currentPart.Value) {
					for(int j=0; j<_bigChapterNum; ++j) {
						_bigChapterOffset += tutDataModel.totalList[j];
					}
				} else {
					for(int j=0; j<_bigChapterNum; ++j) {
						_bigChapterOffset += tutDataModel.totalList[j];
					}
				}
				if(setupForFinishedTutorial) {
					// Finished mode: goal currentPart counts as done once progress reaches
					// local+1. Example: progress {3,0}, currentPart 3: goals 0 to 2 are finished,
					// goal 3 raises progress to 4 and waits for the animation, and goal 4 (local 4
					// == 4) falls to notOpened because an increment already happened.
					if(_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[_bigChapterNum] < (_currentPart.Value-_bigChapterOffset)+1) {
						tutDataModel.tutorialProgress[_bigChapterNum] ++;
						_goalTypeArray[i] = TutorialGoalStateType.waitForFinishAnim;
						_invokeProgressUpdate = true;
					} else if(tutDataModel.tutorialProgress[_bigChapterNum] > i-_bigChapterOffset) {
						_goalTypeArray[i] = TutorialGoalStateType.finished;
					} else if(tutDataModel.tutorialProgress[_bigChapterNum] == i-_bigChapterOffset && ! _invokeProgressUpdate) {
						_goalTypeArray[i] = TutorialGoalStateType.notFinished;
					} else {
						_goalTypeArray[i] = TutorialGoalStateType.notOpened;
					}
				} else {
					// Paused mode uses local rather than local+1, so a goal that is only in
					// progress is not counted as done.
					if(_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[_bigChapterNum] < (_currentPart.Value-_bigChapterOffset)) {
						tutDataModel.tutorialProgress[_bigChapterNum] ++;
						_goalTypeArray[i] = TutorialGoalStateType.waitForFinishAnim;
						_invokeProgressUpdate = true;
					} else if(tutDataModel.tutorialProgress[_bigChapterNum] > i-_bigChapterOffset) {
						_goalTypeArray[i] = TutorialGoalStateType.finished;
					} else if(tutDataModel.tutorialProgress[_bigChapterNum] == i-_bigChapterOffset) {
						_goalTypeArray[i] = TutorialGoalStateType.notFinished;
					} else {
						_goalTypeArray[i] = TutorialGoalStateType.notOpened;
					}
				}
			}
			if(_invokeProgressUpdate && onTutorialProgressUpdate != null) {
				onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
			}
			return _goalTypeArray;
		}
		
		private void ProgressWindowToFinishWindow() {
			StartCoroutine(_ProgressWindowToFinishWindow());
		}
		/// <summary>
		/// Each transition closes commonUI input, plays the UI switch animation, waits 0.8 s of
		/// real time, then builds the next window, which reopens commonUI input once it is set up.
		/// </summary>
		private IEnumerator _ProgressWindowToFinishWindow() {
			DisableInput(InputGroupType.commonUI);
			ui.ProgressWindowToFinishWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			StartCoroutine(SetupFinishWindow());
		}
		
		private void SwitchWindowToLeaveWindow() {
			StartCoroutine(_SwitchWindowToLeaveWindow());
		}
		private IEnumerator _SwitchWindowToLeaveWindow() {
			DisableInput(InputGroupType.commonUI);
			ui.SwitchWindowToLeaveWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			StartCoroutine(SetupLeaveWindow());
		}
		
		private void SwitchWindowToProgressWindow(int currentPart, bool finished) {
			StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
		}
		private IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished) {
			DisableInput(InputGroupType.commonUI);
			ui.SwitchWindowToProgressWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			StartCoroutine(SetupProgressWindow(currentPart, finished, false));
		}
		
		private void ExitEngine() {
			StartCoroutine(_ExitEngine());
		}
		/// <summary>
		/// onEngineExit fires 0.5 s of real time after the UI exit animation starts.
		/// </summary>
		private IEnumerator _ExitEngine() {
			ui.TutorialExitEngine();
			yield return new WaitForSecondsRealtime(0.5f);
			if(onEngineExit != null) {
				onEngineExit.Invoke();
			}
		}
		
		private void LeaveTutToGameFromFinishWindow() {
			StartCoroutine(_LeaveTutToGameFromFinishWindow());
		}
		/// <summary>
		/// Waits in turn for the window-out event, then the restart animation plus 0.5 s, then the
		/// end of the restart popup. Only after that does it reset, restore time and fire
		/// onEngineSwitch. Each listener is replaced before its wait so that only this flow sets
		/// the flags.
		/// </summary>
		private IEnumerator _LeaveTutToGameFromFinishWindow() {
			bool _finishAnim = false;
			bool _afterRestartPopupShown = false;
			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(() => {
				_finishAnim = true;
			});
			ui.StartGameFromFinishWindow();
			yield return new WaitUntil(() => _finishAnim);
			backgroundPresenter.PlayRestartAnim();
			yield return new WaitForSecondsRealtime(0.5f);
			GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
			GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => {
				_afterRestartPopupShown = true;
			});
			GameGM.instance.commonUI.ShowRestartPopup();
			yield return new WaitUntil(() => _afterRestartPopupShown);
			GameReset();
			TimeScaleControl(1f);
			if(onEngineSwitch != null) {
				onEngineSwitch.Invoke();
			}
		}

		private void LeaveTutToGameFromSkipPopUp() {
			StartCoroutine(_LeaveTutToGameFromSkipPopUp());
		}
		/// <summary>
		/// Same sequence as leaving from the finish window, but it starts from the skip pop-up.
		/// </summary>
		private IEnumerator _LeaveTutToGameFromSkipPopUp() {
			bool _finishAnim = false;
			bool _afterRestartPopupShown = false;
			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(() => {
				_finishAnim = true;
			});
			ui.StartGameFromSkipPopUp();
			yield return new WaitUntil(() => _finishAnim);
			backgroundPresenter.PlayRestartAnim();
			yield return new WaitForSecondsRealtime(0.5f);
			GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
			GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => {
				_afterRestartPopupShown = true;
			});
			GameGM.instance.commonUI.ShowRestartPopup();
			yield return new WaitUntil(() => _afterRestartPopupShown);
			GameReset();
			TimeScaleControl(1f);
			if(onEngineSwitch != null) {
				onEngineSwitch.Invoke();
			}
		}

		/// <summary>
		/// Clear the current scene
		/// </summary>
		private void GameReset() {
			Debug.Log("Reset Game");
			SceneClear();
			StopAllCoroutines();
		}

		/// <summary>
		/// Object Destroy
		/// </summary>
		private void SceneClear() {

			ClearAllTutorialObjects();
			ClearShownTutorialHints();

		}
		
		/// <summary>
		/// Ignored unless game input is enabled. The expected value depends on goal and step, and
		/// any other step expects -1. A correct tap is appended, and the answer text is rebuilt
		/// from all tapped values in order. The first tap (step 3) is highlighted and plays a
		/// sound. Input then closes and the next step starts; a wrong tap changes nothing.
		/// </summary>
		private void IceClicked(IceView iv, Vector3 _pos) {
			if(inputEnableList.Contains(InputGroupType.game)) {
				int _ans = -1;
				switch(tutGoalNum) {
					case 0:
						switch(tutStepNum) {
							case 3:
								_ans = 1;
								break;
							
							case 4:
								_ans = 0;
								break;
						}
						break;
					
					case 1:
						switch(tutStepNum) {
							case 3:
								_ans = 1;
								break;
							
							case 4:
								_ans = 2;
								break;
						}
						break;
				}
				if(iv.value == _ans) {
					inputAnswer.Add(iv);
					string _submit = string.Empty;
					foreach(IceView cube in inputAnswer) {
						_submit = _submit + cube.value;
					}

					if(tutStepNum == 3) {
						iv.Highlight();
						ui.PlaySFX(CommonGameSoundType.selectDeselect, 0);
					}
					questionPresenter.SetAnswerText(_submit);
					AllowGameInput(false);
					tutStepNum ++;
					TextSetup();
					tutStepIEumerator = TutorialStepSetup();
					StartCoroutine(tutStepIEumerator);
				}
			}
		}

		private IEnumerator _AnswerCheck() {
			yield return StartCoroutine(CheckAnswer());
		}

		private int CountMatchedConnectPoints() {
			int _count = 0;
			return _count;
		}

		/// <summary>
		/// Starts the question tag's tutorial animation, which both goals use in their opening
		/// step.
		/// </summary>
		private void TutorialGameObjecSetup1Step1() {
			questionPresenter.TagTutStartAnim();
		}
		
		/// <summary>
		/// Resets the tapped list and builds goal 0's board: five columns with one cube each. Steps
		/// 3 and 4 point at the cubes in lists 4 and 0.
		/// </summary>
		private void TutorialGameObjecSetup1Step2() {
			inputAnswer = new List<IceView>();

			icePresenter.CreateColumn(5);
			icePresenter.CreateCube(0, 0, false, 0);
			icePresenter.CreateCube(1, 6, false, 0);
			icePresenter.CreateCube(2, 2, false, 0);
			icePresenter.CreateCube(3, 4, false, 0);
			icePresenter.CreateCube(4, 1, false, 0);
		}

		/// <summary>
		/// Builds goal 1's board. The cube at index 3 is the only one created with true, and step 5
		/// plays SmokeAnimationForBomb on it.
		/// </summary>
		private void TutorialGameObjecSetup2() {
			inputAnswer = new List<IceView>();

			icePresenter.CreateColumn(5);
			icePresenter.CreateCube(0, 1, false, 0);
			icePresenter.CreateCube(1, 7, false, 0);
			icePresenter.CreateCube(2, 8, false, 0);
			icePresenter.CreateCube(3, 2, true, 0);
			icePresenter.CreateCube(4, 5, false, 0);
		}
	}
}
