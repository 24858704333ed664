using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace e002_ice
{
    /// <summary>
    /// Normal mode: numbered ice blocks keep falling into the columns. Each question shows a
    /// formula; the player taps the blocks whose digits spell its answer within questionTime. A
    /// right answer breaks those blocks (bombs break their neighbours too) and earns baseScore, a
    /// combo bonus and a time bonus. The game ends after totalQuestion questions or when the ice
    /// reaches the warning line.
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
        bool startQuestionTimer;
        float questionEndTime;
        bool playing;
        bool questionOpen;
        Coroutine dropRoutine;
        List<IceView> selected;
        int iceCount;
        int answer;
        string question;
        string operation;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        IceViewPresenter icePresenter;
        QuestionTagViewPresenter questionPresenter;
        GameRecordModel recordModel;
        protected GameDataModel dataModel;
        protected CommonUI ui;

        int Stage { get { return dataModel.currentStage; } }
        int Question { get { return dataModel.currentQuestion; } }
        float Now { get { return GameGM.instance.GetUnscaledGameTime(); } }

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
            icePresenter = GameGM.instance.iceViewPresenter;
            questionPresenter = GameGM.instance.questionViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
            ui = GameGM.instance.commonUI;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            questionPresenter.Init();
            icePresenter.Init();
            icePresenter.CreateColumn(dataModel.columnAmt);
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            startQuestionTimer = false;
            playing = false;
            questionOpen = false;
            selected = new List<IceView>();
            iceCount = 0;

            icePresenter.onIceClickedListener.RemoveAllListeners();
            icePresenter.onIceClickedListener.AddListener(IceClicked);
            questionPresenter.onResetListener.RemoveAllListeners();
            questionPresenter.onResetListener.AddListener(ResetClicked);
            backgroundPresenter.onDeadlineTriggered.RemoveAllListeners();
            backgroundPresenter.onDeadlineTriggered.AddListener(StackReachedLine);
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
            hudData.hudType = HUDTypeName.Type3;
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

        /// <summary>
        /// The first question also opens the stage, lays one block in every column and starts
        /// the drop stream (one block every iceTime seconds).
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate)
        {
            yield return StartCoroutine(base.QuestionSetup());
            if (stageUpdate)
            {
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(Stage, Now);
                playing = true;
                for (int i = 0; i < dataModel.columnAmt; i++)
                {
                    DropIce(null);
                }
                dropRoutine = StartCoroutine(DropLoop());
            }
            selected = new List<IceView>();
            CreateQuestion();
            // Every digit of the answer must be on the field; missing ones drop in now.
            foreach (char digit in answer.ToString())
            {
                int value = digit - '0';
                int need = answer.ToString().Split(digit).Length - 1;
                int have = 0;
                icePresenter.listOfIce.ForEach(column => have += column.FindAll(iv => iv.value == value).Count);
                for (int i = have; i < need; i++)
                {
                    DropIce(value);
                }
            }
            if (playing)
            {
                StartCoroutine(QuestionStart());
            }
        }

        IEnumerator DropLoop()
        {
            while (playing)
            {
                yield return new WaitForSeconds(dataModel.iceTime);
                DropIce(null);
            }
        }

        /// <summary>
        /// A block (a bomb at bombPercentage) falls into a random column that still has room; a
        /// column holds maxIce / columnAmt blocks, so a block with no room left means the stack
        /// has reached the line and the game ends.
        /// </summary>
        void DropIce(int? value)
        {
            if (!playing)
            {
                return;
            }
            List<int> open = new List<int>();
            for (int i = 0; i < icePresenter.listOfIce.Count; i++)
            {
                if (icePresenter.listOfIce[i].Count < dataModel.maxIce / dataModel.columnAmt)
                {
                    open.Add(i);
                }
            }
            if (open.Count == 0)
            {
                StackReachedLine();
                return;
            }
            int column = HelperFunctions.ChooseRandomly(open);
            int iceValue = value ?? Random.Range(0, 10);
            bool bomb = Random.value < dataModel.bombPercentage;
            icePresenter.CreateCube(column, iceValue, bomb, iceCount);
            recordModel.CreateStageDetails(Stage, Now, new IceAttrRecord(iceCount, bomb, column, iceValue));
            iceCount++;
        }

        int RandomNumber(int digits)
        {
            return Random.Range(digits == 1 ? 1 : (int)Mathf.Pow(10, digits - 1), (int)Mathf.Pow(10, digits));
        }

        /// <summary>
        /// formulaNumber opens +, then -, x and /. Operands have firstDigit and secondDigit digits;
        /// a difference is never negative; a division shows quotient x divisor / divisor with a
        /// quotientDigit-digit quotient. Answers stay within maxAns.
        /// </summary>
        void CreateQuestion()
        {
            do
            {
                int a = RandomNumber(dataModel.firstDigit);
                int b = RandomNumber(dataModel.secondDigit);
                switch (Random.Range(0, dataModel.formulaNumber))
                {
                    case 0:
                        answer = a + b;
                        operation = "+";
                        break;
                    case 1:
                        if (a < b)
                        {
                            int t = a;
                            a = b;
                            b = t;
                        }
                        answer = a - b;
                        operation = "-";
                        break;
                    case 2:
                        answer = a * b;
                        operation = "×";
                        break;
                    default:
                        b = Mathf.Max(b, 2);
                        answer = RandomNumber(dataModel.quotientDigit);
                        a = answer * b;
                        operation = "÷";
                        break;
                }
                question = a + operation + b;
            }
            while (answer > dataModel.maxAns);
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());
            recordModel.CreateStartQuestionData(Stage, Question, Now);
            recordModel.CreateQuestionDetails(Stage, Question, question, operation);
            questionPresenter.SetQuestionText(question);
            questionPresenter.SetAnswerText(string.Empty);
            questionOpen = true;

            ui.hud.ResetQuestionTimer();
            questionEndTime = GameGM.instance.GetScaledGameTime() + dataModel.questionTime;
            startQuestionTimer = true;
            lastReactTime = Now;
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        protected override void Update()
        {
            base.Update();
            if (startQuestionTimer)
            {
                float timeLeft = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, dataModel.questionTime);
                ui.hud.UpdateQuestionTimer(timeLeft / dataModel.questionTime);
                if (timeLeft <= 0)
                {
                    StartCoroutine(QuestionEnd(false, true));
                }
            }
        }

        string Typed()
        {
            string typed = string.Empty;
            selected.ForEach(iv => typed += iv.value);
            return typed;
        }

        /// <summary>
        /// Each tapped block adds its digit to the answer box; when the box is as long as the
        /// answer it is judged, and the question ends either way.
        /// </summary>
        void IceClicked(IceView iv, Vector3 pos)
        {
            if (!CheckInputEnabled(InputGroupType.game) || selected.Contains(iv))
            {
                return;
            }
            float reactionTime = Now - lastReactTime;
            lastReactTime = Now;
            selected.Add(iv);
            iv.Highlight();
            string typed = Typed();
            questionPresenter.SetAnswerText(typed);
            bool? isCorrect = null;
            if (typed.Length >= answer.ToString().Length)
            {
                isCorrect = typed == answer.ToString();
            }
            recordModel.SaveClick(Stage, Question, Now, reactionTime, iv.value, iv.index, InputActions.click.ToString(), typed, isCorrect, iv.bomb, pos);
            if (isCorrect == null)
            {
                ui.PlaySFX(CommonGameSoundType.selectDeselect);
            }
            else
            {
                StartCoroutine(QuestionEnd(isCorrect == true, false));
            }
        }

        /// <summary>
        /// The cross button empties the answer box.
        /// </summary>
        void ResetClicked(Vector3 pos)
        {
            if (!CheckInputEnabled(InputGroupType.game))
            {
                return;
            }
            recordModel.SaveResetClick(Stage, Question, Now, Now - lastReactTime, pos);
            lastReactTime = Now;
            selected.ForEach(iv => iv.Unhighlight());
            selected = new List<IceView>();
            questionPresenter.SetAnswerText(string.Empty);
            ui.PlaySFX(CommonGameSoundType.selectDeselect);
        }

        int ComboBonus(int combo)
        {
            if (combo < 2) return 0;
            return dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
        }

        int TimeBonus(float time)
        {
            float clamped = Mathf.Clamp(time, dataModel.minTime, dataModel.maxTime);
            return Mathf.FloorToInt((dataModel.maxTime - clamped) / dataModel.timeGap) * dataModel.timeGapBonus;
        }

        int QuestionLimit()
        {
            return dataModel.baseScore + ComboBonus(Question + 1) + TimeBonus(0);
        }

        /// <summary>
        /// A right answer earns baseScore, the combo bonus and the time bonus for the seconds it
        /// took; a wrong or missing one earns 0 and ends the streak.
        /// </summary>
        void ScoreCalculation(bool isCorrect, float time)
        {
            int marks = 0;
            if (isCorrect)
            {
                dataModel.combo++;
                dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
                marks = dataModel.baseScore + ComboBonus(dataModel.combo) + TimeBonus(time);
            }
            else
            {
                dataModel.combo = 0;
            }
            dataModel.stageScore += marks;
            dataModel.currentScore += marks;
            dataModel.stageScoreLimit += QuestionLimit();
            recordModel.SaveQuestionMarks(Stage, Question, marks, dataModel.currentScore, QuestionLimit());
            recordModel.SaveStageMarks(Stage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
        }

        /// <summary>
        /// Ends the question: a right answer breaks the tapped blocks, and each bomb among them
        /// also breaks the blocks beside, above and below it; a wrong answer shakes the field; a
        /// timeout drops overtimeIce blocks.
        /// </summary>
        IEnumerator QuestionEnd(bool isCorrect, bool timedOut)
        {
            startQuestionTimer = false;
            questionOpen = false;
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            float time = dataModel.questionTime - (questionEndTime - GameGM.instance.GetScaledGameTime());
            if (!timedOut)
            {
                dataModel.totalReactionCount++;
                dataModel.totalReactionTime += time;
            }
            ui.hud.UpdateCurrentQuestion(Question + 1);
            ScoreCalculation(isCorrect, time);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                ui.AnswerCorrect(dataModel.combo - 1, true);
                BreakIce();
            }
            else
            {
                ui.AnswerWrong(true);
                StartCoroutine(backgroundPresenter.Shake());
                selected.ForEach(iv => iv.Unhighlight());
            }
            recordModel.SaveEndQuestionData(Stage, Question, isCorrect, answer, Typed());
            recordModel.CreateEndQuestionRecord(Stage, Question, Now);
            questionPresenter.SetAnswerText(string.Empty);
            questionPresenter.SetQuestionText(string.Empty);
            if (timedOut)
            {
                for (int i = 0; i < dataModel.overtimeIce; i++)
                {
                    DropIce(null);
                }
            }

            yield return new WaitForSeconds(1f);
            if (Question < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup(false));
            }
            else
            {
                StopPlaying();
                GameEnd(GameEndState.complete);
            }
        }

        void BreakIce()
        {
            List<IceView> broken = new List<IceView>(selected);
            List<List<IceView>> columns = icePresenter.listOfIce;
            foreach (IceView iv in selected)
            {
                recordModel.SaveIceDisappear(Stage, false, iv.index, Now);
                if (!iv.bomb)
                {
                    continue;
                }
                int column = columns.FindIndex(c => c.Contains(iv));
                int row = columns[column].IndexOf(iv);
                List<IceView> beside = new List<IceView>();
                for (int c = column - 1; c <= column + 1; c += 2)
                {
                    if (c >= 0 && c < columns.Count && row < columns[c].Count)
                    {
                        beside.Add(columns[c][row]);
                    }
                }
                if (row > 0)
                {
                    beside.Add(columns[column][row - 1]);
                }
                if (row + 1 < columns[column].Count)
                {
                    beside.Add(columns[column][row + 1]);
                }
                foreach (IceView b in beside.FindAll(b => !broken.Contains(b)))
                {
                    recordModel.SaveIceDisappear(Stage, true, b.index, Now);
                    broken.Add(b);
                }
                icePresenter.SmokeAnimationForBomb(iv);
                ui.PlaySFX(CommonGameSoundType.boom);
            }
            icePresenter.DeleteIceFromList(broken);
        }

        /// <summary>
        /// Stops the drops and closes the stage (and the open question, if any).
        /// </summary>
        void StopPlaying()
        {
            playing = false;
            startQuestionTimer = false;
            StopCoroutine(dropRoutine);
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            if (questionOpen)
            {
                questionOpen = false;
                recordModel.SaveEndQuestionData(Stage, Question, null, answer, Typed());
                recordModel.CreateEndQuestionRecord(Stage, Question, Now);
            }
            recordModel.CreateEndStageRecord(Stage, Now);
        }

        /// <summary>
        /// The ice has piled up to the warning line (the deadline trigger, or no column with
        /// room left): the game is over.
        /// </summary>
        void StackReachedLine()
        {
            if (playing)
            {
                StopPlaying();
                GameEnd(GameEndState.complete);
            }
        }

        void SceneClear()
        {
            icePresenter.ResetList();
        }

        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameEndState.idleOvertime);
        }

        void GameEnd(GameEndState state)
        {
            playing = false;
            startQuestionTimer = false;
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
            dataModel.stats[1].value = (dataModel.totalReactionTime / Mathf.Max(1, dataModel.totalReactionCount)).ToString("0.00");
            dataModel.stats[2].value = (dataModel.correctQuestion * 100 / Mathf.Max(1, dataModel.totalReactionCount)).ToString();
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

            playing = false;
            startQuestionTimer = false;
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
