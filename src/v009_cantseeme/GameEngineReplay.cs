/*
 * Replays a recorded game session frame by frame instead of taking live input. Init loads the
 * record and builds one start time, started flag and ready flag per question. GameStart runs the
 * intro, the target popup and the 3-2-1 count, whose end starts the timer, sets gameStarted and
 * opens the first question. From then on Update drives ReplayActions, which brings umbrellas in
 * and out at their recorded times, ends the open question at its recorded tap or end, and opens
 * the next one through QuestionSetup. QuestionEnd plays the feedback and, after the last question,
 * ends the game once every umbrella has left.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PelraVio;
using UnityEngine;

namespace v009_cantseeme
{
    //game状態を制御するclass
    public class GameEngineReplay : GameEngineBase {

        /// <summary>
        /// Shortcuts to the shared presenters and the data model, filled by SetupShortCut at the
        /// start of Init; the other methods expect them to be set.
        /// </summary>
        BackgroundViewPresenter backgroundPresenter;
        UmbrellaViewPresenter umbrellaPresenter;
        HintViewPresenter hintPresenter;
        GameDataModel dataModel;
        
        /// <summary>
        /// ReplayActions runs only while gameStarted is true, set when the 3-2-1 count ends, and
        /// finishAllRecord is false, set after the last question's end.
        /// </summary>
        private bool gameStarted = false;
        private bool finishAllRecord = false;
        /// <summary>
        /// The session being replayed, taken from the record model in Init; its stage, question and
        /// input records drive every step.
        /// </summary>
        private GameRecord record;
        private List<Vector2> finalStep = new List<Vector2>();

        /// <summary>
        /// Parallel lists with one entry per question of every stage, in the same
        /// stage-then-question order that ReplayActions and QuestionSetup get by flattening the
        /// record, so an index k names the same question in each.
        /// </summary>
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;
        /// <summary>
        /// Index in record.inputRecords of the next recorded input; it advances only when a
        /// question ends with a tap.
        /// </summary>
        private int inputDetailNum = 0;
        private int inputActionDetailNum = 0;
        // Questions whose tap or miss has been played; umbrellas brought in; hints in; right taps in a row.
        private int questionEndNum = 0;
        private int umbrellaNum = 0;
        private int hintsIn = 0;
        private int combo = 0;

        #region 生命周期

        private void Start() {
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update() {
            base.Update();
            ReplayActions();
        }

        /// <summary>
        /// Each frame: every recorded umbrella comes in at its start, with its recorded position and
        /// velocity, and one not found leaves at its end; the shown question's recorded tap at its
        /// time (a miss at the question's recorded end); else the next question at its recorded start.
        /// </summary>
        private void ReplayActions() {
            // Before the count ends or after the end popup, nothing is replayed.
            if(!gameStarted || finishAllRecord) {
                return;
            }
            // Umbrella exits, question ends and question starts all use this unscaled time.
            float time = GameGM.instance.GetUnscaledGameTime();
            // Umbrellas were recorded coming in on the scaled clock and leaving on the unscaled one.
            List<GameStageDetailRecord> umbrellas = record.stageRecords.SelectMany(s => s.stageDetailRecords).ToList();
            // Each frame, every umbrella whose start has passed comes in, not just one, and
            // umbrellaNum keeps its place so none comes in twice; with starts 1.0, 1.2 and 3.0 and
            // a scaled time of 1.5, one frame brings in two and leaves umbrellaNum at 2.
            for(; umbrellaNum < umbrellas.Count && GameGM.instance.GetScaledGameTime() >= umbrellas[umbrellaNum].start_time; umbrellaNum++) {
                GameStageDetailRecord u = umbrellas[umbrellaNum];
                Vector2 start = new Vector2(u.start_position.x, u.start_position.y);
                // The record keeps no end point; the velocity alone moves the umbrella.
                umbrellaPresenter.CreateUmbrellas(start, start, new Vector2(u.start_velocity.x, u.start_velocity.y), dataModel.moveSpeed, dataModel.rotateSpeed,
                    int.Parse(u.element_index), default(StartDir), Attr(u.umbrella_attr.color_index1, u.umbrella_attr.color_index2, u.umbrella_attr.pattern_index,
                    u.umbrella_attr.shape_index, u.umbrella_attr.top_index, u.umbrella_attr.rotate));
            }
            // Loops over a copy because matched views are removed from listOfUmbrellas inside the
            // loop, which would break a foreach over the list itself.
            foreach(UmbrellaView uv in umbrellaPresenter.listOfUmbrellas.ToList()) {
                // A view is matched to its record by comparing its umbrellaId as text with
                // element_index, the value parsed to an int when the umbrella came in.
                GameStageDetailRecord u = umbrellas.Find(d => d.element_index == uv.umbrellaId.ToString());
                // Umbrellas recorded as correct stay until QuestionEnd plays their tap; leaving
                // the list at once lets the last question's wait see them gone, while the object
                // lives half a second more for its out animation.
                if(u.is_correct != true && time >= u.end_time) {
                    uv.StopMovement();
                    uv.PlayOutAnim();
                    umbrellaPresenter.listOfUmbrellas.Remove(uv);
                    Destroy(uv.gameObject, 0.5f);
                }
            }
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // First question not yet started, or -1 once all have started.
            int next = questionStartedList.IndexOf(false);
            // Questions start in order, so more started than ended means one is open and it is
            // questions[questionEndNum]; with questions 0 and 1 ended and 2 started, the count is
            // 3, above 2, and question 2 is checked.
            if(questionEndNum < questionStartedList.Count(started => started)) {
                GameQuestionRecord question = questions[questionEndNum];
                // Null once every input has been played, which counts as a miss.
                GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
                if(input != null && (input.stage_index != question.stage_index || input.question_index != question.question_index)) {
                    input = null;   // missed: the next input belongs to a later question
                }
                // Nothing ends before every hint is in; then the question ends at the time of the
                // tap's first action, or at its end_time on a miss, at once if that time has
                // already passed.
                if(questionReadyList[questionEndNum] && time >= (input != null ? input.action_detail[inputActionDetailNum].t : question.end_time)) {
                    // StartCoroutine runs QuestionEnd up to its first yield before the counters
                    // below move, so it still reads the ended question's index; the flag is true
                    // only for the final flattened question.
                    StartCoroutine(QuestionEnd(question, input, questionEndNum == questions.Count - 1));
                    inputDetailNum += input != null ? 1 : 0;
                    questionEndNum++;
                }
            }
            else if(next >= 0 && time >= questionStartTimeList[next]) {
                // Reached only when no question is open, so questions never overlap.
                StartCoroutine(QuestionSetup());
            }
        }

        /// <summary>
        /// A look as recorded: a feature not in play (null) keeps its first value, no second colour,
        /// no pattern.
        /// </summary>
        static UmbrellaAttr Attr(int? color1, int? color2, int? pattern, int? shape, int? top, int? rotate) {
            // color1 and shape must be present, since Value on a null throws; a missing top or
            // rotation becomes 0.
            return new UmbrellaAttr((ColorType)color1.Value, (ColorType)(color2 ?? (int)ColorType.NONE), (PatternType)(pattern ?? (int)PatternType.NONE),
                (ShapeType)shape.Value, (TopType)(top ?? 0), (RotationType)(rotate ?? 0));
        }

        /// <summary>
        /// A recorded tap on an umbrella (the one found leaves) or a miss, with the feedback the game
        /// gave and the score it left; the hints go; after the last question, once the umbrellas
        /// have left, the end.
        /// </summary>
        private IEnumerator QuestionEnd(GameQuestionRecord question, GameInputRecord input, bool last) {
            // Right or wrong comes from the question record, not from the input; combo runs 1, 2,
            // 3 over three right answers and drops to 0 on a wrong tap or a miss.
            bool isCorrect = question.is_correct == true;
            combo = isCorrect ? combo + 1 : 0;
            if(input == null) {
                // A miss has no umbrella, so the wrong feedback gets no position.
                GameGM.instance.commonUI.AnswerWrong(true);
            }
            else {
                UmbrellaView uv = umbrellaPresenter.listOfUmbrellas.Find(u => u.umbrellaId.ToString() == input.element);
                if(isCorrect) {
                    if(combo > 1) {
                        uv.PlayComboAnim();
                    }
                    else {
                        uv.PlayCorrectAnim();
                    }
                    // The combo level is one less than the run, kept within 0 to 9: a first right
                    // answer gives 0, a third in a row 2, a twelfth 9.
                    GameGM.instance.commonUI.AnswerCorrect(uv.transform.position, Vector3.one, Mathf.Clamp(combo - 1, 0, 9), true);
                    uv.StopMovement();
                    // Taken out of the list at once so ReplayActions never sends it out at its
                    // end_time and the final wait counts it gone; the object stays a second for
                    // its animation.
                    umbrellaPresenter.listOfUmbrellas.Remove(uv);
                    Destroy(uv.gameObject, 1f);
                }
                else {
                    // A wrong tap leaves the umbrella moving; it goes later at its recorded end.
                    uv.PlayIncorrectAnim();
                    GameGM.instance.commonUI.AnswerWrong(uv.transform.position, Vector3.one, true);
                }
            }
            // The score shown is the recorded running total, not one worked out here.
            GameGM.instance.commonUI.hud.SetGameScore(question.marks_cumulative.Value);
            // questionEndNum has not yet advanced here, so ending question 0 shows 1.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(questionEndNum + 1);
            StartCoroutine(isCorrect ? hintPresenter.CorrectHintAnim() : hintPresenter.IncorrectHintAnim());
            yield return new WaitForSeconds(1f);
            hintPresenter.RemoveAllHints();
            if(last) {
                // The game ends only when every umbrella has been tapped away or has left at its
                // end; setting finishAllRecord first stops further replay.
                yield return new WaitUntil(() => umbrellaPresenter.listOfUmbrellas.Count == 0);
                finishAllRecord = true;
                GameGM.instance.StopGameTimer();
                // The final score and end state come from the record: complete when it is marked
                // active, otherwise idle overtime.
                GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
                GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
            }
        }

        /// <summary>
        /// Must run before GameStart: it sets the shortcuts before any presenter is used, loads the
        /// record and builds the per-question lists that ReplayActions and QuestionSetup index.
        /// </summary>
        public IEnumerator Init(List<GameObject> background) {
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            SharedGameViewPresenter share = GameGM.instance.sharePresenter;
            share.Init();
            hintPresenter.Init(share.hintTopPool, share.hintShapePool, share.hintRotatePool, share.hintPatternPool, share.colorPool);
            umbrellaPresenter.Init(share.topPool, share.shapePool, share.secondShapePool, share.patternPool, share.colorPool);
            backgroundPresenter.Init();

            // The passed background list is used only when none is set; particles stay off until
            // the count ends.
            if(!backgroundPresenter.GetCurrentBackground()) {
                backgroundPresenter.SetupBackground(background);
            }
            backgroundPresenter.ParticlesActive(false);

            // A null record in the model keeps whatever record this engine already has.
            if(GameGM.instance.gameRecordModel.record != null) {
                record = GameGM.instance.gameRecordModel.record;
            }

            // Rebuilt on each Init, so a second call starts with every question unstarted and not
            // ready; each question must have a start_time.
            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            for(int si = 0; si < record.stageRecords.Count; si++) {
            foreach(GameQuestionRecord k in record.stageRecords[si].questionRecords) {
                    questionStartTimeList.Add(k.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize<GameRecord>(record));
            AssignViewEvents();
            SetupCommonUI();
            onEngineReady?.Invoke();
        }
        private void SetupShortCut() {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            umbrellaPresenter = GameGM.instance.umbrellaPresenter;
            hintPresenter = GameGM.instance.hintPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on an umbrella answers nothing, and the umbrellas leave at their
        // recorded ends. The hints sound as they come and go.
        private void AssignViewEvents() {
            umbrellaPresenter.onUmClicked.RemoveAllListeners();
            umbrellaPresenter.onUmOutOfBound.RemoveAllListeners();
            hintPresenter.onHintPlaySound.RemoveAllListeners();
            // hintsIn counts hints that have come in, which QuestionSetup waits on; hints going
            // out only play their sound.
            hintPresenter.onHintPlaySound.AddListener(hintIn => {
                hintsIn += hintIn ? 1 : 0;
                GameGM.instance.commonUI.PlaySFX(hintIn ? hintPresenter.hintInSFX : hintPresenter.hintOutSFX);
            });
        }

        /// <summary>
        /// The HUD opens at question 0 with score 0, taking its total and star thresholds from the
        /// data model; the quick recap and pause listeners are cleared before setup.
        /// </summary>
        private void SetupCommonUI(){
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.currentQuestion = 0;
            hudData.questionTimer = 0.0f;
            hudData.currentScore = 0;
            hudData.currentScoreBonus = 0;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;

            PauseMenuDataClass pMD = new PauseMenuDataClass();
            pMD.chineseName = dataModel.gameChineseName;
            pMD.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pMD.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pMD);
        }

        /// <summary>
        /// startFromStart2 skips the music and plays the shorter second start animation; the replay
        /// clock and the first question begin only when the 3-2-1 count ends.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false) {
            yield return StartCoroutine(base.GameStart());

            if(startFromStart2){
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else{
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1.0f);
            }
            backgroundPresenter.OpenAnim();
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            GameGM.instance.commonUI.Show321();
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(
                () => {
                    GameGM.instance.StartGameTimer();
                    gameStarted = true;
                    backgroundPresenter.ParticlesActive(true);
                    // Start time on the unscaled clock that ReplayActions also uses.
                    dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                    StartCoroutine(QuestionSetup(true));
                }
            );
        }

        /// <summary>
        /// Waits for the popup's end event, then half a second more; old listeners are removed
        /// first so only this call's flag is set.
        /// </summary>
        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type) {
            bool targetScoreClosed = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener( () => {
                targetScoreClosed = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => targetScoreClosed);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Shows the next recorded question: the hints of its answer's look, coming in one by one.
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false) {
            // Marked started before any yield, so the next frame's ReplayActions sees the question
            // open and ends it instead of starting another; an unstarted question must exist, as
            // an index of -1 would throw.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            // The hints show the answer look from the question's first detail record.
            GameQuestionDetailRecord answer = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k).questionDetailRecords[0];
            yield return StartCoroutine(base.QuestionSetup());
            yield return StartCoroutine(base.QuestionStart());
            // Reset before the hints are made so the count covers only this question's hints.
            hintsIn = 0;
            hintPresenter.CreateHint(Attr(answer.ans_color_index1, answer.ans_color_index2, answer.ans_pattern_index, answer.ans_shape_index, answer.ans_top_index, answer.ans_rotate_index),
                dataModel.firstColorActive, dataModel.shapeActive, dataModel.topActive, dataModel.secondColorActive, dataModel.rotationActive, dataModel.patternActive);
            yield return new WaitUntil(() => hintsIn == hintPresenter.listOfHints.Count);
            yield return new WaitForSeconds(0.2f);
            // Ready only after every hint is in and 0.2 s more; ReplayActions cannot end the
            // question before then.
            questionReadyList[k] = true;
        }

        #endregion
    }
}
