/*
 * InitGame must run first, since it caches the presenters and models that every later method uses
 * and rebinds the tap, reset, deadline and stray-click handlers. PlayStart opens the record and
 * hands its coroutine to QuestionSetup(true), which opens the stage, seeds each column and starts
 * DropLoop. Each question then runs the same chain: QuestionSetup makes sure the answer's digits
 * are on the field, QuestionStart opens input and the timer, IceClicked or the timeout leads to
 * QuestionEnd, and QuestionEnd starts the next QuestionSetup(false) or ends the game. The playing
 * flag is the shared switch: once StopPlaying or StopPlay clears it, DropIce does nothing,
 * DropLoop exits and no further question opens.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace e002_ice
{
    /// <summary>
    /// Normal mode: numbered ice blocks keep falling into the columns. Each question shows a
    /// formula; the player taps the blocks whose digits spell its answer within questionTime. A
    /// right answer breaks those blocks (bombs break their neighbours too) and earns baseScore, a
    /// combo bonus and a time bonus. The game ends after totalQuestion questions or when the ice
    /// reaches the warning line.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Time of the last question start, tap or reset; each tap's and reset's reaction time is
        /// measured from it.
        /// </summary>
        float lastReactTime;
        /// <summary>
        /// Cleared by StopPlaying and StopPlay; DropIce, DropLoop, QuestionSetup and
        /// StackReachedLine all check it.
        /// </summary>
        bool playing;
        /// <summary>
        /// True from QuestionStart until QuestionEnd or StopPlaying; lets StopPlaying close a
        /// question that the game end cut short.
        /// </summary>
        bool questionOpen;
        /// <summary>
        /// Kept so StopPlaying can stop the drop stream directly.
        /// </summary>
        Coroutine dropRoutine;
        /// <summary>
        /// Blocks tapped in the current question, in tap order; their digits make up the typed
        /// answer.
        /// </summary>
        List<IceView> selected;
        /// <summary>
        /// Running id given to each new block and used for it in the records; never reset during a
        /// game.
        /// </summary>
        int iceCount;
        /// <summary>
        /// Set by CreateQuestion for the current question.
        /// </summary>
        int answer;
        string question;
        string operation;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        IceViewPresenter icePresenter;
        QuestionTagViewPresenter questionPresenter;
        GameRecordModel recordModel;

        /// <summary>
        /// Now is unscaled game time, while QuestionEnd measures answer time with scaled time.
        /// </summary>
        int Stage { get { return dataModel.currentStage; } }
        int Question { get { return dataModel.currentQuestion; } }
        float Now { get { return GameGM.instance.GetUnscaledGameTime(); } }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            icePresenter = GameGM.instance.iceViewPresenter;
            questionPresenter = GameGM.instance.questionViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            // These references must be in place before any other method of this engine runs.
            dataModel = GameGM.instance.gameDataModel;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            questionPresenter.Init();
            icePresenter.Init();
            icePresenter.CreateColumn(dataModel.columnAmt);
            // An existing background is kept, so a replay does not set it up again.
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Resets per-game state so a replay starts with an empty selection and block ids from
            // 0.
            startQuestionTimer = false;
            playing = false;
            questionOpen = false;
            selected = new List<IceView>();
            iceCount = 0;

            // Each handler is removed before being added, so calling InitGame again does not bind
            // it twice.
            icePresenter.onIceClickedListener.RemoveAllListeners();
            icePresenter.onIceClickedListener.AddListener(IceClicked);
            questionPresenter.onResetListener.RemoveAllListeners();
            questionPresenter.onResetListener.AddListener(ResetClicked);
            backgroundPresenter.onDeadlineTriggered.RemoveAllListeners();
            backgroundPresenter.onDeadlineTriggered.AddListener(StackReachedLine);
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        protected override HUDDataClass HUDData()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type3;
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
            // The second-start path plays a shorter animation and waits 0.5 s; the normal start
            // also starts the background music and waits 1 s.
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
            GameGM.instance.GameStartEnd();
            // The returned enumerator runs as the start coroutine, so the first question follows
            // straight on from the start.
            return QuestionSetup(true);
        }

        /// <summary>
        /// The first question also opens the stage, lays one block in every column and starts
        /// the drop stream (one block every iceTime seconds).
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate)
        {
            // The base setup runs before anything here.
            yield return StartCoroutine(base.QuestionSetup());
            if (stageUpdate)
            {
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(Stage, Now);
                // Set before the first drops, because DropIce returns early while playing is
                // false.
                playing = true;
                // One random block per column at the start of the stage.
                for (int i = 0; i < dataModel.columnAmt; i++)
                {
                    DropIce(null, i);
                }
                dropRoutine = StartCoroutine(DropLoop());
            }
            // Every question starts with an empty selection.
            selected = new List<IceView>();
            CreateQuestion();
            // Every digit of the answer must be on the field; missing ones drop in now.
            foreach (char digit in answer.ToString())
            {
                // Subtracting '0' turns the digit character into its value, e.g. '7' to 7.
                int value = digit - '0';
                // Split on the digit yields one more piece than it has occurrences:
                // "100".Split('0') gives 3 pieces, so need is 2.
                int need = answer.ToString().Split(digit).Length - 1;
                int have = 0;
                icePresenter.listOfIce.ForEach(column => have += column.FindAll(iv => iv.value == value).Count);
                for (int i = have; i < need; i++)
                {
                    DropIce(value);
                }
            }
            // A drop above may have found no room and ended the game; then no question opens.
            if (playing)
            {
                StartCoroutine(QuestionStart());
            }
        }

        IEnumerator DropLoop()
        {
            while (playing)
            {
                // It waits before each drop, so the first streamed block comes iceTime seconds
                // after the stage opens.
                yield return new WaitForSeconds(dataModel.iceTime);
                DropIce(null);
            }
        }

        /// <summary>
        /// A block (a bomb at bombPercentage) falls into the column given, else into a random column
        /// that still has room; a column holds maxIce / columnAmt blocks, so a block with no room left
        /// means the stack has reached the line and the game ends.
        /// </summary>
        void DropIce(int? value, int? into = null)
        {
            // After the game stops, no block is created.
            if (!playing)
            {
                return;
            }
            List<int> open = new List<int>();
            for (int i = 0; i < icePresenter.listOfIce.Count; i++)
            {
                // Integer division: maxIce 30 with columnAmt 4 gives room for 7 blocks a column.
                if (icePresenter.listOfIce[i].Count < dataModel.maxIce / dataModel.columnAmt)
                {
                    open.Add(i);
                }
            }
            // With every column full, the stack counts as having reached the line.
            if (open.Count == 0)
            {
                StackReachedLine();
                return;
            }
            // A column given by the caller is used in place of a random open one.
            int column = into ?? HelperFunctions.ChooseRandomly(open);
            // The integer Random.Range excludes its upper bound, so the digit is 0 to 9.
            int iceValue = value ?? Random.Range(0, 10);
            // Random.value is between 0 and 1, so bombPercentage 0.1 makes about one block in ten
            // a bomb.
            bool bomb = Random.value < dataModel.bombPercentage;
            icePresenter.CreateCube(column, iceValue, bomb, iceCount);
            recordModel.CreateStageDetails(Stage, Now, new IceAttrRecord(iceCount, bomb, column, iceValue));
            iceCount++;
        }

        int RandomNumber(int digits)
        {
            // One digit gives 1 to 9 (never 0), two give 10 to 99, three give 100 to 999; the
            // upper bound is exclusive.
            return Random.Range(digits == 1 ? 1 : (int)Mathf.Pow(10, digits - 1), (int)Mathf.Pow(10, digits));
        }

        /// <summary>
        /// formulaNumber opens +, then -, x and /. Operands have firstDigit and secondDigit digits;
        /// a difference is never negative; a division shows quotient x divisor / divisor with a
        /// quotientDigit-digit quotient. Answers stay within maxAns.
        /// </summary>
        void CreateQuestion()
        {
            // The whole question is rolled again until its answer is at most maxAns.
            do
            {
                int a = RandomNumber(dataModel.firstDigit);
                int b = RandomNumber(dataModel.secondDigit);
                // The pick runs from 0 to formulaNumber - 1, so formulaNumber 1 allows only +, 2
                // adds -, 3 adds ×, and 4 or more also allow ÷.
                switch (Random.Range(0, dataModel.formulaNumber))
                {
                    case 0:
                        answer = a + b;
                        operation = "+";
                        break;
                    case 1:
                        // Swapping makes a the larger, so 7 and 23 give 23 - 7 = 16.
                        if (a < b)
                        {
                            int t = a;
                            a = b;
                            b = t;
                        }
                        answer = a - b;
                        operation = "-";
                        break;
                    case 2:
                        answer = a * b;
                        operation = "×";
                        break;
                    default:
                        // The divisor is at least 2; with quotient 12 and b 1, b becomes 2 and the
                        // question reads 24÷2.
                        b = Mathf.Max(b, 2);
                        // The quotient's digit count comes from quotientDigit, so the dividend
                        // does not follow firstDigit.
                        answer = RandomNumber(dataModel.quotientDigit);
                        a = answer * b;
                        operation = "÷";
                        break;
                }
                // Written without spaces, e.g. "23-7".
                question = a + operation + b;
            }
            while (answer > dataModel.maxAns);
        }

        IEnumerator QuestionStart()
        {
            // Base question start first, then this question's records and texts.
            yield return StartCoroutine(base.QuestionStart());
            recordModel.CreateStartQuestionData(Stage, Question, Now);
            recordModel.CreateQuestionDetails(Stage, Question, question, operation);
            questionPresenter.SetQuestionText(question);
            questionPresenter.SetAnswerText(string.Empty);
            questionOpen = true;

            ui.hud.ResetQuestionTimer();
            StartQuestionTimer(dataModel.questionTime);
            // The first tap's reaction time is measured from the question start.
            lastReactTime = Now;
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        protected override void QuestionTimeUp()
        {
            // A timeout ends the question as wrong and marks it timed out, which drops extra
            // blocks.
            StartCoroutine(QuestionEnd(false, true));
        }

        string Typed()
        {
            string typed = string.Empty;
            // Digits join in tap order; with no taps the result is empty.
            selected.ForEach(iv => typed += iv.value);
            return typed;
        }

        /// <summary>
        /// Each tapped block adds its digit to the answer box; when the box is as long as the
        /// answer it is judged, and the question ends either way.
        /// </summary>
        void IceClicked(IceView iv, Vector3 pos)
        {
            // Taps are ignored while game input is off, and a block already tapped in this
            // question cannot be added again.
            if (!CheckInputEnabled(InputGroupType.game) || selected.Contains(iv))
            {
                return;
            }
            float reactionTime = Now - lastReactTime;
            lastReactTime = Now;
            selected.Add(iv);
            iv.Highlight();
            string typed = Typed();
            questionPresenter.SetAnswerText(typed);
            bool? isCorrect = null;
            // Each tap adds one digit, so the answer is judged when the length first matches: for
            // 42, tapping 4 then 2 is right and 2 then 4 is wrong.
            if (typed.Length >= answer.ToString().Length)
            {
                isCorrect = typed == answer.ToString();
            }
            // isCorrect stays null in the record while the answer is still incomplete.
            recordModel.SaveClick(Stage, Question, Now, reactionTime, iv.value, iv.index, InputActions.click.ToString(), typed, isCorrect, iv.bomb, pos);
            if (isCorrect == null)
            {
                ui.PlaySFX(CommonGameSoundType.selectDeselect);
            }
            else
            {
                StartCoroutine(QuestionEnd(isCorrect == true, false));
            }
        }

        /// <summary>
        /// The cross button empties the answer box.
        /// </summary>
        void ResetClicked(Vector3 pos)
        {
            if (!CheckInputEnabled(InputGroupType.game))
            {
                return;
            }
            // The reset's reaction time is measured from the last tap or question start, like a
            // tap's.
            recordModel.SaveResetClick(Stage, Question, Now, Now - lastReactTime, pos);
            lastReactTime = Now;
            // Tapped blocks are unhighlighted and freed, so they can be tapped again.
            selected.ForEach(iv => iv.Unhighlight());
            selected = new List<IceView>();
            questionPresenter.SetAnswerText(string.Empty);
            ui.PlaySFX(CommonGameSoundType.selectDeselect);
        }

        int ComboBonus(int combo)
        {
            // With comboBaseBonus 10, comboPlusBonus 5 and maxComboCount 5: combo 1 gives 0, 2
            // gives 10, 3 gives 15, and 5 or more gives 25.
            if (combo < 2) return 0;
            return dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
        }

        int TimeBonus(float time)
        {
            // With minTime 1, maxTime 10, timeGap 2 and timeGapBonus 5: 3.5 s gives floor(6.5 / 2)
            // = 3, so 15; 0.5 s counts as 1 s and gives 20; 12 s gives 0.
            float clamped = Mathf.Clamp(time, dataModel.minTime, dataModel.maxTime);
            return Mathf.FloorToInt((dataModel.maxTime - clamped) / dataModel.timeGap) * dataModel.timeGapBonus;
        }

        int QuestionLimit()
        {
            // The most this question could earn: the combo if every question so far was right
            // (Question counts from 0) and the time bonus at minTime.
            return dataModel.baseScore + ComboBonus(Question + 1) + TimeBonus(0);
        }

        /// <summary>
        /// A right answer earns baseScore, the combo bonus and the time bonus for the seconds it
        /// took; a wrong or missing one earns 0 and ends the streak.
        /// </summary>
        void ScoreCalculation(bool isCorrect, float time)
        {
            int marks = 0;
            if (isCorrect)
            {
                // The combo is raised before the bonus, so a first right answer gets no combo
                // bonus and the second in a row gets comboBaseBonus.
                dataModel.combo++;
                dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
                marks = dataModel.baseScore + ComboBonus(dataModel.combo) + TimeBonus(time);
            }
            else
            {
                // A wrong answer or a timeout resets the streak to 0.
                dataModel.combo = 0;
            }
            dataModel.stageScore += marks;
            dataModel.currentScore += marks;
            // The score limit grows on every question, whether it was answered right or not.
            dataModel.stageScoreLimit += QuestionLimit();
            recordModel.SaveQuestionMarks(Stage, Question, marks, dataModel.currentScore, QuestionLimit());
            recordModel.SaveStageMarks(Stage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
        }

        /// <summary>
        /// Ends the question: a right answer breaks the tapped blocks, and each bomb among them
        /// also breaks the blocks beside, above and below it; a wrong answer shakes the field; a
        /// timeout drops overtimeIce blocks.
        /// </summary>
        IEnumerator QuestionEnd(bool isCorrect, bool timedOut)
        {
            // Timer and input close first, so a late tap or the timer cannot start a second
            // QuestionEnd for the same question.
            startQuestionTimer = false;
            questionOpen = false;
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            // questionEndTime minus the scaled time left gives the seconds used: questionTime 10
            // with 6.5 s left makes 3.5 s.
            float time = dataModel.questionTime - (questionEndTime - GameGM.instance.GetScaledGameTime());
            // Timeouts are left out of the reaction totals, which feed the average and accuracy
            // stats.
            if (!timedOut)
            {
                dataModel.totalReactionCount++;
                dataModel.totalReactionTime += time;
            }
            // Question counts from 0, so the HUD shows the number of the question just finished.
            ui.hud.UpdateCurrentQuestion(Question + 1);
            // Scoring runs first, so combo already counts this answer when it is passed to
            // AnswerCorrect.
            ScoreCalculation(isCorrect, time);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                ui.AnswerCorrect(dataModel.combo - 1, true);
                BreakIce();
            }
            else
            {
                ui.AnswerWrong(true);
                StartCoroutine(backgroundPresenter.Shake());
                // On a wrong answer the tapped blocks stay on the field, only unhighlighted.
                selected.ForEach(iv => iv.Unhighlight());
            }
            recordModel.SaveEndQuestionData(Stage, Question, isCorrect, answer, Typed());
            recordModel.CreateEndQuestionRecord(Stage, Question, Now);
            questionPresenter.SetAnswerText(string.Empty);
            questionPresenter.SetQuestionText(string.Empty);
            if (timedOut)
            {
                // These drops can fill the last column and end the game through StackReachedLine.
                for (int i = 0; i < dataModel.overtimeIce; i++)
                {
                    DropIce(null);
                }
            }

            // One second passes before the next question or the game end.
            yield return new WaitForSeconds(1f);
            // With totalQuestion 10, questions 0 to 9 are played and the game ends after question
            // 9.
            if (Question < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup(false));
            }
            else
            {
                StopPlaying();
                GameEnd(GameEndState.complete);
            }
        }

        void BreakIce()
        {
            // Every tapped block breaks; bomb neighbours are added to the same list.
            List<IceView> broken = new List<IceView>(selected);
            List<List<IceView>> columns = icePresenter.listOfIce;
            // Only tapped bombs go off; a neighbour that is a bomb but was not tapped does not set
            // off its own neighbours.
            foreach (IceView iv in selected)
            {
                recordModel.SaveIceDisappear(Stage, false, iv.index, Now);
                if (!iv.bomb)
                {
                    continue;
                }
                // The bomb's column, and its index within that column as the row.
                int column = columns.FindIndex(c => c.Contains(iv));
                int row = columns[column].IndexOf(iv);
                List<IceView> beside = new List<IceView>();
                // c takes only column - 1 and column + 1; the step of 2 skips the bomb's own
                // column.
                for (int c = column - 1; c <= column + 1; c += 2)
                {
                    // Side neighbours exist only inside the field and when that column holds a
                    // block at the same row.
                    if (c >= 0 && c < columns.Count && row < columns[c].Count)
                    {
                        beside.Add(columns[c][row]);
                    }
                }
                // Also the blocks at the previous and next index in the bomb's own column.
                if (row > 0)
                {
                    beside.Add(columns[column][row - 1]);
                }
                if (row + 1 < columns[column].Count)
                {
                    beside.Add(columns[column][row + 1]);
                }
                // Blocks already in the list are skipped, so each block is recorded once even when
                // two bombs share a neighbour or a neighbour was tapped.
                foreach (IceView b in beside.FindAll(b => !broken.Contains(b)))
                {
                    recordModel.SaveIceDisappear(Stage, true, b.index, Now);
                    broken.Add(b);
                }
                icePresenter.SmokeAnimationForBomb(iv);
                ui.PlaySFX(CommonGameSoundType.boom);
            }
            // All blocks go at once after the loop, so the column and row lookups above see the
            // field unchanged.
            icePresenter.DeleteIceFromList(broken);
        }

        /// <summary>
        /// Stops the drops and closes the stage (and the open question, if any).
        /// </summary>
        void StopPlaying()
        {
            playing = false;
            startQuestionTimer = false;
            // Stops the stream at once rather than waiting for DropLoop's next check.
            StopCoroutine(dropRoutine);
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            // A question cut short by the game end is closed in the record with no correctness.
            if (questionOpen)
            {
                questionOpen = false;
                recordModel.SaveEndQuestionData(Stage, Question, null, answer, Typed());
                recordModel.CreateEndQuestionRecord(Stage, Question, Now);
            }
            recordModel.CreateEndStageRecord(Stage, Now);
        }

        /// <summary>
        /// The ice has piled up to the warning line (the deadline trigger, or no column with
        /// room left): the game is over.
        /// </summary>
        void StackReachedLine()
        {
            // Both the deadline trigger and a full field call this; only the first call while
            // playing ends the game.
            if (playing)
            {
                StopPlaying();
                GameEnd(GameEndState.complete);
            }
        }

        protected override void SceneClear()
        {
            icePresenter.ResetList();
        }

        protected override void StopPlay()
        {
            // Only the flags are cleared; DropLoop then exits at its next check and DropIce
            // creates nothing.
            playing = false;
            startQuestionTimer = false;
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // Stats: right answers, then average answer time, then accuracy.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            // Averaged over non-timed-out answers to two decimals; Max(1, ...) gives "0.00" when
            // nothing was answered.
            dataModel.stats[1].value = (dataModel.totalReactionTime / Mathf.Max(1, dataModel.totalReactionCount)).ToString("0.00");
            // Integer division floors the percentage: 7 right out of 9 answered gives 77.
            dataModel.stats[2].value = (dataModel.correctQuestion * 100 / Mathf.Max(1, dataModel.totalReactionCount)).ToString();
            recordModel.SaveStats(dataModel.stats);
        }

        protected override void PlayEndAnim(int starNum)
        {
            backgroundPresenter.PlayEndAnim();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // The press position is turned from screen to world space, dropping z.
            recordModel.SaveAssortedInput(Stage, Question, AssortedInput.invalid, Now, (Vector2)Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause----------
        protected override void OnPause()
        {
            // The engine's own pause only plays the background's pause animation.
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
