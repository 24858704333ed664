using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Linq;

namespace m013_clickbyorder
{
    [Serializable]
    public class OnRecordReadyEvent : UnityEvent { }

    [Serializable]
    public class OnGameEndEvent : UnityEvent { }

    [Serializable]
    public class OnGameEndDataFromAppToGameEvent : UnityEvent<TrainingGameEndData> { }

    [Serializable]
    public class OnNextTrainingEvent : UnityEvent { }

    [Serializable]
    public class OnContinueTrainingEvent : UnityEvent { }

    public class GameEngineTraining : GameEngineBase
    {
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
        private bool receivedGameEndDataFromApp;
        private TrainingGameEndData endData;
        private IEnumerator resultViewAnim;
        private List<InputGroupType> inputEnableList;
        public OnNextTrainingEvent onNextTraining;
        public OnContinueTrainingEvent onContinueTraining;

        //Logics
        private float lastReactTime;
        private float inputReactionTime;
        private PointerEventData tempDragData;
        private bool isReversed;
        private int scoreThisQuestion;
        private List<int> answerOrder;      //the answer list that the player needs to correctly click
        private List<int> playerAns;        //the list that player clicked (demonstrates the sequence the answers was clicked)
        private List<int> allPosition;      //list containing all position (used as a reference when generating random ordering for the answer)
        private int thisQuestionScore;      //the score that the player accumulated in current question
        private int correctCount;           //different from the player ans, this is the count of correct answers the player clicked correctly (optimally it should increase by 1 each correct click)
        private int inputRecId;             //for recording the particular input markings

        //Views
        private SharedGameViewPresenter sharedPresenter;             //used to talk to the viewpresenter directly when we update some values or calling UnityEvents
        private BackgroundViewPresenter backgroundPresenter;
        private StarViewPresenter starPresenter;

        //Models
        private GameRecordModel recordModel;
        private GameDataModel dataModel;

        //Question Timer
        private bool startQuestionTimer;
        private float questionTimer;
        private float questionEndTime;
        private float timeLimit;

        #region Start & Update
        protected override void Start()
        {
            base.Start();
            startQuestionTimer = false;
        }

        protected override void Update()
        {
            base.Update();
        }
        #endregion

        private void OnDestroy()
        {
            // All public events lose their listeners on destroy, so nothing keeps calling into
            // this destroyed engine.
            onEngineReady.RemoveAllListeners();
            onRecordReady.RemoveAllListeners();

            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();

            onGameEnd.RemoveAllListeners();
            onGameEndDataFromAppToGame.RemoveAllListeners();

            onNextTraining.RemoveAllListeners();
            onContinueTraining.RemoveAllListeners();
        }

        #region matches - game start
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            //set up shortcut to the viewpresenter
            SetupShortCut();

            //sharedPresenter & star view presenter & background view presenter init
            //Game Specific Viewpresenter also has to be initialized here easch time the game starts, in COMMON VIEW.
            //As each game will have their own custom viewpresenter.
            sharedPresenter.Init();
            backgroundPresenter.Init();
            starPresenter.Init();
            //setup background if there is none yet.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            //set particles to false initially.
            backgroundPresenter.ParticlesActive(false);
            receivedGameEndDataFromApp = false;
            endData = null;
            //Neccesary components setup
            inputEnableList = new List<InputGroupType>();

            //Timer
            startQuestionTimer = false;
            questionTimer = 0;
            questionEndTime = 0;
            timeLimit = 0;

            //Assigning Events
            AssignEvents();

            SetupCommonUI();

            lastReactTime = 0;
            inputReactionTime = 0;

            // The frame wait lets the setup above settle before onEngineReady listeners run.
            yield return null;

            //note: we call the unity events after everything is setup. 
            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        //reference to the view and model is so useful for a lot of functions.
        private void SetupShortCut()
        {
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            starPresenter = GameGM.instance.starViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
        }

        private void AssignEvents()
        {
            // Listeners are cleared before being added, so repeated Init calls do not stack
            // handlers.
            starPresenter.onStarClicked.RemoveAllListeners();
            starPresenter.onStarClicked.AddListener(AnswerCheck);       //assigning the event that will be called when user clicks on the object

            //for assorted inputs on bg / ui canvas
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            //app to game event (on gameEndDataProcessDone => on app calls SendGameEndDataToViewer())
            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        private void SetupCommonUI()
        {
            //hud setup 
            HUDDataClass hudData = new HUDDataClass();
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

            //pause menu setup
            PauseMenuDataClass pauseData = new PauseMenuDataClass();
            pauseData.chineseName = dataModel.gameChineseName;
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            pauseData.recapToMenuAction = QuickRecapBackToMenu;
            pauseData.recapToGameAction = QuickRecapBackToGame;

            //QuickRecap Setup
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);

            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            //setup commonUI with retrieved data
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
            GameGM.instance.commonUI.MiniTrainingProgressInit();
            GameGM.instance.commonUI.AddProgressBarEvent(OnClickMiniProgressBar);
        }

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
                //hud & normal animations
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                //there is only one animation for background animations with views, so we put it here.
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }

            //start showing game score target
            if(GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                if(dataModel.currentTrainingProgress.progress == 0)
                {
                    yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.scoreTarget));
                }
            }
            else//from level up
            {
                yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            }

            //"Ready Go!!" animation
            GameGM.instance.commonUI.Show321();
            // The listener is replaced every time so that the countdown end starts the game only
            // once, even after restarts.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();    //we want to proceed to the code only once, so every time we remove the event before adding
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                //start timer for recording the game time
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                recordModel.SaveStartGameTime(dataModel.gameStartTime);

                //Triggering particle in the background
                backgroundPresenter.ParticlesActive(true);

                GameGM.instance.GameStartEnd();

                //start first question
                StartCoroutine(QuestionSetup(stageLevelChange: true, stageUpdate: true));
            });
        }

        #endregion

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // The local flag is captured by the listener and released when the popup ends. A
            // further half second then passes before returning.
            bool afterTargetPopup = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate {

                afterTargetPopup = true;

            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => afterTargetPopup);
            yield return new WaitForSeconds(0.5f);
        }

        #region matches - question update

        private IEnumerator QuestionSetup(bool stageLevelChange, bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());

            //it will reach here is when first game start and when finishes stage.
            if (stageUpdate)
            {
                // Stage variables are reset only when stageUpdate is set. Here that is the first
                // question, so the stage limit then accumulates across all questions.
                StageVarReset();
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }
            //this will reach if it is first game start or it reaches correct or wrong condition, the starNum will change.
            if (stageLevelChange)
            {
                //Note in this function, there will be no change if there is no level up followed by true or false
                dataModel.UpdateStageLevelData(dataModel.stageLevel);
            }
            //variable reset before given out new question
            QuestionVarReset();
            //this is where the detailed calculation of the answer order is done (taking into account the current starNum, which is derived from the previous function)
            AnswerOrderSetup(dataModel.starNum);
            StartCoroutine(QuestionStart());
        }

        private void StageVarReset()
        {
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        private void QuestionVarReset()
        {
            scoreThisQuestion = 0;
            answerOrder = new List<int>();
            playerAns = new List<int>();
            allPosition = new List<int>();

            //setup list with all the position
            for (int i = 1; i < dataModel.starRange + 1; i++)
            {
                allPosition.Add(i);
            }

            thisQuestionScore = 0;
            correctCount = 0;
        }

        private IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            //start recording the time for this particular question
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

            //record down the answer order for this question
            recordModel.SaveStartQuestionInfo(dataModel.currentStage, dataModel.currentQuestion, dataModel.stageLevel, answerOrder, isReversed);

            //hide hint object when the question is equal to the set to hide
            if (dataModel.currentQuestion == dataModel.questionToHideHint)
            {
                backgroundPresenter.SetHintObject(false);
            }

            yield return StartCoroutine(CreateStars());

            // Reaction time for the first tap is measured from here, after every star has been
            // created.
            lastReactTime = GameGM.instance.GetUnscaledGameTime();

            //can accept input for background stars -> please use "game input group"
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Positions are drawn from allPosition and removed once chosen, so one question never
        /// repeats a star position. starNum must not exceed starRange for every draw to find a free
        /// position.
        /// </summary>
        private void AnswerOrderSetup(int starNum)
        {
            float randomNum = UnityEngine.Random.value;
            // Random.value lies in [0,1], so the reversed and normal modes are picked about
            // equally often.
            isReversed = randomNum > .5f ? true : false;    //50% normal, 50% reversed

            //create list for the ordering needed to be clicked. (can use allPosition as a reference to exclude the ordering that already existed)
            for(int i = 0; i < starNum; i++)
            {
                int position = HelperFunctions.ChooseRandomly(allPosition);
                answerOrder.Add(position);
                allPosition.Remove(position);
            }
        }

        private IEnumerator CreateStars()
        {
            //instantiate normal star
            if (isReversed)       //reverse order
            {
                //creating the stars with delay
                for (int i = dataModel.starNum - 1; i >= 0; i--)
                {
                    //determine color tone, 0 = white, 1 = blue
                    int colorTone = UnityEngine.Random.Range(0, 2);

                    GameGM.instance.commonUI.PlaySFX(starPresenter.starCreated);
                    yield return StartCoroutine(starPresenter.CreateStarsInTheParent(isReversed, colorTone, answerOrder[i], dataModel.consecutiveCorrect));
                    recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, answerOrder[i].ToString(), GameGM.instance.GetUnscaledGameTime());
                }
            }
            else //normal
            {
                //creating the stars with delay
                for (int i = 0; i < dataModel.starNum; i++)
                {
                    //determine color tone, 0 = white, 1 = blue
                    int colorTone = UnityEngine.Random.Range(0, 2);

                    GameGM.instance.commonUI.PlaySFX(starPresenter.starCreated);
                    yield return StartCoroutine(starPresenter.CreateStarsInTheParent(isReversed, colorTone, answerOrder[i], dataModel.consecutiveCorrect));
                    recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, answerOrder[i].ToString(), GameGM.instance.GetUnscaledGameTime());
                }
            }

            // Stars are created one at a time, each creation awaited, so this wait only begins
            // after the last star appears.
            yield return new WaitForSeconds(dataModel.changeColorWaitTime);

            starPresenter.StartAnimTrigger();

            GameGM.instance.commonUI.PlaySFX(backgroundPresenter.questionStartSound);
        }


        #endregion

        #region matches - question answering and stage update

        private void AnswerCheck(StarView sv, PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                bool thisQuestionEnds = false;
                bool getFullQuestionBonus = false;
                bool isCorrect = false;

                //remove so that this star can't be "clicked" again
                sv.onStarClicked.RemoveAllListeners();

                //geting the reaction time for this round
                inputReactionTime = GameGM.instance.GetUnscaledGameTime() - lastReactTime;
                lastReactTime = GameGM.instance.GetUnscaledGameTime();

                //add to the answer list (worry about the the correctness here)
                playerAns.Add(sv.id);

                // The expected star is always at index 0, because each correct tap removes the
                // front entry. This holds in reversed mode too, since only the display order is
                // flipped in CreateStars.
                if (sv.id == answerOrder[0])
                {   //accurate answer
                    isCorrect = true;
                    correctCount++;

                    //stars animation update - with timing
                    sv.CorrectAnim();

                    //SFX for correct
                    int bonusRank = Mathf.Clamp(dataModel.starNum - answerOrder.Count, 0, 9);
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, bonusRank);

                    //list modification => remove the item that the player clicked correctly
                    answerOrder.RemoveAt(0);                        //remove the item that the player chose (which is correct at this case)

                    //answer checking end condition
                    if (answerOrder.Count == 0)     //if all of the answers are click correctly by the users, we end this question => so set this variable to true
                    {
                        getFullQuestionBonus = true;
                        thisQuestionEnds = true;
                        isCorrect = true;
                        dataModel.consecutiveCorrect++;
                        dataModel.consecutiveWrong = 0;

                        if (!isReversed)
                        {
                            if(dataModel.highestOrderNum < correctCount)
                            {
                                dataModel.highestOrderNum = correctCount;
                            }
                        }
                        else
                        {
                            if (dataModel.highestReverseOrderNum < correctCount)
                            {
                                dataModel.highestReverseOrderNum = correctCount;
                            }
                        }
                    }

                }
                else
                {   //wrong answer
                    thisQuestionEnds = true;
                    isCorrect = false;
                    dataModel.consecutiveCorrect = 0;
                    dataModel.consecutiveWrong++;
                }

                //recording come in the last
                recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, sv.id.ToString(), GameGM.instance.GetUnscaledGameTime(), isCorrect);
                //if sv.id is in the answer list, recording for that star that has been missed in the answer
                if (!isCorrect)
                {
                    // The remaining entries in answerOrder are the stars the player never reached.
                    // The tapped star is skipped because its detail record was already written
                    // above.
                    for (int i = 0; i < answerOrder.Count; i++)
                    {
                        //record down all the answerOrder left that is missed by user
                        if (answerOrder[i] != sv.id)
                        {
                            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, answerOrder[i].ToString(), GameGM.instance.GetUnscaledGameTime());
                        }
                    }
                }
                // The input record id is kept so that ScoreCalculation can attach marks to this
                // same input.
                inputRecId = recordModel.CreateInputRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), inputReactionTime, sv.id.ToString(), isCorrect, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.position));

                //score calcultion
                ScoreCalculation(isCorrect, getFullQuestionBonus, sv);

                //if the condition is met, end the question
                if (thisQuestionEnds)
                {
                    // QuestionEnd is started only on a wrong tap or when the last star is tapped.
                    // Correct taps in between keep the question running with input still enabled.
                    StartCoroutine(QuestionEnd(isCorrect, sv));
                }
            }
        }

        #endregion

        #region QuestionEnd and Game End

        private IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(base.CheckAnswer());
        }

        private void TimesUp()
        {
        }

        private IEnumerator QuestionEnd(bool? isCorrect, StarView sv)
        {
            bool trueResult = true;

            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            yield return StartCoroutine(base.QuestionEnd());

            //update the question count
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

            //question record ending
            //also record down how much score u got this round
            recordModel.SaveEndQuestionResult(dataModel.currentStage, dataModel.currentQuestion, playerAns, correctCount, isCorrect);

            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

            //level modification after the current question ends (regardless of points).
            bool isStageLevelChanged = false;
            // isCorrect is nullable, so comparing against a real bool keeps null out of the
            // correct branch. A null result is handled like a wrong one here, but the separate
            // false check below it skips the shake animation.
            if (isCorrect == trueResult)
            {
                dataModel.correctQuestion++;
                // The modulo makes a level change fire once every correctToLevelUp correct answers
                // in a row, not only once. For example, with 3 it fires at 3, 6, 9 consecutive
                // correct. The same rule applies to wrong answers below.
                if (dataModel.consecutiveCorrect > 0 && dataModel.consecutiveCorrect % dataModel.correctToLevelUp == 0)
                {
                    dataModel.stageLevel++;
                    //clamping should be done here
                    dataModel.stageLevel = Mathf.Clamp(dataModel.stageLevel, 1, dataModel.maxLevel);
                    isStageLevelChanged = true;
                }
            }
            else
            {
                if(dataModel.consecutiveWrong > 0 && dataModel.consecutiveWrong % dataModel.wrongToLevelDown == 0)
                {
                    dataModel.stageLevel--;
                    //clamping should be done here
                    dataModel.stageLevel = Mathf.Clamp(dataModel.stageLevel, 1, dataModel.maxLevel);
                    isStageLevelChanged = true;
                }
            }

            //if some stars are not answered correctly -> play that object's incorrect answer anim => other stars disappear after animation
            if (isCorrect == false)
            {
                GameGM.instance.commonUI.AnswerWrong(true);
                sv.IncorrectShakeAnim();

                //do the others after the incorrect have done the shake

                while (!sv.incorrectShakeAnimFinished)
                {
                    yield return null;
                }

                starPresenter.LostGameDisappearAnimTrigger();
            }
            else
            {
                GameGMBase<GameGM>.instance.commonUI.AnswerCorrect(0, false);
            }

            yield return new WaitForSeconds(1f);


            // Stars still left from a question that ended early are removed before the next
            // question or the game end.
            SceneClear();
            //prepare next question
            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup(stageLevelChange: isStageLevelChanged, stageUpdate: false));
            }
            else
            {
                //triggering the shooting star particles in the end of the game
                backgroundPresenter.ShootingStarsParticle();

                //game end wait
                yield return new WaitForSeconds(3f);

                //the last record
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());

                GameEnd(GameCommonUI.GameEndState.complete);
            }
        }

        private void SceneClear()
        {
            //need a away to remove the remaining stars if there is any (if the question end early - theres those missing stars to be removed)
            starPresenter.RemoveStars();
        }

        //////////////////////////////////////////////////////////
        /// CALL FOR GAME IDLE
        /// //////////////////////////////////////////////////////
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }


        /// <summary>
        /// Stopping every coroutine first ends any running question, delay or animation loop of
        /// this engine before the end sequence starts. This applies to the idle path too.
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

            int startLevel = dataModel.currentLevel;
            int endLevel = startLevel;

            GameGM.instance.StopGameTimer();

            //determine if a level up or down should happen
            if (dataModel.currentScore >= dataModel.twoStarScore)
            {
                //level up should happen
                endLevel = Mathf.Clamp(startLevel + 1, 1, 30);
            }
            else if (dataModel.currentScore < dataModel.oneStarScore)
            {
                //level down should happen
                endLevel = Mathf.Clamp(startLevel - 1, 1, 30);
            }
            else
            {
                endLevel = startLevel;
            }

            int starNum = DetermineStarNum(dataModel.currentScore);
            
            bool activeRecord;
            // Idle overtime and the none state save the result as inactive. Every other end state
            // is saved as active.
            if (state == GameCommonUI.GameEndState.idleOvertime || state == GameCommonUI.GameEndState.none)
            {
                activeRecord = false;
            }
            else
            {
                activeRecord = true;
            }
            recordModel.SaveEndGameResult(starNum, activeRecord, endLevel);
            
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            float totalGameTime = GameGM.instance.GetScaledGameTime();

            // The stats are stored as strings, and the same strings are parsed back with int.Parse
            // when the result text is built. They must therefore stay plain integers.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestOrderNum.ToString();
            dataModel.stats[2].value = dataModel.highestReverseOrderNum.ToString();
            recordModel.SaveStats(dataModel.stats);

            backgroundPresenter.PlayEndAnim();

            yield return new WaitForSeconds(1);

            if (onGameEnd != null)
            {
                onGameEnd.Invoke();
            }

            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() =>
            {
                gameEndStateShown = true;
            });
            GameGM.instance.commonUI.CallGameEndStatePopup(state);
            yield return new WaitUntil(() => gameEndStateShown);

            // onRecordReady fires only after the end popup has shown. The app is expected to
            // answer through onGameEndDataFromAppToGame, which releases the wait below.
            if (onRecordReady != null)
            {
                onRecordReady.Invoke();
            }
            // endData is filled only by GameEndDataProcessDone. The result screen below reads it,
            // so this wait must come before any use of endData.
            yield return new WaitUntil(() => receivedGameEndDataFromApp);

            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() =>
            {
                gameEndStateClosed = true;
            });
            GameGM.instance.commonUI.CloseGameEndStatePopup();
            yield return new WaitUntil(() => gameEndStateClosed);

            //showing the results
            ResultMenuDataClass resultData = new ResultMenuDataClass();
            resultData.nameSpace = dataModel.tName;
            resultData.engineType = GameController.GameEngine.training;
            resultData.startProgress = endData.startProgress;
            resultData.endProgress = endData.endProgress;
            resultData.chineseName = dataModel.gameChineseName;
            resultData.startLevel = startLevel;
            resultData.endLevel = endLevel;
            resultData.targetScore = dataModel.targetScore.ToString();
            resultData.score = dataModel.currentScore.ToString();
            // A new high score means strictly above the best score, so equalling it does not
            // count.
            if (dataModel.currentScore > dataModel.highestSelfScore)
            {
                resultData.isNewHighScore = true;
            }
            else
            {
                resultData.isNewHighScore = false;
            }
            // If the scope colour code does not parse, tempColor keeps its default value.
            Color tempColor = new Color();
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            resultData.scopeColor = tempColor;

            string[] statTitle = new string[3];
            string[] statContent = new string[3];

            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = dataModel.stats[1].type;
            statTitle[2] = dataModel.stats[2].type;
            // The first stat is shown as correct answers over the total, for example "7/10"
            // followed by the unit.
            statContent[0] = dataModel.correctQuestion.ToString() + "/" + dataModel.totalQuestion.ToString() + dataModel.stats[0].unit;

            // A zero longest sequence is shown as "---" instead of a number, because zero means no
            // question of that kind was fully cleared.
            if (int.Parse(dataModel.stats[1].value) != 0)
            {
                statContent[1] = dataModel.stats[1].value + dataModel.stats[1].unit;
            }
            else
            {
                statContent[1] = "---";
            }
            if(int.Parse(dataModel.stats[2].value) != 0)
            {
                statContent[2] = dataModel.stats[2].value + dataModel.stats[2].unit;
            }
            else
            {
                statContent[2] = "---";
            }

            resultData.infoStatTitle = statTitle;
            resultData.infoStatContent = statContent;

            // Finishing today's progress shows only the finish button. Otherwise a progress of 1.0
            // or more moves on to the next training, and anything less continues the same one.
            if (endData.isFinishTodayProgress)
            {
                resultData.btnLeftTextType = ResultMenuBtnTextType.FinishTraining;     //for special event
                resultData.btnLeftAction = ResultViewFinishTraining;
                resultData.btnRightEnable = false;     //for special event
            }
            else
            {
                if (endData.endProgress >= 1.0f)
                {
                    resultData.btnLeftTextType = ResultMenuBtnTextType.NextTraining;     //for normal
                    resultData.btnLeftAction = ResultViewStartNextTraining;
                    resultData.btnRightAction = ResultViewExitEngine;
                }
                else
                {
                    resultData.btnLeftTextType = ResultMenuBtnTextType.ContinueTraining;     //for normal
                    resultData.btnLeftAction = ResultViewRestartGame;
                    resultData.btnRightAction = ResultViewExitEngine;
                }
            }

            GameGM.instance.commonUI.MiniTrainingProgressViewSetup(endData.todayProgress);
            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);
            GameGM.instance.commonUI.ResultViewSetup(resultData);
            SetupLineChart();

            if (resultViewAnim != null)
            {
                resultViewAnim = null;
            }
            // The result animation coroutine is kept in a field so that the restart and exit paths
            // can stop it with StopCoroutine.
            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);

            // commonUI input stays off for two seconds while the result screen animates in, so its
            // buttons cannot be used during the entry.
            yield return new WaitForSeconds(2f);
            //can click on buttons on the ui
            EnableInput(InputGroupType.commonUI);
        }

        private void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        private void SetupLineChart()
        {
            List<float> values = new List<float>();
            List<Vector2> mainPoint = new List<Vector2>();
            List<bool> blueDotMarkings = new List<bool>();
            
            List<TrainingGameRecord> welts = endData.lastTrainings;
            if (welts != null)
            {
                //fake point logic
                float fakePoints = Mathf.Clamp(10 - welts.Count, 0, 10);
                for (int i = 0; i < fakePoints; i++)
                {
                    values.Add(0);
                    blueDotMarkings.Add(false);
                }

                //real point
                for (int i = Mathf.Clamp(welts.Count, 0, 10) - 1; i >= 0; i--)
                {
                    // Each point is the record's marks as a fraction of the best score, clamped to
                    // 0..1. For example, 80 against a best of 100 plots as 0.8.
                    values.Add(Mathf.Clamp01((float)welts[i].marks.Value / (float)dataModel.highestSelfScore));
                    //determine the blue markings or not
                    blueDotMarkings.Add(true);
                }
            }

            GameGM.instance.commonUI.SetupLineChart(values, mainPoint, blueDotMarkings, dataModel.highestSelfScore.ToString());
        }

        private void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }
        }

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
            // commonUI input is turned off first, so the result buttons cannot start a second
            // action while this one plays out.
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
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ClickedMiniTrainingProgressBar();
                // The mini progress bar leaves the engine through the same exit path as the result
                // view's exit button.
                ResultViewExitEngine();
            }
        }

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
            GameGM.instance.commonUI.ResultViewExit();

            yield return new WaitForSeconds(0.8f);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        private IEnumerator PlayGameEndResultAnim(int star)
        {
            Debug.Log("<color=green>ShowResultView</color>");
            // Two or more stars turn on the shine effect.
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

        private int DetermineStarNum(int currentScore)
        {
            // The thresholds are checked from highest to lowest. For example, a score of
            // twoStarScore or more that is still below threeStarScore gives 2.
            if (currentScore >= dataModel.threeStarScore)      //3 star
            {
                return 3;
            }
            else if (currentScore >= dataModel.twoStarScore)        //2 star
            {
                return 2;
            }
            else if (currentScore >= dataModel.oneStarScore)        //1 star
            {
                return 1;
            }
            else                                                    //0 star
            {
                return 0;
            }
        }

        #endregion

        #region Input Handling

        /// <summary>
        /// The list holds each group at most once. HUD and commonUI also switch their UI
        /// interactivity to match the list.
        /// </summary>
        public void EnableInput(InputGroupType theType)
        {
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }

            if(theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(true);
            }

            if(theType == InputGroupType.commonUI)
            {
                // commonUI input also controls whether the UI blocker takes raycasts.
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        public void DisableInput(InputGroupType theType)
        {
            // Removing a group that is not present does nothing, so disabling twice is harmless.
            inputEnableList.Remove(theType);

            if(theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(false);
            }

            if(theType == InputGroupType.commonUI)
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
            if (inputEnableList.Contains(theType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pointer-downs that reach the canvas are recorded as invalid inputs, using their world
        /// position at press time.
        /// </summary>
        private void InvalidGameInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }
        private void InvalidUIInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        #endregion

        #region Score & Question Ending Control and Calculations

        private void ScoreCalculation(bool isCorrect, bool getFullQuestionBonus, StarView view)
        {
            //score calculation
            int oneAnswerScore = dataModel.baseScore;
            int bonus = dataModel.correctBonus;

            //variables
            int thisActionScore;
            int thisActionMaxScore;
            int thisActionMaxScoreLimit;
            int stageMaxScore;
            if (isCorrect == true)
            {
                // Every correct tap except the last earns the base score only. The bonus is paid
                // once, on the tap that clears answerOrder.
                if (getFullQuestionBonus == false)
                {
                    thisActionScore = oneAnswerScore;
                    thisActionMaxScore = oneAnswerScore;
                    thisActionMaxScoreLimit = oneAnswerScore;
                }
                else
                {
                    thisActionScore = oneAnswerScore + bonus;
                    thisActionMaxScore = oneAnswerScore + bonus;
                    // Once the last star is tapped, correctCount equals the question's star count,
                    // so the limit covers the whole question. For example, with 4 stars, base 10
                    // and bonus 5, it is 4*10+5 = 45.
                    thisActionMaxScoreLimit = correctCount * oneAnswerScore + bonus;
                }

                thisQuestionScore += thisActionScore;
                dataModel.currentScore += thisActionScore;
                // Only this tap's maximum is added to the stage limit. Each correct tap adds base,
                // and the final one adds base+bonus, so a fully correct question adds the same
                // total as the limit above: 10+10+10+15 = 45.
                stageMaxScore = CalculateMaxStageScore(thisActionMaxScore);
            }
            else
            {
                //sometimes the answer order needs to be counted plus 1 (because of the wrong answer, it doesn't count in answerOrder list)
                //eg. answer order is [1, 2, 3, 4], the player selected "2', but in real sense they get wrong - answer Order become [1, 3, 4]
                //so this will not count the current wrong answer c
                //use order is [2, 1, 3, 4] -> which indicated no pt has been earned

                //** this logic is important, this can count out the % the player got in this round (important for the score limit count in this game)

                thisActionScore = 0;

                // answerOrder still holds the wrongly tapped star's expected slot. With more than
                // one left, the player lost at least a base score beyond this one, so this tap's
                // maximum is just the base.
                if (answerOrder.Count > 1)
                {
                    //if there is still more tha 1 left in the order means there will be some points left unclaimed, so will not count the last option
                    //eg. user click 2 in [1, 2, 3] -> does not count the 3's point
                    thisActionMaxScore = oneAnswerScore;
                }
                else
                {
                    //if there is only left 1 at the left (meaning only teh last index is waiting to be clicked), always have the potential to get the bonus
                    //eg. user click 2 in [new List<int>{2}] -> get the last item's point back

                    thisActionMaxScore = oneAnswerScore + bonus;
                }

                // This is the most the question could have paid had it been finished: every star
                // already tapped plus every star still waiting, at base score each, plus the bonus
                // once. For example, with 4 stars, base 10 and bonus 5, one correct tap and then a
                // wrong one leaves 3 in answerOrder, so the limit is (1+3)*10+5 = 45.
                thisActionMaxScoreLimit = (correctCount + answerOrder.Count) * oneAnswerScore + bonus;
                // The stage limit gains only what this question had not yet paid out. This is the
                // limit minus the points already earned in it. In the example that is 45-10 = 35,
                // so the stage limit grows by 45 for the question either way.
                stageMaxScore = CalculateMaxStageScore(thisActionMaxScoreLimit - thisQuestionScore);
            }

            //Stage Score
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, stageMaxScore);

            //Question Score
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, thisQuestionScore, dataModel.currentScore, thisActionMaxScoreLimit);

            //detail Score
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, view.id.ToString(), thisActionScore, dataModel.currentScore, thisActionMaxScore);

            //detail input score
            recordModel.SaveInputMarks(inputRecId, thisActionScore, dataModel.currentScore, thisActionMaxScore);

            //Daily Score
            recordModel.SaveGameMarks(dataModel.currentScore);

            //hud score update
            GameGM.instance.commonUI.hud.AddGameScore(thisActionScore);
        }

        //this function will take note of all the max score valid for this stage.
        //need to control if the score is being use drastically (but it actually should not for normal players, but can't be too sure - because of cheating purpose)
        private int CalculateMaxStageScore(int scoreLimit)
        {
            // The stage limit only grows within a stage. StageVarReset sets it back to 0.
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }

        #endregion

        #region Special Logics

        private void StartQuestionTimer(float? questionTime = null)
        {
            if (questionTime == null)
            {
                // The question timer uses scaled time, so it stops while the time scale is 0
                // during pause.
                questionEndTime = GameGM.instance.GetScaledGameTime() + dataModel.questionTime;
                timeLimit = dataModel.questionTime;
            }
            else
            {
                questionEndTime = GameGM.instance.GetScaledGameTime() + (float)questionTime;
                timeLimit = (float)questionTime;
            }

            startQuestionTimer = true;

            Debug.Log("<color=purple>StartQuestionTimer: </color>" + (questionEndTime - GameGM.instance.GetScaledGameTime()));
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
                // The remaining time is clamped to 0..timeLimit, and the HUD gets it as a
                // fraction. For example, 4 seconds left of 10 gives 0.4.
                questionTimer = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, timeLimit);
                GameGM.instance.commonUI.hud.UpdateQuestionTimer(questionTimer / timeLimit);

                if (questionTimer <= 0)
                {
                    StopQuestionTimer();
                    TimesUp();
                }
            }
        }

        #endregion

        #region pausing

        private void PauseGame()
        {
            if (CheckInputEnabled(InputGroupType.hud))
            {
                OnPause();
                StopQuestionTimer();
                // With the time scale at 0, scaled waits stop. Pause-menu flows therefore wait
                // with WaitForSecondsRealtime until the scale is set back to 1.
                TimeScaleControl(0);
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);

                backgroundPresenter.PlayPauseAnim();
                GameGM.instance.commonUI.hud.PlayHUDAnim("out");

                HUDDataClass hud = new HUDDataClass();
                hud.gameIcon = dataModel.gameIcon;
                hud.currentScore = dataModel.currentScore;
                hud.firstStarScore = dataModel.oneStarScore;
                hud.secondStarScore = dataModel.twoStarScore;
                hud.thirdStarScore = dataModel.threeStarScore;

                PauseMenuDataClass pm = new PauseMenuDataClass();
                pm.chineseName = dataModel.gameChineseName;
                pm.scope = dataModel.gameScopeChinese;
                pm.currentLevel = dataModel.currentLevel;

                // commonUI input is enabled only when the pause page has finished coming in, so
                // menu buttons cannot be pressed during its entry.
                pm.pageInEndAction = delegate { EnableInput(InputGroupType.commonUI); };
                pm.resumeAction = ResumeGame;
                pm.exitAction = PauseMenuExitEngine;
                pm.quickRecapAction = QuickRecap;

                GameGM.instance.ShowPauseMenu(hud, pm);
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

        private IEnumerator _ResumeGame()
        {
            bool after321Count = false;
            GameGM.instance.PauseMenuResumeGame();
            // This is a realtime wait, because the time scale is still 0 at this point.
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();    //we want to proceed to the code only once, so every time we remove the event before adding
            GameGM.instance.commonUI.on321CountEnd.AddListener(delegate
            {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();
            yield return new WaitUntil(() => after321Count);

            backgroundPresenter.PlayResumeAnim();
            // The time scale goes back to 1 before the scaled wait below, otherwise that wait
            // would never finish.
            TimeScaleControl(1);
            ResumeQuestionTimer();
            // Game input comes back at once, while HUD input follows half a second later. This
            // keeps the pause button from being pressed again straight after resuming.
            EnableInput(InputGroupType.game);
            
            //some time to stop input from HUD
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }



        private void PauseViewRestartGame()
        {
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
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.PauseMenuRestartGame();

            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate
            {
                afterRestartPopupShown = true;
            });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);
            // Game Reset
            GameReset();
            // GameEngine itself is done, now ask GM to restart the game.
            if (onEngineRestart != null)
            {
                // The time scale is restored before the restart is requested, since the pause left
                // it at 0.
                TimeScaleControl(1);
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
            }
        }

        private void GameReset()
        {
            Debug.Log("Reset Game");

            SceneClear();
            starPresenter.ResetAllList();

            StopAllCoroutines();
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
            GameGM.instance.commonUI.PauseMenuExitGame();
            yield return new WaitForSecondsRealtime(0.5f);
            // The time scale is restored before leaving, since the pause left it at 0.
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
            GameGM.instance.commonUI.ShowQuickRecap(()=> 
            {
                EnableInput(InputGroupType.commonUI);
            });
            yield return null;
        }

        private void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }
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

        private void QuickRecapBackToGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecapBackToGame());
            }
        }

        private IEnumerator _QuickRecapBackToGame()
        {
            bool after321Count = false;
            GameGM.instance.commonUI.QuickRecapBackToGame();
            yield return new WaitForSecondsRealtime(0.5f);
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();    //we want to proceed to the code only once, so every time we remove the event before adding
            GameGM.instance.commonUI.on321CountEnd.AddListener(delegate
            {
                after321Count = true;
            });
            GameGM.instance.commonUI.GameResumeEvent();
            yield return new WaitUntil(() => after321Count);

            backgroundPresenter.PlayResumeAnim();
            TimeScaleControl(1);
            ResumeQuestionTimer();
            EnableInput(InputGroupType.game);

            //some time to stop input from HUD
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }
        #endregion

        #region Cheat Anwser (for testing purpose)
        public void CheatAnswer()
        {
        }
        #endregion
    }
}
