/*
 * Runs the interactive tutorial for the colour-and-shape signal game on top of GameTutEngineBase.
 * Init caches presenters and the common UI from GameGM.instance, hooks screen-click and
 * signal-collision events and raises onEngineReady; TutorialStart then works out chapter progress
 * and either starts a forced goal or opens the finish window. Steps move on from three sources:
 * the UI continue callback (NextStep), screen taps (ScreenClicked) and signal collisions
 * (SignalCollision). Each source bumps tutStepNum, refreshes the text and restarts the
 * TutorialStepSetup coroutine, which acts on the current goal and step pair. Pause, progress,
 * skip, leave and finish windows share inputEnableList and tutDataModel.tutorialProgress, and they
 * end in resuming, exiting (onEngineExit) or switching to the real game (onEngineSwitch).
 */
using GameCommonUI;
using PelraVio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace f008_colorshape
{
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Shortcut to GameGM.instance.tutorialDataModel, set in SetupShortCut. Its
        /// tutorialProgress list holds one count per chapter, and a chapter still at -1 has not
        /// been opened yet. totalList, tutLevelList and tutString are indexed by the same chapter
        /// index.
        /// </summary>
        private TutorialDataModel tutDataModel;

        /// <summary>
        /// The presenters are null until SetupShortCut runs inside Init, so every step, window or
        /// collision method needs Init to have completed first.
        /// </summary>
        private SharedGameViewPresenter sharedPresenter;
        private BackgroundViewPresenter backgroundPresenter;
        private LeakageViewPresenter leakagePresenter;
        private TargetViewPresenter targetPresenter;
        private SignalViewPresenter signalPresenter;
        private LineViewPresenter linePresenter;

        /// <summary>
        /// Screen detector whose onScreenClicked event is routed to ScreenClicked by
        /// AssignViewEvents.
        /// </summary>
        private ScreenDetectorView buttonView;

        private GameCommonUI.CommonUI ui;
        /// <summary>
        /// RectTransform of the root of the tutor-hint parent, read once in SetupShortCut.
        /// </summary>
        private RectTransform uiCanvasRect;

        /// <summary>
        /// Remembers whether the current step wants taps. PauseTutorial turns the game group off
        /// whatever the step needs, so _ResumeTutorial reads this flag to know whether to turn it
        /// back on.
        /// </summary>
        private bool stepNeedGameInput = false;
        /// <summary>
        /// Input groups that are currently switched on. EnableInput keeps each group at most once.
        /// The list is created in Init, so calling any input method before Init throws a
        /// NullReferenceException.
        /// </summary>
        List<InputGroupType> inputEnableList;

        /// <summary>
        /// Marks a group as on. Only the hud and commonUI groups also change real UI state (HUD
        /// interactivity, the UI blocker's raycasts). The game group is only a flag, which
        /// ScreenClicked checks.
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
        /// List.Remove does nothing when the group is absent, so a repeated disable is harmless.
        /// The UI side effect for hud or commonUI is still applied on every call.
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

        /// <summary>
        /// Plain membership test. TutorialGoalStartFromWindow uses it as a gate and then disables
        /// commonUI at once, so a second click arrives while the group is off and is ignored.
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
        {
            bool isEnable = false;
            if (inputEnableList.Contains(theType))
            {
                isEnable = true;
            }
            return isEnable;
        }

        #region Unity methods
        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Drops every listener on the base-class engine events when this object is destroyed, so
        /// callers subscribed to the engine do not stay attached to it.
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

        #region Init
        /// <summary>
        /// The order matters here. The base Init runs first, then SetupShortCut fills the presenter
        /// fields before any presenter Init is called. The shared presenter is initialised before
        /// the target and signal presenters because they receive its dataClass. onEngineReady is
        /// raised only after input, events and UI are all in place.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            sharedPresenter.Init();
            targetPresenter.Init(sharedPresenter.dataClass);
            signalPresenter.Init(sharedPresenter.dataClass);
            linePresenter.Init();
            backgroundPresenter.Init();
            leakagePresenter.Init();

            // A background is installed from the passed list only when the background presenter
            // has none yet, so calling Init again keeps the existing one.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // A new list on each Init clears any input flags left over from a previous run.
            inputEnableList = new List<InputGroupType>();

            // -1 means no goal or step is chosen yet. TextSetup and TutorialStepSetup need valid
            // indices, so a goal must come from DetermineProgress (forced start) or from a window
            // button before any step runs.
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
            buttonView = GameGM.instance.detectorView;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            targetPresenter = GameGM.instance.targetPresenter;
            signalPresenter = GameGM.instance.signalPresenter;
            linePresenter = GameGM.instance.linePresenter;
            leakagePresenter = GameGM.instance.leakagePresenter;
            ui = GameGM.instance.commonUI;
            uiCanvasRect = this.ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        /// <summary>
        /// RemoveAllListeners comes before AddListener so that repeated Init calls do not stack
        /// handlers. It also removes any handler another object had put on these two events.
        /// </summary>
        private void AssignViewEvents()
        {
            buttonView.onScreenClicked.RemoveAllListeners();
            buttonView.onScreenClicked.AddListener(ScreenClicked);

            signalPresenter.onSignalCollision.RemoveAllListeners();
            signalPresenter.onSignalCollision.AddListener(SignalCollision);
        }

        /// <summary>
        /// The pause and skip buttons both go through PauseTutorial and differ only in the window
        /// type. NextStep is handed to the common UI setup as its step-advance callback.
        /// </summary>
        private void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.TutType0;

            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(delegate
            {
                PauseTutorial(TutorialWindowType.progressWindow);
            });

            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(delegate
            {
                PauseTutorial(TutorialWindowType.skipWindow);
            });

            GameGM.instance.commonUI.SetupTutorialCommonUI(hudData, NextStep);
        }
        #endregion

        #region Tutorial Progress
        /// <summary>
        /// Resizes the stored progress list to one entry per chapter in totalList, and new chapters
        /// get -1. When serverLevel is negative the list can only grow. When it is zero or more, a
        /// list longer than totalList is discarded and rebuilt, and entries above their chapter
        /// total are reset to 0 before new chapters are appended. Example: totalList {12,7} and
        /// progress {14} gives a difference of 1; 14 exceeds 12, so entry 0 becomes 0 and -1 is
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
                // If the stored list is already longer, the difference is negative, the loop below
                // never runs and the extra entries stay.
                int theDifference = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < theDifference; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }
                int theDifference = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                // A stored list longer than totalList is replaced by an empty one, and the
                // difference is recomputed, so every chapter restarts at -1.
                if (theDifference < 0)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    theDifference = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (theDifference == 0)
                {
                    // Equal lengths: any entry larger than its chapter total is reset to 0, not
                    // lowered to the total.
                    for (int g = 0; g < totalList.Length; g++)
                    {
                        if (totalList[g] < GameGM.instance.tutorialDataModel.tutorialProgress[g])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[g] = 0;
                        }
                    }
                }
                else
                {
                    // The stored list is shorter here, so looping over its own Count keeps
                    // totalList[g] in range.
                    for (int g = 0; g < GameGM.instance.tutorialDataModel.tutorialProgress.Count; g++)
                    {
                        if (totalList[g] < GameGM.instance.tutorialDataModel.tutorialProgress[g])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[g] = 0;
                        }
                    }
                }

                // Chapters the stored list did not yet cover are appended as -1 (not opened).
                for (int i = 0; i < theDifference; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }

        /// <summary>
        /// Returns true when chapter 0 is still -1. It also returns true when serverLevel is
        /// positive and a later chapter whose tutLevelList entry is at or below serverLevel is
        /// still -1. A null or empty progress list returns false. tutLevelList must be at least as
        /// long as the progress list.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
                {
                    if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1)
                    {
                        // Force tutorial
                        return true;
                    }
                    else
                    {
                        if (GameGM.instance.serverLevel > 0)
                        {
                            for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                            {
                                if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i] && GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
                                {
                                    // Force tutorial
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Two passes. First, on a forced start, it picks tutGoalNum: 0 if chapter 0 is unopened,
        /// then overwritten by each later unlocked chapter still at -1, so the highest such index
        /// wins. Example: levels {0,3,5}, serverLevel 6, progress {4,-1,-1} gives tutGoalNum 2. A
        /// non-forced start leaves tutGoalNum as it was (-1 after Init). The second pass sums
        /// goalsCount, sets availableTutBigChapter and opens unlocked chapters.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            bool progressChanged = false;
            if (wasForcedToTutorial)
            {
                if (this.tutDataModel.tutorialProgress != null)
                {
                    if (this.tutDataModel.tutorialProgress.Count > 0)
                    {
                        if (this.tutDataModel.tutorialProgress[0] == -1)
                        {
                            // Set gameTutorialNum to 0
                            this.tutGoalNum = 0;
                        }
                        if (GameGM.instance.serverLevel > 0)
                        {
                            for (int i = 1; i < this.tutDataModel.tutorialProgress.Count; i++)
                            {
                                if (GameGM.instance.serverLevel >= this.tutDataModel.tutLevelList[i] && this.tutDataModel.tutorialProgress[i] == -1)
                                {
                                    // Set gameTutorialNum to i
                                    this.tutGoalNum = i;
                                }
                            }
                        }
                    }
                }
            }

            // goalsCount is rebuilt from zero each call. availableTutBigChapter is only assigned
            // when a chapter qualifies, so if none does it keeps its earlier value.
            if (this.tutDataModel.tutorialProgress != null)
            {
                if (this.tutDataModel.tutorialProgress.Count > 0)
                {
                    this.goalsCount = 0;
                    if (GameGM.instance.serverLevel > 0)
                    {
                        for (int i = 0; i < this.tutDataModel.tutorialProgress.Count; i++)
                        {
                            // Each chapter whose unlock level is reached adds its total to
                            // goalsCount and becomes availableTutBigChapter, so that field ends at
                            // the highest qualifying index. Example: totalList {12,7},
                            // tutLevelList {0,3}, serverLevel 4 gives goalsCount 19 and
                            // availableTutBigChapter 1.
                            if (GameGM.instance.serverLevel >= this.tutDataModel.tutLevelList[i])
                            {
                                this.goalsCount += this.tutDataModel.totalList[i];
                                availableTutBigChapter = i;
                                // A reached chapter still at -1 is opened by setting it to 0, and
                                // this change is what triggers the progress event below.
                                if (this.tutDataModel.tutorialProgress[i] == -1)
                                {
                                    this.tutDataModel.tutorialProgress[i] = 0;
                                    progressChanged = true;
                                }
                            }
                        }
                        Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize<List<int>>(this.tutDataModel.tutorialProgress));
                        Debug.Log("Goals count = " + this.goalsCount);
                    }
                    else
                    {
                        for (int i = 0; i < this.tutDataModel.tutorialProgress.Count; i++)
                        {
                            // With no positive server level, only chapter 0 counts toward
                            // goalsCount, opened or not, and it is opened here only while it is
                            // still at -1.
                            if (i == 0&& GameGM.instance.serverLevel >= this.tutDataModel.tutLevelList[i])
                            {
                                this.goalsCount += this.tutDataModel.totalList[i];
                                availableTutBigChapter = i;
                                if (this.tutDataModel.tutorialProgress[i] == -1)
                                {
                                    this.tutDataModel.tutorialProgress[i] = 0;

                                    progressChanged = true;
                                }
                            }
                        }
                    }
                }



                // Listeners hear about the progress only when at least one chapter was opened, and
                // they receive the live list, not a copy made here.
                if (progressChanged)
                {
                    if (this.onTutorialProgressUpdate != null)
                    {
                        this.onTutorialProgressUpdate.Invoke(this.tutDataModel.tutorialProgress);
                    }
                }
            }
        }
        #endregion

        #region Gameplay
        /// <summary>
        /// Waits for the base GameStart, then plays the background music and start animation.
        /// DetermineProgress must run before the branch: the forced path needs tutGoalNum, and both
        /// paths' windows need goalsCount and availableTutBigChapter.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            yield return StartCoroutine(GameStart());

            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayTutStartAnim();

            DetermineProgress(isForcedToTutorial);
            if (isForcedToTutorial)
            {
                this.ForcedTutorial();
            }
            else
            {
                StartCoroutine(SetupFinishWindow());
            }
        }

        /// <summary>
        /// Passing no goal keeps the tutGoalNum chosen by DetermineProgress and makes
        /// TutorialGoalStart enable the commonUI group straight away.
        /// </summary>
        private void ForcedTutorial()
        {
            TutorialGoalStart();
        }

        /// <summary>
        /// Handler for a goal button or the next-goal action in a window. It acts only while
        /// commonUI input is on and turns that group off first, so repeated clicks during the
        /// transition start nothing. The scene is cleared before the new goal starts, so signals,
        /// leakage and hints from the previous goal do not remain.
        /// </summary>
        private void TutorialGoalStartFromWindow(int goalNum)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                this.DisableInput(InputGroupType.commonUI);
                this.ui.TutorialGoalStartFromWindow();
                SceneClear();
                TutorialGoalStart(goalNum);
            }
        }

        /// <summary>
        /// Stops the running step coroutine and any finish animation before starting over,
        /// otherwise an old step's delayed actions would run into the new goal. The step always
        /// resets to 0, and the goal changes only when one is passed.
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
                tutGoalNum = (int)goal;
            }

            tutStepNum = 0;
            // An out-of-range goal only logs an error here, and the code carries on to TextSetup.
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
            // Restores normal time in case a pause left it at 0. Game taps stay off until a tap
            // step turns them on, and the HUD becomes usable.
            TimeScaleControl(1f);
            AllowGameInput(false);
            EnableInput(InputGroupType.hud);
            // On the forced path, commonUI is enabled here. From a window it stays off until step
            // 0 of the goal turns it on.
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }

        /// <summary>
        /// One coroutine per step: it waits for the end of the frame, then runs only the branch
        /// matching the current goal and step, and an unmatched pair does nothing. Steps that end
        /// with the continue button shown wait for NextStep. Goal 0 steps 4 and 9 and goal 1 step 4
        /// enable game input and wait for ScreenClicked. Goal 0 steps 5 and 10 and goal 1 step 5
        /// wait for a target hit in SignalCollision. Goal 1 step 3 waits for a leakage hit.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            yield return new WaitForEndOfFrame();

            if (tutGoalNum == 0)
            {
                if (tutStepNum == 0)
                {
                    // Step 0 builds the goal's target and line, then shows the dialog with the
                    // continue button hidden for one second so it cannot be pressed at once.
                    TutorialGameObjectSetup1();
                    EnableInput(InputGroupType.commonUI);
                    ui.TutorialDialogActive(true);
                    ui.TutorialContinueBtnActive(false);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 1)
                {
                    RectTransform hintRect = null;
                    TextureMask_RoundedRectangle blackMask;
                    Rect brightArea;
                    Vector2 targetPos1 = targetPresenter.listOfTargets[0].transform.position;
                    Vector2 targetSize = new Vector2(4000, 200);
                    // CreateTextureMask pairs each position with the size at the same array index.
                    // The returned rect is registered so the next ClearShownTutorialHints removes
                    // it.
                    hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 2)
                {
                    ClearShownTutorialHints();
                    yield return new WaitForSeconds(0.5f);
                    linePresenter.TutorialActiveMode(0);
                    RectTransform hintRect = null;
                    TextureMask_RoundedRectangle blackMask;
                    Rect brightArea;
                    Vector2 targetPos1 = linePresenter.hints[0].transform.position;
                    // The highlight centre is moved 0.7 world units down from the line hint's
                    // position before the mask is built.
                    targetPos1.y -= 0.7f;
                    Vector2 targetSize = new Vector2(200, 370);
                    hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 3)
                {
                    // A signal is created moving at speed 0.05 and allowed to travel for 2.5
                    // seconds. It is then stopped with speed 0, so the three-part mask below is
                    // placed around where it has come to rest.
                    TutorialGameObjectSetup1Part2();
                    ClearShownTutorialHints();
                    yield return new WaitForSeconds(2.5f);
                    signalPresenter.listOfSignals[0].SpeedSetup(0);
                    RectTransform hintRect = null;
                    TextureMask_RoundedRectangle blackMask;
                    Rect brightArea;

                    Vector2 targetPos1 = linePresenter.hints[0].transform.position;
                    Vector2 targetSize1 = new Vector2(250, 150);

                    Vector2 targetPos2 = signalPresenter.listOfSignals[0].transform.position;
                    Vector2 targetSize2 = new Vector2(250, 250);

                    Vector2 targetPos3 = targetPresenter.listOfTargets[1].transform.position;
                    Vector2 targetSize3 = new Vector2(300, 300);

                    hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2, targetPos3 }, new Vector2[] { targetSize1, targetSize2, targetSize3 }, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 4)
                {
                    ClearShownTutorialHints();
                    Vector2 pos = buttonView.transform.position;
                    RectTransform hintRect = null;
                    // Places a click-hand hint over the screen detector and enables game taps.
                    // ScreenClicked advances this step.
                    hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    AllowGameInput(true);
                }
                else if (tutStepNum == 5)
                {
                    ClearShownTutorialHints();
                    // Changes the target, then sets the stopped signal moving again at speed 0.05.
                    // Its collision with a target at step 5 is what advances the goal.
                    targetPresenter.ChangeTarget();
                    signalPresenter.listOfSignals[0].SpeedSetup(0.05f);
                }
                else if (tutStepNum == 6)
                {
                    ui.TutorialDialogActive(true);
                    ui.TutorialContinueBtnActive(false);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 7)
                {
                    linePresenter.TutorialActiveMode(1);
                    RectTransform hintRect = null;
                    TextureMask_RoundedRectangle blackMask;
                    Rect brightArea;
                    Vector2 targetPos1 = linePresenter.hints[1].transform.position;
                    targetPos1.y -= 0.7f;
                    Vector2 targetSize = new Vector2(200, 370);
                    hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 8)
                {
                    TutorialGameObjectSetup1Part3();
                    ClearShownTutorialHints();
                    yield return new WaitForSeconds(2.5f);
                    signalPresenter.listOfSignals[0].SpeedSetup(0);
                    RectTransform hintRect = null;
                    TextureMask_RoundedRectangle blackMask;
                    Rect brightArea;

                    Vector2 targetPos1 = linePresenter.hints[1].transform.position;
                    Vector2 targetSize1 = new Vector2(250, 150);

                    Vector2 targetPos2 = signalPresenter.listOfSignals[0].transform.position;
                    Vector2 targetSize2 = new Vector2(250, 250);

                    Vector2 targetPos3 = targetPresenter.listOfTargets[1].transform.position;
                    Vector2 targetSize3 = new Vector2(300, 300);

                    hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2, targetPos3 }, new Vector2[] { targetSize1, targetSize2, targetSize3 }, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 9)
                {
                    ClearShownTutorialHints();
                    Vector2 pos = buttonView.transform.position;
                    RectTransform hintRect = null;
                    hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    AllowGameInput(true);
                }
                else if (tutStepNum == 10)
                {
                    // Restarts the signal at -0.05, the opposite sign from step 5, and changes the
                    // target. The step-10 collision advances the goal.
                    signalPresenter.listOfSignals[0].SpeedSetup(-0.05f);
                    ClearShownTutorialHints();
                    targetPresenter.ChangeTarget();
                }
                else if (tutStepNum == 11)
                {
                    ui.TutorialDialogActive(true);
                    ui.TutorialContinueBtnActive(false);
                    yield return new WaitForSeconds(1f);
                    // The finish animation's enumerator is stored so TutorialGoalStart can stop it
                    // if a new goal starts while it plays. The continue button appears only after
                    // the animation ends.
                    tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                    yield return StartCoroutine(tutFinishTickIEnumerator);
                    ui.TutorialContinueBtnActive(true);
                }
            }



            else if (tutGoalNum == 1)
            {
                if (tutStepNum == 0)
                {
                    // Goal 1 opens both tutorial lines, 0 and 1, before showing its dialog.
                    TutorialGameObjectSetup1();
                    linePresenter.TutorialActiveMode(0);
                    linePresenter.TutorialActiveMode(1);
                    EnableInput(InputGroupType.commonUI);
                    ui.TutorialDialogActive(true);
                    ui.TutorialContinueBtnActive(false);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 1)
                {
                    int lineID = 1;
                    float x = Mathf.Lerp(linePresenter.listOfLines[lineID].transform.position.x, targetPresenter.listOfTargets[1].transform.position.x, 0.3f);
                    float y = linePresenter.listOfLines[lineID].transform.position.y;
                    Vector2 leakagePosition = new Vector2(x, y);
                    leakagePresenter.InstantiateLeakage(0, leakagePosition);
                    yield return new WaitForSeconds(1f);

                    RectTransform hintRect = null;
                    TextureMask_RoundedRectangle blackMask;
                    Rect brightArea;
                    Vector2 targetPos1 = leakagePresenter.listOfLeakage[0].transform.position;
                    Vector2 targetSize1 = new Vector2(200, 200);
                    hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize1 }, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 2)
                {
                    TutorialGameObjectSetup2Part1();
                    ClearShownTutorialHints();
                    yield return new WaitForSeconds(2f);
                    signalPresenter.listOfSignals[0].SpeedSetup(0);

                    RectTransform hintRect = null;
                    TextureMask_RoundedRectangle blackMask;
                    Rect brightArea;

                    Vector2 targetPos1 = leakagePresenter.listOfLeakage[0].transform.position;
                    Vector2 targetSize1 = new Vector2(200, 200);

                    Vector2 targetPos2 = signalPresenter.listOfSignals[0].transform.position;
                    Vector2 targetSize2 = new Vector2(200, 200);

                    hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2 }, new Vector2[] { targetSize1, targetSize2 }, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    yield return new WaitForSeconds(1f);
                    ui.TutorialContinueBtnActive(true);
                }
                else if (tutStepNum == 3)
                {
                    // Sends the signal at -0.05 towards the leakage with no continue button.
                    // SignalCollision reacts to a leakage hit only at this exact step and then
                    // shows the button again.
                    signalPresenter.listOfSignals[0].SpeedSetup(-0.05f);
                    ClearShownTutorialHints();
                }
                else if (tutStepNum == 4)
                {
                    ClearShownTutorialHints();
                    Vector2 pos = buttonView.transform.position;
                    RectTransform hintRect = null;
                    hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    AllowGameInput(true);
                }
                else if (tutStepNum == 5)
                {
                    signalPresenter.listOfSignals[0].SpeedSetup(-0.05f);
                    ClearShownTutorialHints();
                    targetPresenter.ChangeTarget();
                }
                else if (tutStepNum == 6)
                {
                    ui.TutorialDialogActive(true);
                    ui.TutorialContinueBtnActive(false);
                    yield return new WaitForSeconds(1f);
                    tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                    yield return StartCoroutine(tutFinishTickIEnumerator);
                    ui.TutorialContinueBtnActive(true);
                }
            }
        }

        /// <summary>
        /// Continue-button handler. Every step except the last of goals 0 and 1 advances and
        /// restarts the step coroutine. The last step (11 for goal 0, 6 for goal 1) closes the
        /// dialog and finishes the part instead. Any other tutGoalNum does nothing.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        default:
                            ui.TutorialNextStep();
                            tutStepNum++;
                            TextSetup();
                            tutStepIEumerator = TutorialStepSetup();
                            StartCoroutine(tutStepIEumerator);
                            break;
                        case 11:
                            ui.TutorialDialogActive(false);
                            FinishTutPart(0);
                            break;
                    }
                    break;
                case 1:
                    switch (tutStepNum)
                    {
                        default:
                            ui.TutorialNextStep();
                            tutStepNum++;
                            TextSetup();
                            tutStepIEumerator = TutorialStepSetup();
                            StartCoroutine(tutStepIEumerator);
                            break;
                        case 6:
                            ui.TutorialDialogActive(false);
                            FinishTutPart(1);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the hint text for the current goal and step, plus a counter label with a one-based
        /// step number over the goal's hint count. Example: step 3 of 12 hints shows 4 / 12. Both
        /// indices must be valid, and -1 throws.
        /// </summary>
        private void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        /// <summary>
        /// The flag is stored together with the group state so a pause and resume can restore taps
        /// for steps that need them.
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
        /// Registers a hint in the UI's shared list so it can be hidden on pause, shown on resume
        /// and destroyed when the step changes.
        /// </summary>
        private void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// Walks the list from the end so RemoveAt does not shift entries that are still to be
        /// visited. It then destroys every child of the hint parent as well, which also removes
        /// hints that were never registered, such as ones from CreateClickHand's parent.
        /// </summary>
        private void ClearShownTutorialHints()
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                RectTransform deleteObject = ui.shownTutorHintList[i];
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(deleteObject.gameObject);
            }
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Removes signals, leakage and line hints between goals. Targets are not removed here.
        /// </summary>
        private void ClearAllTutorialObjects()
        {
            signalPresenter.RemoveAllSignal();
            leakagePresenter.RemoveAllLeakage();
            linePresenter.RemoveAllHints(2);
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

        /// <summary>
        /// Reports the finished part to the progress window, which in finished mode may raise the
        /// progress count through GoalStateSetup. The loop bound is tutGoalNum, so only chapters
        /// before the current goal's index are forced from -1 to 0.
        /// </summary>
        private void FinishTutPart(int part)
        {
            // Make sure no previous goal is still with -1 progress
            for (int i = 0; i < this.tutGoalNum; i++)
            {
                if (tutDataModel.tutorialProgress[i] < 0)
                {
                    tutDataModel.tutorialProgress[i] = 0;
                }
            }
            StartCoroutine(SetupProgressWindow(part, true));
        }
        #endregion

        #region Public delegation events
        /// <summary>
        /// Everything is frozen before a window opens. All three input groups go off, time scale
        /// drops to 0, and the HUD, dialog and registered hints are hidden. stepNeedGameInput is
        /// left alone so resume knows whether taps were wanted.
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
        /// commonUI stays off while the window animates out. The local flag is set by the
        /// window-out event, and the single listener added after RemoveAllListeners is the one
        /// awaited. Everything hidden by PauseTutorial then comes back, and game taps return only
        /// when the step needs them.
        /// </summary>
        private IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate
            {
                finishAnim = true;
            });

            ui.ResumeTutorial();

            yield return new WaitUntil(() => finishAnim == true);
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

        #region TutorWindow Setup
        /// <summary>
        /// Builds the progress window's data. The goal states are computed before the count below,
        /// so a goal completed in finished mode is already included in the shown count. The HUD
        /// out-animation can be skipped when the HUD has already played it.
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
            data.goalStates = this.GoalStateSetup(currentPart, finished);
            data.progressList = this.tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            data.place = this.ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;
            int count = 0;
            // Adds up progress entries of 1 or more over the unlocked chapters, so entries of 0 or
            // -1 add nothing. Example: progress {12,3} with goalsCount 19 shows 15 / 19.
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                {
                    count += tutDataModel.tutorialProgress[i];
                }
            }
            data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + count + " / " + this.goalsCount + "</color></size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            // Each goal button in the list restarts the tutorial at that goal through
            // TutorialGoalStartFromWindow.
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            if (finished)
            {
                // Only the last unlocked chapter is checked. While it is incomplete, the window
                // offers exit or the next goal (currentPart + 1). Once it is complete, the only
                // action leads to the finish window.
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
                // Opened from a pause: the left button goes to the leave-confirmation window and
                // the right one resumes the current step.
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = delegate
                {
                    ResumeTutorial();
                };
                data.rightString = "繼續教學";
            }

            // commonUI is enabled only after the UI has finished building the window, so its
            // buttons cannot fire during the entry animation.
            yield return StartCoroutine(ui.SetupProgressWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Finish window shown on a non-forced start or after all unlocked chapters are done. Goal
        /// states are built with no current part, so this call never changes progress.
        /// </summary>
        private IEnumerator SetupFinishWindow()
        {
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = tutDataModel.tutorialTitles;
            data.goalStates = this.GoalStateSetup(null, false);
            data.progressList = this.tutDataModel.tutorialProgress;
            data.totalList = this.tutDataModel.totalList;
            data.place = this.ui.tutorWindowList[1].layoutGroupParent;
            data.bigChapterCount = availableTutBigChapter + 1;

            bool allFinish = false;
            // The loop stops at the first unlocked chapter whose progress is below its total, and
            // allFinish becomes true only when it reaches the last unlocked chapter. Example:
            // totals {12,7}, progress {12,5}, last unlocked 1 gives a break at i = 1, so allFinish
            // stays false.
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
                data.progressTxt = "此遊戲的互動教學已完成。" + "\n" + "你可點選「重溫」以進行該教學部份";
            }
            else
            {
                data.progressTxt = "此遊戲的互動教學尚未完成。" + "\n" + "你可點選「教學」或「重溫」以進行該教學部份";
            }

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // The left button exits the engine. The right one leaves the tutorial for the game
            // through the restart-popup sequence.
            data.leftAction = ExitEngine;
            data.leftString = "離開";
            data.rightAction = LeaveTutToGameFromFinishWindow;
            data.rightString = "開始遊戲";

            yield return StartCoroutine(ui.FinishWindowSetup(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Skip confirmation: the base class's SkipWindowSetting receives the leave-to-game action
        /// and ResumeTutorial as the two choices. commonUI is re-enabled once the window is up.
        /// </summary>
        private IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);
            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Leave confirmation: one choice exits the engine, the other goes back to the pause-mode
        /// progress window for the current goal.
        /// </summary>
        private IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, delegate { SwitchWindowToProgressWindow(tutGoalNum, false); });
            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Lays all goals of the unlocked chapters out in one flat list of goalsCount entries. For
        /// flat index i, chapter totals are subtracted until i fits a chapter, and value becomes
        /// the sum of the earlier chapters' totals, so i - value is the index inside that chapter.
        /// A local index below the chapter's progress is finished, an equal one is notFinished, and
        /// a higher one is notOpened. When i equals the current part and that chapter's progress
        /// has not yet passed it, the progress is incremented, the goal is marked waitForFinishAnim
        /// and updated is set.
        /// </summary>
        private GameCommonUI.TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            GameCommonUI.TutorialGoalStateType[] goalsArray = new GameCommonUI.TutorialGoalStateType[goalsCount];
            int currentBigChapter = 0;
            bool updated = false;
            for (int i = 0; i < goalsCount; i++)
            {
                int p = i;
                // Example: totalList {3,2}, both chapters unlocked. For i = 3, p = 3 is not below
                // 3, so it becomes 0 and fits chapter 1 (0 < 2), giving currentBigChapter 1 with
                // value 3 below.
                for (int s = 0; s < availableTutBigChapter + 1; s++)
                {
                    if (p >= tutDataModel.totalList[s])
                    {
                        p -= tutDataModel.totalList[s];
                    }
                    else
                    {
                        currentBigChapter = s;
                        break;
                    }
                }

                int value = 0;
                if (_currentPart != null && i == (int)_currentPart)
                {
                    for (int d = 0; d < currentBigChapter; d++)
                    {
                        value += tutDataModel.totalList[d];
                    }
                }
                else
                {
                    for (int d = 0; d < currentBigChapter; d++)
                    {
                        value += tutDataModel.totalList[d];
                    }
                }

                if (setupForFinishedTutorial)
                {
                    // Finished mode increments when the chapter's progress is at most the local
                    // index, i.e. below local + 1. Example: current part 3 with progress[1] = 0
                    // makes progress[1] 1, and goal 3 shows waitForFinishAnim.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[currentBigChapter] < _currentPart - value + 1)
                    {
                        tutDataModel.tutorialProgress[currentBigChapter]++;
                        goalsArray[i] = TutorialGoalStateType.waitForFinishAnim;
                        updated = true;
                    }
                    else if (tutDataModel.tutorialProgress[currentBigChapter] > i - value)
                    {
                        goalsArray[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[currentBigChapter] == i - value && updated == false)
                    {
                        goalsArray[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        goalsArray[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // Pause mode increments only when the chapter's progress is strictly below the
                    // current part's local index.
                    if (_currentPart != null && i == (int)_currentPart && tutDataModel.tutorialProgress[currentBigChapter] < _currentPart - value)
                    {
                        tutDataModel.tutorialProgress[currentBigChapter]++;
                        goalsArray[i] = TutorialGoalStateType.waitForFinishAnim;
                        updated = true;
                    }
                    else if (tutDataModel.tutorialProgress[currentBigChapter] > i - value)
                    {
                        goalsArray[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[currentBigChapter] == i - value)
                    {
                        goalsArray[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        goalsArray[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }

            // The progress event fires only if this call incremented a chapter count.
            if (updated)
            {
                if (onTutorialProgressUpdate != null)
                {
                    onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
                }
            }

            return goalsArray;
        }

        //START Methods of other frame switching
        private void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// Each window switch turns commonUI off, starts the UI transition and waits 0.8 seconds of
        /// unscaled time, so the wait is unaffected by any time scale, then builds the next window.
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
            // The HUD already played its out animation when the pause opened the first window, so
            // it is not played again.
            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }
        //END Methods of other frame switching

        //START Methods of args.leftString = "離開";
        private void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        /// <summary>
        /// Plays the UI exit transition and waits half a second of real time before telling
        /// listeners the engine is closing.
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
        //END Methods of args.leftString = "離開";

        //START Methods of args.rightString = "開始遊戲";
        private void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Waits for the finish window's out event, plays the background restart animation and
        /// waits half a second, then shows the restart popup and waits for its end event. Only
        /// after that are the scene and this object's coroutines cleared, time restored and
        /// onEngineSwitch raised. Each wait uses a local flag set by the single listener added
        /// after RemoveAllListeners.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate
            {
                finishAnim = true;
            });
            ui.StartGameFromFinishWindow();
            yield return new WaitUntil(() => finishAnim == true);

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate
            {
                afterRestartPopupShown = true;
            });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown == true);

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
        /// Same sequence as the finish-window path, but the out transition starts from the skip
        /// popup.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate
            {
                finishAnim = true;
            });
            ui.StartGameFromSkipPopUp();
            yield return new WaitUntil(() => finishAnim == true);

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate
            {
                afterRestartPopupShown = true;
            });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown == true);

            GameReset();
            TimeScaleControl(1);
            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }
        //END Methods of args.rightString = "開始遊戲";

        //START Methods of game reset
        private void GameReset()
        {
            // The scene is cleared first, then StopAllCoroutines ends every coroutine started on
            // this component, including any pending step coroutine or window transition.
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        private void SceneClear()
        {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }
        //END Methods of game reset
        #endregion

        #region Gameplay
        private void ScreenClicked(UnityEngine.EventSystems.PointerEventData data)
        {
            if (inputEnableList.Contains(InputGroupType.game))
            {
                bool isNextTutorialStep = false;
                switch (tutGoalNum)
                {
                    case 0:
                        if (tutStepNum == 4)
                        {
                            isNextTutorialStep = true;
                        }
                        else if (tutStepNum == 9)
                        {
                            isNextTutorialStep = true;
                        }
                        break;
                    case 1:
                        if (tutStepNum == 4)
                        {
                            isNextTutorialStep = true;
                        }
                        break;

                    default:
                        break;
                }

                if (isNextTutorialStep)
                {
                    AllowGameInput(false);
                    tutStepNum++;
                    TextSetup();
                    tutStepIEumerator = TutorialStepSetup();
                    StartCoroutine(tutStepIEumerator);
                }
            }
        }

        /// <summary>
        /// Target hits advance only at the collision steps (goal 0 steps 5 and 10, goal 1 step 5).
        /// A hit at any other step plays no animation or sound. On a valid hit, input goes off, the
        /// signal plays its correct animation, the text updates and the next step coroutine starts.
        /// </summary>
        private void SignalCollision(SignalView sv, Collider2D obj)
        {
            if (obj.gameObject.GetComponent<TargetView>() != null)
            {
                TargetView targetView = obj.gameObject.GetComponent<TargetView>();
                Debug.Log("collider with TargetView");
                bool isNextTutorialStep = false;
                switch (tutGoalNum)
                {
                    case 0:
                        if (tutStepNum == 5)
                        {
                            isNextTutorialStep = true;
                        }
                        else if (tutStepNum == 10)
                        {
                            isNextTutorialStep = true;
                        }
                        break;
                    case 1:
                        if (tutStepNum == 5)
                        {
                            isNextTutorialStep = true;
                        }
                        break;
                    default:
                        break;
                }
                if (isNextTutorialStep == true)
                {
                    AllowGameInput(false);
                    sv.CorrectAnim();
                    tutStepNum++;
                    TextSetup();
                    ui.PlaySFX(CommonGameSoundType.correct);
                    Debug.Log("SignalCollision");
                    tutStepIEumerator = TutorialStepSetup();
                    StartCoroutine(tutStepIEumerator);
                }
            }

            if (obj.gameObject.GetComponent<LeakageView>() != null)
            {
                // A leakage hit matters only at goal 1 step 3. The leakage is disabled and the
                // signal is switched to the opposite colour and type with 1 - id, so 0 and 1 swap,
                // while its line is kept. The signal is then stopped, the first hint prefab is
                // shown and the continue button re-enabled, so NextStep moves on to the tap step.
                if (tutGoalNum == 1 && tutStepNum == 3)
                {
                    GameGM.instance.commonUI.PlaySFX(leakagePresenter.lightningHit);
                    LeakageView leakageView = obj.gameObject.GetComponent<LeakageView>();
                    leakagePresenter.DisableLeakage(leakageView);
                    Debug.Log(" collider with leakage");
                    int nextColor = 1 - sv.attr.colorId;
                    int nextType = 1 - sv.attr.typeId;
                    SignalAttr nextAttr = new SignalAttr(nextColor, nextType, sv.attr.lineId);
                    signalPresenter.SwitchSignal(sv, nextAttr);
                    signalPresenter.listOfSignals[0].SpeedSetup(0);
                    RectTransform hintRect = null;
                    hintRect = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], ui.tutorHintsParent);
                    AddTutorialHintsToList(hintRect);
                    ui.TutorialContinueBtnActive(true);
                }
            }
        }

        private IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(CheckAnswer());
        }

        private int CountMatchedConnectPoints()
        {
            int value = 0;
            return value;
        }
        #endregion

        #region TutorialMethod
        private void TutorialGameObjectSetup1()
        {
            linePresenter.TutorialActiveLine(2);
            int targetColor = 1;
            int targetType = 0;
            int targetLine = 0;
            int targetNeed = 1;
            SignalAttr targetAttr_0 = new SignalAttr(targetColor, targetLine, 0);
            SignalAttr targetAttr_1 = new SignalAttr(targetType, targetNeed, 2);
            targetPresenter.CreateTarget(targetAttr_0, targetAttr_1);
        }

        private void TutorialGameObjectSetup1Part2()
        {
            SignalAttr signalAttr = new SignalAttr(0, 0, 0);
            Vector2 position = targetPresenter.listOfTargets[0].transform.position;
            signalPresenter.CreateSignal(signalAttr, position, 0.05f);
        }

        private void TutorialGameObjectSetup1Part3()
        {
            SignalAttr signalAttr = new SignalAttr(0, 0, 1);
            Vector2 position = targetPresenter.listOfTargets[0].transform.position;
            signalPresenter.CreateSignal(signalAttr, position, 0.05f);
        }

        private void TutorialGameObjectSetup2Part1()
        {
            // Identical to Setup1Part3, a line-1 signal at the first target, used by goal 1 step 2
            // before the leakage lesson.
            SignalAttr signalAttr = new SignalAttr(0, 0, 1);
            Vector2 position = targetPresenter.listOfTargets[0].transform.position;
            signalPresenter.CreateSignal(signalAttr, position, 0.05f);
        }
        #endregion
    }
}
