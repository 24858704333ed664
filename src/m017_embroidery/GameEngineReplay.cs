/*
 * Replays a recorded embroidery session through the live game's presenters and HUD, with no player
 * input. Init loads the record and flattens its stages' questions into three parallel lists (start
 * time, started, ready), indexed in the same stage-then-question order that ReplayActions and
 * QuestionSetup use. GameStart runs the intro, the target popup and the countdown, whose end sets
 * gameStarted and sets up the first question. From then on, each Update calls ReplayActions, which
 * compares the unscaled game time with the recorded times to start the next question or to play
 * the end of the shown one. After the last question, QuestionEnd sets finishAllRecord, which stops
 * that loop.
 */
using PelraVio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace m017_embroidery
{
    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;
        private EmbroideryViewPresenter embroPresenter;
        private GameDataModel dataModel;
        /// <summary>
        /// Set only in the countdown-end callback; until then ReplayActions returns at once.
        /// </summary>
        private bool gameStarted;
        /// <summary>
        /// Set after the last question's end has played, and never cleared here, so the replay loop
        /// stops for good.
        /// </summary>
        private bool finishAllRecord;
        private GameRecord record;
        /// <summary>
        /// Parallel per-question lists filled in Init, one entry for each recorded question in
        /// flattened stage order.
        /// </summary>
        private List<float> questionStartTimeList;
        /// <summary>
        /// Set by QuestionSetup as its first step, before any yield, so a question is never set up
        /// twice.
        /// </summary>
        private List<bool> questionStartedList;
        /// <summary>
        /// Set only once the question's embroidery has been created; ReplayActions won't end a
        /// question before that.
        /// </summary>
        private List<bool> questionReadyList;

        private List<Vector2> finalStep = new List<Vector2>();


        /// <summary>
        /// Index into record.inputRecords of the next recorded input; it moves only when an input
        /// is played, so a miss leaves it in place for a later question.
        /// </summary>
        private int inputDetailNum;
        private int inputActionDetailNum;
        // Questions whose answer or miss has been played; right answers in a row.
        private int questionEndNum;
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
        /// Each frame: the shown question's recorded answer at its time (a miss, without an input,
        /// at the question's recorded end); else the next question at its recorded start.
        /// </summary>
        private void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            float time = GameGMBase<GameGM>.instance.GetUnscaledGameTime();
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // Index of the first unstarted question, or -1 once every question has been started.
            int next = questionStartedList.IndexOf(false);
            // A started question that has not yet ended takes priority, so the next question can
            // start only after the end of the shown one has played.
            if (questionEndNum < questionStartedList.Count(started => started))
            {
                GameQuestionRecord question = questions[questionEndNum];
                GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
                // Inputs are matched to questions only by order, so an input whose stage or
                // question index differs from the oldest unended question means that question got
                // no answer.
                if (input != null && (input.stage_index != question.stage_index || input.question_index != question.question_index))
                {
                    input = null;   // missed: the next input belongs to a later question
                }
                // With an input, its action time decides; without one, the question's end_time
                // does. For example, with an input at 3.4 the answer plays on the first frame
                // whose time is at least 3.4.
                if (questionReadyList[questionEndNum] && time >= (input != null ? input.action_detail[inputActionDetailNum].t : question.end_time))
                {
                    StartCoroutine(QuestionEnd(question, input, questionEndNum == questions.Count - 1));
                    // QuestionEnd has already run up to its first yield here, so it read
                    // questionEndNum before this increment.
                    inputDetailNum += input != null ? 1 : 0;
                    questionEndNum++;
                }
            }
            else if (next >= 0 && time >= questionStartTimeList[next])
            {
                StartCoroutine(QuestionSetup());
            }
        }

        /// <summary>
        /// A recorded answer (Same left, Different right) moves the embroidery to its side, a miss
        /// moves it down; the feedback the game gave and the score it left; after the last
        /// question, the end.
        /// </summary>
        private IEnumerator QuestionEnd(GameQuestionRecord question, GameInputRecord input, bool last)
        {
            // A null is_correct counts as wrong.
            bool isCorrect = question.is_correct == true;
            if (input != null)
            {
                // An element of "0" is the left side; any other value is taken as the right side.
                bool isLeft = input.element == "0";
                if (isCorrect) embroPresenter.PlayCorrect(isLeft); else embroPresenter.PlayWrong(isLeft);
                if (isLeft) embroPresenter.MoveLeft(); else embroPresenter.MoveRight();
            }
            else
            {
                embroPresenter.MoveDown();
            }
            // marks_cumulative must be set, since Value on a null nullable throws. questionEndNum
            // still holds this question's zero-based index, so the first question shows as 1.
            GameGMBase<GameGM>.instance.commonUI.hud.SetGameScore(question.marks_cumulative.Value);
            GameGMBase<GameGM>.instance.commonUI.hud.UpdateCurrentQuestion(questionEndNum + 1);
            // Any wrong or missed answer resets the combo; AnswerCorrect gets 0 for the first
            // right answer in a row and 9 from the tenth onward.
            combo = isCorrect ? combo + 1 : 0;
            if (isCorrect)
            {
                GameGMBase<GameGM>.instance.commonUI.AnswerCorrect(Mathf.Clamp(combo - 1, 0, 9));
            }
            else
            {
                GameGMBase<GameGM>.instance.commonUI.AnswerWrong();
            }
            yield return new WaitForSeconds(1f);
            // The final score and end popup wait until the last answer's one-second feedback has
            // played.
            if (last)
            {
                finishAllRecord = true;
                GameGMBase<GameGM>.instance.StopGameTimer();
                GameGMBase<GameGM>.instance.commonUI.hud.SetGameScore(record.marks.Value);
                // The end state is complete only when active is true; false or null gives
                // idleOvertime.
                GameGMBase<GameGM>.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
            }
        }

        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());
            SetupShortCut();

            GameGMBase<GameGM>.instance.sharedViewPresenter.Init();
            embroPresenter.Init();
            backgroundPresenter.Init();
            // Don't reinitialize the background if it has been set
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            // Particles stay off until the countdown ends.
            backgroundPresenter.ParticlesActive(false);

            // Setup record
            if (GameGMBase<GameGM>.instance.gameRecordModel.record != null)
            {
                record = GameGMBase<GameGM>.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // Walks the stages in order, matching the SelectMany order used elsewhere, so index k
            // names the same question in every list; start_time must be set.
            for (int s = 0; s < record.stageRecords.Count; s++)
            {
                foreach (var questionRecord in record.stageRecords[s].questionRecords)
                {
                    questionStartTimeList.Add(questionRecord.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            // Listeners are cleared and the HUD is set up before onEngineReady fires, so a caller
            // waiting on it finds the UI ready.
            AssignViewEvents();
            SetupCommonUI();
            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        private void SetupShortCut()
        {
            backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;
            embroPresenter = GameGMBase<GameGM>.instance.embroideryViewPresenter;

            dataModel = GameGMBase<GameGM>.instance.gameDataModel;
        }

        // No live input: Same and Different answer nothing.
        private void AssignViewEvents()
        {
            embroPresenter.onButtonClicked.RemoveAllListeners();
        }

        private void SetupCommonUI()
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
            pauseMenuData.quickRecapPrefab = GameGMBase<GameGM>.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGMBase<GameGM>.instance.tutorialDataModel.GetQuickRecapString();

            // Clears handlers attached by earlier setups before the common UI is configured.
            GameGMBase<GameGM>.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }



        /// <summary>
        /// Hides the base GameStart. startFromStart2 skips the BGM and uses the Start2 intro with a
        /// 0.5 s wait instead of 1 s.
        /// </summary>
        public new IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());
            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGMBase<GameGM>.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1.0f);
            }

            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGMBase<GameGM>.instance.commonUI.Show321();
            // Cleared first so that only this callback runs when the countdown ends.
            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGMBase<GameGM>.instance.StartGameTimer();
                gameStarted = true;
                backgroundPresenter.ParticlesActive(true);
                // gameStarted is set before QuestionSetup starts, and QuestionSetup marks question
                // 0 started at once, so the next ReplayActions won't start it again.
                dataModel.gameStartTime = GameGMBase<GameGM>.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool closed = false;
            GameGMBase<GameGM>.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            // The popup's end event sets this local flag, which WaitUntil then polls.
            GameGMBase<GameGM>.instance.commonUI.onTargetPopupEnd.AddListener(() => closed = true);
            GameGMBase<GameGM>.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => closed);
            yield return new WaitForSeconds(.5f);
        }

        /// <summary>
        /// Shows the next recorded embroidery. At the stage's start the one to remember comes
        /// first for one answer time: the record keeps it only through the first question, the same
        /// or, where different, taken as that one with its first varying layer one id back.
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // Marking the question started before the first yield means the next Update already
            // sees it started and waits on its ready flag.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            EmbroideryAttrRecord attr = question.questionDetailRecords[0].embroidery_attr;
            // A missing top layer is passed as -1.
            int[] current = { attr.color_index.Value, attr.btm_index.Value, attr.mid_index.Value, attr.top_index ?? -1 };
            yield return StartCoroutine(base.QuestionSetup());
            // Only the call from the countdown passes true, so in a replay only the first question
            // shows the embroidery to remember.
            if (stageUpdate)
            {
                int[] first = (int[])current.Clone();
                if (question.correct_ans == 1)
                {
                    int[] pools = { dataModel.colorPool, dataModel.bottomPool, dataModel.middlePool, dataModel.topPool };
                    // The first layer whose pool has more than one option is stepped back one id,
                    // wrapping. For example, with colorPool 1, bottomPool 4 and btm_index 0, the
                    // bottom index becomes (0 + 4 - 1) % 4 = 3.
                    int layer = System.Array.FindIndex(pools, pool => pool > 1);
                    first[layer] = (first[layer] + pools[layer] - 1) % pools[layer];
                }
                embroPresenter.CreateEmbro(first[0], first[1], first[2], first[3]);
                // The embroidery to remember stays for one answer time, then moves down before the
                // question itself appears.
                yield return new WaitForSeconds(dataModel.questionTime);
                embroPresenter.MoveDown();
                yield return new WaitForSeconds(0.5f);
            }
            yield return StartCoroutine(base.QuestionStart());
            embroPresenter.CreateEmbro(current[0], current[1], current[2], current[3]);
            // From here on, ReplayActions may play this question's answer or miss.
            questionReadyList[k] = true;
        }
    }
}
