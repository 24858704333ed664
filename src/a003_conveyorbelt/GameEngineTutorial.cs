/*
 * Runs the interactive tutorial for the conveyor-belt game. It builds a fixed tutorial level,
 * walks the player through scripted goals step by step with masks, pointing hands and dialog text,
 * and records progress per chapter. Init caches presenters and the common UI from the GameGM
 * singleton, wires box and switch events, then fires onEngineReady; TutorialStart then either
 * jumps into a goal or opens the finish window. NextStep, SwitchClicked and BoxReached each
 * advance tutStepNum and restart the TutorialStepSetup coroutine, while inputEnableList decides
 * which input groups respond. Finishing a goal opens the progress window, where GoalStateSetup may
 * raise the saved progress.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using PelraVio;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using GameCommonUI;
using Newtonsoft.Json;

namespace a003_conveyorbelt
{
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Cached in SetupShortCut and read throughout: tutorialProgress holds one entry per
        /// chapter, -1 while the chapter is unopened and otherwise the number of goals done in it,
        /// next to totalList, tutLevelList, the titles and the step strings.
        /// </summary>
        TutorialDataModel tutDataModel;

        /// <summary>
        /// These presenters and the UI references below are filled in SetupShortCut from the GameGM
        /// singleton, so they stay null until Init has run.
        /// </summary>
        SharedGameViewPresenter sharePresenter;
        BackgroundViewPresenter backgroundPresenter;
        SwitchViewPresenter switchPresenter;
        RoadViewPresenter roadPresenter;
        EndPointViewPresenter endPointPresenter;
        LevelPrefabViewPresenter levelPrefabPresenter;
        BoxViewPresenter boxPresenter;

        /// <summary>
        /// Set by CreatePrefab to the level object the level prefab presenter has just built; its
        /// child views feed the endpoint, road, switch and box presenters.
        /// </summary>
        LevelPrefabView currentLevelPrefab;
        /// <summary>
        /// Start point found in the current level prefab; goal 0 masks around it, and every box the
        /// tutorial steps create is spawned at it.
        /// </summary>
        StartPointView startPoint;

        /// <summary>
        /// Only cleared here, in OnDestroy, together with the base engine events.
        /// </summary>
        public OnDisableLevelSelectEvent onDisableLevelSelect;


        GameCommonUI.CommonUI ui;
        /// <summary>
        /// RectTransform taken from the root of the hint parent's hierarchy, assigned in
        /// SetupShortCut.
        /// </summary>
        RectTransform uiCanvasRect;

        /// <summary>
        /// Read by _ResumeTutorial so that a step waiting for a switch click gets game input back
        /// after the pause window closes; AllowGameInput keeps it in step with the game input
        /// group.
        /// </summary>
        bool stepNeedGameInput = false; // current Step needs user input(can remove input during intermediate steps)

        /// <summary>
        /// Created in Init. EnableInput stores each type at most once, and SwitchClicked only
        /// reacts while the game type is present.
        /// </summary>
        List<InputGroupType> inputEnableList; // lets user only input where we want( = instead of only GameGM.instance.commonUI.uiBlocker.blocksRaycasts)
        
        
        /// <summary>
        /// Adds an input group to the allowed list and applies its side effect: hud makes the HUD
        /// interactable, commonUI turns on raycast blocking on the common UI blocker, and game is
        /// only recorded here for SwitchClicked to check.
        /// </summary>
        private void EnableInput(InputGroupType theType)
        {
            // The Contains check keeps the list free of duplicates, which is what lets a single
            // Remove in DisableInput clear a type completely.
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
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Mirror of EnableInput: removes the group and reverses its HUD or blocker setting.
        /// Removing a type that is not listed leaves the list unchanged but still applies the
        /// setting.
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
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
        }

        private void HUDViewInputUpdate(bool canInput)
        {
            GameGMBase<GameGM>.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// Used by TutorialGoalStartFromWindow to ignore window clicks while the common UI group is
        /// off, for example during a window transition.
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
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


        // important to remove all listeners to prevent them from being called once levels are switched
        void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onDisableLevelSelect.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }

        /// <summary>
        /// Entry point that must finish before TutorialStart, because it caches every presenter,
        /// creates inputEnableList and wires the events the tutorial steps depend on.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            // Waits for the base initialisation before touching any shared game state.
            yield return StartCoroutine(base.Init());

            // SetupShortCut has to run first, since sharePresenter and ui are only assigned there.
            SetupShortCut();
            sharePresenter.Init();

            // Created before any event is wired, so handlers such as SwitchClicked never see a
            // null list.
            inputEnableList = new List<InputGroupType>();

            // -1 means no goal or step is selected yet; if DetermineProgress picks no goal,
            // TutorialGoalStart finds -1 outside the title range and logs an error.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            // Events and UI buttons are hooked up before onEngineReady fires, so a listener that
            // starts the tutorial at once finds the handlers in place.
            AssignViewEvents();
            SetupCommonUI();

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        /// <summary>
        /// Copies references off the GameGM singleton into short fields. ui must be assigned before
        /// uiCanvasRect, which reads ui.tutorHintsParent.
        /// </summary>
        private void SetupShortCut()
        {
            tutDataModel = GameGMBase<GameGM>.instance.tutorialDataModel;
            sharePresenter = GameGMBase<GameGM>.instance.sharePresenter;
            backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;
            switchPresenter = GameGMBase<GameGM>.instance.switchPresenter;
            endPointPresenter = GameGMBase<GameGM>.instance.endPointPresenter;
            levelPrefabPresenter = GameGMBase<GameGM>.instance.levelPrefabPresenter;
            roadPresenter = GameGMBase<GameGM>.instance.roadPresenter;

            boxPresenter = GameGMBase<GameGM>.instance.boxPresenter;

            ui = GameGMBase<GameGM>.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Routes box arrivals to BoxReached and switch clicks to SwitchClicked. Clearing first
        /// keeps a repeated Init from registering the same handler twice.
        /// </summary>
        private void AssignViewEvents()
        {
            boxPresenter.onBoxReachEnd.RemoveAllListeners();
            boxPresenter.onBoxReachEnd.AddListener(BoxReached);

            switchPresenter.onSwitchClicked.RemoveAllListeners();
            switchPresenter.onSwitchClicked.AddListener(SwitchClicked);
        }

        /// <summary>
        /// Setup UI By Code
        /// </summary>
        void SetupCommonUI()
        {
            // The HUD uses the TutType0 layout. The pause button opens the progress window and the
            // skip button opens the skip window, both through PauseTutorial.
            var theHUDData = new HUDDataClass();
            theHUDData.hudType = HUDTypeName.TutType0;

            // Old listeners are dropped before adding, so each click triggers one PauseTutorial
            // even after re-initialisation.
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.progressWindow);
            });

            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.skipWindow);
            });

            // NextStep is handed to the common UI as the callback it invokes to advance the
            // tutorial.
            GameGMBase<GameGM>.instance.commonUI.SetupTutorialCommonUI(theHUDData, NextStep);
        }


        /// <summary>
        /// This may contain progress change: from old to new version, from version A to version B
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            // Aligns the saved tutorialProgress list with totalList, compared entry by entry per
            // chapter; new chapters are appended as -1 (unopened). With a negative serverLevel the
            // list is only padded: a longer saved list gives a negative count, the loop adds
            // nothing, and saved values are not checked.
            if (GameGMBase<GameGM>.instance.serverLevel < 0)
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }
                int newLength = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < newLength; i++)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }
                // With a server level of 0 or more, saved values are also checked against the new
                // totals. Example: saved [2,5] with totalList [3,4,2] gives _diff 1; index 1 holds
                // 5, above 4, so it resets to 0, and one -1 is appended, giving [2,0,-1].
                int _diff = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                // New tutorial < Saved tutorial
                if (_diff < 0)
                {
                    // A saved list longer than totalList is discarded completely and rebuilt below
                    // as all -1, so the recomputed _diff equals totalList.Length.
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    _diff = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                }
                // New tutorial = Saved tutorial
                else if (_diff == 0)
                {
                    // Same length: any chapter whose saved count exceeds its new total restarts at
                    // 0, and lower values are kept.
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                // New tutorial > Saved tutorial
                else
                {
                    // Only the existing entries are checked; indexing totalList with them stays in
                    // range because totalList is the longer list here.
                    for (int i = 0; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                // _diff is 0 in the same-length case, so nothing is appended there.
                for (int i = 0; i < _diff; i++)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }

        public bool CheckIfForceTutorial()
        {
            // Returns true when the player must be sent into the tutorial: chapter 0 is still
            // unopened, or, with a positive serverLevel, a later chapter has its unlock level in
            // tutLevelList reached but its progress still at -1. A null or empty list returns
            // false.
            if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress != null && GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[0] == -1) 
                { 
                    return true;
                }
                if(GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    // Example: serverLevel 5, tutLevelList [0,3,8], progress [4,-1,-1]: at i = 1,
                    // 5 >= 3 and the entry is -1, so the tutorial is forced; chapter 2 alone would
                    // not force it because 5 < 8.
                    for (int i = 1; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= GameGMBase<GameGM>.instance.tutorialDataModel.tutLevelList[i] &&
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] == -1)
                        {
                            return true;
                        }
                    }
                }

            }
            return false;
        }


        /// <summary>
        /// Chooses the goal to play and counts the goals the player can see. When forced,
        /// tutGoalNum becomes 0 if chapter 0 is unopened, and the loop then overwrites it with each
        /// later unlocked, unopened chapter, so the highest such index wins.
        /// </summary>
        void DetermineProgress(bool wasForcedToTutorial)
        {
            bool changed = false;
            if (wasForcedToTutorial && tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                if (tutDataModel.tutorialProgress[0] == -1)
                {
                    tutGoalNum = 0;
                }

                if (GameGMBase<GameGM>.instance.serverLevel > 0) // found serverLevel
                {
                    // Example: serverLevel 5, tutLevelList [0,3,8], progress [-1,-1,-1]:
                    // tutGoalNum is set to 0, then to 1 at i = 1; i = 2 fails 5 >= 8, so goal 1 is
                    // played.
                    for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i] && tutDataModel.tutorialProgress[i] == -1)
                        {
                            tutGoalNum = i;
                        }
                    }
                }
            }


            // Second pass, run whether forced or not: goalsCount becomes the sum of totalList over
            // reachable chapters, availableTutBigChapter the last reachable index, and reachable
            // chapters still at -1 are opened as 0. It runs after the goal choice above because
            // that choice looks for the -1 values this pass removes.
            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                // Reset on each call so repeated starts do not add the totals twice;
                // availableTutBigChapter is not reset and keeps its earlier value if no chapter
                // qualifies.
                goalsCount = 0;

                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        // Example: serverLevel 5, tutLevelList [0,3,8], totalList [8,8,11]:
                        // chapters 0 and 1 qualify, so goalsCount is 16 and availableTutBigChapter
                        // is 1.
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;

                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                // switch -1 to 0 because that everything from 0 to tut goal must be marked with 0
                                tutDataModel.tutorialProgress[i] = 0;
                                changed = true;
                            }
                        }
                    }
                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize<List<int>>(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount); // for Test
                }
                else // not found serverLevel
                {
                    // Without a server level only chapter 0 counts: it adds to goalsCount and sets
                    // availableTutBigChapter on every call, and opens only while it is still -1.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        // only open first step
                        if (i == 0 && GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;

                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                // switch -1 to 0 because that everything from 0 to tut goal must be marked with 0
                                tutDataModel.tutorialProgress[i] = 0;
                                changed = true;
                            }
                        }
                    }
                }
            }


            // Updates only if the tutDataModel.tutorialProgress changed
            if (changed && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }
        }

        /// <summary>
        /// Starts a session after Init: base GameStart, music and the background start animation,
        /// then DetermineProgress. That call must come before either branch because its goal
        /// choice, goalsCount and availableTutBigChapter feed TutorialGoalStart and the windows.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            yield return StartCoroutine(base.GameStart());
            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayStartAnim();

            DetermineProgress(isForcedToTutorial);

            // A forced player goes straight into the chosen goal; otherwise the finish window
            // lists the reachable goals with their states.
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
        /// Calls TutorialGoalStart with no argument, which keeps the tutGoalNum chosen by
        /// DetermineProgress and lets it enable common UI input at the end.
        /// </summary>
        void ForcedTutorial()
        {
            TutorialGoalStart();
        }


        // called from Window
        void TutorialGoalStartFromWindow(int goalNum)
        {
            // The commonUI check drops clicks while window input is off, and disabling it at once
            // makes a second click on the same window do nothing. The old level and hints are
            // cleared before the chosen goal is built, and step 0 of the new goal turns common UI
            // input back on.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                ui.TutorialGoalStartFromWindow();
                SceneClear();
                TutorialGoalStart(goalNum);
            }
        }

        /// <summary>
        /// Resets to step 0 of a goal and starts its first step coroutine. Running step and
        /// finish-animation coroutines are stopped first, otherwise a previous goal's step could
        /// keep creating boxes or hints over the new one.
        /// </summary>
        void TutorialGoalStart(int? goal = null)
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

            // A null goal keeps the current tutGoalNum, which is the forced path through
            // DetermineProgress.
            if (goal != null)
            {
                tutGoalNum = (int)goal;
            }
            // Step 0 of every goal builds that goal's level, so restarting a goal always rebuilds
            // it.
            tutStepNum = 0;

            // The title is shown only for an index inside tutorialTitles; any other value is
            // logged and execution continues.
            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
            {
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
            }
            else
            {
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }

            TextSetup();

            // The enumerator is kept in tutStepIEumerator so the next TutorialGoalStart can stop
            // it.
            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);

            // Time runs at normal speed again, since PauseTutorial sets it to 0; game input stays
            // off until a step that waits for a switch click turns it on.
            TimeScaleControl(1);
            AllowGameInput(false);
            EnableInput(InputGroupType.hud);
            // A goal started from a window skips this: that path turned common UI input off, and
            // step 0 re-enables it after the level is built.
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }


        /// <summary>
        /// Performs the scripted action for the current tutGoalNum and tutStepNum. Steps wait on
        /// the player in three ways: showing the continue button for NextStep, enabling game input
        /// for SwitchClicked, or running the belt until BoxReached fires. Goals or steps without a
        /// case do nothing.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            // By the end of the frame, objects passed to Destroy earlier in the same frame have
            // been removed, so the step starts from the cleared scene.
            yield return new WaitForEndOfFrame();
            switch (tutGoalNum)
            {
                #region goal_0
                case 0:
                    switch (tutStepNum)
                    {
                        case 0:
                            {
                                // Builds the goal 0 level, where endpoint 1 accepts circles of
                                // boxColors[0], the same kind of box the later steps send down the
                                // belt.
                                TutorialGameObjectSetup1();
                                // wait Switch to be set
                                yield return new WaitForSeconds(0.1f);
                                // TutSwitch runs on switch 0 after the short wait; the belt then
                                // slows to speed 1 while the dialog is shown, and the continue
                                // button appears only after one second.
                                switchPresenter.listOfCurrentSwitch[0].TutSwitch();
                                SpeedControl(1);
                                EnableInput(InputGroupType.commonUI);
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }
                        case 1:
                            {
                                // Clear Hints
                                ClearShownTutorialHints();


                                RectTransform hintRect = null;

                                // mask
                                Vector2 targetPos1 = startPoint.transform.position;
                                // A 300 by 300 mask around the start point's world position, built
                                // with Camera.main and parented under the hint container so the
                                // next ClearShownTutorialHints removes it.
                                Vector2 targetSize = new Vector2(300, 300);
                                hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);


                                // wait for box
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);

                                break;
                            }

                        case 2:
                            {
                                ClearShownTutorialHints();
                                // Creates a circle of boxColors[0] at the start point, runs the
                                // belt at speed 2 for one second, then stops it so the box stays
                                // in place while a hint marks it.
                                boxPresenter.CreateBox(0, new BoxAttr(BoxType.circle, boxPresenter.boxColors[0], boxPresenter.boxColors[0]), startPoint);
                                SpeedControl(2);
                                yield return new WaitForSeconds(1);
                                SpeedControl(0);
                                var hintRect = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], boxPresenter.listOfBoxes[0].transform.position, Quaternion.identity, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }

                        case 3:
                            {
                                ClearShownTutorialHints();
                                // Marks endpoint 1, which TutorialGameObjectSetup1 gave the same
                                // shape and colour as the box.
                                var hintRect = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], endPointPresenter.listOfCurrentEndPoint[1].transform.position, Quaternion.identity, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }

                        case 4:
                            {
                                ClearShownTutorialHints();
                                // A click hand over switch 0, turned 45 degrees. Game input is
                                // enabled, SwitchClicked accepts only switch 0 at this step and
                                // then moves to step 5, and no continue button is shown.
                                var pos = switchPresenter.listOfCurrentSwitch[0].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                hintRect.transform.Rotate(new Vector3(0, 0, 45f));
                                AddTutorialHintsToList(hintRect);
                                AllowGameInput(true);
                                break;
                            }

                        case 5:
                            {
                                ClearShownTutorialHints();
                                var pos = switchPresenter.listOfCurrentSwitch[1].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                hintRect.transform.Rotate(new Vector3(0, 0, 45f));
                                AddTutorialHintsToList(hintRect);
                                AllowGameInput(true);
                                break;
                            }

                        case 6:
                            {
                                ClearShownTutorialHints();
                                // Restarts the belt at speed 2; this step ends only when
                                // BoxReached sees goal 0 at step 6.
                                SpeedControl(2);
                                break;
                            }

                        // finish
                        case 7:
                            {
                                // Last step of goal 0: the continue button stays hidden until the
                                // finish animation coroutine completes, and that coroutine is
                                // stored so TutorialGoalStart can stop it. NextStep at step 7 then
                                // calls FinishTutPart.
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1);
                                tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                                yield return StartCoroutine(tutFinishTickIEnumerator);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }
                    }
                    break;
                #endregion
                #region goal_1
                case 1:
                    switch (tutStepNum)
                    {
                        case 0:
                            {
                                TutorialGameObjectSetup2();
                                // wait Switch to be set
                                yield return new WaitForSeconds(0.1f);
                                // Goal 1 toggles both switches through TutSwitch after the 0.1
                                // second wait.
                                switchPresenter.listOfCurrentSwitch[0].TutSwitch();
                                switchPresenter.listOfCurrentSwitch[1].TutSwitch();
                                SpeedControl(1);
                                EnableInput(InputGroupType.commonUI);
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }
                        case 1:
                            {
                                // Plays the background express effect and runs the belt at speed
                                // 5, the speed this goal uses for its box.
                                backgroundPresenter.PlayExpress();
                                SpeedControl(5);
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }

                        case 2:
                            {
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }

                        case 3:
                            {
                                // Circle of boxColors[3], which matches endpoint 2 from
                                // TutorialGameObjectSetup2; at speed 5 the belt runs only half a
                                // second before stopping.
                                boxPresenter.CreateBox(0, new BoxAttr(BoxType.circle, boxPresenter.boxColors[3], boxPresenter.boxColors[3]), startPoint);
                                SpeedControl(5);
                                yield return new WaitForSeconds(0.5f);
                                SpeedControl(0);
                                ClearShownTutorialHints();
                                var pos = boxPresenter.listOfBoxes[0].transform.position;
                                var hintRect = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], pos, Quaternion.identity, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }

                        case 4:
                            {
                                ClearShownTutorialHints();
                                var pos = switchPresenter.listOfCurrentSwitch[0].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                hintRect.transform.Rotate(new Vector3(0, 0, 45f));
                                AddTutorialHintsToList(hintRect);
                                AllowGameInput(true);
                                break;
                            }

                        case 5:
                            {
                                ClearShownTutorialHints();
                                var pos = switchPresenter.listOfCurrentSwitch[1].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                hintRect.transform.Rotate(new Vector3(0, 0, 45f));
                                AddTutorialHintsToList(hintRect);
                                AllowGameInput(true);
                                break;
                            }

                        case 6:
                            {
                                ClearShownTutorialHints();
                                // Resumes at speed 5; BoxReached at goal 1 step 6 moves on to the
                                // finish step.
                                SpeedControl(5);
                                break;
                            }

                        // finish
                        case 7:
                            {
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1);
                                tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                                yield return StartCoroutine(tutFinishTickIEnumerator);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }
                    }
                    break;
                #endregion
                #region goal_2
                case 2:
                    switch (tutStepNum)
                    {
                        case 0:
                            {
                                // Unlike goals 0 and 1, no switch is toggled here;
                                // TutorialGameObjectSetup3 gives endpoints 0 and 1 a box count of
                                // 1 each.
                                TutorialGameObjectSetup3();
                                // wait Switch to be set
                                yield return new WaitForSeconds(0.1f);
                                SpeedControl(1);
                                EnableInput(InputGroupType.commonUI);
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }
                        case 1:
                            {
                                // Clear Hints
                                ClearShownTutorialHints();

                                RectTransform hintRect = null;

                                // mask
                                Vector2 targetPos1 = endPointPresenter.listOfCurrentEndPoint[0].transform.position;
                                // A 200 by 200 mask on endpoint 0, one of the two endpoints with a
                                // count.
                                Vector2 targetSize = new Vector2(200, 200);
                                hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);


                                // wait for box
                                yield return new WaitForSeconds(1f);
                                ui.TutorialContinueBtnActive(true);

                                break;
                            }

                        case 2:
                            {
                                ClearShownTutorialHints();
                                // Box-type box of boxColors[1], the kind both counted endpoints
                                // take; it moves for one second at speed 2, then stops for its
                                // hint.
                                boxPresenter.CreateBox(0, new BoxAttr(BoxType.box, boxPresenter.boxColors[1], boxPresenter.boxColors[1]), startPoint);
                                SpeedControl(2);
                                yield return new WaitForSeconds(1);
                                SpeedControl(0);
                                var hintRect = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], boxPresenter.listOfBoxes[0].transform.position, Quaternion.identity, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }

                        case 3:
                            {
                                ClearShownTutorialHints();
                                var pos = switchPresenter.listOfCurrentSwitch[0].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                hintRect.transform.Rotate(new Vector3(0, 0, 45f));
                                AddTutorialHintsToList(hintRect);
                                AllowGameInput(true);
                                break;
                            }


                        case 4:
                            {
                                ClearShownTutorialHints();
                                // Runs the first box; BoxReached at step 4 lowers the reached
                                // endpoint's count and advances to step 5.
                                SpeedControl(2);
                                break;
                            }


                        case 5:
                            {
                                ClearShownTutorialHints();

                                RectTransform hintRect = null;

                                // mask
                                Vector2 targetPos1 = endPointPresenter.listOfCurrentEndPoint[0].transform.position;
                                Vector2 targetSize = new Vector2(200, 200);
                                hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);


                                // wait for box
                                yield return new WaitForSeconds(2);
                                ui.TutorialContinueBtnActive(true);

                                break;
                            }

                        case 6:
                            {
                                ClearShownTutorialHints();
                                // A second box of the same kind; hints mark both the box and
                                // endpoint 1, the other counted endpoint.
                                boxPresenter.CreateBox(0, new BoxAttr(BoxType.box, boxPresenter.boxColors[1], boxPresenter.boxColors[1]), startPoint);
                                SpeedControl(2);
                                yield return new WaitForSeconds(1);
                                SpeedControl(0);
                                var hintRect = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], boxPresenter.listOfBoxes[0].transform.position, Quaternion.identity, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect);
                                var hintRect2 = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], endPointPresenter.listOfCurrentEndPoint[1].transform.position, Quaternion.identity, ui.tutorHintsParent);
                                AddTutorialHintsToList(hintRect2);
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }

                        case 7:
                            {
                                ClearShownTutorialHints();
                                var pos = switchPresenter.listOfCurrentSwitch[0].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                hintRect.transform.Rotate(new Vector3(0, 0, 45f));
                                AddTutorialHintsToList(hintRect);
                                AllowGameInput(true);
                                break;
                            }

                        case 8:
                            {
                                ClearShownTutorialHints();
                                var pos = switchPresenter.listOfCurrentSwitch[1].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main, pos, null, ui.tutorHintsParent);
                                hintRect.transform.Rotate(new Vector3(0, 0, 45f));
                                AddTutorialHintsToList(hintRect);
                                AllowGameInput(true);
                                break;
                            }

                        case 9:
                            {
                                ClearShownTutorialHints();
                                // Runs the second box; BoxReached at step 9 advances to step 10,
                                // which NextStep treats as the end of goal 2.
                                SpeedControl(2);
                                break;
                            }

                        // finish
                        case 10:
                            {
                                ui.TutorialDialogActive(true);
                                ui.TutorialContinueBtnActive(false);
                                yield return new WaitForSeconds(1);
                                tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                                yield return StartCoroutine(tutFinishTickIEnumerator);
                                ui.TutorialContinueBtnActive(true);
                                break;
                            }
                    }
                    break;
                    #endregion
            }


            yield break;
        }

        /// <summary>
        /// Road and boxes get the same value so they move together; 0 stops both, which the steps
        /// use to hold a box under its hint.
        /// </summary>
        void SpeedControl(float _speed)
        {
            roadPresenter.SpeedControl(_speed);
            boxPresenter.SpeedControl(_speed);
        }

        /// <summary>
        /// Callback given to the common UI in SetupCommonUI. At the last step of a goal (7 for
        /// goals 0 and 1, 10 for goal 2) it hides the dialog and finishes that goal; otherwise it
        /// advances one step, refreshes the text and starts the next step coroutine. Any other
        /// tutGoalNum does nothing.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        case 7:
                            {
                                ui.TutorialDialogActive(false);
                                FinishTutPart(0);
                                break;
                            }

                        default:
                            {
                                ui.TutorialNextStep();
                                tutStepNum++;
                                TextSetup();
                                tutStepIEumerator = TutorialStepSetup();
                                StartCoroutine(tutStepIEumerator);
                                break;
                            }
                    }
                    break;

                case 1:
                    switch (tutStepNum)
                    {
                        case 7:
                            {
                                ui.TutorialDialogActive(false);
                                FinishTutPart(1);
                                break;
                            }

                        default:
                            {
                                ui.TutorialNextStep();
                                tutStepNum++;
                                TextSetup();
                                tutStepIEumerator = TutorialStepSetup();
                                StartCoroutine(tutStepIEumerator);
                                break;
                            }
                    }
                    break;

                case 2:
                    switch (tutStepNum)
                    {
                        case 10:
                            {
                                ui.TutorialDialogActive(false);
                                FinishTutPart(2);
                                break;
                            }

                        default:
                            {
                                ui.TutorialNextStep();
                                tutStepNum++;
                                TextSetup();
                                tutStepIEumerator = TutorialStepSetup();
                                StartCoroutine(tutStepIEumerator);
                                break;
                            }
                    }
                    break;
            }
        }



        /// <summary>
        /// Shows the current step's hint text with a counter of the step number plus one over the
        /// number of hint texts; at step 2 of a goal with 8 texts the counter reads 3 / 8. Both
        /// tutGoalNum and tutStepNum must be in range of tutString.
        /// </summary>
        void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        /// <summary>
        /// Toggles the game input group and records the choice in stepNeedGameInput, so a pause and
        /// resume restore the same state.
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

        // Instantiate the Hints with prefab parts, add to shownTutorHintList for destroy in next iteration
        void AddTutorialHintsToList(RectTransform theObject)
        {
            // The list lives on the common UI, so hints from any step stay reachable for
            // ClearShownTutorialHints and ShowShownTutorialHints.
            ui.shownTutorHintList.Add(theObject);
        }


        #region clear game
        /// <summary>
        /// Destroys tracked hints from the end so that RemoveAt keeps the remaining indexes valid,
        /// then destroys every child still under the hint parent, which also removes hints that
        /// never went into the list.
        /// </summary>
        void ClearShownTutorialHints()
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject _t = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(_t);
            }

            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Removes the current tutorial level through the level prefab presenter; CreatePrefab
        /// builds a fresh one for the next goal.
        /// </summary>
        void ClearAllTutorialObjects()
        {
            levelPrefabPresenter.DestroyGameObject();
        }

        /// <summary>
        /// Hides or shows the tracked hints without destroying them, so a pause can bring back the
        /// same hints on resume.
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
        /// Called when a goal's last step is confirmed: each chapter before tutGoalNum still at -1
        /// is opened as 0, then the progress window opens in finished mode, where GoalStateSetup
        /// may raise this part's progress.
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
            StartCoroutine(SetupProgressWindow(part, true, true));
        }

        #endregion

        /// <summary>
        /// 進度畫面
        /// </summary>
        void PauseTutorial(TutorialWindowType _type)
        {
            // Freezes the tutorial behind a window: all three input groups are turned off, time is
            // scaled to 0, and the HUD, dialog and hints are hidden. stepNeedGameInput is left
            // untouched so _ResumeTutorial knows whether the step was waiting for a switch click.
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
                    // Opened in paused mode, where GoalStateSetup uses its stricter rule for
                    // raising progress and the buttons offer leaving or resuming.
                    StartCoroutine(SetupProgressWindow(tutGoalNum, false));
                    break;
                case TutorialWindowType.skipWindow:
                    StartCoroutine(SetupSkipWindow());
                    break;
                default:
                    break;

            }
        }

        void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// Waits for the window's exit animation before restoring anything. Listeners are cleared
        /// before the flag setter is added, so a handler from an earlier wait cannot fire here, and
        /// common UI input stays off during the animation.
        /// </summary>
        IEnumerator _ResumeTutorial()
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
            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);

            // Restores time and input in the reverse order of PauseTutorial; game input only comes
            // back if the paused step had asked for it.
            TimeScaleControl(1);
            EnableInput(InputGroupType.commonUI);
            if (stepNeedGameInput)
            {
                EnableInput(InputGroupType.game);
            }
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Fills and opens the progress window. currentPart marks the goal to highlight, finished
        /// selects the end-of-goal buttons instead of the pause buttons, and playHUDAnim lets a
        /// window-to-window switch skip the HUD out animation.
        /// </summary>
        IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            if (playHUDAnim)
            {
                ui.hud.PlayHUDAnim("out");
            }
            // HUD input stays off while the window is open; _ResumeTutorial or a new goal turns it
            // back on.
            DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();

            data.scrollStringArray = GameGMBase<GameGM>.instance.tutorialDataModel.tutorialTitles;
            // GoalStateSetup runs before the count below because it may add one to
            // tutorialProgress, so the shown total already includes the goal just finished.
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGMBase<GameGM>.instance.tutorialDataModel.totalList;
            // The progress window uses the first entry of tutorWindowList, the finish window the
            // second.
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGMBase<GameGM>.instance.tutorialDataModel.gameChineseName;

            // Sums completed goals over the reachable chapters, skipping 0 and -1 entries.
            // Example: progress [3,1], availableTutBigChapter 1 and goalsCount 15 give 4 / 15.
            int count = 0;
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                {
                    count += tutDataModel.tutorialProgress[i];
                }
            }

            // The count is wrapped in rich-text size and colour tags for the window.
            data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + count.ToString() + " / " + goalsCount.ToString() + "</color></size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // After a finished goal: while the last reachable chapter still has goals left, the
            // buttons offer leaving or starting the goal after currentPart; once it is complete,
            // the only action moves on to the finish window.
            if (finished)
            {
                // to prevent overflow
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
                    data.rightAction = () =>
                    {
                        ui.CloseActiveWindow();
                        // The window closes first, then the next goal starts through the same
                        // guarded path as a click in the list.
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
                // Paused mode: leaving goes through the leave confirmation window, and continuing
                // resumes the current step.
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = () =>
                {
                    ResumeTutorial();
                };
                data.rightString = "繼續教學";
            }


            yield return StartCoroutine(ui.SetupProgressWindow(data));
            // Common UI input comes on only after the window coroutine completes, so buttons do
            // not act while the window is still being set up.
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Fills and opens the chapter list shown outside a running goal. GoalStateSetup is called
        /// without a current part here, so it only reads progress and never changes it.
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

            // allFinish becomes true only if the loop reaches the last reachable chapter without
            // meeting one below its total. Example: progress [3,2], totalList [3,4],
            // availableTutBigChapter 1: i = 1 has 2 < 4 and breaks, so the tutorial counts as
            // unfinished.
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
                data.progressTxt = "此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
            }
            else
            {
                data.progressTxt = "此遊戲的互動教學尚未完成。\n你可點選「教學」或「重溫」以進行該教學部份";
            }


            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // Finish Window
            data.leftAction = ExitEngine;
            data.leftString = "離開";
            // The right button leaves the tutorial for the game through the restart popup
            // sequence.
            data.rightAction = LeaveTutToGameFromFinishWindow;
            data.rightString = "開始遊戲";

            yield return StartCoroutine(ui.FinishWindowSetup(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Skip confirmation: confirming leaves the tutorial for the game, cancelling resumes the
        /// paused step.
        /// </summary>
        IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass _data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);
            yield return StartCoroutine(ui.SetupSkipTutWindow(_data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Leave confirmation: confirming exits the engine, going back switches to the progress
        /// window for the current goal in paused mode.
        /// </summary>
        IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass _data = LeaveWindowSetting(ExitEngine, () => { SwitchWindowToProgressWindow(tutGoalNum, false); });
            yield return StartCoroutine(ui.SetupLeaveTutWindow(_data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Builds one state per goal across all reachable chapters, in order. Each flat index i is
        /// mapped to its chapter bottomCount by subtracting chapter totals, and _sum is the goal
        /// count of earlier chapters, so i - _sum is the goal's position inside its chapter.
        /// Positions below the chapter's progress are finished, the position equal to it is
        /// notFinished, and later ones are notOpened; a given _currentPart may also raise that
        /// chapter's progress by one.
        /// </summary>
        TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            // goalsCount must already have been set by DetermineProgress; with 0 the result is
            // empty.
            TutorialGoalStateType[] result = new TutorialGoalStateType[goalsCount];

            int bottomCount = 0;
            bool _calledFinish = false;
            for (int i = 0; i < goalsCount; i++)
            {
                // Example: totalList [3,4], i = 4: 4 is not below 3, so 3 is subtracted; 1 is
                // below 4, so bottomCount is 1, and _sum below becomes 3.
                int goalInBigChap = i;
                for (int j = 0; j < availableTutBigChapter + 1; j++)
                {
                    if (goalInBigChap >= tutDataModel.totalList[j])
                    {
                        goalInBigChap -= tutDataModel.totalList[j];
                    }
                    else
                    {
                        bottomCount = j;
                        break;
                    }
                }

                // Both branches add the totals of the chapters before bottomCount, so _sum is the
                // same either way.
                int _sum = 0;
                if (_currentPart != null && i == _currentPart)
                {
                    // currentPart is the same as goal index of this tutorial
                    for (int k = 0; k < bottomCount; k++)
                    {
                        _sum += tutDataModel.totalList[k];
                    }
                }
                else
                {
                    for (int k = 0; k < bottomCount; k++)
                    {
                        _sum += tutDataModel.totalList[k];
                    }
                }
                #region partition
                if (setupForFinishedTutorial)
                {
                    // Finished mode raises the chapter when its progress is at most the goal's
                    // position, so replaying an already finished goal changes nothing. Example:
                    // progress [3,1], currentPart 4: position 1 and 1 < 2, so progress becomes 2
                    // and goal 4 waits for its finish animation; goal 5 then equals progress 2,
                    // but _calledFinish makes it notOpened.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bottomCount] < ((int)_currentPart - _sum + 1))
                    {
                        tutDataModel.tutorialProgress[bottomCount]++;
                        result[i] = TutorialGoalStateType.waitForFinishAnim;
                        _calledFinish = true;
                    }
                    else if (tutDataModel.tutorialProgress[bottomCount] > i - _sum)
                    {
                        result[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bottomCount] == i - _sum && !_calledFinish)
                    {
                        result[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        result[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // Paused mode raises progress only when it is strictly below the goal's
                    // position, so pausing on the goal that is next in line leaves progress
                    // unchanged; this notFinished case has no _calledFinish check.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bottomCount] < ((int)_currentPart - _sum))
                    {
                        tutDataModel.tutorialProgress[bottomCount]++;
                        result[i] = TutorialGoalStateType.waitForFinishAnim;
                        _calledFinish = true;
                    }
                    else if (tutDataModel.tutorialProgress[bottomCount] > i - _sum)
                    {
                        result[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bottomCount] == i - _sum)
                    {
                        result[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        result[i] = TutorialGoalStateType.notOpened;
                    }
                }
                #endregion
            }

            // Update only if changed
            if (_calledFinish && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }

            return result;
        }

        void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// Closes the progress window into the finish window with common UI input off; the 0.8
        /// second wait is counted in real time, independent of Time.timeScale.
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
        /// Same pattern for moving from the progress window to the leave confirmation.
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
        /// Back from the leave window to the progress window; the HUD out animation is skipped
        /// because the HUD already left when the pause began.
        /// </summary>
        IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            DisableInput(InputGroupType.commonUI);
            ui.SwitchWindowToProgressWindow();
            yield return new WaitForSecondsRealtime(0.8f);
            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }


        /// <summary>
        /// Plays the common UI exit transition and, half a real-time second later, raises
        /// onEngineExit.
        /// </summary>
        void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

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
        /// Leaves the tutorial for the normal game: waits for the window exit animation, plays the
        /// background restart animation, waits for the restart popup to end, then clears the scene,
        /// restores time and raises onEngineSwitch. Each wait uses a local flag set by a listener,
        /// and listeners are cleared first so only this coroutine's setter runs.
        /// </summary>
        IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });
            ui.StartGameFromFinishWindow();
            yield return new WaitUntil(() => finishAnim);
            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            // The restart popup is shown only after the restart animation has had half a real-time
            // second.
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);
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
        /// Same sequence as the finish-window path, started from the skip popup, which is reached
        /// from a paused goal; TimeScaleControl(1) undoes the pause's 0.
        /// </summary>
        IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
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
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);
            GameReset();
            TimeScaleControl(1);
            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        /// <summary>
        /// Clears level and hints, then stops every coroutine started on this component, including
        /// any step or window coroutine still running.
        /// </summary>
        void GameReset()
        {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Used before a goal starts from a window and by GameReset; level objects are cleared
        /// first, then hints.
        /// </summary>
        void SceneClear()
        {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        /// <summary> 每次點擊均列入一步, 不成立則不算一步 </summary>
        void SwitchClicked(SwitchView sv, PointerEventData data)
        {
            // Only acts while game input is on. Accepted clicks are switch 0 at step 4 and switch
            // 1 at step 5 of goals 0 and 1, and in goal 2 switch 0 at steps 3 and 7 and switch 1
            // at step 8; any other click leaves both the switch and the step unchanged.
            if (inputEnableList.Contains(InputGroupType.game))
            {
                bool _allowInput = false;
                switch (tutGoalNum)
                {
                    case 0:
                        switch (tutStepNum)
                        {
                            case 4:
                                {
                                    if (sv == switchPresenter.listOfCurrentSwitch[0])
                                    {
                                        _allowInput = true;
                                    }
                                    break;
                                }
                            case 5:
                                {
                                    if (sv == switchPresenter.listOfCurrentSwitch[1])
                                    {
                                        _allowInput = true;
                                    }
                                    break;
                                }
                        }
                        break;
                    case 1:
                        switch (tutStepNum)
                        {
                            case 4:
                                {
                                    if (sv == switchPresenter.listOfCurrentSwitch[0])
                                    {
                                        _allowInput = true;
                                    }
                                    break;
                                }
                            case 5:
                                {
                                    if (sv == switchPresenter.listOfCurrentSwitch[1])
                                    {
                                        _allowInput = true;
                                    }
                                    break;
                                }
                        }
                        break;
                    case 2:
                        switch (tutStepNum)
                        {
                            case 3:
                                {
                                    if (sv == switchPresenter.listOfCurrentSwitch[0])
                                    {
                                        _allowInput = true;
                                    }
                                    break;
                                }
                            case 7:
                                {
                                    if (sv == switchPresenter.listOfCurrentSwitch[0])
                                    {
                                        _allowInput = true;
                                    }
                                    break;
                                }
                            case 8:
                                {
                                    if (sv == switchPresenter.listOfCurrentSwitch[1])
                                    {
                                        _allowInput = true;
                                    }
                                    break;
                                }
                        }
                        break;
                    default:
                        break;
                }

                if (_allowInput)
                {
                    // Game input goes off before the switch flips, so a second click before the
                    // next step is ignored; the next step decides whether to turn it back on.
                    AllowGameInput(false);
                    switchPresenter.Switch(sv);
                    tutStepNum++;
                    TextSetup();
                    tutStepIEumerator = TutorialStepSetup();
                    StartCoroutine(tutStepIEumerator);
                }
            }
        }

        /// <summary>
        /// Advances only at the steps where the belt was left running: step 6 of goals 0 and 1,
        /// steps 4 and 9 of goal 2. The EndPointView is read from the box's current point.
        /// </summary>
        void BoxReached(BoxView bv)
        {
            EndPointView _epv = bv.current.gameObject.GetComponent<EndPointView>();

            bool _allowInput = false;

            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        case 6:
                            {
                                _allowInput = true;
                                break;
                            }
                    }
                    break;
                case 1:
                    switch (tutStepNum)
                    {
                        case 6:
                            {
                                _allowInput = true;
                                break;
                            }
                    }
                    break;
                case 2:
                    switch (tutStepNum)
                    {
                        case 4:
                            {
                                _allowInput = true;
                                break;
                            }
                        case 9:
                            {
                                _allowInput = true;
                                break;
                            }
                    }
                    break;
                default:
                    break;
            }




            if (_allowInput)
            {
                // On an accepted arrival the box plays its destroy animation and correct feedback
                // appears at its position before the step advances.
                bv.DestroyAnim();


                // Decrease the count of the EndPoint
                if (_epv.attr.boxCount != null && (int)_epv.attr.boxCount > 0)
                {
                    // Reached only for a non-null positive count; every endpoint in goals 0 and 1,
                    // and endpoint 2 in goal 2, is built with a null count and skips this.
                    _epv.CountChange();
                }

                // play correct feedback at the box position
                ui.AnswerCorrect(bv.transform.position, Vector3.one, 0, true);

                
                
                // Advances the same way as SwitchClicked: step number, text, then a new step
                // coroutine.
                tutStepNum++;
                TextSetup();
                tutStepIEumerator = TutorialStepSetup();
                StartCoroutine(tutStepIEumerator);
            }

        }


        IEnumerator _AnswerCheck()
        {

            yield return StartCoroutine(CheckAnswer());
        }

        int CountMatchedConnectPoints()
        {
            int _count = 0;

            return _count;
        }

        /// <summary>
        /// Builds a fresh level, then assigns endpoint 0 to box-type boxColors[1], endpoint 1 to
        /// circle boxColors[0] and endpoint 2 to circle boxColors[1], none with a count.
        /// CreatePrefab must run first so the endpoint presenter holds this level's endpoints.
        /// </summary>
        void TutorialGameObjectSetup1()
        {
            CreatePrefab();

            List<EndPointAttr> _list = new List<EndPointAttr>();
            EndPointAttr _a = new EndPointAttr(0, new BoxAttr(BoxType.box, boxPresenter.boxColors[1], boxPresenter.boxColors[1]), null);
            EndPointAttr _b = new EndPointAttr(1, new BoxAttr(BoxType.circle, boxPresenter.boxColors[0], boxPresenter.boxColors[0]), null);
            EndPointAttr _c = new EndPointAttr(2, new BoxAttr(BoxType.circle, boxPresenter.boxColors[1], boxPresenter.boxColors[1]), null);
            _list.Add(_a);
            _list.Add(_b);
            _list.Add(_c);
            endPointPresenter.AssignDetails(_list);
        }

        /// <summary>
        /// Goal 1 layout: box-type boxColors[2], circle boxColors[0] and circle boxColors[3], the
        /// last matching the box sent in goal 1 step 3.
        /// </summary>
        void TutorialGameObjectSetup2()
        {
            CreatePrefab();

            List<EndPointAttr> _list = new List<EndPointAttr>();
            EndPointAttr _a = new EndPointAttr(0, new BoxAttr(BoxType.box, boxPresenter.boxColors[2], boxPresenter.boxColors[2]), null);
            EndPointAttr _b = new EndPointAttr(1, new BoxAttr(BoxType.circle, boxPresenter.boxColors[0], boxPresenter.boxColors[0]), null);
            EndPointAttr _c = new EndPointAttr(2, new BoxAttr(BoxType.circle, boxPresenter.boxColors[3], boxPresenter.boxColors[3]), null);
            _list.Add(_a);
            _list.Add(_b);
            _list.Add(_c);
            endPointPresenter.AssignDetails(_list);
        }

        /// <summary>
        /// Goal 2 layout: endpoints 0 and 1 both take box-type boxColors[1] with a count of 1, and
        /// endpoint 2 takes circle boxColors[3] without a count.
        /// </summary>
        void TutorialGameObjectSetup3()
        {
            CreatePrefab();

            List<EndPointAttr> _list = new List<EndPointAttr>();
            EndPointAttr _a = new EndPointAttr(0, new BoxAttr(BoxType.box, boxPresenter.boxColors[1], boxPresenter.boxColors[1]), 1);
            EndPointAttr _b = new EndPointAttr(1, new BoxAttr(BoxType.box, boxPresenter.boxColors[1], boxPresenter.boxColors[1]), 1);
            EndPointAttr _c = new EndPointAttr(2, new BoxAttr(BoxType.circle, boxPresenter.boxColors[3], boxPresenter.boxColors[3]), null);
            _list.Add(_a);
            _list.Add(_b);
            _list.Add(_c);
            endPointPresenter.AssignDetails(_list);
        }

        /// <summary>
        /// Setting Details to LevelPrefab with 0 - 1 - 2 correlation
        /// </summary>
        void CreatePrefab()
        {
            // Builds level prefab 0 and hands its child views to the presenters;
            // levelPrefabPresenter.Init must come first because currentLevelGameObject is read
            // right after. The start point found here is where the tutorial steps create boxes,
            // and the belt starts at speed 2.
            levelPrefabPresenter.Init(0, sharePresenter.origColor, sharePresenter.blinkColor);

            currentLevelPrefab = levelPrefabPresenter.currentLevelGameObject;

            EndPointView[] _evList = currentLevelPrefab.GetComponentsInChildren<EndPointView>();

            NormalRoadView[] _rvList = currentLevelPrefab.GetComponentsInChildren<NormalRoadView>();

            SwitchView[] _svList = currentLevelPrefab.GetComponentsInChildren<SwitchView>();

            startPoint = currentLevelPrefab.GetComponentInChildren<StartPointView>();

            endPointPresenter.Init(_evList, sharePresenter.noUseColor);
            roadPresenter.Init(_rvList);
            switchPresenter.Init(_svList);
            boxPresenter.Init(currentLevelPrefab.boxParent, sharePresenter.boxColors, sharePresenter.doubleBoxColors);

            SpeedControl(2);
        }
    }
}
