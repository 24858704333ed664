using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace a009_insect
{
    /// <summary>
    /// The scored game. Each question shows insects in columns; all but one come in groups of
    /// look-alikes, and one tap on the only insect without a twin answers it. The five features
    /// (colour, pattern, shape, direction, rotation) draw from pools that grow with the question
    /// number. The game ends after totalQuestion questions.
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

        // Question
        int[] pools;
        int insectNum;
        List<InsectAttr> insects;
        InsectAttr uniqueAttr;
        float lastReactTime;
        float totalReactionTime;
        int answeredCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        InsectViewPresenter insectPresenter;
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
            insectPresenter = GameGM.instance.insectPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
            ui = GameGM.instance.commonUI;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            insectPresenter.Init(GameGM.instance.sharePresenter.colorStrings);
            // A restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            totalReactionTime = 0;
            answeredCount = 0;

            AssignEvents();
            SetupCommonUI();

            yield return null;
            onEngineReady.Invoke();
        }

        void AssignEvents()
        {
            // Cleared before adding, because Init runs again on every restart.
            insectPresenter.onInsectClicked.RemoveAllListeners();
            insectPresenter.onInsectClicked.AddListener(AnswerCheck);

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
                StartCoroutine(StageStart());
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

        /// <summary>
        /// The columns are made once, each shifted up or down a little at random.
        /// </summary>
        protected override IEnumerator StageStart()
        {
            insectPresenter.InstantiateColumns(dataModel.currentMaxRow);
            // One frame for the layout to place the columns before it is turned off.
            yield return null;
            List<float> shifts = insectPresenter.listOfColumns.Select(c => Random.Range(-0.5f, 0.5f)).ToList();
            insectPresenter.RandomShiftColumns(shifts);
            recordModel.SaveStageRemainData(dataModel.currentStage, shifts);
            StartCoroutine(QuestionSetup());
        }

        IEnumerator QuestionSetup()
        {
            yield return StartCoroutine(base.QuestionSetup());
            GenerateQuestion();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// A feature's pool at this question: floor(start + factor * question), 1 to cap.
        /// </summary>
        int Pool(float start, float factor, int cap)
        {
            return Mathf.Clamp(Mathf.FloorToInt(start + factor * dataModel.currentQuestion), 1, cap);
        }

        /// <summary>
        /// Looks are five feature ids: colour, pattern, shape, direction, rotation. A random look
        /// makes the first group; the unique insect and the other groups (up to
        /// maxInsectGroupNum, of at least similarInsectNum insects each) are looks that differ
        /// from it in differenceTypeNum features, all different from each other. The insects are
        /// spread over random free places in the columns.
        /// </summary>
        void GenerateQuestion()
        {
            pools = new int[]
            {
                Pool(dataModel.colorPool, dataModel.colorFactor, dataModel.variablesLimit[0]),
                Pool(dataModel.patternPool, dataModel.patternFactor, dataModel.variablesLimit[1]),
                Pool(dataModel.shapePool, dataModel.shapeFactor, dataModel.variablesLimit[2]),
                Pool(dataModel.directionTypeNum, dataModel.directionFactor, 4),
                Mathf.Clamp(dataModel.rotationTypeNum, 1, 3)
            };
            insectNum = Mathf.Max(Pool(dataModel.insectNum, dataModel.insectNumFactor, dataModel.maxInsect), dataModel.similarInsectNum + 1);
            int differenceNum = Pool(dataModel.differenceTypeNum, dataModel.differenceTypeNumFactor, Mathf.Max(1, pools.Count(p => p > 1)));
            int groupNum = Mathf.Clamp((insectNum - 1) / dataModel.similarInsectNum, 1, dataModel.maxInsectGroupNum);

            List<int[]> looks = new List<int[]> { pools.Select(p => Random.Range(0, p)).ToArray() };
            for (int i = 0; i < groupNum; i++)
            {
                int[] look = Variant(looks[0], differenceNum);
                for (int tries = 0; tries < 100 && looks.Any(l => l.SequenceEqual(look)); tries++)
                {
                    look = Variant(looks[0], differenceNum);
                }
                looks.Add(look);
            }

            // looks[1] is the unique insect; the others share the remaining insects.
            uniqueAttr = ToAttr(looks[1]);
            insects = new List<InsectAttr> { uniqueAttr };
            List<int[]> groupLooks = looks.Where((l, i) => i != 1).ToList();
            for (int i = 0; i < insectNum - 1; i++)
            {
                insects.Add(ToAttr(groupLooks[i % groupLooks.Count]));
            }
            insects.Shuffle();

            int rows = dataModel.currentmaxInsectInARow;
            List<int> places = Enumerable.Range(0, dataModel.currentMaxRow * rows).ToList();
            places.Shuffle();
            places = places.GetRange(0, insects.Count);
            places.Sort();
            for (int i = 0; i < insects.Count; i++)
            {
                insects[i].insectIndex = i;
                insects[i].x = places[i] / rows;
                insects[i].y = places.Take(i).Count(p => p / rows == insects[i].x);
            }
        }

        /// <summary>
        /// The look with differenceNum of its varying features changed to another value.
        /// </summary>
        int[] Variant(int[] look, int differenceNum)
        {
            int[] variant = (int[])look.Clone();
            List<int> features = Enumerable.Range(0, pools.Length).Where(f => pools[f] > 1).ToList();
            features.Shuffle();
            foreach (int f in features.Take(differenceNum))
            {
                variant[f] = (look[f] + Random.Range(1, pools[f])) % pools[f];
            }
            return variant;
        }

        InsectAttr ToAttr(int[] look)
        {
            return new InsectAttr(look[0], look[1], look[2], (Direction)look[3], (Rotation)look[4]);
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, now);
            foreach (InsectAttr attr in insects)
            {
                insectPresenter.InstantiateInsect(attr);
                recordModel.SaveQuestionDetailRecords(dataModel.currentStage, dataModel.currentQuestion, now, new InsectAttrRecord(attr));
            }
            backgroundPresenter.OpenLeaves();

            lastReactTime = GameGM.instance.GetScaledGameTime();
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void AnswerCheck(InsectView iv, Vector3 pos)
        {
            if (!CheckInputEnabled(InputGroupType.game))
            {
                return;
            }
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            float reactionTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
            totalReactionTime += reactionTime;
            answeredCount++;
            bool isCorrect = iv.attr == uniqueAttr;

            recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), reactionTime,
                isCorrect, iv.attr.insectIndex, Camera.main.ScreenToWorldPoint(pos));
            int marksLimit;
            int marks = ScoreCalculation(isCorrect, reactionTime, out marksLimit);
            recordModel.SaveInputMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, iv.attr.insectIndex, marks, dataModel.currentScore, marksLimit, isCorrect);

            if (isCorrect)
            {
                if (dataModel.combo > 1)
                {
                    iv.ComboAnim();
                }
                else
                {
                    iv.CorrectAnim();
                }
                ui.AnswerCorrect(iv.transform.position, Vector3.one, Mathf.Clamp(dataModel.combo - 1, 0, 9), true);
            }
            else
            {
                iv.WrongAnim();
                ui.AnswerWrong(iv.transform.position, Vector3.one, true);
                // Shows where the unique insect was.
                insectPresenter.AnswerInsect(uniqueAttr).CorrectAnim();
            }

            StartCoroutine(QuestionEnd(isCorrect, iv));
        }

        /// <summary>
        /// Marks for one answer: baseScore, a combo bonus from the second correct answer in a row
        /// (comboBaseBonus, then comboPlusBonus more per answer until maxComboCount) and
        /// reactGapBonus for each reactGap seconds under maxReactTime (the time held to
        /// minReactTime..maxReactTime). A wrong answer scores 0 and ends the combo. The limit is
        /// what the answer would have earned if correct and at once.
        /// </summary>
        int ScoreCalculation(bool isCorrect, float reactionTime, out int marksLimit)
        {
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
            int reactBonus = Mathf.FloorToInt((dataModel.maxReactTime - Mathf.Clamp(reactionTime, dataModel.minReactTime, dataModel.maxReactTime)) / dataModel.reactGap) * dataModel.reactGapBonus;
            int maxReactBonus = Mathf.FloorToInt((dataModel.maxReactTime - dataModel.minReactTime) / dataModel.reactGap) * dataModel.reactGapBonus;

            marksLimit = dataModel.baseScore + comboBonus + maxReactBonus;
            int marks = isCorrect ? dataModel.baseScore + comboBonus + reactBonus : 0;
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);

            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += marksLimit;
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
            return marks;
        }

        IEnumerator QuestionEnd(bool isCorrect, InsectView iv)
        {
            yield return StartCoroutine(base.QuestionEnd());

            ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);
            QuestionData questionData = new QuestionData
            {
                level = new LevelFactorRecord
                {
                    color_factor = pools[0],
                    pattern_factor = pools[1],
                    shape_factor = pools[2],
                    direction_factor = pools[3],
                    insect_num = insectNum
                },
                correctAnswer = uniqueAttr.insectIndex.ToString(),
                playerAns = iv.attr.insectIndex.ToString(),
                isCorrect = isCorrect
            };
            recordModel.SaveEndQuestionRemainData(dataModel.currentStage, dataModel.currentQuestion, questionData);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            if (isCorrect)
            {
                dataModel.correctQuestion++;
            }

            yield return new WaitForSeconds(1f);
            backgroundPresenter.CloseLeaves();
            yield return new WaitForSeconds(1f);
            insectPresenter.RemoveAllInsect();

            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup());
            }
            else
            {
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameEndState.complete);
            }
        }

        void InvalidInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid,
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

            float averageReaction = answeredCount > 0 ? totalReactionTime / answeredCount : 0;
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = averageReaction.ToString("0.00");
            dataModel.stats[2].value = (answeredCount > 0 ? dataModel.correctQuestion * 100 / answeredCount : 0).ToString();
            recordModel.SaveStats(dataModel.stats);
            string[] statContent =
            {
                dataModel.correctQuestion + "/" + dataModel.totalQuestion + dataModel.stats[0].unit,
                dataModel.stats[1].value + dataModel.stats[1].unit,
                dataModel.stats[2].value + dataModel.stats[2].unit
            };

            backgroundPresenter.PlayEndAnim();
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

            insectPresenter.RemoveAllInsect();
            insectPresenter.RemoveAllColumns();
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
