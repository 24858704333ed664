using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace v006_set
{
    /// <summary>
    /// Normal mode: mushrooms grow on the field; the player picks three whose colour, shape,
    /// pattern and count are each all the same or all different. A set within timeLimit seconds
    /// earns baseScore, a combo bonus and a time bonus, and the next question refills the field.
    /// The game ends after totalQuestion questions.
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
        List<MushroomView> selected;
        int mushroomCount;
        bool fieldGrows;
        int submitCount;
        int correctSubmitCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        MushroomViewPresenter mushroomPresenter;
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
            mushroomPresenter = GameGM.instance.mushroomPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
            ui = GameGM.instance.commonUI;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            mushroomPresenter.Init();
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            startQuestionTimer = false;
            mushroomCount = 0;
            fieldGrows = false;
            submitCount = 0;
            correctSubmitCount = 0;

            mushroomPresenter.onMushroomClicked.RemoveAllListeners();
            mushroomPresenter.onMushroomClicked.AddListener(MushroomClicked);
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

        IEnumerator QuestionSetup(bool stageUpdate)
        {
            yield return StartCoroutine(base.QuestionSetup());
            if (stageUpdate)
            {
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(Stage, Now);
            }
            selected = new List<MushroomView>();
            FillField();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// The field keeps the mushrooms not yet picked. It is refilled to startLimit, or after a
        /// missed question grows by one, never past maxLimit. If no set is on the field, two
        /// mushrooms are completed with the one third mushroom that makes them a set (replacing
        /// another mushroom when the field is full).
        /// </summary>
        void FillField()
        {
            List<MushroomView> field = mushroomPresenter.listOfMushroom;
            int cap = Mathf.Min(dataModel.maxLimit, mushroomPresenter.containerObjects.Length);
            int target = fieldGrows ? field.Count + 1 : Mathf.Max(dataModel.startLimit, field.Count);
            while (field.Count < Mathf.Min(target, cap))
            {
                CreateMushroom(new MushroomAttr((ColorPool)Random.Range(0, dataModel.colorPoolNum), (ShapePool)Random.Range(0, dataModel.shapePoolNum),
                    (PatternPool)Random.Range(0, dataModel.patternPoolNum), Random.Range(0, dataModel.numPoolNum), 0));
            }
            if (FindSet(field) == null)
            {
                List<MushroomView> pool = new List<MushroomView>(field);
                HelperFunctions.Shuffle(pool);
                int[] a = Features(pool[0].attr), b = Features(pool[1].attr), c = new int[4];
                for (int i = 0; i < 4; i++)
                {
                    c[i] = (6 - a[i] - b[i]) % 3;
                }
                if (field.Count >= cap)
                {
                    RemoveMushrooms(new List<MushroomView> { pool[2] });
                }
                CreateMushroom(new MushroomAttr((ColorPool)c[0], (ShapePool)c[1], (PatternPool)c[2], c[3], 0));
            }
        }

        void CreateMushroom(MushroomAttr attr)
        {
            List<int> free = new List<int>();
            for (int i = 0; i < mushroomPresenter.containerObjects.Length; i++)
            {
                free.Add(i);
            }
            foreach (MushroomView mv in mushroomPresenter.listOfMushroom)
            {
                free.Remove(mv.attr.positionId);
            }
            attr.positionId = HelperFunctions.ChooseRandomly(free);
            attr.mushroomIndex = mushroomCount++;
            mushroomPresenter.CreateMushroom(attr);
            recordModel.SaveStageDetailRecords(Stage, Now, new MushroomAttrRecord(attr));
        }

        void RemoveMushrooms(List<MushroomView> list)
        {
            foreach (MushroomView mv in list)
            {
                recordModel.SaveStageDetailEndTime(Stage, mv.attr.mushroomIndex, Now);
            }
            mushroomPresenter.RemoveListOfMushroom(list);
        }

        int[] Features(MushroomAttr attr)
        {
            return new int[] { (int)attr.mushroomColor, (int)attr.mushroomShape, (int)attr.mushroomPattern, attr.mushroomNum };
        }

        /// <summary>
        /// Three values out of 0..2 are all the same or all different exactly when their sum is a
        /// multiple of 3.
        /// </summary>
        bool IsSet(MushroomAttr x, MushroomAttr y, MushroomAttr z)
        {
            int[] a = Features(x), b = Features(y), c = Features(z);
            for (int i = 0; i < 4; i++)
            {
                if ((a[i] + b[i] + c[i]) % 3 != 0)
                {
                    return false;
                }
            }
            return true;
        }

        List<MushroomView> FindSet(List<MushroomView> field)
        {
            for (int i = 0; i < field.Count; i++)
                for (int j = i + 1; j < field.Count; j++)
                    for (int k = j + 1; k < field.Count; k++)
                        if (IsSet(field[i].attr, field[j].attr, field[k].attr))
                            return new List<MushroomView> { field[i], field[j], field[k] };
            return null;
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());
            recordModel.CreateStartQuestionData(Stage, Question, Now);
            yield return new WaitForSeconds(0.5f);

            ui.hud.ResetQuestionTimer();
            questionEndTime = GameGM.instance.GetScaledGameTime() + dataModel.timeLimit;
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
                float timeLeft = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, dataModel.timeLimit);
                ui.hud.UpdateQuestionTimer(timeLeft / dataModel.timeLimit);
                if (timeLeft <= 0)
                {
                    StartCoroutine(QuestionEnd(false));
                }
            }
        }

        List<int> SelectedIndexes()
        {
            return selected.ConvertAll(mv => mv.attr.mushroomIndex);
        }

        /// <summary>
        /// A tap selects a mushroom, or deselects it if already selected. The third selection is
        /// judged: a set ends the question; a wrong pick clears the selection and the player
        /// keeps looking until the time limit.
        /// </summary>
        void MushroomClicked(MushroomView mv, PointerEventData data)
        {
            if (!CheckInputEnabled(InputGroupType.game))
            {
                return;
            }
            float reactionTime = Now - lastReactTime;
            lastReactTime = Now;
            bool? isCorrect = null;
            if (selected.Remove(mv))
            {
                mv.IdleAnim();
            }
            else
            {
                selected.Add(mv);
                mv.SelectAnim();
                if (selected.Count == dataModel.clickMushroomNum)
                {
                    isCorrect = IsSet(selected[0].attr, selected[1].attr, selected[2].attr);
                }
            }
            recordModel.SaveClick(Stage, Question, Now, reactionTime, mv.attr.mushroomIndex.ToString(), InputActions.click, isCorrect, SelectedIndexes(), Camera.main.ScreenToWorldPoint(data.position));

            if (isCorrect == null)
            {
                ui.PlaySFX(CommonGameSoundType.selectDeselect);
                return;
            }
            submitCount++;
            if (isCorrect == true)
            {
                correctSubmitCount++;
                ScoreCalculation();
                StartCoroutine(QuestionEnd(true));
            }
            else
            {
                dataModel.combo = 0;
                ui.AnswerWrong(true);
                selected.ForEach(s => s.IncorrectAnim());
                selected = new List<MushroomView>();
            }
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

        /// <summary>
        /// The best this question could give: base, the combo bonus of a full streak and the full
        /// time bonus.
        /// </summary>
        int QuestionLimit()
        {
            return dataModel.baseScore + ComboBonus(Question + 1) + TimeBonus(0);
        }

        /// <summary>
        /// A set earns baseScore, the combo bonus and the time bonus for the seconds since the
        /// question started.
        /// </summary>
        void ScoreCalculation()
        {
            dataModel.combo++;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            float time = dataModel.timeLimit - (questionEndTime - GameGM.instance.GetScaledGameTime());
            int marks = dataModel.baseScore + ComboBonus(dataModel.combo) + TimeBonus(time);
            dataModel.stageScore += marks;
            dataModel.currentScore += marks;
            recordModel.SaveQuestionMarks(Stage, Question, marks, dataModel.currentScore, QuestionLimit());
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
        }

        IEnumerator QuestionEnd(bool isCorrect)
        {
            startQuestionTimer = false;
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            ui.hud.UpdateCurrentQuestion(Question + 1);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                ui.AnswerCorrect(dataModel.combo - 1, true);
                selected.ForEach(s => { if (dataModel.combo >= 2) s.ComboAnim(); else s.CorrectAnim(); });
            }
            else
            {
                // Time is up: the streak ends and the selection is dropped.
                dataModel.combo = 0;
                ui.AnswerWrong(true);
                selected.ForEach(s => s.IdleAnim());
            }
            dataModel.stageScoreLimit += QuestionLimit();
            recordModel.SaveStageMarks(Stage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveEndQuestionRemainData(Stage, Question, isCorrect, SelectedIndexes());
            recordModel.CreateEndQuestionRecord(Stage, Question, Now);

            yield return new WaitForSeconds(1f);
            if (isCorrect)
            {
                RemoveMushrooms(selected);
            }
            fieldGrows = !isCorrect;

            if (Question < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup(false));
            }
            else
            {
                RemoveMushrooms(new List<MushroomView>(mushroomPresenter.listOfMushroom));
                recordModel.CreateEndStageRecord(Stage, Now);
                GameEnd(GameEndState.complete);
            }
        }

        void SceneClear()
        {
            mushroomPresenter.RemoveAllMushroom();
        }

        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameEndState.idleOvertime);
        }

        void GameEnd(GameEndState state)
        {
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
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = (correctSubmitCount * 100 / Mathf.Max(1, submitCount)).ToString();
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
