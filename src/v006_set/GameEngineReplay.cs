/*
 * Replays a recorded session of the mushroom set game as a timed show, with no live input. Init
 * loads the record and builds three per-question lists; GameStart runs the intro and countdown,
 * then starts the timer and the first question. From then on, each frame ReplayActions picks one
 * step: play the next recorded tap, show the next question, or end the replay. The field, the
 * picks and the combo streak are shared state between the tap, question and time-up steps.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelraVio;

namespace v006_set
{
    public class GameEngineReplay : GameEngineBase
    {
        BackgroundViewPresenter backgroundPresenter;
        MushroomViewPresenter mushroomPresenter;
        GameDataModel dataModel;


        bool gameStarted;

        /// <summary>
        /// Set once the end step is chosen, so ReplayActions never starts ReplayEnd twice.
        /// </summary>
        bool finishAllRecord;
        /// <summary>
        /// The session being replayed; Init takes it from the game record model.
        /// </summary>
        GameRecord record;
        /// <summary>
        /// One entry per question, in stage-then-question order: the recorded start time, whether
        /// it has been started, and whether its field is grown.
        /// </summary>
        List<float> questionStartTimeList;
        List<bool> questionStartedList, questionReadyList;

        List<Vector2> finalStep = new List<Vector2>();

        /// <summary>
        /// Index of the next entry in record.inputRecords; it moves on after each played tap.
        /// </summary>
        int inputDetailNum;
        /// <summary>
        /// Index into the current input's action_detail; the t of that entry is passed as the tap's
        /// due time.
        /// </summary>
        int inputActionDetailNum;

        // The mushrooms grown so far in the stage, the ones picked, and the streak of sets.
        int mushroomsGrown;
        List<MushroomView> selected = new List<MushroomView>();
        int combo;

        private void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update()
        {
            // The base update runs first, then one replay step at most.
            base.Update();
            ReplayActions();
        }

        #region Replay

        /// <summary>
        /// Each frame: the next recorded input once its question shows and its time has come; else
        /// the next question at its recorded start, once the one before it shows; else, with all
        /// played, the end.
        /// </summary>
        private void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
                return;
            // Flattened in the same order Init used to build the per-question lists, so an index
            // here matches an index there.
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            // Gives -1 when every input has been played, so ReplayStepDue can tell that no tap is
            // left.
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            switch (ReplayStepDue(GameGM.instance.GetUnscaledGameTime(), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList))
            {
                case ReplayStep.Input:
                    PlayInput(input, questions[inputQuestion], inputQuestion);
                    inputDetailNum++;
                    break;
                case ReplayStep.Question:
                    // Question 0 is marked started by the countdown handler before gameStarted can
                    // let this run, so next is at least 1 here and next - 1 is valid.
                    int next = questionStartedList.IndexOf(false);
                    // A change of stage_index from the previous question resets the growth cursor,
                    // so the new stage's field is grown from its first detail.
                    StartCoroutine(QuestionSetup(questions[next].stage_index != questions[next - 1].stage_index));
                    break;
                case ReplayStep.End:
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd());
                    break;
            }
        }

        /// <summary>
        /// A recorded tap: the mushroom is picked or put back; a third pick is judged as the record
        /// says, a set with the recorded score.
        /// </summary>
        void PlayInput(GameInputRecord input, GameQuestionRecord question, int k)
        {
            // Matches the recorded element against the mushroom index written as a string.
            MushroomView mv = mushroomPresenter.listOfMushroom.Find(m => m.attr.mushroomIndex.ToString() == input.element);
            // A mushroom already picked is put back; any other is added to the picks.
            if (selected.Remove(mv))
            {
                mv.IdleAnim();
            }
            else
            {
                selected.Add(mv);
                mv.SelectAnim();
            }
            // A null is_correct means the tap was only a pick or put-back, with no third pick to
            // judge.
            if (input.is_correct == null)
            {
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);
            }
            else if (input.is_correct == true)
            {
                // The streak grows with each set in a row: the first set makes combo 1, so
                // AnswerCorrect gets 0 and the picks play CorrectAnim; a second set in a row makes
                // combo 2 and the picks play ComboAnim.
                combo++;
                GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
                GameGM.instance.commonUI.hud.SetGameScore(question.marks_cumulative.Value);
                GameGM.instance.commonUI.AnswerCorrect(combo - 1, true);
                selected.ForEach(m => { if (combo >= 2) m.ComboAnim(); else m.CorrectAnim(); });
            }
            else
            {
                combo = 0;
                GameGM.instance.commonUI.AnswerWrong(true);
                selected.ForEach(m => m.IncorrectAnim());
                // After a wrong judgement, the picks start again empty. After a set they stay
                // until QuestionSetup clears them.
                selected = new List<MushroomView>();
            }
        }

        /// <summary>
        /// The recorded time-up of a question with no set: the streak ends, the picks drop.
        /// </summary>
        IEnumerator TimeUp(GameQuestionRecord question, int k)
        {
            // Waits on the unscaled game clock until the question's recorded end_time.
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= question.end_time);
            combo = 0;
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
            GameGM.instance.commonUI.AnswerWrong(true);
            selected.ForEach(m => m.IdleAnim());
        }

        /// <summary>
        /// The field as recorded at a time: the mushrooms grown by then, without those gone by then.
        /// </summary>
        void GrowField(GameStageRecord stage, float time)
        {
            List<GameStageDetailRecord> details = stage.stageDetailRecords;
            // mushroomsGrown is a cursor into the stage details. It stops at the first detail that
            // starts after time. With start times 0, 0, 5 and 12 and time 5, the first three grow
            // and the cursor rests at 3; a later call at 12 grows only the fourth.
            for (; mushroomsGrown < details.Count && details[mushroomsGrown].start_time <= time; mushroomsGrown++)
            {
                MushroomAttrRecord m = details[mushroomsGrown].mushroom_attr;
                // The color index is cast to the enum, shape and pattern are parsed by name, and
                // size is passed one lower than recorded (a recorded 2 becomes 1).
                MushroomAttr attr = new MushroomAttr((ColorPool)m.color_index.Value, (ShapePool)System.Enum.Parse(typeof(ShapePool), m.shape),
                    (PatternPool)System.Enum.Parse(typeof(PatternPool), m.pattern), m.size.Value - 1, m.pos_index.Value);
                attr.mushroomIndex = m.index;
                mushroomPresenter.CreateMushroom(attr);
            }
            // Any mushroom on the field whose detail's end_time is at or before time is removed,
            // so the field shows only those alive at that moment.
            mushroomPresenter.RemoveListOfMushroom(mushroomPresenter.listOfMushroom.FindAll(mv =>
                details.Find(d => d.mushroom_attr.index == mv.attr.mushroomIndex).end_time <= time));
        }

        /// <summary>
        /// At the recorded end: the field cleared, the end state with the recorded score.
        /// </summary>
        IEnumerator ReplayEnd()
        {
            // Waits for the session's recorded end time before the final score and popup.
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= record.end_time);
            mushroomPresenter.RemoveAllMushroom();
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);
            // Shows the complete state only when active is true; false or null gives the
            // idle-overtime state.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }
        #endregion

        #region Game Start and setup

        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());
            SetupShortCut();

            backgroundPresenter.Init();
            mushroomPresenter.Init();
            // A background is set up only if none is current yet.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);

            if (GameGM.instance.gameRecordModel.record != null)
                record = GameGM.instance.gameRecordModel.record;

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // Builds the three per-question lists in stage order and then question order, all
            // starting as not started and not ready.
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (var stage in record.stageRecords[i].questionRecords)
                {
                    questionStartTimeList.Add(stage.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            // Logs the whole record as JSON.
            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();

            if (onEngineReady != null)
                onEngineReady.Invoke();
        }

        void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            mushroomPresenter = GameGM.instance.mushroomPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on a mushroom picks nothing.
        void AssignViewEvents()
        {
            mushroomPresenter.onMushroomClicked.RemoveAllListeners();
        }

        void SetupCommonUI()
        {
            // The HUD starts at question 0 with score 0; the replay steps then set both from the
            // record.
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

            PauseMenuDataClass pauseData = new PauseMenuDataClass();
            pauseData.chineseName = dataModel.gameChineseName;
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // Drops the quick-recap drag and pause button handlers before the common UI is set up.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The alternate start plays only its animation, with no BGM and a shorter wait.
            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1);
            }

            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            // The clock, the started flag and the first question all begin only when the countdown
            // ends, so replay times are measured from this point.
            GameGM.instance.commonUI.on321CountEnd.AddListener(delegate ()
            {
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // Set by the popup-end listener; the coroutine waits on it, then pauses half a second.
            bool isTargetPopupEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate ()
            {
                isTargetPopupEnd = true;
            });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);

            yield return new WaitUntil(() => isTargetPopupEnd);
            yield return new WaitForSeconds(0.5f);
        }


        /// <summary>
        /// Shows the next recorded question: the field as it was when the question started, no
        /// mushroom picked; a question with no set ends at its recorded time-up.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // The next question is the first not yet started; marking it at once keeps a later
            // step from picking it again.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            if (stageUpdate)
                mushroomsGrown = 0;
            selected = new List<MushroomView>();
            GrowField(record.stageRecords.Find(s => s.stage_index == question.stage_index), question.start_time.Value);
            // Marked ready only after the field is grown; this list is passed to ReplayStepDue
            // each frame.
            questionReadyList[k] = true;
            // A question not recorded as a set waits here for its time-up, which resets the
            // streak.
            if (question.is_correct != true)
                yield return StartCoroutine(TimeUp(question, k));
        }
        #endregion
    }
}
