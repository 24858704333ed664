using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace a003_conveyorbelt
{
    /// <summary>
    /// Boxes of a colour and shape leave the start point one by one on the level's conveyor roads;
    /// the player taps the bridges (switches) so that each box reaches an entrance of the same
    /// kind. Each box is one question; the game ends when the last box has reached an entrance.
    /// </summary>
    public class GameEngineNormal : GameEngineBase
    {
        public OnRecordReadyEvent onRecordReady;
        public OnGameEndEvent onGameEnd;
        public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
        public OnDisableLevelSelectEvent onDisableLevelSelect;
        protected bool receivedGameEndDataFromApp;
        protected TrainingGameEndData endData;
        protected IEnumerator resultViewAnim;
        List<InputGroupType> inputEnableList = new List<InputGroupType>();
        float lastReactTime;

        // Short Cut
        SharedGameViewPresenter sharePresenter;
        BackgroundViewPresenter backgroundPresenter;
        SwitchViewPresenter switchPresenter;
        RoadViewPresenter roadPresenter;
        EndPointViewPresenter endPointPresenter;
        LevelPrefabViewPresenter levelPrefabPresenter;
        BoxViewPresenter boxPresenter;
        protected GameRecordModel recordModel;
        protected GameDataModel dataModel;

        // A kind is the box shape, its colour index and its second colour index (-1 for one colour).
        List<(BoxType type, int c1, int c2)> exitKinds;
        List<(BoxType type, int c1, int c2)> boxKinds;
        StartPointView startPoint;
        bool spawning;
        bool expressStarted;
        float nextSpawnTime;
        float beltSpeed;
        int answeredBoxes;

        protected virtual void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onRecordReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onGameEnd.RemoveAllListeners();
            onGameEndDataFromAppToGame.RemoveAllListeners();
            onDisableLevelSelect.RemoveAllListeners();
        }

        protected override void Update()
        {
            base.Update();
            // Boxes leave the start point on the scaled game clock, so a pause also pauses them.
            if (spawning && GameGM.instance.GetScaledGameTime() >= nextSpawnTime)
            {
                SpawnBox();
            }
        }

        //------Init----------
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            sharePresenter = GameGM.instance.sharePresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            switchPresenter = GameGM.instance.switchPresenter;
            roadPresenter = GameGM.instance.roadPresenter;
            endPointPresenter = GameGM.instance.endPointPresenter;
            levelPrefabPresenter = GameGM.instance.levelPrefabPresenter;
            boxPresenter = GameGM.instance.boxPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            sharePresenter.Init();
            backgroundPresenter.Init();
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            backgroundPresenter.ParticlesActive(false);
            // The level is chosen by now, so the level select page goes away.
            onDisableLevelSelect.Invoke();

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            spawning = false;

            AssignEvents();
            SetupCommonUI();
            SetupLevel();

            yield return null;
            onEngineReady.Invoke();
        }

        void AssignEvents()
        {
            boxPresenter.onBoxReachEnd.RemoveAllListeners();
            boxPresenter.onBoxReachEnd.AddListener(BoxReached);
            switchPresenter.onSwitchClicked.RemoveAllListeners();
            switchPresenter.onSwitchClicked.AddListener(SwitchClicked);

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

        /// <summary>
        /// Builds the level's roads (prefab level - 1, as the tutorial's level 1 layout is prefab 0)
        /// and gives the entrances their kinds: normal entrances get distinct colour and shape
        /// pairs, two-colour entrances a colour over the second colour, and limited entrances copy
        /// a normal entrance's kind with a count of limitExitCount, so a box of that kind always
        /// has an entrance left.
        /// </summary>
        void SetupLevel()
        {
            // A restart from the result page still shows the last game's level.
            levelPrefabPresenter.DestroyGameObject();
            levelPrefabPresenter.Init(dataModel.currentLevel - 1, sharePresenter.origColor, sharePresenter.blinkColor);
            LevelPrefabView level = levelPrefabPresenter.currentLevelGameObject;
            startPoint = level.GetComponentInChildren<StartPointView>();
            endPointPresenter.Init(level.GetComponentsInChildren<EndPointView>(), sharePresenter.noUseColor);
            roadPresenter.Init(level.GetComponentsInChildren<NormalRoadView>());
            switchPresenter.Init(level.GetComponentsInChildren<SwitchView>());
            boxPresenter.Init(level.boxParent, sharePresenter.boxColors, sharePresenter.doubleBoxColors);
            SpeedControl(0);

            List<(BoxType, int, int)> singles = new List<(BoxType, int, int)>();
            List<(BoxType, int, int)> doubles = new List<(BoxType, int, int)>();
            for (int s = 0; s < dataModel.goodsShapePool; s++)
            {
                for (int c = 0; c < dataModel.colorPoolNum; c++)
                {
                    singles.Add(((BoxType)s, c, -1));
                    for (int d = 0; d < dataModel.doubleColorGoodsPool; d++)
                    {
                        doubles.Add(((BoxType)s, c, d));
                    }
                }
            }
            HelperFunctions.Shuffle(singles);
            HelperFunctions.Shuffle(doubles);

            exitKinds = new List<(BoxType type, int c1, int c2)>();
            List<int?> counts = new List<int?>();
            for (int i = 0; i < dataModel.normalExitNum; i++)
            {
                exitKinds.Add(singles[i % singles.Count]);
                counts.Add(null);
            }
            for (int i = 0; i < dataModel.doubleColorExitNum; i++)
            {
                exitKinds.Add(doubles[i % doubles.Count]);
                counts.Add(null);
            }
            for (int i = 0; i < dataModel.limitExitNum; i++)
            {
                exitKinds.Add(exitKinds[i % dataModel.normalExitNum]);
                counts.Add(dataModel.limitExitCount);
            }
            // The entrances sit in a random order along the level.
            List<int> order = new List<int>();
            for (int i = 0; i < exitKinds.Count; i++)
            {
                order.Add(i);
            }
            HelperFunctions.Shuffle(order);

            List<EndPointAttr> attrs = new List<EndPointAttr>();
            List<(BoxType type, int c1, int c2)> placed = new List<(BoxType type, int c1, int c2)>();
            for (int i = 0; i < order.Count; i++)
            {
                placed.Add(exitKinds[order[i]]);
                attrs.Add(new EndPointAttr(i, MakeBoxAttr(placed[i]), counts[order[i]]));
            }
            exitKinds = placed;
            endPointPresenter.AssignDetails(attrs);
        }

        BoxAttr MakeBoxAttr((BoxType type, int c1, int c2) kind)
        {
            Color bottom = kind.c2 < 0 ? sharePresenter.boxColors[kind.c1] : sharePresenter.doubleBoxColors[kind.c2];
            return new BoxAttr(kind.type, sharePresenter.boxColors[kind.c1], bottom);
        }

        void SpeedControl(float speed)
        {
            beltSpeed = speed;
            roadPresenter.SpeedControl(speed);
            boxPresenter.SpeedControl(speed);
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
            backgroundPresenter.ParticlesActive(true);

            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            for (int i = 0; i < exitKinds.Count; i++)
            {
                recordModel.CreateStageDetails(dataModel.currentStage, i, new EndPointAttrRecord(endPointPresenter.listOfCurrentEndPoint[i].attr, exitKinds[i].c1, exitKinds[i].c2 < 0 ? (int?)null : exitKinds[i].c2));
            }

            boxKinds = new List<(BoxType type, int c1, int c2)>();
            answeredBoxes = 0;
            expressStarted = false;
            SpeedControl(dataModel.goodsSpeed);
            lastReactTime = GameGM.instance.GetUnscaledGameTime();
            nextSpawnTime = GameGM.instance.GetScaledGameTime();
            spawning = true;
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
        /// One box a question: its kind is drawn from the entrances still open. The last
        /// expressGoodsNum boxes are express goods, but only when the score has reached the level-up
        /// score by then; the alarm sounds and every belt speeds up.
        /// </summary>
        void SpawnBox()
        {
            int q = boxKinds.Count;
            bool isExpress = false;
            if (q >= dataModel.totalQuestion - dataModel.expressGoodsNum && dataModel.currentScore >= dataModel.twoStarScore)
            {
                isExpress = true;
                if (!expressStarted)
                {
                    expressStarted = true;
                    backgroundPresenter.PlayExpress();
                    GameGM.instance.commonUI.PlaySFX(backgroundPresenter.alert);
                    beltSpeed = dataModel.expressGoodsSpeed;
                }
            }

            List<(BoxType type, int c1, int c2)> open = new List<(BoxType type, int c1, int c2)>();
            for (int i = 0; i < exitKinds.Count; i++)
            {
                if (endPointPresenter.listOfCurrentEndPoint[i].isActive)
                {
                    open.Add(exitKinds[i]);
                }
            }
            var kind = HelperFunctions.ChooseRandomly(open);
            boxKinds.Add(kind);
            dataModel.currentQuestion = q;

            boxPresenter.CreateBox(q, MakeBoxAttr(kind), startPoint);
            SpeedControl(beltSpeed);
            levelPrefabPresenter.LightsBlink();

            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, q, now);
            recordModel.CreateQuestionDetails(dataModel.currentStage, q, new BoxAttrRecord(q, isExpress, kind.type, kind.c1, kind.c2 < 0 ? (int?)null : kind.c2), now, PossibleAnswers(kind));

            spawning = boxKinds.Count < dataModel.totalQuestion;
            nextSpawnTime = GameGM.instance.GetScaledGameTime() + Random.Range(dataModel.minSpawnTime, dataModel.maxSpawnTime);
        }

        List<int> PossibleAnswers((BoxType type, int c1, int c2) kind)
        {
            List<int> answers = new List<int>();
            for (int i = 0; i < exitKinds.Count; i++)
            {
                if (exitKinds[i] == kind && endPointPresenter.listOfCurrentEndPoint[i].isActive)
                {
                    answers.Add(i);
                }
            }
            return answers;
        }

        void SwitchClicked(SwitchView sv, PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                switchPresenter.Switch(sv);
                float now = GameGM.instance.GetUnscaledGameTime();
                recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, now, now - lastReactTime, switchPresenter.listOfCurrentSwitch.IndexOf(sv), data.position);
                lastReactTime = now;
            }
        }

        /// <summary>
        /// A box is right when the entrance it reached is open and of its kind; a limited entrance
        /// then counts down and greys out at 0.
        /// </summary>
        void BoxReached(BoxView bv)
        {
            EndPointView epv = bv.current.GetComponent<EndPointView>();
            int exit = System.Array.IndexOf(endPointPresenter.listOfCurrentEndPoint, epv);
            bool isCorrect = epv.isActive && exitKinds[exit] == boxKinds[bv.boxId];
            if (isCorrect && epv.limitExit)
            {
                epv.CountChange();
            }
            bv.DestroyAnim();

            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateEndQuestionDetails(dataModel.currentStage, bv.boxId, isCorrect, bv.boxId, exit, now);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, bv.boxId, now);
            ScoreCalculation(isCorrect, bv.boxId);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                GameGM.instance.commonUI.AnswerCorrect(bv.transform.position, Vector3.one, dataModel.combo - 1, true);
            }
            else
            {
                GameGM.instance.commonUI.AnswerWrong(bv.transform.position, Vector3.one, true);
            }

            answeredBoxes++;
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(answeredBoxes);
            if (answeredBoxes >= dataModel.totalQuestion)
            {
                StartCoroutine(StageEnd());
            }
        }

        /// <summary>
        /// A right box earns baseScore plus the combo bonus (none on the first in a row,
        /// comboBaseBonus on the second, then comboPlusBonus more each, up to maxComboCount).
        /// The limit is what a right box would have earned.
        /// </summary>
        void ScoreCalculation(bool isCorrect, int q)
        {
            int combo = dataModel.combo + 1;
            int bonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2);
            int limit = dataModel.baseScore + bonus;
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
        }

        IEnumerator StageEnd()
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.StageEnd());
            yield return new WaitForSeconds(1f);
            SpeedControl(0);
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
            spawning = false;
        }

        void SceneClear()
        {
            StopPlay();
            switchPresenter.StopAllSwitch();
            levelPrefabPresenter.DestroyGameObject();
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
