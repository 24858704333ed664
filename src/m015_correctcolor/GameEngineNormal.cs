/*
 * Runs a bulb color-recall game. Bulbs of several colors drop onto random grid cells and stay lit
 * for memoryTime. They then turn off and are all repainted in one answer color, and the player
 * must tap every bulb that first had that color. Init caches presenters and models, resets
 * counters, wires listeners and builds the HUD and pause menu. GameStart ends in a 3-2-1 count
 * whose callback starts the QuestionSetup → QuestionStart → _AnswerCheck → QuestionEnd loop, which
 * repeats until totalQuestion questions are done. _GameEnd then saves results, waits for app data
 * on onGameEndDataFromAppToGame and shows the result view, with inputEnableList gating every tap
 * and button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using static GameController;

namespace m015_correctcolor
{
    /// <summary>
    /// Its GameStart and QuestionStart overloads first await the base coroutines of the same name.
    /// QuestionSetup, QuestionEnd and CheckAnswer likewise await their parameterless versions
    /// before doing this game's work.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        /// <summary>
        /// Raised by _GameEnd once the end-state popup has shown. _GameEnd then waits until
        /// onGameEndDataFromAppToGame delivers data, so the result view appears only after a reply
        /// arrives.
        /// </summary>
        [NonSerialized] public OnRecordReadyEvent onRecordReady = new OnRecordReadyEvent();
        [NonSerialized] public OnGameEndEvent onGameEnd = new OnGameEndEvent();
        /// <summary>
        /// AssignEvents routes this to GameEndDataProcessDone, which stores the data and releases
        /// the wait in _GameEnd.
        /// </summary>
        [NonSerialized] public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame = new OnGameEndDataFromAppToGameEvent(); //trigger by training only

        #region Game Variable
        /// <summary>
        /// Cleared in Init and set only by GameEndDataProcessDone; _GameEnd blocks on it before
        /// closing the end-state popup.
        /// </summary>
        private bool receivedGameEndDataFromApp; //trigger by training only

        //Game End Data (trigger by training only)
        private TrainingGameEndData endData; //trigger by training only

        //Result Anim Coroutine
        private IEnumerator resultViewAnim = null;

        //Checker for input enable
        private List<InputGroupType> inputEnableList = null;
        #endregion

        #region Cached Variable
        /// <summary>
        /// Filled by SetupShortCut from GameGM.instance during Init; every method below assumes
        /// Init has run, because these stay null until then.
        /// </summary>
        private SharedGameViewPresenter sharedPresenter = null;
        private BackgroundViewPresenter backgroundPresenter = null;
        private GridViewPresenter gridPresenter = null;
        private BulbViewPresenter bulbPresenter = null;
        private RowViewPresenter rowPresenter = null;
        private GameRecordModel recordModel = null;
        private GameDataModel dataModel = null;
        #endregion

        #region Question Time Data
        //Question Timer
        private bool startQuestionTimer = false;
        /// <summary>
        /// Seconds left in the current question, kept in 0..timeLimit by QuestionTimerControl;
        /// questionEndTime is the scaled game time at which it reaches zero.
        /// </summary>
        private float questionTimer = 0f;
        private float questionEndTime = 0f;
        private float timeLimit = 0f;
        #endregion

        #region Question Var
        /// <summary>
        /// Per-stage quota of questions by answer-bulb count: index i holds how many questions with
        /// i+1 answer bulbs remain. DetermineAnsBulbNum takes one per question, and totalGameBulbs
        /// is the stage's total of answer bulbs.
        /// </summary>
        private int[] bulbAnsNumArray = null;
        private int totalGameBulbs = 0;

        /// <summary>
        /// Counts every correct tap across the whole game and is reset only in Init.
        /// </summary>
        private int correctBulbsClicked = 0;

        //Bulb Gen
        private int ansBulbNum = -1;
        /// <summary>
        /// Answer bulbs not yet tapped in this question. It starts equal to ansBulbNum, and
        /// reaching zero completes the question; ScoreCalculation also reads it on a wrong tap.
        /// </summary>
        private int ansRemain = -1;

        //Color Gen
        private int ansColorId = -1;
        /// <summary>
        /// Bot color of the colorArray entry for ansColorId, set together with the id in
        /// SetBulbNumForColors.
        /// </summary>
        private Color32 ansColor = default;

        //Scoring
        private int thisQuestionScore = -1;
        /// <summary>
        /// Streak counters that QuestionEnd updates: each finished question increments one and
        /// zeroes the other. They drive the level step and the particle choice in
        /// CheckWhichCorrectParticles.
        /// </summary>
        private int consecutiveWin = -1;
        private int consecutiveLose = -1;
        /// <summary>
        /// Longest correct streak of the game; it becomes the second stat on the result screen.
        /// </summary>
        private int highestConsecutiveWin = -1;
        #endregion

        #region Data For Track
        //Ans Bulb State
        private List<int> ansPosList = null;
        /// <summary>
        /// Grid positions tapped in the current question. Compared with ansPosList in QuestionEnd,
        /// a tapped answer is recorded as valid, a tapped non-answer as invalid and an untapped
        /// bulb as null.
        /// </summary>
        private List<int> playerChoiceList = null;

        //Record Reaction Time
        private float lastRectTime = 0f;
        /// <summary>
        /// Seconds between this tap and lastRectTime, which is the previous tap or, for the first
        /// tap, the moment the bulbs dropped.
        /// </summary>
        private float reactionTime = 0f;
        /// <summary>
        /// Id returned by CreateInputRecord for the latest tap. ScoreCalculation attaches marks to
        /// it, so the record must be created before scoring, which is the order _AnswerCheck keeps.
        /// </summary>
        private int inputRecID = 0;
        #endregion

        #region Unity Built-in Function
        /// <summary>
        /// Leaves the question timer flag off from the start; Init clears it again for each
        /// session.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            startQuestionTimer = false;
        }

        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Detaches all listeners from the engine's outward events, inherited ones included, when
        /// the component is destroyed.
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

        #region Init
        /// <summary>
        /// Must complete before GameStart. It awaits the parameterless Init, caches and initializes
        /// the presenters, installs the given background only when none is current, and resets all
        /// session state. It then wires listeners and common UI and finally raises onEngineReady.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(Init());

            // Must come first: the presenter Init calls below go through the fields it fills.
            SetupShortCut();
            sharedPresenter.Init();
            gridPresenter.Init();
            bulbPresenter.Init();
            rowPresenter.Init();
            backgroundPresenter.Init();

            // The passed background objects are used only when the presenter reports no current
            // background.
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            //Reset variable
            receivedGameEndDataFromApp = false;
            endData = null;
            // A fresh list leaves every input group disabled; QuestionStart enables game and hud,
            // and _GameEnd or the pause menu enables commonUI. Enable, Disable and
            // CheckInputEnabled need this list, so they cannot run before Init.
            inputEnableList = new List<InputGroupType>();

            startQuestionTimer = false;
            questionTimer = 0f;
            questionEndTime = 0f;
            timeLimit = 0f;

            consecutiveWin = 0;
            consecutiveLose = 0;
            highestConsecutiveWin = 0;

            inputRecID = 0;
            lastRectTime = 0;
            reactionTime = 0;
            correctBulbsClicked = 0;

            // Each event is cleared before its handler is added, so running Init again leaves one
            // handler per event.
            AssignEvents();
            SetupCommonUI();

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        private void SetupShortCut()
        {
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            gridPresenter = GameGM.instance.gridViewPresenter;
            bulbPresenter = GameGM.instance.bulbViewPresenter;
            rowPresenter = GameGM.instance.rowViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
        }

        /// <summary>
        /// Wires bulb taps to AnswerCheck and particle selection. Pointer-down on the game or UI
        /// canvas is logged as invalid input, and app end data goes to GameEndDataProcessDone;
        /// every event is emptied first so handlers never stack.
        /// </summary>
        private void AssignEvents()
        {
            #region Bulb
            bulbPresenter.onAnsCheck.RemoveAllListeners();
            bulbPresenter.onAnsCheck.AddListener(AnswerCheck);

            bulbPresenter.onCheckWhichCorrectParticles.RemoveAllListeners();
            bulbPresenter.onCheckWhichCorrectParticles.AddListener(CheckWhichCorrectParticles);
            #endregion

            #region Input
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);

            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);
            #endregion

            #region Training Only
            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
            #endregion
        }

        /// <summary>
        /// Builds the HUD at question 0 with score 0, the star thresholds and maxScore from the
        /// data model, and pause-menu data carrying the quick-recap content and its two callbacks.
        /// Both are handed to commonUI in one SetupCommonUI call.
        /// </summary>
        private void SetupCommonUI()
        {
            //HUD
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

            //PauseMenu
            PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
            pauseMenuData.chineseName = dataModel.gameChineseName;

            pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString(); ;
            pauseMenuData.recapToMenuAction = QuickRecapBackToMenu;
            pauseMenuData.recapToGameAction = QuickRecapBackToGame;

            // Quick-recap drags are forwarded only while commonUI input is enabled, through
            // OnCheckQuickRecapCanDrag.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);

            //Pause Button
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            GameGM.instance.commonUI.SetupCommonUI(hudTypedata: hudData, pauseMenuData: pauseMenuData);
        }

        /// <summary>
        /// Plays the start animation, optionally shows a target popup, then starts the 3-2-1 count.
        /// The coroutine finishes right after starting the count; record creation, the game timer
        /// and the first question all happen in the count-end callback.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            #region Game Type General Setup
            // The start2 path skips PlayBGM and waits 0.5s instead of 1s.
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
            #endregion

            #region Target Pop up Timing Showtime
            // Training shows the scoreTarget popup only when currentTrainingProgress.progress is
            // 0; other engines always show levelUpScoreTarget.
            if (GameGM.instance.currentGameEngine == GameEngine.training)
            {
                //Training only appear each time when currentProgress is 0;
                if (dataModel.currentTrainingProgress.progress == 0f)
                {
                    yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.scoreTarget));
                }
            }
            else
            {
                yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            }
            #endregion

            #region 321 Count
            GameGM.instance.commonUI.Show321();
            // The resume flows reuse on321CountEnd with their own listener, so it is emptied here
            // to leave only the game-start callback.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                #region Record Creation
                // The record is created at count end, before the timer starts, so the start time
                // saved just below belongs to it.
                recordModel.CreateRecord(
                    _scope: dataModel.gameScope,
                    _tId: dataModel.tId,
                    _tName: dataModel.tName,
                    startLevel: dataModel.currentLevel
                );
                #endregion

                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime(); //Init Timing Setup
                recordModel.SaveStartGameTime(dataModel.gameStartTime);

                GameGM.instance.GameStartEnd();

                // stageUpdate resets stage score, rebuilds the answer quota and sets stageLevel to
                // startLevel; updateLevelData then applies that level's data.
                StartCoroutine(QuestionSetup(updateLevelData: true, stageUpdate: true)); //data.stageLevel is update in this function
            });
            #endregion
        }

        /// <summary>
        /// Show Training Target (startup training only)
        /// </summary>
        /// <param name="type">
        /// levelUpScoreTarget: After each successful level up
        /// scoreTarget: success score target of current gaming level
        /// </param>
        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // The lambda sets this flag when the popup ends, which releases the WaitUntil; a
            // further 0.5s pause follows.
            bool isTargetPopupDone = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                isTargetPopupDone = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => isTargetPopupDone == true);
            yield return new WaitForSeconds(0.5f);
        }
        #endregion

        #region Question Stage
        /// <summary>
        /// Prepares one question. At stage start it resets stage values, rebuilds the quota and
        /// records stage start, and it reloads level data only when updateLevelData is true. It
        /// then draws the answer-bulb count, generates the layout and starts QuestionStart without
        /// waiting on it.
        /// </summary>
        private IEnumerator QuestionSetup(bool updateLevelData, bool stageUpdate = false)
        {
            yield return StartCoroutine(QuestionSetup());

            #region Stage Loop
            if (stageUpdate)
            {
                StageVarReset();
                // The quota is rebuilt only at stage start; later questions draw from what
                // remains.
                bulbAnsNumArray = SetupBulbAnswerInfo();
                dataModel.stageLevel = dataModel.startLevel;

                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }
            #endregion

            if (updateLevelData) //called after correct/incorrect streak
            {
                dataModel.UpdateStageLevelData(dataModel.stageLevel);
            }

            #region Question Loop
            QuestionVarReset();

            // Draws 1 to 3 answer bulbs from the quota. This must follow QuestionVarReset, which
            // sets ansRemain to -1, and precede QuestionGenerate, which reads ansBulbNum.
            ansRemain = ansBulbNum = DetermineAnsBulbNum(bulbArray: ref bulbAnsNumArray);
            QuestionGenerate();

            StartCoroutine(QuestionStart());
            #endregion
        }

        /// <summary>
        /// stageScoreLimit is a running total in CalculateMaxStageScore, so it has to restart at 0
        /// for each stage.
        /// </summary>
        private void StageVarReset()
        {
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        /// <summary>
        /// Clears the grid and bulb views and per-question values; SetupBulbsAndGrids and
        /// _AnswerCheck refill the new lists.
        /// </summary>
        private void QuestionVarReset()
        {
            gridPresenter.Reset();
            bulbPresenter.Reset();

            ansRemain = -1;
            thisQuestionScore = 0;

            ansColorId = -1;
            ansColor = default;

            ansPosList = new List<int>();
            playerChoiceList = new List<int>();

            lastRectTime = 0;
            reactionTime = 0;
        }

        /// <summary>
        /// Drops the bulbs and marks the reaction start, then records the question and each bulb's
        /// color and position. Colors stay lit for memoryTime, lights go off for waitingTime, then
        /// every bulb is repainted in the answer color. Game and hud input are enabled only after
        /// that, so AnswerCheck ignores earlier taps.
        /// </summary>
        private IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            bulbPresenter.DropAllActiveBulbs();

            // The first tap's reaction time is measured from here, so it includes memoryTime and
            // waitingTime.
            lastRectTime = GameGM.instance.GetUnscaledGameTime();

            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            // Runs after QuestionGenerate, so ansColorId, ansRemain and ansPosList already hold
            // this question's values.
            recordModel.SaveStartQuestionInfo(dataModel.currentStage, dataModel.currentQuestion, dataModel.stageLevel, ansColorId, ansRemain, ansPosList);
            for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
            {
                BulbAttr tempAttr = bulbPresenter.bulbActiveList[i].attr;
                BulbAttrRecord objInfo = new BulbAttrRecord
                {
                    color_index = tempAttr.colorID,
                    pos_index = tempAttr.posID
                };

                recordModel.CreateStartQuestionDetailData(dataModel.currentStage, dataModel.currentQuestion, tempAttr.posID.ToString(), GameGM.instance.GetUnscaledGameTime(), objInfo);
            }

            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);
            yield return new WaitForSeconds(dataModel.memoryTime);

            bulbPresenter.LightOffAllActiveBulbs();
            yield return new WaitForSeconds(dataModel.waitingTime);

            // From here every bulb shows the answer color, so the original colors must be
            // recalled.
            bulbPresenter.ChangeAllActiveBulbsColor(ansColorId);
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbQuestionStart);

            #region Start Game
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
            #endregion
        }

        /// <summary>
        /// Reads the three quota counts and sums answer bulbs per stage. Example: counts {3, 2, 1}
        /// give totalGameBulbs = 3×1 + 2×2 + 1×3 = 10.
        /// </summary>
        private int[] SetupBulbAnswerInfo()
        {
            //0: 1Answer, 1: 2Answer, 2: 3 Answer
            int[] temp = new int[3] { dataModel.oneBulbAnsNum, dataModel.twoBulbAnsNum, dataModel.threeBulbAnsNum };
            totalGameBulbs = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                totalGameBulbs += temp[i] * (i + 1);
            }
            return temp;
        }

        /// <summary>
        /// Picks random indexes until one with a nonzero count is found, decrements that entry
        /// through the ref array and returns index+1. Example: {0, 2, 1} → index 0 is rejected,
        /// index 1 is taken, the array becomes {0, 1, 1} and 2 is returned. If every entry is 0,
        /// the loop gives up after 1000 tries, logs an error and returns 1 without decrementing
        /// anything.
        /// </summary>
        private int DetermineAnsBulbNum(ref int[] bulbArray)
        {
            int i = 0;
            int temp = -1;

            do
            {
                i++;
                temp = UnityEngine.Random.Range(0, bulbArray.Length);

                if (i > 1000)
                {
                    Debug.LogError("Loop too many times! Set to 1-bulb answer");
                    return 1;
                }
            } while (bulbArray[temp] == 0);

            bulbArray[temp] -= 1;

            return temp + 1;
        }

        /// <summary>
        /// Key: color id, Value: bulb num
        /// </summary>
        private void QuestionGenerate()
        {
            List<int> colors = new List<int>();
            Dictionary<int, int> colorAndBulbNum = new Dictionary<int, int>();

            #region Color Generate
            // Picks minColor distinct color ids; SetBulbNumForColors then turns them into
            // per-color bulb counts and SetupBulbsAndGrids places them.
            colors = ChooseColorFromPool();
            SetBulbNumForColors(ref colorAndBulbNum, colors);
            #endregion

            #region Generate Bulb
            SetupBulbsAndGrids(colorAndBulbNum);
            #endregion
        }

        /// <summary>
        /// Draws without replacement from ids 0..colorPool-1. Example: colorPool 5 and minColor 3
        /// give three distinct ids such as {4, 0, 2}. minColor must not exceed colorPool, or an
        /// empty pool gets indexed.
        /// </summary>
        private List<int> ChooseColorFromPool()
        {
            List<int> pool = new List<int>();
            List<int> result = new List<int>();

            for (int i = 0; i < dataModel.colorPool; i++)
            {
                pool.Add(i);
            }

            for (int i = 0; i < dataModel.minColor; i++)
            {
                int randomIndex = UnityEngine.Random.Range(0, pool.Count);
                result.Add(pool[randomIndex]);
                pool.RemoveAt(randomIndex);
            }

            return result;
        }

        /// <summary>
        /// After HelperFunctions.Shuffle, the last entry of colors becomes the answer color with
        /// ansBulbNum bulbs and each other color starts at 1. The total is capped at
        /// maxSameColorBulb×(minColor−1)+ansBulbNum, and the remaining bulbs go one by one to
        /// random non-answer colors below maxSameColorBulb. The answer color therefore keeps
        /// exactly ansBulbNum bulbs.
        /// </summary>
        private void SetBulbNumForColors(ref Dictionary<int, int> _colorAndNum, List<int> colors)
        {
            int usedBulbNum = 0;
            HelperFunctions.Shuffle(colors);

            ansColorId = colors[colors.Count - 1];
            ansColor = bulbPresenter.colorArray[ansColorId].bot;

            for (int i = 0; i < colors.Count; i++)
            {
                if (i == colors.Count - 1)
                {
                    _colorAndNum.Add(colors[i], ansBulbNum);
                    usedBulbNum += ansBulbNum;
                }
                else
                {
                    _colorAndNum.Add(colors[i], 1);
                    usedBulbNum += 1;
                }
            }

            if (ansBulbNum > dataModel.maxSameColorBulb)
            {
                Debug.LogError("Ans Bulb Num > MaxSameColorBulb !");
            }

            // The cap keeps bulbLeft within the free room of the non-answer colors, so each pick
            // below always finds a color under maxSameColorBulb. Example: minColor 3, ansBulbNum
            // 2, maxSameColorBulb 3, bulbNum 6 → cap 8, used 4, bulbLeft 2, ending as, say, {A:2,
            // B:2, ans:2}.
            int tempSameColorTotalBulb = dataModel.maxSameColorBulb * (dataModel.minColor - 1) + ansBulbNum;
            if (tempSameColorTotalBulb < dataModel.bulbNum)
            {
                Debug.LogError("Bulb Num exceeds the constraints!");
            }

            int fixedBulbNum = Mathf.Clamp(dataModel.bulbNum, 0, tempSameColorTotalBulb);
            int bulbLeft = fixedBulbNum - usedBulbNum;

            // When the required bulbs already exceed the total, only an error is logged and the
            // counts stay at usedBulbNum.
            if (bulbLeft < 0) //min color too many?
            {
                Debug.LogError("There was not enough bulbs to gen required ans bulbs! Auto increase the total bulb num to " + usedBulbNum);
            }
            else
            {
                for (int i = 0; i < bulbLeft; i++)
                {
                    Dictionary<int, int> tempColorNotFulled = new Dictionary<int, int>();
                    foreach (int colorId in _colorAndNum.Keys)
                    {
                        if (colorId != ansColorId)
                        {
                            if (_colorAndNum[colorId] < dataModel.maxSameColorBulb)
                            {
                                tempColorNotFulled.Add(colorId, _colorAndNum[colorId]);
                            }
                        }
                    }

                    _colorAndNum[HelperFunctions.ChooseRandomly(tempColorNotFulled.Keys)] += 1;
                }
            }
        }

        /// <summary>
        /// For each bulb, takes a random unused grid so no cell repeats, then draws a color from
        /// the colors still holding a count. It decrements that count and drops the key at zero, so
        /// each color is used exactly its assigned number of times. The total bulb count must not
        /// exceed the number of grids.
        /// </summary>
        private void SetupBulbsAndGrids(Dictionary<int, int> _colorAndNum)
        {
            List<GridView> availableGrids = new List<GridView>(gridPresenter.gridTotalList);

            int totalBulbNum = 0;
            foreach (int num in _colorAndNum.Values)
            {
                totalBulbNum += num;
            }

            for (int i = 0; i < totalBulbNum; i++)
            {
                #region Grid Gen
                int gridIndex = UnityEngine.Random.Range(0, availableGrids.Count);
                gridPresenter.AddViewToActiveList(availableGrids[gridIndex]);
                availableGrids.RemoveAt(gridIndex);
                #endregion

                #region Bulb Gen
                bool isAns = false;
                int generatedColorID = HelperFunctions.ChooseRandomly(_colorAndNum.Keys);

                _colorAndNum[generatedColorID] -= 1;
                if (_colorAndNum[generatedColorID] <= 0)
                {
                    _colorAndNum.Remove(generatedColorID);
                }

                // Only bulbs of the answer color are set up as answers; SetupBulb receives this
                // flag.
                if (generatedColorID == ansColorId)
                {
                    isAns = true;
                }

                BulbAttr tempAttr = new BulbAttr
                {
                    posID = gridPresenter.gridActiveList[i].gridId,
                    colorID = generatedColorID
                };

                bulbPresenter.SetupBulb(tempAttr, isAns);
                #endregion
            }

            #region Record Data For Track
            List<BulbAttr> tempAttrList = new List<BulbAttr>();
            for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
            {
                tempAttrList.Add(bulbPresenter.bulbActiveList[i].attr);
            }

            // ansPosList takes positions from bulbPresenter.bulbAnsList, the same list
            // _AnswerCheck tests taps against.
            for (int i = 0; i < bulbPresenter.bulbAnsList.Count; i++)
            {
                ansPosList.Add(bulbPresenter.bulbAnsList[i].attr.posID);
            }
            #endregion
        }

        #region Question Check
        /// <summary>
        /// Chooses the stronger particle effect when the streak of fully correct questions exceeds
        /// 1. Example: after two correct questions in a row, every correct tap in the third uses
        /// the true variant.
        /// </summary>
        private void CheckWhichCorrectParticles(BulbView _view)
        {
            if (consecutiveWin > 1) { _view.CorrectParticles(true); } //CheckJoker
            else { _view.CorrectParticles(false); }
        }

        /// <summary>
        /// Taps are dropped unless game input is enabled; QuestionStart enables it after the
        /// recolor, and the first wrong or last correct tap disables it.
        /// </summary>
        private void AnswerCheck(BulbView _view, PointerEventData _data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                StartCoroutine(_AnswerCheck(_view, _data));
            }
        }

        /// <summary>
        /// Marks the bulb answered, logs the choice and reaction time, and creates the input record
        /// that ScoreCalculation attaches marks to. It then judges the tap: a correct tap with
        /// answers left scores baseScore, the last correct tap scores with the full-question bonus
        /// and ends the question as correct, and any wrong tap ends it at once as incorrect.
        /// </summary>
        private IEnumerator _AnswerCheck(BulbView view, PointerEventData data)
        {
            yield return StartCoroutine(CheckAnswer());

            view.BulbAnswered(true);
            playerChoiceList.Add(view.attr.posID);

            #region Record Reaction Time and Input
            // Example: previous tap at 10.0s and this one at 11.4s give reactionTime 1.4s.
            reactionTime = GameGM.instance.GetUnscaledGameTime() - lastRectTime;
            lastRectTime = GameGM.instance.GetUnscaledGameTime();
            inputRecID = recordModel.CreateInputRecord(
                stageIndex: dataModel.currentStage,
                questionIndex: dataModel.currentQuestion,
                response: GameGM.instance.GetUnscaledGameTime(),
                reaction: reactionTime,
                elementID: view.attr.posID.ToString(),
                actTime: GameGM.instance.GetUnscaledGameTime(),
                actPos: Camera.main.ScreenToWorldPoint(data.position)
            );
            #endregion

            if (bulbPresenter.bulbAnsList.Contains(view))
            {
                view.MoreAnsOn();
                ansRemain -= 1;
                correctBulbsClicked++;

                if (ansRemain > 0)
                {
                    ScoreCalculation(isCorrect: true, attr: view.attr);
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct);
                }
                else
                {
                    // Input is closed before QuestionEnd starts, so taps during the end animations
                    // are ignored.
                    DisableInput(InputGroupType.game);
                    DisableInput(InputGroupType.hud);

                    dataModel.correctQuestion++;
                    ScoreCalculation(isCorrect: true, attr: view.attr, getFullQuestionBonus: true);
                    GameGM.instance.commonUI.AnswerCorrect(0, true);

                    StartCoroutine(QuestionEnd(true));
                }
            }
            else
            {
                DisableInput(InputGroupType.game);
                DisableInput(InputGroupType.hud);

                // Called before QuestionEnd while ansRemain is unchanged, so the missed-score
                // calculation sees how many answers were still open.
                ScoreCalculation(isCorrect: false, attr: view.attr);

                GameGM.instance.commonUI.AnswerWrong(view.transform.position, Vector3.one, true);
                view.IncorrectAnim();
                StartCoroutine(QuestionEnd(false, view));
            }
        }

        private void TimesUp()
        {
        }
        #endregion

        #endregion

        #region Question End
        /// <summary>
        /// Advances the HUD count, updates the streaks and plays the reveal animations, then works
        /// out the level step. After 1.5s it records each bulb's outcome and closes the question
        /// record. It then clears the bulbs and either sets up the next question or records stage
        /// end and ends the game.
        /// </summary>
        private IEnumerator QuestionEnd(bool isCorrect, BulbView wrongChoice = null)
        {
            yield return StartCoroutine(QuestionEnd());

            #region Game End Calculation
            bool gameEnd = false;
            bool updateInLevelData = false;
            #endregion

            #region Count up for Current Question
            // currentQuestion is zero-based and only incremented further down, hence the +1 for
            // display.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);
            #endregion

            if (!isCorrect && wrongChoice != null)
            {
                #region IncorrectStreak
                consecutiveWin = 0;
                consecutiveLose++;

                //Jump Up then others come in
                wrongChoice.MoveUpBulb(); //run incorrect anim, set colors

                yield return new WaitForSeconds(0.5f);
                GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);

                yield return new WaitForSeconds(0.5f);

                for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
                {
                    if (bulbPresenter.bulbActiveList[i] != wrongChoice)
                    {
                        bulbPresenter.bulbActiveList[i].MoveUpBulb(); //run incorrect anim, set colors
                    }
                }
                yield return new WaitForSeconds(0.5f);

                GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);

                #endregion
            }
            else if (isCorrect)
            {
                #region CorrectStreak
                consecutiveWin++;
                consecutiveLose = 0;

                if (consecutiveWin > highestConsecutiveWin)
                {
                    highestConsecutiveWin = consecutiveWin;
                }

                for (int i = 0; i < bulbPresenter.bulbAnsList.Count; i++)
                {
                    bulbPresenter.bulbAnsList[i].CorrectAnim();
                }

                yield return new WaitForSeconds(0.5f);

                for (int i = 0; i < bulbPresenter.bulbAnsList.Count; i++)
                {
                    bulbPresenter.bulbAnsList[i].MoveUpBulb();
                }

                yield return new WaitForSeconds(0.5f);
                GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);

                yield return new WaitForSeconds(0.5f);

                for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
                {
                    if (!bulbPresenter.bulbAnsList.Contains(bulbPresenter.bulbActiveList[i]))
                    {
                        bulbPresenter.bulbActiveList[i].MoveUpBulb();
                    }
                }
                yield return new WaitForSeconds(0.5f);

                GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);

                #endregion
            }

            #region Update In level Data
            // The level moves on every multiple of the streak length and is clamped to
            // minLevel..maxLevel. Example: correctToLevelUp 3 raises it at streaks 3, 6 and 9. One
            // streak is always zero here, so at most one branch applies, and both divisors must be
            // nonzero for the modulo.
            if (consecutiveWin > 0 && consecutiveWin % dataModel.correctToLevelUp == 0)
            {
                //Level Up
                dataModel.stageLevel = Mathf.Clamp(dataModel.stageLevel + 1, dataModel.minLevel, dataModel.maxLevel);
                updateInLevelData = true;
            }
            else if (consecutiveLose > 0 && consecutiveLose % dataModel.wrongToLevelDown == 0)
            {
                //Level Down
                dataModel.stageLevel = Mathf.Clamp(dataModel.stageLevel - 1, dataModel.minLevel, dataModel.maxLevel);
                updateInLevelData = true;
            }
            else
            {
                updateInLevelData = false;
            }
            #endregion

            #region Record Data For Tracking (choice & reaction time recorded) //have to do before generate new row
            yield return new WaitForSeconds(1.5f);
            for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
            {
                BulbView view = bulbPresenter.bulbActiveList[i];

                // Tri-state result per bulb: true for a tapped answer, false for a tapped
                // non-answer, null for an untapped bulb.
                bool? tempIsValid;
                if (playerChoiceList.Contains(view.attr.posID))
                {
                    tempIsValid = ansPosList.Contains(view.attr.posID);
                }
                else
                {
                    tempIsValid = null;
                }

                recordModel.CreateEndQuestionDetailData(dataModel.currentStage, dataModel.currentQuestion, view.attr.posID.ToString(), GameGM.instance.GetUnscaledGameTime(), tempIsValid);
            }
            recordModel.SaveEndQuestionInfo(dataModel.currentStage, dataModel.currentQuestion, isCorrect, playerChoiceList);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            #endregion

            #region Question Cleanup and Game End Check Variable Recalculation
            SceneClear();

            // Example: totalQuestion 10 runs questions 0 through 9; after question 9 the game ends
            // instead of incrementing.
            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                gameEnd = false;
                dataModel.currentQuestion++;
            }
            else
            {
                gameEnd = true;
            }
            #endregion

            #region Start Next Question or End Game
            if (!gameEnd)
            {
                // stageUpdate stays false, so the quota and stage score carry on; level data
                // reloads only when a streak changed the level.
                StartCoroutine(QuestionSetup(updateInLevelData));
            }
            else
            {
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameCommonUI.GameEndState.complete);
            }
            #endregion
        }
        #endregion

        #region Scene Clean Up
        private void SceneClear()
        {
            bulbPresenter.Reset();
        }

        /// <summary>
        /// Ends the game as idleOvertime, which _GameEnd saves with active set to false.
        /// </summary>
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }
        #endregion

        #region Game End
        /// <summary>
        /// StopAllCoroutines halts any running question flow first, so no next question or
        /// animation overlaps the end sequence.
        /// </summary>
        private void GameEnd(GameCommonUI.GameEndState state)
        {
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        /// <summary>
        /// Works out the end level, stars, active flag, times and stats and saves them to the
        /// record. It then plays the end animation, raises onGameEnd, shows the end-state popup,
        /// raises onRecordReady and waits for app data. Finally it closes the popup, fills and
        /// shows the result view with its line chart, and enables commonUI input after 2s.
        /// </summary>
        private IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;

            #region Result Calculation
            int startLevel = dataModel.currentLevel;
            int endLevel = startLevel;
            GameGM.instance.StopGameTimer();

            #region End Level Calculation
            // Example: oneStarScore 100, twoStarScore 200 → a score of 250 raises the level by
            // one, 150 keeps it and 80 lowers it; the result stays within 1..30.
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
            #endregion

            int starNum = DetermineStarNum(dataModel.currentScore);
            bool activeRecord = false;

            // idleOvertime and none produce an inactive record; every other state produces an
            // active one.
            switch (state)
            {
                case GameCommonUI.GameEndState.idleOvertime:
                case GameCommonUI.GameEndState.none:
                    activeRecord = false;
                    break;
                default:
                    activeRecord = true;
                    break;
            }

            recordModel.SaveEndGameResult(
                star: starNum,
                active: activeRecord,
                endLevel: endLevel
            );

            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(
                gameTime: dataModel.gameEndTime,
                playTime: GameGM.instance.GetScaledGameTime()
            );

            float totalGameTime = GameGM.instance.GetScaledGameTime();

            // Requires at least three stats. Example: 7 correct of 10 gives "7" and a percentage
            // of "70", rounded to whole numbers by the F0 format.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = highestConsecutiveWin.ToString();
            dataModel.stats[2].value = (((float)dataModel.correctQuestion / (float)dataModel.totalQuestion) * 100f).ToString("F0");

            recordModel.SaveStats(dataModel.stats);
            #endregion

            #region Result View Present
            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f); //wait for background transition

            if (onGameEnd != null)
            {
                onGameEnd.Invoke();
            }

            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() => { gameEndStateShown = true; });
            GameGM.instance.commonUI.CallGameEndStatePopup(state);

            yield return new WaitUntil(() => gameEndStateShown == true);
            #endregion

            #region Record
            if (onRecordReady != null)
            {
                onRecordReady.Invoke();
            }

            // Released only by GameEndDataProcessDone; SetupLineChart below relies on endData set
            // there.
            yield return new WaitUntil(() => receivedGameEndDataFromApp == true);
            #endregion

            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() => { gameEndStateClosed = true; });
            GameGM.instance.commonUI.CloseGameEndStatePopup();

            yield return new WaitUntil(() => gameEndStateClosed == true);

            ResultMenuDataClass resultData = new ResultMenuDataClass();
            resultData.engineType = GameEngine.normal;

            #region Game Info
            resultData.chineseName = dataModel.gameChineseName;
            resultData.startLevel = startLevel;
            resultData.endLevel = endLevel;
            resultData.targetScore = dataModel.targetScore.ToString();
            resultData.score = dataModel.currentScore.ToString();
            if (dataModel.currentScore > dataModel.highestSelfScore)
            {
                resultData.isNewHighScore = true;
            }
            else
            {
                resultData.isNewHighScore = false;
            }

            Color tempColor;
            tempColor = default(Color);
            // scopeColorCode is indexed by gameScope, and its HTML color string is parsed into the
            // result's scope color.
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            resultData.scopeColor = tempColor;
            #endregion

            #region Result Stats
            string[] statTitle = new string[3];
            string[] statContent = new string[3];

            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = dataModel.stats[1].type;
            statTitle[2] = dataModel.stats[2].type;

            // The first stat is rebuilt as correct/total plus unit, for example "7/10", rather
            // than taken from stats[0].value.
            statContent[0] = dataModel.correctQuestion.ToString() + "/" + dataModel.totalQuestion.ToString() + dataModel.stats[0].unit;
            statContent[1] = dataModel.stats[1].value + dataModel.stats[1].unit;
            statContent[2] = dataModel.stats[2].value + dataModel.stats[2].unit;

            resultData.infoStatTitle = statTitle;
            resultData.infoStatContent = statContent;
            #endregion

            #region Restart/Exit
            resultData.btnLeftAction = ResultViewRestartGame;
            resultData.btnRightAction = ResultViewExitEngine;
            #endregion

            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);

            GameGM.instance.commonUI.ResultViewSetup(resultData);

            #region SetupLineChart
            SetupLineChart();
            #endregion

            #region Result Anim
            if (resultViewAnim != null)
            {
                resultViewAnim = null;
            }
            // Kept in a field so the restart, replay and exit handlers can stop it with
            // StopCoroutine.
            resultViewAnim = PlayGameEndResultAnim(starNum);

            StartCoroutine(resultViewAnim);
            #endregion

            // Result buttons and drags are gated on commonUI, so they stay inert for these 2
            // seconds.
            yield return new WaitForSeconds(2f);

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Stores the data before setting the flag, so by the time _GameEnd resumes, endData is
        /// ready for SetupLineChart.
        /// </summary>
        private void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        /// <summary>
        /// Builds a 10-point chart. Missing slots at the front are hidden zeros, followed by up to
        /// 10 past trainings in reverse index order, each as marks/highestSelfScore clamped to
        /// 0..1. Example: 3 trainings give 7 hidden zeros, then entries [2], [1], [0].
        /// </summary>
        private void SetupLineChart()
        {
            List<float> data = new List<float>();
            List<Vector2> message = new List<Vector2>();
            List<bool> showOrNot = new List<bool>();

            var tempLastTrainings = endData.lastTrainings;
            if (tempLastTrainings != null)
            {
                float diff = Mathf.Clamp(10 - tempLastTrainings.Count, 0, 10);
                for (int i = 0; i < diff; i++)
                {
                    data.Add(0f);
                    showOrNot.Add(false);
                }

                for (int i = Mathf.Clamp(tempLastTrainings.Count, 0, 10) - 1; i >= 0; i--)
                {
                    data.Add(Mathf.Clamp01(tempLastTrainings[i].marks.Value / (float)dataModel.highestSelfScore));
                    showOrNot.Add(true);
                }
            }

            GameGM.instance.commonUI.SetupLineChart(data, message, showOrNot, dataModel.highestSelfScore.ToString());
        }

        /// <summary>
        /// Result-view drags pass through only while commonUI input is enabled.
        /// </summary>
        private void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }
        }

        /// <summary>
        /// Gated on commonUI input. The coroutine disables that input, stops the result animation,
        /// plays the result-exit UI and after 0.8s raises onEngineRestart with false, whereas the
        /// pause-menu restart passes true.
        /// </summary>
        private void ResultViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnRestart();
                StartCoroutine(_ResultViewRestartGame());
            }
        }

        private IEnumerator _ResultViewRestartGame()
        {
            DisableInput(InputGroupType.commonUI);

            StopCoroutine(resultViewAnim);

            GameGM.instance.commonUI.ResultViewRestartGame();

            yield return new WaitForSeconds(0.8f);

            if (onEngineRestart != null)
            {
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, false);
            }
        }

        /// <summary>
        /// Testing Replay from Replay Engine
        /// </summary>
        public void ResultViewTestReplay()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnRestart();
                StartCoroutine(_ResultViewTestReplay());
            }
        }

        /// <summary>
        /// Same steps as the exit path, except that it finishes by reinitializing GameGM with the
        /// replay engine instead of raising an event.
        /// </summary>
        private IEnumerator _ResultViewTestReplay()
        {
            DisableInput(InputGroupType.commonUI);

            StopCoroutine(resultViewAnim);

            GameGM.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(0.8f);

            GameGM.instance.Init(GameEngine.replay);
        }

        /// <summary>
        /// Gated on commonUI input; after stopping the result animation and 0.8s of exit UI, it
        /// raises onEngineExit.
        /// </summary>
        private void ResultViewExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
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
        /// Enables the shine effect for two or more stars, then runs the name, star, stat and
        /// detail animations one after another, each awaited.
        /// </summary>
        private IEnumerator PlayGameEndResultAnim(int star)
        {
            if (star >= 2) { GameGM.instance.commonUI.CanShine(true); }
            else { GameGM.instance.commonUI.CanShine(false); }

            GameGM.instance.commonUI.ShowResultView();
            yield return new WaitForSeconds(1f);

            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());

            yield return null;
        }

        /// <summary>
        /// Tests thresholds from highest to lowest, so the first one met wins. Example: thresholds
        /// 100/200/300 and a score of 250 give 2 stars.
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

        #region Input Checker and Action
        /// <summary>
        /// The list acts as a set, with no duplicates. Enabling hud also makes the HUD
        /// interactable, and enabling commonUI turns on raycast blocking on uiBlocker; the game
        /// group exists only in the list.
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

        public void DisableInput(InputGroupType theType)
        {
            // Because EnableInput never adds duplicates, one Remove fully disables the group;
            // removing an absent group does nothing.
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

        private bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType)) { return true; }
            return false;
        }

        /// <summary>
        /// Logs a pointer-down on the game canvas as invalid input, at the world position where the
        /// press began; the UI canvas handler below records the same way.
        /// </summary>
        private void InvalidGameInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(
                stageIndex: dataModel.currentStage,
                questionIndex: dataModel.currentQuestion,
                _input: AssortedInput.invalid,
                startTime: GameGM.instance.GetUnscaledGameTime(),
                worldPos: Camera.main.ScreenToWorldPoint(data.pressPosition)
            );
        }

        private void InvalidUIInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(
                stageIndex: dataModel.currentStage,
                questionIndex: dataModel.currentQuestion,
                _input: AssortedInput.invalid,
                startTime: GameGM.instance.GetUnscaledGameTime(),
                worldPos: Camera.main.ScreenToWorldPoint(data.pressPosition)
            );
        }
        #endregion

        #region Score Calculation
        /// <summary>
        /// Scores a tap and writes stage, question, detail, input and game marks. Example:
        /// baseScore 10, correctBonus 20, ansBulbNum 3: the first two correct taps gain 10 each and
        /// the last gains 30, for 50 in total, which equals the full marks 3×10+20. On a wrong tap
        /// the gain is 0 and the stage limit grows by full marks minus what was already scored.
        /// After one correct tap of three, that is 50−10 = 40.
        /// </summary>
        private void ScoreCalculation(bool isCorrect, BulbAttr attr, bool getFullQuestionBonus = false)
        {
            int normalScore = dataModel.baseScore;
            int fullQuestionBonus = dataModel.correctBonus;

            int tempCurrentScore;
            int tempScoreGainThisTime;
            int tempQuestionFullMarks;
            int tempMaxStageScore;

            if (isCorrect)
            {
                #region IsCorrect
                if (!getFullQuestionBonus)
                {
                    tempCurrentScore = normalScore;
                    tempScoreGainThisTime = normalScore;
                    tempQuestionFullMarks = normalScore;
                }
                else
                {
                    tempCurrentScore = normalScore + fullQuestionBonus;
                    tempScoreGainThisTime = normalScore + fullQuestionBonus;
                    tempQuestionFullMarks = ansBulbNum * normalScore + fullQuestionBonus;
                }

                thisQuestionScore += tempCurrentScore;
                dataModel.currentScore += tempCurrentScore;

                tempMaxStageScore = CalculateMaxStageScore(tempScoreGainThisTime);
                #endregion
            }
            else
            {
                tempCurrentScore = 0;

                // The missed gain is just baseScore while more than one answer remains, and
                // includes the bonus if the wrong tap replaced the last answer.
                if (ansRemain > 1)
                {
                    tempScoreGainThisTime = normalScore;
                }
                else
                {
                    tempScoreGainThisTime = normalScore + fullQuestionBonus;
                }

                tempQuestionFullMarks = ansBulbNum * normalScore + fullQuestionBonus;
                tempMaxStageScore = CalculateMaxStageScore(tempQuestionFullMarks - thisQuestionScore);
            }

            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, tempMaxStageScore);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, thisQuestionScore, dataModel.currentScore, tempQuestionFullMarks);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, attr.posID.ToString(), tempCurrentScore, dataModel.currentScore, tempScoreGainThisTime);
            recordModel.SaveInputMarks(inputRecID, isCorrect, tempCurrentScore, dataModel.currentScore, tempScoreGainThisTime);
            recordModel.SaveGameMarks(dataModel.currentScore);

            GameGM.instance.commonUI.hud.AddGameScore(tempCurrentScore);
        }

        /// <summary>
        /// Adds to the stage's running maximum, which StageVarReset zeroes, and returns the new
        /// total.
        /// </summary>
        private int CalculateMaxStageScore(int scoreLimit)
        {
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }
        #endregion

        #region Timer
        /// <summary>
        /// Given a duration, it sets a new end time and limit; without one, only the flag is set,
        /// so the previous end time is kept. Example: a 10s limit started at 50s shows 0.3 of the
        /// bar at 57s in QuestionTimerControl.
        /// </summary>
        private void StartQuestionTimer(float? questionTime = null)
        {
            if (questionTime != null)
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

        /// <summary>
        /// Only sets the flag again; questionEndTime is not moved.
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
        /// Remaining time is the end time minus now, clamped to 0..timeLimit and sent to the HUD as
        /// a fraction. At zero it stops the timer and calls TimesUp.
        /// </summary>
        private void QuestionTimerControl()
        {
            if (startQuestionTimer)
            {
                questionTimer = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0f, timeLimit);
                GameGM.instance.commonUI.hud.UpdateQuestionTimer(questionTimer / timeLimit);

                if (questionTimer <= 0)
                {
                    StopQuestionTimer();
                    TimesUp();
                }
            }
        }
        #endregion

        #region Pause Game
        /// <summary>
        /// Gated on hud input, which is disabled at once, so repeated presses do nothing. Game
        /// input is also disabled, and the pause menu enables commonUI only when its page-in ends,
        /// through pageInEndAction.
        /// </summary>
        private void PauseGame()
        {
            if (CheckInputEnabled(InputGroupType.hud)) //to prevent input spam
            {
                base.OnPause();
                StopQuestionTimer();
                TimeScaleControl(0f);
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);

                #region Start Background Anim
                backgroundPresenter.PlayPauseAnim();
                #endregion

                #region HUD Anim Update
                GameGM.instance.commonUI.hud.PlayHUDAnim("out");
                #endregion

                #region Pause Menu
                HUDDataClass hudData = new HUDDataClass();
                hudData.gameIcon = dataModel.gameIcon;
                hudData.currentScore = dataModel.currentScore;
                hudData.firstStarScore = dataModel.oneStarScore;
                hudData.secondStarScore = dataModel.twoStarScore;
                hudData.thirdStarScore = dataModel.threeStarScore;

                PauseMenuDataClass pauseData = new PauseMenuDataClass();
                pauseData.chineseName = dataModel.gameChineseName;

                pauseData.scope = dataModel.gameScopeChinese;
                pauseData.currentLevel = dataModel.currentLevel;

                pauseData.pageInEndAction =
                () =>
                {
                    EnableInput(InputGroupType.commonUI);
                };

                pauseData.resumeAction = ResumeGame;
                pauseData.restartAction = PauseViewRestartGame;
                pauseData.exitAction = PauseMenuExitEngine;
                pauseData.quickRecapAction = QuickRecap;

                GameGM.instance.ShowPauseMenu(hudDataClass: hudData, pauseData: pauseData);
                #endregion
            }
        }

        /// <summary>
        /// Gated on commonUI input. _ResumeGame waits in real time through the menu close, runs a
        /// 3-2-1 count whose listener replaces GameStart's, and then restores the time scale and
        /// game input. HUD input follows 0.5s later.
        /// </summary>
        private void ResumeGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI)) //to prevent input spam
            {
                base.OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame());
            }
        }

        private IEnumerator _ResumeGame()
        {
            bool after321Count = false;

            GameGM.instance.PauseMenuResumeGame();
            // WaitForSecondsRealtime is independent of Time.timeScale, so it advances while the
            // scale set by TimeScaleControl(0f) is still in effect.
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener
            (
                () =>
                {
                    after321Count = true;
                }
            );

            GameGM.instance.commonUI.GameResumeEvent();
            yield return new WaitUntil(() => after321Count == true);

            backgroundPresenter.PlayResumeAnim();

            #region Start Game
            TimeScaleControl(1f);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);

            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
            #endregion
        }

        /// <summary>
        /// Gated on commonUI input. The coroutine stops the game timer, plays the pause-menu
        /// restart and waits for the restart popup to end. It then clears bulbs and coroutines,
        /// restores the time scale and raises onEngineRestart with true.
        /// </summary>
        private void PauseViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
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
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup(); //waiting for UI back to normal timeScale

            yield return new WaitUntil(() => afterRestartPopupShown == true);

            GameReset();

            if (onEngineRestart != null)
            {
                TimeScaleControl(1f);
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
            }
        }

        /// <summary>
        /// Clears the bulbs and stops every coroutine on this engine.
        /// </summary>
        private void GameReset()
        {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Gated on commonUI input; it plays the pause-menu exit, restores the time scale after
        /// 0.5s of real time and raises onEngineExit.
        /// </summary>
        private void PauseMenuExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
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

            TimeScaleControl(1f);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        /// <summary>
        /// Disables commonUI input while the recap opens; the callback passed to ShowQuickRecap
        /// enables it again.
        /// </summary>
        private void QuickRecap()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                base.OnQuickRecap();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecap());
            }
        }

        private IEnumerator _QuickRecap()
        {
            GameGM.instance.commonUI.ShowQuickRecap(() => { EnableInput(InputGroupType.commonUI); });
            yield return null;
        }

        private void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        /// <summary>
        /// Input is disabled during the transition and restored by the callback passed to
        /// QuickRecapBackToMenu.
        /// </summary>
        private void QuickRecapBackToMenu()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                GameGM.instance.commonUI.QuickRecapBackToMenu(() => { EnableInput(InputGroupType.commonUI); });
            }
        }

        /// <summary>
        /// Returns from quick recap to play through the same real-time wait, 3-2-1 count and staged
        /// input restore as _ResumeGame.
        /// </summary>
        private void QuickRecapBackToGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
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
            GameGM.instance.commonUI.on321CountEnd.AddListener
            (
                () =>
                {
                    after321Count = true;
                }
            );

            GameGM.instance.commonUI.GameResumeEvent();
            yield return new WaitUntil(() => after321Count == true);

            backgroundPresenter.PlayResumeAnim();

            #region Start Game
            TimeScaleControl(1f);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);

            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
            #endregion
        }
        #endregion

        #region Cheat Mode
        public void CheatAnswer()
        {
        }

        private IEnumerator _CheatAnswer()
        {
            yield return StartCoroutine(CheckAnswer());
        }
        #endregion
    }
}
