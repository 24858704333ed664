using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace m010_hiking
{
    /// <summary>
    /// The scored game. A first page of items is shown to remember; every later page keeps all
    /// but one item of the page before and adds one new item, and one tap on the new item answers
    /// it (the page is then the one to remember). correctToLevelUp correct answers in a row put
    /// one more item on the pages, wrongToLevelDown wrong ones in a row one fewer. The game ends
    /// after totalQuestion answered pages.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;

        protected bool receivedGameEndDataFromApp;
        protected TrainingGameEndData endData;
        protected IEnumerator resultViewAnim;
        List<InputGroupType> inputEnableList;
        bool resumeGameInput;

        // Question: items are sprite ids, a page holds one per place (-1 for an empty place).
        int choiceNum;
        List<int> previousItems;
        List<int> pageItems;
        int answerPlace;
        float lastReactTime;
        int answeredCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        GridViewPresenter gridPresenter;
        MapView mapView;
        protected GameRecordModel recordModel;
        protected GameDataModel dataModel;
        protected CommonUI ui;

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
            gridPresenter = GameGM.instance.gridViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
            ui = GameGM.instance.commonUI;
            mapView = GameGM.instance.mapView;

            backgroundPresenter.Init();
            gridPresenter.Init();
            mapView.Init();
            // A restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            answeredCount = 0;
            choiceNum = dataModel.choiceNum;
            previousItems = null;

            AssignEvents();
            SetupCommonUI();

            yield return null;
            onEngineReady.Invoke();
        }

        void AssignEvents()
        {
            // Cleared before adding, because Init runs again on every restart.
            gridPresenter.onGridClickedListener.RemoveAllListeners();
            gridPresenter.onGridClickedListener.AddListener(AnswerCheck);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        protected virtual void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass
            {
                hudType = HUDTypeName.Type1,
                hudIcon = dataModel.hudIcon,
                totalQuestion = dataModel.totalQuestion,
                firstStarScore = dataModel.oneStarScore,
                secondStarScore = dataModel.twoStarScore,
                thirdStarScore = dataModel.threeStarScore,
                maxScore = dataModel.maxScore
            };

            PauseMenuDataClass pauseData = new PauseMenuDataClass
            {
                chineseName = dataModel.gameChineseName,
                quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab,
                quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString(),
                recapToMenuAction = QuickRecapBackToMenu,
                recapToGameAction = QuickRecapBackToGame
            };

            ui.onQuickRecapDrag.RemoveAllListeners();
            ui.onQuickRecapDrag.AddListener(data => { if (CheckInputEnabled(InputGroupType.commonUI)) ui.QuickRecapCanDrag(data); });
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
            mapView.MapStart();
            ui.PlaySFX(mapView.flipPages);

            // Training shows its score target only at progress 0; normal always shows the
            // level-up target.
            if (GameGM.instance.currentGameEngine != GameController.GameEngine.training)
            {
                yield return StartCoroutine(ShowTarget(TargetPopUpType.levelUpScoreTarget));
            }
            else if (dataModel.currentTrainingProgress.progress == 0)
            {
                yield return StartCoroutine(ShowTarget(TargetPopUpType.scoreTarget));
            }

            ui.Show321();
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

                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(dataModel.currentStage, dataModel.gameStartTime);
                StartCoroutine(QuestionSetup());
            });
        }

        IEnumerator ShowTarget(TargetPopUpType type)
        {
            yield return StartCoroutine(WaitForUI(ui.onTargetPopupEnd, () => ui.ShowTargetScorePopup(dataModel.targetScore, type)));
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Calls the common UI and waits until it reports the end of that animation.
        /// </summary>
        IEnumerator WaitForUI(OnBasicAnimEndEvent uiEvent, UnityAction call)
        {
            bool ended = false;
            uiEvent.RemoveAllListeners();
            uiEvent.AddListener(() => ended = true);
            call();
            yield return new WaitUntil(() => ended);
        }

        IEnumerator QuestionSetup()
        {
            yield return StartCoroutine(base.QuestionSetup());
            GeneratePage();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// The first page holds choiceNum items of the level's pool. A later page keeps
        /// choiceNum - 1 items of the page before (all of them if it had fewer) and adds one item
        /// that was not on it; the items go to random places.
        /// </summary>
        void GeneratePage()
        {
            List<int> pool = dataModel.typeActualNum.Take(dataModel.itemPool).ToList();
            List<int> items = previousItems == null ? pool : previousItems.ToList();
            items.Shuffle();
            int newItem = -1;
            if (previousItems == null)
            {
                items = items.GetRange(0, choiceNum);
            }
            else
            {
                items = items.GetRange(0, Mathf.Min(choiceNum - 1, items.Count));
                newItem = pool.Except(previousItems).ChooseRandomly();
                items.Add(newItem);
            }

            List<int> places = Enumerable.Range(0, dataModel.maxChoiceNum).ToList();
            places.Shuffle();
            pageItems = Enumerable.Repeat(-1, places.Count).ToList();
            for (int i = 0; i < items.Count; i++)
            {
                pageItems[places[i]] = items[i];
            }
            answerPlace = pageItems.IndexOf(newItem);
        }

        bool IsMemorizePage()
        {
            return previousItems == null;
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentDataQ, now);
            for (int place = 0; place < pageItems.Count; place++)
            {
                if (pageItems[place] < 0)
                {
                    gridPresenter.CreateSpace(place);
                }
                else
                {
                    gridPresenter.CreateItem(place, pageItems[place]);
                    recordModel.SaveQuestionDetailRecords(dataModel.currentStage, dataModel.currentDataQ, now, new ItemAttrRecord(place, pageItems[place]));
                }
            }
            mapView.SetText(dataModel.wordsToBeUsed[IsMemorizePage() ? 0 : 1]);
            if (IsMemorizePage())
            {
                gridPresenter.listOfItems.ForEach(gv => gv.OffButton());
            }
            yield return StartCoroutine(gridPresenter.DropDownAnimation());

            EnableInput(InputGroupType.hud);
            if (IsMemorizePage())
            {
                // A second an item to remember the first page.
                yield return new WaitForSeconds(choiceNum);
                StartCoroutine(QuestionEnd(null, null));
            }
            else
            {
                lastReactTime = GameGM.instance.GetScaledGameTime();
                EnableInput(InputGroupType.game);
            }
        }

        void AnswerCheck(GridView gv, Vector3 pos)
        {
            if (!CheckInputEnabled(InputGroupType.game))
            {
                return;
            }
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            gridPresenter.listOfItems.ForEach(item => item.OffButton());

            float reactionTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
            answeredCount++;
            bool isCorrect = gv.positionId == answerPlace;

            recordModel.SaveClick(dataModel.currentStage, dataModel.currentDataQ, GameGM.instance.GetUnscaledGameTime(), reactionTime,
                isCorrect, gv.positionId, Camera.main.ScreenToWorldPoint(pos));
            int marksLimit;
            int marks = ScoreCalculation(isCorrect, reactionTime, out marksLimit);
            recordModel.SaveInputMarks(dataModel.currentStage, dataModel.currentDataQ, gv.positionId, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentDataQ, gv.positionId, marks, dataModel.currentScore, marksLimit, isCorrect);

            if (isCorrect)
            {
                gv.AfterCorrect();
                ui.AnswerCorrect(gv.transform.position, Vector3.one, Mathf.Clamp(dataModel.combo - 1, 0, 9), true);
            }
            else
            {
                gv.WrongClickedAnim();
                ui.AnswerWrong(gv.transform.position, Vector3.one, true);
                // Circles the item that was new.
                gridPresenter.ReturnGrid(pageItems[answerPlace]).Circled();
            }

            StartCoroutine(QuestionEnd(isCorrect, gv));
        }

        /// <summary>
        /// Marks for one answer: baseScore, a combo bonus from the second correct answer in a row
        /// (comboBaseBonus, then comboPlusBonus more per answer until maxComboCount) and
        /// timeGapBouns for each timeGap seconds under maxTime (the time held to
        /// minTime..maxTime). A wrong answer scores 0 and ends the combo. The limit is
        /// what the answer would have earned if correct and at once.
        /// </summary>
        int ScoreCalculation(bool isCorrect, float reactionTime, out int marksLimit)
        {
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
            int reactBonus = Mathf.FloorToInt((dataModel.maxTime - Mathf.Clamp(reactionTime, dataModel.minTime, dataModel.maxTime)) / dataModel.timeGap) * dataModel.timeGapBouns;
            int maxReactBonus = Mathf.FloorToInt((dataModel.maxTime - dataModel.minTime) / dataModel.timeGap) * dataModel.timeGapBouns;

            marksLimit = dataModel.baseScore + comboBonus + maxReactBonus;
            int marks = isCorrect ? dataModel.baseScore + comboBonus + reactBonus : 0;
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);

            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += marksLimit;
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentDataQ, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
            return marks;
        }

        /// <summary>
        /// isCorrect and gv are null for the page to remember.
        /// </summary>
        IEnumerator QuestionEnd(bool? isCorrect, GridView gv)
        {
            yield return StartCoroutine(base.QuestionEnd());

            float now = GameGM.instance.GetUnscaledGameTime();
            QuestionData questionData = new QuestionData
            {
                isMemorize = IsMemorizePage(),
                isCorrect = isCorrect,
                level = choiceNum,
                questionIndex = dataModel.currentQuestion,
                playerAnswerPosition = gv != null ? gv.positionId : (int?)null,
                correctAnswerPosition = IsMemorizePage() ? (int?)null : answerPlace
            };
            recordModel.SaveEndQuestionRemainData(dataModel.currentStage, dataModel.currentDataQ, questionData);
            for (int place = 0; place < pageItems.Count; place++)
            {
                if (pageItems[place] >= 0)
                {
                    recordModel.SaveQuestionDetailDisappear(dataModel.currentStage, dataModel.currentDataQ, now, new ItemAttrRecord(place, pageItems[place]));
                }
            }
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentDataQ, now);

            if (isCorrect != null)
            {
                ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);
                // combo counts the correct answers in a row, wrongAnswerCombo the wrong ones.
                int maxChoiceNum = Mathf.Min(dataModel.maxChoiceNum, dataModel.itemPool - 1);
                if (isCorrect == true)
                {
                    dataModel.correctQuestion++;
                    dataModel.wrongAnswerCombo = 0;
                    if (dataModel.combo % dataModel.correctToLevelUp == 0)
                    {
                        choiceNum = Mathf.Clamp(choiceNum + 1, dataModel.minChoiceNum, maxChoiceNum);
                    }
                }
                else if (++dataModel.wrongAnswerCombo % dataModel.wrongToLevelDown == 0)
                {
                    choiceNum = Mathf.Clamp(choiceNum - 1, dataModel.minChoiceNum, maxChoiceNum);
                }
                yield return new WaitForSeconds(1f);
            }

            if (isCorrect == null || dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                if (isCorrect != null)
                {
                    dataModel.currentQuestion++;
                }
                dataModel.currentDataQ++;
                previousItems = pageItems.Where(item => item >= 0).ToList();

                // The page turns to the next one.
                mapView.DisappearText();
                gridPresenter.ResetLabel();
                mapView.MapNextSet();
                ui.PlaySFX(mapView.flipPages);
                yield return new WaitForSeconds(0.5f);
                mapView.MapContinue();
                StartCoroutine(QuestionSetup());
            }
            else
            {
                recordModel.CreateEndStageRecord(dataModel.currentStage, now);
                GameEnd(GameEndState.complete);
            }
        }

        void InvalidInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentDataQ, AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(), (Vector2)Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Game End----------
        public void IdleCheckerForcedFinish()
        {
            GameEnd(GameEndState.idleOvertime);
        }

        void GameEnd(GameEndState state)
        {
            // Stops the question flow, so only the end sequence runs.
            StopAllCoroutines();
            StartCoroutine(_GameEnd(state));
        }

        IEnumerator _GameEnd(GameEndState state)
        {
            GameGM.instance.StopGameTimer();

            // One level up from the two-star score, one down below the one-star score.
            int startLevel = dataModel.currentLevel;
            int endLevel = startLevel;
            if (dataModel.currentScore >= dataModel.twoStarScore)
            {
                endLevel = Mathf.Clamp(startLevel + 1, 1, 30);
            }
            else if (dataModel.currentScore < dataModel.oneStarScore)
            {
                endLevel = Mathf.Clamp(startLevel - 1, 1, 30);
            }
            int starNum = DetermineStarNum(dataModel.currentScore);

            recordModel.SaveEndGameResult(starNum, state != GameEndState.idleOvertime && state != GameEndState.none, endLevel);
            dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());

            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = (answeredCount > 0 ? dataModel.correctQuestion * 100 / answeredCount : 0).ToString();
            recordModel.SaveStats(dataModel.stats);
            string[] statContent =
            {
                dataModel.correctQuestion + "/" + dataModel.totalQuestion + dataModel.stats[0].unit,
                dataModel.stats[1].value + dataModel.stats[1].unit,
                dataModel.stats[2].value + dataModel.stats[2].unit
            };

            backgroundPresenter.PlayEndAnim();
            mapView.MapEndGame();
            yield return new WaitForSeconds(1f);
            onGameEnd.Invoke();

            yield return StartCoroutine(WaitForUI(ui.onGameEndStatePopUpFinishShow, () => ui.CallGameEndStatePopup(state)));
            onRecordReady.Invoke();
            // The result screen needs the app's end data (progress, last trainings).
            yield return new WaitUntil(() => receivedGameEndDataFromApp);
            yield return StartCoroutine(WaitForUI(ui.onGameEndStatePopUpFinishClose, ui.CloseGameEndStatePopup));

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
                infoStatTitle = dataModel.stats.Select(s => s.type).ToArray(),
                infoStatContent = statContent
            };
            SetupResultData(data);

            ui.onResultDrag.RemoveAllListeners();
            ui.onResultDrag.AddListener(drag => { if (CheckInputEnabled(InputGroupType.commonUI)) ui.ResultViewCanDrag(drag); });
            ui.ResultViewSetup(data);
            SetupLineChart();

            resultViewAnim = PlayGameEndResultAnim(starNum);
            StartCoroutine(resultViewAnim);
            yield return new WaitForSeconds(2f);
            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// The engine's part of the result screen: its type and buttons.
        /// </summary>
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
        /// Ten points: the last trainings' marks over the best score, oldest first, padded at the
        /// front with zeros.
        /// </summary>
        void SetupLineChart()
        {
            List<float> rates = new List<float>();
            List<bool> hasRecord = new List<bool>();
            List<TrainingGameRecord> lastTrainings = endData.lastTrainings;
            if (lastTrainings != null)
            {
                int count = Mathf.Min(lastTrainings.Count, 10);
                for (int i = count; i < 10; i++)
                {
                    rates.Add(0);
                    hasRecord.Add(false);
                }
                for (int i = count - 1; i >= 0; i--)
                {
                    rates.Add(Mathf.Clamp01((float)lastTrainings[i].marks.Value / dataModel.highestSelfScore));
                    hasRecord.Add(true);
                }
            }
            ui.SetupLineChart(rates, new List<Vector2>(), hasRecord, dataModel.highestSelfScore.ToString());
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

        int DetermineStarNum(int score)
        {
            return score >= dataModel.threeStarScore ? 3 : score >= dataModel.twoStarScore ? 2 : score >= dataModel.oneStarScore ? 1 : 0;
        }

        protected virtual void ResultViewRestartGame()
        {
            LeaveResultView(OnRestart, ui.ResultViewRestartGame, () => onEngineRestart.Invoke(GameGM.instance.currentGameEngine, false));
        }

        protected void ResultViewExitEngine()
        {
            LeaveResultView(OnExit, ui.ResultViewExit, onEngineExit.Invoke);
        }

        /// <summary>
        /// A result-screen button: runs once, stops the result animation, plays the screen's exit
        /// and hands over after 0.8 s.
        /// </summary>
        protected void LeaveResultView(UnityAction hook, UnityAction uiCall, UnityAction next)
        {
            if (TakeUIInput())
            {
                hook();
                StopCoroutine(resultViewAnim);
                uiCall();
                StartCoroutine(InvokeAfter(0.8f, next));
            }
        }

        IEnumerator InvokeAfter(float seconds, UnityAction action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        //------Input----------
        public void EnableInput(InputGroupType theType)
        {
            SetInput(theType, true);
        }

        public void DisableInput(InputGroupType theType)
        {
            SetInput(theType, false);
        }

        /// <summary>
        /// The hud group also switches the HUD buttons, the commonUI group the UI raycast blocker.
        /// </summary>
        void SetInput(InputGroupType theType, bool enable)
        {
            inputEnableList.Remove(theType);
            if (enable)
            {
                inputEnableList.Add(theType);
            }

            if (theType == InputGroupType.hud)
            {
                ui.hud.SetInteractable(enable);
            }
            else if (theType == InputGroupType.commonUI)
            {
                ui.uiBlocker.blocksRaycasts = enable;
            }
        }

        protected bool CheckInputEnabled(InputGroupType theType)
        {
            return inputEnableList.Contains(theType);
        }

        /// <summary>
        /// A common-UI action runs once: it needs the commonUI group, which it turns off.
        /// </summary>
        protected bool TakeUIInput()
        {
            if (!CheckInputEnabled(InputGroupType.commonUI))
            {
                return false;
            }
            DisableInput(InputGroupType.commonUI);
            return true;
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
            resumeGameInput = CheckInputEnabled(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            DisableInput(InputGroupType.game);

            backgroundPresenter.PlayPauseAnim();
            mapView.MapPause();
            ui.hud.PlayHUDAnim("out");

            HUDDataClass hudData = new HUDDataClass
            {
                gameIcon = dataModel.gameIcon,
                currentScore = dataModel.currentScore,
                firstStarScore = dataModel.oneStarScore,
                secondStarScore = dataModel.twoStarScore,
                thirdStarScore = dataModel.threeStarScore
            };
            PauseMenuDataClass pauseData = new PauseMenuDataClass
            {
                chineseName = dataModel.gameChineseName,
                scope = dataModel.gameScopeChinese,
                currentLevel = dataModel.currentLevel,
                pageInEndAction = () => EnableInput(InputGroupType.commonUI),
                resumeAction = ResumeGame,
                restartAction = PauseViewRestartGame,
                exitAction = PauseMenuExitEngine,
                quickRecapAction = QuickRecap
            };
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }

        void ResumeGame()
        {
            if (TakeUIInput())
            {
                OnResume();
                StartCoroutine(_ResumeGame(GameGM.instance.PauseMenuResumeGame));
            }
        }

        void QuickRecapBackToGame()
        {
            if (TakeUIInput())
            {
                OnResume();
                StartCoroutine(_ResumeGame(ui.QuickRecapBackToGame));
            }
        }

        /// <summary>
        /// The page goes out, a 3-2-1 runs, then time and input come back (the board only if it
        /// was taking taps when paused).
        /// </summary>
        IEnumerator _ResumeGame(UnityAction pageOut)
        {
            pageOut();
            yield return new WaitForSecondsRealtime(0.5f);
            yield return StartCoroutine(WaitForUI(ui.on321CountEnd, ui.GameResumeEvent));

            backgroundPresenter.PlayResumeAnim();
            mapView.MapResume();
            TimeScaleControl(1);
            if (resumeGameInput)
            {
                EnableInput(InputGroupType.game);
            }
            yield return new WaitForSeconds(0.5f);
            EnableInput(InputGroupType.hud);
        }

        void PauseViewRestartGame()
        {
            if (TakeUIInput())
            {
                OnRestart();
                StartCoroutine(_PauseViewRestartGame());
            }
        }

        IEnumerator _PauseViewRestartGame()
        {
            GameGM.instance.StopGameTimer();
            ui.PauseMenuRestartGame();
            yield return new WaitForSecondsRealtime(0.5f);
            yield return StartCoroutine(WaitForUI(ui.onRestartPopupEnd, ui.ShowRestartPopup));

            gridPresenter.ResetLabel();
            // Stopped before the restart, which starts Init on this engine again.
            StopAllCoroutines();
            TimeScaleControl(1);
            onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
        }

        void PauseMenuExitEngine()
        {
            if (TakeUIInput())
            {
                OnExit();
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
            if (TakeUIInput())
            {
                OnQuickRecap();
                ui.ShowQuickRecap(() => EnableInput(InputGroupType.commonUI));
            }
        }

        void QuickRecapBackToMenu()
        {
            if (TakeUIInput())
            {
                ui.QuickRecapBackToMenu(() => EnableInput(InputGroupType.commonUI));
            }
        }
    }
}
