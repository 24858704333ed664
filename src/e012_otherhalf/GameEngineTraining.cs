using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PelraVio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
using UnityEngine.Purchasing;

namespace e012_otherhalf
{
    /// <summary>
    /// Builds on GameEngineBase for Start, Update, Init, GameStart, QuestionSetup, QuestionStart,
    /// CheckAnswer, QuestionEnd and the OnPause, OnResume, OnRestart, OnExit and OnQuickRecap
    /// hooks. It calls each base step first, and yields on the coroutine ones, before doing its own
    /// work.
    /// </summary>
    public class GameEngineTraining : GameEngineBase
    {
        /// <summary>
        /// Raised once the end-of-game popup is showing, to tell listeners the session record can
        /// be read. _GameEnd then waits for an answer through onGameEndDataFromAppToGame.
        /// </summary>
        public OnRecordReadyEvent onRecordReady;
        /// <summary>
        /// Raised one second after the end animation starts and before the end-state popup is
        /// called.
        /// </summary>
        public OnGameEndEvent onGameEnd;
        /// <summary>
        /// The app answers onRecordReady through this event. AssignEvents routes it to
        /// GameEndDataProcessDone, which stores the TrainingGameEndData and releases the wait in
        /// _GameEnd.
        /// </summary>
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
        /// <summary>
        /// Set by GameEndDataProcessDone. _GameEnd blocks on it, and from then on endData must be
        /// non-null because the result buttons, the line chart and the progress-bar animation all
        /// read it.
        /// </summary>
        private bool receivedGameEndDataFromApp;
        private TrainingGameEndData endData;

        /// <summary>
        /// Handle to the running PlayGameEndResultAnim coroutine, so the result-view buttons can
        /// stop it before leaving.
        /// </summary>
        private IEnumerator resultViewAnim;

        /// <summary>
        /// Input groups currently allowed, used as a set: EnableInput adds a group once,
        /// DisableInput removes it, and CheckInputEnabled tests membership. The game, hud and
        /// commonUI handlers do nothing unless their group is listed.
        /// </summary>
        private List<InputGroupType> inputEnableList;
        /// <summary>
        /// EventTrigger components of the current question's fish group views.
        /// SetupInputControlArray fills the array, and the components are switched on or off as a
        /// block when the game input group changes.
        /// </summary>
        private EventTrigger[] eventTriggerArray;

        /// <summary>
        /// This event and onContinueTraining are raised by the result view's next and continue
        /// buttons after their 0.8 second closing animations.
        /// </summary>
        public OnNextTrainingEvent onNextTraining;
        public OnContinueTrainingEvent onContinueTraining;

        /// <summary>
        /// isTouching makes TapDetect ignore a second pointer-down while one is held. isDragging is
        /// set by CheckCanDrag and cleared by EndDrag, and TapDetect uses it to tell a drag release
        /// from a tap.
        /// </summary>
        private bool isTouching, isDragging;
        /// <summary>
        /// The group that got the latest pointer-down. A pointer-up counts as a tap only when it
        /// comes from this same group, and RotateAction reads it to run the rotation.
        /// </summary>
        private FishGroupView touchingFishGroup;
        /// <summary>
        /// lastReactTime is when the previous action ended, or when the question started.
        /// reactionTime is the gap from it to the current pointer-down and is stored with the
        /// click, drag and error records of that touch.
        /// </summary>
        private float lastReactTime, reactionTime;

        private PointerEventData tempDragData;

        //from datamodel
        private int requiredConnectPoints;
        /// <summary>
        /// Per-type group counts copied from dataModel. MapSetup may lower them through
        /// ResetFishGroupTypeNum. totalFishGroup is their sum, which QuestionGenerate relies on so
        /// that each placement finds a type with a free slot.
        /// </summary>
        private int rotateNum, shiftNum, freeNum,lockedNum, totalFishGroup;

        //Presenter
        private SharedGameViewPresenter sharedPresenter;
        private GridViewPresenter gridPresenter;
        private FishGroupViewPresenter fishGroupPresenter;
        private FishViewPresenter fishPresenter;
        private BackgroundViewPresenter backgroundPresenter;
        //Presenter

        //Record Model
        private GameRecordModel recordModel;
        //Record Model

        //Data Model
        private GameDataModel dataModel;
        //Data Model

        private bool startQuestionTimer;
        /// <summary>
        /// Seconds left in the current question. QuestionTimerControl recomputes it every frame,
        /// and _AnswerCheck passes it to ScoreCalculation as the remaining time.
        /// </summary>
        private float questionTimer;
        /// <summary>
        /// Scaled game time at which the question runs out. timeLimit holds the full length, which
        /// clamps questionTimer and turns it into the HUD fraction.
        /// </summary>
        private float questionEndTime;
        private float timeLimit;

        /// <summary>
        /// Current QuestionGenerate coroutine; QuestionSetup replaces it for each attempt.
        /// </summary>
        private IEnumerator questionGenerate;

        /// <summary>
        /// Links between adjacent used grids for the current question. Each entry holds the two
        /// grid indices, the side of each group that faces the other, the two GridViews once
        /// InstantiateQuestion fills gridPair, and the isMatch flag that CountMatchedConnectPoints
        /// refreshes.
        /// </summary>
        private ConnectionPoint[] connectPoints;

        [SerializeField]
        private GridLayoutGroup gridLayout;

        /// <summary>
        /// Unscaled cell size. ScaleResizing always scales from this value, so shrinking for one
        /// question does not compound into the next.
        /// </summary>
        private Vector2 gridDefaultCellSize;

        /// <summary>
        /// fishGroupReady is set by QuestionGenerate when an attempt succeeds, and questionReady by
        /// the result of ChangeAnswerToQuestion. The retry loops in QuestionSetup and
        /// QuestionGenerate wait on these flags.
        /// </summary>
        private bool fishGroupReady, questionReady;

        protected override void Start()
        {
            base.Start();
            startQuestionTimer = false;
        }

        /// <summary>
        /// Runs the base update, then ticks the question countdown every frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            QuestionTimerControl();
        }

        /// <summary>
        /// Drops every listener on the public events, so nothing subscribed from outside is still
        /// called through them after this component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onRecordReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onGameEnd.RemoveAllListeners();
            onGameEndDataFromAppToGame.RemoveAllListeners();
            onNextTraining.RemoveAllListeners();
            onContinueTraining.RemoveAllListeners();
        }

        /// <summary>
        /// Prepares the engine: base setup, cached references, presenter Init, a state reset, event
        /// wiring and the common UI, then one frame later raises onEngineReady. SetupShortCut has
        /// to run first because every later step reads the cached presenters and dataModel.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            sharedPresenter.Init();
            gridPresenter.Init();
            fishGroupPresenter.Init();
            fishPresenter.Init();
            backgroundPresenter.Init();

            // Backgrounds are built only when the presenter has none, so a later Init reuses the
            // existing one.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            // Particles stay off until the 3-2-1 countdown in GameStart finishes.
            backgroundPresenter.ParticlesActive(false);

            receivedGameEndDataFromApp = false;
            endData = null;

            // Base cell size that ScaleResizing shrinks for grids with more than three rows.
            gridDefaultCellSize = new Vector2(325, 325);
            gridLayout.cellSize = gridDefaultCellSize;

            isTouching = false;
            isDragging = false;
            touchingFishGroup = null;
            fishGroupReady = false;
            questionReady = false;

            connectPoints = new ConnectionPoint[0];
            inputEnableList = new List<InputGroupType>();
            eventTriggerArray = new EventTrigger[0];
            startQuestionTimer = false;
            questionTimer = questionEndTime = timeLimit = 0;

            AssignEvents();
            SetupCommonUI();

            // CustomOverrideDragInput is added to the current EventSystem's object only when it is
            // absent, so repeated Init calls do not stack copies.
            var _event = EventSystem.current;
            if (!_event.gameObject.GetComponent<CustomOverrideDragInput>())
            {
                var storeOverrideScript = _event.gameObject.AddComponent<CustomOverrideDragInput>();
            }
            yield return null;
            onEngineReady?.Invoke();
        }

        /// <summary>
        /// Caches GameGM's presenters and models and copies the per-type fish group counts, with
        /// totalFishGroup as their sum. For example, 2 rotate, 1 shift, 2 free and 1 locked give 6
        /// groups.
        /// </summary>
        private void SetupShortCut()
        {
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            gridPresenter = GameGM.instance.gridViewPresenter;
            fishGroupPresenter = GameGM.instance.fishGroupViewPresenter;
            fishPresenter = GameGM.instance.fishViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            rotateNum = dataModel.rotateFishGroupNum;
            shiftNum = dataModel.shiftFishGroupNum;
            freeNum = dataModel.freeFishGroupNum;
            lockedNum = dataModel.lockedFishGroupNum;
            requiredConnectPoints = dataModel.requiredConnectPoints;
            totalFishGroup = rotateNum + shiftNum + freeNum + lockedNum;
        }

        /// <summary>
        /// Each event is cleared before its handler is added, so every handler is attached exactly
        /// once, although this runs at Init and at every QuestionVarReset. Pointer-down and
        /// pointer-up both go to TapDetect, which tells them apart by its first argument.
        /// </summary>
        private void AssignEvents()
        {
            fishGroupPresenter.onFishGroupPointerDown.RemoveAllListeners();
            fishGroupPresenter.onFishGroupPointerDown.AddListener(TapDetect);
            fishGroupPresenter.onFishGroupPointerUp.RemoveAllListeners();
            fishGroupPresenter.onFishGroupPointerUp.AddListener(TapDetect);
            fishGroupPresenter.onFishGroupBeginDrag.RemoveAllListeners();
            fishGroupPresenter.onFishGroupBeginDrag.AddListener(CheckCanBeginDrag);
            fishGroupPresenter.onFishGroupDrag.RemoveAllListeners();
            fishGroupPresenter.onFishGroupDrag.AddListener(CheckCanDrag);
            fishGroupPresenter.onFishGroupEndDrag.RemoveAllListeners();
            fishGroupPresenter.onFishGroupEndDrag.AddListener(EndDrag);
            // Pointer-downs on the game and UI canvases are only logged in the record as invalid
            // input.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        /// <summary>
        /// Builds the HUD data with zero score and question and with the star thresholds, and the
        /// pause-menu recap data, then hands both to commonUI. The drag and pause listeners are
        /// replaced rather than added, so repeated setup does not double them.
        /// </summary>
        private void SetupCommonUI()
        {
            //setup hud
            HUDDataClass hudData = new HUDDataClass();

            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.currentQuestion = 0;
            hudData.questionTimer = 0;
            hudData.currentScore = 0;
            hudData.currentScoreBonus = 0;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;

            //prepare pause menu datas
            PauseMenuDataClass menuData = new PauseMenuDataClass();

            menuData.chineseName = dataModel.gameChineseName;
            menuData.quickRecapPrefab =  GameGM.instance.tutorialDataModel.quickRecapPrefab;
            menuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            menuData.recapToMenuAction = QuickRecapBackToMenu;
            menuData.recapToGameAction = QuickRecapBackToGame;

            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            GameGM.instance.commonUI.SetupCommonUI(hudData, menuData);
            GameGM.instance.commonUI.MiniTrainingProgressInit();
            GameGM.instance.commonUI.AddProgressBarEvent(OnClickMiniProgressBar);
        }

        /// <summary>
        /// Plays the intro, optionally shows the target score, then starts the 3-2-1 count. The
        /// question flow starts from the countdown's end callback, not when this coroutine
        /// finishes.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The Start2 path does not call PlayBGM, and it waits 0.5 s instead of 1 s.
            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }

            //Need Play Animation Task which is POP the target score to player's eyes
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                // In the training engine the score target shows only when
                // currentTrainingProgress.progress is 0. The else branch shows the level-up target
                // for every other engine.
                if (dataModel.currentTrainingProgress.progress == 0)
                {
                    yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.scoreTarget));
                }
            }
            else 
            {
                yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            }

            GameGM.instance.commonUI.Show321();
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            // Resume flows later replace on321CountEnd's listeners, so this callback serves only
            // the opening countdown. It creates the record, starts the game timer, stamps and
            // saves the start time, turns the particles on and runs the first QuestionSetup with
            // stageUpdate true.
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel); 
                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                recordModel.SaveStartGameTime(dataModel.gameStartTime);
                backgroundPresenter.ParticlesActive(true);
                GameGM.instance.GameStartEnd();
                StartCoroutine(QuestionSetup(true));
            });
        }

        /// <summary>
        /// Shows the target score popup and waits for its end event plus 0.5 s. The listener sets
        /// the local flag, and each call replaces the previous listener.
        /// </summary>
        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool finishTargetPop = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener((() =>
            {
                finishTargetPop = true;
            }));
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(()=> finishTargetPop);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Sizes the grid, regenerates the layout until QuestionGenerate reports success, then
        /// starts the question. stageUpdate is true only from GameStart; it also resets the stage
        /// totals and writes a stage-start record, while QuestionEnd passes false.
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());

            if (stageUpdate)
            {
                StageVarReset();
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }

            QuestionVarReset();

            // MapSetup writes the empty grid into dataModel.gridAttrPosArray, which
            // QuestionGenerate reads on every attempt. It may also lower totalFishGroup and
            // requiredConnectPoints to values a layout can reach.
            MapSetup(totalFishGroup, requiredConnectPoints, out dataModel.gridAttrPosArray);

            questionGenerate = QuestionGenerate(totalFishGroup, requiredConnectPoints);

            fishGroupReady = false;
            // Each attempt builds a fresh layout on the same grid. The counter allows 999
            // attempts; after that the loop stops and QuestionStart runs anyway.
            int loopCounter = 0;
            while (!fishGroupReady)
            {
                loopCounter++;
                if (loopCounter < 1000)
                {
                    Debug.Log("QuestionGenerate try: " + loopCounter);
                    questionGenerate = QuestionGenerate(totalFishGroup, requiredConnectPoints);
                    yield return StartCoroutine(questionGenerate);
                }
                else
                {
                    Debug.LogError("Loop too many times!");
                    break;
                }
            }

            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// Clears the stage score and the running stage maximum that CalculateMaxStageScore adds
        /// to.
        /// </summary>
        private void StageVarReset()
        {
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        /// <summary>
        /// Empties the previous question's layout, presenters and touch state before a new grid is
        /// built. gridLayout is re-enabled because a drag switches it off, and AssignEvents rebinds
        /// the handlers after the presenter Init calls.
        /// </summary>
        private void QuestionVarReset()
        {
            connectPoints = new ConnectionPoint[0];
            dataModel.gridRowNum = 0;
            dataModel.gridColumnNum = 0;
            dataModel.gridAttrPosArray = new GridAttr[0, 0];
            dataModel.totalFishGroupList = new List<FishGroupAttr>();
            dataModel.totalFishArray = new FishAttr[0][];
            gridPresenter.Init();
            fishGroupPresenter.Init();
            fishPresenter.Init();
            lastReactTime = 0;
            reactionTime = 0;
            isTouching = false;
            isDragging = false;
            touchingFishGroup = null;
            gridLayout.enabled = true;
            AssignEvents();
        }

        /// <summary>
        /// Turns the generated data into views and opens the question. InstantiateQuestion must
        /// create the grids and groups before ScaleResizing, the record snapshot and
        /// SetupInputControlArray read them, and input opens only after the timer has started.
        /// </summary>
        private IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            InstantiateQuestion();

            // Reaction time for the first touch of the question is measured from this moment.
            lastReactTime = GameGM.instance.GetUnscaledGameTime();

            ScaleResizing();

            QuestionData tempRecord = QuestionRecordSetup();
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveQuestionSettings(dataModel.currentStage, dataModel.currentQuestion, tempRecord);

            SetupInputControlArray();

            StartQuestionTimer();

            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Snapshots the question for the record: the grid size from the live grid array, and for
        /// each fish group view its type, grid index, group index and the color and pattern of each
        /// fish. Each group is wrapped in a detail record tagged with the stage and the question.
        /// </summary>
        private QuestionData QuestionRecordSetup()
        {
            QuestionData tempRecord = new QuestionData();
            tempRecord.grid_row = gridPresenter.gridPosArray.GetLength(0);
            tempRecord.grid_column = gridPresenter.gridPosArray.GetLength(1);
            for (int i = 0; i < fishGroupPresenter.totalFishGroupList.Count; i++)
            {
                FishGroupAttrRecord fishGroupAttrRecord = new FishGroupAttrRecord();
                fishGroupAttrRecord.type = fishGroupPresenter.totalFishGroupList[i].attr.fishGroupTypeIndex;
                fishGroupAttrRecord.grid_index = fishGroupPresenter.totalFishGroupList[i].attr.belongingGridIndex;
                fishGroupAttrRecord.group_index = fishGroupPresenter.totalFishGroupList[i].attr.fishGroupIndex;

                for (int j = 0; j < fishGroupPresenter.totalFishGroupList[i].fish.Count; j++)
                {
                    FishQuestionRecord fishAttrRecord = new FishQuestionRecord();
                    fishAttrRecord.color_index = fishGroupPresenter.totalFishGroupList[i].fish[j].attr.colorId;
                    fishAttrRecord.pattern_index = fishGroupPresenter.totalFishGroupList[i].fish[j].attr.patternId;
                    fishGroupAttrRecord.fishes.Add(fishAttrRecord);
                }

                GameQuestionDetailRecord groupQuestionRecord = new GameQuestionDetailRecord();
                // The element index is the group index as text.
                groupQuestionRecord.element_index = fishGroupAttrRecord.group_index.ToString();
                groupQuestionRecord.stage_index = dataModel.currentStage;
                groupQuestionRecord.question_index = dataModel.currentQuestion;
                groupQuestionRecord.fishgroup_attr = fishGroupAttrRecord;
                tempRecord.detail_datas.Add(groupQuestionRecord);
            }

            return tempRecord;
        }

        /// <summary>
        /// Picks a grid of shortSide rows by i columns that is large enough for fishGroup groups
        /// and clamps the link count to what the layout can hold. It may grow the grid by one row
        /// and one column to give the generator room, then fills gridPosArray row-major with each
        /// cell's position and neighbour count.
        /// </summary>
        private void MapSetup(int fishGroup, int numConnectPoints, out GridAttr[,] gridPosArray)
        {
           // Above the cap, the total is cut to maxFishGroupNum and ResetFishGroupTypeNum trims
           // the per-type counts, so totalFishGroup and the type counts stay consistent.
           if (fishGroup > dataModel.maxFishGroupNum)
            {
                fishGroup = totalFishGroup = dataModel.maxFishGroupNum;
                ResetFishGroupTypeNum(fishGroup);
                Debug.LogError(" The required fish group exceeds the protection limit! Auto-corrected to protection level");
                Debug.LogError("Free Type = " + freeNum + " , Rotate Type = " + rotateNum + " , Shift Type = " + shiftNum + " , Lock Type = " + lockedNum);
            }

            // Fewer than two groups is raised to two for the sizing below; totalFishGroup itself
            // is not changed here.
            if (fishGroup < 2)
            {
                fishGroup = 2;
            }

            int i = 1;
            int shortSide;

            // Finds the smallest grid that has one more column than rows and holds fishGroup
            // cells. For 5 groups, i = 2 gives 1x2 = 2 cells and i = 3 gives 2x3 = 6, so the grid
            // is 2 rows by 3 columns.
            do
            {
                i += 1;
                shortSide = i-1;
            }
            while (fishGroup > i * shortSide);

            // The link count is clamped to the feasible range for this grid and saved back into
            // requiredConnectPoints, which later questions then use.
            numConnectPoints = PointsPossibilityCheck(fishGroup, numConnectPoints, shortSide);

            requiredConnectPoints = numConnectPoints;

            // M counts every pair of side-by-side cells: shortSide rows with i-1 horizontal pairs
            // each, plus i columns with shortSide-1 vertical pairs each. A 2x3 grid gives 2*2 +
            // 3*1 = 7.
            int M = shortSide * (i - 1) + i * (shortSide - 1);
            int t1 = i - 2;
            int t2 = (shortSide - 2) * t1;
            // range has one entry per interior cell, (shortSide-2)*(i-2) of them, so a grid with
            // fewer than three rows gets an empty array. The first entry is 4 and the rest of the
            // first interior row are 3; later rows start with 3 and continue with 2.
            int[] range = new int[t2];
            if (t2 > 0)
            {
                for (int j = 0; j < t2; j++)
                {
                    if (j < t1)
                    {
                        range[j] = (j % t1 == 0) ? 4 : 3;
                    }
                    else
                    {
                        range[j] = (j % t1 == 0) ? 3 : 2;
                    }
                }
            }
            // temp is M minus one range entry for each cell left empty (shortSide*i - fishGroup of
            // them), applied only when range has that many entries. Example: a 3x4 grid has M = 17
            // and range = [4, 3]; with 10 groups two cells stay empty, giving 17 - 4 - 3 = 10.
            int temp = M;
            if (shortSide * i - fishGroup <= range.Length)
            {
                for (int j = 0; j < (shortSide * i - fishGroup); j++)
                {
                    temp -= range[j];
                }
            }

            // The grid grows by one row and one column when any of three tests holds. First, the
            // grid is exactly full but fewer than M links are wanted. Second, exactly fishGroup -
            // 1 links are wanted and the border ring has fewer cells than groups. Third, the range
            // deduction applies and fewer than temp links are wanted. Example: 6 groups with 5
            // links fill 2x3 exactly, and 5 < 7, so the grid becomes 3x4.
            if (numConnectPoints < M && fishGroup == i * shortSide)
            {
                i += 1;
                shortSide += 1;
                Debug.Log(" ---------- Upgrade 1----------- ");
            }
            else if (numConnectPoints == fishGroup - 1 && (i * 2 + shortSide * 2 - 4) < fishGroup)
            {
                i += 1;
                shortSide += 1;
                Debug.Log(" ---------- Upgrade 2----------- ");
            }
            else if (shortSide * i - fishGroup <= range.Length && numConnectPoints < temp)
            {
                i += 1;
                shortSide += 1;
                Debug.Log(" ---------- Upgrade 3----------- ");
            }
         

            // Rows are shortSide and columns are i; dataModel keeps both for InstantiateQuestion
            // and for the GridLayoutGroup column constraint.
            dataModel.gridRowNum = shortSide;
            dataModel.gridColumnNum = i;

            gridPosArray = new GridAttr[shortSide, i];

            // count runs 0..i-1 within each row, so it equals j % i. gridIndex is row-major (row
            // r, column c has r*i + c), which lets other methods find a grid view by index in
            // gridPresenter.totalGridList.
            int count = 0;
            for (int j = 0; j < (i * shortSide); j++)
            {
                int gridIndex = j;
                int rowPosIndex = 0;
                int columnPosIndex = 0;
                int totalConnectionPoints = 0;

                if (count >= i)
                {
                    count = 0;
                }

                rowPosIndex = j / i;
                columnPosIndex = count;

                // Neighbour count per cell: corners get 2, other border cells 3 and interior cells
                // 4; in a single-row grid the two ends get 1 and the rest 2. In a 2x3 grid every
                // cell is on the border, giving 2, 3, 2 in both rows.
                if (shortSide > 1)
                {
                    if (j % i == 0 || j % i == (i - 1))
                    {
                        totalConnectionPoints = (rowPosIndex == 0 || rowPosIndex == (shortSide - 1)) ? 2 : 3;
                    }
                    else
                    {
                        totalConnectionPoints = (rowPosIndex == 0 || rowPosIndex == (shortSide - 1)) ? 3 : 4;
                    }
                }
                else
                {
                    totalConnectionPoints = (j % i == 0 || j % i == (i - 1)) ? 1 : 2;
                }

                GridAttr tempGridStatus = new GridAttr();
                tempGridStatus.gridIndex = gridIndex;
                tempGridStatus.gridRowPosIndex = rowPosIndex;
                tempGridStatus.gridColumnPosIndex = columnPosIndex;
                tempGridStatus.connectionPointsTotal = totalConnectionPoints;

                gridPosArray[rowPosIndex, columnPosIndex] = tempGridStatus;

                count++;
            }
        }

        /// <summary>
        /// Shares maxLimit among the types in the order free, rotate, shift, locked. Each type
        /// keeps its count while the budget left exceeds it; the first type that does not fit takes
        /// what is left, and every type after it drops to zero. Example: a limit of 12 with free 5,
        /// rotate 5, shift 5 and locked 1 gives 5, 5, 2 and 0.
        /// </summary>
        private void ResetFishGroupTypeNum(int maxLimit)
        {
            if (maxLimit > freeNum)
            {
                maxLimit = maxLimit - freeNum;
            }
            else
            {
                freeNum = maxLimit;
                rotateNum = 0;
                shiftNum = 0;
                lockedNum = 0;
                return;
            }

            if (maxLimit > rotateNum)
            {
                maxLimit = maxLimit - rotateNum;
            }
            else
            {
                rotateNum = maxLimit;
                shiftNum = 0;
                lockedNum = 0;
                return;
            }

            if (maxLimit > shiftNum)
            {
                maxLimit = maxLimit - shiftNum;
            }
            else
            {
                shiftNum = maxLimit;
                lockedNum = 0;
                return;
            }

            if (maxLimit > lockedNum)
            {
                maxLimit = maxLimit - lockedNum;
            }
            else
            {
                lockedNum = maxLimit;
                return;
            }
        }

        /// <summary>
        /// Clamps the link count to at least fishGroups - 1, since QuestionGenerate puts every
        /// group after the first next to one already placed, and to at most max_points, which is
        /// built from S1 = fishGroups / shortSide and the remainder t. Example: 5 groups with
        /// shortSide 2 give S1 = 2, t = 1 and max = 1*2 + 2*1 + (2*1 - 1) = 5, so a request for 7
        /// becomes 5 and a request for 3 becomes 4.
        /// </summary>
        private int PointsPossibilityCheck(int fishGroups, int numConnectPoints, int shortSide)
        {
            Debug.Log("Short side = " + shortSide);
            int min_points = fishGroups - 1;
            int max_points = 0;
            int S1 = Mathf.FloorToInt(fishGroups / shortSide);
            float t = fishGroups % shortSide;

            if (t > 0)
            {
                max_points = ((shortSide - 1) * S1) + (shortSide) * (S1 - 1) + (Convert.ToInt16(t) * 2 - 1);
            }
            else
            {
                max_points = ((shortSide - 1) * S1) + (shortSide) * (S1 - 1);
            }

            if (numConnectPoints < min_points)
            {
                numConnectPoints = min_points;
                Debug.LogError("The number of connection point is smaller than min_points! Auto-corrected to min_points");
            }
            else if(numConnectPoints > max_points)
            {
                numConnectPoints = max_points;
                Debug.LogError("The number of connection point is greater than max_points! Auto-corrected to max_points");
            }

            return numConnectPoints;
        }

        /// <summary>
        /// One attempt at growing a layout. Groups are placed one by one on cells next to the used
        /// ones, each new group linking to every used neighbour, and the attempt succeeds only when
        /// the links total exactly expectedConnectionPoints. On success it builds the answer fish,
        /// scrambles them into a question, publishes the result and sets fishGroupReady; otherwise
        /// it clears fishGroupReady so QuestionSetup tries again.
        /// </summary>
        private IEnumerator QuestionGenerate(int totalFishGroup, int expectedConnectionPoints)
        {
            int pointsCounter = 0;
            GridAttr[,] gridAttrPosArray = dataModel.gridAttrPosArray;
            List<GridAttr> totalGridList = new List<GridAttr>();
            List<GridAttr> unusedGridList = new List<GridAttr>();
            List<GridAttr> usedGridList = new List<GridAttr>();
            List<GridAttr> surroundGridList = new List<GridAttr>();


            FishGroupAttr[][] totalFishGroupArray;
            int[] totalFishGroupArrayCounter;
            List<FishGroupAttr> totalFishGroupList;

            SetupFishGroupAttrs(rotateNum, shiftNum, freeNum,lockedNum, out totalFishGroupArray, out totalFishGroupArrayCounter, out totalFishGroupList);

            // Sized to the target. ConnectionPointsCheck fills the slots in placement order, and a
            // finished attempt fills every slot because remainingPoints reaches 0 only when
            // exactly that many links were added.
            ConnectionPoint[] connectPoints = new ConnectionPoint[expectedConnectionPoints];

            for (int i = 0; i < connectPoints.Length; i++)
            {
                connectPoints[i] = new ConnectionPoint();
            }

            for (int i = 0; i < gridAttrPosArray.GetLength(0); i++)
            {
                for (int j = 0; j < gridAttrPosArray.GetLength(1); j++)
                {
                    unusedGridList.Add(gridAttrPosArray[i, j]);
                }
            }

            totalGridList = new List<GridAttr>(unusedGridList);

            List<GridAttr> gridListOf2Points;
            List<GridAttr> gridListOf3Points;
            List<GridAttr> gridListOf4Points;

            // Buckets the cells by neighbour count, so the first group can start on a cell with as
            // many neighbours as the link surplus calls for.
            SetupConnectPointsGridList(totalGridList, out gridListOf2Points, out gridListOf3Points, out gridListOf4Points);

            int remainingPoints = expectedConnectionPoints;
            int remainingFishGroups = totalFishGroup;
            int difference = 0;

            GridAttr startGrid = null;
            GridAttr surroundGrid = null;

            for (int i = 0; i < totalFishGroup; i++)
            {
                // difference is the link surplus, remaining links minus remaining groups, clamped
                // to 0..2. For the first of 6 groups with 7 links it is 1, so the start cell comes
                // from the 3-neighbour cells, falling back to 2-neighbour cells or any unused
                // cell.
                difference = Mathf.Clamp(remainingPoints - remainingFishGroups, 0, 2);

                if (i == 0)
                {
                    switch (difference)
                    {
                        case 0:
                            if (gridListOf2Points.Count > 0)
                            {
                                startGrid = gridListOf2Points[UnityEngine.Random.Range(0, gridListOf2Points.Count)];
                            }
                            else
                            {
                                startGrid = unusedGridList[UnityEngine.Random.Range(0, unusedGridList.Count)];
                            }
                            break;
                        case 1:
                            if (gridListOf3Points.Count > 0)
                            {
                                startGrid = gridListOf3Points[UnityEngine.Random.Range(0, gridListOf3Points.Count)];
                            }
                            else if (gridListOf2Points.Count > 0)
                            {
                                startGrid = gridListOf2Points[UnityEngine.Random.Range(0, gridListOf2Points.Count)];
                            }
                            else
                            {
                                startGrid = unusedGridList[UnityEngine.Random.Range(0, unusedGridList.Count)];
                            }
                            break;
                        case 2:
                            if (gridListOf4Points.Count > 0)
                            {
                                startGrid = gridListOf4Points[UnityEngine.Random.Range(0, gridListOf4Points.Count)];
                            }
                            else if (gridListOf3Points.Count > 0)
                            {
                                startGrid = gridListOf3Points[UnityEngine.Random.Range(0, gridListOf3Points.Count)];
                            }
                            else if (gridListOf2Points.Count > 0)
                            {
                                startGrid = gridListOf2Points[UnityEngine.Random.Range(0, gridListOf2Points.Count)];
                            }
                            else
                            {
                                startGrid = unusedGridList[UnityEngine.Random.Range(0, unusedGridList.Count)];
                            }
                            break;
                    }


                    FishGroupGenerate(gridAttrPosArray, startGrid.gridRowPosIndex, startGrid.gridColumnPosIndex, 0, ref totalFishGroupArray, ref totalFishGroupArrayCounter, ref totalFishGroupList, ref usedGridList, ref unusedGridList, ref surroundGridList);

                    // The first group adds no links, so only the group count drops.
                    remainingFishGroups -= 1;
                }
                else
                {
                    // Adds the unused neighbours of the group placed last to the frontier, and
                    // recounts for every frontier cell how many used cells it touches
                    // (connectionPointsAffect).
                    FindSurroundGrids(usedGridList[i - 1].gridRowPosIndex, usedGridList[i - 1].gridColumnPosIndex, ref gridAttrPosArray, ref usedGridList, ref surroundGridList);

                    // Sorted by links gained, then by neighbour count. With no surplus the cell
                    // adding the fewest links is taken, otherwise the last one, which adds the
                    // most. Example: 3 groups with 2 links on a 2x3 grid start on a corner
                    // (surplus 0), and each later step takes a frontier cell touching one group,
                    // leaving 2 - 1 - 1 = 0.
                    surroundGridList = surroundGridList.OrderBy(x => x.connectionPointsAffect).ThenBy(x => x.connectionPointsTotal).ToList();
                    difference = Mathf.Clamp(remainingPoints - remainingFishGroups, 0, 2);

                    if (difference <= 0)
                    {
                        surroundGrid = surroundGridList[0];
                    }
                    else
                    {
                        surroundGrid = surroundGridList[surroundGridList.Count - 1];
                    }

                    // A cell is taken only if its links fit in the remaining budget.
                    // remainingFishGroups is then recounted from usedGridList, and the new links
                    // are written to connectPoints from the placed cell's used neighbours.
                    if (remainingPoints >= surroundGrid.connectionPointsAffect)
                    {
                        FishGroupGenerate(gridAttrPosArray, surroundGrid.gridRowPosIndex, surroundGrid.gridColumnPosIndex, i, ref totalFishGroupArray, ref totalFishGroupArrayCounter, ref totalFishGroupList, ref usedGridList, ref unusedGridList, ref surroundGridList);

                        remainingFishGroups = totalFishGroup - usedGridList.Count;
                        remainingPoints -= surroundGrid.connectionPointsAffect;
                        pointsCounter = ConnectionPointsCheck(surroundGrid.gridRowPosIndex, surroundGrid.gridColumnPosIndex, pointsCounter, ref gridAttrPosArray, ref usedGridList, ref connectPoints);
                    }
                    else
                    {
                        // This layout cannot reach the target without exceeding it, so it is
                        // marked as missed and the caller retries.
                        remainingPoints = -1;
                        break;
                    }
                }
            }

            // Only an exact hit on the link target counts; leftover links and the -1 overshoot
            // marker both fail the attempt.
            if (remainingPoints != 0)
            {
                yield return null;
                fishGroupReady = false;
            }
            else
            {
                yield return null;

                FishAttr[][] totalFishArray;
                // Builds the solved layout first, with a matching pair at every link, then fills
                // the unlinked sides with random fish.
                AnswerGenerate(connectPoints, totalFishGroupList, out totalFishArray);
                IdleFishSetup(usedGridList, totalFishGroupList, ref totalFishArray);

                FishAttr[][] deepCloneArray = new FishAttr[totalFishArray.Length][];
                for (int i = 0; i < totalFishArray.Length; i++)
                {
                    deepCloneArray[i] = new FishAttr[totalFishArray[i].Length];
                    for (int j = 0; j < totalFishArray[i].Length; j++)
                    {
                        deepCloneArray[i][j] = new FishAttr(totalFishArray[i][j]);
                    }
                }

                // Scrambles the solved layout until CheckIsQuestionReady accepts it, with at most
                // 999 tries. ChangeAnswerToQuestion changes the arrays in place, so each try
                // builds on the result of the one before.
                questionReady = false;
                int loopCounter = 0;
                while (!questionReady)
                {
                    loopCounter++;
                    if (loopCounter < 1000)
                    {
                        Debug.Log("ChangeAnswerToQuestion try: " + loopCounter);
                        questionReady = ChangeAnswerToQuestion(ref totalFishGroupArray, ref totalFishArray, ref connectPoints, totalFishGroupList);
                        yield return null;
                    }
                    else
                    {
                        Debug.LogError("Loop too many times!");
                        break;
                    }
                }

                FishAttr[][] deepCloneArray2 = new FishAttr[totalFishArray.Length][];
                for (int i = 0; i < totalFishArray.Length; i++)
                {
                    deepCloneArray2[i] = new FishAttr[totalFishArray[i].Length];
                    for (int j = 0; j < totalFishArray[i].Length; j++)
                    {
                        deepCloneArray2[i][j] = new FishAttr(totalFishArray[i][j]);
                    }
                }
                // Only a successful attempt reaches these assignments to connectPoints and
                // dataModel.
                this.connectPoints = connectPoints;
                dataModel.gridAttrPosArray = gridAttrPosArray;
                dataModel.totalFishGroupList = totalFishGroupList;
                dataModel.totalFishArray = totalFishArray;

                yield return null;

                fishGroupReady = true;
            }
        }
     
        /// <summary>
        /// Creates one slot array per FishGroupType, indexed by the enum value and sized by that
        /// type's count, plus a fill counter per type and an empty list that takes every group in
        /// placement order.
        /// </summary>
        private void SetupFishGroupAttrs(int _rotateNum, int _shiftNum, int _freeNum,int _lockNum, out FishGroupAttr[][] totalFishGroupArray, out int[] totalFishGroupArrayCounter, out List<FishGroupAttr> totalFishGroupList)
        {
            FishGroupAttr[] rotateFishGroupArray = new FishGroupAttr[_rotateNum];
            FishGroupAttr[] shiftFishGroupArray = new FishGroupAttr[_shiftNum];
            FishGroupAttr[] freeFishGroupArray = new FishGroupAttr[_freeNum];
            FishGroupAttr[] lockedFishGroupArray = new FishGroupAttr[_lockNum];

            totalFishGroupArray = new FishGroupAttr[Enum.GetValues(typeof(FishGroupType)).Length][];

            totalFishGroupArray[Convert.ToInt16(FishGroupType.free)] = freeFishGroupArray;
            totalFishGroupArray[Convert.ToInt16(FishGroupType.rotate)] = rotateFishGroupArray;
            totalFishGroupArray[Convert.ToInt16(FishGroupType.shift)] = shiftFishGroupArray;
            totalFishGroupArray[Convert.ToInt16(FishGroupType.locked)] = lockedFishGroupArray;

            totalFishGroupArrayCounter = new int[Enum.GetValues(typeof(FishGroupType)).Length];

            for (int i = 0; i < totalFishGroupArrayCounter.Length; i++)
            {
                totalFishGroupArrayCounter[i] = 0;
            }

            totalFishGroupList = new List<FishGroupAttr>();
        }

        /// <summary>
        /// Splits the cells into lists of those with 2, 3 and 4 neighbours. Cells with 1 neighbour,
        /// the ends of a single-row grid, are in none of the lists, so the caller falls back to the
        /// unused list for them.
        /// </summary>
        private void SetupConnectPointsGridList(List<GridAttr> _totalGridList, out List<GridAttr> gridListOf_2Points, out List<GridAttr> gridListOf_3Points, out List<GridAttr> gridListOf_4Points)
        {
            _totalGridList = _totalGridList.OrderBy(x => x.connectionPointsTotal).ToList();

            IEnumerable<GridAttr> _gridListOf_2Points = _totalGridList.Where(data => data.connectionPointsTotal == 2);
            IEnumerable<GridAttr> _gridListOf_3Points = _totalGridList.Where(data => data.connectionPointsTotal == 3);
            IEnumerable<GridAttr> _gridListOf_4Points = _totalGridList.Where(data => data.connectionPointsTotal == 4);
            gridListOf_2Points = new List<GridAttr>(_gridListOf_2Points);
            gridListOf_3Points = new List<GridAttr>(_gridListOf_3Points);
            gridListOf_4Points = new List<GridAttr>(_gridListOf_4Points);
        }

        /// <summary>
        /// Places one group on the cell at row, column. The cell moves from the unused list and the
        /// frontier to the used list, a random type with free slots is chosen, and a new
        /// FishGroupAttr with fishGroupIndex set to index, the placement order, goes into that
        /// type's slot array and the overall list. fishGroupIndex later selects the group's row in
        /// totalFishArray.
        /// </summary>
        private void FishGroupGenerate(GridAttr[,] gridAttrPosArray, int row, int column, int index, ref FishGroupAttr[][] totalFishGroupArray, ref int[] totalFishGroupArrayCounter, ref List<FishGroupAttr> totalFishGroupList, ref List<GridAttr> usedGridList, ref List<GridAttr> unusedGridList, ref List<GridAttr> surroundGridList)
        {
            GridAttr targetGrid = gridAttrPosArray[row, column];

            usedGridList.Add(targetGrid);

            int findIndex = -1;
            findIndex = unusedGridList.FindIndex(g => g.gridIndex == targetGrid.gridIndex);
            if (findIndex >= 0)
            {
                unusedGridList.RemoveAt(unusedGridList.FindIndex(g => g.gridIndex == targetGrid.gridIndex));
            }

            findIndex = surroundGridList.FindIndex(g => g.gridIndex == targetGrid.gridIndex);
            if (findIndex >= 0)
            {
                surroundGridList.RemoveAt(surroundGridList.FindIndex(g => g.gridIndex == targetGrid.gridIndex));
            }

            // Relies on totalFishGroup equalling the sum of the type counts, so at least one type
            // has a free slot for every placement.
            List<int> TypeIndexRandomPool = FishGroupTypeRandomPoolSetup(totalFishGroupArray, totalFishGroupArrayCounter);

            int randomTypeIndex = RandomFishGroupTypeAssign(TypeIndexRandomPool);

            FishGroupAttr fishGroupAttr = new FishGroupAttr();

            fishGroupAttr.belongingGridIndex = targetGrid.gridIndex;
            fishGroupAttr.fishGroupIndex = index;
            fishGroupAttr.fishGroupTypeIndex = randomTypeIndex;

            totalFishGroupArray[fishGroupAttr.fishGroupTypeIndex][totalFishGroupArrayCounter[fishGroupAttr.fishGroupTypeIndex]] = fishGroupAttr;
            totalFishGroupArrayCounter[fishGroupAttr.fishGroupTypeIndex]++;
            totalFishGroupList.Add(fishGroupAttr);
        }

        /// <summary>
        /// Lists the indices of types that were given slots and are not yet full.
        /// </summary>
        private List<int> FishGroupTypeRandomPoolSetup(FishGroupAttr[][] totalFishGroupArray, int[] totalFishGroupArrayCounter)
        {
            List<int> fishGroupTypeIndexPool = new List<int>();
            for (int j = 0; j < Enum.GetValues(typeof(FishGroupType)).Length; j++)
            {
                if (totalFishGroupArray[j].Length != 0 && totalFishGroupArrayCounter[j] < totalFishGroupArray[j].Length)
                {
                    fishGroupTypeIndexPool.Add(j);
                }
            }

            return fishGroupTypeIndexPool;
        }

        /// <summary>
        /// Picks uniformly among types, not among free slots: with one rotate slot and five free
        /// slots left, each type has a one-in-two chance.
        /// </summary>
        private int RandomFishGroupTypeAssign(List<int> _pool)
        {
            int r = UnityEngine.Random.Range(0, _pool.Count);
            return _pool[r];
        }

        /// <summary>
        /// Grows the frontier from one placed cell, then rescores all of it. A neighbour is added
        /// when it is in bounds, not used and not already listed. connectionPointsAffect is
        /// recounted for every frontier cell, not only the new ones, because older entries may now
        /// touch the latest group.
        /// </summary>
        private void FindSurroundGrids(int row, int column, ref GridAttr[,] gridAttrPosArray, ref List<GridAttr> usedGridList, ref List<GridAttr> surroundGridList)
        {
            for (int j = 0; j < Enum.GetValues(typeof(FishPosition)).Length; j++)
            {
                int newRowIndex = 0;
                int tempGridIndex = -1;

                switch (j)
                {
                    case (int)FishPosition.up:
                        newRowIndex = row - 1;
                        if (newRowIndex >= 0 && gridAttrPosArray[newRowIndex, column] != null)
                        {
                            tempGridIndex = gridAttrPosArray[newRowIndex, column].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0 && surroundGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0)
                            {
                                surroundGridList.Add(gridAttrPosArray[newRowIndex, column]);
                            }
                        }
                        break;
                    case (int)FishPosition.right:
                        int newColumnIndex = column + 1;
                        if (newColumnIndex <= (gridAttrPosArray.GetLength(1) - 1) && gridAttrPosArray[row, newColumnIndex] != null)
                        {
                            tempGridIndex = gridAttrPosArray[row, newColumnIndex].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0 && surroundGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0)
                            {
                                surroundGridList.Add(gridAttrPosArray[row, newColumnIndex]);
                            }
                        }
                        break;
                    case (int)FishPosition.bottom:
                        newRowIndex = row + 1;
                        if (newRowIndex <= (gridAttrPosArray.GetLength(0) - 1) && gridAttrPosArray[newRowIndex, column] != null)
                        {
                            tempGridIndex = gridAttrPosArray[newRowIndex, column].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0 && surroundGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0)
                            {
                                surroundGridList.Add(gridAttrPosArray[newRowIndex, column]);
                            }
                        }
                        break;
                    case (int)FishPosition.left:
                        newColumnIndex = column - 1;
                        if (newColumnIndex >= 0 && gridAttrPosArray[row, newColumnIndex] != null)
                        {
                            tempGridIndex = gridAttrPosArray[row, newColumnIndex].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0 && surroundGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0)
                            {
                                surroundGridList.Add(gridAttrPosArray[row, newColumnIndex]);
                            }
                        }
                        break;
                }

            }

            for (int j = 0; j < surroundGridList.Count; j++)
            {
                int affectPointTotal = 0;
                for (int k = 0; k < Enum.GetValues(typeof(FishPosition)).Length; k++)
                {
                    int newIndex = 0;
                    int grid_index = -1;

                    switch (k)
                    {
                        case (int)FishPosition.up:
                            newIndex = surroundGridList[j].gridRowPosIndex - 1;
                            if (newIndex >= 0)
                            {
                                grid_index = gridAttrPosArray[newIndex, surroundGridList[j].gridColumnPosIndex].gridIndex;
                                if (usedGridList.FindIndex(g => g.gridIndex == grid_index) >= 0)
                                {
                                    affectPointTotal++;
                                }
                            }
                            break;
                        case (int)FishPosition.right:
                            newIndex = surroundGridList[j].gridColumnPosIndex + 1;
                            if (newIndex <= (gridAttrPosArray.GetLength(1) - 1))
                            {
                                grid_index = gridAttrPosArray[surroundGridList[j].gridRowPosIndex, newIndex].gridIndex;
                                if (usedGridList.FindIndex(g => g.gridIndex == grid_index) >= 0)
                                {
                                    affectPointTotal++;
                                }
                            }
                            break;
                        case (int)FishPosition.bottom:
                            newIndex = surroundGridList[j].gridRowPosIndex + 1;
                            if (newIndex <= (gridAttrPosArray.GetLength(0) - 1))
                            {
                                grid_index = gridAttrPosArray[newIndex, surroundGridList[j].gridColumnPosIndex].gridIndex;
                                if (usedGridList.FindIndex(g => g.gridIndex == grid_index) >= 0)
                                {
                                    affectPointTotal++;
                                }
                            }
                            break;
                        case (int)FishPosition.left:
                            newIndex = surroundGridList[j].gridColumnPosIndex - 1;
                            if (newIndex >= 0)
                            {
                                grid_index = gridAttrPosArray[surroundGridList[j].gridRowPosIndex, newIndex].gridIndex;
                                if (usedGridList.FindIndex(g => g.gridIndex == grid_index) >= 0)
                                {
                                    affectPointTotal++;
                                }
                            }
                            break;
                    }
                }
                surroundGridList[j].connectionPointsAffect = affectPointTotal;
            }
        }

        /// <summary>
        /// Records a link between the cell at row, column and each of its used neighbours,
        /// advancing counter once per link. The cell is already in usedGridList but is never its
        /// own neighbour. Returns the next free slot in connectPoints.
        /// </summary>
        private int ConnectionPointsCheck(int row, int column, int counter, ref GridAttr[,] gridAttrPosArray, ref List<GridAttr> usedGridList, ref ConnectionPoint[] connectPoints)
        {
            for (int j = 0; j < Enum.GetValues(typeof(FishPosition)).Length; j++)
            {
                int tempGridIndex;
                int index = 0;

                switch (j)
                {
                    case (int)FishPosition.up:
                        index = row - 1;
                        if (index >= 0 && gridAttrPosArray[index, column] != null)
                        {
                            tempGridIndex = gridAttrPosArray[index, column].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) >= 0)
                            {
                                counter = SaveConnectionPoints(gridAttrPosArray[row, column], gridAttrPosArray[index, column], counter, ref connectPoints);
                            }
                        }
                        break;
                    case (int)FishPosition.right:
                        index = column + 1;
                        if (index <= (gridAttrPosArray.GetLength(1) - 1) && gridAttrPosArray[row, index] != null)
                        {
                            tempGridIndex = gridAttrPosArray[row, index].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) >= 0)
                            {
                                counter = SaveConnectionPoints(gridAttrPosArray[row, column], gridAttrPosArray[row, index], counter, ref connectPoints);
                            }
                        }
                        break;
                    case (int)FishPosition.bottom:
                        index = row + 1;
                        if (index <= (gridAttrPosArray.GetLength(0) - 1) && gridAttrPosArray[index, column] != null)
                        {
                            tempGridIndex = gridAttrPosArray[index, column].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) >= 0)
                            {
                                counter = SaveConnectionPoints(gridAttrPosArray[row, column], gridAttrPosArray[index, column], counter, ref connectPoints);
                            }
                        }
                        break;
                    case (int)FishPosition.left:
                        index = column - 1;
                        if (index >= 0 && gridAttrPosArray[row, index] != null)
                        {
                            tempGridIndex = gridAttrPosArray[row, index].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) >= 0)
                            {
                                counter = SaveConnectionPoints(gridAttrPosArray[row, column], gridAttrPosArray[row, index], counter, ref connectPoints);
                            }
                        }
                        break;
                }
            }

            return counter;
        }

        /// <summary>
        /// Writes one link into connectPoints[pointsCounter]: the grid indices of oldGrid and then
        /// newGrid, the side of oldGrid that faces newGrid, and the opposite side on newGrid. A
        /// pair in the same row gives right or left, any other pair gives bottom or up.
        /// </summary>
        private int SaveConnectionPoints(GridAttr oldGrid, GridAttr newGrid, int pointsCounter, ref ConnectionPoint[] connectPoints)
        {
            int oldIndex;
            int newIndex;
            bool newPoint = true;

            if ((newGrid.gridRowPosIndex - oldGrid.gridRowPosIndex) == 0)
            {
                if ((newGrid.gridColumnPosIndex - oldGrid.gridColumnPosIndex) > 0)//火伴在右侧
                {
                    oldIndex = (int)FishPosition.right;
                }
                else//火伴在左侧
                {
                    oldIndex = (int)FishPosition.left;
                }

            }
            else
            {
                if ((newGrid.gridRowPosIndex - oldGrid.gridRowPosIndex) > 0)//火伴在下方
                {
                    oldIndex = (int)FishPosition.bottom;
                }
                else//火伴在上方
                {
                    oldIndex = (int)FishPosition.up;
                }

            }

            // The opposite side is found by adding two modulo four, which needs FishPosition to
            // list the four sides in order around the cell, so that up and bottom, and right and
            // left, are two apart.
            newIndex = (oldIndex + 2) % 4;

            if (newPoint)
            {
                connectPoints[pointsCounter].gridIndex[0] = oldGrid.gridIndex;
                connectPoints[pointsCounter].gridIndex[1] = newGrid.gridIndex;
                connectPoints[pointsCounter].fishIndex[0] = oldIndex;
                connectPoints[pointsCounter].fishIndex[1] = newIndex;
                pointsCounter++;
            }

            return pointsCounter;
        }

        /// <summary>
        /// Shrinks the cells and group views of grids with more than three rows, by 0.15 for each
        /// row from the fourth to the sixth. Four rows give 0.85, five give 0.7 (cells become 227.5
        /// by 227.5), and six or more give 0.55.
        /// </summary>
        private void ScaleResizing()
        {
            int row = 0; int column = 0;
            row = gridPresenter.gridPosArray.GetLength(0);
            column = gridPresenter.gridPosArray.GetLength(1);
            float fishGroupScale = 1.0f;

            if (row > 3)
            {
                for (int i = 3; i < row; i++)
                {
                    if (i <= 5)
                    {
                        fishGroupScale -= 0.15f;
                    }
                }
            }

            gridLayout.cellSize = new Vector2(gridDefaultCellSize.x * fishGroupScale, gridDefaultCellSize.y * fishGroupScale);

            for (int i = 0; i < gridPresenter.usedGridList.Count; i++)
            {
                gridPresenter.usedGridList[i].fishGroupView.GetComponent<RectTransform>().localScale = new Vector3(fishGroupScale, fishGroupScale, 1f);
            }
        }

        /// <summary>
        /// Gives each group four fish slots indexed by side, and fills both ends of every link with
        /// a matching pair: one random color from colorPoolNum for both, pattern 1 or 2 on the
        /// first end and fishPresenter.fishType.Length minus that on the second. Groups are found
        /// by belongingGridIndex, and their fishGroupIndex selects the row; sides without a link
        /// stay null for IdleFishSetup.
        /// </summary>
        private void AnswerGenerate(ConnectionPoint[] connectPoints, List<FishGroupAttr> totalFishGroupList, out FishAttr[][] totalFishArray)
        {
            List<FishAttr> tempFishList = new List<FishAttr>();
           
            totalFishArray = new FishAttr[totalFishGroupList.Count][];

            for (int i = 0; i < totalFishGroupList.Count; i++)
            {
                totalFishArray[i] = new FishAttr[4];
            }

            for (int i = 0; i < connectPoints.Length; i++)
            {
                // Unity's integer Random.Range excludes its upper bound, so this yields 1 or 2.
                int patternId = UnityEngine.Random.Range(1, 3);
                int complementaryPatternId = fishPresenter.fishType.Length - patternId;
                int colorPoolRange = dataModel.colorPoolNum;
                int colorId = UnityEngine.Random.Range(0, colorPoolRange);

                FishAttr fishAttr1 = new FishAttr();
                fishAttr1.patternId = patternId;
                fishAttr1.colorId = colorId;

                int gridIndex = connectPoints[i].gridIndex[0];
                int index = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex).fishGroupIndex;
                totalFishArray[index][connectPoints[i].fishIndex[0]] = new FishAttr(fishAttr1);

                FishAttr fishAttr2 = new FishAttr();
                fishAttr2.patternId = complementaryPatternId;
                fishAttr2.colorId = colorId;

                int gridIndex2 = connectPoints[i].gridIndex[1];
                int index2 = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex2).fishGroupIndex;
                totalFishArray[index2][connectPoints[i].fishIndex[1]] = new FishAttr(fishAttr2);
            }
        }

        /// <summary>
        /// Gives every empty side of every placed group a random fish with pattern 1 or 2 and any
        /// color from the pool; sides already set by AnswerGenerate are kept.
        /// </summary>
        private void IdleFishSetup(List<GridAttr> usedGridList, List<FishGroupAttr> totalFishGroupList, ref FishAttr[][] totalFishArray)
        {
            for (int i = 0; i < usedGridList.Count; i++)
            {
                int gridIndex = usedGridList[i].gridIndex;
                int index = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex).fishGroupIndex;
                
                for (int j = 0; j < Enum.GetValues(typeof(FishPosition)).Length; j++)
                {
                    FishAttr temp;
                    temp = totalFishArray[index][j];
                    if (temp == null)
                    {
                        int patternId = UnityEngine.Random.Range(1, 3);
                        int colorId = UnityEngine.Random.Range(0, dataModel.colorPoolNum);

                        FishAttr fishAttr = new FishAttr();
                        fishAttr.patternId = patternId;
                        fishAttr.colorId = colorId;
                        totalFishArray[index][j] = fishAttr;
                    }
                }
            }
        }

        /// <summary>
        /// Scrambles the solved layout. The fish of each rotate and free group are turned one to
        /// three steps, then shift and free groups trade belongingGridIndex in a series of random
        /// pairwise swaps. Locked groups are left alone, and CheckIsQuestionReady tests the result.
        /// </summary>
        private bool ChangeAnswerToQuestion(ref FishGroupAttr[][] totalFishGroupArray, ref FishAttr[][] totalFishArray, ref ConnectionPoint[] connectPoints, List<FishGroupAttr> totalFishGroupList)
        {
            int randomizer;
            int typeIndex;

            typeIndex = Convert.ToInt16(FishGroupType.rotate);
            for (int i = 0; i < totalFishGroupArray[typeIndex].Length; i++)
            {
                int index = totalFishGroupArray[typeIndex][i].fishGroupIndex;
                // With four FishPosition values this gives 1 to 3 turns, so one pass never brings
                // a group back to the arrangement it started the pass with.
                randomizer = UnityEngine.Random.Range(1, Enum.GetValues(typeof(FishPosition)).Length);

                for (int j = 0; j < randomizer; j++)
                {
                    totalFishArray[index] = RotateFishAttrArray(totalFishArray[index]);
                }
            }

            typeIndex = Convert.ToInt16(FishGroupType.free);
            for (int i = 0; i < totalFishGroupArray[typeIndex].Length; i++)
            {
                int index = totalFishGroupArray[typeIndex][i].fishGroupIndex;
                randomizer = UnityEngine.Random.Range(1, Enum.GetValues(typeof(FishPosition)).Length);
                for (int j = 0; j < randomizer; j++)
                {
                    totalFishArray[index] = RotateFishAttrArray(totalFishArray[index]);
                }
            }

            int newArrayIndex = 0;

            int _shiftNum = totalFishGroupArray[Convert.ToInt16(FishGroupType.shift)].Length;
            int _freeNum = totalFishGroupArray[Convert.ToInt16(FishGroupType.free)].Length;
            FishGroupAttr[] tempSumArray = new FishGroupAttr[_shiftNum + _freeNum];

            for (int i = 0; i < _shiftNum; i++)
            {
                tempSumArray[newArrayIndex] = totalFishGroupArray[Convert.ToInt16(FishGroupType.shift)][i];
                newArrayIndex++;
            }

            for (int i = 0; i < _freeNum; i++)
            {
                tempSumArray[newArrayIndex] = totalFishGroupArray[Convert.ToInt16(FishGroupType.free)][i];
                newArrayIndex++;
            }

            // For n movable groups the swap count is between n+1 and 2n; for example, 3 groups get
            // 4 to 6 swaps. With one group or none no swap is made, because the two picked indices
            // must differ.
            int shuffleLoopCounter = UnityEngine.Random.Range(_shiftNum + _freeNum + 1, (_shiftNum + _freeNum) * 2 + 1);

            if ((_shiftNum + _freeNum) > 1)
            {
                for (int i = 0; i < shuffleLoopCounter; i++)
                {
                    int destinationIndex = UnityEngine.Random.Range(0, tempSumArray.Length);
                    int draggingIndex;
                    do
                    {
                        draggingIndex = UnityEngine.Random.Range(0, tempSumArray.Length);
                    } while (draggingIndex == destinationIndex);

                    SwitchFishGroupAttrPos(ref tempSumArray[destinationIndex], ref tempSumArray[draggingIndex]);
                }
            }

            return CheckIsQuestionReady(ref connectPoints, totalFishGroupList, totalFishArray);
        }

        /// <summary>
        /// Shifts the array one place left in place, the first element moving to the end, and
        /// returns the same array: [a, b, c, d] becomes [b, c, d, a]. A null array is returned
        /// unchanged.
        /// </summary>
        private FishAttr[] RotateFishAttrArray(FishAttr[] fishArray)
        {
            if (fishArray != null)
            {

                FishAttr temp;
                temp = fishArray[0];
                for (int i = 0; i < (fishArray.Length - 1); i++)
                {
                    fishArray[i] = fishArray[i + 1];
                }
                fishArray[fishArray.Length - 1] = temp;
            }

            return fishArray;
        }

        /// <summary>
        /// Exchanges the two groups' grid indices; their other fields stay as they are.
        /// </summary>
        private void SwitchFishGroupAttrPos(ref FishGroupAttr draggingGroup, ref FishGroupAttr destinationGroup)
        {
            int draggingGroupIndex = draggingGroup.belongingGridIndex;
            int destinationGroupIndex = destinationGroup.belongingGridIndex;

            draggingGroup.belongingGridIndex = destinationGroupIndex;
            destinationGroup.belongingGridIndex = draggingGroupIndex;
        }

        /// <summary>
        /// Recomputes isMatch for every link from the generated fish (same color and different
        /// pattern). The second loop stops at the first unmatched link and returns true, so false
        /// comes back only when every link still matches, that is, when the scramble left the
        /// puzzle solved. An empty link array returns true.
        /// </summary>
        bool CheckIsQuestionReady(ref ConnectionPoint[] connectPoints, List<FishGroupAttr> totalFishGroupList, FishAttr[][] totalFishArray)
        {
            for (int i = 0; i < connectPoints.Length; i++)
            {
                int firstIndex = 0;
                int secondIndex = 1;
                bool colorMatch = false;
                bool differentPattern = false;

                int gridIndex0 = connectPoints[i].gridIndex[firstIndex];
                int gridIndex1 = connectPoints[i].gridIndex[secondIndex];

                int targetGroup0 = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex0).fishGroupIndex;
                int targetGroup1 = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex1).fishGroupIndex;

                FishAttr fishPiece1 = totalFishArray[targetGroup0][connectPoints[i].fishIndex[firstIndex]];
                FishAttr fishPiece2 = totalFishArray[targetGroup1][connectPoints[i].fishIndex[secondIndex]];

                if (fishPiece1.colorId == fishPiece2.colorId)
                {
                    colorMatch = true;
                }
                if (fishPiece1.patternId != fishPiece2.patternId)
                {
                    differentPattern = true;
                }

                if (colorMatch && differentPattern)
                {
                    connectPoints[i].isMatch = true;
                }
                else
                {
                    connectPoints[i].isMatch = false;
                }
            }

            for (int i = 0; i < connectPoints.Length; i++)
            {
                if (connectPoints[i].isMatch)
                {
                    if (i == connectPoints.Length - 1)
                    {
                        Debug.Log("The question is not ready and need to reset");
                        return false;
                    }
                }
                else
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the views for the generated question. Grid views are made row-major, and each
        /// link's gridPair is pointed at the views for its two grid indices. Each FishGroupAttr
        /// gets a group view on the grid at its belongingGridIndex, with its fish filled from
        /// totalFishArray by fishGroupIndex. The rest are listed as unused grids, and links that
        /// already match start with their match animation playing.
        /// </summary>
        private void InstantiateQuestion()
        {
            gridPresenter.InitGridList();

            gridPresenter.CreateGridPosArray(dataModel.gridRowNum, dataModel.gridColumnNum);

            // The column count makes the GridLayoutGroup wrap after each row, so the views sit in
            // the same row-major order as gridIndex.
            gridLayout.constraintCount = dataModel.gridColumnNum;

            for (int i = 0; i < dataModel.gridRowNum; i++)
            {
                for (int j = 0; j < dataModel.gridColumnNum; j++)
                {
                    gridPresenter.CreateGrid(dataModel.gridAttrPosArray[i, j], gridLayout.gameObject.transform);
                    gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[i, j]);
                    for (int k = 0; k < connectPoints.Length; k++)
                    {
                        if (connectPoints[k].gridIndex[0] == dataModel.gridAttrPosArray[i, j].gridIndex)
                        {
                            connectPoints[k].gridPair[0] = gridPresenter.gridPosArray[i, j];
                        }
                        if (connectPoints[k].gridIndex[1] == dataModel.gridAttrPosArray[i, j].gridIndex)
                        {
                            connectPoints[k].gridPair[1] = gridPresenter.gridPosArray[i, j];
                        }
                    }
                }
            }


            fishGroupPresenter.SetupFishGroupArrays(rotateNum, shiftNum, freeNum,lockedNum);

            for (int i = 0; i < dataModel.totalFishGroupList.Count; i++)
            {
                int belongingGridIndex = dataModel.totalFishGroupList[i].belongingGridIndex;

                // The view is found by gridIndex. gridPresenter.usedGridList receives the grids in
                // group order, and ScaleResizing and EndDrag later walk that list.
                GridView targetGrid = gridPresenter.totalGridList.Find(g => g.attr.gridIndex == belongingGridIndex);
                fishGroupPresenter.CreateFishGroup(dataModel.totalFishGroupList[i], targetGrid);
                gridPresenter.usedGridList.Add(targetGrid);

                int fishGroupIndex = dataModel.totalFishGroupList[i].fishGroupIndex;

                FishAttr[] fishAttrArr = dataModel.totalFishArray[fishGroupIndex];
                for (int j = 0; j < fishAttrArr.Length; j++)
                {
                    fishPresenter.SetupFish(targetGrid.fishGroupView.fish[j], fishAttrArr[j]);
                }
            }

            for (int i = 0; i < gridPresenter.totalGridList.Count; i++)
            {
                if (!gridPresenter.usedGridList.Contains(gridPresenter.totalGridList[i]))
                {
                    gridPresenter.unusedGridList.Add(gridPresenter.totalGridList[i]);
                }
            }

            for (int i = 0; i < gridPresenter.unusedGridList.Count; i++)
            {
                // Unused grids keep their place in the layout, but the Image on their first child
                // is switched off.
                gridPresenter.unusedGridList[i].transform.GetChild(0).GetComponent<Image>().enabled = false;
            }

            for (int i = 0; i < connectPoints.Length; i++)
            {
                if (connectPoints[i].isMatch)
                {
                    for (int j = 0; j < connectPoints[i].gridIndex.Length; j++)
                    {
                        int fishPos = connectPoints[i].fishIndex[j];
                        connectPoints[i].gridPair[j].fishGroupView.fish[fishPos].PlayMatchAnim(true);
                    }
                }
            }
        }

        /// <summary>
        /// Handles pointer-down and pointer-up on fish groups. A down stores the touch start and
        /// reactionTime. An up from the same group that was not a drag counts as a tap: it turns
        /// rotate and free groups, while other types are logged as a click error, shaken and given
        /// the incorrect sound. A second down while one is held is ignored, and with game input off
        /// the event is logged as invalid.
        /// </summary>
        public void TapDetect(bool touching, FishGroupView fishGroup, PointerEventData _data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                if (touching && isTouching)
                {
                    return;
                }
                isTouching = touching;
                if (touching)
                {
                    // reactionTime is the gap since the previous action ended; the click, drag and
                    // error records of this touch store it.
                    reactionTime = GameGM.instance.GetUnscaledGameTime() - lastReactTime;
                    touchingFishGroup = fishGroup;
                    fishGroup.startTouchTime = GameGM.instance.GetUnscaledGameTime();
                    fishGroup.startTouchPos = Camera.main.ScreenToWorldPoint(_data.position);
                    fishGroup.startGridIndex = fishGroup.attr.belongingGridIndex;
                }
                else if(touchingFishGroup == fishGroup)
                {
                    // Any up from the touched group resets the reaction clock, whether the touch
                    // was a tap or a drag.
                    lastReactTime = GameGM.instance.GetUnscaledGameTime();
                    if (!isDragging)
                    {
                        // The match animations on this group's links are switched off before it
                        // turns; AnswerCheck switches the current matches back on afterwards.
                        if (fishGroup.GetFishGroupType() == FishGroupType.rotate || fishGroup.GetFishGroupType() == FishGroupType.free)
                        {
                            recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, fishGroup.startTouchTime, GameGM.instance.GetUnscaledGameTime(), reactionTime, fishGroup.attr.fishGroupIndex, fishGroup.startGridIndex, fishGroup.attr.belongingGridIndex, fishGroup.startTouchPos, Camera.main.ScreenToWorldPoint(_data.position));
                            ResetMatchedFishAnim(fishGroup);
                            fishGroup.DropAnim();
                            StartCoroutine(RotateAction(fishGroup));
                        }
                        else
                        {
                            recordModel.SaveClickError(dataModel.currentStage, dataModel.currentQuestion, fishGroup.startTouchTime, GameGM.instance.GetUnscaledGameTime(), reactionTime, fishGroup.attr.fishGroupIndex, fishGroup.startGridIndex, fishGroup.attr.belongingGridIndex, fishGroup.startTouchPos, Camera.main.ScreenToWorldPoint(_data.position));
                            fishGroup.WrongActionAnim();
                            GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);

                        }

                    }
                    touchingFishGroup = null;

                }
            }
            else
            {
                InvalidGameInputReceive(_data);
            }
        }

        /// <summary>
        /// Closes game input while the rotation animation plays, then checks the answer and opens
        /// input again. It reads touchingFishGroup, which TapDetect clears only after
        /// StartCoroutine returns; a started coroutine runs up to its first yield at once, so the
        /// listener is attached and the rotation is started before the field is cleared.
        /// </summary>
        private IEnumerator RotateAction(FishGroupView _view)
        {
            DisableInput(InputGroupType.game);
            bool animEnd = false;
            touchingFishGroup.onAfterAnim.RemoveAllListeners();
            touchingFishGroup.onAfterAnim.AddListener(() =>
            {
                animEnd = true;
            });
            touchingFishGroup.Rotate(true);
            GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);
            GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.pressObjectSound);
            yield return new WaitUntil(() => animEnd);
            AnswerCheck(_view);
            EnableInput(InputGroupType.game);
        }

        /// <summary>
        /// At the start of a drag, groups that are neither shift nor free are logged as a drag
        /// error and shaken. Movable groups record the drag start, switch off the GridLayoutGroup
        /// so it stops placing the dragged view, and become the last child of the grid container so
        /// they draw over the others. parentToReturn keeps the original grid so EndDragAction can
        /// restore it.
        /// </summary>
        private void CheckCanBeginDrag(PointerEventData _data, FishGroupView fishGroup)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                if (fishGroup.GetFishGroupType() != FishGroupType.shift && fishGroup.GetFishGroupType() != FishGroupType.free)
                {
                    recordModel.SaveDragError(dataModel.currentStage, dataModel.currentQuestion, fishGroup.startTouchTime, GameGM.instance.GetUnscaledGameTime(), reactionTime, fishGroup.attr.fishGroupIndex, fishGroup.startGridIndex, fishGroup.attr.belongingGridIndex, fishGroup.startTouchPos, Camera.main.ScreenToWorldPoint(_data.position));
                    fishGroup.WrongActionAnim();
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                }
                else
                {
                    recordModel.SaveStartDrag(dataModel.currentStage, dataModel.currentQuestion, fishGroup.startTouchTime, fishGroup.startTouchPos, reactionTime, fishGroup.attr.fishGroupIndex, fishGroup.attr.belongingGridIndex);
                    fishGroup.BeginDragAnim();
                    gridLayout.enabled = false;
                    fishGroup.parentToReturn = fishGroup.transform.parent;
                    fishGroup.transform.SetParent(gridLayout.transform);
                    fishGroup.transform.SetAsLastSibling();
                    ResetMatchedFishAnim(fishGroup);
                }
            }
        }

        /// <summary>
        /// Marks a drag in progress; for movable groups it also moves the view with the pointer and
        /// logs the position on every drag event.
        /// </summary>
        private void CheckCanDrag(PointerEventData _data, FishGroupView fishGroup)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                isDragging = true;
                if (fishGroup.GetFishGroupType() == FishGroupType.shift || fishGroup.GetFishGroupType() == FishGroupType.free)
                {
                    tempDragData = _data;
                    fishGroup.Drag(_data);
                    recordModel.SaveDragging(dataModel.currentStage, dataModel.currentQuestion, fishGroup.attr.fishGroupIndex, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(_data.position));
                }
            }
        }

        /// <summary>
        /// On release, finds the used grid whose position is nearest the dragged group in viewport
        /// coordinates. If it is farther than half the group's scaled width as a share of the
        /// common UI width, or it is the group's own grid, the group goes back; otherwise
        /// EndDragAction tries that grid's group. Example: width 325 at scale 0.85 on a 1080-wide
        /// canvas gives 138.1 / 1080, about 0.128.
        /// </summary>
        private void EndDrag(PointerEventData _data, FishGroupView currentFishGroup, RectTransform _rect)
        {
            isDragging = false;
            if (currentFishGroup.GetFishGroupType() == FishGroupType.shift || currentFishGroup.GetFishGroupType() == FishGroupType.free)
            {
                float fishGroupRange = _rect.sizeDelta.x * currentFishGroup.transform.localScale.x / 2;
                float relativeFishGroupRange = fishGroupRange / GameGM.instance.commonUI.GetComponent<RectTransform>().sizeDelta.x;
                GridView closestGrid = new GridView();
                float minDistance = -1;

                // minDistance is taken from the current best in each pass, so it ends as the
                // smallest distance found. With a single used grid it stays at -1, and the range
                // test does not send the group back.
                for (int i = 0; i < gridPresenter.usedGridList.Count; i++)
                {
                    if (i == 0)
                    {
                        closestGrid = gridPresenter.usedGridList[0];
                    }
                    else
                    {
                        Vector2 temp1 = Camera.main.WorldToViewportPoint(closestGrid.transform.position);
                        Vector2 temp2 = Camera.main.WorldToViewportPoint(currentFishGroup.transform.position);
                        Vector2 temp3 = Camera.main.WorldToViewportPoint(gridPresenter.usedGridList[i].transform.position);
                        minDistance = Vector2.Distance(temp1, temp2);
                        float _minDistance = Vector2.Distance(temp3, temp2);

                        if (_minDistance < minDistance)
                        {
                            closestGrid = gridPresenter.usedGridList[i];
                            minDistance = _minDistance;
                        }
                    }
                }

                if (minDistance > relativeFishGroupRange)
                {
                    EndDragAction(_data, currentFishGroup, null);
                }
                else if (closestGrid.fishGroupView == currentFishGroup)
                {
                    EndDragAction(_data, currentFishGroup, null);
                }
                else
                {
                    EndDragAction(_data, currentFishGroup, closestGrid.fishGroupView);
                }
            }
            else
            {
                currentFishGroup.DropAnim();
            }
        }

        /// <summary>
        /// Puts the view back under its original parent and re-enables the layout, then swaps with
        /// a movable destination. A fixed destination is logged as a blocked end-drag and shaken
        /// while the dragged group returns, and no destination sends the group back with an
        /// ordinary end-drag record.
        /// </summary>
        private void EndDragAction(PointerEventData _data, FishGroupView dragging, FishGroupView destination)
        {
            dragging.transform.SetParent(dragging.parentToReturn);
            gridLayout.enabled = true;

            if (destination != null)
            {
                if (destination.GetFishGroupType() == FishGroupType.shift || destination.GetFishGroupType() == FishGroupType.free)
                {
                    SwitchFishGroupPos(dragging, destination, _data);
                }
                else
                {
                   
                    Vector3 position = Camera.main.ScreenToWorldPoint(_data.position);
                    // This record names the blocked destination grid and passes true as its last
                    // argument; the other end-drag records pass false.
                    recordModel.SaveEndDrag(dataModel.currentStage, dataModel.currentQuestion, dragging.attr.fishGroupIndex, GameGM.instance.GetUnscaledGameTime(), destination.GetBelongingGridIndex(),position,true);
                    
                    BackToOriginalGrid(_data, dragging,false);
                    destination.WrongActionAnim();
                }
            }
            else
            {
                BackToOriginalGrid(_data, dragging, true);
            }
        }

        /// <summary>
        /// Moves the group to the grid at its belongingGridIndex, which works because
        /// gridPresenter.totalGridList is filled row-major like gridIndex. With game input on,
        /// Shift gets true and the drop animation and sound play; otherwise Shift gets false and
        /// neither plays. AnswerCheck then runs, so the match animations come back.
        /// </summary>
        private void BackToOriginalGrid(PointerEventData _data, FishGroupView draggingGroup,bool saveEndDragRecord)
        {
            Vector3 position = Camera.main.ScreenToWorldPoint(_data.position);
            if (CheckInputEnabled(InputGroupType.game))
            {
                draggingGroup.Shift(gridPresenter.totalGridList[draggingGroup.GetBelongingGridIndex()], true);
                draggingGroup.DropAnim();
                GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.dragEndSound);
            }
            else
            {
                draggingGroup.Shift(gridPresenter.totalGridList[draggingGroup.GetBelongingGridIndex()], false);
            }
          
            Debug.Log("Record End Drag Time: " + GameGM.instance.GetUnscaledGameTime());
            if (saveEndDragRecord)
            {
                recordModel.SaveEndDrag(dataModel.currentStage, dataModel.currentQuestion, draggingGroup.attr.fishGroupIndex, GameGM.instance.GetUnscaledGameTime(), draggingGroup.GetBelongingGridIndex(), position,false);
            }
            AnswerCheck(draggingGroup);
        }

        /// <summary>
        /// Swaps two movable groups between their grids. Each grid view is updated to hold the
        /// other group, the destination group moves to the dragged group's grid, and then the
        /// dragged group moves to the destination grid. The end-drag record stores the destination
        /// grid index, and AnswerCheck refreshes both groups' match animations.
        /// </summary>
        private void SwitchFishGroupPos(FishGroupView draggingGroup, FishGroupView destinationGroup, PointerEventData _data = null)
        {
            int draggingGroupIndex = draggingGroup.GetBelongingGridIndex();
            int destinationGroupIndex = destinationGroup.GetBelongingGridIndex();

            ResetMatchedFishAnim(destinationGroup);
            gridPresenter.totalGridList[draggingGroupIndex].FishGroupUpdate(destinationGroup);
            destinationGroup.Shift(gridPresenter.totalGridList[draggingGroupIndex], false);
            gridPresenter.totalGridList[destinationGroupIndex].FishGroupUpdate(draggingGroup);

            if (CheckInputEnabled(InputGroupType.game))
            {
                draggingGroup.Shift(gridPresenter.totalGridList[destinationGroupIndex], true);
                draggingGroup.DropAnim();
                GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.dragEndSound);
            }
            else
            {
                draggingGroup.Shift(gridPresenter.totalGridList[destinationGroupIndex], false);
            }
            recordModel.SaveEndDrag(dataModel.currentStage, dataModel.currentQuestion, draggingGroup.attr.fishGroupIndex, GameGM.instance.GetUnscaledGameTime(), destinationGroupIndex, Camera.main.ScreenToWorldPoint(_data.position), false);
            AnswerCheck(destinationGroup, draggingGroup);
        }

        /// <summary>
        /// Switches off the match animation on both fish of every currently matched link that
        /// touches this group's grid; the other end of the link is found as (j + 1) % 2.
        /// </summary>
        private void ResetMatchedFishAnim(FishGroupView _view)
        {
            for (int i = 0; i < connectPoints.Length; i++)
            {
                if (connectPoints[i].isMatch)
                {
                    for (int j = 0; j < connectPoints[i].gridIndex.Length; j++)
                    {
                        if (connectPoints[i].gridIndex[j] == _view.attr.belongingGridIndex)
                        {
                            int index = (j + 1) % connectPoints[i].gridIndex.Length;

                            int pairAIndex = connectPoints[i].fishIndex[index];
                            int pairBIndex = connectPoints[i].fishIndex[j];

                            connectPoints[i].gridPair[index].fishGroupView.fish[pairAIndex].PlayMatchAnim(false);
                            connectPoints[i].gridPair[j].fishGroupView.fish[pairBIndex].PlayMatchAnim(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of ResetMatchedFishAnim that switches the animation on. It relies on isMatch
        /// having just been refreshed by CountMatchedConnectPoints.
        /// </summary>
        private void SetMatchedFishAnim(FishGroupView _view)
        {
            for (int i = 0; i < connectPoints.Length; i++)
            {
                if (connectPoints[i].isMatch)
                {
                    for (int j = 0; j < connectPoints[i].gridIndex.Length; j++)
                    {
                        if (connectPoints[i].gridIndex[j] == _view.attr.belongingGridIndex)
                        {
                            int index = (j + 1) % connectPoints[i].gridIndex.Length;

                            int pairAIndex = connectPoints[i].fishIndex[index];
                            int pairBIndex = connectPoints[i].fishIndex[j];

                            connectPoints[i].gridPair[j].fishGroupView.fish[pairBIndex].PlayMatchAnim(true);
                            connectPoints[i].gridPair[index].fishGroupView.fish[pairAIndex].PlayMatchAnim(true);
                        }
                    }
                }
            }
        }

        private void InvalidDragExecution(PointerEventData data)
        {
        }

        /// <summary>
        /// Runs the answer check as a coroutine; calling it with no views marks a timeout check,
        /// which always ends the question.
        /// </summary>
        private void AnswerCheck(FishGroupView _view = null, FishGroupView _view2 = null)
        {
            if (isDragging)
            {
                InvalidDragExecution(tempDragData);
            }
            StartCoroutine(_AnswerCheck(_view, _view2));
        }

        /// <summary>
        /// Recounts the matched links from the live fish views and replays the match animations for
        /// the moved groups. The question ends when every link matches, or when no view was passed
        /// (a timeout): input closes, the matched links are scored, and after 1.5 s QuestionEnd
        /// runs with true for a full match or null for a timeout.
        /// </summary>
        private IEnumerator _AnswerCheck(FishGroupView _view = null, FishGroupView _view2 = null)
        {
            yield return StartCoroutine(base.CheckAnswer());
            int matchCount = CountMatchedConnectPoints();

            if (_view != null)
            {
                SetMatchedFishAnim(_view);
            }
            if (_view2 != null)
            {
                SetMatchedFishAnim(_view2);
            }

            //Single check when player set the fish-group pair matched or when player input anything when all the pairs are matched 
            if (matchCount == connectPoints.Length || _view == null)
            {
                DisableInput(InputGroupType.game);
                DisableInput(InputGroupType.hud);

                if (matchCount == connectPoints.Length)
                {
                    // The timer stops here only on a full match; on a timeout QuestionTimerControl
                    // has already stopped it.
                    StopQuestionTimer();
                    dataModel.correctQuestion++;
                }

                // On a timeout, partial matches still count toward totalCorrectPairs and the
                // score.
                dataModel.totalCorrectPairs = dataModel.totalCorrectPairs + matchCount;

                ScoreCalculation(matchCount, questionTimer);

                if (matchCount == connectPoints.Length)
                {
                    GameGM.instance.commonUI.AnswerCorrect(0, true);
                }

                // The HUD question number is one-based: after question index 0 it shows 1.
                GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

                yield return new WaitForSeconds(1.5f);

                if (matchCount == connectPoints.Length)
                {
                    StartCoroutine(QuestionEnd(true));
                }
                else if (_view == null)
                {
                    StartCoroutine(QuestionEnd(null));
                }
            }
        }

        /// <summary>
        /// Compares the colorId of the fish at the two ends of link currentConnectPointPair,
        /// reached through gridPair and fishIndex; positions 0 and 1 name the two ends.
        /// </summary>
        bool CheckColorMatch(int currentConnectPointPair, int firstConnectPointPos, int secondConnectPointPos)
        {
            if (connectPoints[currentConnectPointPair].gridPair[firstConnectPointPos].fishGroupView.fish[connectPoints[currentConnectPointPair].fishIndex[firstConnectPointPos]].attr.colorId == connectPoints[currentConnectPointPair].gridPair[secondConnectPointPos].fishGroupView.fish[connectPoints[currentConnectPointPair].fishIndex[secondConnectPointPos]].attr.colorId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same lookup as CheckColorMatch, true when the two pattern ids differ.
        /// </summary>
        bool CheckDifferentPattern(int currentConnectPointPair, int firstConnectPointPos, int secondConnectPointPos)
        {
            if (connectPoints[currentConnectPointPair].gridPair[firstConnectPointPos].fishGroupView.fish[connectPoints[currentConnectPointPair].fishIndex[firstConnectPointPos]].attr.patternId != connectPoints[currentConnectPointPair].gridPair[secondConnectPointPos].fishGroupView.fish[connectPoints[currentConnectPointPair].fishIndex[secondConnectPointPos]].attr.patternId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A link matches when its two facing fish share a color and differ in pattern. isMatch is
        /// updated for every link, and the matches are counted.
        /// </summary>
        private int CountMatchedConnectPoints()
        {
            int counter = 0;
            for (int i = 0; i < connectPoints.Length; i++)
            {
                int firstConnectPointPos = 0;
                int secondConnectPointPos = 1;

                if (CheckColorMatch(i, firstConnectPointPos, secondConnectPointPos) && CheckDifferentPattern(i, firstConnectPointPos, secondConnectPointPos))
                {
                    connectPoints[i].isMatch = true;
                    counter++;
                }
                else
                {
                    connectPoints[i].isMatch = false;
                }
            }
            return counter;
        }

        /// <summary>
        /// Timeout path: AnswerCheck with no views always ends the question.
        /// </summary>
        private void TimesUp()
        {
            this.AnswerCheck();
        }

        /// <summary>
        /// Clears the board after the disappear animations, records the result, then after one
        /// second sets up the next question or ends the game. true plays the correct-answer
        /// disappear variant; null (a timeout) plays the other variant and is stored as null. With
        /// totalQuestion 5, indexes 0 to 4 are played and the game ends after index 4.
        /// </summary>
        private IEnumerator QuestionEnd(bool? isCorrect)
        {
            yield return StartCoroutine(base.QuestionEnd());

            bool finishFishGroupAnim = false, finishFishAnim = false;

            fishGroupPresenter.onFishGroupsDisappearEnd.RemoveAllListeners();
            fishGroupPresenter.onFishGroupsDisappearEnd.AddListener(()=>
            {
                finishFishGroupAnim = true;
            });
            fishGroupPresenter.onFishDisappearEnd.RemoveAllListeners();
            fishGroupPresenter.onFishDisappearEnd.AddListener(() =>
            {
                finishFishAnim = true;
            });
            if (isCorrect != null && isCorrect == true)
            {
                fishGroupPresenter.DisappearAllFishGroups(true);
            }
            else
            {
                fishGroupPresenter.DisappearAllFishGroups(false);
            }
            GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.fishDisappearSound);
            // Waits for both presenter events, whose listeners were added before
            // DisappearAllFishGroups was called, so neither event is missed.
            yield return new WaitUntil(()=> { return finishFishGroupAnim && finishFishAnim; });

            SceneClear();

            recordModel.SaveEndQuestionResult(dataModel.currentStage, dataModel.currentQuestion, isCorrect);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

            yield return new WaitForSeconds(1f);

            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup(false));
            }
            else
            {
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameCommonUI.GameEndState.complete);
            }
        }

        /// <summary>
        /// Destroys every child of the grid container, the grids and any group view parented there.
        /// Unity's Destroy takes effect at the end of the frame, so childCount and the child
        /// indices stay valid during the loop.
        /// </summary>
        private void SceneClear()
        {
            for (int i = 0; i < gridLayout.transform.childCount; i++)
            {
                Destroy(gridLayout.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Public entry for an idle timeout. It ends the game with the idleOvertime state, which
        /// _GameEnd saves as an inactive record.
        /// </summary>
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// Stops every coroutine on this engine, including any question flow in progress, before
        /// running the end sequence.
        /// </summary>
        private void GameEnd(GameCommonUI.GameEndState state)
        {
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
            
        }

        /// <summary>
        /// Ends the session. It stops the game timer, picks the next level and the stars, and saves
        /// the results and stats. It then shows the end popup, raises onRecordReady and waits for
        /// endData from the app before closing the popup and building the result view from that
        /// data. Result-view input opens two seconds after its animation starts.
        /// </summary>
        private IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;

            // A score at or above the two-star threshold raises the level by one, a score below
            // one star lowers it, and any other score keeps it, always clamped to 1..30. Example:
            // level 30 with a two-star score stays 30, and level 1 below one star stays 1.
            int startLevel = dataModel.currentLevel;
            int endLevel = startLevel;
            GameGM.instance.StopGameTimer();

            //Determined Difficulty Level
            if (dataModel.currentScore >= dataModel.twoStarScore)
            {
                endLevel = Mathf.Clamp(startLevel + 1, 1, 30);
            }
            else if (dataModel.currentScore < dataModel.oneStarScore)
            {
                endLevel = Mathf.Clamp(startLevel - 1, 1, 30);
            }
            else
            {
                endLevel = startLevel;
            }

            //Determined Star got by player
            int starNum = DetermineStarNum(dataModel.currentScore);

            // Idle timeouts and the none state are saved as inactive records.
            bool activeRecord = (state == GameCommonUI.GameEndState.idleOvertime || state == GameCommonUI.GameEndState.none) ? false: true;
            recordModel.SaveEndGameResult(starNum, activeRecord, endLevel);

            //Save game result
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            float totalGamePlayTime = GameGM.instance.GetScaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, totalGamePlayTime);

            // stats slots 0, 1 and 2 hold questions correct, total correct pairs and play time;
            // their type and unit fields label the result view further down.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.totalCorrectPairs.ToString();
            dataModel.stats[2].value = totalGamePlayTime.ToString();
            recordModel.SaveStats(dataModel.stats);
            backgroundPresenter.PlayEndAnim();

            yield return new WaitForSeconds(1f);

            onGameEnd?.Invoke();

            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(()=>
            {
                gameEndStateShown = true;
            });

            GameGM.instance.commonUI.CallGameEndStatePopup(state);

            yield return new WaitUntil(() => gameEndStateShown);

            onRecordReady?.Invoke();

            // Blocks until GameEndDataProcessDone has stored endData; everything below reads it.
            yield return new WaitUntil(() => receivedGameEndDataFromApp);

            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() =>
            {
                gameEndStateClosed = true;
            });

            GameGM.instance.commonUI.CloseGameEndStatePopup();

            yield return new WaitUntil(() => gameEndStateClosed);

            ResultMenuDataClass resultMenuData = new ResultMenuDataClass();

            resultMenuData.nameSpace = dataModel.tName;
            resultMenuData.engineType = GameController.GameEngine.training;
            resultMenuData.startProgress = endData.startProgress;
            resultMenuData.endProgress = endData.endProgress;
            resultMenuData.chineseName = dataModel.gameChineseName;
            resultMenuData.startLevel = startLevel;
            resultMenuData.endLevel = endLevel;
            resultMenuData.targetScore = dataModel.targetScore.ToString();
            resultMenuData.score = dataModel.currentScore.ToString();

            // The score must beat highestSelfScore strictly; a tie is not a new high score.
            if(dataModel.currentScore > dataModel.highestSelfScore)
            {
                resultMenuData.isNewHighScore = true;
            }
            else
            {
                resultMenuData.isNewHighScore = false;
            }

            Color tempColor;
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            resultMenuData.scopeColor = tempColor;

            string[] statTitle = new string[3];
            string[] statContent = new string[3];

            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = dataModel.stats[1].type;
            statTitle[2] = dataModel.stats[2].type;

            // The first stat reads as correct questions over total questions followed by the unit,
            // for example 4/5 and the unit text.
            statContent[0] = dataModel.correctQuestion.ToString() + "/" + dataModel.totalQuestion.ToString() + dataModel.stats[0].unit;
            statContent[1] = dataModel.totalCorrectPairs.ToString() + dataModel.stats[1].unit;
            // Under 60 seconds the time is shown with two decimals. Otherwise it is shown as whole
            // minutes and seconds, both floored. For example, 125 s becomes "2分5秒" and 119.6 s
            // becomes "1分59秒".
            statContent[2] = totalGamePlayTime < 60 ? totalGamePlayTime.ToString("F2") + "秒" : Mathf.Floor(totalGamePlayTime / 60).ToString("F0") + "分" + Mathf.Floor(totalGamePlayTime % 60).ToString("F0") + "秒";

            resultMenuData.infoStatTitle = statTitle;
            resultMenuData.infoStatContent = statContent;


            // The buttons follow the app's data. With endData.isFinishTodayProgress set, only a
            // finish button is shown. With endProgress at 1 or above, next training and exit are
            // offered; otherwise continue and exit.
            if(endData.isFinishTodayProgress)
            {
                resultMenuData.btnLeftTextType = ResultMenuBtnTextType.FinishTraining;
                resultMenuData.btnLeftAction = ResultViewFinishTraining;
                resultMenuData.btnRightEnable = false;
            }
            else if(endData.endProgress >= 1f )
            {
                resultMenuData.btnLeftTextType = ResultMenuBtnTextType.NextTraining;
                resultMenuData.btnLeftAction = ResultViewStartNextTraining;
                resultMenuData.btnRightAction = ResultViewExitEngine;
            }
            else
            {
                resultMenuData.btnLeftTextType = ResultMenuBtnTextType.ContinueTraining;
                resultMenuData.btnLeftAction = ResultViewRestartGame;
                resultMenuData.btnRightAction = ResultViewExitEngine;
            }

            GameGM.instance.commonUI.MiniTrainingProgressViewSetup(endData.todayProgress);
            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);
            GameGM.instance.commonUI.ResultViewSetup(resultMenuData);
            SetupLineChart();

            if (resultViewAnim != null)
            {
                resultViewAnim = null;
            }
            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);
            // The result view stays closed to input for two seconds while its animation runs.
            yield return new WaitForSeconds(2f);

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Listener for onGameEndDataFromAppToGame; it releases the wait in _GameEnd.
        /// </summary>
        private void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        /// <summary>
        /// Feeds ten points to the chart: zero placeholders marked incomplete for missing history,
        /// then up to ten records from index 9 down to 0, each score divided by highestSelfScore
        /// and clamped to 0..1. With 3 records the list is seven zeros, then records 2, 1 and 0.
        /// Null records give empty lists, and cPositions is always empty.
        /// </summary>
        private void SetupLineChart()
        {
            List<float> normalizedScores = new List<float>();
            List<Vector2> cPositions = new List<Vector2>();
            List<bool> completes = new List<bool>();

            List <TrainingGameRecord> records = endData.lastTrainings;
            if(records != null)
            {
                float emptyLen = Mathf.Clamp(10 - records.Count, 0, 10);
                for (int i = 0; i < emptyLen; i++)
                {
                    normalizedScores.Add(0);
                    completes.Add(false);
                }

                for(int i = Mathf.Clamp(records.Count, 0, 10) - 1; i >= 0 ; i --)
                {
                    normalizedScores.Add(Mathf.Clamp01((float)records[i].marks.Value / (float)dataModel.highestSelfScore));
                    completes.Add(true);
                }
            }

            GameGM.instance.commonUI.SetupLineChart(normalizedScores, cPositions, completes,dataModel.highestSelfScore.ToString());
        }

        /// <summary>
        /// Dragging the result view works only while commonUI input is on.
        /// </summary>
        private void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }

        }

        /// <summary>
        /// Continue button: runs the base restart hook, closes the result view and the progress
        /// bar, and raises onContinueTraining after 0.8 s.
        /// </summary>
        private void ResultViewRestartGame()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnRestart();
                StartCoroutine(_ResultViewRestartGame());
            }
        }

        /// <summary>
        /// commonUI input closes first, so a second press does nothing.
        /// </summary>
        private IEnumerator _ResultViewRestartGame()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewRestartGame();
            GameGM.instance.commonUI.MiniTrainingProgressBarOut();
            yield return new WaitForSeconds(0.8f);
            onContinueTraining?.Invoke();
        }

        /// <summary>
        /// Replay: closes the result view and, after 0.8 s, asks GameGM to init with
        /// GameEngine.replay.
        /// </summary>
        public void ResultViewTestReplay()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnRestart();
                StartCoroutine(_ResultViewTestReplay());
            }
        }

        private IEnumerator _ResultViewTestReplay()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(0.8f);
            GameGM.instance.Init(GameController.GameEngine.replay);
        }

        /// <summary>
        /// Next-training button: runs the base exit hook, plays the closing animation, then raises
        /// onNextTraining after 0.8 s.
        /// </summary>
        private void ResultViewStartNextTraining()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnExit();
                StartCoroutine(_ResultViewStartNextTraining());
            }
        }

        IEnumerator _ResultViewStartNextTraining()
        {
            DisableInput(InputGroupType.commonUI);

            GameGM.instance.commonUI.ResultViewNextTraining();

            yield return new WaitForSeconds(0.8f);

            onNextTraining?.Invoke();
        }

        /// <summary>
        /// Finish button: stops the result animation, closes the view and raises onEngineExit after
        /// 0.8 s.
        /// </summary>
        private void ResultViewFinishTraining()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnExit();
                StartCoroutine(_ResultViewFinishTraining());
            }
        }

        private IEnumerator _ResultViewFinishTraining()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewFinishTraining();

            yield return new WaitForSeconds(0.8f);
            onEngineExit?.Invoke();
        }

        /// <summary>
        /// Clicking the mini progress bar exits the engine through the same path as the exit
        /// button.
        /// </summary>
        private void OnClickMiniProgressBar()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ClickedMiniTrainingProgressBar();
                ResultViewExitEngine();
            }
        }
        
        /// <summary>
        /// Exit button: runs the base exit hook, stops the result animation, closes the view, then
        /// raises onEngineExit after 0.8 s.
        /// </summary>
        private void ResultViewExitEngine()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnExit();
                StartCoroutine(_ResultViewExitEngine());
            }
        }

        private IEnumerator _ResultViewExitEngine()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewExit();
            yield return new WaitForSeconds(0.8f);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        /// <summary>
        /// Shows the result view, with shine for two or more stars. After one second it plays the
        /// name, star, stat, detail and training-bar animations one after another, with the bar
        /// running from endData.startProgress to endData.endProgress.
        /// </summary>
        private IEnumerator PlayGameEndResultAnim(int star)
        {
            if (star >= 2)
            {
                GameGM.instance.commonUI.CanShine(true);
            }
            else
            {
                GameGM.instance.commonUI.CanShine(false);
            }
            GameGM.instance.commonUI.ShowResultView();

            yield return new WaitForSeconds(1);

            GameGM.instance.commonUI.ShowMiniTrainingProgressView();
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowTrainingBar(dataModel.tName, endData.startProgress, endData.endProgress, dataModel.targetScore));

            yield return null;
        }

        /// <summary>
        /// The highest threshold reached wins. With thresholds 100, 200 and 300, a score of 250
        /// gets 2 stars and 99 gets 0.
        /// </summary>
        private int DetermineStarNum(int currentScore)
        {
            if (currentScore >= dataModel.threeStarScore)
            {
                return 3;
            }
            else if (currentScore >= dataModel.twoStarScore)
            {
                return 2;
            }
            else if (currentScore >= dataModel.oneStarScore)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds the group once and applies its side effect: hud makes the HUD interactable,
        /// commonUI makes the UI blocker take raycasts, and game enables every fish group's
        /// EventTrigger.
        /// </summary>
        public void EnableInput(InputGroupType theType)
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

            if (theType == InputGroupType.game)
            {
                InputControlArrayEnable(true);
            }
        }

        /// <summary>
        /// Removes the group and reverses the matching side effect. Removing a group that is not
        /// listed does no harm, because List.Remove just returns false.
        /// </summary>
        public void DisableInput(InputGroupType theType)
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
            if (theType == InputGroupType.game)
            {
                InputControlArrayEnable(false);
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

        /// <summary>
        /// Collects the EventTrigger of each fish group view of the current question. It must run
        /// after InstantiateQuestion has created the views and before game input is enabled, since
        /// enabling game input toggles these components.
        /// </summary>
        private void SetupInputControlArray()
        {
            eventTriggerArray = new EventTrigger[fishGroupPresenter.totalFishGroupList.Count];
            for (int i = 0; i < fishGroupPresenter.totalFishGroupList.Count; i++)
            {
                eventTriggerArray[i] = fishGroupPresenter.totalFishGroupList[i].GetComponent<EventTrigger>();
            }
        }

        private void InputControlArrayEnable(bool enable)
        {
            for (int i = 0; i < eventTriggerArray.Length; i++)
            {
                eventTriggerArray[i].enabled = enable;
            }
        }

        /// <summary>
        /// Handles pointer-downs on the canvases (see AssignEvents) and records them as invalid
        /// input at the world position where the press began.
        /// </summary>
        private void InvalidGameInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(),Camera.main.ScreenToWorldPoint( data.pressPosition));
        }

        private void InvalidUIInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        public void CheatAnswer()
        {
        }

        private IEnumerator _CheatAnswer()
        {
            yield return StartCoroutine(base.CheckAnswer());
        }

        /// <summary>
        /// A question scores matchCount × baseScore plus a time bonus. timeTaken is questionTime
        /// minus remainTime, clamped between dataModel.minTime and dataModel.maxTime. The bonus is
        /// (maxTime - timeTaken) / timeGap, made an int by PelraVio.Math.trimToInt, times
        /// timeGapBonus. Example: questionTime 40 with 30 s left, minTime 5, maxTime 30, timeGap 5
        /// and timeGapBonus 10 give timeTaken 10 and a bonus of 4 × 10 = 40.
        /// </summary>
        private void ScoreCalculation(int matchCount, float remainTime)
        {
            int completeBonus;

            float maxTime = dataModel.questionTime;
            float minTime = dataModel.minTime;
            float overTime = dataModel.maxTime;
            float timeGap = dataModel.timeGap;
            int timeGapBonus = dataModel.timeGapBonus;

            int baseScore = dataModel.baseScore;
            float timeTaken = maxTime - remainTime;
            float timeFixed = timeTaken <= minTime ? minTime : (timeTaken > overTime ? overTime : timeTaken);
            int currentBonus = System.Int32.Parse(PelraVio.Math.trimToInt(((overTime - timeFixed) / timeGap).ToString())) * timeGapBonus;

            int score = (matchCount * baseScore) + currentBonus;

            // completeBonus is the best score the question allows: every link matched at the
            // fastest time. With the numbers above, (30 - 5) / 5 = 5 gives 50 plus links ×
            // baseScore, and CalculateMaxStageScore adds it to the stage maximum.
            int completeTimeBonus = System.Int32.Parse((PelraVio.Math.trimToInt(((overTime - minTime) / timeGap).ToString()))) * timeGapBonus;
            completeBonus = (connectPoints.Length * baseScore) + completeTimeBonus;

            dataModel.currentScore += score;
            dataModel.stageScore += score;

            int maxStageScore = CalculateMaxStageScore(completeBonus);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, score, dataModel.currentScore, completeBonus);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, maxStageScore);
            recordModel.SaveGameMarks(dataModel.currentScore);

            GameGM.instance.commonUI.hud.AddGameScore(score);
        }

        /// <summary>
        /// Adds the question's best score to the running stage maximum and returns the new total.
        /// </summary>
        private int CalculateMaxStageScore(int scoreLimit)
        {
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }


        /// <summary>
        /// Arms the countdown to end questionTime seconds from now, or the given time, in scaled
        /// game time. timeLimit keeps the length for clamping and for the HUD fraction.
        /// </summary>
        private void StartQuestionTimer(float? questionTime = null)
        {
            if(questionTime == null)
            {
                questionEndTime = GameGM.instance.GetScaledGameTime() + dataModel.questionTime;
                timeLimit = dataModel.questionTime;
            }
            else
            {
                questionEndTime = GameGM.instance.GetScaledGameTime() + (float)questionTime;
                timeLimit = (float)questionTime;
            }
            startQuestionTimer = true;
        }

        private void StopQuestionTimer()
        {
            startQuestionTimer = false;
        }

        private void ResumeQuestionTimer()
        {
            startQuestionTimer = true;
        }

        private void ResetQuestionTimer()
        {
            GameGM.instance.commonUI.hud.ResetQuestionTimer();
        }

        /// <summary>
        /// Each frame while armed, the time left is the end time minus now, clamped to
        /// 0..timeLimit, and the HUD gets it as a fraction: a 40 s limit with 10 s left shows 0.25.
        /// At zero the timer is disarmed before TimesUp, so the timeout fires only once.
        /// </summary>
        private void QuestionTimerControl()
        {
            if (startQuestionTimer)
            {
                questionTimer = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, timeLimit);
                GameGM.instance.commonUI.hud.UpdateQuestionTimer(questionTimer / timeLimit);

                if (questionTimer <= 0)
                {
                    StopQuestionTimer();
                    TimesUp();
                }
            }
        }

        /// <summary>
        /// Works only while HUD input is on. It stops the countdown, sets the time scale to 0,
        /// closes HUD and game input, and opens the pause menu with score, star thresholds and
        /// level. Menu input opens when the menu's page-in callback runs.
        /// </summary>
        private void PauseGame()
        {
            if(CheckInputEnabled(InputGroupType.hud))
            {
                base.OnPause();
                StopQuestionTimer();
                TimeScaleControl(0);
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);
                backgroundPresenter.PlayPauseAnim();
                GameGM.instance.commonUI.hud.PlayHUDAnim("out");

                //prepare pause menu datas
                HUDDataClass hudData = new HUDDataClass();
                hudData.gameIcon = dataModel.gameIcon;
                hudData.currentScore = dataModel.currentScore;
                hudData.firstStarScore = dataModel.oneStarScore;
                hudData.secondStarScore = dataModel.twoStarScore;
                hudData.thirdStarScore = dataModel.threeStarScore;
                PauseMenuDataClass menuData = new PauseMenuDataClass();

                menuData.chineseName = dataModel.gameChineseName;
                menuData.scope = dataModel.gameScopeChinese;
                menuData.currentLevel = dataModel.currentLevel;
                menuData.pageInEndAction = ()=>
                {
                    EnableInput(InputGroupType.commonUI);
                };
                menuData.resumeAction = ResumeGame;
                menuData.exitAction = PauseMenuExitEngine;
                menuData.quickRecapAction = QuickRecap;

                GameGM.instance.ShowPauseMenu(hudData, menuData);
            }
        }

        /// <summary>
        /// Needs commonUI input. It closes that input, and _ResumeGame then runs the countdown and
        /// restores play.
        /// </summary>
        private void ResumeGame()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame());
            }
        }

        /// <summary>
        /// The first wait counts real time, so it passes whatever the time scale is. After the
        /// resume countdown the time scale goes back to 1 and the countdown resumes with its
        /// existing end time. Game input opens half a second before HUD input.
        /// </summary>
        private IEnumerator _ResumeGame()
        {
            bool after321Count = false;
            GameGM.instance.PauseMenuResumeGame();
            yield return new WaitForSecondsRealtime(0.5f);
            // Replaces the opening countdown's listener, so on321CountEnd now only releases this
            // wait.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();

            yield return new WaitUntil(() => after321Count);

            backgroundPresenter.PlayResumeAnim();
            TimeScaleControl(1);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }

        private void PauseViewRestartGame()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnRestart();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseViewRestartGame());
            }
        }

        private IEnumerator _PauseViewRestartGame()
        {
            bool afterRestartPopupShown = false;
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.PauseMenuRestartGame();
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);
            GameReset();
          
            if (onEngineRestart != null)
            {
                TimeScaleControl(1);
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
            }
        }

        private void GameReset()
        {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Exit from the pause menu: runs the base exit hook, closes commonUI input and plays the
        /// menu exit. After half a second of real time it restores time scale 1 and raises
        /// onEngineExit.
        /// </summary>
        private void PauseMenuExitEngine()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnExit();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseMenuExitEngine());
            }
        }

        private IEnumerator _PauseMenuExitEngine()
        {
            GameGM.instance.commonUI.PauseMenuExitGame();
            yield return new WaitForSecondsRealtime(0.5f);
            TimeScaleControl(1);
            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        /// <summary>
        /// Opens the quick recap from the pause menu. commonUI input stays closed until the recap's
        /// callback reopens it.
        /// </summary>
        private void QuickRecap()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnQuickRecap();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecap());
            }
        }

        private IEnumerator _QuickRecap()
        {
            GameGM.instance.commonUI.ShowQuickRecap(() =>
            {
                EnableInput(InputGroupType.commonUI);
            });
            yield return null;
        }

        /// <summary>
        /// Dragging the recap works only while commonUI input is on.
        /// </summary>
        private void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        /// <summary>
        /// Goes back from the recap to the pause menu; commonUI input reopens when commonUI's
        /// callback runs.
        /// </summary>
        private void QuickRecapBackToMenu()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                GameGM.instance.commonUI.QuickRecapBackToMenu(() =>
                {
                    EnableInput(InputGroupType.commonUI);
                });
            }
        }

        /// <summary>
        /// Resumes play straight from the recap, with the same steps as _ResumeGame after the
        /// recap's own closing animation.
        /// </summary>
        private void QuickRecapBackToGame()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecapBackToGame());
            }
        }

        private IEnumerator _QuickRecapBackToGame()
        {
            bool after321Count = false;
            GameGM.instance.commonUI.QuickRecapBackToGame();
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();
            yield return new WaitUntil(() => after321Count);
            backgroundPresenter.PlayResumeAnim();
            TimeScaleControl(1);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }
    }
}
