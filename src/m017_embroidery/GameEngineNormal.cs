/*
 * Runs one scored session of the 1-back embroidery game as a chain of coroutines. InitGame caches
 * the presenters, resets the per-session counters and routes the Same / Different buttons to
 * AnswerCheck. PlayStart opens the records and calls QuestionSetup(true), which shows a random
 * first embroidery for questionTime. After that each round builds current from previous in
 * QuestionGenerate, shows it in QuestionStart and starts the question timer. An answer
 * (AnswerCheck) or a time-up (QuestionTimeUp) leads to QuestionEnd, which scores, records, makes
 * current the new previous, and either starts the next round or ends the game. inputRecId carries
 * the input record's id from AnswerCheck to ScoreCalculation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace m017_embroidery
{
    /// <summary>
    /// The game itself (1-back): a first embroidery is shown to remember, then each question shows
    /// a new one and the player answers whether it is the same as the one before: Same (left) or
    /// Different (right) within questionTime. An embroidery is a colour, a cloth (bottom), a
    /// pattern (middle) and, where topPool is not 0, a centre motif (top). The game ends after
    /// totalQuestion questions. The flow around the questions (start, pause, end, result) is
    /// GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Scaled time at which the question appeared, and the sum of the reaction times of
        /// answered questions only.
        /// </summary>
        float lastReactTime, totalReactTime;
        /// <summary>
        /// answerCount counts answered questions, not time-ups; inputRecId is the record of the
        /// current answer, or -1 after a time-up.
        /// </summary>
        int answerCount, inputRecId;

        // Question: layers are colour, bottom, middle, top (-1: no top).
        int[] previous, current;
        /// <summary>
        /// Length of the current run of equal answers (all Same or all Different).
        /// </summary>
        int sameAnswerCount;
        /// <summary>
        /// lastAnswer is the correct answer of the question before; isSame is the correct answer of
        /// the current one.
        /// </summary>
        bool lastAnswer, isSame;

        // Short Cut
        BackgroundViewPresenter backgroundPresenter;
        EmbroideryViewPresenter embroPresenter;
        SharedGameViewPresenter sharedPresenter;
        GameRecordModel recordModel;

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            // Cached on every InitGame, so each restart picks up the current scene objects.
            SetupShortCut();
            sharedPresenter.Init();
            embroPresenter.Init();
            backgroundPresenter.Init();
            // Reinitialising on restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            // The particles stay off until PlayStart turns them on.
            backgroundPresenter.ParticlesActive(false);

            // Clears the question timer flag and the counters, so a restart does not carry over a
            // running timer or stats.
            startQuestionTimer = false;
            lastReactTime = totalReactTime = 0;
            // With sameAnswerCount 0 and lastAnswer false, the first draw in QuestionGenerate is
            // free.
            answerCount = sameAnswerCount = 0;
            lastAnswer = false;

            AssignEvents();
        }

        void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            embroPresenter = GameGM.instance.embroideryViewPresenter;
            sharedPresenter = GameGM.instance.sharedViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
        }

        void AssignEvents()
        {
            // Cleared first, because Init runs again on every restart.
            embroPresenter.onButtonClicked.RemoveAllListeners();
            // Each answer comes in as whether the left (Same) button was pressed, plus the pointer
            // data.
            embroPresenter.onButtonClicked.AddListener(AnswerCheck);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            // Any other press on the canvas is only logged as invalid input.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        /// <summary>
        /// HUD Type3, the layout of a game with a combo bonus and a question timer.
        /// </summary>
        protected override HUDDataClass HUDData()
        {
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
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            // The particles start together with the game.
            backgroundPresenter.ParticlesActive(true);
            GameGM.instance.GameStartEnd();
            // true makes the first setup start the stage and show the embroidery to remember.
            return QuestionSetup(true);
        }

        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());

            // Only the first setup of a session starts the stage; later calls from QuestionEnd go
            // straight to the next question.
            if (stageUpdate)
            {
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                // Stage totals start from zero because ScoreCalculation adds to them on each
                // question.
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());

                // The first embroidery is only to remember: it shows for one answer time, then
                // goes.
                previous = new int[] { Random.Range(0, dataModel.colorPool), Random.Range(0, dataModel.bottomPool),
                    Random.Range(0, dataModel.middlePool), dataModel.topPool > 0 ? Random.Range(0, dataModel.topPool) : -1 };
                // The embroidery to remember is shown without input, timer or question records.
                ShowEmbroidery(previous);
                // Shows for as long as a question may be answered.
                yield return new WaitForSeconds(dataModel.questionTime);
                embroPresenter.MoveDown();
                yield return new WaitForSeconds(0.5f);
            }

            // Built from previous, which is the first embroidery here and the question before in
            // later rounds.
            QuestionGenerate();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// Same or different is drawn at random but repeats at most maxSameAnswer times in a row.
        /// A different embroidery changes minDifference..maxDifference of the layers whose pool
        /// has a second choice, each to another id of its pool.
        /// </summary>
        void QuestionGenerate()
        {
            // Example: maxSameAnswer 3 and Same three times in a row force Different, and the run
            // count starts again at 1.
            isSame = sameAnswerCount >= dataModel.maxSameAnswer ? !lastAnswer : Random.value < 0.5f;
            sameAnswerCount = isSame == lastAnswer ? sameAnswerCount + 1 : 1;
            lastAnswer = isSame;

            // A copy, so changing current leaves previous as it was for the records and for the
            // comparison.
            current = (int[])previous.Clone();
            if (!isSame)
            {
                // The pools in layer order: colour, bottom, middle, top.
                int[] pools = { dataModel.colorPool, dataModel.bottomPool, dataModel.middlePool, dataModel.topPool };
                List<int> layers = new List<int>();
                for (int i = 0; i < pools.Length; i++)
                {
                    // A pool of 0 or 1 (top pool 0 means no top layer) has no other id to change
                    // to, so that layer is never changed.
                    if (pools[i] > 1) layers.Add(i);
                }
                // Random.Range on ints excludes its upper end, so the + 1 makes maxDifference
                // reachable. The count is then held to the layers that can change, so a different
                // embroidery always differs in at least one layer.
                int changes = Mathf.Clamp(Random.Range(dataModel.minDifference, dataModel.maxDifference + 1), 1, layers.Count);
                HelperFunctions.Shuffle(layers);
                for (int i = 0; i < changes; i++)
                {
                    int layer = layers[i];
                    // Draws from one id fewer than the pool holds.
                    int id = Random.Range(0, pools[layer] - 1);
                    // Ids at or above the current id move up one, so the layer always gets a
                    // different id. Example: pool 4 and current 2: 0 and 1 stay, 2 becomes 3.
                    current[layer] = id >= current[layer] ? id + 1 : id;
                }
            }
        }

        void ShowEmbroidery(int[] embro)
        {
            // The array order is colour, bottom, middle, top, and -1 in the top place means no
            // top.
            embroPresenter.CreateEmbro(embro[0], embro[1], embro[2], embro[3]);
        }

        EmbroideryAttrRecord AttrRecord(int[] embro)
        {
            EmbroideryAttrRecord attr = new EmbroideryAttrRecord();
            // Question numbers in the record start at 1.
            attr.embroidery_index = dataModel.currentQuestion + 1;
            attr.color_index = embro[0];
            attr.btm_index = embro[1];
            attr.mid_index = embro[2];
            // The top id is null in the record when there is no top layer.
            attr.top_index = embro[3] >= 0 ? embro[3] : (int?)null;
            return attr;
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            float time = GameGM.instance.GetUnscaledGameTime();
            // The correct answer is recorded before the embroidery is shown.
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, time);
            // 0 is Same (left), 1 is Different (right).
            recordModel.SaveStartQuestionInfo(dataModel.currentStage, dataModel.currentQuestion, dataModel.currentQuestion + 1, isSame ? 0 : 1);
            // The embroidery's layers are recorded together with the question start.
            recordModel.CreateStartQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, time, AttrRecord(current));
            ShowEmbroidery(current);

            // Taken when the embroidery appears and the timer starts, so it is the start of the
            // reaction time.
            lastReactTime = GameGM.instance.GetScaledGameTime();
            // Both input groups open only now; one of them is closed again when an answer or the
            // time-up ends the question.
            StartQuestionTimer(dataModel.questionTime);
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void AnswerCheck(bool isLeft, PointerEventData data)
        {
            if (CheckInputEnabled(InputGroupType.game))
            {
                DisableInput(InputGroupType.game);
                // The timer is stopped at once so the question ends only through this answer.
                startQuestionTimer = false;

                float reactTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
                // Left means Same, so the answer is right when the button pressed matches isSame.
                bool isCorrect = isLeft == isSame;
                if (isCorrect) embroPresenter.PlayCorrect(isLeft); else embroPresenter.PlayWrong(isLeft);
                // The answered embroidery leaves to the side pressed, while a time-up sends it
                // down.
                if (isLeft) embroPresenter.MoveLeft(); else embroPresenter.MoveRight();

                float time = GameGM.instance.GetUnscaledGameTime();
                // The answer is stored as "0" for Same and "1" for Different, the same codes as
                // the correct answer recorded in QuestionStart.
                inputRecId = recordModel.CreateInputRecord(dataModel.currentStage, dataModel.currentQuestion, time, reactTime,
                    isLeft ? "0" : "1", isCorrect, time, Camera.main.ScreenToWorldPoint(data.position));
                // Only answered questions feed the reaction-time average, so time-ups do not lower
                // it.
                totalReactTime += reactTime;
                answerCount++;

                // The reaction time goes to ScoreCalculation for the speed bonus.
                StartCoroutine(QuestionEnd(isCorrect, isLeft, reactTime));
            }
        }

        /// <summary>
        /// A question left unanswered counts as wrong; its embroidery goes down.
        /// </summary>
        protected override void QuestionTimeUp()
        {
            // An answer can no longer come in once the time is up.
            DisableInput(InputGroupType.game);
            // Marks no input record for this question, so ScoreCalculation skips the input marks.
            inputRecId = -1;
            embroPresenter.MoveDown();
            // Scored as wrong with the full question time; playerAns null records the question as
            // not answered.
            StartCoroutine(QuestionEnd(false, null, dataModel.questionTime));
        }

        IEnumerator QuestionEnd(bool isCorrect, bool? playerAns, float reactTime)
        {
            // The HUD closes for the end of the question and opens again in the next
            // QuestionStart.
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            // Scored before the feedback, so dataModel.combo is already updated when AnswerCorrect
            // reads it.
            ScoreCalculation(isCorrect, reactTime);
            ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

            float time = GameGM.instance.GetUnscaledGameTime();
            // The player's answer is recorded as 0 (Same), 1 (Different) or null after a time-up.
            recordModel.SaveEndQuestionResult(dataModel.currentStage, dataModel.currentQuestion, playerAns == null ? (int?)null : playerAns.Value ? 0 : 1, isCorrect);
            // The detail record holds whether the question was answered at all, separately from
            // whether it was correct.
            recordModel.SaveEndQuestionDetailResult(dataModel.currentStage, dataModel.currentQuestion, playerAns != null, isCorrect);
            recordModel.CreateEndQuestionDetailRecord(dataModel.currentStage, dataModel.currentQuestion, time);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, time);

            if (isCorrect)
            {
                dataModel.correctQuestion++;
                // The first right answer in a row passes 0, the tenth and later pass 9.
                ui.AnswerCorrect(Mathf.Clamp(dataModel.combo - 1, 0, 9));
            }
            else
            {
                ui.AnswerWrong();
            }
            // The embroidery just answered becomes the one the next question is compared with.
            previous = current;
            yield return new WaitForSeconds(1f);

            // Example: with totalQuestion 10, the question ended while currentQuestion is 9 ends
            // the game.
            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup());
            }
            else
            {
                // The stage ends when the last question is done, and the game ends with it.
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
            // The combo this answer would reach if correct.
            int combo = dataModel.combo + 1;
            // Example: comboBaseBonus 10, comboPlusBonus 5, maxComboCount 4 and a combo of 5 give
            // 10 + 5 * clamp(3, 0, 2) = 20; a combo of 1 gives 0.
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2);
            // The limit takes the speed bonus at minReactTime, the most one answer can earn from
            // speed.
            int limit = dataModel.baseScore + comboBonus + ReactBonus(dataModel.minReactTime);
            // Example: baseScore 100, combo bonus 20, minReactTime 0.5, maxReactTime 3, reactGap
            // 0.5, reactGapBonus 10 and 1.2 s give 100 + 20 + 30 = 150 against a limit of 100 + 20
            // + 50 = 170.
            int marks = isCorrect ? dataModel.baseScore + comboBonus + ReactBonus(reactTime) : 0;

            // A wrong answer or a time-up resets the combo, so the next right answer scores no
            // combo bonus.
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            ui.hud.AddGameScore(marks);

            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit);
            // After a time-up inputRecId is -1 and there are no input marks to save.
            if (inputRecId >= 0)
            {
                recordModel.SaveInputMarks(inputRecId, marks, dataModel.currentScore, limit);
            }
        }

        int ReactBonus(float reactTime)
        {
            // Times outside the range are held to it, so the bonus runs from 0 (at maxReactTime or
            // slower) to the top bonus (at minReactTime or faster).
            float t = Mathf.Clamp(reactTime, dataModel.minReactTime, dataModel.maxReactTime);
            // Each full reactGap under maxReactTime adds reactGapBonus: (3 - 1.2) / 0.5 = 3.6
            // becomes 3 steps, or 30 with a bonus of 10.
            return Mathf.FloorToInt((dataModel.maxReactTime - t) / dataModel.reactGap) * dataModel.reactGapBonus;
        }

        protected override void SceneClear()
        {
            // Moves an embroidery down only while one is on screen.
            if (embroPresenter.embroInTheScreen)
            {
                embroPresenter.MoveDown();
            }
        }

        protected override void StopPlay()
        {
            // The question timer stops with the play.
            startQuestionTimer = false;
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            // Average reaction time of answered questions with two decimals: 3 answers summing 4.5
            // s give "1.50".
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
            string[] contents = base.StatContents();
            // Replaces the 0 that RecordGameEnd would show when no question was answered.
            if (answerCount == 0)
            {
                contents[2] = "---";
            }
            return contents;
        }

        protected override void ResultViewLeft()
        {
            // Leaving the result view also clears an embroidery still on screen.
            SceneClear();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // Logs a press on the canvas that did not hit a button.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause Menu----------
        protected override void OnPause()
        {
            // Only the background reacts to the pause; the pause menu and the return from it are
            // left to GameGM.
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
