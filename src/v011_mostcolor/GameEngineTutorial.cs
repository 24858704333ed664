/*
 * Runs the interactive tutorial for the color-grid game; only goal 0 has steps defined. Init
 * caches presenters and UI from GameGM.instance, resets the goal and step counters, hooks grid
 * clicks and the pause and skip buttons, then raises onEngineReady. TutorialStart reconciles
 * chapter progress, then either plays a goal or opens the finish window. Steps advance through
 * NextStep or a correct grid click, and each advance restarts the TutorialStepSetup coroutine for
 * the new tutStepNum. inputEnableList gates HUD, common-UI and grid input around every window
 * animation, and progress changes are reported through onTutorialProgressUpdate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

using PelraVio;
using DG.Tweening;
using GameCommonUI;
using UnityEngine.EventSystems;


namespace v011_mostcolor
{
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Filled from GameGM.instance by SetupShortCut during Init; these stay null until Init has
        /// run, so no tutorial method can be used before it.
        /// </summary>
        private TutorialDataModel tutDataModel;
        private SharedGameViewPresenter sharedPresenter;
        private GridLayoutViewPresenter gridPresenter;
        private BackgroundViewPresenter backgroundPresenter;

        private CommonUI ui;
        private RectTransform uiCanvasRect;

        /// <summary>
        /// Set by AllowGameInput so that _ResumeTutorial re-enables grid input only if the step
        /// that was paused was waiting for a grid click.
        /// </summary>
        private bool stepNeedGameInput;

        /// <summary>
        /// Holds the input groups that are enabled right now. EnableInput never adds a duplicate,
        /// so each group appears at most once. The list is created in Init, so enabling or checking
        /// input before Init throws.
        /// </summary>
        private List<InputGroupType> inputEnableList;


        public GameEngineTutorial()
        {

        }

        /// <summary>
        /// Records the group as enabled. The hud and commonUI groups also apply a visible effect:
        /// the HUD becomes interactable, or the UI blocker starts taking raycasts. The game group
        /// is only recorded, and Clicked reads it.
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

            if(theType == InputGroupType.commonUI)
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Removing a group that is absent does nothing to the list, so a repeated disable is
        /// harmless. The HUD or blocker side effect is still applied each time.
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

            return false;
        }

        #region Start
        protected override void Start()
        {
            base.Start();
        }
        #endregion

        #region Update
        protected override void Update()
        {
            base.Update();
        }
        #endregion

        #region Destroy
        /// <summary>
        /// Unity calls this when the component is destroyed. It drops every listener on the
        /// engine's outgoing events, so outside subscribers are not called by a dead engine.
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

        #region Setup
        /// <summary>
        /// The order matters here. The base Init must finish first, SetupShortCut must fill the
        /// presenter fields before they are used, and onEngineReady fires only after input, views
        /// and UI are wired.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            sharedPresenter.Init();

            gridPresenter.Init();

            backgroundPresenter.Init();

            // A background is built from the given objects only when the presenter has none, which
            // avoids creating a second background if Init runs again.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            inputEnableList = new List<InputGroupType>();

            // -1 means no goal and no step is selected. TutorialGoalStart logs an error if
            // tutGoalNum is still out of range when a goal starts.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            AssignViewEvents();

            SetupCommonUI();

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        private void SetupShortCut()
        {
            tutDataModel = GameGM.instance.tutorialDataModel;

            sharedPresenter = GameGM.instance.sharedViewPresenter;
            gridPresenter = GameGM.instance.gridViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;

            ui = GameGM.instance.commonUI;

            // The rect is taken from the root of the hierarchy that holds tutorHintsParent, not
            // from the parent itself.
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        private void AssignViewEvents()
        {
            // Existing listeners are removed first so that running Init again does not register
            // Clicked twice and advance a step twice per click.
            gridPresenter.onGridClicked.RemoveAllListeners();
            gridPresenter.onGridClicked.AddListener(Clicked);
        }

        /// <summary>
        /// The pause button opens the progress window and the skip button opens the skip window.
        /// Both go through PauseTutorial, so input and time are frozen first. NextStep is handed to
        /// SetupTutorialCommonUI as a callback.
        /// </summary>
        private void SetupCommonUI()
        {
            HUDDataClass data = new HUDDataClass();
            data.hudType = HUDTypeName.TutType0;

            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(delegate { PauseTutorial(TutorialWindowType.progressWindow); });

            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(delegate { PauseTutorial(TutorialWindowType.skipWindow); });

            GameGM.instance.commonUI.SetupTutorialCommonUI(data, NextStep);
        }
        #endregion

        #region Tutorial progress
        /// <summary>
        /// Makes the stored progress list line up with totalList, which has one goal count per big
        /// chapter. When serverLevel is negative, the list is only padded with -1 (unopened) and is
        /// never trimmed or clamped. Otherwise, a list longer than totalList is discarded and
        /// rebuilt as all -1. Any chapter whose stored count exceeds its total is reset to 0, and
        /// the list is then padded. Example: totalList {3,2} with progress {5} gives required 1; 5
        /// &gt; 3 resets index 0 to 0, and -1 is appended, giving {0,-1}.
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            if (GameGM.instance.serverLevel < 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                int required = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                for (int i = 0; i < required; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }

                if (required > 0)
                {
                }
            }
            else
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                int required = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                bool saveProgress = false;

                if (required != 0)
                {
                    saveProgress = true;
                }

                // A stored list longer than the chapter list cannot be matched entry by entry, so
                // all of it is dropped and the padding below refills it with -1.
                if (required < 0)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();

                    required = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (required == 0)
                {
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                            saveProgress = true;
                        }
                    }
                }
                else
                {
                    // The loop is bounded by the shorter stored list, so totalList[i] stays in
                    // range; the entries still missing are appended afterwards.
                    for (int i = 0; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                for (int i = 0; i < required; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }

                if (saveProgress)
                {
                }
            }
        }

        /// <summary>
        /// Returns true when chapter 0 is unopened (-1). With a positive serverLevel, it also
        /// returns true when any later chapter whose unlock level tutLevelList[i] is at or below
        /// serverLevel is still -1. A null or empty progress list gives false. Example:
        /// tutLevelList {0,5}, serverLevel 7 and progress {2,-1} give true.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1)
                {
                    return true;
                }

                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i] && GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the goal to force and counts the goals that are available. In the forced path, the
        /// loop does not break, so the highest unlocked chapter that is still unopened overrides
        /// chapter 0, and its chapter index is stored in tutGoalNum. When the tutorial is not
        /// forced, tutGoalNum keeps its value from Init.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            bool saveProgress = false;

            #region Check if should show tutor goal
            if (wasForcedToTutorial)
            {
                if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
                {
                    if (tutDataModel.tutorialProgress[0] == -1)
                    {
                        tutGoalNum = 0;
                    }

                    if (GameGM.instance.serverLevel > 0)
                    {
                        for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                        {
                            if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i] && tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutGoalNum = i;
                            }
                        }
                    }
                }
            }
            #endregion
            #region Determine goal's progress & goal count
            // goalsCount becomes the sum of totalList over every unlocked chapter.
            // availableTutBigChapter ends as the highest unlocked index, and each unlocked chapter
            // still at -1 is opened to 0. Example: totalList {3,4}, tutLevelList {0,5} and
            // serverLevel 5 give goalsCount 7 and availableTutBigChapter 1.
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
                                saveProgress = true;
                            }
                        }
                    }

                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                else
                {
                    // With serverLevel <= 0, only chapter 0 is considered. It is counted whether or
                    // not it was already opened, and moves from -1 to 0 only while still at -1.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (i == 0 && GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;

                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                saveProgress = true;
                            }
                        }
                    }
                }
            }
            #endregion
            #region Save progress if saveProgress is true
            // Listeners hear about the list only when at least one chapter moved from -1 to 0 in
            // this call.
            if (saveProgress)
            {
                if (onTutorialProgressUpdate != null)
                {
                    onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
                }
            }
            #endregion
        }

        /// <summary>
        /// DetermineProgress must run before either branch, because goalsCount and
        /// availableTutBigChapter feed the goal states and counters of every window opened
        /// afterwards.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            yield return StartCoroutine(base.GameStart());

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

        /// <summary>
        /// Passes no goal, so the tutGoalNum chosen by DetermineProgress is used, and common-UI
        /// input is enabled at the end of TutorialGoalStart.
        /// </summary>
        private void ForcedTutorial()
        {
            TutorialGoalStart();
        }

        /// <summary>
        /// Acts only while common-UI input is on, and turns it off at once so that repeated clicks
        /// during the window-out animation are ignored. The scene is cleared before the chosen
        /// goal's first step is built.
        /// </summary>
        private void TutorialGoalStartFromWindow(int goalNum)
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
        /// Stops any running step coroutine and finish animation so that a stale step cannot act on
        /// the new goal. A null goal keeps the current tutGoalNum. The step always restarts at 0,
        /// and the HUD title is shown with its line breaks removed.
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
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
            }
            else
            {
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }

            TextSetup();

            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);

            // This pairs with TimeScaleControl(0) in PauseTutorial; a goal started from a window
            // would otherwise stay frozen.
            TimeScaleControl(1);
            AllowGameInput(false);

            EnableInput(InputGroupType.hud);
            // When a goal comes from a window, common-UI input stays off here; goal 0 step 0
            // enables it itself once its coroutine runs.
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }

        /// <summary>
        /// Waits for the end of the frame before acting on tutGoalNum and tutStepNum, then runs
        /// that step. Goals other than 0 do nothing. Steps 0 and 1 show the dialog and reveal the
        /// continue button only after one second. Step 2 hides the button and waits for a grid
        /// click. Step 3 removes the hint, lays the grid out, plays the finish animation and then
        /// offers the button.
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
                            EnableInput(InputGroupType.commonUI);
                            AllowGameInput(false);

                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            yield return new WaitForSeconds(1.0f);

                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            // Builds the eight-cell grid that step 2 points at.
                            TutorialGameObjecSetup1();

                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            yield return new WaitForSeconds(1.0f);

                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 2:
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            // Index 6 is the seventh cell created in TutorialGameObjecSetup1,
                            // which is a COLOR2 cell.
                            Vector2 targetPos1 = gridPresenter.existGrids[6].transform.position;

                            RectTransform hintRect1 = ui.CreateClickHand(UnityEngine.Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect1);

                            // Only a grid click can leave this step, because the continue button
                            // stays hidden.
                            AllowGameInput(true);
                            break;
                        case 3:
                            ClearShownTutorialHints();

                            yield return new WaitForSeconds(1.0f);

                            gridPresenter.LayoutOut();

                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);

                            yield return new WaitForSeconds(0.5f);

                            ClearAllTutorialObjects();

                            // The animation is stored so that TutorialGoalStart can stop it if a
                            // goal restarts during the animation.
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);

                            ui.TutorialContinueBtnActive(true);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// At goal 0 step 3, the dialog closes and part 0 is finished, which opens the progress
        /// window in finished mode. Every other step increments tutStepNum, refreshes the text and
        /// restarts the step coroutine.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        case 3:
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
        /// Shows the hint for the current step and a counter. For example, step index 0 of a goal
        /// with 4 hints shows "步驟 1 / 4". tutStepNum must stay below hintTxt.Length.
        /// </summary>
        private void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1) + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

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
        /// Hints are kept in the UI's list so that PauseTutorial can hide them and
        /// ClearShownTutorialHints can destroy them.
        /// </summary>
        private void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }
        #endregion

        #region Clear objects
        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries still to be visited. The second
        /// loop also destroys any child of the hints parent that was never added to the list.
        /// </summary>
        private void ClearShownTutorialHints()
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject toDestroy = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(toDestroy);
            }

            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Restores the MiddleCenter alignment that TutorialGameObjecSetup1 changed to UpperCenter,
        /// then resets the grid.
        /// </summary>
        private void ClearAllTutorialObjects()
        {
            gridPresenter.gridLayout.childAlignment = TextAnchor.MiddleCenter;
            gridPresenter.ResetGrid();
        }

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
        #endregion

        #region Finish section
        /// <summary>
        /// Marks every chapter before tutGoalNum as opened by raising entries below 0 to 0.
        /// Example: tutGoalNum 2 with progress {-1,3} becomes {0,3}. It then opens the progress
        /// window in finished mode for this part.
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
        /// Turns off all three input groups and freezes time before hiding the HUD, dialog and
        /// hints, so nothing can be clicked while the window animates in. The window coroutine
        /// turns common-UI input back on once the window is set up.
        /// </summary>
        private void PauseTutorial(TutorialWindowType _type)
        {
            Debug.Log("PauseTutorial: " + _type.ToString());

            #region Stop key input
            DisableInput(InputGroupType.game);

            DisableInput(InputGroupType.commonUI);
            DisableInput(InputGroupType.hud);

            TimeScaleControl(0);
            #endregion
            #region UI System: HUD & MainWindow set unvisible
            ui.hud.PlayHUDAnim("out");

            ui.TutorialDialogActive(false);
            #endregion
            #region Tutorial content items set unvisible
            ShowShownTutorialHints(false);
            ShowAllTutorialObjects(false);
            #endregion
            #region Show progress window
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
            #endregion
        }

        private void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// Replaces the window-out listeners with a flag and waits until the close animation
        /// reports it is done. It then restores HUD, dialog, hints and time, and re-enables input
        /// last. Grid input returns only if the paused step needed it.
        /// </summary>
        private IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate { finishAnim = true; });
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

        /// <summary>
        /// Fills the progress window. GoalStateSetup runs before the counter is summed, and in
        /// finished mode it may bump progress, so the count already includes the goal just
        /// completed. The counter adds only values of 1 or more over the unlocked chapters.
        /// Example: progress {2,0} with goalsCount 7 shows 2 / 7.
        /// </summary>
        private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            if (playHUDAnim)
            {
                ui.hud.PlayHUDAnim("out");
            }

            DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;

            int count = 0;
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                {
                    count += tutDataModel.tutorialProgress[i];
                }
            }
            data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + count.ToString() + " / " + goalsCount.ToString() + "</color></size>";

            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // In finished mode, the last unlocked chapter decides the buttons. If it is not
            // complete, the window offers exit or the next goal (currentPart + 1); otherwise it
            // offers only a move on to the finish window. Outside finished mode, the window offers
            // leave or resume.
            if (finished)
            {
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
                    data.rightAction = delegate { ui.CloseActiveWindow(); TutorialGoalStartFromWindow(currentPart + 1); };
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
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = delegate { ResumeTutorial(); };
                data.rightString = "繼續教學";
            }

            yield return StartCoroutine(ui.SetupProgressWindow(data));

            // Common-UI input is enabled only after the window has finished setting up, so clicks
            // during its animation are ignored.
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// allFinish is true only when every unlocked chapter's progress has reached its total. The
        /// loop breaks at the first short chapter. Example: totals {3,4} with progress {3,4} and
        /// availableTutBigChapter 1 gives true, while {3,2} gives false. GoalStateSetup is called
        /// without a part here, so progress is not changed.
        /// </summary>
        private IEnumerator SetupFinishWindow()
        {
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = tutDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            data.place = ui.tutorWindowList[1].layoutGroupParent;
            data.bigChapterCount = availableTutBigChapter + 1;

            bool allFinish = false;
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
                data.progressTxt = "此遊戲的互動教學已完成。" + "\n" + "你可點選「重溫」以進行該教學部份";
            }
            else
            {
                data.progressTxt = "此遊戲的互動教學尚未完成。" + "\n" + "你可點選「教學」或「重溫」以進行該教學部份";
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
        /// The end-of-frame wait lets the pause changes apply first. The window gets
        /// LeaveTutToGameFromSkipPopUp and ResumeTutorial as its two actions.
        /// </summary>
        private IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Offers ExitEngine or a return to the unfinished progress window for the current goal,
        /// which is reopened without a second HUD-out animation.
        /// </summary>
        private IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, delegate { SwitchWindowToProgressWindow(tutGoalNum, false); });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Builds one state per goal across all unlocked chapters. For global index i, chapter
        /// totals are subtracted until the index fits; that gives the chapter, and accuProgress
        /// (the goals in earlier chapters) gives i - accuProgress as the index inside it. Chapter
        /// progress counts finished goals: a local index below it is finished, equal is
        /// notFinished, and above is notOpened. Both branches that compute accuProgress give the
        /// same result.
        /// </summary>
        private TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            TutorialGoalStateType[] states = new TutorialGoalStateType[goalsCount];

            int bigChapterCheck = 0;
            bool firstTimeAssignWaitAnim = false;

            for (int i = 0; i < goalsCount; i++)
            {
                int theTempNumber = i;

                for (int j = 0; j < availableTutBigChapter + 1; j++)
                {
                    if (theTempNumber >= tutDataModel.totalList[j])
                    {
                        theTempNumber -= tutDataModel.totalList[j];
                    }
                    else
                    {
                        bigChapterCheck = j;
                        break;
                    }
                }

                int accuProgress = 0;
                if (_currentPart != null && i == _currentPart.Value)
                {
                    for (int j = 0; j < bigChapterCheck; j++)
                    {
                        accuProgress += tutDataModel.totalList[j];
                    }
                }
                else
                {
                    for (int j = 0; j < bigChapterCheck; j++)
                    {
                        accuProgress += tutDataModel.totalList[j];
                    }
                }

                // In finished mode, the current goal is bumped when progress has not yet counted
                // it. Example: totals {3,4}, part 4 → chapter 1, local 1; progress 1 < 2 becomes 2
                // and waitForFinishAnim. Goal 5 then matches progress 2, but the flag forces it to
                // notOpened instead of notFinished.
                if (setupForFinishedTutorial)
                {
                    if (_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[bigChapterCheck] < _currentPart.Value - accuProgress + 1)
                    {
                        tutDataModel.tutorialProgress[bigChapterCheck]++;
                        states[i] = TutorialGoalStateType.waitForFinishAnim;
                        firstTimeAssignWaitAnim = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterCheck] > i - accuProgress)
                    {
                        states[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterCheck] == i - accuProgress && !firstTimeAssignWaitAnim)
                    {
                        states[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        states[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // Outside finished mode, the threshold drops by one, so the current goal is
                    // bumped only when progress is below its local index, meaning an earlier goal
                    // was not recorded.
                    if (_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[bigChapterCheck] < _currentPart.Value - accuProgress)
                    {
                        tutDataModel.tutorialProgress[bigChapterCheck]++;
                        states[i] = TutorialGoalStateType.waitForFinishAnim;
                        firstTimeAssignWaitAnim = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterCheck] > i - accuProgress)
                    {
                        states[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterCheck] == i - accuProgress)
                    {
                        states[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        states[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }

            // The list is reported only when a bump was made, since this method mutates
            // tutorialProgress as a side effect.
            if (firstTimeAssignWaitAnim)
            {
                if (onTutorialProgressUpdate != null)
                {
                    onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
                }
            }

            return states;
        }

        private void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// Each window switch disables common-UI input, starts the UI transition, and waits 0.8
        /// seconds of real time, which still passes while time is frozen by PauseTutorial. Only
        /// then does it build the next window.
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

            yield return new WaitForSecondsRealtime(0.8f);

            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        private void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        /// <summary>
        /// Lets the exit animation play for half a second of real time before onEngineExit hands
        /// control back.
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
        /// Waits for the finish window to report its exit, plays the background restart animation,
        /// then waits until the restart popup raises onRestartPopupEnd. GameReset then clears the
        /// scene and stops this component's coroutines, so no step or window coroutine keeps
        /// running into the game. Time is restored before onEngineSwitch fires.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate { finishAnim = true; });
            ui.StartGameFromFinishWindow();
            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();

            TimeScaleControl(1);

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
        /// Runs the same hand-over to the game as the finish-window path, except that the skip
        /// popup is closed with StartGameFromSkipPopUp.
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

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();

            TimeScaleControl(1);

            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }
        #endregion

        #region Reset
        private void GameReset()
        {
            Debug.Log("Reset Game");

            SceneClear();

            StopAllCoroutines();
        }

        /// <summary>
        /// The grid is reset before the hints are destroyed; the order of these two calls does not
        /// matter to either one.
        /// </summary>
        private void SceneClear()
        {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }
        #endregion
        #region Step check
        /// <summary>
        /// Ignored unless the game input group is on, which happens only during goal 0 step 2. Only
        /// a cell with colorId 2 advances the tutorial; any other cell does nothing. Grid input is
        /// disabled first so that a second click cannot advance twice. The step number and text are
        /// updated and the correct-answer effect plays before the next step coroutine starts.
        /// </summary>
        private void Clicked(GridView gv, PointerEventData data)
        {
            if (!inputEnableList.Contains(InputGroupType.game))
            {
                return;
            }

            if (gv.colorId == 2)
            {
                AllowGameInput(false);

                tutStepNum++;
                TextSetup();

                tutStepIEumerator = TutorialStepSetup();

                ui.AnswerCorrect(gv.transform.position, Vector3.one, 0, true);

                StartCoroutine(tutStepIEumerator);
            }
        }

        private IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(CheckAnswer());
        }

        private int CountMatchedConnectPoints()
        {
            int totalMatchConnectivityCount = 0;

            return totalMatchConnectivityCount;
        }
        #endregion

        #region Tutorial GameObject Functions
        /// <summary>
        /// Creates eight cells, three COLOR1 and five COLOR2, in the order shown. It switches the
        /// alignment to UpperCenter, which ClearAllTutorialObjects restores, and calls LayoutIn
        /// only after every cell exists.
        /// </summary>
        private void TutorialGameObjecSetup1()
        {
            Debug.Log("TutorialGameObjecSetup1");

            gridPresenter.SetCellSize(4, 2);

            gridPresenter.gridLayout.childAlignment = TextAnchor.UpperCenter;
            gridPresenter.CreateGrid(GridType.COLOR1);
            gridPresenter.CreateGrid(GridType.COLOR1);
            gridPresenter.CreateGrid(GridType.COLOR2);
            gridPresenter.CreateGrid(GridType.COLOR2);

            gridPresenter.CreateGrid(GridType.COLOR1);
            gridPresenter.CreateGrid(GridType.COLOR2);
            gridPresenter.CreateGrid(GridType.COLOR2);
            gridPresenter.CreateGrid(GridType.COLOR2);

            gridPresenter.LayoutIn();
        }
        #endregion
    }
}
