using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace e008_fromsmalltobig
{
    /// <summary>
    /// Normal mode: each question lays out cardNum labels whose values climb from a random start by
    /// 1..spaceRange; the player taps them from the smallest to the largest. A correct tap earns
    /// baseScore; the tap that clears the question adds correctBonus and a time bonus. A wrong tap
    /// ends the question. The game ends after totalQuestion questions.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
        protected bool receivedGameEndDataFromApp;
        protected TrainingGameEndData endData;
        protected IEnumerator resultViewAnim;
        protected List<InputGroupType> inputEnableList = new List<InputGroupType>();

        float lastReactTime;
        float questionStartTime;
        int questionScore;
        List<int> answerOrder;
        List<int> playerAns;
        List<LabelView> labels;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        LabelViewPresenter labelPresenter;
        GameRecordModel recordModel;
        protected GameDataModel dataModel;
        protected CommonUI ui;

        int Stage { get { return dataModel.currentStage; } }
        int Question { get { return dataModel.currentQuestion; } }
        float Now { get { return GameGM.instance.GetUnscaledGameTime(); } }
        int MaxTimeBonus { get { return TimeBonus(0); } }
        int QuestionLimit { get { return dataModel.cardNum * dataModel.baseScore + dataModel.correctBouns + MaxTimeBonus; } }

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

            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            labelPresenter = GameGM.instance.labelViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
            ui = GameGM.instance.commonUI;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            labelPresenter.Init();
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();

            labelPresenter.onLabelClickedListener.RemoveAllListeners();
            labelPresenter.onLabelClickedListener.AddListener(AnswerCheck);
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);

            SetupCommonUI();
            yield return null;
            onEngineReady.Invoke();
        }

        protected virtual void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type0;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseData = new PauseMenuDataClass();
            pauseData.chineseName = dataModel.gameChineseName;
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            pauseData.recapToMenuAction = QuickRecapBackToMenu;
            pauseData.recapToGameAction = QuickRecapBackToGame;
            ui.onQuickRecapDrag.RemoveAllListeners();
            ui.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);
            ui.onPauseBtnClick.RemoveAllListeners();
            ui.onPauseBtnClick.AddListener(PauseGame);

            ui.SetupCommonUI(hudData, pauseData);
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

            // Training shows the score target only at progress 0; the other modes always show the
            // level-up target.
            if (GameGM.instance.currentGameEngine != GameController.GameEngine.training)
            {
                yield return StartCoroutine(ShowTarget(TargetPopUpType.levelUpScoreTarget));
            }
            else if (dataModel.currentTrainingProgress.progress == 0)
            {
                yield return StartCoroutine(ShowTarget(TargetPopUpType.scoreTarget));
            }

            ui.on321CountEnd.RemoveAllListeners();
            // The record and the game timer start when the countdown ends, so the intro is not
            // part of the game time.
            ui.on321CountEnd.AddListener(() =>
            {
                recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = Now;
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
            ui.onTargetPopupEnd.AddListener(() => { popupFinished = true; });
            ui.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => popupFinished);
            yield return new WaitForSeconds(0.5f);
        }

        IEnumerator QuestionSetup(bool stageUpdate)
        {
            yield return StartCoroutine(base.QuestionSetup());
            if (stageUpdate)
            {
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(Stage, Now);
            }
            questionScore = 0;
            playerAns = new List<int>();
            labels = new List<LabelView>();
            StartCoroutine(QuestionStart(CreateQuestion()));
        }

        /// <summary>
        /// Values start in minStart..maxStart and each next one is 1..spaceRange higher, so they
        /// are distinct and answerOrder is already sorted. pickEleType kinds out of totalEleType
        /// (digits, dots, Chinese numerals, formulas, discounts) are dealt over the shuffled
        /// positions, so each picked kind shows up.
        /// </summary>
        List<LabelAttr> CreateQuestion()
        {
            answerOrder = new List<int>();
            int value = Random.Range(dataModel.minStart, dataModel.maxStart + 1);
            for (int i = 0; i < dataModel.cardNum; i++)
            {
                answerOrder.Add(value);
                value += Random.Range(1, dataModel.spaceRange + 1);
            }

            List<int> kinds = new List<int>();
            for (int i = 0; i < dataModel.totalEleType; i++)
            {
                kinds.Add(i);
            }
            HelperFunctions.Shuffle(kinds);
            kinds = kinds.GetRange(0, Mathf.Clamp(dataModel.pickEleType, 1, kinds.Count));

            List<int> shown = new List<int>(answerOrder);
            HelperFunctions.Shuffle(shown);
            List<LabelAttr> attrs = new List<LabelAttr>();
            for (int i = 0; i < shown.Count; i++)
            {
                LabelAttr attr = MakeLabel(shown[i], kinds[i % kinds.Count]);
                attr.posIndex = i;
                attrs.Add(attr);
            }
            return attrs;
        }

        /// <summary>
        /// A kind that cannot show the value (dots beyond the dice art, a Chinese numeral or a
        /// discount for 0) falls back to plain digits; typeIndex is the kind actually shown.
        /// </summary>
        LabelAttr MakeLabel(int value, int kind)
        {
            LabelAttr attr = null;
            string[,] words = dataModel.chineseWords;
            if (kind == 1 && value >= 1 && value <= labelPresenter.dices.Length)
            {
                attr = new LabelAttr("dice", value);
            }
            else if (kind == 2 && value > 0 && value < 100)
            {
                attr = new LabelAttr(words[1, value / 10] + words[0, value % 10], value);
            }
            else if (kind == 3)
            {
                int b = Random.Range(1, 10);
                int a = Random.Range(0, value + 1);
                attr = Random.value < 0.5f ? new LabelAttr(a + "+" + (value - a), value) : new LabelAttr((value + b) + "-" + b, value);
            }
            else if (kind == 4 && value > 0)
            {
                // Paying rate/10 of the price gives the value, e.g. 70 at 二折 (-80%) is 14.
                List<int> rates = new List<int>();
                for (int r = 1; r < 10; r++)
                {
                    if (value * 10 % r == 0)
                    {
                        rates.Add(r);
                    }
                }
                int rate = HelperFunctions.ChooseRandomly(rates);
                string discount = Random.value < 0.5f ? words[0, rate] + "折" : "-" + (100 - rate * 10) + "%";
                attr = new LabelAttr((value * 10 / rate).ToString(), value, discount);
            }
            else
            {
                kind = 0;
                attr = new LabelAttr(value.ToString(), value);
            }
            attr.typeIndex = kind;
            return attr;
        }

        IEnumerator QuestionStart(List<LabelAttr> attrs)
        {
            yield return StartCoroutine(base.QuestionStart());
            recordModel.CreateStartQuestionData(Stage, Question, Now);

            int perRow = attrs.Count <= 4 ? 2 : 3;
            labelPresenter.ResetRow();
            labelPresenter.CreateRow((attrs.Count + perRow - 1) / perRow, perRow);
            labelPresenter.EnableLayouts();
            foreach (LabelAttr attr in attrs)
            {
                int colorIndex = Random.Range(0, 4);
                CardAttrRecord card = new CardAttrRecord();
                card.pos_index = attr.posIndex;
                card.type = attr.typeIndex;
                card.value = attr.actualValue;
                card.color_index = colorIndex;
                card.display_value = attr.displayText + attr.discountText;
                recordModel.SaveQuestionDetailRecords(Stage, Question, Now, card);
                labelPresenter.InitLabel(attr, attr.posIndex / perRow, labelPresenter.genColorPool[colorIndex / 2, colorIndex % 2]);
            }
            labels.AddRange(labelPresenter.listOfLabels);
            labelPresenter.PlayStartAnim();
            yield return new WaitForSeconds(0.5f);

            questionStartTime = GameGM.instance.GetScaledGameTime();
            lastReactTime = Now;
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void AnswerCheck(LabelView lv, PointerEventData data)
        {
            if (!CheckInputEnabled(InputGroupType.game) || !lv.canClick)
            {
                return;
            }
            lv.AfterClick();
            float reactionTime = Now - lastReactTime;
            lastReactTime = Now;
            dataModel.totalLabelClicked++;
            dataModel.totalReactionTime += reactionTime;

            // Only the smallest value not yet tapped is correct.
            bool isCorrect = lv.attr.actualValue == answerOrder[playerAns.Count];
            playerAns.Add(lv.attr.actualValue);
            bool cleared = isCorrect && playerAns.Count == answerOrder.Count;
            recordModel.SaveClick(Stage, Question, Now, reactionTime, isCorrect, lv.attr.posIndex, Camera.main.ScreenToWorldPoint(data.position));
            ScoreCalculation(isCorrect, cleared, lv.attr.posIndex);

            if (isCorrect)
            {
                dataModel.correctLabelCount++;
                lv.CorrectClickedAnim(labelPresenter.correctOrWrongColor[0]);
                lv.CorrectParticle();
                ui.PlaySFX(CommonGameSoundType.correct, playerAns.Count - 1);
            }
            else
            {
                lv.WrongClickedAnim(labelPresenter.correctOrWrongColor[1]);
                lv.WrongParticle();
            }

            if (!isCorrect || cleared)
            {
                StartCoroutine(QuestionEnd(isCorrect));
            }
        }

        int TimeBonus(float time)
        {
            float clamped = Mathf.Clamp(time, dataModel.minTime, dataModel.maxTime);
            return Mathf.FloorToInt((dataModel.maxTime - clamped) / dataModel.timeGap) * dataModel.timeGapBouns;
        }

        /// <summary>
        /// A correct tap earns baseScore; the clearing tap adds correctBonus plus the time bonus for
        /// the time since the labels appeared. The tap's limit is what the same tap could have
        /// earned at best; the question's limit goes into the stage limit when it ends.
        /// </summary>
        void ScoreCalculation(bool isCorrect, bool cleared, int posIndex)
        {
            bool lastTap = playerAns.Count == answerOrder.Count;
            int limit = dataModel.baseScore + (lastTap ? dataModel.correctBouns + MaxTimeBonus : 0);
            int marks = 0;
            if (isCorrect)
            {
                marks = dataModel.baseScore;
                if (cleared)
                {
                    marks += dataModel.correctBouns + TimeBonus(GameGM.instance.GetScaledGameTime() - questionStartTime);
                }
            }
            questionScore += marks;
            dataModel.stageScore += marks;
            dataModel.currentScore += marks;

            recordModel.SaveInputMarks(Stage, Question, posIndex, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(Stage, Question, posIndex, marks, dataModel.currentScore, limit, isCorrect);
            recordModel.SaveQuestionMarks(Stage, Question, questionScore, dataModel.currentScore, QuestionLimit);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
        }

        IEnumerator QuestionEnd(bool isCorrect)
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            ui.hud.UpdateCurrentQuestion(Question + 1);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                ui.AnswerCorrect(0, false);
            }
            else
            {
                ui.AnswerWrong(true);
            }

            dataModel.stageScoreLimit += QuestionLimit;
            recordModel.SaveStageMarks(Stage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            foreach (LabelView lv in labels)
            {
                recordModel.SaveQuestionDetailDisappear(Stage, Question, lv.attr.posIndex, Now);
            }
            QuestionData qData = new QuestionData();
            qData.correctAns = answerOrder;
            qData.playerAns = playerAns;
            qData.isCorrect = isCorrect;
            recordModel.SaveEndQuestionRemainData(Stage, Question, qData);
            recordModel.CreateEndQuestionRecord(Stage, Question, Now);

            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(labelPresenter.PlayEndAnim());
            SceneClear();

            if (Question < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup(false));
            }
            else
            {
                recordModel.CreateEndStageRecord(Stage, Now);
                GameEnd(GameEndState.complete);
            }
        }

        void SceneClear()
        {
            labelPresenter.ResetLabel();
            labelPresenter.ResetRow();
        }

        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameEndState.idleOvertime);
        }

        void GameEnd(GameEndState state)
        {
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        IEnumerator _GameEnd(GameEndState state)
        {
            bool popupDone = false;
            int startLevel = dataModel.currentLevel;
            int endLevel = startLevel;
            GameGM.instance.StopGameTimer();
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            // Up one level at two stars, down one below one star, within 1..30.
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
            dataModel.gameEndTime = Now;
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());

            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.correctLabelCount.ToString();
            dataModel.stats[2].value = (dataModel.totalReactionTime / Mathf.Max(1, dataModel.totalLabelClicked)).ToString("0.00");
            recordModel.SaveStats(dataModel.stats);

            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);
            onGameEnd.Invoke();

            ui.onGameEndStatePopUpFinishShow.RemoveAllListeners();
            ui.onGameEndStatePopUpFinishShow.AddListener(() => { popupDone = true; });
            ui.CallGameEndStatePopup(state);
            yield return new WaitUntil(() => popupDone);

            onRecordReady.Invoke();
            // The result screen needs the app's end data (line chart, training progress).
            yield return new WaitUntil(() => receivedGameEndDataFromApp);

            popupDone = false;
            ui.onGameEndStatePopUpFinishClose.RemoveAllListeners();
            ui.onGameEndStatePopUpFinishClose.AddListener(() => { popupDone = true; });
            ui.CloseGameEndStatePopup();
            yield return new WaitUntil(() => popupDone);

            ResultMenuDataClass data = new ResultMenuDataClass();
            data.engineType = GameController.GameEngine.normal;
            data.chineseName = dataModel.gameChineseName;
            data.startLevel = startLevel;
            data.endLevel = endLevel;
            data.targetScore = dataModel.targetScore.ToString();
            data.score = dataModel.currentScore.ToString();
            data.isNewHighScore = dataModel.currentScore > dataModel.highestSelfScore;
            Color scopeColor;
            ColorUtility.TryParseHtmlString(ui.scopeColorCode[dataModel.gameScope], out scopeColor);
            data.scopeColor = scopeColor;
            data.infoStatTitle = new string[3];
            data.infoStatContent = new string[3];
            for (int i = 0; i < 3; i++)
            {
                data.infoStatTitle[i] = dataModel.stats[i].type;
                data.infoStatContent[i] = dataModel.stats[i].value + dataModel.stats[i].unit;
            }
            data.infoStatContent[0] = dataModel.correctQuestion + "/" + dataModel.totalQuestion + dataModel.stats[0].unit;
            data.btnLeftAction = ResultViewRestartGame;
            data.btnRightAction = ResultViewExitEngine;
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

        /// <summary>
        /// Normal keeps restart and exit; training replaces the buttons from the app's progress.
        /// </summary>
        protected virtual void SetupResultButtons(ResultMenuDataClass data)
        {
        }

        void GameEndDataProcessDone(TrainingGameEndData trainingData)
        {
            endData = trainingData;
            receivedGameEndDataFromApp = true;
        }

        /// <summary>
        /// Ten points: zeros in front for missing games, then the last games' marks over the best
        /// score, oldest first.
        /// </summary>
        void SetupLineChart()
        {
            List<float> rateData = new List<float>();
            List<bool> hasRecord = new List<bool>();
            List<TrainingGameRecord> records = endData.lastTrainings;
            if (records != null)
            {
                for (int i = 0; i < 10 - Mathf.Min(records.Count, 10); i++)
                {
                    rateData.Add(0);
                    hasRecord.Add(false);
                }
                for (int i = Mathf.Min(records.Count, 10) - 1; i >= 0; i--)
                {
                    rateData.Add(Mathf.Clamp01((float)records[i].marks.Value / (float)dataModel.highestSelfScore));
                    hasRecord.Add(true);
                }
            }
            ui.SetupLineChart(rateData, new List<Vector2>(), hasRecord, dataModel.highestSelfScore.ToString());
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
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                StartCoroutine(LeaveResultView(ui.ResultViewRestartGame, () => onEngineRestart.Invoke(GameGM.instance.currentGameEngine, false)));
            }
        }

        public void ResultViewTestReplay()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnRestart();
                StartCoroutine(LeaveResultView(ui.ResultViewExit, () => GameGM.instance.Init(GameController.GameEngine.replay)));
            }
        }

        protected void ResultViewExitEngine()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnExit();
                StartCoroutine(LeaveResultView(ui.ResultViewExit, onEngineExit.Invoke));
            }
        }

        /// <summary>
        /// Every result button: input off, the result animation stopped, the page-out call, then
        /// the engine event 0.8 s later.
        /// </summary>
        protected IEnumerator LeaveResultView(UnityAction pageOut, UnityAction after)
        {
            DisableInput(InputGroupType.commonUI);
            if (resultViewAnim != null)
            {
                StopCoroutine(resultViewAnim);
            }
            pageOut();
            yield return new WaitForSeconds(0.8f);
            after();
        }

        protected virtual IEnumerator PlayGameEndResultAnim(int star)
        {
            ui.CanShine(star >= 2);
            ui.ShowResultView();
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(ResultAnimSteps(star));
        }

        protected IEnumerator ResultAnimSteps(int star)
        {
            yield return StartCoroutine(ui.ResultAnimShowName());
            yield return StartCoroutine(ui.ResultAnimShowStar(star));
            yield return StartCoroutine(ui.ResultAnimShowStat());
            yield return StartCoroutine(ui.ResultAnimShowDetail());
        }

        int DetermineStarNum(int score)
        {
            if (score >= dataModel.threeStarScore) return 3;
            if (score >= dataModel.twoStarScore) return 2;
            if (score >= dataModel.oneStarScore) return 1;
            return 0;
        }

        //------Input----------
        public void EnableInput(InputGroupType theType)
        {
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }
            SetGroupInteractable(theType, true);
        }

        public void DisableInput(InputGroupType theType)
        {
            inputEnableList.Remove(theType);
            SetGroupInteractable(theType, false);
        }

        void SetGroupInteractable(InputGroupType theType, bool on)
        {
            if (theType == InputGroupType.hud)
            {
                ui.hud.SetInteractable(on);
            }
            else if (theType == InputGroupType.commonUI)
            {
                ui.uiBlocker.blocksRaycasts = on;
            }
        }

        protected bool CheckInputEnabled(InputGroupType theType)
        {
            return inputEnableList.Contains(theType);
        }

        void InvalidInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(Stage, Question, AssortedInput.invalid, Now, (Vector2)Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause----------
        void PauseGame()
        {
            if (!CheckInputEnabled(InputGroupType.hud))
            {
                return;
            }
            OnPause();
            TimeScaleControl(0);
            DisableInput(InputGroupType.hud);
            DisableInput(InputGroupType.game);
            backgroundPresenter.PlayPauseAnim();
            ui.hud.PlayHUDAnim("out");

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
            pauseData.pageInEndAction = () => { EnableInput(InputGroupType.commonUI); };
            pauseData.resumeAction = ResumeGame;
            pauseData.restartAction = PauseViewRestartGame;
            pauseData.exitAction = PauseMenuExitEngine;
            pauseData.quickRecapAction = QuickRecap;
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }

        void ResumeGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame(GameGM.instance.PauseMenuResumeGame));
            }
        }

        /// <summary>
        /// Shared by resume and quick recap's back-to-game: page out, 321, then time and input back.
        /// </summary>
        IEnumerator _ResumeGame(UnityAction pageOut)
        {
            bool after321Count = false;
            pageOut();
            yield return new WaitForSecondsRealtime(0.5f);
            ui.on321CountEnd.RemoveAllListeners();
            ui.on321CountEnd.AddListener(() => { after321Count = true; });
            ui.GameResumeEvent();
            yield return new WaitUntil(() => after321Count);

            backgroundPresenter.PlayResumeAnim();
            TimeScaleControl(1);
            EnableInput(InputGroupType.game);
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
            bool popupShown = false;
            GameGM.instance.StopGameTimer();
            ui.PauseMenuRestartGame();
            yield return new WaitForSecondsRealtime(0.5f);
            ui.onRestartPopupEnd.RemoveAllListeners();
            ui.onRestartPopupEnd.AddListener(() => { popupShown = true; });
            ui.ShowRestartPopup();
            yield return new WaitUntil(() => popupShown);

            SceneClear();
            // Coroutines are stopped before the restart re-runs Init on this engine; this one runs
            // on to its end. Time goes back to 1, or the next run would start frozen.
            StopAllCoroutines();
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
            ui.PauseMenuExitGame();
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
                ui.ShowQuickRecap(() => { EnableInput(InputGroupType.commonUI); });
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
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                ui.QuickRecapBackToMenu(() => { EnableInput(InputGroupType.commonUI); });
            }
        }

        void QuickRecapBackToGame()
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                OnResume();
                DisableInput(InputGroupType.commonUI);
                StartCoroutine(_ResumeGame(ui.QuickRecapBackToGame));
            }
        }
    }
}
