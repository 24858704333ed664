using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace a013_dropcard
{
    /// <summary>
    /// Film strips scroll on the lines and drop cards of a colour and a pattern. Each question is a
    /// hint (a colour or a pattern; both from Mode 2): the player taps a card that matches it. A
    /// wrong tap, or a matching card that leaves the detector untapped, costs one of the three
    /// lives and the combo. The game ends after the last question or with the last life.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
        protected bool receivedGameEndDataFromApp;
        protected TrainingGameEndData endData;
        protected IEnumerator resultViewAnim;
        List<InputGroupType> inputEnableList = new List<InputGroupType>();
        float lastReactTime;

        // Short Cut
        SharedGameViewPresenter sharedPresenter;
        BackgroundViewPresenter backgroundPresenter;
        LineViewPresenter linePresenter;
        CardViewPresenter cardPresenter;
        HintViewPresenter hintPresenter;
        protected GameRecordModel recordModel;
        protected GameDataModel dataModel;

        // A matching card is forced about this often; other cards may still match by chance.
        const float answerChance = 0.3f;
        bool playing;
        float[] nextSpawnTime;
        Dictionary<int, int> cardQuestion;
        HashSet<int> finishedCards;
        int correctCount, missedCount, wrongCount;
        float reactionTotal;

        protected virtual void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onRecordReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onGameEnd.RemoveAllListeners();
            onGameEndDataFromAppToGame.RemoveAllListeners();
        }

        protected override void Update()
        {
            base.Update();
            if (playing)
            {
                // Each line drops its next card on the scaled clock, so a pause stops the drops.
                foreach (int line in linePresenter.activeLineIndexList)
                {
                    if (GameGM.instance.GetScaledGameTime() >= nextSpawnTime[line])
                    {
                        SpawnCard(linePresenter.lineViewTotalArray[line]);
                    }
                }
            }
        }

        //------Init----------
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            linePresenter = GameGM.instance.lineViewPresenter;
            cardPresenter = GameGM.instance.cardViewPresenter;
            hintPresenter = GameGM.instance.hintViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            sharedPresenter.Init();
            linePresenter.Init();
            cardPresenter.Init(sharedPresenter.colorPool, sharedPresenter.patternPool);
            hintPresenter.Init(sharedPresenter.colorPool, sharedPresenter.patternPool);
            backgroundPresenter.Init();
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            backgroundPresenter.PlayCurtainReset();

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            playing = false;

            AssignEvents();
            SetupCommonUI();

            yield return null;
            onEngineReady.Invoke();
        }

        void AssignEvents()
        {
            cardPresenter.onCardCheckAnswer.RemoveAllListeners();
            cardPresenter.onCardCheckAnswer.AddListener(AnswerCheck);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        protected virtual void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type1;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;
            hudData.hasLife = true;

            PauseMenuDataClass pauseData = new PauseMenuDataClass();
            pauseData.chineseName = dataModel.gameChineseName;
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            pauseData.recapToMenuAction = QuickRecapBackToMenu;
            pauseData.recapToGameAction = QuickRecapBackToGame;
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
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
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }

            if (GameGM.instance.currentGameEngine != GameController.GameEngine.training || dataModel.currentTrainingProgress.progress == 0)
            {
                TargetPopUpType type = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? TargetPopUpType.scoreTarget : TargetPopUpType.levelUpScoreTarget;
                yield return StartCoroutine(WaitEvent(GameGM.instance.commonUI.onTargetPopupEnd, () => GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type)));
                yield return new WaitForSeconds(0.5f);
            }

            yield return StartCoroutine(WaitEvent(GameGM.instance.commonUI.on321CountEnd, GameGM.instance.commonUI.Show321));
            // The record and the game clock start when the countdown ends, so the intro is not
            // part of the game time.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            GameGM.instance.StartGameTimer();
            dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();

            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            SetupLines();
            recordModel.SaveStartStageInfo(dataModel.currentStage, linePresenter.lineViewTotalArray, dataModel.lineCount);

            cardQuestion = new Dictionary<int, int>();
            finishedCards = new HashSet<int>();
            reactionTotal = 0;
            QuestionSetup();
            playing = true;
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Shows something, waits for the common UI event that says it has ended.
        /// </summary>
        IEnumerator WaitEvent(OnBasicAnimEndEvent animEnd, System.Action show)
        {
            bool ended = false;
            animEnd.RemoveAllListeners();
            animEnd.AddListener(() => ended = true);
            show();
            yield return new WaitUntil(() => ended);
        }

        /// <summary>
        /// LineCount lines in the middle of the strip run, LineDown of them down and LineUp up in a
        /// random order, each at a speed between MinSpeed and MaxSpeed; the other lines stand still.
        /// </summary>
        void SetupLines()
        {
            int total = linePresenter.lineViewTotalArray.Length;
            int first = (total - dataModel.lineCount) / 2;
            List<LineDirection> directions = new List<LineDirection>();
            for (int i = 0; i < dataModel.lineCount; i++)
            {
                directions.Add(i < dataModel.lineDownNum ? LineDirection.down : LineDirection.up);
            }
            HelperFunctions.Shuffle(directions);

            linePresenter.activeLineIndexList = new List<int>();
            linePresenter.lineViewActiveArray = new LineView[dataModel.lineCount];
            nextSpawnTime = new float[total];
            for (int i = 0; i < total; i++)
            {
                bool active = i >= first && i < first + dataModel.lineCount;
                if (active)
                {
                    linePresenter.SetupLine(i, Random.Range(dataModel.minSpeed, dataModel.maxSpeed), directions[i - first], dataModel.minInterval, dataModel.maxInterval);
                    linePresenter.activeLineIndexList.Add(i);
                    linePresenter.lineViewActiveArray[i - first] = linePresenter.lineViewTotalArray[i];
                    nextSpawnTime[i] = GameGM.instance.GetScaledGameTime() + linePresenter.lineViewTotalArray[i].GetNextSpawnTime();
                }
                else
                {
                    linePresenter.SetupLine(i, 0, LineDirection.stop, 0, 0);
                }
            }
            linePresenter.PlayLinesAnimation();
        }

        /// <summary>
        /// A new hint: Mode 1 asks for a colour or a pattern (not the same as the last one), Mode 2
        /// for both.
        /// </summary>
        void QuestionSetup()
        {
            int lastColor = dataModel.colorAnsID, lastPattern = dataModel.patternAnsID;
            bool askColor = dataModel.mode == 2 || Random.value < 0.5f;
            bool askPattern = dataModel.mode == 2 || !askColor;
            do
            {
                dataModel.colorAnsID = askColor ? Random.Range(0, dataModel.colorPool) : -1;
                dataModel.patternAnsID = askPattern ? Random.Range(0, dataModel.patternPool) : -1;
            } while (dataModel.colorAnsID == lastColor && dataModel.patternAnsID == lastPattern);

            hintPresenter.ClearHints();
            if (askColor)
            {
                hintPresenter.SetupHintView(true, dataModel.colorAnsID);
            }
            if (askPattern)
            {
                hintPresenter.SetupHintView(false, dataModel.patternAnsID);
            }
            correctCount = missedCount = wrongCount = 0;
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveHintQuestion(dataModel.currentStage, dataModel.currentQuestion, dataModel.colorAnsID, dataModel.patternAnsID);
            lastReactTime = GameGM.instance.GetUnscaledGameTime();
        }

        bool Matches(CardAttr attr)
        {
            return (dataModel.colorAnsID == -1 || attr.colorID == dataModel.colorAnsID)
                && (dataModel.patternAnsID == -1 || attr.patternID == dataModel.patternAnsID);
        }

        /// <summary>
        /// Cards show a pattern only while patterns are asked for (a colour-only hint gives plain
        /// cards, as in the tutorial).
        /// </summary>
        void SpawnCard(LineView line)
        {
            CardAttr attr = new CardAttr();
            attr.colorID = Random.Range(0, dataModel.colorPool);
            attr.patternID = dataModel.patternAnsID == -1 ? -1 : Random.Range(0, dataModel.patternPool);
            if (Random.value < answerChance)
            {
                attr.colorID = dataModel.colorAnsID == -1 ? attr.colorID : dataModel.colorAnsID;
                attr.patternID = dataModel.patternAnsID == -1 ? attr.patternID : dataModel.patternAnsID;
            }
            attr.isAnswer = Matches(attr);
            attr = cardPresenter.CreateCard(attr, line.attr, line.transform, false);
            cardQuestion[attr.cardID] = dataModel.currentQuestion;
            recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), attr.cardID.ToString(), line.attr.lineID, CardAttrRecord.CreateCardAttrRecord(attr.cardID, line.attr.lineID, attr.colorID, attr.patternID));
            nextSpawnTime[line.attr.lineID] = GameGM.instance.GetScaledGameTime() + line.GetNextSpawnTime();
        }

        /// <summary>
        /// A tap (isUserInput) or a card leaving the detector untapped. Cards are judged against the
        /// hint shown now.
        /// </summary>
        void AnswerCheck(CardView view, bool isUserInput, PointerEventData data)
        {
            int cardId = view.attr.cardID;
            if (!playing || finishedCards.Contains(cardId) || (isUserInput && !CheckInputEnabled(InputGroupType.game)))
            {
                return;
            }
            finishedCards.Add(cardId);
            int q = cardQuestion[cardId];
            string element = cardId.ToString();
            float now = GameGM.instance.GetUnscaledGameTime();
            bool isAnswer = Matches(view.attr);
            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, q, element, now);

            if (!isUserInput)
            {
                recordModel.SaveQuestionDetailResult(dataModel.currentStage, q, element, false, isAnswer ? false : (bool?)null);
                if (isAnswer)
                {
                    missedCount++;
                    dataModel.combo = 0;
                    LoseLife(view.attr.belongingLineID);
                }
                return;
            }

            view.OnAfterTapAction();
            float reaction = view.reactionTimer;
            int recId = recordModel.CreateInputRecord(dataModel.currentStage, dataModel.currentQuestion, now, reaction, element, isAnswer, now, Camera.main.ScreenToWorldPoint(data.position));
            recordModel.SaveQuestionDetailResult(dataModel.currentStage, q, element, true, isAnswer);
            ScoreCalculation(isAnswer, reaction, q, element, recId);
            lastReactTime = now;
            if (isAnswer)
            {
                correctCount++;
                reactionTotal += reaction;
                view.PlayCorrectAnim(dataModel.combo - 1);
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.correct, dataModel.combo - 1);
                QuestionEnd(true);
            }
            else
            {
                wrongCount++;
                view.PlayWrongAnim();
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.incorrect);
                LoseLife(view.attr.belongingLineID);
            }
        }

        /// <summary>
        /// The card's line turns red for RedLineTime; with no life left the question ends wrong.
        /// </summary>
        void LoseLife(int lineID)
        {
            dataModel.currentLife--;
            GameGM.instance.commonUI.hud.UpdateLife(dataModel.currentLife);
            StartCoroutine(RedLine(lineID));
            if (dataModel.currentLife <= 0)
            {
                QuestionEnd(false);
            }
        }

        IEnumerator RedLine(int lineID)
        {
            linePresenter.SetRedLine(lineID, true);
            yield return new WaitForSeconds(dataModel.redLineTime);
            linePresenter.SetRedLine(lineID, false);
        }

        /// <summary>
        /// A right tap earns baseScore, the combo bonus (none on the first in a row, comboBaseBonus
        /// on the second, then comboPlusBonus more each up to maxComboCount) and the reaction bonus
        /// floor((maxReactTime - t) / reactGap) * reactGapBonus, t kept within min and max. The
        /// limit is what a right tap at the fastest time would have earned.
        /// </summary>
        void ScoreCalculation(bool isCorrect, float reaction, int q, string element, int recId)
        {
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2);
            int limit = dataModel.baseScore + comboBonus + ReactBonus(dataModel.minReactTime);
            int marks = isCorrect ? dataModel.baseScore + comboBonus + ReactBonus(reaction) : 0;
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            GameGM.instance.commonUI.hud.AddGameScore(marks);
            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, q, element, marks, dataModel.currentScore, limit);
            recordModel.SaveInputMarks(recId, dataModel.combo, marks, dataModel.currentScore, limit);
        }

        int ReactBonus(float reaction)
        {
            float t = Mathf.Clamp(reaction, dataModel.minReactTime, dataModel.maxReactTime);
            return Mathf.FloorToInt((dataModel.maxReactTime - t) / dataModel.reactGap) * dataModel.reactGapBonus;
        }

        void QuestionEnd(bool isCorrect)
        {
            int q = dataModel.currentQuestion;
            recordModel.SaveHintQuestionCounts(dataModel.currentStage, q, correctCount, missedCount, wrongCount);
            recordModel.SaveEndQuestionResult(dataModel.currentStage, q, isCorrect);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, q, GameGM.instance.GetUnscaledGameTime());
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(q + 1);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
            }

            if (q + 1 >= dataModel.totalQuestion || dataModel.currentLife <= 0)
            {
                StartCoroutine(StageEnd());
            }
            else
            {
                dataModel.currentQuestion++;
                QuestionSetup();
            }
        }

        /// <summary>
        /// The lines and the cards on them slow to a stop before the end.
        /// </summary>
        IEnumerator StageEnd()
        {
            StopPlay();
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.StageEnd());
            StartCoroutine(linePresenter.SlowLinesAnimation(30));
            yield return StartCoroutine(cardPresenter.SlowCardsAnimation(30));
            yield return new WaitForSeconds(1f);
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameEndState.complete);
        }

        /// <summary>
        /// The average reaction time is over the right taps; with none it shows "---".
        /// </summary>
        string[] StatContents()
        {
            float average = dataModel.correctQuestion > 0 ? reactionTotal / dataModel.correctQuestion : 0;
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = average.ToString("0.00");
            return new string[]
            {
                dataModel.correctQuestion + "/" + dataModel.totalQuestion + dataModel.stats[0].unit,
                dataModel.highestCombo + dataModel.stats[1].unit,
                dataModel.correctQuestion > 0 ? dataModel.stats[2].value + dataModel.stats[2].unit : "---"
            };
        }

        void StopPlay()
        {
            playing = false;
        }

        void SceneClear()
        {
            StopPlay();
            linePresenter.StopLinesAnimation();
            cardPresenter.ClearActiveCards();
            hintPresenter.ClearHints();
        }

        //------End----------
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameEndState.idleOvertime);
        }

        void GameEnd(GameEndState state)
        {
            StopAllCoroutines();
            StopPlay();
            StartCoroutine(_GameEnd(state));
        }

        IEnumerator _GameEnd(GameEndState state)
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            int startLevel = dataModel.currentLevel;
            int endLevel = startLevel;
            GameGM.instance.StopGameTimer();

            // The level goes up from the two-star score and down below the one-star score.
            if (dataModel.currentScore >= dataModel.twoStarScore)
            {
                endLevel = Mathf.Clamp(startLevel + 1, 1, 30);
            }
            else if (dataModel.currentScore < dataModel.oneStarScore)
            {
                endLevel = Mathf.Clamp(startLevel - 1, 1, 30);
            }
            int starNum = DetermineStarNum(dataModel.currentScore);
            bool activeRecord = state != GameEndState.idleOvertime && state != GameEndState.none;
            recordModel.SaveEndGameResult(starNum, activeRecord, endLevel);
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            string[] statContent = StatContents();
            recordModel.SaveStats(dataModel.stats);

            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);
            onGameEnd.Invoke();

            yield return StartCoroutine(WaitEvent(GameGM.instance.commonUI.onGameEndStatePopUpFinishShow, () => GameGM.instance.commonUI.CallGameEndStatePopup(state)));
            onRecordReady.Invoke();
            // The result screen needs the app's end data (history and progress).
            yield return new WaitUntil(() => receivedGameEndDataFromApp);
            yield return StartCoroutine(WaitEvent(GameGM.instance.commonUI.onGameEndStatePopUpFinishClose, GameGM.instance.commonUI.CloseGameEndStatePopup));

            ResultMenuDataClass data = new ResultMenuDataClass();
            data.chineseName = dataModel.gameChineseName;
            data.startLevel = startLevel;
            data.endLevel = endLevel;
            data.targetScore = dataModel.targetScore.ToString();
            data.score = dataModel.currentScore.ToString();
            data.isNewHighScore = dataModel.currentScore > dataModel.highestSelfScore;
            Color scopeColor;
            ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out scopeColor);
            data.scopeColor = scopeColor;
            data.infoStatTitle = new string[] { dataModel.stats[0].type, dataModel.stats[1].type, dataModel.stats[2].type };
            data.infoStatContent = statContent;
            SetupResultData(data);

            GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);
            GameGM.instance.commonUI.ResultViewSetup(data);
            SetupLineChart();

            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);
            yield return new WaitForSeconds(2f);
            EnableInput(InputGroupType.commonUI);
        }

        protected virtual void SetupResultData(ResultMenuDataClass data)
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
        /// Ten points: the last ten records' marks over the best score, padded with zeros in front.
        /// </summary>
        void SetupLineChart()
        {
            List<float> rates = new List<float>();
            List<bool> isReal = new List<bool>();
            List<TrainingGameRecord> records = endData.lastTrainings;
            if (records != null)
            {
                for (int i = records.Count; i < 10; i++)
                {
                    rates.Add(0);
                    isReal.Add(false);
                }
                for (int i = Mathf.Min(records.Count, 10) - 1; i >= 0; i--)
                {
                    rates.Add(Mathf.Clamp01((float)records[i].marks.Value / dataModel.highestSelfScore));
                    isReal.Add(true);
                }
            }
            GameGM.instance.commonUI.SetupLineChart(rates, new List<Vector2>(), isReal, dataModel.highestSelfScore.ToString());
        }

        IEnumerator PlayGameEndResultAnim(int star)
        {
            GameGM.instance.commonUI.CanShine(star >= 2);
            GameGM.instance.commonUI.ShowResultView();
            yield return new WaitForSeconds(1f);
            OnResultViewShown();
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());
            yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());
            yield return StartCoroutine(ResultAnimEnd());
        }

        protected virtual void OnResultViewShown()
        {
        }

        protected virtual IEnumerator ResultAnimEnd()
        {
            yield break;
        }

        int DetermineStarNum(int score)
        {
            if (score >= dataModel.threeStarScore) return 3;
            if (score >= dataModel.twoStarScore) return 2;
            if (score >= dataModel.oneStarScore) return 1;
            return 0;
        }

        void OnCheckResultViewCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.ResultViewCanDrag(data);
            }
        }

        protected void ResultViewRestartGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                DisableInput(InputGroupType.commonUI);
                StopCoroutine(resultViewAnim);
                GameGM.instance.commonUI.ResultViewRestartGame();
                StartCoroutine(_ResultViewRestartGame());
            }
        }

        protected virtual IEnumerator _ResultViewRestartGame()
        {
            yield return new WaitForSeconds(0.8f);
            onEngineRestart.Invoke(GameGM.instance.currentGameEngine, false);
        }

        protected void ResultViewExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(ResultViewLeave(GameGM.instance.commonUI.ResultViewExit, onEngineExit.Invoke));
            }
        }

        /// <summary>
        /// Leaves the result screen: the page-out animation, 0.8 s, then where to go.
        /// </summary>
        protected IEnumerator ResultViewLeave(System.Action pageOut, System.Action then)
        {
            DisableInput(InputGroupType.commonUI);
            StopCoroutine(resultViewAnim);
            pageOut();
            yield return new WaitForSeconds(0.8f);
            then();
        }

        //------Input----------
        public void EnableInput(InputGroupType theType)
        {
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }
            SetGroupInput(theType, true);
        }

        public void DisableInput(InputGroupType theType)
        {
            inputEnableList.Remove(theType);
            SetGroupInput(theType, false);
        }

        void SetGroupInput(InputGroupType theType, bool canInput)
        {
            if (theType == InputGroupType.hud)
            {
                GameGM.instance.commonUI.hud.SetInteractable(canInput);
            }
            if (theType == InputGroupType.commonUI)
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = canInput;
            }
        }

        protected bool CheckInputEnabled(InputGroupType theType)
        {
            return inputEnableList.Contains(theType);
        }

        void InvalidInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause----------
        void PauseGame()
        {
            if (CheckInputEnabled(InputGroupType.hud))
            {
                OnPause();
                TimeScaleControl(0);
                DisableInput(InputGroupType.hud);
                DisableInput(InputGroupType.game);
                backgroundPresenter.PlayPauseAnim();
                backgroundPresenter.PlayCurtainPause();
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
                pauseMenuData.pageInEndAction = () => EnableInput(InputGroupType.commonUI);
                pauseMenuData.resumeAction = () => ResumeFromMenu(GameGM.instance.PauseMenuResumeGame);
                pauseMenuData.restartAction = PauseViewRestartGame;
                pauseMenuData.exitAction = PauseMenuExitEngine;
                pauseMenuData.quickRecapAction = QuickRecap;
                GameGM.instance.ShowPauseMenu(hudData, pauseMenuData);
            }
        }

        void QuickRecapBackToGame()
        {
            ResumeFromMenu(GameGM.instance.commonUI.QuickRecapBackToGame);
        }

        void ResumeFromMenu(System.Action pageOut)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame(pageOut));
            }
        }

        IEnumerator _ResumeGame(System.Action pageOut)
        {
            pageOut();
            yield return new WaitForSecondsRealtime(0.5f);
            yield return StartCoroutine(WaitEvent(GameGM.instance.commonUI.on321CountEnd, GameGM.instance.commonUI.GameResumeEvent));
            backgroundPresenter.PlayResumeAnim();
            backgroundPresenter.PlayCurtainResume();
            TimeScaleControl(1);
            EnableInput(InputGroupType.game);
            // The HUD timer tween needs a moment before the pause button works again.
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

        IEnumerator _PauseViewRestartGame()
        {
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.PauseMenuRestartGame();
            yield return new WaitForSecondsRealtime(0.5f);
            yield return StartCoroutine(WaitEvent(GameGM.instance.commonUI.onRestartPopupEnd, GameGM.instance.commonUI.ShowRestartPopup));
            SceneClear();
            StopAllCoroutines();
            // The next run must not start frozen from the pause.
            TimeScaleControl(1);
            onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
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

        IEnumerator _PauseMenuExitEngine()
        {
            GameGM.instance.commonUI.PauseMenuExitGame();
            yield return new WaitForSecondsRealtime(0.5f);
            TimeScaleControl(1);
            onEngineExit.Invoke();
        }

        void QuickRecap()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnQuickRecap();
                DisableInput(InputGroupType.commonUI);
                GameGM.instance.commonUI.ShowQuickRecap(() => EnableInput(InputGroupType.commonUI));
            }
        }

        void OnCheckQuickRecapCanDrag(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                GameGM.instance.commonUI.QuickRecapCanDrag(data);
            }
        }

        void QuickRecapBackToMenu()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                GameGM.instance.commonUI.QuickRecapBackToMenu(() => EnableInput(InputGroupType.commonUI));
            }
        }
    }
}
