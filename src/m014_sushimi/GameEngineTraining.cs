/*
 * Runs the training mode of a sushi-belt memory game. Sushi move along belts, and the player must
 * click each distinct kind once: clicking a kind already in selectedPool ends the stage as wrong.
 * Init caches presenters and models from GameGM, wires listeners and builds the HUD and pause
 * menu. GameStart then shows target popups and a 3-2-1 count before starting the first question.
 * Each cycle runs QuestionSetup, QuestionStart, then AnswerCheck and QuestionEnd: sushi attributes
 * are drawn from reservePool, spawned and recorded, and a correct click or belt-end spawns a
 * replacement on the same belt. _GameEnd records results, waits for the app's end data and builds
 * the result menu; most handlers first check inputEnableList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;

namespace m014_sushimi
{
    /// <summary>
    /// The fields below are shared by overlapping coroutines. questionStarted switches the question
    /// pipeline between building a whole new stage and spawning a single replacement sushi, so it
    /// must only change at the points shown in QuestionStart and QuestionEnd.
    /// </summary>
    public class GameEngineTraining : GameEngineBase
    {
        //? Extra Events
        [Header("Extra Events")]
        public OnRecordReadyEvent onRecordReady;
        /// <summary>
        /// Invoked by _GameEnd after the scene is cleared and before the end-state popup is shown.
        /// </summary>
        public OnGameEndEvent onGameEnd;
        /// <summary>
        /// Listened to by GameEndDataProcessDone, which stores the app's TrainingGameEndData and
        /// releases the wait in _GameEnd.
        /// </summary>
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
        //? Extra Variables
        private bool receivedGameEndDataFromApp = false;
        /// <summary>
        /// Null until the app answers. _GameEnd, SetupLineChart and PlayGameEndResultAnim read it
        /// only after _GameEnd has waited on receivedGameEndDataFromApp.
        /// </summary>
        private TrainingGameEndData endData;

        // ? Seperate Variables
        private IEnumerator resultViewAnim;

        /// <summary>
        /// Holds the input groups that are currently accepted. It is created in Init, so
        /// EnableInput, DisableInput and CheckInputEnabled may only run after Init.
        /// </summary>
        private List<InputGroupType> inputEnableList;

        // ? Extra Events
        [Header("Training Events")]
        public OnNextTrainingEvent onNextTraining;
        /// <summary>
        /// Invoked after the continue-training button's exit animation; onNextTraining is invoked
        /// the same way by the next-training button.
        /// </summary>
        public OnContinueTrainingEvent onContinueTraining;

        // ? Values for index resets in new question
        private float lastReactTime;
        /// <summary>
        /// lastReactTime and reactionTime are set back to zero for every question by
        /// QuestionVarReset.
        /// </summary>
        private float reactionTime;
        //? shit amounts of variables
        private PointerEventData tempDragData;
        /// <summary>
        /// Attributes still available to spawn. TypePoolDeclaration fills it with two copies of
        /// each chosen attribute, and every spawn removes the drawn entry.
        /// </summary>
        private List<SushiAttr> reservePool;
        /// <summary>
        /// Attributes whose sushi reached the belt end unclicked. When reservePool runs empty
        /// during a stage, they are moved back into it.
        /// </summary>
        private List<SushiAttr> usedPool;
        /// <summary>
        /// Attributes the player has clicked in this stage, duplicates included. Membership decides
        /// whether a click is correct and whether a new spawn is recorded as a distractor.
        /// </summary>
        private List<SushiAttr> selectedPool;
        /// <summary>
        /// Parallel to listOfBeltPos: entry i here is the attribute and entry i there is the belt
        /// index of the same pending sushi. Both are rebuilt for every question.
        /// </summary>
        private List<SushiAttr> sushiToCreate;
        private List<int> listOfBeltPos;
        /// <summary>
        /// False means the next QuestionSetup builds a fresh stage with new pools and a batch per
        /// belt. True means it spawns one replacement sushi.
        /// </summary>
        private bool questionStarted = false;
        /// <summary>
        /// Set by ScreenClicked only while game input is enabled. ShowResultPage uses it first to
        /// skip the reveal delays and then to dismiss the page.
        /// </summary>
        private bool screenIsClick = false;
        /// <summary>
        /// On a fresh stage it is 5 for 1.7 seconds and then 1. The value is reapplied to the belts
        /// after every spawn.
        /// </summary>
        private float currentBeltSpeed;
        /// <summary>
        /// Scaled time of the previous click or stage start, used to derive the click interval
        /// passed to SaveClick.
        /// </summary>
        private float lastClickTime;
        /// <summary>
        /// Running id given to each spawned sushi and used as the record key. It restarts at 0 at
        /// the start of each stage.
        /// </summary>
        private int sushiIndex;

        //? Shortcut Variables
        SharedGameViewPresenter sharePresenter;
        /// <summary>
        /// Presenter and model shortcuts filled by SetupShortCut from GameGM.instance. They stay
        /// null until Init runs.
        /// </summary>
        BackgroundViewPresenter backgroundPresenter;
        SushiViewPresenter sushiPresenter;
        BeltViewPresenter beltPresenter;
        ResultViewPresenter resultPresenter;
        GameRecordModel recordModel;
        GameDataModel dataModel;

        // ? Engine Variables
        private bool startQuestionTimer = false;
        /// <summary>
        /// questionEndTime is an absolute scaled time, timeLimit is the length of the current
        /// question, and questionTimer is the remaining seconds clamped to between 0 and timeLimit.
        /// </summary>
        private float questionTimer = 0, questionEndTime = 0, timeLimit = 0;
        private bool cheatToggle = false;

        // ? ------------------------------------------------------
        // ? Main Engine
        // ? ------------------------------------------------------

        protected override void Start()
        {
            base.Start();
            // Keeps the question countdown off until StartQuestionTimer is called.
            startQuestionTimer = false;
        }

        protected override void Update()
        {
            base.Update();
        }

        // ? Control Flow
        private void OnDestroy()
        {
            // Drops every subscriber of the engine's events so that nothing calls back into a
            // destroyed engine.
            onEngineReady.RemoveAllListeners();
            onRecordReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onGameEnd.RemoveAllListeners();
            onGameEndDataFromAppToGame.RemoveAllListeners();

            // ? Other
            onNextTraining.RemoveAllListeners();
            onContinueTraining.RemoveAllListeners();
        }

        // ? Init

        public IEnumerator Init(List<GameObject> background)
        {
            // Waits for the base Init to finish before caching shortcuts. The presenter Init calls
            // below use those shortcuts, so SetupShortCut must stay ahead of them.
            yield return StartCoroutine(Init());
            SetupShortCut();

            sharePresenter.Init();
            resultPresenter.Init();

            // Belt count and dish colours are passed to the background and sushi presenters.
            // dishColor is read after sharePresenter.Init has run.
            backgroundPresenter.Init(dataModel.beltCount, sharePresenter.dishColor);
            sushiPresenter.Init(dataModel.beltCount, sharePresenter.dishColor);
            beltPresenter.Init(dataModel.beltCount);


            // The background is set up only when none exists yet, so a repeated Init keeps the
            // current background and ignores the passed list.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // A fresh stage is built on the first QuestionSetup, and the belts stay still until
            // QuestionStart sets a speed.
            questionStarted = false;

            currentBeltSpeed = 0f;

            // Particles stay off until the 3-2-1 countdown in GameStart ends.
            backgroundPresenter.ParticlesActive(false);

            // ? Reset some values
            receivedGameEndDataFromApp = false;
            // Clearing endData and the received flag makes a replayed session wait for new end
            // data from the app.
            endData = null;
            inputEnableList = new List<InputGroupType>();
            startQuestionTimer = false;
            (questionTimer, questionEndTime, timeLimit) = (0, 0, 0);

            AssignEvents();
            SetupCommonUI();
            // The existing comment gives the reason for the one-frame wait, which delays
            // onEngineReady by one frame after all wiring.
            yield return null; // ? Wait for any Awake function in the main game engine finish

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        /// <summary>
        /// Copies references from the GameGM singleton. These objects belong to GameGM, and the
        /// engine only holds them.
        /// </summary>
        private void SetupShortCut()
        {
            sharePresenter = GameGM.instance.sharePresenter;
            resultPresenter = GameGM.instance.resultPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            sushiPresenter = GameGM.instance.sushiPresenter;
            beltPresenter = GameGM.instance.beltPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
        }

        /// <summary>
        /// Each handler is removed before it is added, so running Init again does not stack
        /// duplicate callbacks. Taps on the game or UI canvas background are logged as invalid
        /// input.
        /// </summary>
        private void AssignEvents()
        {
            sushiPresenter.onSushiClicked.RemoveAllListeners();
            sushiPresenter.onSushiClicked.AddListener(SushiClicked);
            sushiPresenter.onSushiReachEnd.RemoveAllListeners();
            sushiPresenter.onSushiReachEnd.AddListener(SushiReachedEnd);
            resultPresenter.onScreenClicked.RemoveAllListeners();
            resultPresenter.onScreenClicked.AddListener(ScreenClicked);
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            // The app's end data is routed to GameEndDataProcessDone, which unblocks _GameEnd.
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        private void SetupCommonUI()
        {
            // ? 1. setup HUD

            HUDDataClass hudDataClass = new HUDDataClass();

            // The HUD starts at question 0 with no score and no timer. Its star marks come from
            // the data model thresholds that DetermineStarNum also uses.
            hudDataClass.hudType = HUDTypeName.Type1;
            hudDataClass.hudIcon = dataModel.hudIcon;
            hudDataClass.totalQuestion = dataModel.totalQuestion;
            hudDataClass.currentQuestion = 0;
            hudDataClass.questionTimer = 0;
            hudDataClass.currentScore = 0;
            hudDataClass.currentScoreBonus = 0;
            hudDataClass.firstStarScore = dataModel.oneStarScore;
            hudDataClass.secondStarScore = dataModel.twoStarScore;
            hudDataClass.thirdStarScore = dataModel.threeStarScore;
            hudDataClass.maxScore = dataModel.maxScore;

            // ? 2. setup PauseMenu

            PauseMenuDataClass pauseMenuDataClass = new PauseMenuDataClass();

            // Pause-menu data for the quick-recap page. Its back actions check commonUI input
            // before acting.
            pauseMenuDataClass.chineseName = dataModel.gameChineseName;
            pauseMenuDataClass.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuDataClass.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            pauseMenuDataClass.recapToMenuAction = QuickRecapBackToMenu;
            pauseMenuDataClass.recapToGameAction = QuickRecapBackToGame;

            // ? finalize setup
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            // Recap dragging and the pause button are routed through handlers that check the input
            // groups.
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);
            // ? supply data for UI
            GameGM.instance.commonUI.SetupCommonUI(hudDataClass, pauseMenuDataClass);
            // ? for mini training
            GameGM.instance.commonUI.MiniTrainingProgressInit();
            // Clicks on the mini progress bar go to OnClickMiniProgressBar, which leaves the
            // engine only while commonUI input is enabled.
            GameGM.instance.commonUI.AddProgressBarEvent(OnClickMiniProgressBar);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            // The base GameStart runs first. startFromStart2 plays the second start animation and
            // waits 0.5 s without restarting the BGM, while the default path starts the BGM and
            // waits 1 s.
            yield return StartCoroutine(base.GameStart());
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

            // In the training engine the score target is shown only when progress is 0, meaning a
            // fresh training. Any other engine shows the level-up target every time.
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                if (dataModel.currentTrainingProgress.progress == 0) // for new trainings
                {
                    yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.scoreTarget));
                }
            }
            else
            {
                yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            }

            // When the countdown ends the lambda creates the game record, starts the game timer
            // and stores the unscaled start time. It then enables particles and starts the first
            // question with stageUpdate set.
            GameGM.instance.commonUI.Show321();
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                recordModel.SaveStartGameTime(dataModel.gameStartTime);
                backgroundPresenter.ParticlesActive(true);
                GameGM.instance.GameStartEnd();
                // BeltNum -1 is not read here: questionStarted is false, so QuestionSetup builds a
                // full stage instead of a single replacement.
                StartCoroutine(QuestionSetup(-1, true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // The flag is captured by the lambda. The coroutine waits for the popup's end event
            // and then a further 0.5 s.
            bool endPopup = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                endPopup = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => endPopup);
            yield return new WaitForSeconds(.5f);
        }

        private IEnumerator QuestionSetup(int BeltNum, bool stageUpdate = false)
        {
            // Runs the base QuestionSetup, then resets per-question state. On a fresh stage it
            // builds the pool and batch; otherwise it draws one sushi for BeltNum.
            yield return StartCoroutine(QuestionSetup());
            QuestionVarReset();
            List<SushiAttr> tempAttrs = new List<SushiAttr>();
            if (stageUpdate)
            {
                // Stage counters are cleared and a stage-start record is written only when a new
                // stage begins.
                StageVarReset();
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }

            if (!questionStarted)
            {
                TypePoolDeclaration();
                DeclareInitializeSushiDetail(dataModel.startSushi, dataModel.beltCount);
            }
            else
            {
                DeclareSingleSushiDetail(BeltNum);
            }

            // QuestionStart is started and not awaited, so the caller continues straight away.
            StartCoroutine(QuestionStart());
        }

        private void StageVarReset()
        {
            // stageScoreLimit is added to on every click through CalculateMaxStageScore, so it
            // must start at 0 for each stage.
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        private void QuestionVarReset()
        {
            // Both spawn lists are rebuilt, so CreateSushi only sees sushi declared for this
            // question.
            listOfBeltPos = new List<int>();
            sushiToCreate = new List<SushiAttr>();

            if (questionStarted)
            {
                // Recycles unclicked attributes once the reserve is exhausted. For example, if
                // reserve holds 0 and used holds 3, reserve ends with those 3 and used is emptied.
                if (reservePool.Count == 0)
                {
                    reservePool = new List<SushiAttr>(usedPool);
                    usedPool = new List<SushiAttr>();
                }
            }
            else // ? first question
            {
                // These counters restart for each stage, while totalCorrectSushiClicked is not
                // reset here and keeps growing across stages.
                sushiIndex = 0;
                dataModel.currentStageScore = 0;
                dataModel.correctSushiClicked = 0;
                dataModel.combo = 0;
                reservePool = new List<SushiAttr>();
                usedPool = new List<SushiAttr>();
                selectedPool = new List<SushiAttr>();
            }

            lastReactTime = 0f;
            reactionTime = 0f;
        }

        private IEnumerator QuestionStart()
        {
            // Runs the base QuestionStart before spawning.
            yield return StartCoroutine(base.QuestionStart());

            if (!questionStarted)
            {
                // On a fresh stage, game and HUD input are enabled and a question-start record is
                // written. Setting lastClickTime here measures the first click interval from the
                // stage start.
                EnableInput(InputGroupType.game);
                EnableInput(InputGroupType.hud);
                recordModel.CreateStartQuestionData(dataModel.currentStage, 0, GameGM.instance.GetScaledGameTime());
                lastClickTime = GameGM.instance.GetScaledGameTime();
            }

            // CreateSushi must run while questionStarted is still false, because it chooses
            // between the batch path and the single path by that flag.
            CreateSushi();

            if (!questionStarted)
            {
                questionStarted = true;
                // From the second stage on, the dish is hidden, the previous result page fades out
                // and the background colour shifts to the new stage after 0.5 s.
                if (dataModel.currentStage > 0)
                {
                    backgroundPresenter.ActiveDish(false);
                    resultPresenter.FadeOutAnim();
                    backgroundPresenter.ColorSetup(dataModel.currentStage);
                    yield return new WaitForSeconds(.5f);
                    StartCoroutine(backgroundPresenter.ChangeBGColor(dataModel.currentStage));
                }

                // The belts run at speed 5 for 1.7 seconds to fill them, then drop to speed 1.
                currentBeltSpeed = 5;
                sushiPresenter.SpeedControl(currentBeltSpeed);
                yield return new WaitForSeconds(1.7f);
                currentBeltSpeed = 1;
            }

            // On a fresh stage this applies the slow speed after the lead-in. On a replacement it
            // reapplies the current speed after the new sushi is added.
            sushiPresenter.SpeedControl(currentBeltSpeed);
        }

        private void TypePoolDeclaration()
        {
            // Builds the stage's attribute pool. Group ids 0 to maxGroup-1 are trimmed to
            // groupCount, number ids 0 to maxNumberInAGroup-1 are trimmed to indexCount per group,
            // the product is trimmed to typeNum, and the result is doubled.
            List<int> typesPoolId = new List<int>();

            // ? Create types of sushi
            for (int i = 0; i < dataModel.maxGroup; i++)
            {
                typesPoolId.Add(i);
            }
            // Drops ids picked by ChooseRandomly until groupCount remain.
            while (typesPoolId.Count > dataModel.groupCount)
            {
                typesPoolId.Remove(typesPoolId.ChooseRandomly());
            }

            // The typeId stored in each SushiAttr is the loop position i, which runs from 0 to
            // groupCount-1, and not the value kept in typesPoolId.
            for (int i = 0; i < typesPoolId.Count; i++)
            {
                List<int> numberPoolId = new List<int>();
                for (int j = 0; j < dataModel.maxNumberInAGroup; j++)
                {
                    numberPoolId.Add(j);
                }
                while (numberPoolId.Count > dataModel.indexCount)
                {
                    numberPoolId.Remove(numberPoolId.ChooseRandomly());
                }
                foreach (int numIdx in numberPoolId)
                {
                    reservePool.Add(new SushiAttr(i, numIdx));
                }
            }
            // Example: groupCount 3 with indexCount 4 gives 12 attributes. With typeNum 8, four
            // are removed, and the doubling below makes 16. If typeNum is at least the count,
            // nothing is removed.
            while (reservePool.Count > dataModel.typeNum)
            {
                reservePool.Remove(reservePool.ChooseRandomly());
            }

            // The loop walks a snapshot because adding to reservePool while enumerating it
            // directly would throw.
            List<SushiAttr> tempOriginalReserve = new List<SushiAttr>(reservePool); // ? To ensure pool has 2 of every elements
            foreach (SushiAttr i in tempOriginalReserve)
            {
                reservePool.Add(i);
            }
        }

        private void DeclareInitializeSushiDetail(int amtToGen, int amtOfBelt)
        {
            // Draws are appended belt by belt, so for beltCount 3 and startSushi 2 listOfBeltPos
            // becomes 0,0,1,1,2,2 and reservePool shrinks by 6.
            for (int k = 0; k < amtOfBelt; k++)
            {
                for (int j = 0; j < amtToGen; j++)
                {
                    SushiAttr randomInt = reservePool.ChooseRandomly();
                    reservePool.Remove(randomInt);
                    sushiToCreate.Add(randomInt);
                    listOfBeltPos.Add(k);
                }
            }
        }

        private void DeclareSingleSushiDetail(int BeltNumber)
        {
            // Moves one drawn attribute from the reserve into the spawn lists for the given belt.
            SushiAttr randomInt = reservePool.ChooseRandomly();
            reservePool.Remove(randomInt);
            sushiToCreate.Add(randomInt);
            listOfBeltPos.Add(BeltNumber);
        }

        private void CreateSushi()
        {
            // Batch path for a fresh stage. The first sushi on an empty belt goes to that belt's
            // start anchor, and each further one is placed from the belt's last sushi with x
            // increased by the belt's displacement.
            if (!questionStarted)
            {
                for (int i = 0; i < sushiToCreate.Count; i++)
                {
                    int belIndex = listOfBeltPos[i];

                    SushiAttr sushiResult = sushiToCreate[i];
                    // A spawn counts as a distractor when its attribute has not yet been clicked
                    // in this stage. The flag is stored with the sushi's details.
                    bool isDistractor = !selectedPool.Contains(sushiResult);

                    if (sushiPresenter.allSushisInBelt[belIndex].Count == 0)
                    {
                        // ? paremeter simplification for future
                        sushiPresenter.CreateSushi(sushiIndex, dataModel.currentStage, belIndex, sushiResult, beltPresenter.listOfUsingBelts[belIndex].startPos.GetComponent<RectTransform>().anchoredPosition, beltPresenter.listOfUsingBelts[belIndex].parentForSushi, beltPresenter.listOfUsingBelts[belIndex].startPos.position, beltPresenter.listOfUsingBelts[belIndex].endPos.position, beltPresenter.listOfUsingBelts[belIndex].time);
                        Debug.Log("start pos for the belt: " + beltPresenter.listOfUsingBelts[belIndex].startPos.GetComponent<RectTransform>().anchoredPosition.ToString());
                        SushiAttrRecord sar = new SushiAttrRecord(sushiIndex, belIndex, sushiPresenter.TypeReturn(sushiResult.typeId, sushiResult.numberId));
                        // Every spawn is recorded under its sushiIndex, stage and question, along
                        // with the type returned by sushiPresenter.TypeReturn.
                        recordModel.SaveSushiDetails(isDistractor, dataModel.currentStage, dataModel.currentDataQ, sushiIndex, sar);
                    }
                    else
                    {
                        int numberOfSushis = sushiPresenter.allSushisInBelt[belIndex].Count;
                        Vector2 tempPos = sushiPresenter.allSushisInBelt[belIndex][numberOfSushis - 1].GetComponent<RectTransform>().anchoredPosition;
                        // Subtracting the negated displacement adds it, so the new sushi sits
                        // displacement units to the right of the last one on that belt.
                        tempPos.x -= -beltPresenter.listOfUsingBelts[belIndex].displacement;
                        sushiPresenter.CreateSushi(sushiIndex, dataModel.currentStage, belIndex, sushiResult, tempPos, beltPresenter.listOfUsingBelts[belIndex].parentForSushi, beltPresenter.listOfUsingBelts[belIndex].startPos.position, beltPresenter.listOfUsingBelts[belIndex].endPos.position, beltPresenter.listOfUsingBelts[belIndex].time);
                        SushiAttrRecord sar = new SushiAttrRecord(sushiIndex, belIndex, sushiPresenter.TypeReturn(sushiResult.typeId, sushiResult.numberId));
                        recordModel.SaveSushiDetails(isDistractor, dataModel.currentStage, dataModel.currentDataQ, sushiIndex, sar);
                    }

                    // sushiIndex increases once per spawned sushi, which keeps record keys unique
                    // within the stage.
                    sushiIndex++;
                }
            }
            else
            {
                // Single-spawn path: the one pending sushi is placed relative to the belt's last
                // sushi, so that belt must still hold at least one entry in allSushisInBelt.
                int belIndex = listOfBeltPos[0];

                SushiAttr sushiResult = sushiToCreate[0];
                bool isDistractor = !selectedPool.Contains(sushiResult);

                int numberOfSushis = sushiPresenter.allSushisInBelt[belIndex].Count;
                Vector3 tempPos = sushiPresenter.allSushisInBelt[belIndex][numberOfSushis - 1].GetComponent<RectTransform>().anchoredPosition;
                tempPos.x -= -beltPresenter.listOfUsingBelts[belIndex].displacement;
                sushiPresenter.CreateSushi(sushiIndex, dataModel.currentStage, belIndex, sushiResult, tempPos, beltPresenter.listOfUsingBelts[belIndex].parentForSushi, beltPresenter.listOfUsingBelts[belIndex].startPos.position, beltPresenter.listOfUsingBelts[belIndex].endPos.position, beltPresenter.listOfUsingBelts[belIndex].time);
                SushiAttrRecord sar = new SushiAttrRecord(sushiIndex, belIndex, sushiPresenter.TypeReturn(sushiResult.typeId, sushiResult.numberId));
                recordModel.SaveSushiDetails(isDistractor, dataModel.currentStage, dataModel.currentDataQ, sushiIndex, sar);
                sushiIndex++;
            }
        }

        // ? Question GENERATION
        private IEnumerator QuestionGenerate(int totalFishGroup, int expectedConnectionPoints)
        {
            yield return null;
        }

        private void InstantiateQuestion()
        {
        }

        // ? Answer Checking ================================================================
        private void SushiClicked(SushiView sv, int beltNum, Vector3 pos)
        {
            // The clicked flag makes one sushi count at most once. AnswerCheck runs before the
            // flag is set, so the check itself sees the sushi as unclicked.
            if (!sv.clicked)
            {
                AnswerCheck(sv, beltNum, true, false, pos);
                sv.clicked = true;
            }
        }
        private void SushiReachedEnd(SushiView sv, int beltNum)
        {
            // A sushi reaching the belt end goes through the reached path, which scores nothing.
            AnswerCheck(sv, beltNum, false, true);
        }

        private void SushiReachDish()
        {
            // Fired by the first selected sushi of a stage when it reaches the dish, which shows
            // the dish.
            backgroundPresenter.ActiveDish(true);
        }

        private void CheatAnswerCheck(SushiView sv, int beltNum, bool clicked, bool reached, Vector3? inGamePos = null)
        {
            // Like AnswerCheck, except that every click while game input is enabled counts as
            // correct, and QuestionEnd starts for any event. With game input disabled it does
            // nothing.
            bool? isCorrect = null;
            if (CheckInputEnabled(InputGroupType.game))
            {
                if (clicked)
                {
                    float tempClickTime = GameGM.instance.GetScaledGameTime();
                    float tempClickInterval = tempClickTime - lastClickTime;
                    lastClickTime = tempClickTime;

                    if (!selectedPool.Contains(sv.attr))
                    {
                        selectedPool.Add(sv.attr);
                        if (selectedPool.Count == 1)
                        {
                            sv.onSushiReachTheDish = new OnSushiReachTheDishEvent();
                            sv.onSushiReachTheDish.AddListener(SushiReachDish);
                        }

                        isCorrect = true;
                    }
                    else
                    {
                        selectedPool.Add(sv.attr);
                        isCorrect = true;
                    }
                    recordModel.SaveClick(dataModel.currentStage, dataModel.currentDataQ, isCorrect, tempClickTime, tempClickInterval, sv.sushiIndex, Camera.main.ScreenToWorldPoint((Vector3)inGamePos));

                    ScoreCalculation(isCorrect, sv.sushiIndex);
                }
                StartCoroutine(QuestionEnd(sv, isCorrect, beltNum));
            }
        }

        // ? Question Checking
        private void AnswerCheck(SushiView sv, int beltNum, bool clicked, bool reached, Vector3? inGamePos = null)
        {
            // Decision table. With input on, a click on an attribute not yet selected is correct
            // and one already selected is wrong; both are added to selectedPool. A belt-end gives
            // null. With input off, isCorrect stays null for both events.
            bool? isCorrect = null;

            if (CheckInputEnabled(InputGroupType.game))
            {
                if (clicked)
                {
                    float tempClickTime = GameGM.instance.GetScaledGameTime();
                    float tempClickInterval = tempClickTime - lastClickTime;
                    lastClickTime = tempClickTime;

                    if (!selectedPool.Contains(sv.attr))
                    {
                        selectedPool.Add(sv.attr);
                        // Only the first correct sushi of a stage gets the dish listener, so the
                        // dish appears once per stage.
                        if (selectedPool.Count == 1)
                        {
                            sv.onSushiReachTheDish = new OnSushiReachTheDishEvent();
                            sv.onSushiReachTheDish.AddListener(SushiReachDish);
                        }
                        isCorrect = true;
                    }
                    else
                    {
                        selectedPool.Add(sv.attr);
                        isCorrect = false;
                    }
                    // The click position always comes from SushiClicked on this path, so the
                    // nullable cast has a value. It is converted to world space through the main
                    // camera.
                    recordModel.SaveClick(dataModel.currentStage, dataModel.currentDataQ, isCorrect, tempClickTime, tempClickInterval, sv.sushiIndex, Camera.main.ScreenToWorldPoint((Vector3)inGamePos));

                    // Scoring runs before QuestionEnd starts, so the combo and score are already
                    // updated when the result is applied.
                    ScoreCalculation(isCorrect, sv.sushiIndex);
                }
                else if (reached)
                {
                    isCorrect = null;
                    StartCoroutine(QuestionEnd(sv, isCorrect, beltNum));
                    // Returning here keeps the QuestionEnd call below from starting a second time
                    // for the same sushi.
                    return;
                }
            }
            else
            {
                if (reached)
                {
                    isCorrect = null;
                }
            }
            // Reached with input disabled: a click or belt-end then gets null and takes the same
            // path as a sushi leaving the belt unclicked.
            StartCoroutine(QuestionEnd(sv, isCorrect, beltNum));
        }

        private IEnumerator _AnswerCheck()
        {
            // Only forwards to the base CheckAnswer coroutine.
            yield return StartCoroutine(CheckAnswer());
        }

        // ? No answers left
        private void TimesUp()
        {
        }

        private IEnumerator QuestionEnd(SushiView sv, bool? isCorrect, int beltNum)
        {
            // isCorrect is a nullable bool, so it is compared against a plain true through the
            // lifted == operator. null is neither true nor false here.
            bool correct = true;
            // The base QuestionEnd runs first, and then this sushi's outcome is recorded before
            // any branching.
            yield return StartCoroutine(QuestionEnd());
            bool isCurrentSectionEnd = false;

            // ? Record
            recordModel.SaveSushiDisappear(dataModel.currentStage, dataModel.currentDataQ, sv.sushiIndex, isCorrect);

            // A wrong click plays the incorrect sound and ends the stage at once.
            if (isCorrect == false)
            {
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                isCurrentSectionEnd = true;
            }
            else if (isCorrect == correct) // ? answer correct
            {
                // A correct click plays the correct sound indexed by combo-1, updates both
                // counters and the HUD, and moves the sushi to the dish over 0.5 s.
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, dataModel.combo - 1);
                dataModel.correctSushiClicked++;
                dataModel.totalCorrectSushiClicked++;
                GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.correctSushiClicked);
                // ? move the sushi to dish

                sv.transform.SetParent(backgroundPresenter.dishContainer.transform);
                sushiPresenter.MoveToDish(sv, backgroundPresenter.dish.transform.position, 0.5f);

                // For example, with totalQuestion 5 the fifth correct click makes
                // correctSushiClicked 5, which is not below 5, so no replacement is spawned and
                // the stage ends.
                if (dataModel.correctSushiClicked < dataModel.totalQuestion)
                {
                    StartCoroutine(QuestionSetup(beltNum));
                }
                else
                {
                    isCurrentSectionEnd = true;
                }
            }
            else
            {
                // null, meaning the sushi left the belt unclicked: its attribute can be recycled,
                // the sushi is destroyed and a replacement is spawned on the same belt.
                usedPool.Add(sv.attr);
                sushiPresenter.DestroyOneSushi(sv, beltNum);
                StartCoroutine(QuestionSetup(beltNum));
            }

            // The sushi leaves its belt list unless the stage is ending. At stage end the loop
            // below still finds it there and skips it by reference.
            if (!isCurrentSectionEnd)
            {
                sushiPresenter.allSushisInBelt[beltNum].Remove(sv);
            }

            if (isCurrentSectionEnd)
            {
                // Stage end stops input and all belts, including this sushi, before the results
                // are recorded.
                DisableInput(InputGroupType.game);
                DisableInput(InputGroupType.hud);
                sushiPresenter.SpeedControl(0);
                sv.SpeedSetup(0);

                // ? show result
                bool isCorrectOrNot;
                if (isCorrect == false)
                {
                    sv.WrongAnim();
                    isCorrectOrNot = false;
                }
                else
                {
                    isCorrectOrNot = true;
                }

                // Every other sushi still on a belt is recorded as disappearing with a null
                // outcome.
                foreach (List<SushiView> sushiList in sushiPresenter.allSushisInBelt)
                {
                    foreach (SushiView clearSushi in sushiList)
                    {
                        if (clearSushi != sv)
                        {
                            recordModel.SaveSushiDisappear(dataModel.currentStage, dataModel.currentDataQ, clearSushi.sushiIndex, null);
                        }
                    }
                }
                recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentDataQ, GameGM.instance.GetScaledGameTime());
                // The completion ratio is correct clicks over totalQuestion, for example 3 of 5
                // gives 0.6. A stage reaching its target is recorded as correct.
                recordModel.SaveEndQuestionRecordRemainData(dataModel.currentStage, dataModel.currentDataQ, isCorrectOrNot, dataModel.beltCount, ((float)dataModel.correctSushiClicked / (float)dataModel.totalQuestion));
                // ? wait for a while
                yield return new WaitForSeconds(2f);
                // After a 2 s pause, win particles play only for a completed stage, and then the
                // result page runs until it is dismissed.
                if (isCorrect == correct)
                {
                    StartCoroutine(backgroundPresenter.WinParticle());
                }
                yield return StartCoroutine(ShowResultPage(isCorrectOrNot, sv));

                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetScaledGameTime());
                MainSceneClear();

                // Advancing the stage and clearing questionStarted makes the next QuestionSetup
                // build a fresh stage with new pools.
                dataModel.currentStage++;
                questionStarted = false;

                if (dataModel.currentStage < dataModel.totalStage)
                {
                    // currentDataQ is passed as BeltNum, but a fresh stage does not read it.
                    GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentDataQ);
                    StartCoroutine(QuestionSetup(dataModel.currentDataQ, true));
                }
                else
                {
                    // After the last stage the game ends as complete, and GameEnd stops every
                    // coroutine of this engine.
                    GameEnd(GameCommonUI.GameEndState.complete);
                }
            }
        }

        private void ScreenClicked()
        {
            // Clicks count only while game input is enabled, which ShowResultPage turns on for its
            // reveal.
            if (inputEnableList.Contains(InputGroupType.game))
            {
                screenIsClick = true;
            }
        }

        private IEnumerator ShowResultPage(bool isCorrect, SushiView lastSushi)
        {
            // Clears the previous result scene, fetches the views for every selected attribute and
            // sets the answer text before fading in.
            ResultSceneClear();
            List<SushiView> selectedSushi = sushiPresenter.ReturnSushi(selectedPool);
            resultPresenter.SetAnswerText(dataModel.totalQuestion, dataModel.correctSushiClicked);
            // ? 1. result page fade in
            yield return StartCoroutine(resultPresenter.FadeInAnim());
            // ? 2. repeatedly scroll down a block of sushi from belt
            EnableInput(InputGroupType.game);
            // Game input is re-enabled so that ScreenClicked can skip or dismiss the page.
            resultPresenter.CanSkip();
            if (!isCorrect)
            {
                // A failed stage also shows the wrongly clicked sushi on its own dish.
                resultPresenter.WrongDishSetup(lastSushi);
            }
            foreach (SushiView s in selectedSushi)
            {
                // ? 2.1 check sushi type (correct/incorrect)
                Color dishColor;
                if (!isCorrect)
                {
                    // On a failed stage, the selected entries matching the duplicate's attribute
                    // get dish colour 2 and the incorrect sound. The others get the current
                    // stage's colour, so dishColor needs an entry for each stage index.
                    if (s.attr == lastSushi.attr)
                    {
                        dishColor = sushiPresenter.dishColor[2];
                        GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                    }
                    else
                    {
                        dishColor = sushiPresenter.dishColor[dataModel.currentStage];
                        GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct);
                    }
                }
                else
                {
                    dishColor = sushiPresenter.dishColor[dataModel.currentStage];
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct);
                }

                // swap screenIsClick for LowFPS
                if (!screenIsClick)
                {
                    // Without a click, each sushi is revealed with a 0.25 s gap, so 4 sushi take 1
                    // s. After a click, the rest appear at once with no wait.
                    resultPresenter.ShowSushi(s, dishColor);
                    yield return new WaitForSeconds(0.25f);
                }
                else
                {
                    resultPresenter.ShowImmediateSushi(s, dishColor);
                }
            }
            // Cleared so that a click which skipped the reveal does not also close the page; a
            // fresh click is needed.
            screenIsClick = false;
            // ? 4. check is screen clicked
            while (!screenIsClick)
            {
                yield return null;
            }

            // ? 5. disable screen clicking, enable button clicking
            DisableInput(InputGroupType.game);
            // Once dismissed, game input and the result buttons are turned off and the flag is
            // cleared for the next stage.
            resultPresenter.OffButton();

            screenIsClick = false;
        }

        // ? clear all scene that is generated
        private void SceneClear()
        {
            // Clears both the result page and every sushi. Used at game end and on reset.
            ResultSceneClear();
            MainSceneClear();
        }

        private void ResultSceneClear()
        {
            resultPresenter.RefreshScene();
        }

        private void MainSceneClear()
        {
            sushiPresenter.DestroyAllSushi();
        }

        // ? ------------------------------------------------------
        // ? Engine
        // ? ------------------------------------------------------

        public void IdleCheckerForcedFinish()
        {
            // An idle timeout ends the game with idleOvertime, and that result is saved as not
            // completed.
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }

        private void GameEnd(GameCommonUI.GameEndState state)
        {
            // ? stop any game play
            StopAllCoroutines();
            // Stopping all coroutines halts the stage loop, pending replacements and the result
            // page before the end sequence starts fresh.
            StartCoroutine(_GameEnd(state));
        }

        private IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;

            int startLevel = dataModel.currentLevel;
            int endLevel = startLevel;

            // ? check
            GameGM.instance.StopGameTimer();
            // Level change: a score at or above the two-star mark raises the level by 1, a score
            // below the one-star mark lowers it by 1, and the result is clamped to 1..30. Level 30
            // stays 30 and level 1 stays 1.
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

            // Idle timeout and none are saved with the completed flag false; every other state is
            // saved with it true.
            if (state == GameCommonUI.GameEndState.idleOvertime || state == GameCommonUI.GameEndState.none)
            {
                recordModel.SaveEndGameResult(starNum, false, endLevel);
            }
            else
            {
                recordModel.SaveEndGameResult(starNum, true, endLevel);
            }
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            float totalGameTime = GameGM.instance.GetScaledGameTime();
            // Stat 0 is the total of correct sushi across stages and stat 1 is the scaled game
            // time in seconds. Both are stored as strings.
            dataModel.stats[0].value = dataModel.totalCorrectSushiClicked.ToString();
            dataModel.stats[1].value = totalGameTime.ToString();
            recordModel.SaveStats(dataModel.stats);

            // ? 1. show animation

            if (state == GameCommonUI.GameEndState.complete)
            {
                // A complete game plays the result and end animations over 2 s. Other states play
                // the pause animation and fade out the HUD over 1 s.
                resultPresenter.ResultEndAnim();
                StartCoroutine(backgroundPresenter.ChangeBGColor(0));
                yield return new WaitForSeconds(1f);
                backgroundPresenter.PlayEndAnim();
                yield return new WaitForSeconds(1f);
            }
            else
            {
                backgroundPresenter.PlayPauseAnim();
                // ? Fade out hud
                GameGM.instance.commonUI.hud.PlayHUDAnim("out");
                yield return new WaitForSeconds(1f);
            }
            // ? visual clear
            SceneClear();

            if (onGameEnd != null)
            {
                onGameEnd.Invoke();
            }

            // Waits until the end-state popup reports it is fully shown before announcing that
            // records are ready.
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() =>
            {
                gameEndStateShown = true;
            });
            GameGM.instance.commonUI.CallGameEndStatePopup(state);
            yield return new WaitUntil(() => gameEndStateShown);

            // ? 2. setup/show result

            if (onRecordReady != null)
            {
                // onRecordReady tells listeners the record can be taken. The coroutine then waits
                // for GameEndDataProcessDone to set the flag, however long that takes.
                onRecordReady.Invoke();
            }
            yield return new WaitUntil(() => receivedGameEndDataFromApp);

            // ? close when game end data has send to and reveived from GM
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() =>
            {
                gameEndStateClosed = true;
            });
            // The popup is closed only after end data has arrived, and the result menu is built
            // after the close finishes.
            GameGM.instance.commonUI.CloseGameEndStatePopup();
            yield return new WaitUntil(() => gameEndStateClosed);

            ResultMenuDataClass data = new ResultMenuDataClass();

            // ? setup stats
            string[] statTitle = new string[2];
            string[] statContent = new string[2];

            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = dataModel.stats[1].type;

            // Example: 7 total correct with totalQuestion 5 and totalStage 3 gives "7/15" followed
            // by the stat's unit.
            statContent[0] = dataModel.totalCorrectSushiClicked.ToString() + "/" +
                                        (dataModel.totalQuestion * dataModel.totalStage).ToString() + dataModel.stats[0].unit;
            // Times under 60 s show two decimals, so 45.678 shows as 45.68秒. Longer times show
            // whole minutes and seconds, so 125.4 becomes 2分5秒.
            statContent[1] = totalGameTime < 60 ? totalGameTime.ToString("F2") + "秒" : Mathf.Floor(totalGameTime / 60).ToString("F0") + "分" + Mathf.Floor(totalGameTime % 60).ToString("F0") + "秒";

            data.nameSpace = dataModel.tName;
            data.engineType = GameController.GameEngine.training;
            data.startProgress = endData.startProgress;
            data.endProgress = endData.endProgress;
            data.chineseName = dataModel.gameChineseName;
            data.startLevel = startLevel;
            data.endLevel = endLevel;
            data.targetScore = dataModel.targetScore.ToString();
            data.score = dataModel.currentScore.ToString();
            // Only a score strictly above the previous best counts as a new high score.
            if(dataModel.currentScore > dataModel.highestSelfScore)
                data.isNewHighScore = true;
            else 
                data.isNewHighScore = false;
            Color tempColor = new Color();
            // The scope colour is parsed from commonUI's colour-code table indexed by gameScope.
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            data.scopeColor = tempColor;
            data.infoStatTitle = statTitle;
            data.infoStatContent = statContent;

            // Button layout: if today's progress is finished, only the left finish button is
            // shown. If this training's progress reached 1, the buttons are next-training and
            // exit; otherwise they are continue and exit.
            if (endData.isFinishTodayProgress)
            {
                data.btnLeftTextType = ResultMenuBtnTextType.FinishTraining;
                data.btnLeftAction = ResultViewFinishTraining;
                data.btnRightEnable = false;
            }
            else if (endData.endProgress >= 1f) // ? finish game
            {
                data.btnLeftTextType = ResultMenuBtnTextType.NextTraining;
                data.btnLeftAction = ResultViewStartNextTraining;
                data.btnRightAction = ResultViewExitEngine;
            }
            else // ? continue game
            {
                data.btnLeftTextType = ResultMenuBtnTextType.ContinueTraining;
                data.btnLeftAction = ResultViewRestartGame;
                data.btnRightAction = ResultViewExitEngine;
            }

            //mini training progress
            GameGM.instance.commonUI.MiniTrainingProgressViewSetup(endData.todayProgress);

            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);
            GameGM.instance.commonUI.ResultViewSetup(data);

            // ? setup line chart
            SetupLineChart();

            // The stored handle is replaced by the new result animation, which the result buttons
            // stop through StopCoroutine.
            if (resultViewAnim != null)
            {
                resultViewAnim = null;
            }
            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);

            // commonUI input is enabled 2 s after the result animation starts, so button taps
            // before then are ignored.
            yield return new WaitForSeconds(2f);
            // ? show result
            EnableInput(InputGroupType.commonUI);
        }

        // ? Call when result from app send back
        private void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            // Stores the app's data before raising the flag, so _GameEnd sees endData set once its
            // wait ends.
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        private void SetupLineChart()
        {
            // The chart always has ten slots when records exist. Slots without records are filled
            // first as hidden zeros, and then records follow from oldest index to index 0.
            List<float> percentages = new List<float>();
            List<Vector2> texts = new List<Vector2>();
            List<bool> showNoData = new List<bool>();

            //! Post from Server
            List<TrainingGameRecord> lastRecords = endData.lastTrainings;

            if (lastRecords != null)
            {
                // Example: with 3 records, 7 hidden zeros come first and then records 2, 1 and 0.
                // With 12 records there is no padding and only records 9 down to 0 are used.
                float hideNo = Mathf.Clamp(10 - lastRecords.Count, 0, 10);
                for (int i = 0; i < hideNo; i++)
                {
                    percentages.Add(0);
                    showNoData.Add(false);
                }
                for (int i = Mathf.Clamp(lastRecords.Count, 0, 10) - 1; i >= 0; i--)
                {
                    // Each point is the record's marks divided by the best score, clamped to 0..1.
                    // If lastRecords is null, all three lists stay empty.
                    percentages.Add(Mathf.Clamp01((float)lastRecords[i].marks.Value / (float)dataModel.highestSelfScore));
                    showNoData.Add(true);
                }
            }

            GameGM.instance.commonUI.SetupLineChart(percentages, texts, showNoData, dataModel.highestSelfScore.ToString());
        }

        private void OnCheckResultViewCanDrag(PointerEventData data)
        {
            // Result-view dragging works only while commonUI input is enabled.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }
        }

        private void ResultViewRestartGame()
        {
            // Checks commonUI input, raises OnRestart, then runs the exit transition and invokes
            // onContinueTraining after 0.8 s.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {

                OnRestart();
                StartCoroutine(_ResultViewRestartGame());
            }
        }

        private IEnumerator _ResultViewRestartGame()
        {
            // Input is disabled first so further taps during the transition are ignored, and the
            // result animation is stopped.
            DisableInput(InputGroupType.commonUI);

            StopCoroutine(resultViewAnim);

            GameGM.instance.commonUI.ResultViewRestartGame();
            GameGM.instance.commonUI.MiniTrainingProgressBarOut();

            yield return new WaitForSeconds(0.8f);
            if (onContinueTraining != null)
            {
                onContinueTraining.Invoke();
            }
        }

        public void ResultViewTestReplay()
        {
            // Same check as the other result buttons. After the exit animation and 0.8 s it
            // reinitialises GameGM in replay engine mode.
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
            GameGM.instance.Init(GameController.GameEngine.replay, null);
        }

        private void ResultViewStartNextTraining()
        {
            // Raises OnExit, plays the next-training transition and invokes onNextTraining after
            // 0.8 s.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {

                OnExit();
                StartCoroutine(_ResultViewStartNextTraining());
            }
        }

        private IEnumerator _ResultViewStartNextTraining()
        {
            DisableInput(InputGroupType.commonUI);

            GameGM.instance.commonUI.ResultViewNextTraining();

            yield return new WaitForSeconds(0.8f);
            if (onNextTraining != null)
            {
                onNextTraining.Invoke();
            }
        }

        private void ResultViewFinishTraining()
        {
            // Finish-training button: raises OnExit and leaves the engine through onEngineExit
            // after the finish animation.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {

                OnExit();
                StartCoroutine(_ResultViewFinishTraining());
            }
        }

        private IEnumerator _ResultViewFinishTraining()
        {
            DisableInput(InputGroupType.commonUI);

            StopCoroutine(resultViewAnim);

            GameGM.instance.commonUI.ResultViewFinishTraining();

            yield return new WaitForSeconds(0.8f);
            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        private void OnClickMiniProgressBar()
        {
            // After commonUI handles the bar click, control goes through ResultViewExitEngine,
            // which checks commonUI input again.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ClickedMiniTrainingProgressBar();
                ResultViewExitEngine();
            }
        }

        private void ResultViewExitEngine()
        {
            // Exit button: raises OnExit, disables input, stops the result animation and invokes
            // onEngineExit 0.8 s after the exit animation.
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

            GameGM.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(0.8f);
            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        // ? Res anim called by GameGM first, end called here
        private IEnumerator PlayGameEndResultAnim(int star)
        {
            // Results with two or more stars make the result view shine.
            if (star >= 2)
            {
                GameGM.instance.commonUI.CanShine(true);
            }
            else
            {
                GameGM.instance.commonUI.CanShine(false);
            }
            // The result view appears, and after 1 s the progress view, name, stars, stats,
            // details and training bar are animated in turn, each awaited before the next.
            GameGM.instance.commonUI.ShowResultView();
            yield return new WaitForSeconds(1f);
            GameGM.instance.commonUI.ShowMiniTrainingProgressView();
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowTrainingBar(dataModel.tName, endData.startProgress, endData.endProgress, dataModel.targetScore));

            yield return null;
        }


        // ? HELPER ---------------------------------------------------------------

        // ? 用於取得星星數量
        private int DetermineStarNum(int currentScore)
        {
            // Thresholds are checked from highest to lowest. With marks at 100, 200 and 300, a
            // score of 250 gives 2 stars and 99 gives 0.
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

        // ? Input Control

        public void EnableInput(InputGroupType theType)
        {
            // Adding is skipped when the group is present, so the list holds each group at most
            // once. HUD input also toggles HUD interactivity, and commonUI input makes uiBlocker
            // block raycasts.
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
        /// Removing an absent group does nothing. The HUD and blocker side effects still run.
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

        /// <summary>
        /// Passes the flag to the HUD's SetInteractable.
        /// </summary>
        private void HUDViewInputUpdate(bool canInput)
        {
            // ? HUD setup
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// True only when the group is currently in inputEnableList.
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
            {
                return true;
            }
            return false;
        }

        private void InvalidGameInputReceive(PointerEventData data)
        {
            // Logs a tap on the game canvas background as invalid, with unscaled time and the
            // press position in world space.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentStage, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }
        private void InvalidUIInputReceive(PointerEventData data)
        {
            // Same logging for taps on the UI canvas background.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentStage, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        private void ScoreCalculation(bool? isCorrect, int sushiIndex)
        {
            bool temp = true;

            // The combo is raised before scoring, so the first click of a run is combo 1.
            dataModel.combo++;
            int scoreLimit = 0;
            int currentScore = 0;
            int bonusScore = 0;
            // Bonus steps after combo 2 are capped at maxComboCount-2. For example, with base 10,
            // comboBase 5, plus 2 and maxComboCount 5: combo 3 scores 17, and combo 7 is capped at
            // 3 steps and scores 21.
            int tempCombo = Mathf.Clamp(dataModel.combo - 2, 0, dataModel.maxComboCount - 2);
            switch (dataModel.combo)
            {
                case 1:
                    currentScore = dataModel.baseScore;
                    scoreLimit = dataModel.baseScore;
                    break;
                case 2:
                    bonusScore = dataModel.comboBaseBonus;
                    currentScore = dataModel.baseScore + bonusScore;
                    scoreLimit = dataModel.baseScore + bonusScore;
                    break;
                default:
                    bonusScore = dataModel.comboBaseBonus + dataModel.comboPlusBonus * tempCombo;
                    currentScore = dataModel.baseScore + bonusScore;
                    scoreLimit = dataModel.baseScore + bonusScore;
                    break;
            }

            // Only a correct click adds its points to the HUD.
            if (isCorrect == temp)
            {
                GameGM.instance.commonUI.hud.AddGameScore(currentScore);
            }
            else
            {
                // ? Combo zero when wrong
                dataModel.combo = 0;
                // A wrong click resets the combo and scores 0, but its scoreLimit still adds to
                // the stage limit below.
                currentScore = 0;
            }

            // Calls from AnswerCheck pass only true or false, so the block below runs for every
            // click.
            if (isCorrect != null)
            {
                if (dataModel.highestCombo < dataModel.combo)
                {
                    dataModel.highestCombo = dataModel.combo;
                }
                // Called for its side effect of adding scoreLimit to stageScoreLimit.
                int tempMaxStageScore = CalculateMaxStageScore(scoreLimit);
                // Game and stage totals grow by the points earned, and they are recorded at input,
                // detail, stage and question level.
                dataModel.currentScore += currentScore;
                dataModel.currentStageScore += currentScore;


                // ? Record
                // ? Game Mark Record
                recordModel.SaveGameMarks(dataModel.currentScore);

                // ? Input Record
                recordModel.SaveInputMarks(dataModel.currentStage, sushiIndex, currentScore, dataModel.currentScore, scoreLimit);

                // ? Sushi Detail Record
                recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentDataQ, sushiIndex, currentScore, dataModel.currentScore, isCorrect == false ? 0 : scoreLimit);

                // ? Stage Mark Record
                recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentStageScore, dataModel.currentScore, dataModel.maxStageScore);

                // ? Data Mark Record
                recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentDataQ, dataModel.currentStageScore, dataModel.currentScore, dataModel.maxStageScore);
            }
        }

        private int CalculateMaxStageScore(int scoreLimit)
        {
            // Adds this click's maximum possible points to the stage total and returns the running
            // sum.
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }

        private void StartQuestionTimer(float? questionTime = null)
        {
            // Without an argument the data model's questionTime is used. For example, at time 12
            // with a 5 s limit, the timer ends at 17.
            if (questionTime == null)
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

        /// <summary>
        /// Pausing only clears the flag, so questionEndTime stays unchanged when resumed.
        /// </summary>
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

        private void QuestionTimerControl()
        {
            if (startQuestionTimer)
            {
                // Remaining time is the end time minus now, clamped to 0..timeLimit. With end at
                // 17 and now at 14, the HUD receives 3/5 = 0.6.
                questionTimer = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, timeLimit);
                GameGM.instance.commonUI.hud.UpdateQuestionTimer(questionTimer / timeLimit);
                // When time runs out the timer stops before TimesUp is called, so TimesUp fires
                // once.
                if (questionTimer <= 0)
                {
                    StopQuestionTimer();
                    TimesUp();
                }
            }
        }

        private void PauseGame()
        {
            // Works only while HUD input is enabled. It stops the timer, passes 0 to
            // TimeScaleControl, and turns off HUD and game input before showing the pause menu.
            if (CheckInputEnabled(InputGroupType.hud))
            {
                OnPause();
                StopQuestionTimer();
                TimeScaleControl(0);
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);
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
                // commonUI input is enabled only when the pause page finishes entering, so menu
                // buttons ignore taps until then.
                pauseMenuData.pageInEndAction = () => { EnableInput(InputGroupType.commonUI); };
                pauseMenuData.resumeAction = ResumeGame;
                pauseMenuData.exitAction = PauseMenuExitEngine;
                pauseMenuData.quickRecapAction = QuickRecap;

                GameGM.instance.ShowPauseMenu(hudData, pauseMenuData);
            }
        }

        private void ResumeGame()
        {
            // Needs commonUI input and turns it off at once, so a second tap cannot start another
            // resume.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame());
            }
        }

        private IEnumerator _ResumeGame()
        {
            bool after321Count = false;
            GameGM.instance.PauseMenuResumeGame();

            // These waits use realtime because they run before TimeScaleControl(1) restores time
            // after the countdown.
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();
            // Waits for the resume 3-2-1. Then time, the question timer and game input return, and
            // HUD input follows 0.5 s later.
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
            // Checks commonUI input, raises OnRestart and runs the restart sequence.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {

                OnRestart();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseViewRestartGame());
            }
        }

        private IEnumerator _PauseViewRestartGame()
        {
            bool afterRestartPopupShown = false;

            // Stops the game timer and waits for the restart popup. Then it resets the scene and
            // raises onEngineRestart with the current engine and true, after restoring time scale.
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
            // Clears the scene and then stops every coroutine on this engine.
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        private void PauseMenuExitEngine()
        {
            // Pause-menu exit: raises OnExit, disables commonUI input and leaves through
            // onEngineExit after a 0.5 s realtime wait and a time-scale restore.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {

                OnExit();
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

        private void QuickRecap()
        {
            // Opens the quick recap. commonUI input is re-enabled by the callback once the recap
            // is shown.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {

                OnQuickRecap();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecap());
            }
        }

        private IEnumerator _QuickRecap()
        {
            // The callback runs when the recap is ready and enables commonUI input again.
            GameGM.instance.commonUI.ShowQuickRecap(() => { EnableInput(InputGroupType.commonUI); });

            yield return null;
        }

        private void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            // Recap dragging works only while commonUI input is enabled.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        private void QuickRecapBackToMenu()
        {
            // Returns from the recap to the pause menu, with input re-enabled by the callback.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                GameGM.instance.commonUI.QuickRecapBackToMenu(() => { EnableInput(InputGroupType.commonUI); });
            }
        }

        private void QuickRecapBackToGame()
        {
            // Resumes straight from the recap, with the same countdown and input order as
            // _ResumeGame.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {

                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecapBackToGame());
            }
        }

        private IEnumerator _QuickRecapBackToGame()
        {

            // Captured by the countdown listener. Time, the timer and game input are restored
            // after the countdown, and HUD input 0.5 s later.
            bool after321Count = false;

            // ? Progress Bar Text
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

        // ? ----------------------------------------------------
        // ? Cheat
        // ? ----------------------------------------------------
        [ContextMenu("Show 2D array")]
        public void CheatToggle(bool Any)
        {
        }

        [ContextMenu("Hide 2D array")]
        public void DebugHideGridPos()
        {
        }

        private void ShowGridPos()
        {
        }
    }
}
