/*
 * Runs the colour-word lift game. PlayStart opens the record and returns QuestionSetup, which
 * calls QuestionGenerate to pick the floor, the answer and the ink and word colours, then
 * QuestionStart to show them, start the question timer and enable input. AnswerCheck or
 * QuestionTimeUp closes the question into QuestionEnd. QuestionEnd scores the answer through
 * ScoreCalculation, records it, moves currentFloor up or down with the matching animations and
 * then either starts the next question or ends the game. Floors are created on demand by
 * EnsureFloor. Reaction times use the scaled clock and record timestamps the unscaled one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace f003_pietmondrianmansion
{
    /// <summary>
    /// The game itself: every question is a floor of the building. The lift shows a colour word;
    /// with its lights on (the colour hint) the player judges whether the ink colour matches the
    /// wall, with them off whether the word's meaning does, and answers ✓ (left) or X (right)
    /// within questionTime. A right answer lifts the player one floor, a wrong or missed one drops
    /// dropWhenWrong floors. The game ends after totalQuestion questions. The flow around the
    /// questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Summed only over button answers and not over time-outs. RecordGameEnd uses them for the
        /// average reaction time.
        /// </summary>
        float lastReactTime, totalReactTime;
        int answerCount;

        // Question
        int currentFloor, sameAnswerCount, inkColorId, wordColorId;
        /// <summary>
        /// lastAnswer and sameAnswerCount track the current run of equal answers. isMatch is the
        /// correct answer, where a match means ✓ on the left. isInkMode means the lights are on and
        /// the ink colour is judged.
        /// </summary>
        bool lastAnswer, isMatch, isInkMode;
        /// <summary>
        /// Attributes of the floor the lift is on for this question.
        /// </summary>
        FloorAttr floorAttr;
        /// <summary>
        /// The lift's word, ink colour and light state as saved to the question record.
        /// </summary>
        LiftAttrRecord liftAttr;

        // Short Cut
        BackgroundViewPresenter backgroundPresenter;
        FloorViewPresenter floorPresenter;
        LiftViewPresenter liftPresenter;
        ButtonViewPresenter buttonPresenter;
        SharedGameViewPresenter sharePresenter;
        GameRecordModel recordModel;

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            SetupShortCut();
            sharePresenter.Init();
            // The floor presenter takes the shared colour list, so sharePresenter is initialised
            // first.
            floorPresenter.Init(sharePresenter.CC);
            liftPresenter.Init();
            buttonPresenter.Init();
            backgroundPresenter.Init();
            // Reinitialising on restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // The question timer stays off until QuestionStart. Counters and the run state start
            // from zero for each run.
            startQuestionTimer = false;
            lastReactTime = totalReactTime = 0;
            answerCount = currentFloor = sameAnswerCount = 0;
            lastAnswer = false;

            AssignEvents();
        }

        void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            floorPresenter = GameGM.instance.floorPresenter;
            liftPresenter = GameGM.instance.liftPresenter;
            buttonPresenter = GameGM.instance.buttonPresenter;
            sharePresenter = GameGM.instance.sharePresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
        }

        void AssignEvents()
        {
            // Cleared first, because Init runs again on every restart.
            buttonPresenter.onButtonClicked.RemoveAllListeners();
            buttonPresenter.onButtonClicked.AddListener(AnswerCheck);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        /// <summary>
        /// HUD Type3, the layout of a game with a combo bonus and a question timer.
        /// </summary>
        protected override HUDDataClass HUDData()
        {
            // HUD Type3 carries the question count, the star thresholds and the maximum score.
            return new HUDDataClass
            {
                hudType = HUDTypeName.Type3, hudIcon = dataModel.hudIcon, totalQuestion = dataModel.totalQuestion, questionTimer = 1,
                firstStarScore = dataModel.oneStarScore, secondStarScore = dataModel.twoStarScore, thirdStarScore = dataModel.threeStarScore,
                maxScore = dataModel.maxScore
            };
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

        protected override IEnumerator BeforeCountdown()
        {
            // Floor 0 is built and shown before the countdown, so the first question's wall is
            // already visible.
            EnsureFloor(0);
            floorPresenter.Appear(0);
            yield break;
        }

        protected override IEnumerator PlayStart()
        {
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();
            // Returns QuestionSetup's enumerator for the caller to run. Passing true opens the
            // stage record.
            return QuestionSetup(true);
        }

        /// <summary>
        /// The default of false lets later questions continue the stage opened by the first.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());

            if (stageUpdate)
            {
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }

            // The question is generated before QuestionStart, because QuestionStart reads liftAttr
            // and the colour ids set here.
            QuestionGenerate();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// The wall is the current floor's colour. The answer (match or not) is drawn at random but
        /// repeats at most maxSameAnswer times in a row; the judged colour (ink with the hint,
        /// meaning without) is the wall colour on a match and another pool colour otherwise. The
        /// other one equals it or not as ColorEqualsWord / ColorNotEqualsWord allow.
        /// </summary>
        void QuestionGenerate()
        {
            // The floor must exist before listOfFloor is indexed.
            EnsureFloor(currentFloor);
            floorAttr = floorPresenter.listOfFloor[currentFloor].attr;

            // After maxSameAnswer equal answers in a row, the answer is forced to flip; otherwise
            // it is a coin toss. With maxSameAnswer 3, three matches in a row force a non-match.
            isMatch = sameAnswerCount >= dataModel.maxSameAnswer ? !lastAnswer : Random.value < 0.5f;
            // Counts the run including this answer. It grows by 1 on a repeat and restarts at 1 on
            // a change. Since lastAnswer starts false, a first non-match gives 1.
            sameAnswerCount = isMatch == lastAnswer ? sameAnswerCount + 1 : 1;
            lastAnswer = isMatch;

            isInkMode = Random.value < 0.5f;
            // If only colorEqualsWord is set, the colours always agree. If both flags are set,
            // they agree half the time. If colorEqualsWord is off, they never agree.
            bool inkEqualsWord = dataModel.colorEqualsWord && (!dataModel.colorNotEqualsWord || Random.value < 0.5f);
            // Only the judged colour decides the answer: it equals the wall colour exactly when
            // isMatch is true.
            int judged = isMatch ? floorAttr.floorColorId : OtherColor(floorAttr.floorColorId);
            int other = inkEqualsWord ? judged : OtherColor(judged);
            // The judged colour goes to the ink when the lights are on and to the word's meaning
            // when they are off, and the other colour fills the remaining role.
            inkColorId = isInkMode ? judged : other;
            wordColorId = isInkMode ? other : judged;

            liftAttr = new LiftAttrRecord();
            liftAttr.is_light_on = isInkMode;
            liftAttr.lift_char = sharePresenter.CC[wordColorId].name;
            liftAttr.lift_color = sharePresenter.CC[inkColorId].name;
        }

        int OtherColor(int exclude)
        {
            // Draws uniformly from the pool minus exclude. It picks from 0..colorPoolNum−2 and
            // shifts ids at or above exclude up by one, so a pool of 5 excluding 2 yields 0, 1, 3
            // or 4.
            int id = Random.Range(0, dataModel.colorPoolNum - 1);
            return id >= exclude ? id + 1 : id;
        }

        /// <summary>
        /// Floors are built as the lift reaches them; each gets a random window and a pool colour
        /// other than the floor below.
        /// </summary>
        void EnsureFloor(int floor)
        {
            // Builds every missing floor up to floor, in order, so that each new floor can read
            // the colour of the one below it.
            while (floorPresenter.listOfFloor.Count <= floor)
            {
                int count = floorPresenter.listOfFloor.Count;
                // The first floor may take any pool colour. Each later floor avoids the colour of
                // the floor below.
                int color = count == 0 ? Random.Range(0, dataModel.colorPoolNum) : OtherColor(floorPresenter.listOfFloor[count - 1].attr.floorColorId);
                // Each floor gets a random index into the prefab's window options.
                floorPresenter.CreateFloor(new FloorAttr(count, Random.Range(0, floorPresenter.floorPrefab.windows.Length), color));
            }
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveQuestionDetailRecords(dataModel.currentStage, dataModel.currentQuestion, liftAttr);

            // The lights animate only when their state has to change from the previous question.
            if (liftPresenter.LightsOn() != isInkMode)
            {
                if (isInkMode) liftPresenter.LightsOnAnim(); else liftPresenter.LightsOffAnim();
            }
            // The lift shows the word colour's name, drawn in the ink colour's wall colour.
            liftPresenter.SetText(sharePresenter.CC[wordColorId].name, sharePresenter.CC[inkColorId].wall);
            // Hint 0 is shown in ink mode and hint 1 in meaning mode. QuestionEnd resets the same
            // index.
            backgroundPresenter.SetHintText(isInkMode ? 0 : 1);

            // The reaction clock starts after the base QuestionStart and together with the
            // question timer.
            lastReactTime = GameGM.instance.GetScaledGameTime();
            StartQuestionTimer(dataModel.questionTime);
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void AnswerCheck(bool isLeft, PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                // Game input is turned off and startQuestionTimer is cleared before anything else,
                // so a second press cannot answer the same question again.
                DisableInput(InputGroupType.game);
                startQuestionTimer = false;

                float reactTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
                // Left (✓) is right exactly when the colours match, and right (X) exactly when
                // they do not.
                bool isCorrect = isLeft == isMatch;
                ButtonView button = isLeft ? buttonPresenter.leftButton : buttonPresenter.rightButton;
                if (isCorrect) button.CorrectAnim(); else button.WrongAnim();

                recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), reactTime,
                    isLeft ? "left" : "right", isCorrect, Camera.main.ScreenToWorldPoint(data.position));
                totalReactTime += reactTime;
                answerCount++;

                StartCoroutine(QuestionEnd(isCorrect, isLeft, reactTime));
            }
        }

        /// <summary>
        /// A question left unanswered counts as wrong.
        /// </summary>
        protected override void QuestionTimeUp()
        {
            DisableInput(InputGroupType.game);
            // A time-out passes a null answer and the full questionTime as its reaction time. It
            // adds nothing to totalReactTime or answerCount.
            StartCoroutine(QuestionEnd(false, null, dataModel.questionTime));
        }

        IEnumerator QuestionEnd(bool isCorrect, bool? playerAns, float reactTime)
        {
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            // Scoring runs before the question records are written, and it updates the combo that
            // AnswerCorrect reads below.
            ScoreCalculation(isCorrect, reactTime);
            ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

            QuestionData qData = new QuestionData();
            qData.floorIndex = currentFloor;
            qData.isCorrect = isCorrect;
            qData.correctAns = isMatch.ToString();
            // A time-out stores a null player answer. A button answer stores "True" or "False".
            qData.playerAns = playerAns?.ToString();
            qData.floorAttr = new FloorAttrRecord(floorAttr, sharePresenter.CC[floorAttr.floorColorId].name);
            recordModel.SaveQuestionDetailRemainData(dataModel.currentStage, dataModel.currentQuestion, qData.playerAns, isCorrect);
            recordModel.SaveEndQuestionRemainData(dataModel.currentStage, dataModel.currentQuestion, qData);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

            backgroundPresenter.ResetHintText(isInkMode ? 0 : 1);
            int lastFloor = currentFloor;
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                // By now ScoreCalculation has already counted this answer in the combo, so combo 1
                // passes 0 and any combo of 10 or more passes 9.
                ui.AnswerCorrect(Mathf.Clamp(dataModel.combo - 1, 0, 9));
                currentFloor++;
                // The next floor is built before it is shown.
                EnsureFloor(currentFloor);
                backgroundPresenter.PlayUpAnim();
                floorPresenter.Appear(currentFloor);
                floorPresenter.Disappear(lastFloor);
                yield return StartCoroutine(backgroundPresenter.NextQuestionAnim());
            }
            else
            {
                ui.AnswerWrong();
                liftPresenter.lift.WordWrongAnim();
                // The lift cannot drop below the ground floor.
                currentFloor -= Mathf.Min(dataModel.dropWhenWrong, currentFloor);
                yield return new WaitForSeconds(0.5f);
                // Animations run only if the lift actually dropped, which it does not at the
                // ground floor.
                if (currentFloor != lastFloor)
                {
                    floorPresenter.Appear(currentFloor);
                    floorPresenter.Disappear(lastFloor);
                    // The drop distance is passed on. For example, floor 1 with dropWhenWrong 2
                    // drops 1 floor.
                    yield return StartCoroutine(backgroundPresenter.NextQuestionWrongAnim(lastFloor - currentFloor));
                }
            }

            // currentQuestion is zero-based, so index totalQuestion−1 is the last question.
            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup());
            }
            else
            {
                // Fireworks play for one second after the last question, before the stage and game
                // end.
                backgroundPresenter.PlayFireworksParticle();
                yield return new WaitForSeconds(1f);
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameEndState.complete);
            }
        }

        /// <summary>
        /// A right answer earns baseScore, the combo bonus (none on the first answer of a run,
        /// comboBaseBonus on the second, then comboPlusBonus more per answer up to maxComboCount)
        /// and the reaction bonus. The limit is what a right answer at the fastest time would have
        /// earned, added to the stage limit.
        /// </summary>
        void ScoreCalculation(bool isCorrect, float reactTime)
        {
            // The combo as it would be if this answer were right. The limit always uses this
            // value, even when the answer is wrong.
            int combo = dataModel.combo + 1;
            // For example, comboBaseBonus 10, comboPlusBonus 5 and maxComboCount 5 give 0 at combo
            // 1, 10 at 2, 15 at 3, 20 at 4 and 25 from combo 5 onward, since combo − 2 is clamped
            // to at most 3.
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2);
            int limit = dataModel.baseScore + comboBonus + ReactBonus(dataModel.minReactTime);
            int marks = isCorrect ? dataModel.baseScore + comboBonus + ReactBonus(reactTime) : 0;

            // A wrong answer or a time-out resets the combo to 0. highestCombo keeps the best run.
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            ui.hud.AddGameScore(marks);

            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit, isCorrect);
        }

        int ReactBonus(float reactTime)
        {
            // The reaction time is clamped to minReactTime..maxReactTime, and the bonus is
            // floor((maxReactTime − time) / reactGap) * reactGapBonus. For example, max 3, gap
            // 0.5, bonus 2 and 1.2 s give floor(3.6) = 3, so 6 points. A time-out at or above
            // maxReactTime earns 0.
            float t = Mathf.Clamp(reactTime, dataModel.minReactTime, dataModel.maxReactTime);
            return Mathf.FloorToInt((dataModel.maxReactTime - t) / dataModel.reactGap) * dataModel.reactGapBonus;
        }

        protected override void SceneClear()
        {
            floorPresenter.ResetAllItem();
            liftPresenter.ResetLift();
        }

        protected override void StopPlay()
        {
            // Clearing the flag keeps the question timer from running while play is stopped.
            startQuestionTimer = false;
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            // Averages only the button answers and uses 0 when there were none. StatContents then
            // shows that case as "---".
            dataModel.stats[2].value = (answerCount > 0 ? totalReactTime / answerCount : 0).ToString("0.00");
            recordModel.SaveStats(dataModel.stats);
        }

        protected override void PlayEndAnim(int starNum)
        {
            backgroundPresenter.PlayEndAnim();
        }

        /// <summary>
        /// No answer at all leaves the reaction time empty.
        /// </summary>
        protected override string[] StatContents()
        {
            // Index 2 is the average reaction time stat set in RecordGameEnd.
            string[] contents = base.StatContents();
            if (answerCount == 0)
            {
                contents[2] = "---";
            }
            return contents;
        }

        protected override void ResultViewLeft()
        {
            // Leaving the result view clears the floors and the lift.
            SceneClear();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // The pointer's press position is logged in world space as invalid input for the
            // current question.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause Menu----------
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
