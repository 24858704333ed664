/*
 * Runs a scripted, step-by-step tutorial for a bubble-clicking antonym game on top of a shared
 * tutorial engine base class. Init caches presenters and UI from the GameGM singleton, resets the
 * goal and step counters, wires the bubble-click and pause/skip handlers, then raises
 * onEngineReady. SetTutorialProgress should run first to line the stored per-chapter progress list
 * up with totalList, then TutorialStart calls DetermineProgress to unlock chapters by serverLevel,
 * and either plays the forced tutorial or opens the finish window. Inside a goal, the
 * TutorialStepSetup coroutine plays one step at a time, and NextStep and BubbleClicked move
 * tutStepNum forward. The inputEnableList gates which input groups respond, and pause, resume and
 * window switches turn those groups and the time scale on and off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

namespace l002_antonym
{
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Shortcuts filled by SetupShortCut during Init. They stay null until then, so no step or
        /// window method works before Init has run.
        /// </summary>
        private TutorialDataModel tutDataModel;
        private BubbleViewPresenter bubblePresenter;
        private BoundaryViewPresenter boundaryPresenter;
        private BackgroundViewPresenter backgroundPresenter;

        private GameCommonUI.CommonUI ui;
        /// <summary>
        /// Taken from the RectTransform on the root of tutorHintsParent in SetupShortCut.
        /// </summary>
        private RectTransform uiCanvasRect;

        /// <summary>
        /// Remembers whether the current step wanted game input. PauseTutorial turns the game group
        /// off without touching this flag, so _ResumeTutorial can turn it back on only for steps
        /// that had it.
        /// </summary>
        private bool stepNeedGameInput;
        /// <summary>
        /// The input groups that are currently enabled. It is created in Init, so EnableInput,
        /// DisableInput or CheckInputEnabled called before Init would throw.
        /// </summary>
        private List<InputGroupType> inputEnableList;

        /// <summary>
        /// A group is added only once, so a single Remove in DisableInput is enough to clear it.
        /// The hud and commonUI groups also push their state to the HUD and the UI blocker. The
        /// game group is only recorded here and is checked in BubbleClicked.
        /// </summary>
        private void EnableInput(InputGroupType theType)
        {
            if (!inputEnableList.Contains(theType))
                inputEnableList.Add(theType);
            if (theType == InputGroupType.hud)
                HUDViewInputUpdate(true);
            if (theType == InputGroupType.commonUI)
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = true;
        }

        /// <summary>
        /// Removing a group that is not in the list does nothing. The HUD or blocker state is still
        /// set to off in that case.
        /// </summary>
        private void DisableInput(InputGroupType theType)
        {
            inputEnableList.Remove(theType);
            if (theType == InputGroupType.hud)
                HUDViewInputUpdate(false);
            if (theType == InputGroupType.commonUI)
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = false;
        }

        private void HUDViewInputUpdate(bool canInput)
        {
                GameGMBase<GameGM>.instance.commonUI.hud.SetInteractable(canInput);
        }

        private bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
                return true;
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
        /// Clears every listener on the engine events, so subscribers are not called by an engine
        /// that has been destroyed.
        /// </summary>
        private void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }

        /// <summary>
        /// The order matters. The base Init must finish first, SetupShortCut must fill the
        /// presenter fields before they are initialised, and onEngineReady fires only after the
        /// handlers and common UI are wired. A background is installed only when the presenter has
        /// none yet.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(Init());

            SetupShortCut();
            
            bubblePresenter.Init();
            boundaryPresenter.Init();
            backgroundPresenter.Init();
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);

            inputEnableList = new List<InputGroupType>();

            // -1 marks that no goal or step is chosen yet. DetermineProgress or a goal button
            // later sets real values.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;
            
            AssignViewEvents();
            SetupCommonUI();

            if (onEngineReady != null)
                onEngineReady.Invoke();
        }

        private void SetupShortCut()
        {
            tutDataModel = GameGMBase<GameGM>.instance.tutorialDataModel;
            boundaryPresenter = GameGMBase<GameGM>.instance.boundaryPresenter;
            bubblePresenter = GameGMBase<GameGM>.instance.bubblePresenter;
            backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;
            ui = GameGMBase<GameGM>.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        /// <summary>
        /// The existing listeners are removed first, so calling Init again does not make one click
        /// run BubbleClicked twice.
        /// </summary>
        private void AssignViewEvents()
        {
            bubblePresenter.onBubbleClicked.RemoveAllListeners();
            bubblePresenter.onBubbleClicked.AddListener(BubbleClicked);
        }

        /// <summary>
        /// The pause button opens the progress window and the skip button opens the skip window,
        /// both through PauseTutorial. NextStep is handed to SetupTutorialCommonUI as its callback,
        /// and nothing else in this class calls NextStep.
        /// </summary>
        private void SetupCommonUI()
        {
            HUDDataClass data = new HUDDataClass();
            data.hudType = HUDTypeName.TutType0;
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.AddListener(
                () => {
                    PauseTutorial(GameCommonUI.TutorialWindowType.progressWindow);
                });
            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.AddListener(
                () => {
                    PauseTutorial(GameCommonUI.TutorialWindowType.skipWindow);
                });
            GameGMBase<GameGM>.instance.commonUI.SetupTutorialCommonUI(data, NextStep);
        }

        /// <summary>
        /// Makes tutorialProgress at least as long as totalList by padding with -1, which means a
        /// chapter is not opened yet. When serverLevel is negative, it only pads, and a longer
        /// stored list is kept as it is. Otherwise, a stored list longer than totalList is thrown
        /// away and rebuilt as all -1. Any kept entry above its chapter total is reset to 0. For
        /// example, totalList of length 3 with stored [2] gives [2, -1, -1] when totalList[0] &gt;=
        /// 2.
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            if (GameGMBase<GameGM>.instance.serverLevel < 0)
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                int diff = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < diff; i++)
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
            }
            else
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();

                int diff = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                bool loginProgressChange = false;

                if(diff != 0)
                    loginProgressChange = true;
                if(diff<0)
                {
                    // Replacing the list with an empty one makes diff equal to totalList.Length,
                    // so the padding loop below refills every chapter with -1.
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    diff = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if(diff == 0)
                {
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                            loginProgressChange = true;
                        }
                    }
                }
                else
                {
                    // Only the old entries are checked here. The new ones are appended as -1 just
                    // below.
                    for (int i = 0; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                for (int i = 0; i < diff; i++)
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
            }
        }

        /// <summary>
        /// Returns true when chapter 0 is unopened (-1). Also returns true when the player is
        /// logged in (serverLevel &gt; 0) and any later chapter whose unlock level in tutLevelList
        /// is at or below serverLevel is still -1. A null or empty list gives false. When
        /// serverLevel is 0 or less, only chapter 0 is checked.
        /// </summary>
        public bool CheckIfForceTutorial() //call this after SetTutorialProgress
        {
            if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress != null &&
                GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[0] == -1)
                    return true;
                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 1; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= GameGMBase<GameGM>.instance.tutorialDataModel.tutLevelList[i] &&
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] == -1)
                            return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// When the tutorial was forced, this first picks tutGoalNum: 0 if chapter 0 is unopened,
        /// then overridden by the highest unlocked chapter that is still -1 when logged in. It then
        /// rebuilds goalsCount and availableTutBigChapter, opening unlocked chapters by moving them
        /// from -1 to 0.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            bool loginProgressChange = false;
            if (wasForcedToTutorial &&
                tutDataModel.tutorialProgress != null &&
                tutDataModel.tutorialProgress.Count > 0)
            {
                if (tutDataModel.tutorialProgress[0] == -1) //forced tutorial scrolls back to very first page
                    tutGoalNum = 0;
                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i] &&
                            tutDataModel.tutorialProgress[i] == -1)
                            tutGoalNum = i;
                    }
                }
            }
            

            if (tutDataModel.tutorialProgress != null &&
                tutDataModel.tutorialProgress.Count > 0)
            {
                goalsCount = 0;

                // Example: serverLevel 5, tutLevelList [0,3,8] and totalList [1,2,2] unlock
                // chapters 0 and 1. That gives goalsCount 3 and availableTutBigChapter 1.
                // availableTutBigChapter is the last unlocked index and keeps its earlier value if
                // nothing is unlocked.
                if (GameGMBase<GameGM>.instance.serverLevel > 0) //logged in
                {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                loginProgressChange = true;
                            }
                        }
                    }
                    Debug.Log("DetermineProgress: progress_list = " + PelraVio.JsonHandler.Serialize(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                else
                {
                    // When not logged in, only chapter 0 is considered. It is counted on every
                    // pass, and changed from -1 to 0 only if it was not opened yet.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (i == 0 &&
                            GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                loginProgressChange = true;
                            }
                        }
                    }
                }
            }

            // Listeners hear about the list only when at least one chapter changed from -1 to 0
            // during this call.
            if (loginProgressChange && onTutorialProgressUpdate != null)
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
        }

        /// <summary>
        /// DetermineProgress must run before either branch, because the goal start and both windows
        /// read tutGoalNum, goalsCount and availableTutBigChapter.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            yield return StartCoroutine(GameStart());
            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayStartAnim();

            DetermineProgress(isForcedToTutorial);

            if (isForcedToTutorial)
                ForcedTutorial();
            else
                StartCoroutine(SetupFinishWindow());
        }

        /// <summary>
        /// Calls TutorialGoalStart with no goal, so it plays the tutGoalNum that DetermineProgress
        /// chose and also enables the commonUI group.
        /// </summary>
        private void ForcedTutorial()
        {
            TutorialGoalStart();
        }

        /// <summary>
        /// The commonUI check stops repeated clicks. The first click disables the group, so later
        /// clicks do nothing until the group is enabled again. The scene is cleared so the old
        /// goal's bubbles and hints do not carry into the new one.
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
        /// Any running step coroutine and finish animation are stopped first, so two step sequences
        /// cannot drive the UI at once. A null goal keeps the current tutGoalNum. The step always
        /// restarts at 0, time is set back to normal speed after a paused window, and game input
        /// stays off until a step allows it.
        /// </summary>
        private void TutorialGoalStart(int? goal = null) //int: goalNum
        {
            ui.hud.PlayHUDAnim("in");
            if (tutStepIEumerator != null)
                StopCoroutine(tutStepIEumerator);
            if (tutFinishTickIEnumerator != null)
                StopCoroutine(tutFinishTickIEnumerator);
            if (goal != null)
                tutGoalNum = goal.Value;
            tutStepNum = 0;

            // An out-of-range goal only logs an error. TextSetup below still indexes tutString
            // with it.
            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
            {
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", System.String.Empty));
            }
            else
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");

            TextSetup();

            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);

            TimeScaleControl(1f);
            AllowGameInput(false);

            EnableInput(InputGroupType.hud);
            if (goal == null) //called in TutorialStart() => not from info window
                EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Waits for the end of the frame, then plays the current step of the current goal. Only
        /// goal 0 has steps (0 to 6), so any other goal number does nothing here. Steps 3 and 4
        /// wait for a bubble click instead of re-enabling the continue button. The other steps hide
        /// the continue button and show it again after their wait.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            yield return new WaitForEndOfFrame();

            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        // Step 0 enables the commonUI group itself. This is what makes the UI
                        // usable when the goal was started from a window, where TutorialGoalStart
                        // skips that call.
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            // Spawns the three bubbles used in the steps that follow. The continue
                            // button is held back for 4 seconds here, and for 1 second in the
                            // other dialog steps.
                            TutorialGameObjecSetup1();
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(4f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 2:
                            // Builds one mask over two targets at the world positions of
                            // bubbleList[2] and bubbleList[0], with the same size for both. It is
                            // recorded in shownTutorHintList so it can be hidden on pause and
                            // cleared at the next step.
                            RectTransform hintRect2 = null;

                            //for dynamic object
                            Vector2 targetPos1 = bubblePresenter.bubbleList[2].transform.position;
                            Vector2 targetPos2 = bubblePresenter.bubbleList[0].transform.position;
                            Vector2 targetSize = new Vector2(400f, 400f);

                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2 },
                                new Vector2[] { targetSize, targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);

                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 3:
                            // The previous step's mask is destroyed before the hand is drawn. The
                            // hand sits 0.4 units right of and 0.5 units below the centre of
                            // bubbleList[0]. Game input turns on so BubbleClicked can accept the
                            // expected bubble.
                            ClearShownTutorialHints();
                            targetPos1 = bubblePresenter.bubbleList[0].transform.position;
                            targetPos1.y -= 0.5f;
                            targetPos1.x += 0.4f;
                            RectTransform hintRect4 = ui.CreateClickHand(Camera.main, targetPos1, null,
                                ui.tutorHintsParent);
                            AllowGameInput(true);
                            AddTutorialHintsToList(hintRect4);
                            break;
                        case 4:
                            ClearShownTutorialHints();
                            // Same hand offset as step 3, now on bubbleList[2]. BubbleClicked
                            // expects colorIndex 1 and wordIndex 1 here, the values
                            // TutorialGameObjecSetup1 gives its third bubble.
                            targetPos1 = bubblePresenter.bubbleList[2].transform.position;
                            targetPos1.y -= 0.5f;
                            targetPos1.x += 0.4f;
                            RectTransform hintRect5 = ui.CreateClickHand(Camera.main, targetPos1, null,
                                ui.tutorHintsParent);
                            AllowGameInput(true);
                            AddTutorialHintsToList(hintRect5);
                            break;
                        case 5:
                            ClearShownTutorialHints();
                            // Index 2 is looked up and removed before index 0. If removal shrinks
                            // bubbleList, doing index 0 first would move the third bubble down to
                            // index 1.
                            bubblePresenter.RemoveBubbleFromList(bubblePresenter.bubbleList[2]);
                            bubblePresenter.RemoveBubbleFromList(bubblePresenter.bubbleList[0]);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 6:
                            ui.PlaySFX(backgroundPresenter.winAudio);
                            boundaryPresenter.RemoveWinBound();
                            yield return new WaitForSeconds(1.5f);
                            // The finish animation is kept in tutFinishTickIEnumerator, so
                            // TutorialGoalStart can stop it if a goal restarts. The continue
                            // button returns only after the animation ends, and NextStep at step 6
                            // then finishes the goal.
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// For goal 0, steps 0 to 5 move to the next step and update its text. Step 6 closes the
        /// dialog and records the goal as finished. Other goal numbers are ignored.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    if (tutStepNum != 6)
                    {
                        ui.TutorialNextStep();
                        tutStepNum++;
                        TextSetup();

                        tutStepIEumerator = TutorialStepSetup();
                        StartCoroutine(tutStepIEumerator);
                    }
                    else
                    {
                        ui.TutorialDialogActive(false);
                        FinishTutPart(0);
                    }
                    break;
            }
        }

        /// <summary>
        /// hintTxt[tutStepNum] must exist, so goal 0 needs at least seven hint strings. The counter
        /// shows tutStepNum + 1 over the hint count; for example, step index 2 with 7 hints shows 3
        /// / 7.
        /// </summary>
        private void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum],
                "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        /// <summary>
        /// Keeps stepNeedGameInput in step with the game group, so a later resume knows whether to
        /// restore game input.
        /// </summary>
        private void AllowGameInput(bool allow)
        {
            if (allow)
                EnableInput(InputGroupType.game);
            else
                DisableInput(InputGroupType.game);
            stepNeedGameInput = allow;
        }

        private void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// Walks the tracked list backwards, so RemoveAt does not shift entries that have not been
        /// visited yet. It then destroys every remaining child of tutorHintsParent, which also
        /// removes hint objects that were never added to the list.
        /// </summary>
        private void ClearShownTutorialHints()
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject temp = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(temp);
            }
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i-- )
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        private void ClearAllTutorialObjects()
        {
            bubblePresenter.DestroyAllBubble();
            boundaryPresenter.ResetWinBound();
        }

        /// <summary>
        /// Hints are only deactivated, not destroyed, so resuming can show the same objects again.
        /// </summary>
        private void ShowShownTutorialHints(bool isShow)
        {
            for (int i = ui.shownTutorHintList.Count -1; i >=0; i--)
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
        }

        private void ShowAllTutorialObjects(bool isShow)
        {
        }

        /// <summary>
        /// Any chapter before tutGoalNum that is still unopened is set to 0. The progress window
        /// then opens in finished mode, where GoalStateSetup adds the finished goal to the
        /// progress.
        /// </summary>
        private void FinishTutPart(int part)
        {
            for (int i = 0; i < tutGoalNum; i++)
            {
                if (tutDataModel.tutorialProgress[i] < 0)
                    tutDataModel.tutorialProgress[i] = 0;
            }
            StartCoroutine(SetupProgressWindow(part, true));
        }

        /// <summary>
        /// Every input group is disabled and time is stopped while a window is open. DisableInput
        /// is used for the game group instead of AllowGameInput, so stepNeedGameInput keeps the
        /// step's value for _ResumeTutorial.
        /// </summary>
        private void PauseTutorial(GameCommonUI.TutorialWindowType _type)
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
                case GameCommonUI.TutorialWindowType.progressWindow:
                    StartCoroutine(SetupProgressWindow(tutGoalNum, false));
                    break;
                case GameCommonUI.TutorialWindowType.skipWindow:
                    StartCoroutine(SetupSkipWindow());
                    break;
            }
        }

        private void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// commonUI stays off while the window animates out. A local flag set by
        /// onActiveTutorWindowOut ends the wait. WaitUntil is checked every frame and is not
        /// affected by the zero time scale set during pause. The old listeners are removed first so
        /// an earlier handler cannot set the flag.
        /// </summary>
        private IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;
            (ui.onActiveTutorWindowOut).RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(
                () => { finishAnim = true; });

            ui.ResumeTutorial();
            yield return new WaitUntil(() => finishAnim);

            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);

            TimeScaleControl(1f);
            EnableInput(InputGroupType.commonUI);
            if (stepNeedGameInput)
                EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// GoalStateSetup runs before the count below, so a goal it has just added is already
        /// included. The count adds only entries of 1 or more over the available chapters. For
        /// example, progress [1,2] with goalsCount 3 shows 3 / 3. playHUDAnim is false when
        /// arriving from another window, where the HUD is already hidden.
        /// </summary>
        private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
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
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                    count += tutDataModel.tutorialProgress[i];
            }
            data.progressTxt = "教學進度  <size=60><color=#115B74FF>" +
                count.ToString() + " / " + goalsCount.ToString() + "</color></size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;
            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);
            // In finished mode, if the last available chapter is not complete, the buttons are
            // exit and play goal currentPart + 1; otherwise a single button leads to the finish
            // window. In pause mode, the buttons are the leave window and resume.
            if (finished)
            {
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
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
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = () => { ResumeTutorial(); };
                data.rightString = "繼續教學";
            }

            yield return StartCoroutine(ui.SetupProgressWindow(data));
            // commonUI is enabled only after the window's setup coroutine finishes, so its buttons
            // cannot be pressed during the entrance.
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Uses the second window in tutorWindowList, while the progress window uses the first.
        /// GoalStateSetup is called with no current part, so it never changes progress here.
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

            // allFinish becomes true only when the loop reaches the last available chapter without
            // breaking. For example, progress [1,1] with totals [1,2] breaks at chapter 1 and
            // leaves it false.
            bool allFinish = false;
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
            yield return new WaitForEndOfFrame();

            // The first callback leaves the tutorial for the game, and the second resumes the
            // tutorial.
            var data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

            yield return StartCoroutine(ui.SetupSkipTutWindow(data));
            EnableInput(InputGroupType.commonUI);
        }

        private IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            // Going back reopens the progress window in pause mode for the current tutGoalNum.
            var data = LeaveWindowSetting(ExitEngine, () => 
                { SwitchWindowToProgressWindow(tutGoalNum, false); });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Gives each goal, numbered across all available chapters, a display state. The goal's
        /// chapter is found by subtracting chapter totals, smallChapterOrDetailNum becomes the
        /// number of goals in earlier chapters, and i minus it is the goal's index inside its
        /// chapter. A chapter's progress above that index means finished, equal means notFinished,
        /// and below means notOpened. goalsCount of 0 returns an empty array.
        /// </summary>
        private GameCommonUI.TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            GameCommonUI.TutorialGoalStateType[] stateArray = new GameCommonUI.TutorialGoalStateType[goalsCount];
            int bigChapterNum = 0;
            bool controlledToPlayTutAnim = false;

            for (int i = 0; i < goalsCount; i++)
            {
                int goalNum = i;
                for (int j = 0; j < availableTutBigChapter+1; j++)
                {
                    if (goalNum >= tutDataModel.totalList[j])
                        goalNum -= tutDataModel.totalList[j];
                    else
                    {
                        bigChapterNum = j;
                        break;
                    }
                }
                int smallChapterOrDetailNum = 0;

                if (_currentPart != null && i == _currentPart.Value)
                {
                    for (int j = 0; j < bigChapterNum; j++)
                        smallChapterOrDetailNum += tutDataModel.totalList[j];
                }
                else
                {
                    for (int j = 0; j < bigChapterNum; j++)
                        smallChapterOrDetailNum += tutDataModel.totalList[j];
                }


                // In finished mode, the current goal adds 1 to its chapter's progress when
                // progress is below its in-chapter index + 1, and is marked to play the finish
                // animation. Example: totals [1,2], progress [0,0], currentPart 0. Goal 0 raises
                // chapter 0 to 1. Goal 1 (chapter 1, index 0) equals the progress, but is
                // notOpened because an animation is already queued.
                if (setupForFinishedTutorial)
                {
                    if (_currentPart != null && i == _currentPart.Value &&
                        tutDataModel.tutorialProgress[bigChapterNum] < _currentPart.Value + 1 - smallChapterOrDetailNum)
                    {
                        tutDataModel.tutorialProgress[bigChapterNum]++;
                        stateArray[i] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
                        controlledToPlayTutAnim = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterNum] > i - smallChapterOrDetailNum)
                        stateArray[i] = GameCommonUI.TutorialGoalStateType.finished;
                    else if (tutDataModel.tutorialProgress[bigChapterNum] == i - smallChapterOrDetailNum &&
                            !controlledToPlayTutAnim)
                        stateArray[i] = GameCommonUI.TutorialGoalStateType.notFinished;
                    else
                        stateArray[i] = GameCommonUI.TutorialGoalStateType.notOpened;
                }
                else
                {
                    // In pause mode the limit is the in-chapter index itself, so progress is
                    // raised only when it is below the current goal's index.
                    if (_currentPart != null && i == _currentPart.Value &&
                    tutDataModel.tutorialProgress[bigChapterNum] < _currentPart.Value - smallChapterOrDetailNum)
                    {
                        tutDataModel.tutorialProgress[bigChapterNum]++;
                        stateArray[i] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
                        controlledToPlayTutAnim = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterNum] > i - smallChapterOrDetailNum)
                        stateArray[i] = GameCommonUI.TutorialGoalStateType.finished;
                    else if (tutDataModel.tutorialProgress[bigChapterNum] == i - smallChapterOrDetailNum)
                        stateArray[i] = GameCommonUI.TutorialGoalStateType.notFinished;
                    else
                        stateArray[i] = GameCommonUI.TutorialGoalStateType.notOpened;
                }
            }

            // Listeners are notified only when this call has raised a progress value.
            if (controlledToPlayTutAnim && onTutorialProgressUpdate != null)
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            return stateArray;
        }

        private void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// The real-time wait is not affected by the zero time scale used during pause, so it still
        /// ends while the game is frozen. commonUI is off until the next window's setup enables it
        /// again.
        /// </summary>
        private IEnumerator _ProgressWindowToFinishWindow()
        {
            DisableInput(InputGroupType.commonUI);
            ui.ProgressWindowToFinishWindow();
            yield return new WaitForSecondsRealtime(0.8f); //depends on the animation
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
            yield return new WaitForSecondsRealtime(0.8f);//depends on the animation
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
            yield return new WaitForSecondsRealtime(0.8f);//depends on the animation
            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        private void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        /// <summary>
        /// The exit event fires after a 0.5 second real-time wait, so the UI exit call comes first.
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
        /// The steps run in order: wait for the window to animate out, play the restart background
        /// animation, show the restart popup and wait for its end event, then reset the game.
        /// GameReset stops all coroutines on this component, but no yield follows it, so the
        /// time-scale reset and onEngineSwitch still run in the same step.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            (ui.onActiveTutorWindowOut).RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(
                () => { finishAnim = true; });

            ui.StartGameFromFinishWindow();
            yield return new WaitUntil(() => finishAnim);
            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f); //depends on the animation

            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();

            // Time is set back to normal speed, because reaching this point through a window may
            // have left it at 0.
            TimeScaleControl(1f);

            if (onEngineSwitch != null)
                onEngineSwitch.Invoke();
        }

        private void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }

        /// <summary>
        /// Same sequence as the finish-window path, except it starts with the skip popup's exit
        /// call.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            (ui.onActiveTutorWindowOut).RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(
                () => { finishAnim = true; });

            ui.StartGameFromSkipPopUp();
            yield return new WaitUntil(() => finishAnim);
            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f); //depends on the animation

            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();

            TimeScaleControl(1f);

            if (onEngineSwitch != null)
                onEngineSwitch.Invoke();
        }

        /// <summary>
        /// Clears bubbles, the win boundary and hints, then stops every coroutine on this
        /// component, including any pending step or window coroutine.
        /// </summary>
        private void GameReset()
        {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        private void SceneClear()
        {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        private void BubbleClicked(BubbleView bv, Vector3 pos)
        {
            // Only steps 3 and 4 of goal 0 expect a bubble. In every other case both values stay
            // -1, so a click is accepted only if a bubble carried those values.
            int colorIndex = -1, wordIndex = -1;
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        case 3: colorIndex = 0; wordIndex = 1; break;
                        case 4: colorIndex = 1; wordIndex = 1; break;
                    }
                    break;
            }

            // The game group must be enabled. Game input is turned off right after a match, so a
            // second click cannot advance the step twice. Step 3 plays the select sound and step 4
            // plays the correct sound.
            if (inputEnableList.Contains(InputGroupType.game) &&
                bv.attr.colorIndex == colorIndex && bv.attr.wordIndex == wordIndex)
            {
                if (tutStepNum != 3)
                    ui.PlaySFX(GameCommonUI.CommonGameSoundType.correct);
                else
                    ui.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);
                AllowGameInput(false);
                bv.SelectAnim();
                tutStepNum++;

                TextSetup();

                tutStepIEumerator = TutorialStepSetup();
                StartCoroutine(tutStepIEumerator);
            }
        }

        private IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(CheckAnswer());
        }

        private int CountMatchedConnectPoints()
        {
            int count = 0;

            return count;
        }

        /// <summary>
        /// Sets up five spawn points and fills spawn indices 1, 2 and 3. A new BubbleAttr is made
        /// for each bubble, so if CreateBubble keeps the object it is given, later edits cannot
        /// change earlier bubbles. The first and third bubbles carry the colorIndex/wordIndex pairs
        /// that BubbleClicked accepts at steps 3 and 4.
        /// </summary>
        private void TutorialGameObjecSetup1()
        {
            bubblePresenter.SetSpawnPoints(5);
            BubbleAttr att = new BubbleAttr();
            att.colorIndex = 0;
            att.wordIndex = 1;
            att.scale = 1f;
            att.word = "大";
            bubblePresenter.CreateBubble(1, att);

            att = new BubbleAttr();
            att.colorIndex = 1;
            att.wordIndex = 3;
            att.scale = 1f;
            att.word = "天";
            bubblePresenter.CreateBubble(2, att);

            att = new BubbleAttr();
            att.colorIndex = 1;
            att.wordIndex = 1;
            att.scale = 1f;
            att.word = "小";
            bubblePresenter.CreateBubble(3, att);
        }
    }
}
