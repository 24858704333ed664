/*
 * Replays a recorded game on a grid of cells, using the record's question layouts, inputs and
 * times instead of live taps. Init copies the record and builds three lists with one slot per
 * question, in stage-then-question order. GameStart runs the intro, target popup and countdown,
 * then turns on replay and shows the first question. From then on, Update calls ReplayActions
 * every frame, which picks the next due step: play a recorded input, start the next question
 * through QuestionSetup, or finish through ReplayEnd. Init must finish before GameStart, since
 * both rely on the record and the presenters Init fetches.
 */
using DG.Tweening;
using PelraVio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameCommonUI;

namespace v011_mostcolor
{
    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;
        private GridLayoutViewPresenter gridPresenter;
        private GameDataModel dataModel;
        /// <summary>
        /// Set only when the countdown ends; until then ReplayActions returns at once.
        /// </summary>
        private bool gameStarted;
        private bool finishAllRecord;
        private GameRecord record;
        private List<Vector2> finalStep = new List<Vector2>();
        /// <summary>
        /// One entry per question across all stages, in the same stage-then-question order as the
        /// flattened lists in ReplayActions and QuestionSetup, so index k names the same question
        /// in all three lists.
        /// </summary>
        private List<float> questionStartTimeList;
        /// <summary>
        /// Marked when QuestionSetup claims a question; the first false entry is the next question
        /// to show.
        /// </summary>
        private List<bool> questionStartedList;
        /// <summary>
        /// Marked only after the question's cells are created and laid in.
        /// </summary>
        private List<bool> questionReadyList;

        /// <summary>
        /// Index into record.inputRecords of the next input to play; past the end,
        /// ElementAtOrDefault gives null.
        /// </summary>
        private int inputDetailNum;
        /// <summary>
        /// Index into an input's action_detail whose time t decides when that input is due.
        /// </summary>
        private int inputActionDetailNum;
        /// <summary>
        /// Run of correct taps; a wrong tap resets it to 0.
        /// </summary>
        private int combo;

        private void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update()
        {
            base.Update();

            ReplayActions();
        }

        /// <summary>
        /// Each frame: the next recorded input once its question shows and its time has come; else
        /// the next question at its recorded start, once the one before it shows; else, with all
        /// played, the end.
        /// </summary>
        private void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            // Flattened in stage-then-question order, matching the indexes of the per-question
            // lists built in Init.
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            // -1 when no input remains or no question matches the input's stage and question
            // index.
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            // With no input left, null is passed as the input time.
            switch (ReplayStepDue(GameGM.instance.GetUnscaledGameTime(), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList))
            {
                case ReplayStep.Input:
                    // The last flag holds when the input belongs to the final question; with 10
                    // questions, that is index 9.
                    PlayInput(input, inputQuestion == questions.Count - 1);
                    // The HUD counts questions from 1, so index 0 shows as question 1.
                    GameGM.instance.commonUI.hud.UpdateCurrentQuestion(inputQuestion + 1);
                    inputDetailNum++;
                    break;
                case ReplayStep.Question:
                    // QuestionSetup takes the first question not yet started, not an index chosen
                    // here.
                    StartCoroutine(QuestionSetup());
                    break;
                case ReplayStep.End:
                    // Set before ReplayEnd starts, so later frames return early and the end runs
                    // once.
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd(questions.Last()));
                    break;
            }
        }

        /// <summary>
        /// A recorded tap: the cell it hit, with the feedback the game gave and the score it left;
        /// a second later the grid fades out, unless it was the last question.
        /// </summary>
        private void PlayInput(GameInputRecord input, bool last)
        {
            // Matches the cell whose position id, as a string, equals the recorded element.
            GridView gv = gridPresenter.existGrids.Find(grid => grid.posId.ToString() == input.element);
            combo = input.is_correct == true ? combo + 1 : 0;
            if (input.is_correct == true)
            {
                // The level passed is combo minus one, held to 0..9: the first correct tap in a
                // run gives 0, the fourth gives 3, and the eleventh and later give 9.
                GameGM.instance.commonUI.AnswerCorrect(gv.transform.position, Vector3.one, Mathf.Clamp(combo - 1, 0, 9), true);
                gridPresenter.PlayWinParticle();
            }
            else
            {
                gv.GridWrong();
                GameGM.instance.commonUI.AnswerWrong(gv.transform.position, Vector3.one, true);
                gridPresenter.PlayLoseParticle();
            }
            // The score shown is the recorded running total, not one worked out here.
            GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
            // The final question's grid stays in place for ReplayEnd to recolour.
            if (!last)
            {
                StartCoroutine(LayoutOut());
            }
        }

        private IEnumerator LayoutOut()
        {
            // Leaves the answer feedback visible for a second before the grid leaves.
            yield return new WaitForSeconds(1f);
            gridPresenter.LayoutOut();
        }

        /// <summary>
        /// The last grid turns into the first end picture drawn for its size, if any; then the
        /// recorded score and the end state.
        /// </summary>
        private IEnumerator ReplayEnd(GameQuestionRecord last)
        {
            yield return new WaitForSeconds(1f);
            // Matched on cell count: a picture with 16 entries fits only a last layout of 16
            // cells.
            GameDataModel.EndGameAnim picture = dataModel.endGameAnim.Find(a => a.endGameAni.Count == last.layout.Count);
            if (picture != null)
            {
                // Waits for the recolouring to finish before the timer stops and the end popup
                // shows.
                yield return StartCoroutine(gridPresenter.ChangeGridColors(picture.endGameAni));
            }
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            // Only active == true counts as complete; false or null shows the idle-overtime end.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameEndState.complete : GameEndState.idleOvertime);
        }

        #region Init

        public IEnumerator Init(List<GameObject> background)
        {
            // Base setup runs first; SetupShortCut must then fill the presenter fields before
            // anything uses them.
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            backgroundPresenter.Init();
            gridPresenter.Init();
            // Keeps a background already present and builds one from the given objects only when
            // there is none.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Without a record in the model, the field keeps whatever it held before.
            if (GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord question in record.stageRecords[i].questionRecords)
                {
                    // Cast to float; the list is passed to ReplayStepDue each frame alongside the
                    // unscaled game time.
                    questionStartTimeList.Add((float)question.start_time);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();

            // Signals readiness only after the record, the lists and the UI are set.
            onEngineReady?.Invoke();
        }

        private void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            gridPresenter = GameGM.instance.gridViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on a cell answers nothing.
        private void AssignViewEvents()
        {
            gridPresenter.onGridClicked.RemoveAllListeners();
        }

        private void SetupCommonUI()
        {
            // The HUD starts at question 0 with zero score; replayed inputs update both later.
            HUDDataClass hudData = new HUDDataClass
            {
                hudType = HUDTypeName.Type2,
                hudIcon = dataModel.hudIcon,
                totalQuestion = dataModel.totalQuestion,
                currentQuestion = 0,
                questionTimer = 0,
                currentScore = 0,
                currentScoreBonus = 0,
                firstStarScore = dataModel.oneStarScore,
                secondStarScore = dataModel.twoStarScore,
                thirdStarScore = dataModel.threeStarScore,
                maxScore = dataModel.maxScore
            };

            PauseMenuDataClass pauseData = new PauseMenuDataClass
            {
                chineseName = dataModel.gameChineseName,
                quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab,
                quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString()
            };

            // Clears earlier handlers on the quick-recap drag and the pause button before the UI
            // is set up.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
        }

        #endregion Init

        #region Game Start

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
                yield return new WaitForSeconds(1.0f);
            }

            // The countdown starts only after the target popup has ended.
            yield return StartCoroutine(ShowTarget(TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();
            // Cleared first, so only this handler runs when the countdown ends.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                // set up timer of the game
                GameGM.instance.StartGameTimer();
                // From here on, ReplayActions acts each frame.
                gameStarted = true;

                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();

                // show first question
                StartCoroutine(QuestionSetup(stageUpdate: true));
            });
        }

        private IEnumerator ShowTarget(TargetPopUpType type)
        {
            bool triggered = false;
            // Earlier handlers are removed, so only this call's flag is set when the popup ends.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => { triggered = true; });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => triggered);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Shows the next recorded question: the grid of its level's size, its cells coloured as
        /// recorded, laid in.
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // The first question not yet started; at least one must remain.
            int k = questionStartedList.IndexOf(false);
            // Marked before the first yield, so the question counts as started while this
            // coroutine still runs and is not picked again.
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            yield return StartCoroutine(base.QuestionSetup());
            gridPresenter.ResetGrid();
            // Sets the level data from the recorded level; the width and height read below come
            // after this update.
            dataModel.UpdateStageLevelData(question.level.Value);
            yield return StartCoroutine(base.QuestionStart());
            gridPresenter.SetCellSize(dataModel.width, dataModel.height);
            for (int i = 0; i < question.layout.Count; i++)
            {
                // Each recorded layout entry becomes one cell, given its index i.
                gridPresenter.CreateGrid(question.layout[i], i);
            }
            gridPresenter.LayoutIn();
            // Set last, so inputs for this question wait until its cells exist.
            questionReadyList[k] = true;
        }

        #endregion Game Start
    }
}
