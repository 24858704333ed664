/*
 * Replays a recorded game frame by frame, with no live input. Init loads the record, flattens its
 * stages into one question list and builds per-question lists of start time, started flag and
 * ready flag in that same order. GameStart ends with the 3-2-1 countdown, and its handler turns on
 * gameStarted and sets up the first board. After that, Update drives ReplayActions, which uses the
 * input cursor fields and those lists to choose each step. QuestionSetup, ShowAnswer and ReplayEnd
 * then drive the board, picture, daruma and HUD presenters that SetupShortCut caches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PelraVio;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;
        private SharedGameViewPresenter sharedPresenter;
        private PictureViewPresenter picturePresenter;
        private BoardViewPresenter boardPresenter;
        private DarumaViewPresenter darumaPresenter;
        private GameDataModel dataModel;

        /// <summary>
        /// gameStarted stays false until the countdown ends, and finishAllRecord becomes true once
        /// the end is scheduled; while either blocks, ReplayActions returns at once.
        /// </summary>
        private bool gameStarted;
        private bool finishAllRecord;

        private GameRecord record;
        /// <summary>
        /// These three lists run parallel to questions: entry i of each belongs to questions[i],
        /// because Init fills them in the same stage-then-question order that SelectMany uses.
        /// </summary>
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;

        /// <summary>
        /// Cursor into the replay input: inputDetailNum picks the input record and
        /// inputActionDetailNum picks the touch within its action_detail; the touch index goes back
        /// to 0 whenever the record advances.
        /// </summary>
        private int inputDetailNum;
        private int inputActionDetailNum;
        private List<Vector2> finalStep = new List<Vector2>();
        // The boards (one a question, bombs among them), how many are stacked, and the pictures a
        // bomb changes to.
        private List<GameQuestionRecord> questions;
        private int createdBoards;
        private bool darumaSpawned;
        private List<PictureAttr> nextPictures;


        private void Start()
        {
            // ReplayActions does nothing until the countdown handler in GameStart sets
            // gameStarted.
            this.gameStarted = false;
            this.finishAllRecord = false;
        }

        private void Update()
        {
            base.Update();
            this.ReplayActions();
        }

        /// <summary>
        /// Each frame: the next touch of the next recorded input once its board is the question
        /// and its time has come (the answer with its last touch); else the next board at its
        /// recorded start, once the one before it shows; else, with all played, the end at the
        /// last board's end.
        /// </summary>
        private void ReplayActions()
        {
            if (!this.gameStarted || this.finishAllRecord)
            {
                return;
            }
            // The same unscaled clock is stored as gameStartTime when play begins, so it is
            // compared here against recorded times.
            float time = GameGM.instance.GetUnscaledGameTime();
            GameInputRecord input = this.record.inputRecords.ElementAtOrDefault(this.inputDetailNum);
            // -1 when every input has been replayed or no question matches the input's stage and
            // question indexes.
            int inputQuestion = input == null ? -1 : this.questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            GameQuestionRecord last = this.questions[this.questions.Count - 1];
            // The null-conditional skips the whole chain when no input is left, so the touch time
            // passed is null and not an exception.
            switch (ReplayStepDue(time, inputQuestion, input?.action_detail[this.inputActionDetailNum].t, this.questionStartTimeList, this.questionStartedList, this.questionReadyList))
            {
                case ReplayStep.Input:
                    // The pre-increment counts this touch; on the last one (for example the 3rd of
                    // 3 touches, index 2 to 3) the input is complete and the cursor moves to the
                    // next record.
                    if (++this.inputActionDetailNum == input.action_detail.Count)
                    {
                        // A release after the time ran out answers nothing.
                        if (input.action != null)
                        {
                            this.ShowAnswer(this.questions[inputQuestion]);
                        }
                        this.inputDetailNum++;
                        this.inputActionDetailNum = 0;
                    }
                    break;
                case ReplayStep.Question:
                    this.StartCoroutine(this.QuestionSetup());
                    break;
                // If the end is due by ReplayStepDue but the clock has not reached the last
                // board's end time (or the record's, when that is null), nothing happens and the
                // next frame checks again; finishAllRecord is set before the coroutine starts so
                // it is scheduled only once.
                case ReplayStep.End when time >= (last.end_time ?? this.record.end_time):
                    this.finishAllRecord = true;
                    this.StartCoroutine(this.ReplayEnd(last));
                    break;
            }
        }

        /// <summary>
        /// The board's answer as recorded (the player's action, or none when the time ran out),
        /// with the game's feedback, the score it left and the question counter.
        /// </summary>
        private void ShowAnswer(GameQuestionRecord question)
        {
            // The board is found by the question's own question_index, and Enum.Parse throws if
            // player_ans is not a CorrectAction name.
            BoardView view = this.boardPresenter.totalBoardList[question.question_index.Value];
            CorrectAction action = (CorrectAction)System.Enum.Parse(typeof(CorrectAction), question.player_ans);
            // The combo counts consecutive correct answers and resets to 0 on a wrong one:
            // correct, correct, wrong, correct gives 1, 2, 0, 1.
            dataModel.combo = question.is_correct == true ? dataModel.combo + 1 : 0;
            if (question.is_correct == true)
            {
                // Only the second and later correct answers in a row get the combo animation; the
                // first gets the plain one, and the UI receives combo - 1 (0 for the first).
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
            // The HUD shows the recorded cumulative score rather than recomputing it, and the
            // question counter is the recorded 0-based answer index plus one.
            GameGM.instance.commonUI.hud.SetGameScore(question.marks_cumulative.Value);
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(question.player_ans_index.Value + 1);
        }

        /// <summary>
        /// A board whose time ran out; after the last one, the daruma's finish (a game that ended
        /// idle has none), then the end.
        /// </summary>
        private IEnumerator ReplayEnd(GameQuestionRecord last)
        {
            this.TimeUp(last);
            // Only an active record plays the daruma finish, with 0.5 s before it and 1.5 s for
            // it; an idle one goes straight to the end popup with the idleOvertime state.
            if (this.record.active == true)
            {
                yield return new WaitForSeconds(0.5f);
                this.darumaPresenter.PlayDarumaFinishAnim();
                yield return new WaitForSeconds(1.5f);
            }
            GameGM.instance.StopGameTimer();
            // The final score comes from the record's total marks, not from the last question's
            // cumulative marks.
            GameGM.instance.commonUI.hud.SetGameScore(this.record.marks.Value);
            GameGM.instance.commonUI.CallGameEndStatePopup(this.record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        private void TimeUp(GameQuestionRecord question)
        {
            // A recorded answer of none means the board's time ran out; a board the player
            // answered already showed its result when its last touch replayed.
            if (question.player_ans == CorrectAction.none.ToString())
            {
                this.ShowAnswer(question);
            }
        }

        /// <summary>
        /// The next recorded board on top of the stack.
        /// </summary>
        private void CreateNextBoard()
        {
            if (this.createdBoards < this.questions.Count)
            {
                GameQuestionRecord question = this.questions[this.createdBoards];
                BoardAttrRecord board = question.questionDetailRecords[0].board_attr;
                BoardAttr attr = new BoardAttr();
                // The post-increment gives boards ids 0, 1, 2, … in question order and advances
                // the count used to pick the next question.
                attr.boardId = this.createdBoards++;
                attr.isBomb = board.is_bomb == true;
                // A missing colour index becomes -1; the arrow direction and correct answer must
                // be enum names, or Enum.Parse throws.
                attr.boardColorId = board.board_color_index ?? -1;
                attr.rhombusColorId = board.rhombus_color_index ?? -1;
                attr.direction = (ArrowDirection)System.Enum.Parse(typeof(ArrowDirection), board.arrow_direction);
                attr.correctAction = (CorrectAction)System.Enum.Parse(typeof(CorrectAction), question.correct_ans);
                this.boardPresenter.CreateBoard(attr);
            }
        }

        private IEnumerator DropFirstBoards()
        {
            // Drops maxShowingBoards boards spaced by spawnInterval; if there are fewer questions,
            // CreateNextBoard makes nothing past the last one but the loop still waits.
            for (int i = 0; i < this.dataModel.maxShowingBoards; i++)
            {
                this.CreateNextBoard();
                yield return new WaitForSeconds(this.dataModel.spawnInterval);
            }
        }

        /// <summary>
        /// The two pictures a board was asked under (a colour picture keeps its colour index, an
        /// arrow picture names its direction).
        /// </summary>
        private List<PictureAttr> Pictures(GameQuestionRecord question)
        {
            GameQuestionDetailRecord detail = question.questionDetailRecords[0];
            return new List<ChoiceAttrRecord> { detail.left_choice_attr, detail.right_choice_attr }.ConvertAll(choice =>
            {
                PictureAttr pic = new PictureAttr();
                // A null colour index marks an arrow picture, whose choice_type is parsed as an
                // ArrowDirection with colour -1; otherwise choice_type is parsed as a ShapeType
                // and the direction is none.
                pic.shapeType = choice.color_index == null ? ShapeType.arrow : (ShapeType)System.Enum.Parse(typeof(ShapeType), choice.choice_type);
                pic.direction = choice.color_index == null ? (ArrowDirection)System.Enum.Parse(typeof(ArrowDirection), choice.choice_type) : ArrowDirection.none;
                pic.colorId = choice.color_index ?? -1;
                return pic;
            });
        }

        /// <summary>
        /// A changing picture takes its new look from the board after the bomb.
        /// </summary>
        private void PicChangeQuestion(PictureView pic)
        {
            // Pictures keep their list position, so the view's index selects the matching entry of
            // nextPictures, which Pictures built in left-then-right order.
            int index = this.picturePresenter.pictureViewList.IndexOf(pic);
            this.picturePresenter.SetupSinglePicture(index, this.nextPictures[index], this.sharedPresenter.colorData.boardColors);
        }

        public IEnumerator Init(List<GameObject> background)
        {
            // Presenters are initialised in order after the base init; the board presenter takes
            // the colour data of the shared presenter, which is initialised just before it.
            yield return StartCoroutine(base.Init());

            this.SetupShortCut();

            this.backgroundPresenter.Init();
            this.sharedPresenter.Init();
            this.picturePresenter.Init(this.dataModel.totalPossibleDirection, this.dataModel.arrowPool);
            this.boardPresenter.Init(this.sharedPresenter.colorData);
            this.darumaPresenter.Init();

            // A background is set up only when none is current, so one already showing is kept.
            if (!this.backgroundPresenter.GetCurrentBackground())
            {
                this.backgroundPresenter.SetupBackground(background);
            }

            // When the record model is empty, the record kept from before is used.
            if (GameGM.instance.gameRecordModel.record != null)
            {
                this.record = GameGM.instance.gameRecordModel.record;
            }

            this.questionStartTimeList = new List<float>();
            this.questionStartedList = new List<bool>() ;
            this.questionReadyList = new List<bool>();

            // start_time.Value throws if any question lacks a start time.
            for (var i = 0; i < this.record.stageRecords.Count; i++) {
                for (var j = 0; j < this.record.stageRecords[i].questionRecords.Count; j++) {
                    this.questionStartTimeList.Add( this.record.stageRecords[i].questionRecords[j].start_time.Value);
                    this.questionStartedList.Add(false);
                    this.questionReadyList.Add(false);
                }
            }

            // Flattened in the same order as the lists above, so a single index k addresses a
            // question and its three flags.
            this.questions = this.record.stageRecords.SelectMany(s => s.questionRecords).ToList();

            Debug.Log("Record = " + JsonHandler.Serialize(this.record));
            this.SetupCommonUI();

            if (this.onEngineReady != null)
            {
                // Listeners are told the engine is ready only after the record, lists and common
                // UI are all set.
                this.onEngineReady.Invoke();
            }
        }

        private void SetupShortCut()
        {
            this.backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            this.sharedPresenter = GameGM.instance.sharedViewPresenter;
            this.picturePresenter = GameGM.instance.pictureViewPresenter;
            this.boardPresenter = GameGM.instance.boardViewPresenter;
            this.darumaPresenter = GameGM.instance.darumaViewPresenter;
            this.dataModel = GameGM.instance.gameDataModel;
        }

        /// <summary>
        /// No live input: the detector's touches are wired to nothing. The pictures' change is
        /// shown; their events exist from their Start, so this runs when the play begins.
        /// </summary>
        void AssignViewEvents()
        {
            this.picturePresenter.onChangePicQuestion.RemoveAllListeners();
            this.picturePresenter.onChangePicQuestion.AddListener(this.PicChangeQuestion);
        }

        void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.currentQuestion = 0;
            hudData.questionTimer = 0;
            hudData.currentScore = 0;
            hudData.currentScoreBonus = 0;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
            pauseMenuData.chineseName = dataModel.gameChineseName;
            pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // Quick-recap drag and pause-button listeners are cleared before the UI is set up, so
            // none from before still respond.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The start2 path plays its own animation with a shorter 0.5 s wait and does not start
            // the BGM; the normal path starts the BGM and waits 1 s.
            if (startFromStart2)
            {
                this.backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(this.backgroundPresenter.bgm);

                this.backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }
            yield return StartCoroutine(this.ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();

            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            // Earlier countdown listeners are removed first, so only this one starts the timer,
            // records the start time and opens the first board.
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => {
                GameGM.instance.StartGameTimer();
                // From here on, Update's ReplayActions begins stepping through the record.
                this.gameStarted = true;

                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();

                this.StartCoroutine(this.QuestionSetup(true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // The popup's end event sets this local flag, and the coroutine waits for it and then
            // 0.5 s more.
            bool isEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => {
                isEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(this.dataModel.targetScore, type);

            yield return new WaitUntil(() => isEnd);

            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// The next recorded board becomes the question: at the stage's start the recorded
        /// pictures open and the first boards drop; later the board before, if its time ran out,
        /// shows so, and one more board drops on the stack. The daruma comes down on the last
        /// boards; a bomb goes off and changes the pictures to those of the board after it.
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // k is the first question not yet started; marking it before any yield means the next
            // call picks k + 1, even while this one is still waiting.
            int k = this.questionStartedList.IndexOf(false);
            this.questionStartedList[k] = true;
            GameQuestionRecord question = this.questions[k];
            if (stageUpdate)
            {
                this.AssignViewEvents();
                this.picturePresenter.SetupPictures(this.Pictures(question), this.sharedPresenter.colorData.boardColors);
                this.picturePresenter.OpenAllPicturesAnim();
                this.StartCoroutine(this.DropFirstBoards());
            }
            else
            {
                // After a bomb, once the pictures have changed.
                yield return new WaitUntil(() => this.nextPictures == null || this.picturePresenter.pictureViewList.Select(p => p.attr).SequenceEqual(this.nextPictures));
                // The board before this one shows its time-out result only now, after any picture
                // change, and the stack then gets one more board.
                this.TimeUp(this.questions[k - 1]);
                this.CreateNextBoard();
            }
            // The daruma spawns once, after every board is created and when few enough questions
            // remain: with 20 questions and a threshold of 3, answer index 17 gives 3 ≤ 3, so it
            // spawns; a null answer index makes the comparison false.
            if (!this.darumaSpawned && this.createdBoards == this.questions.Count && this.dataModel.totalQuestion - question.player_ans_index <= this.dataModel.remainBoardsToGenDaruma)
            {
                this.darumaSpawned = true;
                this.darumaPresenter.SpawnDaruma(this.boardPresenter.boardParent, this.boardPresenter.createPos);
            }
            BoardView view = this.boardPresenter.totalBoardList[k];
            view.RemoveShade();
            // A bomb board reads the pictures of the next question, so a bomb needs a question
            // after it; ChangePictures later calls PicChangeQuestion for each changing picture.
            if (question.questionDetailRecords[0].is_bomb == true)
            {
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.boom);
                view.PlayBombAnim();
                // nextPictures stays set after the change, so later waits pass while the pictures
                // still match it and hold again after the next bomb.
                this.nextPictures = this.Pictures(this.questions[k + 1]);
                this.picturePresenter.ChangePictures();
            }
            // The ready flag is set last, after the board, daruma and bomb setup; it goes in the
            // list passed to ReplayStepDue.
            this.questionReadyList[k] = true;
            yield break;
        }
    }
}
