/*
 * Runs the interactive tutorial for a lift-and-floors game as a Unity component built on
 * GameTutEngineBase. Init must run before TutorialStart: it caches the presenters and the common
 * UI from GameGM, creates the input-group list and resets the goal and step counters.
 * TutorialStart works out which chapters are unlocked. It then either starts a goal at once or
 * opens the finish window. Each step is shown by the TutorialStepSetup coroutine and advanced by
 * NextStep or by a correct lift-button press in ButtonClicked. Pausing, finishing and leaving open
 * windows that share tutGoalNum, tutStepNum, goalsCount, availableTutBigChapter and the model's
 * tutorialProgress list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameCommonUI;
using PelraVio;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;


namespace f003_pietmondrianmansion
{
    /// <summary>
    /// A tutorial "goal" is identified by tutGoalNum and a "step" inside it by tutStepNum. The step
    /// coroutines and window coroutines hand control to each other through these fields and the
    /// enabled input groups.
    /// </summary>
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Holds the per-chapter progress, unlock levels, totals, titles, hint texts and hint
        /// prefabs. It is the same object as GameGM.instance.tutorialDataModel, so edits here are
        /// seen wherever that is read.
        /// </summary>
        TutorialDataModel tutDataModel;

        BackgroundViewPresenter backgroundPresenter;
        FloorViewPresenter floorPresenter;
        LiftViewPresenter liftPresenter;
        ButtonViewPresenter buttonPresenter;
        SharedGameViewPresenter sharePresenter;

        /// <summary>
        /// Index of the floor currently shown. Step 0 of each goal resets it to 0, and each lift
        /// move adds one, keeping Appear(currentFloor) and Disappear(currentFloor - 1) paired.
        /// </summary>
        int currentFloor;

        IEnumerator liftMovingCoroutine;

        CommonUI ui;
        RectTransform uiCanvasRect;

        /// <summary>
        /// Remembers whether the current step expects a lift-button press. PauseTutorial drops the
        /// game input group, and _ResumeTutorial uses this flag to decide whether to give it back.
        /// </summary>
        bool stepNeedGameInput;

        /// <summary>
        /// Input groups currently switched on. It is created in Init, so EnableInput, DisableInput
        /// or ButtonClicked called before Init would hit a null list.
        /// </summary>
        List<InputGroupType> inputEnableList;

        public GameEngineTutorial() { }

        /// <summary>
        /// Adds the group at most once. Only the hud and commonUI groups also change UI state; the
        /// game group lives only in the list and is checked by ButtonClicked.
        /// </summary>
        void EnableInput(InputGroupType theType)
        {
            // The Contains check keeps duplicates out, so a single Remove in DisableInput is
            // enough to turn a group off.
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
                // With commonUI on, the UI blocker catches raycasts again; DisableInput switches
                // this back off.
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }
        void DisableInput(InputGroupType theType)
        {
            // List.Remove is a no-op when the group is absent, so disabling twice is harmless.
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
        void HUDViewInputUpdate(bool canInput)
        {
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }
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

        /// <summary>
        /// Drops every listener on the engine events, so handlers added by other objects are not
        /// kept on a destroyed engine.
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
        /// Coroutine that prepares the engine; the caller must wait for it before TutorialStart,
        /// which reads the cached presenters and counters.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            // Must come first: every presenter used below is still null until SetupShortCut copies
            // it from GameGM.
            SetupShortCut();

            // sharePresenter is initialised before its CC is passed into floorPresenter.Init.
            sharePresenter.Init();
            floorPresenter.Init(sharePresenter.CC);
            liftPresenter.Init();
            buttonPresenter.Init();

            backgroundPresenter.Init();
            // Backgrounds from the argument are installed only when the presenter has none yet, so
            // a second Init keeps the existing one.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            currentFloor = 0;

            inputEnableList = new List<InputGroupType>() { };

            // -1 marks "no goal chosen". DetermineProgress or a window button sets a real goal
            // later.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            AssignViewEvents();

            SetupCommonUI();

            // onEngineReady fires only after all wiring above, so listeners can safely call
            // TutorialStart.
            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        void SetupShortCut()
        {
            sharePresenter = GameGM.instance.sharePresenter;
            tutDataModel = GameGM.instance.tutorialDataModel;
            liftPresenter = GameGM.instance.liftPresenter;
            buttonPresenter = GameGM.instance.buttonPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            floorPresenter = GameGM.instance.floorPresenter;
            ui = GameGM.instance.commonUI;
            // The canvas rect is taken from the root transform of the hint parent, not from the
            // parent itself.
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        void AssignViewEvents()
        {
            // UnityEvent.AddListener would stack a second copy on a repeated Init, so old
            // listeners are cleared first.
            buttonPresenter.onButtonClicked.RemoveAllListeners();
            buttonPresenter.onButtonClicked.AddListener(ButtonClicked);
        }

        /// <summary>
        /// Sets the HUD to tutorial type 0 and sends the pause and skip buttons to PauseTutorial
        /// with the matching window type. NextStep is the callback given to the tutorial UI for
        /// advancing without a lift press.
        /// </summary>
        void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.TutType0;
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(() => { PauseTutorial(TutorialWindowType.progressWindow); });
            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(() => { PauseTutorial(TutorialWindowType.skipWindow); });

            GameGM.instance.commonUI.SetupTutorialCommonUI(hudData, NextStep);
        }

        /// <summary>
        /// Makes tutorialProgress the same length as totalList, one entry per chapter, with -1
        /// meaning "never opened". With serverLevel below 0 it only pads with -1; a longer list is
        /// left as is because the loop count is negative.
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            if (GameGM.instance.serverLevel < 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                // A negative difference makes the loop below run zero times.
                int _length = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < _length; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else
            {
                // Any serverLevel of 0 or more comes here. This branch also pulls down entries
                // that are larger than their chapter total.
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                int _length = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                // A stored list longer than totalList is thrown away and rebuilt entirely as -1
                // entries by the loop at the end.
                if (_length < 0)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    _length = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (_length == 0)
                {
                    // Same length: an entry above its total is reset to 0. Example: totalList
                    // {3,4} and progress {5,2} become {0,2}.
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                else
                {
                    // Shorter list: only the existing entries are checked, then the missing ones
                    // are appended as -1. Example: totalList {3,4} and progress {5} become {0,-1}.
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                for (int i = 0; i < _length; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }

        /// <summary>
        /// Returns true when chapter 0 was never opened. With a positive serverLevel it also
        /// returns true when any later chapter whose tutLevelList level has been reached is still
        /// -1. A null or empty progress list gives false.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1)
                {
                    return true;
                }
                else
                {
                    if (GameGM.instance.serverLevel > 0)
                    {
                        // Starts at 1 because chapter 0 was handled just above. Assumes
                        // tutLevelList is at least as long as tutorialProgress.
                        for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                        {
                            if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i]
                                && GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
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
        /// Picks the goal for a forced run and works out goalsCount and availableTutBigChapter. It
        /// also opens every unlocked chapter by moving it from -1 to 0. Listeners are told only
        /// when some entry changed.
        /// </summary>
        void DetermineProgress(bool wasForcedToTutorial)
        {
            bool hasChange = false;

            if (wasForcedToTutorial && tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                // Goal 0 is chosen first. The loop below overwrites it, so the last unlocked
                // chapter still at -1 wins. Example: serverLevel 5, tutLevelList {0,3,5} and
                // progress {-1,-1,-1} give tutGoalNum 2.
                if (tutDataModel.tutorialProgress[0] == -1)
                {
                    tutGoalNum = 0;
                }
                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i]
                            && tutDataModel.tutorialProgress[i] == -1)
                        {
                            tutGoalNum = i;
                        }
                    }
                }
            }

            // Runs forced or not, so the window coroutines always see fresh counts.
            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                goalsCount = 0;
                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        // Every chapter whose level is reached adds its total to goalsCount.
                        // availableTutBigChapter ends as the highest such index. Example:
                        // serverLevel 3, tutLevelList {0,3,5} and totalList {8,7,6} give
                        // goalsCount 15 and availableTutBigChapter 1.
                        if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                hasChange = true;
                            }
                        }
                    }
                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                else
                {
                    // Without a positive server level only chapter 0 is looked at. Its total is
                    // added to goalsCount and it becomes the available chapter on every pass; it
                    // is changed from -1 to 0 only if still -1.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (i == 0 && GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                hasChange = true;
                            }
                        }
                    }
                }
            }

            // Only a -1-to-0 change counts; recomputing goalsCount alone does not fire the event.
            if (hasChange && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }
        }

        /// <summary>
        /// Entry point after Init. DetermineProgress must run before branching, because
        /// ForcedTutorial reads tutGoalNum and SetupFinishWindow reads goalsCount and
        /// availableTutBigChapter.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            yield return StartCoroutine(base.GameStart());

            // Builds the four floors before any step tries to show or hide them.
            TutorialGameObjectInstantiate();

            ui.PlayBGM(backgroundPresenter.bgm);

            backgroundPresenter.PlayStartAnim();
            DetermineProgress(isForcedToTutorial);
            if (isForcedToTutorial)
            {
                ForcedTutorial();
            }
            else
            {
                StartCoroutine(SetupFinishWindow());
            }
        }

        void ForcedTutorial()
        {
            TutorialGoalStart();
        }

        /// <summary>
        /// Window button handler. The commonUI check ignores a second press made while the first is
        /// still being handled.
        /// </summary>
        void TutorialGoalStartFromWindow(int goalNum)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                // Turned off before anything else so the window cannot start a goal twice. Step 0
                // of either goal turns it back on.
                DisableInput(InputGroupType.commonUI);

                ui.TutorialGoalStartFromWindow();
                ClearShownTutorialHints();
                TutorialGoalStart(goalNum);
            }
        }

        /// <summary>
        /// Starts a goal at step 0. With no argument it keeps the tutGoalNum chosen by
        /// DetermineProgress; with one it switches to that goal.
        /// </summary>
        void TutorialGoalStart(int? goal = null)
        {
            ui.hud.PlayHUDAnim("in");

            // Any step coroutine or finish animation still running is stopped, so only one
            // coroutine drives the dialog and hints.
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
            // An out-of-range goal only logs an error. TextSetup below still indexes tutString
            // with it.
            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
            {
                // Line breaks are removed from the title before it goes into the HUD goal text.
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
            }
            else
            {
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }
            TextSetup();
            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);

            // Restores the time scale that PauseTutorial set to 0.
            TimeScaleControl(1);

            // Game input stays off until a step that waits for a lift press turns it on.
            AllowGameInput(false);

            EnableInput(InputGroupType.hud);
            // Only the forced path enables commonUI here. The window path disabled it in
            // TutorialGoalStartFromWindow, and step 0 of both goals enables it again.
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }

        /// <summary>
        /// Builds the scene for the current goal and step. Goal 0 has steps 0 to 7 and goal 1 has
        /// steps 0 to 6; any other value does nothing. Steps that call AllowGameInput(true) and
        /// show no continue button wait for ButtonClicked; the rest wait for the continue button,
        /// which calls NextStep.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            // Waiting for end of frame lets the previous step's Destroy calls and layout settle
            // before new hints are placed.
            yield return new WaitForEndOfFrame();
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        // Resets the scene: hides the current floor, returns to floor 0 and moves
                        // the background to it.
                        case 0:
                            liftPresenter.SetEmptyText();
                            floorPresenter.Disappear(currentFloor);
                            currentFloor = 0;
                            backgroundPresenter.SetTargetFloor(currentFloor);
                            floorPresenter.Appear(0);

                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            // The continue button is hidden for one second so the step cannot be
                            // skipped at once.
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            ui.TutorialDialogActive(true);
                            Vector2 targetPos1 = floorPresenter.listOfFloor[0].transform.position;
                            // Places hint prefab 0 at the world position of the first floor, under
                            // the hint parent. It is added to the list so a later step can clear
                            // it.
                            RectTransform hintRect1 = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], targetPos1, Quaternion.identity, ui.tutorHintsParent) as RectTransform;

                            AddTutorialHintsToList(hintRect1);
                            yield return new WaitForSeconds(2.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 2:
                            ClearShownTutorialHints();
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            liftPresenter.SetText("藍", new Color32(14, 116, 179, 255));
                            liftPresenter.LightsOnAnim();

                            RectTransform hintRect2 = null;
                            TextureMask_RoundedRectangle blackMask = null;
                            Rect brightArea = new Rect();

                            Vector2 targetPos2 = liftPresenter.lift.transform.position; ;
                            Vector2 targetSize2 = new Vector2(415, 415);

                            Vector2 targetPos3 = liftPresenter.lift.transform.position;
                            targetPos3.y += 4.0f;
                            Vector2 targetSize3 = new Vector2(170, 170);

                            // The mask gets two areas: the lift itself at 415 by 415, and a spot 4
                            // units above it at 170 by 170.
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos2, targetPos3 }, new Vector2[] { targetSize2, targetSize3 }, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 3:
                            ClearShownTutorialHints();
                            // This step waits for a lift-button press. It opens game input and
                            // never enables the continue button.
                            AllowGameInput(true);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            // The pointing hand sits 5.2 units right of and 6.5 units above the
                            // left button; step 6 mirrors this on the right button.
                            Vector2 targetPos4 = buttonPresenter.leftButton.transform.position;
                            targetPos4.x += 5.2f;
                            targetPos4.y += 6.5f;

                            RectTransform hintRect3 = ui.CreateClickHand(Camera.main, targetPos4, null, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect3);
                            break;
                        case 4:
                            // Reached through ButtonClicked after the left press. Shows the next
                            // floor and hides the previous one.
                            currentFloor++;

                            liftPresenter.SetText("藍", new Color32(36, 135, 76, 255));
                            floorPresenter.Appear(currentFloor);
                            floorPresenter.Disappear(currentFloor - 1);
                            backgroundPresenter.SetTargetFloor(currentFloor);

                            ClearShownTutorialHints();

                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 5:
                            ClearShownTutorialHints();
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            hintRect2 = null; blackMask = null; brightArea = new Rect();

                            targetPos2 = liftPresenter.lift.transform.position;
                            targetSize2 = new Vector2(415, 415);

                            targetPos3 = liftPresenter.lift.transform.position;
                            targetPos3.y += 4.0f;
                            targetSize3 = new Vector2(170, 170);

                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos2, targetPos3 }, new Vector2[] { targetSize2, targetSize3 }, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 6:
                            ClearShownTutorialHints();
                            AllowGameInput(true);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            // Same offsets as step 3, with x mirrored toward the right button.
                            targetPos4 = buttonPresenter.rightButton.transform.position;
                            targetPos4.x -= 5.2f;
                            targetPos4.y += 6.5f;

                            hintRect3 = ui.CreateClickHand(Camera.main, targetPos4, null, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect3);
                            break;
                        case 7:
                            // Last step of goal 0: the second lift move, then the finish
                            // animation.
                            currentFloor += 1;

                            floorPresenter.Appear(currentFloor);
                            floorPresenter.Disappear(currentFloor - 1);
                            backgroundPresenter.SetTargetFloor(currentFloor);

                            ClearShownTutorialHints();

                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(0.5f);
                            // The finish animation is kept in tutFinishTickIEnumerator so
                            // TutorialGoalStart can stop it. The continue button appears only
                            // after it ends, and pressing it reaches FinishTutPart through
                            // NextStep.
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                    }
                    break;
                case 1:
                    switch (tutStepNum)
                    {
                        case 0:
                            // Goal 1 turns the lift lights off, where goal 0 step 2 turned them
                            // on, and goes straight to the floor hint in its first step.
                            liftPresenter.LightsOffAnim();
                            liftPresenter.SetEmptyText();

                            floorPresenter.Disappear(currentFloor);
                            currentFloor = 0;
                            backgroundPresenter.SetTargetFloor(currentFloor);
                            floorPresenter.Appear(0);

                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            Vector2 targetPos1 = floorPresenter.listOfFloor[0].transform.position;
                            RectTransform hintRect1 = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], targetPos1, Quaternion.identity, ui.tutorHintsParent) as RectTransform;

                            AddTutorialHintsToList(hintRect1);
                            yield return new WaitForSeconds(2.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            ClearShownTutorialHints();
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            liftPresenter.SetText("藍", new Color32(14, 116, 179, 255));

                            RectTransform hintRect2 = null; TextureMask_RoundedRectangle blackMask = null; Rect brightArea = new Rect();

                            Vector2 targetPos2 = liftPresenter.lift.transform.position;
                            Vector2 targetSize2 = new Vector2(415, 415);

                            Vector2 targetPos3 = liftPresenter.lift.transform.position;
                            targetPos3.y += 4.0f;
                            Vector2 targetSize3 = new Vector2(170, 170);

                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos2, targetPos3 }, new Vector2[] { targetSize2, targetSize3 }, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // First lift press of goal 1: the left button is expected, as checked in
                        // ButtonClicked.
                        case 2:
                            ui.TutorialContinueBtnActive(false);
                            ClearShownTutorialHints();
                            AllowGameInput(true);
                            ui.TutorialDialogActive(true);
                            Vector2 targetPos4 = buttonPresenter.leftButton.transform.position;
                            targetPos4.x += 5.2f;
                            targetPos4.y += 6.5f;

                            RectTransform hintRect3 = ui.CreateClickHand(Camera.main, targetPos4, null, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect3);
                            break;
                        case 3:
                            currentFloor++;

                            liftPresenter.SetText("綠", new Color32(14, 116, 179, 255));
                            floorPresenter.Appear(currentFloor);
                            floorPresenter.Disappear(currentFloor - 1);
                            backgroundPresenter.SetTargetFloor(currentFloor);

                            ClearShownTutorialHints();

                            // Game input is turned off here as well as in ButtonClicked, before
                            // the dialog for the new floor appears.
                            AllowGameInput(false);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 4:
                            ClearShownTutorialHints();

                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            hintRect2 = null; blackMask = null; brightArea = new Rect();

                            targetPos2 = liftPresenter.lift.transform.position;
                            targetSize2 = new Vector2(415, 415);

                            targetPos3 = liftPresenter.lift.transform.position;
                            targetSize3 = new Vector2(170, 170);
                            targetPos3.y += 4.0f;

                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos2, targetPos3 }, new Vector2[] { targetSize2, targetSize3 }, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Second lift press of goal 1: the right button is expected.
                        case 5:
                            ClearShownTutorialHints();
                            AllowGameInput(true);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            targetPos4 = buttonPresenter.rightButton.transform.position;
                            targetPos4.x -= 5.2f;
                            targetPos4.y += 6.5f;

                            hintRect3 = ui.CreateClickHand(Camera.main, targetPos4, null, ui.tutorHintsParent);

                            AddTutorialHintsToList(hintRect3);
                            break;
                        // Last step of goal 1; NextStep treats step 6 as the end of this goal.
                        case 6:
                            currentFloor += 1;

                            floorPresenter.Appear(currentFloor);
                            floorPresenter.Disappear(currentFloor - 1);
                            backgroundPresenter.SetTargetFloor(currentFloor);

                            ClearShownTutorialHints();

                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(0.5f);
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Continue-button handler. On the last step of the goal it closes the dialog and hands
        /// over to FinishTutPart. Otherwise it advances the step and starts that step's coroutine.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        // 7 is the last step of goal 0; it must match the highest case in
                        // TutorialStepSetup.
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
                    switch (tutStepNum)
                    {
                        // 6 is the last step of goal 1.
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
        /// Shows the hint text for the current goal and step with a 1-based step counter. Example:
        /// tutStepNum 2 with 8 hint texts shows "步驟 3 / 8". The hint array must have an entry for
        /// every step.
        /// </summary>
        void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1) + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        /// <summary>
        /// Keeps stepNeedGameInput in step with the game input group, so a resume after a pause
        /// restores the same state.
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

        /// <summary>
        /// Only hints added through here are hidden and shown again by ShowShownTutorialHints.
        /// </summary>
        void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }
        void ClearShownTutorialHints()
        {
            // Walks backwards so RemoveAt does not shift the entries still to visit.
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject _obj = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(_obj);
            }
            // Also destroys any child of the hint parent that was never added to the list. Destroy
            // takes effect at end of frame, so childCount does not shift during the loop.
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }
        /// <summary>
        /// Resets the floors and lift. It is called only through SceneClear when leaving for the
        /// game.
        /// </summary>
        void ClearAllTutorialObjects()
        {
            floorPresenter.ResetAllItem();
            liftPresenter.ResetLift();
        }

        /// <summary>
        /// Hides or shows the listed hints without destroying them, so a pause can be undone.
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
        /// Ends a goal. Every chapter below tutGoalNum still at -1 is set to 0, then the progress
        /// window opens in finished mode, where GoalStateSetup counts the goal.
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
            StartCoroutine(SetupProgressWindow(part, true));
        }


        /// <summary>
        /// Shared by the pause and skip buttons. Input is shut off, time is stopped and the HUD,
        /// dialog and hints are hidden before the chosen window opens. stepNeedGameInput is left
        /// alone so the resume can restore game input.
        /// </summary>
        void PauseTutorial(TutorialWindowType _type)
        {
            Debug.Log("PauseTutorial: " + _type.ToString());
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.commonUI);
            DisableInput(InputGroupType.hud);

            TimeScaleControl(0f);
            ui.hud.PlayHUDAnim("out");
            ui.TutorialDialogActive(false);

            ShowShownTutorialHints(false);
            ShowAllTutorialObjects(false);

            switch (_type)
            {
                case TutorialWindowType.progressWindow:
                    // The progress window is opened for the current goal in unfinished mode, so
                    // the right button resumes instead of moving on.
                    StartCoroutine(SetupProgressWindow(tutGoalNum, false));
                    break;
                case TutorialWindowType.skipWindow:
                    StartCoroutine(SetupSkipWindow());
                    break;
            }
        }

        void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// Closes the window, waits for its exit animation, and then restores everything
        /// PauseTutorial hid. commonUI is disabled first so the window cannot be pressed again
        /// during the animation.
        /// </summary>
        IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;
            // Earlier handlers are cleared so only this coroutine's flag is set. finishAnim is a
            // local captured by the lambda.
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() => {
                finishAnim = true;
            });
            ui.ResumeTutorial();
            yield return new WaitUntil(() => { return finishAnim; });

            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);

            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);
            TimeScaleControl(1);
            // HUD and commonUI always come back. Game input comes back only when the paused step
            // was waiting for a lift press.
            EnableInput(InputGroupType.commonUI);

            if (stepNeedGameInput)
            {
                EnableInput(InputGroupType.game);
            }
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Fills and opens the progress window. finished selects the end-of-goal buttons.
        /// playHUDAnim is false when coming from another window, where the HUD is already out.
        /// commonUI is enabled only after the window coroutine ends.
        /// </summary>
        IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            if (playHUDAnim)
            {
                ui.hud.PlayHUDAnim("out");
            }
            DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            // GoalStateSetup may raise tutorialProgress for the finished goal, so it has to run
            // before the count below and the progress check read that list.
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;
            // Adds up progress for the unlocked chapters, skipping values below 1 (-1 and 0).
            // Example: progress {2,0} with goalsCount 5 shows "2 / 5".
            int count = 0;
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                {
                    count += tutDataModel.tutorialProgress[i];
                }
            }
            data.progressTxt = "教學進度  <size=60>" + "<color=#115B74FF>" + count + " / " + goalsCount + "</color>" + "</size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;
            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            if (finished)
            {
                // Looks only at the highest unlocked chapter. If it has goals left, the buttons
                // are exit and next goal (currentPart + 1); if not, one button moves on to the
                // finish window.
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
                    // The window is closed before the next goal starts, and the call goes through
                    // the commonUI check in TutorialGoalStartFromWindow.
                    data.rightAction = () => { ui.CloseActiveWindow(); TutorialGoalStartFromWindow(currentPart + 1); };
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
                // Pause mode: the left button goes to the leave-confirmation window and the right
                // button resumes.
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = () => { ResumeTutorial(); };
                data.rightString = "繼續教學";
            }

            yield return StartCoroutine(ui.SetupProgressWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Opens the summary window with replay buttons. It is reached when TutorialStart is not
        /// forced, and after the last goal of the highest unlocked chapter.
        /// </summary>
        IEnumerator SetupFinishWindow()
        {
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = tutDataModel.tutorialTitles;
            // Called with no current part, so GoalStateSetup only classifies goals and never
            // raises progress.
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            data.place = ui.tutorWindowList[1].layoutGroupParent;
            data.bigChapterCount = availableTutBigChapter + 1;

            bool allFinish = false;

            // allFinish becomes true only when the loop reaches availableTutBigChapter without a
            // short chapter. Example: totals {8,7} with progress {8,6} break at chapter 1, giving
            // the unfinished text.
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i])
                {
                    break;
                }
                else if (i == availableTutBigChapter)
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
            data.leftAction = ExitEngine;
            data.leftString = "離開";
            data.rightAction = LeaveTutToGameFromFinishWindow;
            data.rightString = "開始遊戲";

            yield return StartCoroutine(ui.FinishWindowSetup(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Skip confirmation. The first action leaves for the game and the second resumes the
        /// tutorial.
        /// </summary>
        IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Leave confirmation. The first action exits the engine; the second returns to the
        /// progress window for the current goal, unfinished and without replaying the HUD
        /// animation.
        /// </summary>
        IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, () => { SwitchWindowToProgressWindow(tutGoalNum, false); });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Builds one state per goal across all unlocked chapters. Goals are numbered globally, so
        /// each index is turned into a chapter and a local index first. Given a current part, it
        /// can raise that chapter's progress by one and mark the goal waitForFinishAnim; when it
        /// does, listeners are told.
        /// </summary>
        TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            TutorialGoalStateType[] goalStates = new TutorialGoalStateType[goalsCount];
            int bigChapter = 0;
            bool hasChange = false;
            for (int i = 0; i < goalsCount; i++)
            {
                int j = i;
                // Subtracts chapter totals until the index fits. Example: totalList {2,3} and i 3
                // give j 1 in chapter 1, and previousGoals becomes 2.
                for (int k = 0; k < availableTutBigChapter + 1; k++)
                {
                    if (j >= tutDataModel.totalList[k])
                    {
                        j -= tutDataModel.totalList[k];
                    }
                    else
                    {
                        bigChapter = k;
                        break;
                    }
                }

                int previousGoals = 0;
                if (_currentPart != null && i == _currentPart)
                {
                    for (int k = 0; k < bigChapter; k++)
                    {
                        previousGoals += tutDataModel.totalList[k];
                    }
                }
                else
                {
                    for (int k = 0; k < bigChapter; k++)
                    {
                        previousGoals += tutDataModel.totalList[k];
                    }
                }

                // Finished mode counts the goal just completed. If progress is below its local
                // index + 1, progress rises by one. Example: chapter 0 at progress 0 and current
                // part 0 go to progress 1 with state waitForFinishAnim.
                if (setupForFinishedTutorial)
                {
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapter] < _currentPart - previousGoals + 1)
                    {
                        tutDataModel.tutorialProgress[bigChapter]++;
                        goalStates[i] = TutorialGoalStateType.waitForFinishAnim;
                        hasChange = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > (i - previousGoals))
                    {
                        goalStates[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == (i - previousGoals) && !hasChange)
                    {
                        goalStates[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        goalStates[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // Without the +1, the current goal is raised only when progress lags behind
                    // its local index, and then up to one step. A goal whose local index equals
                    // progress is notFinished and any goal beyond is notOpened.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapter] < _currentPart - previousGoals)
                    {
                        tutDataModel.tutorialProgress[bigChapter]++;
                        goalStates[i] = TutorialGoalStateType.waitForFinishAnim;
                        hasChange = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > (i - previousGoals))
                    {
                        goalStates[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == (i - previousGoals))
                    {
                        goalStates[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        goalStates[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }

            if (hasChange && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }

            return goalStates;
        }

        void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// Window-to-window switches wait in real time, unaffected by Time.timeScale, so they still
        /// complete while PauseTutorial has stopped time. commonUI stays off until the new window's
        /// coroutine enables it.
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
        /// playHUDAnim is false because the HUD was already sent out when the first window opened.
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
        /// Plays the exit transition, waits half a real-time second, then raises onEngineExit for
        /// whatever owns the engine.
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

        void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Leaves the tutorial for the game: closes the window, plays the restart animation and
        /// waits for the restart popup to end. It then clears the tutorial scene before
        /// onEngineSwitch is raised. The skip path below follows the same order.
        /// </summary>
        IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() => {
                finishAnim = true;
            });
            ui.StartGameFromFinishWindow();
            yield return new WaitUntil(() => { return finishAnim; });

            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);

            // The popup's end event is reset first so only this coroutine's flag is set by it.
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => { return afterRestartPopupShown; });

            // The scene is reset before time is restored and the switch is announced, so the game
            // starts without tutorial floors, lift state or hints.
            GameReset();

            TimeScaleControl(1);
            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }

        /// <summary>
        /// Same sequence as leaving from the finish window, started by the skip popup's own UI
        /// call.
        /// </summary>
        IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() => {
                finishAnim = true;
            });
            ui.StartGameFromSkipPopUp();
            yield return new WaitUntil(() => { return finishAnim; });

            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => { return afterRestartPopupShown; });

            GameReset();

            TimeScaleControl(1);
            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        /// <summary>
        /// Clears the tutorial scene, then stops every coroutine on this component, including any
        /// pending step or window coroutine.
        /// </summary>
        void GameReset()
        {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        void SceneClear()
        {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        /// <summary>
        /// Lift-button handler. Presses are ignored unless the game group is on, which only steps
        /// waiting for a press turn on.
        /// </summary>
        void ButtonClicked(bool isLeft, PointerEventData ped)
        {
            if (inputEnableList.Contains(InputGroupType.game))
            {
                // correct says which button the step expects: true means the left button, false
                // means the right one. Example: goal 0 step 3 sets true, so a left press advances
                // and a right press is ignored; step 6 expects the right press.
                bool correct = false;
                switch (tutGoalNum)
                {
                    case 0:
                        switch (tutStepNum)
                        {
                            case 3:
                                correct = true;
                                break;
                            case 6:
                                correct = false;
                                break;
                        }
                        break;
                    case 1:
                        switch (tutStepNum)
                        {
                            case 2:
                                correct = true;
                                break;
                            case 5:
                                correct = false;
                                break;
                        }
                        break;
                }

                if (correct == isLeft)
                {
                    // Game input is turned off before advancing, so a second press before the next
                    // step coroutine runs cannot advance twice.
                    AllowGameInput(false);

                    tutStepNum++;
                    TextSetup();
                    tutStepIEumerator = TutorialStepSetup();
                    StartCoroutine(tutStepIEumerator);
                }
            }
        }

        IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(base.CheckAnswer());
        }

        int CountMatchedConnectPoints()
        {
            int count = 0;

            return count;
        }

        /// <summary>
        /// Builds the four floors the tutorial moves between. Each FloorAttr takes three integers,
        /// and the loop count of 4 matches the entries added.
        /// </summary>
        void TutorialGameObjectInstantiate()
        {
            Debug.Log("TutorialGameObjectInstantiate");
            List<FloorAttr> floorList = new List<FloorAttr>();
            floorList.Add(new FloorAttr(0, 2, 1));
            floorList.Add(new FloorAttr(1, 1, 1));
            floorList.Add(new FloorAttr(2, 2, 0));
            floorList.Add(new FloorAttr(3, 3, 2));

            for (int i = 0; i < 4; i++)
            {
                floorPresenter.CreateFloor(floorList[i]);
            }
        }
    }
}
