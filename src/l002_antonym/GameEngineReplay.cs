/*
 * Replays a recorded round of the bubble game from a GameRecord rather than live taps, driving
 * GameGM's shared presenters and common UI by the record's timestamps. Init takes the presenters
 * and the record from GameGM. It then builds three parallel per-question lists in stage order and
 * a list of every bubble sorted by its recorded index. GameStart runs the intro and countdown, and
 * the countdown's end sets gameStarted and opens the first question. From then on Update calls
 * ReplayActions each frame, which spawns due bubbles and lets ReplayStepDue choose the next input,
 * the next question or the end; ReplayEnd then waits for the recorded end times before showing the
 * outcome and the end popup.
 */
using UnityEngine;
using UnityEngine.UI;
using PelraVio;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace l002_antonym {
    public class GameEngineReplay : GameEngineBase {

        /// <summary>
        /// Shortcuts to GameGM's shared presenters and data model. SetupShortCut fills them at the
        /// start of Init, and every later method reads them.
        /// </summary>
        private BackgroundViewPresenter backgroundPresenter;
        private BubbleViewPresenter bubblePresenter;
        private BoundaryViewPresenter boundaryPresenter;
        private GameDataModel dataModel;

        /// <summary>
        /// Gates for ReplayActions: nothing replays until the countdown ends, and nothing more once
        /// the end has begun.
        /// </summary>
        private bool gameStarted;
        private bool finishAllRecord;
        /// <summary>
        /// The recording being played. Init takes it from GameGM's record model, but only when that
        /// is non-null.
        /// </summary>
        private GameRecord record;
        private List<Vector2> finalStep = new List<Vector2>();

        /// <summary>
        /// Parallel lists with one entry per question in stage order, so index k in each matches
        /// questions[k] in ReplayActions. Started is set when QuestionSetup picks a question, and
        /// ready is set once its bubbles are shown.
        /// </summary>
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;

        /// <summary>
        /// Index of the next entry in record.inputRecords. ElementAtOrDefault gives null once it
        /// runs past the end.
        /// </summary>
        private int inputDetailNum;
        /// <summary>
        /// Index into the current input's action_detail; the time t of that entry is handed to
        /// ReplayStepDue.
        /// </summary>
        private int inputActionDetailNum;

        // The bubbles in the order they came up (how many have), the ones picked, the streak.
        private List<GameQuestionDetailRecord> bubbles;
        private int bubblesShown;
        private List<BubbleView> selected = new List<BubbleView>();
        private int combo;

        /// <summary>
        /// Both gates start closed; only GameStart's countdown opens gameStarted.
        /// </summary>
        void Start() {
            gameStarted = false;
            finishAllRecord = false;
        }

        void Update() {
            // The base update runs before the replay step each frame.
            base.Update();
            ReplayActions();
        }

        /// <summary>
        /// Each frame: the bubbles due come up; then the next recorded input once its question is
        /// open and its time has come; else the next question at its recorded start, once the one
        /// before it is open; else, with all played, the end.
        /// </summary>
        void ReplayActions() {
            if (!gameStarted || finishAllRecord)
                return;
            // The clock that every recorded start and end time is compared with in this class.
            float time = GameGM.instance.GetUnscaledGameTime();
            ShowBubbles(time);
            // Flattened in the same stage-then-question order as the per-question lists, so the
            // indices line up.
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            // Position of the input's question in the flattened list, or -1 when no input is left
            // or no question matches its stage and question index.
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            // ReplayStepDue picks the step from the time, that position, the action detail's time
            // t (null with no input) and the per-question lists. Any other result does nothing
            // this frame.
            switch (ReplayStepDue(time, inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList)) {
                case ReplayStep.Input:
                    PlayInput(input, inputQuestion);
                    inputDetailNum++;
                    break;
                case ReplayStep.Question:
                    // The first unstarted question is the one to open. The flag tells
                    // QuestionSetup whether it begins a new stage, by comparing its stage with
                    // that of the question before it.
                    int next = questionStartedList.IndexOf(false);
                    StartCoroutine(QuestionSetup(questions[next].stage_index != questions[next - 1].stage_index));
                    break;
                // The end also waits until every recorded bubble has come up. finishAllRecord then
                // stops further replay, so ReplayEnd is started only once.
                case ReplayStep.End when bubblesShown == bubbles.Count:
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd(questions[questions.Count - 1]));
                    break;
            }
        }

        /// <summary>
        /// The recorded bubbles due by then come up where they did (the nearest spawn point), with
        /// their words, colours and sizes.
        /// </summary>
        void ShowBubbles(float time) {
            // Bubbles are taken strictly in list order, and the loop stops at the first one not
            // yet due, so a bubble waits behind any earlier-listed one even when its own time has
            // passed. A null start_time compares false and also stops the loop there.
            for (; bubblesShown < bubbles.Count && time >= bubbles[bubblesShown].start_time; bubblesShown++)
                SpawnBubble(bubbles[bubblesShown]);
        }

        void SpawnBubble(GameQuestionDetailRecord detail) {
            BubbleAttrRecord b = detail.bubble_attr;
            // Each .Value throws if that recorded field is null. The word index is taken from the
            // detail's correct_ans.
            BubbleAttr attr = new BubbleAttr { index = b.index.Value, wordIndex = detail.correct_ans.Value, colorIndex = b.color_index.Value, scaleIndex = b.scale_index.Value,
                scale = b.scale.Value, word = b.word, spawnTime = detail.start_time.Value };
            List<float> points = bubblePresenter.origSpawnPoints;
            // Uses the spawn point nearest the recorded x, then looks up its index. For points -2,
            // 0, 2 and x 0.8 the distances are 2.8, 0.8 and 1.2, so point 0 at index 1 wins; on a
            // tie OrderBy keeps the earlier point, and IndexOf returns the first equal value.
            bubblePresenter.CreateBubble(points.IndexOf(points.OrderBy(x => Mathf.Abs(x - b.pos.Value.x)).First()), attr);
        }

        /// <summary>
        /// A recorded tap: the bubble is picked or put back; a second pick is judged as the record
        /// says (a pair bursts and the next question opens, a wrong pair grows), with the score it left.
        /// </summary>
        void PlayInput(GameInputRecord input, int k) {
            // Bubbles are matched by their index, written as a string, against the input's
            // element.
            BubbleView bv = bubblePresenter.bubbleList.Find(bubble => bubble.attr.index.ToString() == input.element);
            // A tap on a picked bubble puts it back; a tap on any other bubble picks it.
            if (selected.Remove(bv)) {
                bv.UnselectAnim();
            } else {
                selected.Add(bv);
                bv.SelectAnim();
                bv.PlaySelectParticle();
            }
            // A null is_correct marks a plain pick or put-back with no judgement, so only the
            // sound plays and the selection is kept.
            if (input.is_correct == null) {
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);
                return;
            }
            // The streak grows on each correct pair and resets on a wrong one. AnswerCorrect gets
            // the streak minus one, so three correct pairs in a row pass 0, 1 and 2.
            combo = input.is_correct == true ? combo + 1 : 0;
            if (input.is_correct == true) {
                GameGM.instance.commonUI.AnswerCorrect(combo - 1, true);
                foreach (BubbleView b in selected) {
                    b.playCorrectParticle();
                    bubblePresenter.RemoveBubbleFromList(b);
                }
                // k is the zero-based position in the flattened questions, so the HUD count
                // becomes k + 1.
                GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
            } else {
                GameGM.instance.commonUI.AnswerWrong(true);
                foreach (BubbleView b in selected)
                    b.StartCoroutine(b.IncorrectEnlarge(dataModel.enlargeScale));
            }
            // A judged pair always ends the selection, whether it was right or wrong.
            selected = new List<BubbleView>();
            // The shown score is the recorded running total, not a value worked out here.
            GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
        }

        /// <summary>
        /// At the recorded end of the stage: all pairs found opens the top and the bubbles float
        /// away, else the bubbles reached the ceiling and burst; then the end state with the
        /// recorded score.
        /// </summary>
        IEnumerator ReplayEnd(GameQuestionRecord last) {
            // First waits for the last stage's recorded end time.
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= record.stageRecords[record.stageRecords.Count - 1].end_time);
            // A correct_count of exactly 1 on the last question takes the win path; any other
            // value takes the burst path.
            if (last.correct_count == 1) {
                boundaryPresenter.RemoveWinBound();
                GameGM.instance.commonUI.PlaySFX(backgroundPresenter.winAudio);
                backgroundPresenter.WinParticle();
                bubblePresenter.PushAllBubbleUp();
            } else {
                // The burst is awaited before moving on, unlike the push-up in the win path.
                yield return StartCoroutine(bubblePresenter.BurstAllBubble());
            }
            // Then waits for the whole record's end time before stopping the timer and showing the
            // final score.
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= record.end_time);
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);
            // Only an active value of true counts as complete; false or null shows the idle
            // overtime state.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// Hides the base Init and runs it first. onEngineReady fires only after every step below
        /// has run.
        /// </summary>
        new public IEnumerator Init(List<GameObject> background) {
            yield return StartCoroutine(base.Init());

            // Must come first, since every presenter call below goes through these shortcuts.
            SetupShortCut();
            backgroundPresenter.Init();
            bubblePresenter.Init();
            boundaryPresenter.Init();
            bubblePresenter.SetSpawnPoints(dataModel.amtOfStep);

            // A background is set up only when none is present yet.
            if (backgroundPresenter.GetCurrentBackground() == null)
                backgroundPresenter.SetupBackground(background);

            // With no record in the model, the field keeps whatever it already held.
            if (GameGM.instance.gameRecordModel.record != null)
                record = GameGM.instance.gameRecordModel.record;

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();

            // Adds one entry per question, stage by stage, in the same order in which
            // ReplayActions flattens them.
            for (int i = 0; i < record.stageRecords.Count; i++) {
                foreach (GameQuestionRecord questionRecord in record.stageRecords[i].questionRecords) {
                    questionStartTimeList.Add(questionRecord.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            // Every bubble of every question, sorted by its recorded bubble index rather than by
            // start time; ShowBubbles walks them in this order.
            bubbles = record.stageRecords.SelectMany(s => s.questionRecords).SelectMany(q => q.questionDetailRecords).OrderBy(d => d.bubble_attr.index).ToList();

            Debug.Log("Record = " + JsonHandler.Serialize<GameRecord>(record));
            AssignViewEvents();
            SetupCommonUI();

            if (onEngineReady != null)
                onEngineReady.Invoke();
        }

        private void SetupShortCut() {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            bubblePresenter = GameGM.instance.bubblePresenter;
            boundaryPresenter = GameGM.instance.boundaryPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on a bubble picks nothing, and a bubble of the replay at the ceiling
        // ends nothing (the recorded end does).
        void AssignViewEvents() {
            bubblePresenter.onBubbleClicked.RemoveAllListeners();
            boundaryPresenter.onBubbleTouchCeiling.RemoveAllListeners();
        }

        /// <summary>
        /// The HUD starts from question 0 with no score, using the data model's star thresholds.
        /// The quick recap and pause listeners are cleared before the common UI is set up.
        /// </summary>
        void SetupCommonUI() {
            HUDDataClass dc = new HUDDataClass();
            dc.hudType = HUDTypeName.Type2;
            dc.hudIcon = dataModel.hudIcon;
            dc.totalQuestion = dataModel.totalQuestion;
            dc.currentQuestion = 0;
            dc.questionTimer = 0;
            dc.currentScore = 0;
            dc.currentScoreBonus = 0;
            dc.firstStarScore = dataModel.oneStarScore;
            dc.secondStarScore = dataModel.twoStarScore;
            dc.thirdStarScore = dataModel.threeStarScore;
            dc.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseDataClass = new PauseMenuDataClass();
            pauseDataClass.chineseName = dataModel.gameChineseName;
            pauseDataClass.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseDataClass.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(dc, pauseDataClass);
        }

        /// <summary>
        /// Hides the base GameStart and runs it first. A start2 start plays the start2 animation
        /// and waits 0.5 s; otherwise the music and full start animation play, with a 1 s wait.
        /// </summary>
        new public IEnumerator GameStart(bool startFromStart2 = false) {
            yield return StartCoroutine(base.GameStart());

            if (startFromStart2) {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            } else {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();

                yield return new WaitForSeconds(1.0f);
            }

            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();
            // Listeners are cleared before adding, so repeated starts do not stack them.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            // The replay clock begins only here: the timer runs, gameStarted opens ReplayActions,
            // and the first question opens as a new stage.
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => {
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        /// <summary>
        /// Shows the target score popup and returns 0.5 s after its end event. The listener is
        /// replaced first, so only this call's flag gets set.
        /// </summary>
        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type) {
            bool targetPopUpEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => {
                targetPopUpEnd = true;
            });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);

            yield return new WaitUntil(() => targetPopUpEnd);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Opens the next recorded question with the bubbles due by then (the first ones come up
        /// with the first question); the rest come up at their own recorded times.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false) {
            // Takes the first unstarted question. With no yield before the end, the whole body
            // runs inside StartCoroutine, so the question is started and ready within the same
            // frame.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            ShowBubbles(GameGM.instance.GetUnscaledGameTime());
            questionReadyList[k] = true;
            yield break;
        }
    }
}
