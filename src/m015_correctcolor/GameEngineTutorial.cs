/*
 * Runs the interactive tutorial for a bulb-colour game. Init caches the shared presenters and
 * common UI, wires events and resets the goal and step counters. TutorialStart then works out
 * which chapters the server level has opened and either starts a goal or shows the chapter list. A
 * goal runs as a chain of step coroutines: TutorialStepSetup plays the current step, and NextStep
 * advances it, either through the callback handed to the common UI or after a correct bulb tap. A
 * list of enabled input groups gates bulb taps, HUD and common-UI clicks, and the pause, progress,
 * finish, skip and leave windows hand off to each other through coroutines that wait on UI
 * animations. Chapter progress lives in the shared tutorial data model and is reported through
 * onTutorialProgressUpdate whenever it changes.
 */
using GameCommonUI;
using PelraVio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace m015_correctcolor
{
    /// <summary>
    /// Fields such as tutGoalNum, tutStepNum, goalsCount, availableTutBigChapter, the step and
    /// finish coroutine handles and the engine events are used here without being declared, so they
    /// come from GameTutEngineBase; the step script below fills in content only for goal 0.
    /// </summary>
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Cached from GameGM in SetupShortCut, so it and the presenters below stay null until Init
        /// has run.
        /// </summary>
        TutorialDataModel tutDataModel;

        BackgroundViewPresenter backgroundPresenter;
        RowViewPresenter rowPresenter;
        GridViewPresenter gridPresenter;
        BulbViewPresenter bulbPresenter;

        CommonUI ui;
        RectTransform uiCanvasRect;

        /// <summary>
        /// Number of correct bulbs still to tap; TutorialGameObjecSetup1 sets it to 2 and each
        /// correct tap in _AnswerCheck lowers it by one.
        /// </summary>
        int ansRemain;
        /// <summary>
        /// Colour that marks a bulb as an answer when it is created, and the colour every active
        /// bulb is switched to in step 3.
        /// </summary>
        int ansColorId;

        /// <summary>
        /// Remembers whether the current step accepts bulb taps, so _ResumeTutorial can turn game
        /// input back on after PauseTutorial has switched it off.
        /// </summary>
        bool stepNeedGameInput;

        /// <summary>
        /// Input groups that are currently enabled, each held at most once. It is created in Init,
        /// so calling EnableInput, DisableInput or CheckInputEnabled before Init throws a
        /// NullReferenceException.
        /// </summary>
        List<InputGroupType> inputEnableList;

        public GameEngineTutorial ()
        {

        }

        /// <summary>
        /// Adds the group only if it is missing, so repeated calls leave one entry. The hud and
        /// commonUI groups also change the real UI: HUD interactivity, or whether the common UI
        /// blocker catches raycasts. The game group only changes the list, which AnswerCheck reads.
        /// </summary>
        void EnableInput(InputGroupType theType)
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
        /// List.Remove does nothing when the group is absent, but the HUD or blocker change below
        /// still runs. Disabling an already disabled group therefore just re-applies the off state.
        /// </summary>
        void DisableInput(InputGroupType theType)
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
        /// Clears every listener on the five engine events, so outside subscribers are not called
        /// through this engine after it is destroyed.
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
        /// Waits for the base Init, then caches references and initialises the presenters. It
        /// resets the counters, hooks events and signals onEngineReady at the end. Each call builds
        /// a new input list, so every group starts disabled.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            rowPresenter.Init();
            gridPresenter.Init();
            bulbPresenter.Init();

            backgroundPresenter.Init();
            // The passed background list is used only when the presenter reports no current
            // background, so a second Init keeps the existing one.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            inputEnableList = new List<InputGroupType>();

            // -1 means no goal or step has been chosen yet. DetermineProgress or TutorialGoalStart
            // fills these in before any step runs.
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

        void SetupShortCut()
        {
            tutDataModel = GameGMBase<GameGM>.instance.tutorialDataModel;

            backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;
            rowPresenter = GameGMBase<GameGM>.instance.rowViewPresenter;
            gridPresenter = GameGMBase<GameGM>.instance.gridViewPresenter;
            bulbPresenter = GameGMBase<GameGM>.instance.bulbViewPresenter;

            ui = GameGMBase<GameGM>.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        void AssignViewEvents()
        {
            // Removing first keeps a repeated Init from registering AnswerCheck twice, which would
            // start two answer checks for one tap.
            bulbPresenter.onAnsCheck.RemoveAllListeners();
            bulbPresenter.onAnsCheck.AddListener(AnswerCheck);
        }

        /// <summary>
        /// The pause and skip buttons both go through PauseTutorial and differ only in which window
        /// they open. NextStep is handed to the common UI as the tutorial callback.
        /// </summary>
        void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.TutType0;

            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.AddListener(() => PauseTutorial(TutorialWindowType.progressWindow));
            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.AddListener(() => PauseTutorial(TutorialWindowType.skipWindow));

            GameGMBase<GameGM>.instance.commonUI.SetupTutorialCommonUI(hudData, NextStep);
        }

        /// <summary>
        /// Makes the progress list hold one entry per chapter in totalList, where -1 means the
        /// chapter is not opened yet. When not logged in it only pads with -1. When logged in, a
        /// stored list that is longer is rebuilt from scratch, and any entry above its chapter
        /// total is reset to 0 before padding. Example: totalList {7,5} with stored progress {9}
        /// gives count 1; 9 &gt; 7 resets the entry to 0, then -1 is appended, giving {0,-1}.
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            if (GameGMBase<GameGM>.instance.serverLevel < 0) //never login
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                // A stored list longer than totalList makes count negative here, so the loop does
                // not run and the list is left longer.
                int count = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < count; i++)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else //already login and have data
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                int count = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;

                // A longer stored list from the server is discarded. The recount then equals
                // totalList.Length, and every chapter is padded back as -1.
                if (count < 0)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    count = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (count == 0)
                {
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                else
                {
                    // The loop is bounded by the shorter progress list, so totalList[i] is always
                    // in range here.
                    for (int i = 0; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                for (int i = 0; i < count; i++)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }

        /// <summary>
        /// Returns true when chapter 0 is still -1. It also returns true when logged in with a
        /// level above 0 and a later chapter's unlock level has been reached while that chapter is
        /// still -1. Example: tutLevelList {0,5}, serverLevel 6 and progress {3,-1} returns true. A
        /// serverLevel of 0 or below never reaches the loop. tutLevelList needs at least as many
        /// entries as the progress list.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress != null && GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[0] == -1) //still can tap to tutorial banner to play the tutorial
                {
                    return true;
                }
                else if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 1; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= GameGMBase<GameGM>.instance.tutorialDataModel.tutLevelList[i] 
                            && GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] == -1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// First picks the goal to force, then opens unlocked chapters. The order matters because
        /// the first part looks for -1 entries that the second part turns into 0. Example:
        /// tutLevelList {0,5,10}, totalList {7,4,3}, serverLevel 7, progress {2,-1,-1}, forced.
        /// Step one sets tutGoalNum to 1. Step two gives goalsCount 11 and availableTutBigChapter
        /// 1, turns progress into {2,0,-1}, and raises the update event.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            bool progressUpdate = false;
            if (wasForcedToTutorial && tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                if (tutDataModel.tutorialProgress[0] == -1)
                {
                    tutGoalNum = 0;
                }

                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i] && tutDataModel.tutorialProgress[i] == -1)
                        {
                            // Later matches overwrite earlier ones, so the highest-index unlocked,
                            // unopened chapter wins over chapter 0.
                            tutGoalNum = i;
                        }
                    }
                }
            }

            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                goalsCount = 0;
                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            // Ends as the highest chapter index whose unlock level is reached. The
                            // windows treat chapters 0 through this index as open.
                            availableTutBigChapter = i;

                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                progressUpdate = true;
                            }
                        }
                    }

                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize<List<int>>(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                else
                {
                    // When not logged in, only chapter 0 counts. It sets goalsCount and
                    // availableTutBigChapter even if already opened, and opens only while still -1.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (i == 0 && GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;

                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                progressUpdate = true;
                            }
                        }
                    }
                }
            }

            // The event fires only when at least one chapter moved from -1 to 0 in this call.
            if (progressUpdate && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }
        }

        /// <summary>
        /// Waits for the base GameStart, starts the music and background animation, then runs
        /// DetermineProgress before branching. Both branches read the goal, goalsCount and
        /// availableTutBigChapter it sets. A forced start plays a goal at once; otherwise the
        /// finish window with the chapter list opens.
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
        /// Passes no goal, so the goal DetermineProgress chose is played and TutorialGoalStart
        /// enables common-UI input itself at the end.
        /// </summary>
        private void ForcedTutorial()
        {
            TutorialGoalStart();
        }

        /// <summary>
        /// Acts only while common-UI input is on and switches it off at once. A second click before
        /// the next window re-enables it is therefore ignored. The scene is cleared before the
        /// chosen goal starts.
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
        /// Stops any running step coroutine or finish animation so two steps never run at the same
        /// time. It then restarts at step 0, sets the HUD title with line breaks removed, and
        /// starts the step script. Time scale returns to 1 because pausing sets it to 0. Game taps
        /// stay off until a step asks for them.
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

            // Without an argument, tutGoalNum keeps the value DetermineProgress gave it.
            if (goal != null)
            {
                tutGoalNum = (int)goal;
            }

            tutStepNum = 0;

            // An out-of-range goal only logs an error and sets no title.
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

            TimeScaleControl(1f);

            AllowGameInput(false);
            EnableInput(InputGroupType.hud);
            // A goal started from a window leaves common-UI input off here. In goal 0, step 0
            // turns it back on after the end-of-frame wait.
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }

        /// <summary>
        /// Plays the scripted content for the current goal and step; only goal 0 has any. Every
        /// step first waits for the end of the frame. Most steps end by showing the continue
        /// button. Steps 4 and 5 instead turn on game input and wait for a tap on one bulb, and the
        /// correct tap calls NextStep.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            yield return new WaitForEndOfFrame();

            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        // Shows the dialog but keeps the continue button hidden for one second, so
                        // the first text cannot be skipped at once.
                        case 0:
                            EnableInput(InputGroupType.commonUI);

                            ui.TutorialDialogActive(true);

                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        // Builds and drops the four bulbs. The two-second wait before continue
                        // gives the drop time to play.
                        case 1:
                            TutorialGameObjecSetup1();

                            yield return new WaitForSeconds(2f);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        // Masks all four bulbs at once, 340 by 400 each around their positions. It
                        // relies on bulbActiveList holding at least four entries from step 1.
                        case 2:
                            ClearShownTutorialHints();

                            yield return new WaitForSeconds(0.5f);

                            RectTransform hintRect = null;
                            Vector3 targetPos1 = bulbPresenter.bulbActiveList[0].transform.position;
                            Vector3 targetPos2 = bulbPresenter.bulbActiveList[1].transform.position;
                            Vector3 targetPos3 = bulbPresenter.bulbActiveList[2].transform.position;
                            Vector3 targetPos4 = bulbPresenter.bulbActiveList[3].transform.position;
                            Vector2 targetSize = new Vector2(340, 400);

                            hintRect = ui.CreateTextureMask(Camera.main, new Vector2[] {targetPos1, targetPos2, targetPos3, targetPos4},
                                                            new Vector2[] {targetSize, targetSize, targetSize, targetSize}, ui.tutorHintsParent);
                            // Registering the mask in the shown-hint list lets pausing hide it and
                            // the next step's ClearShownTutorialHints destroy it.
                            AddTutorialHintsToList(hintRect);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        // Turns all bulbs off, then after one second recolours every active bulb
                        // to ansColorId and plays the question sound.
                        case 3:
                            ClearShownTutorialHints();

                            bulbPresenter.LightOffAllActiveBulbs();
                            yield return new WaitForSeconds(1f);
                            bulbPresenter.ChangeAllActiveBulbsColor(ansColorId);
                            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbQuestionStart);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        // Points at active bulb 0. CheckTutCanTap accepts only that bulb during
                        // step 4.
                        case 4:
                            ClearShownTutorialHints();

                            hintRect = null;
                            targetPos1 = bulbPresenter.bulbActiveList[0].transform.position;
                            hintRect = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);
                            AllowGameInput(true);
                            break;

                        // Points at active bulb 3, the only bulb CheckTutCanTap accepts in step 5.
                        // In TutorialGameObjecSetup1 the first and fourth bulbs are the ones
                        // created with colour 1, matching ansColorId.
                        case 5:
                            ClearShownTutorialHints();

                            hintRect = null;
                            targetPos1 = bulbPresenter.bulbActiveList[3].transform.position;
                            hintRect = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);
                            AllowGameInput(true);
                            break;

                        // The HUD is disabled while the result plays out. Answer bulbs play their
                        // correct animation and move up, then the other bulbs follow half a second
                        // later.
                        case 6:
                            ClearShownTutorialHints();

                            DisableInput(InputGroupType.hud);

                            for (int i = 0; i < bulbPresenter.bulbAnsList.Count; i++)
                            { bulbPresenter.bulbAnsList[i].CorrectAnim(); }
                            yield return new WaitForSeconds(0.5f);
                            for (int i = 0; i < bulbPresenter.bulbAnsList.Count; i++)
                            { bulbPresenter.bulbAnsList[i].MoveUpBulb(); }
                            yield return new WaitForSeconds(0.5f);
                            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);
                            yield return new WaitForSeconds(0.5f);
                            for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
                            {
                                if (!bulbPresenter.bulbAnsList.Contains(bulbPresenter.bulbActiveList[i]))
                                { bulbPresenter.bulbActiveList[i].MoveUpBulb(); }
                            }
                            yield return new WaitForSeconds(0.5f);
                            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);
                            yield return new WaitForSeconds(1f);

                            // Stored so a TutorialGoalStart during the animation can stop it; the
                            // HUD and continue button return only after it finishes.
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
        /// At step 6 of goal 0 it closes the dialog and finishes part 0. Otherwise it hides
        /// continue, moves to the next step, refreshes the text and starts that step. Calls for any
        /// other goal do nothing.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        case 6:
                            ui.TutorialDialogActive(false);

                            FinishTutPart(0);
                            break;

                        default:
                            ui.TutorialContinueBtnActive(false);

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
        /// Shows the hint for the current goal and step with a counter of step index + 1 over the
        /// goal's hint count. Example: step index 2 in a goal with 7 hints shows 3 / 7. Both
        /// indices must be valid for tutString.
        /// </summary>
        void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        /// <summary>
        /// Also records the choice in stepNeedGameInput, so a pause and resume restore the same
        /// game-input state.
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

        void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries still to be visited. The second loop
        /// destroys every remaining child of the hint parent, including hints never added to the
        /// list.
        /// </summary>
        void ClearShownTutorialHints()
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject theObject = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(theObject);
            }

            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Only the bulbs are reset here; the grid is reset when TutorialGameObjecSetup1 rebuilds
        /// the scene.
        /// </summary>
        void ClearAllTutorialObjects()
        {
            bulbPresenter.Reset();
        }

        /// <summary>
        /// Hides or shows hints without destroying them, so pause and resume can restore the same
        /// ones.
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
            for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
            {
                bulbPresenter.bulbActiveList[i].gameObject.SetActive(isShow);
            }
        }

        /// <summary>
        /// Marks every chapter before the current goal as opened (-1 becomes 0), then shows the
        /// progress window in finished mode. That mode's GoalStateSetup call is what raises the
        /// chapter's progress count.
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

        /// <summary>
        /// Disables all three input groups and sets time scale to 0. It hides the HUD, dialog,
        /// hints and bulbs, then opens the requested window. stepNeedGameInput is left as it was,
        /// so resume knows whether the step had bulb taps on.
        /// </summary>
        void PauseTutorial(TutorialWindowType _type)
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
                    // An unfinished progress window uses the current goal number as its current
                    // part.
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
        /// Keeps common-UI input off while the window slides out. The listener is replaced rather
        /// than added to, so a callback from an earlier window cannot set this flag. Time scale
        /// comes back before any input group is re-enabled.
        /// </summary>
        IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener (() => 
            {
                finishAnim = true;
            });

            ui.ResumeTutorial();

            // Time scale is still 0 here, so a scaled WaitForSeconds would stall. WaitUntil checks
            // the flag every frame instead.
            yield return new WaitUntil(() => finishAnim);

            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);

            TimeScaleControl(1f);

            EnableInput(InputGroupType.commonUI);

            if (stepNeedGameInput)
            {
                EnableInput(InputGroupType.game);
            }

            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Fills the window data from the model and the current goal, and replaces the chapter
        /// button handler. It waits for the UI to build the window before turning common-UI input
        /// back on.
        /// </summary>
        private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            if (playHUDAnim)
            {
                ui.hud.PlayHUDAnim("out");
            }

            DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();

            data.scrollStringArray = GameGMBase<GameGM>.instance.tutorialDataModel.tutorialTitles;
            // GoalStateSetup can raise a chapter's progress by one. Because it runs before the
            // count below, the progress text already includes the goal just finished.
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGMBase<GameGM>.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;

            data.subtitleTxt = GameGMBase<GameGM>.instance.tutorialDataModel.gameChineseName;

            // Adds up progress of 1 or more for each open chapter, while 0 and -1 add nothing.
            // Example: progress {3,0}, totals {7,4}, goalsCount 11 gives 3 / 11.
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

            if (finished)
            {
                // Only the last open chapter is checked. While it has goals left, the window
                // offers exit or the next goal (currentPart + 1); once it is full, the only button
                // leads on to the finish window.
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = new UnityAction(ExitEngine);
                    data.leftString = "離開";

                    data.rightAction = new UnityAction(() =>
                    {
                        ui.CloseActiveWindow();
                        TutorialGoalStartFromWindow(currentPart + 1);
                    });
                    data.rightString = "下一項教學";
                }
                else
                {
                    data.rightAction = new UnityAction(ProgressWindowToFinishWindow);
                    data.rightString = "按此繼續";
                }
            }
            else
            {
                data.leftAction = new UnityAction(SwitchWindowToLeaveWindow);
                data.leftString = "離開";

                data.rightAction = new UnityAction(ResumeTutorial);
                data.rightString = "繼續教學";
            }

            yield return StartCoroutine(ui.SetupProgressWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Builds the chapter-list window in the second tutor window slot. No current part is
        /// passed, so GoalStateSetup changes no progress here. Its right button leaves the tutorial
        /// for the game.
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
            // The loop breaks at the first open chapter whose progress is below its total. The
            // flag is set only on reaching the last open index. Example: totals {7,4} with
            // progress {7,4} gives true, while {7,2} breaks at index 1 and stays false.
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

            data.leftAction = new UnityAction(ExitEngine);
            data.leftString = "離開";

            data.rightAction = new UnityAction(LeaveTutToGameFromFinishWindow);
            data.rightString = "開始遊戲";

            yield return StartCoroutine(ui.FinishWindowSetup(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Waits one frame, then builds the skip popup from the base helper with
        /// LeaveTutToGameFromSkipPopUp and ResumeTutorial as its two actions. Common-UI input
        /// returns once the popup is set up.
        /// </summary>
        IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data =  SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// One action exits the engine. The other goes back to the unfinished progress window for
        /// the current goal without replaying the HUD animation.
        /// </summary>
        IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, () => 
            {
                SwitchWindowToProgressWindow(tutGoalNum, false);
            });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Returns one state per goal across all open chapters, indexed as one flat list of
        /// goalsCount entries. For each flat index i, chapter totals are subtracted in turn to find
        /// its chapter. previousBigQCount sums the earlier chapters, so i - previousBigQCount is
        /// the goal's place inside its chapter. Example: totals {3,2} and i 4 gives chapter 1 and
        /// place 1.
        /// </summary>
        private TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            TutorialGoalStateType[] _array = new TutorialGoalStateType[goalsCount];

            int currentBigQ = 0;
            bool startAnimFinsished = false;

            for (int i = 0; i < goalsCount; i++)
            {
                int totalCount = i;
                for (int j = 0; j < availableTutBigChapter + 1; j++)
                {
                    if (totalCount >= tutDataModel.totalList[j])
                    {
                        totalCount = totalCount - tutDataModel.totalList[j];
                    }
                    else
                    {
                        currentBigQ = j;
                        break;
                    }
                }

                int previousBigQCount = 0;
                if (_currentPart != null && i == _currentPart)
                {
                    for (int j = 0; j < currentBigQ; j++)
                    {
                        previousBigQCount += tutDataModel.totalList[j];
                    }
                }
                else
                {
                    for (int j = 0; j < currentBigQ; j++)
                    {
                        previousBigQCount += tutDataModel.totalList[j];
                    }
                }

                // In finished mode, the current part raises its chapter's progress by one while
                // progress is below place + 1, and that goal waits for the finish animation. Other
                // goals are finished when progress exceeds their place. Once the animation is
                // pending, the next goal shows notOpened rather than notFinished. Example:
                // progress 1, part 1 makes progress 2 and marks goal 1 waitForFinishAnim; goal 2
                // has place 2 equal to progress but becomes notOpened.
                if (setupForFinishedTutorial)
                {
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[currentBigQ] < _currentPart - previousBigQCount + 1)
                    {
                        tutDataModel.tutorialProgress[currentBigQ]++;
                        _array[i] = TutorialGoalStateType.waitForFinishAnim;
                        startAnimFinsished = true;
                    }
                    else if (tutDataModel.tutorialProgress[currentBigQ] > i - previousBigQCount)
                    {
                        _array[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[currentBigQ] == i - previousBigQCount && !startAnimFinsished)
                    {
                        _array[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        _array[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // In unfinished mode the threshold has no + 1. Example: progress 0 with part 2
                    // raises progress to 1 and marks goal 2 waitForFinishAnim. With progress 2 and
                    // part 2, goal 2 is notFinished and goals after it are notOpened.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[currentBigQ] < _currentPart - previousBigQCount)
                    {
                        tutDataModel.tutorialProgress[currentBigQ]++;
                        _array[i] = TutorialGoalStateType.waitForFinishAnim;
                        startAnimFinsished = true;
                    }
                    else if (tutDataModel.tutorialProgress[currentBigQ] > i - previousBigQCount)
                    {
                        _array[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[currentBigQ] == i - previousBigQCount)
                    {
                        _array[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        _array[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }

            // The update event fires once after the loop, and only when some chapter's progress
            // was raised.
            if (startAnimFinsished && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }

            return _array;
        }

        void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// Common-UI input stays off during the transition. The realtime wait still runs while time
        /// scale is 0. SetupFinishWindow turns input back on when it finishes.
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
        /// Same hand-off as the finish transition, leading to the leave window after 0.8 real
        /// seconds.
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
        /// The HUD has already slid out, so the progress window is rebuilt without playing the HUD
        /// out animation again.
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
        /// Plays the UI exit, waits half a real second, then raises onEngineExit.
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
        /// Waits for the finish window to leave, plays the background restart animation, then waits
        /// for the restart popup to end before resetting. Time scale is set to 1 and onEngineSwitch
        /// is raised after the reset. GameReset stops this behaviour's coroutines, and the lines
        /// after it contain no further yield.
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
            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);
            
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners ();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);
            GameReset();

            TimeScaleControl(1f);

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
        /// Same leave sequence as from the finish window, started from the skip popup's own exit
        /// animation.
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

            TimeScaleControl(1f);

            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        /// <summary>
        /// Clears bulbs and hints, then stops every coroutine this behaviour started, including
        /// pending step scripts and window hand-offs.
        /// </summary>
        void GameReset()
        {
            Debug.Log("Reset Game");

            SceneClear();
           
            StopAllCoroutines();
        }

        /// <summary>
        /// Used before a goal starts from a window and when leaving for the game, so no bulbs or
        /// hints from an earlier run stay on screen.
        /// </summary>
        void SceneClear()
        {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        /// <summary>
        /// Runs for every bulb tap reported by the bulb presenter. It goes on only while game input
        /// is on and the current step accepts this bulb.
        /// </summary>
        void AnswerCheck(BulbView _view, PointerEventData _data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                if (CheckTutCanTap(_view))
                {
                    StartCoroutine(_AnswerCheck(_view, _data));
                }
            }
        }

        /// <summary>
        /// After the base answer check, a tap on an answer bulb turns game input off and advances
        /// the step, then lights the bulb, lowers ansRemain and plays the correct sound. A tap on
        /// any other bulb does nothing and leaves game input on.
        /// </summary>
        IEnumerator _AnswerCheck(BulbView view, PointerEventData data)
        {
            yield return StartCoroutine(base.CheckAnswer());

            if (bulbPresenter.bulbAnsList.Contains(view))
            {
                // Input goes off before NextStep, so the next step starts with bulb taps blocked;
                // step 5 turns them back on, step 6 does not.
                AllowGameInput (false);

                NextStep();

                view.MoreAnsOn();
                ansRemain--;
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.correct, 0);
            }
        }

        /// <summary>
        /// Allows a tap only for the bulb the click hand points at: active bulb 0 in step 4 and
        /// active bulb 3 in step 5 of goal 0. Every other combination returns false.
        /// </summary>
        bool CheckTutCanTap(BulbView _view)
        {
            switch (tutGoalNum)
            {
                case 0:
                    if (_view == bulbPresenter.bulbActiveList[0] && tutStepNum == 4)
                    { return true; }
                    if (_view == bulbPresenter.bulbActiveList[3] && tutStepNum == 5)
                    { return true; }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Resets the grid and bulbs and sets two answers of colour 1. It activates grid cells 8,
        /// 2, 3 and 9, then places one bulb on each of active cells 0 to 3 with colours 1, 5, 0 and
        /// 1. The flag passed with each bulb is true when its colour equals ansColorId, so only the
        /// first and fourth become answers, matching ansRemain of 2.
        /// </summary>
        void TutorialGameObjecSetup1()
        {
            gridPresenter.Reset();
            bulbPresenter.Reset();

            ansRemain = 2;
            ansColorId = 1;

            gridPresenter.AddViewToActiveList(gridPresenter.gridTotalList[8]);
            gridPresenter.AddViewToActiveList(gridPresenter.gridTotalList[2]);
            gridPresenter.AddViewToActiveList(gridPresenter.gridTotalList[3]);
            gridPresenter.AddViewToActiveList(gridPresenter.gridTotalList[9]);

            BulbAttr bulb = new BulbAttr();

            bulb.posID = gridPresenter.gridActiveList[0].gridId;
            bulb.colorID = 1;
            bulbPresenter.SetupBulb(bulb, (bulb.colorID == ansColorId ? true : false));

            bulb = new BulbAttr();
            bulb.posID = gridPresenter.gridActiveList[1].gridId;
            bulb.colorID = 5;
            bulbPresenter.SetupBulb(bulb, (bulb.colorID == ansColorId ? true : false));

            bulb = new BulbAttr();
            bulb.posID = gridPresenter.gridActiveList[2].gridId;
            bulb.colorID = 0;
            bulbPresenter.SetupBulb(bulb, (bulb.colorID == ansColorId ? true : false));

            bulb = new BulbAttr();
            bulb.posID = gridPresenter.gridActiveList[3].gridId;
            bulb.colorID = 1;
            bulbPresenter.SetupBulb(bulb, (bulb.colorID == ansColorId ? true : false));

            bulbPresenter.DropAllActiveBulbs();
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);
        }
    }
}
