/*
 * Runs the board stack as a chain of questions. InitGame caches the presenters and records stray
 * canvas touches; PlayStart resets the state, makes the first picture pair and drops the first
 * boards. A drag, a tap or the timer reaches Answer, which scores the board and hands on to
 * QuestionEnd; a bomb reaches QuestionEnd through Explode instead. QuestionEnd closes the records,
 * steps boardIndex, adds a board on top and activates the new bottom one, until answered reaches
 * totalQuestion and StageEnd runs. The boards list shares its index with
 * boardPresenter.totalBoardList, and activeSet always trails pictureSets, whose last pair new
 * boards are built against.
 */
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
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Game time at which the bottom board became active; reaction times and input records are
        /// measured from it.
        /// </summary>
        float lastReactTime;

        // Short Cut
        SharedGameViewPresenter sharedPresenter;
        BackgroundViewPresenter backgroundPresenter;
        PictureViewPresenter picturePresenter;
        BoardViewPresenter boardPresenter;
        DarumaViewPresenter darumaPresenter;
        PlatformViewPresenter platformPresenter;
        DetectorView detector;
        /// <summary>
        /// Cached from GameGM in InitGame together with the presenters above.
        /// </summary>
        protected GameRecordModel recordModel;

        // The picture pairs in turn; a bomb moves the shown pair (activeSet) to the next one.
        List<PictureAttr[]> pictureSets;
        /// <summary>
        /// Equals the number of bombs that have exploded, which is also the index of the pair the
        /// bottom board was built against, so every board is answered under the pictures it was
        /// made for.
        /// </summary>
        int activeSet;
        /// <summary>
        /// Every board made, bombs included, in stacking order; boardId is the position here and
        /// matches boardPresenter.totalBoardList.
        /// </summary>
        List<BoardAttr> boards;
        /// <summary>
        /// Index of the bottom (active) board; also used as the question index in every record.
        /// </summary>
        int boardIndex;
        /// <summary>
        /// Counts non-bomb boards only; board creation stops when it reaches totalQuestion.
        /// </summary>
        int answerBoardsMade;
        /// <summary>
        /// Counts down by one on each CreateNextBoard call; a bomb is due at zero or below.
        /// </summary>
        int boardsToBomb;
        /// <summary>
        /// Right and wrong answers alike, bombs not; the stage ends when it reaches totalQuestion.
        /// </summary>
        int answered;
        bool darumaSpawned;
        /// <summary>
        /// Set only when a touch starts with game input open, so a drag or release of a touch begun
        /// while input was off answers nothing.
        /// </summary>
        bool isTouching;
        /// <summary>
        /// Id from CreateStartInputRecord for the current touch; drag, end and marks records are
        /// saved under it.
        /// </summary>
        int inputRecId;
        /// <summary>
        /// Sum of the reaction times of right answers only, for the average stat.
        /// </summary>
        float reactionTotal;

        protected override void QuestionTimeUp()
        {
            // A time-out answers the action none, which Answer counts as no input.
            Answer(CorrectAction.none);
        }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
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
            // A background is set up only when none exists yet, so a replay keeps the current one.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Stays off until ActivateBoard starts it for the first question.
            startQuestionTimer = false;

            AssignEvents();
        }

        void AssignEvents()
        {
            // Listeners are cleared before being added so a repeated InitGame does not stack them.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        /// <summary>
        /// The detector and the pictures make their events in their Start, so these listeners are
        /// added when the play begins.
        /// </summary>
        void AssignPlayEvents()
        {
            // Same clear-then-add as AssignEvents, since PlayStart runs again on each play.
            detector.onDetectorDown.RemoveAllListeners();
            detector.onDetectorDown.AddListener(StartTouch);
            detector.onDetectorUp.RemoveAllListeners();
            detector.onDetectorUp.AddListener(EndTouch);
            detector.onDetectorDrag.RemoveAllListeners();
            detector.onDetectorDrag.AddListener(Dragging);
            picturePresenter.onChangePicQuestion.RemoveAllListeners();
            picturePresenter.onChangePicQuestion.AddListener(PicChangeQuestion);
        }

        protected override HUDDataClass HUDData()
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
            return hudData;
        }

        protected override void QuickRecapData(PauseMenuDataClass pauseData)
        {
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
        }

        //------Game----------
        protected override IEnumerator PlayStartAnim(bool startFromStart2)
        {
            // The Start2 path plays its own animation, waits half as long and leaves the BGM as it
            // is.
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
        }

        protected override IEnumerator PlayStart()
        {
            // The game record is made and given its start time before the stage record is opened.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();

            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            AssignPlayEvents();

            // The first pair always asks for colours.
            pictureSets = new List<PictureAttr[]> { MakePictures(false) };
            activeSet = 0;
            boards = new List<BoardAttr>();
            boardIndex = 0;
            answerBoardsMade = 0;
            answered = 0;
            darumaSpawned = false;
            isTouching = false;
            reactionTotal = 0;
            // Distance to the first bomb.
            boardsToBomb = NextBombDistance();
            // The presenter gets a new list made from the pair's array.
            picturePresenter.SetupPictures(new List<PictureAttr>(pictureSets[0]), sharedPresenter.colorData.boardColors);
            picturePresenter.OpenAllPicturesAnim();

            // The first boards drop SpawnInterval apart; the bottom one is the first question.
            for (int i = 0; i < dataModel.maxShowingBoards; i++)
            {
                CreateNextBoard();
                if (i == 0)
                {
                    // Game input opens here while later boards are still dropping, so the first
                    // board can already be answered and QuestionEnd can add boards alongside this
                    // loop.
                    ActivateBoard();
                }
                yield return new WaitForSeconds(dataModel.spawnInterval);
            }
        }

        int NextBombDistance()
        {
            // Random.Range's int upper bound is exclusive, so min 3 and max 5 give 3, 4 or 5; a
            // max of 0 or less means no bomb ever comes.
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
            // After shuffling, the two arrow pictures take different entries of the pool.
            HelperFunctions.Shuffle(directions);
            // Chooses which picture asks for the board colour; the other asks for the rhombus
            // colour.
            int boardSide = Random.Range(0, 2);
            for (int i = 0; i < 2; i++)
            {
                pics[i].shapeType = arrows ? ShapeType.arrow : i == boardSide ? ShapeType.board : ShapeType.rhombus;
                pics[i].direction = arrows ? directions[i] : ArrowDirection.none;
                // Colour ids run from 0 up to the pool size minus one; arrow pictures take -1.
                pics[i].colorId = arrows ? -1 : Random.Range(0, i == boardSide ? dataModel.boardColorPool : dataModel.rhombusColorPool);
            }
            return pics;
        }

        static int PartColor(BoardAttr board, ShapeType part)
        {
            // Any part other than board reads the rhombus colour.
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
            // Bombs do not count towards totalQuestion, so no board, bomb or not, is made after
            // the last answer board.
            if (answerBoardsMade >= dataModel.totalQuestion)
            {
                return;
            }
            BoardAttr board = new BoardAttr();
            board.boardId = boards.Count;
            // The first board is never a bomb; its countdown still runs, so a distance of 1
            // reaches 0 on the first board and makes the second one (at -1) the bomb.
            if (--boardsToBomb <= 0 && answerBoardsMade > 0)
            {
                board.isBomb = true;
                board.correctAction = CorrectAction.none;
                boardsToBomb = NextBombDistance();
                // Random switch mode flips a coin, so the kind may stay the same with new
                // pictures; otherwise arrows and colours take turns.
                bool arrows = dataModel.randomSwitchMode ? Random.value < 0.5f : pictureSets[pictureSets.Count - 1][0].shapeType != ShapeType.arrow;
                // Boards made after this bomb are built against the new pair; activeSet reaches it
                // when this bomb explodes.
                pictureSets.Add(MakePictures(arrows));
            }
            else
            {
                PictureAttr[] pics = pictureSets[pictureSets.Count - 1];
                // A copy, so the removals below leave the data model's list as it is.
                List<CorrectAction> actions = new List<CorrectAction>(dataModel.totalPossibleAction);
                // Arrow pictures leave no arrow for a tap when the pool holds only their two.
                if (pics[0].shapeType == ShapeType.arrow && picturePresenter.arrowPool.Count <= 2)
                {
                    actions.Remove(CorrectAction.click);
                }
                // Bombs are left out, so a bomb does not break a run of the same action.
                List<CorrectAction> made = boards.FindAll(b => !b.isBomb).ConvertAll(b => b.correctAction);
                int repeat = dataModel.maxRepeatAnsInput;
                // With maxRepeatAnsInput 2 and the last two answer boards both left, left is
                // removed from this draw.
                if (made.Count >= repeat && made.GetRange(made.Count - repeat, repeat).TrueForAll(a => a == made[made.Count - 1]))
                {
                    actions.Remove(made[made.Count - 1]);
                }
                board.correctAction = HelperFunctions.ChooseRandomly(actions);
                // Looks are redrawn until the pictures ask for the chosen action; this relies on
                // some look giving it, which is why the tap is dropped above when the arrow pool
                // holds no third arrow.
                do
                {
                    board.boardColorId = Random.Range(0, dataModel.boardColorPool);
                    board.rhombusColorId = Random.Range(0, dataModel.rhombusColorPool);
                    board.direction = HelperFunctions.ChooseRandomly(picturePresenter.arrowPool);
                } while (ActionFor(board, pics) != board.correctAction);
                answerBoardsMade++;
            }
            // Bombs are added to the stack and shown like any board.
            boards.Add(board);
            boardPresenter.CreateBoard(board);
        }

        static CorrectAction ActionFor(BoardAttr board, PictureAttr[] pics)
        {
            bool left = MatchesPicture(board, pics[0]), right = MatchesPicture(board, pics[1]);
            // Left picture board colour 2, right rhombus colour 1: a board with board colour 2 and
            // rhombus 3 gives left, board colour 2 and rhombus 1 gives none, board 0 and rhombus 0
            // gives a tap.
            return left && right ? CorrectAction.none : left ? CorrectAction.left : right ? CorrectAction.right : CorrectAction.click;
        }

        /// <summary>
        /// The bottom board becomes the question; a bomb goes off by itself. Once every board is
        /// made and RemainBoardsToGenDaruma are left, the daruma comes down on top.
        /// </summary>
        void ActivateBoard()
        {
            // With totalQuestion 20 and RemainBoardsToGenDaruma 3, the daruma comes once all 20
            // answer boards are made and 17 are answered; darumaSpawned keeps it to one.
            if (!darumaSpawned && answerBoardsMade >= dataModel.totalQuestion && dataModel.totalQuestion - answered <= dataModel.remainBoardsToGenDaruma)
            {
                darumaSpawned = true;
                darumaPresenter.SpawnDaruma(boardPresenter.boardParent, boardPresenter.createPos);
            }
            // The data and the view of a board share boardIndex.
            BoardAttr board = boards[boardIndex];
            PictureAttr[] pics = pictureSets[activeSet];
            BoardView view = boardPresenter.totalBoardList[boardIndex];
            view.RemoveShade();

            float now = GameGM.instance.GetUnscaledGameTime();
            BoardAttrRecord boardRecord = new BoardAttrRecord();
            boardRecord.board_index = board.boardId;
            // A bomb's colours are recorded as null; its direction is recorded as it is.
            boardRecord.board_color_index = board.isBomb ? (int?)null : board.boardColorId;
            boardRecord.rhombus_color_index = board.isBomb ? (int?)null : board.rhombusColorId;
            boardRecord.arrow_direction = board.direction.ToString();
            boardRecord.is_bomb = board.isBomb;
            // The question record is created, then given its info, then its detail record with
            // both pictures.
            recordModel.CreateStartQuestionData(dataModel.currentStage, boardIndex);
            recordModel.SaveStartQuestionInfo(dataModel.currentStage, boardIndex, now, answered, board.correctAction.ToString());
            recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, boardIndex, now, boardRecord, board.isBomb, ChoiceRecord(pics[0]), ChoiceRecord(pics[1]));
            // InvalidInputReceive files stray touches under this question.
            dataModel.currentQuestion = boardIndex;
            lastReactTime = now;

            if (board.isBomb)
            {
                // A bomb gets no timer and opens no input.
                StartCoroutine(Explode(view));
            }
            else
            {
                StartQuestionTimer(dataModel.questionTime);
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
            // Raised before ChangePictures, so any PicChangeQuestion call from here on reads the
            // next pair.
            activeSet++;
            picturePresenter.ChangePictures();
            yield return new WaitForSeconds(1f);
            // A null choice and result close the bomb's records without counting an answer.
            QuestionEnd(null, null);
        }

        /// <summary>
        /// A changing picture takes its new look from the pair now shown.
        /// </summary>
        void PicChangeQuestion(PictureView pic)
        {
            // Position 0 is the left picture and 1 the right, as in pictureSets.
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
                // The reaction time in the record is measured from the board's activation; the
                // press point is turned into world space.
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
                // Only sideways distance counts; vertical movement is ignored.
                if (Mathf.Abs(end.x - start.x) >= dataModel.validDragDistance)
                {
                    // EndTouch clears isTouching first, so later drag events and the release
                    // answer nothing more; the true flag keeps it from answering a tap.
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
            // Input and timer are shut before anything else, so a second event cannot answer the
            // same board.
            DisableInput(InputGroupType.game);
            startQuestionTimer = false;
            BoardAttr board = boards[boardIndex];
            BoardView view = boardPresenter.totalBoardList[boardIndex];
            bool isCorrect = action == board.correctAction;
            float reaction = GameGM.instance.GetUnscaledGameTime() - lastReactTime;
            // A time-out has no input record to close.
            if (action != CorrectAction.none)
            {
                recordModel.CreateEndInputRecord(inputRecId, action.ToString(), isCorrect);
            }
            // ScoreCalculation updates the combo, so the combo read below already includes this
            // answer: the third right in a row gives combo 3, plays the combo animation and passes
            // 2 to AnswerCorrect.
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
            // The HUD counter moves on right and wrong answers alike.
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
            // With comboBaseBonus 20, comboPlusBonus 10 and maxComboCount 5: the 1st right in a
            // row adds 0, the 2nd 20, the 3rd 30, the 5th 50, and the 7th still 50 since combo - 2
            // is clamped to 3.
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2);
            // The limit takes the combo bonus as if the run went on, even when this answer is
            // wrong.
            int limit = dataModel.baseScore + comboBonus + ReactBonus(dataModel.minReactTime);
            int marks = isCorrect ? dataModel.baseScore + comboBonus + ReactBonus(reaction) : 0;
            // A wrong answer or a time-out resets the combo to 0.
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
            // Marks are saved on the input record only when there was a touch.
            if (hasInput)
            {
                recordModel.SaveInputMarks(inputRecId, marks, dataModel.currentScore, limit);
            }
        }

        int ReactBonus(float reaction)
        {
            // With min 0.5, max 3, reactGap 0.5 and reactGapBonus 10, t = 1.2 gives floor(1.8 /
            // 0.5) = 3, so 30; 3 s or more gives 0 and 0.5 s or less gives 50.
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
            // Records close in this order: result, detail result, detail end, question end.
            recordModel.SaveQuestionResult(dataModel.currentStage, boardIndex, playerChoice, isCorrect);
            recordModel.SaveQuestionDetailResult(dataModel.currentStage, boardIndex, isCorrect);
            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, boardIndex, now);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, boardIndex, now);
            // Also checked after a bomb; once the last answer is in, no board is added or
            // activated.
            if (answered >= dataModel.totalQuestion)
            {
                StartCoroutine(StageEnd());
                return;
            }
            // The next board up becomes the bottom one, and a new board is put on top.
            boardIndex++;
            CreateNextBoard();
            ActivateBoard();
        }

        IEnumerator StageEnd()
        {
            // Both input groups are shut before the base stage end runs.
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.StageEnd());
            yield return new WaitForSeconds(0.5f);
            darumaPresenter.PlayDarumaFinishAnim();
            yield return new WaitForSeconds(1.5f);
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameEndState.complete);
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // The average is over right answers only; with none it is 0, and StatContents shows it
            // as "---".
            float average = dataModel.correctQuestion > 0 ? reactionTotal / dataModel.correctQuestion : 0;
            // Stat slots are fixed: right answers, highest combo, average reaction time to two
            // decimals.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = average.ToString("0.00");
            recordModel.SaveStats(dataModel.stats);
        }

        /// <summary>
        /// No right answer leaves the reaction time empty.
        /// </summary>
        protected override string[] StatContents()
        {
            string[] contents = base.StatContents();
            if (dataModel.correctQuestion == 0)
            {
                contents[2] = "---";
            }
            return contents;
        }

        protected override void StopPlay()
        {
            // Only the question timer is stopped.
            startQuestionTimer = false;
        }

        protected override void SceneClear()
        {
            StopPlay();
            // Boards, daruma and pictures are cleared so the next PlayStart rebuilds them.
            boardPresenter.ClearAllBoards();
            darumaPresenter.ClearDaruma();
            picturePresenter.ResetPictures();
        }

        protected override void PlayEndAnim(int starNum)
        {
            backgroundPresenter.PlayEndAnim();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // Canvas touches are logged as invalid input under the current question.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause----------
        protected override void OnPause()
        {
            backgroundPresenter.PlayPauseAnim();
        }

        protected override void ResumePlay()
        {
            backgroundPresenter.PlayResumeAnim();
        }

        protected override void ShowPauseMenu(HUDDataClass hudData, PauseMenuDataClass pauseData)
        {
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }

        protected override void PauseMenuResumeGame()
        {
            GameGM.instance.PauseMenuResumeGame();
        }
    }
}
