/*
 * Runs an interactive tutorial for a block-placing puzzle on a grid. Init caches presenters from
 * the GameGM singleton, and TutorialStart reconciles the saved per-chapter progress before either
 * forcing a goal or showing the finish window. Goal 0 is a chain of step coroutines: NextStep
 * advances them, either from the continue button or from onAnsCorrect when a dragged block lands
 * correctly. Input is gated through a list of enabled InputGroupType values that the drag
 * handlers, HUD and common UI blocker follow. Progress, pause, skip, leave and finish windows are
 * chained through coroutines that wait on UI animation events, and leaving to the game resets the
 * scene and raises onEngineSwitch.
 */
namespace v001_pairing
{
    using System.Collections;
    using System.Collections.Generic;
    using GameCommonUI;
    using PelraVio;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Shortcuts into GameGM, filled by SetupShortCut during Init. The methods below use them
        /// without null checks, so Init must have run first.
        /// </summary>
        private TutorialDataModel tutDataModel;
        private BackgroundViewPresenter backgroundPresenter;
        private BlockGroupViewPresenter blockGroupViewPresenter;
        private MapViewPresenter mapViewPresenter;
        private HintViewPresenter hintViewPresenter;
        private CommonUI ui;

        /// <summary>
        /// RectTransform on the root of the tutorHintsParent hierarchy, captured in SetupShortCut.
        /// </summary>
        private RectTransform uiCanvasRect;
        /// <summary>
        /// Records whether the current step lets the player drag blocks. PauseTutorial turns game
        /// input off whatever its state, so _ResumeTutorial reads this flag to decide whether to
        /// turn it back on.
        /// </summary>
        private bool stepNeedGameInput = false;

        /// <summary>
        /// Acts as a set of the currently enabled input groups. It stays null until Init allocates
        /// it, so none of the input methods may run before Init.
        /// </summary>
        private List<InputGroupType> inputEnableList = default;

        #region User Input Handle
        /// <summary>
        /// Adds the group only when it is absent, so the list never holds duplicates. The hud and
        /// commonUI groups also push the state to the HUD's interactable flag and the common UI
        /// blocker. The game group is only recorded here; the drag handlers read it through
        /// CheckInputEnabled.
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

        private void DisableInput(InputGroupType theType)
        {
            // List.Remove does nothing when the group is absent, so disabling a group twice is
            // harmless.
            inputEnableList.Remove(theType);

            if (theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(false);
            }
            if (theType == InputGroupType.commonUI)
            {
                // Mirrors EnableInput: the common UI blocker stops blocking raycasts while this
                // group is off.
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
        }

        private void HUDViewInputUpdate(bool canInput)
        {
            GameGM.instance.commonUI.hud.SetInteractable (canInput);
        }

        /// <summary>
        /// True only while the group is in inputEnableList.
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        protected override void Start() 
        {
            base.Start();
        }

        protected override void Update() 
        {
            base.Update();
        }

        private void OnDestroy()
        {
            // Drops every listener on the five engine events inherited from the base class, so
            // subscribers are not invoked on a destroyed engine.
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }

        #region API
        public IEnumerator Init(List<GameObject> background)
        {
            // The base Init must finish before anything here runs, because SetupShortCut and the
            // presenter calls below depend on the singletons already being ready.
            yield return StartCoroutine (base.Init());
            
            SetupShortCut();

            backgroundPresenter.Init();
            // The passed background objects are applied only when the presenter reports no current
            // background, so an existing one is kept.
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            // A fresh list on every Init, so no input group carries over from an earlier run.
            inputEnableList = new List<InputGroupType>();

            // -1 means no goal and no step are active until TutorialStart or a window picks one.
            // goalsCount is recomputed in DetermineProgress.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;
            
            AssignViewEvents();
            SetupCommonUI();

            // Raised last, after the view events and the common UI are wired, so listeners can
            // start the tutorial right away.
            if (onEngineReady != null)
                onEngineReady.Invoke();
        }
        #endregion

        #region Setup
        private void SetupShortCut() 
        {
            tutDataModel = GameGM.instance.tutorialDataModel;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            blockGroupViewPresenter = GameGM.instance.blockGroupViewPresenter;
            mapViewPresenter = GameGM.instance.mapViewPresenter;
            hintViewPresenter = GameGM.instance.hintViewPresenter;

            ui = GameGM.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        private void AssignViewEvents()
        {
            // Routes the block views' pointer and drag callbacks to the handlers at the end of
            // this class. Clearing onAnsCorrect means a correct placement advances nothing until
            // step 4 or 5 of goal 0 sets it.
            blockGroupViewPresenter.AssignEvents(OnPointerUp, OnPointerDown, OnBeginDrag, OnDrag, OnEndDrag);
            tutDataModel.onAnsCorrect = null;
        }

        private void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.TutType0;

            // Listeners are cleared before adding, so a repeated Init never stacks handlers that
            // would open the window twice.
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener( () => 
            {
                PauseTutorial (TutorialWindowType.progressWindow);
            });
            
            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener( () => 
            {
                PauseTutorial (TutorialWindowType.skipWindow);
            });

            // NextStep is the step-advance callback handed to the tutorial common UI together with
            // the HUD type.
            GameGM.instance.commonUI.SetupTutorialCommonUI(hudData, NextStep);
        }

        /// <summary>
        /// Makes tutorialProgress hold one entry per chapter in totalList, where -1 means the
        /// chapter has not been opened. When serverLevel is negative, missing chapters are only
        /// padded with -1 and existing entries are kept. Otherwise an over-long list is rebuilt,
        /// and any entry above its chapter total is reset to 0 before padding. Example: totalList
        /// {7,3} with saved progress {9} gives 7&lt;9, so index 0 becomes 0, then one -1 is
        /// appended, giving {0,-1}.
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            if (GameGM.instance.serverLevel < 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                // diff can be negative here; the loop then appends nothing and the extra entries
                // stay.
                int diff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                for (int i = 0; i < diff; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else 
            {
                // Normal

                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                int diff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                if (diff < 0)
                {
                    //progress_data is more than server progress_data so null progress_data var
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    // The list is now empty, so diff equals totalList.Length and every chapter is
                    // re-added as -1 below.
                    diff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (diff == 0)
                {
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        // Lengths match, so each saved count is capped by resetting it to 0 when
                        // it exceeds its chapter total.
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                else
                {
                    // The saved list is shorter here, so indexing totalList by the saved count
                    // stays in range.
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                // diff is 0 or positive by this point; each missing chapter is appended as
                // unopened.
                for (int i = 0; i < diff; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }

        /// <summary>
        /// Returns true when chapter 0 is unopened, or when serverLevel is positive and any later
        /// chapter whose unlock level is reached is still -1. Example: serverLevel 5, tutLevelList
        /// {0,3,8}, progress {2,-1,-1}: index 1 has 5&gt;=3 and -1, so the result is true; index 2
        /// is never reached. A null or empty list gives false.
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
        /// When forced, picks the goal to open. It sets 0 if chapter 0 is unopened, and then the
        /// last unlocked unopened chapter overwrites it, so the highest such index wins. If none is
        /// found, tutGoalNum keeps its earlier value. It then sums the totals of the unlocked
        /// chapters into goalsCount, records the highest unlocked index, and marks any unlocked
        /// unopened chapter as 0.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            // Set when any entry changes from -1 to 0, so the progress event fires at most once
            // per call.
            bool posted = false;

            if (wasForcedToTutorial)
            {
                // Check whether there is a tutorial progress no.-1. If one is found, open that goal.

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
            }

            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                // Calculate Goal count.
                goalsCount = 0;

                // Example: serverLevel 5, tutLevelList {0,3,8}, totalList {7,3,4} gives goalsCount
                // 10 and availableTutBigChapter 1; chapter 2 stays locked.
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
                                posted = true;
                            }
                        }
                    }

                    Debug.Log ($"DetermineProgress: progress_list = {JsonHandler.Serialize(tutDataModel.tutorialProgress)}");
                    Debug.Log ($"Goals count = {goalsCount}");
                }
                else // For Trial Test
                {
                    // Only chapter 0 can count here, and only if serverLevel reaches
                    // tutLevelList[0].
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (i == 0)
                        {
                            if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                            {
                                goalsCount += tutDataModel.totalList[i];
                                availableTutBigChapter = i;
                                if (tutDataModel.tutorialProgress[i] == -1)
                                {
                                    tutDataModel.tutorialProgress[i] = 0;
                                    posted = true;
                                }
                            }
                        }
                    }
                }
            }

            if (posted && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }
        }
        #endregion

        #region Tutorial Flow
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            // GameStart from the base class is awaited before music and progress.
            // DetermineProgress must run before the branch, because both the forced goal and the
            // finish window read goalsCount and availableTutBigChapter.
            yield return StartCoroutine (base.GameStart ());
            
            // BGM
            {
                ui.PlayBGM(backgroundPresenter.bgm);
            }

            DetermineProgress(isForcedToTutorial);

            if (isForcedToTutorial)
            {
                ForcedTutorial();
            }
            else
            {
                StartCoroutine (SetupFinishWindow ());
            }
        }

        private void ForcedTutorial()
        {
            // No chapter is passed, so the goal chosen by DetermineProgress is used and commonUI
            // input is enabled.
            TutorialGoalStart();
        }

        private void TutorialGoalStartFromWindow(int goal)
        {
            // The commonUI check makes a second click ignored while the window closes, because
            // commonUI input is disabled at once.
            if (CheckInputEnabled(InputGroupType.commonUI) == true)
            {
                DisableInput(InputGroupType.commonUI);

                ui.TutorialGoalStartFromWindow();

                // The scene is cleared before the chosen goal is set up again from scratch.
                SceneClear();
                
                TutorialGoalStart(goal);
            }
        }

        /// <summary>
        /// Stops any running step or finish coroutine so an old step cannot act on the restarted
        /// goal. It resets the step to 0 and shows the goal title with its line breaks removed.
        /// Game input is kept off until a step asks for it. commonUI input is enabled here only on
        /// the forced path; from a window it stays off until step 0 enables it.
        /// </summary>
        private void TutorialGoalStart(int? chapter = null)
        {
            ui.hud.PlayHUDAnim("in");

            if (tutStepIEumerator != null)
            {
                StopCoroutine(tutStepIEumerator);
            }

            if (tutFinishTickIEnumerator != null) 
            {
                StopCoroutine (tutFinishTickIEnumerator);
            }

            // Passing a chapter overrides tutGoalNum; otherwise the value from DetermineProgress
            // stays.
            if (chapter.HasValue) tutGoalNum = chapter.Value;

            tutStepNum = 0;

            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
            {
                ui.hud.SetupHUDTutGoalText (tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
            }
            else
            {
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }

            TextSetup();
            tutStepIEumerator = TutorialStepSetup();

            StartCoroutine (tutStepIEumerator);

            TimeScaleControl(1);

            AllowGameInput(false);

            EnableInput(InputGroupType.hud);
            if (chapter.HasValue == false)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }

        /// <summary>
        /// Waits one frame end, then applies the setup of the current goal and step. Only goal 0
        /// with steps 0 to 6 has any action; other values do nothing. Steps 0 to 3 show the
        /// continue button after one second. Steps 4 and 5 instead hand onAnsCorrect to NextStep,
        /// so a correct block drop advances the step.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            yield return new WaitForEndOfFrame();
            Debug.Log($"TutorialStepSetup: goal {tutGoalNum} | step {tutStepNum}");

            switch (tutGoalNum)
            {
                case 0:
                    {
                        switch (tutStepNum)
                        {
                            case 0:
                                // Step 0 also builds the board through TutorialGameObjecSetup1
                                // after the delay, so the dialog shows first.
                                EnableInput(InputGroupType.commonUI);
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);

                                TutorialGameObjecSetup1();

                                break;
                            case 1:
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);

                                break;
                            case 2:
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);

                                break;
                            case 3:
                                hintViewPresenter.SetActiveBoard(true);
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);

                                break;
                            case 4:
                                hintViewPresenter.SetActiveBoard(false);
                                hintViewPresenter.SetActiveFinger1(true);

                                // Only block group 5 is offered first, with the first finger hint.
                                // In the target layout group 5 covers three cells.
                                blockGroupViewPresenter.ActiveAllBlockGroupViewBlock(2, false);
                                blockGroupViewPresenter.ActiveAllBlockGroupViewBlock(5, true);

                                AllowGameInput(true);

                                // FillBlock invokes this after a correct placement, so dropping
                                // block 5 moves to step 5.
                                tutDataModel.onAnsCorrect = NextStep;

                                break;
                            case 5:
                                // The groups swap, so only block 2 can now be placed, guided by
                                // the second finger hint.
                                blockGroupViewPresenter.ActiveAllBlockGroupViewBlock(2, true);
                                blockGroupViewPresenter.ActiveAllBlockGroupViewBlock(5, false);

                                hintViewPresenter.SetActiveFinger1(false);
                                hintViewPresenter.SetActiveFinger2(true);

                                tutDataModel.onAnsCorrect = NextStep;

                                break;
                            case 6:
                                hintViewPresenter.SetActiveFinger2(false);
                                // Input is off and the callback is cleared before the ending
                                // animation, so no further drop can advance the step.
                                AllowGameInput(false);

                                tutDataModel.onAnsCorrect = null;

                                yield return new WaitForSeconds(1f);
                                blockGroupViewPresenter.QuestionEnd();
                                mapViewPresenter.QuestionEnd();
                                yield return new WaitForSeconds(0.5f);

                                // Kept in a field so TutorialGoalStart can stop it if the goal
                                // restarts during the finish animation.
                                tutFinishTickIEnumerator = ui.PlayFinishTutAnim();

                                yield return StartCoroutine (tutFinishTickIEnumerator);

                                ui.TutorialContinueBtnActive(true);

                                break;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Reached from the continue button and from onAnsCorrect. At step 6 it closes the dialog
        /// and finishes part 0. Any other step advances tutStepNum, refreshes the text and starts
        /// the next step's coroutine.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    {
                        switch (tutStepNum)
                        {
                            case 6:
                                ui.TutorialDialogActive(false);

                                FinishTutPart(0);

                                break;
                            default:
                                {
                                    ui.TutorialNextStep();
                                    tutStepNum++;
                                    TextSetup();
                                    tutStepIEumerator = TutorialStepSetup();

                                    StartCoroutine (tutStepIEumerator);

                                    break;

                                }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Shows the hint text for the current goal and step, with a counter label built as the
        /// prefix, then step+1, then "/", then the number of hints. Example: step index 2 with 7
        /// hints shows 3 / 7.
        /// </summary>
        private void TextSetup()
        {
            ui.TutorialTextSetup(
                tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], 
                "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length
            );
        }

        private void AllowGameInput(bool allow)
        {
            if (allow == true)
            {
                EnableInput(InputGroupType.game);
            }
            else
            {
                DisableInput(InputGroupType.game);
            }

            // Remembered so a resume after a pause restores game input only for steps that had it.
            stepNeedGameInput = allow;
        }
        #endregion

        #region Tutorial Hint Objects Control
        //To add tutorial hint objects to the shownTutorialHintList at the correct time
        //Input RectTransform of tutorial hint object
        private void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }

        //To clear all tutorial hint objects that are shown currently
        private void ClearShownTutorialHints()
        {
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet;
            // each object is destroyed after leaving the list.
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                var temp = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(temp);
            }

            // Also destroys every child left under tutorHintsParent, including ones never added to
            // the list. Unity's Destroy is deferred to the end of the frame, so childCount does
            // not change during this loop.
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        //To clear all tutorial related objects in the tutorial
        private void ClearAllTutorialObjects()
        {
            mapViewPresenter.Clear();
            hintViewPresenter.Clear();
            blockGroupViewPresenter.Clear();
        }

        private void ShowShownTutorialHints(bool isShow)
        {
            // Only toggles visibility; the list keeps its entries so a resume can show them again.
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
            }
        }

        private void ShowAllTutorialObjects(bool isShow)
        {
        }
        #endregion

        private void FinishTutPart(int part)
        {
            // Every chapter before the current goal index that is still -1 is marked as opened
            // with 0. With tutGoalNum 0 nothing changes.
            for (int i = 0; i < tutGoalNum; i++)
            {
                if (tutDataModel.tutorialProgress[i] < 0)
                {
                    tutDataModel.tutorialProgress[i] = 0;
                }
            }
            
            // finished = true makes GoalStateSetup count the goal just played and offer the
            // next-step buttons.
            StartCoroutine(SetupProgressWindow(part, true));
        }

        #region Pause
        /// <summary>
        /// Turns off all three input groups, sets the time scale to 0 and hides the HUD, dialog and
        /// hints before opening the chosen window. stepNeedGameInput is left untouched so the
        /// resume can restore game input.
        /// </summary>
        private void PauseTutorial(TutorialWindowType _type)
        {
            Debug.Log($"PauseTutorial: {_type.ToString()}");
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
            }
        }

        private void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// commonUI input stays off until the window-out animation reports completion through
        /// onActiveTutorWindowOut. The listener is replaced rather than added, so a leftover
        /// handler from another wait cannot fire. Only after that are the HUD, dialog, hints and
        /// time scale restored.
        /// </summary>
        private IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() => 
            {
                finishAnim = true;
            });

            ui.ResumeTutorial();

            yield return new WaitUntil(() => finishAnim);

            // clear all window anim finished

            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);
            TimeScaleControl(1);

            EnableInput(InputGroupType.commonUI);
            // Game input returns only when the paused step had allowed it.
            if (stepNeedGameInput)
            {
                EnableInput(InputGroupType.game);
            }
            EnableInput(InputGroupType.hud);
        }

        // UI
        private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            // playHUDAnim is false when coming from another window, where the HUD is already out.
            if (playHUDAnim) ui.hud.PlayHUDAnim("out");

            DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();

            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            // GoalStateSetup runs before the count below because, for a finished goal, it
            // increments the chapter progress that the count then includes.
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;
            // Adds up the positive progress entries of the unlocked chapters and shows them
            // against goalsCount. Example: progress {3,1} with availableTutBigChapter 1 and
            // goalsCount 10 shows 4 / 10.
            int count = 0;
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                {
                    count += tutDataModel.tutorialProgress[i];
                }
            }
            data.progressTxt = $"教學進度  <size=60><color=#115B74FF>{count} / {goalsCount}</color></size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            if (finished)
            {
                // Only the highest unlocked chapter is checked: if it still has goals left, the
                // window offers exit and the next goal (currentPart + 1); otherwise it leads to
                // the finish window.
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
                    data.rightAction = () => 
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
                // The pause path offers the leave window or a resume.
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = () => 
                {
                    ResumeTutorial();
                };
                data.rightString = "繼續教學";
            }

            yield return StartCoroutine(ui.SetupProgressWindow(data));

            // commonUI input comes back only after the window setup coroutine completes, so the
            // buttons stay blocked while it animates in.
            EnableInput(InputGroupType.commonUI);
        }

        private IEnumerator SetupFinishWindow()
        {
            TutorialWindowDataClass data = new TutorialWindowDataClass();

            data.scrollStringArray = tutDataModel.tutorialTitles;
            // Called without arguments, so GoalStateSetup changes no progress and only reports
            // states.
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            data.place = ui.tutorWindowList[1].layoutGroupParent;
            data.bigChapterCount = availableTutBigChapter + 1;

            // allFinish becomes true only if the loop reaches the last unlocked chapter without
            // breaking, that is, every unlocked chapter has progress at or above its total.
            // Example: totals {7,3} with progress {7,2} breaks at index 1, so the unfinished text
            // is used.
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
    
        private IEnumerator SetupSkipWindow()
        {
            // Waits a frame end before building the window; confirming leaves to the game and
            // cancelling resumes.
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = SkipWindowSetting (LeaveTutToGameFromSkipPopUp, ResumeTutorial);

            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        private IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            // Cancelling goes back to an unfinished progress window for the current goal.
            TutorialWindowDataClass data = LeaveWindowSetting (ExitEngine, () => 
            {
                SwitchWindowToProgressWindow(tutGoalNum, false);
            });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Builds one state per goal across the unlocked chapters, using a flattened index i. The
        /// inner loop subtracts chapter totals to find the chapter holding i. offset is the sum of
        /// the totals before that chapter, so i - offset is the goal's index inside it; both
        /// branches compute offset the same way. Example, finishing goal 0 of a 3-goal chapter with
        /// progress 0: i=0 raises progress to 1 and gets waitForFinishAnim; i=1 matches the
        /// progress but posted is set, so it gets notOpened, as does i=2.
        /// </summary>
        private TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            TutorialGoalStateType[] tempArray = new TutorialGoalStateType[goalsCount];
            int bigChapterNum = 0;
            bool posted = false;

            for (int i = 0; i < goalsCount; i++)
            {
                int tempTotal = i;

                for (int j = 0; j < availableTutBigChapter + 1; j++)
                {
                    if (tempTotal >= tutDataModel.totalList[j])
                    {
                        tempTotal -= tutDataModel.totalList[j];
                    }
                    else
                    {
                        bigChapterNum = j;
                        break;
                    }
                }

                int offset = 0;
                if (_currentPart != null && i == _currentPart)
                {
                    for (int j = 0; j < bigChapterNum; j++) 
                    {
                        offset += tutDataModel.totalList[j];
                    }
                }
                else
                {
                    for (int j = 0; j < bigChapterNum; j++) 
                    {
                        offset += tutDataModel.totalList[j];
                    }
                }

                if (setupForFinishedTutorial)
                {
                    // For a finished goal the chapter gains one only when its progress has not
                    // already passed this goal, so replaying a finished goal does not count twice.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapterNum] < (_currentPart - offset + 1))
                    {
                        tutDataModel.tutorialProgress[bigChapterNum] += 1;
                        tempArray[i] = TutorialGoalStateType.waitForFinishAnim;
                        posted = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterNum] > (i - offset))
                    {
                        tempArray[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterNum] == (i - offset) && !posted)
                    {
                        tempArray[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        tempArray[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // Without setupForFinishedTutorial the test uses the goal's own index, not
                    // index + 1, so pausing on the current goal does not raise its progress.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapterNum] < (_currentPart - offset))
                    {
                        tutDataModel.tutorialProgress[bigChapterNum] += 1;
                        tempArray[i] = TutorialGoalStateType.waitForFinishAnim;
                        posted = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterNum] > (i - offset))
                    {
                        tempArray[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterNum] == (i - offset))
                    {
                        tempArray[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        tempArray[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }
            
            // The progress event fires only when a chapter count was actually increased.
            if (posted && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }

            return tempArray;
        }

        private void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        private IEnumerator _ProgressWindowToFinishWindow()
        {
            // Each window switch disables commonUI input, starts the UI transition and waits 0.8 s
            // with WaitForSecondsRealtime. That wait ignores Time.timeScale, so it still ends when
            // the time scale is 0.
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
            // playHUDAnim is false because the HUD already went out when the first window opened.
            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        #endregion

        #region Leave Tutorial
        private void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        /// <summary>
        /// Waits 0.5 s in real time for the exit UI to play before raising onEngineExit.
        /// </summary>
        private IEnumerator _ExitEngine()
        {
            ui.TutorialExitEngine();
            yield return new WaitForSecondsRealtime(0.5f);

            if (onEngineExit != null)
                onEngineExit.Invoke();
        }

        private void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Waits for the window-out animation, pauses 0.5 s, then shows the restart popup and waits
        /// for its end event before resetting. GameReset stops all coroutines on this component,
        /// but the lines after it still run in the same resume because no further yield follows.
        /// The time scale is set back to 1 before onEngineSwitch fires.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() => 
            {
                finishAnim = true;
            });

            ui.StartGameFromFinishWindow();

            // clear all window anim finished

            yield return new WaitUntil(() => finishAnim);

            yield return new WaitForSecondsRealtime(0.5f);

            // after restart popup shown

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => 
            {
                afterRestartPopupShown = true;
            });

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
        /// Same sequence as leaving from the finish window; only the UI call that closes the skip
        /// popup differs.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() => 
            {
                finishAnim = true;
            });

            ui.StartGameFromSkipPopUp();

            // clear all window anim finished

            yield return new WaitUntil(() => finishAnim);

            yield return new WaitForSecondsRealtime(0.5f);

            // after restart popup shown

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => 
            {
                afterRestartPopupShown = true;
            });

            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();
            TimeScaleControl(1);

            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        private void GameReset()
        {
            Debug.Log ("Reset Game");

            // The scene is cleared before StopAllCoroutines, so hint and board objects go even if
            // a step coroutine was about to touch them.
            SceneClear();
            StopAllCoroutines();
        }
        #endregion

        /// <summary>
        /// Clear all pieces in tutorial scene
        /// </summary>
        private void SceneClear()
        {
            // The presenters are cleared first, then the hint objects tracked in the common UI.
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        /// <summary>
        /// The block's question type is the id compared against the target layout. A valid cell
        /// range places the block and checks for a win; otherwise the incorrect sound plays and the
        /// block returns to the panel.
        /// </summary>
        private void AnswerCheck(BlockDragView blockDragView, Vector2 pos)
        {
            var bDatas = blockDragView.blockQuestion.blockDatas;
            var type = blockDragView.blockQuestion.type;

            bool canSet = CanFill(bDatas, pos, type);

            if (canSet)
            {
                FillBlock(blockDragView, pos);
                CheckWin();
            }
            else
            {
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.incorrect, 0);
                BackToUnfilledPanel(blockDragView);
            }
        }

        /// <summary>
        /// Every cell of the block, offset by pos, must lie inside the mapLength square, sit on a
        /// non-zero layout cell and hold blockId in the target layout; the first cell that fails
        /// returns false. Example: a cell at offset (1,1) dropped at (1,1) lands on [2,2], where
        /// layout is 1 and the target is 5, so it passes for type 5 and fails for type 2.
        /// </summary>
        private bool CanFill(BlockData[] blockDatas, Vector2 pos, int blockId)
        {
            int[,] layout = tutDataModel.layout;
            int[,] layoutTagetPlayerAns = tutDataModel.layoutTagetPlayerAns;
            int mapLength = tutDataModel.mapLength;

            for (int i = 0; i < blockDatas.Length; i++)
            {
                var tempPos = blockDatas[i].position + pos;
                int x = (int)tempPos.x;
                int y = (int)tempPos.y;

                if ((tempPos.x >= 0 && tempPos.y >= 0 && tempPos.x < mapLength && tempPos.y < mapLength))
                {
                    if (layout[x, y] == 0 || layoutTagetPlayerAns[x, y] != blockId)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// temp is the pitch of one cell (space plus size) and temp2 the span of the whole grid.
        /// The block is centred on its cell, then shifted by half the gap between the grid rect and
        /// that span. Example: pitch 100, mapLength 4, grid 420 wide gives a span of 400; pos (2,1)
        /// becomes (250,150) plus (10,10), so (260,160).
        /// </summary>
        private void FillBlock(BlockDragView blockDragView, Vector2 pos)
        {
            GameGM.instance.commonUI.PlaySFX(mapViewPresenter.blockPlaceSFX);
            var temp = tutDataModel.unitBlockSpace + tutDataModel.unitBlockSize;
            var temp2 = temp * tutDataModel.mapLength;
            var worldPos = pos + new Vector2(0.5f, 0.5f);
            worldPos *= temp;
            worldPos += new Vector2(mapViewPresenter.rtMapGrid.sizeDelta.x - temp2, mapViewPresenter.rtMapGrid.sizeDelta.y - temp2) / 2;
            blockDragView.SetLocalPos(worldPos);
            blockDragView.SetAnsPos(pos);

            tutDataModel.blockDragViewsInMap.Add(blockDragView);

            // Disabling the block's GraphicRaycaster stops pointer raycasts from reaching it
            // through that canvas.
            blockDragView.GetComponent<GraphicRaycaster>().enabled = false;

            // Invoked last, after the block is recorded as in the map; it is null outside steps 4
            // and 5.
            if (tutDataModel.onAnsCorrect != null) tutDataModel.onAnsCorrect();
        }

        private void BackToUnfilledPanel(BlockDragView blockDragView)
        {
            // The block shrinks back to panel size before it rejoins the unfilled group.
            blockDragView.SetSize(tutDataModel.unfilledPanelBlockSize, tutDataModel.unfilledPanelBlockSpace);
            blockGroupViewPresenter.AddBlockGroup(blockDragView);
        }

        /// <summary>
        /// Counts target-layout cells that are not -1 and compares the count with countGridsNum.
        /// Win only turns off game and HUD input.
        /// </summary>
        private void CheckWin()
        {
            var num = tutDataModel.countGridsNum;
            int[,] layoutTagetPlayerAns = tutDataModel.layoutTagetPlayerAns;
            int filledNum = 0;

            for (int x = 0; x < tutDataModel.mapLength; x++)
            {
                for (int y = 0; y < tutDataModel.mapLength; y++)
                {
                    if (layoutTagetPlayerAns[x, y] != -1) filledNum++;
                }
            }

            if (num == filledNum) Win();
        }

        private void Win()
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
        }

        #region Tutorial Game Object Setup 1
        private void TutorialGameObjecSetup1()
        {
            // The data must be set first, because InitMap and InitBlock read the layout, cell
            // sizes and block questions it creates.
            SetUpData();
            InitMap();
            InitBlock();
        }

        private void SetUpData()
        {
            tutDataModel.mapLength = 4;
            // Cell space and size are derived from the grid width for a 4 by 4 board.
            tutDataModel.CalUnitSpaceAndSize(mapViewPresenter.rtMapGrid.sizeDelta.x);

            // 1 marks a cell a block may cover; CanFill rejects any cell that holds 0 here.
            tutDataModel.layout = new int[,]
            {
                {0, 0, 0, 0},
                {0, 0, 1, 0},
                {0, 1, 1, 1},
                {0, 1, 1, 1}
            };

            // Each coverable cell holds the id of the block that must cover it: 5 on three cells
            // and 2 on four, matching the seven 1s in layout.
            tutDataModel.layoutTagetPlayerAns = new int[,]
            {
                {0, 0, 0, 0},
                {0, 0, 5, 0},
                {0, 5, 5, 2},
                {0, 2, 2, 2}
            };

            CreateBlockQuestion();
        }

        private void InitMap()
        {
            mapViewPresenter.Init(tutDataModel.layout, tutDataModel.unitBlockSpace, tutDataModel.unitBlockSize);
        }

        private void InitBlock()
        {
            // Ids 2 and 5 match the values in the target layout and the question types built in
            // CreateBlockQuestion.
            List<int> blockGroupsAvailable = new List<int> { 2, 5 };
            BlockGroupGenData[] blockGroupGenDatas = new BlockGroupGenData[]
            {
                BlockGroupGenList.GetBlockGroupGenDataById(2),
                BlockGroupGenList.GetBlockGroupGenDataById(5)
            };

            blockGroupViewPresenter.SetupUnfilledPanel();

            blockGroupViewPresenter.SetUpResetButton(null);
            // The panel block size is computed from the panel height before SetupBlock uses it.
            tutDataModel.CalUnfilledPanelSize(blockGroupViewPresenter.unfilledBlocksPanelRectTransform.rect.height);

            blockGroupViewPresenter.SetupBlock(blockGroupsAvailable, tutDataModel.blockQuestions, blockGroupGenDatas, tutDataModel.blocksColor, tutDataModel.unfilledPanelBlockSpace, tutDataModel.unfilledPanelBlockSize);
        }

        /// <summary>
        /// Builds one question per block id, each with clones of the gen data's BlockData entries,
        /// and sets imageIndex to 0 on the clones. The type set here is what AnswerCheck compares
        /// with the target layout. If a lookup returns null, that question is simply left out.
        /// </summary>
        private void CreateBlockQuestion()
        {
            tutDataModel.blockQuestions = new List<BlockQuestion>();

            BlockQuestion blockQuestion;

            blockQuestion = new BlockQuestion();
            blockQuestion.blockGroupIndex = 0;
            blockQuestion.type = 2;
            blockQuestion.colorIndex = 3;
            var temp = BlockGroupGenList.GetBlockGroupGenDataById(2);
            if (temp != null)
            {
                blockQuestion.blockGroupGenData = temp;
                List<BlockData> blockDatas = new List<BlockData>();
                BlockData tempBlockData = null;
                for (int k = 0; k < temp.blockDatas.Length; k++)
                {
                    tempBlockData = temp.blockDatas[k].Clone();
                    tempBlockData.imageIndex = 0;
                    blockDatas.Add(tempBlockData);
                }
                blockQuestion.blockDatas = blockDatas.ToArray();

                tutDataModel.blockQuestions.Add(blockQuestion);
            }

            blockQuestion = new BlockQuestion();
            blockQuestion.blockGroupIndex = 0;
            blockQuestion.type = 5;
            blockQuestion.colorIndex = 4;
            temp = BlockGroupGenList.GetBlockGroupGenDataById(5);
            if (temp != null)
            {
                blockQuestion.blockGroupGenData = temp;
                List<BlockData> blockDatas = new List<BlockData>();
                BlockData tempBlockData = null;
                for (int k = 0; k < temp.blockDatas.Length; k++)
                {
                    tempBlockData = temp.blockDatas[k].Clone();
                    tempBlockData.imageIndex = 0;
                    blockDatas.Add(tempBlockData);
                }
                blockQuestion.blockDatas = blockDatas.ToArray();

                tutDataModel.blockQuestions.Add(blockQuestion);
            }
        }
        
        private void UnfilledMap(BlockDragView blockDragView)
        {
            // currentAnsPos.Value needs the block to have been placed, so this applies only to
            // blocks already on the map.
            tutDataModel.blockDragViewsInMap.Remove(blockDragView);

            var bDatas = blockDragView.blockQuestion.blockDatas;

            for (int i = 0; i < bDatas.Length; i++)
            {
                int x = (int)(bDatas[i].position.x + blockDragView.currentAnsPos.Value.x);
                int y = (int)(bDatas[i].position.y + blockDragView.currentAnsPos.Value.y);
                // Writes -1 into every target cell the block covered.
                tutDataModel.layoutTagetPlayerAns[x, y] = -1;
            }
        }

        /// <summary>
        /// Acts only while game input is on. A block still in the panel group is taken out, sized
        /// to a grid cell and moved to the drag layer on top. A block already on the map instead
        /// frees the cells it covered.
        /// </summary>
        private void TryPickUpBlock(BlockDragView blockDragView)
        {
            if (CheckInputEnabled(InputGroupType.game) == true)
            {
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.selectDeselect, 0);
                
                if (blockGroupViewPresenter.HasBlockGroup(blockDragView))
                {
                    blockGroupViewPresenter.RemoveBlockGroup(blockDragView);
                    blockDragView.SetSize(tutDataModel.unitBlockSize, tutDataModel.unitBlockSpace);
                    blockDragView.transform.SetParent(mapViewPresenter.dragParent);
                    blockDragView.transform.SetAsLastSibling();
                }
                else
                {
                    UnfilledMap(blockDragView);
                    blockDragView.transform.SetAsLastSibling();
                }
            }
        }

        /// <summary>
        /// Casts the pointer against the shared graphic raycaster and looks for the map grid. The
        /// hit point is turned into a cell index as floor(|local / size * mapLength|). Example:
        /// size 400, mapLength 4, local (150,-260) gives 1.5 and 2.6, so cell (1,2).
        /// </summary>
        private void ReleaseBlock(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game) == true)
            {
                var canvasRaycaster = GameGM.instance.graphicRaycaster;
                List<RaycastResult> raycastResults = new List<RaycastResult>();
                canvasRaycaster.Raycast(pointerEventData, raycastResults);
                bool hitMap = false;
                for (int i = 0; i < raycastResults.Count; i++)
                {
                    if (raycastResults[i].gameObject == mapViewPresenter.goMapGrid)
                    {
                        Vector2 localPos;
                        RectTransform rt = raycastResults[i].gameObject.GetComponent<RectTransform>();
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, raycastResults[i].screenPosition, pointerEventData.enterEventCamera, out localPos);
                        var ansPos = new Vector2(Mathf.FloorToInt(Mathf.Abs(localPos.x / rt.sizeDelta.x * tutDataModel.mapLength)), Mathf.FloorToInt(Mathf.Abs(localPos.y / rt.sizeDelta.y * tutDataModel.mapLength)));
                        AnswerCheck(blockDragView, ansPos);
                        hitMap = true;
                        break;
                    }
                }

                // A drop off the grid plays the incorrect sound and returns the block to the
                // panel.
                if (!hitMap)
                {
                    GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.incorrect, 0);
                    BackToUnfilledPanel(blockDragView);
                }
            }
        }
        #region On Block Interaction
        /// <summary>
        /// Pointer down and begin drag both call TryPickUpBlock, and pointer up and end drag both
        /// call ReleaseBlock; BlockDragView passes on only the first of each pair, so each runs
        /// once a gesture.
        /// </summary>
        private void OnPointerDown(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            TryPickUpBlock(blockDragView);
        }
        
        private void OnBeginDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            TryPickUpBlock(blockDragView);
        }

        private void OnDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game) == true)
            {
                // The screen point is turned into a world point through the main camera and the
                // block follows it, but only while game input is on.
                var worldPos = Camera.main.ScreenToWorldPoint(pointerEventData.position);
                blockDragView.SetPos(worldPos);
            }
        }

        private void OnEndDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            ReleaseBlock(blockDragView, pointerEventData);
        }

        private void OnPointerUp(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            ReleaseBlock(blockDragView, pointerEventData);
        }
        #endregion

        #endregion
    }
}
