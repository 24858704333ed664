/*
 * Runs the scripted, step-by-step tutorial of the insect game on top of GameTutEngineBase. Init
 * takes the shared presenters from GameGM.instance, resets the goal and step counters to -1, hooks
 * insect clicks and the pause and skip buttons, then raises onEngineReady. TutorialStart then
 * works out which chapters are unlocked and either forces a chapter or shows the finish window.
 * Within a chapter, the continue button (NextStep) or a correct insect click (InsectClicked)
 * raises tutStepNum, TextSetup refreshes the hint text, and the TutorialStepSetup coroutine builds
 * the scene for that goal and step, while inputEnableList gates which input groups respond.
 * Progress lives in the shared tutDataModel.tutorialProgress list, where -1 marks an unopened
 * chapter, and the progress, finish, skip and leave windows are chained through coroutines that
 * wait for UI animations before turning commonUI input back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using GameCommonUI;
using PelraVio;

namespace a009_insect
{
    /// <summary>
    /// Driven by two counters, tutGoalNum for the chapter and tutStepNum for the step within it;
    /// the switch tables in TutorialStepSetup, NextStep and InsectClicked must agree on which step
    /// numbers exist for each chapter and which of them wait for a click.
    /// </summary>
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// These references are filled only by SetupShortCut during Init, so every method that uses
        /// them needs Init to have run first.
        /// </summary>
        private TutorialDataModel tutDataModel;
        private BackgroundViewPresenter backgroundPresenter;
        private InsectViewPresenter insectPresenter;
        private SharedGameViewPresenter sharePresenter;
        private CommonUI ui;
        private RectTransform uiCanvasRect;



        //给TutorialController.cs使用的：是否需要开启游戏输入
        private bool stepNeedGameInput;

        /// <summary>
        /// Acts as a set of enabled input groups: EnableInput never adds a duplicate, so a single
        /// Remove in DisableInput turns a group fully off. It is created in Init, so enabling input
        /// before Init throws.
        /// </summary>
        List<InputGroupType> inputEnableList;
        /// <summary>
        /// Records the group once, then applies its UI side effect: hud makes the HUD interactable
        /// and commonUI makes the common UI blocker take raycasts. The game group has no side
        /// effect here; only InsectClicked reads it from the list.
        /// </summary>
        private void EnableInput(InputGroupType theType)
        {
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }

            //此段程式码是当hud情境的时侯，其他的ui可以get input event
            if (theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(true);
            }

            if (theType == InputGroupType.commonUI)
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Removing a group that is not in the list does nothing, so disabling twice is harmless,
        /// but the hud and commonUI side effects are applied again on every call.
        /// </summary>
        private void DisableInput(InputGroupType theType)
        {
            inputEnableList.Remove(theType);

            //此段程式码是当hud情境的时侯，其他的ui可以get input event
            if (theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(false);
            }

            if (theType == InputGroupType.commonUI)
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
        }

        private void HUDViewInputUpdate(bool canInput)
        {
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// Same result as inputEnableList.Contains; TutorialGoalStartFromWindow uses it as a guard
        /// against a second click while a window is changing.
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
            {
                return true;
            }
            return false;
        }

        override protected void Start ()
        {
			base.Start ();
		}
        
        override protected void Update () {
			base.Update ();
		}

        /// <summary>
        /// Drops every listener on the engine's five outward events when the component is
        /// destroyed, so no handler added by the owner can be called through this object
        /// afterwards.
        /// </summary>
        void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }

        /// <summary>
        /// Order matters here: the base Init finishes first, SetupShortCut must fill the references
        /// before any presenter is used, and sharePresenter.Init runs before insectPresenter.Init
        /// because the insect presenter is handed the shared colorStrings. onEngineReady is raised
        /// only after input, view events and common UI are all set up.
        /// </summary>
        public IEnumerator Init(List<GameObject> background) {
			yield return StartCoroutine (base.Init ());
			SetupShortCut();
			sharePresenter.Init();
			insectPresenter.Init(sharePresenter.colorStrings);
			backgroundPresenter.Init ();
			// An existing background is kept, so the passed list is used only when no background
			// is current yet.
			if (!backgroundPresenter.GetCurrentBackground()) {
				backgroundPresenter.SetupBackground(background);
			}

            // A fresh list forgets every group enabled before, but the hud and blocker states set
            // by earlier EnableInput calls are not reverted here.
            inputEnableList = new List<InputGroupType>();

            //此处设置是为了TutorialController.cs的计算
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            // AssignViewEvents and SetupCommonUI remove old listeners before adding, so calling
            // Init again leaves one handler per event instead of stacking them.
            AssignViewEvents ();
            SetupCommonUI ();

			if (onEngineReady != null) {
				onEngineReady.Invoke ();
			}
		}

        //只是让ref短一点而已，比较好阅读，与功能上无关
        private void SetupShortCut()
        {
            tutDataModel = GameGM.instance.tutorialDataModel;
            insectPresenter = GameGM.instance.insectPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            sharePresenter = GameGM.instance.sharePresenter;
            ui = GameGM.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        private void AssignViewEvents(){
        
			insectPresenter.onInsectClicked.RemoveAllListeners ();
            insectPresenter.onInsectClicked.AddListener(InsectClicked);
		}

        /// <summary>
        /// The pause button opens the progress window and the skip button opens the skip window,
        /// both through PauseTutorial; NextStep is handed to the common UI as the tutorial continue
        /// callback.
        /// </summary>
        private void SetupCommonUI()
        {
            //Setup Tutorial UI
            HUDDataClass data = new HUDDataClass();
            data.hudType = HUDTypeName.TutType0;
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(() => PauseTutorial(TutorialWindowType.progressWindow));
            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(() => PauseTutorial(TutorialWindowType.skipWindow));
            GameGM.instance.commonUI.SetupTutorialCommonUI(data, NextStep);
        }


        /// <summary>
        /// Makes tutorialProgress as long as totalList, which holds the step count of each chapter.
        /// With a negative server level it only pads missing chapters with -1 and never trims or
        /// checks values. Otherwise: a longer local list is thrown away and rebuilt; an equal or
        /// shorter one has each value above its chapter's total reset to 0, and new chapters are
        /// padded with -1. Example: totals [13,5,5] and progress [13,2] give count 1, no reset,
        /// result [13,2,-1]; progress [14,5,5] becomes [0,5,5].
        /// </summary>
        public void SetTutorialProgress(int[] totalList) {
            if (GameGM.instance.serverLevel < 0) {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null) {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }
                
                // count can be negative in this branch; the loop then does not run and a longer
                // list stays as it is.
                var count = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < count; i++) {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add (-1);
                }
            } else {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null) {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }
                var count = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                // With more local entries than chapters, every stored value is discarded and all
                // chapters restart as unopened.
                if (count < 0) {
                    // local count is larger than server count , this version has less tutorial chapter
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    count = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                } else if (count == 0) {
                    // count of local and server is the same , this version has same tutorial chapter
                    for (int i = 0; i < totalList.Length; i++) {
                        // A value above the chapter total is set to 0, not capped at the total, so
                        // that chapter counts as opened with no steps done.
                        if (totalList [i] < GameGM.instance.tutorialDataModel.tutorialProgress [i]) {
                            GameGM.instance.tutorialDataModel.tutorialProgress [i] = 0;
                        }
                    }
                } else {
                    // local count is smaller than server count , this version has more tutorial chapter  
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++) {
                        if (totalList [i] < GameGM.instance.tutorialDataModel.tutorialProgress [i]) {
                            GameGM.instance.tutorialDataModel.tutorialProgress [i] = 0;
                        }
                    }
                }

                // Newly appended chapters start at -1, the unopened marker that
                // CheckIfForceTutorial and DetermineProgress look for.
                for (int i = 0; i < count; i++) {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add (-1);
                }
            }
        }

        /// <summary>
        /// True when chapter 0 is still -1, or when a positive server level reaches a later
        /// chapter's threshold in tutLevelList while that chapter is still -1. A null or empty list
        /// gives false. Example: serverLevel 5, tutLevelList [0,3,8], progress [13,-1,-1] gives
        /// true through chapter 1, since 3 ≤ 5; chapter 2 needs level 8. tutLevelList must be at
        /// least as long as tutorialProgress.
        /// </summary>
        public bool CheckIfForceTutorial(){
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0) {
                if (GameGM.instance.tutorialDataModel.tutorialProgress [0] == -1) {
                    return true;
                }

                if (GameGM.instance.serverLevel > 0) {
                    for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++) {
                        if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList [i]) {
                            if (GameGM.instance.tutorialDataModel.tutorialProgress [i] == -1) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs in two passes. When forced, the first pass picks tutGoalNum; when not forced,
        /// tutGoalNum keeps its earlier value, -1 after Init. The second pass sums the totals of
        /// every unlocked chapter into goalsCount, sets availableTutBigChapter to the last unlocked
        /// index, and turns unlocked -1 entries into 0. Example: tutLevelList [0,3,8], serverLevel
        /// 5, totals [13,5,5] give goalsCount 18 and availableTutBigChapter 1.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial){
            bool changeFlag = false;

            if (wasForcedToTutorial) {
                if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0) {
                    if (tutDataModel.tutorialProgress[0] == -1) {
                        // make sure the first chapter of tutorial must be finished
                        tutGoalNum = 0;
                    }

                    // This loop runs after the chapter 0 check, so when a later unlocked chapter
                    // is also -1 it replaces 0, and the highest such index is the goal chosen.
                    // Example: progress [-1,-1,-1], levels [0,3,8], serverLevel 5 end with
                    // tutGoalNum 1.
                    if (GameGM.instance.serverLevel > 0) {
                        for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++) {
                            if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList [i]) {
                                if (tutDataModel.tutorialProgress [i] == -1) {
                                    tutGoalNum = i;
                                }
                            }
                        }
                    }
                }
            }

            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0) {
                // goalsCount is reset only when a progress list exists; with a null or empty list
                // it keeps its previous value, as does availableTutBigChapter.
                goalsCount = 0;
                // Only a positive server level unlocks chapters beyond 0. With a level of 0 or
                // below, just chapter 0 is considered; it adds to goalsCount whatever its
                // progress, and is moved from -1 to 0 if still unopened.
                if (GameGM.instance.serverLevel > 0) {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++) {
                        if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList [i]) {
                            goalsCount += tutDataModel.totalList [i];
                            // Thresholds are checked one by one with no break, so
                            // availableTutBigChapter ends at the highest unlocked index even if
                            // tutLevelList is not in rising order.
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress [i] == -1) {
                                tutDataModel.tutorialProgress [i] = 0;
                                changeFlag = true;
                            }
                        }
                    }
                    Debug.Log ("DetermineProgress: progress_list = " + JsonHandler.Serialize (tutDataModel.tutorialProgress));
                    Debug.Log ("Goals count = " + goalsCount);
                } else {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++) {
                        // With no positive server level, chapter 0 sets goalsCount and
                        // availableTutBigChapter on every call, started or not.
                        if (i == 0) {
                            if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList [i]) {
                                goalsCount += tutDataModel.totalList [i];
                                availableTutBigChapter = i;
                                if (tutDataModel.tutorialProgress [i] == -1) {
                                    tutDataModel.tutorialProgress [i] = 0;
                                    changeFlag = true;
                                }
                            }
                        }
                    }
                }
            }

            // Listeners hear about the list only when some chapter actually moved from -1 to 0 in
            // this call.
            if(changeFlag)
            {
                if (onTutorialProgressUpdate != null) {
                    onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
                }
            }
        }

        /// <summary>
        /// GameStart must finish before the music and start animation begin. DetermineProgress must
        /// run before the branch, because the forced path reads tutGoalNum and the finish window
        /// reads goalsCount and availableTutBigChapter.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial){
            yield return StartCoroutine (GameStart ());
            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayStartAnim();
            DetermineProgress (isForcedToTutorial);
            if (isForcedToTutorial) {
                ForcedTutorial ();
            }else{
                StartCoroutine (SetupFinishWindow ());
			}
		}

		/// <summary>
		/// Called without a goal, so TutorialGoalStart keeps the tutGoalNum chosen by
		/// DetermineProgress and enables commonUI input at its end.
		/// </summary>
		private void ForcedTutorial(){
            TutorialGoalStart();
        }

        /// <summary>
        /// Handles the goal buttons and the next-goal action of the tutorial windows. The commonUI
        /// guard, followed by disabling commonUI right away, makes a second click during the
        /// transition do nothing. commonUI is not re-enabled at the end of TutorialGoalStart here
        /// because a goal is passed; step 0 of each chapter turns it back on.
        /// </summary>
        private void TutorialGoalStartFromWindow(int goalNum) {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                ui.TutorialGoalStartFromWindow();
                SceneClear();
                TutorialGoalStart(goalNum);
            }
        }

        /// <summary>
        /// Stops any step coroutine and finish animation still running, so an older step cannot
        /// keep changing the scene, then restarts at step 0 of the goal. An out-of-range goal is
        /// only logged, and TextSetup right after indexes tutString with it.
        /// </summary>
        private void TutorialGoalStart(int? goal = null) {
            ui.hud.PlayHUDAnim("in");

            if(tutStepIEumerator != null) {
                StopCoroutine(tutStepIEumerator);
            }
            
            if(tutFinishTickIEnumerator != null) {
                StopCoroutine(tutFinishTickIEnumerator);
            }

            if (goal != null)
            {
                tutGoalNum = (int)goal;
            }
            tutStepNum = 0;

            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length) {
                // Line breaks in the title are removed before it is set as the HUD goal text.
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
            } else {
                Debug.LogError ("Incorrect \"tutGoalNum\" !!!");
            }
            
            TextSetup();
            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);
            // Restores normal time in case a pause set it to 0; game input stays off until a step
            // that waits for a click.
            TimeScaleControl(1.0f);
            AllowGameInput(false);
            EnableInput(InputGroupType.hud);
            // Only the forced start, which passes no goal, enables commonUI here; a start from a
            // window leaves it to step 0 of the chapter.
            if(goal == null) {
                EnableInput(InputGroupType.commonUI);
            }
        }

        /// <summary>
        /// Builds the scene for the current goal and step. Each chapter follows one pattern: step 0
        /// creates six columns and the dialog; the next step spawns three insects and opens the
        /// leaves; a hint step marks two insects; a click step shows a hand over the target and
        /// enables game input; the final step clears the board and plays the finish animation.
        /// Unknown goal or step values do nothing.
        /// </summary>
        public IEnumerator TutorialStepSetup() {
            //Wait until animation to finish
            yield return new WaitForEndOfFrame();
            switch(tutGoalNum) {
                case 0:
                    switch(tutStepNum) {
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            insectPresenter.InstantiateColumns(6);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            // WaitForSeconds follows Time.timeScale, so while a pause holds time
                            // at 0 this one-second delay before the continue button does not
                            // elapse.
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            TutorialGameObjectSetup1Part1();
                            backgroundPresenter.OpenLeaves();
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 2:
                            // Indexes 0 to 2 rely on the three insects spawned in the previous
                            // step; with fewer insects these lines throw.
                            Vector2 pos1a = insectPresenter.listOfInsects[0].transform.position;
                            Vector2 pos2a = insectPresenter.listOfInsects[1].transform.position;
                            // Hint markers are created at the insects' positions under
                            // tutorHintsParent and registered in shownTutorHintList, so a pause
                            // can hide them and the next step can destroy them.
                            RectTransform hintRect2a = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos1a, Quaternion.identity, ui.tutorHintsParent);
                            RectTransform hintRect3a = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos2a, Quaternion.identity, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2a);
                            AddTutorialHintsToList(hintRect3a);
                            yield return new WaitForSeconds(2.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 3:
                            // The two hint markers from the step before are destroyed before the
                            // click hand appears.
                            ClearShownTutorialHints();
                            Vector2 pos4a = insectPresenter.listOfInsects[2].transform.position;
                            RectTransform hintRect4a = ui.CreateClickHand(Camera.main, pos4a, null, ui.tutorHintsParent);
                            // Game input is enabled and recorded in stepNeedGameInput, so a resume
                            // after a pause turns it on again.
                            AllowGameInput(true);
                            AddTutorialHintsToList(hintRect4a);
                            // The continue button is not shown on this step; only a click on
                            // listOfInsects[2] through InsectClicked moves the tutorial on.
                            break;
                        case 4:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1.0f);
                            // The leaves close one second after the step begins, and the insects
                            // are removed one second after that.
                            backgroundPresenter.CloseLeaves();
                            yield return new WaitForSeconds(1.0f);
                            insectPresenter.RemoveAllInsect();
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 5:
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            TutorialGameObjectSetup1Part2();
                            backgroundPresenter.OpenLeaves();
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 6:
                            pos1a = insectPresenter.listOfInsects[2].transform.position;
                            pos2a = insectPresenter.listOfInsects[1].transform.position;
                            hintRect2a = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos1a, Quaternion.identity, ui.tutorHintsParent);
                            hintRect3a = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos2a, Quaternion.identity, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2a);
                            AddTutorialHintsToList(hintRect3a);
                            yield return new WaitForSeconds(2.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // The click target here is listOfInsects[0], matching the entry for step 7
                        // in InsectClicked.
                        case 7:
                            ClearShownTutorialHints();
                            Vector2 pos4b = insectPresenter.listOfInsects[0].transform.position;
                            RectTransform hintRect4b = ui.CreateClickHand(Camera.main, pos4b, null, ui.tutorHintsParent);
                            AllowGameInput(true);
                            AddTutorialHintsToList(hintRect4b);
                            break;
                        case 8:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1.0f);
                            backgroundPresenter.CloseLeaves();
                            yield return new WaitForSeconds(1.0f);
                            insectPresenter.RemoveAllInsect();
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 9:
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            TutorialGameObjectSetup1Part3();
                            backgroundPresenter.OpenLeaves();
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 10:
                            Vector2 pos1d = insectPresenter.listOfInsects[2].transform.position;
                            Vector2 pos2d = insectPresenter.listOfInsects[1].transform.position;
                            RectTransform hintRect2d = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos1d, Quaternion.identity, ui.tutorHintsParent);
                            RectTransform hintRect3d = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos2d, Quaternion.identity, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2d);
                            AddTutorialHintsToList(hintRect3d);
                            yield return new WaitForSeconds(2.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 11:
                            ClearShownTutorialHints();
                            Vector2 pos4d = insectPresenter.listOfInsects[0].transform.position;
                            RectTransform hintRect4d = ui.CreateClickHand(Camera.main, pos4d, null, ui.tutorHintsParent);
                            AllowGameInput(true);
                            AddTutorialHintsToList(hintRect4d);
                            break;
                        // Final step of chapter 0: once the board is emptied, the finish animation
                        // runs as tutFinishTickIEnumerator, so TutorialGoalStart can stop it if
                        // another goal starts. The continue button then leads NextStep to
                        // FinishTutPart.
                        case 12:
                            ClearShownTutorialHints();

                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            backgroundPresenter.CloseLeaves();
                            yield return new WaitForSeconds(1.0f);
                            insectPresenter.RemoveAllInsect();
                            insectPresenter.RemoveAllColumns();
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
			                yield return StartCoroutine (tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        default:
                            break;
                    }
                    break;
                // Chapters 1 and 2 are shorter, running steps 0 to 4, and have one click step
                // each.
                case 1:
                    switch(tutStepNum) {
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            insectPresenter.InstantiateColumns(6);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            TutorialGameObjectSetup2Part1();
                            backgroundPresenter.OpenLeaves();
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 2:
                            Vector2 pos1a = insectPresenter.listOfInsects[0].transform.position;
                            Vector2 pos2a = insectPresenter.listOfInsects[1].transform.position;
                            RectTransform hintRect2a = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos1a, Quaternion.identity, ui.tutorHintsParent);
                            RectTransform hintRect3a = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos2a, Quaternion.identity, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2a);
                            AddTutorialHintsToList(hintRect3a);
                            yield return new WaitForSeconds(2.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Chapter 1 expects the click on listOfInsects[2], matching InsectClicked.
                        case 3:
                            ClearShownTutorialHints();
                            Vector2 pos4a = insectPresenter.listOfInsects[2].transform.position;
                            RectTransform hintRect4a = ui.CreateClickHand(Camera.main, pos4a, null, ui.tutorHintsParent);
                            AllowGameInput(true);
                            AddTutorialHintsToList(hintRect4a);
                            break;
                        // Unlike chapter 0's middle steps, this closing step also removes the
                        // columns and plays the finish animation, since it ends the chapter.
                        case 4:
                            ClearShownTutorialHints();
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            backgroundPresenter.CloseLeaves();
                            yield return new WaitForSeconds(1.0f);
                            insectPresenter.RemoveAllInsect();
                            insectPresenter.RemoveAllColumns();
							tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
			                yield return StartCoroutine (tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        default:
                            break;
                    }
                    break;
                case 2:
                    switch(tutStepNum) {
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            insectPresenter.InstantiateColumns(6);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            TutorialGameObjectSetup3Part1();
                            backgroundPresenter.OpenLeaves();
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // In chapter 2 the hints mark insects 2 and 1, and the click step that
                        // follows targets insect 0.
                        case 2:
                            Vector2 pos1a = insectPresenter.listOfInsects[2].transform.position;
                            Vector2 pos2a = insectPresenter.listOfInsects[1].transform.position;
                            RectTransform hintRect2a = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos1a, Quaternion.identity, ui.tutorHintsParent);
                            RectTransform hintRect3a = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos2a, Quaternion.identity, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2a);
                            AddTutorialHintsToList(hintRect3a);
                            yield return new WaitForSeconds(2.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 3:
                            ClearShownTutorialHints();
                            Vector2 pos4a = insectPresenter.listOfInsects[0].transform.position;
                            RectTransform hintRect4a = ui.CreateClickHand(Camera.main, pos4a, null, ui.tutorHintsParent);
                            AllowGameInput(true);
                            AddTutorialHintsToList(hintRect4a);
                            break;
                        case 4:
                            ClearShownTutorialHints();
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            backgroundPresenter.CloseLeaves();
                            yield return new WaitForSeconds(1.0f);
                            insectPresenter.RemoveAllInsect();
                            insectPresenter.RemoveAllColumns();
							tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
			                yield return StartCoroutine (tutFinishTickIEnumerator);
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
        /// Callback of the continue button. The last step of each chapter (12 for chapter 0, 4 for
        /// chapters 1 and 2) closes the dialog and finishes the chapter; any other step raises
        /// tutStepNum, refreshes the text and starts the step coroutine for the new step. An
        /// unknown goal does nothing.
        /// </summary>
        public void NextStep() {
            switch(tutGoalNum) {
                case 0:
                    switch(tutStepNum) {
                        case 12:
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
                        case 4:
                            ui.TutorialDialogActive(false);
                            FinishTutPart(1);
                            break;
						default:
							ui.TutorialNextStep ();
							tutStepNum++;
							TextSetup ();
							tutStepIEumerator = TutorialStepSetup ();
							StartCoroutine (tutStepIEumerator);
							break;
                    }
                    break;
                case 2:
                    switch(tutStepNum) {
                        case 4:
                            ui.TutorialDialogActive(false);
                            FinishTutPart(2);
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
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the hint text for the current goal and step, with a label showing the step number
        /// counted from 1 and the chapter's hint count. Example: goal 1, step 2, five hints gives a
        /// label ending in 3 / 5. An out-of-range goal or step throws.
        /// </summary>
        private void TextSetup() {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], string.Concat("步驟 ",(tutStepNum + 1), " / " , tutDataModel.tutString[tutGoalNum].hintTxt.Length));
        }

        /// <summary>
        /// stepNeedGameInput keeps the last value set here, so a pause can turn game input off
        /// while a resume knows whether to turn it back on.
        /// </summary>
        private void AllowGameInput(bool allow) {
            if(allow) {
                EnableInput(InputGroupType.game);
            }
            else {
                DisableInput(InputGroupType.game);
            }
            stepNeedGameInput = allow;
        }

        /// <summary>
        /// Ignores clicks unless the game group is enabled. It picks the expected insect for the
        /// current goal and step, and only a click on that insect advances; a wrong insect does
        /// nothing and input stays on. Example: goal 0 at step 7 expects listOfInsects[0].
        /// </summary>
        private void InsectClicked(InsectView iv, Vector3 pos)
        {
            if (inputEnableList.Contains(InputGroupType.game))
            {
                InsectView targetIv = null;
                switch (tutGoalNum)
                {
                    case 0:
						switch (tutStepNum)
						{
							case 3:
								targetIv = insectPresenter.listOfInsects[2];
								break;
                            case 7:
                                targetIv = insectPresenter.listOfInsects[0];
                                break;
                            case 11:
                                targetIv = insectPresenter.listOfInsects[0];
                                break;
						}
                        break;
                    case 1:
					switch (tutStepNum)
					{
						case 3:
							targetIv = insectPresenter.listOfInsects[2];
							break;
					}
					break;
				case 2:
					switch (tutStepNum)
					{
						case 3:
							targetIv = insectPresenter.listOfInsects[0];
							break;
					}
					break;
                    default:
                        break;
                }

                if (targetIv == iv)
                {
                    // Game input is turned off before advancing, so a quick second click cannot
                    // advance twice.
                    AllowGameInput(false);
                    iv.CorrectAnim();
					ui.AnswerCorrect(iv.transform.position, Vector3.one, 0, true);
                    // Same advance as NextStep's default branch, without the ui.TutorialNextStep
                    // call.
                    tutStepNum++;
                    TextSetup();
                    tutStepIEumerator = TutorialStepSetup();
                    StartCoroutine(tutStepIEumerator);
                }
            }
        }

        /// <summary>
        /// Registered hints are the ones PauseTutorial hides, ResumeTutorial shows again and
        /// ClearShownTutorialHints destroys.
        /// </summary>
        private void AddTutorialHintsToList(RectTransform theObject) {
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// The reverse loop lets RemoveAt run without skipping entries. The second loop destroys
        /// every child still under tutorHintsParent, registered or not, which also covers the click
        /// hands.
        /// </summary>
        private void ClearShownTutorialHints() {
            for(int i = ui.shownTutorHintList.Count - 1; i >= 0; i--) {
                GameObject go = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(go);
            }
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--) {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Removes insects and columns and closes the leaves; it is used by SceneClear when a goal
        /// is restarted from a window and when leaving for the game.
        /// </summary>
        private void ClearAllTutorialObjects() {
            insectPresenter.RemoveAllInsect();
            insectPresenter.RemoveAllColumns();
            backgroundPresenter.CloseLeaves();
        }

        /// <summary>
        /// Only switches the hints on or off without destroying them, so a resume can bring back
        /// exactly what the pause hid.
        /// </summary>
        private void ShowShownTutorialHints(bool isShow) {
            for(int i = ui.shownTutorHintList.Count - 1; i >= 0; i--) {
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
            }
        }

        private void ShowAllTutorialObjects(bool isShow) {

        }

        /// <summary>
        /// Any chapter before the current goal that is still -1 is set to 0, marking it opened. The
        /// progress window is then opened in finished mode, where GoalStateSetup may raise the
        /// progress count.
        /// </summary>
        private void FinishTutPart(int part) {
			for(int i = 0 ; i < tutGoalNum ; i++){
				if(tutDataModel.tutorialProgress[i] < 0){
                    tutDataModel.tutorialProgress[i] = 0;
				}
			}
			StartCoroutine(SetupProgressWindow(part, true, true));
        }

        /// <summary>
        /// Disables the game, commonUI and hud groups and sets the time scale to 0, then hides the
        /// HUD, dialog and hints before opening the chosen window. stepNeedGameInput is left
        /// unchanged for the later resume.
        /// </summary>
        private void PauseTutorial(TutorialWindowType _type) {
            Debug.LogFormat("PauseTutorial: {0}", _type.ToString());
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.commonUI);
            DisableInput(InputGroupType.hud);
            TimeScaleControl(0.0f);
            ui.hud.PlayHUDAnim("out");
            ui.TutorialDialogActive(false);
            ShowShownTutorialHints(false);
            ShowAllTutorialObjects(false);
            switch(_type) {
                case TutorialWindowType.progressWindow:
                    StartCoroutine(SetupProgressWindow(tutGoalNum, false, true));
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
        /// Waits for the window's out animation event before restoring the scene: time scale back
        /// to 1, commonUI and hud enabled, and game input only if the current step had enabled it.
        /// </summary>
        private IEnumerator _ResumeTutorial() {
            DisableInput(InputGroupType.commonUI);
            bool finishAnim = false;
            // Clearing old listeners first means only this coroutine's flag is set when the window
            // finishes leaving.
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() => { finishAnim = true; });
            ui.ResumeTutorial();
            yield return new WaitUntil(() => finishAnim);
            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);
            TimeScaleControl(1.0f);
            EnableInput(InputGroupType.commonUI);
            if (stepNeedGameInput)
            {
                EnableInput(InputGroupType.game);
            }
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Builds the progress window. The count adds up chapter progress values of 1 or more
        /// across the unlocked chapters, skipping 0 and -1. Example: progress [13,2],
        /// availableTutBigChapter 1, goalsCount 18 shows 13 / 18. In finished mode the buttons
        /// offer leave and next goal, or continue to the finish window once the last unlocked
        /// chapter is complete; from a pause they offer leave or resume. commonUI is enabled only
        /// after the UI window setup coroutine ends.
        /// </summary>
        private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true) {
            if (playHUDAnim) {
                ui.hud.PlayHUDAnim("out");
            }
            DisableInput(InputGroupType.hud);
            
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            // GoalStateSetup can raise a progress value and fire the progress event, so it runs
            // before count and the button choice read the list.
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;
            int count = 0;
			for(int i = 0 ; i < availableTutBigChapter + 1 ; i++){
				if(tutDataModel.tutorialProgress[i] >= 1){
                    count += tutDataModel.tutorialProgress[i];
				}
			}
            data.progressTxt = "教學進度  <size=60>" + "<color=#115B74FF>" + count.ToString() + " / " + goalsCount.ToString() + "</color></size>";
			data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;
            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);
            if (finished) {
                // The choice depends on availableTutBigChapter, the last unlocked chapter, not on
                // currentPart.
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter]) {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
                    data.rightAction = () => {
					ui.CloseActiveWindow();
                    // Closes the current window and starts goal currentPart + 1.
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
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// allFinish is set only when every unlocked chapter's progress reaches its total; the loop
        /// breaks at the first incomplete chapter. Example: totals [13,5], progress [13,5],
        /// availableTutBigChapter 1: both pass and i reaches 1, so allFinish is true. The two
        /// progress texts depend on it, and the buttons are leave or start the game.
        /// </summary>
        private IEnumerator SetupFinishWindow() {
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = tutDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            data.place = ui.tutorWindowList[1].layoutGroupParent;
            data.bigChapterCount = availableTutBigChapter + 1;
            bool allFinish = false;
            for(int i = 0 ; i < availableTutBigChapter + 1 ; i++){
                if(tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i]){
                    break;
				}
                if(i == availableTutBigChapter){
                    allFinish = true;
                }
			}
            if (allFinish) {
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
        /// Waits one frame, then opens the skip window with start-game and resume actions.
        /// </summary>
        private IEnumerator SetupSkipWindow() {
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass data = SkipWindowSetting (LeaveTutToGameFromSkipPopUp, ResumeTutorial);
            yield return StartCoroutine(ui.SetupSkipTutWindow(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// The leave window either exits the engine or goes back to the progress window for the
        /// current goal in unfinished mode.
        /// </summary>
        private IEnumerator SetupLeaveWindow() {
            //Wait until animation to finish
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass data = LeaveWindowSetting(

                ExitEngine,
                () => { 
                    SwitchWindowToProgressWindow(tutGoalNum, false); 
                }
            );
            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Returns one state for each goal across the unlocked chapters. The inner loop subtracts
        /// chapter totals to find the goal's chapter, temp is the sum of totals before that
        /// chapter, and i - temp is the goal's index within it. Progress above that index means
        /// finished, equal means notFinished, lower means notOpened. Example: totals [13,5],
        /// progress [13,2]: i 14 gives finished, 15 notFinished, 16 notOpened.
        /// </summary>
        private TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false) {
			TutorialGoalStateType[] goalStates = new TutorialGoalStateType[goalsCount];
            int bigChapter = 0;
            bool stateChange = false;
			for(int i = 0 ; i < goalsCount ; i++){
                int j = i;
                for (int k = 0; k < availableTutBigChapter + 1; k++) {
                    if (j >= tutDataModel.totalList [k]) {
                        j -= tutDataModel.totalList[k];
                    } else {
                        bigChapter = k;
                        break;
                    }
                }
                int temp = 0;
                // Both branches compute the same sum, so temp does not depend on _currentPart.
                if (_currentPart != null && i == _currentPart) {
                    for (int k = 0; k < bigChapter; k++) {
                        temp += tutDataModel.totalList [k];
                    }
                } else {
                    for (int k = 0; k < bigChapter; k++) {
                        temp += tutDataModel.totalList [k];
                    }
                }

                if (setupForFinishedTutorial) {
                    // for finish window
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapter] < _currentPart - temp + 1) {
                            tutDataModel.tutorialProgress[bigChapter]++;
                            goalStates [i] = TutorialGoalStateType.waitForFinishAnim;
                            stateChange = true;
                    } else if (tutDataModel.tutorialProgress [bigChapter] > i - temp) {
                            goalStates [i] = TutorialGoalStateType.finished;
                    } else if (tutDataModel.tutorialProgress [bigChapter] == i - temp && !stateChange) {
                            goalStates [i] = TutorialGoalStateType.notFinished;
                    } else {
                            goalStates [i] = TutorialGoalStateType.notOpened;
                    }
                }else{
                    // for progress window
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapter] < _currentPart - temp) {
                        tutDataModel.tutorialProgress[bigChapter]++;
                        goalStates [i] = TutorialGoalStateType.waitForFinishAnim;
                        stateChange = true;
                    } else if (tutDataModel.tutorialProgress [bigChapter] > i - temp) {
                        goalStates [i] = TutorialGoalStateType.finished;
                    } else if (tutDataModel.tutorialProgress [bigChapter] == i - temp) {
                        goalStates [i] = TutorialGoalStateType.notFinished;
                    } else {
                        goalStates [i] = TutorialGoalStateType.notOpened;
                    }
                }
			}

			// The shared progress list was changed above, so listeners get the updated list.
			if (stateChange) {
                if (onTutorialProgressUpdate != null) {
                    onTutorialProgressUpdate.Invoke (tutDataModel.tutorialProgress);
                }
			}
            return goalStates;
        }

        private void ProgressWindowToFinishWindow() {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// commonUI is turned off during the transition; WaitForSecondsRealtime lets the 0.8
        /// seconds pass even while a pause holds the time scale at 0. The new window re-enables
        /// commonUI once it is set up.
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

        /// <summary>
        /// Same transition as the finish window switch, ending in the leave window.
        /// </summary>
        private IEnumerator _SwitchWindowToLeaveWindow() {
            DisableInput(InputGroupType.commonUI);
            ui.SwitchWindowToLeaveWindow();
            yield return new WaitForSecondsRealtime(0.8f);
            StartCoroutine(SetupLeaveWindow());
        }

        //Unlike the function in RulesGuideEngine, this switches window to ProgressWindow
        private void SwitchWindowToProgressWindow(int currentPart, bool finished) {
            StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
        }

        /// <summary>
        /// playHUDAnim is false because the HUD was already moved out when the earlier window
        /// opened.
        /// </summary>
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
        /// Waits half a second of real time for the exit UI, then raises onEngineExit.
        /// </summary>
        private IEnumerator _ExitEngine() {
            ui.TutorialExitEngine();
            yield return new WaitForSecondsRealtime(0.5f);
            if (onEngineExit != null) {
                onEngineExit.Invoke ();
            }
        }

        private void LeaveTutToGameFromFinishWindow() {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Waits for the finish window to leave, plays the background restart animation, waits 0.5
        /// seconds of real time, shows the restart popup and waits for its end event. GameReset
        /// then stops all coroutines on this component, including this one, but the lines after it
        /// still run because no yield follows them.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromFinishWindow() {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() => { finishAnim = true; });
            ui.StartGameFromFinishWindow();
            yield return new WaitUntil(() => finishAnim);
            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(()=>{ afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();
            TimeScaleControl(1.0f);
            if(onEngineSwitch != null) {
                onEngineSwitch.Invoke();
            }
        }

        private void LeaveTutToGameFromSkipPopUp() {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }

        /// <summary>
        /// Same sequence as leaving from the finish window, except that the skip popup's start-game
        /// UI call begins it.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromSkipPopUp() {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() => { finishAnim = true; });
            ui.StartGameFromSkipPopUp();
            yield return new WaitUntil(() => finishAnim);
            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(()=>{ afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();
            TimeScaleControl(1.0f);
            if(onEngineSwitch != null) {
                onEngineSwitch.Invoke();
            }
        }

        /// <summary>
        /// Clears the board and hints, then stops every coroutine started on this component,
        /// including any step, finish animation or window coroutine still running.
        /// </summary>
        private void GameReset() {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Removes the insects, columns and leaves first, then destroys all hint markers.
        /// </summary>
        private void SceneClear() {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        private IEnumerator _AnswerCheck() {
		    yield return StartCoroutine(CheckAnswer());
        }

        private int CountMatchedConnectPoints() {
            int matched = 0;
            return matched;
        }

		/// <summary>
		/// Creates three insects at x 1, 2 and 3 in that order. Chapter 0's first click targets
		/// listOfInsects[2]; of the three created here, the third is the one whose first argument
		/// differs from the other two.
		/// </summary>
		private void TutorialGameObjectSetup1Part1() {
            InsectAttr insect1 = new InsectAttr(1, 0, 3, Direction.north, Rotation.stationary);
            insect1.x = 1;
            insectPresenter.InstantiateInsect(insect1);
            InsectAttr insect2 = new InsectAttr(1, 0, 3, Direction.north, Rotation.stationary);
            insect2.x = 2;
            insectPresenter.InstantiateInsect(insect2);
            InsectAttr insect3 = new InsectAttr(2, 0, 3, Direction.north, Rotation.stationary);
            insect3.x = 3;
            insectPresenter.InstantiateInsect(insect3);
		}

        /// <summary>
        /// Chapter 0's second click targets listOfInsects[0]; here the first insect created is the
        /// one whose third argument differs from the other two.
        /// </summary>
        private void TutorialGameObjectSetup1Part2() {
            InsectAttr insect1 = new InsectAttr(1, 0, 3, Direction.north, Rotation.stationary);
            insect1.x = 1;
            insectPresenter.InstantiateInsect(insect1);
            InsectAttr insect2 = new InsectAttr(1, 0, 2, Direction.north, Rotation.stationary);
            insect2.x = 2;
            insectPresenter.InstantiateInsect(insect2);
            InsectAttr insect3 = new InsectAttr(1, 0, 2, Direction.north, Rotation.stationary);
            insect3.x = 3;
            insectPresenter.InstantiateInsect(insect3);
		}

        /// <summary>
        /// Chapter 0's third click targets listOfInsects[0]; here the first insect created is the
        /// one whose second argument differs from the other two.
        /// </summary>
        private void TutorialGameObjectSetup1Part3() {
            InsectAttr insect1 = new InsectAttr(3, 2, 5, Direction.north, Rotation.stationary);
            insect1.x = 1;
            insectPresenter.InstantiateInsect(insect1);
            InsectAttr insect2 = new InsectAttr(3, 1, 5, Direction.north, Rotation.stationary);
            insect2.x = 2;
            insectPresenter.InstantiateInsect(insect2);
            InsectAttr insect3 = new InsectAttr(3, 1, 5, Direction.north, Rotation.stationary);
            insect3.x = 3;
            insectPresenter.InstantiateInsect(insect3);
		}

        /// <summary>
        /// Chapter 1's click targets listOfInsects[2]; here the third insect created is the one
        /// facing south while the other two face north.
        /// </summary>
        private void TutorialGameObjectSetup2Part1() {
            InsectAttr insect1 = new InsectAttr(4, 0, 3, Direction.north, Rotation.stationary);
            insect1.x = 1;
            insectPresenter.InstantiateInsect(insect1);
            InsectAttr insect2 = new InsectAttr(4, 0, 3, Direction.north, Rotation.stationary);
            insect2.x = 2;
            insectPresenter.InstantiateInsect(insect2);
            InsectAttr insect3 = new InsectAttr(4, 0, 3, Direction.south, Rotation.stationary);
            insect3.x = 3;
            insectPresenter.InstantiateInsect(insect3);
		}

        /// <summary>
        /// Chapter 2's click targets listOfInsects[0]; here the first insect created rotates
        /// anticlockwise while the other two rotate clockwise.
        /// </summary>
        private void TutorialGameObjectSetup3Part1() {
            InsectAttr insect1 = new InsectAttr(4, 1, 9, Direction.north, Rotation.anticlockwise);
            insect1.x = 1;
            insectPresenter.InstantiateInsect(insect1);
            InsectAttr insect2 = new InsectAttr(4, 1, 9, Direction.north, Rotation.clockwise);
            insect2.x = 2;
            insectPresenter.InstantiateInsect(insect2);
            InsectAttr insect3 = new InsectAttr(4, 1, 9, Direction.north, Rotation.clockwise);
            insect3.x = 3;
            insectPresenter.InstantiateInsect(insect3);
		}
    }
}
