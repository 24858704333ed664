/*
 * Runs one training session of a block-placement puzzle: after a countdown, each question shows a
 * square grid and a panel of multi-cell pieces, and the player drags pieces onto the grid until
 * the filled cell count matches dataModel.countGridsNum. Control flows from Init through GameStart
 * and the countdown into QuestionSetup and QuestionStart. The drag handlers then call AnswerCheck,
 * which calls CheckWin and Win, and QuestionEnd either loops back to QuestionSetup or calls
 * GameEnd. The end sequence saves scores and level changes, then waits for the host app to send
 * TrainingGameEndData through onGameEndDataFromAppToGame before it builds the result view. Every
 * handler checks a shared list of enabled input groups (game, hud, commonUI), so pause,
 * transitions and result screens can switch whole groups off at once. Presenters and models are
 * cached from GameGM.instance during Init, so Init must run before any other entry point.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace v001_pairing
{
    /// <summary>
    /// Each lifecycle step first runs the GameEngineBase version (Init, GameStart, QuestionSetup,
    /// QuestionStart, OnPause, OnResume, OnRestart, OnExit) and then adds the training-specific
    /// work.
    /// </summary>
    public class GameEngineTraining: GameEngineBase
    {
        /// <summary>
        /// Raised by _GameEnd once the end-state popup has finished showing, after all end-of-game
        /// records have been saved.
        /// </summary>
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        /// <summary>
        /// Channel the host uses to hand back TrainingGameEndData; AssignEvents binds it to
        /// GameEndDataProcessDone.
        /// </summary>
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;


        // gameend setup
        bool receivedGameEndDataFromApp = false;
        /// <summary>
        /// Supplies the progress values, the today-finished flag and the recent training history
        /// that the result view and line chart read.
        /// </summary>
        TrainingGameEndData endData;
        /// <summary>
        /// Holds the running result animation so the restart, replay, finish and exit paths can
        /// stop it with StopCoroutine.
        /// </summary>
        IEnumerator resultViewAnim;

        /// <summary>
        /// Holds the input groups that are currently enabled; EnableInput never adds a duplicate,
        /// so a single Remove in DisableInput is enough to turn a group off.
        /// </summary>
        List<InputGroupType> inputEnableList;

        public OnNextTrainingEvent onNextTraining;
        public OnContinueTrainingEvent onContinueTraining;

        /// <summary>
        /// Time of the most recent player action, used as the start point for the next
        /// reaction-time measurement.
        /// </summary>
        private float lastReactTime;
        /// <summary>
        /// A value of 0 marks that no input has been taken yet in this question; QuestionVarReset
        /// restores that state for each question.
        /// </summary>
        private float reactionTime;

        private SharedGameViewPresenter sharedPresenter;
        private BackgroundViewPresenter backgroundPresenter;
        private BlockGroupViewPresenter blockGroupViewPresenter;
        private MapViewPresenter mapViewPresenter;
        private TipsViewPresenter tipsViewPresenter;

        private GameRecordModel recordModel;
        private GameDataModel dataModel;

        /// <summary>
        /// While this flag is true, QuestionTimerControl adds Time.deltaTime to questionTimer every
        /// frame, and ScoreCalculation reads that total as the solve time.
        /// </summary>
        private bool startQuestionTimer = false;
        /// <summary>
        /// Unscaled game time when the question timer started; it serves as the base for the first
        /// reaction time and is saved with each hint record.
        /// </summary>
        private float questionStartTime;
        private float questionTimer;

        protected override void Start()
        {
            base.Start();
            // Keeps the timer from running before the first question calls StartQuestionTimer.
            startQuestionTimer = false;
        }

        protected override void Update()
        {
            base.Update();
            // Advances the per-question timer after the base update has run.
            QuestionTimerControl();
        }

        private void OnDestroy()
        {
            // Clears every outward event, including the three inherited ones, so host subscribers
            // are not kept attached to a destroyed engine.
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
        /// Runs the base init first, then caches the shared presenters and models, because every
        /// later step here reads those fields. The end-of-game state is reset on every call, so an
        /// engine can be initialised more than once.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            SetupShortCut();
            backgroundPresenter.Init();

            // Installs the given background only when the presenter has none yet; otherwise the
            // existing background is kept and the argument is ignored.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;
            // Starts with no input groups enabled, so every handler stays inert until
            // QuestionStart turns on game and hud.
            inputEnableList = new List<InputGroupType>();
            startQuestionTimer = false;
            questionTimer = 0f;

            AssignEvents();
            SetupCommonUI();

            // Waits one frame after the UI has been configured before announcing readiness to
            // listeners.
            yield return null;

            if (onEngineReady != null) onEngineReady.Invoke();
        }

        /// <summary>
        /// Copies references from the GameGM singleton into fields so the rest of the class does
        /// not repeat the lookup.
        /// </summary>
        void SetupShortCut()
        {
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            blockGroupViewPresenter = GameGM.instance.blockGroupViewPresenter;
            mapViewPresenter = GameGM.instance.mapViewPresenter;
            tipsViewPresenter = GameGM.instance.tipsViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
        }

        /// <summary>
        /// Each event is cleared before its handler is added, so running Init again does not stack
        /// duplicate handlers.
        /// </summary>
        void AssignEvents()
        {
            blockGroupViewPresenter.AssignEvents(OnPointerUp, OnPointerDown, OnBeginDrag, OnDrag, OnEndDrag);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            // Taps that reach the game canvas or UI canvas itself, rather than a piece or button,
            // are logged as invalid input.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);

            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        /// <summary>
        /// Builds the starting HUD (question 0, score 0, timer 0, star thresholds from the data
        /// model) and the pause-menu quick recap data, then wires the pause button and the mini
        /// progress bar.
        /// </summary>
        void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type0;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.currentQuestion = 0;
            hudData.questionTimer = 0f;
            hudData.currentScore = 0;
            hudData.currentScoreBonus = 0;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
            pauseMenuData.chineseName = dataModel.gameChineseName;
            pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            // The quick recap buttons call back into this engine, and both paths are gated on the
            // commonUI input group.
            pauseMenuData.recapToMenuAction = () => QuickRecapBackToMenu();
            pauseMenuData.recapToGameAction = () => QuickRecapBackToGame();

            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);

            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
            GameGM.instance.commonUI.MiniTrainingProgressInit();
            GameGM.instance.commonUI.AddProgressBarEvent(OnClickMiniProgressBar);
        }

        /// <summary>
        /// When startFromStart2 is true, the background music is not started again. Any other value
        /// plays the presenter's BGM.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            if (startFromStart2)
            {

            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
            }

            // In the training engine, the score-target popup appears only when today's progress is
            // 0. Any other engine gets the level-up target popup every time.
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                if (dataModel.currentTrainingProgress.progress == 0)
                {
                    yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.scoreTarget)); //Score Target Pop-Up
                }
            }
            else
            {
                yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget)); //Level Up Target Pop-Up
            }
            GameGM.instance.commonUI.Show321();
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            // The real game starts only when the countdown ends: this callback creates the game
            // record, starts the game timer, stores the unscaled start time and opens the first
            // question with a stage update.
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                recordModel.SaveStartGameTime(dataModel.gameStartTime);
                GameGM.instance.GameStartEnd();
                StartCoroutine(QuestionSetup(true));
                return;
            }); //Update game engine after 3 2 1 sound go
        }


        /// <summary>
        /// Waits until the target popup reports that it has finished, then adds a fixed 0.5 s pause
        /// before the countdown starts.
        /// </summary>
        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool isfinishedScoreTargetPopUp = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            // The local flag is captured by the lambda, so WaitUntil below resumes as soon as
            // commonUI fires onTargetPopupEnd.
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => { isfinishedScoreTargetPopUp = true; return; });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => isfinishedScoreTargetPopUp);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Only the first question, started from GameStart, passes stageUpdate as true. Because
        /// QuestionEnd calls this without an argument, the stage counters and the stage start
        /// record are set once per game.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());


            dataModel.QuestionSetup();

            if (stageUpdate)
            {
                StageVarReset();
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }
            // Reaction-time tracking is reset for every question, so the first action of each
            // question is measured from that question's start.
            QuestionVarReset();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// stageScore and stageScoreLimit are added to for each solved question in ScoreCalculation
        /// and CalculateMaxStageScore.
        /// </summary>
        void StageVarReset()
        {
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        void QuestionVarReset()
        {
            lastReactTime = 0f;
            reactionTime = 0f;
        }

        /// <summary>
        /// Builds the board and records the question start, then waits 0.5 s before enabling tips,
        /// starting the timer and turning on game and hud input. Pieces therefore cannot be dragged
        /// during that delay.
        /// </summary>
        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());
            InstantiateQuestion();
            lastReactTime = GameGM.instance.GetScaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            yield return new WaitForSeconds(0.5f);

            OnBlockOpened();

            StartQuestionTimer();
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        IEnumerator QuestionGenerate()
        {
            yield return null;
        }

        void InstantiateQuestion()
        {
            InitMap();
            InitBlocks();
        }

        /// <summary>
        /// The grid's width sets the unit cell size and spacing, and these must be computed before
        /// the map presenter lays out dataModel.layout. The tips label starts at zero hints used
        /// out of the question's total.
        /// </summary>
        void InitMap()
        {
            dataModel.CalUnitSpaceAndSize(mapViewPresenter.rtMapGrid.sizeDelta.x);
            mapViewPresenter.Init(dataModel.layout, dataModel.unitBlockSpace, dataModel.unitBlockSize);
            tipsViewPresenter.Init("0 / " + dataModel.hint.Count, OnClickTips);
        }

        /// <summary>
        /// Generates the piece list first, then sizes the unfilled panel from its rect height, and
        /// only then gives the panel the sorted totem ids and the generated pieces.
        /// </summary>
        void InitBlocks()
        {
            CreateBlockQuestion();

            // Sorts the totem ids in ascending order before passing them to SetupBlock.
            List<int> keys = dataModel.totemCount.Keys.ToList();
            keys.Sort();

            blockGroupViewPresenter.SetupUnfilledPanel();
            blockGroupViewPresenter.SetUpResetButton(OnClickReset);

            dataModel.CalUnfilledPanelSize(blockGroupViewPresenter.unfilledBlocksPanelRectTransform.rect.height);
            blockGroupViewPresenter.SetupBlock(keys, dataModel.blockQuestions, dataModel.availableGenblockGroup, dataModel.blocksColor, dataModel.unfilledPanelBlockSpace, dataModel.unfilledPanelBlockSize);
        }

        void OnBlockOpened()
        {
            tipsViewPresenter.Active();
        }

        /// <summary>
        /// Expands dataModel.totemCount into one BlockQuestion per copy. For example, a type with
        /// count 2 followed by a type with count 1 gives blockGroupIndex 0 and 1 for the first type
        /// and 2 for the second. Each piece gets a random colour and random cell images.
        /// </summary>
        void CreateBlockQuestion()
        {
            dataModel.blockQuestions = new List<BlockQuestion>();

            int blockGroupIndex = 0;
            foreach (KeyValuePair<int, int> totemIdPair in dataModel.totemCount)
            {
                for (int i = 0; i < totemIdPair.Value; i++)
                {
                    BlockQuestion newBlockQuestion = new BlockQuestion();
                    newBlockQuestion.blockGroupIndex = blockGroupIndex;
                    newBlockQuestion.type = totemIdPair.Key;
                    // Unity's integer Random.Range excludes its upper bound, so the index always
                    // falls inside blocksColor.
                    newBlockQuestion.colorIndex = Random.Range(0, dataModel.blocksColor.Length);

                    BlockGroupGenData blockGroupGenData = dataModel.GetBlockGroupGenDataById(totemIdPair.Key);
                    // When a type has no generation data, no piece is added, but blockGroupIndex
                    // still advances below. Later indexes then keep their position in the
                    // expansion order.
                    if (blockGroupGenData != null)
                    {
                        newBlockQuestion.blockGroupGenData = blockGroupGenData;

                        List<BlockData> newBlockDatas = new List<BlockData>();
                        BlockData clonedBlockData = null;

                        // Drawn once per piece, so the left and right wing cells of the same piece
                        // share one image. Body, hat, face and bird cells each draw their own
                        // image index.
                        int birdedRandomIndex = Random.Range(0, blockGroupViewPresenter.blockWingsPrefab.Length);
                        for (int k = 0; k < blockGroupGenData.blockDatas.Length; k++)
                        {
                            // The random imageIndex is set on the value returned by Clone, not on
                            // the entry held in blockGroupGenData.blockDatas.
                            clonedBlockData = blockGroupGenData.blockDatas[k].Clone();

                            if (clonedBlockData.blockImageType == BlockImageType.body)
                            {
                                clonedBlockData.imageIndex
                                = Random.Range(0, blockGroupViewPresenter.blockBodyPrefab.Length);
                            }
                            else if (clonedBlockData.blockImageType == BlockImageType.hat)
                            {
                                clonedBlockData.imageIndex = Random.Range(0, blockGroupViewPresenter.blockHatPrefab.Length);
                            }
                            else if (clonedBlockData.blockImageType == BlockImageType.face)
                            {
                                clonedBlockData.imageIndex = Random.Range(0, blockGroupViewPresenter.blockFacesPrefab.Length);
                            }
                            else if (clonedBlockData.blockImageType == BlockImageType.leftBird || clonedBlockData.blockImageType == BlockImageType.rightBird)
                            {
                                clonedBlockData.imageIndex = Random.Range(0, blockGroupViewPresenter.blockBirdPrefab.Length);
                            }
                            else if (clonedBlockData.blockImageType == BlockImageType.leftWing || clonedBlockData.blockImageType == BlockImageType.rightWing)
                            {
                                clonedBlockData.imageIndex = birdedRandomIndex;
                            }
                            newBlockDatas.Add(clonedBlockData);
                        }
                        newBlockQuestion.blockDatas = newBlockDatas.ToArray();
                        dataModel.blockQuestions.Add(newBlockQuestion);
                    }

                    blockGroupIndex++;
                }
            }
        }

        /// <summary>
        /// Logs the hint click before advancing, so the record's element is the index of the hint
        /// about to be revealed. Clicks after every hint is used are still logged, but nothing new
        /// is shown.
        /// </summary>
        void OnClickTips(PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                AddClickHintActionRecord(pointerEventData);

                if (dataModel.currentHintIndex < dataModel.hint.Count)
                {
                    Vector2[] worldPositions = dataModel.GetCurrentBlockWorldPosition();
                    for (int i = 0; i < worldPositions.Length; i++)
                    {
                        // Hint colours repeat through hintColor: with three colours, the fourth
                        // hint (index 3) uses colour 0 again.
                        mapViewPresenter.AddHint(worldPositions[i], dataModel.hintColor[dataModel.currentHintIndex % dataModel.hintColor.Length]);
                    }
                    dataModel.currentHintIndex++;
                    tipsViewPresenter.SetTips(dataModel.currentHintIndex.ToString() + " / " + dataModel.hint.Count);
                }
            }
        }

        /// <summary>
        /// Pulls the last placed piece off the grid each pass. UnfilledMap removes it from
        /// blockDragViewsInMap, so the loop ends once the list is empty.
        /// </summary>
        void OnClickReset(PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                AddClickResetActionRecord(pointerEventData);
                while (dataModel.blockDragViewsInMap.Count > 0)
                {
                    BlockDragView blockDragView = dataModel.blockDragViewsInMap[dataModel.blockDragViewsInMap.Count - 1];
                    UnfilledMap(blockDragView);
                    BackToUnfilledPanel(blockDragView);
                }
            }
        }

        /// <summary>
        /// pos is the grid cell for the piece's origin, and each cell offset is added to it. The
        /// bounds test runs on the float values before the int cast, so -0.5 is rejected instead of
        /// being truncated to 0. A cell fails if it is outside the shape (layout 0) or already
        /// taken (layoutPlayerAns not -1). Example: cells (0,0) and (1,0) at pos (3,2) on a 4-wide
        /// map reach (4,2), which fails the x &lt; 4 test.
        /// </summary>
        bool CanFill(BlockData[] blockDatas, Vector2 pos)
        {
            int[,] layout = dataModel.layout;
            int[,] layoutPlayerAns = dataModel.layoutPlayerAns;
            int mapLength = dataModel.mapLength;

            for (int i = 0; i < blockDatas.Length; i++)
            {
                Vector2 ansPos = blockDatas[i].position + pos;
                int x = (int)ansPos.x;
                int y = (int)ansPos.y;
                if (ansPos.x >= 0 && ansPos.y >= 0 && ansPos.x < mapLength && ansPos.y < mapLength)
                {
                    if (layout[x, y] == 0 || layoutPlayerAns[x, y] != -1) return false;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Places a piece whose cells CanFill has already accepted. It snaps the view to the cell,
        /// stacks it above the pieces already on the grid, remembers its answer cell and writes its
        /// type into every covered layoutPlayerAns cell.
        /// </summary>
        void FillBlock(BlockDragView blockDragView, Vector2 pos)
        {
            GameGM.instance.commonUI.PlaySFX(mapViewPresenter.blockPlaceSFX);

            float space = (dataModel.unitBlockSpace + dataModel.unitBlockSize);
            float mapSize = space * dataModel.mapLength;

            // Moves to the cell centre, scales by the cell pitch and adds half the unused grid
            // area. Example: size 90 and space 10 give pitch 100; 5 cells make mapSize 500; a
            // 600-wide grid adds 50; cell (2,1) becomes (2.5,1.5)*100+50 = (300,200).
            Vector2 posInMapSpace = pos + new Vector2(0.5f, 0.5f);
            posInMapSpace *= space;
            posInMapSpace += (new Vector2(mapViewPresenter.rtMapGrid.sizeDelta.x - mapSize, mapViewPresenter.rtMapGrid.sizeDelta.y - mapSize) / 2f);

            blockDragView.SetLocalPos(posInMapSpace);

            // Depth is taken before this piece joins blockDragViewsInMap, so the new piece gets a
            // z just below every piece already on the grid.
            float blockDepth = NormalizeBlockDragViewInMapAndGetNearestDepth() - 0.0001f;
            blockDragView.SetZPosition(blockDepth);
            blockDragView.SetAnsPos(pos);
            dataModel.blockDragViewsInMap.Add(blockDragView);

            BlockData[] blockDatas = blockDragView.blockQuestion.blockDatas;
            for (int i = 0; i < blockDatas.Length; i++)
            {
                int x = (int)(blockDatas[i].position.x + pos.x);
                int y = (int)(blockDatas[i].position.y + pos.y);
                dataModel.layoutPlayerAns[x, y] = blockDragView.blockQuestion.type;
            }
        }

        /// <summary>
        /// Shifts every placed piece so the largest z becomes 0, then returns the smallest shifted
        /// z. Example: z values -0.0002, -0.0001 and 0 return -0.0002, so the next piece gets
        /// -0.0003. An empty grid returns 0, which gives the first piece -0.0001.
        /// </summary>
        float NormalizeBlockDragViewInMapAndGetNearestDepth()
        {
            if (dataModel.blockDragViewsInMap != null && dataModel.blockDragViewsInMap.Count > 0)
            {
                float minDepth = float.MaxValue;
                float maxDepth = float.MinValue;
                float z;
                for (int i = 0; i < dataModel.blockDragViewsInMap.Count; i++)
                {
                    z = dataModel.blockDragViewsInMap[i].GetZPosition();
                    if (minDepth > z) minDepth = z;
                    if (maxDepth < z) maxDepth = z;
                }
                float rtDepth = minDepth - maxDepth;

                for (int i = 0; i < dataModel.blockDragViewsInMap.Count; i++)
                {
                    z = dataModel.blockDragViewsInMap[i].GetZPosition();
                    dataModel.blockDragViewsInMap[i].SetZPosition(z - maxDepth);
                }

                return rtDepth;
            }
            return 0;
        }

        /// <summary>
        /// Returns a piece to the panel at panel size and clears its answer cell. This does not
        /// touch layoutPlayerAns, so a piece that is still on the grid must go through UnfilledMap
        /// first.
        /// </summary>
        void BackToUnfilledPanel(BlockDragView blockDragView)
        {
            blockDragView.ResetAnsPos();
            blockDragView.SetSize(dataModel.unfilledPanelBlockSize, dataModel.unfilledPanelBlockSpace);
            blockGroupViewPresenter.AddBlockGroup(blockDragView);
        }

        /// <summary>
        /// Frees the cells the piece covered at its current answer position. currentAnsPos must
        /// have a value, because Nullable.Value throws when it is empty.
        /// </summary>
        void UnfilledMap(BlockDragView blockDragView)
        {
            dataModel.blockDragViewsInMap.Remove(blockDragView);

            BlockData[] blockDatas = blockDragView.blockQuestion.blockDatas;
            for (int i = 0; i < blockDatas.Length; i++)
            {
                int x = (int)(blockDatas[i].position.x + blockDragView.currentAnsPos.Value.x);
                int y = (int)(blockDatas[i].position.y + blockDragView.currentAnsPos.Value.y);
                dataModel.layoutPlayerAns[x, y] = -1;
            }
        }

        /// <summary>
        /// Counts every occupied cell across the whole mapLength by mapLength grid and calls Win
        /// only when that count equals dataModel.countGridsNum.
        /// </summary>
        void CheckWin()
        {
            int countGridsNum = dataModel.countGridsNum;
            int[,] layoutPlayerAns = dataModel.layoutPlayerAns;
            int countFillGridsNum = 0;
            for (int i = 0; i < dataModel.mapLength; i++)
            {
                for (int j = 0; j < dataModel.mapLength; j++)
                {
                    if (layoutPlayerAns[i, j] != -1) countFillGridsNum++;
                }
            }

            if (countGridsNum == countFillGridsNum)
            {
                Win();
            }
        }

        /// <summary>
        /// Input is turned off before scoring so no further drag can change the solved board. The
        /// HUD shows currentQuestion + 1 because the question index counts from 0.
        /// </summary>
        void Win()
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            ScoreCalculation();
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);


            StartCoroutine(QuestionEnd());
            // This increment runs before QuestionEnd passes its first delay, and _GameEnd later
            // reads it as the number of solved questions.
            dataModel.correctQuestion += 1;
        }

        /// <summary>
        /// Opens a new input record for each pickup. A piece in the panel is detached, resized to
        /// grid cell size and moved under the map's drag parent. A piece already on the grid has
        /// its cells freed, but it keeps currentAnsPos, which AnswerCheck uses to detect a drop
        /// back on the same cell.
        /// </summary>
        void TryPickUpBlock(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                CreateInputRecord(pointerEventData);

                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);

                lastReactTime = GameGM.instance.GetScaledGameTime();
                if (blockGroupViewPresenter.HasBlockGroup(blockDragView))
                {
                    blockGroupViewPresenter.RemoveBlockGroup(blockDragView);
                    blockDragView.SetSize(dataModel.unitBlockSize, dataModel.unitBlockSpace);
                    blockDragView.transform.SetParent(mapViewPresenter.dragParent);
                    // Making it the last sibling draws the dragged piece above its siblings under
                    // the drag parent.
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
        /// Raycasts the UI under the pointer and looks for the map grid object. A hit is turned
        /// into a cell index and checked. A miss sends the piece back to the panel with a drag_out
        /// record.
        /// </summary>
        void ReleaseBlock(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                if (dataModel.lastInputRecord == null)
                {
                    // Runs the pickup first when no input record exists, so the record methods
                    // below have one to write into.
                    OnBeginDrag(blockDragView, pointerEventData);
                }

                lastReactTime = GameGM.instance.GetScaledGameTime();

                GraphicRaycaster gr = GameGM.instance.graphicRaycaster;
                List<RaycastResult> raycastResults = new List<RaycastResult>();
                gr.Raycast(pointerEventData, raycastResults);
                bool isMapGridDetected = false;
                for (int i = 0; i < raycastResults.Count; i++)
                {
                    if (raycastResults[i].gameObject == mapViewPresenter.goMapGrid)
                    {
                        Vector2 localCursor;
                        RectTransform rt = raycastResults[i].gameObject.GetComponent<RectTransform>();

                        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, raycastResults[i].screenPosition, pointerEventData.enterEventCamera, out localCursor);

                        // Local point divided by grid size times mapLength, taking the absolute
                        // value and then the floor. Example: width 500, mapLength 5 and local x of
                        // 230 or -230 both give 2.3, which becomes cell 2.
                        Vector2 localToAns = new Vector2(
                            Mathf.FloorToInt(Mathf.Abs(localCursor.x / rt.sizeDelta.x * dataModel.mapLength)),
                            Mathf.FloorToInt(Mathf.Abs(localCursor.y / rt.sizeDelta.y * dataModel.mapLength))
                            );
                        AnswerCheck(blockDragView, localToAns, pointerEventData);
                        isMapGridDetected = true;
                        break;
                    }
                }

                if (!isMapGridDetected)
                {
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                    BackToUnfilledPanel(blockDragView);
                    AddDragOutActionRecord(blockDragView, pointerEventData);
                }
            }
        }

        /// <summary>
        /// Creates the record and stores it in dataModel.lastInputRecord. The first input of a
        /// question measures reaction time from questionStartTime, and later inputs measure it from
        /// lastReactTime. The record then receives its first touch sample.
        /// </summary>
        void CreateInputRecord(PointerEventData pointerEventData)
        {
            GameInputRecord inputRecord = dataModel.lastInputRecord = new GameInputRecord();

            if (reactionTime == 0)
            {
                reactionTime = GameGM.instance.GetUnscaledGameTime() - questionStartTime;
            }
            else
            {
                reactionTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
            }
            // Stores the current unscaled time as the response time and also uses it to restart
            // the reaction-time baseline.
            inputRecord.response_time = lastReactTime = GameGM.instance.GetUnscaledGameTime();
            inputRecord.action_detail = new List<ELLEVO.TouchRecord>();
            inputRecord.stage_index = dataModel.currentStage;
            inputRecord.question_index = dataModel.currentQuestion;

            AddDragActionDetail(pointerEventData);
        }

        /// <summary>
        /// Appends one time-stamped touch sample at the pointer's world position to the open
        /// record. OnDrag calls this every frame, so the record keeps the whole drag path.
        /// </summary>
        void AddDragActionDetail(PointerEventData pointerEventData)
        {
            GameInputRecord inputRecord = dataModel.lastInputRecord;
            lastReactTime = GameGM.instance.GetScaledGameTime();
            Vector2 wc = Camera.main.ScreenToWorldPoint(pointerEventData.position);
            inputRecord.action_detail.Add(new ELLEVO.TouchRecord()
            {
                t = GameGM.instance.GetUnscaledGameTime(),
                p = new ELLEVO.Vector2(wc.x, wc.y)
            });
        }

        /// <summary>
        /// Closes the record as a placement on a new cell. currentAnsPos has just been set by
        /// FillBlock, so the grid position is available.
        /// </summary>
        void AddDragToGridActionRecord(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            GameInputRecord inputRecord = dataModel.lastInputRecord;
            inputRecord.reaction_time = reactionTime;
            inputRecord.action = "drag_to_grid";
            inputRecord.element = blockDragView.blockQuestion.blockGroupIndex.ToString();
            inputRecord.grid_pos = new ELLEVO.Vector2(blockDragView.currentAnsPos.Value.x, blockDragView.currentAnsPos.Value.y);

            AddDragActionDetail(pointerEventData);

            recordModel.SaveGameInputRecord(inputRecord);
        }

        /// <summary>
        /// Closes the record for a piece dropped back on the same cell it was lifted from.
        /// </summary>
        void AddUnchangeActionRecord(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            GameInputRecord inputRecord = dataModel.lastInputRecord;
            lastReactTime = GameGM.instance.GetScaledGameTime();
            inputRecord.reaction_time = reactionTime;
            inputRecord.action = "unchange";
            inputRecord.element = blockDragView.blockQuestion.blockGroupIndex.ToString();

            AddDragActionDetail(pointerEventData);

            recordModel.SaveGameInputRecord(inputRecord);
        }

        /// <summary>
        /// Closes the record for a drop off the grid or onto cells that CanFill rejected.
        /// </summary>
        void AddDragOutActionRecord(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            GameInputRecord inputRecord = dataModel.lastInputRecord;
            lastReactTime = GameGM.instance.GetScaledGameTime();
            inputRecord.reaction_time = reactionTime;
            inputRecord.action = "drag_out";
            inputRecord.element = blockDragView.blockQuestion.blockGroupIndex.ToString();

            AddDragActionDetail(pointerEventData);

            recordModel.SaveGameInputRecord(inputRecord);
        }

        /// <summary>
        /// A hint click is a one-sample record that is saved at once, and its element is the hint
        /// index being revealed.
        /// </summary>
        void AddClickHintActionRecord(PointerEventData pointerEventData)
        {
            CreateInputRecord(pointerEventData);
            dataModel.lastInputRecord.action = "hint";
            dataModel.lastInputRecord.element = dataModel.currentHintIndex.ToString();
            recordModel.SaveGameInputRecord(dataModel.lastInputRecord);
        }

        /// <summary>
        /// A reset click is saved as its own one-sample record before any piece is moved back.
        /// </summary>
        void AddClickResetActionRecord(PointerEventData pointerEventData)
        {
            CreateInputRecord(pointerEventData);
            dataModel.lastInputRecord.action = "reset";
            recordModel.SaveGameInputRecord(dataModel.lastInputRecord);
        }

        /// <summary>
        /// Shows the panel, the map and the tips button again when play resumes; DisactiveAllObject
        /// hides them during pause.
        /// </summary>
        void ActiveAllObject()
        {
            blockGroupViewPresenter.SetActive(true);
            mapViewPresenter.SetActive(true);
            tipsViewPresenter.Active();
        }

        public void DisactiveAllObject()
        {
            blockGroupViewPresenter.SetActive(false);
            mapViewPresenter.SetActive(false);
            tipsViewPresenter.Disactive();
        }

        /// <summary>
        /// Pointer-down and begin-drag both run the same pickup.
        /// </summary>
        void OnPointerDown(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            TryPickUpBlock(blockDragView, pointerEventData);
        }

        void OnBeginDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            TryPickUpBlock(blockDragView, pointerEventData);
        }

        /// <summary>
        /// If a drag arrives with no open record, a pickup runs first. Each call logs a touch
        /// sample and moves the piece to the pointer's world position.
        /// </summary>
        void OnDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                if (dataModel.lastInputRecord == null)
                {
                    OnBeginDrag(blockDragView, pointerEventData);
                }
                AddDragActionDetail(pointerEventData);
                Vector2 wc = Camera.main.ScreenToWorldPoint(pointerEventData.position);
                blockDragView.SetPos(wc);
            }
        }

        /// <summary>
        /// Both end-drag and pointer-up run the same release check.
        /// </summary>
        void OnEndDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            ReleaseBlock(blockDragView, pointerEventData);
        }

        void OnPointerUp(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            ReleaseBlock(blockDragView, pointerEventData);
        }

        /// <summary>
        /// samePos is computed before FillBlock calls SetAnsPos, because after that call the old
        /// cell would always equal pos. The win check runs only after a successful placement.
        /// </summary>
        void AnswerCheck(BlockDragView blockDragView, Vector2 pos, PointerEventData pointerEventData)
        {
            BlockData[] blockDatas = blockDragView.blockQuestion.blockDatas;

            bool canFill = CanFill(blockDatas, pos);

            if (canFill)
            {
                bool samePos = blockDragView.currentAnsPos.HasValue && blockDragView.currentAnsPos.Value == pos;
                FillBlock(blockDragView, pos);

                if (samePos)
                {
                    AddUnchangeActionRecord(blockDragView, pointerEventData);
                }
                else
                {
                    AddDragToGridActionRecord(blockDragView, pointerEventData);
                }
                CheckWin();
            }
            else
            {
                // On a rejected drop, BackToUnfilledPanel clears the answer cell, so a later
                // placement is never treated as unchanged.
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                BackToUnfilledPanel(blockDragView);
                AddDragOutActionRecord(blockDragView, pointerEventData);

            }
        }

        void TimesUp()
        {
        }


        /// <summary>
        /// Saves the model and player answers, waits 0.5 s, clears the board, records the question
        /// end and waits 1 s more. The question index counts from 0: with totalQuestion 5, the
        /// question at index 4 fails 4 &lt; 4 and the game ends.
        /// </summary>
        IEnumerator QuestionEnd()
        {
            Debug.Log("<color=green>QuestionEnd</color>");
            blockGroupViewPresenter.QuestionEnd();
            mapViewPresenter.QuestionEnd();
            tipsViewPresenter.Disactive();
            recordModel.SaveQuestionAns(dataModel.currentStage, dataModel.currentQuestion, dataModel.mapLength, dataModel.layout, dataModel.GetModelAns(), dataModel.GetPlayerAns());
            yield return new WaitForSeconds(0.5f);
            SceneClear();
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            yield return new WaitForSeconds(1f);

            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion += 1;
                StartCoroutine(QuestionSetup());
            }
            else
            {
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameCommonUI.GameEndState.complete);
            }
        }

        /// <summary>
        /// Clears the panel, map and tips presenters between questions and at game end.
        /// </summary>
        void SceneClear()
        {
            blockGroupViewPresenter.Clear();
            mapViewPresenter.Clear();
            tipsViewPresenter.Clear();
        }

        /// <summary>
        /// Public entry for an idle timeout. The idleOvertime state makes _GameEnd save the result
        /// with activeRecord set to false.
        /// </summary>
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// Stopping all coroutines first cancels any pending question flow, such as a waiting
        /// QuestionEnd, before the end sequence starts.
        /// </summary>
        void GameEnd(GameCommonUI.GameEndState state)
        {
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        /// <summary>
        /// Computes the level change and stars, then saves the result, times and stats. It shows
        /// the end popup, raises onRecordReady and waits for the host's data, then closes the popup
        /// and builds the result view. If the host never replies, the coroutine stays suspended at
        /// that wait.
        /// </summary>
        IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;
            int mapLevel = dataModel.currentLevel;
            int prevLevel = mapLevel;



            GameGM.instance.StopGameTimer();

            // A two-star score moves the level up by 1 and a score under one star moves it down by
            // 1, clamped to the range 1 to 30. Example: level 30 with a two-star score stays at
            // 30.
            if (dataModel.currentScore >= dataModel.twoStarScore)
            {
                mapLevel = Mathf.Clamp(mapLevel + 1, 1, 30);

            }
            else if (dataModel.currentScore < dataModel.oneStarScore)
            {
                mapLevel = Mathf.Clamp(mapLevel - 1, 1, 30);
            }
            else
            {
                mapLevel = prevLevel;
            }
            int starNum = DetermineStarNum(dataModel.currentScore);

            bool activeRecord;

            // Results from an idle timeout or the none state are saved as inactive.
            if (state == GameCommonUI.GameEndState.idleOvertime || state == GameCommonUI.GameEndState.none)
            {
                activeRecord = false;
            }
            else
            {
                activeRecord = true;
            }

            recordModel.SaveEndGameResult(starNum, activeRecord, mapLevel);
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());

            // Total game time is the scaled game time at this point, and it is written into
            // stats[1] and shown in the stat text below.
            float totalGameTime = GameGM.instance.GetScaledGameTime();
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = totalGameTime.ToString();
            recordModel.SaveStats(dataModel.stats);


            yield return new WaitForSeconds(1f);
            SceneClear();

            if (onGameEnd != null) onGameEnd.Invoke();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() => { gameEndStateShown = true; return; });
            GameGM.instance.commonUI.CallGameEndStatePopup(state);

            yield return new WaitUntil(() => gameEndStateShown);

            if (onRecordReady != null) onRecordReady.Invoke();
            yield return new WaitUntil(() => receivedGameEndDataFromApp);

            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() => { gameEndStateClosed = true; return; });
            GameGM.instance.commonUI.CloseGameEndStatePopup();

            yield return new WaitUntil(() => gameEndStateClosed);

            ResultMenuDataClass data = new ResultMenuDataClass();
            data.nameSpace = dataModel.tName;
            data.engineType = GameController.GameEngine.training;
            data.startProgress = endData.startProgress;
            data.endProgress = endData.endProgress;
            data.chineseName = dataModel.gameChineseName;
            data.startLevel = prevLevel;
            data.endLevel = mapLevel;
            data.targetScore = dataModel.targetScore.ToString();
            data.score = dataModel.currentScore.ToString();

            // Only a score strictly above the previous best counts as a new high score.
            if (dataModel.currentScore > dataModel.highestSelfScore)
            {
                data.isNewHighScore = true;
            }
            else
            {
                data.isNewHighScore = false;
            }

            Color tempColor = new Color();
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            data.scopeColor = tempColor;

            string[] statTitle = new string[2];
            string[] statContent = new string[2];

            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = dataModel.stats[1].type;
            statContent[0] = dataModel.correctQuestion.ToString() + "/" + dataModel.totalQuestion.ToString() + dataModel.stats[0].unit;
            // Times under 60 s show two decimals with a seconds suffix; longer times show whole
            // minutes and whole seconds. Example: 42.316 becomes 42.32 s, and 75.4 becomes 1 min
            // 15 s.
            statContent[1] = totalGameTime < 60 ? totalGameTime.ToString("F2") + "秒" :
                            Mathf.FloorToInt(totalGameTime / 60).ToString() + "分" + Mathf.FloorToInt(totalGameTime % 60).ToString() + "秒";

            data.infoStatTitle = statTitle;
            data.infoStatContent = statContent;

            // If today's training is finished, only the finish button is shown. Progress of 1 or
            // more offers next training and exit. Any other progress offers continue, which
            // restarts the game, and exit.
            if (endData.isFinishTodayProgress)
            {
                data.btnLeftTextType = ResultMenuBtnTextType.FinishTraining;
                data.btnLeftAction = ResultViewFinishTraining;
                data.btnRightEnable = false;
            }
            else if (endData.endProgress >= 1f)
            {
                data.btnLeftTextType = ResultMenuBtnTextType.NextTraining;
                data.btnLeftAction = ResultViewStartNextTraining;
                data.btnRightAction = ResultViewExitEngine;
            }
            else
            {
                data.btnLeftTextType = ResultMenuBtnTextType.ContinueTraining;
                data.btnLeftAction = ResultViewRestartGame;
                data.btnRightAction = ResultViewExitEngine;

            }

            GameGM.instance.commonUI.MiniTrainingProgressViewSetup(endData.todayProgress);
            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);
            GameGM.instance.commonUI.ResultViewSetup(data);
            SetupLineChart();

            if (resultViewAnim != null)
            {
                resultViewAnim = null;
            }
            // The new result animation is stored before it starts, so the button handlers can stop
            // it.
            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);


            // commonUI input is turned on only 2 s into the result animation, so the buttons
            // cannot be pressed while it opens.
            yield return new WaitForSeconds(2f);
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Stores the host's data and sets the flag that _GameEnd is waiting on.
        /// </summary>
        void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        /// <summary>
        /// Builds ten chart slots: empty inactive placeholders first, then up to ten past records
        /// from index count-1 down to 0. Each record is scaled by highestSelfScore and clamped to
        /// the range 0 to 1. Example: 3 records give 7 placeholders followed by entries 2, 1 and 0.
        /// With no history, every list stays empty.
        /// </summary>
        void SetupLineChart()
        {
            List<float> lineChartScalesValue = new List<float>();
            List<Vector2> lineChartScaleWeight = new List<Vector2>();
            List<bool> activePoints = new List<bool>();

            List<TrainingGameRecord> last10Tr = endData.lastTrainings;

            if (last10Tr != null)
            {
                float placeHolderCount = Mathf.Clamp(10 - last10Tr.Count, 0, 10);
                for (int i = 0; i < placeHolderCount; i++)
                {
                    lineChartScalesValue.Add(0);
                    activePoints.Add(false);
                }

                for (int i = Mathf.Clamp(last10Tr.Count, 0, 10) - 1; i >= 0; i--)
                {
                    lineChartScalesValue.Add(Mathf.Clamp01(last10Tr[i].marks.Value / (float)dataModel.highestSelfScore));
                    activePoints.Add(true);
                }
            }
            GameGM.instance.commonUI.SetupLineChart(lineChartScalesValue, lineChartScaleWeight, activePoints, dataModel.highestSelfScore.ToString());
        }

        /// <summary>
        /// Result view dragging is forwarded only while commonUI input is enabled.
        /// </summary>
        void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }
        }

        /// <summary>
        /// The continue-training button restarts through the base class, stops the result
        /// animation, slides the result UI out and raises onContinueTraining after 0.8 s.
        /// </summary>
        void ResultViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnRestart();
                StartCoroutine(_ResultViewRestartGame());
            }
        }

        IEnumerator _ResultViewRestartGame()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            
            GameGM.instance.commonUI.ResultViewRestartGame();
            GameGM.instance.commonUI.MiniTrainingProgressBarOut();

            yield return new WaitForSeconds(0.8f);

            if (onContinueTraining != null) onContinueTraining.Invoke();
        }

        /// <summary>
        /// Restarts by asking GameGM to initialise again with the replay engine after the result
        /// view exits.
        /// </summary>
        public void ResultViewTestReplay()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnRestart();
                StartCoroutine(_ResultViewTestReplay());
            }
        }

        IEnumerator _ResultViewTestReplay()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);

            GameGM.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(0.8f);
            GameGM.instance.Init(GameController.GameEngine.replay, null);
        }

        /// <summary>
        /// The next-training button exits through the base class, plays the next-training
        /// transition and raises onNextTraining after 0.8 s.
        /// </summary>
        void ResultViewStartNextTraining()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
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

            if (onNextTraining != null) onNextTraining.Invoke();
        }

        /// <summary>
        /// The finish-training button ends with onEngineExit after its own result-view transition.
        /// </summary>
        void ResultViewFinishTraining()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnExit();
                StartCoroutine(_ResultViewFinishTraining());
            }
        }


        IEnumerator _ResultViewFinishTraining()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);

            GameGM.instance.commonUI.ResultViewFinishTraining();

            yield return new WaitForSeconds(0.8f);

            if (onEngineExit != null) onEngineExit.Invoke();
        }



        /// <summary>
        /// A click on the mini progress bar takes the same exit path as the result view's exit
        /// button. commonUI is still enabled at that point, so the second check passes.
        /// </summary>
        void OnClickMiniProgressBar()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ClickedMiniTrainingProgressBar();
                ResultViewExitEngine();
            }
        }

        /// <summary>
        /// Disables commonUI input at the start of the coroutine, so a second click cannot start
        /// another exit.
        /// </summary>
        void ResultViewExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnExit();
                StartCoroutine(_ResultViewExitEngine());
            }
        }

        IEnumerator _ResultViewExitEngine()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);

            GameGM.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(0.8f);

            if (onEngineExit != null) onEngineExit.Invoke();
        }

        /// <summary>
        /// Two or more stars turn on the shine effect. The result view then reveals name, stars,
        /// stats, details and the training bar in that order, each step waiting for the one before
        /// it.
        /// </summary>
        IEnumerator PlayGameEndResultAnim(int star)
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
            yield return new WaitForSeconds(1f);
            GameGM.instance.commonUI.ShowMiniTrainingProgressView();
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());

            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));

            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());

            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());

            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowTrainingBar(dataModel.tName, endData.startProgress, 
                endData.endProgress, dataModel.targetScore));

            yield return null;
        }

        /// <summary>
        /// Returns the highest threshold the score reaches. Example: thresholds 100, 200 and 300
        /// with a score of 250 give 2, and a score under 100 gives 0.
        /// </summary>
        int DetermineStarNum(int currentScore)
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
        /// Besides updating the list, the hud group sets the HUD's interactable state and the
        /// commonUI group sets uiBlocker.blocksRaycasts to true.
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
        }

        /// <summary>
        /// Mirrors EnableInput: the hud group makes the HUD non-interactable, and the commonUI
        /// group sets uiBlocker.blocksRaycasts to false.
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
        }

        private void HUDViewInputUpdate(bool canInput)
        {
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// The single gate every input handler checks before acting.
        /// </summary>
        bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Logs a tap on the game canvas as invalid input at the world position of the press.
        /// </summary>
        void InvalidGameInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(),Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        void InvalidUIInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        /// <summary>
        /// Score is the base score plus a time bonus plus a bonus for using few hints. The solve
        /// time is clamped to the range minTime to maxTime, and the time bonus counts whole gaps
        /// left before maxTime, each worth timeGapBonus. Example: min 5, max 35, gap 5 and a 12 s
        /// solve give (35-12)/5 = 4.6 before trimToInt. The question's best possible score assumes
        /// minTime and no hints.
        /// </summary>
        void ScoreCalculation()
        {
            float qTimer = questionTimer;
            float questionMinTime = dataModel.minTime;
            float questionMaxTime = dataModel.maxTime;
            float questionTimeGap = dataModel.timeGap;
            int questionTimeGapBonus = dataModel.timeGapBonus;
            int questionBaseScore = dataModel.baseScore;

            float curQTimer = qTimer <= questionMinTime ? questionMinTime : 
                qTimer > questionMaxTime ? questionMaxTime : qTimer;

            int curTimeScoreBonus = int.Parse(PelraVio.Math.trimToInt(((questionMaxTime - curQTimer) / questionTimeGap).ToString())) * questionTimeGapBonus;
            // The share of this question's hints the player revealed, from 0 to 1.
            float usedTipRation = (float)dataModel.currentHintIndex / (float)dataModel.hint.Count;

            int noTipsBonus = GetNoTipsSorce(usedTipRation);

            int curSorce = questionBaseScore + curTimeScoreBonus + noTipsBonus;

            int questionMaxScore = int.Parse(PelraVio.Math.trimToInt(((questionMaxTime - questionMinTime) / questionTimeGap).ToString()));
            int questionMaxLimit = questionBaseScore + questionMaxScore * questionTimeGapBonus + GetNoTipsSorce(0);

            // The game score and the stage score are both added to here, while the stage maximum
            // is added to by CalculateMaxStageScore.
            dataModel.currentScore += curSorce;
            dataModel.stageScore += curSorce;

            int currentMaxSceneScore = CalculateMaxStageScore(questionMaxLimit);

            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, curSorce, dataModel.currentScore, questionMaxLimit);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, currentMaxSceneScore);
            recordModel.SaveGameMarks(dataModel.currentScore);

            // Saves every hint of the question, used or not, with the same colour index the map
            // used (i modulo hintColor.Length).
            for (int i = 0; i < dataModel.hint.Count; i++)
            {
                recordModel.SaveHintQuestion(dataModel.currentStage, dataModel.currentQuestion,
                    questionStartTime, i, i % dataModel.hintColor.Length, dataModel.hint[i]);
            }

            recordModel.SaveBlockQuestions(dataModel.currentStage, dataModel.currentQuestion, dataModel.blockQuestions);
            GameGM.instance.commonUI.hud.AddGameScore(curSorce);
        }

        /// <summary>
        /// Above the cutoff, the bonus falls with the square of the unused share; at or below it,
        /// the bonus falls in a straight line. Example: bonus 100 and cutoff 0.5 give 75 at a ratio
        /// of 0.25, and 6.25 before trimming at a ratio of 0.75.
        /// </summary>
        int GetNoTipsSorce(float usedTipsRatio)
        {
            return usedTipsRatio > dataModel.noTipsBonusCutoff ? 
                int.Parse(PelraVio.Math.trimToInt((Mathf.Pow(1f - usedTipsRatio, 2f) * dataModel.noTipsBonus).ToString())) : 
                int.Parse(PelraVio.Math.trimToInt(((1f - usedTipsRatio) * dataModel.noTipsBonus).ToString()));
        }

        /// <summary>
        /// Adds this question's best possible score to the stage total and returns the running
        /// total.
        /// </summary>
        int CalculateMaxStageScore(int scoreLimit)
        {
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }

        /// <summary>
        /// Resets the accumulated time to zero and records the unscaled start time that the first
        /// reaction time and the hint records use.
        /// </summary>
        void StartQuestionTimer(float? questionTime = null)
        {
            questionStartTime = GameGM.instance.GetUnscaledGameTime();
            questionTimer = 0;
            startQuestionTimer = true;
        }
        void PauseQuestionTimer()
        {
            startQuestionTimer = false;
        }
        void ResumeQuestionTimer()
        {
            startQuestionTimer = true;
        }
        /// <summary>
        /// Time.deltaTime follows Time.timeScale, and PauseQuestionTimer also clears the flag, so
        /// paused time is not counted.
        /// </summary>
        void QuestionTimerControl()
        {
            if (startQuestionTimer)
            {
                questionTimer += Time.deltaTime;
            }
        }

        /// <summary>
        /// Only works while HUD input is on. It stops the question timer, sets time scale 0,
        /// disables hud and game input, hides the board and opens the pause menu. commonUI input is
        /// turned on only when the menu's page-in ends.
        /// </summary>
        void PauseGame()
        {
            if (CheckInputEnabled(InputGroupType.hud))
            {
                base.OnPause();

                PauseQuestionTimer();
                base.TimeScaleControl(0);
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);
                DisactiveAllObject();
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

                pauseMenuData.pageInEndAction = () => { EnableInput(InputGroupType.commonUI); return; };
                pauseMenuData.resumeAction = ResumeGame;
                pauseMenuData.exitAction = PauseMenuExitEngine;
                pauseMenuData.quickRecapAction = QuickRecap;
                GameGM.instance.ShowPauseMenu(hudData, pauseMenuData);
            }
        }

        /// <summary>
        /// Enabling commonUI at the end of the pause page-in makes this callable. The commonUI
        /// group is turned off at once so the menu cannot be used during the resume countdown.
        /// </summary>
        void ResumeGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnResume();

                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame());
            }
        }

        /// <summary>
        /// Uses real-time waits while time scale is still 0. After the resume countdown it restores
        /// time scale, the timer, game input and the board, and turns HUD input back on 0.5 s later
        /// so a pause tap cannot come at once.
        /// </summary>
        IEnumerator _ResumeGame()
        {
            bool after321Count = false;
            GameGM.instance.PauseMenuResumeGame();

            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => { after321Count = true; return; });
            GameGM.instance.commonUI.GameResumeEvent();

            yield return new WaitUntil(() => after321Count);

            TimeScaleControl(1);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);
            ActiveAllObject();
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Stops the game timer and waits for the restart popup to end. It then clears the board,
        /// stops coroutines and raises onEngineRestart with the current engine type and true.
        /// </summary>
        void PauseViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnRestart();

                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseViewRestartGame());
            }
        }

        IEnumerator _PauseViewRestartGame()
        {
            bool afterRestartPopupShown = false;
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.PauseMenuRestartGame();

            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; return; });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);
            GameReset();

            if (onEngineRestart != null)
            {
                TimeScaleControl(1);
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
            }
        }

        /// <summary>
        /// Clears the board before stopping every coroutine on this component.
        /// </summary>
        void GameReset()
        {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }



        /// <summary>
        /// Leaves from the pause menu: the exit animation runs on real time because time scale is
        /// 0, and time scale is set back to 1 before onEngineExit fires.
        /// </summary>
        void PauseMenuExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnExit();

                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseMenuExitEngine());
            }
        }

        IEnumerator _PauseMenuExitEngine()
        {
            GameGM.instance.commonUI.PauseMenuExitGame();

            yield return new WaitForSecondsRealtime(0.5f);
            TimeScaleControl(1);

            if (onEngineExit != null) onEngineExit.Invoke();
        }

        /// <summary>
        /// Opens the quick recap from the pause menu. commonUI input stays off until the recap
        /// reports, through its callback, that it has opened.
        /// </summary>
        void QuickRecap()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnQuickRecap();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecap());
            }


        }

        IEnumerator _QuickRecap()
        {
            GameGM.instance.commonUI.ShowQuickRecap(() => { EnableInput(InputGroupType.commonUI); return; });

            yield return null;
        }

        /// <summary>
        /// Recap dragging is forwarded only while commonUI input is enabled.
        /// </summary>
        void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        /// <summary>
        /// commonUI input stays off while the recap returns to the pause menu and comes back
        /// through the callback.
        /// </summary>
        void QuickRecapBackToMenu()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                GameGM.instance.commonUI.QuickRecapBackToMenu(() => { EnableInput(InputGroupType.commonUI); return; });
            }
        }

        /// <summary>
        /// Leaves the recap straight into play, with the same countdown and staged input restore as
        /// _ResumeGame.
        /// </summary>
        void QuickRecapBackToGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecapBackToGame());
            }
        }

        /// <summary>
        /// Waits are real time until the countdown ends, because time scale is still 0. HUD input
        /// returns 0.5 s after game input.
        /// </summary>
        IEnumerator _QuickRecapBackToGame()
        {
            bool after321Count = false;
            GameGM.instance.commonUI.QuickRecapBackToGame();

            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => { after321Count = true; return; });
            GameGM.instance.commonUI.GameResumeEvent();

            yield return new WaitUntil(() => after321Count);

            TimeScaleControl(1);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);
            ActiveAllObject();
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }

        public void CheatAnswer()
        {
        }
    }
}
