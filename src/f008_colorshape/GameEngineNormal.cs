using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace f008_colorshape
{
    /// <summary>
    /// The pole carries two patterns, one up and one down; a tap on the screen swaps them.
    /// Signals travel along the wires to the pole, and each wire's rule (colour or shape) says
    /// which feature of the signal must match the pattern it meets. Each signal is one question.
    /// From ChangeLine the rules swap now and then; leakages change the colour and shape of a
    /// signal passing them.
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
        TargetViewPresenter targetPresenter;
        SignalViewPresenter signalPresenter;
        LineViewPresenter linePresenter;
        LeakageViewPresenter leakagePresenter;
        ScreenDetectorView detectorView;
        protected GameRecordModel recordModel;
        protected GameDataModel dataModel;

        const string signalType = "signal";
        const string leakageType = "leakage";
        bool playing;
        SignalAttr[] patterns;
        int lineMode;
        int spawnedSignals;
        int signalsToRuleChange;
        float nextSignalTime;
        float nextLeakageTime;
        int leakageCount;
        // The rule a signal was sent under, by signal id; a signal leaves this when it reaches the pole.
        Dictionary<int, DiffCondition> flyingSignals;
        Dictionary<LeakageView, int> leakageQuestion;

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
                // Signals every ObjectTimer seconds and leakages between the leakage timers, on the
                // scaled clock so that a pause stops them.
                float now = GameGM.instance.GetScaledGameTime();
                if (spawnedSignals < dataModel.totalQuestion && now >= nextSignalTime)
                {
                    SpawnSignal();
                }
                if (dataModel.leakageNum > 0 && now >= nextLeakageTime)
                {
                    SpawnLeakage();
                }
            }
        }

        //------Init----------
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            targetPresenter = GameGM.instance.targetPresenter;
            signalPresenter = GameGM.instance.signalPresenter;
            linePresenter = GameGM.instance.linePresenter;
            leakagePresenter = GameGM.instance.leakagePresenter;
            detectorView = GameGM.instance.detectorView;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            sharedPresenter.Init();
            targetPresenter.Init(sharedPresenter.dataClass);
            signalPresenter.Init(sharedPresenter.dataClass);
            linePresenter.Init();
            leakagePresenter.Init();
            backgroundPresenter.Init();
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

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
            detectorView.onScreenClicked.RemoveAllListeners();
            detectorView.onScreenClicked.AddListener(ScreenClicked);
            signalPresenter.onSignalCollision.RemoveAllListeners();
            signalPresenter.onSignalCollision.AddListener(SignalCollision);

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

            // The two pole patterns differ in both colour and shape, so either rule tells them apart.
            List<int> colors = PoolIds(dataModel.colorPoolNum), types = PoolIds(dataModel.typePoolNum);
            patterns = new SignalAttr[] { new SignalAttr(colors[0], types[0], 0), new SignalAttr(colors[1], types[1], 0) };
            targetPresenter.CreateTarget(patterns[0], patterns[1]);
            lineMode = Random.Range(0, 2);
            linePresenter.ActiveLines(dataModel.lineNum, lineMode);
            linePresenter.LinesAnimation();

            flyingSignals = new Dictionary<int, DiffCondition>();
            leakageQuestion = new Dictionary<LeakageView, int>();
            spawnedSignals = 0;
            leakageCount = 0;
            signalsToRuleChange = Random.Range(4, 8);
            lastReactTime = GameGM.instance.GetUnscaledGameTime();
            nextSignalTime = GameGM.instance.GetScaledGameTime();
            nextLeakageTime = nextSignalTime + Random.Range(dataModel.minLeakageTimer, dataModel.maxLeakageTimer);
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

        List<int> PoolIds(int poolNum)
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < poolNum; i++)
            {
                ids.Add(i);
            }
            HelperFunctions.Shuffle(ids);
            return ids;
        }

        static int Feature(SignalAttr attr, DiffCondition condition)
        {
            return condition == DiffCondition.Color ? attr.colorId : attr.typeId;
        }

        /// <summary>
        /// A signal on a random wire: the feature its wire's rule asks for is that of one of the two
        /// pole patterns, the other feature is any from the pool (with MustDifferent, not the one of
        /// that pattern). From ChangeLine the wires' rules swap every 4 to 7 signals; a signal keeps
        /// the rule it was sent under.
        /// </summary>
        void SpawnSignal()
        {
            if (dataModel.changeLine && --signalsToRuleChange <= 0)
            {
                lineMode = 1 - lineMode;
                linePresenter.ActiveLines(dataModel.lineNum, lineMode);
                signalsToRuleChange = Random.Range(4, 8);
            }
            int q = spawnedSignals++;
            int line = Random.Range(0, dataModel.lineNum);
            DiffCondition condition = linePresenter.Condition(line);
            SignalAttr match = patterns[Random.Range(0, 2)];
            List<int> others = PoolIds(condition == DiffCondition.Color ? dataModel.typePoolNum : dataModel.colorPoolNum);
            if (dataModel.mustDifferent)
            {
                others.Remove(condition == DiffCondition.Color ? match.typeId : match.colorId);
            }
            SignalAttr attr = condition == DiffCondition.Color ? new SignalAttr(match.colorId, others[0], line) : new SignalAttr(others[0], match.typeId, line);
            attr.objectId = q;
            flyingSignals[q] = condition;
            dataModel.currentQuestion = q;

            Vector3 start = signalPresenter.CreateSignal(attr, targetPresenter.listOfTargets[line / 2].transform.position, dataModel.speed);
            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, q, now);
            recordModel.SaveStartQuestionInfo(dataModel.currentStage, q, ChoiceRecord(0), ChoiceRecord(1), condition.ToString());
            recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, q, now, signalType, q.ToString(), line, ItemRecord(attr), start.x);
            nextSignalTime = GameGM.instance.GetScaledGameTime() + dataModel.objectTimer;
        }

        ChoiceAttrRecord ChoiceRecord(int index)
        {
            ChoiceAttrRecord choice = new ChoiceAttrRecord();
            choice.choice_index = index;
            choice.color_index = patterns[index].colorId;
            choice.shape = patterns[index].typeId.ToString();
            return choice;
        }

        ItemAttrRecord ItemRecord(SignalAttr attr)
        {
            ItemAttrRecord item = new ItemAttrRecord();
            item.item_index = attr.objectId;
            item.line_index = attr.lineId;
            item.color_index = attr.colorId;
            item.shape = attr.typeId.ToString();
            return item;
        }

        /// <summary>
        /// Up to LeakageNum leakages stand at once, each on a random wire between
        /// minLeakagePosition and maxLeakagePosition of the way to the pole.
        /// </summary>
        void SpawnLeakage()
        {
            nextLeakageTime = GameGM.instance.GetScaledGameTime() + Random.Range(dataModel.minLeakageTimer, dataModel.maxLeakageTimer);
            if (leakageQuestion.Count >= dataModel.leakageNum)
            {
                return;
            }
            int line = Random.Range(0, dataModel.lineNum);
            Vector3 from = linePresenter.listOfLines[line].transform.position;
            float x = Mathf.Lerp(from.x, targetPresenter.listOfTargets[line / 2].transform.position.x, Random.Range(dataModel.minLeakagePosition, dataModel.maxLeakagePosition));
            leakagePresenter.InstantiateLeakage(leakageCount, new Vector2(x, from.y));
            leakageQuestion[leakagePresenter.listOfLeakage[leakagePresenter.listOfLeakage.Count - 1]] = dataModel.currentQuestion;
            GameGM.instance.commonUI.PlaySFX(leakagePresenter.lightningAppear);
            recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), leakageType, leakageCount.ToString(), line, null, x);
            leakageCount++;
        }

        void ScreenClicked(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                targetPresenter.ChangeTarget();
                float now = GameGM.instance.GetUnscaledGameTime();
                recordModel.CreateInputRecord(dataModel.currentStage, dataModel.currentQuestion, now, now - lastReactTime, now, Camera.main.ScreenToWorldPoint(data.position));
                lastReactTime = now;
            }
        }

        void SignalCollision(SignalView sv, Collider2D obj)
        {
            int q = sv.attr.objectId;
            if (!playing || !flyingSignals.ContainsKey(q))
            {
                return;
            }
            TargetView target = obj.GetComponent<TargetView>();
            LeakageView leakage = obj.GetComponent<LeakageView>();
            if (target != null)
            {
                SignalArrived(sv, target, q);
            }
            else if (leakage != null && leakageQuestion.ContainsKey(leakage))
            {
                Leak(sv, leakage, q);
            }
        }

        /// <summary>
        /// The leakage flips the asked feature to that of the other pole pattern and gives the other
        /// feature another value, so the signal now needs the other pattern.
        /// </summary>
        void Leak(SignalView sv, LeakageView leakage, int q)
        {
            DiffCondition condition = flyingSignals[q];
            SignalAttr other = Feature(patterns[0], condition) == Feature(sv.attr, condition) ? patterns[1] : patterns[0];
            List<int> otherValues = PoolIds(condition == DiffCondition.Color ? dataModel.typePoolNum : dataModel.colorPoolNum);
            otherValues.Remove(condition == DiffCondition.Color ? sv.attr.typeId : sv.attr.colorId);
            SignalAttr changed = condition == DiffCondition.Color ? new SignalAttr(other.colorId, otherValues[0], sv.attr.lineId) : new SignalAttr(otherValues[0], other.typeId, sv.attr.lineId);
            changed.objectId = q;
            signalPresenter.SwitchSignal(sv, changed);
            sv.attr = changed;
            leakagePresenter.DisableLeakage(leakage);
            GameGM.instance.commonUI.PlaySFX(leakagePresenter.lightningHit);

            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveQuestionDetailChange(dataModel.currentStage, q, q.ToString(), signalType, true);
            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, leakageQuestion[leakage], leakage.id.ToString(), leakageType, now, null);
            leakageQuestion.Remove(leakage);
        }

        /// <summary>
        /// The signal is right when the feature its rule asks for equals that of the pattern shown
        /// on the pole part it reached.
        /// </summary>
        void SignalArrived(SignalView sv, TargetView target, int q)
        {
            DiffCondition condition = flyingSignals[q];
            flyingSignals.Remove(q);
            SignalAttr shown = patterns[target.currentTypeNum];
            bool isCorrect = Feature(shown, condition) == Feature(sv.attr, condition);
            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, q, q.ToString(), signalType, now, isCorrect);
            ScoreCalculation(isCorrect, q);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, q, now);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                if (dataModel.combo > 1)
                {
                    sv.ComboAnim();
                }
                else
                {
                    sv.CorrectAnim();
                }
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.correct, dataModel.combo - 1);
            }
            else
            {
                dataModel.wrongQuestion++;
                sv.IncorrectAnim();
                target.WrongAnim();
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.incorrect);
            }

            dataModel.gameDataQ++;
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.gameDataQ);
            if (dataModel.gameDataQ >= dataModel.totalQuestion)
            {
                StartCoroutine(StageEnd());
            }
        }

        /// <summary>
        /// A right signal earns baseScore plus the combo bonus (none on the first in a row,
        /// comboBaseBonus on the second, then comboPlusBonus more each up to maxComboCount). The
        /// limit is what a right signal would have earned.
        /// </summary>
        void ScoreCalculation(bool isCorrect, int q)
        {
            int combo = dataModel.combo + 1;
            int limit = dataModel.baseScore + (combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2));
            int marks = isCorrect ? limit : 0;
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            GameGM.instance.commonUI.hud.AddGameScore(marks);
            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, q, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, q, q.ToString(), signalType, marks, dataModel.currentScore, limit);
        }

        IEnumerator StageEnd()
        {
            StopPlay();
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.StageEnd());
            yield return new WaitForSeconds(1f);
            signalPresenter.DisappearAllSignal();
            leakagePresenter.RemoveAllLeakage();
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameEndState.complete);
        }

        string[] StatContents()
        {
            int accuracy = Mathf.RoundToInt(dataModel.correctQuestion * 100f / dataModel.totalQuestion);
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = accuracy.ToString();
            return new string[]
            {
                dataModel.correctQuestion + "/" + dataModel.totalQuestion + dataModel.stats[0].unit,
                dataModel.highestCombo + dataModel.stats[1].unit,
                accuracy + dataModel.stats[2].unit
            };
        }

        void StopPlay()
        {
            playing = false;
        }

        void SceneClear()
        {
            StopPlay();
            signalPresenter.RemoveAllSignal();
            leakagePresenter.RemoveAllLeakage();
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

            if (starNum >= 2)
            {
                backgroundPresenter.PlayEndWinAnim();
            }
            else
            {
                backgroundPresenter.PlayEndLoseAnim();
            }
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
