/*
 * Replays a recorded round of the card-drop game instead of taking live taps: after the start
 * animation, target popup and 3-2-1 countdown, each Update compares unscaled game time against the
 * record and plays at most one due event. Init flattens the record's stages into one question list
 * and one card list, beside parallel lists of start times, started flags and ready flags that
 * share the same flat index. QuestionSetup shows a question's hints and sets its ready flag, which
 * gates both that question's recorded taps and the start of the next question. Cards leaving the
 * detector report through CardCheckAnswer, which counts recorded misses, and once every tap, card
 * and miss has played, ReplayEnd slows the board and shows the end popup.
 */
using PelraVio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace a013_dropcard
{
    public class GameEngineReplay : GameEngineBase
    {
        private List<Vector2> finalStep = new List<Vector2> {};

        private BackgroundViewPresenter backgroundPresenter;
        private LineViewPresenter linePresenter;
        private CardViewPresenter cardPresenter;
        private HintViewPresenter hintPresenter;
        private GameDataModel dataModel;

        bool gameStarted;
        bool finishAllRecord;
        private GameRecord record;

        /// <summary>
        /// Parallel lists built in Init, one entry per question in stage-then-question order, so
        /// index k here is the same k used in questions and by the HUD's question count.
        /// </summary>
        private List<float> questionStartTimeList;
        /// <summary>
        /// Set by QuestionSetup; the first false entry is the next question to start.
        /// </summary>
        private List<bool> questionStartedList;
        /// <summary>
        /// Set at the end of QuestionSetup; a question's taps wait on it, and so does the question
        /// after it.
        /// </summary>
        private List<bool> questionReadyList;
        
        /// <summary>
        /// Index of the next input record to play; ReplayActions plays them strictly in list order.
        /// </summary>
        private int inputDetailNum;
        /// <summary>
        /// Index into the pending input's action_detail whose t decides when that tap plays.
        /// </summary>
        private int inputActionDetailNum;

        // The hints (one a question), the cards as they dropped, and the cards that left the
        // detector untapped though they matched.
        private List<GameQuestionRecord> questions;
        private List<GameQuestionDetailRecord> cards;
        /// <summary>
        /// Index of the next card to drop; cards drop in flattened question order, so a card waits
        /// for every card before it in that list even if its own start_time has passed.
        /// </summary>
        private int cardNum;
        /// <summary>
        /// Counts misses shown by CardCheckAnswer; the replay ends only once it matches the
        /// record's untouched, incorrect cards.
        /// </summary>
        private int missedNum;

        private void Start()
        {
            // Both flags keep ReplayActions idle until the countdown callback in GameStart sets
            // gameStarted.
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update()
        {
            base.Update();
            ReplayActions();
		}

        /// <summary>
        /// Each frame: the next recorded tap once its hint shows and its time has come; else the
        /// next card at its recorded drop; else the next hint at its recorded start, once the one
        /// before it shows; else, with all played and every recorded miss shown, the end. The
        /// cards slide through the detector on their own.
        /// </summary>
        private void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            float time = GameGM.instance.GetUnscaledGameTime();
            // -1 once every question has started. Index 0 is marked started in the same countdown
            // callback that sets gameStarted, so by the first active frame next is at least 1 or
            // -1.
            int next = questionStartedList.IndexOf(false);
            if (inputDetailNum < record.inputRecords.Count)
            {
                GameInputRecord input = record.inputRecords[inputDetailNum];
                // Matches the tap to its question by stage and question index, giving the flat
                // index k used for the ready check and the HUD.
                int inputQuestion = questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
                // A tap never plays before its question's hints are shown, even if its recorded
                // time has passed.
                if (questionReadyList[inputQuestion] && time >= input.action_detail[inputActionDetailNum].t)
                {
                    PlayInput(input, inputQuestion);
                    inputDetailNum++;
                    // Returning here limits each frame to one event; a tap takes priority over a
                    // card drop or a question start due in the same frame.
                    return;
                }
            }
            if (cardNum < cards.Count && time >= cards[cardNum].start_time)
            {
                GameQuestionDetailRecord card = cards[cardNum++];
                CardAttr attr = new CardAttr();
                attr.colorID = card.card_attr.color_index;
                // A card with no recorded pattern gets -1.
                attr.patternID = card.card_attr.pattern_index ?? -1;
                // line_index indexes the full line array, not only the active lines.
                LineView line = linePresenter.lineViewTotalArray[card.line_index.Value];
                cardPresenter.CreateCard(attr, line.attr, line.transform, false);
                return;
            }
            if (next >= 0)
            {
                // The previous question must be ready before the next starts. QuestionSetup
                // finishes without yielding, so started and ready flip in the same frame.
                if (time >= questionStartTimeList[next] && questionReadyList[next - 1])
                {
                    StartCoroutine(QuestionSetup());
                }
            }
            else if (inputDetailNum == record.inputRecords.Count && cardNum == cards.Count && missedNum == cards.Count(c => !c.is_touched && c.is_correct == false))
            {
                // Set before the coroutine starts so later frames return early and ReplayEnd runs
                // once.
                finishAllRecord = true;
                StartCoroutine(ReplayEnd());
            }
        }

        private CardView Card(string element)
        {
            // Matches the recorded element string against each live card's ID as text; First
            // throws if no card on the board matches.
            return cardPresenter.cardParent.GetComponentsInChildren<CardView>().First(c => c.attr.cardID.ToString() == element);
        }

        /// <summary>
        /// A recorded tap: the card it hit, with the game's feedback for a right or a wrong card,
        /// the score it left and, for a right one, the next hint's count.
        /// </summary>
        private void PlayInput(GameInputRecord input, int k)
        {
            CardView view = Card(input.element).OnAfterTapAction();
            if (input.is_correct == true)
            {
                // Combo is 1-based in the record; for example combo 3 plays animation and sound
                // tier 2.
                view.PlayCorrectAnim(input.combo.Value - 1);
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, input.combo.Value - 1);
                // k is the zero-based flat question index, so the HUD shows k + 1 after a correct
                // tap.
                GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
            }
            else
            {
                view.PlayWrongAnim();
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
                LoseLife(view.attr.belongingLineID);
            }
            // The record holds the running score after this tap, so the HUD is set, not added to.
            GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
        }

        /// <summary>
        /// A card leaving the detector untapped: a recorded miss costs a life.
        /// </summary>
        private void CardCheckAnswer(CardView view, bool isUserInput, PointerEventData data)
        {
            GameQuestionDetailRecord card = cards.Find(c => c.element_index == view.attr.cardID.ToString());
            // Only a card leaving the detector on its own, never tapped and recorded with
            // is_correct false, counts as a miss; other cards pass with no effect.
            if (!isUserInput && !card.is_touched && card.is_correct == false)
            {
                missedNum++;
                LoseLife(view.attr.belongingLineID);
            }
        }

        private void LoseLife(int lineID)
        {
            // Life is only shown on the HUD here; nothing in this class ends the replay when it
            // reaches zero.
            dataModel.currentLife--;
            GameGM.instance.commonUI.hud.UpdateLife(dataModel.currentLife);
            StartCoroutine(RedLine(lineID));
        }

        private IEnumerator RedLine(int lineID)
        {
            // If two misses hit the same line close together, the first coroutine to finish turns
            // the red line off.
            linePresenter.SetRedLine(lineID, true);
            yield return new WaitForSeconds(dataModel.redLineTime);
            linePresenter.SetRedLine(lineID, false);
        }

        /// <summary>
        /// The lines and the cards on them slow to a stop, then the end.
        /// </summary>
        private IEnumerator ReplayEnd()
        {
            // Line slowdown runs alongside; only the card slowdown is awaited before the pause.
            StartCoroutine(linePresenter.SlowLinesAnimation(30));
            yield return StartCoroutine(cardPresenter.SlowCardsAnimation(30));
            yield return new WaitForSeconds(1f);
            GameGM.instance.StopGameTimer();
            // Shows the record's final marks rather than the last cumulative tap score.
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            // An active record ends as complete; any other value, including null, shows the
            // idle-overtime state.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            // Must run first: the presenter fields it fills are null until then.
            SetupShortCut();

            backgroundPresenter.Init();
            // The shared presenter is initialised before the card and hint presenters because they
            // take its colour and pattern pools.
            GameGM.instance.sharedViewPresenter.Init();
            linePresenter.Init();
            cardPresenter.Init(GameGM.instance.sharedViewPresenter.colorPool, GameGM.instance.sharedViewPresenter.patternPool);
            hintPresenter.Init(GameGM.instance.sharedViewPresenter.colorPool, GameGM.instance.sharedViewPresenter.patternPool);
            // Reuses a background already on screen and builds one only when none exists.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);
            backgroundPresenter.PlayCurtainReset();

            // With no record in the model, record keeps whatever it already held.
            if (GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            for(int i=0; i<record.stageRecords.Count; i++)
            {
                foreach(GameQuestionRecord r in record.stageRecords[i].questionRecords)
                {
                    questionStartTimeList.Add(r.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }
            
            // Same stage-then-question order as the parallel lists above, so indices line up.
            questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // Cards follow question order, each question's detail records in turn; ReplayActions
            // drops them in this order.
            cards = questions.SelectMany(q => q.questionDetailRecords).ToList();

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();

            if (onEngineReady != null)
                onEngineReady.Invoke();
        }

        private void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            linePresenter = GameGM.instance.lineViewPresenter;
            cardPresenter = GameGM.instance.cardViewPresenter;
            hintPresenter = GameGM.instance.hintViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on a card answers nothing. A card leaving the detector shows its
        // recorded miss.
        private void AssignViewEvents()
        {
            // Clearing first keeps repeated Init calls from counting each miss more than once.
            cardPresenter.onCardCheckAnswer.RemoveAllListeners();
            cardPresenter.onCardCheckAnswer.AddListener(CardCheckAnswer);
        }

        private void SetupCommonUI()
        {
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
            hudData.hasLife = true;

            PauseMenuDataClass pauseData = new PauseMenuDataClass();
            pauseData.chineseName = dataModel.gameChineseName;
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // The replay drops any quick recap drag and pause button handlers before the common UI
            // is set up.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The alternate start plays its own animation, waits 0.5 s and does not start the
            // background music.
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
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            // Game time, the start stamp and the first question all begin when the countdown ends,
            // which is the zero point for the recorded times.
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => {
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                // The first question is set up with stageUpdate so the lines start moving.
                StartCoroutine(QuestionSetup(true));
            });

        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool isTargetPopupEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => {
                isTargetPopupEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore,type);
            // Waits for the popup's end event, then a further half second.
            yield return new WaitUntil(() => isTargetPopupEnd);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Shows the next recorded hint (its colour, its pattern or both); at the stage's start the
        /// lines run as recorded (a line with no record stands still).
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // Takes the first question not yet started; ReplayActions checks for one before
            // calling.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = questions[k];
            if (stageUpdate)
            {
                // Line settings come from the stage that owns this question.
                List<LineConfigRecord> lines = record.stageRecords.Find(s => s.stage_index == question.stage_index).line_config;
                for (int i = 0; i < lines.Count; i++)
                {
                    // A null line entry stands still at speed 0; otherwise the recorded direction
                    // string is parsed by enum name, which throws on a name LineDirection lacks.
                    linePresenter.SetupLine(i, lines[i] == null ? 0 : lines[i].speed, lines[i] == null ? LineDirection.stop : (LineDirection)System.Enum.Parse(typeof(LineDirection), lines[i].direction), 0, 0);
                }
                // Only lines with a record become active, and the active view array is rebuilt
                // from those indices in the same order.
                linePresenter.activeLineIndexList = Enumerable.Range(0, lines.Count).Where(i => lines[i] != null).ToList();
                linePresenter.lineViewActiveArray = linePresenter.activeLineIndexList.Select(i => linePresenter.lineViewTotalArray[i]).ToArray();
                linePresenter.PlayLinesAnimation();
            }
            hintPresenter.ClearHints();
            // Colour and pattern hints are each optional; a question can show one or both.
            if (question.correct_color_index != null)
            {
                hintPresenter.SetupHintView(true, question.correct_color_index.Value);
            }
            if (question.correct_pattern_index != null)
            {
                hintPresenter.SetupHintView(false, question.correct_pattern_index.Value);
            }
            questionReadyList[k] = true;
            // No wait happens, so the whole setup runs inside the StartCoroutine call.
            yield break;
        }
    }
}
