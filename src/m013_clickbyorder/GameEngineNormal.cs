/*
 * Runs one session of a memory game: stars appear one at a time at random positions, and the
 * player must tap them in a required order while each tap is scored, the stage level is adjusted
 * and detailed records are written. Init caches the GameGM presenters and models, wires input
 * events and builds the HUD and pause data. GameStart plays the intro and, when the 3-2-1
 * countdown ends, creates the record and runs the first QuestionSetup. Each question goes through
 * QuestionSetup, QuestionStart and CreateStars. AnswerCheck then handles every tap, and
 * QuestionEnd either loops back to QuestionSetup or calls GameEnd, whose _GameEnd saves results
 * and waits for app data delivered through onGameEndDataFromAppToGame before showing the result
 * view. Every handler is gated by inputEnableList, which EnableInput and DisableInput switch per
 * input group around animations, pause and menus.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace m013_clickbyorder
{
    /// <summary>
    /// Engine for the normal mode. All mutable question state lives in the fields below and is
    /// rebuilt by QuestionVarReset at the start of every question.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        /// <summary>
        /// Invoked by _GameEnd once the end-state popup has finished showing, after results and
        /// stats have been saved. The coroutine then waits for the app's reply.
        /// </summary>
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        /// <summary>
        /// The app answers onRecordReady through this event. GameEndDataProcessDone is its only
        /// listener and sets the flag that _GameEnd waits on.
        /// </summary>
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
        bool receivedGameEndDataFromApp = false;
        /// <summary>
        /// Holds the data from the app's reply. It stays null until GameEndDataProcessDone runs.
        /// SetupLineChart reads it, which is why the result view is built only after
        /// receivedGameEndDataFromApp becomes true.
        /// </summary>
        TrainingGameEndData endData;
        /// <summary>
        /// Keeps the running result animation so the restart, replay and exit paths can stop it
        /// with StopCoroutine before leaving the result view.
        /// </summary>
        IEnumerator resultViewAnim;
        /// <summary>
        /// Set of input groups currently accepted. EnableInput never adds a group twice, so one
        /// DisableInput call always removes a group completely. Init starts it empty, which means
        /// every group is disabled.
        /// </summary>
        List<InputGroupType> inputEnableList;

        /// <summary>
        /// Unscaled time of the last reaction reference point. It is set when all stars have
        /// appeared and again on each tap, so inputReactionTime is the gap between consecutive
        /// taps. For example, stars finish at 12.0 and the first tap lands at 13.4, giving 1.4.
        /// </summary>
        float lastReactTime = 0;
        float inputReactionTime = 0;
        PointerEventData tempDragData;

        /// <summary>
        /// Chosen per question in AnswerOrderSetup. It changes only the order in which stars are
        /// created and what the presenter is told. AnswerCheck always expects answerOrder[0] first.
        /// </summary>
        bool isReversed;
        int scoreThisQuestion;
        /// <summary>
        /// Star ids in the order they must be tapped. A correct tap removes the head, and an empty
        /// list means the sequence was cleared.
        /// </summary>
        List<int> answerOrder;
        /// <summary>
        /// Ids tapped this question, in tap order, including a final wrong one. QuestionEnd saves
        /// the list.
        /// </summary>
        List<int> playerAns;
        /// <summary>
        /// Pool of positions 1..starRange that AnswerOrderSetup draws from without replacement, so
        /// no position repeats within a question.
        /// </summary>
        List<int> allPosition;

        /// <summary>
        /// Points earned so far in the current question. The wrong-answer branch of
        /// ScoreCalculation subtracts it to find what was left unearned.
        /// </summary>
        int thisQuestionScore;
        /// <summary>
        /// Correct taps in the current question. When the sequence clears it equals starNum and
        /// feeds the highest-order stats and the score limit.
        /// </summary>
        int correctCount;
        /// <summary>
        /// Id returned by CreateInputRecord for the latest tap. ScoreCalculation writes marks
        /// against it, so it must be set before ScoreCalculation runs.
        /// </summary>
        int inputRecId;

        // Short Cut
        SharedGameViewPresenter sharedPresenter;
        /// <summary>
        /// These are filled from GameGM.instance by SetupShortCut during Init and are null before
        /// that. Every game method below assumes Init has completed.
        /// </summary>
        BackgroundViewPresenter backgroundPresenter;
        StarViewPresenter starPresenter;
        GameRecordModel recordModel;
        GameDataModel dataModel;

        // Timer
        bool startQuestionTimer = false;
        /// <summary>
        /// questionEndTime is the scaled-time deadline and timeLimit the full length of the
        /// question timer. questionTimer is the remaining time clamped to 0..timeLimit.
        /// </summary>
        float questionTimer,
              questionEndTime,
              timeLimit;

        //------UnityDefault----------

        protected override void Start()
        {
            base.Start();

            // The question timer stays off until StartQuestionTimer is called.
            startQuestionTimer = false;
        }

        protected override void Update()
        {
            base.Update();
        }

        void OnDestroy()
        {
            // Removes every listener from the six engine events, including the ones declared on
            // the base class, when this object is destroyed.
            onEngineReady.RemoveAllListeners();
            onRecordReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onGameEnd.RemoveAllListeners();
            onGameEndDataFromAppToGame.RemoveAllListeners();
        }

        //------Init----------
        public IEnumerator Init(List<GameObject> background)
        {
            // The base initialisation must finish before any presenter is touched.
            yield return StartCoroutine(base.Init());

            // Must run before the presenter Init calls below, because those fields are null until
            // it assigns them.
            SetupShortCut();

            sharedPresenter.Init();
            backgroundPresenter.Init();
            starPresenter.Init();

            // The background passed in is used only when no background is current yet. A later
            // Init keeps the existing one.
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Particles stay off through the intro and are switched on when the countdown ends in
            // GameStart.
            backgroundPresenter.ParticlesActive(false);
            // Resets the end-of-game handshake so this run's _GameEnd waits for fresh data instead
            // of reusing the previous reply.
            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();

            // Timer state is cleared so a restarted engine does not resume an old deadline.
            startQuestionTimer = false;
            questionTimer = 0;
            questionEndTime = 0;
            timeLimit = 0;

            AssignEvents();
            SetupCommonUI();

            lastReactTime = 0;
            inputReactionTime = 0;

            // Waits one frame after setup before telling listeners the engine is ready.
            yield return null;

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        void SetupShortCut()
        {
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            starPresenter = GameGM.instance.starViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
        }

        /// <summary>
        /// Each event is cleared before subscribing, so calling Init again leaves exactly one
        /// handler from this engine on each event rather than stacking duplicates.
        /// </summary>
        void AssignEvents()
        {
            starPresenter.onStarClicked.RemoveAllListeners();
            starPresenter.onStarClicked.AddListener(AnswerCheck);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            // Pointer-downs reported by the game and UI canvases are logged as invalid input
            // through the two Invalid…Receive handlers.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);

            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        /// <summary>
        /// Builds the starting HUD with question 0, score 0 and the three star thresholds from
        /// dataModel. It also builds the pause data, whose quick-recap callbacks are gated by the
        /// commonUI input group.
        /// </summary>
        void SetupCommonUI()
        {
            // Setup HUD-------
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

            // Setup PauseMenu--------
            PauseMenuDataClass pauseData = new PauseMenuDataClass();
            pauseData.chineseName = dataModel.gameChineseName;
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            pauseData.recapToMenuAction = QuickRecapBackToMenu;
            pauseData.recapToGameAction = QuickRecapBackToGame;
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);

            // The pause button is wired here, but PauseGame only acts while the hud group is
            // enabled.
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            // Show Common UI-------
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
        }


        //------Game----------
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // When startFromStart2 is true, the shorter start animation is used with a 0.5 s wait
            // and no BGM call. Otherwise the BGM starts and the full start animation gets 1 s.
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

            // In training mode the score-target popup appears only when training progress is 0.
            // Every other engine always shows the level-up target.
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

            // The countdown starts first and its end listener is replaced right after. When it
            // ends, the record is created, the game timer starts, the start time is saved, and the
            // first QuestionSetup runs with both flags true.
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
                // Passing stageUpdate true resets the stage score totals and opens the stage
                // record. Later questions pass false, so the stage totals accumulate across the
                // whole game.
                StartCoroutine(QuestionSetup(true, true));
            }
            );
        }

        /// <summary>
        /// Shows the target-score popup and blocks until its end event sets the local flag, then
        /// adds a 0.5 s pause.
        /// </summary>
        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool popupFinished = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                popupFinished = true;
            });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => { return popupFinished == true; });
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// With stageUpdate true, stage totals are reset and a stage record is opened. With
        /// stageLevelChange true, the level data is reloaded for the current stageLevel. The
        /// question reset then runs after that reload, so starRange and starNum reflect the new
        /// level.
        /// </summary>
        IEnumerator QuestionSetup(bool stageLevelChange, bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());
            if (stageUpdate)
            {
                StageVarReset();
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }

            if (stageLevelChange)
            {
                dataModel.UpdateStageLevelData(dataModel.stageLevel);
            }

            QuestionVarReset();
            // Must follow QuestionVarReset, which creates an empty answerOrder and refills
            // allPosition.
            AnswerOrderSetup(dataModel.starNum);
            StartCoroutine(QuestionStart());
        }

        void StageVarReset()
        {
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
        }

        void QuestionVarReset()
        {
            scoreThisQuestion = 0;
            answerOrder = new List<int>();
            playerAns = new List<int>();
            allPosition = new List<int>();

            // Fills the pool with 1..starRange inclusive. For example, starRange 9 gives positions
            // 1 through 9.
            for (int i = 1; i < dataModel.starRange + 1; i++)
            {
                allPosition.Add(i);
            }

            thisQuestionScore = 0;
            correctCount = 0;
        }

        /// <summary>
        /// Records the question start with the full answerOrder before any of it is consumed. It
        /// then shows the stars, and only after they have all appeared does it take the reaction
        /// baseline and enable game and hud input.
        /// </summary>
        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveStartQuestionInfo(dataModel.currentStage, dataModel.currentQuestion, dataModel.stageLevel, answerOrder, isReversed);

            // The hint object is switched off at the question whose index equals
            // questionToHideHint.
            if (dataModel.currentQuestion == dataModel.questionToHideHint)
            {
                backgroundPresenter.SetHintObject(false);
            }

            yield return StartCoroutine(CreateStars());

            lastReactTime = GameGM.instance.GetUnscaledGameTime();
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Draws starNum distinct positions by picking from the pool and removing each pick. For
        /// example, with starRange 9 and starNum 4, answerOrder could become [7, 2, 9, 4].
        /// </summary>
        void AnswerOrderSetup(int starNum)
        {
            float isReversedFloat = UnityEngine.Random.value;
            // Random.value lies in [0, 1], so values above 0.5 select reversed mode in about half
            // the questions.
            isReversed = isReversedFloat > 0.5f ? true : false;

            for (int i = 0; i < starNum; i++)
            {
                int answer = HelperFunctions.ChooseRandomly(allPosition);
                answerOrder.Add(answer);
                allPosition.Remove(answer);
            }
        }

        /// <summary>
        /// In normal mode stars are created from answerOrder[0] onward. In reversed mode they are
        /// created from the last element back. For answerOrder [7, 2, 9], normal mode shows 7, 2, 9
        /// and reversed mode shows 9, 2, 7, while the expected taps are 7, 2, 9 in both cases.
        /// </summary>
        IEnumerator CreateStars()
        {
            if (isReversed)
            {
                int i = dataModel.starNum - 1;

                while (i >= 0)
                {
                    // The integer overload of Random.Range excludes the upper bound, so colorTone
                    // is 0 or 1.
                    int colorTone = UnityEngine.Random.Range(0, 2);
                    GameGM.instance.commonUI.PlaySFX(starPresenter.starCreated);
                    // Each star's creation coroutine finishes before the next begins, so stars
                    // appear one at a time. Each one logs a detail record with its id.
                    yield return StartCoroutine(starPresenter.CreateStarsInTheParent(isReversed, colorTone, answerOrder[i], dataModel.consecutiveCorrect));
                    recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, answerOrder[i].ToString(), GameGM.instance.GetUnscaledGameTime());
                    i--;
                }
            }
            else
            {
                int i = 0;

                while (i < dataModel.starNum)
                {
                    int colorTone = UnityEngine.Random.Range(0, 2);
                    GameGM.instance.commonUI.PlaySFX(starPresenter.starCreated);
                    yield return StartCoroutine(starPresenter.CreateStarsInTheParent(isReversed, colorTone, answerOrder[i], dataModel.consecutiveCorrect));
                    recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, answerOrder[i].ToString(), GameGM.instance.GetUnscaledGameTime());
                    i++;
                }
            }

            // After the last star, the engine waits changeColorWaitTime, then triggers the star
            // animation and the question-start sound.
            yield return new WaitForSeconds(dataModel.changeColorWaitTime);
            starPresenter.StartAnimTrigger();
            GameGM.instance.commonUI.PlaySFX(backgroundPresenter.questionStartSound);
        }

        /// <summary>
        /// Ignored unless the game input group is enabled. Each tap logs its timing, is checked
        /// against the head of answerOrder, is recorded and scored, and ends the question when the
        /// sequence clears or the tap is wrong.
        /// </summary>
        void AnswerCheck(StarView sv, PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                bool isEnd = false;
                bool isStageEnd = false;
                bool isCorrect = false;

                // Clears the tapped star's own listeners so the same star cannot be scored twice.
                sv.onStarClicked.RemoveAllListeners();
                inputReactionTime = GameGM.instance.GetUnscaledGameTime() - lastReactTime;
                lastReactTime = GameGM.instance.GetUnscaledGameTime();
                playerAns.Add(sv.id);

                if (sv.id == answerOrder[0])
                {
                    // Correct
                    isCorrect = true;
                    correctCount++;
                    sv.CorrectAnim();

                    // Computed before the head is removed, so it equals the number of correct taps
                    // before this one. With starNum 5, the first tap gives 0 and the third gives
                    // 2. The value is clamped to 0..9 for the sound call.
                    int combo = Mathf.Clamp(dataModel.starNum - answerOrder.Count, 0, 9);
                    GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, combo);

                    answerOrder.RemoveAt(0);

                    if (answerOrder.Count == 0) // answer is cleared
                    {
                        // Sequence Clear
                        isStageEnd = true;
                        isEnd = true;
                        isCorrect = true;

                        dataModel.consecutiveCorrect++;
                        dataModel.consecutiveWrong = 0;

                        // Keeps the longest cleared sequence separately for normal and reversed
                        // questions. Here correctCount equals starNum.
                        if (isReversed == false)
                        {
                            if (dataModel.highestOrderNum < correctCount)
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
                {
                    // Any wrong tap ends the question at once. consecutiveCorrect resets, while
                    // consecutiveWrong carries over between questions.
                    isEnd = true;
                    isCorrect = false;
                    dataModel.consecutiveCorrect = 0;
                    dataModel.consecutiveWrong++;
                }

                recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, sv.id.ToString(), GameGM.instance.GetUnscaledGameTime(), isCorrect);

                if (isCorrect == false)
                {
                    // The head has not been removed on a wrong tap, so answerOrder still holds
                    // every expected id. Each one other than the tapped id gets a closing detail
                    // record.
                    for (int i = 0; i < answerOrder.Count; i++)
                    {
                        if (answerOrder[i] != sv.id)
                        {
                            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, answerOrder[i].ToString(), GameGM.instance.GetUnscaledGameTime());
                        }
                    }
                }

                // Must run before ScoreCalculation, which writes marks against the inputRecId
                // returned here. The tap position is stored in world coordinates.
                inputRecId = recordModel.CreateInputRecord(
                                 dataModel.currentStage,
                                 dataModel.currentQuestion,
                                 GameGM.instance.GetUnscaledGameTime(),
                                 inputReactionTime,
                                 sv.id.ToString(),
                                 isCorrect,
                                 GameGM.instance.GetUnscaledGameTime(),
                                 Camera.main.ScreenToWorldPoint(data.position));

                // Called after the head removal, so answerOrder.Count is the number of stars still
                // expected.
                ScoreCalculation(isCorrect, isStageEnd, sv);

                if (isEnd)
                {
                    // When the sequence is not over, input stays enabled for the next tap.
                    StartCoroutine(QuestionEnd(isCorrect, sv));
                }
            }
        }

        IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(base.CheckAnswer());
        }

        void TimesUp()
        {
        }

        /// <summary>
        /// Game and hud input are disabled before anything else, so no taps land during the end
        /// animations.
        /// </summary>
        IEnumerator QuestionEnd(bool? isCorrect, StarView sv)
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            yield return StartCoroutine(base.QuestionEnd());

            // The HUD is given currentQuestion + 1 after the base question end.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

            recordModel.SaveEndQuestionResult(dataModel.currentStage, dataModel.currentQuestion, playerAns, correctCount, isCorrect);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

            bool isStageLevelChanged = false;
            // isCorrect is true only when the whole sequence was cleared. Levels change on
            // multiples of the streak. With correctToLevelUp 3, streaks of 3, 6 and 9 each raise
            // the level, always clamped to 1..maxLevel. Falling back works the same way with
            // wrongToLevelDown.
            if (isCorrect == true)
            {
                dataModel.correctQuestion++;

                if (dataModel.consecutiveCorrect > 0)
                {
                    if (dataModel.consecutiveCorrect % dataModel.correctToLevelUp == 0)
                    {
                        dataModel.stageLevel++;
                        dataModel.stageLevel = Mathf.Clamp(dataModel.stageLevel, 1, dataModel.maxLevel);
                        isStageLevelChanged = true;
                    }
                }
            }
            else
            {
                if (dataModel.consecutiveWrong > 0)
                {
                    if (dataModel.consecutiveWrong % dataModel.wrongToLevelDown == 0)
                    {
                        dataModel.stageLevel--;
                        dataModel.stageLevel = Mathf.Clamp(dataModel.stageLevel, 1, dataModel.maxLevel);
                        isStageLevelChanged = true;
                    }
                }
            }

            // After a wrong tap, the engine waits frame by frame for the shake animation to finish
            // before the stars disappear.
            if (isCorrect == false)
            {
                GameGM.instance.commonUI.AnswerWrong(true);

                sv.IncorrectShakeAnim();
                while (sv.incorrectShakeAnimFinished == false)
                {
                    yield return null;
                }
                starPresenter.LostGameDisappearAnimTrigger();
            }
            else
            {
                GameGM.instance.commonUI.AnswerCorrect(0, false);
            }

            // After one second the stars are removed, before the next question or the game end.
            yield return new WaitForSeconds(1.0f);
            SceneClear();

            // currentQuestion is 0-based. With totalQuestion 10, questions 0..9 are played and the
            // game ends after index 9. Later questions pass stageUpdate false, so the stage score
            // limit keeps growing.
            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup(isStageLevelChanged, false));
            }
            else
            {
                // On the last question, a 3 s particle effect plays, the stage record closes, and
                // the game ends as complete.
                backgroundPresenter.ShootingStarsParticle();
                yield return new WaitForSeconds(3f);

                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameCommonUI.GameEndState.complete);
            }
        }

        void SceneClear()
        {
            starPresenter.RemoveStars();
        }

        /// <summary>
        /// Ends the game as idleOvertime, and _GameEnd saves that outcome with activeRecord false.
        /// </summary>
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameCommonUI.GameEndState.idleOvertime);
        }

        void GameEnd(GameCommonUI.GameEndState state)
        {
            // Stops every coroutine on this engine, including a running QuestionEnd or a pending
            // countdown flow, before the end sequence starts.
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        IEnumerator _GameEnd(GameCommonUI.GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;
            // The end level rises by one at or above twoStarScore, falls by one below
            // oneStarScore, and otherwise stays the same, always clamped to 1..30. For example,
            // level 30 with two stars stays at 30, and level 1 with no star stays at 1.
            int startLevel = dataModel.currentLevel;    // For new Result Page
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

            int starNum = DetermineStarNum(dataModel.currentScore);
            bool activeRecord;
            // Only idleOvertime and none produce an inactive record. Every other end state is
            // saved as active.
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

            // Stats
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestOrderNum.ToString();
            dataModel.stats[2].value = dataModel.highestReverseOrderNum.ToString();

            // stats now holds, as strings, the correct-question count and the two highest cleared
            // sequence lengths. The result view below reads them back by index 0..2.
            recordModel.SaveStats(dataModel.stats);



            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);



            // The end sequence runs in a fixed order: end animation, onGameEnd, wait until the
            // end-state popup is shown, onRecordReady, wait for the app's data, then close the
            // popup. The result view needs endData, so it must come last.
            if (onGameEnd != null)
            {
                onGameEnd.Invoke();
            }

            // To Show the Game End State
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() =>
            {
                gameEndStateShown = true;
            });
            GameGM.instance.commonUI.CallGameEndStatePopup(state);
            yield return new WaitUntil(() => { return gameEndStateShown == true; });



            if (onRecordReady != null)
            {
                onRecordReady.Invoke();
            }

            // There is no timeout here. The coroutine resumes only after GameEndDataProcessDone
            // sets the flag.
            yield return new WaitUntil(() => { return receivedGameEndDataFromApp == true; });

            // To unshow the game end State
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() =>
            {
                gameEndStateClosed = true;
            });
            GameGM.instance.commonUI.CloseGameEndStatePopup();
            yield return new WaitUntil(() => { return gameEndStateClosed == true; });




            ResultMenuDataClass data = new ResultMenuDataClass();

            // Setup ResultViewData
            data.engineType = GameController.GameEngine.normal;
            data.chineseName = dataModel.gameChineseName;
            data.startLevel = startLevel;
            data.endLevel = endLevel;
            data.targetScore = dataModel.targetScore.ToString();
            data.score = dataModel.currentScore.ToString();

            // Only a score strictly above highestSelfScore counts as a new high score. Matching it
            // does not.
            if (dataModel.currentScore > dataModel.highestSelfScore)
            {
                data.isNewHighScore = true;
            }
            else
            {
                data.isNewHighScore = false;
            }

            Color tempColor = new Color();
            // The scope colour is parsed from an HTML colour string looked up by gameScope.
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
            data.scopeColor = tempColor;

            string[] statTitle = new string[3];
            string[] statContent = new string[3];

            statTitle[0] = dataModel.stats[0].type;
            statTitle[1] = dataModel.stats[1].type;
            statTitle[2] = dataModel.stats[2].type;

            // The first stat reads as correct questions over total plus the unit, for example
            // 7/10. The two highest-sequence stats show "---" when they are 0, meaning no sequence
            // of that kind was cleared.
            statContent[0] = dataModel.correctQuestion.ToString() + "/" + dataModel.totalQuestion.ToString() + dataModel.stats[0].unit;
            if (int.Parse(dataModel.stats[1].value) != 0)
            {
                statContent[1] = dataModel.stats[1].value + dataModel.stats[1].unit;
            }
            else
            {
                statContent[1] = "---";
            }
            if (int.Parse(dataModel.stats[2].value) != 0)
            {
                statContent[2] = dataModel.stats[2].value + dataModel.stats[2].unit;
            }
            else
            {
                statContent[2] = "---";
            }

            data.infoStatTitle = statTitle;
            data.infoStatContent = statContent;

            data.btnLeftAction = ResultViewRestartGame;
            data.btnRightAction = ResultViewExitEngine;

            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);
            // Show ResultView
            GameGM.instance.commonUI.ResultViewSetup(data);
            // Runs after ResultViewSetup and uses endData, which is guaranteed to be assigned once
            // the wait above has passed.
            SetupLineChart();

            if (resultViewAnim != null)
            {
                resultViewAnim = null;
            }
            // The enumerator is kept so the restart, replay and exit paths can stop it.
            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);

            // Result buttons and drags are ignored for 2 s after the animation starts, because
            // commonUI input is enabled only then.
            yield return new WaitForSeconds(2f);
            EnableInput(InputGroupType.commonUI);
        }

        void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        /// <summary>
        /// Builds exactly 10 chart points when lastTrainings is non-null. Missing slots are padded
        /// with zeros at the front, and records are read from the highest index down. Each value is
        /// marks divided by highestSelfScore, clamped to 0..1. For example, 3 records give 7 zeros
        /// followed by theData[2], theData[1] and theData[0].
        /// </summary>
        void SetupLineChart()
        {
            List<float> rateData = new List<float>();
            List<Vector2> isPB1st = new List<Vector2>();
            List<bool> hasPB1stRecordExist = new List<bool>();

            List<TrainingGameRecord> theData = endData.lastTrainings;

            if (theData != null)
            {
                int dataCountClamped1 = Mathf.Clamp(10 - theData.Count, 0, 10);
                for (int i = 0; i < dataCountClamped1; i++)
                {
                    rateData.Add(0);
                    hasPB1stRecordExist.Add(false);
                }

                // Latest record goes last.
                int dataCountClamped2 = Mathf.Clamp(theData.Count, 0, 10);
                for (int i = dataCountClamped2 - 1; i >= 0; i--)
                {
                    rateData.Add(Mathf.Clamp01((float)theData[i].marks.Value / (float)dataModel.highestSelfScore));
                    hasPB1stRecordExist.Add(true);
                }
            }

            GameGM.instance.commonUI.SetupLineChart(rateData, isPB1st, hasPB1stRecordExist, dataModel.highestSelfScore.ToString());
        }

        /// <summary>
        /// Drags on the result view are forwarded only while commonUI input is enabled.
        /// </summary>
        void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }
        }

        /// <summary>
        /// Restarting from the result view disables commonUI, stops the result animation, plays the
        /// restart transition, and after 0.8 s raises onEngineRestart with false. The pause-menu
        /// path passes true instead.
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

            yield return new WaitForSeconds(0.8f);
            if (onEngineRestart != null)
            {
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, false);
            }
        }

        /// <summary>
        /// Leaves the result view and reinitialises GameGM in replay mode after 0.8 s, gated like
        /// the other result buttons.
        /// </summary>
        public void ResultViewTestReplay()
        {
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

            yield return new WaitForSeconds(0.8f);
            GameGM.instance.Init(GameController.GameEngine.replay);
        }

        /// <summary>
        /// Leaves the result view and raises onEngineExit after the 0.8 s page-out.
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

            yield return new WaitForSeconds(0.8f);
            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        /// <summary>
        /// Shine is enabled only for 2 or more stars. The name, star, stat and detail animations
        /// each finish before the next begins.
        /// </summary>
        IEnumerator PlayGameEndResultAnim(int star)
        {
            Debug.Log("<color=green>ShowResultView</color>");

            if (star >= 2)
            {
                GameGM.instance.commonUI.CanShine(true);
            }
            else
            {
                GameGM.instance.commonUI.CanShine(false);
            }

            GameGM.instance.commonUI.ShowResultView();

            // Show Name
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());

            // Show Star
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));

            // Show Statistics
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());

            // Show Detail
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());

            yield return null;
        }

        /// <summary>
        /// Returns the highest threshold reached. With thresholds 100, 200 and 300, a score of 250
        /// gives 2 and a score of 99 gives 0.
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
            return 0;
        }

        /// <summary>
        /// Besides marking the group as enabled, the hud group also makes the HUD interactable, and
        /// the commonUI group turns on raycast blocking on the UI blocker.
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
        /// Removing a group that is not enabled does nothing to the list, but the HUD and blocker
        /// side effects still apply.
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

        void HUDViewInputUpdate(bool canInput)
        {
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
        /// Logs the press position, converted to world space and reduced to Vector2, as an invalid
        /// input for the current stage and question.
        /// </summary>
        void InvalidGameInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(
                dataModel.currentStage,
                dataModel.currentQuestion,
                AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(),
                (Vector2)Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        void InvalidUIInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(
                dataModel.currentStage,
                dataModel.currentQuestion,
                AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(),
                (Vector2)Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        /// <summary>
        /// A correct tap earns baseScore, and the tap that clears the sequence earns baseScore plus
        /// correctBonus. With base 10, bonus 20 and starNum 4, the taps earn 10, 10, 10 and 30,
        /// totalling 60, and the question limit is 4×10+20. A wrong tap earns 0 and adds the
        /// unearned remainder to the stage limit. For example, after 2 correct taps the limit is
        /// (2+2)×10+20 = 60, and 60−20 = 40 is added.
        /// </summary>
        void ScoreCalculation(bool isCorrect, bool getFullQuestionBonus, StarView view)
        {
            int scoreLimit = dataModel.baseScore;// Can gain marks
            int theData = dataModel.correctBonus;
            int _thisQuestionScore;
            int _currentScore;

            int _scoreLimit;
            int _acturalScoreLimit;

            if (isCorrect == true)
            {
                if (getFullQuestionBonus == false)
                {
                    _thisQuestionScore = scoreLimit;
                    _currentScore = scoreLimit;
                    _acturalScoreLimit = scoreLimit;
                }
                else
                {
                    _thisQuestionScore = scoreLimit + theData;
                    _currentScore = scoreLimit + theData;
                    _acturalScoreLimit = (correctCount * scoreLimit) + theData;
                }

                thisQuestionScore += _thisQuestionScore;
                dataModel.currentScore += _thisQuestionScore;
                _scoreLimit = CalculateMaxStageScore(_currentScore);
            }
            else
            {
                _thisQuestionScore = 0;

                if (answerOrder.Count > 1)
                {
                    // On a wrong tap, this records what the expected star was worth: base alone if
                    // more stars remain after it, and base plus bonus if it was the last one.
                    _currentScore = scoreLimit;
                }
                else
                {
                    _currentScore = scoreLimit + theData;
                }

                _acturalScoreLimit = ((correctCount + answerOrder.Count) * scoreLimit) + theData;
                _scoreLimit = CalculateMaxStageScore(_acturalScoreLimit - thisQuestionScore);
            }

            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, _scoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, thisQuestionScore, dataModel.currentScore, _acturalScoreLimit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, view.id.ToString(), _thisQuestionScore, dataModel.currentScore, _currentScore);
            recordModel.SaveInputMarks(inputRecId, _thisQuestionScore, dataModel.currentScore, _currentScore);
            recordModel.SaveGameMarks(dataModel.currentScore);

            GameGM.instance.commonUI.hud.AddGameScore(_thisQuestionScore);
        }



        /// <summary>
        /// Accumulates into stageScoreLimit, which is reset only when StageVarReset runs at a stage
        /// start, and returns the running total.
        /// </summary>
        int CalculateMaxStageScore(int scoreLimit)
        {
            dataModel.stageScoreLimit += scoreLimit;
            return dataModel.stageScoreLimit;
        }

        /// <summary>
        /// With no argument, the length comes from dataModel.questionTime. The deadline is measured
        /// on the scaled game clock, so it does not advance while time is frozen.
        /// </summary>
        void StartQuestionTimer(float? questionTime = null)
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

            Debug.Log("<color=purple>StartQuestionTimer: </color>" + (questionEndTime - GameGM.instance.GetScaledGameTime()));
        }

        void StopQuestionTimer()
        {
            startQuestionTimer = false;
        }

        void ResumeQuestionTimer()
        {
            startQuestionTimer = true;
        }

        void ResetQuestionTimer()
        {
            GameGM.instance.commonUI.hud.ResetQuestionTimer();
        }

        /// <summary>
        /// While running, this sends the remaining fraction to the HUD. With a timeLimit of 10 and
        /// 4 s elapsed, it sends 0.6. At 0 the timer stops and TimesUp is called.
        /// </summary>
        void QuestionTimerControl()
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
        /// Acts only while hud input is enabled. It stops the question timer, sets the time scale
        /// to 0, disables game and hud input and opens the pause menu. commonUI input is enabled
        /// only when the menu's page-in finishes.
        /// </summary>
        void PauseGame()
        {
            if (CheckInputEnabled(InputGroupType.hud))
            {
                OnPause();

                // Disable Timer
                StopQuestionTimer();

                // Time Freeze
                TimeScaleControl(0);

                // Disable Input
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);

                backgroundPresenter.PlayPauseAnim();
                GameGM.instance.commonUI.hud.PlayHUDAnim("out");

                // Setup Pause Menu
                HUDDataClass _hudData = new HUDDataClass();

                _hudData.gameIcon = dataModel.gameIcon;
                _hudData.currentScore = dataModel.currentScore;
                _hudData.firstStarScore = dataModel.oneStarScore;
                _hudData.secondStarScore = dataModel.twoStarScore;
                _hudData.thirdStarScore = dataModel.threeStarScore;

                PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();

                pauseMenuData.chineseName = dataModel.gameChineseName;
                pauseMenuData.scope = dataModel.gameScopeChinese;
                pauseMenuData.currentLevel = dataModel.currentLevel;

                pauseMenuData.pageInEndAction = () => { EnableInput(InputGroupType.commonUI); };
                pauseMenuData.resumeAction = ResumeGame;
                pauseMenuData.restartAction = PauseViewRestartGame;
                pauseMenuData.exitAction = PauseMenuExitEngine;
                pauseMenuData.quickRecapAction = QuickRecap;

                // Show Pause Menu
                GameGM.instance.ShowPauseMenu(_hudData, pauseMenuData);
            }
        }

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
        /// Realtime waits are used while the time scale is still 0. After the countdown, the
        /// background, time scale, question timer and game input are restored in that order, and
        /// the hud group follows 0.5 s later on the scaled clock.
        /// </summary>
        IEnumerator _ResumeGame()
        {
            bool after321Count = false;

            // Page Out Animation
            GameGM.instance.PauseMenuResumeGame();
            yield return new WaitForSecondsRealtime(0.5f);

            // Count 321
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                after321Count = true;
            }
            );
            GameGM.instance.commonUI.GameResumeEvent();
            yield return new WaitUntil(() => { return after321Count == true; });

            // 1. BackGround Animation
            backgroundPresenter.PlayResumeAnim();

            // 2. Game Timer
            TimeScaleControl(1);

            // 3. Question Timer
            ResumeQuestionTimer();

            // 4. Input Enable
            EnableInput(InputGroupType.game);

            // HUD Timer Tweening Delay
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }

        void PauseViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_PauseViewRestartGame());
            }
        }

        /// <summary>
        /// The game timer is stopped, then the engine waits for the page-out and the restart popup
        /// to end. It then clears the scene, restores the time scale and raises onEngineRestart
        /// with true.
        /// </summary>
        IEnumerator _PauseViewRestartGame()
        {
            bool afterRestartPopupShown = false;

            // Stop Game Timer
            GameGM.instance.StopGameTimer();

            GameGM.instance.commonUI.PauseMenuRestartGame();
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });

            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => { return afterRestartPopupShown == true; });

            // Reset Game Actions
            GameReset();

            if (onEngineRestart != null)
            {
                TimeScaleControl(1);
                onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
            }
        }

        /// <summary>
        /// Removes the stars, resets the star presenter's lists and stops all coroutines running on
        /// this engine.
        /// </summary>
        void GameReset()
        {
            Debug.Log("Reset Game");
            SceneClear();
            starPresenter.ResetAllList();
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
        /// A realtime wait is used because time is frozen. The time scale is restored before
        /// onEngineExit is raised.
        /// </summary>
        IEnumerator _PauseMenuExitEngine()
        {
            // Page Out Animation
            GameGM.instance.commonUI.PauseMenuExitGame();
            yield return new WaitForSecondsRealtime(0.5f);

            TimeScaleControl(1);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        /// <summary>
        /// commonUI input stays off until the recap reports that it has finished showing.
        /// </summary>
        void QuickRecap()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnQuickRecap();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_QuickRecap());
            }
        }

        IEnumerator _QuickRecap()
        {
            GameGM.instance.commonUI.ShowQuickRecap(() =>
            {
                EnableInput(InputGroupType.commonUI);
            }
            );

            yield return null;
        }

        void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        /// <summary>
        /// commonUI input is disabled during the transition and re-enabled by the recap's
        /// completion callback.
        /// </summary>
        void QuickRecapBackToMenu()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                GameGM.instance.commonUI.QuickRecapBackToMenu(() =>
                {
                    EnableInput(InputGroupType.commonUI);
                }
                );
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
        /// Runs the same resume sequence as _ResumeGame but starts from the quick-recap page-out
        /// instead of the pause menu.
        /// </summary>
        IEnumerator _QuickRecapBackToGame()
        {
            bool after321Count = false;

            // Page Out Animation
            GameGM.instance.commonUI.QuickRecapBackToGame();
            yield return new WaitForSecondsRealtime(0.5f);

            // Count 321
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                after321Count = true;
            }
            );
            GameGM.instance.commonUI.GameResumeEvent();
            yield return new WaitUntil(() => { return after321Count == true; });

            // 1. BackGround Animation
            backgroundPresenter.PlayResumeAnim();

            // 2. Game Timer
            TimeScaleControl(1);

            // 3. Question Timer
            ResumeQuestionTimer();

            // 4. Input Enable
            EnableInput(InputGroupType.game);

            // HUD Timer Tweening Delay
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }

        public void CheatAnswer()
        {
        }
    }
}
