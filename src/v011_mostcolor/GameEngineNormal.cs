/*
 * Runs the scored colour-count game one question at a time. InitGame takes the presenters and
 * models from GameGM, zeroes the reaction totals, and sends cell taps to AnswerCheck and other
 * canvas taps to InvalidInputReceive. Each question runs QuestionSetup, then GenerateQuestion,
 * then QuestionStart, which builds the grid and opens input. A cell tap goes to AnswerCheck, which
 * closes input, scores through ScoreCalculation and starts QuestionEnd. QuestionEnd either clears
 * the grid and loops back to QuestionSetup, or, after the last question, plays an end picture and
 * calls GameEnd. GenerateQuestion writes layout, colorCount and answerColorId, and the later steps
 * of the same question read them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace v011_mostcolor
{
    /// <summary>
    /// The scored game. Each question is a TV grid of coloured cells (size and colours from the
    /// stage table); one tap on a cell of the colour that fills the most cells answers it. Every
    /// correctToLevelUp correct answers in a row move the stage level up, up to maxLevel. The game
    /// ends after totalQuestion questions.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        // Question
        List<int> layout;
        /// <summary>
        /// Cells per palette index, sized colorPool; colours not drawn for this question stay at 0.
        /// </summary>
        List<int> colorCount;
        int answerColorId;
        /// <summary>
        /// Scaled game time when the current grid opened for input; AnswerCheck measures the
        /// reaction time from here.
        /// </summary>
        float lastReactTime;
        /// <summary>
        /// totalReactionTime and answeredCount are reset only in InitGame, so the average in
        /// RecordGameEnd covers every answer since the last start or restart.
        /// </summary>
        float totalReactionTime;
        int answeredCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        GridLayoutViewPresenter gridPresenter;
        protected GameRecordModel recordModel;

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            // These lookups must come first, because everything below, including AssignEvents,
            // goes through the cached references.
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            gridPresenter = GameGM.instance.gridViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            GameGM.instance.sharedViewPresenter.Init();
            backgroundPresenter.Init();
            gridPresenter.Init();
            // A restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            totalReactionTime = 0;
            answeredCount = 0;

            AssignEvents();
        }

        void AssignEvents()
        {
            // Cleared before adding, because Init runs again on every restart.
            gridPresenter.onGridClicked.RemoveAllListeners();
            gridPresenter.onGridClicked.AddListener(AnswerCheck);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        protected override HUDDataClass HUDData()
        {
            return new HUDDataClass
            {
                hudType = HUDTypeName.Type1,
                hudIcon = dataModel.hudIcon,
                totalQuestion = dataModel.totalQuestion,
                firstStarScore = dataModel.oneStarScore,
                secondStarScore = dataModel.twoStarScore,
                thirdStarScore = dataModel.threeStarScore,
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
            // A start from Start2 plays the shorter 0.5 s animation and leaves the BGM alone; the
            // full start begins the BGM and waits 1 s.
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
            // The game record is created before any stage or question data is saved against it.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();

            // Stage totals start at 0 here; ScoreCalculation adds to them on every answer.
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, dataModel.gameStartTime);
            // The setup iterator is returned, not yielded, so whoever runs PlayStart runs the
            // first question's setup.
            return QuestionSetup();
        }

        IEnumerator QuestionSetup()
        {
            // The base setup finishes before the grid is generated. QuestionStart then runs as its
            // own coroutine and is not awaited.
            yield return StartCoroutine(base.QuestionSetup());
            GenerateQuestion();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// Draws colorNum of the first colorPool palette colours, gives each one cell, then deals
        /// the other cells one at a time to a random drawn colour. If the two biggest colours tie,
        /// one cell moves from the second to the first, so exactly one colour has the most cells.
        /// </summary>
        void GenerateQuestion()
        {
            // Example: colorPool 6, colorNum 3, grid 3x3. Drawn {4,1,2} get one cell each, and the
            // six other cells are dealt at random, say to counts 4:4, 1:4, 2:1. That is a tie,
            // which becomes 4:5, 1:3, so the answer is 4.
            List<int> colors = Enumerable.Range(0, dataModel.colorPool).ToList();
            colors.Shuffle();
            // Min keeps the draw within the pool when colorNum exceeds colorPool.
            colors = colors.GetRange(0, Mathf.Min(dataModel.colorNum, colors.Count));

            colorCount = new List<int>(new int[dataModel.colorPool]);
            colors.ForEach(c => colorCount[c] = 1);
            for (int i = colors.Count; i < dataModel.width * dataModel.height; i++)
            {
                colorCount[colors.ChooseRandomly()]++;
            }

            // OrderByDescending is stable, so among equal counts the shuffled draw order decides
            // the ranking.
            List<int> ranked = colors.OrderByDescending(c => colorCount[c]).ToList();
            // After the move, the first colour has n+1 cells and every other colour has at most n,
            // so the biggest colour is strict.
            if (ranked.Count > 1 && colorCount[ranked[0]] == colorCount[ranked[1]])
            {
                colorCount[ranked[0]]++;
                colorCount[ranked[1]]--;
            }
            answerColorId = ranked[0];

            // Each colour id is repeated as many times as its count. After the shuffle, a cell's
            // index in layout becomes its position id in CreateGrid.
            layout = colors.SelectMany(c => Enumerable.Repeat(c, colorCount[c])).ToList();
            layout.Shuffle();
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveStartQuestionInfo(dataModel.currentStage, dataModel.currentQuestion, dataModel.stageLevel, layout, colorCount, answerColorId);

            gridPresenter.SetCellSize(dataModel.width, dataModel.height);
            for (int i = 0; i < layout.Count; i++)
            {
                gridPresenter.CreateGrid(layout[i], i);
            }
            gridPresenter.LayoutIn();

            // The timer starts only once the grid is laid in. Input opens last, so taps before
            // that do not count as answers.
            lastReactTime = GameGM.instance.GetScaledGameTime();
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void AnswerCheck(GridView gv, PointerEventData data)
        {
            // Input closes on the first tap, so any later tap on the same question returns here
            // and is not scored.
            if (!CheckInputEnabled(InputGroupType.game))
            {
                return;
            }
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            float reactionTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
            totalReactionTime += reactionTime;
            answeredCount++;
            bool isCorrect = gv.colorId == answerColorId;

            float now = GameGM.instance.GetUnscaledGameTime();
            // The tap position is stored as the world point under the pointer, as seen by
            // Camera.main.
            int inputRecId = recordModel.CreateStartInputRecord(dataModel.currentStage, dataModel.currentQuestion, now, reactionTime,
                gv.posId.ToString(), isCorrect, gv.colorId, now, Camera.main.ScreenToWorldPoint(data.position));
            int marksLimit;
            // Score and combo are updated before the feedback below, so the combo passed to
            // AnswerCorrect already includes this answer; the first correct answer in a row gives
            // index 0.
            int marks = ScoreCalculation(isCorrect, reactionTime, out marksLimit);
            recordModel.SaveInputMarks(inputRecId, marks, dataModel.currentScore, marksLimit);

            if (isCorrect)
            {
                ui.AnswerCorrect(gv.transform.position, Vector3.one, Mathf.Clamp(dataModel.combo - 1, 0, 9), true);
                gridPresenter.PlayWinParticle();
            }
            else
            {
                gv.GridWrong();
                ui.AnswerWrong(gv.transform.position, Vector3.one, true);
                gridPresenter.PlayLoseParticle();
            }

            StartCoroutine(QuestionEnd(isCorrect, gv));
        }

        /// <summary>
        /// Marks for one answer: baseScore, a combo bonus from the second correct answer in a row
        /// (comboBaseBonus, then comboPlusBonus more per answer until maxComboCount) and
        /// reactGapBonus for each reactGap seconds under maxReactTime (the time held to
        /// minReactTime..maxReactTime). A wrong answer scores 0 and ends the combo. The limit is
        /// what the answer would have earned if correct and at once.
        /// </summary>
        int ScoreCalculation(bool isCorrect, float reactionTime, out int marksLimit)
        {
            // Example: baseScore 100, comboBaseBonus 20, comboPlusBonus 10, maxComboCount 5, and a
            // combo of 3 becoming 4 give a combo bonus of 20+10*min(2,3) = 40. maxReactTime 5,
            // minReactTime 1, reactGap 0.5, reactGapBonus 10 and a reaction of 2.2 s give
            // floor(5.6)*10 = 50. The top react bonus is floor(8)*10 = 80. That makes the limit
            // 220 and the marks 190.
            int combo = dataModel.combo + 1;
            // From maxComboCount onward the bonus stops growing; a combo of 7 scores the same as a
            // combo of 5.
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
            int reactBonus = Mathf.FloorToInt((dataModel.maxReactTime - Mathf.Clamp(reactionTime, dataModel.minReactTime, dataModel.maxReactTime)) / dataModel.reactGap) * dataModel.reactGapBonus;
            int maxReactBonus = Mathf.FloorToInt((dataModel.maxReactTime - dataModel.minReactTime) / dataModel.reactGap) * dataModel.reactGapBonus;

            // The limit uses the streak this answer would continue, so a wrong answer's limit
            // still includes the combo bonus it lost.
            marksLimit = dataModel.baseScore + comboBonus + maxReactBonus;
            int marks = isCorrect ? dataModel.baseScore + comboBonus + reactBonus : 0;
            dataModel.combo = isCorrect ? combo : 0;
            // highestCombo is never lowered, so a wrong answer resets combo but keeps the best
            // streak.
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);

            // Game, stage and limit totals are all updated here and saved in this order before the
            // HUD shows the marks.
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += marksLimit;
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
            return marks;
        }

        IEnumerator QuestionEnd(bool isCorrect, GridView gv)
        {
            yield return StartCoroutine(base.QuestionEnd());

            ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);
            recordModel.SaveEndQuestionResult(dataModel.currentStage, dataModel.currentQuestion, gv.colorId, gv.posId, isCorrect);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

            if (isCorrect)
            {
                dataModel.correctQuestion++;
                // combo counts the correct answers in a row, this one included.
                if (dataModel.combo % dataModel.correctToLevelUp == 0)
                {
                    dataModel.stageLevel = Mathf.Min(dataModel.stageLevel + 1, dataModel.maxLevel);
                }
            }
            yield return new WaitForSeconds(1f);

            // The question at index totalQuestion - 1 is the last; any earlier one moves to the
            // next question.
            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                // The 0.5 s wait lets the layout-out animation finish before ResetGrid removes the
                // cells.
                gridPresenter.LayoutOut();
                yield return new WaitForSeconds(0.5f);
                gridPresenter.ResetGrid();

                dataModel.currentQuestion++;
                // The level reached is applied before the next QuestionSetup, which generates the
                // next grid from the data model.
                dataModel.UpdateStageLevelData(dataModel.stageLevel);
                StartCoroutine(QuestionSetup());
            }
            else
            {
                // The last grid turns into one of the end pictures drawn for its size, if any.
                List<GameDataModel.EndGameAnim> pictures = dataModel.endGameAnim.FindAll(a => a.endGameAni.Count == layout.Count);
                if (pictures.Count > 0)
                {
                    // The colour change is awaited, so the end-stage record and GameEnd come after
                    // the picture is shown.
                    yield return StartCoroutine(gridPresenter.ChangeGridColors(pictures.ChooseRandomly().endGameAni));
                }
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameEndState.complete);
            }
        }

        /// <summary>
        /// A tap that reaches the canvas is only logged as invalid; it does not change the score,
        /// combo or input state.
        /// </summary>
        protected override void InvalidInputReceive(PointerEventData data)
        {
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        protected override void SceneClear()
        {
            gridPresenter.ResetGrid();
        }

        //------Game End----------
        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // With no answers the average is 0 rather than a division by zero.
            float averageReaction = answeredCount > 0 ? totalReactionTime / answeredCount : 0;
            // The stats slots are written by index: correct answers, highest combo, then average
            // reaction time with two decimals.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            dataModel.stats[2].value = averageReaction.ToString("0.00");
            recordModel.SaveStats(dataModel.stats);
        }

        protected override void PlayEndAnim(int starNum)
        {
            backgroundPresenter.PlayEndAnim();
        }

        //------Pause----------
        protected override void OnPause()
        {
            backgroundPresenter.PlayPauseAnim();
            // The grid's TV effect pauses and resumes together with the background.
            gridPresenter.PauseTV();
        }

        protected override void ResumePlay()
        {
            backgroundPresenter.PlayResumeAnim();
            gridPresenter.ResumeTV();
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
