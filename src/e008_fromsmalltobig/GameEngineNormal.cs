/*
 * Runs the from-small-to-big question loop. PlayStart opens the record and returns QuestionSetup,
 * which resets the per-question state and passes CreateQuestion's labels to QuestionStart, which
 * lays them out and enables input. Each label tap goes through AnswerCheck: it compares the tapped
 * value with answerOrder at the position given by the taps so far, scores the tap through
 * ScoreCalculation and, on a wrong tap or the last correct one, starts QuestionEnd. QuestionEnd
 * records the outcome, clears the labels and either loops back to QuestionSetup(false) or ends the
 * game. Record timestamps and reaction times use the unscaled clock, and the time bonus uses the
 * scaled one.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace e008_fromsmalltobig
{
    /// <summary>
    /// Normal mode: each question lays out cardNum labels whose values climb from a random start by
    /// 1..spaceRange; the player taps them from the smallest to the largest. A correct tap earns
    /// baseScore; the tap that clears the question adds correctBonus and a time bonus. A wrong tap
    /// ends the question. The game ends after totalQuestion questions.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Unscaled time of the previous tap, or of the labels becoming tappable. Each tap's
        /// reaction time is measured from it.
        /// </summary>
        float lastReactTime;
        /// <summary>
        /// Scaled time at which input opened. The clearing tap's time bonus is measured from it.
        /// </summary>
        float questionStartTime;
        /// <summary>
        /// Marks earned in the current question. It is reset in QuestionSetup and recorded against
        /// QuestionLimit after every tap.
        /// </summary>
        int questionScore;
        /// <summary>
        /// Values in the order they must be tapped. CreateQuestion fills it in ascending order.
        /// </summary>
        List<int> answerOrder;
        /// <summary>
        /// Values tapped so far in this question, including a wrong one. Its Count is the index in
        /// answerOrder of the value expected next.
        /// </summary>
        List<int> playerAns;
        /// <summary>
        /// Labels shown in this question, kept so that QuestionEnd can record each one's
        /// disappearance.
        /// </summary>
        List<LabelView> labels;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        LabelViewPresenter labelPresenter;
        GameRecordModel recordModel;

        int Stage { get { return dataModel.currentStage; } }
        int Question { get { return dataModel.currentQuestion; } }
        /// <summary>
        /// Unscaled game time, used for every record timestamp and for reaction times.
        /// </summary>
        float Now { get { return GameGM.instance.GetUnscaledGameTime(); } }
        /// <summary>
        /// TimeBonus(0) clamps 0 up to minTime, so this is the bonus for the fastest time that
        /// counts. For example, maxTime 10, minTime 2, timeGap 2 and bonus 5 give floor(8 / 2) * 5
        /// = 20.
        /// </summary>
        int MaxTimeBonus { get { return TimeBonus(0); } }
        /// <summary>
        /// The most a question can earn: baseScore for every card plus the clearing bonus and the
        /// largest time bonus. For example, 5 cards at 10 each, plus 20, plus 20 gives 90.
        /// </summary>
        int QuestionLimit { get { return dataModel.cardNum * dataModel.baseScore + dataModel.correctBouns + MaxTimeBonus; } }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            labelPresenter = GameGM.instance.labelViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            labelPresenter.Init();
            // InitGame runs again on a restart, and the background already set up is kept.
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Listeners are removed before they are added, so that a repeated InitGame does not
            // register AnswerCheck twice.
            labelPresenter.onLabelClickedListener.RemoveAllListeners();
            labelPresenter.onLabelClickedListener.AddListener(AnswerCheck);
            // Canvas pointer-downs are logged through InvalidInputReceive.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        /// <summary>
        /// HUD Type0 with the star thresholds and the question count, and no question timer.
        /// </summary>
        protected override HUDDataClass HUDData()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type0;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;
            return hudData;
        }

        protected override void QuickRecapData(PauseMenuDataClass pauseData)
        {
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
        }

        //------Game----------
        protected override IEnumerator PlayStartAnim(bool startFromStart2)
        {
            // A start from Start2 plays the shorter animation and leaves the BGM as it is. A full
            // start also starts the music.
            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                ui.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }
        }

        protected override IEnumerator PlayStart()
        {
            // The record must exist before the start time and the stage and question data are
            // saved into it.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();
            // Returns QuestionSetup's enumerator for the caller to run. Passing true opens the
            // stage record for the first question.
            return QuestionSetup(true);
        }

        IEnumerator QuestionSetup(bool stageUpdate)
        {
            yield return StartCoroutine(base.QuestionSetup());
            // Only the first question opens the stage. stageScore and stageScoreLimit then build
            // up over every question until the game ends.
            if (stageUpdate)
            {
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(Stage, Now);
            }
            questionScore = 0;
            playerAns = new List<int>();
            labels = new List<LabelView>();
            // CreateQuestion runs before QuestionStart, because it also refills answerOrder.
            // QuestionStart is started as its own coroutine and is not awaited.
            StartCoroutine(QuestionStart(CreateQuestion()));
        }

        /// <summary>
        /// Values start in minStart..maxStart and each next one is 1..spaceRange higher, so they
        /// are distinct and answerOrder is already sorted. pickEleType kinds out of totalEleType
        /// (digits, dots, Chinese numerals, formulas, discounts) are dealt over the shuffled
        /// positions, so each picked kind shows up.
        /// </summary>
        List<LabelAttr> CreateQuestion()
        {
            answerOrder = new List<int>();
            // The upper bound of Random.Range for ints is exclusive, hence the +1 to include
            // maxStart. For example, minStart 1, maxStart 5, spaceRange 3 and cardNum 4 could give
            // a start of 3 and steps of 2, 1 and 3, so 3, 5, 6, 9.
            int value = Random.Range(dataModel.minStart, dataModel.maxStart + 1);
            for (int i = 0; i < dataModel.cardNum; i++)
            {
                answerOrder.Add(value);
                // Each step is at least 1, so the values stay distinct. The step taken after the
                // last card is never used.
                value += Random.Range(1, dataModel.spaceRange + 1);
            }

            List<int> kinds = new List<int>();
            // Kind ids run 0..totalEleType-1. After the shuffle, the first pickEleType ids (at
            // least 1, at most all of them) are the kinds used.
            for (int i = 0; i < dataModel.totalEleType; i++)
            {
                kinds.Add(i);
            }
            HelperFunctions.Shuffle(kinds);
            kinds = kinds.GetRange(0, Mathf.Clamp(dataModel.pickEleType, 1, kinds.Count));

            // The display order is shuffled on a copy, so answerOrder stays sorted.
            List<int> shown = new List<int>(answerOrder);
            HelperFunctions.Shuffle(shown);
            List<LabelAttr> attrs = new List<LabelAttr>();
            for (int i = 0; i < shown.Count; i++)
            {
                // Kinds are dealt round-robin. With 5 labels and kinds [k0, k1], the labels get
                // k0, k1, k0, k1, k0, so every picked kind appears whenever cardNum is at least
                // the number of kinds. posIndex is the label's slot in the shuffled order.
                LabelAttr attr = MakeLabel(shown[i], kinds[i % kinds.Count]);
                attr.posIndex = i;
                attrs.Add(attr);
            }
            return attrs;
        }

        /// <summary>
        /// A kind that cannot show the value (dots beyond the dice art, a Chinese numeral or a
        /// discount for 0) falls back to plain digits; typeIndex is the kind actually shown.
        /// </summary>
        LabelAttr MakeLabel(int value, int kind)
        {
            LabelAttr attr = null;
            string[,] words = dataModel.chineseWords;
            // Kind 1 draws dots only for values from 1 up to the number of dice images.
            if (kind == 1 && value >= 1 && value <= labelPresenter.dices.Length)
            {
                attr = new LabelAttr("dice", value);
            }
            else if (kind == 2 && value > 0 && value < 100)
            {
                // Kind 2 covers 1..99. The tens character comes from row 1 of chineseWords at
                // value/10 and the units character from row 0 at value%10, so 47 uses words[1,4]
                // and words[0,7].
                attr = new LabelAttr(words[1, value / 10] + words[0, value % 10], value);
            }
            else if (kind == 3)
            {
                // Kind 3 shows a formula equal to the value, with even odds of each form: a plus
                // (value − a) with a in 0..value, so 7 can be "3+4", or (value + b) minus b with b
                // in 1..9, so 7 with b 5 is "12-5".
                int b = Random.Range(1, 10);
                int a = Random.Range(0, value + 1);
                attr = Random.value < 0.5f ? new LabelAttr(a + "+" + (value - a), value) : new LabelAttr((value + b) + "-" + b, value);
            }
            else if (kind == 4 && value > 0)
            {
                // Paying rate/10 of the price gives the value, e.g. 70 at 二折 (-80%) is 14.
                List<int> rates = new List<int>();
                // Only rates that divide value*10 are kept, so that the shown price value*10/rate
                // is a whole number. r = 1 always qualifies, so the list is never empty. For
                // example, 9 gives 90, which keeps 1, 2, 3, 5, 6 and 9.
                for (int r = 1; r < 10; r++)
                {
                    if (value * 10 % r == 0)
                    {
                        rates.Add(r);
                    }
                }
                int rate = HelperFunctions.ChooseRandomly(rates);
                // With even odds, the discount is shown either as the rate's character followed by
                // 折 or as a percentage off: rate 3 gives "-70%".
                string discount = Random.value < 0.5f ? words[0, rate] + "折" : "-" + (100 - rate * 10) + "%";
                // Continuing the example, 9 at rate 3 shows a price of 90 / 3 = 30 with its
                // discount text, while actualValue stays 9.
                attr = new LabelAttr((value * 10 / rate).ToString(), value, discount);
            }
            else
            {
                // kind is reset to 0, so the recorded type matches the plain digits actually
                // shown.
                kind = 0;
                attr = new LabelAttr(value.ToString(), value);
            }
            attr.typeIndex = kind;
            return attr;
        }

        IEnumerator QuestionStart(List<LabelAttr> attrs)
        {
            yield return StartCoroutine(base.QuestionStart());
            recordModel.CreateStartQuestionData(Stage, Question, Now);

            // Up to 4 labels go 2 per row and more go 3 per row. Rows are rounded up, so 5 labels
            // give (5 + 2) / 3 = 2 rows.
            int perRow = attrs.Count <= 4 ? 2 : 3;
            labelPresenter.ResetRow();
            labelPresenter.CreateRow((attrs.Count + perRow - 1) / perRow, perRow);
            labelPresenter.EnableLayouts();
            foreach (LabelAttr attr in attrs)
            {
                // colorIndex 0..3 maps to genColorPool[colorIndex / 2, colorIndex % 2], so 3 picks
                // [1,1].
                int colorIndex = Random.Range(0, 4);
                CardAttrRecord card = new CardAttrRecord();
                card.pos_index = attr.posIndex;
                card.type = attr.typeIndex;
                card.value = attr.actualValue;
                card.color_index = colorIndex;
                card.display_value = attr.displayText + attr.discountText;
                recordModel.SaveQuestionDetailRecords(Stage, Question, Now, card);
                // The label's row is posIndex / perRow. With 3 per row, posIndex 4 goes in row 1.
                labelPresenter.InitLabel(attr, attr.posIndex / perRow, labelPresenter.genColorPool[colorIndex / 2, colorIndex % 2]);
            }
            // The presenter's label list is read only after every InitLabel call has run.
            labels.AddRange(labelPresenter.listOfLabels);
            labelPresenter.PlayStartAnim();
            yield return new WaitForSeconds(0.5f);

            // Both clocks start after the 0.5 s appear animation, so the animation counts neither
            // toward reaction time nor toward the time bonus.
            questionStartTime = GameGM.instance.GetScaledGameTime();
            lastReactTime = Now;
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void AnswerCheck(LabelView lv, PointerEventData data)
        {
            // Taps are ignored while game input is off or when the label can no longer be clicked.
            if (!CheckInputEnabled(InputGroupType.game) || !lv.canClick)
            {
                return;
            }
            lv.AfterClick();
            float reactionTime = Now - lastReactTime;
            lastReactTime = Now;
            dataModel.totalLabelClicked++;
            dataModel.totalReactionTime += reactionTime;

            // Only the smallest value not yet tapped is correct.
            bool isCorrect = lv.attr.actualValue == answerOrder[playerAns.Count];
            // A wrong value is also added, so the saved player answer ends with the wrong tap.
            // Indexing stays in range: QuestionEnd turns game input off as its first step, on a
            // wrong tap or after the last correct one.
            playerAns.Add(lv.attr.actualValue);
            // The question is cleared only when the tap that completes the sequence is correct.
            bool cleared = isCorrect && playerAns.Count == answerOrder.Count;
            recordModel.SaveClick(Stage, Question, Now, reactionTime, isCorrect, lv.attr.posIndex, Camera.main.ScreenToWorldPoint(data.position));
            // ScoreCalculation runs after the Add, so playerAns.Count already includes this tap.
            ScoreCalculation(isCorrect, cleared, lv.attr.posIndex);

            if (isCorrect)
            {
                dataModel.correctLabelCount++;
                lv.CorrectClickedAnim(labelPresenter.correctOrWrongColor[0]);
                lv.CorrectParticle();
                // The sound gets the tap's zero-based position in the sequence.
                ui.PlaySFX(CommonGameSoundType.correct, playerAns.Count - 1);
            }
            else
            {
                lv.WrongClickedAnim(labelPresenter.correctOrWrongColor[1]);
                lv.WrongParticle();
            }

            // Any other tap leaves input open for the next tap.
            if (!isCorrect || cleared)
            {
                StartCoroutine(QuestionEnd(isCorrect));
            }
        }

        int TimeBonus(float time)
        {
            // The time is clamped to minTime..maxTime, and the bonus is floor((maxTime − time) /
            // timeGap) * timeGapBouns. For example, maxTime 10, timeGap 2, bonus 5 and 5.3 s give
            // floor(2.35) = 2, so 10 points. Any time at or above maxTime earns 0.
            float clamped = Mathf.Clamp(time, dataModel.minTime, dataModel.maxTime);
            return Mathf.FloorToInt((dataModel.maxTime - clamped) / dataModel.timeGap) * dataModel.timeGapBouns;
        }

        /// <summary>
        /// A correct tap earns baseScore; the clearing tap adds correctBonus plus the time bonus for
        /// the time since the labels appeared. The tap's limit is what the same tap could have
        /// earned at best; the question's limit goes into the stage limit when it ends.
        /// </summary>
        void ScoreCalculation(bool isCorrect, bool cleared, int posIndex)
        {
            // lastTap depends only on the count and not on correctness. A wrong final tap is
            // therefore still measured against the full clearing limit.
            bool lastTap = playerAns.Count == answerOrder.Count;
            // For example, baseScore 10, correctBouns 20 and MaxTimeBonus 20 give a limit of 10 on
            // each earlier tap and 50 on the last.
            int limit = dataModel.baseScore + (lastTap ? dataModel.correctBouns + MaxTimeBonus : 0);
            int marks = 0;
            if (isCorrect)
            {
                marks = dataModel.baseScore;
                if (cleared)
                {
                    // The elapsed time is scaled time since the labels became tappable.
                    marks += dataModel.correctBouns + TimeBonus(GameGM.instance.GetScaledGameTime() - questionStartTime);
                }
            }
            questionScore += marks;
            dataModel.stageScore += marks;
            dataModel.currentScore += marks;

            // Every tap rewrites these records with the running totals, so the question and game
            // marks are current even if the game stops mid-question.
            recordModel.SaveInputMarks(Stage, Question, posIndex, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(Stage, Question, posIndex, marks, dataModel.currentScore, limit, isCorrect);
            recordModel.SaveQuestionMarks(Stage, Question, questionScore, dataModel.currentScore, QuestionLimit);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
        }

        IEnumerator QuestionEnd(bool isCorrect)
        {
            // Input is turned off before the first yield, so no tap can land while the question is
            // ending.
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            // The HUD shows the number of the next question.
            ui.hud.UpdateCurrentQuestion(Question + 1);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                ui.AnswerCorrect(0, false);
            }
            else
            {
                ui.AnswerWrong(true);
            }

            // The full QuestionLimit is added even when a wrong tap ended the question early, so
            // the stage limit is the number of questions played times QuestionLimit.
            dataModel.stageScoreLimit += QuestionLimit;
            recordModel.SaveStageMarks(Stage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            // Every label of the question is recorded as disappearing at the same moment.
            foreach (LabelView lv in labels)
            {
                recordModel.SaveQuestionDetailDisappear(Stage, Question, lv.attr.posIndex, Now);
            }
            QuestionData qData = new QuestionData();
            qData.correctAns = answerOrder;
            qData.playerAns = playerAns;
            qData.isCorrect = isCorrect;
            recordModel.SaveEndQuestionRemainData(Stage, Question, qData);
            recordModel.CreateEndQuestionRecord(Stage, Question, Now);

            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(labelPresenter.PlayEndAnim());
            // The labels and rows are cleared only after the end animation has finished.
            SceneClear();

            // currentQuestion is zero-based, so the question with index totalQuestion−1 is the
            // last one.
            if (Question < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                // Passing false keeps the stage that was opened at the start.
                StartCoroutine(QuestionSetup(false));
            }
            else
            {
                recordModel.CreateEndStageRecord(Stage, Now);
                GameEnd(GameEndState.complete);
            }
        }

        protected override void SceneClear()
        {
            labelPresenter.ResetLabel();
            labelPresenter.ResetRow();
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // The three stats are correct questions, correct taps and average reaction time per
            // tap.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.correctLabelCount.ToString();
            // Max(1, …) keeps the divisor at least 1 when nothing was tapped. For example, 6.3 s
            // over 7 taps shows "0.90".
            dataModel.stats[2].value = (dataModel.totalReactionTime / Mathf.Max(1, dataModel.totalLabelClicked)).ToString("0.00");
            recordModel.SaveStats(dataModel.stats);
        }

        protected override void PlayEndAnim(int starNum)
        {
            backgroundPresenter.PlayEndAnim();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // The press position is converted to world space and cast to Vector2, which drops z.
            recordModel.SaveAssortedInput(Stage, Question, AssortedInput.invalid, Now, (Vector2)Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause----------
        protected override void OnPause()
        {
            backgroundPresenter.PlayPauseAnim();
        }

        protected override void ResumePlay()
        {
            backgroundPresenter.PlayResumeAnim();
        }

        protected override void ShowPauseMenu(HUDDataClass hudData, PauseMenuDataClass pauseData)
        {
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }

        protected override void PauseMenuResumeGame()
        {
            GameGM.instance.PauseMenuResumeGame();
        }
    }
}
