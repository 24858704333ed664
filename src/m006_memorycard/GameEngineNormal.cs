/*
 * Runs one play session of a memory-card game: each question deals a grid of shuffled typed cards
 * plus fire cards, shows them face up until the screen is tapped, a wait passes or pause is
 * pressed, then scores the player's clicks as cards are revealed one by one. Control runs Init,
 * then GameStart, then a countdown, then QuestionSetup, QuestionStart and click handling in
 * AnswerCheck and _AnswerCheck, then QuestionEnd, which either loops to the next question or calls
 * GameEnd. Presenters and models come from GameGM.instance and are shared by all steps.
 * inputEnableList decides which input groups (game, hud, commonUI) may act, and handlers such as
 * AnswerCheck and PauseGame disable groups before starting their coroutine. At game end the engine
 * waits for the app to send result data through onGameEndDataFromAppToGame before it builds the
 * result view; pause, quick recap, restart and exit run from the pause and result menus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace m006_memorycard
{
    /// <summary>
    /// Each phase coroutine first yields to the matching GameEngineBase coroutine and then adds
    /// this game's own steps; per-question state lives in the fields below and is rebuilt by
    /// QuestionVarReset.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        //Public
        public OnRecordReadyEvent onRecordReady;
        /// <summary>
        /// Invoked in _GameEnd after the end animation and before the end-state popup is shown.
        /// </summary>
        public OnGameEndEvent onGameEnd;
        /// <summary>
        /// The app answers the game end through this event; AssignEvents wires it to
        /// GameEndDataProcessDone, which releases the wait in _GameEnd.
        /// </summary>
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;

        //Private
        //Helper
        private bool                    receivedGameEndDataFromApp;
        /// <summary>
        /// Set only by GameEndDataProcessDone; SetupLineChart reads endData.lastTrainings, so the
        /// wait in _GameEnd must finish before the result view is built.
        /// </summary>
        private TrainingGameEndData     endData;
        /// <summary>
        /// Kept so the result-view restart, replay and exit paths can stop the running result
        /// animation; it is assigned in _GameEnd, so those paths only make sense after game end.
        /// </summary>
        private IEnumerator             resultViewAnim;
        /// <summary>
        /// Acts as a set of enabled input groups: EnableInput never adds a duplicate, so a single
        /// Remove in DisableInput fully turns a group off.
        /// </summary>
        private List<InputGroupType>    inputEnableList;

        /// <summary>
        /// Scaled time at which the current question started; ScreenClicked subtracts it to get the
        /// reaction time it records.
        /// </summary>
        private float                   lastReactTime;
        private float                   reactionTime;

        PointerEventData                tempDragData;

        /// <summary>
        /// Has three states: null outside the wait in CloseAllCards, false while that wait runs,
        /// and true once the screen is tapped; ScreenClicked acts only when the value is false.
        /// </summary>
        private bool?                   screenClicked = null;
        /// <summary>
        /// PauseGame sets this to true; while CloseAllCards is waiting, that ends the wait early
        /// and the cards close.
        /// </summary>
        private bool?                   pauseClicked = null;

        /// <summary>
        /// Largest divisor of cardNum that is not above its square root, chosen by CreateRow.
        /// </summary>
        private int                     rowNum;
        private int                     cardNum;
        /// <summary>
        /// Counts consecutive clicks on the same type; a combo is scored when it reaches that
        /// type's entry in usedTypeCount.
        /// </summary>
        private int                     cardComboClicked;
        /// <summary>
        /// Type of the previous correct click. It is 0 after a reset, and typePool starts at 1, so
        /// the first click of a question never continues a run.
        /// </summary>
        private int                     lastClickedType;
        /// <summary>
        /// Points for the latest click; _AnswerCheck zeroes it first, so a fire click adds 0.
        /// </summary>
        private int                     marks;
        private int                     cumulativeMarks;
        /// <summary>
        /// Cards of the question that are not yet cleared; each correct click removes its card, so
        /// the question is solved once only startFireCardNum entries remain.
        /// </summary>
        public  List<CardAttr>          poolOfCardsAttr;
        /// <summary>
        /// Types still free to pick, 1 to dataModel.typePool; each pick is removed, so no type is
        /// dealt twice in one question.
        /// </summary>
        public  List<int>               typePool;
        /// <summary>
        /// usedTypePool and usedTypeCount are parallel lists: index k holds a chosen type and the
        /// number of its cards dealt; tempRecord.correctAns uses the same index.
        /// </summary>
        public  List<int>               usedTypePool;
        public  List<int>               usedTypeCount;

        /// <summary>
        /// pos_index of each clicked card in click order; QuestionEnd stores it as the player's
        /// answer.
        /// </summary>
        public  List<int>               userEnter;
        /// <summary>
        /// Scaled time of the previous click or screen tap; SaveClick gets the gap from it.
        /// </summary>
        private float                   lastClickedTime;
        /// <summary>
        /// Per-question answer record: InstantiateCards fills the correct positions and fire
        /// positions, and QuestionEnd adds userEnter before saving.
        /// </summary>
        private QuestionData            tempRecord;

        /// <summary>
        /// lastCardType and lastCardIsComboAvailable describe the previous click; ScoreCalculation
        /// uses them for the cut-short bonus value.
        /// </summary>
        private int                     lastCardType;
        private bool                    lastCardIsComboAvailable;

        // Shortcuts
        private BackgroundViewPresenter backgroundPresenter;
        private CardViewPresenter cardViewPresenter;
        private GameRecordModel         recordModel;
        private GameDataModel           dataModel;

        //Timer
        private bool                    startQuestionTimer;
        /// <summary>
        /// Seconds left, clamped to 0..timeLimit by QuestionTimerControl; questionEndTime is the
        /// scaled time at which it reaches zero.
        /// </summary>
        private float                   questionTimer;
        private float                   questionEndTime;
        private float                   timeLimit;

        /// <summary>
        /// startQuestionTimer is cleared here and again in Init, so QuestionTimerControl does
        /// nothing until StartQuestionTimer runs.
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
        /// Drops every subscriber of the engine's six events when the component is destroyed.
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

        public IEnumerator Init(List<GameObject> background)
        {
            // Base initialisation must finish before the shortcuts are fetched, because the
            // presenter Init calls below go through those cached fields.
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();
            cardViewPresenter.Init();
            // A background is set up only when none is current, so an existing one is kept when
            // Init runs again.
            if(!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            // The end-of-game handshake state must start cleared, because _GameEnd waits until
            // receivedGameEndDataFromApp becomes true.
            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            startQuestionTimer = false;
            questionTimer = questionEndTime = timeLimit = 0;
            AssignEvents();
            SetupCommonUI();
            //==== INIT PROCESS END ====
            yield return null;
            // One frame passes after setup before the listeners of onEngineReady run.
            if(onEngineReady != null) 
                onEngineReady.Invoke();
        }

        /// <summary>
        /// Caches the two presenters and two models from GameGM.instance; this must run before
        /// anything uses those four fields, which is why Init calls it first.
        /// </summary>
        private void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            cardViewPresenter = GameGM.instance.cardViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
        }

        /// <summary>
        /// Each event is cleared before its handler is added, so calling Init again still leaves
        /// exactly one subscription per event.
        /// </summary>
        private void AssignEvents()
        {
            GameGM.instance.cardViewPresenter.onCardClickedListener.RemoveAllListeners();
            GameGM.instance.cardViewPresenter.onCardClickedListener.AddListener(AnswerCheck);

            GameGM.instance.flipButtonView.onScreenClickedListener.RemoveAllListeners();
            GameGM.instance.flipButtonView.onScreenClickedListener.AddListener(ScreenClicked);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);

            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        /// <summary>
        /// The HUD starts at question 0 with no score or timer; the star thresholds and max score
        /// come from dataModel, and the pause-menu recap buttons route back to QuickRecapBackToMenu
        /// and QuickRecapBackToGame.
        /// </summary>
        private void SetupCommonUI()
        {
            // HUD setup
            HUDDataClass tempHUD = new HUDDataClass();
            tempHUD.hudType = HUDTypeName.Type1;
            tempHUD.hudIcon = dataModel.hudIcon;
            tempHUD.totalQuestion = dataModel.totalQuestion;
            tempHUD.currentQuestion = 0;
            tempHUD.questionTimer = 0;
            tempHUD.currentScore = 0;
            tempHUD.currentScoreBonus = 0;
            tempHUD.firstStarScore = dataModel.oneStarScore;
            tempHUD.secondStarScore = dataModel.twoStarScore;
            tempHUD.thirdStarScore = dataModel.threeStarScore;
            tempHUD.maxScore = dataModel.maxScore;

            // pause menu & quick recap setup
            PauseMenuDataClass tempPauseMenu = new PauseMenuDataClass();
            tempPauseMenu.chineseName = dataModel.gameChineseName;
            tempPauseMenu.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            tempPauseMenu.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            tempPauseMenu.recapToMenuAction = QuickRecapBackToMenu;
            tempPauseMenu.recapToGameAction = QuickRecapBackToGame;

            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);

            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            // apply
            GameGM.instance.commonUI.SetupCommonUI(tempHUD, tempPauseMenu);
        }

        /// <summary>
        /// With startFromStart2 the BGM is not started and the wait is 0.5 s instead of 1 s. The
        /// countdown listener is replaced before Show321 returns control, and the session itself
        /// only begins when the countdown ends.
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
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1.0f);
            }

            // Training shows the score target only when training progress is 0; any other engine
            // always shows the level-up score target.
            if(GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                if(dataModel.currentTrainingProgress.progress == 0)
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
            // Runs when the countdown ends: it creates the game record, starts the game timer,
            // stores the unscaled start time, and starts the first question with stageUpdate true
            // so stage values are reset.
            GameGM.instance.commonUI.on321CountEnd.AddListener(delegate {
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                recordModel.SaveStartGameTime(dataModel.gameStartTime);
                GameGM.instance.GameStartEnd();
                StartCoroutine(QuestionSetup(true));
            });
        }

        /// <summary>
        /// Replaces the popup-end listener, shows the popup, waits until that listener fires, and
        /// then pauses 0.5 s more.
        /// </summary>
        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool popUpEnded = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate {
                popUpEnded = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(()=>popUpEnded);
            yield return new WaitForSeconds(0.5f);
        }

        //===========================================//
        //==========Controlling flow code============//
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // CreateRow must come before CreateCardsList, because it sets cardNum, which the card
            // list fills up to. QuestionStart is started but not awaited.
            yield return StartCoroutine(base.QuestionSetup());
            if(stageUpdate)
            {
                StageVarReset();
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }                
            QuestionVarReset();
            CreateRow(dataModel.startCardNum);
            CreateCardsList();
            StartCoroutine(QuestionStart());
        }

        private void StageVarReset()
        {
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        private void QuestionVarReset()
        {
            // these 3 values must be zero before starting a new question, so don't save between questions
            cardComboClicked = 0;           
            dataModel.combo = 0;
            dataModel.setClicked = 0;

            lastClickedType = 0;
            screenClicked = null;
            pauseClicked = null;

            cumulativeMarks = 0;
            poolOfCardsAttr = new List<CardAttr>();
            typePool = new List<int>();
            usedTypePool = new List<int>();
            usedTypeCount = new List<int>();
            // Refills the free types as 1..N, for example dataModel.typePool 5 gives [1, 2, 3, 4,
            // 5], so no type is 0.
            for(int i = 1; i <= dataModel.typePool; i ++)
            {
                typePool.Add(i);
            }
            userEnter = new List<int>();

            lastCardType = 0;
            lastCardIsComboAvailable = false;

            lastReactTime = 0;
            reactionTime = 0;
        }

        private IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());
            // Both the reaction-time base and the question start record use scaled time.
            // tempRecord must exist before InstantiateCards writes answers into it.
            lastReactTime = GameGM.instance.GetScaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetScaledGameTime());
            tempRecord = QuestionRecordSetup();
            tempRecord.level = dataModel.subLevel;
            InstantiateCards();
            lastClickedTime = GameGM.instance.GetScaledGameTime();

            // starting all cards will be done here
            yield return StartCoroutine(OpenAllCards());
            // Game input is enabled before CloseAllCards starts, so a tap during the preview
            // passes the check in ScreenClicked.
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
            // The close wait is not awaited, so the question timer starts while the cards are
            // still face up.
            StartCoroutine(CloseAllCards(dataModel.waitTime));
            StartQuestionTimer();
        }

        private QuestionData QuestionRecordSetup()
        {
            QuestionData data = new QuestionData();
            return data;
        }

        /// <summary>
        /// Starts from the integer square root and steps down to the first divisor. Example: 12
        /// cards gives sqrt 3.46, then 3, and 12 % 3 == 0, so rowNum is 3; 10 cards gives 3, then
        /// 2; a prime such as 7 drops to 1. cardNum must be at least 1, because 0 makes rowNum 0
        /// and the modulo throws.
        /// </summary>
        private void CreateRow(int _cardNum)
        {
            cardNum = _cardNum;
            rowNum = (int)Mathf.Sqrt(cardNum);
            while(cardNum % rowNum != 0)
                rowNum --;
            cardViewPresenter.LayoutSetup(rowNum);
        }

        /// <summary>
        /// Deals startFireCardNum cards of fireID, then amtOfKind random types with minKindNum
        /// cards each, then tops up to cardNum. Example: 12 cards, 2 fire, 3 kinds of 2 gives 8
        /// cards; the four extra go to kind indexes 0, 1, 2, 0, so usedTypeCount ends as [4, 3, 3].
        /// </summary>
        private void CreateCardsList()
        {
            // start generate card list
            List<int> cardsType = new List<int>();
            for(int i = 0; i < dataModel.startFireCardNum; i ++)
            {
                cardsType.Add(dataModel.fireID);
            }
            for(int i = 0; i < dataModel.amtOfKind; i ++)
            {
                int type = HelperFunctions.ChooseRandomly(typePool);
                usedTypePool.Add(type);
                typePool.Remove(type);
                usedTypeCount.Add(dataModel.minKindNum);
                
                for(int j = 0; j < dataModel.minKindNum; j ++)
                {
                    cardsType.Add(type);
                }
            }
            // Each extra card goes to the first type with the fewest cards (IndexOf finds the
            // first match of Min), which keeps the counts within one of each other. With no kinds
            // dealt, Min on the empty list throws.
            while(cardsType.Count < cardNum)
            {
                int minKindNum = usedTypeCount.Min();
                int amtWithMinKindNum = usedTypeCount.IndexOf(minKindNum);
                int type = usedTypePool[amtWithMinKindNum];
                usedTypeCount[amtWithMinKindNum] ++;
                cardsType.Add(type);
            }
            // Shuffling happens before attributes are built, so each card's pos_index is its slot
            // after the shuffle.
            HelperFunctions.Shuffle(cardsType);
            for(int i = 0; i < cardsType.Count; i ++)
            {
                poolOfCardsAttr.Add(new CardAttr(cardsType[i], i));
            } 
        }

        private void InstantiateCards()
        {
            // row is cards per group: 12 / 3 = 4.
            int row = cardNum / rowNum;
            string tempCorrAns = string.Empty;
            
            for(int i = 0; i < usedTypePool.Count; i ++)
            {
                tempRecord.correctAns.Add(new List<int>());
            }
            for(int j = 0; j < cardNum; j ++)
            {
                // Cards of type 0 are recorded as fires; every other card is added to the
                // correctAns list at its type's index in usedTypePool. For example, with
                // usedTypePool [4, 1, 7], correctAns[0] lists the positions of the type-4 cards.
                if(poolOfCardsAttr[j].type == 0)
                {
                    tempRecord.fires.Add(j);
                }
                else
                {
                    tempRecord.correctAns[usedTypePool.IndexOf(poolOfCardsAttr[j].type)].Add(j);
                }
                
                if(j % row == 0)
                    tempCorrAns += "\n";
                tempCorrAns += poolOfCardsAttr[j].type.ToString();
                tempCorrAns += "\t";
            }

            for(int i = 0; i < cardNum; i ++)
            {
                // The second argument is i / row, so with row 4 cards 0–3 get 0, cards 4–7 get 1
                // and cards 8–11 get 2; a start-card record is also created for each card.
                cardViewPresenter.CreateCard(poolOfCardsAttr[i], i / row);
                bool isFire = false;
                if(poolOfCardsAttr[i].type == 0)
                    isFire = true;
                recordModel.CreateStartCardsDetails(dataModel.currentStage, dataModel.currentQuestion, poolOfCardsAttr[i], isFire);
            }
        }

        /// <summary>
        /// Creates the tap-to-flip button, shows it, turns all cards face up, and gives the
        /// animation 0.2 s.
        /// </summary>
        public IEnumerator OpenAllCards()
        {
            GameGM.instance.flipButtonView.CreateButton();
            GameGM.instance.flipButtonView.flipInstantly.SetActive(true);
            cardViewPresenter.InitOpenAllCards();
            yield return new WaitForSeconds(0.2f);
        }

        public IEnumerator CloseAllCards(float time)
        {
            // wait for all 
            float timer = GameGM.instance.GetScaledGameTime() + time;
            screenClicked = false;
            pauseClicked = false;
            // Ends on whichever comes first: a tap, the deadline in scaled time, or pause. The ==
            // false test also ends the wait if another path sets either flag to null.
            while(screenClicked == false && timer > GameGM.instance.GetScaledGameTime() && pauseClicked == false)
                yield return new WaitForEndOfFrame();
            // Both flags return to null, so taps or pauses after the preview no longer count as
            // reactions.
            screenClicked = null;
            pauseClicked = null;
            cardViewPresenter.CloseAllCards();
            yield return new WaitForSeconds(0.2f);
            GameGM.instance.flipButtonView.flipInstantly.SetActive(false);
        }

        /// <summary>
        /// Records the reaction time as scaled now minus lastReactTime, plus the tap position, and
        /// starts the click-gap clock from this tap.
        /// </summary>
        public void ScreenClicked(Vector3 _pos)
        {
            // reaction time record must be saved from here AND only the first time screen is clicked counts
            if(inputEnableList.Contains(InputGroupType.game) && screenClicked == false)
            {
                screenClicked = true;
                recordModel.SaveScreenClick(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetScaledGameTime() - lastReactTime, _pos);
                lastClickedTime = GameGM.instance.GetScaledGameTime();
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
        /// Game and HUD input are turned off before the coroutine starts, so a second card click is
        /// ignored until _AnswerCheck enables input again.
        /// </summary>
        private void AnswerCheck(CardView cv, Vector3 pos)
        {
            if(CheckInputEnabled(InputGroupType.game))
            {
                DisableInput(InputGroupType.game);
                DisableInput(InputGroupType.hud);
                StartCoroutine(_AnswerCheck(cv, pos));
            }
        }

        private IEnumerator _AnswerCheck(CardView cv, Vector3 pos)
        {
            yield return StartCoroutine(base.CheckAnswer());
            GameGM.instance.commonUI.PlaySFX(cardViewPresenter.flipSound);
            float clickedTime = GameGM.instance.GetScaledGameTime();
            // The card is logged before the checks, so the combo scan below also sees the current
            // card.
            userEnter.Add(cv.attr.pos_index);
            bool isCorrect = false;
            bool isCombo = false;
            bool isComboAvailable = false;
            bool isLastQ = false;
            marks = 0;

            cv.FlipOpenAnimation();
            // A fire card counts as a wrong question and ends the question at once: it is neither
            // correct nor a combo.
            if(cv.attr.type == 0)
            {
                dataModel.wrongQuestion ++;
                GameGM.instance.flipButtonView.flipInstantly.SetActive(true);
                GameGM.instance.commonUI.AnswerWrong(true);
                isLastQ = true;
                isCorrect = false;
                isCombo = false;
                isComboAvailable = false;
            }
            else
            {
                isCorrect = true;

                // combo available first (necessary to record when there are 2 types done so far)
                isComboAvailable = true;
                bool comboChecker = false;
                // Scans the clicks from newest to oldest. Once a different type has been seen,
                // finding this card's type again means its run was broken. Example: types A, B, A,
                // clicking A now gives A (same), then B (sets comboChecker), then A, so a combo is
                // not available; the sequence B, A, A stays available.
                for(int j = userEnter.Count; j > 0; j--)
                {
                    if(cardViewPresenter.listOfCards[userEnter[j-1]].attr.type != cv.attr.type)
                    {
                        comboChecker = true;
                    }
                    else if(comboChecker == true)
                    {
                        isComboAvailable = false;
                    }
                }

                // A new type restarts the run at 1; otherwise the run grows. Example: a type dealt
                // 3 times clicked A, A, A reaches cardComboClicked 3, which equals usedTypeCount,
                // so the third click is a combo.
                if(lastClickedType != cv.attr.type) 
                {
                    cardComboClicked = 1;
                    lastClickedType = cv.attr.type;
                    isCombo = false;
                }
                else
                {
                    cardComboClicked ++;
                    int comboIndex = usedTypePool.IndexOf(cv.attr.type);
                    if(usedTypeCount[comboIndex] == cardComboClicked) {
                        isCombo = true;
                    }
                }

                // The last click comes when every non-fire card is clicked, for example 12 start
                // cards with 2 fire cards ends on the 10th click.
                if(userEnter.Count + dataModel.startFireCardNum == dataModel.startCardNum) {
                    isLastQ = true;
                }                 
                else {
                    isLastQ = false;
                }      
            }

            if(!isLastQ)
            {
                // don't resume input when the last big card is clicked as it will cover the last small card and think the last card is not clicked
                EnableInput(InputGroupType.game);
                EnableInput(InputGroupType.hud);
            }
            // The clicked card's disappearance and the click are saved before scoring, using the
            // gap since lastClickedTime; the gap clock is then advanced.
            recordModel.SaveCardsDisappear(dataModel.currentStage, dataModel.currentQuestion, cv.attr, isCorrect, true, clickedTime);
            recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, clickedTime, clickedTime - lastClickedTime, isCorrect, isCombo, isComboAvailable, cv.attr.pos_index, pos);
            lastClickedTime = clickedTime;

            // calculate score here
            ScoreCalculation(isCombo, isCorrect, isLastQ, cv.attr);

            // re-assigning isComboAvailable, lastCardType
            lastCardIsComboAvailable = isComboAvailable;
            lastCardType = cv.attr.type;
            // A finished group leaves nothing to cut short, so the next click of another type does
            // not get the cut-short value.
            if(isCombo)
            {
                lastCardIsComboAvailable = false;
            }

            // play clicked animation
            if(cv.attr.type != 0)
            {
                // The second argument is combo - 1 clamped to 0..9: combo 1 gives 0, and combo 12
                // gives 9.
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, Mathf.Clamp(dataModel.combo - 1, 0, 9));
                cv.CorrectAnimation();

                // play combo animation
                // will combo clear after all cards are cleared
                if(lastClickedType == cv.attr.type)
                {
                    // Repeats the group-finished test. When it holds, the code waits for the
                    // card's correct animation to end before all cards of that type play their
                    // combo effect.
                    int indexof = usedTypePool.IndexOf(cv.attr.type);
                    if(usedTypeCount[indexof] == cardComboClicked)
                    {
                        while(!cv.correctAnimFinished)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                        cardViewPresenter.ComboAllCards(cv.attr.type);
                        GameGM.instance.commonUI.PlaySFX(cardViewPresenter.groupCorrectSound);
                    }
                }
                // Only non-fire cards leave the pool, so fires always stay counted in
                // poolOfCardsAttr.
                poolOfCardsAttr.Remove(cv.attr);
            }
            // The question is correct when only the fire cards remain; a fire click ends it as
            // wrong. Any other click just waits for the next input.
            if(poolOfCardsAttr.Count == dataModel.startFireCardNum)
            {
                dataModel.correctQuestion ++;
                StartCoroutine(QuestionEnd(true));
            }
            else if(!isCorrect)
            {
                StartCoroutine(QuestionEnd(false));
            }
        }

        // plays fire animation
        private IEnumerator QuestionEnd(bool isCorrect)
        {
            // The HUD counter and the question record are updated before the base end step. The
            // question timer is stopped so it cannot run out during the end animations.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);
            tempRecord.playerAns = userEnter;
            recordModel.SaveQuestionRecordRemainData(dataModel.currentStage, dataModel.currentQuestion, tempRecord, isCorrect);
            yield return StartCoroutine(base.QuestionEnd());
            StopQuestionTimer();
            // A wrong question reveals every card and burns them; a correct one reveals them and
            // plays the leaf effect, each with its own sound.
            if(!isCorrect)
            {
                yield return new WaitForSeconds(0.25f);
                cardViewPresenter.OpenAllCards();
                yield return new WaitForSeconds(0.5f);
                GameGM.instance.commonUI.PlaySFX(cardViewPresenter.fireSound);
                yield return StartCoroutine(cardViewPresenter.BurnAllCards());
            }
            else
            {
                cardViewPresenter.OpenAllCards();
                yield return new WaitForSeconds(0.5f);
                GameGM.instance.commonUI.PlaySFX(cardViewPresenter.leafSound);
                yield return StartCoroutine(cardViewPresenter.LeafAllCards());
            }
            
            yield return new WaitForSeconds(0.5f);
            // Cards never clicked get a disappear record now, flagged as not clicked, using the
            // same correctness as the question.
            foreach(CardView cv in cardViewPresenter.listOfCards)
            {
                if(!userEnter.Contains(cv.attr.pos_index))
                    recordModel.SaveCardsDisappear(dataModel.currentStage, dataModel.currentQuestion, cv.attr, isCorrect, false, GameGM.instance.GetScaledGameTime());
            }
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetScaledGameTime());
            SceneClear();

            // After the last question, the stage marks and the stage end are saved before GameEnd,
            // which stops all coroutines, including this one.
            if(GameGM.instance.gameDataModel.currentQuestion == GameGM.instance.gameDataModel.totalQuestion - 1)
            {
                // save marks first
                recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, dataModel.maxScore);
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetScaledGameTime());
                // save end stage before game end
                GameEnd(GameCommonUI.GameEndState.complete);
            }
            else if(dataModel.wrongQuestion == dataModel.wrongToLevelDown)
            {
                // Reaching wrongToLevelDown wrong questions also ends the game as complete. The
                // test is equality, and wrongQuestion rises by one per fire click.
                recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, dataModel.maxScore);
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetScaledGameTime());
                GameEnd(GameCommonUI.GameEndState.complete);
            }
            else
            {
                GameGM.instance.gameDataModel.currentQuestion ++;
                // Every correctToLevelUp correct questions the sub-level rises. Only a correct
                // question can raise it; correctToLevelUp must be non-zero.
                if(isCorrect && dataModel.correctQuestion % dataModel.correctToLevelUp == 0)
                {
                    dataModel.LoadSubLevelSettingData(++dataModel.subLevel);
                }
                // QuestionSetup runs without stageUpdate, so stageScoreLimit keeps adding up
                // across questions.
                StartCoroutine(QuestionSetup());
            }
        }

        private void SceneClear()
        {
            cardViewPresenter.ResetLabel();
        }
        // ======End of controlling flow code=====//

        private void TimesUp()
        {

        }

        /// <summary>
        /// Ends the game with the idle state, which _GameEnd saves with activeRecord false.
        /// </summary>
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// Stops every running coroutine on this component (card closing, timers, question flow)
        /// before the end sequence starts, so nothing keeps changing the board.
        /// </summary>
        private void GameEnd(GameCommonUI.GameEndState state)
        {
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        private IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;

            // The level moves by one step and is clamped to 1..30. Example: level 12 with a score
            // at least twoStarScore goes to 13, a score below oneStarScore goes to 11, and level
            // 30 with a two-star score stays 30.
            int startLevel = dataModel.currentLevel, endLevel = startLevel;
            GameGM.instance.StopGameTimer();
            // save records
            // save end game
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
            bool activeRecord;
            
            // Idle and none endings are saved as inactive records; every other state is saved as
            // active.
            if(state == GameCommonUI.GameEndState.idleOvertime || state == GameCommonUI.GameEndState.none)
                activeRecord = false;
            else
                activeRecord = true;

            recordModel.SaveEndGameResult(starNum, activeRecord, endLevel);
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            float totalGameTime = GameGM.instance.GetScaledGameTime();
            // dataModel.stats must hold at least three entries: correct questions, correct card
            // clicks and completed sets, in that order.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.totalCorrectCardClick.ToString();
            dataModel.stats[2].value = dataModel.totalSetClicked.ToString();

            recordModel.SaveStats(dataModel.stats);

            // play end animation
            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1.0f);
            SceneClear();

            // send last XX game records to app
            if(onGameEnd != null) onGameEnd.Invoke();
            
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(delegate{
                gameEndStateShown = true;
            });
            // setup pop-up state game end stateNone, Pass, Idle, Complete
            GameGM.instance.commonUI.CallGameEndStatePopup(state);

            // First waits for the end popup to finish showing, then asks listeners for the
            // records, then waits for the app's answer. Nothing times out these waits.
            yield return new WaitUntil(()=>gameEndStateShown);
            if (onRecordReady != null) onRecordReady.Invoke();
            yield return new WaitUntil(()=>receivedGameEndDataFromApp);

            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(delegate{
                gameEndStateClosed = true;
            });

            // start the pop-up disappear
            GameGM.instance.commonUI.CloseGameEndStatePopup();
            // The result view is built only after the popup has fully closed.
            yield return new WaitUntil(()=>gameEndStateClosed);

            // ============================ //
            // ===== Result View set up =====//
            // ============================ //
            //Active Predetermined option: e.g. stat titles, table heading 
            ResultMenuDataClass data = new ResultMenuDataClass();
            data.engineType = GameController.GameEngine.normal;
            data.chineseName = dataModel.gameChineseName;
            data.startLevel = startLevel;
            data.endLevel = endLevel;
            // Training shows the target from training progress, whose target must have a value
            // there, or .Value throws. Other engine types leave targetScore unset.
            if(GameGM.instance.currentGameEngine == GameController.GameEngine.normal)
                data.targetScore = dataModel.targetScore.ToString();
            else if (GameGM.instance.currentGameEngine == GameController.GameEngine.training) {
                data.targetScore = dataModel.currentTrainingProgress.target.Value.ToString();
            }
            data.score = dataModel.currentScore.ToString();
            // A new high score needs a strictly greater score; equalling highestSelfScore does not
            // count.
            if (dataModel.currentScore > dataModel.highestSelfScore)
            {
                data.isNewHighScore = true;
            }
            else
            {
                data.isNewHighScore = false;
            }
            Color tempColor = new Color();
            // The result colour comes from scopeColorCode at index gameScope.
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            data.scopeColor = tempColor;
            string[] statTitle = new string[3];
            string[] statContent = new string[3];
            
            // The first title comes from the stats data; the other two are fixed literals. The
            // first content is shown as value/totalQuestion plus its unit.
            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = "正確答案數";
            statTitle[2] = "選取組合數";
            statContent[0] = dataModel.stats[0].value.ToString() + "/" + dataModel.totalQuestion.ToString() + dataModel.stats[0].unit;
            statContent[1] = dataModel.stats[1].value.ToString() + dataModel.stats[1].unit;
            statContent[2] = dataModel.stats[2].value.ToString() + dataModel.stats[2].unit;
            
            data.infoStatTitle = statTitle;
            data.infoStatContent = statContent;
            // Button functions
            data.btnLeftAction = ResultViewRestartGame;
            data.btnRightAction = ResultViewExitEngine;
            // Ready to show
            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);
            GameGM.instance.commonUI.ResultViewSetup(data);

            // Called after ResultViewSetup, and it needs endData, which the app wait above
            // provides.
            SetupLineChart();

            if(resultViewAnim != null)
            {
                resultViewAnim = null;
            }
            // The animation is stored before it starts so the restart, replay and exit paths can
            // stop it. Input stays blocked for 2 s while it begins.
            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);

            // then enable input
            yield return new WaitForSeconds(2.0f);
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Stores the app's data and releases the wait in _GameEnd.
        /// </summary>
        void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        private void SetupLineChart()
        {
            List<float> percentRef = new List<float>();
            List<Vector2> extraRef = new List<Vector2>();                    // not required, but if there is mean value, put in position 0, if there is standard deviation, put in 1
            List<bool> isPlayed = new List<bool>();
            List<TrainingGameRecord> trainingList = endData.lastTrainings;

            if(trainingList != null)
            {
                int count = trainingList.Count;
                // Always yields 10 points when lastTrainings is set: padding first as unplayed
                // zeros, then up to 10 records from index min(count, 10) - 1 down to 0. Example: 3
                // records give 7 pads, then records 2, 1 and 0.
                int fillUpCount = Mathf.Clamp(10 - count, 0, 10);
                for(int j = 0; j < fillUpCount; j ++)
                {
                    percentRef.Add(0);
                    isPlayed.Add(false);
                }

                for(int i = Mathf.Clamp(count, 0, 10) - 1; i >= 0; i--)
                {
                    // Each point is marks over highestSelfScore, clamped to 0..1: 80 of 100 gives
                    // 0.8, and 150 gives 1. With a null list, three empty lists are passed.
                    percentRef.Add(Mathf.Clamp01((float) trainingList[i].marks.Value / dataModel.highestSelfScore));
                    isPlayed.Add(true);
                }
            }
            GameGM.instance.commonUI.SetupLineChart(percentRef, extraRef, isPlayed, dataModel.highestSelfScore.ToString());
        }
        // ========= end of result view =========//

        private void OnCheckResultViewCanDrag(PointerEventData data)
        {
            // Dragging the result view is passed on only while commonUI input is enabled.
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }
        }

        /// <summary>
        /// Base restart hook first, then input is blocked, the result animation stops, and after
        /// 0.8 s onEngineRestart fires with false.
        /// </summary>
        private void ResultViewRestartGame()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                StartCoroutine(_ResultViewRestartGame());
            }
        }

        private IEnumerator _ResultViewRestartGame()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewRestartGame();
            yield return new WaitForSeconds(0.8f);
            if(onEngineRestart != null) onEngineRestart.Invoke(GameGM.instance.currentGameEngine, false);
        }

        /// <summary>
        /// Exits the result view and, after 0.8 s, reinitialises GameGM with the replay engine and
        /// null.
        /// </summary>
        public void ResultViewTestReplay()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                StartCoroutine (_ResultViewTestReplay());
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

        /// <summary>
        /// Base exit hook first, then the same stop-and-fade steps as restart, then onEngineExit.
        /// </summary>
        private void ResultViewExitEngine()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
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
            if(onEngineExit != null) onEngineExit.Invoke();
        }

        /// <summary>
        /// The shine shows only for two or more stars; the name, stars, stats and detail animations
        /// then play one after another.
        /// </summary>
        private IEnumerator PlayGameEndResultAnim(int star)
        {
            if(star >= 2)
                GameGM.instance.commonUI.CanShine(true);
            else
                GameGM.instance.commonUI.CanShine(false);
            GameGM.instance.commonUI.ShowResultView();
            yield return new WaitForSeconds(1.0f);
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());

            // btn active
            yield return null;
        }

        /// <summary>
        /// Checks from the top threshold down. Example with thresholds 100/200/300: 250 gives 2,
        /// 300 gives 3, and 99 gives 0.
        /// </summary>
        private int DetermineStarNum(int currentScore)
        {
            if(currentScore >= dataModel.threeStarScore)
                return 3;
            else if(currentScore >= dataModel.twoStarScore)
                return 2;
            else if(currentScore >= dataModel.oneStarScore)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Enabling hud also makes the HUD interactable, and enabling commonUI makes uiBlocker
        /// catch raycasts; Remove in DisableInput is a no-op when the group is absent.
        /// </summary>
        public void EnableInput(InputGroupType theType)
        {
            if(!inputEnableList.Contains(theType))
                inputEnableList.Add(theType);

            if(theType == InputGroupType.hud)
                HUDViewInputUpdate(true);
            
            if(theType == InputGroupType.commonUI)
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
        }

        public void DisableInput(InputGroupType theType)
        {
            inputEnableList.Remove(theType);

            if(theType == InputGroupType.hud)
                HUDViewInputUpdate(false);
            if(theType == InputGroupType.commonUI)
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
        }

        private void HUDViewInputUpdate(bool canInput)
        {
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }

        private bool CheckInputEnabled(InputGroupType theType)
        {
            if(inputEnableList.Contains(theType))
                return true;
            return false;
        }

        /// <summary>
        /// Logs stray pointer-downs on the game canvas as invalid input, using unscaled time and
        /// the press position converted by the main camera.
        /// </summary>
        private void InvalidGameInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        /// <summary>
        /// Same record as InvalidGameInputReceive, for pointer-downs on the UI canvas.
        /// </summary>
        private void InvalidUIInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        /// <summary>
        /// A correct click gives baseScore, or baseScore + setBonus when it completes a group
        /// consecutively; marks stays 0 on a wrong click. dataModel.combo counts correct clicks
        /// this question and setClicked counts completed groups.
        /// </summary>
        private void ScoreCalculation(bool isCombo, bool isCorrect, bool isLastQ, CardAttr attr)
        {
            // step 1: calculate marks
            // step 2: record DB
            // step 3: update to hud
            // step 4: update in data model
            if(isCorrect)
            {
                dataModel.combo ++;
                if(!isCombo)
                {
                    marks = dataModel.baseScore;
                }
                else
                {
                    dataModel.setClicked ++;
                    marks = dataModel.baseScore + dataModel.setBonus;
                }
            }

            // Maximum for this question: groups × setBonus plus non-fire cards × baseScore.
            // Example: 3 groups, setBonus 5, 12 cards with 2 fire, baseScore 10 gives 15 + 100 =
            // 115.
            int accumulatedMaxScore = usedTypePool.Count * dataModel.setBonus + (dataModel.startCardNum - dataModel.startFireCardNum) * dataModel.baseScore;
            // The stage limit so far plus this question's maximum, without storing it; after one
            // full question, the next one shows 115 + 115 = 230.
            int currentLimit = CalculateMaxStageScore(0) + accumulatedMaxScore;

            if (isLastQ)
            {
                if(dataModel.combo > dataModel.highestCombo)
                {
                    dataModel.highestCombo = dataModel.combo;
                }
                if(dataModel.setClicked > dataModel.highestSetClicked)
                {
                    dataModel.highestSetClicked = dataModel.setClicked;
                }

                dataModel.totalSetClicked += dataModel.setClicked;
                dataModel.totalCorrectCardClick += dataModel.combo;

                // The last click (a fire click included) folds the question maximum into
                // stageScoreLimit for good and adds this question's combo and set counts to the
                // totals and highs.
                currentLimit = CalculateMaxStageScore(accumulatedMaxScore);
            }

            if(isCorrect)
            {
                cumulativeMarks += marks;
                GameGM.instance.commonUI.hud.AddGameScore(marks);
                dataModel.currentScore += marks;
            }

            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, currentLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, cumulativeMarks, dataModel.currentScore, accumulatedMaxScore);
            int remainCardAtqMarks = marks;
            int cardOrder = attr.pos_index;
            // When the previous click still had a combo available and this click switches type,
            // the remaining-card value is logged as a full set value; a wrong click logs 0.
            if(lastCardIsComboAvailable && lastCardType != attr.type)
            {
                remainCardAtqMarks = dataModel.baseScore + dataModel.setBonus;
                Debug.Log("Cut Short Bonus");
            }
            if(!isCorrect) 
            {
                remainCardAtqMarks = 0;
            }
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, cardOrder, marks, dataModel.currentScore, remainCardAtqMarks);
            recordModel.SaveInputMarks(dataModel.currentStage, dataModel.currentQuestion, cardOrder, marks, dataModel.currentScore, remainCardAtqMarks);
        }

        /// <summary>
        /// Adds to and returns the running stage limit; passing 0 only reads it. StageVarReset
        /// clears it at each stage start.
        /// </summary>
        private int CalculateMaxStageScore(int scoreLimit)
        {
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }

        /// <summary>
        /// Without an argument the limit is dataModel.questionTime. Example: 30 s started at scaled
        /// time 100 gives questionEndTime 130.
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
                timeLimit = (float) questionTime;
            }
            startQuestionTimer = true;
        }

        private void StopQuestionTimer()
        {
            startQuestionTimer = false;
        }

        private void ResumeQuestionTimer()
        {
            // Only sets the flag; questionEndTime stays as StartQuestionTimer set it.
            startQuestionTimer = true;
        }

        private void ResetQuestionTimer()
        {
            GameGM.instance.commonUI.hud.ResetQuestionTimer();
        }

        private void QuestionTimerControl()
        {
            if(startQuestionTimer)
            {
                // Remaining time as a fraction of the limit: 18 s left of 30 shows 0.6. At 0 the
                // timer stops and TimesUp runs.
                questionTimer = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, timeLimit);
                GameGM.instance.commonUI.hud.UpdateQuestionTimer(questionTimer / timeLimit);

                if(questionTimer <= 0)
                {
                    StopQuestionTimer();
                    TimesUp();
                }
            }
        }

        // ====== PauseMenu====== //
        private void PauseGame()
        {
            // Needs HUD input. Setting pauseClicked ends a running card preview, the timer stops,
            // the time scale goes to 0, and game and HUD input are turned off before the pause
            // menu opens.
            if(CheckInputEnabled(InputGroupType.hud))
            {
                pauseClicked = true;
                OnPause();
                StopQuestionTimer();
                TimeScaleControl(0.0f);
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
                // commonUI input comes back only when the pause page has finished coming in, so
                // menu buttons do nothing during the transition.
                pauseMenuData.pageInEndAction = delegate() { EnableInput(InputGroupType.commonUI);};
                pauseMenuData.resumeAction = ResumeGame; 
                pauseMenuData.restartAction = PauseViewRestartGame;
                pauseMenuData.exitAction = PauseMenuExitEngine;
                pauseMenuData.quickRecapAction = QuickRecap;
                GameGM.instance.ShowPauseMenu(hudData, pauseMenuData);
            }
        }

        private void ResumeGame()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame());
            }
        }

        /// <summary>
        /// Uses realtime waits while the time scale is 0. The time scale returns to 1 only after
        /// the resume countdown, then game input comes back, and HUD input follows 1 s later.
        /// </summary>
        private IEnumerator _ResumeGame()
        {
            bool after321Count = false;
            GameGM.instance.PauseMenuResumeGame();
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(delegate {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();
            yield return new WaitUntil(()=>after321Count);
            backgroundPresenter.PlayResumeAnim();
            TimeScaleControl(1.0f);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);
            yield return new WaitForSeconds(1.0f);
            EnableInput(InputGroupType.hud);
        }

        private void PauseViewRestartGame()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseViewRestartGame());
            }
        }

        /// <summary>
        /// Stops the game timer, plays the restart effects, waits for the restart popup to end,
        /// clears the scene and coroutines, then restores the time scale and fires onEngineRestart
        /// with true.
        /// </summary>
        private IEnumerator _PauseViewRestartGame()
        {
            bool afterRestartPopupShown = false;
            GameGM.instance.StopGameTimer();
            backgroundPresenter.PlayRestartAnim();
            GameGM.instance.commonUI.PauseMenuRestartGame();
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate {
                afterRestartPopupShown = true;
            }); 
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(()=>afterRestartPopupShown);
            // StopAllCoroutines in GameReset also targets this coroutine, but the lines after it
            // have no yield and still run.
            GameReset();

            if(onEngineRestart != null)
            {
                TimeScaleControl(1.0f);
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
            }
        }

        /// <summary>
        /// Clears the card labels and stops every coroutine on this component.
        /// </summary>
        private void GameReset()
        {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        private void PauseMenuExitEngine()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseMenuExitEngine());
            }
        }

        /// <summary>
        /// Restores the time scale after the exit transition so the next engine does not start
        /// frozen.
        /// </summary>
        private IEnumerator _PauseMenuExitEngine()
        {
            GameGM.instance.commonUI.PauseMenuExitGame();
            yield return new WaitForSecondsRealtime(0.5f);
            TimeScaleControl(1.0f);
            if(onEngineExit != null) onEngineExit.Invoke();
        }

        // =====QuickRecap===== //
        private void QuickRecap()
        {
            // Opens the quick recap from the pause menu; its callback enables commonUI input again
            // once the recap is shown.
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                OnQuickRecap();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecap());
            }
        }

        private IEnumerator _QuickRecap()
        {
            GameGM.instance.commonUI.ShowQuickRecap(delegate() { EnableInput(InputGroupType.commonUI);});
            yield return null;
        }

        /// <summary>
        /// Dragging the quick recap is passed on only while commonUI input is enabled.
        /// </summary>
        private void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        /// <summary>
        /// Goes back to the pause menu with input blocked until the menu's callback enables it.
        /// </summary>
        private void QuickRecapBackToMenu()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                GameGM.instance.commonUI.QuickRecapBackToMenu(delegate() { EnableInput(InputGroupType.commonUI);});
            }
        }

        private void QuickRecapBackToGame()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecapBackToGame());
            }
        }

        /// <summary>
        /// Same resume sequence as _ResumeGame, started from the quick recap instead of the pause
        /// menu.
        /// </summary>
        private IEnumerator _QuickRecapBackToGame()
        {
            bool after321Count = false;
            GameGM.instance.commonUI.QuickRecapBackToGame();
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(delegate {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();
            yield return new WaitUntil(()=>after321Count);
            backgroundPresenter.PlayResumeAnim();
            TimeScaleControl(1.0f);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);
            yield return new WaitForSeconds(1.0f);
            EnableInput(InputGroupType.hud);
        }

        // =======Debug=====//
        [ContextMenu("Show 2D array")]
        public void DebugShowGridPos()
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
