/*
 * Runs the insect-spotting game: each question builds insects from five feature ids, with one
 * unique look among repeated group looks, and places them in random free slots of columns made
 * once per game. Control passes from PlayStart to StageStart, then loops through QuestionSetup,
 * GenerateQuestion, QuestionStart, AnswerCheck and QuestionEnd, which either starts the next
 * question or ends the game after totalQuestion questions. GenerateQuestion fills pools, insects
 * and uniqueAttr, which AnswerCheck and QuestionEnd then read for the same question. Reaction time
 * runs on the scaled clock from the insects' appearance to the single tap, and its totals feed the
 * end-of-game stats.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace a009_insect
{
    /// <summary>
    /// The scored game. Each question shows insects in columns; all but one come in groups of
    /// look-alikes, and one tap on the only insect without a twin answers it. The five features
    /// (colour, pattern, shape, direction, rotation) draw from pools that grow with the question
    /// number. The game ends after totalQuestion questions.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        // Question
        int[] pools;
        /// <summary>
        /// Number of insects in the current question, the unique one included; pools above holds
        /// the five feature pool sizes, and QuestionEnd records both.
        /// </summary>
        int insectNum;
        /// <summary>
        /// Insect attributes in shuffled order; insectIndex is the position in this list.
        /// </summary>
        List<InsectAttr> insects;
        /// <summary>
        /// The one look no other insect shares, which is the right answer.
        /// </summary>
        InsectAttr uniqueAttr;
        /// <summary>
        /// Scaled time at which the current question's insects appeared.
        /// </summary>
        float lastReactTime;
        /// <summary>
        /// Sum of reaction times over the game, divided by answeredCount in RecordGameEnd.
        /// </summary>
        float totalReactionTime;
        int answeredCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        InsectViewPresenter insectPresenter;
        protected GameRecordModel recordModel;

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            insectPresenter = GameGM.instance.insectPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            insectPresenter.Init(GameGM.instance.sharePresenter.colorStrings);
            // A restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Per-game totals reset on every InitGame, restarts included.
            totalReactionTime = 0;
            answeredCount = 0;

            AssignEvents();
        }

        void AssignEvents()
        {
            // Cleared before adding, because Init runs again on every restart.
            insectPresenter.onInsectClicked.RemoveAllListeners();
            insectPresenter.onInsectClicked.AddListener(AnswerCheck);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            // Canvas pointer-downs go to InvalidInputReceive.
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
            // A Start2 start waits 0.5 s with no music; a full start plays the BGM and waits 1 s.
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

            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            // The stage start is stamped with gameStartTime, not the current clock.
            recordModel.CreateStartStageData(dataModel.currentStage, dataModel.gameStartTime);
            // PlayStart has no yield, so its lines run when it is called, and the caller then
            // steps through StageStart's enumerator as PlayStart's coroutine.
            return StageStart();
        }

        /// <summary>
        /// The columns are made once, each shifted up or down a little at random.
        /// </summary>
        protected override IEnumerator StageStart()
        {
            // currentMaxRow sets how many columns GenerateQuestion can place insects in.
            insectPresenter.InstantiateColumns(dataModel.currentMaxRow);
            // One frame for the layout to place the columns before it is turned off.
            yield return null;
            // One random shift per column, from -0.5 to 0.5, also saved with the stage data.
            List<float> shifts = insectPresenter.listOfColumns.Select(c => Random.Range(-0.5f, 0.5f)).ToList();
            insectPresenter.RandomShiftColumns(shifts);
            recordModel.SaveStageRemainData(dataModel.currentStage, shifts);
            // Started, not awaited, so StageStart finishes here while the question loop runs on.
            StartCoroutine(QuestionSetup());
        }

        IEnumerator QuestionSetup()
        {
            // Base setup first, then a new question, then its start; QuestionEnd starts this again
            // for each next question.
            yield return StartCoroutine(base.QuestionSetup());
            GenerateQuestion();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// A feature's pool at this question: floor(start + factor * question), 1 to cap.
        /// </summary>
        int Pool(float start, float factor, int cap)
        {
            // For example, start 2, factor 0.5 and question 3 give floor(3.5) = 3, which is then
            // held to 1..cap.
            return Mathf.Clamp(Mathf.FloorToInt(start + factor * dataModel.currentQuestion), 1, cap);
        }

        /// <summary>
        /// Looks are five feature ids: colour, pattern, shape, direction, rotation. A random look
        /// makes the first group; the unique insect and the other groups (up to
        /// maxInsectGroupNum, of at least similarInsectNum insects each) are looks that differ
        /// from it in differenceTypeNum features, all different from each other. The insects are
        /// spread over random free places in the columns.
        /// </summary>
        void GenerateQuestion()
        {
            // The direction pool is capped at 4 for the four Direction values; rotation does not
            // grow with the question and stays between 1 and 3.
            pools = new int[]
            {
                Pool(dataModel.colorPool, dataModel.colorFactor, dataModel.variablesLimit[0]),
                Pool(dataModel.patternPool, dataModel.patternFactor, dataModel.variablesLimit[1]),
                Pool(dataModel.shapePool, dataModel.shapeFactor, dataModel.variablesLimit[2]),
                Pool(dataModel.directionTypeNum, dataModel.directionFactor, 4),
                Mathf.Clamp(dataModel.rotationTypeNum, 1, 3)
            };
            // At least similarInsectNum + 1 insects, so there is one unique insect plus at least
            // one full group.
            insectNum = Mathf.Max(Pool(dataModel.insectNum, dataModel.insectNumFactor, dataModel.maxInsect), dataModel.similarInsectNum + 1);
            // No more differing features than the number of features that can vary, and at least
            // 1.
            int differenceNum = Pool(dataModel.differenceTypeNum, dataModel.differenceTypeNumFactor, Mathf.Max(1, pools.Count(p => p > 1)));
            // For example, 7 insects with similarInsectNum 2 give (7 - 1) / 2 = 3 groups, held to
            // 1..maxInsectGroupNum.
            int groupNum = Mathf.Clamp((insectNum - 1) / dataModel.similarInsectNum, 1, dataModel.maxInsectGroupNum);

            // looks[0] takes a random value below each pool.
            List<int[]> looks = new List<int[]> { pools.Select(p => Random.Range(0, p)).ToArray() };
            for (int i = 0; i < groupNum; i++)
            {
                // Every variant comes from looks[0], so each one differs from it in differenceNum
                // features.
                int[] look = Variant(looks[0], differenceNum);
                // Redrawn while it repeats an earlier look; after 100 tries the last draw is kept,
                // so the loop always ends.
                for (int tries = 0; tries < 100 && looks.Any(l => l.SequenceEqual(look)); tries++)
                {
                    look = Variant(looks[0], differenceNum);
                }
                looks.Add(look);
            }

            // looks[1] is the unique insect; the others share the remaining insects.
            uniqueAttr = ToAttr(looks[1]);
            insects = new List<InsectAttr> { uniqueAttr };
            // The groupNum group looks are looks[0] and looks[2] onward; with 7 insects and 3
            // groups, the other 6 insects are 2 of each look.
            List<int[]> groupLooks = looks.Where((l, i) => i != 1).ToList();
            for (int i = 0; i < insectNum - 1; i++)
            {
                insects.Add(ToAttr(groupLooks[i % groupLooks.Count]));
            }
            // Shuffled so the unique insect's list position is random.
            insects.Shuffle();

            // rows is the slot count per column; slots run column by column, so slot p is in
            // column p / rows.
            int rows = dataModel.currentmaxInsectInARow;
            List<int> places = Enumerable.Range(0, dataModel.currentMaxRow * rows).ToList();
            places.Shuffle();
            // Takes as many random slots as there are insects; GetRange needs insects.Count to be
            // no larger than currentMaxRow * rows.
            places = places.GetRange(0, insects.Count);
            // Sorted so that y below can count the earlier slots in the same column.
            places.Sort();
            for (int i = 0; i < insects.Count; i++)
            {
                insects[i].insectIndex = i;
                insects[i].x = places[i] / rows;
                // y packs a column's insects from 0 upward: with rows 3, slots 1, 2 and 4 give
                // (0,0), (0,1) and (1,0).
                insects[i].y = places.Take(i).Count(p => p / rows == insects[i].x);
            }
        }

        /// <summary>
        /// The look with differenceNum of its varying features changed to another value.
        /// </summary>
        int[] Variant(int[] look, int differenceNum)
        {
            int[] variant = (int[])look.Clone();
            // Only features whose pool is above 1 can change; if there are none, the copy comes
            // back unchanged.
            List<int> features = Enumerable.Range(0, pools.Length).Where(f => pools[f] > 1).ToList();
            features.Shuffle();
            foreach (int f in features.Take(differenceNum))
            {
                // A step of 1 to pool - 1, wrapped around, always gives another value: pool 4,
                // value 3 and step 2 give 1.
                variant[f] = (look[f] + Random.Range(1, pools[f])) % pools[f];
            }
            return variant;
        }

        InsectAttr ToAttr(int[] look)
        {
            // Feature order in a look is colour, pattern, shape, then Direction and Rotation by
            // their enum index.
            return new InsectAttr(look[0], look[1], look[2], (Direction)look[3], (Rotation)look[4]);
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            // All insects of one question share one unscaled timestamp in the record.
            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, now);
            foreach (InsectAttr attr in insects)
            {
                insectPresenter.InstantiateInsect(attr);
                recordModel.SaveQuestionDetailRecords(dataModel.currentStage, dataModel.currentQuestion, now, new InsectAttrRecord(attr));
            }
            backgroundPresenter.OpenLeaves();

            // Reaction time counts from here on the scaled game clock.
            lastReactTime = GameGM.instance.GetScaledGameTime();
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void AnswerCheck(InsectView iv, Vector3 pos)
        {
            // Taps while the game input group is closed are ignored.
            if (!CheckInputEnabled(InputGroupType.game))
            {
                return;
            }
            // Both groups close at once, so each question takes exactly one tap; QuestionStart
            // reopens them.
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            float reactionTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
            totalReactionTime += reactionTime;
            answeredCount++;
            bool isCorrect = iv.attr == uniqueAttr;

            // The tap is logged with the tapped insect's list index and its position in world
            // space.
            recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), reactionTime,
                isCorrect, iv.attr.insectIndex, Camera.main.ScreenToWorldPoint(pos));
            int marksLimit;
            // Scoring updates combo before the animations below read it.
            int marks = ScoreCalculation(isCorrect, reactionTime, out marksLimit);
            recordModel.SaveInputMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, iv.attr.insectIndex, marks, dataModel.currentScore, marksLimit, isCorrect);

            if (isCorrect)
            {
                // A combo above 1 means the second or later right answer in a row.
                if (dataModel.combo > 1)
                {
                    iv.ComboAnim();
                }
                else
                {
                    iv.CorrectAnim();
                }
                // The combo count sent to the UI is held to 0..9.
                ui.AnswerCorrect(iv.transform.position, Vector3.one, Mathf.Clamp(dataModel.combo - 1, 0, 9), true);
            }
            else
            {
                iv.WrongAnim();
                ui.AnswerWrong(iv.transform.position, Vector3.one, true);
                // Shows where the unique insect was.
                insectPresenter.AnswerInsect(uniqueAttr).CorrectAnim();
            }

            StartCoroutine(QuestionEnd(isCorrect, iv));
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
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
            // For example, with maxReactTime 5, minReactTime 1, reactGap 1 and reactGapBonus 10, a
            // 2.5 s answer gives floor(2.5) * 10 = 20, any time up to 1 s gives 40, and 5 s or
            // more gives 0.
            int reactBonus = Mathf.FloorToInt((dataModel.maxReactTime - Mathf.Clamp(reactionTime, dataModel.minReactTime, dataModel.maxReactTime)) / dataModel.reactGap) * dataModel.reactGapBonus;
            // The best reaction bonus, as if the answer came at minReactTime; used only for the
            // limit.
            int maxReactBonus = Mathf.FloorToInt((dataModel.maxReactTime - dataModel.minReactTime) / dataModel.reactGap) * dataModel.reactGapBonus;

            marksLimit = dataModel.baseScore + comboBonus + maxReactBonus;
            int marks = isCorrect ? dataModel.baseScore + comboBonus + reactBonus : 0;
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);

            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += marksLimit;
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
            return marks;
        }

        IEnumerator QuestionEnd(bool isCorrect, InsectView iv)
        {
            yield return StartCoroutine(base.QuestionEnd());

            // The HUD shows the number of questions answered, counting from 1.
            ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);
            // Records the level factors this question used and the indexes of the right and the
            // chosen insect.
            QuestionData questionData = new QuestionData
            {
                level = new LevelFactorRecord
                {
                    color_factor = pools[0],
                    pattern_factor = pools[1],
                    shape_factor = pools[2],
                    direction_factor = pools[3],
                    insect_num = insectNum
                },
                correctAnswer = uniqueAttr.insectIndex.ToString(),
                playerAns = iv.attr.insectIndex.ToString(),
                isCorrect = isCorrect
            };
            recordModel.SaveEndQuestionRemainData(dataModel.currentStage, dataModel.currentQuestion, questionData);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            if (isCorrect)
            {
                dataModel.correctQuestion++;
            }

            // 1 s for the feedback, then the leaves close, and 1 s later the insects are removed.
            yield return new WaitForSeconds(1f);
            backgroundPresenter.CloseLeaves();
            yield return new WaitForSeconds(1f);
            insectPresenter.RemoveAllInsect();

            // Moves to the next question until index totalQuestion - 1 is done, then closes the
            // stage record and ends the game.
            if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup());
            }
            else
            {
                recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
                GameEnd(GameEndState.complete);
            }
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // The press position in world space, cut to 2D.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(), (Vector2)Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        protected override void SceneClear()
        {
            // Removes both insects and columns; StageStart makes new columns.
            insectPresenter.RemoveAllInsect();
            insectPresenter.RemoveAllColumns();
        }

        //------Game End----------
        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // Average over the answers given, 0 when there were none, shown with two decimals.
            float averageReaction = answeredCount > 0 ? totalReactionTime / answeredCount : 0;
            // Result stats go in fixed slots: right answers, average reaction, accuracy.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = averageReaction.ToString("0.00");
            // Integer percentage, truncated: 7 of 9 gives 77.
            dataModel.stats[2].value = (answeredCount > 0 ? dataModel.correctQuestion * 100 / answeredCount : 0).ToString();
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
