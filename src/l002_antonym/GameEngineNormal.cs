using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace l002_antonym
{
    /// <summary>
    /// Normal mode: word bubbles rise from the bottom, startNum at once and one more every
    /// bubbleTimer seconds. The player pairs a blue and an orange bubble of opposite meaning; each
    /// pair is a question and earns baseScore plus a combo bonus. The game ends when totalQuestion
    /// pairs are found or a bubble reaches the top.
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
        bool playing;
        Coroutine spawnRoutine;
        List<BubbleView> selected;
        Dictionary<BubbleView, int> bubbleQuestion;
        List<int> pairOrder;
        int bubbleCount;
        int questionWrong;
        int attemptCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        BubbleViewPresenter bubblePresenter;
        BoundaryViewPresenter boundaryPresenter;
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
            bubblePresenter = GameGM.instance.bubblePresenter;
            boundaryPresenter = GameGM.instance.boundaryPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
            ui = GameGM.instance.commonUI;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            bubblePresenter.Init();
            boundaryPresenter.Init();
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            playing = false;
            selected = new List<BubbleView>();
            bubbleQuestion = new Dictionary<BubbleView, int>();
            bubbleCount = 0;
            attemptCount = 0;
            pairOrder = new List<int>();
            for (int i = 0; i < dataModel.currentLevelWords.Count; i++)
            {
                pairOrder.Add(i);
            }
            HelperFunctions.Shuffle(pairOrder);

            bubblePresenter.onBubbleClicked.RemoveAllListeners();
            bubblePresenter.onBubbleClicked.AddListener(BubbleClicked);
            boundaryPresenter.onBubbleTouchCeiling.RemoveAllListeners();
            boundaryPresenter.onBubbleTouchCeiling.AddListener(BubbleTouchCeiling);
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
            hudData.hudType = HUDTypeName.Type1;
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
                StartCoroutine(GameSetup());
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
        /// Opens the stage and the first question, puts startNum bubbles up and starts the spawn
        /// stream; the bubbles carry on from one question to the next.
        /// </summary>
        IEnumerator GameSetup()
        {
            yield return StartCoroutine(base.QuestionSetup());
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(Stage, Now);
            OpenQuestion();
            playing = true;
            bubblePresenter.SetSpawnPoints(dataModel.amtOfStep);
            for (int i = 0; i < dataModel.startNum; i++)
            {
                SpawnBubble();
            }
            spawnRoutine = StartCoroutine(SpawnLoop());
            lastReactTime = Now;
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void OpenQuestion()
        {
            questionWrong = 0;
            recordModel.CreateStartQuestionData(Stage, Question, Now);
        }

        IEnumerator SpawnLoop()
        {
            while (true)
            {
                yield return new WaitForSeconds(dataModel.bubbleTimer);
                SpawnBubble();
            }
        }

        /// <summary>
        /// With chanceOfNormalBubble a bubble brings the partner of a bubble that is still alone on
        /// the field; otherwise it starts the next word pair not on the field. colorIndex is the
        /// word's side of the pair (0 blue, 1 orange), wordIndex the pair.
        /// </summary>
        void SpawnBubble()
        {
            List<BubbleView> field = bubblePresenter.bubbleList;
            List<BubbleView> alone = field.FindAll(b => !field.Exists(o => o.attr.wordIndex == b.attr.wordIndex && o.attr.colorIndex != b.attr.colorIndex));
            BubbleAttr attr = new BubbleAttr();
            if (alone.Count > 0 && Random.value < dataModel.chanceOfNormalBubble)
            {
                BubbleAttr other = HelperFunctions.ChooseRandomly(alone).attr;
                attr.wordIndex = other.wordIndex;
                attr.colorIndex = 1 - other.colorIndex;
            }
            else
            {
                attr.wordIndex = NextPair(field);
                attr.colorIndex = Random.Range(0, 2);
            }
            attr.index = bubbleCount++;
            attr.word = dataModel.currentLevelWords[attr.wordIndex][attr.colorIndex];
            attr.scaleIndex = Random.Range(0, dataModel.amtOfStep);
            attr.scale = Mathf.Lerp(dataModel.minScale, dataModel.maxScale, attr.scaleIndex / (float)(dataModel.amtOfStep - 1));
            attr.spawnTime = Now;
            bubblePresenter.CreateBubble(Random.Range(0, dataModel.amtOfStep), attr);
            BubbleView bv = field[field.Count - 1];
            bubbleQuestion[bv] = Question;
            recordModel.SaveBubbleDetails(Stage, Question, attr.wordIndex, new BubbleAttrRecord(bv.transform.position, attr));
        }

        int NextPair(List<BubbleView> field)
        {
            int count = dataModel.currentLevelWords.Count;
            for (int n = 0; n < count; n++)
            {
                int pair = pairOrder[dataModel.currentDataQ++ % count];
                if (!field.Exists(b => b.attr.wordIndex == pair))
                {
                    return pair;
                }
            }
            return Random.Range(0, count);
        }

        /// <summary>
        /// A tap selects a bubble, or deselects it when already selected. The second selected
        /// bubble is judged: words of one pair in the two colours burst and end the question; a
        /// wrong pair grows both bubbles by enlargeScale and clears the selection.
        /// </summary>
        void BubbleClicked(BubbleView bv, Vector3 pos)
        {
            if (!CheckInputEnabled(InputGroupType.game) || !bv.canClicked)
            {
                return;
            }
            float reactionTime = Now - lastReactTime;
            lastReactTime = Now;
            bool? isCorrect = null;
            if (selected.Remove(bv))
            {
                bv.UnselectAnim();
            }
            else
            {
                selected.Add(bv);
                bv.SelectAnim();
                bv.PlaySelectParticle();
                if (selected.Count == 2)
                {
                    isCorrect = selected[0].attr.wordIndex == selected[1].attr.wordIndex && selected[0].attr.colorIndex != selected[1].attr.colorIndex;
                }
            }
            BubbleAttrRecord clickRecord = new BubbleAttrRecord(bv.transform.position, bv.attr);
            recordModel.SaveClick(Stage, Question, isCorrect, Now, reactionTime, InputActions.click.ToString(), clickRecord, selected.ConvertAll(b => b.attr), pos);

            if (isCorrect == null)
            {
                ui.PlaySFX(CommonGameSoundType.selectDeselect);
                return;
            }
            attemptCount++;
            ScoreCalculation(isCorrect == true, bv, clickRecord);
            if (isCorrect == true)
            {
                ui.AnswerCorrect(dataModel.combo - 1, true);
                foreach (BubbleView b in selected)
                {
                    b.playCorrectParticle();
                    recordModel.SaveBubbleDisappear(Stage, bubbleQuestion[b], true, new BubbleAttrRecord(b.transform.position, b.attr));
                    bubblePresenter.RemoveBubbleFromList(b);
                }
                selected = new List<BubbleView>();
                QuestionEnd();
            }
            else
            {
                questionWrong++;
                ui.AnswerWrong(true);
                foreach (BubbleView b in selected)
                {
                    b.StartCoroutine(b.IncorrectEnlarge(dataModel.enlargeScale));
                }
                selected = new List<BubbleView>();
            }
        }

        int ComboBonus(int combo)
        {
            if (combo < 2) return 0;
            return dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
        }

        int QuestionLimit()
        {
            return dataModel.baseScore + ComboBonus(Question + 1);
        }

        /// <summary>
        /// A pair earns baseScore and the combo bonus; a wrong pair earns 0 and ends the streak.
        /// The marks go to the tap that closed the pair.
        /// </summary>
        void ScoreCalculation(bool isCorrect, BubbleView bv, BubbleAttrRecord clickRecord)
        {
            int marks = 0;
            if (isCorrect)
            {
                dataModel.combo++;
                dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
                marks = dataModel.baseScore + ComboBonus(dataModel.combo);
            }
            else
            {
                dataModel.combo = 0;
                dataModel.wrongCount++;
            }
            dataModel.stageScore += marks;
            dataModel.currentScore += marks;
            recordModel.SaveInputMarks(Stage, clickRecord, marks, dataModel.currentScore, QuestionLimit());
            recordModel.SaveQuestionDetailMarks(Stage, bubbleQuestion[bv], bv.attr.index, marks, dataModel.currentScore, QuestionLimit());
            recordModel.SaveQuestionMarks(Stage, Question, marks, dataModel.currentScore, QuestionLimit());
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
        }

        /// <summary>
        /// The next question opens at once, so bubbles spawned from now on are recorded in it.
        /// </summary>
        void QuestionEnd()
        {
            ui.hud.UpdateCurrentQuestion(Question + 1);
            dataModel.correctQuestion++;
            CloseQuestion(1);
            if (dataModel.correctQuestion < dataModel.totalQuestion)
            {
                dataModel.currentQuestion++;
                OpenQuestion();
            }
            else
            {
                StopPlaying(true);
                StartCoroutine(GameClear());
            }
        }

        /// <summary>
        /// All pairs found: the top opens and the bubbles left float away.
        /// </summary>
        IEnumerator GameClear()
        {
            boundaryPresenter.RemoveWinBound();
            ui.PlaySFX(backgroundPresenter.winAudio);
            backgroundPresenter.WinParticle();
            bubblePresenter.PushAllBubbleUp();
            yield return new WaitForSeconds(1.5f);
            GameEnd(GameEndState.complete);
        }

        void CloseQuestion(int correctCount)
        {
            dataModel.stageScoreLimit += QuestionLimit();
            recordModel.SaveStageMarks(Stage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionRecordRemainData(Stage, Question, correctCount, questionWrong);
            recordModel.CreateEndQuestionRecord(Stage, Question, Now);
        }

        /// <summary>
        /// Ends the bubble stream: no more spawns or taps, the bubbles left are recorded as gone
        /// and the stage closes.
        /// </summary>
        void StopPlaying(bool cleared)
        {
            playing = false;
            StopCoroutine(spawnRoutine);
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            foreach (BubbleView b in bubblePresenter.bubbleList)
            {
                recordModel.SaveBubbleDisappear(Stage, bubbleQuestion[b], cleared ? (bool?)null : false, new BubbleAttrRecord(b.transform.position, b.attr));
            }
            recordModel.CreateEndStageRecord(Stage, Now);
        }

        /// <summary>
        /// A bubble reached the top line: the screen is full and the game ends with the open
        /// question unanswered.
        /// </summary>
        void BubbleTouchCeiling()
        {
            if (playing)
            {
                CloseQuestion(0);
                StopPlaying(false);
                StartCoroutine(EndByCeiling());
            }
        }

        IEnumerator EndByCeiling()
        {
            yield return StartCoroutine(bubblePresenter.BurstAllBubble());
            GameEnd(GameEndState.complete);
        }

        void SceneClear()
        {
            bubblePresenter.DestroyAllBubble();
        }

        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameEndState.idleOvertime);
        }

        void GameEnd(GameEndState state)
        {
            playing = false;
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
            dataModel.stats[2].value = (dataModel.correctQuestion * 100 / Mathf.Max(1, attemptCount)).ToString();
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
