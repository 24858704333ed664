/*
 * Runs an interactive tutorial in which cards travel along lines and the player taps the one
 * matching a color or pattern goal. Init caches presenters from GameGM and subscribes to card
 * answers. TutorialStart then picks a part from the per-part progress list and either starts it or
 * shows the finish window. Each step is a coroutine chosen by tutGoalNum and tutStepNum, and
 * NextStep, called by the continue button or a correct tap, advances it. Per-line timers in Update
 * pop queued cards from totalQuestion, inputEnableList gates game, HUD and common UI input, and
 * pause, progress, skip, leave and finish windows chain through short real-time waits.
 */
using System.Collections;
using System.Collections.Generic;
using PelraVio;
using GameCommonUI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace a013_dropcard
{
    /// <summary>
    /// 教學模式：GameTutEngineBase的子類
    /// <br>負責呼叫各種設定方法以進行初始化</br>
    /// <br>負責監聽來自Model和View的回呼，並進行相對應動作</br>
    /// <br>負責教學的流程</br>
    /// </summary>
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Shortcuts to the GameGM singletons, filled by SetupShortCut during Init; the presenter
        /// and model calls throughout this class depend on them, so nothing else here can run
        /// before Init.
        /// </summary>
        private TutorialDataModel tutDataModel;
        private SharedGameViewPresenter sharedPresenter;
        private BackgroundViewPresenter backgroundPresenter;
        private LineViewPresenter linePresenter;
        private CardViewPresenter cardPresenter;
        private HintViewPresenter hintPresenter;

        /// <summary>
        /// ui is the same CommonUI object as GameGM.instance.commonUI; some methods use the field
        /// and some go through GameGM directly, with identical effect.
        /// </summary>
        private CommonUI ui;
        private RectTransform uiCanvasRect;

        /// <summary>
        /// Records whether the current step lets the player tap cards, so _ResumeTutorial reopens
        /// the game input group after a pause only when the paused step had it open.
        /// </summary>
        private bool stepNeedGameInput;
        /// <summary>
        /// Input groups that are currently open. It is created in Init, so EnableInput,
        /// DisableInput and CheckInputEnabled must not run earlier. AnswerCheck and
        /// TutorialGoalStartFromWindow use membership as their gate.
        /// </summary>
        private List<InputGroupType> inputEnableList;
        
        /// <summary>
        /// When true, LineQuestionContinue no longer reschedules a line's spawn timer. This private
        /// field is only read within this class, so it keeps its default false and lines reschedule
        /// while cards remain queued.
        /// </summary>
        private bool finishAnswering;

        #region DC8相關
        /// <summary>
        /// Per-line spawn timers indexed by line ID, the index into lineViewTotalArray.
        /// lineGenTimePoint holds the scaled game time of the next spawn, lineGenTimer the time
        /// left, and startLineTimer whether that line's timer runs. startGenTotalTimer switches the
        /// whole sweep in Update. InitAllLineTimers sizes the arrays.
        /// </summary>
        float[] lineGenTimer;
        float[] lineGenTimePoint;
        bool[] startLineTimer;
        bool startGenTotalTimer;

        /// <summary>
        /// Per-line red-line countdowns: while redTimer[j] is positive it is recomputed against
        /// redTimePoint[j], otherwise line j's red state is switched off each frame.
        /// </summary>
        float[] redTimer;
        float[] redTimePoint;

        /// <summary>
        /// Cards still to spawn, one queue per line ID in spawn order. LineGenTimerEnd takes
        /// element 0 of a queue, and each TutorialGameObjecSetup method builds a new set of queues.
        /// </summary>
        List<List<CardAttr>> totalQuestion;
        #endregion

        #region Input輸入相關

        /// <summary>
        /// 開啟對應輸入區域之輸入功能
        /// </summary>
        private void EnableInput(InputGroupType theType)
        {
            // A group is added only when absent, which keeps the list free of duplicates, so one
            // Remove in DisableInput fully closes it. The hud and commonUI groups also change real
            // UI state: HUD interactivity and the blocker's raycast flag.
            if (!inputEnableList.Contains(theType)) inputEnableList.Add(theType);
            if (theType == InputGroupType.hud) HUDViewInputUpdate(true);
            if (theType == InputGroupType.commonUI) GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
        }

        /// <summary>
        /// 關閉對應輸入區域之輸入功能
        /// </summary>
        private void DisableInput(InputGroupType theType)
        {
            // List.Remove leaves the list unchanged when the group is absent, so closing a group
            // twice has no further effect on the list.
            inputEnableList.Remove(theType);
            if (theType == InputGroupType.hud) HUDViewInputUpdate(false);
            if (theType == InputGroupType.commonUI) GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
        }

        /// <summary>
        /// 啟用/關閉HUD按鈕的輸入功能
        /// </summary>
        private void HUDViewInputUpdate(bool canInput)
        {
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// 檢查輸入有沒有在開啟清單中
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
        {
            // Only the game and commonUI groups are queried this way; the hud group is applied
            // through the HUD's own interactable state instead.
            if (inputEnableList.Contains(theType)) return true;
            else return false;
        }
        #endregion

        protected override void Start()
        {
            base.Start();
        }

        #region 遊戲開始、結束、暫停與回復相關

        /// <summary>
        /// 在Update中讓遊戲不斷計時
        /// </summary>
        protected override void Update()
        {
            // 若正在互動教學模式中 ＝＞ 遊戲計時
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.interactiveTutorial)
            {
                // Base timing and both timer sweeps run only while GameGM reports the interactive
                // tutorial as the current engine, so no card spawns and no red timer updates while
                // another engine is current.
                base.Update();

                // Spawn timers advance only after StartAllGenTimers has set the flag;
                // StopAllGenTimers clears it without resetting per-line state.
                if (startGenTotalTimer) UpdateAllGenTimers();

                // Red timers are refreshed every tutorial frame, independent of
                // startGenTotalTimer.
                UpdateAllRedTimers();
            }
        }

        private void OnDestroy()
        {
            // Removes every subscriber from the engine's own events when this object is destroyed,
            // so none of them is invoked afterwards through these events.
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }

        /// <summary>
        /// 讓遊戲引擎初始化
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            // Waits for the base engine's initialisation to finish before any presenter is
            // touched; SetupShortCut must then run before the presenter calls because it fills
            // those fields.
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            sharedPresenter.Init();
            linePresenter.Init();
            // The card and hint presenters receive the shared presenter's color and pattern pools,
            // so sharedPresenter.Init comes first.
            cardPresenter.Init(sharedPresenter.colorPool, sharedPresenter.patternPool);
            hintPresenter.Init(sharedPresenter.colorPool, sharedPresenter.patternPool);

            backgroundPresenter.Init();
            // A background is built from the passed objects only when none exists yet, so entering
            // the tutorial again reuses the current background.
            if (!backgroundPresenter.GetCurrentBackground()) backgroundPresenter.SetupBackground(background);
            backgroundPresenter.PlayCurtainReset();

            // A new, empty list on each Init, so every input group starts closed.
            inputEnableList = new List<InputGroupType>();

            // -1 means no part and no step chosen yet; DetermineProgress or TutorialGoalStart sets
            // real values.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            // View events and HUD buttons are wired before onEngineReady fires, so listeners of
            // that event meet a fully wired engine.
            AssignViewEvents();
            SetupCommonUI();

            onEngineReady?.Invoke();
        }

        /// <summary>
        /// 設定常用變數
        /// </summary>
        private void SetupShortCut()
        {
            tutDataModel = GameGM.instance.tutorialDataModel;
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            linePresenter = GameGM.instance.lineViewPresenter;
            cardPresenter = GameGM.instance.cardViewPresenter;
            hintPresenter = GameGM.instance.hintViewPresenter;

            ui = GameGM.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        /// <summary>
        /// 讓有些要在程式中才設定的View事件準備好
        /// </summary>
        private void AssignViewEvents()
        {
            // Clearing before adding keeps AnswerCheck subscribed exactly once, even when Init
            // runs again.
            cardPresenter.onCardCheckAnswer.RemoveAllListeners();
            cardPresenter.onCardCheckAnswer.AddListener(AnswerCheck);
        }

        /// <summary>
        /// 設定常用的HUD界面
        /// </summary>
        private void SetupCommonUI()
        {
            // 設定HUD的類型
            HUDDataClass data = new HUDDataClass();
            data.hudType = HUDTypeName.TutType0;

            // 設定「暫停」、「跳過」按鈕的功能
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            // The pause and skip buttons both call PauseTutorial and differ only in the window
            // opened afterwards. Each listener list is cleared first, so repeated setup does not
            // stack handlers.
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.progressWindow);
            });

            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.skipWindow);
            });

            // 設定HUD底下的「底下文字」、「繼續教學」按鈕的功能
            GameGM.instance.commonUI.SetupTutorialCommonUI(data, NextStep);
        }

        /// <summary>
        /// 設定初次進入教學模式時須從哪個「部份」開始
        /// <br><param name="totalList">教學大腳本中會有多少小項教學</param></br>
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            // Pads or repairs the stored progress list so it has one entry per part in totalList.
            // -1 means a part never opened, and 0 or more is the count of finished items in that
            // part. With a negative serverLevel the list is only padded with -1 entries, never
            // trimmed or clamped, e.g. stored [2] with three parts becomes [2,-1,-1].
            if (GameGM.instance.serverLevel < 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null) GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();

                int diff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < diff; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else
            {
                // With a level of 0 or above, the stored list is also reconciled with the item
                // counts in totalList.
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null) GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();

                int diff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                bool hasChanged = false;
                if (diff != 0) hasChanged = true;

                // A stored list longer than totalList is discarded: for example 4 stored entries
                // against 3 parts gives diff -1, the list is replaced by an empty one, diff
                // becomes 3, and the loop below appends three -1 entries.
                if (diff < 0)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    diff = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (diff == 0)
                {
                    // Same length: any entry larger than its part's item count is reset to 0, e.g.
                    // totalList[1] = 5 with a stored 7 becomes 0.
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                            hasChanged = true;
                        }
                    }
                }
                else
                {
                    // Shorter stored list: the existing entries are clamped the same way, then the
                    // loop below appends -1 for each missing part.
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                for (int i = 0; i < diff; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }

        /// <summary>
        /// 看看玩家是不是被強迫進教學
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            // The tutorial is forced when part 0 has never been opened, or, with a positive
            // serverLevel, when a later part whose required level in tutLevelList is reached is
            // still -1. Example: progress [3,-1], tutLevelList [0,5], serverLevel 6 gives true;
            // serverLevel 4 gives false. A null or empty list gives false.
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1) return true;
                else
                {
                    if (GameGM.instance.serverLevel > 0)
                    {
                        for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                        {
                            if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i] &&
                                GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1) return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 決定教學模式是從哪裡開始
        /// <br>1. 依照玩家設定</br>
        /// <br>2. 依照教學進度表</br>
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            // Collects whether any part was opened here, so onTutorialProgressUpdate fires at most
            // once per call.
            bool hasChanged = false;

            // 若剛被強迫進教學模式 ＝＞ 設定強迫教學第0部份
            if (wasForcedToTutorial && tutDataModel.tutorialProgress != null &&
                tutDataModel.tutorialProgress.Count > 0)
            {
                // Forced entry chooses the part to run: part 0 if unopened, and then the loop
                // overwrites tutGoalNum with each later part that the level unlocks and that is
                // still -1, so the highest match wins. Example: progress [-1,-1,-1], levels
                // [0,2,4], serverLevel 5 ends with tutGoalNum 2. Without forcing, tutGoalNum keeps
                // its previous value.
                if (tutDataModel.tutorialProgress[0] == -1) tutGoalNum = 0;

                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i] &&
                            tutDataModel.tutorialProgress[i] == -1) tutGoalNum = i;
                    }
                }
            }

            // 若教學進度表有資料 ＝＞ 找出進度表中未達成的教學開始(須根據玩家ID進行動態判斷)
            if (tutDataModel.tutorialProgress != null &&
                tutDataModel.tutorialProgress.Count > 0)
            {
                // 計算教學再達成率用的分母值
                goalsCount = 0;

                // With a positive level, each part whose requirement is met adds its item count to
                // goalsCount, becomes availableTutBigChapter, and is opened from -1 to 0. The loop
                // runs in index order, so availableTutBigChapter ends as the highest unlocked
                // index. Example: totalList [8,5], levels [0,3], serverLevel 3 gives goalsCount 13
                // and availableTutBigChapter 1.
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
                                hasChanged = true;
                            }
                        }
                    }

                    // Logs the resulting progress list and the denominator used by the progress
                    // window.
                    Debug.Log($"DetermineProgress: progress_list = {JsonHandler.Serialize(tutDataModel.tutorialProgress)}");
                    Debug.Log($"Goals count = {goalsCount}");
                }
                else
                {
                    // Otherwise only part 0 is considered: it adds to goalsCount whether or not it
                    // was already opened, and is opened (set from -1 to 0) if still -1.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (i == 0 && GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;

                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                hasChanged = true;
                            }
                        }
                    }
                }
            }

            // Listeners receive the model's own list object, so changes they see are the model's
            // current state.
            if (hasChanged && onTutorialProgressUpdate != null) onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
        }

        /// <summary>
        /// 教學的流程：
        /// <br>1. 播放部份啟動前的動畫</br>
        /// <br>2. 決定教學要從哪個部份開始(一次只會開一個部份)</br>
        /// <br>3. 若初次進入教學模式，則教學會直接開始</br>
        /// <br>4. 若按右上角「<size=45>i</size>」鈕進入，則只會跳出該關該部份的詳細教學視窗</br>
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            // 讓遊戲啟動
            yield return StartCoroutine(GameStart());

            // 播放BGM
            ui.PlayBGM(backgroundPresenter.bgm);
            // The start animation plays before progress is decided; DetermineProgress must run
            // before either branch below because both rely on tutGoalNum, goalsCount and
            // availableTutBigChapter.
            backgroundPresenter.PlayStartAnim();

            DetermineProgress(isForcedToTutorial);

            // Forced entry starts the chosen part at once; otherwise the finish window lists the
            // parts and lets the player pick one, play the game or leave.
            if (isForcedToTutorial) ForcedTutorial();
            else StartCoroutine(SetupFinishWindow());
        }

        /// <summary>
        /// 讓玩家依從item資訊中取得的tutorialProgress，開始進行下一項應進行的教學
        /// </summary>
        private void ForcedTutorial()
        {
            // Called without a goal, so the tutGoalNum chosen by DetermineProgress is kept and
            // TutorialGoalStart opens the commonUI group itself at the end.
            TutorialGoalStart();
        }

        /// <summary>
        /// 教學開始
        /// <br>update頭部教學title</br>
        /// <br>開啟該關教學，關閉暫停畫面<br></br>
        /// </summary>
        private void TutorialGoalStartFromWindow(int goalNum)
        {
            // Acts only while commonUI input is open; the first click closes the group, so a
            // second click during the transition is ignored.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);

                ui.TutorialGoalStartFromWindow();
                // Clears cards, hints, line animation and overlays left from earlier steps before
                // the chosen part starts.
                SceneClear();
                TutorialGoalStart(goalNum);
            }
        }

        /// <summary>
        /// 根據 goal 啟動該關卡的教學
        /// </summary>
        private void TutorialGoalStart(int? goal = null)
        {
            // 讓HUD播放進場動畫
            ui.hud.PlayHUDAnim("in");

            // 停止所有協程
            if (tutStepIEumerator != null) StopCoroutine(tutStepIEumerator);
            // Stops a running step sequence and a running finish animation, so two step coroutines
            // never interleave when a part restarts.
            if (tutFinishTickIEnumerator != null) StopCoroutine(tutFinishTickIEnumerator);

            // 設定goal變數
            if (goal.HasValue) tutGoalNum = goal.Value;

            // update頭部教學title
            tutStepNum = 0;

            // The title is set only for a valid part index, with line breaks removed; any other
            // index logs an error and leaves the title unchanged.
            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
                ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
            else Debug.LogError("Incorrect \"tutGoalNum\" !!!");

            // 每次一進來就重新text
            TextSetup();

            // 開啟該關教學
            tutStepIEumerator = TutorialStepSetup();
            // The step coroutine is stored in tutStepIEumerator so that a later restart can stop
            // it.
            StartCoroutine(tutStepIEumerator);

            // 關閉暫停畫面，還原正常速度
            TimeScaleControl(1);

            // 禁止玩家執行遊戲動作
            AllowGameInput(false);

            // The HUD group opens at once. Started from a window with an explicit goal, the
            // commonUI group stays closed here and reopens when the step coroutine ends; without a
            // goal it opens immediately.
            EnableInput(InputGroupType.hud);

            if (!goal.HasValue) EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// 某個關卡的教學步驟設定區塊(對話框、教學物件、提示按鈕……等等)
        /// <br>需在 NextStep 中以目前教學關卡數、目前正在進行的步驟數決定教學進度</br>
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            // Step work begins at the end of the frame in which NextStep or TutorialGoalStart
            // started this coroutine.
            yield return new WaitForEndOfFrame();

            // Part 0 has steps 0 to 7 and part 1 has steps 0 to 4; NextStep finishes the part
            // after those last steps. Steps that require a tap open game input and show no
            // continue button, so they advance only through AnswerCheck.
            switch(tutGoalNum)
            {
                case 0:
                    switch(tutStepNum)
                    {
                        case 0:
                            // First step of the part: game and common UI input close, the dialog
                            // shows, and the continue button stays hidden for one second before it
                            // appears.
                            DisableInput(InputGroupType.commonUI);
                            DisableInput(InputGroupType.game);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        
                        case 1:
                            TutorialGameObjecSetup1A();

                            yield return new WaitForSeconds(.5f * (1 / linePresenter.lineViewTotalArray[2].attr.speed));

                            linePresenter.StopLinesAnimation();

                            ui.TutorialContinueBtnActive(true);
                            break;

                        case 2:
                            RectTransform hintRect = null;

                            // Masks everything except a 520×300 area around the first hint and
                            // adds a slightly larger blinking border; both go into
                            // shownTutorHintList so a later step can remove them.
                            Vector2 targetPos1 = hintPresenter.currentHints[0].transform.position;
                            Vector2 targetSize = new Vector2(520, 300);
                            hintRect = ui.CreateTextureMask(Camera.main, new [] { targetPos1 }, new [] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);

                            hintRect = ui.CreateBlinkingBorder(Camera.main, targetPos1, new Vector2(575, 350), ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);

                            yield return new WaitForSeconds(2f);

                            ui.TutorialContinueBtnActive(true);
                            break;

                        case 3:
                            ClearShownTutorialHints();

                            // Points a click hand at the first child of cardParent and opens game
                            // input; this step has no continue button and ends only when
                            // AnswerCheck sees a correct tap.
                            targetPos1 = cardPresenter.cardParent.GetChild(0).position;
                            hintRect = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);

                            AllowGameInput(true);
                            break;

                        case 4:
                            // Removes overlays and the hint view, restarts line animation and
                            // plays the cards' down-end animation, then offers the continue button
                            // after 2 s.
                            ClearShownTutorialHints();
                            hintPresenter.ClearHints();

                            yield return new WaitForSeconds(.5f);
                            linePresenter.PlayLinesAnimation();
                            cardPresenter.PlayTutCardsDownEndAnim();

                            yield return new WaitForSeconds(2f);

                            ui.TutorialContinueBtnActive(true);
                            break;

                        case 5:
                            // Second card set with a pattern goal. Lines are not set up again, so
                            // only hints, card queues and spawn timers change before the same
                            // wait-and-stop as step 1.
                            TutorialGameObjecSetup1B();

                            yield return new WaitForSeconds(.5f * (1 / linePresenter.lineViewTotalArray[2].attr.speed));

                            linePresenter.StopLinesAnimation();

                            yield return new WaitForSeconds(.2f);

                            targetPos1 = hintPresenter.currentHints[0].transform.position;
                            targetSize = new Vector2(520, 300);
                            hintRect = ui.CreateTextureMask(Camera.main, new[] { targetPos1 }, new[] { targetSize },
                                ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);

                            hintRect = ui.CreateBlinkingBorder(Camera.main, targetPos1, new Vector2(575, 350),
                                ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);

                            yield return new WaitForSeconds(1f);

                            ui.TutorialContinueBtnActive(true);
                            break;

                        case 6:
                            ClearShownTutorialHints();

                            // Points at the second child of cardParent and opens game input; like
                            // step 3 it waits for a correct tap.
                            targetPos1 = cardPresenter.cardParent.GetChild(1).position;
                            hintRect = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);

                            AllowGameInput(true);
                            break;

                        case 7:
                            ClearShownTutorialHints();
                            hintPresenter.ClearHints();

                            yield return new WaitForSeconds(.5f);
                            linePresenter.PlayLinesAnimation();
                            cardPresenter.PlayTutCardsDownEndAnim();

                            yield return new WaitForSeconds(2f);

                            // The finish animation is stored in tutFinishTickIEnumerator so
                            // TutorialGoalStart can stop it if the part is restarted while it
                            // plays.
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);

                            ui.TutorialContinueBtnActive(true);
                            break;
                    }

                    break;

                case 1:
                    switch(tutStepNum)
                    {
                        case 0:
                            DisableInput(InputGroupType.commonUI);
                            DisableInput(InputGroupType.game);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;

                        case 1:
                            // Builds part 1's lines and cards, where both the color and the
                            // pattern hints are shown.
                            TutorialGameObjecSetup2();

                            yield return new WaitForSeconds(.5f * (1 / linePresenter.lineViewTotalArray[2].attr.speed));

                            linePresenter.StopLinesAnimation();

                            yield return new WaitForSeconds(.2f);

                            // The highlight's x is fixed at 0 and its y follows the first hint.
                            Vector2 targetPos1 = new Vector2(0, hintPresenter.currentHints[0].transform.position.y);
                            Vector2 targetSize = new Vector2(520, 300);
                            var hintRect = ui.CreateTextureMask(Camera.main, new[] { targetPos1 }, new[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);

                            hintRect = ui.CreateBlinkingBorder(Camera.main, targetPos1, new Vector2(575, 350), ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);

                            yield return new WaitForSeconds(1f);

                            ui.TutorialContinueBtnActive(true);

                            break;

                        case 2:
                            ClearShownTutorialHints();

                            targetPos1 = cardPresenter.cardParent.GetChild(0).position;
                            Vector2 targetPos2 = cardPresenter.cardParent.GetChild(1).position;
                            // Two instances of the first hint prefab are placed, one at each of
                            // the first two card positions, with the card position assigned to
                            // anchoredPosition.
                            RectTransform hintRect2 = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], ui.tutorHintsParent);
                            hintRect2.anchoredPosition = cardPresenter.cardParent.GetChild(0).position;
                            AddTutorialHintsToList(hintRect2);

                            hintRect2 = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], ui.tutorHintsParent);
                            hintRect2.anchoredPosition = cardPresenter.cardParent.GetChild(1).position;
                            AddTutorialHintsToList(hintRect2);

                            yield return new WaitForSeconds(2.5f);

                            ui.TutorialContinueBtnActive(true);
                            break;

                        case 3:
                            ClearShownTutorialHints();

                            // Points at child index 2 of cardParent and opens game input for the
                            // part's tap step.
                            targetPos1 = cardPresenter.cardParent.GetChild(2).position;
                            hintRect = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect);

                            AllowGameInput(true);
                            break;

                        case 4:
                            ClearShownTutorialHints();
                            hintPresenter.ClearHints();

                            yield return new WaitForSeconds(.5f);
                            linePresenter.PlayLinesAnimation();
                            cardPresenter.PlayTutCardsDownEndAnim();
                            
                            yield return new WaitForSeconds(2f);

                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);

                            ui.TutorialContinueBtnActive(true);
                            break;
                    }
                    break;

                default:
                    break;
            }

            // Reached after every step, and for part numbers without steps, so the pause, skip and
            // continue controls work again once the step's sequence is done.
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// 在finishView 的繼續鍵按下後，進入下一個步驟
        /// </summary>
        public void NextStep()
        {
            // On the last step of a part (7 for part 0, 4 for part 1) the dialog closes and the
            // part finishes; on other steps the continue button hides, the step advances and its
            // coroutine starts. Part numbers other than 0 and 1 do nothing. AnswerCheck also calls
            // this after a correct tap.
            switch(tutGoalNum)
            {
                case 0:
                    if (tutStepNum == 7)
                    {
                        ui.TutorialDialogActive(false);
                        FinishTutPart(0);
                    }
                    else
                    {
                        ui.TutorialContinueBtnActive(false);
                        tutStepNum++;
                        // Text must be set after tutStepNum++, because TextSetup indexes hintTxt
                        // by the new step.
                        TextSetup();
                        tutStepIEumerator = TutorialStepSetup();
                        StartCoroutine(tutStepIEumerator);
                    }
                    break;
                case 1:
                    if (tutStepNum == 4)
                    {
                        ui.TutorialDialogActive(false);
                        FinishTutPart(1);
                    }
                    else
                    {
                        ui.TutorialContinueBtnActive(false);
                        tutStepNum++;
                        TextSetup();
                        tutStepIEumerator = TutorialStepSetup();
                        StartCoroutine(tutStepIEumerator);
                    }
                    break;
            }
        }

        /// <summary>
        /// 根據 tutString 中儲存的對話框文字來設定
        /// </summary>
        private void TextSetup()
        {
            // The step counter is shown 1-based: step index 2 of a part with 8 hint texts shows
            // "步驟 3 / 8". hintTxt needs one entry per step of the part.
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1) + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        private void AllowGameInput(bool allow)
        {
            // The choice is also stored in stepNeedGameInput, so resuming after a pause restores
            // the same game input state.
            if (allow) EnableInput(InputGroupType.game);
            else DisableInput(InputGroupType.game);

            stepNeedGameInput = allow;
        }

        /// <summary>
        /// 把提示物件加進清單
        /// </summary>
        private void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// 清除畫面中的提示物件
        /// </summary>
        private void ClearShownTutorialHints()
        {
            // Walks backwards so that RemoveAt never shifts entries still to be visited.
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject obj = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(obj);
            }

            // 清空該 Canvas 的所有東西
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                // Then destroys each remaining child of tutorHintsParent, including overlays that
                // were never added to the list. Unity's Destroy takes effect at the end of the
                // frame, so the child count stays valid during this loop.
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// 清除所有教學物件並停止線道動畫
        /// </summary>
        private void ClearAllTutorialObjects()
        {
            for (int i = cardPresenter.cardParent.childCount - 1; i >= 0; i--)
            {
                Destroy(cardPresenter.cardParent.GetChild(i).gameObject);
            }

            hintPresenter.ClearHints();

            for (int i = 0; i < linePresenter.lineViewActiveArray.Length; i++)
            {
                linePresenter.lineViewActiveArray[i].StopLineAnim();
            }

            linePresenter.lineViewTotalArray[0].StopLineAnim();
            linePresenter.lineViewTotalArray[4].StopLineAnim();
        }

        /// <summary>
        /// 顯示/隱藏畫面中的提示物件
        /// </summary>
        private void ShowShownTutorialHints(bool isShow)
        {
            // Only hides or shows the overlays and keeps them in the list, so a pause can bring
            // them back on resume.
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
            }
        }

        private void ShowAllTutorialObjects(bool isShow)
        {
        }

        /// <summary>
        /// 呼叫該關卡教學完成的處理程序
        /// </summary>
        private void FinishTutPart(int part)
        {
            // Every part index below the current one that is still -1 becomes 0, so finishing a
            // later part marks earlier parts as opened. The progress window then opens with
            // finished set, and GoalStateSetup counts the finished item there.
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
        /// 教學過程中暫停
        /// </summary>
        private void PauseTutorial(TutorialWindowType _type)
        {
            Debug.Log($"PauseTutorial: {_type.ToString()}");

            // All three input groups close before a window opens, so cards, HUD and common UI
            // ignore input during the change; the window coroutines reopen commonUI once set up.
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.commonUI);
            DisableInput(InputGroupType.hud);

            // 教學時間停止
            TimeScaleControl(0);

            // 教學物件動畫停止
            ui.hud.PlayHUDAnim("out");
            // Hides the dialog and the overlays while the window is shown; _ResumeTutorial shows
            // them again.
            ui.TutorialDialogActive(false);
            ShowShownTutorialHints(false);
            ShowAllTutorialObjects(false);

            switch (_type)
            {
                // The progress window opens for tutGoalNum as unfinished, so its right button
                // resumes and its left button leads to the leave window.
                case TutorialWindowType.progressWindow:
                    // 開啟目前教學進度window
                    StartCoroutine(SetupProgressWindow(tutGoalNum, false));
                    break;

                case TutorialWindowType.skipWindow:
                    // 開啟中止教學window
                    StartCoroutine(SetupSkipWindow());
                    break;
            }
        }

        /// <summary>
        /// 從暫停狀態繼續教學流程
        /// </summary>
        private void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// _ResumeTutorial
        /// <br>使關閉popupWindow與回復教學能夠有連貫的動畫</br>
        /// </summary>
        private IEnumerator _ResumeTutorial()
        {
            // commonUI closes first, so the window's buttons cannot fire again while it animates
            // out.
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;

            // The window-out event's listeners are replaced, so only this wait reacts to it; the
            // rest runs after the UI reports the window gone.
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });

            ui.ResumeTutorial();

            yield return new WaitUntil(() => finishAnim);

            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true); // 要放在 ui.TutorialContinueBtnActive(true); 之前
            ShowAllTutorialObjects(true); // 要放在 ui.TutorialContinueBtnActive(true); 之前

            // 教學時間恢復正常
            TimeScaleControl(1);

            // Game input comes back only if the paused step had opened it; commonUI and HUD always
            // reopen.
            EnableInput(InputGroupType.commonUI);
            if (stepNeedGameInput) EnableInput(InputGroupType.game);

            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Builds the progress window for currentPart. finished is true after a part's last step
        /// and lets GoalStateSetup count that item; playHUDAnim is false when switching back from
        /// the leave window, where the HUD already played its out animation when paused.
        /// </summary>
        private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            if (playHUDAnim) ui.hud.PlayHUDAnim("out");
            
            DisableInput(InputGroupType.hud);
            
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            
            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            // GoalStateSetup may increment the progress list, and it runs before the count below,
            // so an item finished just now is included.
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;

            // Sums finished items over unlocked parts, skipping entries below 1: progress [3,-1]
            // with availableTutBigChapter 1 gives 3, shown as "3 / goalsCount".
            int count = 0;
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1) count += tutDataModel.tutorialProgress[i];
            }
            
            data.progressTxt =  $"教學進度  <size=60><color=#115B74FF>{count} / {goalsCount}</color></size>";

            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            // Part buttons in the window restart the chosen part through
            // TutorialGoalStartFromWindow.
            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // After a finished part, while the last unlocked part still has unfinished items, the
            // window offers leaving or the next part, currentPart + 1. Once that part is complete
            // only a continue button leading to the finish window is offered.
            if (finished)
            {
                // 該大章節教學尚未全部完成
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
                // 該大章節教學已全部完成
                else
                {
                    data.rightAction = ProgressWindowToFinishWindow;
                    data.rightString = "按此繼續";
                }
            }
            // 教學未完成
            else
            {
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = () => ResumeTutorial();
                data.rightString = "繼續教學";
            }

            // commonUI opens only after the window's setup coroutine completes, so its buttons
            // cannot act during the window's entrance.
            yield return StartCoroutine(ui.SetupProgressWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        private IEnumerator SetupFinishWindow()
        {
            TutorialWindowDataClass data = new TutorialWindowDataClass();

            data.scrollStringArray = tutDataModel.tutorialTitles;
            // Called without a current part, so GoalStateSetup only reports states and leaves the
            // progress list unchanged.
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;

            data.place = ui.tutorWindowList[1].layoutGroupParent;
            data.bigChapterCount = availableTutBigChapter + 1;

            // find out whether all tutorial are finished
            bool allFinish = false;
            // allFinish becomes true only when the loop reaches the last unlocked part without
            // meeting any part below its item total; progress [8,2] with totals [8,5] and
            // availableTutBigChapter 1 breaks at i = 1, so the text says unfinished.
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i]) break;
                else if (i == availableTutBigChapter) allFinish = true;
            }

            if (allFinish) data.progressTxt = $"此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
            else data.progressTxt = $"此遊戲的互動教學尚未完成。\n你可點選「教學」或「重溫」以進行該教學部份";

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // Left leaves the tutorial engine; right switches to the game through the restart
            // popup sequence.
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
            
            // The skip window's two actions: leave the tutorial for the game, or resume the paused
            // tutorial.
            TutorialWindowDataClass data = SkipWindowSetting
            (
                LeaveTutToGameFromSkipPopUp,
                ResumeTutorial
            );
            
            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        private IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            // The leave window's two actions: exit the engine, or return to the progress window
            // for the current part as unfinished.
            TutorialWindowDataClass data = LeaveWindowSetting
            (
                ExitEngine,
                () => SwitchWindowToProgressWindow(tutGoalNum, false)
            );
            
            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));
            
            EnableInput(InputGroupType.commonUI);
        }

        #endregion

        #region window 按鈕的事件

        /// <summary>
        /// 獲取該關卡數總共有 N 小項中的 n 個小項開始
        /// </summary>
        private TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            // Returns one state per item across unlocked parts, with i a flat item index over all
            // of them. Each i is mapped to part j by subtracting part sizes, and partitionStart is
            // the flat index where part j begins. Example: totals [3,4], i = 5 gives j = 1,
            // partitionStart 3, local index 2; the state is finished if progress[1] > 2,
            // notFinished if it equals 2, else notOpened.
            TutorialGoalStateType[] states = new TutorialGoalStateType[goalsCount];
            
            int j = 0;
            bool hasChanged = false;

            for (int i = 0; i < goalsCount; i++)
            {
                int itemNum = i;

                for (int k = 0; k < availableTutBigChapter + 1; k++)
                {
                    if (itemNum >= tutDataModel.totalList[k]) itemNum -= tutDataModel.totalList[k];
                    else
                    {
                        j = k;
                        break;
                    }
                }

                int partitionStart = 0;
                if (_currentPart.HasValue && i == _currentPart.Value)
                {
                    for (int k = 0; k < j; k++)
                    {
                        partitionStart += tutDataModel.totalList[k];
                    }
                }
                else
                {
                    for (int k = 0; k < j; k++)
                    {
                        partitionStart += tutDataModel.totalList[k];
                    }
                }

                // For a finished part, the item whose flat index equals _currentPart is counted
                // when progress[j] is below its local index plus one: progress is incremented and
                // the item marked waitForFinishAnim. After such an increment, hasChanged keeps
                // later items from being marked notFinished.
                if (setupForFinishedTutorial)
                {
                    if (_currentPart.HasValue && i == _currentPart.Value && tutDataModel.tutorialProgress[j] < (_currentPart.Value - partitionStart + 1))
                    {
                        tutDataModel.tutorialProgress[j]++;
                        states[i] = TutorialGoalStateType.waitForFinishAnim;
                        hasChanged = true;
                    }
                    else
                    {
                        if (tutDataModel.tutorialProgress[j] > i - partitionStart) states[i] = TutorialGoalStateType.finished;
                        else if (tutDataModel.tutorialProgress[j] == i - partitionStart && !hasChanged) states[i] = TutorialGoalStateType.notFinished;
                        else states[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // Without a finished part, the same increment happens only when progress[j] is
                    // below the local index itself; when no current part is passed nothing is
                    // incremented.
                    if (_currentPart.HasValue && i == _currentPart.Value && tutDataModel.tutorialProgress[j] < (_currentPart.Value - partitionStart))
                    {
                        tutDataModel.tutorialProgress[j]++;
                        states[i] = TutorialGoalStateType.waitForFinishAnim;
                        hasChanged = true;
                    }
                    else
                    {
                        if (tutDataModel.tutorialProgress[j] > i - partitionStart) states[i] = TutorialGoalStateType.finished;
                        else if (tutDataModel.tutorialProgress[j] == i - partitionStart) states[i] = TutorialGoalStateType.notFinished;
                        else states[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }

            // Reports the list to listeners only when an increment happened in this call.
            if (hasChanged && onTutorialProgressUpdate != null) onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);

            return states;
        }

        /// <summary>
        /// window TutorialProgressWindow => TutorialFinishWindow
        /// </summary>
        private void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        private IEnumerator _ProgressWindowToFinishWindow()
        {
            // commonUI closes during the switch. WaitForSecondsRealtime is unaffected by
            // Time.timeScale, so this 0.8 s pause also elapses while the tutorial time is stopped.
            DisableInput(InputGroupType.commonUI);
            ui.ProgressWindowToFinishWindow();

            yield return new WaitForSecondsRealtime(.8f);

            StartCoroutine(SetupFinishWindow());
        }

        /// <summary>
        /// window TutorialProgressWindow => TutorialLeaveWindow
        /// </summary>
        private void SwitchWindowToLeaveWindow()
        {
            StartCoroutine(_SwitchWindowToLeaveWindow());
        }

        private IEnumerator _SwitchWindowToLeaveWindow()
        {
            // Same switch pattern as above: commonUI closes, the UI switches windows, and the
            // leave window is built after 0.8 s of real time.
            DisableInput(InputGroupType.commonUI);
            ui.SwitchWindowToLeaveWindow();

            yield return new WaitForSecondsRealtime(.8f);

            StartCoroutine(SetupLeaveWindow());
        }

        /// <summary>
        /// window TutorialLeaveWindow => TutorialProgressWindow
        /// </summary>
        private void SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
        }

        private IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            // Returns to the progress window without replaying the HUD's out animation.
            DisableInput(InputGroupType.commonUI);
            ui.SwitchWindowToProgressWindow();

            yield return new WaitForSecondsRealtime(.8f);

            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        /// <summary>
        /// 離開教學模式，退出到主選單
        /// </summary>
        private void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        private IEnumerator _ExitEngine()
        {
            // Half a second of real time passes after the UI's exit call before onEngineExit tells
            // listeners to leave.
            ui.TutorialExitEngine();

            yield return new WaitForSecondsRealtime(.5f);

            onEngineExit?.Invoke();
        }

        /// <summary>
        /// window TutorialFinishWindow => game engine
        /// </summary>
        private void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        private IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            // Sequence: the window leaves, the background plays its restart animation, the restart
            // popup shows, then the scene resets and the engine switches. Each wait depends on a
            // UI event whose listeners are replaced first.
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

            yield return new WaitForSecondsRealtime(.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });

            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            // Clears the scene and calls StopAllCoroutines before time scale is restored and
            // onEngineSwitch fires.
            GameReset();

            TimeScaleControl(1);
            onEngineSwitch?.Invoke();
        }

        /// <summary>
        /// window TutorialSkipWindow => game engine
        /// </summary>
        private void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }

        private IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            // Same sequence as from the finish window, except that it starts from the skip popup's
            // exit.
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

            yield return new WaitForSecondsRealtime(.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });

            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();

            TimeScaleControl(1);
            onEngineSwitch?.Invoke();
        }

        #endregion

        #region Gameplay相關

        private void GameReset()
        {
            Debug.Log("Reset Game");

            // The scene is cleared first, then every coroutine on this component is stopped,
            // including step sequences and window transitions.
            SceneClear();
            StopAllCoroutines();
        }

        /// <summary>
        /// 遊戲場景清除
        /// </summary>
        private void SceneClear()
        {
            // Removes cards, hint views and line animation, then the tutorial overlays.
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        /// <summary>
        /// 有一個Timer生成結束時的動作
        /// </summary>
        private void LineGenTimerEnd(LineAttr attr)
        {
            // Spawns the next queued card of the line whose timer ran out: element 0 of
            // totalQuestion[lineID] is created under that line's transform and then removed. An
            // empty queue stops the line's timer, otherwise a new spawn time is set. Each setup
            // queues one card per active line, so each line spawns once per card set.
            LineView lineview = linePresenter.lineViewTotalArray[attr.lineID];
            Transform parent = lineview.transform;

            CardAttr cardAttr = totalQuestion[attr.lineID][0];

            cardAttr = cardPresenter.CreateCard(cardAttr, attr, parent, true);

            totalQuestion[attr.lineID].RemoveAt(0);
            
            if (totalQuestion[attr.lineID].Count <= 0) LineQuestionClear(attr.lineID);
            else LineQuestionContinue(attr.lineID);
        }

        /// <summary>
        /// 生成一條線道問題已經清空
        /// </summary>
        private void LineQuestionClear(int lineID)
        {
            // Stop generating a card
            StopGenTimer(lineID);
        }

        /// <summary>
        /// 生成一條線道問題還在繼續
        /// </summary>
        private void LineQuestionContinue(int lineID)
        {
            if (!finishAnswering) StartGenTimer(lineID);
        }
        #endregion

        #region Timer相關

        /// <summary>
        /// 1. 讓Timer陣列能夠初始化
        /// </summary>
        public void InitAllLineTimers()
        {
            // Every per-line array takes the length of lineViewTotalArray, so line IDs index them
            // directly; calling this again zeroes each timer.
            int length = linePresenter.lineViewTotalArray.Length;
            
            lineGenTimer = new float[length];
            lineGenTimePoint = new float[length];
            
            startLineTimer = new bool[length];

            redTimer = new float[length];
            redTimePoint = new float[length];
        }

        /// <summary>
        /// 開始進行每一條Lane的所有Timer
        /// </summary>
        public void StartAllGenTimers()
        {
            // Only lines in activeLineIndexList get a spawn time and a running timer; the others
            // are switched off. The global flag then lets Update start advancing them.
            for (int i = 0; i < lineGenTimePoint.Length; i++)
            {
                if (linePresenter.activeLineIndexList.Contains(i))
                {
                    SetNextGenTimePoint(i);
                    startLineTimer[i] = true;
                }
                else
                {
                    startLineTimer[i] = false;
                }
            }
            
            startGenTotalTimer = true;
        }

        /// <summary>
        /// 停止進行每一條Lane的所有Timer
        /// </summary>
        public void StopAllGenTimers()
        {
            startGenTotalTimer = false;
        }

        /// <summary>
        /// 開始進行某一條Lane的單一Timer
        /// </summary>
        public void StartGenTimer(int lineID)
        {
            // Schedules one more spawn for a single line and sets its flag, without touching the
            // global flag.
            SetNextGenTimePoint(lineID);
            startLineTimer[lineID] = true;
        }

        /// <summary>
        /// 停止進行某一條Lane的單一Timer
        /// </summary>
        public void StopGenTimer(int lineID)
        {
            startLineTimer[lineID] = false;
        }

        /// <summary>
        /// 更新所有Timer
        /// </summary>
        private void UpdateAllGenTimers()
        {
            // Iterates active lines only. A timer at or below zero fires once: its flag clears
            // before LineGenTimerEnd, which may set it again through StartGenTimer. The remaining
            // time is tested before it is recomputed, so a card spawns on the update after its
            // time point passes.
            for (int i = 0; i < linePresenter.activeLineIndexList.Count; i++)
            {
                int j = linePresenter.activeLineIndexList[i];
                
                if (startLineTimer[j])
                {
                    if (lineGenTimer[j] <= 0)
                    {
                        startLineTimer[j] = false;
                        
                        LineGenTimerEnd(linePresenter.lineViewTotalArray[j].attr);
                    }
                    else UpdateLineGenTimer(j);
                }
            }
        }
        
        /// <summary>
        /// 設定下一次生成卡牌的時間點
        /// </summary>
        private void SetNextGenTimePoint(int lineID)
        {
            // Next spawn = current scaled game time + the line's next spawn delay, e.g. 10.0 + 1.5
            // gives 11.5; the remaining time is recomputed at once, so it equals the delay right
            // after scheduling.
            lineGenTimePoint[lineID] = GameGM.instance.GetScaledGameTime() + linePresenter.lineViewTotalArray[lineID].GetNextSpawnTime();
            UpdateLineGenTimer(lineID);
        }

        /// <summary>
        /// 計算Timer剩餘時間
        /// </summary>
        private void UpdateLineGenTimer(int lineID)
        {
            lineGenTimer[lineID] = lineGenTimePoint[lineID] - GameGM.instance.GetScaledGameTime();
        }

        private void UpdateAllRedTimers()
        {
            // Does nothing until Init has cached the line presenter.
            if (linePresenter != null)
            {
                for (int i = 0; i < linePresenter.activeLineIndexList.Count; i++)
                {
                    int j = linePresenter.activeLineIndexList[i];

                    // A positive timer is recomputed from its time point; at zero or below, the
                    // line's red state is set off on each frame.
                    if (redTimer[j] > 0) UpdateLineRedTimer(j);
                    else linePresenter.SetRedLine(j, false);
                }
            }
        }

        /// <summary>
        /// 計算RedTimer剩餘時間
        /// </summary>
        private void UpdateLineRedTimer(int lineID)
        {
            redTimer[lineID] = redTimePoint[lineID] - GameGM.instance.GetScaledGameTime();
        }
        #endregion

        #region 檢查答案與對應動畫相關

        /// <summary>
        /// 檢查答案
        /// <br>接收 CardBox 之中傳來的事件 onCardCheckAnswer，觸發該方法</br>
        /// <br>播放對應動畫</br>
        /// </summary>
        private void AnswerCheck(CardView view, bool isUserInput, PointerEventData data)
        {
            // Card events are ignored unless game input is open, which happens only during steps
            // that called AllowGameInput(true) and until a correct tap closes it.
            if (CheckInputEnabled(InputGroupType.game)) StartCoroutine(_AnswerCheck(view, isUserInput, data));
        }

        private IEnumerator _AnswerCheck(CardView view, bool isUserInput, PointerEventData _data)
        {
            // The base engine's CheckAnswer completes before this coroutine acts on the card.
            yield return StartCoroutine(CheckAnswer());

            // A tap can replace the view: the result of OnAfterTapAction is the one whose answer
            // flag is checked.
            if (isUserInput) view = view.OnAfterTapAction();

            if (view.attr.isAnswer && isUserInput)
            {
                // 玩家選對答案
                view.PlayCorrectAnim(0);

                // 播放"做對了的音效"
                ui.PlaySFX(GameCommonUI.CommonGameSoundType.correct);

                // Game input closes before NextStep, so further taps during the next step are
                // ignored and each correct tap advances exactly one step. Wrong taps and missed
                // answers leave the step waiting.
                DisableInput(InputGroupType.game);

                NextStep();
            }
            else if (!view.attr.isAnswer && isUserInput)
            {
                // 玩家選錯答案
                yield break;
            }
            else if (view.attr.isAnswer && !isUserInput)
            {
                // 玩家應該要選但沒選
                yield break;
            }
            else if (!view.attr.isAnswer && !isUserInput)
            {
                // do noting
            }
        }
        #endregion

        #region 教學一之作業
        private void TutorialGameObjecSetup1A()
        {
            // Color-only goal: colorAnsID 1 and patternAnsID -1, with the color hint shown.
            GameGM.instance.gameDataModel.colorAnsID = 1;
            GameGM.instance.gameDataModel.patternAnsID = -1;
            hintPresenter.SetupHintView(true, GameGM.instance.gameDataModel.colorAnsID);

            linePresenter.activeLineIndexList = new List<int>();

            linePresenter.activeLineIndexList.Add(1);
            linePresenter.activeLineIndexList.Add(2);
            linePresenter.activeLineIndexList.Add(3);

            linePresenter.lineViewActiveArray = new LineView[3];

            for (int i = 0; i < linePresenter.activeLineIndexList.Count; i++)
            {
                int j = linePresenter.activeLineIndexList[i];
                linePresenter.lineViewActiveArray[i] = linePresenter.lineViewTotalArray[j];
            }

            float[] lineSpeeds = new float[linePresenter.lineViewTotalArray.Length];
            lineSpeeds[0] = 0.15f;
            lineSpeeds[1] = 0.3f;
            lineSpeeds[2] = 0.3f;
            lineSpeeds[3] = 0.3f;
            lineSpeeds[4] = 0.15f;

            LineDirection[] lineDirections = new LineDirection[linePresenter.lineViewTotalArray.Length];
            lineDirections[0] = LineDirection.down;
            lineDirections[1] = LineDirection.down;
            lineDirections[2] = LineDirection.down;
            lineDirections[3] = LineDirection.down;
            lineDirections[4] = LineDirection.up;

            for (int i = 0; i < linePresenter.lineViewTotalArray.Length; i++)
            {
                linePresenter.SetupLine(i, lineSpeeds[i], lineDirections[i], 0f, 0f);
            }

            // The timer arrays are rebuilt here, which zeroes any earlier per-line timer state.
            InitAllLineTimers();

            var allQuestion = new List<List<CardAttr>>();
            for (int i = 0; i < linePresenter.lineViewTotalArray.Length; i++)
            {
                var questionList = new List<CardAttr>();
                allQuestion.Add(questionList);
            }

            CardAttr newAttr = new CardAttr();

            // 卡牌由0起算，由左而右慢慢增加
            #region 1。「紅色圓形」卡
            // 跑在第1道的卡

            // 第1道的第1張卡 ----------------------------------------
            newAttr = new CardAttr();
            newAttr.belongingLineID = 1;
            newAttr.cardID = 0;
            newAttr.colorID = 1;
            newAttr.patternID = -1;
            newAttr.isAnswer = true;
            newAttr.movingSpeed = linePresenter.lineViewTotalArray[1].attr.speed;
            allQuestion[1].Add(newAttr);
            #endregion

            #region 2. 「黃色三角形」卡
            // 跑在第2道的卡

            // 第2道的第1張卡 ----------------------------------------
            newAttr = new CardAttr();
            newAttr.belongingLineID = 2;
            newAttr.cardID = 1;
            newAttr.colorID = 0;
            newAttr.patternID = -1;
            newAttr.isAnswer = false;
            newAttr.movingSpeed = linePresenter.lineViewTotalArray[2].attr.speed;
            allQuestion[2].Add(newAttr);
            #endregion

            #region 3. 「藍色正方形」卡
            // 第3道的第1張卡 ----------------------------------------
            newAttr = new CardAttr();
            newAttr.belongingLineID = 3;
            newAttr.cardID = 2;
            newAttr.colorID = 2;
            newAttr.patternID = -1;
            newAttr.isAnswer = false;
            newAttr.movingSpeed = linePresenter.lineViewTotalArray[3].attr.speed;
            allQuestion[3].Add(newAttr);
            #endregion

            // totalQuestion gets a new outer list that holds the same inner queues built above.
            totalQuestion = new List<List<CardAttr>>(allQuestion);

            // The active lines and both outer lines animate, then spawn timers start for the
            // active lines.
            linePresenter.PlayLinesAnimation();
            linePresenter.lineViewTotalArray[0].PlayLineAnim();
            linePresenter.lineViewTotalArray[4].PlayLineAnim();

            StartAllGenTimers();
        }

        private void TutorialGameObjecSetup1B()
        {
            GameGM.instance.gameDataModel.colorAnsID = -1;
            GameGM.instance.gameDataModel.patternAnsID = 0;
            hintPresenter.SetupHintView(false, GameGM.instance.gameDataModel.patternAnsID);

            var allQuestion = new List<List<CardAttr>>();
            for (int i = 0; i < linePresenter.lineViewTotalArray.Length; i++)
            {
                var questionList = new List<CardAttr>();
                allQuestion.Add(questionList);
            }

            CardAttr newAttr = new CardAttr();

            // 卡牌由3起算，由左而右慢慢增加
            #region 1。「紫色圓形」卡
            // 跑在第1道的卡

            // 第1道的第1張卡 ----------------------------------------
            newAttr = new CardAttr();
            newAttr.belongingLineID = 1;
            newAttr.cardID = 3;
            newAttr.colorID = 1;
            newAttr.patternID = 1;
            newAttr.isAnswer = false;
            newAttr.movingSpeed = linePresenter.lineViewTotalArray[1].attr.speed;
            allQuestion[1].Add(newAttr);
            #endregion

            #region 2. 「橘色三角形」卡
            // 跑在第2道的卡

            // 第2道的第1張卡 ----------------------------------------
            newAttr = new CardAttr();
            newAttr.belongingLineID = 2;
            newAttr.cardID = 4;
            newAttr.colorID = 2;
            newAttr.patternID = 0;
            newAttr.isAnswer = true;
            newAttr.movingSpeed = linePresenter.lineViewTotalArray[2].attr.speed;
            allQuestion[2].Add(newAttr);
            #endregion

            #region 3. 「綠色星形」卡
            // 第3道的第1張卡 ----------------------------------------
            newAttr = new CardAttr();
            newAttr.belongingLineID = 3;
            newAttr.cardID = 5;
            newAttr.colorID = 0;
            newAttr.patternID = 2;
            newAttr.isAnswer = false;
            newAttr.movingSpeed = linePresenter.lineViewTotalArray[3].attr.speed;
            allQuestion[3].Add(newAttr);
            #endregion

            totalQuestion = new List<List<CardAttr>>(allQuestion);

            // Restarts spawn timers on the same active lines, each of which now holds one new
            // card.
            StartAllGenTimers();
        }
        #endregion

        #region 教學二之作業
        private void TutorialGameObjecSetup2()
        {
            // Combined goal: color 1 and pattern 1, with both hints shown. Line setup and
            // animation match TutorialGameObjecSetup1A.
            GameGM.instance.gameDataModel.colorAnsID = 1;
            GameGM.instance.gameDataModel.patternAnsID = 1;
            hintPresenter.SetupHintView(true, GameGM.instance.gameDataModel.colorAnsID);
            hintPresenter.SetupHintView(false, GameGM.instance.gameDataModel.patternAnsID);

            linePresenter.activeLineIndexList = new List<int>();

            linePresenter.activeLineIndexList.Add(1);
            linePresenter.activeLineIndexList.Add(2);
            linePresenter.activeLineIndexList.Add(3);

            linePresenter.lineViewActiveArray = new LineView[3];

            for (int i = 0; i < linePresenter.activeLineIndexList.Count; i++)
            {
                int j = linePresenter.activeLineIndexList[i];
                linePresenter.lineViewActiveArray[i] = linePresenter.lineViewTotalArray[j];
            }

            float[] lineSpeeds = new float[linePresenter.lineViewTotalArray.Length];
            lineSpeeds[0] = 0.15f;
            lineSpeeds[1] = 0.3f;
            lineSpeeds[2] = 0.3f;
            lineSpeeds[3] = 0.3f;
            lineSpeeds[4] = 0.15f;

            LineDirection[] lineDirections = new LineDirection[linePresenter.lineViewTotalArray.Length];
            lineDirections[0] = LineDirection.down;
            lineDirections[1] = LineDirection.down;
            lineDirections[2] = LineDirection.down;
            lineDirections[3] = LineDirection.down;
            lineDirections[4] = LineDirection.up;

            for (int i = 0; i < linePresenter.lineViewTotalArray.Length; i++)
            {
                linePresenter.SetupLine(i, lineSpeeds[i], lineDirections[i], 0f, 0f);
            }

            InitAllLineTimers();

            var allQuestion = new List<List<CardAttr>>();
            for (int i = 0; i < linePresenter.lineViewTotalArray.Length; i++)
            {
                var questionList = new List<CardAttr>();
                allQuestion.Add(questionList);
            }

            CardAttr newAttr = new CardAttr();

            // 卡牌由0起算，由左而右慢慢增加
            #region 1. 「紅色菱形」卡
            // 第1道的第1張卡 ----------------------------------------
            newAttr = new CardAttr();
            // All three cards have color 1 and differ by pattern; only the line-3 card with
            // pattern 1 matches both goal values, so it alone is the answer.
            newAttr.belongingLineID = 1;
            newAttr.cardID = 0;
            newAttr.colorID = 1;
            newAttr.patternID = 0;
            newAttr.isAnswer = false;
            newAttr.movingSpeed = linePresenter.lineViewTotalArray[1].attr.speed;
            allQuestion[1].Add(newAttr);
            #endregion

            #region 2. 「紅色燈泡」卡
            // 第2道的第1張卡 ----------------------------------------
            newAttr = new CardAttr();
            newAttr.belongingLineID = 2;
            newAttr.cardID = 1;
            newAttr.colorID = 1;
            newAttr.patternID = 2;
            newAttr.isAnswer = false;
            newAttr.movingSpeed = linePresenter.lineViewTotalArray[2].attr.speed;
            allQuestion[2].Add(newAttr);
            #endregion

            #region 3. 「紅色足球」卡
            // 第3道的第1張卡 ----------------------------------------
            newAttr = new CardAttr();
            newAttr.belongingLineID = 3;
            newAttr.cardID = 2;
            newAttr.colorID = 1;
            newAttr.patternID = 1;
            newAttr.isAnswer = true;
            newAttr.movingSpeed = linePresenter.lineViewTotalArray[3].attr.speed;
            allQuestion[3].Add(newAttr);
            #endregion

            totalQuestion = new List<List<CardAttr>>(allQuestion);

            linePresenter.PlayLinesAnimation();
            linePresenter.lineViewTotalArray[0].PlayLineAnim();
            linePresenter.lineViewTotalArray[4].PlayLineAnim();

            StartAllGenTimers();
        }
        #endregion
    }
}
