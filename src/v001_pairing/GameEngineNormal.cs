/*
 * Runs one session of a grid-filling block puzzle inside the shared game framework. Init caches
 * presenters and models from the GameGM singleton and wires events, and GameStart shows a target
 * popup and a 3-2-1 countdown. Each question then flows through QuestionSetup, QuestionStart,
 * player drags, CheckWin, Win and QuestionEnd, and the last question hands off to GameEnd. A
 * dragged block is placed by turning the pointer into a grid cell, testing it with CanFill against
 * layout and layoutPlayerAns, and writing the block type into layoutPlayerAns, and each pick-up
 * and release is logged as a GameInputRecord. Every handler checks inputEnableList before acting,
 * so the order of EnableInput and DisableInput calls decides what the player can touch. After the
 * last question, _GameEnd saves score, level and stats, waits for end data from the app, then
 * builds the result view.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace v001_pairing
{
    public class GameEngineNormal : GameEngineBase
    {
        /// <summary>
        /// onRecordReady is invoked by _GameEnd once the end-state popup has finished showing, and
        /// onGameEnd is invoked before that, right after the scene is cleared. OnDestroy removes
        /// every listener from both.
        /// </summary>
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        /// <summary>
        /// Init subscribes GameEndDataProcessDone to this event. _GameEnd cannot reach the result
        /// view until this event has been invoked with the app's end data.
        /// </summary>
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;

        /// <summary>
        /// Set only by GameEndDataProcessDone and reset in Init. _GameEnd waits on it after
        /// onRecordReady, so endData is filled before SetupLineChart reads it.
        /// </summary>
        private bool receivedGameEndDataFromApp;   
        private TrainingGameEndData endData;
        /// <summary>
        /// Holds the running result animation so the result-view restart, replay and exit paths can
        /// pass it to StopCoroutine. It stays null until _GameEnd starts the animation.
        /// </summary>
        private IEnumerator resultViewAnim;

        /// <summary>
        /// The input groups that are currently enabled. EnableInput adds a group without
        /// duplicates, DisableInput removes it, and CheckInputEnabled guards every player handler.
        /// It starts empty in Init, so nothing responds until QuestionStart enables game and hud.
        /// </summary>
        private List<InputGroupType> inputEnableList;

        /// <summary>
        /// Scaled game time of the last recorded player event. CreateInputRecord subtracts it to
        /// get the reaction time of every input after the first one in a question.
        /// </summary>
        private float lastReactTime;
        /// <summary>
        /// Zero means no input has been recorded yet in the current question. QuestionVarReset
        /// clears it, so CreateInputRecord then measures the first reaction from questionStartTime
        /// instead of lastReactTime.
        /// </summary>
        private float reactionTime;

        #region ShortCut
        /// <summary>
        /// These references are filled from the GameGM singleton by SetupShortCut during Init and
        /// stay null until then.
        /// </summary>
        private SharedGameViewPresenter sharedPresenter;

        private BackgroundViewPresenter backgroundPresenter;
        private BlockGroupViewPresenter blockGroupViewPresenter;
        private MapViewPresenter mapViewPresenter;
        private TipsViewPresenter tipsViewPresenter;

        private GameRecordModel recordModel;
        private GameDataModel dataModel;
        #endregion

        /// <summary>
        /// startQuestionTimer lets Update add frame time to questionTimer. questionStartTime is
        /// unscaled time taken when the question opens, and questionTimer is the scaled play time
        /// that ScoreCalculation turns into a time bonus.
        /// </summary>
        private bool startQuestionTimer;
        private float questionStartTime;
        private float questionTimer;

        #region UnityDefault
        protected override void Start()
        {
            base.Start();
            startQuestionTimer = false;
        }

        protected override void Update()
        {
            // The base update runs first, then the question timer advances by this frame's
            // Time.deltaTime.
            base.Update();

            QuestionTimerControl();
        }

        /// <summary>
        /// Clears every listener on the engine's UnityEvents so that no handler outlives this
        /// component.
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
        #endregion

        /// <summary>
        /// Coroutine that must finish before GameStart. It waits for the base setup, caches shared
        /// objects, resets per-session state, wires input and HUD events, waits one frame and only
        /// then raises onEngineReady.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            // The shortcut references are used by every later step, so they are cached before
            // anything touches a presenter or model.
            SetupShortCut();
            backgroundPresenter.Init();

            // A background is only built from the passed list when GetCurrentBackground() compares
            // equal to false, so an existing background is kept.
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;

            inputEnableList = new List<InputGroupType>();

            startQuestionTimer = false;
            questionTimer = 0F;

            AssignEvents();
            SetupCommonUI();

            // Waits one frame before onEngineReady, giving the UI set up above a frame to apply.
            yield return null;

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        /// <summary>
        /// Copies the presenters and models out of the GameGM singleton. Every later method reaches
        /// them through these fields, so this must run before any of them.
        /// </summary>
        private void SetupShortCut()
        {
            sharedPresenter = GameGMBase<GameGM>.instance.sharedViewPresenter;

            backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;
            blockGroupViewPresenter = GameGMBase<GameGM>.instance.blockGroupViewPresenter;
            mapViewPresenter = GameGMBase<GameGM>.instance.mapViewPresenter;
            tipsViewPresenter = GameGMBase<GameGM>.instance.tipsViewPresenter;

            recordModel = GameGMBase<GameGM>.instance.gameRecordModel;
            dataModel = GameGMBase<GameGM>.instance.gameDataModel;
        }

        /// <summary>
        /// Each shared event is cleared before the handler is added. Running Init a second time
        /// therefore replaces handlers instead of stacking duplicates that would fire twice.
        /// </summary>
        private void AssignEvents()
        {
            // The block presenter routes pointer-up, pointer-down and the three drag callbacks to
            // this engine. Pointer-down and begin-drag both lead to TryPickUpBlock, and pointer-up
            // and end-drag both lead to ReleaseBlock.
            blockGroupViewPresenter.AssignEvents(OnPointerUp, OnPointerDown, OnBeginDrag, OnDrag, OnEndDrag);

            // Presses that reach the game or UI canvas itself, not a block or control, are only
            // logged as invalid input.
            GameGMBase<GameGM>.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGMBase<GameGM>.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);
            GameGMBase<GameGM>.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGMBase<GameGM>.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        /// <summary>
        /// Builds the initial HUD at question 0 with a score of 0 and the star thresholds from the
        /// data model. It also builds the pause-menu recap data, including the actions for leaving
        /// the recap toward the menu or back to the game.
        /// </summary>
        private void SetupCommonUI()
        {
            HUDDataClass hudDataClass = new HUDDataClass();
            hudDataClass.hudType = HUDTypeName.Type0;
            hudDataClass.hudIcon = dataModel.hudIcon;
            hudDataClass.totalQuestion = dataModel.totalQuestion;
            hudDataClass.currentQuestion = 0;

            hudDataClass.questionTimer = 0F;

            hudDataClass.currentScore = 0;
            hudDataClass.currentScoreBonus = 0;

            hudDataClass.firstStarScore = dataModel.oneStarScore;
            hudDataClass.secondStarScore = dataModel.twoStarScore;
            hudDataClass.thirdStarScore = dataModel.threeStarScore;

            hudDataClass.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseMenuDataClass = new PauseMenuDataClass();
            pauseMenuDataClass.chineseName = dataModel.gameChineseName;
            pauseMenuDataClass.quickRecapPrefab = GameGMBase<GameGM>.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuDataClass.quickRecapString = GameGMBase<GameGM>.instance.tutorialDataModel.GetQuickRecapString();
            pauseMenuDataClass.recapToMenuAction = QuickRecapBackToMenu;
            pauseMenuDataClass.recapToGameAction = QuickRecapBackToGame;

            // The recap drag and the pause button go through this engine's handlers, so both stay
            // subject to its input-group checks.
            GameGMBase<GameGM>.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            GameGMBase<GameGM>.instance.commonUI.SetupCommonUI(hudDataClass, pauseMenuDataClass);
        }

        #region GameFlow
        /// <summary>
        /// Plays music unless startFromStart2 is true, shows a target popup and starts the
        /// countdown. The training engine shows the score target only when training progress is
        /// exactly zero, and any other engine always shows the level-up target. The first question
        /// starts only when the countdown ends.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            if (startFromStart2)
            {
            }
            else
            {
                GameGMBase<GameGM>.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
            }

            if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.training)
            {
                if (dataModel.currentTrainingProgress.progress == 0F)
                {
                    yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.scoreTarget));
                }
            }
            else
            {
                yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            }

            GameGMBase<GameGM>.instance.commonUI.Show321();
            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.RemoveAllListeners();
            // This listener starts the game: it creates the record, starts the game timer, stores
            // the unscaled start time and calls QuestionSetup with stageUpdate true. That makes
            // the first question the only one that resets stage variables.
            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);

                GameGMBase<GameGM>.instance.StartGameTimer();

                dataModel.gameStartTime = GameGMBase<GameGM>.instance.GetUnscaledGameTime();
                recordModel.SaveStartGameTime(dataModel.gameStartTime);

                GameGMBase<GameGM>.instance.GameStartEnd();

                StartCoroutine(QuestionSetup(true));
            });
        }

        /// <summary>
        /// Waits for the target popup to report that it has ended, then adds half a second before
        /// the countdown begins. The flag is local, so each call waits on its own popup.
        /// </summary>
        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool movingEnd = false;
            GameGMBase<GameGM>.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onTargetPopupEnd.AddListener(() => { movingEnd = true; });

            GameGMBase<GameGM>.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => movingEnd);
            yield return new WaitForSeconds(0.5F);
        }

        /// <summary>
        /// Prepares the next question in the data model. Only when stageUpdate is true does it
        /// reset the stage score totals and open a stage record. Per-question reaction state is
        /// always cleared before QuestionStart runs.
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());

            dataModel.QuestionSetup();

            if (stageUpdate) 
            {
                StageVarReset();
                recordModel.CreateStartStageData(dataModel.currentStage, GameGMBase<GameGM>.instance.GetUnscaledGameTime());
            }
            QuestionVarReset();

            StartCoroutine(QuestionStart());
        }

        private void StageVarReset()
        {
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        private void QuestionVarReset()
        {
            lastReactTime = 0F;
            reactionTime = 0F;
        }

        /// <summary>
        /// Builds the map and blocks, then waits half a second before activating tips, starting the
        /// timer and enabling game and hud input. Win disabled both groups, so presses during this
        /// delay are ignored.
        /// </summary>
        private IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            InstantiateQuestion();

            // Reaction timing for the question starts from scaled time here, but questionStartTime
            // is only set later, after the delay, in StartQuestionTimer.
            lastReactTime = GameGMBase<GameGM>.instance.GetScaledGameTime();

            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGMBase<GameGM>.instance.GetUnscaledGameTime());

            yield return new WaitForSeconds(0.5F);

            OnBlockOpened();

            StartQuestionTimer();

            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        private IEnumerator QuestionGenerate()
        {
            yield return null;
        }
        #endregion

        #region Question
        private void InstantiateQuestion()
        {
            InitMap();
            InitBlocks();
        }

        /// <summary>
        /// Sizes grid units from the map grid's width before the map is built. The tips label
        /// starts at zero out of the hint count.
        /// </summary>
        private void InitMap()
        {
            dataModel.CalUnitSpaceAndSize(mapViewPresenter.rtMapGrid.sizeDelta.x);
            mapViewPresenter.Init(dataModel.layout, dataModel.unitBlockSpace, dataModel.unitBlockSize);
            tipsViewPresenter.Init("0 / " + dataModel.hint.Count, OnClickTips);
        }

        /// <summary>
        /// Builds the block questions first, because SetupBlock receives them. The unfilled panel
        /// is then sized before block sizes are derived from its height, and the totem keys are
        /// passed sorted ascending.
        /// </summary>
        private void InitBlocks()
        {
            CreateBlockQuestion();

            List<int> totemSortKeys = dataModel.totemCount.Keys.ToList();
            totemSortKeys.Sort();

            blockGroupViewPresenter.SetupUnfilledPanel();
            blockGroupViewPresenter.SetUpResetButton(OnClickReset);
            dataModel.CalUnfilledPanelSize(blockGroupViewPresenter.unfilledBlocksPanelRectTransform.rect.height);

            blockGroupViewPresenter.SetupBlock(totemSortKeys,
                                               dataModel.blockQuestions,
                                               dataModel.availableGenblockGroup,
                                               dataModel.blocksColor,
                                               dataModel.unfilledPanelBlockSpace,
                                               dataModel.unfilledPanelBlockSize);
        }

        private void OnBlockOpened()
        {
            tipsViewPresenter.Active();
        }

        /// <summary>
        /// Turns the totemCount dictionary (key is block type, value is how many) into
        /// BlockQuestion entries. Each entry gets a running blockGroupIndex, a random colour, and
        /// part data with random image indices. If no gen data exists for a type, no question is
        /// added but the index still advances, so indices can skip numbers. Example: counts {3:2,
        /// 5:1} give indices 0, 1 for type 3 and 2 for type 5.
        /// </summary>
        private void CreateBlockQuestion()
        {
            dataModel.blockQuestions = new List<BlockQuestion>();
            int blockGroupIndex = 0;
            foreach (KeyValuePair<int, int> item in dataModel.totemCount)
            {
                for (int i = 0; i < item.Value; i++)
                {
                    BlockQuestion blockQuestion = new BlockQuestion();
                    blockQuestion.blockGroupIndex = blockGroupIndex;
                    blockQuestion.type = item.Key;
                    blockQuestion.colorIndex = UnityEngine.Random.Range(0, dataModel.blocksColor.Length);

                    BlockGroupGenData blockGroupGenData = dataModel.GetBlockGroupGenDataById(item.Key);
                    if (blockGroupGenData != null)
                    {
                        blockQuestion.blockGroupGenData = blockGroupGenData;

                        List<BlockData> blockDatas = new List<BlockData>();
                        BlockData beforeData = null;

                        // One wing image is picked per block group, so the left and right wing
                        // share an image while every other part draws its own random index.
                        int wingIndex = UnityEngine.Random.Range(0, blockGroupViewPresenter.blockWingsPrefab.Length);
                        for (int k = 0; k < blockGroupGenData.blockDatas.Length; k++)
                        {
                            //assign graph
                            beforeData = blockGroupGenData.blockDatas[k].Clone();
                            // Each part's image index is a random index into the prefab array for
                            // its image type, using Unity's integer Range, which excludes the
                            // upper bound. Part types not listed here keep the index returned by
                            // Clone.
                            if (beforeData.blockImageType == BlockImageType.body)
                            {
                                beforeData.imageIndex = UnityEngine.Random.Range(0, blockGroupViewPresenter.blockBodyPrefab.Length);
                            }
                            else if (beforeData.blockImageType == BlockImageType.hat)
                            {
                                beforeData.imageIndex = UnityEngine.Random.Range(0, blockGroupViewPresenter.blockHatPrefab.Length);
                            }
                            else if (beforeData.blockImageType == BlockImageType.face)
                            {
                                beforeData.imageIndex = UnityEngine.Random.Range(0, blockGroupViewPresenter.blockFacesPrefab.Length);
                            }
                            else if (beforeData.blockImageType == BlockImageType.leftBird || beforeData.blockImageType == BlockImageType.rightBird)
                            {
                                beforeData.imageIndex = UnityEngine.Random.Range(0, blockGroupViewPresenter.blockBirdPrefab.Length);
                            }
                            else if (beforeData.blockImageType == BlockImageType.leftWing || beforeData.blockImageType == BlockImageType.rightWing)
                            {
                                beforeData.imageIndex = wingIndex;
                            }

                            blockDatas.Add(beforeData);
                        }

                        blockQuestion.blockDatas = blockDatas.ToArray();
                        dataModel.blockQuestions.Add(blockQuestion);
                    }

                    blockGroupIndex++;
                }
            }
        }

        /// <summary>
        /// Logs the hint press before the index advances, so the record's element is the index of
        /// the hint about to be shown. The record is saved even when every hint is already used.
        /// Hint colours cycle: with 3 colours, hint index 4 uses colour 1.
        /// </summary>
        private void OnClickTips(PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                AddClickHintActionRecord(pointerEventData);

                if (dataModel.currentHintIndex < dataModel.hint.Count)
                {
                    Vector2[] hintPos = dataModel.GetCurrentBlockWorldPosition();

                    for (int i = 0; i < hintPos.Length; i++)
                    {
                        mapViewPresenter.AddHint(hintPos[i], dataModel.hintColor[dataModel.currentHintIndex % dataModel.hintColor.Length]);
                    }
                    dataModel.currentHintIndex++;
                    tipsViewPresenter.SetTips(dataModel.currentHintIndex.ToString() + " / " + dataModel.hint.Count);
                }
            }
        }

        /// <summary>
        /// Returns every placed block to the unfilled panel, taking the last one in the list each
        /// time. UnfilledMap removes the block from blockDragViewsInMap, so the loop shrinks the
        /// list and ends. It also reads currentAnsPos, so it must run before BackToUnfilledPanel
        /// calls ResetAnsPos.
        /// </summary>
        private void OnClickReset(PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                AddClickResetActionRecord(pointerEventData);

                while (dataModel.blockDragViewsInMap.Count > 0)
                {
                    BlockDragView tempBlockDragView = dataModel.blockDragViewsInMap[dataModel.blockDragViewsInMap.Count - 1];
                    UnfilledMap(tempBlockDragView);
                    BackToUnfilledPanel(tempBlockDragView);
                }
            }
        }

        /// <summary>
        /// A block fits at pos only if every part, offset by pos, falls inside the mapLength
        /// square, on a cell whose layout value is non-zero and whose layoutPlayerAns value is -1.
        /// Example: with mapLength 5, a part at (1,0) with pos (4,2) lands at x 5 and fails the
        /// bounds check.
        /// </summary>
        private bool CanFill(BlockData[] blockDatas, Vector2 pos)
        {
            int[,] tempMap = dataModel.layout;
            int[,] tempPlayerAns = dataModel.layoutPlayerAns;
            int mapLength = dataModel.mapLength;

            for (int i = 0; i < blockDatas.Length; i++)
            {
                Vector2 tempBlockPos = blockDatas[i].position + pos;
                int x = (int)tempBlockPos.x;
                int y = (int)tempBlockPos.y;
                //excceed boundary
                if (tempBlockPos.x >= 0 && tempBlockPos.y >= 0 && tempBlockPos.x < mapLength && tempBlockPos.y < mapLength)
                {
                    //if map or player not empty
                    if (tempMap[x, y] == 0 || tempPlayerAns[x, y] != -1)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Snaps the view to the centre of the target cell, sets it to a depth in front of the
        /// other placed blocks, stores pos as its answer position, and writes the block type into
        /// every cell it covers. CanFill must have passed first, because the cell writes do no
        /// bounds checks.
        /// </summary>
        private void FillBlock(BlockDragView blockDragView, Vector2 pos)
        {
            GameGMBase<GameGM>.instance.commonUI.PlaySFX(mapViewPresenter.blockPlaceSFX);

            float blockTotalSize = dataModel.unitBlockSpace + dataModel.unitBlockSize;
            float mapSize = blockTotalSize * dataModel.mapLength;
            // Cell centre plus a margin that centres the map inside the grid rect. Example: space
            // 4 and size 36 give 40 per cell, mapLength 5 gives 200, and a grid width of 220 adds
            // 10. Cell (2,1) becomes (2.5,1.5) times 40 plus 10, which is (110,70).
            Vector2 bendPos = (pos + new Vector2(0.5F, 0.5F)) * blockTotalSize;
            bendPos = bendPos + new Vector2(mapViewPresenter.rtMapGrid.sizeDelta.x - mapSize, mapViewPresenter.rtMapGrid.sizeDelta.y - mapSize) / 2;
            blockDragView.SetLocalPos(bendPos);

            // Depth is read before this block joins blockDragViewsInMap, so the block is not part
            // of the normalisation. Subtracting 0.0001 puts it just below the smallest z in the
            // map.
            float z = NormalizeBlockDragViewInMapAndGetNearestDepth() - 0.0001F;
            blockDragView.SetZPosition(z);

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
        /// The variable named max ends up holding the smallest z and min the largest. All placed
        /// blocks are shifted so the largest z becomes 0, and the returned value is the new
        /// smallest z, which is zero or less. Example: z values {0.5, 0.2} become {0, -0.3} and
        /// -0.3 is returned. With no placed blocks it returns 0.
        /// </summary>
        private float NormalizeBlockDragViewInMapAndGetNearestDepth()
        {
            if (dataModel.blockDragViewsInMap != null && dataModel.blockDragViewsInMap.Count > 0)
            {
                float max = float.MaxValue;
                float min = float.MinValue;

                for (int i = 0; i < dataModel.blockDragViewsInMap.Count; i++)
                {
                    float tempZ = dataModel.blockDragViewsInMap[i].GetZPosition();

                    if (max > tempZ)
                    {
                        max = tempZ;
                    }

                    if (min < tempZ)
                    {
                        min = tempZ;
                    }
                }

                float returnDepth = max - min;

                for (int i = 0; i < dataModel.blockDragViewsInMap.Count; i++)
                {
                    float tempZ = dataModel.blockDragViewsInMap[i].GetZPosition();

                    dataModel.blockDragViewsInMap[i].SetZPosition(tempZ - min);
                }

                return returnDepth;
            }

            return 0F;
        }

        /// <summary>
        /// Sends a block back to the panel at panel size and clears its answer position. It does
        /// not touch layoutPlayerAns, so callers that took the block off the map must call
        /// UnfilledMap first.
        /// </summary>
        private void BackToUnfilledPanel(BlockDragView blockDragView)
        {
            blockDragView.ResetAnsPos();
            blockDragView.SetSize(dataModel.unfilledPanelBlockSize, dataModel.unfilledPanelBlockSpace);
            blockGroupViewPresenter.AddBlockGroup(blockDragView);
        }

        /// <summary>
        /// Clears the block's cells to -1 using currentAnsPos, which must have a value. The stored
        /// position itself is left as it is, and AnswerCheck relies on that to tell whether a block
        /// was dropped back where it was.
        /// </summary>
        private void UnfilledMap(BlockDragView blockDragView)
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
        /// A question counts as won as soon as the number of cells other than -1 in layoutPlayerAns
        /// equals countGridsNum. The type written into each cell is not compared here.
        /// </summary>
        private void CheckWin()
        {
            int countGridsNum = dataModel.countGridsNum;
            int[,] tempPlayerAns = dataModel.layoutPlayerAns;
            int correctGrids = 0;

            int mapLength = dataModel.mapLength;

            for (int i = 0; i < mapLength; i++)
            {
                for (int j = 0; j < mapLength; j++)
                {
                    if (tempPlayerAns[i, j] != -1)
                    {
                        correctGrids++;
                    }
                }
            }

            if (countGridsNum == correctGrids)
            {
                Win();
            }
        }

        /// <summary>
        /// Disables game and hud input before scoring, so no drag can change the answer while
        /// QuestionEnd runs. correctQuestion is incremented after QuestionEnd has run up to its
        /// first wait.
        /// </summary>
        private void Win()
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            ScoreCalculation();
            GameGMBase<GameGM>.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

            StartCoroutine(QuestionEnd());
            dataModel.correctQuestion++;
        }
        #endregion

        #region Input
        /// <summary>
        /// Picking up a block from the panel resizes it to map units and moves it under the drag
        /// parent. Picking up a block already on the map frees its cells. Either way the view is
        /// raised to the last sibling so it draws on top. A new input record is opened first.
        /// </summary>
        private void TryPickUpBlock(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                CreateInputRecord(pointerEventData);

                GameGMBase<GameGM>.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect, 0);

                lastReactTime = GameGMBase<GameGM>.instance.GetScaledGameTime();

                if (blockGroupViewPresenter.HasBlockGroup(blockDragView))
                {
                    blockGroupViewPresenter.RemoveBlockGroup(blockDragView);
                    blockDragView.SetSize(dataModel.unitBlockSize, dataModel.unitBlockSpace);
                    blockDragView.transform.SetParent(mapViewPresenter.dragParent);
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
        /// When no input record is open, ReleaseBlock first runs the pick-up path so that a record
        /// exists. It then raycasts the pointer: a hit on the map grid leads to AnswerCheck, and
        /// any other drop returns the block to the panel and logs a drag-out.
        /// </summary>
        private void ReleaseBlock(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                if (dataModel.lastInputRecord == null)
                {
                    OnBeginDrag(blockDragView, pointerEventData);
                }

                lastReactTime = GameGMBase<GameGM>.instance.GetScaledGameTime();

                GraphicRaycaster graphicRaycaster = GameGMBase<GameGM>.instance.graphicRaycaster;
                List<RaycastResult> raycastResults = new List<RaycastResult>();
                graphicRaycaster.Raycast(pointerEventData, raycastResults);
                bool overMapGrid = false;
                for (int i = 0; i < raycastResults.Count; i++)
                {
                    if (raycastResults[i].gameObject == mapViewPresenter.goMapGrid)
                    {
                        Vector2 localpoint;
                        RectTransform rectTransform = raycastResults[i].gameObject.GetComponent<RectTransform>();
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, raycastResults[i].screenPosition, pointerEventData.enterEventCamera, out localpoint);

                        // Converts the local hit point into a cell index: the absolute ratio of
                        // the point to the grid's size, scaled by mapLength and floored. Example:
                        // a local x of 130 on a width of 200 with mapLength 5 gives 0.65 times 5,
                        // which is 3.25, so column 3.
                        Vector2 pos = new Vector2(Mathf.FloorToInt(Mathf.Abs(localpoint.x / rectTransform.sizeDelta.x) * dataModel.mapLength),
                            Mathf.FloorToInt(Mathf.Abs(localpoint.y / rectTransform.sizeDelta.y) * dataModel.mapLength));

                        AnswerCheck(blockDragView, pos, pointerEventData);
                        overMapGrid = true;
                        break;
                    }
                }

                if (!overMapGrid)
                {
                    GameGMBase<GameGM>.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect, 0);
                    BackToUnfilledPanel(blockDragView);
                    AddDragOutActionRecord(blockDragView, pointerEventData);
                }
            }
        }

        /// <summary>
        /// Opens a new record as dataModel.lastInputRecord and computes reactionTime. The first
        /// input of a question is measured from questionStartTime in unscaled time, and later
        /// inputs from lastReactTime in scaled time. The first touch sample is then added through
        /// AddDragActionDetail.
        /// </summary>
        private void CreateInputRecord(PointerEventData pointerEventData)
        {
            GameInputRecord tempInputRecord = dataModel.lastInputRecord = new GameInputRecord();

            if (reactionTime == 0F)
            {
                reactionTime = GameGMBase<GameGM>.instance.GetUnscaledGameTime() - questionStartTime;
            }
            else
            {
                reactionTime = GameGMBase<GameGM>.instance.GetScaledGameTime() - lastReactTime;
            }
            // lastReactTime holds scaled game time, the same clock as every other place that
            // stores it, while response_time keeps the unscaled time.
            tempInputRecord.response_time = GameGMBase<GameGM>.instance.GetUnscaledGameTime();
            lastReactTime = GameGMBase<GameGM>.instance.GetScaledGameTime();

            tempInputRecord.action_detail = new List<ELLEVO.TouchRecord>();

            tempInputRecord.stage_index = dataModel.currentStage;
            tempInputRecord.question_index = dataModel.currentQuestion;

            AddDragActionDetail(pointerEventData);
        }

        /// <summary>
        /// Adds one touch sample, the pointer's world position with the unscaled time, to the open
        /// record. It also moves lastReactTime, so the next reaction time counts from the most
        /// recent sample.
        /// </summary>
        private void AddDragActionDetail(PointerEventData pointerEventData)
        {
            GameInputRecord tempInputRecord = dataModel.lastInputRecord;
            lastReactTime = GameGMBase<GameGM>.instance.GetScaledGameTime();
            Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint(pointerEventData.position);
            tempInputRecord.action_detail.Add(new ELLEVO.TouchRecord()
            {
                t = GameGMBase<GameGM>.instance.GetUnscaledGameTime(),
                p = new ELLEVO.Vector2(pos.x, pos.y)
            });
        }

        /// <summary>
        /// Must run after FillBlock, because grid_pos is read from the answer position FillBlock
        /// has just set. The record is saved with a final touch sample.
        /// </summary>
        private void AddDragToGridActionRecord(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            GameInputRecord tempInputRecord = dataModel.lastInputRecord;
            tempInputRecord.reaction_time = reactionTime;
            tempInputRecord.action = "drag_to_grid";
            tempInputRecord.element = blockDragView.blockQuestion.blockGroupIndex.ToString();

            tempInputRecord.grid_pos = new ELLEVO.Vector2(blockDragView.currentAnsPos.Value.x, blockDragView.currentAnsPos.Value.y);

            AddDragActionDetail(pointerEventData);

            recordModel.SaveGameInputRecord(tempInputRecord);
        }

        /// <summary>
        /// Used when a block is dropped on the cell it was lifted from. Only the action name and
        /// element are set, with no grid position.
        /// </summary>
        private void AddUnchangeActionRecord(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            GameInputRecord tempInputRecord = dataModel.lastInputRecord;
            lastReactTime = GameGMBase<GameGM>.instance.GetScaledGameTime();
            tempInputRecord.reaction_time = reactionTime;
            tempInputRecord.action = "unchange";
            tempInputRecord.element = blockDragView.blockQuestion.blockGroupIndex.ToString();

            AddDragActionDetail(pointerEventData);

            recordModel.SaveGameInputRecord(tempInputRecord);
        }

        /// <summary>
        /// Logs a drop that left the block in the panel, either off the grid or at a cell where
        /// CanFill failed.
        /// </summary>
        private void AddDragOutActionRecord(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            GameInputRecord tempInputRecord = dataModel.lastInputRecord;
            lastReactTime = GameGMBase<GameGM>.instance.GetScaledGameTime();
            tempInputRecord.reaction_time = reactionTime;
            tempInputRecord.action = "drag_out";
            tempInputRecord.element = blockDragView.blockQuestion.blockGroupIndex.ToString();

            AddDragActionDetail(pointerEventData);

            recordModel.SaveGameInputRecord(tempInputRecord);
        }

        /// <summary>
        /// Hint and reset presses each open and save a record in one step, with no drag samples
        /// beyond the one CreateInputRecord adds.
        /// </summary>
        private void AddClickHintActionRecord(PointerEventData pointerEventData)
        {
            CreateInputRecord(pointerEventData);

            dataModel.lastInputRecord.action = "hint";
            dataModel.lastInputRecord.element = dataModel.currentHintIndex.ToString();

            recordModel.SaveGameInputRecord(dataModel.lastInputRecord);
        }

        private void AddClickResetActionRecord(PointerEventData pointerEventData)
        {
            CreateInputRecord(pointerEventData);

            dataModel.lastInputRecord.action = "reset";

            recordModel.SaveGameInputRecord(dataModel.lastInputRecord);
        }
        #endregion

        #region Extension
        /// <summary>
        /// Shows the board, panel and tips again after pause or recap. DisactiveAllObject hides the
        /// same three objects.
        /// </summary>
        private void ActiveAllObject()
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

        private void OnPointerDown(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            TryPickUpBlock(blockDragView, pointerEventData);
        }

        private void OnBeginDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            TryPickUpBlock(blockDragView, pointerEventData);
        }

        /// <summary>
        /// Opens a record if none is open, adds a touch sample on every drag event, and moves the
        /// view to the pointer's world position via Camera.main.
        /// </summary>
        private void OnDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                if (dataModel.lastInputRecord == null)
                {
                    OnBeginDrag(blockDragView, pointerEventData);
                }
            
                AddDragActionDetail(pointerEventData);


                Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint(pointerEventData.position);
                blockDragView.SetPos(pos);
            }
        }

        private void OnEndDrag(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            ReleaseBlock(blockDragView, pointerEventData);
        }

        private void OnPointerUp(BlockDragView blockDragView, PointerEventData pointerEventData)
        {
            ReleaseBlock(blockDragView, pointerEventData);
        }

        /// <summary>
        /// The block's own cells were freed at pick-up, so dropping it back where it was passes
        /// CanFill. posEqual is taken before FillBlock overwrites the answer position. Example: a
        /// block lifted from (2,1) and dropped at (2,1) is logged as unchanged, and dropped at
        /// (3,1) as drag-to-grid. The win check runs only after a successful fill.
        /// </summary>
        private void AnswerCheck(BlockDragView blockDragView, Vector2 pos, PointerEventData pointerEventData)
        {
            BlockData[] blockDatas = blockDragView.blockQuestion.blockDatas;
            bool canFill = CanFill(blockDatas, pos);

            if (canFill)
            {
                bool posEqual = (blockDragView.currentAnsPos.HasValue && blockDragView.currentAnsPos.Value == pos);

                FillBlock(blockDragView, pos);


                if (posEqual)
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
                GameGMBase<GameGM>.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect, 0);
                BackToUnfilledPanel(blockDragView);

                AddDragOutActionRecord(blockDragView, pointerEventData);
            }
        }

        private void TimesUp()
        {
        }

        /// <summary>
        /// Saves the layout, model answer and player answer, waits half a second, clears the scene
        /// and closes the question record. After one more second it moves on. currentQuestion is
        /// zero-based, so with a total of 5, question 4 fails the check and ends the stage and
        /// game.
        /// </summary>
        private IEnumerator QuestionEnd()
        {
            Debug.Log("<color=green>QuestionEnd</color>");
            blockGroupViewPresenter.QuestionEnd();
            mapViewPresenter.QuestionEnd();
            tipsViewPresenter.Disactive();

            recordModel.SaveQuestionAns(dataModel.currentStage, dataModel.currentQuestion, dataModel.mapLength, dataModel.layout, 
                                        dataModel.GetModelAns(), dataModel.GetPlayerAns());


            yield return new WaitForSeconds(0.5F);

            SceneClear();

            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGMBase<GameGM>.instance.GetUnscaledGameTime());

            yield return new WaitForSeconds(1F);

            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup());
            }
            else
            {
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGMBase<GameGM>.instance.GetUnscaledGameTime());
                GameEnd(GameCommonUI.GameEndState.complete);
            }
        }

        private void SceneClear()
        {
            blockGroupViewPresenter.Clear();
            mapViewPresenter.Clear();
            tipsViewPresenter.Clear();
        }

        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// StopAllCoroutines halts any question flow still running, such as a countdown or question
        /// start when the idle check ends the game, before the end sequence starts.
        /// </summary>
        private void GameEnd(GameCommonUI.GameEndState state)
        {
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        /// <summary>
        /// Ordered end sequence: stop the timer and compute level, stars and stats, save them,
        /// wait, clear the scene and raise onGameEnd. It then shows the end-state popup, raises
        /// onRecordReady, waits for the app's end data, closes the popup and builds the result
        /// view. Common UI input is enabled only two seconds after the result animation starts.
        /// </summary>
        private IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;

            int startLevel = dataModel.currentLevel;
            int endLevel = startLevel;

            GameGMBase<GameGM>.instance.StopGameTimer();

            // Reaching twoStarScore raises the level by one, falling below oneStarScore lowers it
            // by one, and the result is clamped to 1 to 30. Example: level 30 with a two-star
            // score stays 30, and level 1 with a score below one star stays 1.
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

            int starNum = DetermineStarNum(dataModel.currentScore);

            bool activeRecord = true;

            // Sessions that end by idle overtime or with state none are saved with activeRecord
            // false.
            if (state == GameCommonUI.GameEndState.idleOvertime || state == GameCommonUI.GameEndState.none)
            {
                activeRecord = false;
            }

            recordModel.SaveEndGameResult(starNum, activeRecord, endLevel);

            dataModel.gameEndTime = GameGMBase<GameGM>.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGMBase<GameGM>.instance.GetScaledGameTime());

            float totalGameTime = GameGMBase<GameGM>.instance.GetScaledGameTime();
            // stats needs at least two entries: the first holds correct questions and the second
            // holds total scaled game time.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = totalGameTime.ToString();
            recordModel.SaveStats(dataModel.stats);

            yield return new WaitForSeconds(1F);

            SceneClear();


            if (onGameEnd != null)
            {
                onGameEnd.Invoke();
            }

            GameGMBase<GameGM>.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() => { gameEndStateShown = true; });
            GameGMBase<GameGM>.instance.commonUI.CallGameEndStatePopup(state);

            yield return new WaitUntil(() => gameEndStateShown);

            if (onRecordReady != null)
            {
                onRecordReady.Invoke();
            }

            // Blocks until GameEndDataProcessDone has run. Without the app's reply the popup stays
            // open and the result view is never built.
            yield return new WaitUntil(() => receivedGameEndDataFromApp);

            GameGMBase<GameGM>.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() => { gameEndStateClosed = true; });
            GameGMBase<GameGM>.instance.commonUI.CloseGameEndStatePopup();

            yield return new WaitUntil(() => gameEndStateClosed);

            ResultMenuDataClass data = new ResultMenuDataClass();
            data.engineType = GameController.GameEngine.normal;
            data.chineseName = dataModel.gameChineseName;
            data.startLevel = startLevel;
            data.endLevel = endLevel;
            data.targetScore = dataModel.targetScore.ToString();
            data.score = dataModel.currentScore.ToString();

            // The high-score flag needs a strictly greater score, so matching the previous best
            // does not count.
            if (dataModel.currentScore > dataModel.highestSelfScore)
            {
                data.isNewHighScore = true;
            }
            else
            {
                data.isNewHighScore = false;
            }

            Color tempColor = new Color();
            // The colour string is picked by gameScope from the common UI table and parsed as an
            // HTML colour code.
            ColorUtility.TryParseHtmlString(GameGMBase<GameGM>.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            data.scopeColor = tempColor;

            string[] statTitle = new string[2];
            string[] statContent = new string[2];

            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = dataModel.stats[1].type;

            statContent[0] = dataModel.correctQuestion.ToString() + "/" + dataModel.totalQuestion.ToString() + dataModel.stats[0].unit;
            // Times under a minute are shown with two decimals. Longer times show whole minutes
            // and seconds. Example: 75.4 s gives "1分15秒", and 90 s gives "1分30秒" because both
            // parts are floored.
            statContent[1] = totalGameTime < 60F ? totalGameTime.ToString("F2") + "秒" : Mathf.Floor(totalGameTime / 60F).ToString("F0") + "分" + Mathf.Floor(totalGameTime % 60F).ToString("F0") + "秒";

            data.infoStatTitle = statTitle;
            data.infoStatContent = statContent;

            data.btnLeftAction = ResultViewRestartGame;
            data.btnRightAction = ResultViewExitEngine;

            GameGMBase<GameGM>.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);

            GameGMBase<GameGM>.instance.commonUI.ResultViewSetup(data);
            SetupLineChart();
            // The new animation is kept in resultViewAnim so that restart, replay and exit can
            // stop it with StopCoroutine.
            if (resultViewAnim != null) { resultViewAnim = null; }
            resultViewAnim = PlayGameEndResultAnim(starNum);

            StartCoroutine(resultViewAnim);

            yield return new WaitForSeconds(2F);

            EnableInput(InputGroupType.commonUI);
        }

        private void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        /// <summary>
        /// Builds ten chart points from the past training records. Missing slots are padded at the
        /// front with zeros marked false, then the most recent ten records are added from the
        /// highest index down to 0. Each mark is scaled by highestSelfScore and clamped to 0 to 1.
        /// Example: 3 records give 7 zeros, then records 2, 1 and 0. The dates list is passed
        /// empty.
        /// </summary>
        private void SetupLineChart()
        {
            List<float> scores = new List<float>();
            List<Vector2> dates = new List<Vector2>();
            List<bool> scoreRepresentations = new List<bool>();
            List<TrainingGameRecord> lastRecordList = endData.lastTrainings;

            if (lastRecordList != null)
            {
                float emptyScores = Mathf.Clamp(10 - lastRecordList.Count, 0, 10);
                for (int i = 0; i < emptyScores; i++)
                {
                    scores.Add(0F);
                    scoreRepresentations.Add(false);
                }

                // The start index is capped at 9, so only records 0 to 9 are ever plotted.
                for (int i = Mathf.Clamp(lastRecordList.Count, 0, 10) - 1; i >= 0; i--)
                {
                    scores.Add(Mathf.Clamp01((float)lastRecordList[i].marks.Value/(float)dataModel.highestSelfScore));
                    scoreRepresentations.Add(true);
                }
            }

            GameGMBase<GameGM>.instance.commonUI.SetupLineChart(scores, dates, scoreRepresentations, dataModel.highestSelfScore.ToString());
        }

        private void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGMBase<GameGM>.instance.commonUI.ResultViewCanDrag(data);
            }
        }

        /// <summary>
        /// Restart from the result view first raises the base restart hook, then disables common UI
        /// input, stops the result animation and waits 0.8 seconds before onEngineRestart. The
        /// false argument separates this path from the pause-menu restart, which passes true.
        /// </summary>
        private void ResultViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                StartCoroutine(_ResultViewRestartGame());
            }
        }

        private IEnumerator _ResultViewRestartGame()
        {
            DisableInput(InputGroupType.commonUI);

            StopCoroutine(resultViewAnim);
            GameGMBase<GameGM>.instance.commonUI.ResultViewRestartGame();

            yield return new WaitForSeconds(0.8F);

            if (onEngineRestart != null)
            {
                onEngineRestart.Invoke(GameGMBase<GameGM>.instance.currentGameEngine, false);
            }
        }

        /// <summary>
        /// Replay re-initialises the game manager in replay mode instead of raising an engine
        /// event, after the same input lock, animation stop and 0.8 second wait.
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
            GameGMBase<GameGM>.instance.commonUI.ResultViewExit();


            yield return new WaitForSeconds(0.8F);

            GameGMBase<GameGM>.instance.Init(GameController.GameEngine.replay, null);
        }

        /// <summary>
        /// Exit from the result view follows the restart pattern but raises onEngineExit.
        /// </summary>
        private void ResultViewExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(_ResultViewExitEngine());
            }
        }

        private IEnumerator _ResultViewExitEngine()
        {
            DisableInput(InputGroupType.commonUI);

            StopCoroutine(resultViewAnim);
            GameGMBase<GameGM>.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(0.8F);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        /// <summary>
        /// Shine is turned on for two or more stars. The result view then shows, and after one
        /// second the name, star, stat and detail animations run one after another.
        /// </summary>
        private IEnumerator PlayGameEndResultAnim(int star)
        {
            if (star >= 2)
            {
                GameGMBase<GameGM>.instance.commonUI.CanShine(true);
            }
            else
            {
                GameGMBase<GameGM>.instance.commonUI.CanShine(false);
            }

            GameGMBase<GameGM>.instance.commonUI.ShowResultView();
            yield return new WaitForSeconds(1F);
            yield return StartCoroutine(GameGMBase<GameGM>.instance.commonUI.ResultAnimShowName());
            yield return StartCoroutine(GameGMBase<GameGM>.instance.commonUI.ResultAnimShowStar(star));
            yield return StartCoroutine(GameGMBase<GameGM>.instance.commonUI.ResultAnimShowStat());
            yield return StartCoroutine(GameGMBase<GameGM>.instance.commonUI.ResultAnimShowDetail());
            yield return null;
        }

        /// <summary>
        /// Stars follow the thresholds from highest to lowest: a score at or above threeStarScore
        /// gives 3, and one below oneStarScore gives 0. Example: thresholds 100, 200 and 300 give 2
        /// stars for a score of 250.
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
        #endregion

        #region Input&Control
        /// <summary>
        /// Adding a group twice has no extra effect. Enabling hud also makes the HUD interactable,
        /// and enabling commonUI turns on raycast blocking for the common UI blocker. Enabling game
        /// only changes the list.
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
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Mirrors EnableInput. Removing a group that is not in the list leaves the list unchanged
        /// but still updates the HUD or blocker.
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
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
        }

        private void HUDViewInputUpdate(bool canInput)
        {
            GameGMBase<GameGM>.instance.commonUI.hud.SetInteractable(canInput);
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
        /// Logs a canvas press as invalid input, tagged with the current stage and question and the
        /// press point in world space. InvalidUIInputReceive does the same for the UI canvas.
        /// </summary>
        private void InvalidGameInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, 
                                          GameGMBase<GameGM>.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        private void InvalidUIInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid,
                                          GameGMBase<GameGM>.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }
        #endregion

        #region Scoring
        /// <summary>
        /// Question score is baseScore plus a time bonus plus a no-tips bonus. Play time is clamped
        /// to minTime to maxTime, and each timeGap below maxTime earns timeGapBonus. Example: min
        /// 10, max 60 and gap 5 with 23.4 s played give a quotient of 7.32, which is trimmed to the
        /// step count. stageScoreLimit is the best possible question score: the largest step count
        /// with no hints used.
        /// </summary>
        private void ScoreCalculation()
        {
            float realPlayedTime = questionTimer;

            float minTime = dataModel.minTime;
            float maxTime = dataModel.maxTime;
            float timeGap = dataModel.timeGap;
            int timeGapBonus = dataModel.timeGapBonus;
            int baseScore = dataModel.baseScore;

            float clampTime = realPlayedTime <= minTime ? minTime : realPlayedTime > maxTime ? maxTime : realPlayedTime;
            // The quotient is formatted as a string, trimmed by PelraVio.Math.trimToInt and parsed
            // back, so the integer step count depends on how that helper trims the text. int.Parse
            // throws if the trimmed text is not a plain integer.
            int timeBonusTimes = int.Parse(PelraVio.Math.trimToInt(((maxTime - clampTime) / timeGap).ToString()));
            int timeBonusScore = timeBonusTimes * timeGapBonus;

            // With an empty hint list this is 0/0, which is NaN in float arithmetic.
            float usedTipsRatio = (float)dataModel.currentHintIndex / (float)dataModel.hint.Count;
            int noTipsBonusScore = GetNoTipsSorce(usedTipsRatio);
            int currentScore = baseScore + timeBonusScore + noTipsBonusScore;

            int maxCompareTimeBonusTimes = int.Parse(PelraVio.Math.trimToInt(((maxTime - minTime) / timeGap).ToString()));
            int stageScoreLimit = baseScore + maxCompareTimeBonusTimes * timeGapBonus + GetNoTipsSorce(0F);
            

            // The score is added to both the game total and the stage total. The stage total is
            // reset only when a new stage starts.
            dataModel.currentScore += currentScore;
            dataModel.stageScore += currentScore;

            int finalStageScore = CalculateMaxStageScore(stageScoreLimit);


            
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, currentScore, dataModel.currentScore, stageScoreLimit);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, finalStageScore);
            recordModel.SaveGameMarks(dataModel.currentScore);

            // Every hint of the question is recorded with its colour index, which cycles through
            // hintColor the same way OnClickTips does.
            for (int i = 0; i < dataModel.hint.Count; i++)
            {
                recordModel.SaveHintQuestion(dataModel.currentStage, dataModel.currentQuestion, questionStartTime, i, i % dataModel.hintColor.Length, dataModel.hint[i]);
            }
            
            recordModel.SaveBlockQuestions(dataModel.currentStage, dataModel.currentQuestion, dataModel.blockQuestions);

            GameGMBase<GameGM>.instance.commonUI.hud.AddGameScore(currentScore);
        }

        //usedTipsRatio= 用了幾%的提示:  hintsUsed/dataModel.hint.Count
        private int GetNoTipsSorce(float usedTipsRatio)
        {
            // At or below the cutoff the bonus falls linearly with hints used, and above it the
            // bonus falls with the square of the unused share. Example: noTipsBonus 100 with
            // cutoff 0.5 gives 75 for a ratio of 0.25, and 6.25 before trimming for a ratio of
            // 0.75.
            if (usedTipsRatio > dataModel.noTipsBonusCutoff) 
            {
                //the cutoff exceed
                return int.Parse(PelraVio.Math.trimToInt((Mathf.Pow(1F - usedTipsRatio, 2) * dataModel.noTipsBonus).ToString()));
            }
            else 
            {
                return int.Parse(PelraVio.Math.trimToInt(((1F - usedTipsRatio) * dataModel.noTipsBonus).ToString()));
            }
        }

        /// <summary>
        /// Adds this question's limit to the running stage limit and returns the new total, which
        /// SaveStageMarks uses as the stage maximum.
        /// </summary>
        private int CalculateMaxStageScore(int scoreLimit)
        {
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }
        #endregion

        #region Time
        /// <summary>
        /// The start time uses the unscaled game clock and feeds CreateInputRecord's first reaction
        /// time. The timer itself restarts from zero.
        /// </summary>
        private void StartQuestionTimer(float? questionTime = null)
        {
            questionStartTime = GameGMBase<GameGM>.instance.GetUnscaledGameTime();
            questionTimer = 0F;
            startQuestionTimer = true;
        }

        private void PauseQuestionTimer()
        {
            startQuestionTimer = false;
        }

        private void ResumeQuestionTimer()
        {
            startQuestionTimer = true;
        }

        /// <summary>
        /// Counts frame time only while the flag is set. Time.deltaTime follows the time scale, so
        /// the pause path stops the count twice over: it clears the flag and sets the scale to
        /// zero.
        /// </summary>
        private void QuestionTimerControl()
        {
            if (startQuestionTimer)
            {
                questionTimer += Time.deltaTime;
            }
        }
        #endregion

        #region PauseMenu
        /// <summary>
        /// Needs hud input. It pauses the question timer, sets the time scale to zero and disables
        /// hud and game input before hiding the board and opening the pause menu. Common UI input
        /// is enabled only by pageInEndAction, once the menu has finished entering.
        /// </summary>
        private void PauseGame()
        {
            if (CheckInputEnabled(InputGroupType.hud))
            {
                OnPause();

                PauseQuestionTimer();
                TimeScaleControl(0F);

                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);

                DisactiveAllObject();
                GameGMBase<GameGM>.instance.commonUI.hud.PlayHUDAnim("out");

                HUDDataClass hudDataClass = new HUDDataClass();
                hudDataClass.gameIcon = dataModel.gameIcon;
                hudDataClass.currentScore = dataModel.currentScore;
                hudDataClass.firstStarScore = dataModel.oneStarScore;
                hudDataClass.secondStarScore = dataModel.twoStarScore;
                hudDataClass.thirdStarScore = dataModel.threeStarScore;


                PauseMenuDataClass pauseMenuDataClass = new PauseMenuDataClass();
                pauseMenuDataClass.chineseName = dataModel.gameChineseName;
                pauseMenuDataClass.scope = dataModel.gameScopeChinese;
                pauseMenuDataClass.currentLevel = dataModel.currentLevel;

                pauseMenuDataClass.pageInEndAction = () => { EnableInput(InputGroupType.commonUI); };
                pauseMenuDataClass.resumeAction = ResumeGame;
                pauseMenuDataClass.restartAction = PauseViewRestartGame;
                pauseMenuDataClass.exitAction = PauseMenuExitEngine;
                pauseMenuDataClass.quickRecapAction = QuickRecap;

                GameGMBase<GameGM>.instance.ShowPauseMenu(hudDataClass, pauseMenuDataClass);
            }
        }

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
        /// Time scale is still zero here, so the first wait uses real time. Scale, timer and game
        /// input come back only after the resume countdown ends. The final wait runs on scaled
        /// time, now at normal speed, and delays the pause button by half a second.
        /// </summary>
        private IEnumerator _ResumeGame()
        {
            bool after321Count = false;

            GameGMBase<GameGM>.instance.PauseMenuResumeGame();
            yield return new WaitForSecondsRealtime(0.5F);

            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.AddListener(() => { after321Count = true; });
            GameGMBase<GameGM>.instance.commonUI.GameResumeEvent();

            yield return new WaitUntil(() => after321Count);
            TimeScaleControl(1F);
            ResumeQuestionTimer();

            EnableInput(InputGroupType.game);

            ActiveAllObject();

            yield return new WaitForSeconds(0.5F);
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Needs common UI input. It raises the base restart hook and locks common UI input before
        /// the restart popup sequence runs.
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
        /// Stops the game timer, waits in real time because the game is still paused, and waits for
        /// the restart popup. It then clears the scene and coroutines, and finally restores the
        /// time scale and raises onEngineRestart with true.
        /// </summary>
        private IEnumerator _PauseViewRestartGame()
        {
            bool afterRestartPopupShown = false;
            GameGMBase<GameGM>.instance.StopGameTimer();
            GameGMBase<GameGM>.instance.commonUI.PauseMenuRestartGame();
            yield return new WaitForSecondsRealtime(0.5F);

            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();

            if (onEngineRestart != null)
            {
                TimeScaleControl(1F);
                onEngineRestart.Invoke(GameGMBase<GameGM>.instance.currentGameEngine, true);
            }
        }

        /// <summary>
        /// Empties the three presenters and stops every coroutine on this component.
        /// </summary>
        private void GameReset()
        {
            Debug.Log("Reset Game");

            SceneClear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Exit from the pause menu waits in real time while paused, then restores normal time
        /// scale before raising onEngineExit.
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

        private IEnumerator _PauseMenuExitEngine()
        {
            GameGMBase<GameGM>.instance.commonUI.PauseMenuExitGame();
            yield return new WaitForSecondsRealtime(0.5F);

            TimeScaleControl(1F);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }
        #endregion

        #region Recap
        /// <summary>
        /// Common UI input stays locked while the recap opens and is re-enabled by the callback
        /// passed to ShowQuickRecap.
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

        private IEnumerator _QuickRecap()
        {
            GameGMBase<GameGM>.instance.commonUI.ShowQuickRecap(() => 
            {
                EnableInput(InputGroupType.commonUI);
            });
            yield return null;
        }

        private void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGMBase<GameGM>.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        /// <summary>
        /// The menu transition re-enables common UI input through its callback.
        /// </summary>
        private void QuickRecapBackToMenu()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                GameGMBase<GameGM>.instance.commonUI.QuickRecapBackToMenu(() => { EnableInput(InputGroupType.commonUI); });
            }
        }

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
        /// Follows the same resume order as _ResumeGame: a real-time wait, then the countdown, then
        /// time scale, timer and game input, with hud input last.
        /// </summary>
        private IEnumerator _QuickRecapBackToGame()
        {
            bool after321Count = false;

            GameGMBase<GameGM>.instance.commonUI.QuickRecapBackToGame();
            yield return new WaitForSecondsRealtime(0.5F);

            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.AddListener(() => { after321Count = true; });
            GameGMBase<GameGM>.instance.commonUI.GameResumeEvent();

            yield return new WaitUntil(() => after321Count);
            TimeScaleControl(1F);
            ResumeQuestionTimer();

            EnableInput(InputGroupType.game);

            ActiveAllObject();

            yield return new WaitForSeconds(0.5F);
            EnableInput(InputGroupType.hud);
        }
        #endregion

        public void CheatAnswer()
        {
        }
    }
}
