/*
 * Runs a scripted, step-by-step tutorial for an embroidery game on top of the shared tutorial
 * engine base. Init caches presenters from the GameGM singleton and wires the button, pause, skip
 * and continue events. TutorialStart then either starts a goal chosen by DetermineProgress or
 * shows the finish window. Steps advance through NextStep (continue button) or Clicked (a correct
 * left or right press). Each advance bumps tutStepNum, refreshes text with TextSetup and restarts
 * the TutorialStepSetup coroutine, which switches on the goal and step pair. Input gating lives in
 * inputEnableList, and per-chapter progress lives in tutorialDataModel.tutorialProgress, reported
 * through onTutorialProgressUpdate.
 */
using PelraVio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace m017_embroidery
{
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Shortcuts to objects owned by the GameGM singleton, filled by SetupShortCut during Init;
        /// they stay null until Init has run.
        /// </summary>
        TutorialDataModel tutDataModel;
        SharedGameViewPresenter sharedPresenter;
        EmbroideryViewPresenter embroPresenter;
        BackgroundViewPresenter backgroundPresenter;

        GameCommonUI.CommonUI ui;
        /// <summary>
        /// RectTransform at the root of the hierarchy that holds tutorial hints; it is assigned in
        /// SetupShortCut.
        /// </summary>
        RectTransform uiCanvasRect;

        /// <summary>
        /// Remembers whether the current step accepts game clicks. PauseTutorial removes game
        /// input, and _ResumeTutorial restores it only when this is true, which is the case for
        /// steps 5 and 7 of goal 0 and step 5 of goal 1.
        /// </summary>
        bool stepNeedGameInput;

        /// <summary>
        /// Set of currently enabled input groups, created in Init. Clicked and
        /// TutorialGoalStartFromWindow read it, so any call that touches it before Init throws
        /// NullReferenceException.
        /// </summary>
        List<InputGroupType> inputEnableList;

        /// <summary>
        /// The Contains guard keeps each group in the list at most once, so the single Remove in
        /// DisableInput fully clears it. The hud and commonUI groups also switch the HUD's
        /// interactable state or the UI blocker's raycast blocking. The game group is only recorded
        /// here and is consulted by Clicked.
        /// </summary>
        void EnableInput(InputGroupType theType)
        {
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }

            if (theType == InputGroupType.hud)
                HUDViewInputUpdate(true);

            if (theType == InputGroupType.commonUI)
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = true;
        }

        void DisableInput(InputGroupType theType)
        {
            // List.Remove does nothing when the group is absent, so disabling an already disabled
            // group is harmless.
            inputEnableList.Remove(theType);

            if (theType == InputGroupType.hud)
                HUDViewInputUpdate(false);

            if (theType == InputGroupType.commonUI)
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = false;
        }

        void HUDViewInputUpdate(bool canInput)
        {
            GameGMBase<GameGM>.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// Returns whether the group is currently in the enabled set.
        /// </summary>
        bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
            {
                return true;
            }

            return false;
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }

        void OnDestroy()
        {
            // Drops every subscriber of the engine events so none of them are called through this
            // component after it is destroyed.
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }

        /// <summary>
        /// Coroutine that must finish before TutorialStart, because it creates inputEnableList and
        /// the presenter shortcuts. The base initialisation is awaited first. The presenters are
        /// initialised only after SetupShortCut has filled their fields.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            sharedPresenter.Init();

            embroPresenter.Init();

            backgroundPresenter.Init();
            // A background is set up only when none is current, so an existing one is kept across
            // repeated Init calls.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);

            inputEnableList = new List<InputGroupType>();

            // Starting at -1 means no goal or step is selected until DetermineProgress or
            // TutorialGoalStart assigns one, and goalsCount stays 0 until DetermineProgress counts
            // the unlocked chapters.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            // Event wiring comes after the input list is created, because the handlers it
            // registers read that list.
            AssignViewEvents();
            SetupCommonUI();

            /// Take final action
            ///
            if (onEngineReady != null)
                onEngineReady.Invoke();

        }

        /// <summary>
        /// Copies references from the GameGM singleton into fields so the rest of the class can use
        /// short names.
        /// </summary>
        void SetupShortCut()
        {
            tutDataModel = GameGMBase<GameGM>.instance.tutorialDataModel;
            sharedPresenter = GameGMBase<GameGM>.instance.sharedViewPresenter;
            embroPresenter = GameGMBase<GameGM>.instance.embroideryViewPresenter;
            backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;
            ui = GameGMBase<GameGM>.instance.commonUI;

            // Takes the root of the hint parent's transform hierarchy and reads its RectTransform.
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        void AssignViewEvents()
        {
            // Clearing first keeps Clicked registered only once even if Init runs again. A second
            // registration would make one press advance two steps.
            GameGMBase<GameGM>.instance.embroideryViewPresenter.onButtonClicked.RemoveAllListeners();
            GameGMBase<GameGM>.instance.embroideryViewPresenter.onButtonClicked.AddListener(Clicked);
        }

        /// <summary>
        /// Configures the HUD type and maps the pause and skip buttons to PauseTutorial with the
        /// matching window type. It also gives SetupTutorialCommonUI a continue callback that
        /// routes to NextStep. Each event is cleared before its listener is added, so repeated
        /// calls do not stack handlers.
        /// </summary>
        void SetupCommonUI()
        {
            /// Setup hud used
            ///
            HUDDataClass dataValues = new HUDDataClass();
            dataValues.hudType = HUDTypeName.TutType0;

            /// Setup pause action
            ///
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.AddListener
            (
                () =>
                {
                    PauseTutorial(GameCommonUI.TutorialWindowType.progressWindow);
                }
            );

            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.AddListener
            (
                () =>
                {
                    PauseTutorial(GameCommonUI.TutorialWindowType.skipWindow);
                }
            );

            GameGMBase<GameGM>.instance.commonUI.SetupTutorialCommonUI
            (
                dataValues,
                () =>
                {
                    NextStep();
                }
            );
        }

        /// <summary>
        /// Makes tutorialProgress match totalList in length, with one entry per chapter and new
        /// chapters appended as -1. With serverLevel below 0, the list is only padded; a longer
        /// stored list is left as is because the pad count is then negative. Otherwise: a longer
        /// list is replaced by a fresh all -1 list; an equal-length list has entries above their
        /// chapter total reset to 0; a shorter list gets the same check on its entries and is then
        /// padded. Example: totalList {9,7} and stored {12} give {0,-1}.
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            if (GameGMBase<GameGM>.instance.serverLevel < 0)
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();

                int progressDiffInLeng = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;

                for (int i = 0; i < progressDiffInLeng; i++)
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
            }

            else
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();

                int progressDiffInLeng = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;

                if (progressDiffInLeng < 0)
                {
                    /// If not need to modify the progress list value, clear it manually.
                    ///
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    // Recomputed against the new empty list, so the padding loop below fills every
                    // chapter with -1. Example: totalList {9,7} and stored {1,2,3} give {-1,-1}.
                    progressDiffInLeng = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                }

                else if (progressDiffInLeng == 0)
                {
                    /// In case that prevent the data get wrong assigned.
                    ///
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        // An entry larger than its chapter total is reset to 0. Example: totalList
                        // {9,7} and stored {12,2} give {0,2}.
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                else
                {
                    // Iterates over the stored count, which is smaller than totalList.Length in
                    // this branch, so index i is valid in both lists.
                    for (int i = 0; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                    }
                }

                // Appends -1 for each chapter the stored list lacks; it does nothing when the
                // lengths already match.
                for (int i = 0; i < progressDiffInLeng; i++)
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
            }
        }

        /// <summary>
        /// Returns true when chapter 0 has not been opened (-1). It also returns true when
        /// serverLevel is positive and some later chapter whose unlock level (tutLevelList[i]) has
        /// been reached is still -1. A null or empty progress list gives false. Example:
        /// tutLevelList {0,3} and progress {5,-1} give true at serverLevel 4 and false at
        /// serverLevel 2.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            if
            (
                GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress != null &&
                GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count > 0
            )
            {
                if
                (
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[0] == -1
                )
                {
                    return true;
                }

                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 1; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if
                        (
                            GameGMBase<GameGM>.instance.serverLevel >= GameGMBase<GameGM>.instance.tutorialDataModel.tutLevelList[i] &&
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] == -1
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
        /// Picks the goal to run when the tutorial is forced, then opens and counts every unlocked
        /// chapter. The chapter choice happens first, while unopened chapters still read -1; the
        /// second block overwrites those -1 values with 0. When the tutorial is not forced,
        /// tutGoalNum keeps its previous value (-1 after Init).
        /// </summary>
        void DetermineProgress(bool wasForcedToTutorial)
        {
            bool modifiedFlag = false;

            /// This tutorial is related with levels, which uses <tutLevelList> to mark the [level <-> part of tutorial].
            ///
            /// Find out the maximum part of tutorial that has to be finished.
            ///
            /// ex1.  tutLevelList = 2, 1
            ///        ==> anyway to run part 0
            ///
            /// ex2.  tutLevelList = 2, 1, 1
            ///        ==> need to pass the part 0
            ///
            /// ex3.  tutLevelList = 2, 1, 1, 2
            ///        ==> need to pass the part 0 and 1
            ///
            if (wasForcedToTutorial && tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                /// The Beginning of tutroail is the must, so that the "tutorialProgress[0] == -1" must be true.
                ///
                if (tutDataModel.tutorialProgress[0] == -1)
                    tutGoalNum = 0;

                // The later index wins, so tutGoalNum ends on the last unlocked chapter still at
                // -1. Example: levels {1,2,3}, progress {-1,-1,4} and serverLevel 3 give
                // tutGoalNum 1.
                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if
                        (
                            GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i] &&
                            tutDataModel.tutorialProgress[i] == -1
                        )
                        {
                            tutGoalNum = i;
                        }
                    }
                }
            }

            /// Setup all the variables that should have initial value.
            ///
            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                // Setup the count of all the goal in this tutorial part.
                goalsCount = 0;

                /// Set yes progress.
                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    // Indexes tutLevelList and totalList with the same i, so both must be at least
                    // as long as tutorialProgress. goalsCount sums the goal totals of every
                    // unlocked chapter. availableTutBigChapter ends as the highest unlocked
                    // chapter index. Example: totals {9,7}, levels {0,3} and serverLevel 5 give
                    // goalsCount 16 and availableTutBigChapter 1.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;

                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                // Opening a chapter turns -1 into 0 finished goals. modifiedFlag
                                // makes the update event fire once after the loop, not once per
                                // chapter.
                                tutDataModel.tutorialProgress[i] = 0;
                                modifiedFlag = true;
                            }
                        }
                    }

                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize<List<int>>(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                /// Test use only
                ///
                else
                {
                    // With serverLevel 0 or below, only chapter 0 can be counted and opened, and
                    // still only when serverLevel reaches tutLevelList[0].
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        /// Test mode, only check the first part.
                        ///
                        if (i == 0)
                        {
                            if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                            {
                                goalsCount += tutDataModel.totalList[i];
                                availableTutBigChapter = i;

                                if (tutDataModel.tutorialProgress[i] == -1)
                                {
                                    tutDataModel.tutorialProgress[i] = 0;
                                    modifiedFlag = true;
                                }
                            }
                        }
                    }
                }
            }

            // Listeners receive the shared list itself, so they see every change made above.
            if (modifiedFlag && onTutorialProgressUpdate != null)
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
        }

        /// <summary>
        /// Coroutine that awaits the base game start, starts the music and the background opening
        /// animation, then branches. DetermineProgress must run before ForcedTutorial because it
        /// sets tutGoalNum and goalsCount. Without forcing, the finish window lists the goals to
        /// choose from.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            yield return StartCoroutine(base.GameStart());

            /// Due to every time the game is lauch, the BGM should be replay.
            ///
            ui.PlayBGM(backgroundPresenter.bgm);

            backgroundPresenter.PlayStartAnim();

            DetermineProgress(isForcedToTutorial);

            if (isForcedToTutorial)
                ForcedTutorial();
            else
                StartCoroutine(SetupFinishWindow());
        }

        /// <summary>
        /// Passes no goal, so the tutGoalNum chosen by DetermineProgress is kept and
        /// TutorialGoalStart enables common UI input at its end.
        /// </summary>
        void ForcedTutorial()
        {
            TutorialGoalStart();
        }

        /// <summary>
        /// Handler for goal buttons in the tutorial windows. It acts only while common UI input is
        /// enabled. Disabling that input first means a second press during the transition is
        /// ignored.
        /// </summary>
        void TutorialGoalStartFromWindow(int goalNum)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);

                ui.TutorialGoalStartFromWindow();
                // Clears hints and moves the embroidery away before the chosen goal rebuilds its
                // own scene.
                SceneClear();
                TutorialGoalStart(goalNum);
            }
        }

        /// <summary>
        /// Starts a goal from step 0. A non-null goal replaces tutGoalNum; null keeps the current
        /// one. Any running step coroutine and finish-tick animation are stopped so an old goal
        /// cannot keep driving the dialog. Time scale goes back to 1 because a pause may have set
        /// it to 0.
        /// </summary>
        void TutorialGoalStart(int? goal = null)
        {
            ui.hud.PlayHUDAnim("in");

            if (tutStepIEumerator != null)
                StopCoroutine(tutStepIEumerator);

            if (tutFinishTickIEnumerator != null)
                StopCoroutine(tutFinishTickIEnumerator);

            if (goal != null)
                tutGoalNum = (int)goal;

            /// Prepare the content for each goal tutorial step.
            ///
            tutStepNum = 0;

            // The title's newline characters are removed before it goes to the HUD. An
            // out-of-range goal only logs an error here.
            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
            else
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");

            TextSetup();

            tutStepIEumerator = TutorialStepSetup();

            StartCoroutine(tutStepIEumerator);

            TimeScaleControl(1.0f);

            // Game clicks stay off until a step that needs them turns them on. AllowGameInput also
            // resets stepNeedGameInput.
            AllowGameInput(false);

            EnableInput(InputGroupType.hud);

            // When started from a window, common UI input is not enabled here; step 0 of both
            // goals enables it after its end-of-frame wait.
            if (goal == null)
                EnableInput(InputGroupType.commonUI);
        }

        /// For tutorial UI
        ///
        /// When activate a step of tutorial, use prepared setting to let user know what the step shoud actually do.
        /// Provide effect to highlight some object outside the game area to make tutorial more easily and directly.
        ///
        public IEnumerator TutorialStepSetup()
        {
            // The step's setup runs only after the frame in which it was started has finished.
            yield return new WaitForEndOfFrame();

            // Goal 0 has steps 0 to 8 and goal 1 has steps 0 to 6; any other goal or step does
            // nothing after the wait. Most steps hide the continue button for one second before
            // showing it, so a step cannot be skipped at once. WaitForSeconds uses scaled time, so
            // these waits stall while a pause holds the time scale at 0.
            switch (tutGoalNum)
            {
                case 0:
                    {
                        switch (tutStepNum)
                        {
                            /// Step 0:
                            ///   Explain the game area.
                            ///
                            case 0:
                                {
                                    // Step 0 opens the common UI and makes sure game clicks are
                                    // ignored while the dialog explains.
                                    EnableInput(InputGroupType.commonUI);
                                    DisableInput(InputGroupType.game);

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            /// Step 1:
                            ///   Explain the hud buttons.
                            ///
                            case 1:
                                {
                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            /// Step 2:
                            ///   Explain the game area.
                            ///
                            case 2:
                                {
                                    // Builds the embroidery for this step; step 4 rebuilds it with
                                    // the same arguments through the same setup method.
                                    TutorialGameObjecSetup1Part1();

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            /// Step 3:
                            ///   Explain the answer range.
                            ///
                            case 3:
                                {
                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            /// Step 4:
                            ///   Explain the answer range.
                            ///
                            case 4:
                                {
                                    TutorialGameObjecSetup1Part1();

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            /// Step 5:
                            ///   Explain the how to move embroidery.
                            ///
                            case 5:
                                {
                                    /// Using world coordination to set up hint seems more directly.
                                    ///
                                    Vector2 targetPos = embroPresenter.leftButton.transform.position;
                                    // The click hand is placed from the left button's world
                                    // position using the main camera. Registering it in the
                                    // shown-hint list lets PauseTutorial hide it and
                                    // ClearShownTutorialHints destroy it.
                                    RectTransform hintRect = ui.CreateClickHand(Camera.main, targetPos, null, ui.tutorHintsParent);

                                    AddTutorialHintsToList(hintRect);

                                    // This step enables game input and keeps the continue button
                                    // hidden, so it advances only when Clicked sees a left press
                                    // at goal 0, step 5.
                                    AllowGameInput(true);

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    break;
                                }

                            case 6:
                                {
                                    // Removes the hand left by step 5 and waits one second after
                                    // the click-triggered move before building the next
                                    // embroidery.
                                    ClearShownTutorialHints();

                                    yield return new WaitForSeconds(1f);

                                    TutorialGameObjecSetup1Part2();

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            case 7:
                                {
                                    /// Using world coordination to set up hint seems more directly.
                                    ///
                                    Vector2 targetPos = embroPresenter.rightButton.transform.position;
                                    // Same as step 5 but on the right button; Clicked advances
                                    // only on a right press at goal 0, step 7.
                                    RectTransform hintRect = ui.CreateClickHand(Camera.main, targetPos, null, ui.tutorHintsParent);

                                    AddTutorialHintsToList(hintRect);

                                    AllowGameInput(true);

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    break;
                                }

                            case 8:
                                {
                                    // Removes the hand left by step 7 before the closing dialog.
                                    ClearShownTutorialHints();

                                    yield return new WaitForSeconds(1f);

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);


                                    yield return new WaitForSeconds(0.5f);

                                    /// Play tick-tik anim.
                                    ///
                                    tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                                    yield return StartCoroutine(tutFinishTickIEnumerator);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }
                        }

                        break;
                    }
                case 1:
                    {
                        switch (tutStepNum)
                        {
                            /// Step 0:
                            ///   Explain the answer range.
                            ///
                            case 0:
                                {
                                    // Game input was already turned off by TutorialGoalStart, so
                                    // only the common UI is enabled here.
                                    EnableInput(InputGroupType.commonUI);

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            /// Step 1:
                            ///   Explain embroidery.
                            ///
                            case 1:
                                {
                                    // Builds goal 1's first embroidery before the dialog and the
                                    // highlight mask.
                                    TutorialGameObjecSetup2Part1();

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    RectTransform hintRect = null;

                                    Vector2 targetPos = embroPresenter.embroItem.transform.position;

                                    // A Vector2 assigned to a Vector3 gets z = 0. The mask hole is
                                    // 250 by 250 and centred on the embroidery item's world
                                    // position.
                                    Vector3 targetSize = new Vector2(250f, 250f);

                                    // Positions and sizes are passed as parallel arrays, so
                                    // several holes are possible; this step uses one.
                                    hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos }, new Vector2[] { targetSize }, ui.tutorHintsParent);

                                    AddTutorialHintsToList(hintRect);

                                    yield return new WaitForSeconds(1f);


                                    ui.TutorialContinueBtnActive(true);


                                    break;
                                }

                            /// Step 2:
                            ///   Explain the answer range.
                            ///
                            case 2:
                                {
                                    // Removes the mask from step 1 so this step's dialog shows
                                    // without a highlight.
                                    ClearShownTutorialHints();

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            /// Step 3:
                            ///   Explain the matched and not.
                            ///
                            case 3:
                                {
                                    // Rebuilds the embroidery with the last argument set before
                                    // explaining matches.
                                    TutorialGameObjecSetup2Part2();

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(1f);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            /// Step 4:
                            ///   Explain the answer range.
                            ///
                            case 4:
                                {
                                    RectTransform hintRect = null;

                                    Vector2 targetPos = embroPresenter.embroItem.transform.position;

                                    Vector3 targetSize = new Vector2(250f, 250f);

                                    // Same single 250 by 250 mask as step 1, shown again over the
                                    // rebuilt embroidery.
                                    hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos }, new Vector2[] { targetSize }, ui.tutorHintsParent);

                                    AddTutorialHintsToList(hintRect);

                                    yield return new WaitForSeconds(1f);


                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }

                            case 5:
                                {
                                    // Removes step 4's mask before placing the hand on the right
                                    // button. Clicked advances this step only on a right press at
                                    // goal 1, step 5.
                                    ClearShownTutorialHints();

                                    Vector2 targetPos = embroPresenter.rightButton.transform.position;
                                    RectTransform hintRect = ui.CreateClickHand(Camera.main, targetPos, null, ui.tutorHintsParent);

                                    AddTutorialHintsToList(hintRect);

                                    AllowGameInput(true);

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    break;
                                }

                            case 6:
                                {
                                    // Removes the hand, waits one second, then plays the tick
                                    // animation as goal 0, step 8 does. Pressing continue
                                    // afterwards makes NextStep finish goal 1.
                                    ClearShownTutorialHints();

                                    yield return new WaitForSeconds(1f);

                                    /// Show dialog
                                    ///
                                    ui.TutorialDialogActive(true);

                                    ui.TutorialContinueBtnActive(false);

                                    yield return new WaitForSeconds(0.5f);

                                    /// Play tick-tik anim.
                                    ///
                                    tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                                    yield return StartCoroutine(tutFinishTickIEnumerator);

                                    ui.TutorialContinueBtnActive(true);

                                    break;
                                }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Continue-button handler. For any step but the last it advances one step. The last step
        /// (8 for goal 0, 6 for goal 1) hides the dialog and finishes the part. A goal other than 0
        /// or 1 does nothing.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    {
                        switch (tutStepNum)
                        {
                            default:
                                {
                                    ui.TutorialNextStep();

                                    tutStepNum++;

                                    // Must follow the increment so the text and counter match the
                                    // new step.
                                    TextSetup();

                                    // The field is replaced with the newest step coroutine, which
                                    // is the one TutorialGoalStart will stop.
                                    tutStepIEumerator = TutorialStepSetup();

                                    StartCoroutine(tutStepIEumerator);

                                    break;
                                }
                            case 8:
                                {
                                    ui.TutorialDialogActive(false);

                                    FinishTutPart(tutGoalNum);

                                    break;
                                }
                        }

                        break;
                    }

                case 1:
                    {
                        switch (tutStepNum)
                        {
                            default:
                                {
                                    ui.TutorialNextStep();

                                    tutStepNum++;

                                    TextSetup();

                                    tutStepIEumerator = TutorialStepSetup();

                                    StartCoroutine(tutStepIEumerator);

                                    break;
                                }
                            case 6:
                                {
                                    ui.TutorialDialogActive(false);

                                    FinishTutPart(tutGoalNum);

                                    break;
                                }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Shows the hint text for the current goal and step next to a counter that uses the fixed
        /// prefix with a 1-based step over the hint count. Example: step 2 of a 9-entry hint array
        /// shows 3 / 9. Any goal or step outside the hint arrays throws IndexOutOfRangeException.
        /// </summary>
        void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        void AllowGameInput(bool allow)
        {
            if (allow)
                EnableInput(InputGroupType.game);
            else
                DisableInput(InputGroupType.game);

            // Recorded so _ResumeTutorial knows whether to restore game input after a pause.
            stepNeedGameInput = allow;
        }

        void AddTutorialHintsToList(RectTransform theObject)
        {
            // Hints go into the common UI's list so pausing can hide them and clearing can destroy
            // them.
            ui.shownTutorHintList.Add(theObject);
        }

        void ClearShownTutorialHints()
        {
            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject obj = ui.shownTutorHintList[i].gameObject;

                ui.shownTutorHintList.RemoveAt(i);
                Destroy(obj);
            }

            // Also destroys any remaining children of the hint parent, including objects never
            // added to the list. Destroy takes effect at the end of the frame, so childCount still
            // counts objects already destroyed above.
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// Let the object do move up/down or fade in out action
        ///
        void ClearAllTutorialObjects()
        {
            if (embroPresenter.embroInTheScreen)
            {
                embroPresenter.MoveDown();
            }
        }

        /// <summary>
        /// Toggles active state only, so the hints stay in the list and can be shown again on
        /// resume.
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

        /// <summary>
        /// Opens every chapter before tutGoalNum that is still -1. Example: tutGoalNum 1 and
        /// progress {-1,0} give {0,0}. The progress window then opens in finished mode for the
        /// given part, and GoalStateSetup counts the finished goal there.
        /// </summary>
        void FinishTutPart(int part)
        {
            for (int i = 0; i < tutGoalNum; i++)
            {
                if (tutDataModel.tutorialProgress[i] < 0)
                    tutDataModel.tutorialProgress[i] = 0;
            }

            StartCoroutine(SetupProgressWindow(part, true, true));
        }

        /// <summary>
        /// Freezes the tutorial. All three input groups go off and the time scale drops to 0, which
        /// stalls the WaitForSeconds calls in step coroutines. The HUD, dialog and hints are hidden
        /// before the chosen window opens. stepNeedGameInput is left untouched so resuming can
        /// restore game clicks.
        /// </summary>
        void PauseTutorial(GameCommonUI.TutorialWindowType _type)
        {
            Debug.Log("PauseTutorial: " + _type.ToString());

            // Disable input
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.commonUI);
            DisableInput(InputGroupType.hud);

            TimeScaleControl(0.0f);

            ui.hud.PlayHUDAnim("out");
            ui.TutorialDialogActive(false);
            ShowShownTutorialHints(false);
            ShowAllTutorialObjects(false);

            switch (_type)
            {
                case GameCommonUI.TutorialWindowType.progressWindow:
                    {
                        StartCoroutine(SetupProgressWindow(tutGoalNum, false, true));
                        break;
                    }

                case GameCommonUI.TutorialWindowType.skipWindow:
                    {
                        StartCoroutine(SetupSkipWindow());
                        break;
                    }
            }
        }

        /// <summary>
        /// Button actions cannot yield, so the resume sequence runs as a coroutine.
        /// </summary>
        void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// Common UI input stays off while the window animates out. Replacing the listener means
        /// only this wait reacts to onActiveTutorWindowOut, through the captured local flag.
        /// Visuals, time scale and input come back only after that event, and game input returns
        /// only when the current step needs it.
        /// </summary>
        IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener
            (
                () =>
                {
                    finishAnim = true;
                }
            );

            ui.ResumeTutorial();

            yield return new WaitUntil(() => finishAnim);

            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);

            TimeScaleControl(1.0f);

            EnableInput(InputGroupType.commonUI);
            if (stepNeedGameInput)
                EnableInput(InputGroupType.game);

            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Builds the progress window data and shows it, and is used both after a goal finishes and
        /// when paused. GoalStateSetup runs before the count below and may increment progress, so a
        /// just-finished goal is included in the total shown. progressList holds the same List
        /// instance as the data model, not a copy. Common UI input is enabled only after the UI
        /// coroutine has finished.
        /// </summary>
        IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            if (playHUDAnim)
                ui.hud.PlayHUDAnim("out");
            DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = GameGMBase<GameGM>.instance.tutorialDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGMBase<GameGM>.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGMBase<GameGM>.instance.tutorialDataModel.gameChineseName;

            int count = 0;

            // Sums finished goals over the unlocked chapters and compares them with goalsCount.
            // Example: progress {3,2} with availableTutBigChapter 1 and goalsCount 16 shows 5 /
            // 16.
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                    count += tutDataModel.tutorialProgress[i];
            }

            data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + count.ToString() + " / " + goalsCount.ToString() + "</color></size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            // Replaces any earlier handler so each goal button starts that goal from the window.
            ui.onPlayTutorGoalBtnClick.AddListener
            (
                (_tutorialPart) =>
                {
                    TutorialGoalStartFromWindow(_tutorialPart);
                }
            );

            /// For the window shown after a part of tutorial is finished
            ///
            if (finished)
            {
                // Only the highest unlocked chapter is checked. Example: totals {9,7} and progress
                // {9,3} leave goals to play, so exit and next-goal actions are offered; progress
                // {9,7} leads to the finish window instead.
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = () => ExitEngine();
                    data.leftString = "離開";
                    data.rightAction =
                        () =>
                        {
                            ui.CloseActiveWindow();

                            // The window is closed first, then the goal after the current one
                            // starts.
                            TutorialGoalStartFromWindow(currentPart + 1);
                        };

                    data.rightString = "下一項教學";
                }
                else
                {
                    data.rightAction = () => ProgressWindowToFinishWindow();
                    data.rightString = "按此繼續";
                }
            }

            /// For the window shown when the tutorial is paused
            ///
            else
            {
                // Paused mode offers leaving, through the leave window, or resuming the current
                // step.
                data.leftAction = () => SwitchWindowToLeaveWindow();
                data.leftString = "離開";

                data.rightAction = () => ResumeTutorial();
                data.rightString = "繼續教學";
            }

            yield return StartCoroutine(ui.SetupProgressWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Builds the window shown when the tutorial is not forced or after every unlocked goal is
        /// done, using the second window slot. GoalStateSetup is called without a current part, so
        /// no progress changes here. Its buttons exit the engine or leave the tutorial for the
        /// game.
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

            // allFinish becomes true only when the loop reaches the highest unlocked chapter
            // without meeting an incomplete one. Example: totals {9,7} and progress {9,7} give
            // true, while progress {9,6} breaks at chapter 1 and gives false. The result picks one
            // of the two fixed messages.
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i])
                    break;

                if (i == availableTutBigChapter)
                    allFinish = true;
            }

            if (allFinish)
                data.progressTxt = "此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
            else
                data.progressTxt = "此遊戲的互動教學尚未完成。\n你可點選「教學」或「重溫」以進行該教學部份";


            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener
            (
                (_tutorialPart) =>
                {
                    TutorialGoalStartFromWindow(_tutorialPart);
                }
            );

            data.leftAction = () => ExitEngine();
            data.leftString = "離開";

            data.rightAction = () => LeaveTutToGameFromFinishWindow();
            data.rightString = "開始遊戲";

            yield return StartCoroutine(ui.FinishWindowSetup(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Waits for the end of the frame, then shows the skip popup. Confirming leaves the
        /// tutorial for the game and cancelling resumes the tutorial; common UI input returns once
        /// the popup is set up.
        /// </summary>
        IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();

            var data = SkipWindowSetting(
                () => LeaveTutToGameFromSkipPopUp(),
                () => ResumeTutorial());

            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Confirming the leave window exits the engine. Cancelling returns to the paused progress
        /// window for the current goal, without the HUD animation.
        /// </summary>
        IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            var data = LeaveWindowSetting(
                () => ExitEngine(),
                () => SwitchWindowToProgressWindow(tutGoalNum, false));

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Returns one state per goal across all unlocked chapters, indexed by a flat goal number
        /// i. It may also advance the stored progress of the current goal's chapter. A goal counts
        /// as finished when its chapter's progress is above its local index, notFinished when
        /// equal, and notOpened when below. The update event fires once if any entry was
        /// incremented.
        /// </summary>
        GameCommonUI.TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            GameCommonUI.TutorialGoalStateType[] tempArray = new GameCommonUI.TutorialGoalStateType[goalsCount];

            int bigChapterIndex = 0;

            bool modifiedFlag = false;

            for (int i = 0; i < goalsCount; i++)
            {
                int remainder = i;

                /// Determine which big chapter the small goal i is belongs to.
                ///
                for (int j = 0; j < availableTutBigChapter + 1; j++)
                {
                    if (remainder >= tutDataModel.totalList[j])
                    {
                        remainder -= tutDataModel.totalList[j];
                        continue;
                    }
                    else
                    {
                        bigChapterIndex = j;
                        break;
                    }
                }

                /// Determine the the first index of given small goal in specified big chapter.
                ///
                int baseCount = 0;

                // baseCount is the number of goals in the chapters before this one, so i -
                // baseCount is the goal's index inside its chapter. Example: i = 11 in chapter 1
                // with totals {9,7} gives baseCount 9 and local index 2.
                if (_currentPart != null && i == (int)_currentPart)
                {
                    for (int k = 0; k < bigChapterIndex; k++)
                    {
                        baseCount += tutDataModel.totalList[k];
                    }
                }
                else
                {
                    for (int k = 0; k < bigChapterIndex; k++)
                    {
                        baseCount += tutDataModel.totalList[k];
                    }
                }

                /// Help preventing finishing anim can't be ended successfully.
                ///
                if (setupForFinishedTutorial)
                {
                    // In finished mode the current goal counts as newly done only when the
                    // chapter's progress has not already passed it. Example: current part 11 and
                    // progress[1] = 2 give 2 < 3, so progress becomes 3 and the goal waits for its
                    // finish animation; a replayed goal with progress 5 is only marked finished.
                    if (_currentPart != null && i == (int)_currentPart
                        && tutDataModel.tutorialProgress[bigChapterIndex] < _currentPart - baseCount + 1)
                    {
                        tutDataModel.tutorialProgress[bigChapterIndex]++;

                        tempArray[i] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;

                        modifiedFlag = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterIndex] > i - baseCount)
                    {
                        tempArray[i] = GameCommonUI.TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterIndex] == i - baseCount && !modifiedFlag)
                    {
                        tempArray[i] = GameCommonUI.TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        tempArray[i] = GameCommonUI.TutorialGoalStateType.notOpened;
                    }
                }

                else
                {
                    // In paused mode the test is strict, so progress is raised only when it lags
                    // behind the current goal's own index. Example: current part 11 and
                    // progress[1] = 1 give 1 < 2, so progress becomes 2.
                    if (_currentPart != null && i == (int)_currentPart
                        && tutDataModel.tutorialProgress[bigChapterIndex] < _currentPart - baseCount)
                    {
                        tutDataModel.tutorialProgress[bigChapterIndex]++;

                        tempArray[i] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;

                        modifiedFlag = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterIndex] > i - baseCount)
                    {
                        tempArray[i] = GameCommonUI.TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterIndex] == i - baseCount)
                    {
                        tempArray[i] = GameCommonUI.TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        tempArray[i] = GameCommonUI.TutorialGoalStateType.notOpened;
                    }
                }
            }

            if (modifiedFlag && onTutorialProgressUpdate != null)
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);

            return tempArray;
        }

        void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// Disables common UI input, starts the UI transition and waits 0.8 s in real time, since
        /// the time scale may be 0. The finish window it then builds re-enables common UI input.
        /// </summary>
        IEnumerator _ProgressWindowToFinishWindow()
        {
            DisableInput(InputGroupType.commonUI);

            ui.ProgressWindowToFinishWindow();

            yield return new WaitForSecondsRealtime(0.8f);

            StartCoroutine(SetupFinishWindow());
        }

        void SwitchWindowToLeaveWindow()
        {
            StartCoroutine(_SwitchWindowToLeaveWindow());
        }

        /// <summary>
        /// Same transition pattern, leading from the progress window to the leave window.
        /// </summary>
        IEnumerator _SwitchWindowToLeaveWindow()
        {
            DisableInput(InputGroupType.commonUI);

            ui.SwitchWindowToLeaveWindow();

            yield return new WaitForSecondsRealtime(0.8f);

            StartCoroutine(SetupLeaveWindow());
        }

        void SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
        }

        /// <summary>
        /// Same transition pattern back to the progress window, built without replaying the HUD out
        /// animation.
        /// </summary>
        IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            DisableInput(InputGroupType.commonUI);

            ui.SwitchWindowToProgressWindow();

            yield return new WaitForSecondsRealtime(0.8f);

            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        /// <summary>
        /// Plays the UI exit and waits 0.5 s in real time before notifying onEngineExit listeners.
        /// </summary>
        IEnumerator _ExitEngine()
        {
            ui.TutorialExitEngine();

            yield return new WaitForSecondsRealtime(0.5f);

            if (onEngineExit != null)
                onEngineExit.Invoke();
        }

        void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Waits for the finish window to animate out, plays the background restart animation and
        /// shows the restart popup, waiting on each in turn. The flags are captured locals set by
        /// replaced listeners, so only this run reacts to those events. Only after the popup ends
        /// does it reset the scene, restore the time scale and raise onEngineSwitch.
        /// </summary>
        IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener
            (
                () =>
                {
                    finishAnim = true;
                }
            );

            ui.StartGameFromFinishWindow();

            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);

            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener
            (
                () =>
                {
                    afterRestartPopupShown = true;
                }
            );

            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();

            TimeScaleControl(1.0f);

            if (onEngineSwitch != null)
                onEngineSwitch.Invoke();
        }

        void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }

        /// <summary>
        /// Same sequence as leaving from the finish window, except the skip popup starts the UI
        /// exit.
        /// </summary>
        IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener
            (
                () =>
                {
                    finishAnim = true;
                }
            );

            ui.StartGameFromSkipPopUp();

            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);

            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener
            (
                () =>
                {
                    afterRestartPopupShown = true;
                }
            );

            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();

            TimeScaleControl(1.0f);

            if (onEngineSwitch != null)
                onEngineSwitch.Invoke();
        }

        /// <summary>
        /// Clears the embroidery and hints, then stops coroutines started by this component, such
        /// as a pending step setup.
        /// </summary>
        void GameReset()
        {
            Debug.Log("Reset Game");

            SceneClear();
            StopAllCoroutines();
        }

        void SceneClear()
        {
            // Moves the embroidery away before the hints are destroyed.
            ClearAllTutorialObjects();

            ClearShownTutorialHints();
        }

        /// For game actural function
        ///
        void Clicked(bool isLeft, PointerEventData data)
        {
            if (inputEnableList.Contains(InputGroupType.game))
            {
                switch (tutGoalNum)
                {
                    case 0:
                        {
                            switch (tutStepNum)
                            {
                                case 5:
                                    {
                                        if (isLeft)
                                        {
                                            AllowGameInput(false);

                                            embroPresenter.PlayCorrect(isLeft);
                                            embroPresenter.MoveLeft();

                                            tutStepNum++;

                                            // Text is refreshed after the increment so it shows
                                            // the next step's hint and counter.
                                            TextSetup();

                                            tutStepIEumerator = TutorialStepSetup();

                                            ui.AnswerCorrect(0, true);

                                            StartCoroutine(tutStepIEumerator);
                                        }

                                        break;
                                    }
                                case 7:
                                    {
                                        if (!isLeft)
                                        {
                                            AllowGameInput(false);

                                            embroPresenter.PlayCorrect(isLeft);
                                            embroPresenter.MoveRight();

                                            tutStepNum++;

                                            TextSetup();

                                            tutStepIEumerator = TutorialStepSetup();

                                            ui.AnswerCorrect(0, true);

                                            StartCoroutine(tutStepIEumerator);
                                        }

                                        break;
                                    }
                            }

                            break;
                        }


                    case 1:
                        {
                            switch (tutStepNum)
                            {
                                case 5:
                                    {
                                        if (!isLeft)
                                        {
                                            AllowGameInput(false);

                                            embroPresenter.PlayCorrect(isLeft);
                                            embroPresenter.MoveRight();

                                            tutStepNum++;

                                            TextSetup();

                                            tutStepIEumerator = TutorialStepSetup();

                                            ui.AnswerCorrect(0, true);

                                            StartCoroutine(tutStepIEumerator);
                                        }

                                        break;
                                    }
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Wraps the base answer check in a coroutine of this component.
        /// </summary>
        IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(base.CheckAnswer());
        }

        int CountMatchedConnectPoints()
        {
            int matchedCount = 0;

            return matchedCount;
        }

        /// Embroidery
        ///

        #region EmbroGameObjecSetup
        void TutorialGameObjecSetup1Part1()
        {
            embroPresenter.CreateEmbro(2, 2, 4, -1);
        }

        void TutorialGameObjecSetup1Part2()
        {
            embroPresenter.CreateEmbro(1, 0, 4, -1);
        }

        void TutorialGameObjecSetup2Part1()
        {
            embroPresenter.CreateEmbro(2, 1, 2, 2);
        }

        void TutorialGameObjecSetup2Part2()
        {
            embroPresenter.CreateEmbro(2, 1, 2, 4);
        }
        #endregion
    }
}
