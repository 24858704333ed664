/*
 * Runs the normal mode of a conveyor-belt memory game. Sushi scroll along several belts, and
 * tapping a sushi type that was already tapped this stage ends the stage. Init caches presenters
 * and models from GameGM, wires events and builds the HUD. GameStart then plays the intro, a
 * target popup and a 3-2-1 count before QuestionSetup fills the belts from a shuffled pool. Each
 * tap or belt exit flows through AnswerCheck, ScoreCalculation and QuestionEnd, which either
 * spawns a replacement sushi or closes the stage with a result page. After the last stage,
 * _GameEnd waits for data returned by the app and builds the result view, while a shared list of
 * enabled input groups gates every pause, restart, exit and recap handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace m014_sushimi
{
    /// <summary>
    /// Each phase coroutine (Init, GameStart, QuestionSetup, QuestionStart, QuestionEnd) first
    /// yields the matching GameEngineBase coroutine, so the base work for a phase finishes before
    /// this class's own steps run.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        /// <summary>
        /// Invoked by _GameEnd only after the end-state popup reports it has shown, marking the
        /// point where the game record is ready to be collected.
        /// </summary>
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        /// <summary>
        /// Raised from outside with a TrainingGameEndData; AssignEvents binds it to
        /// GameEndDataProcessDone, which releases the wait in _GameEnd.
        /// </summary>
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;

        /// <summary>
        /// Set true only by GameEndDataProcessDone and reset in Init; _GameEnd polls it every frame
        /// and cannot reach the result view until it flips.
        /// </summary>
        private bool receivedGameEndDataFromApp;
        /// <summary>
        /// Reply from the app; SetupLineChart reads endData.lastTrainings, which is only reached
        /// after _GameEnd has waited for receivedGameEndDataFromApp, so it is filled by then.
        /// </summary>
        private TrainingGameEndData endData;

        /// <summary>
        /// Handle to the running result-view animation, kept so the restart, replay and exit paths
        /// can stop it with StopCoroutine before leaving the result view.
        /// </summary>
        private IEnumerator resultViewAnim;

        /// <summary>
        /// Used as a set of enabled input groups: EnableInput skips duplicates, DisableInput
        /// removes, and CheckInputEnabled gates the handlers. It is created in Init, so no input
        /// method may run before Init.
        /// </summary>
        private List<InputGroupType> inputEnableList;
        /// <summary>
        /// questionEndTime is an absolute scaled game time, timeLimit the full timer length, and
        /// questionTimer the remainder that QuestionTimerControl clamps into 0..timeLimit.
        /// </summary>
        private bool startQuestionTimer;
        private float questionTimer;
        private float questionEndTime;
        private float timeLimit;

        private float lastReactTime;
        private float reactionTime;

        private PointerEventData tempDragData = null;

        /// <summary>
        /// reservePool holds sushi not yet placed, usedPool those that left a belt unclicked, and
        /// selectedPool every attr tapped this stage, including a repeated one; QuestionVarReset
        /// refills reservePool from usedPool once it is empty.
        /// </summary>
        private List<SushiAttr> reservePool;
        private List<SushiAttr> usedPool;
        private List<SushiAttr> selectedPool;
        /// <summary>
        /// sushiToCreate and listOfBeltPos are parallel: queued sushi i goes onto belt
        /// listOfBeltPos[i]. Both are recreated by QuestionVarReset before every setup.
        /// </summary>
        private List<SushiAttr> sushiToCreate;
        private List<int> listOfBeltPos;
        /// <summary>
        /// questionStarted false makes the next QuestionSetup fill every belt and reset stage
        /// counters; true makes it add a single replacement. QuestionEnd sets it back to false at
        /// each stage end.
        /// </summary>
        bool questionStarted = false;
        /// <summary>
        /// screenIsClick is set by ScreenClicked only while game input is on; ShowResultPage uses
        /// it first to skip the reveal delays and then to wait for the tap that closes the page.
        /// </summary>
        bool screenIsClick = false;
        /// <summary>
        /// currentBeltSpeed is 5 during the quick fill at stage start and then 1; it is re-sent to
        /// sushiPresenter after each new sushi is created.
        /// </summary>
        float currentBeltSpeed = 0f;
        /// <summary>
        /// lastClickTime is the scaled time of the previous tap, or of the stage's question start;
        /// the tapInterval stored by SaveClick is measured from it.
        /// </summary>
        float lastClickTime = 0;
        /// <summary>
        /// sushiIndex is the running id handed to each created sushi and used as its key in every
        /// record call; it returns to 0 only on the first setup of a stage.
        /// </summary>
        int sushiIndex = 0;

        /// <summary>
        /// Filled by SetupShortCut from GameGM.instance; Init calls that first, and every other
        /// member relies on these fields being set.
        /// </summary>
        SharedGameViewPresenter sharePresenter;
        BackgroundViewPresenter backgroundPresenter;
        SushiViewPresenter sushiPresenter;
        BeltViewPresenter beltPresenter;
        ResultViewPresenter resultPresenter;
        GameRecordModel recordModel;
        GameDataModel dataModel;
        bool cheatToggle = false;

        protected override void Start()
        {
            base.Start();

            startQuestionTimer = false;
        }

        protected override void Update()
        {
            base.Update();
        }

        private void OnDestroy()
        {
            // Clears every engine event so listeners attached from outside no longer call into
            // this destroyed component.
            onEngineReady.RemoveAllListeners();
            onRecordReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onGameEnd.RemoveAllListeners();
            onGameEndDataFromAppToGame.RemoveAllListeners();
        }

        public IEnumerator Init(List<GameObject> background)
        {
            // The base Init is awaited first, and SetupShortCut must run before any presenter call
            // because those fields are unset until then.
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            // Initial all need data
            sharePresenter.Init();
            // Order matters: sharePresenter is initialised before its dishColor is handed to the
            // background and sushi presenters, and all belt-related presenters get the same
            // beltCount.
            resultPresenter.Init();
            backgroundPresenter.Init(dataModel.beltCount, sharePresenter.dishColor);
            sushiPresenter.Init(dataModel.beltCount, sharePresenter.dishColor);
            beltPresenter.Init(dataModel.beltCount);

            // Background prefabs are set up only when none is current, so a repeated Init keeps
            // the existing background.
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                // Setup background
                backgroundPresenter.SetupBackground(background);
            }

            // Resets per-game state, so a restart that runs Init again begins with a full belt
            // fill, a stopped belt and no pending end data.
            questionStarted = false;
            currentBeltSpeed = 0;
            backgroundPresenter.ParticlesActive(false);
            receivedGameEndDataFromApp = false;
            endData = null;

            inputEnableList = new List<InputGroupType>();

            startQuestionTimer = false;
            questionTimer = 0;
            questionEndTime = 0;
            timeLimit = 0;

            // AssignEvents removes before adding, so calling Init again on restart leaves exactly
            // one handler on each event instead of stacking duplicates.
            AssignEvents();

            // setup common UI
            SetupCommonUI();

            yield return null;

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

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

        private void AssignEvents()
        {
            // game Event
            sushiPresenter.onSushiClicked.RemoveAllListeners();
            // Taps and belt exits both end in AnswerCheck, through SushiClicked and
            // SushiReachedEnd respectively.
            sushiPresenter.onSushiClicked.AddListener(SushiClicked);

            sushiPresenter.onSushiReachEnd.RemoveAllListeners();
            sushiPresenter.onSushiReachEnd.AddListener(SushiReachedEnd);

            resultPresenter.onScreenClicked.RemoveAllListeners();
            resultPresenter.onScreenClicked.AddListener(ScreenClicked);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            // Any pointer down on the game or UI canvas is logged as an invalid input, together
            // with its world position.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);

            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            // gameEnd Event
            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        private void SetupCommonUI()
        {
            // setup HUD
            HUDDataClass hudData = new HUDDataClass();
            // The HUD starts at question 0 with no score; totalQuestion is the number of correct
            // taps a stage needs, and QuestionEnd advances the counter with UpdateCurrentQuestion.
            hudData.hudType = HUDTypeName.Type1;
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


            //setup pause
            PauseMenuDataClass data = new PauseMenuDataClass();
            data.chineseName = dataModel.gameChineseName;
            data.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            data.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            // Both recap buttons route to handlers that act only while commonUI input is enabled.
            data.recapToMenuAction = QuickRecapBackToMenu;
            data.recapToGameAction = QuickRecapBackToGame;

            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);

            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);
            GameGM.instance.commonUI.SetupCommonUI(hudData, data);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The start-2 path plays its own transition with a 0.5 s wait and starts no BGM; the
            // normal path starts the BGM and the start animation and waits 1 s for the popup.
            if (startFromStart2)
            {
                // Play Start Transition Anim
                backgroundPresenter.PlayStart2Anim();

                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                // play opening bgm
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                // Play Start NormalAnim
                backgroundPresenter.PlayStartAnim();

                //wait a while for the popup to fully play
                yield return new WaitForSeconds(1f);

            }

            // Show popup about current game target is here.

            //normal modes will only come out here
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                // In training mode the score target popup appears only when progress is 0; any
                // other engine always shows the level-up target popup.
                if (dataModel.currentTrainingProgress.progress == 0)
                    yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.scoreTarget));
            }
            else
            {
                yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            }

            // Show 3 2 1
            GameGM.instance.commonUI.Show321();
            // The 3-2-1 listener is replaced so only this callback runs at the end of the count;
            // record creation, the game timer and the first QuestionSetup all start here, not when
            // GameStart returns.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                // Record create
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
                // start game timer
                GameGM.instance.StartGameTimer();

                //get the tile after start game is display.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                recordModel.SaveStartGameTime(dataModel.gameStartTime);

                backgroundPresenter.ParticlesActive(true);

                // Let background can show logo
                GameGM.instance.GameStartEnd();
                // The belt argument -1 is never read: questionStarted is false here, so
                // QuestionSetup takes the full-fill branch, and stageUpdate true resets stage
                // scores and records the stage start.
                StartCoroutine(QuestionSetup(-1, true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // The lambda flips this local flag when the popup ends; WaitUntil checks it each
            // frame, and a further 0.5 s pause follows before returning.
            bool ended = false;

            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                ended = true;
            });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);

            yield return new WaitUntil(() =>
            {
                return ended;
            });

            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator QuestionSetup(int BeltNum, Boolean stageUpdate = false)
        {
            // QuestionVarReset must precede the pool work, because it recreates sushiToCreate and
            // listOfBeltPos and, on a stage's first setup, the pools that TypePoolDeclaration
            // fills.
            yield return StartCoroutine(base.QuestionSetup());

            // Init game logic data
            QuestionVarReset();

            List<SushiAttr> tempAttrs = new List<SushiAttr>();

            if (stageUpdate)
            {
                // Runs only when a stage begins (GameStart or the end of a previous stage),
                // clearing the stage score and its accumulated limit before the stage start is
                // recorded.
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
                // Replacement path: one sushi is drawn from reservePool and queued for BeltNum,
                // the belt whose sushi just left or was taken.
                DeclareSingleSushiDetail(BeltNum);
            }

            // Started without waiting, so QuestionSetup's caller continues while belts fill and
            // the speed ramp runs.
            StartCoroutine(QuestionStart());
        }

        //reset every stage, because timing problem
        private void StageVarReset()
        {
            // Cleared per stage so ScoreCalculation's CalculateMaxStageScore accumulates each
            // stage's limit from zero.
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        //reset everytime a question is regenerated
        // Question SHOULD NOT clean the listOfBeltPos
        private void QuestionVarReset()
        {
            // Example: with typeNum 6 the reserve holds 12 sushi; three belts of 4 use all 12,
            // each unclicked exit goes to usedPool, and the first replacement requested after the
            // reserve hits 0 turns usedPool into the new reservePool.
            listOfBeltPos = new List<int>();
            sushiToCreate = new List<SushiAttr>();
            // If is a new question, we basically re-declare everything
            if (questionStarted)
            {
                // clean all values for this round only
                // if the reserve pool is not empty, then there is no need to empty the usedpool for next round
                if (reservePool.Count == 0)
                {
                    reservePool = new List<SushiAttr>(usedPool);
                    usedPool = new List<SushiAttr>();
                }
            }
            else
            {
                // Stage start: sushi ids, stage scores, combo and all pools restart here, so
                // selectedPool is empty and repeats are judged within one stage only.
                sushiIndex = 0;
                // clear data values ONCE only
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
            yield return StartCoroutine(base.QuestionStart());

            // The first question of a stage enables game and HUD input, records the question
            // start, and sets lastClickTime so the first tapInterval counts from the stage start.
            if (!questionStarted)
            {
                EnableInput(InputGroupType.game);
                EnableInput(InputGroupType.hud);

                // Save
                recordModel.CreateStartQuestionData(dataModel.currentStage, 0, GameGM.instance.GetScaledGameTime());

                lastClickTime = GameGM.instance.GetScaledGameTime();
            }

            // create the Sushi
            CreateSushi();

            // questionStarted is set only after CreateSushi, because CreateSushi uses it to choose
            // the full fill over the single replacement.
            if (!questionStarted)
            {
                questionStarted = true;

                // Active Dish
                if (dataModel.currentStage > 0)
                {
                    // From the second stage on, the dish is hidden, the previous result page fades
                    // out and the colours change; SushiReachDish shows the dish again when the
                    // first correct sushi lands.
                    backgroundPresenter.ActiveDish(false);
                    resultPresenter.FadeOutAnim();
                    backgroundPresenter.ColorSetup(dataModel.currentStage);
                    yield return new WaitForSeconds(0.5f);
                    StartCoroutine(backgroundPresenter.ChangeBGColor(dataModel.currentStage));
                }

                // Set the belt speed
                currentBeltSpeed = 5f;
                // Belts run at speed 5 for 1.7 s of scaled time to bring the new sushi in quickly,
                // then drop to 1.
                sushiPresenter.SpeedControl(currentBeltSpeed);

                // Wait a while to get normal speed
                yield return new WaitForSeconds(1.7f);
                // The normal speed is only stored here; the SpeedControl call after this block
                // applies it.
                currentBeltSpeed = 1f;
            }

            // Also runs after every replacement, once the new sushi exists, so it moves at the
            // current belt speed.
            sushiPresenter.SpeedControl(currentBeltSpeed);
        }

        private void TypePoolDeclaration()
        {
            // Example: maxGroup 5 and groupCount 3 remove two random groups; with
            // maxNumberInAGroup 4 and indexCount 2, each group keeps two random indexes, giving 6
            // attrs before typeNum trims the list.
            List<int> listOfType = new List<int>();
            for (int i = 0; i < dataModel.maxGroup; i++)
            {
                listOfType.Add(i);
            }

            // need to change the group
            while (listOfType.Count > dataModel.groupCount)
            {
                listOfType.Remove(HelperFunctions.ChooseRandomly(listOfType));
            }

            for (int i = 0; i < listOfType.Count; i++)
            {
                List<int> listOfindex = new List<int>();
                for (int j = 0; j < dataModel.maxNumberInAGroup; j++)
                {
                    listOfindex.Add(j);
                }
                // needto change the indexcount
                while (listOfindex.Count > dataModel.indexCount)
                {
                    listOfindex.Remove(HelperFunctions.ChooseRandomly(listOfindex));
                }

                foreach (var item2 in listOfindex)
                {
                    reservePool.Add(new SushiAttr(i, item2));
                }
            }

            // Random attrs are dropped until at most typeNum remain.
            while (reservePool.Count > dataModel.typeNum)
            {
                reservePool.Remove(HelperFunctions.ChooseRandomly(reservePool));
            }

            // Every remaining attr is appended once more from a copy, so each type sits in the
            // pool twice; this is what lets a second copy of a tapped type appear and be tapped
            // wrongly.
            List<SushiAttr> newList = new List<SushiAttr>(reservePool);
            foreach (var item3 in newList)
            {
                reservePool.Add(item3);
            }
        }

        private void DeclareInitializeSushiDetail(int amtToGen, int amtOfBelt)
        {
            // number of Sushi to use per round

            // Grab All Sushis to work with
            for (int i = 0; i < amtOfBelt; i++)
            {
                // Example: beltCount 3 and startSushi 4 draw 12 sushi without replacement, giving
                // listOfBeltPos [0,0,0,0,1,1,1,1,2,2,2,2], so reservePool needs at least beltCount
                // × startSushi entries.
                for (int j = 0; j < amtToGen; j++)
                {
                    // Grabbing 20 Random sushi
                    SushiAttr tempSushi = HelperFunctions.ChooseRandomly(reservePool);
                    // create the sushi on the belt
                    listOfBeltPos.Add(i);
                    // Remove the sushi
                    reservePool.Remove(tempSushi);
                    // Add sushi into queue
                    sushiToCreate.Add(tempSushi);
                }
            }
        }

        //use to declare the sushi for others belt
        private void DeclareSingleSushiDetail(int BeltNumber)
        {
            // Grabbing 20 Random sushi
            SushiAttr tempSushi = HelperFunctions.ChooseRandomly(reservePool);
            // Remove the sushi
            reservePool.Remove(tempSushi);
            // Add sushi into queue
            sushiToCreate.Add(tempSushi);
            // create the sushi on the belt
            listOfBeltPos.Add(BeltNumber);
        }

        private void CreateSushi()
        {
            // Only the ones are not empty
            // Check each Sushi
            if (!questionStarted)
            {
                // For the first fill, a belt's sushi are queued next to each other, so after the
                // first one each sushi is chained from the one created just before it on the same
                // belt.
                for (int i = 0; i < sushiToCreate.Count; i++)
                {
                    // Get beltNumber
                    int beltNumber = listOfBeltPos[i];
                    // Get the sushi type
                    SushiAttr temp = sushiToCreate[i];
                    // Check if is a selected sushi or not
                    bool selectedOrNot = !selectedPool.Contains(temp);
                    // If sushi count if 0, need particular set up
                    if (sushiPresenter.allSushisInBelt[beltNumber].Count == 0)
                    {
                        // The first sushi on an empty belt is placed at the anchored position of
                        // that belt's start marker; the start, end and time values give its path.
                        sushiPresenter.CreateSushi(sushiIndex, dataModel.currentStage, beltNumber, temp, beltPresenter.listOfUsingBelts[beltNumber].startPos.GetComponent<RectTransform>().anchoredPosition,
                                                   beltPresenter.listOfUsingBelts[beltNumber].parentForSushi, beltPresenter.listOfUsingBelts[beltNumber].startPos.position, beltPresenter.listOfUsingBelts[beltNumber].endPos.position, beltPresenter.listOfUsingBelts[beltNumber].time);
                        Debug.Log("start pos for the belt: " + beltPresenter.listOfUsingBelts[beltNumber].startPos.GetComponent<RectTransform>().anchoredPosition.ToString());
                    }
                    else
                    {
                        int previousSushi = sushiPresenter.allSushisInBelt[beltNumber].Count;
                        // Later sushi on the same belt start from the last sushi's anchored
                        // position.
                        Vector2 posToSetup = sushiPresenter.allSushisInBelt[beltNumber][previousSushi - 1].GetComponent<RectTransform>().anchoredPosition;
                        // Subtracting the negated displacement adds it: last sushi at x = -300
                        // with displacement 120 gives x = -180.
                        posToSetup.x -= -beltPresenter.listOfUsingBelts[beltNumber].displacement;
                        sushiPresenter.CreateSushi(sushiIndex, dataModel.currentStage, beltNumber, temp, posToSetup,
                                                   beltPresenter.listOfUsingBelts[beltNumber].parentForSushi, beltPresenter.listOfUsingBelts[beltNumber].startPos.position, beltPresenter.listOfUsingBelts[beltNumber].endPos.position, beltPresenter.listOfUsingBelts[beltNumber].time);
                    }

                    // Save
                    SushiAttrRecord sushiTemp = new SushiAttrRecord(sushiIndex, beltNumber, sushiPresenter.TypeReturn(temp.typeId, temp.numberId));
                    // selectedOrNot is true when the attr is not yet in selectedPool; the details
                    // are saved under the current sushiIndex before it advances.
                    recordModel.SaveSushiDetails(selectedOrNot, dataModel.currentStage, dataModel.currentDataQ, sushiIndex, sushiTemp);
                    sushiIndex++;
                }
            }
            else
            {
                // Replacement path: QuestionVarReset left exactly one queued sushi, which is
                // appended one displacement behind the last sushi on its belt.
                int beltNumber = listOfBeltPos[0];
                SushiAttr temp = sushiToCreate[0];
                bool selectedOrNot = !selectedPool.Contains(temp);
                int previousSushi = sushiPresenter.allSushisInBelt[beltNumber].Count;
                Vector3 posToSetup = sushiPresenter.allSushisInBelt[beltNumber][previousSushi - 1].GetComponent<RectTransform>().anchoredPosition;
                posToSetup.x -= -beltPresenter.listOfUsingBelts[beltNumber].displacement;
                sushiPresenter.CreateSushi(sushiIndex, dataModel.currentStage, beltNumber, temp, posToSetup,
                                           beltPresenter.listOfUsingBelts[beltNumber].parentForSushi, beltPresenter.listOfUsingBelts[beltNumber].startPos.position, beltPresenter.listOfUsingBelts[beltNumber].endPos.position, beltPresenter.listOfUsingBelts[beltNumber].time);
                // Save
                SushiAttrRecord sushiTemp = new SushiAttrRecord(sushiIndex, beltNumber, sushiPresenter.TypeReturn(temp.typeId, temp.numberId));
                recordModel.SaveSushiDetails(selectedOrNot, dataModel.currentStage, dataModel.currentDataQ, sushiIndex, sushiTemp);
                sushiIndex++;
            }
        }

        private IEnumerator QuestionGenerate(int totalFishGroup, int expectedConnectionPoints)
        {
            yield return null;
        }

        private void InstantiateQuestion()
        {
        }

        /// <summary>
        /// Marking the view as clicked after the first check makes further taps on the same sushi
        /// view do nothing.
        /// </summary>
        private void SushiClicked(SushiView sv, int beltNum, Vector3 pos)
        {
            if (!sv.clicked)
            {
                AnswerCheck(sv, beltNum, true, false, pos);
                sv.clicked = true;
            }
        }

        /// <summary>
        /// A sushi leaving its belt is passed on with reached set, which gives a null outcome.
        /// </summary>
        private void SushiReachedEnd(SushiView sv, int beltNum)
        {
            AnswerCheck(sv, beltNum, false, true);
        }

        private void SushiReachDish()
        {
            // Hooked only to the first correct sushi of a stage, so the dish appears when that
            // sushi arrives.
            backgroundPresenter.ActiveDish(true);
        }

        //for cheat
        private void CheatAnswerCheck(SushiView sv, int beltNum, bool clicked, bool reached, Vector3? inGamePos = null)
        {
            // Debug variant: a repeated attr also scores as correct, and belt exits are handled
            // only while game input is on.
            if(CheckInputEnabled(InputGroupType.game))
            {
                bool? isCorrect = null;

                if (clicked)
                {
                    float curTime=GameGM.instance.GetScaledGameTime();
                    float tapInterval = curTime - lastClickTime;
                    lastClickTime = curTime;
                    // Check if the same sushi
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
                    recordModel.SaveClick(dataModel.currentStage, dataModel.currentDataQ, isCorrect, curTime,
                        tapInterval, sv.sushiIndex, Camera.main.ScreenToWorldPoint(inGamePos.Value));
                    ScoreCalculation(isCorrect, sv.sushiIndex);
                }
                StartCoroutine(QuestionEnd(sv, isCorrect, beltNum));
            }
        }

        private void AnswerCheck(SushiView sv, int beltNum, bool clicked, bool reached, Vector3? inGamePos = null)
        //this function triggered if successes regardless of clicked or reached
        {
            // Null means the sushi left unclicked; true is a first tap on an attr this stage,
            // false a repeat.
            bool? isCorrect = null;

            // Taps count only while game input is enabled; a belt exit is still processed when
            // input is off, so that sushi is recycled and replaced.
            if (CheckInputEnabled(InputGroupType.game))
            {
                // If Sushi is clicked
                if (clicked)
                {
                    float curTime = GameGM.instance.GetScaledGameTime();
                    float tapInterval = curTime - lastClickTime;
                    lastClickTime = curTime;

                    // Check if the same sushi
                    if (!selectedPool.Contains(sv.attr))
                    {
                        // Count == 1 marks the first correct sushi of the stage, the only one
                        // given the dish-arrival listener.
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
                        // A repeated attr is still added, so ShowResultPage can list it and colour
                        // it as the wrong dish.
                        selectedPool.Add(sv.attr);
                        isCorrect = false;
                    }

                    // inGamePos is always supplied on the tap path through SushiClicked, and its
                    // screen point is stored as a world position.
                    recordModel.SaveClick(dataModel.currentStage, dataModel.currentDataQ, isCorrect, curTime,
                        tapInterval, sv.sushiIndex, Camera.main.ScreenToWorldPoint(inGamePos.Value));
                    // Scoring runs before QuestionEnd starts, so the combo is already updated when
                    // QuestionEnd picks the correct-sound index.
                    ScoreCalculation(isCorrect, sv.sushiIndex);
                }
                else if (reached)
                {
                    // Only Reach End
                    isCorrect = null;
                }
                // Exactly one QuestionEnd is started per accepted tap or exit.
                StartCoroutine(QuestionEnd(sv, isCorrect, beltNum));
            }
            else if (reached)
            {
                isCorrect = null;

                // Nothing happened
                StartCoroutine(QuestionEnd(sv, isCorrect, beltNum));
            }
        }

        //for button
        private IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(base.CheckAnswer());
        }

        private void TimesUp()
        {
        }

        // dataQ end will do all this things regardless pass or fail
        // but when it is day end, this will not run
        private IEnumerator QuestionEnd(SushiView sv, bool? isCorrect, int beltNum)
        {
            // Comparing the nullable outcome with isTrue is false for null, which sends an
            // unclicked exit to the final else branch.
            bool isTrue = true;
            yield return StartCoroutine(base.QuestionEnd());
            bool isCurrentSectionEnd = false;
            //save the end question data
            // This function contains is attempt number to get the Qns number
            recordModel.SaveSushiDisappear(dataModel.currentStage, dataModel.currentDataQ, sv.sushiIndex, isCorrect);

            if (isCorrect == false)
            {
                // A repeated tap ends the stage at once.
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                isCurrentSectionEnd = true;
            }
            else if (isCorrect == isTrue)
            {
                // The sound index follows the combo: the first correct tap in a row uses index 0.
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, dataModel.combo - 1);
                dataModel.correctSushiClicked++;
                dataModel.totalCorrectSushiClicked++;
                GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.correctSushiClicked);

                // The sushi is reparented to the dish container before it is moved to the dish
                // over 0.5 s.
                sv.transform.SetParent(backgroundPresenter.dishContainer.transform);
                sushiPresenter.MoveToDish(sv, backgroundPresenter.dish.transform.position, 0.5f);

                // Start next round fish level up If end round is not reached
                if (dataModel.correctSushiClicked < dataModel.totalQuestion)
                {
                    // Example: with totalQuestion 6, taps one to five each request a replacement
                    // on the same belt, and the sixth ends the stage.
                    StartCoroutine(QuestionSetup(beltNum));
                }
                else
                {
                    isCurrentSectionEnd = true;
                }
            }
            else
            {
                // An unclicked exit returns its attr to usedPool for reuse once the reserve
                // empties, destroys the view and requests a replacement on the same belt.
                usedPool.Add(sv.attr); //reference to wrong one may be add to pool again
                // Use ViewController to Manage instantiate/destory gameObject 
                sushiPresenter.DestroyOneSushi(sv, beltNum);

                base.StartCoroutine(QuestionSetup(beltNum));
            }

            if (!isCurrentSectionEnd)
            {
                // The view leaves the belt list only while the stage goes on; at stage end all
                // remaining views are destroyed by MainSceneClear.
                sushiPresenter.allSushisInBelt[beltNum].Remove(sv);
            }

            // Check End
            if (isCurrentSectionEnd)
            {
                // disable input, and stop belt
                DisableInput(InputGroupType.game);
                // Input off and belts stopped, including this sushi, so nothing else is scored
                // while the stage closes.
                DisableInput(InputGroupType.hud);
                sushiPresenter.SpeedControl(0);
                sv.SpeedSetup(0);
                // Check accuracy of correct / wrong sushi clicked, for report save data
                bool isCorrectOrNot;
                // Only a repeated tap counts as failure; reaching totalQuestion counts as success.
                if (isCorrect == false)
                {
                    sv.WrongAnim();
                    isCorrectOrNot = false;
                }
                else
                {
                    isCorrectOrNot = true;
                }

                foreach (var belt in sushiPresenter.allSushisInBelt)
                {
                    foreach (var sushi in belt)
                    {
                        // Every other sushi still on a belt is recorded as having disappeared with
                        // no outcome.
                        if (sushi != sv) recordModel.SaveSushiDisappear(dataModel.currentStage, dataModel.currentDataQ, sushi.sushiIndex, null);
                    }
                }

                recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentDataQ,
                    GameGM.instance.GetScaledGameTime());
                // Stores the stage accuracy, for example 4 correct of 6 needed gives about 0.667.
                recordModel.SaveEndQuestionRecordRemainData(dataModel.currentStage, dataModel.currentDataQ, isCorrectOrNot,
                    dataModel.beltCount,(float)dataModel.correctSushiClicked/(float)dataModel.totalQuestion);
                //wait to throw sushi to dish
                yield return new WaitForSeconds(2f);
                //wait the correct anim to finish
                if (isCorrect == isTrue)
                {
                    StartCoroutine(backgroundPresenter.WinParticle());
                    
                }
                // Waits on the result page, which returns only after the player taps to close it.
                yield return StartCoroutine(ShowResultPage(isCorrectOrNot, sv));

                // save whole stage data
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetScaledGameTime());

                // Clean Main View
                MainSceneClear();

                //level up here, change X for each stage
                dataModel.currentStage++;

                //to Make all belt start anew
                questionStarted = false;

                // generate next stage if exist
                if (dataModel.currentStage < dataModel.totalStage)
                {
                    // currentStage has already advanced; the argument passed as a belt number is
                    // ignored, because questionStarted is false and the full fill runs.
                    GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentDataQ);
                    StartCoroutine(QuestionSetup(dataModel.currentDataQ, true));
                }
                else
                {
                    // Passing the last stage finishes the game through GameEnd with the complete
                    // state.
                    GameEnd(GameCommonUI.GameEndState.complete);
                }
            }
        }

        private void ScreenClicked()
        {
            // Only taps made while game input is enabled count; ShowResultPage turns that input on
            // after its fade-in.
            if (inputEnableList.Contains(InputGroupType.game))
            {
                screenIsClick = true;
            }
        }

        //trigger when all sushi leave each belt
        private IEnumerator ShowResultPage(bool isCorrect, SushiView lastSushi)
        {
            // The result page is refreshed first, then the views for every attr in selectedPool
            // are fetched and shown one by one.
            ResultSceneClear();
            List<SushiView> selectedSushi = sushiPresenter.ReturnSushi(selectedPool);

            // Show Result Page
            resultPresenter.SetAnswerText(
                dataModel.totalQuestion,
                dataModel.correctSushiClicked
            );

            // Show Result Page
            yield return StartCoroutine(resultPresenter.FadeInAnim());

            EnableInput(InputGroupType.game);
            resultPresenter.CanSkip();

            // Setup Control
            if (isCorrect == false)
            {
                // On failure the page also gets the wrong-dish setup for the sushi that ended the
                // stage.
                resultPresenter.WrongDishSetup(lastSushi);
            }

            foreach (SushiView sv in selectedSushi)
            {
                Color dishColor;
                if (!isCorrect)
                {
                    // On failure the sushi sharing the last tapped attr gets dishColor[2] and the
                    // incorrect sound; every other sushi gets the colour for the current stage,
                    // which has not yet advanced.
                    if (sv.attr == lastSushi.attr)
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
                // result only Show Selected Sushi

                if (!screenIsClick)
                {
                    // Without a tap each sushi is revealed 0.25 s apart; after a tap the rest
                    // appear at once with no delay.
                    resultPresenter.ShowSushi(sv, dishColor);

                    yield return new WaitForSeconds(0.25f);
                }
                else
                {
                    resultPresenter.ShowImmediateSushi(sv, dishColor);
                }


            }

            // The flag is cleared before waiting, so the tap that skipped the reveal does not also
            // close the page.
            screenIsClick = false;
            while (!screenIsClick)
            {
                yield return null;
            }
            // Game input goes back off before the stage-end flow continues in QuestionEnd.
            DisableInput(InputGroupType.game);

            resultPresenter.OffButton();
            screenIsClick = false;
        }


        //This is clear object for the next day or dataQ
        private void SceneClear()
        {
            // Clears both the result page and every sushi on the belts.
            ResultSceneClear();
            MainSceneClear();
        }

        // This is clear object for the next stage
        private void ResultSceneClear()
        {
            // Reset ResultView
            resultPresenter.RefreshScene();
        }

        // This is clear object for the next question
        private void MainSceneClear()
        {
            sushiPresenter.DestroyAllSushi();
        }

        public void IdleCheckerForcedFinish()
        {
            // Ends with the idle-overtime state, which _GameEnd treats as not reportable.
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }

        private void GameEnd(GameCommonUI.GameEndState state)
        {
            // Stopping all coroutines halts any stage or question flow still running, for example
            // when the idle check forces the end mid-stage, before the end sequence starts.
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        private IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;

            // Example: starting at level 5, a score at or above twoStarScore gives 6, a score
            // below oneStarScore gives 4, and anything between keeps 5; results stay within 1..30.
            int startLevel = dataModel.currentLevel;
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

            // determine stars
            int starNum = DetermineStarNum(dataModel.currentScore);

            // alien doesn't do report
            bool activeRecord = (state == GameCommonUI.GameEndState.idleOvertime ||
                state == GameCommonUI.GameEndState.none) ? false : true;

            // activeRecord is false for the idle-overtime and none states and true for every other
            // state.
            recordModel.SaveEndGameResult(starNum, activeRecord, endLevel);

            // save end game record
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());

            // Total play time is the scaled game timer value when the game ends, used for the
            // second stat and the result text.
            float totalGameTime = GameGM.instance.GetScaledGameTime();

            // save stats report content
            dataModel.stats[0].value = (dataModel.totalCorrectSushiClicked).ToString();
            // The first two stats entries hold the total correct taps and the play time, so stats
            // needs at least two entries.
            dataModel.stats[1].value = totalGameTime.ToString();

            recordModel.SaveStats(dataModel.stats);

            // Background plays end anim
            if (state == GameCommonUI.GameEndState.complete)
            {
                // A completed game plays the result end animation and returns the background
                // colour to stage 0; any other end state plays the pause animation and slides the
                // HUD out.
                resultPresenter.ResultEndAnim();
                StartCoroutine(backgroundPresenter.ChangeBGColor(0));
                yield return new WaitForSeconds(1);

                backgroundPresenter.PlayEndAnim();

                // Wait the Anim
                yield return new WaitForSeconds(1f);
            }
            else
            {
                backgroundPresenter.PlayPauseAnim();

                GameGM.instance.commonUI.hud.PlayHUDAnim("out");

                yield return new WaitForSeconds(1f);
            }

            // Clean the Scene
            SceneClear();

            // Popup different ending feedback
            if (onGameEnd != null)
            {
                onGameEnd.Invoke();
            }

            // The listener is attached before the popup is called, so the shown signal cannot fire
            // before anything is listening.
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() =>
            {
                gameEndStateShown = true;
            });
            GameGM.instance.commonUI.CallGameEndStatePopup(state);
            yield return new WaitUntil(() =>
            {
                return gameEndStateShown;
            });

            // FM: after popup shows up, do saving
            if (onRecordReady != null)
            {
                // Signals that the record can be saved; the app's reply comes back through
                // onGameEndDataFromAppToGame.
                onRecordReady.Invoke();
            }


            // Wait for data to be received
            yield return new WaitUntil(() =>
            {
                return receivedGameEndDataFromApp;
            });

            // close gameEndStatePopup
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() =>
            {
                gameEndStateClosed = true;
            });
            // The end-state popup is closed only after the app data has arrived, and the result
            // view waits for its close signal.
            GameGM.instance.commonUI.CloseGameEndStatePopup();
            yield return new WaitUntil(() =>
            {
                return gameEndStateClosed;
            });

            // Show Result
            ResultMenuDataClass data = new ResultMenuDataClass();
            data.engineType = GameController.GameEngine.normal;
            data.chineseName = dataModel.gameChineseName;
            data.startLevel = startLevel;
            data.endLevel = endLevel;
            data.targetScore = dataModel.targetScore.ToString();
            data.score = dataModel.currentScore.ToString();
            // Only a score strictly above the best counts as a new high score; an equal score does
            // not.
            if (dataModel.currentScore > dataModel.highestSelfScore)
            {
                data.isNewHighScore = true;
            }
            else
            {
                data.isNewHighScore = false;
            }

            Color tempColor = new Color();
            // The scope colour is looked up by gameScope in commonUI's colour code table and
            // parsed from its HTML string.
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);

            data.scopeColor = (Color32)tempColor;

            string[] statTitle = new string[2];
            string[] statContent = new string[2];

            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = dataModel.stats[1].type;

            // Example: 14 correct taps over 3 stages of 6 gives "14/18" followed by the stat unit.
            statContent[0] = dataModel.totalCorrectSushiClicked.ToString() + "/" +
                ((dataModel.totalQuestion * dataModel.totalStage)).ToString() +
                dataModel.stats[0].unit;
            // Times under 60 s keep two decimals, so 45.678 becomes 45.68 s; longer times are
            // floored and split into minutes and seconds, so 135.4 becomes 2 min 15 s.
            statContent[1] = totalGameTime < 60 ?
                totalGameTime.ToString("F2") + "秒" :
                (Mathf.FloorToInt(totalGameTime) / 60).ToString() + "分" + (Mathf.FloorToInt(totalGameTime) % 60).ToString() + "秒";

            data.infoStatTitle = statTitle;
            data.infoStatContent = statContent;
            data.btnLeftAction = ResultViewRestartGame;
            data.btnRightAction = ResultViewExitEngine;

            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);
            GameGM.instance.commonUI.ResultViewSetup(data);

            SetupLineChart();

            // play game end result anim
            if (resultViewAnim != null)
            {
                resultViewAnim = null;
            }
            // The animation is stored before it starts so the result buttons can stop it later.
            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);

            yield return new WaitForSeconds(2f);

            // Result buttons and dragging respond only after this 2 s delay, when commonUI input
            // is enabled.
            EnableInput(InputGroupType.commonUI);
        }

        private void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            // show Result
            endData = trainingData;
            // Stores the app data and releases the wait in _GameEnd.
            receivedGameEndDataFromApp = true;
        }

        private void SetupLineChart()
        {
            List<float> scores = new List<float>();
            List<Vector2> reactionTime = new List<Vector2>();
            List<bool> linePointKey = new List<bool>();

            // history level
            List<TrainingGameRecord> data = endData.lastTrainings;

            if (data != null)
            {
                // Always ten points: with 3 past records, seven zero points flagged false come
                // first, then records 2, 1 and 0; with 12 records no padding is added and records
                // 9 down to 0 are used.
                float num = Mathf.Clamp(10 - data.Count, 0, 10);
                for (int i = 0; i < num; i++)
                {
                    scores.Add(0);
                    linePointKey.Add(false);
                }

                for (int i = Mathf.Clamp(data.Count, 0, 10) - 1; i >= 0; i--)
                {
                    // Each past mark is divided by the best score and clamped to 0..1, so a mark
                    // of 150 against a best of 200 plots at 0.75.
                    scores.Add(Mathf.Clamp01((float)data[i].marks.Value / dataModel.highestSelfScore));
                    linePointKey.Add(true);
                }

            }

            // Set Line Chart
            GameGM.instance.commonUI.SetupLineChart(scores, reactionTime, linePointKey, (dataModel.highestSelfScore).ToString());
        }

        private void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                // Dragging passes through to the result view only while commonUI input is enabled.
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }
        }

        private void ResultViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                // Acts only while commonUI input is on; the coroutine then disables it so a second
                // press is ignored.
                OnRestart();
                StartCoroutine(_ResultViewRestartGame());
            }
        }

        private IEnumerator _ResultViewRestartGame()
        {
            DisableInput(InputGroupType.commonUI);
            // Stops the end-result animation so it does not keep driving the result view during
            // the restart transition.
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewRestartGame();

            // Gives the result view 0.8 s to play its restart transition before the engine restart
            // fires.
            yield return new WaitForSeconds(0.8f);

            if (onEngineRestart != null)
            {
                // The false flag marks a restart from the result view; the pause-menu restart
                // passes true.
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, false);
            }
        }

        //use to replay game UUID after the dataQ+stage end, will play next data
        public void ResultViewTestReplay()
        {
            // Same guard as the other result buttons, followed by OnRestart before the replay
            // starts.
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

            //need to wait 0.8f bcause need to finish hiding the results?!
            yield return new WaitForSeconds(0.8f);

            // Reinitialises GameGM in replay mode after the 0.8 s exit transition.
            GameGM.instance.Init(GameController.GameEngine.replay, null);
        }

        private void ResultViewExitEngine()
        {
            // Acts only while commonUI input is on, then hands off to the exit coroutine.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(_ResultViewExitEngine());
            }
        }

        private IEnumerator _ResultViewExitEngine()
        {
            DisableInput(InputGroupType.commonUI);
            // The result animation is stopped before the exit transition plays.
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(0.8f);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        private IEnumerator PlayGameEndResultAnim(int star)
        {
            // The result view shines for two or more stars.
            if(star >=2 )
            {
                GameGM.instance.commonUI.CanShine(true);
            }
            else
            {
                GameGM.instance.commonUI.CanShine(false);
            }
            // Shows the result view, waits 1 s, then plays the name, star, stat and detail
            // animations in order, each finishing before the next begins.
            GameGM.instance.commonUI.ShowResultView();
            yield return new WaitForSeconds(1f);

            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());

            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));

            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());

            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());

            yield return null;
        }

        private int DetermineStarNum(int currentScore)
        {
            // Example: with thresholds 100, 200 and 300, a score of 250 gives 2 stars and 99 gives
            // 0; a score equal to a threshold earns that star.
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
            return 0;
        }

        public void EnableInput(InputGroupType theType)
        {
            // Adding only when absent keeps each group in the list at most once.
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }

            if (theType == InputGroupType.hud)
            {
                // HUD enabling also makes the HUD interactable.
                HUDViewInputUpdate(true);
            }

            if (theType == InputGroupType.commonUI)
            {
                // commonUI enabling turns on the UI blocker's raycast blocking.
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        public void DisableInput(InputGroupType theType)
        {
            // Removing a group that is absent leaves the list unchanged, while the HUD and blocker
            // updates below still run.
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
            // A group is enabled exactly when it is in inputEnableList.
            if (inputEnableList.Contains(theType))
            {
                return true;
            }

            return false;
        }

        private void InvalidGameInputReceive(PointerEventData data)
        {
            // Stores the pointer-down as an invalid input with unscaled time and the pressed point
            // in world space.
            recordModel.SaveAssortedInput(
                dataModel.currentStage,
                dataModel.currentStage,
                AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(),
                Camera.main.ScreenToWorldPoint(data.pressPosition)
            );
        }

        private void InvalidUIInputReceive(PointerEventData data)
        {
            // Same record as for the game canvas, for pointer-downs on the UI canvas.
            recordModel.SaveAssortedInput(
                dataModel.currentStage,
                dataModel.currentStage,
                AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(),
                Camera.main.ScreenToWorldPoint(data.pressPosition)
            );
        }

        private void ScoreCalculation(bool? isCorrect, int sushiIndex)
        {
            bool isTrue = true;

            // The combo rises before the outcome is known; a wrong tap then resets it to 0.
            dataModel.combo += 1;

            // check current score
            int orgScore = 0;
            int plusScore = 0;
            int bonus = 0;

            // Example: baseScore 10, comboBaseBonus 5, comboPlusBonus 2, maxComboCount 5: combo 1
            // scores 10, combo 2 scores 15, combo 3 uses index 1 and scores 17, and combo 6 is
            // capped at index 3 and scores 21.
            int index = Mathf.Clamp(dataModel.combo - 2, 0, dataModel.maxComboCount - 2);

            switch (dataModel.combo)
            {
                case 1:
                    plusScore = dataModel.baseScore;
                    orgScore = dataModel.baseScore;
                    break;
                case 2:
                    bonus = dataModel.comboBaseBonus;
                    plusScore = dataModel.baseScore + bonus;
                    orgScore = dataModel.baseScore + bonus;
                    break;
                default:
                    bonus = dataModel.comboBaseBonus + dataModel.comboPlusBonus * index;
                    plusScore = dataModel.baseScore + bonus;
                    orgScore = dataModel.baseScore + bonus;
                    break;
            }

            if (isCorrect == isTrue)
            {
                // Show animation on HUD
                GameGM.instance.commonUI.hud.AddGameScore(plusScore);
            }
            else
            {
                // A wrong tap scores nothing and breaks the combo; orgScore keeps its computed
                // value for the records below.
                dataModel.combo = 0;
                plusScore = 0;
            }

            // FM: because not all Sushi need to be click
            //  so there is a Sushi that "right" will not have the records
            // and I don't want to do something too complicated
            // so I only adding up data when Sushi is clicked
            if (isCorrect != null)
            {
                // Adjust highest combo score
                if (dataModel.highestCombo < dataModel.combo)
                {
                    // The best combo is updated after any reset, so a wrong tap never raises it.
                    dataModel.highestCombo = dataModel.combo;
                }

                // Adjust Stage Score
                int tempOrgScore = CalculateMaxStageScore(orgScore);
                // The total and the stage score grow by plusScore, which is 0 for a wrong tap.
                dataModel.currentScore += plusScore;
                dataModel.currentStageScore += plusScore;

                // Save
                recordModel.SaveGameMarks(dataModel.currentScore);

                recordModel.SaveInputMarks(dataModel.currentStage, sushiIndex,
                    plusScore, dataModel.currentScore, orgScore);

                // The question detail stores orgScore only for a correct tap, and 0 otherwise.
                recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentDataQ,
                                     sushiIndex, plusScore, dataModel.currentScore, (isCorrect == isTrue) ? orgScore : 0);
                recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentStageScore,
                    dataModel.currentScore, dataModel.maxStageScore);
                recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentDataQ,
                    dataModel.currentStageScore, dataModel.currentScore, dataModel.maxStageScore);

            }

        }

        /// <summary>
        /// This function should be called when calculateing score for each correct sushi
        /// Not correct sushi count won't be add to it
        /// </summary>
        /// <returns>The max stage score.</returns>
        private int CalculateMaxStageScore(int scoreLimit)
        {
            // Each call adds the passed value to the stage's running limit and returns the new
            // total; StageVarReset sets it back to 0 for every stage.
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }

        private void StartQuestionTimer(float? questionTime = null)
        {
            if (questionTime == null)
            {
                // Example: at scaled time 12 with questionTime 8, the timer ends at 20 and its
                // full length is 8.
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

        private void QuestionTimerControl()
        {
            if (startQuestionTimer)
            {
                // Example: end time 20, now 17, limit 8 gives 3 s left and a HUD fraction of
                // 0.375; at or past 20 the clamp gives 0, which stops the timer and calls TimesUp.
                questionTimer = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, timeLimit);
                GameGM.instance.commonUI.hud.UpdateQuestionTimer(questionTimer / timeLimit);

                if (questionTimer <= 0)
                {
                    StopQuestionTimer();
                    TimesUp();
                }
            }
        }

        private void PauseGame()
        {
            // Pausing is allowed only while HUD input is on, so a second press or a press during
            // stage transitions is ignored.
            if (CheckInputEnabled(InputGroupType.hud))
            {
                // call engine
                OnPause();

                StopQuestionTimer();
                // Time scale 0 freezes scaled waits, so the resume, restart and exit coroutines
                // use real-time waits until the scale is restored.
                TimeScaleControl(0);

                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);

                // play pause anim
                backgroundPresenter.PlayPauseAnim();

                GameGM.instance.commonUI.hud.PlayHUDAnim("out");

                // Call Pause
                HUDDataClass hudData = new HUDDataClass();
                hudData.gameIcon = dataModel.gameIcon;
                hudData.currentScore = dataModel.currentScore;
                hudData.firstStarScore = dataModel.oneStarScore;
                hudData.secondStarScore = dataModel.twoStarScore;
                hudData.thirdStarScore = dataModel.threeStarScore;

                PauseMenuDataClass data = new PauseMenuDataClass();
                data.chineseName = dataModel.gameChineseName;
                data.scope = dataModel.gameScopeChinese;
                data.currentLevel = dataModel.currentLevel;
                // commonUI input turns on only when the pause page finishes coming in, so its
                // buttons cannot act mid-animation.
                data.pageInEndAction = () =>
                {
                    EnableInput(InputGroupType.commonUI);
                };
                data.resumeAction = ResumeGame;
                data.restartAction = PauseViewRestartGame;
                data.exitAction = PauseMenuExitEngine;
                data.quickRecapAction = QuickRecap;

                GameGM.instance.ShowPauseMenu(hudData, data);
            }
        }

        private void ResumeGame()
        {
            // The guard plus the immediate disable make the resume run once per press.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                //call engine
                OnResume();

                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame());
            }
        }

        private IEnumerator _ResumeGame()
        {

            bool after321Count = false;

            GameGM.instance.PauseMenuResumeGame();

            // A real-time wait is needed because the time scale is still 0 at this point.
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();

            yield return new WaitUntil(() =>
            {
                return after321Count;
            });

            // play resume bg anim
            backgroundPresenter.PlayResumeAnim();

            // Start game UI Input
            TimeScaleControl(1);
            // Time scale goes back to 1 before this, so the scaled 0.5 s wait below progresses,
            // and game input returns before HUD input.
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);

            yield return new WaitForSeconds(0.5f);

            // Start HUD
            EnableInput(InputGroupType.hud);
        }

        private void PauseViewRestartGame()
        {
            // commonUI input is dropped at once so the restart runs once per press.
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

            //Record previous game duration status
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.PauseMenuRestartGame();
            // A real-time wait, because the game is still paused.
            yield return new WaitForSecondsRealtime(0.5f);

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

            // GameReset clears every sushi and the result page and stops the engine's coroutines
            // before the engine restart is invoked.
            GameReset();

            if (onEngineRestart != null)
            {
                TimeScaleControl(1);
                // Time scale is restored before the restart event so the restarted game is not
                // frozen; the true flag marks a restart from the pause menu.
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
            }
        }

        private void GameReset()
        {
            Debug.Log("Reset Game");

            // Clears the scene before stopping coroutines, so no sushi or result view is left from
            // the interrupted stage.
            SceneClear();

            StopAllCoroutines();

            // engine restart call back flow is back to ... prepare game with predefine setting and count down.
        }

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
            // Plays the pause-menu exit, waits 0.5 s in real time, and restores the time scale
            // before raising onEngineExit.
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
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnQuickRecap();

                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecap());
            }
        }

        private IEnumerator _QuickRecap()
        {
            // commonUI input is turned back on only when the quick recap reports, through this
            // callback, that it has finished opening.
            GameGM.instance.commonUI.ShowQuickRecap(() =>
            {
                EnableInput(InputGroupType.commonUI);
            });

            yield return null;
        }

        private void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                // Dragging is passed to the recap only while commonUI input is enabled.
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        private void QuickRecapBackToMenu()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                // Input stays off until the recap has returned to the menu and its callback runs.
                GameGM.instance.commonUI.QuickRecapBackToMenu(() =>
                {
                    EnableInput(InputGroupType.commonUI);
                });
            }
        }

        private void QuickRecapBackToGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                // Leaving the recap counts as a resume, so it follows the same 3-2-1 and input
                // restore sequence as ResumeGame.
                OnResume();

                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecapBackToGame());
            }
        }

        private IEnumerator _QuickRecapBackToGame()
        {
            bool after321Count = false;

            GameGM.instance.commonUI.QuickRecapBackToGame();

            // A real-time wait, because the game is still paused during the recap.
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();

            yield return new WaitUntil(() =>
            {
                return after321Count;
            });

            // play resume bg anim
            backgroundPresenter.PlayResumeAnim();

            // Start game UI Input
            TimeScaleControl(1);
            ResumeQuestionTimer();
            // Game input comes back right after the time scale is restored, and HUD input 0.5 s
            // later.
            EnableInput(InputGroupType.game);

            yield return new WaitForSeconds(0.5f);

            // Start HUD
            EnableInput(InputGroupType.hud);
        }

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
