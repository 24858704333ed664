/*
 * Replays a recorded game session on the live game views, driven by game time and not by player
 * input. Init loads the record and builds three parallel per-question lists, GameStart plays the
 * intro and starts the timer, and the first question is shown when the 3-2-1 countdown ends. After
 * that, ReplayActions runs every frame and dispatches one step at a time: PlayInput for a recorded
 * tap, QuestionSetup for the next question, or ReplayEnd. shipPosition, shipDrifting and
 * questionEndTime are shared by the drift in Update, MoveShip and SetShipPosition, so the ship and
 * the wave move together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using PelraVio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace l003_sailboat
{
    public class GameEngineReplay : GameEngineBase
    {
        List<Vector2> finalStep = new List<Vector2>();

        BackgroundViewPresenter backgroundPresenter;
        ButtonViewPresenter buttonPresenter;
        ShipViewPresenter shipPresenter;
        WaveView waveView;
        GameDataModel dataModel;

        bool gameStarted;
        bool finishAllRecord;
        GameRecord record;
        /// <summary>
        /// These three lists have one entry per question, in stage order and then question order,
        /// which is the same order the SelectMany flattening uses in ReplayActions and
        /// QuestionSetup, so index k means the same question in each list.
        /// </summary>
        List<float> questionStartTimeList;
        List<bool> questionStartedList;
        List<bool> questionReadyList;

        /// <summary>
        /// inputDetailNum is the index in record.inputRecords of the next input to replay; it only
        /// moves forward, one step per played input.
        /// </summary>
        int inputDetailNum;
        /// <summary>
        /// Nothing here assigns this, so it stays 0 and each input is timed by its first
        /// action_detail entry.
        /// </summary>
        int inputActionDetailNum;

        // The ship as the game moved it: lost ships, its place, and its drift back while a question waits.
        int shipsLost, combo;
        /// <summary>
        /// 1 is the front position; the drift in Update brings it down toward 0 as the question's
        /// time runs out.
        /// </summary>
        float shipPosition = 1, questionEndTime;
        bool shipDrifting;

        // Start is called before the first frame update
        void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        // Update is called once per frame
        void Update()
        {
            base.Update();
            if (shipDrifting)
                SetShipPosition(Mathf.Clamp01((questionEndTime - GameGM.instance.GetScaledGameTime()) / dataModel.questionTime));
            ReplayActions();
        }

        /// <summary>
        /// Each frame: the next recorded input once its question shows and its time has come; else
        /// the next question at its recorded start, once the one before it shows; else, with all
        /// played, the end.
        /// </summary>
        void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
                return;
            // This is rebuilt every frame so that an index found here matches the parallel lists
            // built in Init.
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // Past the last recorded input this gives null, which makes inputQuestion -1 and the
            // time passed below null.
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            switch (ReplayStepDue(GameGM.instance.GetUnscaledGameTime(), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList))
            {
                case ReplayStep.Input:
                    PlayInput(input, inputQuestion);
                    // The input cursor moves only on an Input step; Question and End steps leave
                    // it unchanged.
                    inputDetailNum++;
                    break;
                case ReplayStep.Question:
                    // QuestionSetup marks its question as started straight away, so the next frame
                    // does not pick the same question again.
                    StartCoroutine(QuestionSetup());
                    break;
                case ReplayStep.End:
                    // The flag is set before the coroutine starts, so the guard at the top stops
                    // all later steps.
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd());
                    break;
            }
        }

        /// <summary>
        /// A recorded tap: Continue brings the next ship; a word gets the game's right or wrong
        /// feedback (a right one boosts the ship) and the score it left.
        /// </summary>
        void PlayInput(GameInputRecord input, int k)
        {
            // The recorded action string is compared with the lowercased enum name. Continue
            // returns early, so it changes neither the score nor the question counter.
            if (input.action == InputActions.Continue.ToString().ToLower())
            {
                buttonPresenter.InactiveContinueButton();
                shipsLost++;
                StartCoroutine(NewShip());
                return;
            }
            shipDrifting = false;
            buttonPresenter.CantClick();
            // The recorded element is parsed as a button index, and int.Parse throws on a value
            // that is not a number.
            ButtonView bv = buttonPresenter.choicesButtons[int.Parse(input.element)];
            // is_correct is compared with true, so a null value counts as wrong and resets the
            // combo.
            combo = input.is_correct == true ? combo + 1 : 0;
            if (input.is_correct == true)
            {
                bv.CorrectAnim();
                // The combo is shifted and clamped to 0..9: the first correct answer in a row
                // passes 0, the fourth passes 3, and the eleventh and later pass 9.
                GameGM.instance.commonUI.AnswerCorrect(Mathf.Clamp(combo - 1, 0, 9));
                // The tween starts from the ship's current drifted position and goes through
                // SetShipPosition, so the wave follows the ship back to the front.
                StartCoroutine(MoveShip(shipPosition, true, SetShipPosition));
            }
            else
            {
                bv.WrongAnim();
                GameGM.instance.commonUI.AnswerWrong();
            }
            // The HUD shows the recorded running score rather than recomputing it, and .Value
            // throws if the record has none.
            GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
            // k is the 0-based flattened index, and the HUD counts questions from 1.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
        }

        /// <summary>
        /// The recorded time-up of an unanswered question: the wave sinks the ship and the buttons
        /// show the right word; Continue follows unless it was the last question.
        /// </summary>
        IEnumerator TimeUp(GameQuestionRecord question, int k)
        {
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= question.end_time);
            shipDrifting = false;
            combo = 0;
            buttonPresenter.CantClick();
            buttonPresenter.CorrectButtonView(question.correct_ans).TimesUpCorrectAnim();
            buttonPresenter.WrongButtonView(question.correct_ans).TimesUpWrongAnim();
            waveView.LostAnim();
            shipPresenter.DestroyAnim();
            GameGM.instance.commonUI.PlaySFX(waveView.waveSFX);
            GameGM.instance.commonUI.AnswerWrong();
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
            yield return new WaitForSeconds(1f);
            // On the last question, with k equal to Count - 1, no Continue button is shown.
            // Otherwise the recorded Continue tap later reaches PlayInput, which brings the next
            // ship.
            if (k < questionReadyList.Count - 1)
                buttonPresenter.ActiveContinueButton();
        }

        IEnumerator NewShip()
        {
            shipPresenter.DestroyCurrentShip();
            shipPresenter.CreateShip(shipsLost);
            shipPresenter.IdleAnim(0.25f);
            waveView.MoveWave(1f);
            shipPosition = 1;
            // The tween goes through SetBoostPosition rather than SetShipPosition, so shipPosition
            // stays at the 1 set above during the entry.
            yield return StartCoroutine(MoveShip(0, true, shipPresenter.SetBoostPosition));
            // The wave starts only after the ship's 0.5 s entry has finished.
            StartCoroutine(waveView.Starts());
        }

        /// <summary>
        /// Moves the ship to the front in 0.5 s, boosting as the game does if boost is set.
        /// </summary>
        IEnumerator MoveShip(float from, bool boost, DG.Tweening.Core.DOSetter<float> setPosition)
        {
            if (boost)
            {
                GameGM.instance.commonUI.PlaySFX(shipPresenter.boostSFX);
                shipPresenter.PlayParticle(true);
                shipPresenter.BoostAnim(0.25f);
            }
            // The getter always returns from, so the tween runs from that value to 1. The wait
            // below matches the 0.5 s duration, so the boost effects stop as the ship arrives.
            DOTween.To(() => from, setPosition, 1f, 0.5f);
            yield return new WaitForSeconds(0.5f);
            if (boost)
            {
                shipPresenter.PlayParticle(false);
                shipPresenter.IdleAnim(0.25f);
            }
        }

        void SetShipPosition(float position)
        {
            // Apart from the reset in NewShip, this is the only place shipPosition changes, which
            // keeps the ship, the wave and the drift value in step.
            shipPosition = position;
            shipPresenter.SetPosition(position);
            waveView.MoveWave(position);
        }

        /// <summary>
        /// The island comes in at the recorded end, then the end state with the recorded score.
        /// </summary>
        IEnumerator ReplayEnd()
        {
            // This starts 1 s before the recorded end_time, so after the 1 s island animation the
            // timer stops close to the recorded end.
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= record.end_time - 1f);
            buttonPresenter.ResetTexts();
            backgroundPresenter.EndIslandEnterAnim();
            yield return new WaitForSeconds(1f);
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);
            // Only active == true gives complete; false or null gives idleOvertime.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        public IEnumerator Init(List<GameObject> background)
        {
            // The base initialisation finishes before any cached view is used.
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();
            buttonPresenter.Init();
            shipPresenter.Init();
            waveView.Init();

            // A new background is set up only when none is present yet.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);


            // If the model holds no record, the field keeps its earlier value, and the loop below
            // reads record.stageRecords.
            if (GameGM.instance.gameRecordModel.record != null)
                record = GameGM.instance.gameRecordModel.record;

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();

            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (var question in record.stageRecords[i].questionRecords)
                {
                    // The recorded start time is cast to float to match the unscaled game time it
                    // is compared with.
                    questionStartTimeList.Add((float)question.start_time);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();

            // Listeners are told only after the record, the lists and the UI are ready.
            if (onEngineReady != null)
                onEngineReady.Invoke();

        }

        /// <summary>
        /// Caches the views and the data model from GameGM.instance. It runs first in Init because
        /// everything after it uses these fields.
        /// </summary>
        void SetupShortCut()
        {

            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            buttonPresenter = GameGM.instance.buttonPresenter;
            shipPresenter = GameGM.instance.shipPresenter;
            waveView = GameGM.instance.waveView;
            dataModel = GameGM.instance.gameDataModel;

        }

        // No live input: a tap on a word or on Continue answers nothing.
        void AssignViewEvents()
        {
            buttonPresenter.onButtonClicked.RemoveAllListeners();
            buttonPresenter.onContinueButtonClicked.RemoveAllListeners();
        }

        void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            // The HUD starts empty; the question counter and the score are later filled only from
            // recorded values.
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

            // Old listeners are removed from these events before the shared UI is set up again.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The startFromStart2 path skips the BGM and uses a shorter 0.5 s intro.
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
            backgroundPresenter.BGMoving(true);

            // The order is fixed: the target popup, then the first ship's entry, then the
            // countdown.
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            yield return StartCoroutine(NewShip());

            GameGM.instance.commonUI.Show321();
            // Clearing the listeners first means only this handler runs when the countdown ends.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                // Setting gameStarted here enables ReplayActions from the next frame on, once the
                // first question below has already been marked as started.
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                // The first question is shown directly at the countdown's end, not through
                // ReplayActions.
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // The lambda captures this local flag; the wait holds until the popup reports its end,
            // then adds 0.5 s.
            bool isTargetPopupEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                isTargetPopupEnd = true;
            });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);

            yield return new WaitUntil(() => isTargetPopupEnd);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Shows the next recorded question: the ship back to the front, its two words on the
        /// buttons where they were, then the ship drifts until the answer or the recorded time-up.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // This takes the first question not yet started, which gives questions in flattened
            // record order.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            buttonPresenter.ResetTexts();
            // A ship that drifted back is first returned to the front without a boost, which
            // delays the words by 0.5 s.
            if (shipPosition < 1)
                yield return StartCoroutine(MoveShip(shipPosition, false, SetShipPosition));
            buttonPresenter.ChangeAnim();
            // The words are sorted by element_index so each one lands on the button it was
            // recorded on.
            buttonPresenter.SetTexts(question.questionDetailRecords.OrderBy(d => d.element_index).Select(d => d.value).ToList());
            // The drift runs from 1 down to 0 over questionTime, counted in scaled game time.
            questionEndTime = GameGM.instance.GetScaledGameTime() + dataModel.questionTime;
            shipDrifting = true;
            // The question is marked ready only after its words are on the buttons.
            questionReadyList[k] = true;
            // A question with no recorded answer gets its recorded time-up scheduled instead.
            if (question.player_ans == null)
                StartCoroutine(TimeUp(question, k));
        }
    }
}
