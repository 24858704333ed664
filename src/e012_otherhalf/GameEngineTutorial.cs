/*
 * Runs a scripted, interactive tutorial for a puzzle in which groups of four fish sit in grid
 * cells, and two linked cells match when the fish at a configured index in each share a colorId
 * but differ in patternId. Init caches presenters and wires listeners, then TutorialStart settles
 * saved chapter progress with DetermineProgress and either starts a forced goal or opens the
 * finish window. Each goal then moves through TutorialStepSetup one step at a time, advanced by
 * NextStep from the continue button or from a move that CheckTutCanTap or CheckTutCanDrag accepts.
 * The fields tutGoalNum and tutStepNum decide which hints are drawn and which moves count, and
 * inputEnableList gates the hud, commonUI and game input groups. Pause, progress, skip, leave and
 * finish windows are chained through coroutines that wait for window animations before input is
 * turned back on, and progress changes are pushed to onTutorialProgressUpdate listeners.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using PelraVio;
using Object = UnityEngine.Object;

namespace e012_otherhalf
{
    /// <summary>
    /// tutGoalNum, tutStepNum, goalsCount, availableTutBigChapter, the two stored coroutine
    /// handles, the engine events and helpers such as GameStart, CheckAnswer and TimeScaleControl
    /// are used here but not declared in this class, so they come from GameTutEngineBase.
    /// </summary>
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Cached from GameGM.instance by SetupShortCut. Its tutorialProgress holds one entry per
        /// chapter: -1 marks a chapter not yet opened, and any other value is the number of that
        /// chapter's goals already finished, compared against totalList and tutLevelList at the
        /// same index.
        /// </summary>
        TutorialDataModel tutDataModel;
        /// <summary>
        /// These presenter references are filled by SetupShortCut and must be set before Init calls
        /// their own Init methods; every board-building and input method reads them.
        /// </summary>
        GridViewPresenter gridPresenter;
        FishGroupViewPresenter fishGroupPresenter;
        FishViewPresenter fishPresenter;
        BackgroundViewPresenter backgroundPresenter;
        GameCommonUI.CommonUI ui;

        RectTransform uiCanvasRect;
        /// <summary>
        /// Set in the Inspector. The TutorialGameObjecSetup methods create the grid cells as its
        /// children and set constraintCount to the column count, and CheckCanBeginDrag disables it
        /// while a group is dragged so the layout does not reposition the group that was moved
        /// under it.
        /// </summary>
        [SerializeField]
        GridLayoutGroup gridLayout;

        /// <summary>
        /// Set to 325 by 325 in Init and applied to the layout before any goal builds its board.
        /// </summary>
        Vector2 gridDefaultCellSize;

        /// <summary>
        /// Rebuilt by each TutorialGameObjecSetup method; each entry links two grid cells
        /// (gridIndex and gridPair) and the fish index to read in each, and its isMatch is
        /// recomputed by CountMatchedConnectPoints after every answer check.
        /// </summary>
        ConnectionPoint[] connectPoints;

        /// <summary>
        /// True between a pointer-down and the next pointer-up that TapDetect accepts; while set,
        /// further pointer-downs are ignored so touchingFishGroup is not replaced mid-touch.
        /// </summary>
        bool isTouching;
        /// <summary>
        /// Set by CheckCanDrag and cleared only by EndDrag, so a pointer-up counts as a tap only
        /// when no drag movement was handled since the last EndDrag.
        /// </summary>
        bool isDragging;
        /// <summary>
        /// Mirrors the last AllowGameInput call so _ResumeTutorial turns game input back on only
        /// for a step that had it before the pause.
        /// </summary>
        bool stepNeedGameInput;
        /// <summary>
        /// Works as a set of enabled input groups: EnableInput adds a group once and DisableInput
        /// removes it, and CheckInputEnabled reads it.
        /// </summary>
        List<InputGroupType> inputEnableList;
        /// <summary>
        /// One EventTrigger per fish group of the current board, filled by SetupInputControlArray
        /// and emptied by ClearAllTutorialObjects; game input is switched by enabling or disabling
        /// all of them together.
        /// </summary>
        EventTrigger[] eventTriggerArray;

        /// <summary>
        /// The group that received the accepted pointer-down; a pointer-up is acted on only when it
        /// arrives for this same group, and RotateAction reads it for the listener and the
        /// rotation.
        /// </summary>
        FishGroupView touchingFishGroup;

        #region ---Input--
        /// <summary>
        /// Enable the specified theType.
        /// </summary>
        /// <param name="theType">The type.</param>
        private void EnableInput(InputGroupType theType)
        {
            // The Contains check keeps each group in the list at most once, but the switch below
            // still runs on every call, so enabling an already enabled group reapplies its effect.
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
                // The commonUI group is switched through the blocker's blocksRaycasts flag rather
                // than through the list alone.
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
            if (theType == InputGroupType.game)
            {
                // Only the triggers captured by the last SetupInputControlArray are touched;
                // before a board exists Init leaves the array at length 0, so this does nothing
                // then.
                InputControlArrayEnable(true);
            };
        }

        /// <summary>
        /// Disables the input.
        /// </summary>
        private void DisableInput(InputGroupType theType)
        {
            // List.Remove returns false without throwing when the group is absent, so disabling a
            // group twice leaves the list unchanged and still reapplies the switch below.
            inputEnableList.Remove(theType);
            if (theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(false);
            }
            if (theType == InputGroupType.commonUI)
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
            if (theType == InputGroupType.game)
            {
                InputControlArrayEnable(false);
            }
        }

        private void HUDViewInputUpdate(bool canInput)
        {
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// TapDetect, CheckCanBeginDrag, CheckCanDrag and TutorialGoalStartFromWindow test this
        /// before acting; EndDrag does not, so a drag begun while game input was on still completes
        /// after it is turned off.
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes a snapshot of the EventTrigger on each group as the list stands now, so it must be
        /// called after all groups of a board exist; each TutorialGameObjecSetup method calls it as
        /// its last step.
        /// </summary>
        private void SetupInputControlArray()
        {
            eventTriggerArray = new EventTrigger[fishGroupPresenter.totalFishGroupList.Count];
            for (int i = 0; i < fishGroupPresenter.totalFishGroupList.Count; i++)
            {
                eventTriggerArray[i] = fishGroupPresenter.totalFishGroupList[i].GetComponent<EventTrigger>();
            }
        }

        /// <summary>
        /// Inputs the control array enable.
        /// </summary>
        /// <param name="enable">If set to <c>true</c> enable.</param>
        private void InputControlArrayEnable(bool enable)
        {
            // Toggling the trigger component stops or restores the pointer and drag events the
            // presenter forwards to TapDetect and the drag handlers.
            for (int i = 0; i < eventTriggerArray.Length; i++)
            {
                eventTriggerArray[i].enabled = enable;
            }
        }

        #endregion

        #region ---Lifecycle---

        /// <summary>
        /// Start this instance.
        /// </summary>
        protected override void Start()
        {
            // All setup is done in Init, which the caller runs as a coroutine; Start only defers
            // to the base engine.
            base.Start();
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        protected override void Update()
        {
            base.Update();
        }

        private void OnDestroy()
        {
            // Clears every listener on the five engine events, including those added by outside
            // code, when this component is destroyed.
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }
        #endregion

        #region ---Init---

        /// <summary>
        /// Init the specified background.
        /// </summary>
        /// <param name="background">Background.</param>
        public IEnumerator Init(List<GameObject> background)
        {
            // The base Init coroutine runs to completion before the GameGM shortcuts are cached
            // and each presenter is initialised.
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            gridPresenter.Init();
            fishGroupPresenter.Init();
            fishPresenter.Init();
            backgroundPresenter.Init();

            // The supplied background objects are only used when the presenter has no current
            // background, so calling Init again keeps the one already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            // Both collections must exist before any EnableInput or DisableInput call, since those
            // read the list and iterate the array.
            inputEnableList = new List<InputGroupType>();
            eventTriggerArray = new EventTrigger[0];

            // A goal and step of -1 mean no goal chosen yet; DetermineProgress or a window button
            // sets tutGoalNum later, and TutorialGoalStart resets tutStepNum to 0.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            gridDefaultCellSize = new Vector2(325, 325);
            gridLayout.cellSize = gridDefaultCellSize;
            // Listeners and HUD callbacks are in place before onEngineReady fires, so a listener
            // that starts the tutorial straight away already finds them wired.
            AssignViewEvents();
            SetupCommonUI();

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        /// <summary>
        /// Setups the short cut.
        /// </summary>
        private void SetupShortCut()
        {
            // Must run before the presenters' Init calls, because the presenter fields are null
            // until these assignments.
            tutDataModel = GameGM.instance.tutorialDataModel;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;

            gridPresenter = GameGM.instance.gridViewPresenter;
            fishGroupPresenter = GameGM.instance.fishGroupViewPresenter;
            fishPresenter = GameGM.instance.fishViewPresenter;

            ui = GameGM.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Assigns the view events.
        /// </summary>
        private void AssignViewEvents()
        {
            // Each event is cleared before its listener is added, so repeated Init calls leave
            // exactly one handler per event; pointer-down and pointer-up both reach TapDetect,
            // which tells them apart by its touching argument.
            fishGroupPresenter.onFishGroupPointerDown.RemoveAllListeners();
            fishGroupPresenter.onFishGroupPointerDown.AddListener(TapDetect);

            fishGroupPresenter.onFishGroupPointerUp.RemoveAllListeners();
            fishGroupPresenter.onFishGroupPointerUp.AddListener(TapDetect);

            // Begin, move and end of a drag go to three separate handlers; only the begin and move
            // handlers test whether game input is enabled.
            fishGroupPresenter.onFishGroupBeginDrag.RemoveAllListeners();
            fishGroupPresenter.onFishGroupBeginDrag.AddListener(CheckCanBeginDrag);
            fishGroupPresenter.onFishGroupDrag.RemoveAllListeners();
            fishGroupPresenter.onFishGroupDrag.AddListener(CheckCanDrag);
            fishGroupPresenter.onFishGroupEndDrag.RemoveAllListeners();
            fishGroupPresenter.onFishGroupEndDrag.AddListener(EndDrag);
        }

        /// <summary>
        /// Setups the common UI.
        /// </summary>
        private void SetupCommonUI()
        {
            // The HUD is set up as tutorial type 0, and NextStep is handed over as the callback,
            // so each press of the continue button advances the current goal by one step.
            HUDDataClass _data = new HUDDataClass();
            _data.hudType = HUDTypeName.TutType0;

            // The pause and skip buttons both end in PauseTutorial and differ only in which window
            // it opens afterwards.
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(() =>
                                                                 {
                PauseTutorial(GameCommonUI.TutorialWindowType.progressWindow);
            });

            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(() =>
                                                                   {
                PauseTutorial(GameCommonUI.TutorialWindowType.skipWindow);
            });

            GameGM.instance.commonUI.SetupTutorialCommonUI(_data, NextStep);
        }

        /// <summary>
        /// Brings tutorialProgress to one entry per chapter in totalList, creating the list when it
        /// is null; new chapters are appended as -1.
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            // With a negative server level the list is only padded, never trimmed or clamped; for
            // example three totals and progress [2] give [2, -1, -1].
            if (GameGM.instance.serverLevel < 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                // For the padding below a zero or negative difference adds nothing.
                int subtract = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                for (int i = 0; i < subtract; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else
            {
                // With a server level of 0 or more, saved entries are also reconciled against the
                // totals before padding.
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                int subtract = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                // The saved list is longer than the totals, so it is discarded and rebuilt
                // entirely as -1; for example totals of length 2 and progress [3, 1, 0] give a
                // difference of -1, then an empty list and a new difference of 2, ending as [-1,
                // -1].
                if (subtract < 0)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    subtract = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (subtract == 0)
                {
                    // Equal lengths: any entry above its chapter total is reset to 0; totals [5,
                    // 3] with progress [6, 2] become [0, 2].
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            // Local GoalNum exceed the server GoalNum
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                else
                {
                    // More totals than saved entries: existing entries are clamped the same way,
                    // then padded below; totals [5, 3, 4] with progress [2, 9] become [2, 0] and
                    // then [2, 0, -1].
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            // Local GoalNum exceed the server GoalNum
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                // Appends one -1 per missing chapter, so the list length ends equal to
                // totalList.Length in every branch of this case.
                for (int i = 0; i < subtract; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns true when chapter 0 has never been opened, or, with a positive server level,
        /// when a later chapter whose tutLevelList level has been reached is still -1; a null or
        /// empty list never forces. With server level 5, levels [0, 3, 8] and progress [2, -1, -1],
        /// chapter 1 qualifies and the result is true.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1)
                {
                    return true;
                }

                // Chapter 0 is tested on its own above, so the loop starts at 1; a server level of
                // 0 or less can only force through chapter 0.
                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i] &&
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #region ---Tutorial Mechanism---
        /// <summary>
        /// Picks the goal to start when forced, recomputes goalsCount and availableTutBigChapter
        /// from the chapters the server level has unlocked, opens those chapters by turning -1 into
        /// 0, and uploads the list when anything was opened. The forced-goal choice runs first
        /// because it looks for -1 entries that the second part then overwrites.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            bool updateAnyway = false;

            // When not forced, tutGoalNum is left unchanged here.
            if (wasForcedToTutorial)
            {
                if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
                {
                    if (tutDataModel.tutorialProgress[0] == -1)
                    {
                        tutGoalNum = 0;
                    }

                    // Later qualifying chapters overwrite tutGoalNum, so the last one wins even
                    // over chapter 0; levels [0, 3], progress [-1, -1] and server level 4 set
                    // tutGoalNum to 0 and then 1.
                    if (GameGM.instance.serverLevel > 0)
                    {
                        for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                        {
                            if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i] &&
                                tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutGoalNum = i;
                            }
                        }
                    }
                }
            }

            // goalsCount is reset first so a second call does not add to the previous total.
            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                goalsCount = 0;
                // Example: server level 4, levels [0, 3, 8] and totals [3, 3, 3] count chapters 0
                // and 1, so goalsCount becomes 6 and availableTutBigChapter 1.
                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            // Ends as the highest index whose level has been reached; the windows
                            // use it plus one as the number of chapters to list and sum.
                            availableTutBigChapter = i;

                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                updateAnyway = true;

                            }
                        }
                    }
                    // Logs the list after any -1 entries of unlocked chapters have become 0.
                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                else
                {
                    // If tutLevelList[0] is above a non-positive server level, nothing is counted
                    // and goalsCount stays 0.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        // Without a positive server level, only chapter 0 is considered. It sets
                        // goalsCount and availableTutBigChapter even if already seen, and is
                        // turned from -1 into 0 only if still unseen.
                        if (i == 0 && GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                updateAnyway = true;
                            }
                        }
                    }
                }
            }

            // The upload is sent only when at least one chapter was opened during this call.
            if (updateAnyway)
            {
                // Upload Func
                if (onTutorialProgressUpdate != null)
                {
                    onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
                }
            }
        }

        /// <summary>
        /// Tutorials the start.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            // The base GameStart coroutine finishes before music, the background start animation
            // and particles begin.
            yield return StartCoroutine(GameStart());

            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayStartAnim();
            backgroundPresenter.ParticlesActive(true);

            // Must run before either branch: ForcedTutorial relies on the tutGoalNum it picks, and
            // both windows size their goal-state arrays from the goalsCount and
            // availableTutBigChapter it computes.
            DetermineProgress(isForcedToTutorial);

            // Forced runs go straight into a goal; otherwise the finish window lists the chapters
            // and lets the player choose.
            if (isForcedToTutorial)
            {
                ForcedTutorial();
            }
            else
            {
                StartCoroutine(SetupFinishWindow());
            }
        }

        /// <summary>
        /// Starts the forced tutorial at the determined goal.
        /// </summary>
        private void ForcedTutorial()
        {
            // No goal is passed, so TutorialGoalStart keeps the tutGoalNum chosen by
            // DetermineProgress and also enables commonUI input.
            TutorialGoalStart();
        }

        /// <summary>
        /// Registered on onPlayTutorGoalBtnClick by the progress and finish windows.
        /// </summary>
        private void TutorialGoalStartFromWindow(int goalNum)
        {
            // Acts only while commonUI input is on and turns it off at once, so a second click
            // during the transition is ignored; whatever an earlier goal left on the board is
            // cleared before the chosen goal starts.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                ui.TutorialGoalStartFromWindow();
                SceneClear();
                TutorialGoalStart(goalNum);
            }
        }

        /// <summary>
        /// Tutorials the start.
        /// </summary>
        /// <param name="goal">Goal.</param>
        private void TutorialGoalStart(int? goal = null)
        {
            // Shared entry point for starting a goal at step 0, from a forced start, a window
            // button or the next-goal action of the progress window.
            ui.hud.PlayHUDAnim("in");
            // Stops a step script or finish animation still running from an earlier goal so it
            // does not keep driving the UI alongside the new one.
            if (tutStepIEumerator != null)
            {
                StopCoroutine(tutStepIEumerator);
            }
            if (tutFinishTickIEnumerator != null)
            {
                StopCoroutine(tutFinishTickIEnumerator);
            }
            // The grid may have been hidden by PauseTutorial through ShowAllTutorialObjects, so it
            // is shown again here.
            gridLayout.gameObject.SetActive(true);

            // A supplied goal overrides tutGoalNum; with null the value already set is kept.
            if (goal != null)
            {
                tutGoalNum = (int)goal;
            }
            tutStepNum = 0;
            // An out-of-range goal only logs an error, and the HUD title is left as it was.
            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
            {
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum]);
            }
            else
            {
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }

            // Must follow the step reset, because TextSetup indexes the hint strings with
            // tutStepNum.
            TextSetup();

            // Kept in tutStepIEumerator so the next TutorialGoalStart can stop it.
            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);

            // Resets time to normal speed, since a pause may have set it to 0.
            TimeScaleControl(1f);
            // Every goal starts with game input off; only the steps that call AllowGameInput(true)
            // let the player move fish.
            AllowGameInput(false);
            EnableInput(InputGroupType.hud);

            // A goal started from a window arrives with commonUI input off; step 0 of every goal
            // enables it again once the step script runs.
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }

        /// <summary>
        /// Tutorials the step setup.
        /// </summary>
        /// <returns>The step setup.</returns>
        public IEnumerator TutorialStepSetup()
        {
            // Everything a step does begins only after the end of the frame in which the coroutine
            // was started.
            yield return new WaitForEndOfFrame();
            // Each step either shows the continue button after a delay, so the next NextStep comes
            // from that button, or enables game input, so NextStep comes from an accepted move in
            // TapDetect, RotateAction, CheckCanBeginDrag or SwitchFishGroupPos.
            switch (tutGoalNum)
            {
                // Goal 0 has steps 0 to 12 on a three-cell board of shift, shift and rotate
                // groups.
                case 0:
                    switch (tutStepNum)
                    {
                        // The continue button is hidden for one second after the dialog opens so
                        // it cannot be pressed at once.
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Builds the goal's board; later steps read its cell positions and groups
                        // by index, so they depend on this step having run.
                        case 1:
                            TutorialGameObjecSetup1();
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Places a blinking border beside each of the first two cells, shifted
                        // 1.75 world units to the right of each cell's position.
                        case 2:
                            Vector2 targetPos1 = gridPresenter.totalGridList[0].transform.position;
                            targetPos1.x += 1.75f;
                            RectTransform hintRect1 = ui.CreateBlinkingBorder(CommonCamera.instance.camera, targetPos1, new Vector2(250, 325), ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect1);

                            Vector2 targetPos2 = gridPresenter.totalGridList[1].transform.position;
                            targetPos2.x += 1.75f;
                            hintRect1 = ui.CreateBlinkingBorder(CommonCamera.instance.camera, targetPos2, new Vector2(250, 325), ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect1);
                            yield return new WaitForSeconds(2.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Highlights the left side of cell 0 and the right side of cell 1, 1.5
                        // world units from each centre, with 120 by 200 areas.
                        case 3:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            RectTransform hintRect2 = null;
                            targetPos1 = gridPresenter.totalGridList[0].transform.position;
                            targetPos1.x -= 1.5f;
                            targetPos2 = gridPresenter.totalGridList[1].transform.position;
                            targetPos2.x += 1.5f;
                            Vector2 targetSize = new Vector2(120f, 200f);

                            // Positions and sizes are parallel arrays: the first position is
                            // paired with the first size and so on.
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[2] { targetPos1, targetPos2 }, new Vector2[2] { targetSize, targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // The type-icon blink of group 0 started here is switched off again at the
                        // start of step 5.
                        case 4:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            hintRect2 = null;
                            targetPos1 = gridPresenter.totalGridList[0].transform.position;
                            targetSize = new Vector2(160f, 160f);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            fishGroupPresenter.totalFishGroupList[0].BlinkTypeIcon(true);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // No continue button: game input is on and the step advances only when
                        // group 0 is dragged onto a shift or free group and swapped, the one move
                        // CheckTutCanDrag accepts at step 5.
                        case 5:
                            ClearShownTutorialHints();
                            fishGroupPresenter.totalFishGroupList[0].BlinkTypeIcon(false);
                            hintRect2 = Instantiate(tutDataModel.tutorialHintsPrefabArray[2], ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            AllowGameInput(true);

                            break;
                        // Highlights a 240 by 240 area 1.8 units right of cell 0.
                        case 6:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            hintRect2 = null;
                            targetPos1 = gridPresenter.totalGridList[0].transform.position;
                            targetPos1.x += 1.8f;
                            targetSize = new Vector2(240f, 240f);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Highlights the right side of cells 1 and 2, 1.5 units from each centre.
                        case 7:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            hintRect2 = null;
                            targetPos1 = gridPresenter.totalGridList[1].transform.position;
                            targetPos1.x += 1.5f;
                            targetPos2 = gridPresenter.totalGridList[2].transform.position;
                            targetPos2.x += 1.5f;
                            targetSize = new Vector2(120f, 200f);

                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[2] { targetPos1, targetPos2 }, new Vector2[2] { targetSize, targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // The blink of group 2 is switched off again at the start of step 9.
                        case 8:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            hintRect2 = null;
                            targetPos1 = gridPresenter.totalGridList[2].transform.position;
                            targetSize = new Vector2(160f, 160f);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            fishGroupPresenter.totalFishGroupList[2].BlinkTypeIcon(true);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // The click hand marks cell 2, and tapping the rotate group there is the
                        // move CheckTutCanTap accepts at steps 9 and 10, which then advances
                        // through RotateAction.
                        case 9:
                            ClearShownTutorialHints();
                            fishGroupPresenter.totalFishGroupList[2].BlinkTypeIcon(false);
                            targetPos1 = gridPresenter.totalGridList[2].transform.position;

                            RectTransform hintRect4 = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect4);
                            AllowGameInput(true);
                            break;
                        // Repeats the tap prompt of step 9 after a half-second pause, with game
                        // input on again.
                        case 10:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            targetPos1 = gridPresenter.totalGridList[2].transform.position;
                            hintRect4 = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect4);
                            AllowGameInput(true);
                            break;
                        // Highlights both sides of cell 1, 1.8 units left and right of its centre.
                        case 11:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            hintRect2 = null;

                            targetPos1 = gridPresenter.totalGridList[1].transform.position;
                            targetPos1.x -= 1.8f;
                            targetPos2 = gridPresenter.totalGridList[1].transform.position;
                            targetPos2.x += 1.8f;
                            targetSize = new Vector2(240f, 240f);

                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[2] { targetPos1, targetPos2 }, new Vector2[2] { targetSize, targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Final step: HUD input is off while all groups disappear, the board is
                        // destroyed, and the finish animation plays; the continue button shown at
                        // the end leads NextStep to FinishTutPart.
                        case 12:
                            ClearShownTutorialHints();
                            DisableInput(InputGroupType.hud);
                            yield return new WaitForSeconds(1f);

                            bool finishFishGroupAnim = false;
                            bool finishFishAnim = false;

                            // Listeners are cleared before the flags are hooked up, so callbacks
                            // left by an earlier goal do not set these locals.
                            fishGroupPresenter.onFishGroupsDisappearEnd.RemoveAllListeners();
                            fishGroupPresenter.onFishGroupsDisappearEnd.AddListener(() =>
                            {
                                finishFishGroupAnim = true;
                            });

                            fishGroupPresenter.onFishDisappearEnd.RemoveAllListeners();
                            fishGroupPresenter.onFishDisappearEnd.AddListener(() =>
                            {
                                finishFishAnim = true;
                            });
                            fishGroupPresenter.DisappearAllFishGroups(true);
                            GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.fishDisappearSound);

                            // Continues only after both the group and the fish disappear events
                            // have fired; if either never fires, the step stays here.
                            yield return new WaitUntil(() => finishFishGroupAnim && finishFishAnim);

                            // The board is destroyed only once both disappear animations have
                            // reported their end.
                            ClearAllTutorialObjects();
                            yield return new WaitForSeconds(0.5f);

                            // Kept in tutFinishTickIEnumerator so TutorialGoalStart can stop it if
                            // another goal is started meanwhile.
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            EnableInput(InputGroupType.hud);

                            ui.TutorialContinueBtnActive(true);
                            break;
                    }

                    break;
                // Goal 1 has steps 0 to 8 on a three-cell board of free, shift and rotate groups.
                case 1:
                    switch (tutStepNum)
                    {
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            TutorialGameObjecSetup2();
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Step 2 pairs a wide area below cell 0 (200 by 120) with a tall area
                        // right of cell 1 (120 by 200), so the two sizes differ by entry.
                        case 2:
                            yield return new WaitForSeconds(0.5f);

                            RectTransform hintRect2 = null;
                            Vector3 targetPos1 = gridPresenter.totalGridList[0].transform.position;
                            targetPos1.y -= 1.5f;
                            Vector3 targetPos2 = gridPresenter.totalGridList[1].transform.position;
                            targetPos2.x += 1.5f;
                            Vector2 targetSize = new Vector2(200, 120f);

                            Vector2 targetSize2 = new Vector2(120, 200f);

                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[2] { targetPos1, targetPos2 }, new Vector2[2] { targetSize, targetSize2 }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Highlights above cell 0 and below cell 2, 1.5 units from each centre.
                        case 3:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            hintRect2 = null;
                            targetPos1 = gridPresenter.totalGridList[0].transform.position;
                            targetPos1.y += 1.5f;
                            targetPos2 = gridPresenter.totalGridList[2].transform.position;
                            targetPos2.y -= 1.5f;
                            targetSize = new Vector2(200, 120f);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[2] { targetPos1, targetPos2 }, new Vector2[2] { targetSize, targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 4:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            hintRect2 = null;
                            targetPos1 = gridPresenter.totalGridList[0].transform.position;
                            targetSize = new Vector2(160f, 160f);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            fishGroupPresenter.totalFishGroupList[0].BlinkTypeIcon(true);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Waits for group 0 to be dragged; group 1 is the only shift or free
                        // target, so an accepted step-5 move always swaps groups 0 and 1.
                        case 5:
                            ClearShownTutorialHints();
                            fishGroupPresenter.totalFishGroupList[0].BlinkTypeIcon(false);
                            RectTransform hintRect1 = Instantiate(tutDataModel.tutorialHintsPrefabArray[2], ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect1);
                            AllowGameInput(true);
                            break;
                        // The hand marks cell 1 because group 0 sits there after the step-5 swap,
                        // and CheckTutCanTap accepts group 0 at step 6.
                        case 6:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            targetPos1 = gridPresenter.totalGridList[1].transform.position;
                            RectTransform hintRect4 = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect4);
                            AllowGameInput(true);
                            break;
                        case 7:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            // Tapping the rotate group in cell 2 is the move accepted at step 7.
                            targetPos1 = gridPresenter.totalGridList[2].transform.position;
                            hintRect4 = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect4);
                            AllowGameInput(true);
                            break;
                        // Same closing sequence as the last step of goal 0; NextStep at step 8
                        // finishes the goal.
                        case 8:
                            ClearShownTutorialHints();
                            DisableInput(InputGroupType.hud);
                            yield return new WaitForSeconds(1f);

                            bool finishFishGroupAnim = false;
                            bool finishFishAnim = false;

                            fishGroupPresenter.onFishGroupsDisappearEnd.RemoveAllListeners();
                            fishGroupPresenter.onFishGroupsDisappearEnd.AddListener(() =>
                            {
                                finishFishGroupAnim = true;
                            });

                            fishGroupPresenter.onFishDisappearEnd.RemoveAllListeners();
                            fishGroupPresenter.onFishDisappearEnd.AddListener(() =>
                            {
                                finishFishAnim = true;
                            });
                            fishGroupPresenter.DisappearAllFishGroups(true);
                            GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.fishDisappearSound);

                            yield return new WaitUntil(() => finishFishGroupAnim && finishFishAnim);

                            ClearAllTutorialObjects();
                            yield return new WaitForSeconds(0.5f);

                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            EnableInput(InputGroupType.hud);

                            ui.TutorialContinueBtnActive(true);
                            break;
                    }

                    break;
                // Goal 2 has steps 0 to 8 on a two-cell board: a locked group in cell 0 and a free
                // group in cell 1.
                case 2:
                    switch (tutStepNum)
                    {
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            TutorialGameObjecSetup3();
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Highlights cell 0 and blinks the type icon of the locked group; step 3
                        // turns the blink off.
                        case 2:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            RectTransform hintRect2 = null;
                            Vector3 targetPos1 = gridPresenter.totalGridList[0].transform.position;
                            Vector2 targetSize = new Vector2(160f, 160f);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            fishGroupPresenter.totalFishGroupList[0].BlinkTypeIcon(true);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 3:
                            ClearShownTutorialHints();
                            fishGroupPresenter.totalFishGroupList[0].BlinkTypeIcon(false);
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Tapping the locked group is accepted at step 4: TapDetect plays the
                        // wrong-action feedback and then advances the step itself.
                        case 4:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            targetPos1 = gridPresenter.totalGridList[0].transform.position;
                            RectTransform hintRect4 = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect4);
                            AllowGameInput(true);
                            break;
                        // Trying to drag the locked group is accepted at step 5: CheckCanBeginDrag
                        // plays the wrong-action feedback and advances the step.
                        case 5:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            RectTransform hintRect1 = Instantiate(tutDataModel.tutorialHintsPrefabArray[4], ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect1);
                            AllowGameInput(true);
                            break;
                        case 6:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1.0f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Tapping the free group in cell 1 is accepted at step 7 and rotates it
                        // through RotateAction.
                        case 7:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.5f);

                            targetPos1 = gridPresenter.totalGridList[1].transform.position;
                            hintRect4 = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect4);
                            AllowGameInput(true);
                            break;
                        // Same closing sequence as the other goals; NextStep at step 8 finishes
                        // the goal.
                        case 8:
                            ClearShownTutorialHints();
                            DisableInput(InputGroupType.hud);
                            yield return new WaitForSeconds(1f);

                            bool finishFishGroupAnim = false;
                            bool finishFishAnim = false;

                            fishGroupPresenter.onFishGroupsDisappearEnd.RemoveAllListeners();
                            fishGroupPresenter.onFishGroupsDisappearEnd.AddListener(() =>
                            {
                                finishFishGroupAnim = true;
                            });

                            fishGroupPresenter.onFishDisappearEnd.RemoveAllListeners();
                            fishGroupPresenter.onFishDisappearEnd.AddListener(() =>
                            {
                                finishFishAnim = true;
                            });
                            fishGroupPresenter.DisappearAllFishGroups(true);
                            GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.fishDisappearSound);

                            yield return new WaitUntil(() => finishFishGroupAnim && finishFishAnim);

                            ClearAllTutorialObjects();
                            yield return new WaitForSeconds(0.5f);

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
        /// Nexts the step.
        /// </summary>
        public void NextStep()
        {
            // A goal outside 0 to 2, including -1 before any goal is chosen, falls to the default
            // case and nothing happens.
            switch (tutGoalNum)
            {
                case 0:
                    // Step 12 is the last step of goal 0; its continue press closes the dialog and
                    // finishes the goal instead of advancing.
                    if (tutStepNum == 12)
                    {
                        ui.TutorialDialogActive(false);
                        FinishTutPart(0);
                    }
                    else
                    {
                        // TutorialNextStep is called before the step number changes.
                        ui.TutorialNextStep();

                        // The step number is raised before TextSetup and the new step script, both
                        // of which read it.
                        tutStepNum++;
                        TextSetup();

                        tutStepIEumerator = TutorialStepSetup();
                        StartCoroutine(tutStepIEumerator);
                    }
                    break;
                case 1:
                    // Goals 1 and 2 both end at step 8.
                    if (tutStepNum == 8)
                    {
                        ui.TutorialDialogActive(false);
                        FinishTutPart(1);
                    }
                    else
                    {
                        ui.TutorialNextStep();

                        tutStepNum++;
                        TextSetup();

                        tutStepIEumerator = TutorialStepSetup();
                        StartCoroutine(tutStepIEumerator);
                    }
                    break;
                case 2:
                    if (tutStepNum == 8)
                    {
                        ui.TutorialDialogActive(false);
                        FinishTutPart(2);
                    }
                    else
                    {
                        ui.TutorialNextStep();

                        tutStepNum++;
                        TextSetup();

                        tutStepIEumerator = TutorialStepSetup();
                        StartCoroutine(tutStepIEumerator);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Texts the setup.
        /// </summary>
        private void TextSetup()
        {
            // Shows hintTxt[tutStepNum] for the current goal and a counter built from the step
            // plus one and the number of hint strings, so step 4 of a goal with 9 strings reads 5
            // / 9. Each goal needs at least as many hint strings as it has steps: 13, 9 and 9.
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum],
                                 "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }
        #endregion

        #region ---Controlling The Game---

        /// <summary>
        /// Allows the game input.
        /// </summary>
        /// <param name="allow">If set to <c>true</c> allow.</param>
        private void AllowGameInput(bool allow)
        {
            // Every step script calls this with true when it needs a move from the player, and
            // accepted moves call it with false before advancing.
            if (allow)
            {
                EnableInput(InputGroupType.game);
            }
            else
            {
                DisableInput(InputGroupType.game);
            }
            // Recorded so _ResumeTutorial can restore game input only for a step that had it.
            stepNeedGameInput = allow;
        }

        /// <summary>
        /// Adds the tutorial hints to list.
        /// </summary>
        /// <param name="theObject">The object.</param>
        private void AddTutorialHintsToList(RectTransform theObject)
        {
            // Hints in this list are hidden and shown by pause and resume, and destroyed by
            // ClearShownTutorialHints.
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// Clears the shown tutorial hints.
        /// </summary>
        private void ClearShownTutorialHints()
        {
            // Walks backwards so RemoveAt does not shift entries still to be visited.
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                var _theObject = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(_theObject);
            }

            // Also destroys every remaining child of the hint parent, including hints created
            // there but never added to the list.
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Clears all tutorial objects.
        /// </summary>
        private void ClearAllTutorialObjects()
        {
            // Walks the layout's children from last to first and removes the same index from
            // totalGridList, so it relies on that list holding the cells in the same order and
            // number as the layout's children.
            for (int i = gridLayout.transform.childCount - 1; i >= 0; i--)
            {
                gridPresenter.totalGridList.RemoveAt(i);
                Destroy(gridLayout.transform.GetChild(i).gameObject);
            }
            // The used cells and group list are replaced with empty lists rather than trimmed.
            gridPresenter.usedGridList = new List<GridView>();
            fishGroupPresenter.totalFishGroupList = new List<FishGroupView>();

            // With an empty array, later InputControlArrayEnable calls touch no triggers until a
            // new board is built.
            eventTriggerArray = new EventTrigger[0];
        }

        /// <summary>
        /// Shows the shown tutorial hints.
        /// </summary>
        /// <param name="isShow">If set to <c>true</c> is show.</param>
        private void ShowShownTutorialHints(bool isShow)
        {
            // Only toggles visibility; the hints stay in the list so resume can show them again.
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
            }
        }

        /// <summary>
        /// Shows all tutorial objects.
        /// </summary>
        /// <param name="isShow">If set to <c>true</c> is show.</param>
        private void ShowAllTutorialObjects(bool isShow)
        {
            // Hiding runs in the reverse order of showing: on hide each fish and then its group
            // save their animation state before the group is deactivated and the grid hidden last;
            // on show the grid is activated first, then each group is activated before its own and
            // its fishes' states are loaded.
            if (isShow)
            {
                gridLayout.gameObject.SetActive(true);
            }

            for (int i = 0; i < fishGroupPresenter.totalFishGroupList.Count; i++)
            {
                if (!isShow)
                {
                    for (int j = 0; j < fishGroupPresenter.totalFishGroupList[i].fish.Count; j++)
                    {
                        fishGroupPresenter.totalFishGroupList[i].fish[j].SaveAnimState();
                    }
                    fishGroupPresenter.totalFishGroupList[i].SaveAnimState();
                    fishGroupPresenter.totalFishGroupList[i].gameObject.SetActive(false);
                }
                else
                {
                    fishGroupPresenter.totalFishGroupList[i].gameObject.SetActive(true);
                    fishGroupPresenter.totalFishGroupList[i].LoadAnimState();
                    for (int j = 0; j < fishGroupPresenter.totalFishGroupList[i].fish.Count; j++)
                    {
                        fishGroupPresenter.totalFishGroupList[i].fish[j].LoadAnimState();
                    }
                }
            }

            if (!isShow)
            {
                gridLayout.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Finishs the tut part.
        /// </summary>
        /// <param name="part">Part number.</param>
        private void FinishTutPart(int part)
        {
            // Every chapter before index tutGoalNum still at -1 is set to 0 in memory only; for
            // example tutGoalNum 2 and progress [-1, 0, 0] give [0, 0, 0]. Uploading happens
            // later, if GoalStateSetup raises an entry.
            for (int i = 0; i < tutGoalNum; i++)
            {
                if (tutDataModel.tutorialProgress[i] < 0)
                {
                    tutDataModel.tutorialProgress[i] = 0;
                }
            }

            // With finished set, the progress window's goal states count the just-finished goal
            // and offer the next goal or the finish window.
            StartCoroutine(SetupProgressWindow(part, true));
        }

        /// <summary>
        /// Pauses the tutorial.
        /// </summary>
        private void PauseTutorial(GameCommonUI.TutorialWindowType _type)
        {
            // Freezes the tutorial: all three input groups go off, time scale drops to 0, the
            // dialog, hints and board are hidden, and only then is the chosen window opened.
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
                case GameCommonUI.TutorialWindowType.progressWindow:
                    // Opens the progress window in its unfinished form, with resume and leave
                    // buttons, for the goal in progress.
                    StartCoroutine(SetupProgressWindow(tutGoalNum, false, true));
                    break;
                case GameCommonUI.TutorialWindowType.skipWindow:
                    StartCoroutine(SetupSkipWindow());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resumes the tutorial.
        /// </summary>
        private void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// _s the resume tutorial.
        /// </summary>
        /// <returns>The resume tutorial.</returns>
        private IEnumerator _ResumeTutorial()
        {
            // commonUI input goes off first so the window's buttons cannot fire again while it
            // animates out.
            DisableInput(InputGroupType.commonUI);
            bool finishAnim = false;
            // The listener is replaced so only this resume reacts to the window leaving; the wait
            // below ends when it fires.
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });
            ui.ResumeTutorial();

            yield return new WaitUntil(() => finishAnim);

            // Restores everything PauseTutorial hid, then input: commonUI and hud always, game
            // input only when the paused step had it.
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

        /// <summary>
        /// Setups the progress window.
        /// </summary>
        /// <returns>The progress window.</returns>
        private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            // Builds the progress window data, opens it, and enables commonUI input only once the
            // window is in place.
            if (playHUDAnim)
            {
                ui.hud.PlayHUDAnim("out");
            }
            // HUD input stays off while a window is open; step setups or resume turn it on again.
            DisableInput(InputGroupType.hud);
            TutorialWindowDataClass _data = new TutorialWindowDataClass();
            _data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            // Runs before the counts below because it can raise tutorialProgress by one for the
            // current part, so the progress text already includes that goal.
            _data.goalStates = GoalStateSetup(currentPart, finished);
            _data.progressList = tutDataModel.tutorialProgress;
            _data.totalList = GameGM.instance.tutorialDataModel.totalList;
            _data.place = ui.tutorWindowList[0].layoutGroupParent;
            _data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;

            // Sums finished goals across chapters 0 to availableTutBigChapter, skipping -1 and 0
            // entries; progress [3, 1, -1] with availableTutBigChapter 1 gives 4, shown against
            // goalsCount, for example 4 / 6.
            int count = 0;
            for (int n = 0; n < availableTutBigChapter + 1; n++)
            {
                if (tutDataModel.tutorialProgress[n] >= 1)
                {
                    count += tutDataModel.tutorialProgress[n];
                }
            }

            _data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + count.ToString()
                                + " / " + goalsCount.ToString() + "</color></size>";
            _data.currentGoal = currentPart;
            _data.bigChapterCount = availableTutBigChapter + 1;

            // The play button starts any listed goal through TutorialGoalStartFromWindow.
            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // A finished goal offers leave or the next goal while its chapter is incomplete, and
            // otherwise only a button to the finish window; an unfinished one offers leave,
            // through the leave window, or resume.
            if (finished)
            {
                // Reads tutorialProgress and totalList at index tutGoalNum, after GoalStateSetup
                // above may already have raised that entry.
                if (tutDataModel.tutorialProgress[tutGoalNum] < tutDataModel.totalList[tutGoalNum])
                {
                    _data.leftAction = ExitEngine;
                    _data.leftString = "離開";
                    _data.rightAction = () =>
                    {
                        ui.CloseActiveWindow();
                        // The final step already destroyed the board, so the next goal starts on
                        // an empty grid and builds its own at step 1.
                        TutorialGoalStart(currentPart + 1);
                    };
                    _data.rightString = "下一項教學";
                }
                else
                {
                    // Moves from the progress window to the finish window.
                    _data.rightAction = ProgressWindowToFinishWindow;
                    _data.rightString = "按此繼續";
                }
            }
            else
            {
                // Leaving from a pause goes through a confirmation window instead of exiting
                // directly.
                _data.leftAction = SwitchWindowToLeaveWindow;
                _data.leftString = "離開";
                _data.rightAction = () => ResumeTutorial();
                _data.rightString = "繼續教學";
            }

            // Waits for the window setup coroutine before re-enabling commonUI input.
            yield return StartCoroutine(ui.SetupProgressWindow(_data));

            EnableInput(InputGroupType.commonUI);
        }

        private IEnumerator SetupFinishWindow()
        {
            // Builds the end-of-tutorial window, listing every unlocked chapter's goals with no
            // part marked as current.
            TutorialWindowDataClass _data = new TutorialWindowDataClass();
            _data.scrollStringArray = tutDataModel.tutorialTitles;
            // Without a current part, GoalStateSetup raises no progress, so opening this window
            // never uploads.
            _data.goalStates = GoalStateSetup(null);
            _data.progressList = tutDataModel.tutorialProgress;
            _data.totalList = tutDataModel.totalList;
            _data.place = ui.tutorWindowList[1].layoutGroupParent;
            _data.bigChapterCount = availableTutBigChapter + 1;

            // allFinish becomes true only when the loop reaches availableTutBigChapter without
            // finding a chapter short of its total; progress [3, 2] with totals [3, 3] breaks at
            // chapter 1 and leaves it false.
            bool allFinish = false;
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
                _data.progressTxt = "此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
            }
            else
            {
                _data.progressTxt = "此遊戲的互動教學尚未完成。\n你可點選「教學」或「重溫」以進行該教學部份";
            }

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // The left button exits the engine and the right leaves the tutorial for the game.
            _data.leftAction = ExitEngine;
            _data.leftString = "離開";
            _data.rightAction = LeaveTutToGameFromFinishWindow;
            _data.rightString = "開始遊戲";

            // Waits for the window setup before enabling commonUI input.
            yield return StartCoroutine(ui.FinishWindowSetup(_data));
            EnableInput(InputGroupType.commonUI);
        }

        private IEnumerator SetupSkipWindow()
        {
            // Opening waits until the end of the current frame.
            yield return new WaitForEndOfFrame();
            // Builds the skip window data with LeaveTutToGameFromSkipPopUp and ResumeTutorial as
            // its two actions.
            TutorialWindowDataClass _data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp,
                                                              ResumeTutorial);
            yield return StartCoroutine(ui.SetupSkipTutWindow(_data));

            EnableInput(InputGroupType.commonUI);
        }

        private IEnumerator SetupLeaveWindow()
        {
            // Opening waits until the end of the current frame.
            yield return new WaitForEndOfFrame();
            // Builds the leave window data with ExitEngine and a return to the unfinished progress
            // window of the current goal as its actions.
            TutorialWindowDataClass _data = LeaveWindowSetting(ExitEngine,
                                                               () => SwitchWindowToProgressWindow(tutGoalNum, false));
            yield return StartCoroutine(ui.SetupLeaveTutWindow(_data));
            EnableInput(InputGroupType.commonUI);
        }

        private GameCommonUI.TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null,
                                                                    bool setupForFinishedTutorial = false)
        {
            // One state per goal across all unlocked chapters, with goals numbered globally:
            // chapter 0's goals first, then chapter 1's, and so on.
            GameCommonUI.TutorialGoalStateType[] _goalStates = new GameCommonUI.TutorialGoalStateType[goalsCount];
            int bigChapter = 0;
            bool waitForUpdate = false;
            // For each global goal, the chapter is found by subtracting chapter totals, the
            // chapter's start offset is summed into tmpPartProgress, and the chapter's finished
            // count is compared with the goal's local index: more means finished, equal means
            // notFinished, less means notOpened.
            for (int goal = 0; goal < goalsCount; goal++)
            {
                int currentGoal = goal;

                // With totals [3, 3], goal 4 subtracts 3 and stops at chapter 1, where the
                // remainder 1 is below the total.
                for (int i = 0; i < availableTutBigChapter + 1; i++)
                {
                    if (currentGoal >= tutDataModel.totalList[i])
                    {
                        currentGoal -= tutDataModel.totalList[i];
                    }
                    else
                    {
                        bigChapter = i;
                        break;
                    }
                }
                // Both branches below add the same totals, so tmpPartProgress is the global index
                // of the chapter's first goal either way.
                int tmpPartProgress = 0;
                if (_currentPart != null && goal == _currentPart)
                {
                    for (int i = 0; i < bigChapter; i++)
                    {
                        tmpPartProgress += tutDataModel.totalList[i];
                    }
                }
                else
                {
                    for (int i = 0; i < bigChapter; i++)
                    {
                        tmpPartProgress += tutDataModel.totalList[i];
                    }
                }

                // Worked case with totals [3, 3], progress [3, 1] and current part 4: goals 0 to 3
                // are finished, goal 4 raises chapter 1 to 2 and becomes waitForFinishAnim, and
                // goal 5 then equals 2 but shows notOpened because an update is pending.
                if (setupForFinishedTutorial)
                {
                    // When finishing, the current goal counts if the chapter's finished count has
                    // not yet passed its local index.
                    if (_currentPart != null && goal == _currentPart &&
                        tutDataModel.tutorialProgress[bigChapter] < ((int)_currentPart - tmpPartProgress + 1))
                    {
                        tutDataModel.tutorialProgress[bigChapter]++;
                        _goalStates[goal] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
                        waitForUpdate = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > goal - tmpPartProgress)
                    {
                        _goalStates[goal] = GameCommonUI.TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == goal - tmpPartProgress && !waitForUpdate)
                    {
                        _goalStates[goal] = GameCommonUI.TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        _goalStates[goal] = GameCommonUI.TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // Without the finished flag the threshold is one lower, so the current part is
                    // raised only when the chapter's count is below its local index.
                    if (_currentPart != null && goal == _currentPart &&
                        tutDataModel.tutorialProgress[bigChapter] < ((int)_currentPart - tmpPartProgress))
                    {
                        tutDataModel.tutorialProgress[bigChapter]++;
                        _goalStates[goal] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
                        waitForUpdate = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > goal - tmpPartProgress)
                    {
                        _goalStates[goal] = GameCommonUI.TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == goal - tmpPartProgress)
                    {
                        _goalStates[goal] = GameCommonUI.TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        _goalStates[goal] = GameCommonUI.TutorialGoalStateType.notOpened;
                    }
                }
            }
            // Uploads the list only when a goal was raised during this call.
            if (waitForUpdate && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }
            return _goalStates;
        }

        private void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        private IEnumerator _ProgressWindowToFinishWindow()
        {
            // commonUI input goes off before the windows switch so no button fires mid-transition.
            DisableInput(InputGroupType.commonUI);
            ui.ProgressWindowToFinishWindow();
            // A real-time wait, unaffected by Unity's time scale, so it still elapses when time
            // has been scaled to 0.
            yield return new WaitForSecondsRealtime(0.8f);
            StartCoroutine(SetupFinishWindow());
        }

        private void SwitchWindowToLeaveWindow()
        {
            StartCoroutine(_SwitchWindowToLeaveWindow());
        }

        private IEnumerator _SwitchWindowToLeaveWindow()
        {
            // Same pattern as the finish-window switch: input off, switch animation, real-time
            // wait, then the leave window.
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
            // Used by the leave window to go back to the progress window.
            DisableInput(InputGroupType.commonUI);
            ui.SwitchWindowToProgressWindow();
            yield return new WaitForSecondsRealtime(0.8f);
            // The HUD already animated out when the first window opened, so the progress window is
            // reopened without the HUD animation.
            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        private void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        private IEnumerator _ExitEngine()
        {
            // The exit animation gets half a second of real time before onEngineExit listeners are
            // invoked.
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

        private IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            // Both flags are set by listeners that replace any earlier ones, and each wait below
            // ends only when its event fires.
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });
            // Starts the window's exit; the wait below ends on onActiveTutorWindowOut.
            ui.StartGameFromFinishWindow();

            yield return new WaitUntil(() => finishAnim);
            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);

            // The restart popup must report its end before the tutorial is reset.
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            // GameReset stops this component's coroutines; the lines that follow contain no yield,
            // so they still run in this same call.
            GameReset();
            TimeScaleControl(1f);

            // onEngineSwitch listeners are invoked only after the scene is cleared and time runs
            // at normal speed.
            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        private void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }

        private IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            // Same sequence as leaving from the finish window, except the window is closed with
            // StartGameFromSkipPopUp.
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });
            ui.StartGameFromSkipPopUp();

            yield return new WaitUntil(() => finishAnim);
            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            // As in the finish-window path, the lines after GameReset have no yield and so
            // complete despite the coroutines being stopped.
            GameReset();
            TimeScaleControl(1f);

            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }


        #endregion

        #region ---Game Manipulation---

        private void GameReset()
        {
            // Particles go off and the board and hints are destroyed before every coroutine of
            // this component, step scripts included, is stopped.
            Debug.Log("Reset Game");
            backgroundPresenter.ParticlesActive(false);
            SceneClear();

            StopAllCoroutines();
        }

        private void SceneClear()
        {
            // The board is destroyed before the hints.
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        /// <summary>
        /// Taps the detect.
        /// </summary>
        /// <param name="fishGroup">Fish group.</param>
        public void TapDetect(bool touching, FishGroupView fishGroup, PointerEventData _data)
        {
            // Receives both pointer-down and pointer-up; touching tells them apart. Nothing
            // happens while game input is off.
            if (CheckInputEnabled(InputGroupType.game))
            {
                // A pointer-down while a touch is already in progress is ignored; a pointer-up is
                // always processed.
                if (!touching || !isTouching)
                {

                    // Any pointer-up clears isTouching, even one for a different group.
                    isTouching = touching;
                    if (touching)
                    {
                        touchingFishGroup = fishGroup;
                        // Touch start time and world position are recorded on the group itself.
                        fishGroup.startTouchTime = GameGM.instance.GetScaledGameTime();
                        fishGroup.startTouchPos = Camera.main.ScreenToWorldPoint(_data.position);
                    }
                    else
                    {
                        // A release counts only on the group that received the press; releasing
                        // over another group does nothing besides clearing isTouching.
                        if (touchingFishGroup == fishGroup)
                        {
                            float _timeInterval = GameGM.instance.GetScaledGameTime() - fishGroup.startTouchTime;
                            // A release after handled drag movement is not treated as a tap.
                            if (!isDragging)
                            {
                                // Rotate and free groups can be tapped; a tap the current step
                                // does not accept does nothing at all.
                                if (fishGroup.GetFishGroupType() == FishGroupType.rotate ||
                                    fishGroup.GetFishGroupType() == FishGroupType.free)
                                {
                                    // Matched highlights on this group's links are turned off
                                    // before the group starts to rotate.
                                    if (CheckTutCanTap(fishGroup))
                                    {
                                        ResetMatchedFishAnim(fishGroup);
                                        fishGroup.DropAnim();
                                        StartCoroutine(RotateAction(fishGroup));
                                    }
                                }
                                else
                                {
                                    // Shift and locked groups answer a tap with the wrong-action
                                    // animation and sound.
                                    fishGroup.WrongActionAnim();
                                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                                    // A tap on a locked group is still the expected move in goal 2
                                    // step 4, so it advances the step without any rotation.
                                    if (fishGroup.GetFishGroupType() == FishGroupType.locked)
                                    {
                                        if (CheckTutCanTap(fishGroup))
                                        {
                                            AllowGameInput(false);
                                            NextStep();
                                        }
                                    }
                                }
                            }
                            // Cleared only after RotateAction has started, since its first part
                            // reads touchingFishGroup.
                            touchingFishGroup = null;
                        }
                    }
                }
            }
        }

        private IEnumerator RotateAction(FishGroupView _view)
        {
            // Runs synchronously inside StartCoroutine up to its first yield, before TapDetect
            // clears touchingFishGroup, so touchingFishGroup here is still the tapped group; game
            // input goes off so no further move starts during the rotation.
            AllowGameInput(false);
            bool animEnd = false;
            // The listener is replaced so only this rotation sets animEnd.
            touchingFishGroup.onAfterAnim.RemoveAllListeners();
            touchingFishGroup.onAfterAnim.AddListener(() =>
            {
                animEnd = true;
            });
            touchingFishGroup.Rotate(true);
            GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);
            GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.pressObjectSound);

            // Waits for the group's onAfterAnim event before checking answers and advancing; game
            // input stays off until a later step turns it on.
            yield return new WaitUntil(() => animEnd);
            // The answer check is started before NextStep, so match highlights are evaluated on
            // the rotated board.
            StartCoroutine(_AnswerCheck(_view));
            NextStep();
        }

        /// <summary>
        /// Checks the can begin drag.
        /// </summary>
        /// <param name="fishGroup">Fish group.</param>
        private void CheckCanBeginDrag(PointerEventData _data, FishGroupView fishGroup)
        {
            // Only free and shift groups can be lifted, and only in a step that accepts dragging
            // that group.
            if (CheckInputEnabled(InputGroupType.game))
            {
                // Rotate and locked groups fall to the wrong-action branch below.
                if (fishGroup.GetFishGroupType() == FishGroupType.free ||
                    fishGroup.GetFishGroupType() == FishGroupType.shift)
                {
                    if (CheckTutCanDrag(fishGroup))
                    {
                        // The layout is disabled before the group is reparented under the grid
                        // container so it does not rearrange the cells while the group moves.
                        fishGroup.BeginDragAnim();
                        gridLayout.enabled = false;
                        fishGroup.parentToReturn = fishGroup.transform.parent;
                        // The group is reparented to the grid container and made the last sibling
                        // so that it draws above the other groups while dragged. parentToReturn
                        // records the group's parent before the move.
                        fishGroup.transform.SetParent(gridLayout.transform);
                        fishGroup.transform.SetAsLastSibling();

                        ResetMatchedFishAnim(fishGroup);
                    }
                }
                else
                {
                    // The attempted drag of a locked group is the expected move in goal 2 step 5,
                    // so it advances the step directly.
                    fishGroup.WrongActionAnim();
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                    if (fishGroup.GetFishGroupType() == FishGroupType.locked)
                    {
                        if (CheckTutCanDrag(fishGroup))
                        {
                            AllowGameInput(false);
                            NextStep();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the can drag.
        /// </summary>
        /// <param name="_data">Event data.</param>
        /// <param name="fishGroup">Fish group.</param>
        private void CheckCanDrag(PointerEventData _data, FishGroupView fishGroup)
        {
            // Sets isDragging on every drag event while game input is on, whatever the group type,
            // so the matching pointer-up is not treated as a tap.
            if (CheckInputEnabled(InputGroupType.game))
            {
                isDragging = true;

                // The group only follows the pointer when it is free or shift and the step accepts
                // dragging it.
                if (fishGroup.GetFishGroupType() == FishGroupType.free ||
                    fishGroup.GetFishGroupType() == FishGroupType.shift)
                {
                    if (CheckTutCanDrag(fishGroup))
                    {
                        fishGroup.Drag(_data);
                    }
                }
            }
        }

        /// <summary>
        /// Ends the drag.
        /// </summary>
        /// <param name="_data">Event data.</param>
        /// <param name="currentFishGroup">Current fish group.</param>
        /// <param name="_rect">Rect.</param>
        private void EndDrag(PointerEventData _data, FishGroupView currentFishGroup, RectTransform _rect)
        {
            // Clears the drag flag first, whatever the group type or step.
            isDragging = false;

            // Free and shift groups find the nearest used cell and either swap with its group or
            // return to their own cell.
            if (currentFishGroup.GetFishGroupType() == FishGroupType.free ||
                currentFishGroup.GetFishGroupType() == FishGroupType.shift)
            {
                if (CheckTutCanDrag(currentFishGroup))
                {
                    //********Fish Range Size --> Fish halfwidth equal to the distance that fish away from its gravity center********//
                    float _fishHalfRange = _rect.sizeDelta.x * currentFishGroup.transform.localScale.x / 2;
                    //********Fish Screen Scale and Percentage *********//
                    //********Scale and Percentage of width would be the same in both horizontal and vertical cases*********//
                    float _fishScreenScale = _fishHalfRange /
                        GameGM.instance.commonUI.GetComponent<RectTransform>().sizeDelta.x;

                    // The first used cell replaces this initial value on the first pass of the
                    // loop.
                    GridView _nearestGrid = new GridView();
                    float _originalDist = -1;
                    // Keeps the used cell whose centre is closest to the group's centre in
                    // viewport space; the Vector2 conversion drops the depth component.
                    for (int i = 0; i < gridPresenter.usedGridList.Count; i++)
                    {
                        if (i == 0)
                        {
                            _nearestGrid = gridPresenter.usedGridList[0]; ;
                        }
                        else
                        {
                            var _gridPos_i = Camera.main.WorldToViewportPoint(_nearestGrid.transform.position);
                            var _fishGroupPos = Camera.main.WorldToViewportPoint(currentFishGroup.transform.position);
                            var _gridPos_j = Camera.main.WorldToViewportPoint(gridPresenter.usedGridList[i].transform.position);

                            // After the loop this holds the distance to the chosen cell; with only
                            // one used cell no distance is computed and it stays -1, which is
                            // below the threshold.
                            _originalDist = Vector2.Distance(_gridPos_i, _fishGroupPos);
                            float _newDist = Vector2.Distance(_gridPos_j, _fishGroupPos);

                            if (_newDist < _originalDist)
                            {
                                _nearestGrid = gridPresenter.usedGridList[i];
                                _originalDist = _newDist;
                            }
                        }
                    }

                    // The threshold is half the group's scaled width as a share of the canvas
                    // width; a 300-wide rect at scale 1 on a 1080-wide canvas gives about 0.139,
                    // so a drop farther than that from any cell centre returns the group.
                    if (_originalDist > _fishScreenScale)
                    {
                        EndDragAction(_data, currentFishGroup, null);
                    }
                    else
                    {
                        // Dropping onto the group's own cell counts as having no destination.
                        if (_nearestGrid.fishGroupView == currentFishGroup)
                        {
                            EndDragAction(_data, currentFishGroup, null);
                        }
                        else
                        {
                            EndDragAction(_data, currentFishGroup, _nearestGrid.fishGroupView);
                        }
                    }
                }
            }
            else
            {
                // Other group types are not moved; they only play the drop animation when the step
                // accepts dragging them.
                if (CheckTutCanDrag(currentFishGroup))
                {
                    currentFishGroup.DropAnim();
                }
            }
        }

        /// <summary>
        /// Ends the drag action.
        /// </summary>
        /// <param name="_data">Event data.</param>
        /// <param name="dragging">Dragged fish group.</param>
        /// <param name="destination">Destination fish group.</param>
        private void EndDragAction(PointerEventData _data, FishGroupView dragging, FishGroupView destination)
        {
            // The group goes back under its saved parent and the layout is re-enabled before it is
            // moved to a cell.
            dragging.transform.SetParent(dragging.parentToReturn);
            gridLayout.enabled = true;

            // Only a free or shift destination can swap; other destinations send the dragged group
            // back and play their wrong-action animation.
            if (destination != null)
            {
                if (destination.GetFishGroupType() == FishGroupType.free ||
                    destination.GetFishGroupType() == FishGroupType.shift)
                {
                    SwitchFishGroupPos(dragging, destination, _data);
                }
                else
                {
                    BackToOriginalGrid(_data, dragging);
                    destination.WrongActionAnim();
                }
            }
            else
            {
                BackToOriginalGrid(_data, dragging);
            }
        }

        /// <summary>
        /// Backs the to original grid.
        /// </summary>
        /// <param name="draggingGroup">Dragging.</param>
        private void BackToOriginalGrid(PointerEventData _data, FishGroupView draggingGroup)
        {
            // The dragged group returns to the cell given by GetBelongingGridIndex; returning
            // never advances the step.
            Vector3 currentTouchPos = Camera.main.ScreenToWorldPoint(_data.position);

            // The drop animation and sound play only when the step accepts this drag.
            if (CheckTutCanDrag(draggingGroup))
            {
                draggingGroup.Shift(gridPresenter.totalGridList[draggingGroup.GetBelongingGridIndex()], true);
                draggingGroup.DropAnim();

                GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.dragEndSound);
            }
            else
            {
                draggingGroup.Shift(gridPresenter.totalGridList[draggingGroup.GetBelongingGridIndex()], false);
            }
            // Matches are re-evaluated even when the group only returned to its cell.
            StartCoroutine(_AnswerCheck(draggingGroup));
        }

        private void SwitchFishGroupPos(FishGroupView draggingGroup,
                                        FishGroupView destination,
                                        PointerEventData _data = null)
        {
            // Both cell indices are read before either cell is updated, so the swap uses the
            // positions the groups held at the drop; dragging group 0 from cell 0 onto group 1 in
            // cell 1 gives cell 0 to group 1 and cell 1 to group 0.
            int draggingGroupGridIndex = draggingGroup.GetBelongingGridIndex();
            int destinationGridIndex = destination.GetBelongingGridIndex();
            // The destination's matched highlights are cleared before it moves; the dragged
            // group's were cleared when the drag began.
            ResetMatchedFishAnim(destination);

            // The destination group goes into the dragged group's old cell first.
            gridPresenter.totalGridList[draggingGroupGridIndex].FishGroupUpdate(destination);
            destination.Shift(gridPresenter.totalGridList[draggingGroupGridIndex], false);

            gridPresenter.totalGridList[destinationGridIndex].FishGroupUpdate(draggingGroup);

            // An accepted swap plays the drop feedback, rechecks matches, turns game input off and
            // advances the step.
            if (CheckTutCanDrag(draggingGroup))
            {
                draggingGroup.Shift(gridPresenter.totalGridList[destinationGridIndex], true);
                draggingGroup.DropAnim();
                GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.dragEndSound);
                StartCoroutine(_AnswerCheck(draggingGroup));
                AllowGameInput(false);
                NextStep();
            }
            else
            {
                draggingGroup.Shift(gridPresenter.totalGridList[destinationGridIndex], false);
            }
        }

        private void ResetMatchedFishAnim(FishGroupView _view)
        {
            // Turns off the match animation on both fish of every currently matched link that
            // touches this group's cell; isMatch reflects the last CountMatchedConnectPoints call.
            for (int i = 0; i < connectPoints.Length; i++)
            {
                if (connectPoints[i].isMatch == true)
                {
                    for (int j = 0; j < connectPoints[i].gridIndex.Length; j++)
                    {
                        if (connectPoints[i].gridIndex[j] == _view.attr.belongingGridIndex)
                        {
                            // The modulo picks the other end of the link; with two ends, end 0
                            // pairs with 1 and end 1 with 0.
                            int nextPoint = (j + 1) % connectPoints[i].gridIndex.Length;
                            int nextFishIndex = connectPoints[i].fishIndex[nextPoint];
                            int thisFishIndex = connectPoints[i].fishIndex[j];

                            connectPoints[i].gridPair[nextPoint].fishGroupView.fish[nextFishIndex].PlayMatchAnim(false);
                            connectPoints[i].gridPair[j].fishGroupView.fish[thisFishIndex].PlayMatchAnim(false);
                        }
                    }
                }
            }
        }

        private void SetMatchedFishAnim(FishGroupView _view)
        {
            // Mirror of ResetMatchedFishAnim: lights both fish of each matched link touching this
            // group's cell.
            for (int i = 0; i < connectPoints.Length; i++)
            {
                if (connectPoints[i].isMatch == true)
                {
                    for (int j = 0; j < connectPoints[i].gridIndex.Length; j++)
                    {
                        if (connectPoints[i].gridIndex[j] == _view.attr.belongingGridIndex)
                        {
                            int nextPoint = (j + 1) % connectPoints[i].gridIndex.Length;
                            int nextFishIndex = connectPoints[i].fishIndex[nextPoint];
                            int thisFishIndex = connectPoints[i].fishIndex[j];

                            connectPoints[i].gridPair[j].fishGroupView.fish[thisFishIndex].PlayMatchAnim(true);

                            connectPoints[i].gridPair[nextPoint].fishGroupView.fish[nextFishIndex].PlayMatchAnim(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the current tutorial step allows dragging the fish group.
        /// </summary>
        /// <param name="_view">View.</param>
        /// <returns><c>true</c>, if the fish group may be dragged, <c>false</c> otherwise.</returns>
        private bool CheckTutCanDrag(FishGroupView _view)
        {
            // In all three goals only group 0 may be dragged, and only at step 5; any other goal
            // number refuses every drag.
            if (tutGoalNum == 0)
            {
                if (tutStepNum == 5 && _view == fishGroupPresenter.totalFishGroupList[0])
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (tutGoalNum == 1)
            {
                if (tutStepNum == 5 && _view == fishGroupPresenter.totalFishGroupList[0])
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (tutGoalNum == 2)
            {
                if (tutStepNum == 5 && _view == fishGroupPresenter.totalFishGroupList[0])
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private bool CheckTutCanTap(FishGroupView _view)
        {
            // Accepted taps: goal 0 group 2 at step 9 or 10, goal 1 group 0 at step 6 or group 2
            // at step 7, goal 2 group 0 at step 4 or group 1 at step 7; everything else returns
            // false.
            if (tutGoalNum == 0)
            {
                if (_view == fishGroupPresenter.totalFishGroupList[2])
                {
                    if (tutStepNum == 9 || tutStepNum == 10)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (tutGoalNum == 1)
            {
                if ((_view == fishGroupPresenter.totalFishGroupList[0] && tutStepNum == 6) ||
                    (_view == fishGroupPresenter.totalFishGroupList[2] && tutStepNum == 7))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (tutGoalNum == 2)
            {
                if ((_view == fishGroupPresenter.totalFishGroupList[0] && tutStepNum == 4) ||
                    (_view == fishGroupPresenter.totalFishGroupList[1] && tutStepNum == 7))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        private IEnumerator _AnswerCheck(FishGroupView _view, FishGroupView _view2 = null)
        {
            // The base CheckAnswer coroutine completes first, then every link's isMatch is
            // recomputed before any highlight is switched on.
            yield return StartCoroutine(CheckAnswer());
            int matchCount = CountMatchedConnectPoints();

            // Highlights are lit only for links touching the given groups, using the isMatch
            // values just computed.
            SetMatchedFishAnim(_view);

            if (_view2 != null)
            {
                SetMatchedFishAnim(_view2);
            }
        }

        private int CountMatchedConnectPoints()
        {
            // Recomputes isMatch for every link and returns how many match.
            int count = 0;
            for (int i = 0; i < connectPoints.Length; i++)
            {
                // Each link is always checked between its end 0 and end 1.
                int currentPoint = 0;
                int nextPoint = 1;

                // A link matches when both fish share colorId and differ in patternId. On goal 0's
                // board, link 0 compares fish 1 of cell 0 (color 1, pattern 2) with fish 3 of cell
                // 1 (color 3, pattern 1) and fails; with group 1 in cell 0 and group 0 in cell 1
                // it compares color 2 pattern 1 with color 2 pattern 2 and matches.
                if (CheckColorMatch(i, currentPoint, nextPoint) &&
                    CheckDifferentPattern(i, currentPoint, nextPoint))
                {
                    connectPoints[i].isMatch = true;
                    count++;
                }
                else
                {
                    connectPoints[i].isMatch = false;
                }
            }
            return count;
        }

        /// <summary>
        /// Checks the color match.
        /// </summary>
        /// <returns><c>true</c>, if color match was checked, <c>false</c> otherwise.</returns>
        /// <param name="currentConnectPointPair">Current connect point pair.</param>
        /// <param name="firstConnectPointPos">First connect point position.</param>
        /// <param name="secondConnectPointPos">Second connect point position.</param>
        private bool CheckColorMatch(int currentConnectPointPair, int firstConnectPointPos, int secondConnectPointPos)
        {
            // Follows the link to each end's cell, that cell's current group, and the fish at the
            // end's fishIndex, then compares their colorId.
            if (connectPoints[currentConnectPointPair].
                gridPair[firstConnectPointPos].
                fishGroupView.
                fish[connectPoints[currentConnectPointPair].fishIndex[firstConnectPointPos]].
                attr.
                colorId
                ==
                connectPoints[currentConnectPointPair].
                gridPair[secondConnectPointPos].
                fishGroupView.
                fish[connectPoints[currentConnectPointPair].fishIndex[secondConnectPointPos]].
                attr.
                colorId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the different pattern.
        /// </summary>
        /// <returns><c>true</c>, if different pattern was checked, <c>false</c> otherwise.</returns>
        /// <param name="currentConnectPointPair">Current connect point pair.</param>
        /// <param name="firstConnectPointPos">First connect point position.</param>
        /// <param name="secondConnectPointPos">Second connect point position.</param>
        private bool CheckDifferentPattern(int currentConnectPointPair, int firstConnectPointPos, int secondConnectPointPos)
        {
            // Same path as CheckColorMatch, but true when the patternId values differ.
            if (connectPoints[currentConnectPointPair].
                gridPair[firstConnectPointPos].
                fishGroupView.
                fish[connectPoints[currentConnectPointPair].fishIndex[firstConnectPointPos]].
                attr.
                patternId
                !=
                connectPoints[currentConnectPointPair].
                gridPair[secondConnectPointPos].
                fishGroupView.
                fish[connectPoints[currentConnectPointPair].fishIndex[secondConnectPointPos]].
                attr.
                patternId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region ---Specific Game---

        /// <summary>
        /// Tutorials the game object setup1.
        /// </summary>
        private void TutorialGameObjecSetup1()
        {
            // Builds goal 0's board: one row of three cells holding shift, shift and rotate groups
            // of four fish each, and two links joining fish 1 of the left cell to fish 3 of the
            // right cell for cells 0 and 1 and for cells 1 and 2.
            gridPresenter.totalGridList = new List<GridView>();
            gridPresenter.usedGridList = new List<GridView>();
            fishGroupPresenter.totalFishGroupList = new List<FishGroupView>();

            // The position array and the column count are both set to one row of three.
            gridPresenter.CreateGridPosArray(1, 3);
            gridLayout.constraintCount = 3;

            // Each cell is created from its row and column, then read back from gridPosArray at
            // those same indices and added to both the total and used lists.
            GridAttr _gridAttr = new GridAttr();
            _gridAttr.gridIndex = 0;
            _gridAttr.gridRowPosIndex = 0;
            _gridAttr.gridColumnPosIndex = 0;
            gridPresenter.CreateGrid(_gridAttr, gridLayout.transform);
            gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[0, 0]);
            gridPresenter.usedGridList.Add(gridPresenter.gridPosArray[0, 0]);

            // Called once, before the first group of this board is created.
            fishGroupPresenter.SetupFishGroupArrays(1, 2, 0, 0);

            FishGroupAttr _fishGroupAttr = new FishGroupAttr();
            _fishGroupAttr.belongingGridIndex = 0;
            _fishGroupAttr.fishGroupIndex = 0;
            _fishGroupAttr.fishGroupType = FishGroupType.shift;
            // The type index is the enum value cast to int.
            _fishGroupAttr.fishGroupTypeIndex = (int)_fishGroupAttr.fishGroupType;

            fishGroupPresenter.CreateFishGroup(
                _fishGroupAttr,
                gridPresenter.totalGridList[0]);

            // Fish are set up in index order 0 to 3; the links read fish 1 and fish 3.
            FishAttr _fishAttr = new FishAttr();
            _fishAttr.colorId = 5;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[0],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 1;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[1],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 5;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[2],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 2;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[3],
                _fishAttr);

            // Cell 1 follows the same create, read back and register pattern at column 1.
            _gridAttr = new GridAttr();
            _gridAttr.gridIndex = 1;
            _gridAttr.gridRowPosIndex = 0;
            _gridAttr.gridColumnPosIndex = 1;
            gridPresenter.CreateGrid(_gridAttr, gridLayout.transform);
            gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[0, 1]);
            gridPresenter.usedGridList.Add(gridPresenter.gridPosArray[0, 1]);

            _fishGroupAttr = new FishGroupAttr();
            _fishGroupAttr.belongingGridIndex = 1;
            _fishGroupAttr.fishGroupIndex = 1;
            _fishGroupAttr.fishGroupType = FishGroupType.shift;
            _fishGroupAttr.fishGroupTypeIndex = (int)_fishGroupAttr.fishGroupType;

            fishGroupPresenter.CreateFishGroup(
                _fishGroupAttr,
                gridPresenter.totalGridList[1]);

            _fishAttr = new FishAttr();
            _fishAttr.colorId = 5;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[0],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 2;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[1],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 5;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[2],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 3;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[3],
                _fishAttr);

            _gridAttr = new GridAttr();
            _gridAttr.gridIndex = 2;
            _gridAttr.gridRowPosIndex = 0;
            _gridAttr.gridColumnPosIndex = 2;
            gridPresenter.CreateGrid(_gridAttr, gridLayout.transform);
            gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[0, 2]);
            gridPresenter.usedGridList.Add(gridPresenter.gridPosArray[0, 2]);

            // Cell 2 holds the only rotate group, the one tapped at steps 9 and 10.
            _fishGroupAttr = new FishGroupAttr();
            _fishGroupAttr.belongingGridIndex = 2;
            _fishGroupAttr.fishGroupIndex = 2;
            _fishGroupAttr.fishGroupType = FishGroupType.rotate;
            _fishGroupAttr.fishGroupTypeIndex = (int)_fishGroupAttr.fishGroupType;

            fishGroupPresenter.CreateFishGroup(
                _fishGroupAttr,
                gridPresenter.totalGridList[2]);

            _fishAttr = new FishAttr();
            _fishAttr.colorId = 5;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[2].fish[0],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 1;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[2].fish[1],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 5;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[2].fish[2],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 0;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[2].fish[3],
                _fishAttr);

            // Links are rebuilt from scratch for this board, each starting unmatched.
            connectPoints = new ConnectionPoint[2];

            for (int i = 0; i < connectPoints.Length; i++)
            {
                connectPoints[i] = new ConnectionPoint();
                connectPoints[i].isMatch = false;
            }

            // Link 0 joins cell 0's fish 1 to cell 1's fish 3; both ends' arrays are filled at
            // indices 0 and 1.
            connectPoints[0].gridIndex[0] = 0;
            connectPoints[0].gridIndex[1] = 1;
            connectPoints[0].gridPair[0] = gridPresenter.totalGridList[0];
            connectPoints[0].gridPair[1] = gridPresenter.totalGridList[1];
            connectPoints[0].fishIndex[0] = 1;
            connectPoints[0].fishIndex[1] = 3;

            // Link 1 joins cell 1's fish 1 to cell 2's fish 3.
            connectPoints[1].gridIndex[0] = 1;
            connectPoints[1].gridIndex[1] = 2;
            connectPoints[1].gridPair[0] = gridPresenter.totalGridList[1];
            connectPoints[1].gridPair[1] = gridPresenter.totalGridList[2];
            connectPoints[1].fishIndex[0] = 1;
            connectPoints[1].fishIndex[1] = 3;

            // Runs last so the trigger array covers all three groups.
            SetupInputControlArray();
        }

        /// <summary>
        /// Tutorials the game object setup2.
        /// </summary>
        private void TutorialGameObjecSetup2()
        {
            // Builds goal 1's board with the same layout and links as goal 0, but with free, shift
            // and rotate groups and different fish.
            gridPresenter.totalGridList = new List<GridView>();
            gridPresenter.usedGridList = new List<GridView>();
            fishGroupPresenter.totalFishGroupList = new List<FishGroupView>();

            gridPresenter.CreateGridPosArray(1, 3);
            gridLayout.constraintCount = 3;

            GridAttr _gridAttr = new GridAttr();
            _gridAttr.gridIndex = 0;
            _gridAttr.gridRowPosIndex = 0;
            _gridAttr.gridColumnPosIndex = 0;
            gridPresenter.CreateGrid(_gridAttr, gridLayout.transform);
            gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[0, 0]);
            gridPresenter.usedGridList.Add(gridPresenter.gridPosArray[0, 0]);

            fishGroupPresenter.SetupFishGroupArrays(1, 1, 1, 0);

            FishGroupAttr _fishGroupAttr = new FishGroupAttr();
            _fishGroupAttr.belongingGridIndex = 0;
            _fishGroupAttr.fishGroupIndex = 0;
            // Group 0 is free here, so at step 5 it can be dragged onto the shift group in cell 1.
            _fishGroupAttr.fishGroupType = FishGroupType.free;
            _fishGroupAttr.fishGroupTypeIndex = (int)_fishGroupAttr.fishGroupType;

            fishGroupPresenter.CreateFishGroup(
                _fishGroupAttr,
                gridPresenter.totalGridList[0]);

            FishAttr _fishAttr = new FishAttr();
            _fishAttr.colorId = 3;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[0],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 1;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[1],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 2;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[2],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 6;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[3],
                _fishAttr);

            _gridAttr = new GridAttr();
            _gridAttr.gridIndex = 1;
            _gridAttr.gridRowPosIndex = 0;
            _gridAttr.gridColumnPosIndex = 1;
            gridPresenter.CreateGrid(_gridAttr, gridLayout.transform);
            gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[0, 1]);
            gridPresenter.usedGridList.Add(gridPresenter.gridPosArray[0, 1]);

            _fishGroupAttr = new FishGroupAttr();
            _fishGroupAttr.belongingGridIndex = 1;
            _fishGroupAttr.fishGroupIndex = 1;
            _fishGroupAttr.fishGroupType = FishGroupType.shift;
            _fishGroupAttr.fishGroupTypeIndex = (int)_fishGroupAttr.fishGroupType;

            fishGroupPresenter.CreateFishGroup(
                _fishGroupAttr,
                gridPresenter.totalGridList[1]);

            _fishAttr = new FishAttr();
            _fishAttr.colorId = 5;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[0],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 2;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[1],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 6;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[2],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 0;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[3],
                _fishAttr);


            _gridAttr = new GridAttr();
            _gridAttr.gridIndex = 2;
            _gridAttr.gridRowPosIndex = 0;
            _gridAttr.gridColumnPosIndex = 2;
            gridPresenter.CreateGrid(_gridAttr, gridLayout.transform);
            gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[0, 2]);
            gridPresenter.usedGridList.Add(gridPresenter.gridPosArray[0, 2]);

            _fishGroupAttr = new FishGroupAttr();
            _fishGroupAttr.belongingGridIndex = 2;
            _fishGroupAttr.fishGroupIndex = 2;
            _fishGroupAttr.fishGroupType = FishGroupType.rotate;
            _fishGroupAttr.fishGroupTypeIndex = (int)_fishGroupAttr.fishGroupType;

            fishGroupPresenter.CreateFishGroup(
                _fishGroupAttr,
                gridPresenter.totalGridList[2]);

            _fishAttr = new FishAttr();
            _fishAttr.colorId = 5;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[2].fish[0],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 0;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[2].fish[1],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 3;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[2].fish[2],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 0;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[2].fish[3],
                _fishAttr);

            // Same two links as goal 0: fish 1 to fish 3 for cells 0 and 1 and for cells 1 and 2.
            connectPoints = new ConnectionPoint[2];

            for (int i = 0; i < connectPoints.Length; i++)
            {
                connectPoints[i] = new ConnectionPoint();
                connectPoints[i].isMatch = false;
            }

            connectPoints[0].gridIndex[0] = 0;
            connectPoints[0].gridIndex[1] = 1;
            connectPoints[0].gridPair[0] = gridPresenter.totalGridList[0];
            connectPoints[0].gridPair[1] = gridPresenter.totalGridList[1];
            connectPoints[0].fishIndex[0] = 1;
            connectPoints[0].fishIndex[1] = 3;

            connectPoints[1].gridIndex[0] = 1;
            connectPoints[1].gridIndex[1] = 2;
            connectPoints[1].gridPair[0] = gridPresenter.totalGridList[1];
            connectPoints[1].gridPair[1] = gridPresenter.totalGridList[2];
            connectPoints[1].fishIndex[0] = 1;
            connectPoints[1].fishIndex[1] = 3;

            // Runs last so the trigger array covers all three groups.
            SetupInputControlArray();
        }

        /// <summary>
        /// Tutorials the game object setup3.
        /// </summary>
        private void TutorialGameObjecSetup3()
        {
            // Builds goal 2's board: one row of two cells with a locked group and a free group,
            // joined by a single link.
            gridPresenter.totalGridList = new List<GridView>();
            gridPresenter.usedGridList = new List<GridView>();
            fishGroupPresenter.totalFishGroupList = new List<FishGroupView>();

            // One row of two cells, so the layout is set to two columns.
            gridPresenter.CreateGridPosArray(1, 2);
            gridLayout.constraintCount = 2;

            GridAttr _gridAttr = new GridAttr();
            _gridAttr.gridIndex = 0;
            _gridAttr.gridRowPosIndex = 0;
            _gridAttr.gridColumnPosIndex = 0;
            gridPresenter.CreateGrid(_gridAttr, gridLayout.transform);
            gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[0, 0]);
            gridPresenter.usedGridList.Add(gridPresenter.gridPosArray[0, 0]);

            fishGroupPresenter.SetupFishGroupArrays(0, 0, 1, 1);

            FishGroupAttr _fishGroupAttr = new FishGroupAttr();
            _fishGroupAttr.belongingGridIndex = 0;
            _fishGroupAttr.fishGroupIndex = 0;
            // The locked group in cell 0 can be neither dragged nor rotated; taps and drag
            // attempts on it only play the wrong-action feedback, or advance the step when it is
            // expected.
            _fishGroupAttr.fishGroupType = FishGroupType.locked;
            _fishGroupAttr.fishGroupTypeIndex = (int)_fishGroupAttr.fishGroupType;

            fishGroupPresenter.CreateFishGroup(
                _fishGroupAttr,
                gridPresenter.totalGridList[0]);

            FishAttr _fishAttr = new FishAttr();
            _fishAttr.colorId = 0;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[0],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 3;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[1],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 3;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[2],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 2;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[0].fish[3],
                _fishAttr);


            _gridAttr = new GridAttr();
            _gridAttr.gridIndex = 1;
            _gridAttr.gridRowPosIndex = 0;
            _gridAttr.gridColumnPosIndex = 1;
            gridPresenter.CreateGrid(_gridAttr, gridLayout.transform);
            gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[0, 1]);
            gridPresenter.usedGridList.Add(gridPresenter.gridPosArray[0, 1]);

            _fishGroupAttr = new FishGroupAttr();
            _fishGroupAttr.belongingGridIndex = 1;
            _fishGroupAttr.fishGroupIndex = 1;
            // The free group in cell 1 is the one tapped and rotated at step 7.
            _fishGroupAttr.fishGroupType = FishGroupType.free;
            _fishGroupAttr.fishGroupTypeIndex = (int)_fishGroupAttr.fishGroupType;

            fishGroupPresenter.CreateFishGroup(
                _fishGroupAttr,
                gridPresenter.totalGridList[1]);

            _fishAttr = new FishAttr();
            _fishAttr.colorId = 0;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[0],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 2;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[1],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 3;
            _fishAttr.patternId = 1;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[2],
                _fishAttr);
            _fishAttr = new FishAttr();
            _fishAttr.colorId = 0;
            _fishAttr.patternId = 2;
            fishPresenter.SetupFish(
                fishGroupPresenter.totalFishGroupList[1].fish[3],
                _fishAttr);

            // A single link joins cell 0's fish 1 to cell 1's fish 3.
            connectPoints = new ConnectionPoint[1];

            for (int i = 0; i < connectPoints.Length; i++)
            {
                connectPoints[i] = new ConnectionPoint();
                connectPoints[i].isMatch = false;
            }

            connectPoints[0].gridIndex[0] = 0;
            connectPoints[0].gridIndex[1] = 1;
            connectPoints[0].gridPair[0] = gridPresenter.totalGridList[0];
            connectPoints[0].gridPair[1] = gridPresenter.totalGridList[1];
            connectPoints[0].fishIndex[0] = 1;
            connectPoints[0].fishIndex[1] = 3;

            // Runs last so the trigger array covers both groups.
            SetupInputControlArray();
        }
        #endregion
    }
}
