/*
 * Runs one grid puzzle in which fish groups sit on grid cells, and each pair of touching groups
 * must show fish of the same colour but different pattern on their shared side. Init caches
 * presenters and models from GameGM and resets state. GameStart plays the intro and the 3-2-1
 * countdown, then QuestionSetup sizes the grid (MapSetup) and retries QuestionGenerate until it
 * builds a solvable layout and scrambles it, and QuestionStart builds the views and starts the
 * timer and input. Taps rotate groups and drags swap them; every move ends in AnswerCheck, which
 * scores the question once all pairs match or time runs out, and QuestionEnd then moves on to the
 * next question or to GameEnd. Every player action is gated by the InputGroupType entries in
 * inputEnableList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using PelraVio;

namespace e012_otherhalf
{
    /// <summary>
    /// Builds on GameEngineBase: Start, Update, Init, GameStart, QuestionSetup, QuestionStart and
    /// QuestionEnd each call the base version first, and yield to it where it is a coroutine,
    /// before doing their own work.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        /// <summary>
        /// Raised in _GameEnd once the end-state popup has finished showing, before the engine
        /// waits for data back from the app.
        /// </summary>
        public OnRecordReadyEvent onRecordReady;
        /// <summary>
        /// Raised in _GameEnd after the end background animation and a one-second wait, before the
        /// score and state popup appears.
        /// </summary>
        public OnGameEndEvent onGameEnd;
        /// <summary>
        /// AssignEvents binds this to GameEndDataProcessDone, which stores the data and sets the
        /// flag that _GameEnd waits on before it shows the result page.
        /// </summary>
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;

        // --------- Private Properties ---------
        private bool receivedGameEndDataFromApp = false;
        /// <summary>
        /// Set only by GameEndDataProcessDone; SetupLineChart reads endData.lastTrainings, so the
        /// result page must not be built before the app has sent this.
        /// </summary>
        private TrainingGameEndData endData;
        /// <summary>
        /// Kept so the restart, replay and exit handlers can stop the running result-page animation
        /// with StopCoroutine.
        /// </summary>
        private IEnumerator resultViewAnim;

        // Cache var for input enable control
        private List<InputGroupType> inputEnableList;
        /// <summary>
        /// Holds one EventTrigger per fish group of the current question; InputControlArrayEnable
        /// toggles them all when game input is turned on or off.
        /// </summary>
        private EventTrigger[] eventTriggerArray;

        // Cache var for touch control
        private bool isTouching = false;
        /// <summary>
        /// Set by every drag event and cleared in EndDrag; while it is true, a pointer release does
        /// not count as a tap that rotates a group.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// The group under the current press; TapDetect only acts on a release of this same group,
        /// and RotateAction reads it before TapDetect clears it.
        /// </summary>
        private FishGroupView touchingFishGroup;
        /// <summary>
        /// Unscaled time of the last release, or of the question start; the next press measures
        /// reactionTime from it.
        /// </summary>
        private float lastReactTime;
        /// <summary>
        /// Seconds between lastReactTime and the latest press; it is saved with click and drag
        /// records.
        /// </summary>
        private float reactionTime;
        /// <summary>
        /// Last drag event data, stored on each valid drag and passed on by AnswerCheck while a
        /// drag is still flagged.
        /// </summary>
        private PointerEventData tempDragData;

        // Cache var for Game control
        private int requiredConnectPoints;
        /// <summary>
        /// Per-type group counts copied from the data model; ResetFishGroupTypeNum may lower them
        /// so that their sum fits the group limit.
        /// </summary>
        private int rotateNum;
        private int shiftNum;
        private int freeNum;
        private int lockedNum;
        /// <summary>
        /// Sum of the four type counts; MapSetup lowers it to dataModel.maxFishGroupNum when the
        /// configured total is larger.
        /// </summary>
        private int totalFishGroup;

        /// <summary>
        /// Shortcuts to GameGM's presenters and models, filled by SetupShortCut at the start of
        /// Init and used everywhere after.
        /// </summary>
        private SharedGameViewPresenter sharedPresenter;
        private GridViewPresenter gridPresenter;
        private FishGroupViewPresenter fishGroupPresenter;
        private FishViewPresenter fishPresenter;
        private BackgroundViewPresenter backgroundPresenter;
        private GameRecordModel recordModel;
        private GameDataModel dataModel;
        
        /// <summary>
        /// While true, Update counts the question timer down each frame; it is false before the
        /// first question, during a pause and after a question is solved or timed out.
        /// </summary>
        private bool startQuestionTimer;
        /// <summary>
        /// Seconds left in the current question, clamped to 0..timeLimit; ScoreCalculation reads it
        /// as the remaining time.
        /// </summary>
        private float questionTimer;
        /// <summary>
        /// Scaled game time at which the current question runs out.
        /// </summary>
        private float questionEndTime;
        /// <summary>
        /// Length of the current question in seconds, used to clamp the countdown and to turn it
        /// into the HUD fraction.
        /// </summary>
        private float timeLimit;

        // Enumerator
        private IEnumerator questionGenerate;

        /// <summary>
        /// Every adjacent pair of placed groups, each with two grid indexes, the facing fish slot
        /// on each side and a match flag; QuestionGenerate replaces it only when a try succeeds.
        /// </summary>
        private ConnectionPoint[] connectPoints;

        // Unity Components
        [SerializeField]
        private GridLayoutGroup gridLayout;

        /// <summary>
        /// Full cell size; ScaleResizing shrinks cells from this value for grids with more than
        /// three rows.
        /// </summary>
        private Vector2 gridDefaultCellSize;
        /// <summary>
        /// Set by the QuestionGenerate coroutine when a try succeeds, so the retry loop in
        /// QuestionSetup knows when to stop.
        /// </summary>
        private bool fishGroupReady;
        /// <summary>
        /// Set when ChangeAnswerToQuestion produces a layout that is not already fully solved.
        /// </summary>
        private bool questionReady;

        /// <summary>
        /// The timer flag is cleared here so Update does not count down before the first question
        /// has started.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Stop Question Timer
            startQuestionTimer = false;
        }

        /// <summary>
        /// Runs the base update and then advances the question countdown once per frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            QuestionTimerControl();
        }

        /// <summary>
        /// Clears listeners on the engine's events so that nothing subscribed keeps calling into a
        /// destroyed engine.
        /// </summary>
        private void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onRecordReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onGameEnd.RemoveAllListeners();
            onGameEndDataFromAppToGame.RemoveAllListeners();
        }

        // Setup Game Before Start
        public IEnumerator Init(List<GameObject> background)
        {
            // Waits for the base setup before SetupShortCut, because every presenter call below
            // goes through the cached shortcuts.
            yield return StartCoroutine(base.Init());
            SetupShortCut();

            // Each presenter is reset before the background is set up or any question is built.
            sharedPresenter.Init();
            gridPresenter.Init();
            fishGroupPresenter.Init();
            fishPresenter.Init();
            backgroundPresenter.Init();

            // Set Background
            if (!backgroundPresenter.GetCurrentBackground())
            {
                // The background is only set up when none is present, so an existing background is
                // kept across Init calls.
                backgroundPresenter.SetupBackground(background);
            }
            // Particles stay off until the 3-2-1 countdown ends in GameStart.
            backgroundPresenter.ParticlesActive(false);

            // Clears the app hand-off from any earlier round so _GameEnd waits for fresh data.
            receivedGameEndDataFromApp = false;
            endData = null;

            // Set Grid Default Size
            gridDefaultCellSize = new Vector2(325, 325);
            // Restores the full cell size, since ScaleResizing may have shrunk it for a larger
            // grid in an earlier round.
            gridLayout.cellSize = gridDefaultCellSize;

            // PC InputControl
            isTouching = false;
            isDragging = false;
            touchingFishGroup = null;
            fishGroupReady = false;
            questionReady = false;

            // FishGroup Var Setup
            connectPoints = new ConnectionPoint[0];

            // Input Control
            inputEnableList = new List<InputGroupType>();
            eventTriggerArray = new EventTrigger[0];

            // Timer Control
            startQuestionTimer = false;
            questionTimer = 0;
            questionEndTime = 0;
            timeLimit = 0;

            // Setup FishGroup Events
            AssignEvents();

            // Setup CommonUI(HUD, Pause Page)
            SetupCommonUI();

            // Setup Drag Input，Trigger grid check
            EventSystem _event = EventSystem.current;
            // The drag helper component is added to the EventSystem object only once, however many
            // times Init runs.
            if (!_event.gameObject.GetComponent<CustomOverrideDragInput>())
            {
                _event.gameObject.AddComponent<CustomOverrideDragInput>();
            }

            // Waits one frame after all setup before telling listeners the engine is ready.
            yield return null;
            if(onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        /// <summary>
        /// Must run before anything that touches the presenters or models; the type counts copied
        /// here feed MapSetup and QuestionGenerate.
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

            // Var: FishGroup
            rotateNum = dataModel.rotateFishGroupNum;
            shiftNum = dataModel.shiftFishGroupNum;
            freeNum = dataModel.freeFishGroupNum;
            lockedNum = dataModel.lockedFishGroupNum;

            // Var: PathFinding
            requiredConnectPoints = dataModel.requiredConnectPoints;

            // Example: 2 rotate, 1 shift, 3 free and 0 locked groups give 6 fish groups per
            // question.
            totalFishGroup = rotateNum + shiftNum + freeNum + lockedNum;
        }

        // -------------- Fish Group Touch Events --------------

        private void AssignEvents()
        {
            // Every handler is removed before it is added, because this runs again for every
            // question through QuestionVarReset; without that, handlers would stack up and fire
            // several times. Pointer down and pointer up both go to TapDetect, which tells them
            // apart by its touching flag.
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

            // Presses on the game canvas and UI canvas that no fish group takes are logged as
            // invalid input.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);

            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            /// End Data Custom
            onGameEndDataFromAppToGame.RemoveAllListeners();
            // The app's reply to the game-end data lands in GameEndDataProcessDone, which releases
            // the wait in _GameEnd.
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        // -------------- In-Game Functions --------------
        private void SetupCommonUI()
        {
            // The HUD starts at question 0 with zero timer and score, and takes its star
            // thresholds and maximum score from the data model.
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

            // The pause menu's quick-recap page gets its content from the tutorial model and its
            // two exit buttons wired to this engine.
            PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
            pauseMenuData.chineseName = dataModel.gameChineseName;
            pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            pauseMenuData.recapToMenuAction = QuickRecapBackToMenu;
            pauseMenuData.recapToGameAction = QuickRecapBackToGame;

            // Quick-recap drags and the pause button are routed through handlers that check the
            // input gates first.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }
        /// <summary>
        /// startFromStart2 picks the second start animation with a half-second wait and leaves the
        /// BGM alone; otherwise the BGM starts with the normal start animation and a one-second
        /// wait.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());
            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                // Make Game BGM
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }

            // The training engine shows the score target only when training progress is 0; every
            // other engine shows the level-up score target.
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                if (dataModel.currentTrainingProgress.progress == 0)
                {
                    yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.scoreTarget));
                }
            }
            else
            {
                yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            }

            // Make 321-Start then create first question
            GameGM.instance.commonUI.Show321();
            // The countdown listener is replaced, not added, so only this start sequence runs when
            // the count ends.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                // Create New Record
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
                // Set Game Timer start
                GameGM.instance.StartGameTimer();
                // The game start time is taken in unscaled time, right after the game timer
                // starts, and saved into the record.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                recordModel.SaveStartGameTime(dataModel.gameStartTime);

                // Start Question Setup
                backgroundPresenter.ParticlesActive(true);
                GameGM.instance.GameStartEnd();
                // The first question passes stageUpdate true, so stage scores are reset and a
                // start-of-stage record is written.
                StartCoroutine(QuestionSetup(true));
            });
        }

        /// <summary>
        /// Shows the target-score popup and waits until it reports that it has ended, then waits
        /// half a second more; the flag is local, so each call waits on its own popup.
        /// </summary>
        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool onTargetPopupEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                onTargetPopupEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => onTargetPopupEnd);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// stageUpdate is true only for the first question from GameStart; later questions come
        /// from QuestionEnd and keep the running stage score and stage record.
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());
            if (stageUpdate)
            {
                StageVarReset();
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }

            // Reset All Variables
            QuestionVarReset();

            // MapSetup writes the grid into dataModel.gridAttrPosArray and may lower the
            // totalFishGroup and requiredConnectPoints fields, so the generation calls below read
            // the corrected values.
            MapSetup(totalFishGroup, requiredConnectPoints, out dataModel.gridAttrPosArray);

            // Generate Question
            questionGenerate = QuestionGenerate(totalFishGroup, requiredConnectPoints);
            fishGroupReady = false;
            int loopCounter = 0;
            // Each try creates a new enumerator, because a finished IEnumerator cannot be run
            // again; a try either sets fishGroupReady or leaves it false.
            while (!fishGroupReady)
            {
                loopCounter++;
                // Up to 999 tries are made; on the 1000th pass the loop logs an error, stops, and
                // QuestionStart runs with whatever the model holds.
                if(loopCounter < 1000)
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

            // Question Ready
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// Clears the stage score and the stage maximum that CalculateMaxStageScore adds to once
        /// per question.
        /// </summary>
        private void StageVarReset()
        {
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        /// <summary>
        /// Empties the model's grid and fish data and resets the three presenters, so nothing from
        /// the previous question stays behind.
        /// </summary>
        private void QuestionVarReset()
        {
            connectPoints = new ConnectionPoint[0];
            dataModel.gridRowNum = 0;
            dataModel.gridColumnNum = 0;
            dataModel.gridAttrPosArray = new GridAttr[0, 0];
            dataModel.totalFishGroupList = new List<FishGroupAttr>();
            dataModel.totalFishArray = new FishAttr[0][];

            // Grid Controller Reset
            gridPresenter.Init();

            // FishGroup Controller Reset
            fishGroupPresenter.Init();

            // Fish Controller reset
            fishPresenter.Init();

            // PC InputControl
            lastReactTime = 0;
            reactionTime = 0;
            isTouching = false;
            isDragging = false;
            touchingFishGroup = null;
            // Turns the layout back on in case the previous question ended while a drag had it
            // off.
            gridLayout.enabled = true;

            // Set Event Again
            AssignEvents();
        }

        /// <summary>
        /// The order matters: views must exist before ScaleResizing scales them, and
        /// SetupInputControlArray must collect the new triggers before EnableInput(game) switches
        /// them on.
        /// </summary>
        private IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());
            InstantiateQuestion();
            // The first reactionTime of a question is measured from the moment its views are
            // built.
            lastReactTime = GameGM.instance.GetUnscaledGameTime();
            ScaleResizing();

            // The question settings record is built from the live presenters, after the views
            // exist.
            QuestionData tempRecord = QuestionRecordSetup();
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveQuestionSettings(dataModel.currentStage, dataModel.currentQuestion, tempRecord);

            // Setup FishGroup Trigger Group
            SetupInputControlArray();

            // Question Timer
            StartQuestionTimer();

            // Enable Input for Game & HUD
            EnableInput(InputGroupType.game);
            // The HUD is enabled last, so the pause button only works once the question is fully
            // set up.
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Builds one detail record per placed group with its type, grid, group index and the
        /// colour and pattern of each fish; element_index is the group index as text.
        /// </summary>
        private QuestionData QuestionRecordSetup()
        {
            QuestionData tempRecord = new QuestionData();

            // Row and column counts come from the grid view array built by InstantiateQuestion.
            tempRecord.grid_row = gridPresenter.gridPosArray.GetLength(0);
            tempRecord.grid_column = gridPresenter.gridPosArray.GetLength(1);
            
            for (int i = 0; i < fishGroupPresenter.totalFishGroupList.Count; i++)
            {
                // Fish Group Setting Data
                FishGroupAttrRecord tempFishGroupSetting = new FishGroupAttrRecord();
                tempFishGroupSetting.type = fishGroupPresenter.totalFishGroupList[i].attr.fishGroupTypeIndex;
                tempFishGroupSetting.grid_index = fishGroupPresenter.totalFishGroupList[i].attr.belongingGridIndex;
                tempFishGroupSetting.group_index = fishGroupPresenter.totalFishGroupList[i].attr.fishGroupIndex;
                for (int j = 0; j < fishGroupPresenter.totalFishGroupList[i].fish.Count; j++)
                {
                    // Fish In Fish Group Setting Data
                    FishQuestionRecord tempFishSetting = new FishQuestionRecord();
                    tempFishSetting.color_index = fishGroupPresenter.totalFishGroupList[i].fish[j].attr.colorId;
                    tempFishSetting.pattern_index = fishGroupPresenter.totalFishGroupList[i].fish[j].attr.patternId;
                    tempFishGroupSetting.fishes.Add(tempFishSetting);
                }

                GameQuestionDetailRecord questionSettings = new GameQuestionDetailRecord();
                questionSettings.element_index = tempFishGroupSetting.group_index.ToString();
                questionSettings.stage_index = dataModel.currentStage;
                questionSettings.question_index = dataModel.currentQuestion;
                questionSettings.fishgroup_attr = tempFishGroupSetting;
                tempRecord.detail_datas.Add(questionSettings);
            }

            return tempRecord;
        }
        
        // Map Creation Control
        private void MapSetup(int fishGroup, int numConnectPoints, out GridAttr[,] gridPosArray)
        {
            // When the total is above the limit, both the local and the field are lowered and the
            // type counts are cut to fit, so later steps stay in agreement.
            if (fishGroup > dataModel.maxFishGroupNum)
            {
                fishGroup = totalFishGroup = dataModel.maxFishGroupNum;
                ResetFishGroupTypeNum(fishGroup);
                Debug.LogError(" The required fish group exceeds the protection limit! Auto-corrected to protection level");
                Debug.LogError("Free Type = " + freeNum + " , Rotate Type = " + rotateNum + " , Shift Type = " + shiftNum + " , Lock Type = " + lockedNum);
            }

            // At least two groups are needed for there to be any connection.
            if (fishGroup < 2)
            {
                fishGroup = 2;
            }

            /*
             * Simple mode: Set Map Row & Column base on total fish group
            */
            // Set Row & Column
            int column = 1;
            // Picks the smallest grid with column = row + 1 that holds every group. Example: 5
            // groups try 2×1 (2 cells), then 3×2 (6 cells) and stop with 3 columns and 2 rows; 2
            // groups stop at once on a single row of 2.
            int row;
            do
            {
                // The do-while always runs once, so the smallest grid tried is 2 columns by 1 row.
                column++;
                row = column - 1;
            } while (fishGroup > column * row);

            // Calculate Map Connection Points (Default Values)
            numConnectPoints = PointsPossibilityCheck(fishGroup, numConnectPoints, row);
            // The corrected count is written back to the field, which QuestionSetup passes on to
            // QuestionGenerate.
            requiredConnectPoints = numConnectPoints;


            // Analyzing Map Connection Points
            int maxPoints = (column * (row - 1)) + (row * (column - 1));

            // Before this, maxPoints counts the cell adjacencies of the whole grid: row × (column
            // − 1) side by side plus column × (row − 1) above and below, so 3×2 gives 3 + 4 = 7.
            // noneGrid below counts cells with no border side; 3×2 gives 1 × 0 = 0, and 4×3 gives
            // 2 × 1 = 2.
            int borderTypeA = column - 2;
            int borderTypeB = row - 2;
            int noneGrid = (borderTypeB) * (borderTypeA);
            int[] specialPoints = new int[noneGrid];

            // When noneGrid is 0, borderTypeA may also be 0, so the modulo in the loop is never
            // reached.
            if (noneGrid > 0)
            {
                // Cells in the first borderTypeA slots get 4 for index 0 and 3 for the others;
                // later slots get 3 at each multiple of borderTypeA and 2 elsewhere. Example: 4×3
                // gives [4, 3].
                for (int i = 0; i < noneGrid; i++)
                {
                    if (i < borderTypeA)
                    {
                        specialPoints[i] = i % borderTypeA == 0 ? 4 : 3;
                    }
                    else
                    {
                        specialPoints[i] = i % borderTypeA == 0 ? 3 : 2;
                    }
                }
            }

            // When the empty-cell count fits in specialPoints, the first that many entries are
            // taken off maxPoints. Example: 10 groups on 4×3 leave 2 empty cells, so 17 − (4 + 3)
            // = 10.
            int maxPointsWithDiscard = maxPoints;
            if (((row * column) - fishGroup) <= specialPoints.Length)
            {
                for (int i = 0; i < (row * column) - fishGroup; i++)
                {
                    maxPointsWithDiscard = maxPointsWithDiscard - specialPoints[i];
                }
            }
            // Upgrade Map Column & Row
            if (numConnectPoints < maxPoints && fishGroup == column * row)
            {
                // First rule: the grid is exactly full and fewer points were asked for than it has
                // adjacencies. Example: 6 groups with 5 points on 3×2 (7 adjacencies) grow to 4×3.
                // Only the first matching rule applies, so the grid grows by at most one row and
                // one column.
                column++;
                row++;
                Debug.Log(" ---------- Upgrade 1----------- ");
            }
            else if (numConnectPoints == fishGroup - 1 && ((2 * column) + (2 * row) - 4) < fishGroup)
            {
                // Second rule: only the minimum (groups − 1) points were asked for, and there are
                // fewer border cells (2c + 2r − 4) than groups.
                column++;
                row++;
                Debug.Log(" ---------- Upgrade 2----------- ");
            }
            else if (((row * column) - fishGroup) <= specialPoints.Length && numConnectPoints < maxPointsWithDiscard)
            {
                // Third rule: the empty cells fit in specialPoints and fewer points were asked for
                // than the reduced total.
                column++;
                row++;
                Debug.Log(" ---------- Upgrade 3----------- ");
            }

            // The final size goes to the model, where InstantiateQuestion reads it to lay out the
            // grid views.
            dataModel.gridRowNum = row;
            dataModel.gridColumnNum = column;

            // Setup Grid Data
            gridPosArray = new GridAttr[row, column];
            // Cells are numbered row-major, so gridIndex = row × column + columnPos;
            // InstantiateQuestion keeps this order in totalGridList, which lets later code index
            // that list by gridIndex.
            int gridColumnIndexCounter = 0;
            for (int i = 0; i < column * row; i++)
            {
                int gridIndex = i;
                int gridRowPosIndex = 0;
                int gridColumnPosIndex = 0;
                int connectPointsTotal = 0;

                // The counter wraps back to 0 at each new row, so it always equals i % column.
                if (gridColumnIndexCounter >= column)
                {
                    gridColumnIndexCounter = 0;
                }

                // Example on 4 columns: i = 6 gives row 1 and column 2.
                gridRowPosIndex = i / column;
                gridColumnPosIndex = gridColumnIndexCounter;

                // connectionPointsTotal is the number of neighbours inside the grid: corners 2,
                // other border cells 3, inner cells 4.
                if (row > 1)
                {
                    if (i % column == 0 || i % column == column - 1)
                    {
                        connectPointsTotal = gridRowPosIndex == 0 || gridRowPosIndex == row - 1 ? 2 : 3;
                    }
                    else
                    {
                        connectPointsTotal = gridRowPosIndex == 0 || gridRowPosIndex == row - 1 ? 3 : 4;
                    }
                }
                else
                {
                    // On a single row, the two ends have one neighbour and the middle cells two.
                    connectPointsTotal = i % column == 0 || i % column == column - 1 ? 1 : 2;
                }

                GridAttr attr = new GridAttr();
                attr.gridIndex = gridIndex;
                attr.gridRowPosIndex = gridRowPosIndex;
                attr.gridColumnPosIndex = gridColumnPosIndex;
                attr.connectionPointsTotal = connectPointsTotal;
                gridPosArray[gridRowPosIndex, gridColumnPosIndex] = attr;
                gridColumnIndexCounter++;
            }
        }

        /// <summary>
        /// Fills the limit in the order free, rotate, shift, locked; the first type that uses up
        /// what is left takes the rest, and the types after it drop to 0. Example: limit 8 with
        /// free 3, rotate 4, shift 3, locked 2 ends with 3, 4, 1 and 0.
        /// </summary>
        private void ResetFishGroupTypeNum(int maxLimit)
        {
            // When maxLimit is exactly equal to a count, the else branch runs and keeps that
            // count, with the same result as subtracting it.
            if (maxLimit > freeNum)
            {
                maxLimit -= freeNum;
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
                maxLimit -= rotateNum;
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
                maxLimit -= shiftNum;
            }
            else
            {
                shiftNum = maxLimit;
                lockedNum = 0;
                return;
            }

            if (maxLimit > lockedNum)
            {
                maxLimit -= lockedNum;
            }
            else
            {
                lockedNum = maxLimit;
                return;
            }
        }
        /// <summary>
        /// Clamps the requested points to what the group count allows: at least groups − 1, enough
        /// to link every group into one piece.
        /// </summary>
        private int PointsPossibilityCheck(int fishGroups, int numConnectPoints, int shortSide)
        {
            Debug.Log("Short side = " + shortSide);
            // The maximum lays the groups out in full lines of shortSide cells plus a partial line
            // of the remainder.
            int minPoints = fishGroups - 1;
            int maxPoints = 0;
            // Example: 5 groups with shortSide 2 give 2 full lines and remainder 1, so max = 1×2 +
            // 2×1 + (2−1) = 5.
            int row = Mathf.FloorToInt((float)fishGroups / (float)shortSide);
            int remainder = (int)((float)fishGroups % (float)shortSide);
            // Each remainder cell adds one link to the line before it and one to its own partial
            // line, less one because the first remainder cell has no partial-line neighbour yet.
            if (remainder > 0)
            {
                maxPoints = ((shortSide - 1) * row) + (shortSide * (row - 1)) + ((remainder * 2) - 1);
            }
            else
            {
                maxPoints = ((shortSide - 1) * row) + (shortSide * (row - 1));
            }
            // Too few points are raised to the minimum, too many are cut to the maximum, and both
            // cases are logged.
            if (numConnectPoints < minPoints)
            {
                numConnectPoints = minPoints;
                Debug.LogError("The number of connection point is smaller than min_points! Auto-corrected to min_points");
            }
            else if (numConnectPoints > maxPoints)
            {
                numConnectPoints = maxPoints;
                Debug.LogError("The number of connection point is greater than max_points! Auto-corrected to max_points");
            }
            return numConnectPoints;
        }

        // PathFinding Creation Control
        private IEnumerator QuestionGenerate(int totalFishGroup, int expectedConnectionPoints)
        {
            /*
             * Expected Connection Point Min =  totalFishGroup - 1
             * Expected Connection Point Max =  2*N + (N+2)*(N+1) - 2 
             */

            // Init
            int pointsCounter = 0;
            // This is the model's own array, so the connectionPointsAffect values that
            // FindSurroundGrids writes land on the model's GridAttr objects.
            GridAttr[,] gridAttrPosArray = dataModel.gridAttrPosArray;
            List<GridAttr> totalGridList = new List<GridAttr>();
            List<GridAttr> unusedGridList = new List<GridAttr>();
            List<GridAttr> usedGridList = new List<GridAttr>();
            List<GridAttr> surroundGridList = new List<GridAttr>();
            FishGroupAttr[][] totalFishGroupArray;
            int[] totalFishGroupArrayCounter;
            // The type arrays, their fill counters and the placement-order list all start empty
            // for each try and belong to this try only.
            List<FishGroupAttr> totalFishGroupList;

            // Setup FishGroupAttr Array
            SetupFishGroupAttrs(rotateNum, shiftNum, freeNum, lockedNum,
                out totalFishGroupArray, out totalFishGroupArrayCounter, out totalFishGroupList);

            // Setup connectPoints Array
            ConnectionPoint[] connectPoints = new ConnectionPoint[expectedConnectionPoints];
            // The array has exactly as many slots as expected points; pointsCounter plus
            // remainingPoints always equals that length, so recording never outruns it.
            for (int i = 0; i < connectPoints.Length; i++)
            {
                connectPoints[i] = new ConnectionPoint();
            }

            // Setup Unused Grid List
            for (int i = 0; i < gridAttrPosArray.GetLength(0); i++)
            {
                // Fills the unused list row-major with every cell; the copy below keeps the full
                // set for the layer split.
                for (int j = 0; j < gridAttrPosArray.GetLength(1); j++)
                {
                    unusedGridList.Add(gridAttrPosArray[i, j]);
                }
            }
            // totalGridList is a separate list, so removing cells from unusedGridList later does
            // not touch it.
            totalGridList = new List<GridAttr>(unusedGridList);

            // Group The Grid Into Layers by connectionPointsTotal
            List<GridAttr> gridListOf_2Points;
            List<GridAttr> gridListOf_3Points;
            List<GridAttr> gridListOf_4Points;
            // Single-row end cells have one neighbour and fall into no layer, which is why each
            // start-grid choice can fall back to unusedGridList.
            SetupConnectPointsGridList(totalGridList, out gridListOf_2Points, out gridListOf_3Points, out gridListOf_4Points);

            // -------------- Main Part for the FishGroup Placement -------------- //
            int remainingPoints = expectedConnectionPoints;
            // Groups are placed one at a time, each next to an already placed one; each placement
            // takes the new links it makes off remainingPoints.
            int remainingFishGroups = totalFishGroup;

            int difference = 0;
            GridAttr startGrid = null;
            GridAttr surroundGrid = null;

            // The first group starts a chain and makes no links; every later group is placed on
            // the edge of what is already placed.
            for (int fishGroupCounter = 0; fishGroupCounter < totalFishGroup; fishGroupCounter++)
            {

                // Spare points per remaining group, clamped to 0..2. Example: 7 points and 6
                // groups give 1, so the start prefers a cell with 3 neighbours.
                difference = Mathf.Clamp((remainingPoints - remainingFishGroups), 0, 2);
                // Select Random Starting Grid for 2n Grid and Setup FishGroupAttr
                if (fishGroupCounter == 0)
                {
                    // The start cell is taken from the layer with 2 + difference neighbours,
                    // falling back to fewer neighbours and then to any unused cell.
                    switch (difference)
                    {
                        case 0:
                            if (gridListOf_2Points.Count > 0)
                            {
                                startGrid = gridListOf_2Points[Random.Range(0, gridListOf_2Points.Count)];
                            }
                            else
                            {
                                startGrid = unusedGridList[Random.Range(0, unusedGridList.Count)];
                            }
                            break;

                        case 1:
                            if (gridListOf_3Points.Count > 0)
                            {
                                startGrid = gridListOf_3Points[Random.Range(0, gridListOf_3Points.Count)];
                            }
                            else if (gridListOf_2Points.Count > 0)
                            {
                                startGrid = gridListOf_2Points[Random.Range(0, gridListOf_2Points.Count)];
                            }
                            else
                            {
                                startGrid = unusedGridList[Random.Range(0, unusedGridList.Count)];
                            }
                            break;

                        case 2:
                            if (gridListOf_4Points.Count > 0)
                            {
                                startGrid = gridListOf_4Points[Random.Range(0, gridListOf_4Points.Count)];
                            }
                            else if (gridListOf_3Points.Count > 0)
                            {
                                startGrid = gridListOf_3Points[Random.Range(0, gridListOf_3Points.Count)];
                            }
                            else if (gridListOf_2Points.Count > 0)
                            {
                                startGrid = gridListOf_2Points[Random.Range(0, gridListOf_2Points.Count)];
                            }
                            else
                            {
                                startGrid = unusedGridList[Random.Range(0, unusedGridList.Count)];
                            }
                            break;

                        default:
                            break;
                    }

                    // The first group makes no connection, so remainingPoints is not reduced here.
                    FishGroupGenerate(gridAttrPosArray, startGrid.gridRowPosIndex, startGrid.gridColumnPosIndex, fishGroupCounter,
                        ref totalFishGroupArray, ref totalFishGroupArrayCounter, ref totalFishGroupList,
                        ref usedGridList, ref unusedGridList, ref surroundGridList);

                    // Later iterations recompute this from usedGridList.Count, which gives the
                    // same value.
                    remainingFishGroups--;
                }

                // Select Surrounding Grid for 3n|4n Grid and Setup FishGroupAttr
                else
                {
                    // Setup Possible Surrounding Grids
                    FindSurroundGrids(usedGridList[fishGroupCounter - 1].gridRowPosIndex, usedGridList[fishGroupCounter - 1].gridColumnPosIndex,
                        ref gridAttrPosArray, ref usedGridList, ref surroundGridList);
                    // Neighbours of the group placed last are added to the candidate list, which
                    // keeps the candidates of earlier groups. Sorting by new links, then by
                    // neighbour count, puts the candidate making the fewest links first and the
                    // one making the most last.
                    surroundGridList = surroundGridList.OrderBy(x => x.connectionPointsAffect).ThenBy(x => x.connectionPointsTotal).ToList();

                    difference = Mathf.Clamp((remainingPoints - remainingFishGroups), 0, 2);
                    // With no spare points the candidate with the fewest new links is taken;
                    // otherwise the one with the most. Example: 4 points left for 2 groups gives
                    // difference 2 and picks the last entry.
                    if (difference <= 0)
                    {
                        surroundGrid = surroundGridList[0];
                    }
                    else
                    {
                        surroundGrid = surroundGridList[surroundGridList.Count - 1];
                    }

                    // Connecting Process
                    if (remainingPoints >= surroundGrid.connectionPointsAffect)
                    {
                        // The group goes in only when the points left can cover the links it
                        // makes; otherwise the try is abandoned.
                        FishGroupGenerate(gridAttrPosArray, surroundGrid.gridRowPosIndex, surroundGrid.gridColumnPosIndex, fishGroupCounter,
                            ref totalFishGroupArray, ref totalFishGroupArrayCounter, ref totalFishGroupList,
                            ref usedGridList, ref unusedGridList, ref surroundGridList);
                        // ConnectionPointsCheck below writes one connection point for each placed
                        // neighbour of the new cell, the same number just subtracted as
                        // connectionPointsAffect.
                        remainingFishGroups = totalFishGroup - usedGridList.Count;
                        remainingPoints -= surroundGrid.connectionPointsAffect;

                        // Check the connectable valid point and Record
                        pointsCounter = ConnectionPointsCheck(surroundGrid.gridRowPosIndex, surroundGrid.gridColumnPosIndex,
                            pointsCounter, ref gridAttrPosArray, ref usedGridList, ref connectPoints);
                    }
                    else
                    {
                        // More points than are left: this try is a miss and QuestionSetup retries.
                        remainingPoints = -1;
                        break;
                    }
                }
            }

            // A try counts only when the points were used up exactly; leftover points or an
            // abandoned placement leave fishGroupReady false, and QuestionSetup tries again.
            if (remainingPoints != 0)
            {
                yield return null;
                fishGroupReady = false;
            }
            else
            {
                yield return null;

                // Answer Generation
                FishAttr[][] totalFishArray;
                // AnswerGenerate fills the two facing fish of every connection point as a matching
                // pair; IdleFishSetup then fills every slot still empty with random fish.
                AnswerGenerate(connectPoints, totalFishGroupList, out totalFishArray);
                IdleFishSetup(usedGridList, totalFishGroupList, ref totalFishArray);

                // Set Original Answer
                var originalAnswer = new FishAttr[totalFishArray.Length][];
                for (int i = 0; i < totalFishArray.Length; i++)
                {
                    originalAnswer[i] = new FishAttr[totalFishArray[i].Length];
                    for (int j = 0; j < totalFishArray[i].Length; j++)
                    {
                        originalAnswer[i][j] = new FishAttr(totalFishArray[i][j]);
                    }
                }


                // Turn Answer into Question
                questionReady = false;
                int loopCounter = 0;
                // Each pass scrambles the same arrays again on top of the last one, until the
                // result has at least one pair that does not match; up to 999 passes are made,
                // each one frame apart.
                while (!questionReady)
                {
                    loopCounter++;
                    if (loopCounter < 1000)
                    {
                        Debug.Log("ChangeAnswerToQuestion try: " + loopCounter);
                        // Rotating and swapping change totalFishArray and the belongingGridIndex
                        // of the swapped groups, so the solved layout is gone after the first
                        // pass.
                        questionReady = ChangeAnswerToQuestion(ref totalFishGroupArray, ref totalFishArray, ref connectPoints, totalFishGroupList);
                        yield return null;
                    }
                    else
                    {
                        Debug.LogError("Loop too many times!");
                        break;
                    }
                }

                // Set Question
                var question = new FishAttr[totalFishArray.Length][];
                for (int i = 0; i < totalFishArray.Length; i++)
                {
                    question[i] = new FishAttr[totalFishArray[i].Length];
                    for (int j = 0; j < totalFishArray[i].Length; j++)
                    {
                        question[i][j] = new FishAttr(totalFishArray[i][j]);
                    }
                }

                // Group Data Migration
                this.connectPoints = connectPoints;
                // The grid, group list and fish data reach the model and the engine field only on
                // a successful try, so failed tries leave no partial data.
                dataModel.gridAttrPosArray = gridAttrPosArray;
                dataModel.totalFishGroupList = totalFishGroupList;
                dataModel.totalFishArray = totalFishArray;

                yield return null;
                // Waits one more frame before signalling success to the retry loop in
                // QuestionSetup.
                fishGroupReady = true;
            }
        }
        
        /// <summary>
        /// Builds a jagged array with one slot per FishGroupType value, each slot an array sized to
        /// that type's count; FishGroupGenerate fills them in placement order.
        /// </summary>
        private void SetupFishGroupAttrs(int _rotateNum, int _shiftNum, int _freeNum, int _lockNum,
            out FishGroupAttr[][] totalFishGroupArray, out int[] totalFishGroupArrayCounter, out List<FishGroupAttr> totalFishGroupList)
        {
            FishGroupAttr[] rotateArray = new FishGroupAttr[_rotateNum]; 
            FishGroupAttr[] shiftArray = new FishGroupAttr[_shiftNum];
            FishGroupAttr[] freeArray = new FishGroupAttr[_freeNum];
            FishGroupAttr[] lockArray = new FishGroupAttr[_lockNum];

            // The Array that stores the all fishGroup attribute
            totalFishGroupArray = new FishGroupAttr[System.Enum.GetValues(typeof(FishGroupType)).Length][];

            // Free -> 0
            totalFishGroupArray[(int)FishGroupType.free] = freeArray;
            // Rotate -> 1
            totalFishGroupArray[(int)FishGroupType.rotate] = rotateArray;
            // Shift -> 2
            totalFishGroupArray[(int)FishGroupType.shift] = shiftArray;
            // Lock -> 3
            totalFishGroupArray[(int)FishGroupType.locked] = lockArray;

            // Counter for each FishGroup[index] type
            totalFishGroupArrayCounter = new int[System.Enum.GetValues(typeof(FishGroupType)).Length];
            // Set Empty
            for (int i = 0; i < totalFishGroupArrayCounter.Length; i++)
            {
                totalFishGroupArrayCounter[i] = 0;
            }

            // The List that store the selected fishGroup
            totalFishGroupList = new List<FishGroupAttr>();
        }

        /// <summary>
        /// Splits the cells by neighbour count; Where keeps the sorted order inside each layer.
        /// </summary>
        private void SetupConnectPointsGridList(List<GridAttr> _totalGridList, out List<GridAttr> gridListOf_2Points, 
            out List<GridAttr> gridListOf_3Points, out List<GridAttr> gridListOf_4Points)
        {
            // Sorts the local copy by neighbour count before the split.
            _totalGridList = (from data in _totalGridList orderby data.connectionPointsTotal select data).ToList();

            // 2Points Layer
            IEnumerable<GridAttr> query = _totalGridList.Where(data => data.connectionPointsTotal == 2);
            // Each layer is its own new list, so later changes to one layer do not touch the
            // others.
            gridListOf_2Points = new List<GridAttr>(query);

            // 3Points Layer
            query = _totalGridList.Where(data => data.connectionPointsTotal == 3);
            gridListOf_3Points = new List<GridAttr>(query);

            // 4Points Layer
            query = _totalGridList.Where(data => data.connectionPointsTotal == 4);
            gridListOf_4Points = new List<GridAttr>(query);
        }

        /// <summary>
        /// Places one group on the cell at row and column: it marks the cell used, picks a type and
        /// records the group both in its type array and in placement order.
        /// </summary>
        private void FishGroupGenerate(GridAttr[,] gridAttrPosArray, int row, int column, int index,
            ref FishGroupAttr[][] totalFishGroupArray, ref int[] totalFishGroupArrayCounter, ref List<FishGroupAttr> totalFishGroupList,
            ref List<GridAttr> usedGridList, ref List<GridAttr> unusedGridList, ref List<GridAttr> surroundGridList)
        {
            // The cell object itself goes into usedGridList, so later lookups by gridIndex find it
            // there.
            GridAttr targetGrid = gridAttrPosArray[row, column];
            usedGridList.Add(targetGrid);

            // Remove key grid from unused list
            int i = -1;
            // The cell is removed from the unused and candidate lists by gridIndex, and only when
            // present; the start cell is never in the candidate list.
            i = unusedGridList.FindIndex(g => g.gridIndex == targetGrid.gridIndex);
            if (i >= 0)
            {
                unusedGridList.RemoveAt(unusedGridList.FindIndex(g => g.gridIndex == targetGrid.gridIndex));
            }
            // Remove key grid from surround list
            i = surroundGridList.FindIndex(g => g.gridIndex == targetGrid.gridIndex);
            if (i >= 0)
            {
                surroundGridList.RemoveAt(surroundGridList.FindIndex(g => g.gridIndex == targetGrid.gridIndex));
            }

            // Random pick random FishGroupType base on the current total FishGroup and setup totalFishGroupArray
            List<int> totalFishGroupArrayRandomPool = FishGroupTypeRandomPoolSetup(totalFishGroupArray, totalFishGroupArrayCounter);
            // The type is drawn from those that still have free slots, so each type ends up with
            // exactly its configured count once all groups are placed.
            int selectedFishGroupType = RandomFishGroupTypeAssign(totalFishGroupArrayRandomPool);

            // Setup FishGroupAttr and Assign to the list
            FishGroupAttr fishGroup = new FishGroupAttr();
            fishGroup.belongingGridIndex = targetGrid.gridIndex;
            // index is the placement counter, so fishGroupIndex runs 0..count−1 in list order;
            // AnswerGenerate and InstantiateQuestion use it as a row index into totalFishArray.
            fishGroup.fishGroupIndex = index;
            fishGroup.fishGroupTypeIndex = selectedFishGroupType;
            // Example: the second free group goes into the free array at slot 1, and the free
            // counter moves to 2.
            totalFishGroupArray[fishGroup.fishGroupTypeIndex][totalFishGroupArrayCounter[fishGroup.fishGroupTypeIndex]] = fishGroup;
            totalFishGroupArrayCounter[fishGroup.fishGroupTypeIndex]++;
            totalFishGroupList.Add(fishGroup);
        }
        
        /// <summary>
        /// Lists each type that has a non-zero count and unfilled slots, once each; the draw is
        /// uniform over types, not weighted by slots left. Example: 1 free slot and 3 rotate slots
        /// left give each type a 50% chance.
        /// </summary>
        private List<int> FishGroupTypeRandomPoolSetup(FishGroupAttr[][] totalFishGroupArray, int[] totalFishGroupArrayCounter)
        {
            List<int> _pool = new List<int>();
            for (int i = 0; i < System.Enum.GetValues(typeof(FishGroupType)).Length; i++)
            {
                // Types configured with zero groups are skipped, so they can never be drawn.
                if (totalFishGroupArray[i].Length != 0)
                {
                    if (totalFishGroupArrayCounter[i] < totalFishGroupArray[i].Length)
                    {
                        _pool.Add(i);
                    }
                }
            }
            return _pool;
        }

        /// <summary>
        /// Random.Range on integers excludes its upper bound, so every index of the pool can come
        /// up.
        /// </summary>
        private int RandomFishGroupTypeAssign(List<int> _pool)
        {
            // An empty pool would make this index 0 and fail, so it must only be called while some
            // type still has a free slot.
            int randomIndex = Random.Range(0, _pool.Count);
            return _pool[randomIndex];
        }

        /// <summary>
        /// Adds the in-grid neighbours of one cell to the candidate list, skipping cells that are
        /// used or already listed, then works out for every candidate how many placed groups it
        /// touches.
        /// </summary>
        private void FindSurroundGrids(int row, int column, ref GridAttr[,] gridAttrPosArray,
            ref List<GridAttr> usedGridList, ref List<GridAttr> surroundGridList)
        {
            // Get the possible next grid
            for (int i = 0; i < System.Enum.GetValues(typeof(FishPosition)).Length; i++)
            {
                // The switch runs cases 0–3 (top, right, bottom, left), one per FishPosition
                // value.
                int tempIndex = 0;
                int tempGridIndex = -1;

                switch (i)
                {
                    // 0:'Top'
                    case 0:
                        tempIndex = row - 1;
                        // Bounds are checked before indexing; the null check guards cells with no
                        // GridAttr.
                        if (tempIndex >= 0 && gridAttrPosArray[tempIndex, column] != null)
                        {
                            tempGridIndex = gridAttrPosArray[tempIndex, column].gridIndex;
                            // The two FindIndex checks keep the candidate list free of used cells
                            // and of duplicates.
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0 &&
                                surroundGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0)
                            {
                                surroundGridList.Add(gridAttrPosArray[tempIndex, column]);
                            }
                        }
                        break;

                    // 1:'Right'
                    case 1:
                        tempIndex = column + 1;
                        if (tempIndex <= gridAttrPosArray.GetLength(1) - 1 && gridAttrPosArray[row, tempIndex] != null)
                        {
                            tempGridIndex = gridAttrPosArray[row, tempIndex].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0 &&
                                surroundGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0)
                            {
                                surroundGridList.Add(gridAttrPosArray[row, tempIndex]);
                            }
                        }
                        break;

                    // 2:'Bottom'
                    case 2:
                        tempIndex = row + 1;
                        if (tempIndex <= gridAttrPosArray.GetLength(0) - 1 && gridAttrPosArray[tempIndex, column] != null)
                        {
                            tempGridIndex = gridAttrPosArray[tempIndex, column].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0 &&
                                surroundGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0)
                            {
                                surroundGridList.Add(gridAttrPosArray[tempIndex, column]);
                            }
                        }
                        break;

                    // 3:'Left'
                    case 3:
                        tempIndex = column - 1;
                        if (tempIndex >= 0 && gridAttrPosArray[row, tempIndex] != null)
                        {
                            tempGridIndex = gridAttrPosArray[row, tempIndex].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0 &&
                                surroundGridList.FindIndex(g => g.gridIndex == tempGridIndex) < 0)
                            {
                                surroundGridList.Add(gridAttrPosArray[row, tempIndex]);
                            }
                        }
                        break;

                    default:
                        break;
                }
            }


            // Get the possibility of connection point
            for (int i = 0; i < surroundGridList.Count; i++)
            {
                // The count is redone for every candidate on every call, because each new
                // placement can raise the count of candidates already in the list.
                int tempCounter = 0;

                for (int j = 0; j < System.Enum.GetValues(typeof(FishPosition)).Length; j++)
                {
                    int tempIndex = 0;
                    int grid_index = -1;

                    switch (j)
                    {
                        // 0:'Top'
                        case 0:
                            tempIndex = surroundGridList[i].gridRowPosIndex - 1;
                            if (tempIndex >= 0)
                            {
                                grid_index = gridAttrPosArray[tempIndex, surroundGridList[i].gridColumnPosIndex].gridIndex;
                                if (usedGridList.FindIndex(g => g.gridIndex == grid_index) >= 0)
                                {
                                    tempCounter++;
                                }
                            }
                            break;

                        // 1:'Right'
                        case 1:
                            tempIndex = surroundGridList[i].gridColumnPosIndex + 1;
                            if (tempIndex <= gridAttrPosArray.GetLength(1) - 1)
                            {
                                grid_index = gridAttrPosArray[surroundGridList[i].gridRowPosIndex, tempIndex].gridIndex;
                                if (usedGridList.FindIndex(g => g.gridIndex == grid_index) >= 0)
                                {
                                    tempCounter++;
                                }
                            }
                            break;

                        // 2:'Bottom'
                        case 2:
                            tempIndex = surroundGridList[i].gridRowPosIndex + 1;
                            if (tempIndex <= gridAttrPosArray.GetLength(0) - 1)
                            {
                                grid_index = gridAttrPosArray[tempIndex, surroundGridList[i].gridColumnPosIndex].gridIndex;
                                if (usedGridList.FindIndex(g => g.gridIndex == grid_index) >= 0)
                                {
                                    tempCounter++;
                                }
                            }
                            break;

                        // 3:'Left'
                        case 3:
                            tempIndex = surroundGridList[i].gridColumnPosIndex - 1;
                            if (tempIndex >= 0)
                            {
                                grid_index = gridAttrPosArray[surroundGridList[i].gridRowPosIndex, tempIndex].gridIndex;
                                if (usedGridList.FindIndex(g => g.gridIndex == grid_index) >= 0)
                                {
                                    tempCounter++;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
                // Example: a candidate with placed groups above it and to its left gets 2, so
                // placing a group there creates 2 connection points.
                surroundGridList[i].connectionPointsAffect = tempCounter;
            }
        }

        /// <summary>
        /// Records one connection point for each placed neighbour of the cell just placed, checking
        /// top, right, bottom and left in that order, and returns the advanced write index.
        /// </summary>
        private int ConnectionPointsCheck(int row, int column, int counter, ref GridAttr[,] gridAttrPosArray,
           ref List<GridAttr> usedGridList, ref ConnectionPoint[] connectPoints)
        {

            // Get the possible next grid
            for (int i = 0; i < System.Enum.GetValues(typeof(FishPosition)).Length; i++)
            {
                int tempIndex = 0;
                int tempGridIndex;

                // The placed cell is passed as the first grid and its neighbour as the second, so
                // gridIndex[0] of each point is the later-placed group.
                switch (i)
                {
                    // 0:'Top'
                    case 0:
                        tempIndex = row - 1;
                        if (tempIndex >= 0 && gridAttrPosArray[tempIndex, column] != null)
                        {
                            tempGridIndex = gridAttrPosArray[tempIndex, column].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) >= 0)
                            {
                                // SaveConnectionPoints writes at index counter and returns counter
                                // + 1, which is passed on to the next direction.
                                counter = SaveConnectionPoints(gridAttrPosArray[row, column], gridAttrPosArray[tempIndex, column],
                                    counter, ref connectPoints);
                            }
                        }
                        break;

                    // 1:'Right'
                    case 1:
                        tempIndex = column + 1;
                        if (tempIndex <= gridAttrPosArray.GetLength(1) - 1 && gridAttrPosArray[row, tempIndex] != null)
                        {
                            tempGridIndex = gridAttrPosArray[row, tempIndex].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) >= 0)
                            {
                                counter = SaveConnectionPoints(gridAttrPosArray[row, column], gridAttrPosArray[row, tempIndex],
                                    counter, ref connectPoints);
                            }
                        }
                        break;

                    // 2:'Bottom'
                    case 2:
                        tempIndex = row + 1;
                        if (tempIndex <= gridAttrPosArray.GetLength(0) - 1 && gridAttrPosArray[tempIndex, column] != null)
                        {
                            tempGridIndex = gridAttrPosArray[tempIndex, column].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) >= 0)
                            {
                                counter = SaveConnectionPoints(gridAttrPosArray[row, column], gridAttrPosArray[tempIndex, column],
                                counter, ref connectPoints);
                            }
                        }
                        break;

                    // 3:'Left'
                    case 3:
                        tempIndex = column - 1;
                        if (tempIndex >= 0 && gridAttrPosArray[row, tempIndex] != null)
                        {
                            tempGridIndex = gridAttrPosArray[row, tempIndex].gridIndex;
                            if (usedGridList.FindIndex(g => g.gridIndex == tempGridIndex) >= 0)
                            {
                                counter = SaveConnectionPoints(gridAttrPosArray[row, column], gridAttrPosArray[row, tempIndex],
                                    counter, ref connectPoints);
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
            return counter;
        }
        
        /// <summary>
        /// Works out which side of oldGrid faces newGrid and which side of newGrid faces back, then
        /// writes both grid indexes and both fish slots at pointsCounter.
        /// </summary>
        private int SaveConnectionPoints(GridAttr oldGrid, GridAttr newGrid, int pointsCounter, ref ConnectionPoint[] connectPoints)
        {
            int oldGridFishIndex;
            int newGridFishIndex;
            // The flag is set to true and never changed, so each call writes a point.
            bool sameConnectionPair = true;

            // Old is which position in New
            if (newGrid.gridRowPosIndex - oldGrid.gridRowPosIndex == 0)
            {
                // In the same row, a larger column index on newGrid means it is to the right of
                // oldGrid.
                if (newGrid.gridColumnPosIndex - oldGrid.gridColumnPosIndex > 0)
                {
                    oldGridFishIndex = (int)FishPosition.right;
                }
                else
                {
                    oldGridFishIndex = (int)FishPosition.left;
                }
            }
            else if (newGrid.gridRowPosIndex - oldGrid.gridRowPosIndex > 0)
            {
                // A larger row index means newGrid is below; otherwise it is above.
                oldGridFishIndex = (int)FishPosition.bottom;
            }
            else
            {
                oldGridFishIndex = (int)FishPosition.up;
            }


            // New is which position in Old
            newGridFishIndex = (oldGridFishIndex + 2) % System.Enum.GetValues(typeof(FishPosition)).Length;

            // The facing slot on newGrid is the value two steps on, modulo the number of
            // FishPosition values; with four positions, 1 maps to 3 and 3 to 1.
            if (sameConnectionPair == true)
            {
                connectPoints[pointsCounter].gridIndex[0] = oldGrid.gridIndex;
                connectPoints[pointsCounter].gridIndex[1] = newGrid.gridIndex;
                connectPoints[pointsCounter].fishIndex[0] = oldGridFishIndex;
                connectPoints[pointsCounter].fishIndex[1] = newGridFishIndex;
                pointsCounter++;
            }
            return pointsCounter;
        }

        // InstantiateQuestion Control
        private void ScaleResizing()
        {
            // Only the row count changes the scale; wide grids are not scaled down.
            int row = gridPresenter.gridPosArray.GetLength(0);
            int column = gridPresenter.gridPosArray.GetLength(1);

            // Calculate Grid Size
            float targetScale = 1;

            // Scale drops 0.15 for each row from the fourth to the sixth, so it never goes below
            // 0.55. Example: 4 rows give 0.85, 5 give 0.7, 6 or more give 0.55.
            if (row > 3)
            {
                for (int i = 3; i < row; i++)
                {
                    if (i <= 5)
                    {
                        targetScale -= 0.15f;
                    }
                }
            }

            // Cells are resized from the default, not from the current size, so repeated calls do
            // not shrink them further.
            gridLayout.cellSize = new Vector2(gridDefaultCellSize.x * targetScale, gridDefaultCellSize.y * targetScale);
            
            // Only grids holding a group get their group view scaled to match the cells.
            for (int i = 0; i < gridPresenter.usedGridList.Count; i++)
            {
                gridPresenter.usedGridList[i].fishGroupView.GetComponent<RectTransform>().localScale = new Vector3(targetScale, targetScale, 1);
            }
        }

        // Main Part: Answer Generation
        private void AnswerGenerate(ConnectionPoint[] connectPoints, List<FishGroupAttr> totalFishGroupList, out FishAttr[][] totalFishArray)
        {
            List<FishAttr> fishPool = new List<FishAttr>();
            // One four-slot fish array per group, indexed by fishGroupIndex; slots with no
            // connection stay null until IdleFishSetup fills them.
            totalFishArray = new FishAttr[totalFishGroupList.Count][];
            for (int i = 0; i < totalFishGroupList.Count; i++)
            {
                totalFishArray[i] = new FishAttr[4];
            }

            // Each connection point gets one matching pair: a shared random colour and two
            // patterns that add up to fishPresenter.fishType.Length.
            for (int i = 0; i < connectPoints.Length; i++)
            {
                // Random FishGroup 1 Pattern
                int tempRandomPattern = Random.Range(1, 3);
                // Random FishGroup 2 Pattern
                int tempPairPattern = fishPresenter.fishType.Length - tempRandomPattern;
                // Example: if fishType.Length is 3, a first pattern of 1 pairs with 2 and 2 pairs
                // with 1, both with the same colour index from 0..colorPoolNum−1.
                int colorTypeIndex = Random.Range(0, dataModel.colorPoolNum);
                // First Point concat to Pair Point
                FishAttr tempFirstFish = new FishAttr();
                tempFirstFish.patternId = tempRandomPattern;
                tempFirstFish.colorId = colorTypeIndex;

                int gridIndex0 = connectPoints[i].gridIndex[0];
                // The group is found by the cell it sits on; at this point no group has been
                // moved, so this gives the cell's original occupant.
                int fishGroup0 = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex0).fishGroupIndex;
                // Save to Current Connect Record
                totalFishArray[fishGroup0][connectPoints[i].fishIndex[0]] = new FishAttr(tempFirstFish);

                // Second Point concat to First Point
                FishAttr tempSecondFish = new FishAttr();
                tempSecondFish.patternId = tempPairPattern;
                tempSecondFish.colorId = colorTypeIndex;

                int gridIndex1 = connectPoints[i].gridIndex[1];
                // Each fish is stored as a copy, so later changes to one fish cannot affect
                // another.
                int fishGroup1 = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex1).fishGroupIndex;
                // Save to Current Connect Record
                totalFishArray[fishGroup1][connectPoints[i].fishIndex[1]] = new FishAttr(tempSecondFish);
            }
        }
        /// <summary>
        /// Fills every slot that AnswerGenerate left null with a fish of random pattern 1 or 2 and
        /// random colour; these slots face no partner, so they never count toward a match.
        /// </summary>
        private void IdleFishSetup(List<GridAttr> usedGridList, List<FishGroupAttr> totalFishGroupList, ref FishAttr[][] totalFishArray)
        {
            // FishGroup
            for (int i = 0; i < usedGridList.Count; i++)
            {
                int gridIndex = usedGridList[i].gridIndex;
                int fishGroupIndex = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex).fishGroupIndex;
                // Fish Setup
                for (int j = 0; j < System.Enum.GetValues(typeof(FishPosition)).Length; j++)
                {
                    // A slot already filled by AnswerGenerate is left alone, so the pairs stay
                    // intact.
                    FishAttr fish = totalFishArray[fishGroupIndex][j];
                    if (fish == null)
                    {
                        // Random FishGroup 1 Pattern
                        int tempRandomPattern = Random.Range(1, 3);
                        int colorTypeIndex = Random.Range(0, dataModel.colorPoolNum);
                        // First Point concat to Pair Point
                        FishAttr tempFirstFish = new FishAttr();
                        tempFirstFish.patternId = tempRandomPattern;
                        tempFirstFish.colorId = colorTypeIndex;
                        // Save to Current Connect Record
                        totalFishArray[fishGroupIndex][j] = tempFirstFish;
                    }
                }
            }
        }
        
        // Main Part: Change Answer to Question
        private bool ChangeAnswerToQuestion(ref FishGroupAttr[][] totalFishGroupArray, ref FishAttr[][] totalFishArray,
            ref ConnectionPoint[] connectPoints, List<FishGroupAttr> totalFishGroupList)
        {
            // Rotate Fish of Rotate FishGroup
            for (int i = 0; i < totalFishGroupArray[(int)FishGroupType.rotate].Length; i++)
            {
                // Each rotate group is turned 1 to 3 steps with four positions, never a full turn,
                // so its orientation always changes on each pass.
                int fishGroupIndex= totalFishGroupArray[(int)FishGroupType.rotate][i].fishGroupIndex;
                
                int counter = Random.Range(1, System.Enum.GetValues(typeof(FishPosition)).Length);
                for (int j = 0; j < counter; j++)
                {
                    totalFishArray[fishGroupIndex] = RotateFishAttrArray(totalFishArray[fishGroupIndex]);
                }
            }

            // Rotate Fish of Free FishGroup
            for (int i = 0; i < totalFishGroupArray[(int)FishGroupType.free].Length; i++)
            {
                // Free groups are also rotated and then, like shift groups, may be swapped below.
                int fishGroupIndex = totalFishGroupArray[(int)FishGroupType.free][i].fishGroupIndex;

                int counter = Random.Range(1, System.Enum.GetValues(typeof(FishPosition)).Length);
                for (int j = 0; j < counter; j++)
                {
                    totalFishArray[fishGroupIndex] = RotateFishAttrArray(totalFishArray[fishGroupIndex]);
                }
            }

            // Two Types FishGroup Add-up to shuffle
            int counterArray = totalFishGroupArray[(int)FishGroupType.shift].Length;
            // Shift and free groups go into one array, so their cells can be swapped with each
            // other; rotate and locked groups stay in place.
            int freeArray = totalFishGroupArray[(int)FishGroupType.free].Length;
            int totalArray = counterArray + freeArray;
            FishGroupAttr[] combineArray = new FishGroupAttr[totalArray];
            int index = 0;
            for (int i = 0; i < counterArray; i++)
            {
                combineArray[index] = totalFishGroupArray[(int)FishGroupType.shift][i];
                index++;
            }
            for (int i = 0; i < freeArray; i++)
            {
                combineArray[index] = totalFishGroupArray[(int)FishGroupType.free][i];
                index++;
            }

            // Shuffle Two Types FishGroup's grid
            int shuffleLoopCounter = Random.Range(totalArray + 1, (totalArray * 2) + 1);
            // Swapping needs two groups, because the do-while picks a partner index different from
            // the first and could not end with only one group.
            if (counterArray + freeArray > 1)
            {
                for (int i = 0; i < shuffleLoopCounter; i++)
                {
                    int targetIndex = Random.Range(0, combineArray.Length);
                    int switchIndex;
                    do
                    {
                        // Example: 3 movable groups give Random.Range(4, 7), so 4 to 6 random
                        // swaps.
                        switchIndex = Random.Range(0, combineArray.Length);
                    }
                    while (switchIndex == targetIndex);
                    // Only the belongingGridIndex values are swapped; each group keeps its fish,
                    // so the fish move with the group to its new cell.
                    SwitchFishGroupAttrPos(ref combineArray[targetIndex], ref combineArray[switchIndex]);
                }
            }

            // Check is question still has valid connection pair
            return CheckIsQuestionReady(ref connectPoints, totalFishGroupList, totalFishArray);
        }

        /// <summary>
        /// Rotates the array one step in place: [A, B, C, D] becomes [B, C, D, A]. The same array
        /// comes back, and null is passed through unchanged.
        /// </summary>
        private FishAttr[] RotateFishAttrArray(FishAttr[] fishArray)
        {
            if (fishArray != null)
            {
                // The first element is saved before the loop shifts every other element down one
                // place.
                FishAttr first = fishArray[0];
                for (int i = 0; i < fishArray.Length - 1; i++)
                {
                    fishArray[i] = fishArray[i + 1];
                }
                fishArray[fishArray.Length - 1] = first;
            }
            return fishArray;
        }
        /// <summary>
        /// Swaps only the cell indexes of the two groups; views are not touched, since this runs
        /// before any view exists.
        /// </summary>
        private void SwitchFishGroupAttrPos(ref FishGroupAttr draggingGroup, ref FishGroupAttr destinationGroup)
        {
            int temp = draggingGroup.belongingGridIndex;
            int temp2 = destinationGroup.belongingGridIndex;
            draggingGroup.belongingGridIndex = temp2;
            destinationGroup.belongingGridIndex = temp;
        }

        // QuestionInfoCode
        private bool CheckIsQuestionReady(ref ConnectionPoint[] connectPoints, List<FishGroupAttr> totalFishGroupList, FishAttr[][] totalFishArray)
        {
            // A point matches when both facing fish share a colour and differ in pattern, the same
            // rule CountMatchedConnectPoints applies during play.
            for (int i = 0; i < connectPoints.Length; i++)
            {
                int firstPoint = 0;
                int secondPoint = 1;
                bool isColorMatch = false;
                bool isPatternMatch = false;
                int gridIndex0 = connectPoints[i].gridIndex[firstPoint];
                int gridIndex1 = connectPoints[i].gridIndex[secondPoint];
                int fishGroupIndex0 = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex0).fishGroupIndex;
                int fishGroupIndex1 = totalFishGroupList.Find(fg => fg.belongingGridIndex == gridIndex1).fishGroupIndex;
                FishAttr first = totalFishArray[fishGroupIndex0][connectPoints[i].fishIndex[firstPoint]];
                FishAttr second = totalFishArray[fishGroupIndex1][connectPoints[i].fishIndex[secondPoint]];

                // Both conditions are required; two fish with the same colour and the same pattern
                // do not match.
                if (first.colorId == second.colorId)
                {
                    isColorMatch = true;
                }
                if (first.patternId != second.patternId)
                {
                    isPatternMatch = true;
                }

                // Set Fish Match
                if (isColorMatch && isPatternMatch)
                {
                    connectPoints[i].isMatch = true;
                }
                else
                {
                    connectPoints[i].isMatch = false;
                }
            }

            // If all of the point is match, restart the generation
            for (int i = 0; i < connectPoints.Length; i++)
            {
                // Returns false only when every point matches; the first point that does not match
                // ends the scan with true. Example: [match, match, no match] breaks at index 2 and
                // returns true.
                if (connectPoints[i].isMatch)
                {
                    // With no connection points the loop does not run and the method returns true.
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

        // InstantiateQuestion
        private void InstantiateQuestion()
        {
            // GridView
            gridPresenter.InitGridList();
            // constraintCount set to the column count makes the layout group wrap cells into rows
            // of that width.
            gridPresenter.CreateGridPosArray(dataModel.gridRowNum, dataModel.gridColumnNum);
            gridLayout.constraintCount = dataModel.gridColumnNum;
            for (int i = 0; i < dataModel.gridRowNum; i++)
            {
                for (int j = 0; j < dataModel.gridColumnNum; j++)
                {
                    gridPresenter.CreateGrid(dataModel.gridAttrPosArray[i, j], gridLayout.gameObject.transform);
                    // Cells are created row-major, so the position of a grid in totalGridList
                    // equals its gridIndex.
                    gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[i, j]);
                    
                    // Save FirstGrid for each Connection Point
                    for (int x = 0; x < connectPoints.Length; x++)
                    {
                        // Each connection point is bound to the grid views at both of its ends, so
                        // match checks during play read the fish shown there.
                        if (connectPoints[x].gridIndex[0] == dataModel.gridAttrPosArray[i, j].gridIndex)
                        {
                            connectPoints[x].gridPair[0] = gridPresenter.gridPosArray[i, j];
                        }
                        if(connectPoints[x].gridIndex[1] == dataModel.gridAttrPosArray[i, j].gridIndex)
                        {
                            connectPoints[x].gridPair[1] = gridPresenter.gridPosArray[i, j];
                        }
                    }
                }
            }

            // FishGroupView
            fishGroupPresenter.SetupFishGroupArrays(rotateNum, shiftNum, freeNum, lockedNum);
            // Each group is placed on the cell in its belongingGridIndex, which after scrambling
            // may differ from the cell it was generated on.
            for (int i = 0; i < dataModel.totalFishGroupList.Count; i++)
            {
                int gridIndex = dataModel.totalFishGroupList[i].belongingGridIndex;
                // The grid is looked up by its data index, not by list position.
                GridView targetGrid = gridPresenter.totalGridList.Find(g => g.attr.gridIndex == gridIndex);
                fishGroupPresenter.CreateFishGroup(dataModel.totalFishGroupList[i], targetGrid);
                gridPresenter.usedGridList.Add(targetGrid);

                // FishView
                int fishGroupIndex = dataModel.totalFishGroupList[i].fishGroupIndex;
                // The fish array is looked up by fishGroupIndex, so each view shows the fish
                // generated for its own group.
                FishAttr[] fishArray = dataModel.totalFishArray[fishGroupIndex];
                for (int j = 0; j < fishArray.Length; j++)
                {
                    fishPresenter.SetupFish(targetGrid.fishGroupView.fish[j], fishArray[j]);
                }
            }

            // Set unUsedGrid layout turn off.
            for (int i = 0; i < gridPresenter.totalGridList.Count; i++)
            {
                // Any grid without a group goes to the unused list, and the loop below turns off
                // the image on its first child.
                if (!gridPresenter.usedGridList.Contains(gridPresenter.totalGridList[i]))
                {
                    gridPresenter.unusedGridList.Add(gridPresenter.totalGridList[i]);
                }
            }
            
            // HIDE the FishGroup That Has NO Connection Point (So it is Unused)
            for (int i = 0; i < gridPresenter.unusedGridList.Count; i++)
            {
                // Assumes every grid view has at least one child carrying an Image.
                gridPresenter.unusedGridList[i].transform.GetChild(0).GetComponent<Image>().enabled = false;
            }


            // Setup Match Fish Animation
            for (int i = 0; i < connectPoints.Length; i++)
            {
                // isMatch still holds the result of the last CheckIsQuestionReady pass, so pairs
                // that already match show the match animation from the start.
                if (connectPoints[i].isMatch)
                {
                    for (int j = 0; j < connectPoints[i].gridIndex.Length; j++)
                    {
                        int k = connectPoints[i].fishIndex[j];
                        // Pattern Stay
                        connectPoints[i].gridPair[j].fishGroupView.fish[k].PlayMatchAnim(true);
                    }
                }
            }
        }

        /// Touch Controller
        // -------------- Input Control --------------
        public void TapDetect(bool touching, FishGroupView fishGroup, PointerEventData _data)
        {
            // Presses and releases while game input is off are logged as invalid input instead.
            if (CheckInputEnabled(InputGroupType.game))
            {
                // A second press while one is already held is ignored, so only one group is
                // handled at a time.
                if (touching && isTouching)
                {
                    return;
                }

                // The flag follows every accepted press or release, including a release of a
                // different group.
                isTouching = touching;
                if (touching)
                {
                    // Start touch
                    reactionTime = GameGM.instance.GetUnscaledGameTime() - lastReactTime;
                    // The group, the press time, the world position and the starting cell are kept
                    // for the records made on release or drag.
                    touchingFishGroup = fishGroup;

                    fishGroup.startTouchTime = GameGM.instance.GetUnscaledGameTime();
                    fishGroup.startTouchPos = Camera.main.ScreenToWorldPoint(_data.position);
                    // startGridIndex is kept so the click record can show both the starting cell
                    // and the current one.
                    fishGroup.startGridIndex = fishGroup.attr.belongingGridIndex;
                }
                else if (touchingFishGroup == fishGroup)
                {
                    // Each release of the pressed group resets the reaction clock, whether or not
                    // a drag happened.
                    lastReactTime = GameGM.instance.GetUnscaledGameTime();
                    // Operate FishGroup by their types after touch end if not dragging
                    if (!isDragging)
                    {
                        // Only rotate and free groups rotate on a tap; a tap on a shift or locked
                        // group is logged as an error with the wrong-action animation and sound.
                        if (fishGroup.GetFishGroupType() == FishGroupType.rotate || fishGroup.GetFishGroupType() == FishGroupType.free)
                        {
                            recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, fishGroup.startTouchTime, GameGM.instance.GetUnscaledGameTime(), reactionTime,
                                fishGroup.attr.fishGroupIndex, fishGroup.startGridIndex, fishGroup.attr.belongingGridIndex, fishGroup.startTouchPos, Camera.main.ScreenToWorldPoint(_data.position));

                            // Restart the fish state
                            ResetMatchedFishAnim(fishGroup);
                            // Main Function
                            fishGroup.DropAnim();
                            // StartCoroutine runs RotateAction up to its first yield right away,
                            // so it reads touchingFishGroup before the line below clears it.
                            StartCoroutine(RotateAction(fishGroup));
                        }
                        else
                        {
                            recordModel.SaveClickError(dataModel.currentStage, dataModel.currentQuestion, fishGroup.startTouchTime, GameGM.instance.GetUnscaledGameTime(), reactionTime,
                                fishGroup.attr.fishGroupIndex, fishGroup.startGridIndex, fishGroup.attr.belongingGridIndex, fishGroup.startTouchPos, Camera.main.ScreenToWorldPoint(_data.position));
                            fishGroup.WrongActionAnim();
                            GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                        }
                    }
                    // Reset touching FishGroup
                    touchingFishGroup = null;
                }
            }
            else
            {
                InvalidGameInputReceive(_data);
            }
        }

        private IEnumerator RotateAction(FishGroupView _view)
        {
            // Game input stays off while the rotation plays, so no other tap or drag can start
            // during it.
            DisableInput(InputGroupType.game);
            
            bool animEnd = false;
            // The listener is replaced, so only this rotation's end releases the wait.
            touchingFishGroup.onAfterAnim.RemoveAllListeners();
            touchingFishGroup.onAfterAnim.AddListener(() =>
            {
                animEnd = true;
            });
            touchingFishGroup.Rotate();
            GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);
            GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.pressObjectSound);

            // Waits until the group's rotation animation reports that it has finished.
            yield return new WaitUntil(() => animEnd);

            // The check runs with this view, so the question does not end unless every pair now
            // matches.
            AnswerCheck(_view);

            // Input comes back straight away; _AnswerCheck turns it off again later if the
            // question turns out to be solved.
            EnableInput(InputGroupType.game);
        }

        /// <summary>
        /// Only shift and free groups can be lifted; starting a drag on any other type is logged as
        /// a drag error and shakes the group.
        /// </summary>
        private void CheckCanBeginDrag(PointerEventData _data, FishGroupView fishGroup)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                if (fishGroup.GetFishGroupType() == FishGroupType.shift || fishGroup.GetFishGroupType() == FishGroupType.free)
                {
                    recordModel.SaveStartDrag(dataModel.currentStage, dataModel.currentQuestion, fishGroup.startTouchTime, fishGroup.startTouchPos,
                        reactionTime, fishGroup.attr.fishGroupIndex, fishGroup.attr.belongingGridIndex);

                    // Main Action
                    fishGroup.BeginDragAnim();
                    // The layout group is turned off before the group is re-parented under it,
                    // because an active layout would snap the dragged group into a cell.
                    gridLayout.enabled = false;
                    fishGroup.parentToReturn = fishGroup.transform.parent;
                    // The original parent is stored so EndDragAction can put the group back.
                    fishGroup.transform.SetParent(gridLayout.transform);
                    // Moving to the last sibling draws the dragged group above the other groups.
                    fishGroup.transform.SetAsLastSibling();
                    ResetMatchedFishAnim(fishGroup);
                }
                else
                {
                    recordModel.SaveDragError(dataModel.currentStage, dataModel.currentQuestion, fishGroup.startTouchTime, GameGM.instance.GetUnscaledGameTime(), reactionTime,
                                fishGroup.attr.fishGroupIndex, fishGroup.startGridIndex, fishGroup.attr.belongingGridIndex, fishGroup.startTouchPos, Camera.main.ScreenToWorldPoint(_data.position));
                    fishGroup.WrongActionAnim();
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                }
            }
        }

        // nodrag for lock_icon and invalid
        private void CheckCanDrag(PointerEventData _data, FishGroupView fishGroup)
        {
            // Drag events are ignored while game input is off.
            if (CheckInputEnabled(InputGroupType.game))
            {
                // The flag is also set when a rotate or locked group is dragged, so releasing it
                // afterwards does not count as a tap.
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
        /// Finds the used grid nearest to the drop point and either swaps with its group or sends
        /// the dragged group home; the flag is cleared whatever the group's type.
        /// </summary>
        private void EndDrag(PointerEventData _data, FishGroupView currentFishGroup, RectTransform _rect)
        {
            isDragging = false;
            if (currentFishGroup.GetFishGroupType() == FishGroupType.shift || currentFishGroup.GetFishGroupType() == FishGroupType.free)
            {
                // Give buffer to the valid drag distance
                float maxValidDragValue = (_rect.sizeDelta.x * currentFishGroup.transform.localScale.x / 2);
                // In Viewport Distance
                float maxValidDragDistance = maxValidDragValue / GameGM.instance.commonUI.GetComponent<RectTransform>().sizeDelta.x;

                // The drop tolerance is half the group's scaled width, taken as a fraction of the
                // common UI width. Example: width 325 at scale 0.85 gives 138.1, which on a
                // 1080-wide UI is about 0.128 of the viewport.
                GridView targetIndex = new GridView();
                float distance = -1;
                // Searches every used grid in viewport space for the one nearest the dragged
                // group, including the group's own grid.
                for (int i = 0; i < gridPresenter.usedGridList.Count; i++)
                {
                    // Setup Default Value
                    if (i == 0)
                    {
                        // The first grid is the starting guess; distance stays −1 until a second
                        // grid is compared.
                        targetIndex = gridPresenter.usedGridList[0];
                    }
                    else
                    {
                        Vector2 currentTargetPos = Camera.main.WorldToViewportPoint(targetIndex.transform.position);
                        Vector2 currentFishGroupPos = Camera.main.WorldToViewportPoint(currentFishGroup.transform.position);
                        Vector2 testingPos = Camera.main.WorldToViewportPoint(gridPresenter.usedGridList[i].transform.position);
                        distance = Vector2.Distance(currentTargetPos, currentFishGroupPos);
                        float testingDistance = Vector2.Distance(testingPos, currentFishGroupPos);
                        // The dragged group's current transform position is used, which is where
                        // the drag left it.
                        if (testingDistance < distance)
                        {
                            targetIndex = gridPresenter.usedGridList[i];
                            distance = testingDistance;
                        }
                    }
                }

                // A drop farther than the tolerance from every grid sends the group home.
                if (distance > maxValidDragDistance)
                {
                    EndDragAction(_data, currentFishGroup);
                }
                else if (targetIndex.fishGroupView == currentFishGroup)
                {
                    // Dropping back onto its own grid is treated the same as an invalid drop.
                    EndDragAction(_data, currentFishGroup);
                }
                else
                {
                    // Otherwise the group under the drop point becomes the swap target;
                    // EndDragAction checks whether its type allows a swap.
                    EndDragAction(_data, currentFishGroup, targetIndex.fishGroupView);
                }
            }
            else
            {
                // A drag on a rotate or locked group only plays the drop animation; nothing moves
                // and no check runs.
                currentFishGroup.DropAnim();
            }

        }

        /// <summary>
        /// The dragged group always goes back under its original parent, and the layout is turned
        /// back on before any move, so the grid re-flows into place.
        /// </summary>
        private void EndDragAction(PointerEventData _data, FishGroupView dragging, FishGroupView destination = null)
        {
            dragging.transform.SetParent(dragging.parentToReturn);
            gridLayout.enabled = true;

            // Swaps are allowed only when the target is also a shift or free group.
            if (destination != null)
            {
                // Valid Drag
                if (destination.GetFishGroupType() == FishGroupType.shift || destination.GetFishGroupType() == FishGroupType.free)
                {
                    SwitchFishGroupPos(dragging, destination, _data);
                }
                // Invalid Drag: Rotate/Lock_Icon, Wrong Action
                else
                {
                    Vector3 endPos = Camera.main.ScreenToWorldPoint(_data.position);
                    // Dropping onto a rotate or locked group is recorded as an end-drag error with
                    // the target's cell, and the target plays the wrong-action animation.
                    recordModel.SaveEndDrag(dataModel.currentStage, dataModel.currentQuestion, dragging.attr.fishGroupIndex, GameGM.instance.GetUnscaledGameTime(), destination.GetBelongingGridIndex(), endPos, true);
                    // false stops BackToOriginalGrid from writing a second end-drag record for the
                    // same drop.
                    BackToOriginalGrid(_data, dragging, false);
                    destination.WrongActionAnim();
                }
            }
            // Back To Original Grid
            else
            {
                BackToOriginalGrid(_data, dragging);
            }
        }

        /// <summary>
        /// Sends the group back to its own cell and runs the answer check with it, so a drag that
        /// ends nowhere still re-checks the board.
        /// </summary>
        private void BackToOriginalGrid(PointerEventData _data, FishGroupView draggingGroup, bool saveEndDragRecord = true)
        {
            Vector3 endPos = Camera.main.ScreenToWorldPoint(_data.position);
            // With game input on, the return is animated with the drop animation and sound;
            // otherwise the group is moved back without animation.
            if (CheckInputEnabled(InputGroupType.game))
            {
                draggingGroup.Shift(gridPresenter.totalGridList[draggingGroup.GetBelongingGridIndex()], true);
                draggingGroup.DropAnim();
                GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.dragEndSound);
            }
            else
            {
                // The cell is looked up by the group's own index, which works because
                // totalGridList is kept in gridIndex order.
                draggingGroup.Shift(gridPresenter.totalGridList[draggingGroup.GetBelongingGridIndex()], false);
            }
            Debug.Log("Record End Drag Time: " + GameGM.instance.GetUnscaledGameTime());
            // Each returned drag is recorded once, here or by the caller.
            if (saveEndDragRecord)
            {
                recordModel.SaveEndDrag(dataModel.currentStage, dataModel.currentQuestion, draggingGroup.attr.fishGroupIndex, GameGM.instance.GetUnscaledGameTime(), draggingGroup.GetBelongingGridIndex(), endPos, false);
            }

            // Passing the view means this check cannot end the question unless every pair matches.
            AnswerCheck(draggingGroup);
        }

        /// <summary>
        /// Swaps the cells of two movable groups: the target group is moved at once, the dragged
        /// group is animated when input allows, and both are then re-checked.
        /// </summary>
        private void SwitchFishGroupPos(FishGroupView draggingGroup, FishGroupView destinationGroup, PointerEventData _data = null)
        {
            // Both cell indexes are read before either grid is updated, so the swap uses the
            // original positions.
            int draggingGroupGridIndex = draggingGroup.GetBelongingGridIndex();
            int destinationGroupGridIndex = destinationGroup.GetBelongingGridIndex();

            // Clear out destination group anim first.
           ResetMatchedFishAnim(destinationGroup);

            // Destination Group
            gridPresenter.totalGridList[draggingGroupGridIndex].FishGroupUpdate(destinationGroup);
            // The target group moves to the dragged group's old cell without animation, since it
            // was not the one being dragged.
            destinationGroup.Shift(gridPresenter.totalGridList[draggingGroupGridIndex], false);

            // Dragging Group
            gridPresenter.totalGridList[destinationGroupGridIndex].FishGroupUpdate(draggingGroup);

            // The same input rule as BackToOriginalGrid decides between an animated move and an
            // immediate one.
            if (CheckInputEnabled(InputGroupType.game))
            {
                draggingGroup.Shift(gridPresenter.totalGridList[destinationGroupGridIndex], true);
                draggingGroup.DropAnim();
                GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.dragEndSound);
            }
            else
            {
                draggingGroup.Shift(gridPresenter.totalGridList[destinationGroupGridIndex], false);
            }

            recordModel.SaveEndDrag(dataModel.currentStage, dataModel.currentQuestion, draggingGroup.attr.fishGroupIndex, GameGM.instance.GetUnscaledGameTime(), destinationGroupGridIndex, Camera.main.ScreenToWorldPoint(_data.position), false);

            // Both views are passed, so match animations are redrawn for both groups after the
            // check.
            AnswerCheck(destinationGroup, draggingGroup);
        }

        /// <summary>
        /// For every currently matched point that touches this group's cell, stops the match
        /// animation on the partner's fish and then on this group's fish.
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
                            // Revert other first
                            int temp = (j + 1) % connectPoints[i].gridIndex.Length;
                            // With two ends, (j + 1) % 2 gives the other end: 0 becomes 1 and 1
                            // becomes 0.
                            int tempCounter = connectPoints[i].fishIndex[temp];
                            int tempCounter2 = connectPoints[i].fishIndex[j];

                            // Runs before a group moves, so its partners stop showing a match that
                            // the move will break.
                            connectPoints[i].gridPair[temp].fishGroupView.fish[tempCounter].PlayMatchAnim(false);
                            // Revert Self second
                            connectPoints[i].gridPair[j].fishGroupView.fish[tempCounter2].PlayMatchAnim(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The reverse of ResetMatchedFishAnim: after a check, plays the match animation on both
        /// fish of every matched point touching this group.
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
                            // Self first
                            int tempCounter = connectPoints[i].fishIndex[j];
                            // Uses the isMatch values just written by CountMatchedConnectPoints.
                            connectPoints[i].gridPair[j].fishGroupView.fish[tempCounter].PlayMatchAnim(true);
                            // Other second
                            int temp = (j + 1) % connectPoints[i].gridIndex.Length;
                            int tempCounter2 = connectPoints[i].fishIndex[temp];
                            connectPoints[i].gridPair[temp].fishGroupView.fish[tempCounter2].PlayMatchAnim(true);
                        }
                    }
                }
            }
        }

        private void InvalidDragExecution(PointerEventData data)
        {
        }

        // Answer Check
        private void AnswerCheck(FishGroupView _view = null, FishGroupView _view2 = null)
        {
            if (isDragging)
            {
                InvalidDragExecution(tempDragData);
            }
            // Runs as a coroutine so the input handlers that call this return at once.
            StartCoroutine(_AnswerCheck(_view, _view2));
        }
        /// <summary>
        /// _view is null only for a timeout; any check with a view can end the question only when
        /// every pair matches.
        /// </summary>
        private IEnumerator _AnswerCheck(FishGroupView _view = null, FishGroupView _view2 = null)
        {
            // The base answer check finishes before the board is counted.
            yield return StartCoroutine(CheckAnswer());

            // Return Matched Info
            int matchCount = CountMatchedConnectPoints();

            // Set Groups' Animation State
            if (_view != null)
            {
                // Match animations are redrawn only for the groups that just moved.
                SetMatchedFishAnim(_view);
            }
            if (_view2 != null)
            {
                SetMatchedFishAnim(_view2);
            }

            // Complete or Empty grids
            if (matchCount == connectPoints.Length || _view == null)
            {
                // Entered when every pair matches or when time is up; both game and HUD input are
                // turned off for the end of the question.
                DisableInput(InputGroupType.game);
                DisableInput(InputGroupType.hud);

                // Game Data update
                if (matchCount == connectPoints.Length)
                {
                    StopQuestionTimer();
                    // Only a fully solved question counts as correct and stops the timer here; on
                    // a timeout the timer has already stopped itself.
                    dataModel.correctQuestion++;
                }

                // Matched pairs are added even on a timeout. Example: 3 of 5 pairs matching when
                // time runs out add 3.
                dataModel.totalCorrectPairs += matchCount;
                // Score Calculation And Update
                ScoreCalculation(matchCount, questionTimer);

                // Query Anim
                if (matchCount == connectPoints.Length)
                {
                    GameGM.instance.commonUI.AnswerCorrect();
                }

                // The HUD shows the next question number, since currentQuestion is zero-based.
                GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

                // Holds for 1.5 seconds of scaled time so the result can be seen before the groups
                // disappear.
                yield return new WaitForSeconds(1.5f);
                // Complete
                if (matchCount == connectPoints.Length)
                {
                    // A solved question ends with isCorrect true; a timeout ends with it null.
                    StartCoroutine(QuestionEnd(true));
                }
                // Empty
                else if (_view == null)
                {
                    // The two branches cannot both run, so QuestionEnd starts only once per
                    // question.
                    StartCoroutine(QuestionEnd());
                }
            }
        }

        /// <summary>
        /// Compares the colours of the fish currently shown on each end's grid view, so swaps and
        /// rotations made in play are taken into account.
        /// </summary>
        private bool CheckColorMatch(int currentConnectPointPair, int firstConnectPointPos, int secondConnectPointPos)
        {
            if (connectPoints[currentConnectPointPair].gridPair[firstConnectPointPos].fishGroupView.fish
                [connectPoints[currentConnectPointPair].fishIndex[firstConnectPointPos]].attr.colorId
                == connectPoints[currentConnectPointPair].gridPair[secondConnectPointPos].fishGroupView.fish
                [connectPoints[currentConnectPointPair].fishIndex[secondConnectPointPos]].attr.colorId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True when the two facing fish shown on the board have different patterns.
        /// </summary>
        private bool CheckDifferentPattern(int currentConnectPointPair, int firstConnectPointPos, int secondConnectPointPos)
        {
            if (connectPoints[currentConnectPointPair].gridPair[firstConnectPointPos].fishGroupView.fish
                [connectPoints[currentConnectPointPair].fishIndex[firstConnectPointPos]].attr.patternId
                != connectPoints[currentConnectPointPair].gridPair[secondConnectPointPos].fishGroupView.fish
                [connectPoints[currentConnectPointPair].fishIndex[secondConnectPointPos]].attr.patternId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Re-checks every point against the live board, updates its isMatch flag and returns how
        /// many match.
        /// </summary>
        private int CountMatchedConnectPoints()
        {
            int counter = 0;
            for (int i = 0; i < connectPoints.Length; i++)
            {
                int firstPoint = 0;
                int secondPoint = 1;

                // Needs the same colour and a different pattern, the same rule used when the
                // question was checked during generation.
                if (CheckColorMatch(i, firstPoint, secondPoint) && CheckDifferentPattern(i, firstPoint, secondPoint))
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
        /// Called by QuestionTimerControl when the countdown reaches zero.
        /// </summary>
        private void TimesUp()
        {
            // With no views passed, _AnswerCheck ends the question even when some pairs do not
            // match.
            AnswerCheck();
        }
        
        // End Question
        private IEnumerator QuestionEnd(bool? isCorrect = null)
        {
            // The base step runs before the disappear animations start.
            yield return StartCoroutine(base.QuestionEnd());

            // Both disappear events must fire before the scene is cleared; the listeners are
            // replaced so only this question's events count.
            bool finishFishGroupAnim = false;
            bool finishFishAnim = false;
            fishGroupPresenter.onFishGroupsDisappearEnd.RemoveAllListeners();
            fishGroupPresenter.onFishGroupsDisappearEnd.AddListener(() =>
            {
                finishFishGroupAnim = true;
            });

            fishGroupPresenter.onFishDisappearEnd.RemoveAllListeners();
            fishGroupPresenter.onFishDisappearEnd.AddListener(() =>
            {
                finishFishAnim = true;
            });

            // Call FishGroup Start to Disappear
            if (isCorrect == true)
            {
                // The argument is true only for a solved question; a timeout's null plays the
                // other version.
                fishGroupPresenter.DisappearAllFishGroups(true);
            }
            else
            {
                fishGroupPresenter.DisappearAllFishGroups(false);
            }
            GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.fishDisappearSound);

            // Waiting for Particle End
            yield return new WaitUntil(() => finishFishGroupAnim && finishFishAnim);

            // Destroy the question
            SceneClear();

            // isCorrect is saved as given, so a timeout is recorded as null.
            recordModel.SaveEndQuestionResult(dataModel.currentStage, dataModel.currentQuestion, isCorrect);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

            yield return new WaitForSeconds(1f);
            // If the game has next question, then generate new map
            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                // Questions are counted from zero; with 5 questions, the one numbered 4 is the
                // last and goes to GameEnd instead.
                dataModel.currentQuestion++;
                // Called without stageUpdate, so the stage score keeps adding up across questions.
                StartCoroutine(QuestionSetup());
            }
            // or calculate the score and stop the game
            else
            {
                // The stage record is closed before the game ends as complete.
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameCommonUI.GameEndState.complete);
            }
        }

        /// <summary>
        /// Removes every grid cell and group view under the layout; the next question builds new
        /// ones.
        /// </summary>
        private void SceneClear()
        {
            for (int i = 0; i < gridLayout.transform.childCount; i++)
            {
                // Destroy takes effect at the end of the frame, so childCount does not change
                // while this loop runs.
                Destroy(gridLayout.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Ends the game with the idle-overtime state; _GameEnd then saves the result with
        /// activeRecord false.
        /// </summary>
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }

        // GameEnd Calculation & Update
        private void GameEnd(GameCommonUI.GameEndState state)
        {
            // Stops every coroutine on this engine, including the question flow, before the end
            // sequence starts.
            StopAllCoroutines();
            // The end sequence runs as a coroutine so it can wait on popups and on the app's
            // reply.
            StartCoroutine(_GameEnd(state));
        }
        private IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            // Each flag is set by a popup listener and waited on below.
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;

            // Set start level & end level
            int startLevel = dataModel.currentLevel;
            // The level goes up on two stars or more and down below one star, clamped to 1..30.
            // Example: a level-30 game with a high score stays at 30, and a level-1 game with a
            // low score stays at 1.
            int endLevel = startLevel;
            GameGM.instance.StopGameTimer();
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

            // Save game mark, record
            int starNum = DetermineStarNum(dataModel.currentScore);

            // Active the save of record if user not timeout 
            bool activeRecord = true;
            // Idle timeouts and the none state save the result with activeRecord false.
            if (state == GameCommonUI.GameEndState.idleOvertime || state == GameCommonUI.GameEndState.none)
            {
                activeRecord = false;
            }
            // The star count and end level are saved together with the active flag.
            recordModel.SaveEndGameResult(starNum, activeRecord, endLevel);

            // Setup Data For Result Page
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            // Play time comes from the scaled game timer, so paused time is left out when the time
            // scale is 0.
            float totalGamePlayTime = GameGM.instance.GetScaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, totalGamePlayTime);
            // The three stat slots hold correct questions, total matched pairs and play time, in
            // that order.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.totalCorrectPairs.ToString();
            dataModel.stats[2].value = totalGamePlayTime.ToString();

            recordModel.SaveStats(dataModel.stats);
            // Result View Animation
            backgroundPresenter.PlayEndAnim();
            // Waits one second after the end animation before raising onGameEnd.
            yield return new WaitForSeconds(1f);

            // Trigger GameEnd
            if (onGameEnd != null)
            {
                // Listeners are told the game has ended before the score and state popup is shown.
                onGameEnd.Invoke();
            }

            // Make Game Score & State Popup
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() =>
            {
                gameEndStateShown = true;
            });
            // The listener is set before the popup opens, so its finish-show event is not missed.
            GameGM.instance.commonUI.CallGameEndStatePopup(state);

            // Wait State popup show & end
            yield return new WaitUntil(() => gameEndStateShown);

            // Trigger Record Ready
            if (onRecordReady != null)
            {
                // onRecordReady fires only after the state popup has finished showing.
                onRecordReady.Invoke();
            }

            // The sequence waits here until the app's reply arrives through
            // onGameEndDataFromAppToGame; SetupLineChart below depends on it.
            yield return new WaitUntil(() => receivedGameEndDataFromApp);

            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() =>
            {
                gameEndStateClosed = true;
            });
            // The listener is set before closing so the close event is caught.
            GameGM.instance.commonUI.CloseGameEndStatePopup();
            // Wait State popup show & end
            yield return new WaitUntil(() => gameEndStateClosed);

            // After Popup Show
            ResultMenuDataClass data = new ResultMenuDataClass();
            // The result page always reports the normal engine type here.
            data.engineType = GameController.GameEngine.normal;
            data.chineseName = dataModel.gameChineseName;
            data.startLevel = startLevel;
            data.endLevel = endLevel;
            data.targetScore = dataModel.targetScore.ToString();
            data.score = dataModel.currentScore.ToString();
            // A new high score needs a strictly higher score; equalling the best does not count.
            if (dataModel.currentScore > dataModel.highestSelfScore)
            {
                data.isNewHighScore = true;
            }
            else
            {
                data.isNewHighScore = false;
            }
            Color tempColor = new Color();
            // The scope colour is parsed from the HTML colour string for this game's scope.
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            data.scopeColor = tempColor;

            string[] statTitle = new string[3];
            string[] statContent = new string[3];
            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = dataModel.stats[1].type;
            statTitle[2] = dataModel.stats[2].type;
            // Correct questions are shown as a fraction of the total, followed by the stat's unit.
            statContent[0] = dataModel.correctQuestion.ToString() + "/" + dataModel.totalQuestion.ToString() + dataModel.stats[0].unit;
            statContent[1] = dataModel.totalCorrectPairs.ToString() + dataModel.stats[1].unit;

            // GamePlay Total Time
            statContent[2] = totalGamePlayTime < 60 ? totalGamePlayTime.ToString("F2") + "秒" : Mathf.Floor(totalGamePlayTime / 60).ToString("F0") + "分" + Mathf.Floor(totalGamePlayTime % 60).ToString("F0") + "秒";

            // Play time is shown with two decimals and a seconds unit under a minute, otherwise as
            // whole minutes and seconds. Example: 75.4 shows 1 minute 15 seconds, and 59.5 shows
            // 59.50 seconds.
            data.infoStatTitle = statTitle;
            data.infoStatContent = statContent;
            data.btnLeftAction = ResultViewRestartGame;
            data.btnRightAction = ResultViewExitEngine;
            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);

            // The result view is set up before the line chart is filled.
            GameGM.instance.commonUI.ResultViewSetup(data);
            SetupLineChart();

            if (resultViewAnim != null)
            {
                resultViewAnim = null;
            }
            // The animation is kept in resultViewAnim so a restart or exit can stop it.
            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);
            
            // The result buttons only respond to commonUI input, which comes back two seconds
            // after the animation starts.
            yield return new WaitForSeconds(2);
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Called through onGameEndDataFromAppToGame; storing the data before setting the flag
        /// means _GameEnd sees both together.
        /// </summary>
        private void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        private void SetupLineChart()
        {
            // The fake-data list is sent empty; only the marks and their indicators are filled.
            List<float> lineChartMarkData = new List<float>();
            List<Vector2> lineChartFakeData = new List<Vector2>();
            List<bool> lineChartIndicatorData = new List<bool>();

            // Call Real Line Chart Data Function
            List<TrainingGameRecord> historyLastTime = endData.lastTrainings;

            // When there is no history, all three lists go to the chart empty.
            if (historyLastTime != null)
            {
                // The chart has 10 slots; missing history is padded at the front with zeros marked
                // false. Example: 3 records give 7 pads followed by records 2, 1 and 0.
                float fillIndex = Mathf.Clamp(10 - historyLastTime.Count, 0, 10);
                for (int i = 0; i < fillIndex; i++)
                {
                    lineChartMarkData.Add(0);
                    lineChartIndicatorData.Add(false);
                }

                // At most the first 10 records are used, read from the last of them back to the
                // first.
                for (int i = Mathf.Clamp(historyLastTime.Count, 0, 10) - 1; i >= 0; i--)
                {
                    // Each mark is a fraction of the player's best score, clamped to 0..1.
                    lineChartMarkData.Add(Mathf.Clamp01((float)historyLastTime[i].marks.Value / (float)dataModel.highestSelfScore));
                    lineChartIndicatorData.Add(true);
                }
            }

            // The best score is also passed as text for the chart's label.
            GameGM.instance.commonUI.SetupLineChart(lineChartMarkData, lineChartFakeData, lineChartIndicatorData, dataModel.highestSelfScore.ToString());
        }

        /// <summary>
        /// Result-page drags are passed on only while commonUI input is on.
        /// </summary>
        private void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }

        }
        /// <summary>
        /// Gated on commonUI input, which _ResultViewRestartGame turns off at once, so a second
        /// press does nothing.
        /// </summary>
        private void ResultViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                // The restart hook runs before the restart animation starts.
                OnRestart();
                StartCoroutine(_ResultViewRestartGame());
            }
        }

        /// <summary>
        /// Stops the result animation, waits 0.8 seconds for the restart transition, then raises
        /// the restart event.
        /// </summary>
        private IEnumerator _ResultViewRestartGame()
        {
            // Input goes off first so the button cannot fire twice during the transition.
            DisableInput(InputGroupType.commonUI);
            // Depends on resultViewAnim having been set by _GameEnd.
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewRestartGame();
            yield return new WaitForSeconds(0.8f);
            if (onEngineRestart != null)
            {
                // false here marks a restart from the result page; the pause-menu restart passes
                // true.
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, false);
            }
        }


        /// <summary>
        /// A public variant of the restart that re-initialises GameGM with the replay engine
        /// instead of raising the restart event.
        /// </summary>
        public void ResultViewTestReplay()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                StartCoroutine(_ResultViewTestReplay());
            }
        }
        private IEnumerator _ResultViewTestReplay()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewExit();
            yield return new WaitForSeconds(0.8f);
            // Hands control back to GameGM after the exit transition.
            GameGM.instance.Init(GameController.GameEngine.replay);
        }

        /// <summary>
        /// Gated on commonUI input; runs the exit hook and then the exit transition.
        /// </summary>
        private void ResultViewExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(_ResultViewExitEngine());
            }
        }

        /// <summary>
        /// Mirrors the restart path but closes the result view and raises the exit event.
        /// </summary>
        private IEnumerator _ResultViewExitEngine()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewExit();
            yield return new WaitForSeconds(0.8f);

            if (onEngineExit != null)
            {
                // Raised after the 0.8-second exit transition.
                onEngineExit.Invoke();
            }
        }

        /// <summary>
        /// Plays the result page in order: show the view, wait a second, then name, stars, stats
        /// and details, each waiting for the one before.
        /// </summary>
        private IEnumerator PlayGameEndResultAnim(int star)
        {
            // The shine effect is turned on for two stars or more.
            if (star >= 2)
            {
                GameGM.instance.commonUI.CanShine(true);
            }
            else
            {
                GameGM.instance.commonUI.CanShine(false);
            }

            GameGM.instance.commonUI.ShowResultView();
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());
            yield return null;
        }

        /// <summary>
        /// Example: with thresholds 100, 200 and 300, a score of 250 gives 2 stars and 99 gives 0.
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

        // -------------- Input Control --------------
        public void EnableInput(InputGroupType theType)
        {
            // The list never holds duplicates, so one DisableInput call fully removes a group.
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }
          
            // Each group has its own side effect: HUD interactivity, the common UI raycast
            // blocker, or the fish groups' event triggers.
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
        /// Removing a group that is not enabled does nothing to the list, but the side effect still
        /// runs.
        /// </summary>
        public void DisableInput(InputGroupType theType)
        {
            // List.Remove takes out one entry, which is enough because EnableInput never adds
            // duplicates.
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
        /// <summary>
        /// Sets whether the HUD can be interacted with.
        /// </summary>
        private void HUDViewInputUpdate(bool canInput)
        {
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }
        /// <summary>
        /// Every handler checks this before acting, so only the groups in the list respond.
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Must run after InstantiateQuestion, because it collects the triggers of the groups just
        /// created.
        /// </summary>
        private void SetupInputControlArray()
        {
            // The array is rebuilt for each question; the triggers of destroyed groups are
            // dropped.
            eventTriggerArray = new EventTrigger[fishGroupPresenter.totalFishGroupList.Count];
            for (int i = 0; i < fishGroupPresenter.totalFishGroupList.Count; i++)
            {
                eventTriggerArray[i] = fishGroupPresenter.totalFishGroupList[i].GetComponent<EventTrigger>();
            }
        }

        /// <summary>
        /// Turns every fish group's EventTrigger on or off at once.
        /// </summary>
        private void InputControlArrayEnable(bool enable)
        {
            for (int i = 0; i < eventTriggerArray.Length; i++)
            {
                eventTriggerArray[i].enabled = enable;
            }
        }

        // Invalid
        private void InvalidGameInputReceive(PointerEventData data)
        {
            // The press position is converted to world space for the record.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }
        private void InvalidUIInputReceive(PointerEventData data)
        {
            // Logged the same way as invalid game-canvas presses.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        // -------------- Timer Control --------------

        private void ScoreCalculation(int matchCount, float remainTime)
        {
            // All scoring settings come from the data model.
            float questionTimeLimit = dataModel.questionTime;
            float totalMinTimeLimit = dataModel.minTime;
            float totalMaxTimeLimit = dataModel.maxTime;
            float timeGapPerBonus = dataModel.timeGap;
            int everyTimeGapBonus = dataModel.timeGapBonus;
            int perMatchScore = dataModel.baseScore;

            // Speed Score Calculation
            float usedTime = questionTimeLimit - remainTime;
            // Time used is the question length minus the time left, clamped to the model's minimum
            // and maximum.
            float usedTimePoint = Mathf.Clamp(usedTime, totalMinTimeLimit, totalMaxTimeLimit);
            // The speed bonus counts how many time gaps fall between the clamped time and the
            // maximum, after going through Math.trimToInt and int.Parse. Example: max 50, used 20,
            // gap 5 give a ratio of 6, and a gap bonus of 10 makes 60 points.
            int speedBonusScore = int.Parse(Math.trimToInt(((totalMaxTimeLimit - usedTimePoint) / timeGapPerBonus).ToString()));
            int speedScore = speedBonusScore * everyTimeGapBonus;

            // Example: 5 matched pairs at 20 points each plus 60 speed points make 160.
            int currentScore = matchCount * perMatchScore + speedScore;
            // The maximum speed bonus uses the whole min-to-max range. Example: (50 − 10) / 5 = 8
            // gaps at 10 points make 80.
            int totalBonusScoreLimit = int.Parse(Math.trimToInt(((totalMaxTimeLimit - totalMinTimeLimit) / timeGapPerBonus).ToString()));
            int totalSpeedScoreLimit = totalBonusScoreLimit * everyTimeGapBonus;
            // The question's maximum assumes every connection point matched. Example: 5 × 20 + 80
            // = 180.
            int scoreLimit = connectPoints.Length * perMatchScore + totalSpeedScoreLimit;

            // The same points go into both the game total and the stage total.
            dataModel.currentScore += currentScore;
            dataModel.stageScore += currentScore;

            // This call also adds the question maximum to the stage maximum, so it must run only
            // once per question.
            int maxStageScore = CalculateMaxStageScore(scoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, currentScore, dataModel.currentScore, scoreLimit);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, maxStageScore);
            recordModel.SaveGameMarks(dataModel.currentScore);
            GameGM.instance.commonUI.hud.AddGameScore(currentScore);
        }

        /// <summary>
        /// Adds a question's maximum to the running stage maximum and returns the new total;
        /// StageVarReset sets it back to 0.
        /// </summary>
        private int CalculateMaxStageScore(int scoreLimit)
        {
            // Example: two questions with a maximum of 180 each bring the stage maximum to 360.
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }

        private void StartQuestionTimer(float? questionTime = null)
        {
            if (questionTime == null)
            {
                // With no argument the question length comes from the model, and the end time is
                // set from the scaled game time.
                questionEndTime = dataModel.questionTime + GameGM.instance.GetScaledGameTime();
                timeLimit = dataModel.questionTime;
            }
            else
            {
                // An explicit length overrides the model's value for this question only.
                questionEndTime = (float)questionTime + GameGM.instance.GetScaledGameTime();
                timeLimit = (float)questionTime;
            }
            // Setting this flag is what lets Update start counting down.
            startQuestionTimer = true;
        }
        /// <summary>
        /// Only stops the countdown; questionEndTime and questionTimer keep their values.
        /// </summary>
        private void StopQuestionTimer()
        {
            startQuestionTimer = false;
        }
        /// <summary>
        /// Restarts the countdown without moving questionEndTime, so the remaining time follows
        /// whatever GetScaledGameTime reports since the pause.
        /// </summary>
        private void ResumeQuestionTimer()
        {
            startQuestionTimer = true;
        }
        private void ResetQuestionTimer()
        {
            GameGM.instance.commonUI.hud.ResetQuestionTimer();
        }

        /// <summary>
        /// Runs every frame from Update, but does nothing unless the timer flag is set.
        /// </summary>
        private void QuestionTimerControl()
        {
            if (startQuestionTimer)
            {
                // The remaining time is clamped to 0..timeLimit, so it never goes negative or
                // above the limit.
                questionTimer = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, timeLimit);
                // The HUD gets the fraction left. Example: 15 of 60 seconds left gives 0.25.
                GameGM.instance.commonUI.hud.UpdateQuestionTimer(questionTimer / timeLimit);
                if (questionTimer <= 0)
                {
                    // The timer is stopped before TimesUp, so the timeout fires only once.
                    StopQuestionTimer();
                    TimesUp();
                }
            }
        }

        // PauseMenu Control
        // -------------- Button Function Setup --------------
        private void PauseGame()
        {
            // Pausing is only possible while HUD input is on, which also blocks a second pause
            // while the menu is open.
            if (CheckInputEnabled(InputGroupType.hud))
            {
                OnPause();
                StopQuestionTimer();
                // A time scale of 0 freezes scaled waits and timers until a resume or exit sets it
                // back to 1.
                TimeScaleControl(0);
                // HUD and game input both go off; commonUI input comes back only when the pause
                // page has finished coming in.
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);

                // Play Pause Animation
                // All object with scale anim will active this
                backgroundPresenter.PlayPauseAnim();
                GameGM.instance.commonUI.hud.PlayHUDAnim("out");
                HUDDataClass hudData = new HUDDataClass();
                hudData.gameIcon = dataModel.gameIcon;
                hudData.currentScore = dataModel.currentScore;
                hudData.firstStarScore = dataModel.oneStarScore;
                hudData.secondStarScore = dataModel.twoStarScore;
                hudData.thirdStarScore = dataModel.threeStarScore;
                PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
                pauseMenuData.chineseName = dataModel.gameChineseName;
                pauseMenuData.scope = dataModel.gameScopeChinese;
                pauseMenuData.currentLevel = dataModel.currentLevel;
                // The pause page calls this when its entry animation ends, which turns the menu
                // buttons on.
                pauseMenuData.pageInEndAction = () =>
                {
                    EnableInput(InputGroupType.commonUI);
                };
                pauseMenuData.resumeAction = ResumeGame;
                pauseMenuData.restartAction = PauseViewRestartGame;
                pauseMenuData.exitAction = PauseMenuExitEngine;
                pauseMenuData.quickRecapAction = QuickRecap;
                // The HUD data carries the current score and star thresholds for display on the
                // pause page.
                GameGM.instance.ShowPauseMenu(hudData, pauseMenuData);
            }
        }
        /// <summary>
        /// Gated on commonUI input, which is turned off straight away so the resume runs only once.
        /// </summary>
        private void ResumeGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame());
            }
        }
        /// <summary>
        /// Brings the game back from the pause menu: closing animation, 3-2-1 countdown, then time,
        /// timer and input in that order.
        /// </summary>
        private IEnumerator _ResumeGame()
        {
            bool after321Count = false;
            GameGM.instance.PauseMenuResumeGame();
            // WaitForSecondsRealtime is used because the time scale is still 0, and a scaled wait
            // would never finish.
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();
            // WaitUntil checks every frame, so it still works while the time scale is 0.
            yield return new WaitUntil(() => after321Count);

            backgroundPresenter.PlayResumeAnim();

            // The time scale goes back to 1 only after the countdown, so no game time passes
            // during it.
            TimeScaleControl(1);

            ResumeQuestionTimer();

            // Game input comes back before the HUD; the pause button only works again half a
            // second later.
            EnableInput(InputGroupType.game);
            // This wait uses scaled time, which runs again now that the time scale is 1.
            yield return new WaitForSeconds(0.5f);

            // The HUD comes back last, so the game cannot be paused again right after resuming.
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Gated on commonUI input, turned off straight away so the restart runs only once.
        /// </summary>
        private void PauseViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseViewRestartGame());
            }
        }
        /// <summary>
        /// Stops the game timer, plays the restart popup, clears the board and raises the restart
        /// event with true.
        /// </summary>
        private IEnumerator _PauseViewRestartGame()
        {
            bool afterRestartPopupShown = false;
            // The game timer stops before the restart popup appears.
            GameGM.instance.StopGameTimer();

            GameGM.instance.commonUI.PauseMenuRestartGame();
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGM.instance.commonUI.ShowRestartPopup();



            // Waits for the restart popup to report that it has ended.
            yield return new WaitUntil(() => afterRestartPopupShown);
            // GameReset calls StopAllCoroutines from inside this coroutine; no yield follows, so
            // the lines below still run in the same step.
            GameReset();
            // Restart Event
            if (onEngineRestart != null)
            {
                // The time scale is set back to 1 before the restart event, since the pause left
                // it at 0.
                TimeScaleControl(1);
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
            }
        }
		/// <summary>
		/// Destroys the current board and stops every coroutine on this engine.
		/// </summary>
		private void GameReset()
		{
			Debug.Log("Reset Game");
			// Question Destroy
			SceneClear();
			// This also stops the question flow and any pending answer check.
			StopAllCoroutines();
		}

        /// <summary>
        /// Gated on commonUI input, turned off straight away so the exit runs only once.
        /// </summary>
        private void PauseMenuExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseMenuExitEngine());
            }
        }
        /// <summary>
        /// Plays the pause-menu exit, waits half a second in real time, resets the time scale, then
        /// raises the exit event.
        /// </summary>
        private IEnumerator _PauseMenuExitEngine()
        {
            GameGM.instance.commonUI.PauseMenuExitGame();
            // Real-time wait, because the time scale is still 0 here.
            yield return new WaitForSecondsRealtime(0.5f);

            // The time scale is set back to 1 before leaving so whatever runs next is not frozen.
            TimeScaleControl(1);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }


        /// <summary>
        /// Gated on commonUI input, turned off straight away while the quick recap opens.
        /// </summary>
        private void QuickRecap()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnQuickRecap();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecap());
            }
        }
        /// <summary>
        /// The callback turns commonUI input back on once the recap page is showing.
        /// </summary>
        private IEnumerator _QuickRecap()
        {
            // Input stays off until the recap page reports it is ready.
            GameGM.instance.commonUI.ShowQuickRecap(() =>
            {
                EnableInput(InputGroupType.commonUI);
            });
            yield return null;
        }

            // QuickRecap Control Events
        private void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            // Quick-recap drags are passed on only while commonUI input is on.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }

        }
        /// <summary>
        /// Turns commonUI input off while the recap goes back to the pause menu and on again once
        /// it has.
        /// </summary>
        private void QuickRecapBackToMenu()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                // The callback runs when the recap has returned to the menu.
                GameGM.instance.commonUI.QuickRecapBackToMenu(() =>
                {
                    EnableInput(InputGroupType.commonUI);
                });
            }
        }

        /// <summary>
        /// Leaves the quick recap straight into the game, following the same countdown and input
        /// order as ResumeGame.
        /// </summary>
        private void QuickRecapBackToGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecapBackToGame());
            }
        }
        /// <summary>
        /// Same sequence as _ResumeGame, started from the recap page instead of the pause menu.
        /// </summary>
        private IEnumerator _QuickRecapBackToGame()
        {
            bool after321Count = false;
            GameGM.instance.commonUI.QuickRecapBackToGame();
            // Real-time wait, because the time scale is still 0 while the recap is showing.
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

        // Test Function For Cheat Answer
        public void CheatAnswer()
        {
        }

        private IEnumerator _CheatAnswer()
        {
            yield return StartCoroutine(base.CheckAnswer());
        }
    } 
}
