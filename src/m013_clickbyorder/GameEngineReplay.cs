/*
 * Replays a recorded session of the click-by-order star game in place of live taps. Init flattens
 * the record's per-stage question records into three parallel per-question lists (start time,
 * started, ready). GameStart plays the intro and countdown, and the end of the countdown starts
 * the clock and the first question. From then on, Update calls ReplayActions each frame, which
 * starts each later question through QuestionSetup and plays each recorded tap through PlayInput
 * as its time comes. When nothing is left, ReplayEnd clears the stars and shows the end popup with
 * the recorded score; Init must finish before GameStart, since it sets both the lists and the
 * presenter shortcuts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Pathfinding.Serialization.JsonFx;
using PelraVio;
using Random = UnityEngine.Random;

namespace m013_clickbyorder {
    public class GameEngineReplay : GameEngineBase {

        #region Variables

        //Shortcut
        private BackgroundViewPresenter backgroundPresenter;
        private StarViewPresenter starPresenter;
        private GameDataModel dataModel;

        //GameData
        private bool gameStarted;
        /// <summary>
        /// Set once the End step is taken, so ReplayActions stops and ReplayEnd runs a single time.
        /// </summary>
        private bool finishAllRecord;
        private GameRecord record;
        /// <summary>
        /// Parallel lists indexed in flattened stage-then-question order, the same order
        /// ReplayActions and QuestionSetup build with SelectMany, so index k names the same
        /// question in all three.
        /// </summary>
        List<float> questionStartTimeList;
        List<bool> questionStartedList;
        List<bool> questionReadyList;
        /// <summary>
        /// Index of the next recorded input; past the last one, ElementAtOrDefault yields null and
        /// no input time is passed on.
        /// </summary>
        int inputDetailNum = 0;
        int inputActionDetailNum = 0;
        List<Vector2> finalStep = new List<Vector2>();
        #endregion

        #region Code

        private void Start() {
            // Both flags start false, so ReplayActions does nothing until the countdown in
            // GameStart ends.
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update() {
            base.Update();
            ReplayActions();
        }

        /// <summary>
        /// Each frame: the next recorded input once its question shows and its time has come; else
        /// the next question at its recorded start, once the one before it shows; else, with all
        /// played, the end.
        /// </summary>
        void ReplayActions() {
            if (!gameStarted || finishAllRecord) {
                return;
            }
            // Rebuilt each frame in the same flattened order as the per-question lists, so list
            // indexes line up with it.
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            // Position of the input's question in the flattened list, matched on both stage and
            // question index; -1 when no input remains or nothing matches.
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            // The input time passed on is the t of the action_detail entry at
            // inputActionDetailNum, or null when no input is left.
            switch (ReplayStepDue(GameGM.instance.GetUnscaledGameTime(), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList)) {
                case ReplayStep.Input:
                    PlayInput(input);
                    inputDetailNum++;
                    break;
                case ReplayStep.Question:
                    // The first question not yet started is the next one to set up.
                    int next = questionStartedList.IndexOf(false);
                    // The stage-change flag is true when this question's stage differs from the
                    // one before it; the first question is started from the countdown callback
                    // with true instead.
                    StartCoroutine(QuestionSetup(questions[next].stage_index != questions[next - 1].stage_index));
                    break;
                case ReplayStep.End:
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd());
                    break;
            }
        }

        /// <summary>
        /// A recorded tap: the star it hit, with the feedback the game gave and the score it left.
        /// </summary>
        void PlayInput(GameInputRecord input) {
            // The star is found by comparing its id, as text, with the recorded element.
            StarView sv = starPresenter.listOfExistStars.Find(star => star.id.ToString() == input.element);
            if (input.is_correct == true) {
                sv.CorrectAnim();
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, 0);
            } else {
                GameGM.instance.commonUI.AnswerWrong(true);
                sv.IncorrectShakeAnim();
                // A wrong tap also triggers the presenter's lost-game disappear animation after
                // the shake.
                starPresenter.LostGameDisappearAnimTrigger();
            }
            // The score shown is the recorded running total after this tap, not one worked out
            // again here.
            GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
        }

        IEnumerator ReplayEnd() {
            // A one-second pause lets the last tap's feedback play before the board is cleared.
            yield return new WaitForSeconds(1f);
            starPresenter.RemoveStars();
            // Passing the number of questions moves the HUD past the last one.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(questionReadyList.Count);
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            // Only active == true counts as complete; false or null shows the idle-overtime end.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        public IEnumerator Init(List<GameObject> background) {
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();
            starPresenter.Init();
            if (!backgroundPresenter.GetCurrentBackground()) {
                backgroundPresenter.SetupBackground(background);
            }

            //GameData Init
            if (GameGM.instance.gameRecordModel.record != null) {
                record = GameGM.instance.gameRecordModel.record;
            }
            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // One entry per question in every stage; start_time.Value expects each question to
            // have a start time.
            for (int i =0; i < record.stageRecords.Count; i++) {
                for (int j = 0; j < record.stageRecords[i].questionRecords.Count; j++) {
                    questionStartTimeList.Add(record.stageRecords[i].questionRecords[j].start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();

            

            // Listeners learn the engine is ready only after the lists, view events and HUD are
            // set up.
            if (onEngineReady != null) {
                onEngineReady.Invoke();
            }
        }


        void SetupShortCut() {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            starPresenter = GameGM.instance.starViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on a star answers nothing.
        void AssignViewEvents() {
            // Clearing the listeners means only PlayInput's recorded taps affect the stars.
            starPresenter.onStarClicked.RemoveAllListeners();
        }

        void SetupCommonUI() {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            // The HUD starts at question zero with no score; PlayInput and QuestionSetup then
            // update it from the record.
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
            // Old quick-recap and pause-button listeners are dropped before the common UI is set
            // up again.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false) {
            yield return StartCoroutine(base.GameStart());
            // The alternate start skips the background music and waits half as long as the normal
            // intro.
            if (startFromStart2) {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            } else {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            GameGM.instance.commonUI.Show321();
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            // The end of the countdown is what starts play: the game clock, the replay flag, the
            // start time and the first question.
            GameGM.instance.commonUI.on321CountEnd.AddListener(()=> {
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }


        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type) {
            bool isTargetPopupEnd = false;
            // Earlier popup-end listeners are removed so that only this wait's flag is set.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => {
                isTargetPopupEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            // Waits until the popup reports its end, then adds half a second before the countdown.
            yield return new WaitUntil(() => isTargetPopupEnd);
            yield return new WaitForSeconds(0.5f);
        }
        #endregion

        #region Question Setup
        /// <summary>
        /// Shows the next recorded question: its level's timing, its stars in the order the game
        /// showed them (reversed questions last to first), then the start of the question.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false) {
            int k = questionStartedList.IndexOf(false);
            // Marked as started before the first yield, so the next frame's IndexOf(false) looks
            // past this question and it is not set up twice.
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            yield return StartCoroutine(base.QuestionSetup());
            starPresenter.RemoveStars();
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k);
            dataModel.UpdateStageLevelData(question.level.Value);
            // The hint object is hidden when the flattened question index equals
            // questionToHideHint.
            if (k == dataModel.questionToHideHint) {
                backgroundPresenter.SetHintObject(false);
            }
            // A copy, so reversing it leaves the record's answer list untouched; for example,
            // correct_ans 3,1,2 on a reversed question creates stars 2, 1, 3.
            List<int> shown = new List<int>(question.correct_ans);
            if (question.is_reversed == true) {
                shown.Reverse();
            }
            foreach (int answer in shown) {
                GameGM.instance.commonUI.PlaySFX(starPresenter.starCreated);
                // Each star is created in turn, with its sound, before the next one starts.
                yield return StartCoroutine(starPresenter.CreateStarsInTheParent(question.is_reversed.Value, 0, answer, 0));
            }
            yield return new WaitForSeconds(dataModel.changeColorWaitTime);
            starPresenter.StartAnimTrigger();
            GameGM.instance.commonUI.PlaySFX(backgroundPresenter.questionStartSound);
            // Only now, with the stars and start animation in place, may this question count as
            // shown for replaying its inputs.
            questionReadyList[k] = true;
        }

        #endregion
    }
}
