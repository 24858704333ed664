/*
 * Runs the mushroom-set game through GameNormalEngineBase's hooks. InitGame gathers the presenters
 * and wires the tap handlers. PlayStart opens the game record and hands over QuestionSetup, which
 * refills the field with FillField and then starts QuestionStart to open input and the timer;
 * FillField uses CreateMushroom and RemoveMushrooms, with FindSet and IsSet to make sure a set is
 * present. MushroomClicked gathers picks and judges each full triple; a set goes through
 * ScoreCalculation into QuestionEnd, and so does QuestionTimeUp. QuestionEnd loops back to
 * QuestionSetup or ends the game, while the field, fieldGrows, the combo and the submission
 * counters carry from one question to the next.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace v006_set
{
    /// <summary>
    /// Normal mode: mushrooms grow on the field; the player picks three whose colour, shape,
    /// pattern and count are each all the same or all different. A set within timeLimit seconds
    /// earns baseScore, a combo bonus and a time bonus, and the next question refills the field.
    /// The game ends after totalQuestion questions.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Time of the last tap, or of the moment input opened for the question; each tap's
        /// reaction time is measured from it, so it counts between taps, not from the question
        /// start.
        /// </summary>
        float lastReactTime;
        /// <summary>
        /// Mushrooms picked so far in this question, in tap order; a new empty list is made at each
        /// question setup and after a wrong triple.
        /// </summary>
        List<MushroomView> selected;
        /// <summary>
        /// Next mushroomIndex to hand out; it resets only in InitGame, so ids stay unique across
        /// the questions of a game and link creation, click and removal records.
        /// </summary>
        int mushroomCount;
        /// <summary>
        /// Set when a question ends without a set; the next FillField then adds one mushroom beyond
        /// the current count.
        /// </summary>
        bool fieldGrows;
        /// <summary>
        /// Judged triples, right and wrong; with correctSubmitCount it gives the accuracy stat in
        /// RecordGameEnd.
        /// </summary>
        int submitCount;
        int correctSubmitCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        MushroomViewPresenter mushroomPresenter;
        GameRecordModel recordModel;

        int Stage { get { return dataModel.currentStage; } }
        int Question { get { return dataModel.currentQuestion; } }
        /// <summary>
        /// Unscaled time, used for records and reaction times; the time bonus in ScoreCalculation
        /// reads scaled game time instead.
        /// </summary>
        float Now { get { return GameGM.instance.GetUnscaledGameTime(); } }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            mushroomPresenter = GameGM.instance.mushroomPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            mushroomPresenter.Init();
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Per-game counters start over here, so a restart carries over neither the field
            // growth nor the accuracy counts.
            startQuestionTimer = false;
            mushroomCount = 0;
            fieldGrows = false;
            submitCount = 0;
            correctSubmitCount = 0;

            // Listeners are removed before adding, so running InitGame again leaves one handler
            // each.
            mushroomPresenter.onMushroomClicked.RemoveAllListeners();
            mushroomPresenter.onMushroomClicked.AddListener(MushroomClicked);
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            // Pointer-downs on the game canvas go to InvalidInputReceive, which logs them as
            // invalid input.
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
            // A start from start2 skips the BGM and waits 0.5 s instead of 1 s.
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
            // The game record is created here, before any stage, question or click data is saved
            // into it.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();
            // The first question's setup is handed back as this step's enumerator; stageUpdate
            // true starts the stage data and zeroes the stage scores, which no later question
            // does.
            return QuestionSetup(true);
        }

        IEnumerator QuestionSetup(bool stageUpdate)
        {
            yield return StartCoroutine(base.QuestionSetup());
            if (stageUpdate)
            {
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(Stage, Now);
            }
            // The selection is cleared before refilling, so picks left from a timed-out question
            // do not carry over.
            selected = new List<MushroomView>();
            FillField();
            // QuestionStart runs on its own; the setup does not wait for it.
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// The field keeps the mushrooms not yet picked. It is refilled to startLimit, or after a
        /// missed question grows by one, never past maxLimit. If no set is on the field, two
        /// mushrooms are completed with the one third mushroom that makes them a set (replacing
        /// another mushroom when the field is full).
        /// </summary>
        void FillField()
        {
            List<MushroomView> field = mushroomPresenter.listOfMushroom;
            // cap bounds the field by both the level's maxLimit and the number of containers, so
            // CreateMushroom always has a free position to choose.
            int cap = Mathf.Min(dataModel.maxLimit, mushroomPresenter.containerObjects.Length);
            // Example with startLimit 9, maxLimit 12 and 12 containers: after a set, 9 drops to 6
            // and the target is 9; after a miss with 9 on the field the target is 10; at 12 a miss
            // gives 13, held to 12 by cap.
            int target = fieldGrows ? field.Count + 1 : Mathf.Max(dataModel.startLimit, field.Count);
            while (field.Count < Mathf.Min(target, cap))
            {
                // Random mushrooms use only the first colorPoolNum, shapePoolNum, patternPoolNum
                // and numPoolNum values of each feature.
                CreateMushroom(new MushroomAttr((ColorPool)Random.Range(0, dataModel.colorPoolNum), (ShapePool)Random.Range(0, dataModel.shapePoolNum),
                    (PatternPool)Random.Range(0, dataModel.patternPoolNum), Random.Range(0, dataModel.numPoolNum), 0));
            }
            // The repair adds a single completing mushroom and keeps its pair on the field, so a
            // set is present afterwards.
            if (FindSet(field) == null)
            {
                List<MushroomView> pool = new List<MushroomView>(field);
                // Shuffling a copy picks a random pair and a random third mushroom without
                // reordering the field.
                HelperFunctions.Shuffle(pool);
                int[] a = Features(pool[0].attr), b = Features(pool[1].attr), c = new int[4];
                for (int i = 0; i < 4; i++)
                {
                    // c is the value that brings the feature's sum to a multiple of 3, and the 6
                    // keeps the difference non-negative. Example: a 0 and b 2 give (6-2)%3 = 1,
                    // all different; a 1 and b 1 give 4%3 = 1, all the same.
                    c[i] = (6 - a[i] - b[i]) % 3;
                }
                // A full field has no free container, so one mushroom outside the pair (pool[2])
                // is removed first; otherwise the field simply grows by one.
                if (field.Count >= cap)
                {
                    RemoveMushrooms(new List<MushroomView> { pool[2] });
                }
                // The casts follow Features' order: colour, shape, pattern, count.
                CreateMushroom(new MushroomAttr((ColorPool)c[0], (ShapePool)c[1], (PatternPool)c[2], c[3], 0));
            }
        }

        void CreateMushroom(MushroomAttr attr)
        {
            // The free positions are every container index minus those held by mushrooms on the
            // field; one of them is chosen at random.
            List<int> free = new List<int>();
            for (int i = 0; i < mushroomPresenter.containerObjects.Length; i++)
            {
                free.Add(i);
            }
            foreach (MushroomView mv in mushroomPresenter.listOfMushroom)
            {
                free.Remove(mv.attr.positionId);
            }
            attr.positionId = HelperFunctions.ChooseRandomly(free);
            // Post-increment: the first mushroom of a game gets index 0.
            attr.mushroomIndex = mushroomCount++;
            mushroomPresenter.CreateMushroom(attr);
            recordModel.SaveStageDetailRecords(Stage, Now, new MushroomAttrRecord(attr));
        }

        void RemoveMushrooms(List<MushroomView> list)
        {
            foreach (MushroomView mv in list)
            {
                // End times are saved before the list goes to the presenter for removal.
                recordModel.SaveStageDetailEndTime(Stage, mv.attr.mushroomIndex, Now);
            }
            mushroomPresenter.RemoveListOfMushroom(list);
        }

        int[] Features(MushroomAttr attr)
        {
            // FillField relies on this order (colour, shape, pattern, count) when it turns c back
            // into attributes.
            return new int[] { (int)attr.mushroomColor, (int)attr.mushroomShape, (int)attr.mushroomPattern, attr.mushroomNum };
        }

        /// <summary>
        /// Three values out of 0..2 are all the same or all different exactly when their sum is a
        /// multiple of 3.
        /// </summary>
        bool IsSet(MushroomAttr x, MushroomAttr y, MushroomAttr z)
        {
            int[] a = Features(x), b = Features(y), c = Features(z);
            for (int i = 0; i < 4; i++)
            {
                // Example for one feature: 0,1,2 sums to 3 and 2,2,2 to 6, both multiples of 3;
                // 0,0,1 sums to 1 and fails.
                if ((a[i] + b[i] + c[i]) % 3 != 0)
                {
                    return false;
                }
            }
            return true;
        }

        List<MushroomView> FindSet(List<MushroomView> field)
        {
            // Tries every triple i < j < k once and returns the first set found, or null; 12
            // mushrooms mean 220 triples.
            for (int i = 0; i < field.Count; i++)
                for (int j = i + 1; j < field.Count; j++)
                    for (int k = j + 1; k < field.Count; k++)
                        if (IsSet(field[i].attr, field[j].attr, field[k].attr))
                            return new List<MushroomView> { field[i], field[j], field[k] };
            return null;
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());
            // The question record starts before the 0.5 s pause, so its start time is earlier than
            // the moment input opens.
            recordModel.CreateStartQuestionData(Stage, Question, Now);
            yield return new WaitForSeconds(0.5f);

            ui.hud.ResetQuestionTimer();
            StartQuestionTimer(dataModel.timeLimit);
            // The first tap's reaction time counts from here, when input opens.
            lastReactTime = Now;
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        protected override void QuestionTimeUp()
        {
            StartCoroutine(QuestionEnd(false));
        }

        List<int> SelectedIndexes()
        {
            return selected.ConvertAll(mv => mv.attr.mushroomIndex);
        }

        /// <summary>
        /// A tap selects a mushroom, or deselects it if already selected. The third selection is
        /// judged: a set ends the question; a wrong pick clears the selection and the player
        /// keeps looking until the time limit.
        /// </summary>
        void MushroomClicked(MushroomView mv, PointerEventData data)
        {
            // Taps are ignored while game input is off, as between the end of one question and the
            // start of the next.
            if (!CheckInputEnabled(InputGroupType.game))
            {
                return;
            }
            // Example: input opens at 10.0 s and taps at 11.5 s and 12.2 s give reaction times of
            // 1.5 s and 0.7 s.
            float reactionTime = Now - lastReactTime;
            lastReactTime = Now;
            // null means no judgement: a select or deselect that did not complete a triple.
            bool? isCorrect = null;
            // Remove returns true when the mushroom was already picked, so the same tap deselects
            // it.
            if (selected.Remove(mv))
            {
                mv.IdleAnim();
            }
            else
            {
                selected.Add(mv);
                mv.SelectAnim();
                if (selected.Count == dataModel.clickMushroomNum)
                {
                    // IsSet reads only the first three picks, so this judgement assumes
                    // clickMushroomNum is 3.
                    isCorrect = IsSet(selected[0].attr, selected[1].attr, selected[2].attr);
                }
            }
            // Every tap is logged with the selection after it; isCorrect stays null unless the tap
            // completed a triple.
            recordModel.SaveClick(Stage, Question, Now, reactionTime, mv.attr.mushroomIndex.ToString(), InputActions.click, isCorrect, SelectedIndexes(), Camera.main.ScreenToWorldPoint(data.position));

            if (isCorrect == null)
            {
                ui.PlaySFX(CommonGameSoundType.selectDeselect);
                return;
            }
            submitCount++;
            if (isCorrect == true)
            {
                correctSubmitCount++;
                ScoreCalculation();
                StartCoroutine(QuestionEnd(true));
            }
            else
            {
                // A wrong triple ends the combo but not the question: the timer keeps running and
                // the player picks again from an empty selection.
                dataModel.combo = 0;
                ui.AnswerWrong(true);
                selected.ForEach(s => s.IncorrectAnim());
                selected = new List<MushroomView>();
            }
        }

        int ComboBonus(int combo)
        {
            // Example with comboBaseBonus 10, comboPlusBonus 5 and maxComboCount 5: combo 1 gives
            // 0, 2 gives 10, 3 gives 15, and 5 or more gives 25.
            if (combo < 2) return 0;
            return dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
        }

        int TimeBonus(float time)
        {
            // Example with minTime 1, maxTime 10, timeGap 1 and timeGapBonus 5: 3.4 s gives
            // floor(6.6)*5 = 30, 1 s or less gives 45, and 10 s or more gives 0.
            float clamped = Mathf.Clamp(time, dataModel.minTime, dataModel.maxTime);
            return Mathf.FloorToInt((dataModel.maxTime - clamped) / dataModel.timeGap) * dataModel.timeGapBonus;
        }

        /// <summary>
        /// The best this question could give: base, the combo bonus of a full streak and the full
        /// time bonus.
        /// </summary>
        int QuestionLimit()
        {
            // Question is zero-based, so Question + 1 is the combo of a player right on every
            // question so far; TimeBonus(0) is clamped up to minTime and gives the full time
            // bonus.
            return dataModel.baseScore + ComboBonus(Question + 1) + TimeBonus(0);
        }

        /// <summary>
        /// A set earns baseScore, the combo bonus and the time bonus for the seconds since the
        /// question started.
        /// </summary>
        void ScoreCalculation()
        {
            // The combo rises before the bonus is taken, so the first set of a streak is combo 1
            // and gets no combo bonus.
            dataModel.combo++;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            // Seconds used: timeLimit minus the scaled time left before questionEndTime; for
            // example, timeLimit 20 with 14.5 s left gives 5.5.
            float time = dataModel.timeLimit - (questionEndTime - GameGM.instance.GetScaledGameTime());
            int marks = dataModel.baseScore + ComboBonus(dataModel.combo) + TimeBonus(time);
            dataModel.stageScore += marks;
            dataModel.currentScore += marks;
            recordModel.SaveQuestionMarks(Stage, Question, marks, dataModel.currentScore, QuestionLimit());
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
        }

        IEnumerator QuestionEnd(bool isCorrect)
        {
            // The timer flag and input go off first, so taps are ignored during the end
            // animations.
            startQuestionTimer = false;
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            ui.hud.UpdateCurrentQuestion(Question + 1);
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                // AnswerCorrect gets combo - 1, which is 0 for the first set of a streak.
                ui.AnswerCorrect(dataModel.combo - 1, true);
                selected.ForEach(s => { if (dataModel.combo >= 2) s.ComboAnim(); else s.CorrectAnim(); });
            }
            else
            {
                // Time is up: the streak ends and the selection is dropped.
                dataModel.combo = 0;
                ui.AnswerWrong(true);
                selected.ForEach(s => s.IdleAnim());
            }
            // Every question, found or not, adds its best possible score to the stage limit.
            dataModel.stageScoreLimit += QuestionLimit();
            recordModel.SaveStageMarks(Stage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveEndQuestionRemainData(Stage, Question, isCorrect, SelectedIndexes());
            recordModel.CreateEndQuestionRecord(Stage, Question, Now);

            // The 1 s wait lets the answer animations play before the picked mushrooms leave.
            yield return new WaitForSeconds(1f);
            if (isCorrect)
            {
                // Only a found set leaves the field; after a miss every mushroom stays and the
                // next fill adds one.
                RemoveMushrooms(selected);
            }
            fieldGrows = !isCorrect;

            // Question is zero-based: with totalQuestion 10, index 9 is the last one and takes the
            // else branch.
            if (Question < dataModel.totalQuestion - 1)
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup(false));
            }
            else
            {
                // A copy is passed, so the list RemoveMushrooms walks is not the presenter's
                // listOfMushroom itself.
                RemoveMushrooms(new List<MushroomView>(mushroomPresenter.listOfMushroom));
                recordModel.CreateEndStageRecord(Stage, Now);
                GameEnd(GameEndState.complete);
            }
        }

        protected override void SceneClear()
        {
            mushroomPresenter.RemoveAllMushroom();
        }

        protected override void StopPlay()
        {
            // Stopping play only halts the question timer; the field stays as it is.
            startQuestionTimer = false;
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // The first three stats entries take sets found, highest combo and the accuracy of
            // triples.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            // Integer percent, where Max(1, ...) gives 0 instead of a division by zero when
            // nothing was submitted; for example, 3 right out of 4 gives 75.
            dataModel.stats[2].value = (correctSubmitCount * 100 / Mathf.Max(1, submitCount)).ToString();
            recordModel.SaveStats(dataModel.stats);
        }

        protected override void PlayEndAnim(int starNum)
        {
            backgroundPresenter.PlayEndAnim();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // The tap is logged in world coordinates, and the cast to Vector2 drops z.
            recordModel.SaveAssortedInput(Stage, Question, AssortedInput.invalid, Now, (Vector2)Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        //------Pause----------
        protected override void OnPause()
        {
            // Pause and resume only play background animations here.
            backgroundPresenter.PlayPauseAnim();
        }

        protected override void ResumePlay()
        {
            backgroundPresenter.PlayResumeAnim();
        }

        protected override void ShowPauseMenu(HUDDataClass hudData, PauseMenuDataClass pauseData)
        {
            // Showing the menu and resuming from it are left to GameGM.
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }

        protected override void PauseMenuResumeGame()
        {
            GameGM.instance.PauseMenuResumeGame();
        }
    }
}
