/*
 * Plays a recorded ice-block arithmetic session back on its recorded clock instead of taking live
 * input. Init loads the record, flattens its questions and dropped blocks, and clears the live
 * tap, reset and deadline handlers. GameStart runs the intro and countdown, then sets gameStarted.
 * After that, each Update compares the unscaled game time with the record to drop blocks, replay
 * taps, open questions and end questions. The per-question lists and counters are shared state, so
 * index k must mean the same question in QuestionSetup, PlayInput and QuestionEnd.
 */
using DG.Tweening;
using Facebook.Unity;
using PelraVio;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace e002_ice
{
    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;
        private IceViewPresenter icePresenter;
        private QuestionTagViewPresenter questionPresenter;
        private GameDataModel dataModel;

        /// <summary>
        /// Both flags gate ReplayActions: it idles until the countdown ends and stops for good once
        /// ReplayEnd is scheduled.
        /// </summary>
        private bool gameStarted;
        private bool finishAllRecord;
        private GameRecord record;
        private List<Vector2> finalStep = new List<Vector2>();
        /// <summary>
        /// Parallel lists with one entry per question, in the flattened stage-then-question order
        /// that ReplayActions and QuestionSetup also use.
        /// </summary>
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;

        /// <summary>
        /// Position of the next input record to replay; inputActionDetailNum picks which
        /// action_detail entry gives its time.
        /// </summary>
        private int inputDetailNum;
        private int inputActionDetailNum;

        // The blocks in the order they dropped (how many have), the ones tapped, the streak.
        private List<GameStageDetailRecord> ice;
        /// <summary>
        /// Only ever grows, so a block is created once even though both ReplayActions and
        /// QuestionSetup call ShowIce.
        /// </summary>
        private int iceShown;
        private List<IceView> selected = new List<IceView>();
        private int combo;

        private void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        // Update is called once per frame
        void Update()
        {
            base.Update();
            ReplayActions();
        }

        /// <summary>
        /// Replay player action
        /// </summary>
        private void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            // The same question list is rebuilt each frame, so an index into it matches the index
            // into the three per-question lists.
            float time = GameGM.instance.GetUnscaledGameTime();
            ShowIce(time);
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            // With no input left, inputQuestion is -1 and the time passed on is null.
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            // Whichever step ReplayStepDue returns is the only step taken this frame.
            switch (ReplayStepDue(time, inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList))
            {
                case ReplayStep.Input:
                    PlayInput(input, questions[inputQuestion], inputQuestion);
                    inputDetailNum++;
                    break;
                case ReplayStep.Question:
                    int next = questionStartedList.IndexOf(false);
                    // The stage flag is true when the next question belongs to a different stage
                    // than the one before it.
                    StartCoroutine(QuestionSetup(questions[next].stage_index != questions[next - 1].stage_index));
                    break;
                // The replay ends only after every recorded block has dropped; until then the End
                // case does nothing and is checked again next frame.
                case ReplayStep.End when iceShown == ice.Count:
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd());
                    break;
            }
        }

        /// <summary>
        /// The blocks dropped by then fall into their columns, with their digits and bombs.
        /// </summary>
        private void ShowIce(float time)
        {
            // Drops every block whose start_time has passed, in record order, so several blocks
            // can appear in one frame after a long gap.
            for (; iceShown < ice.Count && time >= ice[iceShown].start_time; iceShown++)
            {
                IceAttrRecord attr = ice[iceShown].ice_attr;
                // The value must parse as an integer or int.Parse throws; a null is_bomb counts as
                // no bomb.
                icePresenter.CreateCube(attr.column_index.Value, int.Parse(attr.value), attr.is_bomb == true, attr.ice_index.Value);
            }
        }

        /// <summary>
        /// A right answer breaks the blocks recorded as gone by its end: those tapped, a bomb with
        /// its smoke, and those beside a bomb.
        /// </summary>
        private void BreakIce(GameQuestionRecord question)
        {
            // A block breaks if its record's end_time is at or before the question's end; views
            // are looked up in ice by their index.
            List<IceView> broken = icePresenter.listOfIce.SelectMany(c => c).Where(iv => ice[iv.index].end_time <= question.end_time).ToList();
            // Smoke and sound play only for bombs whose is_bombed is explicitly false; null or
            // true get neither.
            foreach (IceView iv in broken.Where(iv => iv.bomb && ice[iv.index].is_bombed == false))
            {
                icePresenter.SmokeAnimationForBomb(iv);
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.boom);
            }
            icePresenter.DeleteIceFromList(broken);
        }

        /// <summary>
        /// A recorded tap: the cross empties the answer box; a block adds its digit, and a full
        /// box ends the question as the record says.
        /// </summary>
        private void PlayInput(GameInputRecord input, GameQuestionRecord question, int k)
        {
            // The reset action is matched against the enum member's name as a string.
            if (input.action == InputActions.reset.ToString())
            {
                selected.ForEach(iv => iv.Unhighlight());
                selected = new List<IceView>();
                questionPresenter.SetAnswerText(string.Empty);
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);
                return;
            }
            // First throws if no block on the field has an index equal to the recorded element.
            IceView tapped = icePresenter.listOfIce.SelectMany(c => c).First(iv => iv.index.ToString() == input.element);
            selected.Add(tapped);
            tapped.Highlight();
            questionPresenter.SetAnswerText(input.number_in_answerbox);
            // A null is_correct marks a tap made while the answer was still being built; any value
            // ends the question, which is scored from the question's own record.
            if (input.is_correct == null)
            {
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);
            }
            else
            {
                QuestionEnd(question, k);
            }
        }

        /// <summary>
        /// The question ends as recorded: a right answer breaks its blocks, else the field shakes;
        /// the score it left.
        /// </summary>
        private void QuestionEnd(GameQuestionRecord question, int k)
        {
            // Streak example: correct, correct, wrong gives combo 1, 2, 0, so AnswerCorrect
            // receives 0 and then 1.
            combo = question.is_correct == true ? combo + 1 : 0;
            if (question.is_correct == true)
            {
                GameGM.instance.commonUI.AnswerCorrect(combo - 1, true);
                BreakIce(question);
            }
            else
            {
                GameGM.instance.commonUI.AnswerWrong(true);
                StartCoroutine(backgroundPresenter.Shake());
                selected.ForEach(iv => iv.Unhighlight());
            }
            selected = new List<IceView>();
            // k is zero-based, so the HUD shows k + 1; the score comes from the recorded running
            // total.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
            GameGM.instance.commonUI.hud.SetGameScore(question.marks_cumulative.Value);
            questionPresenter.SetAnswerText(string.Empty);
            questionPresenter.SetQuestionText(string.Empty);
        }

        /// <summary>
        /// Ends an unanswered question once the clock reaches its recorded end_time.
        /// </summary>
        private IEnumerator TimeUp(GameQuestionRecord question, int k)
        {
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= question.end_time);
            QuestionEnd(question, k);
        }

        /// <summary>
        /// At the recorded end (all questions, or the ice at the deadline): the end state with the
        /// recorded score.
        /// </summary>
        private IEnumerator ReplayEnd()
        {
            // Waits for the recorded end time and not for the last event, so the replay lasts as
            // long as the original session.
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= record.end_time);
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);
            // Only an active value of true counts as complete; false or null shows the
            // idle-overtime state.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// Init game engine
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            // The shortcuts must be cached before any presenter is used below.
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();
            questionPresenter.Init();
            icePresenter.Init();
            icePresenter.CreateColumn(dataModel.columnAmt);

            if(!backgroundPresenter.GetCurrentBackground()) backgroundPresenter.SetupBackground(background);

            // A record held by the record model replaces the field; otherwise the field keeps its
            // earlier value.
            if (GameGM.instance.gameRecordModel.record != null) record = GameGM.instance.gameRecordModel.record;

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord gameQuestionRecord in record.stageRecords[i].questionRecords)
                {
                    // start_time.Value throws if a question has no recorded start.
                    questionStartTimeList.Add(gameQuestionRecord.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            // Blocks from all stages are flattened in the same order, so positions in ice follow
            // the record.
            ice = record.stageRecords.SelectMany(s => s.stageDetailRecords).ToList();

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();

            // Subscribers are told only after the record, lists and UI are all ready.
            if (this.onEngineReady != null)
                this.onEngineReady.Invoke();
        }

        void SetupShortCut()
        {
            // Reads the presenters and data model from the shared GameGM instance.
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            icePresenter = GameGM.instance.iceViewPresenter;
            questionPresenter = GameGM.instance.questionViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on a block or the cross answers nothing, and the replay's ice at the
        // deadline ends nothing (the recorded end does).
        void AssignViewEvents()
        {
            icePresenter.onIceClickedListener.RemoveAllListeners();
            questionPresenter.onResetListener.RemoveAllListeners();
            backgroundPresenter.onDeadlineTriggered.RemoveAllListeners();
        }

        void SetupCommonUI()
        {
            // The HUD starts at question 0 with no score; the replay fills both in as questions
            // end.
            HUDDataClass hudDataClass = new HUDDataClass();
            hudDataClass.hudType = HUDTypeName.Type2;
            hudDataClass.hudIcon = dataModel.hudIcon;
            hudDataClass.totalQuestion = dataModel.totalQuestion;
            hudDataClass.currentQuestion = 0;
            hudDataClass.questionTimer = 0f;
            hudDataClass.currentScore = 0;
            hudDataClass.currentScoreBonus = 0;
            hudDataClass.firstStarScore = dataModel.oneStarScore;
            hudDataClass.secondStarScore = dataModel.twoStarScore;
            hudDataClass.thirdStarScore = dataModel.threeStarScore;
            hudDataClass.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseMenuDataClass = new PauseMenuDataClass();
            pauseMenuDataClass.chineseName = dataModel.gameChineseName;
            pauseMenuDataClass.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuDataClass.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // Quick recap drag and pause click listeners are removed before the common UI is set
            // up.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudDataClass, pauseMenuDataClass);
        }

        /// <summary>
        /// Start game and set up readygo
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());
            // The second start animation skips the music and waits 0.5 s instead of 1 s.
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
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            GameGM.instance.commonUI.Show321();
            // Clearing first keeps handlers from stacking if GameStart runs more than once.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                // Setting gameStarted lets ReplayActions run from the next frame; the first
                // question is opened here, not by ReplayActions.
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool targetEnd = false;
            // The listener is attached before the popup is shown, so its end event cannot be
            // missed.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                targetEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => targetEnd);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Shows the next recorded question: the field as it was then, its formula, an empty answer
        /// box; a question left unanswered ends at its recorded time-up.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // Takes the first question not yet started and marks it at once, so ReplayActions does
            // not pick it again.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            // Drops blocks that are already due, so the field matches the moment the question
            // appeared.
            ShowIce(GameGM.instance.GetUnscaledGameTime());
            selected = new List<IceView>();
            questionPresenter.SetQuestionText(question.questionDetailRecords[0].question);
            questionPresenter.SetAnswerText(string.Empty);
            questionReadyList[k] = true;
            // A question recorded as wrong that has no finishing tap timed out, so it ends at its
            // recorded end_time; an is_correct of null does not take this branch.
            if (question.is_correct == false && !record.inputRecords.Exists(i => i.stage_index == question.stage_index && i.question_index == question.question_index && i.is_correct != null))
            {
                yield return StartCoroutine(TimeUp(question, k));
            }
        }
    }
}
