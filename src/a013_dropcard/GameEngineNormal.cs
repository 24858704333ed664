/*
 * Runs one stage of the card-drop game for GameNormalEngineBase. InitGame must run first: it
 * caches the presenters from GameGM.instance and wires the card and canvas events, and PlayStart
 * then lays out the lines, shows the first hint and sets playing. While playing, Update has
 * SpawnCard drop a card on each active line when its time comes, and each card event reaches
 * AnswerCheck, which feeds ScoreCalculation, LoseLife and QuestionEnd. Cards are tracked by id
 * across methods: cardQuestion ties each card to the question it dropped under, and finishedCards
 * lets each card be judged once. StageEnd stops play, slows lines and cards and hands over to
 * GameEnd.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace a013_dropcard
{
    /// <summary>
    /// Film strips scroll on the lines and drop cards of a colour and a pattern. Each question is a
    /// hint (a colour or a pattern; both from Mode 2): the player taps a card that matches it. A
    /// wrong tap, or a matching card that leaves the detector untapped, costs one of the three
    /// lives and the combo. The game ends after the last question or with the last life.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Unscaled time of the last hint or tap; reaction times for scoring come from the card's
        /// own timer instead.
        /// </summary>
        float lastReactTime;

        // Short Cut
        SharedGameViewPresenter sharedPresenter;
        /// <summary>
        /// Presenter and model shortcuts, all filled from GameGM.instance in InitGame; they are
        /// null until it runs.
        /// </summary>
        BackgroundViewPresenter backgroundPresenter;
        LineViewPresenter linePresenter;
        CardViewPresenter cardPresenter;
        HintViewPresenter hintPresenter;
        protected GameRecordModel recordModel;

        // A matching card is forced about this often; other cards may still match by chance.
        const float answerChance = 0.3f;
        /// <summary>
        /// Gates Update's spawning and AnswerCheck's judging; PlayStart sets it and StopPlay clears
        /// it.
        /// </summary>
        bool playing;
        /// <summary>
        /// Scaled time of each line's next card, indexed by line index over all lines; only active
        /// lines are read.
        /// </summary>
        float[] nextSpawnTime;
        /// <summary>
        /// Card id to the question number it was spawned under, so a card's records stay with that
        /// question even after the hint changes.
        /// </summary>
        Dictionary<int, int> cardQuestion;
        /// <summary>
        /// Card ids already judged; a second event for the same card, such as a tap and then
        /// leaving the detector, is dropped.
        /// </summary>
        HashSet<int> finishedCards;
        /// <summary>
        /// Per-question tallies of right taps, missed matching cards and wrong taps; QuestionSetup
        /// resets them and QuestionEnd saves them.
        /// </summary>
        int correctCount, missedCount, wrongCount;
        /// <summary>
        /// Sum of the reaction times of right taps; each right tap ends one question as right, so
        /// RecordGameEnd divides it by correctQuestion for the mean.
        /// </summary>
        float reactionTotal;

        protected override void Update()
        {
            // The base Update runs on every frame; only the spawning below depends on playing.
            base.Update();
            if (playing)
            {
                // Each line drops its next card on the scaled clock, so a pause stops the drops.
                foreach (int line in linePresenter.activeLineIndexList)
                {
                    // A line drops at most one card per frame, and SpawnCard schedules the next
                    // from the current time, so a late frame does not bring a burst of cards.
                    if (GameGM.instance.GetScaledGameTime() >= nextSpawnTime[line])
                    {
                        SpawnCard(linePresenter.lineViewTotalArray[line]);
                    }
                }
            }
        }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            // Every later method reads these shortcuts, so they are taken before any presenter is
            // initialised.
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            linePresenter = GameGM.instance.lineViewPresenter;
            cardPresenter = GameGM.instance.cardViewPresenter;
            hintPresenter = GameGM.instance.hintViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            // sharedPresenter is initialised before the card and hint presenters, which are handed
            // its colorPool and patternPool.
            sharedPresenter.Init();
            linePresenter.Init();
            cardPresenter.Init(sharedPresenter.colorPool, sharedPresenter.patternPool);
            hintPresenter.Init(sharedPresenter.colorPool, sharedPresenter.patternPool);
            backgroundPresenter.Init();
            // A background is set up only when none is current, so a replay keeps the one already
            // shown.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            // The curtain is reset here; OnPause and ResumePlay move it later.
            backgroundPresenter.PlayCurtainReset();

            // No card drops or is judged until PlayStart sets this again.
            playing = false;

            // Listeners are attached last, once every presenter they reach is initialised.
            AssignEvents();
        }

        void AssignEvents()
        {
            // Clearing before adding keeps one listener per event however often InitGame runs.
            cardPresenter.onCardCheckAnswer.RemoveAllListeners();
            cardPresenter.onCardCheckAnswer.AddListener(AnswerCheck);

            // Pointer downs on the game canvas go to InvalidInputReceive, which records them as
            // invalid input.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        protected override HUDDataClass HUDData()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type1;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;
            // Lives are shown for this game, where a missed matching card or a wrong tap costs
            // one.
            hudData.hasLife = true;
            return hudData;
        }

        protected override void QuickRecapData(PauseMenuDataClass pauseData)
        {
            // The pause menu's quick recap comes from the tutorial data.
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
        }

        //------Game----------
        protected override IEnumerator PlayStartAnim(bool startFromStart2)
        {
            // A start from Start2 plays the shorter animation and waits 0.5 s without calling
            // PlayBGM; the full start plays the background music and waits 1 s.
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
        }

        protected override IEnumerator PlayStart()
        {
            // The game record is created before any stage or question data is added to it.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();

            // Stage score and its limit start from zero; ScoreCalculation adds to both on each
            // tap.
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            SetupLines();
            // Saved after SetupLines, since it records the lines just set up.
            recordModel.SaveStartStageInfo(dataModel.currentStage, linePresenter.lineViewTotalArray, dataModel.lineCount);

            // Fresh card maps each stage, keyed by card id.
            cardQuestion = new Dictionary<int, int>();
            finishedCards = new HashSet<int>();
            reactionTotal = 0;
            // The first hint is set before playing turns on, because SpawnCard matches each new
            // card against the current hint ids.
            QuestionSetup();
            playing = true;
            // Input is enabled last, once lines and hint are ready.
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
            yield break;
        }

        /// <summary>
        /// LineCount lines in the middle of the strip run, LineDown of them down and LineUp up in a
        /// random order, each at a speed between MinSpeed and MaxSpeed; the other lines stand still.
        /// </summary>
        void SetupLines()
        {
            int total = linePresenter.lineViewTotalArray.Length;
            int first = (total - dataModel.lineCount) / 2;
            List<LineDirection> directions = new List<LineDirection>();
            // The first LineDown entries are down and the rest up; with LineCount 3 and LineDown 1
            // the list is down, up, up before the shuffle.
            for (int i = 0; i < dataModel.lineCount; i++)
            {
                directions.Add(i < dataModel.lineDownNum ? LineDirection.down : LineDirection.up);
            }
            HelperFunctions.Shuffle(directions);

            // A new list and array each stage, so no line from an earlier stage stays active.
            linePresenter.activeLineIndexList = new List<int>();
            linePresenter.lineViewActiveArray = new LineView[dataModel.lineCount];
            // Sized to all lines so a line index reads it directly; entries of inactive lines stay
            // 0 and are never read, as Update walks activeLineIndexList only.
            nextSpawnTime = new float[total];
            for (int i = 0; i < total; i++)
            {
                bool active = i >= first && i < first + dataModel.lineCount;
                if (active)
                {
                    // The float Random.Range can return either bound; directions[i - first] gives
                    // this line its shuffled direction by its offset in the block.
                    linePresenter.SetupLine(i, Random.Range(dataModel.minSpeed, dataModel.maxSpeed), directions[i - first], dataModel.minInterval, dataModel.maxInterval);
                    linePresenter.activeLineIndexList.Add(i);
                    // lineViewActiveArray is indexed by that offset, 0 to LineCount - 1.
                    linePresenter.lineViewActiveArray[i - first] = linePresenter.lineViewTotalArray[i];
                    // The first drop comes one delay from the line after now, on the scaled clock.
                    nextSpawnTime[i] = GameGM.instance.GetScaledGameTime() + linePresenter.lineViewTotalArray[i].GetNextSpawnTime();
                }
                else
                {
                    // Inactive lines get speed 0, the stop direction and zero intervals.
                    linePresenter.SetupLine(i, 0, LineDirection.stop, 0, 0);
                }
            }
            linePresenter.PlayLinesAnimation();
        }

        /// <summary>
        /// A new hint: Mode 1 asks for a colour or a pattern (not the same as the last one), Mode 2
        /// for both.
        /// </summary>
        void QuestionSetup()
        {
            // The previous ids are kept so the same hint is not asked twice in a row.
            int lastColor = dataModel.colorAnsID, lastPattern = dataModel.patternAnsID;
            // Outside Mode 2 exactly one of askColor and askPattern is true, each with an even
            // chance.
            bool askColor = dataModel.mode == 2 || Random.value < 0.5f;
            bool askPattern = dataModel.mode == 2 || !askColor;
            // Draws until the pair differs from the last one; an id that is not asked is -1, so
            // switching between a colour and a pattern hint passes on the first draw. Integer
            // Random.Range excludes its top, so ids run from 0 to pool - 1.
            do
            {
                dataModel.colorAnsID = askColor ? Random.Range(0, dataModel.colorPool) : -1;
                dataModel.patternAnsID = askPattern ? Random.Range(0, dataModel.patternPool) : -1;
            } while (dataModel.colorAnsID == lastColor && dataModel.patternAnsID == lastPattern);

            // Old hints are cleared before the new ones are shown.
            hintPresenter.ClearHints();
            if (askColor)
            {
                hintPresenter.SetupHintView(true, dataModel.colorAnsID);
            }
            if (askPattern)
            {
                hintPresenter.SetupHintView(false, dataModel.patternAnsID);
            }
            // Tallies start again for the new question.
            correctCount = missedCount = wrongCount = 0;
            // The question's start record is created before its hint is saved to it.
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveHintQuestion(dataModel.currentStage, dataModel.currentQuestion, dataModel.colorAnsID, dataModel.patternAnsID);
            lastReactTime = GameGM.instance.GetUnscaledGameTime();
        }

        bool Matches(CardAttr attr)
        {
            // An id of -1 means that attribute is not asked, so any card value passes it; a
            // colour-2 hint with no pattern matches every colour-2 card, whatever its pattern.
            return (dataModel.colorAnsID == -1 || attr.colorID == dataModel.colorAnsID)
                && (dataModel.patternAnsID == -1 || attr.patternID == dataModel.patternAnsID);
        }

        /// <summary>
        /// Cards show a pattern only while patterns are asked for (a colour-only hint gives plain
        /// cards, as in the tutorial).
        /// </summary>
        void SpawnCard(LineView line)
        {
            CardAttr attr = new CardAttr();
            // Both attributes are drawn at random first; patternID stays -1 while patterns are not
            // asked.
            attr.colorID = Random.Range(0, dataModel.colorPool);
            attr.patternID = dataModel.patternAnsID == -1 ? -1 : Random.Range(0, dataModel.patternPool);
            // With chance answerChance the asked attributes are overwritten with the hint's ids;
            // unasked ones keep their random value.
            if (Random.value < answerChance)
            {
                attr.colorID = dataModel.colorAnsID == -1 ? attr.colorID : dataModel.colorAnsID;
                attr.patternID = dataModel.patternAnsID == -1 ? attr.patternID : dataModel.patternAnsID;
            }
            // isAnswer is fixed against the hint at spawn time; AnswerCheck judges again against
            // the hint shown when the card is tapped or leaves.
            attr.isAnswer = Matches(attr);
            // The attr returned by CreateCard is kept, since its cardID is read next for the map
            // and the record.
            attr = cardPresenter.CreateCard(attr, line.attr, line.transform, false);
            cardQuestion[attr.cardID] = dataModel.currentQuestion;
            recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), attr.cardID.ToString(), line.attr.lineID, CardAttrRecord.CreateCardAttrRecord(attr.cardID, line.attr.lineID, attr.colorID, attr.patternID));
            // The next drop on this line is scheduled from now.
            nextSpawnTime[line.attr.lineID] = GameGM.instance.GetScaledGameTime() + line.GetNextSpawnTime();
        }

        /// <summary>
        /// A tap (isUserInput) or a card leaving the detector untapped. Cards are judged against the
        /// hint shown now.
        /// </summary>
        void AnswerCheck(CardView view, bool isUserInput, PointerEventData data)
        {
            int cardId = view.attr.cardID;
            // Judging stops once playing is off, each card is judged once, and a tap counts only
            // while game input is enabled; a card leaving the detector is judged even then.
            if (!playing || finishedCards.Contains(cardId) || (isUserInput && !CheckInputEnabled(InputGroupType.game)))
            {
                return;
            }
            // Marked before any judging, so a later event for this card returns at the guard.
            finishedCards.Add(cardId);
            // q is the card's spawn question, which may be older than currentQuestion; the detail
            // records go to q.
            int q = cardQuestion[cardId];
            string element = cardId.ToString();
            float now = GameGM.instance.GetUnscaledGameTime();
            // Matching uses the hint shown now, so a card dropped under an earlier hint can turn
            // right or wrong.
            bool isAnswer = Matches(view.attr);
            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, q, element, now);

            if (!isUserInput)
            {
                // An untapped card is saved as not tapped, with result false when it matched, a
                // miss, and null when it needed no tap.
                recordModel.SaveQuestionDetailResult(dataModel.currentStage, q, element, false, isAnswer ? false : (bool?)null);
                if (isAnswer)
                {
                    // A miss resets the combo and costs a life but skips ScoreCalculation, so it
                    // adds nothing to stageScoreLimit.
                    missedCount++;
                    dataModel.combo = 0;
                    LoseLife(view.attr.belongingLineID);
                }
                return;
            }

            view.OnAfterTapAction();
            // Reaction comes from the card's own timer rather than from lastReactTime.
            float reaction = view.reactionTimer;
            // The input record goes under currentQuestion, while the detail result goes under q.
            int recId = recordModel.CreateInputRecord(dataModel.currentStage, dataModel.currentQuestion, now, reaction, element, isAnswer, now, Camera.main.ScreenToWorldPoint(data.position));
            recordModel.SaveQuestionDetailResult(dataModel.currentStage, q, element, true, isAnswer);
            // ScoreCalculation runs before the animation and sound, which read the combo it has
            // just updated; the first right tap in a row passes 0.
            ScoreCalculation(isAnswer, reaction, q, element, recId);
            lastReactTime = now;
            if (isAnswer)
            {
                correctCount++;
                reactionTotal += reaction;
                view.PlayCorrectAnim(dataModel.combo - 1);
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.correct, dataModel.combo - 1);
                // A right tap ends the question at once; QuestionEnd shows the next hint or ends
                // the stage.
                QuestionEnd(true);
            }
            else
            {
                wrongCount++;
                view.PlayWrongAnim();
                GameGM.instance.commonUI.PlaySFX(CommonGameSoundType.incorrect);
                // A wrong tap costs a life and the combo but leaves the question open unless it
                // was the last life.
                LoseLife(view.attr.belongingLineID);
            }
        }

        /// <summary>
        /// The card's line turns red for RedLineTime; with no life left the question ends wrong.
        /// </summary>
        void LoseLife(int lineID)
        {
            // Lives are counted down only here; QuestionEnd checks currentLife to end the stage.
            dataModel.currentLife--;
            GameGM.instance.commonUI.hud.UpdateLife(dataModel.currentLife);
            // The red line runs as its own coroutine, so play goes on while it shows.
            StartCoroutine(RedLine(lineID));
            if (dataModel.currentLife <= 0)
            {
                // Losing the last life ends the question as wrong, and QuestionEnd then ends the
                // stage.
                QuestionEnd(false);
            }
        }

        IEnumerator RedLine(int lineID)
        {
            linePresenter.SetRedLine(lineID, true);
            // With two losses on one line within redLineTime, the first coroutine clears the red
            // before the second one's time is up.
            yield return new WaitForSeconds(dataModel.redLineTime);
            linePresenter.SetRedLine(lineID, false);
        }

        /// <summary>
        /// A right tap earns baseScore, the combo bonus (none on the first in a row, comboBaseBonus
        /// on the second, then comboPlusBonus more each up to maxComboCount) and the reaction bonus
        /// floor((maxReactTime - t) / reactGap) * reactGapBonus, t kept within min and max. The
        /// limit is what a right tap at the fastest time would have earned.
        /// </summary>
        void ScoreCalculation(bool isCorrect, float reaction, int q, string element, int recId)
        {
            // combo is the streak this tap would make. With comboBaseBonus 10, comboPlusBonus 5
            // and maxComboCount 5, streaks 1 to 6 give bonuses 0, 10, 15, 20, 25 and 25, as combo
            // - 2 is clamped to 3.
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2);
            // The limit counts for right and wrong taps alike, using the bonus the streak would
            // have earned.
            int limit = dataModel.baseScore + comboBonus + ReactBonus(dataModel.minReactTime);
            int marks = isCorrect ? dataModel.baseScore + comboBonus + ReactBonus(reaction) : 0;
            // A wrong tap resets the streak; highestCombo keeps the best one.
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            // The HUD and each record level get the same marks, with the running totals.
            GameGM.instance.commonUI.hud.AddGameScore(marks);
            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, q, element, marks, dataModel.currentScore, limit);
            recordModel.SaveInputMarks(recId, dataModel.combo, marks, dataModel.currentScore, limit);
        }

        int ReactBonus(float reaction)
        {
            // With min 0.5, max 3, reactGap 0.5 and reactGapBonus 2: t 1.2 gives floor(3.6) = 3
            // steps, 6 points; t 0.2 clamps to 0.5 for 5 steps, 10 points; t 5 clamps to 3 for 0.
            float t = Mathf.Clamp(reaction, dataModel.minReactTime, dataModel.maxReactTime);
            return Mathf.FloorToInt((dataModel.maxReactTime - t) / dataModel.reactGap) * dataModel.reactGapBonus;
        }

        void QuestionEnd(bool isCorrect)
        {
            // q is the question being closed; the tallies saved are those gathered since its hint
            // appeared.
            int q = dataModel.currentQuestion;
            recordModel.SaveHintQuestionCounts(dataModel.currentStage, q, correctCount, missedCount, wrongCount);
            recordModel.SaveEndQuestionResult(dataModel.currentStage, q, isCorrect);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, q, GameGM.instance.GetUnscaledGameTime());
            // The HUD counts questions done, so it moves to q + 1 whether or not the stage goes
            // on.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(q + 1);
            if (isCorrect)
            {
                // correctQuestion counts only questions ended by a right tap.
                dataModel.correctQuestion++;
            }

            // The stage ends after the last question or when no life is left; otherwise the next
            // question starts with a new hint.
            if (q + 1 >= dataModel.totalQuestion || dataModel.currentLife <= 0)
            {
                StartCoroutine(StageEnd());
            }
            else
            {
                dataModel.currentQuestion++;
                QuestionSetup();
            }
        }

        /// <summary>
        /// The lines and the cards on them slow to a stop before the end.
        /// </summary>
        IEnumerator StageEnd()
        {
            // StopPlay goes first, so Update stops dropping cards and AnswerCheck ignores the
            // cards still on the lines; input is disabled next.
            StopPlay();
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            // The base StageEnd completes before the lines and cards slow down.
            yield return StartCoroutine(base.StageEnd());
            // Lines slow in their own coroutine without a wait; only the cards' slowdown is waited
            // for.
            StartCoroutine(linePresenter.SlowLinesAnimation(30));
            yield return StartCoroutine(cardPresenter.SlowCardsAnimation(30));
            yield return new WaitForSeconds(1f);
            // The stage's end record is written after the slowdown and a 1 s pause, then GameEnd
            // finishes the game.
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameEndState.complete);
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            // Result and end time are saved before the stats are filled in.
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // Mean reaction of right taps, 0 when there are none; four right taps totalling 6 s
            // give 1.50 once formatted.
            float average = dataModel.correctQuestion > 0 ? reactionTotal / dataModel.correctQuestion : 0;
            // Stats order: right questions, highest combo, mean reaction.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = average.ToString("0.00");
            recordModel.SaveStats(dataModel.stats);
        }

        /// <summary>
        /// No right card leaves the reaction time empty.
        /// </summary>
        protected override string[] StatContents()
        {
            // Index 2 holds the mean reaction set in RecordGameEnd.
            string[] contents = base.StatContents();
            if (dataModel.correctQuestion == 0)
            {
                contents[2] = "---";
            }
            return contents;
        }

        protected override void StopPlay()
        {
            // Only the flag is cleared; lines and cards are dealt with by StageEnd and SceneClear.
            playing = false;
        }

        protected override void SceneClear()
        {
            // Play stops before clearing, so no card is spawned or judged while the scene is
            // emptied.
            StopPlay();
            linePresenter.StopLinesAnimation();
            cardPresenter.ClearActiveCards();
            hintPresenter.ClearHints();
        }

        protected override void ResultViewLeft()
        {
            // Leaving the result view empties the scene through SceneClear.
            SceneClear();
        }

        protected override void PlayEndAnim(int starNum)
        {
            backgroundPresenter.PlayEndAnim();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // Records the press position in world space from Camera.main, under the current
            // question.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause----------
        protected override void OnPause()
        {
            // Pausing only plays the background and curtain animations; playing stays set.
            backgroundPresenter.PlayPauseAnim();
            backgroundPresenter.PlayCurtainPause();
        }

        protected override void ResumePlay()
        {
            backgroundPresenter.PlayResumeAnim();
            backgroundPresenter.PlayCurtainResume();
        }

        protected override void ShowPauseMenu(HUDDataClass hudData, PauseMenuDataClass pauseData)
        {
            // The pause menu and its resume are handled by GameGM.
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }

        protected override void PauseMenuResumeGame()
        {
            GameGM.instance.PauseMenuResumeGame();
        }
    }
}
