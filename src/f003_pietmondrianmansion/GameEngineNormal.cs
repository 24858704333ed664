using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace f003_pietmondrianmansion
{
    /// <summary>
    /// The game itself: every question is a floor of the building. The lift shows a colour word;
    /// with its lights on (the colour hint) the player judges whether the ink colour matches the
    /// wall, with them off whether the word's meaning does, and answers ✓ (left) or X (right)
    /// within questionTime. A right answer lifts the player one floor, a wrong or missed one drops
    /// dropWhenWrong floors. The game ends after totalQuestion questions.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
        bool receivedGameEndDataFromApp;
        protected TrainingGameEndData endData;
        protected IEnumerator resultViewAnim;
        List<InputGroupType> inputEnableList;

        float lastReactTime, totalReactTime;
        int answerCount;

        // Question
        int currentFloor, sameAnswerCount, inkColorId, wordColorId;
        bool lastAnswer, isMatch, isInkMode;
        FloorAttr floorAttr;
        LiftAttrRecord liftAttr;

        // Short Cut
        BackgroundViewPresenter backgroundPresenter;
        FloorViewPresenter floorPresenter;
        LiftViewPresenter liftPresenter;
        ButtonViewPresenter buttonPresenter;
        SharedGameViewPresenter sharePresenter;
        GameRecordModel recordModel;
        protected GameDataModel dataModel;
        protected CommonUI ui;

        // Timer
        bool startQuestionTimer, timerPaused;
        float questionTimer, questionEndTime, timeLimit;

        //------UnityDefault----------
        protected override void Update()
        {
            base.Update();
            QuestionTimerControl();
        }

        protected virtual void OnDestroy()
        {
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
            yield return StartCoroutine(base.Init());

            SetupShortCut();
            sharePresenter.Init();
            floorPresenter.Init(sharePresenter.CC);
            liftPresenter.Init();
            buttonPresenter.Init();
            backgroundPresenter.Init();
            // Reinitialising on restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            startQuestionTimer = false;
            lastReactTime = totalReactTime = 0;
            answerCount = currentFloor = sameAnswerCount = 0;
            lastAnswer = false;

            AssignEvents();
            SetupCommonUI();

            yield return null;
            onEngineReady.Invoke();
        }

        void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            floorPresenter = GameGM.instance.floorPresenter;
            liftPresenter = GameGM.instance.liftPresenter;
            buttonPresenter = GameGM.instance.buttonPresenter;
            sharePresenter = GameGM.instance.sharePresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
            ui = GameGM.instance.commonUI;
        }

        void AssignEvents()
        {
            // Cleared first, because Init runs again on every restart.
            buttonPresenter.onButtonClicked.RemoveAllListeners();
            buttonPresenter.onButtonClicked.AddListener(AnswerCheck);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        /// <summary>
        /// HUD Type3, the layout of a game with a combo bonus and a question timer.
        /// </summary>
        protected virtual void SetupCommonUI()
        {
            ui.onQuickRecapDrag.RemoveAllListeners();
            ui.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);
            ui.onPauseBtnClick.RemoveAllListeners();
            ui.onPauseBtnClick.AddListener(PauseGame);
            ui.SetupCommonUI(
                new HUDDataClass
                {
                    hudType = HUDTypeName.Type3, hudIcon = dataModel.hudIcon, totalQuestion = dataModel.totalQuestion, questionTimer = 1,
                    firstStarScore = dataModel.oneStarScore, secondStarScore = dataModel.twoStarScore, thirdStarScore = dataModel.threeStarScore,
                    maxScore = dataModel.maxScore
                },
                new PauseMenuDataClass
                {
                    chineseName = dataModel.gameChineseName,
                    quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab,
                    quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString(),
                    recapToMenuAction = QuickRecapBackToMenu,
                    recapToGameAction = QuickRecapBackToGame
                });
        }

        //------Game----------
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
                ui.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }

            // Training shows its score target only at progress 0; normal shows the level-up target.
            if (GameGM.instance.currentGameEngine != GameController.GameEngine.training)
            {
                yield return StartCoroutine(ShowTarget(TargetPopUpType.levelUpScoreTarget));
            }
            else if (dataModel.currentTrainingProgress.progress == 0)
            {
                yield return StartCoroutine(ShowTarget(TargetPopUpType.scoreTarget));
            }

            EnsureFloor(0);
            floorPresenter.Appear(0);

            ui.on321CountEnd.RemoveAllListeners();
            // The record and the game timer start when the countdown ends, so the intro is not
            // game time.
            ui.on321CountEnd.AddListener(() =>
            {
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                recordModel.SaveStartGameTime(dataModel.gameStartTime);
                GameGM.instance.GameStartEnd();
                StartCoroutine(QuestionSetup(true));
            });
            ui.Show321();
        }

        IEnumerator ShowTarget(TargetPopUpType type)
        {
            bool popupFinished = false;
            ui.onTargetPopupEnd.RemoveAllListeners();
            ui.onTargetPopupEnd.AddListener(() => popupFinished = true);
            ui.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => popupFinished);
            yield return new WaitForSeconds(0.5f);
        }

        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());

            if (stageUpdate)
            {
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }

            QuestionGenerate();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// The wall is the current floor's colour. The answer (match or not) is drawn at random but
        /// repeats at most maxSameAnswer times in a row; the judged colour (ink with the hint,
        /// meaning without) is the wall colour on a match and another pool colour otherwise. The
        /// other one equals it or not as ColorEqualsWord / ColorNotEqualsWord allow.
        /// </summary>
        void QuestionGenerate()
        {
            EnsureFloor(currentFloor);
            floorAttr = floorPresenter.listOfFloor[currentFloor].attr;

            isMatch = sameAnswerCount >= dataModel.maxSameAnswer ? !lastAnswer : Random.value < 0.5f;
            sameAnswerCount = isMatch == lastAnswer ? sameAnswerCount + 1 : 1;
            lastAnswer = isMatch;

            isInkMode = Random.value < 0.5f;
            bool inkEqualsWord = dataModel.colorEqualsWord && (!dataModel.colorNotEqualsWord || Random.value < 0.5f);
            int judged = isMatch ? floorAttr.floorColorId : OtherColor(floorAttr.floorColorId);
            int other = inkEqualsWord ? judged : OtherColor(judged);
            inkColorId = isInkMode ? judged : other;
            wordColorId = isInkMode ? other : judged;

            liftAttr = new LiftAttrRecord();
            liftAttr.is_light_on = isInkMode;
            liftAttr.lift_char = sharePresenter.CC[wordColorId].name;
            liftAttr.lift_color = sharePresenter.CC[inkColorId].name;
        }

        int OtherColor(int exclude)
        {
            int id = Random.Range(0, dataModel.colorPoolNum - 1);
            return id >= exclude ? id + 1 : id;
        }

        /// <summary>
        /// Floors are built as the lift reaches them; each gets a random window and a pool colour
        /// other than the floor below.
        /// </summary>
        void EnsureFloor(int floor)
        {
            while (floorPresenter.listOfFloor.Count <= floor)
            {
                int count = floorPresenter.listOfFloor.Count;
                int color = count == 0 ? Random.Range(0, dataModel.colorPoolNum) : OtherColor(floorPresenter.listOfFloor[count - 1].attr.floorColorId);
                floorPresenter.CreateFloor(new FloorAttr(count, Random.Range(0, floorPresenter.floorPrefab.windows.Length), color));
            }
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveQuestionDetailRecords(dataModel.currentStage, dataModel.currentQuestion, liftAttr);

            if (liftPresenter.LightsOn() != isInkMode)
            {
                if (isInkMode) liftPresenter.LightsOnAnim(); else liftPresenter.LightsOffAnim();
            }
            liftPresenter.SetText(sharePresenter.CC[wordColorId].name, sharePresenter.CC[inkColorId].wall);
            backgroundPresenter.SetHintText(isInkMode ? 0 : 1);

            lastReactTime = GameGM.instance.GetScaledGameTime();
            StartQuestionTimer();
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void AnswerCheck(bool isLeft, PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                DisableInput(InputGroupType.game);
                StopQuestionTimer();

                float reactTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
                bool isCorrect = isLeft == isMatch;
                ButtonView button = isLeft ? buttonPresenter.leftButton : buttonPresenter.rightButton;
                if (isCorrect) button.CorrectAnim(); else button.WrongAnim();

                recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), reactTime,
                    isLeft ? "left" : "right", isCorrect, Camera.main.ScreenToWorldPoint(data.position));
                totalReactTime += reactTime;
                answerCount++;

                StartCoroutine(QuestionEnd(isCorrect, isLeft, reactTime));
            }
        }

        /// <summary>
        /// A question left unanswered counts as wrong.
        /// </summary>
        void TimesUp()
        {
            DisableInput(InputGroupType.game);
            StartCoroutine(QuestionEnd(false, null, timeLimit));
        }

        IEnumerator QuestionEnd(bool isCorrect, bool? playerAns, float reactTime)
        {
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            ScoreCalculation(isCorrect, reactTime);
            ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

            QuestionData qData = new QuestionData();
            qData.floorIndex = currentFloor;
            qData.isCorrect = isCorrect;
            qData.correctAns = isMatch.ToString();
            qData.playerAns = playerAns?.ToString();
            qData.floorAttr = new FloorAttrRecord(floorAttr, sharePresenter.CC[floorAttr.floorColorId].name);
            recordModel.SaveQuestionDetailRemainData(dataModel.currentStage, dataModel.currentQuestion, qData.playerAns, isCorrect);
            recordModel.SaveEndQuestionRemainData(dataModel.currentStage, dataModel.currentQuestion, qData);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

            backgroundPresenter.ResetHintText(isInkMode ? 0 : 1);
            int lastFloor = currentFloor;
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                ui.AnswerCorrect(Mathf.Clamp(dataModel.combo - 1, 0, 9));
                currentFloor++;
                EnsureFloor(currentFloor);
                backgroundPresenter.PlayUpAnim();
                floorPresenter.Appear(currentFloor);
                floorPresenter.Disappear(lastFloor);
                yield return StartCoroutine(backgroundPresenter.NextQuestionAnim());
            }
            else
            {
                ui.AnswerWrong();
                liftPresenter.lift.WordWrongAnim();
                // The lift cannot drop below the ground floor.
                currentFloor -= Mathf.Min(dataModel.dropWhenWrong, currentFloor);
                yield return new WaitForSeconds(0.5f);
                if (currentFloor != lastFloor)
                {
                    floorPresenter.Appear(currentFloor);
                    floorPresenter.Disappear(lastFloor);
                    yield return StartCoroutine(backgroundPresenter.NextQuestionWrongAnim(lastFloor - currentFloor));
                }
            }

            // currentQuestion counts from zero, so the last question is totalQuestion - 1.
            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup());
            }
            else
            {
                backgroundPresenter.PlayFireworksParticle();
                yield return new WaitForSeconds(1f);
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameEndState.complete);
            }
        }

        /// <summary>
        /// A right answer earns baseScore, the combo bonus (none on the first answer of a run,
        /// comboBaseBonus on the second, then comboPlusBonus more per answer up to maxComboCount)
        /// and the reaction bonus. The limit is what a right answer at the fastest time would have
        /// earned, added to the stage limit.
        /// </summary>
        void ScoreCalculation(bool isCorrect, float reactTime)
        {
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2);
            int limit = dataModel.baseScore + comboBonus + ReactBonus(dataModel.minReactTime);
            int marks = isCorrect ? dataModel.baseScore + comboBonus + ReactBonus(reactTime) : 0;

            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            ui.hud.AddGameScore(marks);

            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit, isCorrect);
        }

        int ReactBonus(float reactTime)
        {
            float t = Mathf.Clamp(reactTime, dataModel.minReactTime, dataModel.maxReactTime);
            return Mathf.FloorToInt((dataModel.maxReactTime - t) / dataModel.reactGap) * dataModel.reactGapBonus;
        }

        void SceneClear()
        {
            floorPresenter.ResetAllItem();
            liftPresenter.ResetLift();
        }

        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameEndState.idleOvertime);
        }

        void GameEnd(GameEndState state)
        {
            // Stops a running question, so only the end sequence goes on.
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        IEnumerator _GameEnd(GameEndState state)
        {
            bool gameEndStateShown = false;
            bool gameEndStateClosed = false;
            int startLevel = dataModel.currentLevel;
            StopQuestionTimer();
            GameGM.instance.StopGameTimer();

            // Up a level at two stars, down below one star, within 1..30.
            int endLevel = dataModel.currentScore >= dataModel.twoStarScore ? startLevel + 1 : dataModel.currentScore < dataModel.oneStarScore ? startLevel - 1 : startLevel;
            endLevel = Mathf.Clamp(endLevel, 1, 30);
            int starNum = DetermineStarNum(dataModel.currentScore);

            recordModel.SaveEndGameResult(starNum, state != GameEndState.idleOvertime && state != GameEndState.none, endLevel);
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());

            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = (answerCount > 0 ? totalReactTime / answerCount : 0).ToString("0.00");
            recordModel.SaveStats(dataModel.stats);

            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);
            onGameEnd.Invoke();

            ui.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            ui.onGameEndStatePopUpFinishShow.AddListener(() => gameEndStateShown = true);
            ui.CallGameEndStatePopup(state);
            yield return new WaitUntil(() => gameEndStateShown);

            // The app answers the record with its end data (GameEndDataProcessDone); the result
            // screen needs it.
            onRecordReady.Invoke();
            yield return new WaitUntil(() => receivedGameEndDataFromApp);

            ui.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            ui.onGameEndStatePopUpFinishClose.AddListener(() => gameEndStateClosed = true);
            ui.CloseGameEndStatePopup();
            yield return new WaitUntil(() => gameEndStateClosed);

            Color scopeColor;
            ColorUtility.TryParseHtmlString(ui.scopeColorCode[dataModel.gameScope], out scopeColor);
            ResultMenuDataClass data = new ResultMenuDataClass
            {
                chineseName = dataModel.gameChineseName,
                startLevel = startLevel,
                endLevel = endLevel,
                targetScore = dataModel.targetScore.ToString(),
                score = dataModel.currentScore.ToString(),
                isNewHighScore = dataModel.currentScore > dataModel.highestSelfScore,
                scopeColor = scopeColor,
                infoStatTitle = new string[] { dataModel.stats[0].type, dataModel.stats[1].type, dataModel.stats[2].type },
                infoStatContent = new string[] {
                    dataModel.correctQuestion + "/" + dataModel.totalQuestion + dataModel.stats[0].unit,
                    dataModel.stats[1].value + dataModel.stats[1].unit,
                    answerCount > 0 ? dataModel.stats[2].value + dataModel.stats[2].unit : "---" }
            };
            SetupResultButtons(data);

            ui.onResultDrag.RemoveAllListeners();
            ui.onResultDrag.AddListener(OnCheckResultViewCanDrag);
            ui.ResultViewSetup(data);
            SetupLineChart();

            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);

            yield return new WaitForSeconds(2f);
            EnableInput(InputGroupType.commonUI);
        }

        protected virtual void SetupResultButtons(ResultMenuDataClass data)
        {
            data.engineType = GameController.GameEngine.normal;
            data.btnLeftAction = ResultViewRestartGame;
            data.btnRightAction = ResultViewExitEngine;
        }

        void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        /// <summary>
        /// Ten points: the last trainings' marks over the best score, oldest first, padded with
        /// zeros at the front.
        /// </summary>
        void SetupLineChart()
        {
            List<float> rates = new List<float>();
            List<bool> hasRecord = new List<bool>();
            List<TrainingGameRecord> lastTrainings = endData.lastTrainings;
            if (lastTrainings != null)
            {
                for (int i = lastTrainings.Count; i < 10; i++)
                {
                    rates.Add(0);
                    hasRecord.Add(false);
                }
                for (int i = Mathf.Min(lastTrainings.Count, 10) - 1; i >= 0; i--)
                {
                    rates.Add(Mathf.Clamp01((float)lastTrainings[i].marks.Value / dataModel.highestSelfScore));
                    hasRecord.Add(true);
                }
            }
            ui.SetupLineChart(rates, new List<Vector2>(), hasRecord, dataModel.highestSelfScore.ToString());
        }

        void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                ui.ResultViewCanDrag(data);
            }
        }

        protected virtual void ResultViewRestartGame()
        {
            LeaveResultView(ui.ResultViewRestartGame, () => onEngineRestart.Invoke(GameGM.instance.currentGameEngine, false));
        }

        public void ResultViewTestReplay()
        {
            LeaveResultView(ui.ResultViewExit, () => GameGM.instance.Init(GameController.GameEngine.replay));
        }

        protected void ResultViewExitEngine()
        {
            LeaveResultView(ui.ResultViewExit, onEngineExit.Invoke);
        }

        /// <summary>
        /// A result button: once commonUI input is on, the result view pages out, and 0.8 s later
        /// the game scene is cleared and the action follows.
        /// </summary>
        protected void LeaveResultView(UnityAction pageOut, UnityAction then)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_LeaveResultView(pageOut, then));
            }
        }

        IEnumerator _LeaveResultView(UnityAction pageOut, UnityAction then)
        {
            StopCoroutine(resultViewAnim);
            pageOut();
            yield return new WaitForSeconds(0.8f);
            SceneClear();
            then();
        }

        protected virtual IEnumerator PlayGameEndResultAnim(int star)
        {
            ui.CanShine(star >= 2);
            ui.ShowResultView();
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(ui.ResultAnimShowName());
            yield return StartCoroutine(ui.ResultAnimShowStar(star));
            yield return StartCoroutine(ui.ResultAnimShowStat());
            yield return StartCoroutine(ui.ResultAnimShowDetail());
        }

        int DetermineStarNum(int currentScore)
        {
            if (currentScore >= dataModel.threeStarScore) return 3;
            if (currentScore >= dataModel.twoStarScore) return 2;
            if (currentScore >= dataModel.oneStarScore) return 1;
            return 0;
        }

        /// <summary>
        /// The hud group also switches the HUD buttons, the commonUI group the UI raycast blocker.
        /// </summary>
        public void EnableInput(InputGroupType theType)
        {
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }
            SetInputSideEffect(theType, true);
        }

        public void DisableInput(InputGroupType theType)
        {
            inputEnableList.Remove(theType);
            SetInputSideEffect(theType, false);
        }

        void SetInputSideEffect(InputGroupType theType, bool enable)
        {
            if (theType == InputGroupType.hud)
            {
                ui.hud.SetInteractable(enable);
            }
            if (theType == InputGroupType.commonUI)
            {
                ui.uiBlocker.blocksRaycasts = enable;
            }
        }

        protected bool CheckInputEnabled(InputGroupType theType)
        {
            return inputEnableList.Contains(theType);
        }

        void InvalidInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Question Timer----------
        void StartQuestionTimer()
        {
            timeLimit = dataModel.questionTime;
            questionEndTime = GameGM.instance.GetScaledGameTime() + timeLimit;
            startQuestionTimer = true;
        }

        void StopQuestionTimer()
        {
            startQuestionTimer = false;
        }

        void QuestionTimerControl()
        {
            if (startQuestionTimer)
            {
                questionTimer = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, timeLimit);
                ui.hud.UpdateQuestionTimer(questionTimer / timeLimit);
                if (questionTimer <= 0)
                {
                    StopQuestionTimer();
                    TimesUp();
                }
            }
        }

        //------Pause Menu----------
        void PauseGame()
        {
            if (CheckInputEnabled(InputGroupType.hud))
            {
                timerPaused = startQuestionTimer;
                StopQuestionTimer();
                TimeScaleControl(0);
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);
                backgroundPresenter.PlayPauseAnim();
                ui.hud.PlayHUDAnim("out");

                GameGM.instance.ShowPauseMenu(
                    new HUDDataClass
                    {
                        gameIcon = dataModel.gameIcon, currentScore = dataModel.currentScore, firstStarScore = dataModel.oneStarScore,
                        secondStarScore = dataModel.twoStarScore, thirdStarScore = dataModel.threeStarScore
                    },
                    new PauseMenuDataClass
                    {
                        chineseName = dataModel.gameChineseName, scope = dataModel.gameScopeChinese, currentLevel = dataModel.currentLevel,
                        pageInEndAction = () => EnableInput(InputGroupType.commonUI),
                        resumeAction = ResumeGame,
                        restartAction = PauseViewRestartGame,
                        exitAction = PauseMenuExitEngine,
                        quickRecapAction = QuickRecap
                    });
            }
        }

        /// <summary>
        /// Takes the commonUI input for one pause-menu action, so a second tap does nothing.
        /// </summary>
        bool UseCommonUIInput()
        {
            if (!CheckInputEnabled(InputGroupType.commonUI))
            {
                return false;
            }
            DisableInput(InputGroupType.commonUI);
            return true;
        }

        void ResumeGame()
        {
            if (UseCommonUIInput())
            {
                GameGM.instance.PauseMenuResumeGame();
                StartCoroutine(ResumeAfterCountdown());
            }
        }

        void QuickRecapBackToGame()
        {
            if (UseCommonUIInput())
            {
                ui.QuickRecapBackToGame();
                StartCoroutine(ResumeAfterCountdown());
            }
        }

        /// <summary>
        /// After the menu pages out, a 3-2-1 runs; then time, the question timer and input resume.
        /// </summary>
        IEnumerator ResumeAfterCountdown()
        {
            bool after321Count = false;
            yield return new WaitForSecondsRealtime(0.5f);
            ui.on321CountEnd.RemoveAllListeners();
            ui.on321CountEnd.AddListener(() => after321Count = true);
            ui.GameResumeEvent();
            yield return new WaitUntil(() => after321Count);

            backgroundPresenter.PlayResumeAnim();
            TimeScaleControl(1);
            startQuestionTimer = timerPaused;
            EnableInput(InputGroupType.game);
            // The HUD timer tweens back in first.
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }

        void PauseViewRestartGame()
        {
            if (UseCommonUIInput())
            {
                StartCoroutine(_PauseViewRestartGame());
            }
        }

        IEnumerator _PauseViewRestartGame()
        {
            bool afterRestartPopupShown = false;
            GameGM.instance.StopGameTimer();
            ui.PauseMenuRestartGame();
            yield return new WaitForSecondsRealtime(0.5f);

            ui.onRestartPopupEnd.RemoveAllListeners();
            ui.onRestartPopupEnd.AddListener(() => afterRestartPopupShown = true);
            ui.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);

            SceneClear();
            // Stops the question flow; this coroutine runs on to its end, as it does not yield
            // again.
            StopAllCoroutines();
            TimeScaleControl(1);
            onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
        }

        void PauseMenuExitEngine()
        {
            if (UseCommonUIInput())
            {
                StartCoroutine(_PauseMenuExitEngine());
            }
        }

        IEnumerator _PauseMenuExitEngine()
        {
            ui.PauseMenuExitGame();
            yield return new WaitForSecondsRealtime(0.5f);
            TimeScaleControl(1);
            onEngineExit.Invoke();
        }

        void QuickRecap()
        {
            if (UseCommonUIInput())
            {
                ui.ShowQuickRecap(() => EnableInput(InputGroupType.commonUI));
            }
        }

        void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                ui.QuickRecapCanDrag(data);
            }
        }

        void QuickRecapBackToMenu()
        {
            if (UseCommonUIInput())
            {
                ui.QuickRecapBackToMenu(() => EnableInput(InputGroupType.commonUI));
            }
        }
    }
}
