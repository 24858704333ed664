/*
 * Runs the scripted tutorial for a click-by-order game. Stars appear, and the player must click
 * them by id, first 4, 5, 6 and then 6, 5, 4. Init caches presenters from the GameGM.instance
 * singleton and wires events. TutorialStart then works out chapter progress and either starts the
 * forced tutorial or shows the finish window. Each step advances either through NextStep, the
 * callback handed to the common UI, or through a correct StarClicked; both restart the
 * TutorialStepSetup coroutine, keyed on tutGoalNum and tutStepNum. Three input groups in
 * inputEnableList gate every handler, and the per-chapter tutorialProgress list is updated here
 * and reported through onTutorialProgressUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
 
using DG.Tweening;
 
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using GameCommonUI;
using PelraVio;


namespace m013_clickbyorder
{
	/// <summary>
	/// Tutorial engine built on GameTutEngineBase. Only goal 0 has scripted steps, numbered 0 to 9,
	/// so any other tutGoalNum makes TutorialStepSetup, NextStep and StarClicked do nothing.
	/// </summary>
	public class  GameEngineTutorial: GameTutEngineBase
    {
        #region Variables

        /// <summary>
        /// Shortcuts to objects on GameGM.instance, filled in by SetupShortCut. They stay null
        /// until Init has run, so the tutorial methods below need Init to have finished first.
        /// </summary>
        private TutorialDataModel tutDataModel;
        private SharedGameViewPresenter sharedPresenter;
        private BackgroundViewPresenter backgroundPresenter;
        private StarViewPresenter starPresenter;
        private CommonUI ui;
        private RectTransform uiCanvasRect;

        /// <summary>
        /// Whether the current step accepts star clicks. AllowGameInput records it so that
        /// _ResumeTutorial reopens the game group only for steps that had it open before the pause.
        /// </summary>
        private bool stepNeedGameInput;

        /// <summary>
        /// Input groups that are currently open. EnableInput and DisableInput keep it free of
        /// duplicates. It is created in Init, so any input call made before Init reaches a null
        /// list.
        /// </summary>
        private List<InputGroupType> inputEnableList;
        /// <summary>
        /// Star ids in first-round click order. They are used both to create the stars and, in
        /// StarClicked, as the id each step expects; steps 6 to 8 expect them in reverse.
        /// </summary>
        private List<int> ansIndexList;
        
        #endregion

        #region General Function

        public GameEngineTutorial()
        {
            ansIndexList = new List<int>
            {
                4, 5, 6
            };
        }

        /// <summary>
        /// Opens a group. The hud and commonUI groups also switch real UI state: HUD interactivity
        /// and the blocker's raycast blocking. The game group exists only in the list and is read
        /// by StarClicked.
        /// </summary>
        private void EnableInput(InputGroupType theType)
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
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Closes a group. Removing a group that is not in the list does nothing, so callers such
        /// as PauseTutorial can close all three groups without checking first.
        /// </summary>
        private void DisableInput(InputGroupType theType)
        {
            inputEnableList.Remove(theType);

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

        private bool CheckInputEnabled(InputGroupType theType)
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

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Clears every listener on the engine's public events, so no subscriber stays attached to
        /// a destroyed engine.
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

        #region Initial Setup

        /// <summary>
        /// Coroutine setup. It waits for the base Init, then caches references, initialises the
        /// presenters, resets goal and step state, wires view and UI events, and finally raises
        /// onEngineReady.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            // Must run first, because the presenter Init calls below read the cached fields.
            SetupShortCut();

            sharedPresenter.Init();
            backgroundPresenter.Init();
            starPresenter.Init();

            // The background passed in is used only when the presenter has none yet, so a repeat
            // Init keeps the existing background.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Created before AssignViewEvents and SetupCommonUI, whose handlers read this list.
            inputEnableList = new List<InputGroupType>();

            // -1 means no goal or step has been chosen yet. DetermineProgress and
            // TutorialGoalStart set the real values.
            tutGoalNum = -1;
            tutStepNum = -1;

            goalsCount = 0;


            AssignViewEvents();

            SetupCommonUI();


            // Raised last, so subscribers see an engine whose listeners and UI are already in
            // place.
            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        private void SetupShortCut()
        {
            tutDataModel = GameGM.instance.tutorialDataModel;
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            starPresenter = GameGM.instance.starViewPresenter;

            ui = GameGM.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();

        }
        
        private void AssignViewEvents()
        {
            //--------------- Star ---------------
            
            starPresenter.onStarClicked.RemoveAllListeners();
            // The listeners are cleared first, so a repeated Init does not register StarClicked
            // twice.
            starPresenter.onStarClicked.AddListener(StarClicked);

        }
        
        /// <summary>
        /// Sets up the tutorial HUD type and routes the pause and skip buttons to PauseTutorial
        /// with the matching window type. Clearing listeners first keeps handlers from stacking on
        /// re-init.
        /// </summary>
        private void SetupCommonUI()
        {
            HUDDataClass hData = new HUDDataClass();
            hData.hudType = HUDTypeName.TutType0;


            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(delegate {
                PauseTutorial(TutorialWindowType.progressWindow);
            });
            
            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(delegate {
                PauseTutorial(TutorialWindowType.skipWindow);
            });


            // NextStep is handed over as the common UI's callback. Nothing else in this class
            // calls NextStep.
            GameGM.instance.commonUI.SetupTutorialCommonUI(hData, NextStep);
        }

        #endregion

        #region Tutorial Things

        /// <summary>
        /// If no exist, create one
        /// </summary>
        /// <param name="totalList">total count of each tutorial part</param>
        public void SetTutorialProgress(int[] totalList)
        {
            // A negative serverLevel takes the offline path, which only pads the list. For
            // example, 3 chapters with a stored list of [1] becomes [1, -1, -1]; a list already
            // longer than totalList is left as it is.
            if (GameGM.instance.serverLevel < 0)
            {
                //Offline
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                int progressDiff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < progressDiff; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else
            {
                //Online
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                // Online path. It compares the stored list length with the chapter count and then
                // reconciles the two.
                int progressDiff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                bool needUpdate = false;
                if (progressDiff != 0)
                {
                    needUpdate = true;
                }

                // The stored list is longer than the chapter list, so it is thrown away. With 3
                // chapters, [5, 1, 0, 0] becomes an empty list and then [-1, -1, -1] after the
                // padding below.
                if (progressDiff < 0)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    progressDiff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (progressDiff == 0)
                {
                    // Same length: any entry above its chapter total is reset to 0. With totals
                    // [1, 2] and stored [3, 2], the result is [0, 2].
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                            needUpdate = true;
                        }
                    }
                }
                else
                {
                    // Stored list shorter: existing entries get the same over-total reset, then
                    // the padding loop adds -1 for each new chapter. Stored [2] with totals [1, 2,
                    // 2] becomes [0, -1, -1].
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                for (int i = 0; i < progressDiff; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }


        /// <summary>
        /// Check the server level and see if there's tutorial part that should be done.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            // Returns true when chapter 0 is unopened (-1), or when serverLevel is positive and
            // any later chapter whose level threshold is reached is still -1. A null or empty list
            // returns false.
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1)
                {
                    return true;
                }
                else if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        // Reads tutLevelList at each progress index, so that list must be at least
                        // as long as tutorialProgress.
                        if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i])
                        {
                            if (GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// See progress now and prepare which to show
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            bool needUpdateProgress = false;
            // In forced mode, tutGoalNum starts at 0 if chapter 0 is unopened. The loop below then
            // overrides it with the last reached chapter that is still -1. With levels [0, 3, 8],
            // serverLevel 10 and progress [0, -1, -1], it ends at 2.
            if (wasForcedToTutorial && tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                if (tutDataModel.tutorialProgress[0] == -1)
                {
                    tutGoalNum = 0;
                }
                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutGoalNum = i;
                            }
                        }
                    }
                }
            }

            // Sums the totals of every chapter whose level threshold is reached into goalsCount,
            // and leaves availableTutBigChapter on the last such chapter. Unopened reached
            // chapters are opened by setting them to 0. Levels [0, 3, 8], totals [1, 2, 2] and
            // serverLevel 5 give goalsCount 3 and availableTutBigChapter 1.
            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                goalsCount = 0;
                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                needUpdateProgress = true;
                            }
                        }
                    }

                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                else
                {
                    // With a level of zero or below, only chapter 0 is considered. Its total is
                    // added and availableTutBigChapter set whether or not it was already opened;
                    // it is opened (set to 0) only if it was still -1.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (i == 0 && GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                needUpdateProgress = true;
                            }
                        }
                    }
                }
            }

            // The listener is told only when a chapter was actually opened here.
            if (needUpdateProgress && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }
        }



        /// <summary>
        /// See progress now and prepare which to show
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            // Waits for the base GameStart, starts the music and the background intro, sets
            // progress, then branches on the forced flag.
            yield return StartCoroutine(base.GameStart());

            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayStartAnim();


            //------------------------------

            DetermineProgress(isForcedToTutorial);


            //------------------------------

            if (isForcedToTutorial)
            {
                // Both branches rely on DetermineProgress having already set tutGoalNum,
                // goalsCount and availableTutBigChapter.
                ForcedTutorial();
            }
            else
            {
                // When not forced, the player goes straight to the finish window, where they can
                // replay goals or start the game.
                StartCoroutine(SetupFinishWindow());
            }
        }

        private void ForcedTutorial()
        {
            TutorialGoalStart();
        }

        private void TutorialGoalStartFromWindow(int goalNum)
        {
            // The commonUI group is closed before anything else, so a second click on the window's
            // goal button is ignored and the goal starts only once.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);

                ui.TutorialGoalStartFromWindow();
                // Removes the stars and hints left by any earlier run before the goal starts
                // again.
                SceneClear();

                TutorialGoalStart(goalNum);

            }
        }

        /// <summary>
        /// Starts a goal at step 0. A null goal keeps the tutGoalNum already set by
        /// DetermineProgress. Any running step coroutine and finish-tick coroutine are stopped
        /// first, so their waits cannot fire into the new run.
        /// </summary>
        private void TutorialGoalStart(int? goal = null)
        {
            ui.hud.PlayHUDAnim("in");
            if (tutStepIEumerator != null)
            {
                StopCoroutine(tutStepIEumerator);
            }

            if (tutFinishTickIEnumerator != null)
            {
                StopCoroutine(tutFinishTickIEnumerator);
            }

            if (goal != null)
            {
                tutGoalNum = goal.Value;
            }
            
            tutStepNum = 0;


            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
            {
                // Newlines are stripped from the title so it fits the single HUD goal line. An
                // out-of-range goal only logs an error, and the step setup below still runs.
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", String.Empty));
            }
            else
            {
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }
            //-------------------------

            TextSetup();

            //-------------------------

            tutStepIEumerator = TutorialStepSetup();
            // The enumerator is kept in tutStepIEumerator so the next goal start can stop it.
            StartCoroutine(tutStepIEumerator);

            TimeScaleControl(1);

            // Star clicks stay off until a click step turns them on. The HUD opens now; commonUI
            // opens here only on the forced path, because the window path opens it in step 0.
            AllowGameInput(false);

            EnableInput(InputGroupType.hud);
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }

        //--------------------------------------------------

        public IEnumerator TutorialStepSetup()
        {
            // Waits for the end of the frame, then builds the content for the current goal and
            // step. Steps that expect a click leave the advance to StarClicked. The other steps
            // re-enable the continue button and wait for NextStep.
            yield return new WaitForEndOfFrame();

            switch (tutGoalNum)
            {
                //-----------------------------------------
                case 0:
                    switch (tutStepNum)
                    {
                        // Step 0: intro dialog only. The continue button appears after one second.
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            AllowGameInput(false);

                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);

                            break;

                        // Step 1 waits for TutorialGameObjectSetup1 to add three hint prefabs
                        // (list indices 0 to 2) and three stars before showing the dialog.
                        case 1:
                            yield return StartCoroutine(TutorialGameObjectSetup1());
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);

                            break;

                        // Step 2 opens star clicks and triggers the star animation. After half a
                        // second it adds a click hand over star 0 as list index 3, so the list is
                        // [p0, p1, p2, hand].
                        case 2:
                            ui.PlaySFX(backgroundPresenter.questionStartSound);
                            AllowGameInput(true);
                            starPresenter.StartAnimTrigger();
                            yield return new WaitForSeconds(0.5f);


                            Vector2 targetPos = starPresenter.listOfExistStars[0].transform.position;

                            var hintRect0 = ui.CreateClickHand(Camera.main, targetPos, null, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect0);

                            break;

                        // Indices shift after each removal. Index 3 removes the previous hand,
                        // leaving [p0, p1, p2]; index 0 then removes p0, leaving [p1, p2]. The new
                        // hand over star 1 makes [p1, p2, hand].
                        case 3:
                            ClearSpecificTutorialHints(3);
                            ClearSpecificTutorialHints(0);

                            targetPos = starPresenter.listOfExistStars[1].transform.position;

                            var hintRect1 = ui.CreateClickHand(Camera.main, targetPos, null, ui.tutorHintsParent);
 
							AddTutorialHintsToList(hintRect1);

							AllowGameInput(true);

                            break;

                        // [p1, p2, hand] loses the hand at index 2, then p1 at index 0, leaving
                        // [p2]. A hand over star 2 is then added.
                        case 4:
                            ClearSpecificTutorialHints(2);
                            ClearSpecificTutorialHints(0);

                            targetPos = starPresenter.listOfExistStars[2].transform.position;
                            
                            var hintRect2 = ui.CreateClickHand(Camera.main, targetPos, null, ui.tutorHintsParent);

							AddTutorialHintsToList(hintRect2);

							AllowGameInput(true);

                            break;

                        // [p2, hand] loses the hand at index 1 and then p2 at index 0, so the list
                        // is empty. Clicks close and the correct-answer feedback plays before
                        // continue reappears.
                        case 5:
                            ClearSpecificTutorialHints(1);
                            ClearSpecificTutorialHints(0);
                            AllowGameInput(false);
                            
                            ui.AnswerCorrect(0, false);
                            yield return new WaitForSeconds(1f);

                            ui.TutorialContinueBtnActive(true);

                            break;
                        
                        // Second round. The hint prefabs and stars are rebuilt, giving [p0, p1,
                        // p2], and a hand goes over star 2 at index 3, because this round runs in
                        // reverse order.
                        case 6:
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            yield return StartCoroutine(TutorialGameObjectSetup2());
                            yield return new WaitForSeconds(1f);

                            ui.PlaySFX(backgroundPresenter.questionStartSound);
                            starPresenter.StartAnimTrigger();
                            yield return new WaitForSeconds(1f);

                            targetPos = starPresenter.listOfExistStars[2].transform.position;

                            var hintRect3 = ui.CreateClickHand(Camera.main, targetPos, null, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect3);

                            AllowGameInput(true);
                            break;

                        // From [p0, p1, p2, hand], the first removal at index 2 drops p2 and the
                        // second drops the hand that has shifted into index 2, leaving [p0, p1]. A
                        // hand is then added over star 1.
                        case 7:
                            ClearSpecificTutorialHints(2);
                            ClearSpecificTutorialHints(2);

                            targetPos = starPresenter.listOfExistStars[1].transform.position;

                            var hintRect4 = ui.CreateClickHand(Camera.main, targetPos, null, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect4);

                            AllowGameInput(true);
                            break;

                        // From [p0, p1, hand], index 2 drops the hand and index 1 drops p1,
                        // leaving [p0]. A hand is then added over star 0.
                        case 8:
                            ClearSpecificTutorialHints(2);
                            ClearSpecificTutorialHints(1);

                            targetPos = starPresenter.listOfExistStars[0].transform.position;

                            var hintRect5 = ui.CreateClickHand(Camera.main, targetPos, null, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect5);

                            AllowGameInput(true);
                            break;

                        // Last step. All hints are cleared, correct feedback plays, and the finish
                        // animation runs. The HUD reopens and continue appears; the next NextStep
                        // ends the goal.
                        case 9:
                            ClearShownTutorialHints();
                            AllowGameInput(false);

                            ui.AnswerCorrect(0, false);
                            yield return new WaitForSeconds(1f);

                            // The finish enumerator is kept in tutFinishTickIEnumerator so
                            // TutorialGoalStart can stop it if a goal restarts mid-animation.
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            EnableInput(InputGroupType.hud);
                            
                            ui.TutorialContinueBtnActive(true);
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Advances the tutorial for goal 0. After step 9 it closes the dialog and finishes part 0.
        /// Any other step increments tutStepNum, refreshes the text and restarts TutorialStepSetup
        /// for the new step.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                //-----------------------------------------
                case 0:
                    switch (tutStepNum)
                    {
                        case 9:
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
            }
        }

        /// <summary>
        /// Shows the hint for the current goal and step with a counter of step plus one over the
        /// hint count. Step 0 with 10 hints reads 1 / 10. tutString[tutGoalNum].hintTxt must
        /// therefore have an entry for every step.
        /// </summary>
        private void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1) + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        #region Tutorial Hint things

        /// <summary>
        /// Opens or closes the game group and records the choice in stepNeedGameInput, which the
        /// resume path reads.
        /// </summary>
        private void AllowGameInput(bool allow)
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

        /// <summary>
        /// Tracks a hint in the UI's list. ClearSpecificTutorialHints removes by position in this
        /// list, so the order in which hints are added matters.
        /// </summary>
        private void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// Destroys the tracked hints from the end of the list backwards, so RemoveAt never shifts
        /// an index still to be visited. It then destroys every remaining child of the hint parent,
        /// including objects that were never tracked.
        /// </summary>
        private void ClearShownTutorialHints()
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject theHint = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);

                GameObject.Destroy(theHint);
            }

            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                GameObject.Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Removes the stars and resets the presenter's lists. SceneClear pairs this with the hint
        /// cleanup.
        /// </summary>
        private void ClearAllTutorialObjects()
        {
            starPresenter.RemoveStars();
            starPresenter.ResetAllList();
        }

        /// <summary>
        /// Hides or shows the tracked hints without destroying them, so a pause keeps their
        /// positions for resume.
        /// </summary>
        private void ShowShownTutorialHints(bool isShow)
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
            }
        }

        private void ShowAllTutorialObjects(bool isShow)
        {

        }

        /// <summary>
        /// Removes the hint at this list position and destroys it. Later entries shift down by one,
        /// which the step comments trace. An index at or beyond the count throws.
        /// </summary>
        private void ClearSpecificTutorialHints(int index)
        {
            GameObject theHint = ui.shownTutorHintList[index].gameObject;
            ui.shownTutorHintList.RemoveAt(index);
            GameObject.Destroy(theHint);
        }
        
        #endregion

        #region Level End

        /// <summary>
        /// Any chapter before tutGoalNum that is still -1 is set to 0, then the progress window
        /// opens in finished mode for this part. With tutGoalNum 0 the loop does nothing.
        /// </summary>
        private void FinishTutPart(int part)
        {
            for (int i = 0; i < tutGoalNum; i++)
            {
                if (tutDataModel.tutorialProgress[i] < 0)
                {
                    tutDataModel.tutorialProgress[i] = 0;
                }
            }
            StartCoroutine(SetupProgressWindow(part, true));
        }

        /// <summary>
        /// Freezes the tutorial. It closes all three input groups, sets the time scale to 0, hides
        /// the HUD, dialog and hints, then opens the requested window.
        /// </summary>
        private void PauseTutorial(TutorialWindowType _type)
        {
            Debug.Log("PauseTutorial: " + _type.ToString());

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
                    // A pause-time progress window uses the current goal with finished false, so
                    // GoalStateSetup does not count the goal as done.
                    StartCoroutine(SetupProgressWindow(tutGoalNum, false));
                    break;

                case TutorialWindowType.skipWindow:
                    StartCoroutine(SetupSkipWindow());
                    break;

                default:
                    break;
            }
        }

        private void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// Closes commonUI, asks the UI to animate the window out, and waits for
        /// onActiveTutorWindowOut before restoring the HUD, dialog, hints, time scale and input.
        /// </summary>
        private IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            // The listener is attached before ui.ResumeTutorial is called, so the out event cannot
            // be missed if it fires during that call.
            ui.onActiveTutorWindowOut.AddListener(delegate { finishAnim = true; });

            ui.ResumeTutorial();
            
            yield return new WaitUntil(() => finishAnim);


            ui.hud.PlayHUDAnim("in");

            ui.TutorialDialogActive(true);

            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);
            
            //-------------------------

            TimeScaleControl(1);

            // Star clicks come back only if the paused step had them open.
            EnableInput(InputGroupType.commonUI);
            if (stepNeedGameInput)
            {
                EnableInput(InputGroupType.game);
            }
            EnableInput(InputGroupType.hud);

            //-------------------------
        }

        /// <summary>
        /// Builds the progress window. finished true means a goal was just completed and may mark
        /// it done; finished false is the pause view with Leave and Resume. playHUDAnim is false
        /// when the HUD is already hidden.
        /// </summary>
        private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            //-------------------------

            if (playHUDAnim)
            {
                ui.hud.PlayHUDAnim("out");
            }
            DisableInput(InputGroupType.hud);

            //-------------------------

            TutorialWindowDataClass data = new TutorialWindowDataClass();

            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            // GoalStateSetup can increment tutorialProgress, so it must run before the
            // completed-goal count below.
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;

            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;

            //-------------------------

            int count = 0;
            // Counts completed goals over the available chapters. Only entries of 1 or more are
            // added, so -1 and 0 contribute nothing. Progress [1, 2] with goalsCount 3 shows 3 /
            // 3.
            for (var i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                {
                    count += tutDataModel.tutorialProgress[i];
                }
            }
            data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + count + " / " + goalsCount + "</color></size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            //-------------------------

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            // Goal buttons in the window start that goal through TutorialGoalStartFromWindow.
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            //-------------------------

            if (finished)
            {
                // If the last available chapter still has goals left, the window offers Exit and
                // Next, which starts currentPart + 1. Otherwise the only choice moves on to the
                // finish window.
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";

                    data.rightAction = delegate
                    {
                        ui.CloseActiveWindow();
                        TutorialGoalStartFromWindow(currentPart + 1);
                    };
                    data.rightString = "下一項教學";
                }
                else
                {
                    data.rightAction = ProgressWindowToFinishWindow;
                    data.rightString = "按此繼續";
                }
            }
            else
            {
                // Pause view: the left button goes to the leave-confirm window, and the right
                // button resumes the tutorial.
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";

                data.rightAction = delegate
                {
                    ResumeTutorial();
                };
                data.rightString = "繼續教學";
            }
            
            //-------------------------

            yield return StartCoroutine(ui.SetupProgressWindow(data));

            // Input opens only after the window setup coroutine ends, so clicks during its entry
            // animation are ignored.
            EnableInput(InputGroupType.commonUI);

            //-------------------------
        }

        /// <summary>
        /// Finish window. It lists the goal states, reports whether every available chapter is
        /// complete, and offers Exit or Start Game. It uses window index 1, while the progress
        /// window uses index 0.
        /// </summary>
        private IEnumerator SetupFinishWindow()
        {
            //-------------------------

            TutorialWindowDataClass data = new TutorialWindowDataClass();

            data.scrollStringArray = tutDataModel.tutorialTitles;
            // Called without a current part, so no goal is marked finished here and the progress
            // list is not changed.
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            data.place = ui.tutorWindowList[1].layoutGroupParent;


            //-------------------------

            data.bigChapterCount = availableTutBigChapter + 1;

            bool allFinish = false;
            // allFinish becomes true only when the loop reaches availableTutBigChapter without
            // finding an incomplete chapter. Progress [1, 2] with totals [1, 2] and
            // availableTutBigChapter 1 gives true; [1, 1] breaks at chapter 1 and gives false.
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i])
                {
                    break;
                }
                else
                {
                    if (i == availableTutBigChapter)
                    {
                        allFinish = true;
                    }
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

            //-------------------------

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            // Replay buttons on this window start a goal the same way the progress window does.
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);


            //-------------------------

            data.leftAction = ExitEngine;
            data.leftString = "離開";

            data.rightAction = LeaveTutToGameFromFinishWindow;
            data.rightString = "開始遊戲";

            //-------------------------

            yield return StartCoroutine(ui.FinishWindowSetup(data));

            EnableInput(InputGroupType.commonUI);

            //-------------------------
        }
        
        private IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();

            //-------------------------

            TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

            // Skip confirmation: confirming leaves for the game, and cancelling resumes the
            // tutorial.
            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);

            //-------------------------
        }

        private IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            //-------------------------

            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, delegate
            {
                // Cancelling the leave window returns to the pause-time progress window for the
                // current goal.
                SwitchWindowToProgressWindow(tutGoalNum, false);
            });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);

            //-------------------------
        }

        #endregion

        //--------------------------------------------------

        #region Window State Handling

        private TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            // Builds one state per goal across all available chapters, where goal i is a flat
            // index over the chapters in order. When _currentPart is given, that goal may be
            // marked waitForFinishAnim and its chapter progress incremented, which raises
            // onTutorialProgressUpdate.
            TutorialGoalStateType[] returnArray = new TutorialGoalStateType[goalsCount];

            int activeBigChapter = 0;
            bool set = false;

            for (int i = 0; i < goalsCount; i++)
            {
                int _i = i;
                // Converts the flat index into a chapter by subtracting chapter totals. With
                // totals [1, 2], i = 2 subtracts 1 and lands in chapter 1, which becomes
                // activeBigChapter.
                for (int p = 0; p < availableTutBigChapter + 1; p++)
                {
                    if (_i >= tutDataModel.totalList[p])
                    {
                        _i -= tutDataModel.totalList[p];
                    }
                    else
                    {
                        activeBigChapter = p;
                        break;
                    }
                }

                int countPart = 0;

                // countPart is the sum of totals of earlier chapters, so i - countPart is the
                // goal's position inside its chapter. For i = 2 with totals [1, 2], countPart is 1
                // and the local index is 1.
                if (_currentPart != null && i == _currentPart.Value)
                {
                    for (int p = 0; p < activeBigChapter; p++)
                    {
                        countPart += tutDataModel.totalList[p];
                    }
                }
                else
                {
                    for (int p = 0; p < activeBigChapter; p++)
                    {
                        countPart += tutDataModel.totalList[p];
                    }
                }
                
                if (setupForFinishedTutorial)
                {
                    // Finished mode. If the current goal's chapter progress is below its local
                    // index + 1, progress goes up by one and the goal is marked for the finish
                    // animation. Part 0 with progress[0] = 0 makes progress 1 and marks goal 0.
                    if (_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[activeBigChapter] < _currentPart.Value - countPart + 1)
                    {
                        tutDataModel.tutorialProgress[activeBigChapter]++;
                        returnArray[i] = TutorialGoalStateType.waitForFinishAnim;
                        set = true;
                    }
                    else if ((tutDataModel.tutorialProgress[activeBigChapter] > (i - countPart)))
                    {
                        returnArray[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[activeBigChapter] == (i - countPart) && !set)
                    {
                        // notFinished marks the next open goal, but not in a pass that has just
                        // marked a goal for the finish animation; goals after that one show
                        // notOpened.
                        returnArray[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        returnArray[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // Pause mode uses the local index without + 1, so a goal whose progress
                    // already equals its local index is not counted as done.
                    if (_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[activeBigChapter] < _currentPart.Value - countPart)
                    {
                        tutDataModel.tutorialProgress[activeBigChapter]++;
                        returnArray[i] = TutorialGoalStateType.waitForFinishAnim;
                        set = true;
                    }
                    else if ((tutDataModel.tutorialProgress[activeBigChapter] > (i - countPart)))
                    {
                        returnArray[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[activeBigChapter] == (i - countPart))
                    {
                        returnArray[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        returnArray[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }

            // Listeners hear about the change only when a goal was actually marked in this pass.
            if (set && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }

            return returnArray;
        }

        private void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }
        /// <summary>
        /// Closes commonUI, runs the UI transition, and waits 0.8 seconds of real time before
        /// building the finish window. Real time still passes while PauseTutorial holds scaled time
        /// at 0.
        /// </summary>
        private IEnumerator _ProgressWindowToFinishWindow()
        {
            DisableInput(InputGroupType.commonUI);

            ui.ProgressWindowToFinishWindow();

            yield return new WaitForSecondsRealtime(0.8f);

            StartCoroutine(SetupFinishWindow());
        }

        private void SwitchWindowToLeaveWindow()
        {
            StartCoroutine(_SwitchWindowToLeaveWindow());
        }
        /// <summary>
        /// Same transition pattern, leading to the leave-confirm window.
        /// </summary>
        private IEnumerator _SwitchWindowToLeaveWindow()
        {
            DisableInput(InputGroupType.commonUI);

            ui.SwitchWindowToLeaveWindow();

            yield return new WaitForSecondsRealtime(0.8f);

            StartCoroutine(SetupLeaveWindow());
        }

        private void SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
        }
        private IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            DisableInput(InputGroupType.commonUI);

            ui.SwitchWindowToProgressWindow();

            // The HUD animation is skipped because the HUD is already hidden from the pause.
            yield return new WaitForSecondsRealtime(0.8f);

            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        #endregion

        #region Leave Tutorial

        private void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        /// <summary>
        /// Plays the UI exit, waits 0.5 seconds of real time, then raises onEngineExit for the
        /// owner to handle.
        /// </summary>
        private IEnumerator _ExitEngine()
        {
            ui.TutorialExitEngine();

            yield return new WaitForSecondsRealtime(0.5f);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        private void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Leaves the tutorial for the game. It waits for the window to animate out, plays the
        /// background restart animation, shows the restart popup and waits for it to end, then
        /// clears the scene, restores the time scale and raises onEngineSwitch.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate { finishAnim = true; });

            // The out listener is registered before the UI call, so the flag is set even if the
            // event fires at once.
            ui.StartGameFromFinishWindow();

            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);
            //-------------------------

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();

            // onRestartPopupEnd is cleared first so earlier listeners do not fire with this one.
            yield return new WaitUntil(() => afterRestartPopupShown);

            //-------------------------

            GameReset();
            TimeScaleControl(1);

            // ------------------------

            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        private void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }
        /// <summary>
        /// Same sequence as the finish-window path, started from the skip popup instead.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate { finishAnim = true; });

            ui.StartGameFromSkipPopUp();

            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);
            //-------------------------

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            //-------------------------

            GameReset();

            // -------------------

            TimeScaleControl(1);

            // ------------------------

            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        #endregion

        #region RESTART

        /// <summary>
        /// Clears the stars and hints, then stops every coroutine on this component, including step
        /// and finish coroutines.
        /// </summary>
        private void GameReset()
        {
            Debug.Log("Reset Game");

            SceneClear();

            StopAllCoroutines();
        }
        
        /// <summary>
        /// Destroys the stars, presenter lists and hints, so a restarted goal or the game starts
        /// from an empty scene.
        /// </summary>
        private void SceneClear()
        {
            ClearAllTutorialObjects();

            ClearShownTutorialHints();
        }
        
        private IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(base.CheckAnswer());
        }

        #endregion

        #region Click Related Event

        /// <summary>
        /// Runs only while the game group is open. Each click step expects one star id: steps 2 to
        /// 4 expect 4, 5, 6 and steps 6 to 8 expect 6, 5, 4. A click on any other star is ignored,
        /// and steps with no case leave the expected id at -1.
        /// </summary>
        private void StarClicked(StarView sv, PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                switch (tutGoalNum)
                {
                    case 0:
                        int ansIndex = -1;
                        switch (tutStepNum)
                        {
                            case 2:
                                ansIndex = ansIndexList[0];
                                break;

                            case 3:
                                ansIndex = ansIndexList[1];
                                break;

                            case 4:
                                ansIndex = ansIndexList[2];
                                break;

                            case 6:
                                ansIndex = ansIndexList[2];
                                break;

                            case 7:
                                ansIndex = ansIndexList[1];
                                break;

                            case 8:
                                ansIndex = ansIndexList[0];
                                break;
                        }

                        if (sv.id == ansIndex)
                        {
                            // Input closes before the step advances, so a second quick click
                            // cannot skip a step; the next step reopens it.
                            AllowGameInput(false);

                            ui.PlaySFX(CommonGameSoundType.correct, 0);
                            sv.CorrectAnim();
                            // The star drops its own listeners after a correct click, so it cannot
                            // be clicked again.
                            sv.onStarClicked.RemoveAllListeners();

                            tutStepNum++;

                            TextSetup();

                            tutStepIEumerator = TutorialStepSetup();
                            StartCoroutine(tutStepIEumerator);
                        }
                        break;
                }
            }
        }

        #endregion

        #region Connect-The-Dot Game

        private int CountMatchedConnectPoints()
        {
            int count = 0;

            return count;
        }

        #endregion
        
        #region Gameplay

        /// <summary>
        /// Builds the first round. The presenter is re-initialised, then for each of the three
        /// stars a hint prefab is added to the tracked list (indices 0 to 2), the creation sound
        /// plays, and the star is created with its id from ansIndexList. Each creation is awaited
        /// before the next one starts.
        /// </summary>
        private IEnumerator TutorialGameObjectSetup1()
        {
            starPresenter.Init();
            
            //---

            RectTransform hintRect1 = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], ui.tutorHintsParent);
            AddTutorialHintsToList(hintRect1);

            ui.PlaySFX(starPresenter.starCreated);
            yield return StartCoroutine(starPresenter.CreateStarsInTheParent(false, 1, ansIndexList[0], 0));

            //---

            RectTransform hintRect2 = Instantiate(tutDataModel.tutorialHintsPrefabArray[1], ui.tutorHintsParent);
            AddTutorialHintsToList(hintRect2);

            ui.PlaySFX(starPresenter.starCreated);
            yield return StartCoroutine(starPresenter.CreateStarsInTheParent(false, 0, ansIndexList[1], 0));

            //---

            RectTransform hintRect3 = Instantiate(tutDataModel.tutorialHintsPrefabArray[2], ui.tutorHintsParent);
            AddTutorialHintsToList(hintRect3);

            ui.PlaySFX(starPresenter.starCreated);
            yield return StartCoroutine(starPresenter.CreateStarsInTheParent(false, 0, ansIndexList[2], 0));
        }
        
        /// <summary>
        /// Builds the second round the same way but passes true as the first creation argument, and
        /// does not re-initialise the presenter. The tracked list grows to [p0, p1, p2].
        /// </summary>
        private IEnumerator TutorialGameObjectSetup2()
        {
            RectTransform hintRect1 = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], ui.tutorHintsParent);
            AddTutorialHintsToList(hintRect1);

            ui.PlaySFX(starPresenter.starCreated);
            yield return StartCoroutine(starPresenter.CreateStarsInTheParent(true, 1, ansIndexList[0], 0));

            //---

            RectTransform hintRect2 = Instantiate(tutDataModel.tutorialHintsPrefabArray[1], ui.tutorHintsParent);
            AddTutorialHintsToList(hintRect2);

            ui.PlaySFX(starPresenter.starCreated);
            yield return StartCoroutine(starPresenter.CreateStarsInTheParent(true, 0, ansIndexList[1], 0));

            //---

            RectTransform hintRect3 = Instantiate(tutDataModel.tutorialHintsPrefabArray[2], ui.tutorHintsParent);
            AddTutorialHintsToList(hintRect3);

            ui.PlaySFX(starPresenter.starCreated);
            yield return StartCoroutine(starPresenter.CreateStarsInTheParent(true, 0, ansIndexList[2], 0));
        }

        #endregion
        #endregion
    }
}
