/*
 * Runs the training mode of a memory card game as a chain of Unity coroutines. Init wires the
 * presenters and UI events, and GameStart plays the intro and countdown. Each question then builds
 * a shuffled grid of card kinds plus fire cards, shows it face up, turns it face down and scores
 * picks until only fire cards remain or a fire card is picked. Picks arrive through AnswerCheck,
 * which feeds ScoreCalculation and the record model, and QuestionEnd either loops back to
 * QuestionSetup or calls GameEnd. GameEnd waits for end data pushed in through
 * onGameEndDataFromAppToGame before it builds the result screen, whose buttons raise the exit,
 * next-training and continue-training events. Most handlers check inputEnableList, so the order of
 * EnableInput and DisableInput calls decides which taps count.
 */
using DG.Tweening;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameCommonUI;
using static HelperFunctions;

namespace m006_memorycard
{
    /// <summary>
    /// Derives from GameEngineBase, whose Init, GameStart, QuestionSetup, QuestionStart,
    /// CheckAnswer and QuestionEnd coroutines are each awaited at the start of the matching step
    /// here.
    /// </summary>
    public class GameEngineTraining : GameEngineBase
    {
        #region Variables and Events
        /// <summary>
        /// Raised once the end-state popup has appeared, so the host can collect the game record;
        /// the end sequence then blocks until GameEndDataProcessDone receives the host's reply.
        /// </summary>
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        /// <summary>
        /// The host answers through this event; AssignEvents binds it to GameEndDataProcessDone,
        /// which fills endData and releases the wait in _GameEnd.
        /// </summary>
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
        /// <summary>
        /// Reset to false in Init so each session waits for fresh end data instead of reading an
        /// earlier reply.
        /// </summary>
        bool receivedGameEndDataFromApp;
        private TrainingGameEndData endData;
        /// <summary>
        /// Holds the running result-screen animation so the result buttons can stop it with
        /// StopCoroutine before leaving.
        /// </summary>
        IEnumerator resultViewAnim;

        /// <summary>
        /// Input groups currently accepted. EnableInput never adds a group twice, so the single
        /// Remove in DisableInput is enough to turn a group off.
        /// </summary>
        List<InputGroupType> inputEnableList;

        public OnNextTrainingEvent onNextTraining;
        public OnContinueTrainingEvent onContinueTraining;
        // Variable for Reaction Time
        float lastReactTime;
        float reactionTime;
        private UnityEngine.EventSystems.PointerEventData tempDragData;

        /// <summary>
        /// Tri-state flags for the face-up preview: false while CloseAllCards is waiting, true once
        /// the screen or pause was pressed, and null outside that window so ScreenClicked ignores
        /// taps.
        /// </summary>
        bool? screenClicked;
        bool? pauseClicked;

        /// <summary>
        /// rowNum and cardNum describe the current grid; CreateRow sets them and InstantiateCards
        /// derives the number of cards per row from them.
        /// </summary>
        int rowNum;
        int cardNum;
        /// <summary>
        /// Length of the current run of same-kind correct picks; when it reaches that kind's count
        /// in usedTypeCount, the whole set was taken in a row and the pick counts as a combo.
        /// </summary>
        int cardComboClicked;
        int lastClickedType;
        /// <summary>
        /// Marks for the latest pick only, zero for a fire card; cumulativeMarks sums them across
        /// the question.
        /// </summary>
        int marks;
        int cumulativeMarks;

        /// <summary>
        /// Attributes of the cards still in play this question. Correct picks are removed, so the
        /// count falling to startFireCardNum signals that every set has been taken.
        /// </summary>
        public List<CardAttr> poolOfCardsAttr;
        public List<int> typePool;
        /// <summary>
        /// usedTypePool and usedTypeCount are parallel: index k holds a chosen kind and how many of
        /// its cards are in the grid. The question record's correctAns uses the same index.
        /// </summary>
        public List<int> usedTypePool;
        public List<int> usedTypeCount;
        /// <summary>
        /// Position indexes of every card picked this question, in pick order and including a fire
        /// card; it becomes the record's player answer.
        /// </summary>
        public List<int> userEnter;

        /// <summary>
        /// Time of the last pick or screen tap, used for the interval logged with each pick.
        /// </summary>
        float lastClickedTime;
        QuestionData tempRecord;
        /// <summary>
        /// Kind and combo availability of the previous pick, read by ScoreCalculation before
        /// _AnswerCheck overwrites them.
        /// </summary>
        int lastCardType;
        bool lastCardIsComboAvailable;

        BackgroundViewPresenter backgroundPresenter;
        CardViewPresenter cardViewPresenter;
        GameRecordModel recordModel;
        GameDataModel dataModel;

        /// <summary>
        /// questionEndTime is an absolute scaled-time deadline and timeLimit the full span, so
        /// QuestionTimerControl can derive the remaining fraction.
        /// </summary>
        bool startQuestionTimer;
        float questionTimer;
        float questionEndTime;
        float timeLimit;
        #endregion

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
        /// Drops every subscriber of the engine's events when the object is destroyed, including
        /// the inherited ready, restart and exit events.
        /// </summary>
        void OnDestroy()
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

        // Initialise Engine Phase
        public IEnumerator Init(List<GameObject> background)
        {
            // Base initialisation must finish first. SetupShortCut then caches the presenters and
            // models that every later step here dereferences.
            yield return StartCoroutine(base.Init());

            SetupShortCut();


            backgroundPresenter.Init();
            cardViewPresenter.Init();

            // Setup the Background from a list 
            if (!backgroundPresenter.GetCurrentBackground())
            {
                // Builds a background only when none exists yet, so running Init again keeps the
                // current one.
                backgroundPresenter.SetupBackground(background);
            }

            // Clearing the flag and endData makes _GameEnd wait for a new reply from the host
            // instead of reading data from a previous session.
            receivedGameEndDataFromApp = false;
            endData = null;

            inputEnableList = new List<InputGroupType>();

            startQuestionTimer = false;

            questionTimer = 0;
            questionEndTime = 0;
            timeLimit = 0;

            AssignEvents();

            SetupCommonUI();

            // One frame passes after the UI setup before onEngineReady is raised.
            yield return null;

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        /// <summary>
        /// Caches the singleton's presenters and models. This must run before any other method
        /// reads backgroundPresenter, cardViewPresenter, recordModel or dataModel.
        /// </summary>
        private void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            cardViewPresenter = GameGM.instance.cardViewPresenter;

            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

        }

        /// <summary>
        /// Each listener list is cleared before adding, because UnityEvent.AddListener keeps
        /// duplicates and a second Init would otherwise call each handler twice per event.
        /// </summary>
        void AssignEvents()
        {
            // Add the event to a specific card when click on
            cardViewPresenter.onCardClickedListener.RemoveAllListeners();
            cardViewPresenter.onCardClickedListener.AddListener(AnswerCheck);

            GameGM.instance.flipButtonView.onScreenClickedListener.RemoveAllListeners();
            GameGM.instance.flipButtonView.onScreenClickedListener.AddListener(ScreenClicked);

            // Add the event to Invalid clicking
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            // Pointer-downs that reach the canvases themselves are only logged as invalid input
            // and never affect play.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);

            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);

        }

        void SetupCommonUI()
        {
            // Setup the Common UI in HUD game Id
            HUDDataClass hudData = new HUDDataClass();
            // The HUD starts at question 0 with zero score and takes its scale from the data
            // model's star thresholds and maximum score.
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

            PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
            pauseMenuData.chineseName = dataModel.gameChineseName;
            pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // The quick-recap buttons route back into this engine so that they obey the commonUI
            // input check.
            pauseMenuData.recapToMenuAction = QuickRecapBackToMenu;
            pauseMenuData.recapToGameAction = QuickRecapBackToGame;

            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);

            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);

            // Setup Mini Training Progress
            GameGM.instance.commonUI.MiniTrainingProgressInit();
            // A click on the mini progress bar leads to ResultViewExitEngine through
            // OnClickMiniProgressBar.
            GameGM.instance.commonUI.AddProgressBarEvent(OnClickMiniProgressBar);
        }

        // Start Game Phase
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // startFromStart2 picks the shorter intro: only the second start animation with a 0.5
            // s wait and no BGM call. Otherwise the BGM starts and the full start animation gets 1
            // s.
            if(startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                // Play BGM once Ready Start
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);

                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }

         
            // Show Target Score according to training and normal
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                // In training, the score target is shown only when the current progress is zero,
                // so later rounds go straight to the countdown; other engines always show the
                // level-up target.
                if(dataModel.currentTrainingProgress.progress == 0)
                    yield return StartCoroutine(ShowTarget(TargetPopUpType.scoreTarget));
            }
            else
            {
                yield return StartCoroutine(ShowTarget(TargetPopUpType.levelUpScoreTarget));
            }

            // Show Count Down
            GameGM.instance.commonUI.Show321();
            // on321CountEnd is shared with the resume flows, which replace this listener, so it is
            // reset here before the countdown can end.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => {

                // The record, the game timer and the saved start time all begin when the countdown
                // ends, so the countdown is outside the game timer.
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);

                GameGM.instance.StartGameTimer();

                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                //2.	在game start time新增<gameStartTime的值=當前時間>
                recordModel.SaveStartGameTime(dataModel.gameStartTime);

                GameGM.instance.GameStartEnd();

                // Start Game & New Question
                StartCoroutine(QuestionSetup(true));

            });


        }

        /// <summary>
        /// Shows the score target popup and blocks until its end event sets the local flag, then
        /// waits another 0.5 s before the caller continues.
        /// </summary>
        IEnumerator ShowTarget(TargetPopUpType type)
        {
            bool target = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => { target = true; });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);

            yield return new WaitUntil(() => target);

            yield return new WaitForSeconds(0.5f);
        }

        #region Question Phase
        /// <summary>
        /// Builds the next grid. stageUpdate is true only for the first question from GameStart, so
        /// stage totals reset and stage data is created once per game; QuestionEnd calls this with
        /// the default false.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());

            if (stageUpdate)
            { 
                StageVarReset();

                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());

            }

            // Per-question state must be reset before CreateCardsList, which fills the newly
            // created typePool, usedTypePool and usedTypeCount.
            QuestionVarReset();

            // Create Row & Start Sym
            CreateRow(dataModel.startCardNum);
            CreateCardsList();

            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// stageScoreLimit accumulates the maximum achievable score of finished questions, so it
        /// resets only with the stage.
        /// </summary>
        void StageVarReset()
        {
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        void QuestionVarReset()
        {
            // Reset Values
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

            // Kinds are numbered from 1 up to dataModel.typePool. The other methods treat type 0
            // as a fire card, so no chosen kind can look like fire.
            for (int i = 1; i <= dataModel.typePool; i++)
            {
                typePool.Add(i);
            }

            // Creates a new list rather than calling Clear, because the previous list is still
            // held by the last question record.
            userEnter = new List<int>();

            lastCardType = 0;
            lastCardIsComboAvailable = false;

            lastReactTime = 0;
            reactionTime = 0f;
        }

        // Initialise Start/Display Game
        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());


            // lastReactTime marks the question start so ScreenClicked can record how long the
            // player looked at the open cards.
            lastReactTime = GameGM.instance.GetScaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetScaledGameTime());

            tempRecord = QuestionRecordSetup();
            // The record is tagged with the sub-level in force for this question; QuestionEnd may
            // raise it afterwards.
            tempRecord.level = dataModel.subLevel;

            InstantiateCards();
            lastClickedTime = GameGM.instance.GetScaledGameTime();

            // Cards open face up first, and input is enabled only after this 0.2 s step.
            yield return StartCoroutine(OpenAllCards());

            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);

            // CloseAllCards is started without waiting on it, so the question timer starts at once
            // while the cards stay face up for up to waitTime.
            StartCoroutine(CloseAllCards(dataModel.waitTime));
            StartQuestionTimer();
        }

        // Setup Record Model
        private QuestionData QuestionRecordSetup()
        {
            QuestionData temp = new QuestionData();

            return temp;
        }

        /// <summary>
        /// rowNum becomes the largest divisor of cardNum not above its square root, giving the
        /// squarest grid. 12 cards give sqrt 3.46, so 3 rows of 4. 10 cards give 3, then 10 % 3 =
        /// 1, so 2 rows of 5. A prime such as 7 falls to 1 row. cardNum must be positive: 0 gives
        /// rowNum 0, and the modulo then throws DivideByZeroException.
        /// </summary>
        void CreateRow(int _cardNum)
        {
            cardNum = _cardNum;
            rowNum = (int)Mathf.Sqrt(cardNum);

            while (cardNum % rowNum != 0)
            {
                rowNum --;
            }

            cardViewPresenter.LayoutSetup(rowNum);
        }

        /// <summary>
        /// Builds the deck as kind ids. It starts with startFireCardNum copies of fireID, then adds
        /// amtOfKind distinct kinds drawn without replacement, minKindNum copies each. It then tops
        /// up to cardNum by always adding to the kind with the fewest cards, the first one on a
        /// tie. With 12 cards, 2 fires and 3 kinds of 2 each, 8 cards exist, and the top-up moves
        /// the counts to 3,2,2, then 3,3,2, then 3,3,3, then 4,3,3.
        /// </summary>
        void CreateCardsList()
        {
            List<int> temp = new List<int>();

            for (int i = 0; i < dataModel.startFireCardNum; i++)
            {
                temp.Add(dataModel.fireID);
            }

            // At least two cards each
            for (int i = 0; i < dataModel.amtOfKind; i++)
            {
                // Removing the drawn kind from typePool keeps every chosen kind distinct, so
                // amtOfKind must not exceed the pool size.
                int randomType = typePool.ChooseRandomly();

                usedTypePool.Add(randomType);
                typePool.Remove(randomType);

                usedTypeCount.Add(dataModel.minKindNum);

                for (int j = 0; j < dataModel.minKindNum; j++)
                {
                    temp.Add(randomType);
                }
            }
            
            while (temp.Count < cardNum)
            {
                // At least one kind must have been chosen: Min on an empty usedTypeCount throws
                // InvalidOperationException.
                int findPoolValue = usedTypeCount.Min(); // found the lowest value
                int findPoolID = usedTypeCount.IndexOf(findPoolValue); // found the index of used type pool


                int randomType = usedTypePool[findPoolID];
                usedTypeCount[findPoolID]++;


                temp.Add(randomType);
            }

            // Shuffling happens before positions are assigned, so each CardAttr's pos_index is its
            // slot in the grid.
            temp.Shuffle();

            for (int i = 0; i < temp.Count; i++)
            {
                poolOfCardsAttr.Add(new CardAttr(temp[i], i));
            }           
        }

        /// <summary>
        /// Fills the question record's answer key, then creates each card view on its row. With 12
        /// cards in 3 rows, cardPerRow is 4, and card 9 goes on row 9 / 4 = 2.
        /// </summary>
        void InstantiateCards()
        {
            int cardPerRow = cardNum / rowNum;

            string debugPool = string.Empty;

            // One answer list per chosen kind, in usedTypePool order, so IndexOf on a card's kind
            // finds the matching list.
            for(int a = 0; a < usedTypePool.Count; a++)
            {
                tempRecord.correctAns.Add(new List<int>());
            }

            for (int i = 0; i < cardNum; i++)
            {
                // Save Correct Ans
                if (poolOfCardsAttr[i].type == 0) // Fire
                {
                    // Positions of type 0 cards are stored as fires; every other card's position
                    // is added to its kind's list.
                    tempRecord.fires.Add(i);
                }
                else
                {
                    tempRecord.correctAns[usedTypePool.IndexOf(poolOfCardsAttr[i].type)].Add(i);
                }

                // Create String for Debug
                if (i % cardPerRow == 0)
                {
                    debugPool += "\n";
                }
                debugPool += poolOfCardsAttr[i].type.ToString();
                debugPool += "\t";
            }

            for (int i = 0; i < cardNum; i++)
            {
                cardViewPresenter.CreateCard(poolOfCardsAttr[i], i / cardPerRow);

                bool isBurned = false;

                if (poolOfCardsAttr[i].type == 0)
                {
                    isBurned = true;
                }
               
                // Each starting card is logged with a burned flag that is true only for type 0.
                recordModel.CreateStartCardsDetails(dataModel.currentStage, dataModel.currentQuestion, poolOfCardsAttr[i], isBurned);
            }
        }

        /// <summary>
        /// Shows the flip button so the player can end the preview early, then opens every card.
        /// </summary>
        public IEnumerator OpenAllCards()
        {
            GameGM.instance.flipButtonView.CreateButton();
            GameGM.instance.flipButtonView.flipInstantly.SetActive(true);
            cardViewPresenter.InitOpenAllCards();

            yield return new WaitForSeconds(.2f);
        }

        /// <summary>
        /// Waits until the screen or pause is pressed or the delay runs out in scaled game time.
        /// While both flags are false, !flag is true and equals complete, so the loop keeps
        /// running. A press sets a flag to true, which makes !flag false and ends the wait. Both
        /// flags then return to null, so ScreenClicked ignores later taps.
        /// </summary>
        public IEnumerator CloseAllCards(float time)
        {
            bool complete = true;
            float timer = GameGM.instance.GetScaledGameTime() + time;
            screenClicked = false;
            pauseClicked = false;

            while((!screenClicked == complete && !pauseClicked == complete) && timer > GameGM.instance.GetScaledGameTime())
            {
                yield return new WaitForEndOfFrame();
            }

            screenClicked = null;
            pauseClicked = null;
            cardViewPresenter.CloseAllCards();

            yield return new WaitForSeconds(.2f);
            // The flip button is hidden 0.2 s after the cards turn face down.
            GameGM.instance.flipButtonView.flipInstantly.SetActive(false);

        }

        /// <summary>
        /// Counts only the first tap of the preview. !screenClicked == true holds only while the
        /// flag is false: a null flag makes the comparison false, and so does a true flag. The tap
        /// is logged with its delay from question start, and lastClickedTime is reset so the first
        /// pick's interval is measured from here.
        /// </summary>
        public void ScreenClicked(Vector3 _pos)
        {
            if (inputEnableList.Contains(InputGroupType.game))
            {
                if (!screenClicked == true)
                {
                    screenClicked = true;
                    recordModel.SaveScreenClick(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetScaledGameTime() - lastReactTime, _pos); // lastReactTime save back

                    lastClickedTime = GameGM.instance.GetScaledGameTime();
                }
            }
        }

        //v2 game functions

        IEnumerator QuestionGenerate(int totalFishGroup, int expectedConnectionPoints)
        {
            yield return null;
        }

        // Instantiate the question to Va & Vb
        private void InstantiateQuestion()
        {

        }
        #endregion

        #region Check Ans
        /// <summary>
        /// Game and HUD input are both disabled before the coroutine starts, so a second tap cannot
        /// score while this pick is processed. _AnswerCheck turns them back on unless this pick
        /// ends the question.
        /// </summary>
        private void AnswerCheck(CardView cv, Vector3 pos)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                DisableInput(InputGroupType.game);
                DisableInput(InputGroupType.hud);

                StartCoroutine(_AnswerCheck(cv, pos));
            }
        }
        IEnumerator _AnswerCheck(CardView cv, Vector3 pos)
        {
            yield return StartCoroutine(base.CheckAnswer());

            GameGM.instance.commonUI.PlaySFX(cardViewPresenter.flipSound);

            // The pick is timestamped before the flip animation, and its position enters userEnter
            // before the combo scan below reads it.
            float clickedTime = GameGM.instance.GetScaledGameTime();
            userEnter.Add(cv.attr.pos_index);

            // marks is reset so that a fire pick scores 0 in ScoreCalculation.
            bool isCorrect = false;
            bool isCombo = false;
            bool isComboAvailable = false;
            bool isLastQ = false;
            marks = 0;

            cv.FlipOpenAnimation();

            // A fire card ends the question as wrong. wrongQuestion counts it, input stays off
            // because isLastQ is true, and the flip button is shown again.
            if (cv.attr.type == 0)
            {
                dataModel.wrongQuestion++;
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
                isComboAvailable = true;

                // No Wrong Chose
                bool wrongChoosen = false;
                // Scans picks from newest to oldest, starting with the current card itself. Once a
                // different kind has been seen, any older pick of this card's kind means the set
                // was broken up, so no combo is possible. Picks A, B, A give A, then B, then A
                // after B, so a combo is not available; picks B, A, A leave it available.
                for (int i = userEnter.Count; i > 0; i--)
                {
                    // Picks are stored as positions, so listOfCards must be ordered by pos_index
                    // for this lookup to find the picked card.
                    if (cardViewPresenter.listOfCards[userEnter[i - 1]].attr.type != cv.attr.type)
                    {
                        wrongChoosen = true;
                    }
                    else if (wrongChoosen)
                    {
                        isComboAvailable = false;
                    }
                }

                // A change of kind restarts the run at 1, and repeating the kind extends it.
                // Reaching that kind's card count marks the pick as completing the set: a kind
                // with 3 cards picked three times in a row gives isCombo on the third pick.
                if (lastClickedType != cv.attr.type)
                {
                    cardComboClicked = 1;
                    lastClickedType = cv.attr.type;
                    isCombo = false;
                }
                else
                {
                    cardComboClicked++;

                    int typeIndex = usedTypePool.IndexOf(cv.attr.type);

                    if (usedTypeCount[typeIndex] == cardComboClicked) // Wanna to Combo
                    {
                        isCombo = true;
                    }

                }

                // The pick is the question's final one once every non-fire card has been picked;
                // 12 cards with 2 fires end on the 10th pick.
                if (userEnter.Count + dataModel.startFireCardNum == dataModel.startCardNum)
                {
                    isLastQ = true;
                }
                else
                {
                    isLastQ = false;
                }
            }
            if (!isLastQ)
            {
                // enable the mouse
                EnableInput(InputGroupType.game);
                EnableInput(InputGroupType.hud);

            }

            // Logs the card as picked, then logs the click with its interval since the previous
            // pick or screen tap.
            recordModel.SaveCardsDisappear(dataModel.currentStage, dataModel.currentQuestion, cv.attr, isCorrect, true, clickedTime);

            recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, clickedTime, clickedTime - lastClickedTime,
                isCorrect, isCombo, isComboAvailable, cv.attr.pos_index, pos);

            lastClickedTime = clickedTime;

            // ScoreCalculation must run before lastCardType and lastCardIsComboAvailable are
            // updated, because it reads the previous pick's values.
            ScoreCalculation(isCombo, isCorrect, isLastQ, cv.attr);


            lastCardIsComboAvailable = isComboAvailable;
            lastCardType = cv.attr.type;

            // A completed set clears the flag, so the next pick gets no cut-short bonus.
            if (isCombo)
            {
                lastCardIsComboAvailable = false;
            }


            if (cv.attr.type != 0)
            {
                // dataModel.combo was already raised in ScoreCalculation, so the first correct
                // pick plays variant 0, and any combo past 10 stays at 9.
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, Mathf.Clamp(dataModel.combo - 1, 0, 9));
                cv.CorrectAnimation();

                // Repeats the set-complete test; the group effect waits until the card's own
                // correct animation has finished.
                if (lastClickedType == cv.attr.type)
                {
                    int indexof = usedTypePool.IndexOf(cv.attr.type);
                    if (usedTypeCount[indexof] == cardComboClicked) // Wanna to Combo
                    {
                        // Wait for CorrectAnim to be finished
                        while (!cv.correctAnimFinished) { yield return new WaitForEndOfFrame(); }

                        cardViewPresenter.ComboAllCards(cv.attr.type);
                        GameGM.instance.commonUI.PlaySFX(cardViewPresenter.groupCorrectSound);
                    }
                }


                // Removing correct cards leaves only the fire cards in the pool once every set is
                // taken.
                poolOfCardsAttr.Remove(cv.attr);
            }

           

            // The question succeeds when only fire cards remain. A fire pick leaves the pool
            // unchanged and goes to the wrong branch. An ordinary correct pick matches neither
            // branch, so play continues.
            if(poolOfCardsAttr.Count == dataModel.startFireCardNum)
            {
                // Finish Question
                dataModel.correctQuestion++;
                StartCoroutine(QuestionEnd(true));
            }
            else if(!isCorrect)
            {
                StartCoroutine(QuestionEnd(false));               
            }
        }

        #endregion


        #region End Game
        /// <summary>
        /// Closes a question: saves the record, stops the timer and reveals all cards with a burn
        /// effect when wrong or a leaf effect when right. It then logs each unpicked card as
        /// disappearing and either ends the game or sets up the next question.
        /// </summary>
        IEnumerator QuestionEnd(bool isCorrect)
        {
            // The HUD shows the one-based number of the question just finished.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

            // Assignment shares the userEnter list object with the record rather than copying it.
            tempRecord.playerAns = userEnter;
            recordModel.SaveQuestionRecordRemainData(dataModel.currentStage, dataModel.currentQuestion, tempRecord, isCorrect);
            yield return StartCoroutine(base.QuestionEnd());

            StopQuestionTimer();

            if (!isCorrect)
            {
                yield return new WaitForSeconds(.25f);
                cardViewPresenter.OpenAllCards();

                yield return new WaitForSeconds(.5f);
                GameGM.instance.commonUI.PlaySFX(cardViewPresenter.fireSound);
                yield return StartCoroutine(cardViewPresenter.BurnAllCards());
            }
            else
            {
                cardViewPresenter.OpenAllCards();

                yield return new WaitForSeconds(.5f);
                GameGM.instance.commonUI.PlaySFX(cardViewPresenter.leafSound);
                yield return StartCoroutine(cardViewPresenter.LeafAllCards());

            }

            yield return new WaitForSeconds(.5f);

            // Only cards the player never picked are logged here; picked cards were logged in
            // _AnswerCheck.
            foreach(CardView item in cardViewPresenter.listOfCards)
            {   
                if(!userEnter.Contains(item.attr.pos_index))
                {
                    recordModel.SaveCardsDisappear(dataModel.currentStage, 
                        dataModel.currentQuestion, 
                        item.attr, 
                        isCorrect, 
                        false, 
                        GameGM.instance.GetScaledGameTime());
                }
            }

            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetScaledGameTime());

            SceneClear();

            // currentQuestion is zero-based, so with 10 questions the game ends after index 9.
            if (GameGM.instance.gameDataModel.currentQuestion == GameGM.instance.gameDataModel.totalQuestion - 1) // Last question
            {
                recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, dataModel.maxScore);
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetScaledGameTime());

                GameEnd(GameCommonUI.GameEndState.complete);
            }
            else if (dataModel.wrongQuestion == dataModel.wrongToLevelDown)
            {
                // Reaching wrongToLevelDown wrong questions also ends the game; with a limit of 3,
                // the third fire pick ends it.
                recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, dataModel.maxScore);
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetScaledGameTime());

                GameEnd(GameCommonUI.GameEndState.complete);
            }
            else // Other questions
            {
                // Otherwise the question index advances and QuestionSetup runs without
                // stageUpdate, so stage totals carry over.
                GameGM.instance.gameDataModel.currentQuestion++;
                // After a correct answer, subLevel rises when correctQuestion is a multiple of
                // correctToLevelUp, which must be non-zero. LoadSubLevelSettingData is given the
                // already-incremented value.
                if (isCorrect && dataModel.correctQuestion % dataModel.correctToLevelUp == 0)
                {
                    dataModel.LoadSubLevelSettingData(++dataModel.subLevel);
                }
                StartCoroutine(QuestionSetup());
            }
        }

        void SceneClear()
        {
            cardViewPresenter.ResetLabel();
        }

        void TimesUp()
        {

        }

        /// <summary>
        /// Ends the game as idle overtime, which _GameEnd saves as an inactive result.
        /// </summary>
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// StopAllCoroutines halts the question flow, including a pending card close or answer
        /// check, before the end sequence starts.
        /// </summary>
        void GameEnd(GameCommonUI.GameEndState state)
        {
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;
            int startLevel = dataModel.currentLevel;
            int endLevel = startLevel;


            GameGM.instance.StopGameTimer();

            // The level rises by one when the score reaches the two-star mark, falls by one below
            // the one-star mark and stays the same otherwise, always within 1 to 30. Level 30 with
            // a high score stays 30, and level 1 with a low score stays 1.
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

            // Only idle overtime and none are saved as inactive results.
            if(state == GameEndState.idleOvertime || state == GameEndState.none)
            {
                activeRecord = false;
            }
            else
            {
                activeRecord = true;
            }



            recordModel.SaveEndGameResult(starNum, activeRecord, endLevel);

            //3.	在game end time新增<gameEndTime的值=當前時間>
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            // The end time is taken in unscaled time, while the saved game length uses scaled
            // time.
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());

            float totalGameTime = GameGM.instance.GetScaledGameTime();

            // stats must hold at least three entries. They are filled with correct questions,
            // correct card picks and completed sets, in that order.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.totalCorrectCardClick.ToString();
            dataModel.stats[2].value = dataModel.totalSetClicked.ToString();

            recordModel.SaveStats(dataModel.stats);

            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);

            SceneClear();

            // Save the Game Engine Data
            if (onGameEnd != null)
            {
                // onGameEnd lets the host save data before the end-state popup is requested.
                onGameEnd.Invoke();
            }

            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() => { gameEndStateShown = true; });

            GameGM.instance.commonUI.CallGameEndStatePopup(state);

            yield return new WaitUntil(() => gameEndStateShown);          


            // The record is announced only after the popup has finished appearing.
            if (onRecordReady != null) 
            { 
                onRecordReady.Invoke(); 
            }

            // Wait for App input data
            yield return new WaitUntil(() => receivedGameEndDataFromApp);

            // By now GameEndDataProcessDone has stored endData; it is null until then, and every
            // endData read below depends on this wait.
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() => { gameEndStateClosed = true; });

            GameGM.instance.commonUI.CloseGameEndStatePopup();

            yield return new WaitUntil(() => gameEndStateClosed);
            // Setup Result Menu Data
            ResultMenuDataClass resultMenuData = new ResultMenuDataClass();

            // Parent Game Name
            resultMenuData.nameSpace = dataModel.tName;
            resultMenuData.engineType = GameController.GameEngine.training;

            //Training Progress
            resultMenuData.startProgress = endData.startProgress;
            resultMenuData.endProgress = endData.endProgress;
            resultMenuData.chineseName = dataModel.gameChineseName;

            //Progress Level
            resultMenuData.startLevel = startLevel;
            resultMenuData.endLevel = endLevel;


            if(GameGM.instance.currentGameEngine == GameController.GameEngine.normal)
            {
                resultMenuData.targetScore = dataModel.targetScore.ToString();
            }
            else if(GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                // target is nullable and read with Value, so the training progress must carry a
                // target.
                resultMenuData.targetScore = dataModel.currentTrainingProgress.target.Value.ToString();
            }

            resultMenuData.score = dataModel.currentScore.ToString();
            // A new high score needs strictly more than highestSelfScore; a tie does not count.
            if (dataModel.currentScore > dataModel.highestSelfScore)
            { resultMenuData.isNewHighScore = true; }
            else 
            { resultMenuData.isNewHighScore = false; }

            Color tempColor = new Color();
            // The scope colour is parsed from the HTML colour code stored for gameScope.
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            resultMenuData.scopeColor = tempColor;

            string[] statTitle = new string[3];
            string[] statContent = new string[3];

            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = "正確答案數";
            statTitle[2] = "選取組合數";
            // For example, a value of 7 with 10 questions gives 7/10 followed by the unit.
            statContent[0] = $"{dataModel.stats[0].value}" + "/" + dataModel.totalQuestion.ToString() + dataModel.stats[0].unit;
            statContent[1] = $"{dataModel.stats[1].value}" + dataModel.stats[1].unit;
            statContent[2] = $"{dataModel.stats[2].value}" + dataModel.stats[2].unit;

            resultMenuData.infoStatTitle = statTitle;
            resultMenuData.infoStatContent = statContent;


            // Buttons of Result Menu
            // Check for Training Finished or not
            if(endData.isFinishTodayProgress)
            {
                // Finishing the day's progress offers only the finish action. A progress of 1 or
                // more offers the next training, and anything lower offers to continue the same
                // training; those two cases keep an exit button on the right.
                resultMenuData.btnLeftTextType = ResultMenuBtnTextType.FinishTraining;
                resultMenuData.btnLeftAction = ResultViewFinishTraining;
                resultMenuData.btnRightEnable = false;
            }
            else if (endData.endProgress >= 1f) // Train Next
            {
                resultMenuData.btnLeftTextType = ResultMenuBtnTextType.NextTraining;
                resultMenuData.btnLeftAction = ResultViewStartNextTraining;
                resultMenuData.btnRightAction = ResultViewExitEngine;
            }
            else // Retry training
            {
                resultMenuData.btnLeftTextType = ResultMenuBtnTextType.ContinueTraining;
                resultMenuData.btnLeftAction = ResultViewRestartGame;
                resultMenuData.btnRightAction = ResultViewExitEngine;
            }

            // Setup Mini Training
            GameGM.instance.commonUI.MiniTrainingProgressViewSetup(endData.todayProgress);

            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);

            // End Result
            GameGM.instance.commonUI.ResultViewSetup(resultMenuData);

            // Setup Line Chart
            SetupLineChart();

            // Result View Animation
            if (resultViewAnim != null) { resultViewAnim = null; }
            // The animation is kept in resultViewAnim so that the exit paths can stop it before
            // leaving.
            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);

            // Idle for Result show in
            yield return new WaitForSeconds(2f);

            // Result-screen buttons stay blocked for 2 s while the view animates in.
            EnableInput(InputGroupType.commonUI);

        }

        // Process the App Data from App
        void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            // endData is stored before the flag is set, so the wait in _GameEnd never resumes with
            // a null endData.
            endData = trainingData;
            receivedGameEndDataFromApp = true;

        }

        /// <summary>
        /// Builds a 10-point chart. Blank, inactive points pad the left when fewer than 10 records
        /// exist, then up to 10 records follow, walked backwards so that entry 0 is the rightmost
        /// point. With 4 records there are 6 blanks, then entries 3, 2, 1 and 0. A null list sends
        /// empty lists.
        /// </summary>
        void SetupLineChart()
        {
            List<float> tempList = new List<float>();
            List<UnityEngine.Vector2> vector = new List<UnityEngine.Vector2>();
            List<bool> activeList = new List<bool>();

            List<TrainingGameRecord> trainingList = endData.lastTrainings;

            if(trainingList != null)
            {
                // Fill the List with Empty data if count less than 10
                float range = Mathf.Clamp(10 - trainingList.Count, 0, 10);

                for (int i = 0; i < range; i++)
                {
                    tempList.Add(0f);
                    activeList.Add(false);
                }

                // Add Data for Line Chart
                for (int i = Mathf.Clamp(trainingList.Count, 0, 10) - 1; i >= 0; i--)
                {
                    // Each value is marks over highestSelfScore, clamped to 0..1. marks is
                    // nullable and read with Value, so every shown record must have marks.
                    tempList.Add(Mathf.Clamp01((float)trainingList[i].marks.Value / dataModel.highestSelfScore));
                    activeList.Add(true);
                }
            }
            

            GameGM.instance.commonUI.SetupLineChart(tempList, vector, activeList, dataModel.highestSelfScore.ToString());
        }

        /// <summary>
        /// Drags on the result view pass through only while commonUI input is enabled.
        /// </summary>
        void OnCheckResultViewCanDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            { 
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }
        }

        /// <summary>
        /// Restarting from the result view continues the same training: after the 0.8 s transition,
        /// the mini progress bar has left and onContinueTraining is raised.
        /// </summary>
        void ResultViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                StartCoroutine(_ResultViewRestartGame());           
            }
        }

        IEnumerator _ResultViewRestartGame()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewRestartGame();

            //Mini Training Exit
            GameGM.instance.commonUI.MiniTrainingProgressBarOut();

            yield return new WaitForSeconds(.8f);

            if (onContinueTraining != null)
            {
                onContinueTraining.Invoke();
            }                   
        }

        // Test Replay
        public void ResultViewTestReplay()
        {
            // Leaves the result view and re-initialises GameGM in replay mode instead of raising
            // an engine event.
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                StartCoroutine(_ResultViewTestReplay());
            }
        }

        IEnumerator _ResultViewTestReplay()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(.8f);

            // Init Game
            GameGM.instance.Init(GameController.GameEngine.replay, null);
        }

        /// <summary>
        /// Moves on through onNextTraining once the 0.8 s transition finishes.
        /// </summary>
        void ResultViewStartNextTraining()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(_ResultViewStartNextTraining());
            }
        }

        IEnumerator _ResultViewStartNextTraining()
        {
            DisableInput(InputGroupType.commonUI);
            GameGM.instance.commonUI.ResultViewNextTraining();

            yield return new WaitForSeconds(.8f);

            if (onNextTraining != null)
            {
                onNextTraining.Invoke();
            }
        }

        /// <summary>
        /// Finishing the training exits through onEngineExit like the exit button, but with the
        /// finish transition.
        /// </summary>
        void ResultViewFinishTraining()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(_ResultViewFinishTraining());
            }
        }

        IEnumerator _ResultViewFinishTraining()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewFinishTraining();

            yield return new WaitForSeconds(.8f);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }


        // Mini Progress Bar 
        void OnClickMiniProgressBar()
        {
            // A click on the mini progress bar plays its own feedback, then exits the engine the
            // same way as the exit button.
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ClickedMiniTrainingProgressBar();
                ResultViewExitEngine();
            }
        }

        /// <summary>
        /// Each result action checks commonUI input and then disables it in its coroutine, so a
        /// second button press during the 0.8 s transition is ignored.
        /// </summary>
        void ResultViewExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {             
                OnExit();
                StartCoroutine(_ResultViewExitEngine());
            }
        }

        IEnumerator _ResultViewExitEngine()
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            GameGM.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(.8f);

            // Call the event to End Engine and Load Level Scene
            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        /// <summary>
        /// Plays the result sequence in a fixed order, each step waiting for the previous one: the
        /// view, the mini progress view, the name, stars, stats and details, then the training bar
        /// from endData's start progress to its end progress. Only two or more stars make the view
        /// shine.
        /// </summary>
        IEnumerator PlayGameEndResultAnim(int star)
        {
            // Assign Star Variable
            if(star >= 2) // Two star and above only Glows
            {
                GameGM.instance.commonUI.CanShine(true);
            }
            else
            {
                GameGM.instance.commonUI.CanShine(false);
            }

            GameGM.instance.commonUI.ShowResultView();
            yield return new WaitForSeconds(1f);

            //Show Mini Training Progress View
            GameGM.instance.commonUI.ShowMiniTrainingProgressView();

            // Show Name
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());

            // Show Star
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));

            // Show Stat
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());

            // Show Detail
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());

            // Show Training Progress Bar
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowTrainingBar(
                dataModel.tName, 
                endData.startProgress, 
                endData.endProgress,
                dataModel.targetScore));
            yield return null;
        }

        // Get amount of Stars of Player get
        private int DetermineStarNum(int currentScore)
        {
            // Returns the highest star tier reached. With thresholds of 100, 200 and 300, a score
            // of 250 gives 2 and a score of 99 gives 0.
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
            { return 0; }
        }
        #endregion

        #region Input Control

        /// <summary>
        /// The hud group also makes the HUD interactable, and commonUI turns on raycast blocking
        /// for the UI blocker; the game group is only tracked in the list.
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
        /// List.Remove takes out a single entry, which is enough because EnableInput keeps each
        /// group in the list at most once.
        /// </summary>
        public void DisableInput(InputGroupType theType)
        {
            inputEnableList.Remove(theType);

            if (theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(false);
            }

            if(theType == InputGroupType.commonUI)
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
        }
        void HUDViewInputUpdate(bool canInput)
        {
            // Update HUD Input read
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }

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
        /// Logs a tap on the game canvas as invalid input, with unscaled time and the world point
        /// under the press; Camera.main must exist.
        /// </summary>
        void InvalidGameInputReceive(UnityEngine.EventSystems.PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid,
                    GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        void InvalidUIInputReceive(UnityEngine.EventSystems.PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid,
                    GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }
        #endregion

        #region Score Calculations
        /// <summary>
        /// A correct pick raises dataModel.combo, which counts correct picks in the question. It
        /// earns baseScore, or baseScore plus setBonus when it completes a set. A fire pick earns
        /// nothing and leaves combo unchanged.
        /// </summary>
        void ScoreCalculation(bool isCombo, bool isCorrect, bool isLastQ, CardAttr attr)
        {
            if (isCorrect)
            {
                dataModel.combo++;

                if (!isCombo)
                {
                    marks = dataModel.baseScore;
                }
                else
                {
                    dataModel.setClicked++;
                    marks = dataModel.baseScore + dataModel.setBonus;
                }
            }

            // remainScore is the most one question can yield: with 3 kinds, setBonus 5, 12 cards,
            // 2 fires and baseScore 10, it is 15 + 100 = 115.
            int remainScore = usedTypePool.Count * dataModel.setBonus + (dataModel.startCardNum - dataModel.startFireCardNum) * dataModel.baseScore;
            // Mid-question, the reported maximum is the finished questions' limit plus this
            // question's full value. On the final pick, remainScore is folded into
            // stageScoreLimit, which gives the same total: with a limit of 230, both give 345.
            int maxScore = CalculateMaxStageScore(0) + remainScore;

            // Per-question bests and game totals are updated only on the final pick, which also
            // covers a fire pick.
            if (isLastQ)
            {
                if (dataModel.combo > dataModel.highestCombo)
                {
                    dataModel.highestCombo = dataModel.combo;
                }

                if (dataModel.setClicked > dataModel.highestSetClicked)
                {
                    dataModel.highestSetClicked = dataModel.setClicked;
                }

                dataModel.totalSetClicked += dataModel.setClicked;
                dataModel.totalCorrectCardClick += dataModel.combo;

                maxScore = CalculateMaxStageScore(remainScore);
            }

            if (isCorrect)
            {
                cumulativeMarks += marks;
                GameGM.instance.commonUI.hud.AddGameScore(marks);
                dataModel.currentScore += marks;
            }

            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, maxScore);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, cumulativeMarks, dataModel.currentScore, remainScore);

            int saveMarks = marks;
            int saveIndex = attr.pos_index;

            // Cut-short case: the previous pick could still have formed a set and this pick
            // switches kind, so the logged value becomes baseScore plus setBonus while marks stays
            // as earned. With base 10 and bonus 5, picking A and then B logs 15 for B; a fire pick
            // still logs 0.
            if (lastCardIsComboAvailable && lastCardType != attr.type)
            {
                saveMarks = dataModel.baseScore + dataModel.setBonus;
                Debug.Log("Cut Short Bonus");
            }

            if (!isCorrect)
            {
                saveMarks = 0;
            }

            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, saveIndex, marks, dataModel.currentScore, saveMarks);
            recordModel.SaveInputMarks(dataModel.currentStage, dataModel.currentQuestion, saveIndex, marks, dataModel.currentScore, saveMarks);

        }

        /// <summary>
        /// Adds scoreLimit to the stage total and returns it; called with 0, it only reads the
        /// current total.
        /// </summary>
        int CalculateMaxStageScore(int scoreLimit)
        {
            dataModel.stageScoreLimit += scoreLimit;

            return dataModel.stageScoreLimit;
        }

        #endregion
        #region Time Control

        /// <summary>
        /// Sets an absolute deadline in scaled game time, using the given span or
        /// dataModel.questionTime. The span must be positive, because QuestionTimerControl divides
        /// by it.
        /// </summary>
        private void StartQuestionTimer(float? questionTime = null)
        {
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

        private void StopQuestionTimer()
        {
            startQuestionTimer = false;
        }

        /// <summary>
        /// Only sets the flag; the deadline stays where StartQuestionTimer put it.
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
        /// Remaining time is clamped to 0..timeLimit and sent to the HUD as a fraction: a 30 s
        /// limit with 12 s gone gives 18 / 30 = 0.6. At zero, the timer stops before TimesUp, so
        /// TimesUp is called once.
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

        #region PauseMenu

        /// <summary>
        /// Setting pauseClicked ends a running wait in CloseAllCards, so pausing during the preview
        /// turns the cards face down. The time scale goes to 0 and game and HUD input are switched
        /// off; commonUI input returns once the pause page has come in.
        /// </summary>
        void PauseGame()
        {
            if (CheckInputEnabled(InputGroupType.hud))
            {
                pauseClicked = true;

                OnPause();
                StopQuestionTimer();
                TimeScaleControl(0f);
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);

                backgroundPresenter.PlayPauseAnim();
                GameGM.instance.commonUI.hud.PlayHUDAnim("out");

                // Setup HUD Data
                HUDDataClass tempHUDData = new HUDDataClass();

                tempHUDData.gameIcon = dataModel.gameIcon;
                tempHUDData.currentScore = dataModel.currentScore;
                tempHUDData.firstStarScore = dataModel.oneStarScore;
                tempHUDData.secondStarScore = dataModel.twoStarScore;
                tempHUDData.thirdStarScore = dataModel.threeStarScore;

                // Setup Pause Menu
                PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();

                pauseMenuData.chineseName = dataModel.gameChineseName;
                pauseMenuData.scope = dataModel.gameScopeChinese;
                pauseMenuData.currentLevel = dataModel.currentLevel;

                pauseMenuData.pageInEndAction = () => EnableInput(InputGroupType.commonUI);

                pauseMenuData.resumeAction = ResumeGame;
                pauseMenuData.exitAction = PauseMenuExitEngine;

                pauseMenuData.quickRecapAction = QuickRecap;

                GameGM.instance.ShowPauseMenu(tempHUDData, pauseMenuData);

            }
        }

        /// <summary>
        /// Resumes only while commonUI input is enabled, then disables it so the resume cannot be
        /// triggered twice.
        /// </summary>
        void ResumeGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame());
            }
        }

        /// <summary>
        /// WaitForSecondsRealtime is needed because the time scale is still 0 here and scaled waits
        /// would not advance. After the countdown, the time scale, question timer and game input
        /// return, and the HUD, including the pause button, follows one second later.
        /// </summary>
        IEnumerator _ResumeGame()
        {
            bool after321Count = false;

            GameGM.instance.PauseMenuResumeGame();

            yield return new WaitForSecondsRealtime(.5f);

            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => {

                after321Count = true;
                
            });
            GameGM.instance.commonUI.GameResumeEvent();

            yield return new WaitUntil(() => after321Count);
            backgroundPresenter.PlayResumeAnim();
            TimeScaleControl(1f);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);
            yield return new WaitForSeconds(1f);
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Restarts from the pause menu: stops the game timer, shows the restart popup, clears the
        /// scene and coroutines, then restores the time scale and raises onEngineRestart with the
        /// current engine.
        /// </summary>
        void PauseViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseViewRestartGame());
            }
        }

        IEnumerator _PauseViewRestartGame()
        {
            bool afterRestartPopupShown = false;

            GameGM.instance.StopGameTimer();

            backgroundPresenter.PlayRestartAnim();
            GameGM.instance.commonUI.PauseMenuRestartGame();

            yield return new WaitForSecondsRealtime(.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);
            GameReset();

            if (onEngineRestart != null)
            {
                TimeScaleControl(1f);
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
            }
        }



        /// <summary>
        /// Clears the card labels and then stops every coroutine running on this engine.
        /// </summary>
        void GameReset()
        {
            Debug.Log("Reset Game");

            
            SceneClear();
            StopAllCoroutines();
        }

        void PauseMenuExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseMenuExitEngine());
            }
        }

        /// <summary>
        /// Restores the time scale that PauseGame set to 0 before raising onEngineExit.
        /// </summary>
        IEnumerator _PauseMenuExitEngine()
        {
            GameGM.instance.commonUI.PauseMenuExitGame();

            yield return new WaitForSecondsRealtime(.5f);

            TimeScaleControl(1f);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        #endregion

        #region QuickRecap
        /// <summary>
        /// commonUI input stays off until the recap has appeared and its callback turns it back on.
        /// </summary>
        void QuickRecap()
        {
            if(CheckInputEnabled(InputGroupType.commonUI))
            {
                OnQuickRecap();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecap());
            }
        }

        IEnumerator _QuickRecap()
        {

            GameGM.instance.commonUI.ShowQuickRecap(() => { EnableInput(InputGroupType.commonUI); });

            yield return null;
        }

        void OnCheckQuickRecapCanDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        /// <summary>
        /// Input is blocked while the recap returns to the menu, then restored by the callback.
        /// </summary>
        void QuickRecapBackToMenu()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                GameGM.instance.commonUI.QuickRecapBackToMenu(() => { EnableInput(InputGroupType.commonUI); });
            }
        }

        void QuickRecapBackToGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecapBackToGame());
            }
        }

        /// <summary>
        /// Returning to the game from the recap follows the same sequence as _ResumeGame: a
        /// realtime wait, the countdown, then the time scale, timer and game input, with the HUD
        /// one second later.
        /// </summary>
        IEnumerator _QuickRecapBackToGame()
        {
            bool after321Count = false;

            GameGM.instance.commonUI.QuickRecapBackToGame();

            yield return new WaitForSecondsRealtime(.5f);

            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => {

                after321Count = true;

            });
            GameGM.instance.commonUI.GameResumeEvent();

            yield return new WaitUntil(() => after321Count);
            backgroundPresenter.PlayResumeAnim();
            TimeScaleControl(1f);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);
            yield return new WaitForSeconds(1f);
            EnableInput(InputGroupType.hud);
        }
        #endregion

        #region Debug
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
        #endregion
    }
}
