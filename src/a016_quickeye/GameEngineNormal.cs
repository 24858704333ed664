using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace a016_quickeye
{
    /// <summary>
    /// The honey drains over time. The beehive asks for a number; tapping a cell answers the
    /// question: the cell with that number refills the honey, and its number moves to another
    /// cell. Hummingbirds (when BirdAppearSpeed is set) steal honey until tapped away. The game
    /// ends after the last question or when the honey runs out.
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
        SharedGameViewPresenter sharePresenter;
        BackgroundViewPresenter backgroundPresenter;
        CellViewPresenter cellPresenter;
        BeeHouseViewPresenter beeHousePresenter;
        BirdViewPresenter birdPresenter;
        HoneyBarView honeyBarView;
        protected GameRecordModel recordModel;
        protected GameDataModel dataModel;

        bool playing;
        float honey;
        float lastHoneyTime;
        float nextBirdTime;
        int birdCount;
        int numberCount;
        int askedNumber;
        int answeredCount;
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

        /// <summary>
        /// The honey drains by HoneyDecreaseSpeed a second, plus BirdStealSpeed for each stealing
        /// bird, on the scaled clock.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (playing)
            {
                float now = GameGM.instance.GetScaledGameTime();
                int stealing = birdPresenter.listOfBird.FindAll(b => b.status == Status.Stealing).Count;
                honey -= (now - lastHoneyTime) * (dataModel.honeyDecreaseSpeed + stealing * dataModel.birdStealSpeed);
                lastHoneyTime = now;
                honey = Mathf.Clamp01(honey);
                honeyBarView.SetBarValue(honey);
                if (honey <= 0)
                {
                    StartCoroutine(StageEnd(false));
                }
                else if (dataModel.birdAppearSpeed > 0 && now >= nextBirdTime)
                {
                    BirdAppear();
                }
            }
        }

        //------Init----------
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            sharePresenter = GameGM.instance.sharePresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            cellPresenter = GameGM.instance.cellViewPresenter;
            beeHousePresenter = GameGM.instance.beeHouseViewPresenter;
            birdPresenter = GameGM.instance.birdViewPresenter;
            honeyBarView = GameGM.instance.honeyBarView;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            sharePresenter.Init();
            cellPresenter.Init();
            beeHousePresenter.Init();
            birdPresenter.Init();
            backgroundPresenter.Init();
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            honeyBarView.Active(true);
            honey = dataModel.startHoney;
            honeyBarView.SetBarValue(honey);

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
            cellPresenter.onCellClicked.RemoveAllListeners();
            cellPresenter.onCellClicked.AddListener(CellClicked);
            birdPresenter.onBirdClicked.RemoveAllListeners();
            birdPresenter.onBirdClicked.AddListener(BirdClicked);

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
            CreateCells();

            reactionTotal = 0;
            answeredCount = 0;
            birdCount = 0;
            lastHoneyTime = GameGM.instance.GetScaledGameTime();
            nextBirdTime = lastHoneyTime + dataModel.birdAppearSpeed;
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
        /// Height rows of Width - 1 and Width cells in turn (the tutorial's 3-4-3 honeycomb);
        /// DisableCell of them are holes, EmptyCell of the others carry no number and the rest
        /// distinct numbers between MinNum and MaxNum.
        /// </summary>
        void CreateCells()
        {
            List<CellAttr> attrs = new List<CellAttr>();
            for (int y = 0; y < dataModel.height; y++)
            {
                int rowCells = y % 2 == 0 ? dataModel.width - 1 : dataModel.width;
                for (int j = 0; j < rowCells; j++)
                {
                    attrs.Add(new CellAttr(attrs.Count, 2 * j + y % 2, y, null, true, cellPresenter.cellColors[Random.Range(0, 2)]));
                }
            }
            List<CellAttr> holes = new List<CellAttr>(attrs);
            HelperFunctions.Shuffle(holes);
            List<int> layout = new List<int>();
            for (int i = 0; i < dataModel.disableCell; i++)
            {
                holes[i].isActive = false;
            }
            foreach (CellAttr attr in attrs)
            {
                layout.Add(attr.isActive ? 1 : 0);
            }
            cellPresenter.CreateRows(dataModel.height);
            cellPresenter.CreateAllCells(attrs);
            recordModel.SaveStageRemainData(dataModel.currentStage, layout);

            numberCount = 0;
            int numbered = cellPresenter.listOfEmptyCells.Count - dataModel.emptyCell;
            for (int i = 0; i < numbered; i++)
            {
                PutNewNumber();
            }
        }

        /// <summary>
        /// Puts a number not on the board on a random cell without one; each number shown is a new
        /// cell element in the record.
        /// </summary>
        void PutNewNumber()
        {
            List<int> free = new List<int>();
            for (int n = dataModel.minNum; n <= dataModel.maxNum; n++)
            {
                if (cellPresenter.PosIndexOfNumber(n) == -999)
                {
                    free.Add(n);
                }
            }
            CellView cv = HelperFunctions.ChooseRandomly(cellPresenter.listOfEmptyCells);
            cellPresenter.listOfEmptyCells.Remove(cv);
            cellPresenter.listOfExistCells.Add(cv);
            cv.SetAnswer(HelperFunctions.ChooseRandomly(free), numberCount++);
            recordModel.CreateStartCellStageDetail(dataModel.currentStage, cv.attr.cellIndex, new CellAttrRecord(cv.GetAns(), cv.attr.posIndex, cv.attr.cellIndex), honey, GameGM.instance.GetUnscaledGameTime());
        }

        void QuestionSetup()
        {
            List<CellView> choices = cellPresenter.listOfExistCells.FindAll(c => c.GetAns() != askedNumber);
            askedNumber = HelperFunctions.ChooseRandomly(choices.Count > 0 ? choices : cellPresenter.listOfExistCells).GetAns();
            beeHousePresenter._Reset();
            StartCoroutine(beeHousePresenter.SetAnswer(askedNumber.ToString()));

            QuestionData qData = new QuestionData();
            qData.question = askedNumber;
            qData.correctAns = cellPresenter.PosIndexOfNumber(askedNumber);
            qData.startHoney = honey;
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveStartQuestionRecordRemainData(dataModel.currentStage, dataModel.currentQuestion, qData);
            lastReactTime = GameGM.instance.GetUnscaledGameTime();
        }

        /// <summary>
        /// A tap on a numbered cell answers the question. The right cell refills the honey and
        /// gives its number up; a new number appears on another cell.
        /// </summary>
        void CellClicked(CellView cv, PointerEventData data)
        {
            if (!CheckInputEnabled(InputGroupType.game) || cv.attr.ans == null)
            {
                return;
            }
            int q = dataModel.currentQuestion;
            float now = GameGM.instance.GetUnscaledGameTime();
            float reaction = now - lastReactTime;
            bool isCorrect = cv.GetAns() == askedNumber;
            float added = isCorrect ? Mathf.Min(dataModel.honeyRefillAmout, 1 - honey) : 0;
            honey += added;
            honeyBarView.SetBarValue(honey);
            recordModel.SaveCellClick(dataModel.currentStage, q, now, reaction, cv.attr, honey, added, isCorrect, data.position);
            recordModel.SaveEndQuestionRecordRemainData(dataModel.currentStage, q, isCorrect, cv.GetAns(), honey, added);
            ScoreCalculation(isCorrect, reaction, cv.attr.cellIndex);
            answeredCount++;

            if (isCorrect)
            {
                dataModel.correctQuestion++;
                reactionTotal += reaction;
                cv.CorrectAnim();
                GameGM.instance.commonUI.AnswerCorrect(cv.transform.position, Vector3.one, dataModel.combo - 1, true);
                recordModel.CreateEndCellStageDetail(dataModel.currentStage, true, now, honey, cv.attr.cellIndex);
                PutNewNumber();
                cellPresenter.listOfExistCells.Remove(cv);
                cellPresenter.listOfEmptyCells.Add(cv);
                cv.SetNullAnswer();
                cv.DisappearAnim();
            }
            else
            {
                beeHousePresenter.WrongAnim(false);
                GameGM.instance.commonUI.AnswerWrong(cv.transform.position, Vector3.one, true);
            }

            recordModel.CreateEndQuestionRecord(dataModel.currentStage, q, now);
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(q + 1);
            if (q + 1 >= dataModel.totalQuestion)
            {
                StartCoroutine(StageEnd(true));
            }
            else
            {
                dataModel.currentQuestion++;
                QuestionSetup();
            }
        }

        /// <summary>
        /// A hummingbird flies in from a random side; an idle bird is reused, or a new one made.
        /// </summary>
        void BirdAppear()
        {
            nextBirdTime = GameGM.instance.GetScaledGameTime() + dataModel.birdAppearSpeed;
            int index = birdPresenter.listOfBird.FindIndex(b => !b.inTheScreen);
            if (index == -1)
            {
                birdPresenter.InstBird();
                index = birdPresenter.listOfBird.Count - 1;
            }
            int dir = Random.Range(0, 2);
            birdPresenter.BirdAppear(dir, index, birdCount);
            GameGM.instance.commonUI.PlaySFX(birdPresenter.birdAppearedSound);
            recordModel.CreateStartBirdStageDetail(dataModel.currentStage, birdCount, new BirdAttrRecord(birdCount, ((Direction)dir).ToString()), honey, GameGM.instance.GetUnscaledGameTime());
            birdCount++;
        }

        void BirdClicked(BirdView bv, PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game) && bv.canClick)
            {
                float now = GameGM.instance.GetUnscaledGameTime();
                bv.OutAnim();
                GameGM.instance.commonUI.PlaySFX(birdPresenter.birdClickedSound);
                recordModel.SaveBirdClick(dataModel.currentStage, dataModel.currentQuestion, now, now - lastReactTime, bv.GetDirection(), bv.index, honey, 0, data.position);
                recordModel.CreateEndBirdStageDetail(dataModel.currentStage, now, honey, bv.index);
            }
        }

        /// <summary>
        /// A right tap earns baseScore, the combo bonus (none on the first in a row, comboBaseBonus
        /// on the second, then comboPlusBonus more each up to MaxComboCount) and the reaction bonus
        /// floor((maxReactTime - t) / reactGap) * reactGapBonus, t kept within min and max. The
        /// limit is what a right tap at the fastest time would have earned.
        /// </summary>
        void ScoreCalculation(bool isCorrect, float reaction, int cellIndex)
        {
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxCombo - 2);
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
            recordModel.SaveCellMarks(dataModel.currentStage, cellIndex, marks, dataModel.currentScore, limit);
            recordModel.SaveClickMarks(dataModel.currentStage, cellIndex, marks, dataModel.currentScore, limit);
        }

        int ReactBonus(float reaction)
        {
            float t = Mathf.Clamp(reaction, dataModel.minReactTime, dataModel.maxReactTime);
            return Mathf.FloorToInt((dataModel.maxReactTime - t) / dataModel.reactGap) * dataModel.reactGapBonus;
        }

        /// <summary>
        /// Ends with the hive's win animation after the last question, or its lose animation when
        /// the honey has run out; numbers and birds still shown close their records.
        /// </summary>
        IEnumerator StageEnd(bool isWin)
        {
            StopPlay();
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            float now = GameGM.instance.GetUnscaledGameTime();
            foreach (CellView cv in cellPresenter.listOfExistCells)
            {
                recordModel.CreateEndCellStageDetail(dataModel.currentStage, null, now, honey, cv.attr.cellIndex);
            }
            foreach (BirdView bv in birdPresenter.listOfBird.FindAll(b => b.canClick))
            {
                recordModel.CreateEndBirdStageDetail(dataModel.currentStage, now, honey, bv.index);
            }
            birdPresenter.AllBirdsOut();
            if (isWin)
            {
                beeHousePresenter.BeforeWinAnim();
                beeHousePresenter.WinAnim();
            }
            else
            {
                // The question shown is left unanswered.
                recordModel.SaveEndQuestionRecordRemainData(dataModel.currentStage, dataModel.currentQuestion, null, null, honey, null);
                recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, now);
                beeHousePresenter.LoseAnim();
            }
            yield return StartCoroutine(base.StageEnd());
            yield return new WaitForSeconds(1f);
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameEndState.complete);
        }

        /// <summary>
        /// The average reaction time is over the right taps; with none it shows "---". Accuracy is
        /// right taps over questions answered.
        /// </summary>
        string[] StatContents()
        {
            float average = dataModel.correctQuestion > 0 ? reactionTotal / dataModel.correctQuestion : 0;
            int accuracy = answeredCount > 0 ? Mathf.RoundToInt(dataModel.correctQuestion * 100f / answeredCount) : 0;
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = average.ToString("0.00");
            dataModel.stats[2].value = accuracy.ToString();
            return new string[]
            {
                dataModel.correctQuestion + "/" + dataModel.totalQuestion + dataModel.stats[0].unit,
                dataModel.correctQuestion > 0 ? dataModel.stats[1].value + dataModel.stats[1].unit : "---",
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
            cellPresenter.Init();
            birdPresenter.ResetAllBirds();
            beeHousePresenter._Reset();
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
