/*
 * Runs the interactive tutorial engine for the quickeye game. Init copies presenters and UI from
 * GameGM.instance, wires the cell and bird clicks and the HUD buttons, and then fires
 * onEngineReady. TutorialStart reconciles per-chapter progress and then either runs a goal at once
 * or opens the finish window. A goal is a chain of steps: each step is a TutorialStepSetup
 * coroutine, advanced by NextStep or by the one correct cell or bird click. inputEnableList gates
 * the game, HUD and common UI input groups, and pause, progress, finish, skip and leave windows
 * toggle these groups around their animations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using GameCommonUI;

namespace a016_quickeye
{
    /// <summary>
    /// The current goal is kept in tutGoalNum and the step inside it in tutStepNum; both are -1
    /// after Init until DetermineProgress or a window choice sets the goal.
    /// </summary>
    public class GameEngineTutorial : GameTutEngineBase
    {
        //========================================
        // Shortcut
        //========================================
        TutorialDataModel tutDataModel;
        /// <summary>
        /// These references are filled by SetupShortCut during Init and stay null before it, so no
        /// method that uses them may run before Init.
        /// </summary>
        BackgroundViewPresenter backgroundPresenter;
        CellViewPresenter cellPresenter;
        BirdViewPresenter birdPresenter;
        BeeHouseViewPresenter beeHousePresenter;
        HoneyBarView honeyBarView;
        CommonUI ui;
        RectTransform uiCanvasRect;

        //========================================
        // Memeber
        //========================================
        // Game Object 狀態
        bool reduceHoney;

        // Input Enable 狀態
        float honeyBar;
        /// <summary>
        /// NormalUpdate drains honeyBar by the scaled game time between lastUpdateTime and thisTime
        /// multiplied by amtOfReduce; steps that start draining first reset lastUpdateTime so the
        /// first gap is near zero.
        /// </summary>
        float lastUpdateTime;
        float thisTime;
        float amtOfReduce;
        /// <summary>
        /// Records whether the current step wanted game input, so _ResumeTutorial can turn it back
        /// on after PauseTutorial has disabled every group.
        /// </summary>
        bool stepNeedGameInput;
        /// <summary>
        /// Created in Init, so EnableInput, DisableInput and the click handlers throw before Init
        /// runs; each group appears at most once because EnableInput checks Contains first.
        /// </summary>
        List<InputGroupType> inputEnableList;

        //========================================
        // Input
        //========================================
        void EnableInput(InputGroupType theType)
        {
            // A group is added only when absent, so the single Remove in DisableInput is enough to
            // turn it fully off.
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }

            // The hud and commonUI groups also drive real UI state (HUD interactability and the
            // blocker's blocksRaycasts); the game group has no UI side and is only read by the
            // click handlers.
            if (theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(true);
            }

            if (theType == InputGroupType.commonUI)
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        void DisableInput(InputGroupType theType)
        {
            // Remove does nothing when the group is absent, so repeated disables such as those in
            // PauseTutorial are harmless; the UI side is still applied each time.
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

        /// <summary>
        /// TutorialGoalStartFromWindow uses this as a one-shot gate: it disables commonUI before
        /// acting, so a second click before the group is enabled again is ignored.
        /// </summary>
        bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
            {
                return true;
            }

            return false;
        }

        //========================================
        // MonoBehaviour Function
        //========================================
        // Use this for initialization
        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();

            // Honey draining runs only while GameGM reports the interactive tutorial as the
            // current engine, so this component does nothing per frame while another engine is
            // active.
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.interactiveTutorial)
            {
                NormalUpdate();
            }
        }

        /// <summary>
        /// Clears every listener on the engine's own events so that no subscriber stays attached
        /// once this object is destroyed.
        /// </summary>
        void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();

            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }

        //========================================
        // Public Event
        //========================================
        public IEnumerator Init(List<GameObject> background)
        {
            // Init base.base.base
            yield return StartCoroutine(Init());            

            // Setup
            SetupShortCut();
            // The presenters are initialised only after SetupShortCut has filled their references.
            cellPresenter.Init();
            beeHousePresenter.Init();
            birdPresenter.Init();

            backgroundPresenter.Init();
            // A background is built from the passed list only when the presenter has none yet, so
            // a repeated Init keeps the background already shown.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }            

            // Goal and step go back to -1 and goalsCount to 0; DetermineProgress must run before
            // any window, because GoalStateSetup and the progress text read goalsCount.
            inputEnableList = new List<InputGroupType>();
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            AssignViewEvents();
            SetupCommonUI();

            // onEngineReady fires only after presenters, listeners and the HUD are set up, so a
            // listener may call TutorialStart straight away.
            if (onEngineReady != null)
                onEngineReady.Invoke();
        }

        void SetupShortCut()
        {
            // Data model
            tutDataModel = GameGM.instance.tutorialDataModel;

            // Presenter
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            cellPresenter = GameGM.instance.cellViewPresenter;
            birdPresenter = GameGM.instance.birdViewPresenter;
            beeHousePresenter = GameGM.instance.beeHouseViewPresenter;
            honeyBarView = GameGM.instance.honeyBarView;

            // Common UI
            ui = GameGM.instance.commonUI;
            // The root of the hint parent must carry a RectTransform for this GetComponent to
            // return one.
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Each event is cleared with RemoveAllListeners before AddListener, so one handler per
        /// event remains even if Init runs twice.
        /// </summary>
        void AssignViewEvents()
        {
            // key cell state
            cellPresenter.onCellClicked.RemoveAllListeners();
            cellPresenter.onCellClicked.AddListener(CellClicked);

            birdPresenter.onBirdClicked.RemoveAllListeners();
            birdPresenter.onBirdClicked.AddListener(BirdClicked);
        }

        /// <summary>
        /// The pause and skip buttons both go to PauseTutorial and differ only in the window they
        /// ask for; NextStep is passed to SetupTutorialCommonUI and is the only method here that
        /// advances a step without a game click.
        /// </summary>
        void SetupCommonUI()
        {
            // Setup HUD
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.TutType0;

            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.progressWindow);
            });

            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.skipWindow);
            });
            
            GameGM.instance.commonUI.SetupTutorialCommonUI(hudData, NextStep);
        }


        //========================================
        // Game Event
        //========================================
        /// <summary>
        /// 設定tutor所關係的值, 並得到max(tutorList_len, totalList_len)大小的值
        /// </summary>
        /// <param name="totalList"></param>
        public void SetTutorialProgress(int[] totalList)
        {
            // Below level 0 the list is only padded with -1 up to the length of totalList; it is
            // never shortened and its existing values are not checked.
            if (GameGM.instance.serverLevel < 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();

                // For example, with 1 stored entry and a totalList of 3, two -1 entries are
                // appended; when the stored list is longer, toAddNum is negative and the loop does
                // not run.
                int toAddNum = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < toAddNum; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }

                if (toAddNum > 0)
                {
                }
            }
            else
            {
                // From level 0 upward, the stored list is reconciled with totalList by length and
                // then by per-chapter counts.
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();

                int lengthDiff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                bool wasChanged = false;

                if (lengthDiff != 0)
                    wasChanged = true;
                // A stored list longer than totalList is thrown away, and lengthDiff is recomputed
                // so every chapter is re-added below as -1 (not opened).
                if (lengthDiff < 0)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    lengthDiff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if(lengthDiff == 0)
                {
                    // With equal lengths, any count above that chapter's total is reset to 0; for
                    // example, a totalList[i] of 2 with a stored 3 becomes 0.
                    for(int i = 0; i<totalList.Length; i++)
                    {
                        if(totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                            wasChanged = true;
                        }
                    }
                }
                else
                {
                    // When totalList is longer, the existing entries are clamped the same way
                    // before new chapters are appended; the indexes stay within totalList because
                    // it is the longer list.
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                // Each chapter added here starts at -1, the value CheckIfForceTutorial and
                // DetermineProgress treat as never opened.
                for (int i = 0; i < lengthDiff; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }

                if (wasChanged == true)
                {
                }
            }
        }


        /// <summary>
        /// 根據progress-list的值決定是否要進入教學. 
        /// </summary>
        /// <returns></returns>
        public bool CheckIfForceTutorial()
        {
            // A null or empty progress list never forces the tutorial. tutLevelList must have at
            // least as many entries as the progress list, because it is indexed in step with it.
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                // 當progress_list[0] == -1 強制進入.
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1)
                {
                    return true;
                }
                else
                {
                    // A chapter after the first forces entry only when the server level has
                    // reached its tutLevelList value and it is still -1; for example, level 3,
                    // tutLevelList [0,2,5] and progress [2,-1,-1] return true through chapter 1,
                    // while chapter 2 needs level 5.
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
                    else
                    {
                        // At level 0 or below only chapter 0 can force entry, and at this point it
                        // is not -1.
                        return false;
                    }
                }
            }

            // 未達下面條件...不強制.
            return false;
        }

        /// <summary>
        /// Picks the goal to force and opens newly unlocked chapters by moving them from -1 to 0.
        /// It also sets goalsCount and availableTutBigChapter, which the windows and GoalStateSetup
        /// depend on.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            bool wasAssigned = false;

            // 1. 強制進入時, 至底下依條件取得tutProgress
            if (wasForcedToTutorial && GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                // Chapter 0 at -1 selects goal 0; the loop below may override this with a later
                // chapter.
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1)
                {
                    tutGoalNum = 0;
                }

                if (GameGM.instance.serverLevel > 0) //***LevelLock***//
                {
                    // The loop keeps overwriting, so the highest unlocked chapter still at -1
                    // wins; for example, level 3, tutLevelList [0,2,5] and progress [-1,-1,-1] end
                    // with tutGoalNum 1. If nothing matches, tutGoalNum keeps its previous value.
                    for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i])
                        {
                            if (GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
                            {
                                tutGoalNum = i;
                            }
                        }
                    }
                }
            }


            // 2. 開始tutor之前, 設定goals總數, 並對可開啟等級設定新的教學數值(0 = 未開啟).
            if(GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                // goalsCount is rebuilt from zero on every call, so repeated calls do not add the
                // totals twice.
                goalsCount = 0;

                if (GameGM.instance.serverLevel > 0) //***LevelLock***//
                {
                    // goalsCount is the sum of totalList over unlocked chapters, and
                    // availableTutBigChapter is the last unlocked index; for example, totalList
                    // [6,4,3], tutLevelList [0,2,5] and level 3 give 10 and 1. totalList and
                    // tutLevelList must be at least as long as the progress list.
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i])
                        {
                            goalsCount += GameGM.instance.tutorialDataModel.totalList[i];
                            availableTutBigChapter = i;

                            if (GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
                            {
                                GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                                wasAssigned = true;
                            }
                        }
                    }

                    Debug.Log("DetermineProgress: progress_list = " + PelraVio.JsonHandler.Serialize(GameGM.instance.tutorialDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                else
                {
                    // At level 0 or below only chapter 0 can open. goalsCount and the chapter are
                    // set on every call; only a chapter still at -1 is changed to 0.
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (i == 0 && GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i])
                        {
                            goalsCount += GameGM.instance.tutorialDataModel.totalList[i];
                            availableTutBigChapter = i;

                            if (GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
                            {
                                GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                                wasAssigned = true;
                            }
                        }
                    }
                }
            }

            // Listeners hear about the progress list only when a chapter actually changed from -1
            // to 0.
            if ((wasAssigned == true) && (onTutorialProgressUpdate != null))
                onTutorialProgressUpdate.Invoke(GameGM.instance.tutorialDataModel.tutorialProgress);
        }

        /// <summary>
        /// The order matters: the base GameStart finishes first, then the timer, BGM and start
        /// animation begin, and DetermineProgress runs before either branch because both read the
        /// goal and chapter values it sets.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {            
            yield return StartCoroutine(GameStart());

            GameGM.instance.StartGameTimer();
            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayStartAnim();

            DetermineProgress(isForcedToTutorial);

            if (isForcedToTutorial)
            {
                // 強制進入, 進入最後一個未開啟大關卡
                ForcedTutorial();
            }
            else
            {
                //進入進度視窗
                StartCoroutine(SetupFinishWindow());
            }
        }

        /// <summary>
        /// TutorialGoalStart is called with no argument, so it runs the goal DetermineProgress left
        /// in tutGoalNum and also enables commonUI input itself.
        /// </summary>
        void ForcedTutorial()
        {
            //強制進入, 進入最後一個未開啟大關卡
            TutorialGoalStart();
        }


        /// <summary>
        /// This is the listener for the window goal buttons and the progress window's next-goal
        /// action. commonUI is disabled first so a double click does nothing, and SceneClear
        /// removes the previous goal's board and hints before the new goal starts at step 0.
        /// </summary>
        void TutorialGoalStartFromWindow(int goalNum)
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
        /// Stops any running step coroutine and finish animation before starting the new goal, so
        /// two step sequences never drive the same UI.
        /// </summary>
        void TutorialGoalStart(int? goal = null)
        {
            ui.hud.PlayHUDAnim("in");

            if (tutStepIEumerator != null)
                StopCoroutine(tutStepIEumerator);
            if(tutFinishTickIEnumerator != null)
                StopCoroutine(tutFinishTickIEnumerator);

            if (goal != null)
            {
                tutGoalNum = (int)goal;
            }

            // Every goal starts at step 0; NextStep and the click handlers are the only places
            // that increment the step.
            tutStepNum = 0;

            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
            {
                // Line breaks are removed from the title before it is shown as the HUD goal text;
                // an out-of-range goal only logs an error and the method carries on.
                ui.hud.SetupHUDTutGoalText((tutDataModel.tutorialTitles[tutGoalNum].Replace("\n",string.Empty)));
            }
            else
            {
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }

            TextSetup();
            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);

            // The time scale is set to 1 and game input is turned off; only steps that ask for
            // clicks (step 4 of goal 0 and step 2 of goal 1) turn game input back on.
            TimeScaleControl(1);
            AllowGameInput(false);

            EnableInput(InputGroupType.hud);
            // commonUI is enabled here only for forced starts. Starts from a window leave it
            // disabled until step 0 of TutorialStepSetup enables it.
            if (goal == null)
                EnableInput(InputGroupType.commonUI);
        }
        
        /// <summary>
        /// Runs the body of the current goal and step. A goal or step with no case does nothing,
        /// and the coroutine is stored in tutStepIEumerator so TutorialGoalStart can stop it.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            // The step body runs at the end of the frame in which the coroutine was started.
            yield return new WaitForEndOfFrame();

            switch (tutGoalNum)
            {
                //===============================
                // Part1 : 認識愛心, 指定物件
                //===============================
                case 0:
                    switch (tutStepNum)
                    {
                        // Step 0 builds the board and opens the dialog, and keeps the continue
                        // button off for one second so the first step cannot be skipped at once.
                        case 0:
                            // 產生版型
                            EnableInput(InputGroupType.commonUI);

                            TutorialGameObjecSetup1Part1();

                            // 產生並移動教學座標
                            ui.TutorialDialogActive(true);

                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        case 1:
                            TutorialGameObjecSetup1Part2();

                            // The masks are placed by converting world positions through
                            // Camera.main; each one is recorded in shownTutorHintList so pausing
                            // can hide it and ClearShownTutorialHints can destroy it.
                            RectTransform hintRect2 = null;
                            Vector2 targetPos1 = cellPresenter.verticalGroup.transform.position;
                            Vector2 targetSize = new Vector2(900, 555);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);

                            yield return new WaitForSeconds(1);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        case 2:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.4f);

                            // lastUpdateTime is taken before reduceHoney is set, so the first
                            // drain in NormalUpdate covers only the time since this line.
                            honeyBarView.Active(true);
                            lastUpdateTime = GameGM.instance.GetScaledGameTime();
                            reduceHoney = true;

                            RectTransform hintRect3 = null;
                            targetPos1 = honeyBarView.honeyBar.transform.position;
                            // The honey-bar mask centre is moved one world unit to the right of
                            // the bar's position, and the bee-house mask in step 3 is moved one
                            // unit down.
                            targetPos1.x += 1;
                            targetSize = new Vector2(900, 85);
                            hintRect3 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect3);

                            yield return new WaitForSeconds(1);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        case 3:
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(0.4f);
                            
                            RectTransform hintRect4 = null;
                            targetPos1 = beeHousePresenter.beeHouseView.transform.position;
                            targetPos1.y -= 1;
                            targetSize = new Vector2(400, 385);
                            hintRect4 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect4);

                            yield return new WaitForSeconds(1);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        // Step 4 has no continue button: it advances only when CellClicked sees
                        // the right cell. The hand points at listOfEmptyCells[1], which
                        // TutorialGameObjecSetup1Part2 gave answer 2, the value CellClicked
                        // accepts.
                        case 4:
                            ClearShownTutorialHints();
                            AllowGameInput(true);

                            targetPos1 = (Vector2)cellPresenter.listOfEmptyCells[1].transform.position;
                            RectTransform hintRect1 = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect1);
                            break;

                        // Draining stops before the win animation. The finish animation is kept in
                        // tutFinishTickIEnumerator so a new goal can stop it, and the continue
                        // button appears only after it finishes.
                        case 5:
                            reduceHoney = false;
                            beeHousePresenter.BeforeWinAnim();
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1);
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                    }
                    break;

                //===============================
                // Part2 : 認識愛心, 符合物件
                //===============================
                case 1:
                    switch (tutStepNum)
                    {
                        case 0:
                            // 產生版型
                            EnableInput(InputGroupType.commonUI);
                            
                            TutorialGameObjecSetup2Part1();

                            // 產生並移動教學座標
                            ui.TutorialDialogActive(true);

                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        // The bird is created and shown, and one second passes before
                        // listOfBird[0] is read for the mask position.
                        case 1:
                            birdPresenter.InstBird();
                            birdPresenter.BirdAppear(1, 0, 0);
                            yield return new WaitForSeconds(1);

                            RectTransform hintRect2 = null;
                            Vector2 targetPos1 = birdPresenter.listOfBird[0].transform.position;
                            Vector2 targetSize = new Vector2(400, 400);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);

                            yield return new WaitForSeconds(1);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        // The honey bar refills to 1 and draining restarts from the current time.
                        // Game input opens for BirdClicked, which is the only way out of this
                        // step.
                        case 2:
                            ClearShownTutorialHints();

                            lastUpdateTime = GameGM.instance.GetScaledGameTime();
                            thisTime = GameGM.instance.GetScaledGameTime();
                            honeyBar = 1;
                            reduceHoney = true;
                            AllowGameInput(true);

                            targetPos1 = (Vector2)birdPresenter.listOfBird[0].transform.position;
                            RectTransform hintRect1 = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect1);
                            break;
                        case 3:
                            reduceHoney = false;
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1);
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;

                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Moves to the next step until the goal's last step (5 for goal 0, 3 for goal 1), then
        /// closes the dialog and finishes the part. For example, step 4 of goal 0 becomes step 5,
        /// and a further call from step 5 calls FinishTutPart(0).
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    if (tutStepNum != 5)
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

                case 1:
                    if (tutStepNum != 3)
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
                        FinishTutPart(1);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the hint for the current goal and step with a 1-based counter: step index 2 with 6
        /// hints reads "步驟 3 / 6". hintTxt must have an entry for every step number the goal
        /// reaches.
        /// </summary>
        void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1).ToString() + " / " + (tutDataModel.tutString[tutGoalNum].hintTxt.Length).ToString());

        }

        /// <summary>
        /// Besides toggling the game group, the choice is kept in stepNeedGameInput so a resume
        /// restores only what the step had.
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
        /// Tracked hints are the ones ShowShownTutorialHints hides and shows during a pause.
        /// </summary>
        void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }

        void ClearShownTutorialHints()
        {
            // Walks backward so RemoveAt does not shift entries that are still to be visited.
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject go = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(go);
            }

            // Any other children left under the hint parent are destroyed as well, so the parent
            // is empty even when a hint was never added to the list.
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Returns the board to a clean state: cells, rows, bee house and birds are reset, and the
        /// honey bar is shown full with draining off.
        /// </summary>
        void ClearAllTutorialObjects()
        {
            cellPresenter.ResetCells();
            cellPresenter.ResetRows();

            honeyBarView.Active(true);
            beeHousePresenter._Reset();
            birdPresenter.ResetAllBirds();
            honeyBar = 1;
            honeyBarView.SetBarValue(honeyBar);
            reduceHoney = false;
        }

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
        /// Any chapter before the current goal that is still -1 becomes 0, then the progress window
        /// opens in finished mode, where GoalStateSetup counts the just-completed goal. For
        /// example, tutGoalNum 1 with progress [-1,0] gives [0,0].
        /// </summary>
        void FinishTutPart(int part)
        {
            // 小於0的進度改成0.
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
        /// Every input group is disabled and the time scale is set to 0 before the HUD, dialog and
        /// hints are hidden, so nothing can be clicked while the chosen window animates in.
        /// </summary>
        void PauseTutorial(TutorialWindowType _type)
        {
            Debug.Log("PauseTutorial: " + _type.ToString());
            // Input
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.commonUI);
            DisableInput(InputGroupType.hud);

            // 暫停遊戲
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

        void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// Subscribing to onActiveTutorWindowOut before calling ui.ResumeTutorial means the flag is
        /// set even if the event fires during that call.
        /// </summary>
        IEnumerator _ResumeTutorial()
        {
            // Input
            DisableInput(InputGroupType.commonUI);

            // Wait for close window
            bool finishAnim = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });

            ui.ResumeTutorial();

            yield return new WaitUntil(() =>
            {
                return finishAnim;
            });

            // Only after the window has gone are the HUD, dialog and hints restored and the time
            // scale set back to 1.
            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true); ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);

            // 恢復遊戲
            TimeScaleControl(1);

            // Input
            EnableInput(InputGroupType.commonUI);
            // Game input returns only if the paused step had asked for it, so a resume during a
            // dialog-only step keeps board clicks ignored.
            if (stepNeedGameInput)
            {
                EnableInput(InputGroupType.game);
            }
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Builds and shows the progress window. With finished true it follows a completed goal;
        /// with finished false it serves as the pause window.
        /// </summary>
        IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            if (playHUDAnim)
                ui.hud.PlayHUDAnim("out");
            DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();

            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;

            // GoalStateSetup runs before the count below and may increment a chapter's progress,
            // so the count already includes a goal that has just been completed.
            data.goalStates = GoalStateSetup(currentPart, finished);

            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            
            data.place = ui.tutorWindowList[0].layoutGroupParent;            
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;

            // Adds the progress of each opened chapter that has a count of at least 1; for
            // example, progress [6,2] with availableTutBigChapter 1 gives 8, shown as "8 /
            // goalsCount".
            int count = 0;
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                {
                    count += tutDataModel.tutorialProgress[i];
                }
            }

            data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + (count).ToString() + " / " + (goalsCount).ToString() + "</color></size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            // 連續玩鈕事件串接
            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            // The window's per-goal buttons start goals through TutorialGoalStartFromWindow, which
            // is gated on commonUI input.
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // 終點判定
            if (finished)
            {
                // 非當前未開啟大關卡
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
                    data.rightAction = () =>
                    {
                        // TutorialGoalStartFromWindow runs after this coroutine has enabled
                        // commonUI again, so its gate passes.
                        ui.CloseActiveWindow();
                        TutorialGoalStartFromWindow(currentPart + 1);
                    };
                    data.rightString = "下一項教學";
                }
                // 當前未開啟大關卡
                else
                {
                    data.rightAction = ProgressWindowToFinishWindow;
                    data.rightString = "按此繼續";
                }
            }
            // 非終點
            else
            {
                // Setup pause window
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = ResumeTutorial;
                data.rightString = "繼續教學";
            }

            yield return StartCoroutine(ui.SetupProgressWindow(data));
            // commonUI is enabled only after the window setup coroutine ends, so window buttons
            // respond only once the window is in place.
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// The finish window uses tutorWindowList[1] while the progress window uses entry 0. It
        /// offers exit or leaving the tutorial for the game.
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

            // 檢查所有教學版是否完成
            bool allFinish = false;
            // allFinish is set only when the loop reaches the last opened chapter without
            // breaking; for example, progress [6,3], totals [6,4] and availableTutBigChapter 1
            // break at chapter 1 and show the not-finished text.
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

            // 連續玩鈕事件串接
            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            data.leftAction = ExitEngine;
            data.leftString = "離開";
            data.rightAction = LeaveTutToGameFromFinishWindow;            
            data.rightString = "開始遊戲";

            // Start to game

            yield return StartCoroutine(ui.FinishWindowSetup(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// The skip window either leaves the tutorial for the game or resumes the paused step.
        /// </summary>
        IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

            yield return StartCoroutine(ui.SetupSkipTutWindow(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// The leave window either exits the engine or returns to the progress window in pause mode
        /// for the current goal.
        /// </summary>
        IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, () => { SwitchWindowToProgressWindow(tutGoalNum, false); });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Returns one state per goal across all opened chapters, using a flattened goal index.
        /// Each index is mapped to a chapter and to a position inside that chapter, which is
        /// compared with that chapter's progress count.
        /// </summary>
        TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            TutorialGoalStateType[] returnGoalStates = new TutorialGoalStateType[goalsCount];
            int bigChapter = 0;
            bool waitForFinish = false;
            for (int i = 0; i < goalsCount; i++)
            {
                int startNum = i;

                // Subtracts chapter totals until the index falls inside a chapter; with totalList
                // [3,2], index 4 becomes chapter 1, position 1.
                for (int j = 0; j < availableTutBigChapter + 1; j++)
                {
                    if (startNum >= tutDataModel.totalList[j])
                    {
                        startNum -= tutDataModel.totalList[j];
                    }
                    else
                    {
                        bigChapter = j;
                        break;
                    }
                }

                // currentChapterStartNum is the flattened index of the chapter's first goal, so i
                // minus it is the position inside the chapter.
                int currentChapterStartNum = 0;

                if (_currentPart != null && i == _currentPart)
                {
                    for (int j = 0; j < bigChapter; j++)
                    {
                        currentChapterStartNum += tutDataModel.totalList[j];
                    }
                }
                else
                {
                    for (int j = 0; j < bigChapter; j++)
                    {
                        currentChapterStartNum += tutDataModel.totalList[j];
                    }
                }

                if (setupForFinishedTutorial)
                {
                    // In finished mode, the goal matching _currentPart raises its chapter's count
                    // to include it and is marked for the finish animation. With totals [3,2],
                    // progress [1,0] and part 1: goal 0 is finished, goal 1 raises progress to 2
                    // and waits for the animation, and goals 2 to 4 are notOpened.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapter] < (int)_currentPart - currentChapterStartNum + 1)
                    {
                        tutDataModel.tutorialProgress[bigChapter] += 1;
                        returnGoalStates[i] = TutorialGoalStateType.waitForFinishAnim;
                        waitForFinish = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > i - currentChapterStartNum)
                    {
                        returnGoalStates[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == i - currentChapterStartNum && waitForFinish == false)
                    {
                        returnGoalStates[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        returnGoalStates[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // In pause mode the increment needs a strictly smaller count, and notFinished
                    // is not suppressed after it.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapter] < (int)_currentPart - currentChapterStartNum)
                    {
                        tutDataModel.tutorialProgress[bigChapter] += 1;
                        returnGoalStates[i] = TutorialGoalStateType.waitForFinishAnim;
                        waitForFinish = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > i - currentChapterStartNum)
                    {
                        returnGoalStates[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == i - currentChapterStartNum)
                    {
                        returnGoalStates[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        returnGoalStates[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }

            // Listeners receive the progress list only if this call incremented a chapter.
            if (waitForFinish && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }

            return returnGoalStates;
        }

        //=======================
        //  View change
        //=======================
        void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// Each window switch disables commonUI, plays the UI transition and waits 0.8 s of
        /// unscaled time before building the next window, which enables commonUI again.
        /// </summary>
        IEnumerator _ProgressWindowToFinishWindow()
        {
            DisableInput(InputGroupType.commonUI);

            ui.ProgressWindowToFinishWindow();
            yield return new WaitForSecondsRealtime(.8f);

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
            yield return new WaitForSecondsRealtime(.8f);

            StartCoroutine(SetupLeaveWindow());
        }

        void SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
        }

        IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            DisableInput(InputGroupType.commonUI);

            ui.SwitchWindowToProgressWindow();
            yield return new WaitForSecondsRealtime(.8f);

            // Coming back from the leave window skips the HUD out animation, because the HUD is
            // already out from the pause.
            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        /// <summary>
        /// The exit transition gets 0.5 s of unscaled time before onEngineExit fires.
        /// </summary>
        IEnumerator _ExitEngine()
        {
            ui.TutorialExitEngine();
            yield return new WaitForSecondsRealtime(.5f);

            if (onEngineExit != null)
                onEngineExit.Invoke();
        }

        void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Leaving for the game waits in turn for the window to go, then the restart animation,
        /// then the restart popup, and only then resets and hands over with onEngineSwitch.
        /// _LeaveTutToGameFromSkipPopUp follows the same sequence from the skip popup.
        /// </summary>
        IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });

            ui.StartGameFromFinishWindow();

            yield return new WaitUntil(() =>
            {
                return finishAnim;
            });

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(.5f);

            bool afterRestartPopupShown = false;

            // The listener is replaced before ShowRestartPopup is called, so the flag cannot be
            // missed if the popup ends during that call.
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });

            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() =>
            {
                return afterRestartPopupShown;
            });

            // GameReset stops this object's coroutines; the lines after it contain no yield, so
            // they run in the same resume.
            GameReset();
            TimeScaleControl(1);

            if (onEngineSwitch != null)
                onEngineSwitch.Invoke();
        }

        void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }

        IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });

            ui.StartGameFromSkipPopUp();

            yield return new WaitUntil(() =>
            {
                return finishAnim;
            });

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(.5f);

            bool afterRestartPopupShown = false;

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });

            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() =>
            {
                return afterRestartPopupShown;
            });

            GameReset();
            TimeScaleControl(1);

            if (onEngineSwitch != null)
                onEngineSwitch.Invoke();
        }

        // #DEV: RESTART TUT
        void GameReset()
        {
            // Clears the board and hints, then stops every coroutine on this component, including
            // any step sequence or finish animation still running.
            Debug.Log("Reset Game");
            SceneClear();

            StopAllCoroutines();
        }

        // #DEV CLEAR
        void SceneClear()
        {
            // Board objects are reset before the hints are destroyed; SceneClear is also called
            // before a goal starts from a window.
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        // #DEV NORMAL UPDATE
        void NormalUpdate()
        {
            // The drain rate is 0.05 per second of scaled game time in goal 0 and 0.08 otherwise.
            // For example, 2 s in goal 0 takes 1.0 down to 0.9, and the clamp keeps the bar
            // between 0.1 and 1, so it never empties.
            if(reduceHoney == true)
            {
                thisTime = GameGM.instance.GetScaledGameTime();
                float timeDiff = thisTime - lastUpdateTime;

                if (tutGoalNum == 0)
                {
                    amtOfReduce = 0.05f;
                }
                else
                {
                    amtOfReduce = 0.08f;
                }

                honeyBar -= timeDiff * amtOfReduce;
                honeyBar = Mathf.Clamp(honeyBar, 0.1f, 1f);
                honeyBarView.SetBarValue(honeyBar);
                lastUpdateTime = thisTime;
            }
        }

        // #DEV: CELL CLICKED
        void CellClicked(CellView cv, PointerEventData data)
        {
            // Only goal 0 at step 4 reacts, and only to the cell whose answer is 2; every other
            // click is ignored without feedback.
            if (inputEnableList.Contains(InputGroupType.game))
            {
                if (tutGoalNum == 0)
                {
                    if (tutStepNum == 4)
                    {
                        if (cv.attr.ans == 2)
                        {
                            // Game input is turned off first so further clicks are dropped. The
                            // step then advances, the correct-answer effect plays, 0.2 is added to
                            // the bar, and the step 5 coroutine starts last.
                            AllowGameInput(false);
                            ++tutStepNum;
                            TextSetup();
                            tutStepIEumerator = TutorialStepSetup();
                            ui.AnswerCorrect(cv.transform.position, Vector3.one, 0, true);
                            honeyBar += 0.2f;
                            cv.DisappearAnim();
                            StartCoroutine(tutStepIEumerator);
                        }
                    }
                }
            }
        }

        // #DEV: BIRD CLICKED
        void BirdClicked(BirdView bv, PointerEventData data)
        {
            // Only goal 1 at step 2 reacts, and any bird counts; game input is turned off before
            // the step advances so the bird cannot be counted twice.
            if (inputEnableList.Contains(InputGroupType.game))
            {
                if (tutGoalNum == 1)
                {
                    if (tutStepNum == 2)
                    {
                        AllowGameInput(false);
                        ++tutStepNum;
                        TextSetup();
                        tutStepIEumerator = TutorialStepSetup();
                        bv.OutAnim();
                        StartCoroutine(tutStepIEumerator);
                    }
                }
            }
        }

        // #DEV Inst Tut1
        void TutorialGameObjecSetup1Part1()
        {
            // Builds a three-row board: rows 0 and 2 hold 3 cells at columns 0, 2 and 4, and row 1
            // holds 4 cells at columns 1, 3, 5 and 7, so 10 cells are numbered 0 to 9. Each cell
            // gets one of the first two colours at random, since the integer upper bound of
            // Random.Range is excluded.
            reduceHoney = false;
            honeyBar = 1;

            //rows, cell, object 資料.
            List<CellAttr> questions = new List<CellAttr>();
            cellPresenter.CreateRows(3);

            int num = 0;
            int getMin = 0;

            for (int i = 0; i < 3; i++)
            {
                if (i == 1)
                {
                    getMin = 4;
                }
                else
                {
                    getMin = 3;
                }

                for (int j = 0; j < getMin; j++)
                {
                    int col = 2 * j;

                    if (i % 2 != 0)
                    {
                        // 錯位
                        col = 2 * j + 1;
                    }

                    CellAttr newCellAttr = new CellAttr(num, col, i, 9999, true, cellPresenter.cellColors[Random.Range(0, 2)]);

                    questions.Add(newCellAttr);

                    num++;
                }
            }
            cellPresenter.CreateAllCells(questions);
            // After one tutorial cell is removed, the honey bar is hidden until step 2 shows it.
            cellPresenter.RemoveTutorialCell(1, 1);

            // 隱藏愛心版
            honeyBarView.Active(false);
        }

        // #DEV Inst Tut1
        void TutorialGameObjecSetup1Part2()
        {
            // Gives answers to empty cells 0, 1, 3, 4 and 5 (index 2 is left unset), so
            // listOfEmptyCells must hold at least six cells. The bee house is set to "2", the same
            // answer CellClicked requires.
            cellPresenter.listOfEmptyCells[0].SetAnswer(1, -1);
            cellPresenter.listOfEmptyCells[1].SetAnswer(2, -1);
            cellPresenter.listOfEmptyCells[3].SetAnswer(3, -1);
            cellPresenter.listOfEmptyCells[4].SetAnswer(4, -1);
            cellPresenter.listOfEmptyCells[5].SetAnswer(5, -1);

            StartCoroutine(beeHousePresenter.SetAnswer("2"));
        }

        // #DEV Inst Tut2
        void TutorialGameObjecSetup2Part1()
        {
            // Builds the same ten-cell offset board as goal 0 and removes the same tutorial cell,
            // but leaves the honey bar visible.
            reduceHoney = false;
            honeyBar = 1;


            //rows, cell, object 資料.
            List<CellAttr> questions = new List<CellAttr>();
            cellPresenter.CreateRows(3);

            int num = 0;
            int getMin = 0;

            for (int i = 0; i < 3; i++)
            {
                if (i == 1)
                {
                    getMin = 4;
                }
                else
                {
                    getMin = 3;
                }

                for (int j = 0; j < getMin; j++)
                {
                    int col = 2 * j;

                    if (i % 2 != 0)
                    {
                        // 錯位
                        col = 2 * j + 1;
                    }

                    CellAttr newCellAttr = new CellAttr(num, col, i, 9999, true, cellPresenter.cellColors[Random.Range(0, 2)]);

                    questions.Add(newCellAttr);

                    num++;
                }
            }

            cellPresenter.CreateAllCells(questions);
            cellPresenter.RemoveTutorialCell(1, 1);
        }
    }
}
