/*
 * Replays a recorded game of picking out the bulbs of one colour, driving the same presenters and
 * common UI as live play but taking every tap, score and time from a stored GameRecord. Init
 * copies the record and flattens its questions into three parallel per-question lists: the
 * recorded start time, whether setup has begun, and whether the bulbs are placed. GameStart runs
 * the intro and the 3-2-1 count, whose end starts the game timer, opens the replay gate and shows
 * the first question. From then on each Update asks ReplayStepDue which step is due and plays one
 * tap, shows the next question, or starts the end sequence.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using PelraVio;
using UnityEngine.Events;

namespace m015_correctcolor {
    public class GameEngineReplay : GameEngineBase {
        BackgroundViewPresenter backgroundPresenter;
        GridViewPresenter gridPresenter;
        BulbViewPresenter bulbPresenter;
        GameDataModel dataModel;
        /// <summary>
        /// These two flags gate ReplayActions: nothing is replayed before the countdown ends, or
        /// after the end sequence has begun.
        /// </summary>
        bool gameStarted = false;
        bool finishAllRecord = false;
        /// <summary>
        /// Set in Init; the replay methods read it without null checks, so Init must have given it
        /// a value first.
        /// </summary>
        GameRecord record = null;
        /// <summary>
        /// The three lists share one index per question, in stage order and then question order
        /// within each stage, matching the flattened question lists used elsewhere.
        /// </summary>
        List<float> questionStartTimeList = null;
        List<bool> questionStartedList = null;
        List<bool> questionReadyList = null;
        /// <summary>
        /// inputDetailNum indexes record.inputRecords and grows by one per played tap;
        /// inputActionDetailNum picks which action_detail entry supplies a tap's time and starts at
        /// 0.
        /// </summary>
        int inputDetailNum = 0;
        int inputActionDetailNum = 0;
        List<UnityEngine.Vector2> finalStep = new List<UnityEngine.Vector2>();
        public GameEngineReplay() {}

        /// <summary>
        /// Resets both gates so a new component waits for GameStart before replaying.
        /// </summary>
        void Start(){
            gameStarted = false;
            finishAllRecord = false;
        }

        void Update() {
            base.Update();
            ReplayActions();
        }
        
        /// <summary>
        /// Each frame: the next recorded tap once its question shows and its time has come; else
        /// the next question at its recorded start, once the one before it shows; else, with all
        /// played, the end. The game recorded its times on the unscaled game clock.
        /// </summary>
        void ReplayActions()
        {
            if(!gameStarted || finishAllRecord) {
                return;
            }
            // Flattened stage by stage, so a position here is the same k used by the per-question
            // lists.
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // ElementAtOrDefault gives null once every input is played, which yields an
            // inputQuestion of -1 and, through the ?. below, a null tap time.
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            // FindIndex returns -1 when no question has the tap's stage and question index.
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            switch(ReplayStepDue(GameGM.instance.GetUnscaledGameTime(), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList)) {
                case ReplayStep.Input:
                    PlayInput(input, questions[inputQuestion], inputQuestion);
                    // Advancing only after playing keeps a tap from being played twice; the next
                    // frame looks at the following record.
                    inputDetailNum++;
                    break;
                case ReplayStep.Question:
                    StartCoroutine(QuestionSetup());
                    break;
                case ReplayStep.End:
                    // Set before starting ReplayEnd so later frames return early and the end
                    // sequence runs once.
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd());
                    break;
            }
        }

        /// <summary>
        /// A recorded tap on a bulb, with the feedback the game gave and the score it left: a bulb
        /// of the colour lights its ring, the last one of them ends the question; any other bulb
        /// ends it wrong.
        /// </summary>
        void PlayInput(GameInputRecord input, GameQuestionRecord question, int k) {
            // Bulbs are matched by posID as text against the recorded element, e.g. posID 7
            // matches element "7".
            BulbView view = bulbPresenter.bulbActiveList.Find(bulb => bulb.attr.posID.ToString() == input.element);
            view.BulbAnswered(true);
            // marks_cumulative is the running total after this tap, so the HUD is set to it rather
            // than added to.
            GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
            if(input.is_correct != true) {
                GameGM.instance.commonUI.AnswerWrong(view.transform.position, Vector3.one, true);
                view.IncorrectAnim();
                StartCoroutine(QuestionEnd(new List<BulbView> { view }, false, k));
                return;
            }
            view.MoreAnsOn();
            // Counts right taps on this question among records played so far, this one included.
            // With correct_count 3, the first and second right taps count 1 and 2 and only play a
            // sound; the third counts 3 and ends the question with all answer bulbs.
            if(record.inputRecords.Take(inputDetailNum + 1).Count(i => i.stage_index == input.stage_index && i.question_index == input.question_index && i.is_correct == true) < question.correct_count) {
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct);
            } else {
                GameGM.instance.commonUI.AnswerCorrect(0, true);
                StartCoroutine(QuestionEnd(bulbPresenter.bulbAnsList, true, k));
            }
        }

        /// <summary>
        /// The end of a question: the answer bulbs glow when it was right; the answer bulbs (or
        /// the wrong one) fly up, then the others.
        /// </summary>
        IEnumerator QuestionEnd(List<BulbView> first, bool isCorrect, int k) {
            // The HUD shows questions done, so the first question (k 0) shows 1.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
            if(isCorrect) {
                first.ForEach(bulb => bulb.CorrectAnim());
                yield return new WaitForSeconds(0.5f);
            }
            // Total run is 3.5 s for a wrong answer and 4 s for a right one, counting the 0.5 s
            // glow.
            first.ForEach(bulb => bulb.MoveUpBulb());
            yield return new WaitForSeconds(0.5f);
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);
            yield return new WaitForSeconds(0.5f);
            // Except drops the first group so each active bulb is moved up only once.
            bulbPresenter.bulbActiveList.Except(first).ToList().ForEach(bulb => bulb.MoveUpBulb());
            yield return new WaitForSeconds(0.5f);
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);
            yield return new WaitForSeconds(1.5f);
            bulbPresenter.Reset();
        }

        /// <summary>
        /// At the recorded end of the game: the game timer stops, the recorded score, the end state.
        /// </summary>
        IEnumerator ReplayEnd() {
            // Waits on the same unscaled clock the recorded times use, until the recorded end
            // time.
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= record.end_time);
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);
            bulbPresenter.Reset();
            // record.active chooses between the complete and idle-overtime end popups.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }
        

        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());
            // Must run before the presenter calls below, which use the shortcut fields.
            SetupShortCut();
            GameGM.instance.sharedViewPresenter.Init();
            gridPresenter.Init();
            bulbPresenter.Init();
            GameGM.instance.rowViewPresenter.Init();
            backgroundPresenter.Init();
            // A background is set up only when none is current.
            if(!backgroundPresenter.GetCurrentBackground()) {
                backgroundPresenter.SetupBackground(background);
            }

            // record is copied only when the model holds one.
            if(GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();

            // One entry per question; two stages of 3 and 2 questions give five entries, indexes 0
            // to 4.
            for(int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach(GameQuestionRecord r in record.stageRecords[i].questionRecords)
                {
                    // Value requires every question record to carry a start time.
                    questionStartTimeList.Add(r.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }


            

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();
            // Raised last, after the record, view events and UI are all in place.
            if(this.onEngineReady != null) this.onEngineReady.Invoke();
        }

        void SetupShortCut() {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            gridPresenter = GameGM.instance.gridViewPresenter;
            bulbPresenter = GameGM.instance.bulbViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on a bulb answers nothing. A glowing answer bulb shows the particles
        // of a run of right questions from the third on, as in the game.
        void AssignViewEvents() {
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // Clearing onAnsCheck leaves live taps unanswered during replay.
            bulbPresenter.onAnsCheck.RemoveAllListeners();
            bulbPresenter.onCheckWhichCorrectParticles.RemoveAllListeners();
            // Takes questions up to the last started, newest first, and counts the recorded right
            // run; for right, wrong, right, right the run is 2, above 1, so particles show.
            bulbPresenter.onCheckWhichCorrectParticles.AddListener(view =>
                view.CorrectParticles(questions.Take(questionStartedList.LastIndexOf(true) + 1).Reverse().TakeWhile(q => q.is_correct == true).Count() > 1));
        }

        void SetupCommonUI() {
			// The HUD starts at question 0 and score 0; the replay sets the score from the
			// records.
			HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.currentQuestion = 0;
            hudData.questionTimer = 0f;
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

            // Cleared so dragging the quick recap or pressing pause triggers none of the game's
            // own handlers.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);    
        }

        /// <summary>
        /// startFromStart2 takes the shorter intro, which starts no BGM.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());
            if(startFromStart2) {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            } else {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }
            
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();
            // Replaced rather than added to so only this replay's handler runs at the count's end.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(()=>{
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                // Stored on the unscaled clock, the same one the recorded times use.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        /// <summary>
        /// Waits for the target popup's end event, then 0.5 s more.
        /// </summary>
        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type) {
            bool targetPopupEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(()=>{
                targetPopupEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(()=>targetPopupEnd);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Shows the next recorded question: its bulbs in their places in their colours, dropped in;
        /// after the memorising time they go dark, then all take the question's colour.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false) {
            // k is the first question not yet started; marking it at once keeps a later call from
            // picking the same question.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            yield return StartCoroutine(base.QuestionSetup());
            gridPresenter.Reset();
            bulbPresenter.Reset();
            foreach(GameQuestionDetailRecord bulb in question.questionDetailRecords) {
                // Each bulb's grid cell is found by matching gridId to the recorded position
                // index.
                gridPresenter.AddViewToActiveList(gridPresenter.gridTotalList.Find(grid => grid.gridId == bulb.bulb_attr.pos_index));
                // The second argument is true when the bulb's position is one of the question's
                // correct answers.
                bulbPresenter.SetupBulb(new BulbAttr { posID = bulb.bulb_attr.pos_index.Value, colorID = bulb.bulb_attr.color_index.Value }, question.correct_ans.Contains(bulb.bulb_attr.pos_index.Value));
            }
            bulbPresenter.DropAllActiveBulbs();
            // Marked ready as soon as the drop starts, before the memorising wait; ReplayActions
            // passes this list to ReplayStepDue.
            questionReadyList[k] = true;
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);
            // Both waits come from the data model, so the replay keeps the game's memorising and
            // waiting times.
            yield return new WaitForSeconds(dataModel.memoryTime);
            bulbPresenter.LightOffAllActiveBulbs();
            yield return new WaitForSeconds(dataModel.waitingTime);
            bulbPresenter.ChangeAllActiveBulbsColor(question.correct_color_index.Value);
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbQuestionStart);
        }

    }
}
