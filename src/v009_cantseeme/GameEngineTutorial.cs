/*
 * Runs a step-by-step interactive tutorial on top of GameTutEngineBase, where the player picks the
 * right falling umbrella to match a shown hint. Init takes presenters and UI from the GameGM
 * singleton and must finish before TutorialStart, which either runs the goal chosen by
 * DetermineProgress or opens the finish window. Each step is a coroutine picked by tutGoalNum and
 * tutStepNum; it advances through NextStep, through a correct click in UmbrellaClicked, or ends
 * with FinishTutPart opening the progress window. The shared inputEnableList gates hud, commonUI
 * and game input, and the pause, skip, leave and exit flows swap windows through short coroutines.
 * Progress lives per chapter in tutorialProgress, where -1 means not opened and other values count
 * finished goals.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelraVio;
using UnityEngine;
using UnityEngine.UI;

namespace v009_cantseeme{
    public class GameEngineTutorial : GameTutEngineBase {
        // Model
        private TutorialDataModel tutDataModel;
        // Presenter
        private SharedGameViewPresenter sharePresenter;
        private BackgroundViewPresenter backgroundPresenter;
        private UmbrellaViewPresenter umbrellaPresenter;
        private HintViewPresenter hintPresenter;

        // view
        private GameCommonUI.CommonUI ui;

        // others
        private RectTransform uiCanvasRect;

        /// <summary>
        /// Position of the umbrella presenter's rightBottom marker taken in Init;
        /// ClearAllTutorialObjects puts it back after the object setups have moved the marker to
        /// halvedPos.
        /// </summary>
        private Vector3 originalPos;
        /// <summary>
        /// Same x as rightBottom with y halfway up to leftTop; with rightBottom at y -5 and leftTop
        /// at y 5 the y is 0. The two-argument Vector3 constructor leaves z at 0.
        /// </summary>
        private Vector3 halvedPos;
        /// <summary>
        /// Three start and three end points filled by PositionSetup and passed to
        /// TutorialCreateUmbrella, one pair per umbrella.
        /// </summary>
        private Vector2 startPos1, startPos2, startPos3, endPos1, endPos2, endPos3;

        /// <summary>
        /// Records whether the current step turned game input on, so _ResumeTutorial can turn it
        /// back on after PauseTutorial has switched every input group off.
        /// </summary>
        private bool stepNeedGameInput;

        /// <summary>
        /// Set of enabled input groups; EnableInput never adds a duplicate. It is created in Init,
        /// so any input call made before Init would hit a null list.
        /// </summary>
        private List<InputGroupType> inputEnableList;

        // functions
        // private functions
        void EnableInput(InputGroupType theType) {
            if( !inputEnableList.Contains(theType) ) {
                inputEnableList.Add(theType);
            }
            if( theType == InputGroupType.hud ) {
                HUDViewInputUpdate(true);
            }
            if(theType==InputGroupType.commonUI) {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// List.Remove does nothing when the group is absent, so disabling a group twice is
        /// harmless; the hud and commonUI side effects are reapplied each time anyway.
        /// </summary>
        void DisableInput(InputGroupType theType) {
            inputEnableList.Remove(theType);
            if( theType == InputGroupType.hud ) {
                HUDViewInputUpdate(false);
            }
            if(theType==InputGroupType.commonUI) {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
        }

        void HUDViewInputUpdate(bool canInput) {
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// Membership test on inputEnableList; TutorialGoalStartFromWindow uses it so that only the
        /// first click on a goal button is acted on.
        /// </summary>
        bool CheckInputEnabled(InputGroupType theType) {
            if( inputEnableList.Contains(theType) ) {
                return true;
            } else {
                return false;
            }
        }
        
        // overridden functions
        protected override void Start() {
            base.Start();
        }

        protected override void Update() {
            base.Update();
        }

        // public functions
        private void OnDestroy() {
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();

            onEngineSwitch.RemoveAllListeners();
        }

        // init function
        public IEnumerator Init(List<GameObject> background) {
            yield return StartCoroutine(base.Init());

            SetupShortCut();
            // The pools passed to the next two Init calls come from sharePresenter, so it has to
            // be initialised first.
            sharePresenter.Init();
            hintPresenter.Init(
                sharePresenter.hintTopPool,
                sharePresenter.hintShapePool,
                sharePresenter.hintRotatePool,
                sharePresenter.hintPatternPool,
                sharePresenter.colorPool
            );
            umbrellaPresenter.Init(
                sharePresenter.topPool,
                sharePresenter.shapePool,
                sharePresenter.secondShapePool,
                sharePresenter.patternPool,
                sharePresenter.colorPool
            );
            backgroundPresenter.Init();
            // The background list is applied only when the presenter reports no current
            // background, so a repeated Init keeps the one already shown.
            if( !backgroundPresenter.GetCurrentBackground() )
                backgroundPresenter.SetupBackground(background);

            originalPos = umbrellaPresenter.rightBottom.position;
            // Taken while rightBottom still has its original position, so halvedPos is always the
            // midpoint between the untouched markers.
            halvedPos = new Vector3(umbrellaPresenter.rightBottom.position.x, Mathf.Lerp(umbrellaPresenter.rightBottom.position.y, umbrellaPresenter.leftTop.position.y, 0.5f));

            // A fresh list on every Init, so input groups enabled during an earlier run do not
            // carry over.
            inputEnableList = new List<InputGroupType>();

            // -1 means no goal or step is chosen yet; DetermineProgress or a goal button in a
            // window sets real values later.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            // Event wiring and common UI setup come after the presenters are initialised, because
            // they register handlers on those presenters and on the common UI.
            AssignViewEvents();
            SetupCommonUI();

            if( onEngineReady != null )
                onEngineReady.Invoke();
        }

        /// <summary>
        /// Caches the GameGM singleton's model, presenters and common UI in fields so the rest of
        /// the class does not go through GameGM.instance for them.
        /// </summary>
        void SetupShortCut() {
            tutDataModel = GameGM.instance.tutorialDataModel;
            sharePresenter = GameGM.instance.sharePresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            umbrellaPresenter = GameGM.instance.umbrellaPresenter;
            hintPresenter = GameGM.instance.hintPresenter;
            ui = GameGM.instance.commonUI;

            // Transform.root is the topmost transform above the hints parent, and its
            // RectTransform is kept in uiCanvasRect.
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Each event is cleared before the handler is added, so the handler stays registered
        /// exactly once even if Init runs again on the same presenters.
        /// </summary>
        void AssignViewEvents() {
            umbrellaPresenter.onUmClicked.RemoveAllListeners();
            umbrellaPresenter.onUmClicked.AddListener(UmbrellaClicked);

            umbrellaPresenter.onUmOutOfBound.RemoveAllListeners();
            umbrellaPresenter.onUmOutOfBound.AddListener(UmbrellaOutOfBound);

            hintPresenter.onHintPlaySound.RemoveAllListeners();
            hintPresenter.onHintPlaySound.AddListener(PlayHintSound);
        }

        /// <summary>
        /// The pause and skip buttons both go through PauseTutorial, differing only in the window
        /// type; each is cleared before adding so repeated setup does not stack handlers.
        /// </summary>
        void SetupCommonUI() {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.TutType0;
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

            // NextStep is handed to the common UI setup as a callback; NextStep is what moves a
            // goal from one step to the next or finishes it.
            GameGM.instance.commonUI.SetupTutorialCommonUI(hudData, NextStep);
        }

        /// <summary>
        /// Brings the stored progress list to the length of totalList. With a negative serverLevel
        /// it only appends -1 entries. Otherwise a longer list is rebuilt as all -1, an
        /// equal-length list has any entry above its chapter total reset to 0, and a shorter list
        /// is clamped the same way and then padded. E.g. totalList {1,4,2} with progress {1,6}
        /// becomes {1,0,-1}.
        /// </summary>
        public void SetTutorialProgress(int[] totalList) {
            // In this branch an existing list longer than totalList is left untouched, since
            // toBeFilledCount goes negative and the loop does not run.
            if (GameGM.instance.serverLevel < 0) {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null) {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                // Number of chapters missing from the stored list; e.g. totalList of length 3 and
                // a stored list of 1 gives 2 entries of -1.
                int toBeFilledCount0 = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                for (int i = 0; i < toBeFilledCount0; i++) {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null) {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                int toBeFilledCount = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                bool hasTaken = false;
                if (toBeFilledCount != 0) {
                    hasTaken = true;
                }

                // More stored entries than chapters: the list is thrown away and the count
                // recomputed, so the padding loop below refills every chapter with -1.
                if (toBeFilledCount < 0) {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    toBeFilledCount = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (toBeFilledCount == 0) {
                    // Lengths are equal here, so both lists can be indexed together; a stored
                    // count above the chapter total, e.g. 6 against 4, drops back to 0.
                    for (int i = 0; i < totalList.Length; i++) {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i]) {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                            hasTaken = true;
                        }
                    }
                }
                else // toBeFilledCount > 0, should not happend
                {
                    // The loop is bounded by the shorter stored list, so totalList[i] is always in
                    // range while the existing entries are clamped.
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++) {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i]) {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                // Padding runs after clamping, so new chapters always start at -1, which
                // CheckIfForceTutorial and DetermineProgress treat as not opened.
                for (int i = 0; i < toBeFilledCount; i++) {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }
        
        /// <summary>
        /// True when chapter 0 is still -1, or when serverLevel is above 0 and a later chapter
        /// whose level requirement is met is still -1. E.g. serverLevel 3, tutLevelList {0,2,5},
        /// progress {1,-1,-1}: chapter 1 needs 2, so the result is true; chapter 2 needs 5 and is
        /// ignored. A null or empty list gives false.
        /// </summary>
        public bool CheckIfForceTutorial() {
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null) {
                if (GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0) {
                    if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1) {
                        return true;
                    }
                    // Chapters after 0 are only checked for a positive serverLevel; at 0 or below
                    // only chapter 0 can force the tutorial.
                    if (GameGM.instance.serverLevel > 0) {
                        for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++) {
                            if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i] && GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1) {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the goal for a forced start, then works out which chapters are reached: goalsCount
        /// sums their goal totals, availableTutBigChapter becomes the last reached index, and each
        /// reached chapter still at -1 is opened as 0. When anything was opened,
        /// onTutorialProgressUpdate is raised with the list.
        /// </summary>
        void DetermineProgress(bool wasForcedToTutorial) {
            bool hasTaken = false;

            // The forced choice stores a chapter index in tutGoalNum. The loop does not break, so
            // the last qualifying chapter wins: progress {-1,-1}, serverLevel 3 and levels {0,2}
            // end with tutGoalNum 1.
            if (wasForcedToTutorial && tutDataModel.tutorialProgress != null) {
                if (tutDataModel.tutorialProgress.Count > 0) {
                    if (tutDataModel.tutorialProgress[0] == -1) {
                        tutGoalNum = 0;
                    }
                    if (GameGM.instance.serverLevel > 0) {
                        for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++) {
                            if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i] && tutDataModel.tutorialProgress[i] == -1) {
                                tutGoalNum = i;
                            }
                        }
                    }
                }
            }

            // This second pass runs whether or not the start was forced, so goalsCount and
            // availableTutBigChapter are always ready before any window is built.
            if (tutDataModel.tutorialProgress != null)
            {
                if (tutDataModel.tutorialProgress.Count > 0)
                {
                    // Reset here so a second call does not add to the old sum; with serverLevel 3,
                    // levels {0,2,5} and totals {1,4,2} it ends at 5 with availableTutBigChapter
                    // 1.
                    goalsCount = 0;
                    if (GameGM.instance.serverLevel > 0)
                    {
                        for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                        {
                            if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                            {
                                goalsCount += tutDataModel.totalList[i];
                                availableTutBigChapter = i;
                                // Turning -1 into 0 marks the chapter opened but with no goal
                                // done; only this change sets hasTaken, so the update event
                                // reflects real changes to the list.
                                if (tutDataModel.tutorialProgress[i] == -1)
                                {
                                    tutDataModel.tutorialProgress[i] = 0;
                                    hasTaken = true;
                                }
                            }
                        }
                        Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize(tutDataModel.tutorialProgress));
                        Debug.Log("Goals count = " + goalsCount);
                    }
                    else
                    {
                        // At a server level of 0 or below, only chapter 0 is considered. It always
                        // counts, and is opened only while it is still at -1.
                        for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                        {
                            // The check still compares serverLevel with tutLevelList[0], so
                            // chapter 0 is counted only while serverLevel is at least that
                            // requirement; e.g. serverLevel -1 against a requirement of 0 counts
                            // nothing.
                            if (i == 0 && GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                            {
                                goalsCount += tutDataModel.totalList[i];
                                availableTutBigChapter = i;
                                if (tutDataModel.tutorialProgress[i] == -1)
                                {
                                    tutDataModel.tutorialProgress[i] = 0;
                                    hasTaken = true;
                                }
                            }
                        }
                    }
                }
            }

            // A forced goal choice alone does not raise the event; it fires only when a chapter
            // went from -1 to 0.
            if (hasTaken) {
                if (onTutorialProgressUpdate != null)
                    onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }
        }

        // tutorial engine functions
        public IEnumerator TutorialStart(bool isForcedToTutorial) {
            yield return StartCoroutine(GameStart());
            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayStartAnim();

            // Must come before any TutorialGameObjectSetup method, since those read the start and
            // end points computed here.
            PositionSetup();

            backgroundPresenter.OpenAnim();

            DetermineProgress(isForcedToTutorial);

            // Forced players go straight into a goal; others get the finish window with its goal
            // list, leave button and start-game button.
            if( isForcedToTutorial ) {
                ForcedTutorial();
            } else {
                StartCoroutine(SetupFinishWindow());
            }
        }

        /// <summary>
        /// Calls TutorialGoalStart without a goal, so tutGoalNum keeps the value DetermineProgress
        /// picked and commonUI input is enabled at the end of that call.
        /// </summary>
        void ForcedTutorial() {
            TutorialGoalStart();
        }

        /// <summary>
        /// Entry from a goal button in a window. Disabling commonUI before anything else makes a
        /// second click during the window's exit fail the check, so the goal cannot start twice;
        /// the scene is cleared so objects from an earlier goal do not remain.
        /// </summary>
        void TutorialGoalStartFromWindow(int goalNum) {
            if( CheckInputEnabled(InputGroupType.commonUI) ) {
                DisableInput(InputGroupType.commonUI);

                ui.TutorialGoalStartFromWindow();
                SceneClear();
                TutorialGoalStart(goalNum);
            }
        }

        /// <summary>
        /// Restarts a goal from step 0: any running step coroutine and stored finish animation are
        /// stopped first, so two coroutines never drive the same goal. Time scale goes back to 1
        /// after a pause, game input stays off until a step turns it on, and commonUI is enabled
        /// here only on the forced path; for window starts each goal's step 0 enables it.
        /// </summary>
        void TutorialGoalStart(int? goal=null) {
            ui.hud.PlayHUDAnim("in");
            // stop any possible coroutine, start from scratch
            if (tutStepIEumerator != null)
                StopCoroutine(tutStepIEumerator);
            // Only the finish animation of goal 0 is kept in this field, so that is the one that
            // can be stopped here when a goal restarts.
            if (tutFinishTickIEnumerator != null)
                StopCoroutine(tutFinishTickIEnumerator);

            // start new coroutine
            if( goal.HasValue ) {
                tutGoalNum = goal.Value;
            }
            // Every start, replays included, begins at step 0, which is also the index TextSetup
            // uses for the first hint text.
            tutStepNum = 0;
            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length) {
                // Newlines in the title are removed before it goes to the HUD; an out-of-range
                // goal only logs an error here.
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
            } else {
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }
            TextSetup();
            tutStepIEumerator = TutorialStepSetup();
            // The enumerator is kept in tutStepIEumerator so a later TutorialGoalStart can stop
            // it.
            StartCoroutine( tutStepIEumerator );
            TimeScaleControl(1);

            AllowGameInput(false);

            EnableInput(InputGroupType.hud);
            if( !goal.HasValue )
                EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Carries out one step of the current goal and returns; the next step starts as a fresh
        /// coroutine. Most goals follow the same order: an intro dialog, spawning three umbrellas
        /// and waiting for them, a mask over the hint and target, a click step with a pointing
        /// hand, then a result step that drops the umbrellas and plays the hint and finish
        /// animations. A goal or step outside these cases does nothing.
        /// </summary>
        public IEnumerator TutorialStepSetup() {
            // Every step starts at the end of the current frame, after the frame in which NextStep
            // or UmbrellaClicked started it.
            yield return new WaitForEndOfFrame();
            switch( tutGoalNum ) {
                case 0: {
                        RectTransform hintRect;
                        Vector2 targetPos1, targetSize1, targetPos2, targetSize2, pos;
                        switch (tutStepNum) {
                            // Intro step: commonUI is enabled here because window starts leave it
                            // off; the continue button is held back for 1 s of scaled time.
                            case 0:
                                EnableInput(InputGroupType.commonUI);
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 1:
                                // Spawns this round's hint and umbrellas, then polls each frame
                                // until none of the first three umbrellas reports canClick; only
                                // then does the continue button appear. The list must hold at
                                // least three umbrellas, or the indexing throws.
                                TutorialGameObjectSetup1Part1();
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                while (umbrellaPresenter.listOfUmbrellas[1].canClick
                                    || umbrellaPresenter.listOfUmbrellas[0].canClick
                                    || umbrellaPresenter.listOfUmbrellas[2].canClick) {
                                    yield return new WaitForEndOfFrame();
                                }
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 2:
                                // Old masks and hands are cleared first, so only this step's
                                // highlight is shown.
                                ClearShownTutorialHints();
                                hintRect = null;
                                targetPos1 = hintPresenter.listOfHints[0].transform.position;
                                targetSize1 = new Vector2(200, 200);
                                targetPos2 = umbrellaPresenter.listOfUmbrellas[1].transform.position;
                                targetSize2 = new Vector2(400, 400);
                                // Builds one mask with two highlighted areas, the first hint at
                                // 200 by 200 and umbrella 1 at 400 by 400, both taken from world
                                // positions through the main camera. The returned RectTransform is
                                // recorded so ClearShownTutorialHints and ShowShownTutorialHints
                                // can find it later.
                                hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2 }, new Vector2[] { targetSize1, targetSize2 }, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);

                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 3:
                                // The click step has no continue button; it moves on only when
                                // UmbrellaClicked sees the expected umbrella, umbrella 1 here,
                                // while game input is on.
                                AllowGameInput(true);

                                ClearShownTutorialHints();
                                // The pointing hand is placed on the umbrella that UmbrellaClicked
                                // accepts for this step, and stays until the next
                                // ClearShownTutorialHints.
                                pos = umbrellaPresenter.listOfUmbrellas[1].transform.position;
                                //hand anim can run indefinitely till it is stopped
                                hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                break;
                            case 4:
                                ClearShownTutorialHints();
                                // All three umbrellas get the same downward movement vector (0,
                                // -4), and the dialog waits until CorrectHintAnim has finished.
                                umbrellaPresenter.listOfUmbrellas[0].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[1].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[2].SetMovement(new Vector2(0f, -4f));
                                yield return StartCoroutine(hintPresenter.CorrectHintAnim());

                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 5:
                                // The second round in goal 0 removes the first round's umbrellas
                                // before spawning new ones, so the first three entries of
                                // listOfUmbrellas refer to the new round.
                                umbrellaPresenter.RemoveAllUmbrellas();
                                TutorialGameObjectSetup1Part2();
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                while (umbrellaPresenter.listOfUmbrellas[1].canClick
                                    || umbrellaPresenter.listOfUmbrellas[0].canClick
                                    || umbrellaPresenter.listOfUmbrellas[2].canClick) {
                                    yield return new WaitForEndOfFrame();
                                }
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 6:
                                ClearShownTutorialHints();
                                hintRect = null;
                                targetPos1 = hintPresenter.listOfHints[0].transform.position;
                                targetSize1 = new Vector2(200, 200);
                                targetPos2 = umbrellaPresenter.listOfUmbrellas[0].transform.position;
                                targetSize2 = new Vector2(400, 400);
                                hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2 }, new Vector2[] { targetSize1, targetSize2 }, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);

                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 7:
                                AllowGameInput(true);

                                ClearShownTutorialHints();
                                pos = umbrellaPresenter.listOfUmbrellas[0].transform.position;
                                //hand anim can run indefinitely till it is stopped
                                hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                break;
                            case 8:
                                ClearShownTutorialHints();
                                umbrellaPresenter.listOfUmbrellas[0].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[1].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[2].SetMovement(new Vector2(0f, -4f));
                                yield return StartCoroutine(hintPresenter.CorrectHintAnim());

                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                // The finish animation is stored before it runs, so
                                // TutorialGoalStart can stop it if a goal is started while it
                                // plays.
                                tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                                yield return StartCoroutine(tutFinishTickIEnumerator);
                                ui.TutorialContinueBtnActive(true);
                                break;
                        }
                        break;
                    }
                case 1: {
                        RectTransform hintRect;
                        Vector2 targetPos1, targetSize1, targetPos2, targetSize2, targetPos3, targetSize3, pos;
                        switch( tutStepNum ) {
                            case 0:
                                EnableInput(InputGroupType.commonUI);
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 1:
                                TutorialGameObjectSetup2();
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                while (umbrellaPresenter.listOfUmbrellas[1].canClick 
                                    || umbrellaPresenter.listOfUmbrellas[0].canClick
                                    || umbrellaPresenter.listOfUmbrellas[2].canClick ) {
                                    yield return new WaitForEndOfFrame();
                                }
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 2:
                                ClearShownTutorialHints();
                                hintRect = null;
                                targetPos1 = hintPresenter.listOfHints[0].transform.position;
                                targetSize1 = new Vector2(200, 200);
                                // The mask in goal 1 has three areas and reads the second hint
                                // entry, so listOfHints must hold at least two entries after
                                // TutorialGameObjectSetup2.
                                targetPos2 = hintPresenter.listOfHints[1].transform.position;
                                targetSize2 = new Vector2(200, 200);
                                targetPos3 = umbrellaPresenter.listOfUmbrellas[1].transform.position;
                                targetSize3 = new Vector2(400, 400);
                                hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2, targetPos3 }, new Vector2[] { targetSize1, targetSize2, targetSize3 }, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);

                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 3:
                                AllowGameInput(true);

                                ClearShownTutorialHints();
                                pos = umbrellaPresenter.listOfUmbrellas[1].transform.position;
                                //hand anim can run indefinitely till it is stopped
                                hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                break;
                            case 4:
                                ClearShownTutorialHints();
                                umbrellaPresenter.listOfUmbrellas[0].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[1].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[2].SetMovement(new Vector2(0f, -4f));
                                yield return StartCoroutine(hintPresenter.CorrectHintAnim());

                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                yield return StartCoroutine(ui.PlayFinishTutAnim());
                                ui.TutorialContinueBtnActive(true);
                                break;
                        }
                        break;
                    }
                case 2: {
                        RectTransform hintRect;
                        Vector2 targetPos1, targetSize1, targetPos2, targetSize2, targetPos3, targetSize3, pos;
                        switch( tutStepNum ) {
                            case 0:
                                EnableInput(InputGroupType.commonUI);
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 1:
                                TutorialGameObjectSetup3();
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                while( umbrellaPresenter.listOfUmbrellas[1].canClick || umbrellaPresenter.listOfUmbrellas[0].canClick || umbrellaPresenter.listOfUmbrellas[2].canClick )
                                    yield return new WaitForEndOfFrame();
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 2:
                                ClearShownTutorialHints();
                                hintRect = null;
                                targetPos1 = hintPresenter.listOfHints[0].transform.position;
                                targetSize1 = new Vector2(200, 200);
                                targetPos2 = umbrellaPresenter.listOfUmbrellas[0].transform.position;
                                targetSize2 = new Vector2(400, 400);
                                hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2 }, new Vector2[] { targetSize1, targetSize2 }, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);

                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 3:
                                AllowGameInput(true);

                                ClearShownTutorialHints();
                                pos = umbrellaPresenter.listOfUmbrellas[0].transform.position;
                                //hand anim can run indefinitely till it is stopped
                                hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                break;
                            case 4:
                                ClearShownTutorialHints();
                                umbrellaPresenter.listOfUmbrellas[0].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[1].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[2].SetMovement(new Vector2(0f, -4f));
                                yield return StartCoroutine(hintPresenter.CorrectHintAnim());

                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                yield return StartCoroutine(ui.PlayFinishTutAnim());
                                ui.TutorialContinueBtnActive(true);
                                break;
                        }
                        break;
                    }
                case 3: {
                        RectTransform hintRect;
                        Vector2 targetPos1, targetSize1, targetPos2, targetSize2, pos;
                        switch( tutStepNum ) {
                            case 0:
                                EnableInput(InputGroupType.commonUI);
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 1:
                                TutorialGameObjectSetup4();
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                while( umbrellaPresenter.listOfUmbrellas[0].canClick || umbrellaPresenter.listOfUmbrellas[1].canClick || umbrellaPresenter.listOfUmbrellas[2].canClick )
                                    yield return new WaitForEndOfFrame();
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 2:
                                ClearShownTutorialHints();
                                hintRect = null;
                                targetPos1 = hintPresenter.listOfHints[0].transform.position;
                                targetSize1 = new Vector2(200, 200);
                                targetPos2 = umbrellaPresenter.listOfUmbrellas[1].transform.position;
                                targetSize2 = new Vector2(400, 400);
                                hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2 }, new Vector2[] { targetSize1, targetSize2 }, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);

                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 3:
                                AllowGameInput(true);

                                ClearShownTutorialHints();
                                pos = umbrellaPresenter.listOfUmbrellas[1].transform.position;
                                //hand anim can run indefinitely till it is stopped
                                hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                break;
                            case 4:
                                ClearShownTutorialHints();
                                umbrellaPresenter.listOfUmbrellas[0].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[1].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[2].SetMovement(new Vector2(0f, -4f));
                                yield return StartCoroutine(hintPresenter.CorrectHintAnim());

                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                yield return StartCoroutine(ui.PlayFinishTutAnim());
                                ui.TutorialContinueBtnActive(true);
                                break;
                        }
                        break;
                    }
                case 4: {
                        RectTransform hintRect;
                        Vector2 targetPos1, targetSize1, targetPos2, targetSize2, pos;
                        switch( tutStepNum ) {
                            case 0:
                                EnableInput(InputGroupType.commonUI);
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            // Goal 4 has an extra text-only step before the umbrellas appear, so
                            // every later step is one higher; NextStep ends it at 5,
                            // UmbrellaClicked expects step 4 and UmbrellaOutOfBound reacts at step
                            // 2.
                            case 1:
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 2:
                                TutorialGameObjectSetup5();
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                while( umbrellaPresenter.listOfUmbrellas[1].canClick || umbrellaPresenter.listOfUmbrellas[0].canClick || umbrellaPresenter.listOfUmbrellas[2].canClick )
                                    yield return new WaitForEndOfFrame();
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 3:
                                ClearShownTutorialHints();
                                hintRect = null;
                                targetPos1 = hintPresenter.listOfHints[0].transform.position;
                                targetSize1 = new Vector2(200, 200);
                                targetPos2 = umbrellaPresenter.listOfUmbrellas[0].transform.position;
                                targetSize2 = new Vector2(400, 400);
                                hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2 }, new Vector2[] { targetSize1, targetSize2 }, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);

                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            case 4:
                                AllowGameInput(true);

                                ClearShownTutorialHints();
                                pos = umbrellaPresenter.listOfUmbrellas[0].transform.position;
                                //hand anim can run indefinitely till it is stopped
                                hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                break;
                            case 5:
                                ClearShownTutorialHints();
                                umbrellaPresenter.listOfUmbrellas[0].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[1].SetMovement(new Vector2(0f, -4f));
                                umbrellaPresenter.listOfUmbrellas[2].SetMovement(new Vector2(0f, -4f));
                                yield return StartCoroutine(hintPresenter.CorrectHintAnim());

                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1f);
                                yield return StartCoroutine(ui.PlayFinishTutAnim());
                                ui.TutorialContinueBtnActive(true);
                                break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the continue button. The last step index of each goal, 8, 4, 4, 4 and 5 for
        /// goals 0 to 4, hides the dialog and finishes the goal; any other step advances by one and
        /// starts its coroutine. Changing a goal's step count means updating this switch,
        /// TutorialStepSetup, UmbrellaClicked, UmbrellaOutOfBound and the hintTxt array together.
        /// </summary>
        public void NextStep() {
            switch( tutGoalNum ) {
                case 0: {
                        switch( tutStepNum ) {
                            case 8:
                                ui.TutorialDialogActive(false);
                                FinishTutPart(0);
                                break;
                            default:
                                // The common UI is told about the advance before the counter
                                // changes, then the text and coroutine follow the new step number.
                                ui.TutorialNextStep();
                                tutStepNum++;
                                TextSetup();
                                tutStepIEumerator = TutorialStepSetup();
                                StartCoroutine( tutStepIEumerator );
                                break;
                        }
                        break;
                    }
                case 1: {
                        switch( tutStepNum ) {
                            case 4:
                                ui.TutorialDialogActive(false);
                                FinishTutPart(1);
                                break;
                            default:
                                ui.TutorialNextStep();
                                tutStepNum++;
                                TextSetup();
                                tutStepIEumerator = TutorialStepSetup();
                                StartCoroutine( tutStepIEumerator );
                                break;
                        }
                        break;
                    }
                case 2: {
                        switch( tutStepNum ) {
                            case 4:
                                ui.TutorialDialogActive(false);
                                FinishTutPart(2);
                                break;
                            default:
                                ui.TutorialNextStep();
                                tutStepNum++;
                                TextSetup();
                                tutStepIEumerator = TutorialStepSetup();
                                StartCoroutine( tutStepIEumerator );
                                break;
                        }
                        break;
                    }
                case 3: {
                        switch( tutStepNum ) {
                            case 4:
                                ui.TutorialDialogActive(false);
                                FinishTutPart(3);
                                break;
                            default:
                                ui.TutorialNextStep();
                                tutStepNum++;
                                TextSetup();
                                tutStepIEumerator = TutorialStepSetup();
                                StartCoroutine( tutStepIEumerator );
                                break;
                        }
                        break;
                    }
                case 4: {
                        switch( tutStepNum ) {
                            case 5:
                                ui.TutorialDialogActive(false);
                                FinishTutPart(4);
                                break;
                            default:
                                ui.TutorialNextStep();
                                tutStepNum++;
                                TextSetup();
                                tutStepIEumerator = TutorialStepSetup();
                                StartCoroutine( tutStepIEumerator );
                                break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Shows the hint text for the current goal and step together with a 1-based counter over
        /// the hintTxt length; step index 2 of 9 texts gives 3 / 9 after the prefix. hintTxt needs
        /// an entry for every step, or the indexing throws.
        /// </summary>
        void TextSetup() {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        /// <summary>
        /// Switches the game input group and records the choice for resume; UmbrellaClicked accepts
        /// clicks only while this group is enabled.
        /// </summary>
        void AllowGameInput(bool allow) {
            if( allow )
                EnableInput(InputGroupType.game);
            else
                DisableInput(InputGroupType.game);

            stepNeedGameInput = allow;
        }

        /// <summary>
        /// Recorded hints are the ones paused, resumed and destroyed by the helpers below.
        /// </summary>
        void AddTutorialHintsToList(RectTransform theObject) {
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift the entries still to visit; each recorded
        /// object is removed from the list before Destroy is requested.
        /// </summary>
        void ClearShownTutorialHints() {
            for( int i = ui.shownTutorHintList.Count - 1; i >= 0; i-- ) {
                GameObject hintObj = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(hintObj);
            }
            // A second pass destroys every child of the hints parent, so hint objects that were
            // never recorded in the list are removed as well.
            for( int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i-- ) {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Besides removing umbrellas and hints, this puts rightBottom back to the position
        /// captured in Init, undoing the halvedPos set by each object setup.
        /// </summary>
        void ClearAllTutorialObjects() {
            umbrellaPresenter.RemoveAllUmbrellas();
            hintPresenter.RemoveAllHints();
            umbrellaPresenter.rightBottom.position = originalPos;
        }

        /// <summary>
        /// Hints are deactivated instead of destroyed, so resuming shows the same mask or hand the
        /// paused step had created.
        /// </summary>
        void ShowShownTutorialHints(bool isShow) {
            for( int i = ui.shownTutorHintList.Count - 1; i >= 0; i-- ) {
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
            }
        }

        void ShowAllTutorialObjects(bool isShow) {
        }

        /// <summary>
        /// Before the progress window opens, every progress entry at indices below tutGoalNum that
        /// is still negative is set to 0, so those entries count as opened. The goal count itself
        /// is raised by GoalStateSetup through the window's finished mode.
        /// </summary>
        void FinishTutPart(int part) {
            for (int i = 0; i < tutGoalNum; i++) {
                if (tutDataModel.tutorialProgress[i] < 0) {
                    tutDataModel.tutorialProgress[i] = 0;
                }
            }

            // Passing true makes the window treat this goal as just completed, which raises its
            // chapter's progress and chooses the next-goal or finish buttons.
            StartCoroutine(SetupProgressWindow(part, true));
        }

        /// <summary>
        /// Disables all three input groups, stops time, hides the HUD, dialog and hints, then opens
        /// the requested window. stepNeedGameInput is left as it was so resuming can restore game
        /// input.
        /// </summary>
        void PauseTutorial(GameCommonUI.TutorialWindowType _type) {
            Debug.Log("PauseTutorial: " + _type.ToString());
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.commonUI);
            DisableInput(InputGroupType.hud);
            // Window transitions after this use realtime waits, because the scaled-time waits of
            // the step coroutines stay frozen while paused.
            TimeScaleControl(0);
            ui.hud.PlayHUDAnim("out");

            ui.TutorialDialogActive(false);
            ShowShownTutorialHints(false);
            ShowAllTutorialObjects(false);
            
            switch( _type ) {
                case GameCommonUI.TutorialWindowType.progressWindow:
                    // The progress window opens for the current goal in unfinished mode, so its
                    // buttons are leave and resume.
                    StartCoroutine(SetupProgressWindow(tutGoalNum, false));
                    break;
                case GameCommonUI.TutorialWindowType.skipWindow:
                    StartCoroutine(SetupSkipWindow());
                    break;
                default:
                    break;
            }
        }

        void ResumeTutorial() {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// Waits for the active window to finish its exit before the tutorial comes back. commonUI
        /// stays off during the exit so the window cannot be used twice, and game input returns
        /// only when the paused step had it on.
        /// </summary>
        IEnumerator _ResumeTutorial() {
            DisableInput(InputGroupType.commonUI);
            bool finishAnim = false;
            // Clearing the event first means only this resume's flag is set; handlers left by
            // other flows that use the same event do not run.
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });

            ui.ResumeTutorial();

            // The local flag is captured by the lambda, so the wait ends in the frame after the
            // window reports that it has gone out.
            yield return new WaitUntil(() => finishAnim);

            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);
            TimeScaleControl(1);
            EnableInput(InputGroupType.commonUI);
            if (stepNeedGameInput)
                EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Builds and shows the progress window. Goal states are worked out before the count and
        /// the progress list are read, so a goal just finished is already included. The count adds
        /// only entries of at least 1 across the available chapters; e.g. progress {1,2} with
        /// goalsCount 5 shows 3 / 5.
        /// </summary>
        IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true) {
            if( playHUDAnim )
                ui.hud.PlayHUDAnim("out");
            // Hud input goes off even when the HUD animation is skipped, because the window now
            // takes the player's attention.
            DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup(currentPart, finished);
            // The window receives the same list object that GoalStateSetup may have just
            // incremented.
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;

            int count = 0;
            for (int i = 0; i < availableTutBigChapter + 1; i++) {
                if (tutDataModel.tutorialProgress[i] >= 1) {
                    count += tutDataModel.tutorialProgress[i];
                }
            }

            data.progressTxt = "教學進度  " + "<size=60><color=#115B74FF>"
                + count.ToString() + " / " + goalsCount.ToString() + "</color></size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // In finished mode the buttons depend only on the last available chapter: with totals
            // {1,4}, availableTutBigChapter 1 and progress {1,2}, 2 is below 4, so leave and next
            // goal are offered; a full chapter leads to the finish window instead.
            if (finished) {
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter]) {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
                    data.rightAction = () =>
                    {
                        ui.CloseActiveWindow();
                        // The next goal is the following flat goal index; the window is closed
                        // before the goal starts.
                        TutorialGoalStartFromWindow(currentPart + 1);
                    };
                    data.rightString = "下一項教學";
                }
                else {
                    data.rightAction = ProgressWindowToFinishWindow;
                    data.rightString = "按此繼續";
                }
            }
            else {
                // In paused mode the left button goes through the leave window and the right
                // button resumes the paused step.
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = () =>
                {
                    ResumeTutorial();
                };
                data.rightString = "繼續教學";
            }
            
            // commonUI input is enabled only after the window's setup coroutine completes, so
            // clicks during its entry animation are ignored.
            yield return StartCoroutine(ui.SetupProgressWindow(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Shows the finish window, whose goal states are built with no current goal, so progress
        /// is never changed here. allFinish becomes true only when every available chapter has
        /// reached its total; the first short chapter breaks the loop and leaves it false.
        /// </summary>
        IEnumerator SetupFinishWindow() {
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = tutDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup(null, false);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            data.place = ui.tutorWindowList[1].layoutGroupParent;
            data.bigChapterCount = availableTutBigChapter + 1;

            // E.g. totals {1,4}, progress {1,4} and availableTutBigChapter 1: both chapters pass
            // and the last index sets allFinish; progress {1,3} breaks at chapter 1.
            bool allFinish = false;
            for (int i = 0; i < availableTutBigChapter + 1; i++) {
                if (tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i]) {
                    break;
                }
                else {
                    if (i == availableTutBigChapter) {
                        allFinish = true;
                    }
                }
            }

            if (allFinish) {
                data.progressTxt = "此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
            }
            else {
                data.progressTxt = "此遊戲的互動教學尚未完成。\n你可點選「教學」或「重溫」以進行該教學部份";
            }

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            data.leftAction = ExitEngine;
            data.leftString = "離開";
            // Starting the game from here goes through the window exit, background animations and
            // the restart popup before the engine switch event.
            data.rightAction = LeaveTutToGameFromFinishWindow;
            data.rightString = "開始遊戲";

            yield return StartCoroutine(ui.FinishWindowSetup(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// The skip window's data comes from the base SkipWindowSetting, given the leave-to-game
        /// action and resume as its two callbacks.
        /// </summary>
        IEnumerator SetupSkipWindow() {
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);
            yield return StartCoroutine(ui.SetupSkipTutWindow(data));
            EnableInput(InputGroupType.commonUI);
        }

        IEnumerator SetupLeaveWindow() {
            yield return new WaitForEndOfFrame();
            // Going back from the leave window reopens the progress window for the current goal in
            // unfinished mode, without the HUD animation.
            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, () =>
            {
                SwitchWindowToProgressWindow(tutGoalNum, false);
            });
            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Gives each flat goal index a display state by finding its chapter and its position in
        /// that chapter, then comparing with that chapter's progress: greater is finished, equal is
        /// notFinished, smaller is notOpened. A current goal not yet counted becomes
        /// waitForFinishAnim and its chapter's progress goes up by one, which raises
        /// onTutorialProgressUpdate once.
        /// </summary>
        GameCommonUI.TutorialGoalStateType[] GoalStateSetup(int? _currentPart=null, bool setupForFinishedTutorial=false) {
            GameCommonUI.TutorialGoalStateType[] states = new GameCommonUI.TutorialGoalStateType[goalsCount];

            int bigChapter = 0;
            bool hasUpdatedProgress = false;

            for (int i = 0; i < goalsCount; i++) {
                // Subtracting chapter totals turns the flat index into a chapter: with totals
                // {1,4}, index 3 passes chapter 0 with 2 left and stops in chapter 1. If no
                // chapter is found, bigChapter keeps its value from the previous index.
                int chapterCount = i;
                for (int j = 0; j < availableTutBigChapter + 1; j++) {
                    if (chapterCount >= tutDataModel.totalList[j]) {
                        chapterCount -= tutDataModel.totalList[j];
                    } else {
                        bigChapter = j;
                        break;
                    }
                }

                // Sum of goals in earlier chapters, so i minus it is the goal's position inside
                // its chapter; index 3 with totals {1,4} gives 3 - 1 = 2.
                int prevChaptersCount = 0;
                if (_currentPart.HasValue && i == _currentPart.Value) {
                    for (int k = 0; k < bigChapter; k++) {
                        prevChaptersCount += tutDataModel.totalList[k];
                    }
                } else {
                    for (int k = 0; k < bigChapter; k++) {
                        prevChaptersCount += tutDataModel.totalList[k];
                    }
                }

                if (setupForFinishedTutorial)
                {
                    // Finished mode, e.g. totals {1,4}, progress {1,0} and current goal 1: index 0
                    // is finished, index 1 sits at position 0 with progress 0 < 1, so progress
                    // becomes 1 and it waits for the animation. Index 2 then equals progress but
                    // stays notOpened because an update already happened. Replaying goal 0 with
                    // progress 1 fails 1 < 1 and changes nothing.
                    if (_currentPart.HasValue && i == _currentPart.Value &&
                        tutDataModel.tutorialProgress[bigChapter] < (_currentPart.Value - prevChaptersCount) + 1)
                    {
                        tutDataModel.tutorialProgress[bigChapter]++;
                        states[i] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
                        hasUpdatedProgress = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > (i - prevChaptersCount))
                    {
                        // A position below the chapter's progress is already counted, so it shows
                        // as finished.
                        states[i] = GameCommonUI.TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == (i - prevChaptersCount)
                        && !hasUpdatedProgress)
                    {
                        states[i] = GameCommonUI.TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        states[i] = GameCommonUI.TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // In paused mode the current goal increments progress only when its position
                    // is strictly above the progress count; the usual case, position equal to
                    // progress, shows notFinished with no change.
                    if (_currentPart.HasValue && i == _currentPart.Value &&
                        tutDataModel.tutorialProgress[bigChapter] < (_currentPart.Value - prevChaptersCount))
                    {
                        tutDataModel.tutorialProgress[bigChapter]++;
                        states[i] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
                        hasUpdatedProgress = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > (i - prevChaptersCount))
                    {
                        states[i] = GameCommonUI.TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == (i - prevChaptersCount))
                    {
                        states[i] = GameCommonUI.TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        states[i] = GameCommonUI.TutorialGoalStateType.notOpened;
                    }
                }
            }

            // One event for the whole array, raised only when one of the two increment branches
            // ran.
            if (hasUpdatedProgress) {
                if (onTutorialProgressUpdate != null)
                    onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }

            return states;
        }

        /// <summary>
        /// The window switches below each start the UI transition, wait 0.8 s, then build the next
        /// window. WaitForSecondsRealtime ignores Time.timeScale, so the wait still ends when these
        /// switches happen from windows opened after PauseTutorial.
        /// </summary>
        void ProgressWindowToFinishWindow() {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        IEnumerator _ProgressWindowToFinishWindow() {
            // commonUI is switched off during the transition; the next window's setup switches it
            // back on when it is ready.
            DisableInput(InputGroupType.commonUI);
            ui.ProgressWindowToFinishWindow();

            yield return new WaitForSecondsRealtime(0.8f);
            StartCoroutine(SetupFinishWindow());
        }
        void SwitchWindowToLeaveWindow() {
            StartCoroutine(_SwitchWindowToLeaveWindow());
        }

        IEnumerator _SwitchWindowToLeaveWindow() {
            DisableInput(InputGroupType.commonUI);
            ui.SwitchWindowToLeaveWindow();

            yield return new WaitForSecondsRealtime(0.8f);
            StartCoroutine(SetupLeaveWindow());
        }

        void SwitchWindowToProgressWindow(int currentPart, bool finished) {
            StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
        }

        IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished) {
            DisableInput(InputGroupType.commonUI);
            ui.SwitchWindowToProgressWindow();

            yield return new WaitForSecondsRealtime(0.8f);
            // The HUD animation is skipped because the HUD went out already when the tutorial was
            // paused.
            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        void ExitEngine() {
            StartCoroutine(_ExitEngine());
        }

        /// <summary>
        /// Plays the exit transition, waits 0.5 s in real time, then raises onEngineExit for
        /// whoever owns the engine.
        /// </summary>
        IEnumerator _ExitEngine() {
            ui.TutorialExitEngine();
            yield return new WaitForSecondsRealtime(0.5f);
            if( onEngineExit != null )
                onEngineExit.Invoke();
        }

        void LeaveTutToGameFromFinishWindow() {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Leaves the tutorial for the game: waits for the finish window to exit, plays the
        /// background close and next animations a second apart in real time, then waits for the
        /// restart popup to end before resetting and raising onEngineSwitch.
        /// </summary>
        IEnumerator _LeaveTutToGameFromFinishWindow() {
            bool finishAnim = false, afterRestartPopupShown = false;
            // Cleared first so only this flow's flag answers the window-out event.
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });

            ui.StartGameFromFinishWindow();

            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.CloseAnim();
            yield return new WaitForSecondsRealtime(1);
            backgroundPresenter.NextAnim();
            yield return new WaitForSecondsRealtime(1);

            // The popup end handler is swapped in just before the popup is shown, so the wait
            // below ends only with this popup.
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            // GameReset calls StopAllCoroutines, which stops this coroutine too, but no yield
            // follows, so the time scale reset and onEngineSwitch still run in the same call.
            GameReset();
            TimeScaleControl(1);
            if( onEngineSwitch != null )
                onEngineSwitch.Invoke();
        }

        void LeaveTutToGameFromSkipPopUp() {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }

        /// <summary>
        /// Same exit as from the finish window, except the starting transition is the skip popup's,
        /// reached from PauseTutorial's skip window.
        /// </summary>
        IEnumerator _LeaveTutToGameFromSkipPopUp() {
            bool finishAnim = false, afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });

            ui.StartGameFromSkipPopUp();

            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.CloseAnim();
            yield return new WaitForSecondsRealtime(1);
            backgroundPresenter.NextAnim();
            yield return new WaitForSecondsRealtime(1);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();
            TimeScaleControl(1);
            if( onEngineSwitch != null )
                onEngineSwitch.Invoke();
        }

        /// <summary>
        /// Clears tutorial objects and hints, then stops every coroutine on this component,
        /// including pending step coroutines and window transitions.
        /// </summary>
        private void GameReset() {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Umbrellas, hints and the moved marker are reset before the hint overlays are destroyed.
        /// </summary>
        void SceneClear() {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        /// <summary>
        /// The presenter's flag picks the sound: true plays the hint-in clip, false the hint-out
        /// clip.
        /// </summary>
        private void PlayHintSound(bool inOrOut) {
            if( inOrOut ) {
                GameGM.instance.commonUI.PlaySFX(hintPresenter.hintInSFX);
            } else {
                GameGM.instance.commonUI.PlaySFX(hintPresenter.hintOutSFX);
            }
        }

        /// <summary>
        /// Ignored unless the game input group is on, so clicks outside click steps and during
        /// pauses do nothing. Each goal accepts exactly one umbrella at one step; a wrong click
        /// changes nothing and the step waits. The accepted index matches the umbrella built from
        /// the hint's attributes if listOfUmbrellas keeps creation order.
        /// </summary>
        private void UmbrellaClicked(UmbrellaView uv, Vector3 _ped) {
            if( inputEnableList.Contains(InputGroupType.game) ) {
                Debug.Log("UmbrellaClicked");
                bool isCorrect = false;
                switch( tutGoalNum ) {
                    case 0:
                        switch( tutStepNum ) {
                            case 3:
                                if( uv == umbrellaPresenter.listOfUmbrellas[1] ) {
                                    isCorrect = true;
                                }
                                break;
                            case 7:
                                if( uv == umbrellaPresenter.listOfUmbrellas[0] ) {
                                    isCorrect = true;
                                }
                                break;
                        }
                        break;
                    case 1:
                        switch( tutStepNum ) {
                            case 3:
                                if( uv == umbrellaPresenter.listOfUmbrellas[1] ) {
                                    isCorrect = true;
                                }
                                break;
                        }
                        break;
                    case 2:
                        switch( tutStepNum ) {
                            case 3:
                                if( uv == umbrellaPresenter.listOfUmbrellas[0] ) {
                                    isCorrect = true;
                                }
                                break;
                        }
                        break;
                    case 3:
                        switch( tutStepNum ) {
                            case 3:
                                if( uv == umbrellaPresenter.listOfUmbrellas[1] ) {
                                    isCorrect = true;
                                }
                                break;
                        }
                        break;
                    case 4:
                        switch( tutStepNum ) {
                            case 4:
                                if( uv == umbrellaPresenter.listOfUmbrellas[0] ) {
                                    isCorrect = true;
                                }
                                break;
                        }
                        break;
                }
                if( isCorrect ) {
                    Debug.Log("UmbrellaClicked: is correct");
                    // Game input goes off before the step changes, so a second click in the same
                    // moment cannot advance the goal twice.
                    AllowGameInput(false);
                    uv.PlayCorrectAnim();

                    // The click advances the step directly, skipping NextStep and its common UI
                    // step call, and starts the result step of the goal.
                    tutStepNum++;
                    TextSetup();
                    tutStepIEumerator = TutorialStepSetup();
                    StartCoroutine( tutStepIEumerator );
                }
            }
        }

        /// <summary>
        /// During each goal's spawn step the umbrella that leaves the bound is stopped with
        /// StopMovement(false); at every other step, such as the result step that drops the
        /// umbrellas, the event is ignored and the umbrella keeps moving.
        /// </summary>
        private void UmbrellaOutOfBound(UmbrellaView uv) {
            bool isCorrect = false;
            switch( tutGoalNum ) {
                case 0:
                    switch( tutStepNum ) {
                        case 1:
                            isCorrect = true;
                            break;
                        case 5:
                            isCorrect = true;
                            break;
                    }
                    break;
                case 1:
                    switch( tutStepNum ) {
                        case 1:
                            isCorrect = true;
                            break;
                    }
                    break;
                case 2:
                    switch( tutStepNum ) {
                        case 1:
                            isCorrect = true;
                            break;
                    }
                    break;
                case 3:
                    switch( tutStepNum ) {
                        case 1:
                            isCorrect = true;
                            break;
                    }
                    break;
                case 4:
                    switch( tutStepNum ) {
                        case 2:
                            isCorrect = true;
                            break;
                    }
                    break;
            }
            if( isCorrect ) {
                uv.StopMovement(false);
            }
        }

        IEnumerator _AnswerCheck() {
            yield return StartCoroutine(CheckAnswer());
        }

        private int CountMatchedConnectPoints() {
            int retVal = 0;
            return retVal;
        }

        #region possible model/data controller
        
        /// <summary>
        /// Puts three lanes at 25%, 50% and 75% of the way from rightBottom x to leftTop x; with x
        /// 8 and -8 that gives 4, 0 and -4. Starts sit at leftTop y raised by 0, 2 and 1 units,
        /// ends at rightBottom y, read before any setup moves the marker.
        /// </summary>
        void PositionSetup() {
            startPos1 = new Vector2(Mathf.Lerp(umbrellaPresenter.rightBottom.position.x, umbrellaPresenter.leftTop.position.x, 0.25f), umbrellaPresenter.leftTop.position.y);
            startPos2 = new Vector2(Mathf.Lerp(umbrellaPresenter.rightBottom.position.x, umbrellaPresenter.leftTop.position.x, 0.50f), umbrellaPresenter.leftTop.position.y + 2f);
            startPos3 = new Vector2(Mathf.Lerp(umbrellaPresenter.rightBottom.position.x, umbrellaPresenter.leftTop.position.x, 0.75f), umbrellaPresenter.leftTop.position.y + 1f);
            endPos1 = new Vector2(Mathf.Lerp(umbrellaPresenter.rightBottom.position.x, umbrellaPresenter.leftTop.position.x, 0.25f), umbrellaPresenter.rightBottom.position.y);
            endPos2 = new Vector2(Mathf.Lerp(umbrellaPresenter.rightBottom.position.x, umbrellaPresenter.leftTop.position.x, 0.50f), umbrellaPresenter.rightBottom.position.y);
            endPos3 = new Vector2(Mathf.Lerp(umbrellaPresenter.rightBottom.position.x, umbrellaPresenter.leftTop.position.x, 0.75f), umbrellaPresenter.rightBottom.position.y);
        }

        /// <summary>
        /// Builds three attributes that differ only in main colour, creates the hint from the
        /// second one, spawns one umbrella per lane, then moves rightBottom to halvedPos. The end
        /// points were fixed earlier by PositionSetup, so the move does not change them;
        /// ClearAllTutorialObjects restores the marker.
        /// </summary>
        void TutorialGameObjectSetup1Part1() {
            UmbrellaAttr attr1 = new UmbrellaAttr(ColorType.BLUE, ColorType.NONE, PatternType.NONE, ShapeType.Type1, TopType.Type1, RotationType.NoRotate);
            UmbrellaAttr attr2 = new UmbrellaAttr(ColorType.GREEN, ColorType.NONE, PatternType.NONE, ShapeType.Type1, TopType.Type1, RotationType.NoRotate);
            UmbrellaAttr attr3 = new UmbrellaAttr(ColorType.RED, ColorType.NONE, PatternType.NONE, ShapeType.Type1, TopType.Type1, RotationType.NoRotate);
            // Here the hint is created before the umbrellas, while the other setups create it
            // after them.
            hintPresenter.CreateHint(attr2, true, false, false, false, false, false);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr1, startPos1, endPos1);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr2, startPos2, endPos2);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr3, startPos3, endPos3);
            umbrellaPresenter.rightBottom.position = halvedPos;
        }

        /// <summary>
        /// Second round of goal 0: the three attributes differ only in shape, and the hint uses the
        /// first one with its second flag set instead of the first.
        /// </summary>
        void TutorialGameObjectSetup1Part2() {
            UmbrellaAttr attr1 = new UmbrellaAttr(ColorType.BLUE, ColorType.NONE, PatternType.NONE, ShapeType.Type5, TopType.Type1, RotationType.NoRotate);
            UmbrellaAttr attr2 = new UmbrellaAttr(ColorType.BLUE, ColorType.NONE, PatternType.NONE, ShapeType.Type9, TopType.Type1, RotationType.NoRotate);
            UmbrellaAttr attr3 = new UmbrellaAttr(ColorType.BLUE, ColorType.NONE, PatternType.NONE, ShapeType.Type1, TopType.Type1, RotationType.NoRotate);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr1, startPos1, endPos1);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr2, startPos2, endPos2);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr3, startPos3, endPos3);
            hintPresenter.CreateHint(attr1, false, true, false, false, false, false);
            umbrellaPresenter.rightBottom.position = halvedPos;
        }

        /// <summary>
        /// The three attributes share the secondary colour and shape and differ in main colour; the
        /// hint uses the second attributes with its first and fourth flags set.
        /// </summary>
        void TutorialGameObjectSetup2() {
            UmbrellaAttr attr1 = new UmbrellaAttr(ColorType.GREY, ColorType.BLUE, PatternType.NONE, ShapeType.Type4, TopType.Type1, RotationType.NoRotate);
            UmbrellaAttr attr2 = new UmbrellaAttr(ColorType.GRASS, ColorType.BLUE, PatternType.NONE, ShapeType.Type4, TopType.Type1, RotationType.NoRotate);
            UmbrellaAttr attr3 = new UmbrellaAttr(ColorType.RED, ColorType.BLUE, PatternType.NONE, ShapeType.Type4, TopType.Type1, RotationType.NoRotate);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr1, startPos1, endPos1);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr2, startPos2, endPos2);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr3, startPos3, endPos3);
            hintPresenter.CreateHint(attr2, true, false, false, true, false, false);
            umbrellaPresenter.rightBottom.position = halvedPos;
        }

        /// <summary>
        /// The three attributes differ only in pattern type, and the hint uses the first one with
        /// only its last flag set.
        /// </summary>
        void TutorialGameObjectSetup3() {
            UmbrellaAttr attr1 = new UmbrellaAttr(ColorType.YELLOW, ColorType.YELLOW, PatternType.Type2, ShapeType.Type6, TopType.Type1, RotationType.NoRotate);
            UmbrellaAttr attr2 = new UmbrellaAttr(ColorType.YELLOW, ColorType.YELLOW, PatternType.Type1, ShapeType.Type6, TopType.Type1, RotationType.NoRotate);
            UmbrellaAttr attr3 = new UmbrellaAttr(ColorType.YELLOW, ColorType.YELLOW, PatternType.Type4, ShapeType.Type6, TopType.Type1, RotationType.NoRotate);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr1, startPos1, endPos1);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr2, startPos2, endPos2);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr3, startPos3, endPos3);
            hintPresenter.CreateHint(attr1, false, false, false, false, false, true);
            umbrellaPresenter.rightBottom.position = halvedPos;
        }

        /// <summary>
        /// The three attributes differ only in top type, and the hint uses the second one with its
        /// third flag set.
        /// </summary>
        void TutorialGameObjectSetup4() {
            UmbrellaAttr attr1 = new UmbrellaAttr(ColorType.RED, ColorType.RED, PatternType.Type5, ShapeType.Type8, TopType.Type2, RotationType.NoRotate);
            UmbrellaAttr attr2 = new UmbrellaAttr(ColorType.RED, ColorType.RED, PatternType.Type5, ShapeType.Type8, TopType.Type3, RotationType.NoRotate);
            UmbrellaAttr attr3 = new UmbrellaAttr(ColorType.RED, ColorType.RED, PatternType.Type5, ShapeType.Type8, TopType.Type1, RotationType.NoRotate);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr1, startPos1, endPos1);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr2, startPos2, endPos2);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 0f, attr3, startPos3, endPos3);
            hintPresenter.CreateHint(attr2, false, false, true, false, false, false);
            umbrellaPresenter.rightBottom.position = halvedPos;
        }

        /// <summary>
        /// The three attributes differ only in rotation, and the hint uses the first, left-rotated
        /// one with its fifth flag set.
        /// </summary>
        void TutorialGameObjectSetup5() {
            UmbrellaAttr attr1 = new UmbrellaAttr(ColorType.GRASS, ColorType.GRASS, PatternType.Type6, ShapeType.Type9, TopType.Type2, RotationType.LeftRotate);
            UmbrellaAttr attr2 = new UmbrellaAttr(ColorType.GRASS, ColorType.GRASS, PatternType.Type6, ShapeType.Type9, TopType.Type2, RotationType.NoRotate);
            UmbrellaAttr attr3 = new UmbrellaAttr(ColorType.GRASS, ColorType.GRASS, PatternType.Type6, ShapeType.Type9, TopType.Type2, RotationType.RightRotate);
            // This setup passes 3 as the second numeric argument to TutorialCreateUmbrella where
            // every other setup passes 0.
            umbrellaPresenter.TutorialCreateUmbrella(4f, 3f, attr1, startPos1, endPos1);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 3f, attr2, startPos2, endPos2);
            umbrellaPresenter.TutorialCreateUmbrella(4f, 3f, attr3, startPos3, endPos3);
            hintPresenter.CreateHint(attr1, false, false, false, false, true, false);
            umbrellaPresenter.rightBottom.position = halvedPos;
        }

        #endregion
    }
}
