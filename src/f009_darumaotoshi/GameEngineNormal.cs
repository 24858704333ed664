using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace f009_darumaotoshi
{
    /// <summary>
    /// Boards stack up in the centre. The player drags the bottom board left when it matches the
    /// left picture, right when it matches the right one, and taps it when it matches neither,
    /// within the question time. The pictures first ask for board or rhombus colours; a bomb board
    /// (from MinBoardToBomb) switches them to arrows and back (to a random kind from RandomMode).
    /// Each board is a question; the daruma comes down on top of the last boards.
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
        PictureViewPresenter picturePresenter;
        BoardViewPresenter boardPresenter;
        DarumaViewPresenter darumaPresenter;
        PlatformViewPresenter platformPresenter;
        DetectorView detector;
        protected GameRecordModel recordModel;
        protected GameDataModel dataModel;

        // Timer
        bool startQuestionTimer;
        float questionEndTime;

        // The picture pairs in turn; a bomb moves the shown pair (activeSet) to the next one.
        List<PictureAttr[]> pictureSets;
        int activeSet;
        List<BoardAttr> boards;
        int boardIndex;
        int answerBoardsMade;
        int boardsToBomb;
        int answered;
        bool darumaSpawned;
        bool isTouching;
        int inputRecId;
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
            if (startQuestionTimer)
            {
                float left = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, dataModel.questionTime);
                GameGM.instance.commonUI.hud.UpdateQuestionTimer(left / dataModel.questionTime);
                if (left <= 0)
                {
                    startQuestionTimer = false;
                    Answer(CorrectAction.none);
                }
            }
        }

        //------Init----------
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            picturePresenter = GameGM.instance.pictureViewPresenter;
            boardPresenter = GameGM.instance.boardViewPresenter;
            darumaPresenter = GameGM.instance.darumaViewPresenter;
            platformPresenter = GameGM.instance.platformViewPresenter;
            detector = GameGM.instance.detectorView;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            sharedPresenter.Init();
            picturePresenter.Init(dataModel.totalPossibleDirection, dataModel.arrowPool);
            boardPresenter.Init(sharedPresenter.colorData);
            darumaPresenter.Init();
            detector.Init();
            platformPresenter.Init();
            backgroundPresenter.Init();
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            receivedGameEndDataFromApp = false;
            endData = null;
            inputEnableList = new List<InputGroupType>();
            startQuestionTimer = false;

            AssignEvents();
            SetupCommonUI();

            yield return null;
            onEngineReady.Invoke();
        }

        void AssignEvents()
        {
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);

            onGameEndDataFromAppToGame.RemoveAllListeners();
            onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        }

        /// <summary>
        /// The detector and the pictures make their events in their Start, so these listeners are
        /// added when the play begins.
        /// </summary>
        void AssignPlayEvents()
        {
            detector.onDetectorDown.RemoveAllListeners();
            detector.onDetectorDown.AddListener(StartTouch);
            detector.onDetectorUp.RemoveAllListeners();
            detector.onDetectorUp.AddListener(EndTouch);
            detector.onDetectorDrag.RemoveAllListeners();
            detector.onDetectorDrag.AddListener(Dragging);
            picturePresenter.onChangePicQuestion.RemoveAllListeners();
            picturePresenter.onChangePicQuestion.AddListener(PicChangeQuestion);
        }

        protected virtual void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type3;
            hudData.questionTimer = 1;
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
            AssignPlayEvents();

            pictureSets = new List<PictureAttr[]> { MakePictures(false) };
            activeSet = 0;
            boards = new List<BoardAttr>();
            boardIndex = 0;
            answerBoardsMade = 0;
            answered = 0;
            darumaSpawned = false;
            isTouching = false;
            reactionTotal = 0;
            boardsToBomb = NextBombDistance();
            picturePresenter.SetupPictures(new List<PictureAttr>(pictureSets[0]), sharedPresenter.colorData.boardColors);
            picturePresenter.OpenAllPicturesAnim();

            // The first boards drop SpawnInterval apart; the bottom one is the first question.
            for (int i = 0; i < dataModel.maxShowingBoards; i++)
            {
                CreateNextBoard();
                if (i == 0)
                {
                    ActivateBoard();
                }
                yield return new WaitForSeconds(dataModel.spawnInterval);
            }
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

        int NextBombDistance()
        {
            return dataModel.maxBoardToBomb > 0 ? Random.Range(dataModel.minBoardToBomb, dataModel.maxBoardToBomb + 1) : int.MaxValue;
        }

        /// <summary>
        /// Colour pictures ask one for a board colour and one for a rhombus colour (sides at
        /// random), arrow pictures for two different arrows of the pool.
        /// </summary>
        PictureAttr[] MakePictures(bool arrows)
        {
            PictureAttr[] pics = new PictureAttr[] { new PictureAttr(), new PictureAttr() };
            List<ArrowDirection> directions = new List<ArrowDirection>(picturePresenter.arrowPool);
            HelperFunctions.Shuffle(directions);
            int boardSide = Random.Range(0, 2);
            for (int i = 0; i < 2; i++)
            {
                pics[i].shapeType = arrows ? ShapeType.arrow : i == boardSide ? ShapeType.board : ShapeType.rhombus;
                pics[i].direction = arrows ? directions[i] : ArrowDirection.none;
                pics[i].colorId = arrows ? -1 : Random.Range(0, i == boardSide ? dataModel.boardColorPool : dataModel.rhombusColorPool);
            }
            return pics;
        }

        static int PartColor(BoardAttr board, ShapeType part)
        {
            return part == ShapeType.board ? board.boardColorId : board.rhombusColorId;
        }

        static bool MatchesPicture(BoardAttr board, PictureAttr pic)
        {
            return pic.shapeType == ShapeType.arrow ? board.direction == pic.direction : PartColor(board, pic.shapeType) == pic.colorId;
        }

        /// <summary>
        /// Puts the next board on top: a bomb when its distance has run down, else a board whose
        /// action (left, right or tap; no more than MaxRepeatAnsInput the same in a row) is drawn
        /// first and whose look is drawn until it asks for that action under the pictures it will
        /// meet.
        /// </summary>
        void CreateNextBoard()
        {
            if (answerBoardsMade >= dataModel.totalQuestion)
            {
                return;
            }
            BoardAttr board = new BoardAttr();
            board.boardId = boards.Count;
            if (--boardsToBomb <= 0 && answerBoardsMade > 0)
            {
                board.isBomb = true;
                board.correctAction = CorrectAction.none;
                boardsToBomb = NextBombDistance();
                bool arrows = dataModel.randomSwitchMode ? Random.value < 0.5f : pictureSets[pictureSets.Count - 1][0].shapeType != ShapeType.arrow;
                pictureSets.Add(MakePictures(arrows));
            }
            else
            {
                PictureAttr[] pics = pictureSets[pictureSets.Count - 1];
                List<CorrectAction> actions = new List<CorrectAction>(dataModel.totalPossibleAction);
                // Arrow pictures leave no arrow for a tap when the pool holds only their two.
                if (pics[0].shapeType == ShapeType.arrow && picturePresenter.arrowPool.Count <= 2)
                {
                    actions.Remove(CorrectAction.click);
                }
                List<CorrectAction> made = boards.FindAll(b => !b.isBomb).ConvertAll(b => b.correctAction);
                int repeat = dataModel.maxRepeatAnsInput;
                if (made.Count >= repeat && made.GetRange(made.Count - repeat, repeat).TrueForAll(a => a == made[made.Count - 1]))
                {
                    actions.Remove(made[made.Count - 1]);
                }
                board.correctAction = HelperFunctions.ChooseRandomly(actions);
                do
                {
                    board.boardColorId = Random.Range(0, dataModel.boardColorPool);
                    board.rhombusColorId = Random.Range(0, dataModel.rhombusColorPool);
                    board.direction = HelperFunctions.ChooseRandomly(picturePresenter.arrowPool);
                } while (ActionFor(board, pics) != board.correctAction);
                answerBoardsMade++;
            }
            boards.Add(board);
            boardPresenter.CreateBoard(board);
        }

        static CorrectAction ActionFor(BoardAttr board, PictureAttr[] pics)
        {
            bool left = MatchesPicture(board, pics[0]), right = MatchesPicture(board, pics[1]);
            return left && right ? CorrectAction.none : left ? CorrectAction.left : right ? CorrectAction.right : CorrectAction.click;
        }

        /// <summary>
        /// The bottom board becomes the question; a bomb goes off by itself. Once every board is
        /// made and RemainBoardsToGenDaruma are left, the daruma comes down on top.
        /// </summary>
        void ActivateBoard()
        {
            if (!darumaSpawned && answerBoardsMade >= dataModel.totalQuestion && dataModel.totalQuestion - answered <= dataModel.remainBoardsToGenDaruma)
            {
                darumaSpawned = true;
                darumaPresenter.SpawnDaruma(boardPresenter.boardParent, boardPresenter.createPos);
            }
            BoardAttr board = boards[boardIndex];
            PictureAttr[] pics = pictureSets[activeSet];
            BoardView view = boardPresenter.totalBoardList[boardIndex];
            view.RemoveShade();

            float now = GameGM.instance.GetUnscaledGameTime();
            BoardAttrRecord boardRecord = new BoardAttrRecord();
            boardRecord.board_index = board.boardId;
            boardRecord.board_color_index = board.isBomb ? (int?)null : board.boardColorId;
            boardRecord.rhombus_color_index = board.isBomb ? (int?)null : board.rhombusColorId;
            boardRecord.arrow_direction = board.direction.ToString();
            boardRecord.is_bomb = board.isBomb;
            recordModel.CreateStartQuestionData(dataModel.currentStage, boardIndex);
            recordModel.SaveStartQuestionInfo(dataModel.currentStage, boardIndex, now, answered, board.correctAction.ToString());
            recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, boardIndex, now, boardRecord, board.isBomb, ChoiceRecord(pics[0]), ChoiceRecord(pics[1]));
            dataModel.currentQuestion = boardIndex;
            lastReactTime = now;

            if (board.isBomb)
            {
                StartCoroutine(Explode(view));
            }
            else
            {
                questionEndTime = GameGM.instance.GetScaledGameTime() + dataModel.questionTime;
                startQuestionTimer = true;
                EnableInput(InputGroupType.game);
                EnableInput(InputGroupType.hud);
            }
        }

        ChoiceAttrRecord ChoiceRecord(PictureAttr pic)
        {
            ChoiceAttrRecord choice = new ChoiceAttrRecord();
            choice.choice_type = pic.shapeType == ShapeType.arrow ? pic.direction.ToString() : pic.shapeType.ToString();
            choice.color_index = pic.shapeType == ShapeType.arrow ? (int?)null : pic.colorId;
            return choice;
        }

        IEnumerator Explode(BoardView view)
        {
            DisableInput(InputGroupType.game);
            GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.boom);
            view.PlayBombAnim();
            activeSet++;
            picturePresenter.ChangePictures();
            yield return new WaitForSeconds(1f);
            QuestionEnd(null, null);
        }

        /// <summary>
        /// A changing picture takes its new look from the pair now shown.
        /// </summary>
        void PicChangeQuestion(PictureView pic)
        {
            int index = picturePresenter.pictureViewList.IndexOf(pic);
            picturePresenter.SetupSinglePicture(index, pictureSets[activeSet][index], sharedPresenter.colorData.boardColors);
        }

        //------Touch----------
        void StartTouch(PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                detector.StartTouching(data);
                isTouching = true;
                float now = GameGM.instance.GetUnscaledGameTime();
                inputRecId = recordModel.CreateStartInputRecord(dataModel.currentStage, boardIndex, now, now - lastReactTime, boardIndex.ToString(), now, Camera.main.ScreenToWorldPoint(data.pressPosition));
            }
        }

        /// <summary>
        /// A drag of validDragDistance world units sideways answers left or right at once.
        /// </summary>
        void Dragging(PointerEventData data, Vector3 startPos)
        {
            if (isTouching && CheckInputEnabled(InputGroupType.game))
            {
                Vector3 start = Camera.main.ScreenToWorldPoint(startPos);
                Vector3 end = Camera.main.ScreenToWorldPoint(data.position);
                recordModel.SaveDragging(inputRecId, GameGM.instance.GetUnscaledGameTime(), end);
                if (Mathf.Abs(end.x - start.x) >= dataModel.validDragDistance)
                {
                    EndTouch(data, true);
                    Answer(end.x > start.x ? CorrectAction.right : CorrectAction.left);
                }
            }
        }

        /// <summary>
        /// A release that is not a finished drag is a tap.
        /// </summary>
        void EndTouch(PointerEventData data, bool triggeredByFunction)
        {
            if (isTouching)
            {
                isTouching = false;
                detector.EndTouching();
                recordModel.SaveEndDrag(inputRecId, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.position));
                if (!triggeredByFunction)
                {
                    Answer(CorrectAction.click);
                }
            }
        }

        /// <summary>
        /// The player's action on the bottom board; none is the question time running out.
        /// </summary>
        void Answer(CorrectAction action)
        {
            // A resume from the pause menu opens the input even while a bomb goes off.
            if (!CheckInputEnabled(InputGroupType.game) || boards[boardIndex].isBomb)
            {
                return;
            }
            DisableInput(InputGroupType.game);
            startQuestionTimer = false;
            BoardAttr board = boards[boardIndex];
            BoardView view = boardPresenter.totalBoardList[boardIndex];
            bool isCorrect = action == board.correctAction;
            float reaction = GameGM.instance.GetUnscaledGameTime() - lastReactTime;
            if (action != CorrectAction.none)
            {
                recordModel.CreateEndInputRecord(inputRecId, action.ToString(), isCorrect);
            }
            ScoreCalculation(isCorrect, reaction, action != CorrectAction.none);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                reactionTotal += reaction;
                if (dataModel.combo > 1)
                {
                    view.PlayComboAnim(action);
                }
                else
                {
                    view.PlayCorrectAnim(action);
                }
                GameGM.instance.commonUI.AnswerCorrect(view.transform.position, Vector3.one, dataModel.combo - 1, true);
            }
            else
            {
                view.PlayWrongAnim();
                GameGM.instance.commonUI.AnswerWrong(view.transform.position, Vector3.one, true);
            }
            answered++;
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(answered);
            QuestionEnd(action.ToString(), isCorrect);
        }

        /// <summary>
        /// A right board earns baseScore, the combo bonus (none on the first in a row,
        /// comboBaseBonus on the second, then comboPlusBonus more each up to maxComboCount) and the
        /// reaction bonus floor((maxReactTime - t) / reactGap) * reactGapBonus, t kept within min
        /// and max. The limit is what a right board at the fastest time would have earned.
        /// </summary>
        void ScoreCalculation(bool isCorrect, float reaction, bool hasInput)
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
            recordModel.SaveQuestionMarks(dataModel.currentStage, boardIndex, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, boardIndex, boardIndex.ToString(), marks, dataModel.currentScore, limit);
            if (hasInput)
            {
                recordModel.SaveInputMarks(inputRecId, marks, dataModel.currentScore, limit);
            }
        }

        int ReactBonus(float reaction)
        {
            float t = Mathf.Clamp(reaction, dataModel.minReactTime, dataModel.maxReactTime);
            return Mathf.FloorToInt((dataModel.maxReactTime - t) / dataModel.reactGap) * dataModel.reactGapBonus;
        }

        /// <summary>
        /// Closes the bottom board's question (a bomb has no answer) and moves to the next board,
        /// topping the stack up.
        /// </summary>
        void QuestionEnd(string playerChoice, bool? isCorrect)
        {
            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveQuestionResult(dataModel.currentStage, boardIndex, playerChoice, isCorrect);
            recordModel.SaveQuestionDetailResult(dataModel.currentStage, boardIndex, isCorrect);
            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, boardIndex, now);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, boardIndex, now);
            if (answered >= dataModel.totalQuestion)
            {
                StartCoroutine(StageEnd());
                return;
            }
            boardIndex++;
            CreateNextBoard();
            ActivateBoard();
        }

        IEnumerator StageEnd()
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.StageEnd());
            yield return new WaitForSeconds(0.5f);
            darumaPresenter.PlayDarumaFinishAnim();
            yield return new WaitForSeconds(1.5f);
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameEndState.complete);
        }

        /// <summary>
        /// The average reaction time is over the right boards; with none it shows "---".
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
            startQuestionTimer = false;
        }

        void SceneClear()
        {
            StopPlay();
            boardPresenter.ClearAllBoards();
            darumaPresenter.ClearDaruma();
            picturePresenter.ResetPictures();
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
