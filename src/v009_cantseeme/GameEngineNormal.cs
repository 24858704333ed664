/*
 * Runs the umbrella-finding game through GameNormalEngineBase's hooks. InitGame wires the
 * presenters and handlers. PlayStart opens the game record and hands over StageStart, which spawns
 * the stage's umbrellas with NewLook and SpawnUmbrella and begins the QuestionSetup,
 * QuestionStart, QuestionEnd loop. QuestionStart shows the target's hints and waits until
 * HintSound has counted each one in before it opens input and the timer. AnswerCheck or
 * QuestionTimeUp scores the question with ScoreCalculation and starts QuestionEnd, which leads to
 * the next question, the next stage or GameEnd. The reaction and answer counters kept along the
 * way feed the stats in RecordGameEnd.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace v009_cantseeme
{
    /// <summary>
    /// The scored game. Umbrellas of different looks drift down the screen (one that leaves comes
    /// back in at the top); each question shows the hints of one of them, and one tap on the
    /// umbrella with that look within questionTime answers it. The features in play (colours,
    /// pattern, shape, top, rotation) come from the level. The totalQuestion questions are split
    /// equally over totalStage stages, each with a fresh set of umbrellas.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        // Question
        UmbrellaAttr targetAttr;
        /// <summary>
        /// Hints that have come in for the current question; QuestionStart waits until this reaches
        /// the number of hints shown.
        /// </summary>
        int hintsIn;
        /// <summary>
        /// Id for the next spawned umbrella. Each spawn takes a new one, including an umbrella
        /// coming back at the top, and it resets only in InitGame.
        /// </summary>
        int nextUmbrellaId;
        /// <summary>
        /// Scaled time at which the current question opened input; a tap's reaction time counts
        /// from it.
        /// </summary>
        float lastReactTime;
        /// <summary>
        /// Summed reaction times and the number of answering taps, for the average reaction stat;
        /// time-ups add to neither.
        /// </summary>
        float totalReactionTime;
        int tapCount;
        /// <summary>
        /// Questions ended, whether tapped or timed out; this is the base of the accuracy stat.
        /// </summary>
        int answeredCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        UmbrellaViewPresenter umbrellaPresenter;
        HintViewPresenter hintPresenter;
        protected GameRecordModel recordModel;

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            umbrellaPresenter = GameGM.instance.umbrellaPresenter;
            hintPresenter = GameGM.instance.hintPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            SharedGameViewPresenter share = GameGM.instance.sharePresenter;
            share.Init();
            hintPresenter.Init(share.hintTopPool, share.hintShapePool, share.hintRotatePool, share.hintPatternPool, share.colorPool);
            umbrellaPresenter.Init(share.topPool, share.shapePool, share.secondShapePool, share.patternPool, share.colorPool);
            backgroundPresenter.Init();
            // A restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            // Particles stay off until PlayStart turns them on.
            backgroundPresenter.ParticlesActive(false);

            // The counters behind ids and the end stats start over on every InitGame.
            startQuestionTimer = false;
            nextUmbrellaId = 0;
            totalReactionTime = 0;
            tapCount = 0;
            answeredCount = 0;

            AssignEvents();
        }

        void AssignEvents()
        {
            // Cleared before adding, because Init runs again on every restart.
            umbrellaPresenter.onUmClicked.RemoveAllListeners();
            umbrellaPresenter.onUmClicked.AddListener(AnswerCheck);
            umbrellaPresenter.onUmOutOfBound.RemoveAllListeners();
            umbrellaPresenter.onUmOutOfBound.AddListener(UmbrellaOutOfBound);
            hintPresenter.onHintPlaySound.RemoveAllListeners();
            hintPresenter.onHintPlaySound.AddListener(HintSound);

            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        }

        protected override HUDDataClass HUDData()
        {
            return new HUDDataClass
            {
                hudType = HUDTypeName.Type3,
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
            // A start from start2 skips the BGM and waits 0.5 s instead of 1 s; either way ends
            // with the background's open animation.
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
            backgroundPresenter.OpenAnim();
        }

        protected override IEnumerator PlayStart()
        {
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            backgroundPresenter.ParticlesActive(true);
            GameGM.instance.GameStartEnd();
            // The first stage start is handed back as this step's enumerator.
            return StageStart();
        }

        /// <summary>
        /// A stage starts with maxUmbrella umbrellas of different looks.
        /// </summary>
        protected override IEnumerator StageStart()
        {
            yield return StartCoroutine(base.StageStart());
            // The stage question count and stage score restart with each stage, while
            // currentQuestion keeps counting across stages.
            dataModel.currentStageQuestion = 0;
            dataModel.currentStageScore = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            // Each new look is checked against the umbrellas already listed on screen.
            for (int i = 0; i < dataModel.maxUmbrella; i++)
            {
                SpawnUmbrella(NewLook());
            }
            // QuestionSetup runs on its own; StageStart does not wait for it.
            StartCoroutine(QuestionSetup());
        }

        /// <summary>
        /// A look unlike those on screen. A feature not in play keeps its first value (no second
        /// colour, no pattern); the second colour differs from the first.
        /// </summary>
        UmbrellaAttr NewLook()
        {
            UmbrellaAttr look = null;
            // The loop stops after 100 tries even if the last look still matches one on screen,
            // and then returns that look.
            for (int tries = 0; tries < 100 && (look == null || umbrellaPresenter.listOfUmbrellas.Any(uv => SameLook(uv.attr, look))); tries++)
            {
                // An inactive feature has a pool of one, so Random.Range(0, 1) always gives its
                // first value.
                int colorNum = Pool(dataModel.firstColorActive, dataModel.firstColorPoolNum);
                int firstColor = Random.Range(0, colorNum);
                look = new UmbrellaAttr(
                    (ColorType)firstColor,
                    dataModel.secondColorActive ? (ColorType)((firstColor + Random.Range(1, colorNum)) % colorNum) : ColorType.NONE,
                    dataModel.patternActive ? (PatternType)Random.Range(0, dataModel.patternPoolNum) : PatternType.NONE,
                    (ShapeType)Random.Range(0, Pool(dataModel.shapeActive, dataModel.shapeTypeNum)),
                    (TopType)Random.Range(0, Pool(dataModel.topActive, dataModel.topPoolNum)),
                    (RotationType)Random.Range(0, Pool(dataModel.rotationActive, dataModel.rotationTypeNum)));
            }
            return look;
        }

        static int Pool(bool active, int poolNum)
        {
            return active ? poolNum : 1;
        }

        static bool SameLook(UmbrellaAttr a, UmbrellaAttr b)
        {
            // All six features must match; the same test keeps looks apart and judges answers.
            return a.firstColor == b.firstColor && a.secondColor == b.secondColor && a.pattern == b.pattern
                && a.shape == b.shape && a.top == b.top && a.rotate == b.rotate;
        }

        UmbrellaAttrRecord AttrRecord(UmbrellaAttr attr)
        {
            return new UmbrellaAttrRecord(attr, dataModel.secondColorActive, dataModel.patternActive, dataModel.topActive, dataModel.rotationActive);
        }

        /// <summary>
        /// A new umbrella appears anywhere across the screen, one coming back (its view reused,
        /// with a new id) at the top; each drifts to a random point of the bottom edge.
        /// </summary>
        void SpawnUmbrella(UmbrellaAttr attr, UmbrellaView comingBack = null)
        {
            Vector3 leftTop = umbrellaPresenter.leftTop.position;
            Vector3 rightBottom = umbrellaPresenter.rightBottom.position;
            // leftTop and rightBottom mark the corners of the area; a new umbrella starts at any
            // height, and one coming back starts at the top edge.
            Vector3 start = new Vector3(Random.Range(leftTop.x, rightBottom.x), comingBack == null ? Random.Range(rightBottom.y, leftTop.y) : leftTop.y);
            Vector3 end = new Vector3(Random.Range(leftTop.x, rightBottom.x), rightBottom.y);
            // Every umbrella moves at the same speed, and only the direction differs. Example:
            // from (0,5) to (3,1) the direction is (0.6,-0.8), so moveSpeed 2 gives (1.2,-1.6).
            Vector2 velocity = (end - start).normalized * dataModel.moveSpeed;
            // Post-increment: the first umbrella of a game gets id 0.
            int id = nextUmbrellaId++;
            umbrellaPresenter.CreateUmbrellas(start, end, velocity, dataModel.moveSpeed, dataModel.rotateSpeed, id, default(StartDir), attr, comingBack);
            // Every spawn opens its own stage detail record under its id.
            recordModel.CreateStartStageDetails(dataModel.currentStage, start, velocity, id, AttrRecord(attr));
        }

        void UmbrellaOutOfBound(UmbrellaView uv)
        {
            // A null result marks an umbrella that left without being tapped.
            recordModel.SaveEndStageDetails(null, dataModel.currentStage, uv.umbrellaId, uv.transform.position, GameGM.instance.GetUnscaledGameTime());
            umbrellaPresenter.listOfUmbrellas.Remove(uv);
            // The same look comes back, so the looks on screen, and with them the current target,
            // stay the same.
            SpawnUmbrella(uv.attr, uv);
        }

        IEnumerator QuestionSetup()
        {
            yield return StartCoroutine(base.QuestionSetup());
            // Looks on screen all differ, so exactly one umbrella matches the target.
            targetAttr = umbrellaPresenter.listOfUmbrellas.ChooseRandomly().attr;
            StartCoroutine(QuestionStart());
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            // The question record starts before the hints, so its start time is earlier than the
            // moment input opens.
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentStageQuestion, GameGM.instance.GetUnscaledGameTime());
            UmbrellaAttrRecord answer = AttrRecord(targetAttr);
            recordModel.CreateStartQuestionDetail(new GameQuestionDetailRecord
            {
                stage_index = dataModel.currentStage,
                question_index = dataModel.currentStageQuestion,
                ans_color_index1 = answer.color_index1,
                ans_color_index2 = answer.color_index2,
                ans_pattern_index = answer.pattern_index,
                ans_shape_index = answer.shape_index,
                ans_top_index = answer.top_index,
                ans_rotate_index = answer.rotate
            });
            // Reset before CreateHint, so hints that arrive during creation are already counted
            // for this question.
            hintsIn = 0;
            hintPresenter.CreateHint(targetAttr, dataModel.firstColorActive, dataModel.shapeActive, dataModel.topActive,
                dataModel.secondColorActive, dataModel.rotationActive, dataModel.patternActive);
            // The question starts once the hint bar is complete: the hints come in 0.1 s apart, and
            // none may go before the last one is in.
            yield return new WaitUntil(() => hintsIn == hintPresenter.listOfHints.Count);
            yield return new WaitForSeconds(0.2f);

            // Reaction times use scaled time, while the records use unscaled time.
            lastReactTime = GameGM.instance.GetScaledGameTime();
            ui.hud.ResetQuestionTimer();
            StartQuestionTimer(dataModel.questionTime);
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void HintSound(bool hintIn)
        {
            // Only incoming hints are counted; the out sound leaves hintsIn as it is.
            hintsIn += hintIn ? 1 : 0;
            ui.PlaySFX(hintIn ? hintPresenter.hintInSFX : hintPresenter.hintOutSFX);
        }

        protected override void QuestionTimeUp()
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            int marksLimit;
            // A time-up is scored as a wrong answer at questionTime: 0 marks, the combo ends, and
            // the limit is still saved.
            ScoreCalculation(false, dataModel.questionTime, out marksLimit);
            ui.AnswerWrong(true);
            StartCoroutine(QuestionEnd(false));
        }

        void AnswerCheck(UmbrellaView uv, Vector3 pos)
        {
            // startQuestionTimer is on while the question waits for its answer.
            if (!CheckInputEnabled(InputGroupType.game) || !startQuestionTimer || !uv.canClick)
            {
                return;
            }
            // The flag goes off first, so a second tap before QuestionEnd fails the check above
            // and each question takes at most one answer.
            startQuestionTimer = false;
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            float reactionTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
            totalReactionTime += reactionTime;
            // tapCount counts only answering taps, at most one per question.
            tapCount++;
            bool isCorrect = SameLook(uv.attr, targetAttr);

            float now = GameGM.instance.GetUnscaledGameTime();
            recordModel.SaveClick(dataModel.currentStage, dataModel.currentStageQuestion, isCorrect, now, reactionTime, uv.umbrellaId, pos);
            int marksLimit;
            int marks = ScoreCalculation(isCorrect, reactionTime, out marksLimit);
            recordModel.SaveInputMarks(dataModel.currentStage, uv.umbrellaId, marks, dataModel.currentScore, marksLimit);

            if (isCorrect)
            {
                recordModel.SaveStageDetailMarks(dataModel.currentStage, uv.umbrellaId, marks, dataModel.currentScore, marksLimit);
                // ScoreCalculation has already raised the combo, so a value above 1 means at least
                // the second correct answer in a row.
                if (dataModel.combo > 1)
                {
                    uv.PlayComboAnim();
                }
                else
                {
                    uv.PlayCorrectAnim();
                }
                // The number shown is combo - 1, held to 0..9.
                ui.AnswerCorrect(uv.transform.position, Vector3.one, Mathf.Clamp(dataModel.combo - 1, 0, 9), true);

                // The umbrella found leaves; one of another look takes its place.
                uv.StopMovement();
                recordModel.SaveEndStageDetails(true, dataModel.currentStage, uv.umbrellaId, uv.transform.position, now);
                umbrellaPresenter.listOfUmbrellas.Remove(uv);
                // The view is destroyed after 1 s so its animation can play; it is already out of
                // the list, so the stage-end loop no longer sees it.
                Destroy(uv.gameObject, 1f);
                // The replacement is chosen after the removal, so it may share the found
                // umbrella's look.
                SpawnUmbrella(NewLook());
            }
            else
            {
                // A wrong tap leaves that umbrella drifting on screen.
                uv.PlayIncorrectAnim();
                ui.AnswerWrong(uv.transform.position, Vector3.one, true);
            }

            StartCoroutine(QuestionEnd(isCorrect));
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
            // combo is the streak this answer would reach if correct; the limit uses it even for a
            // wrong answer.
            int combo = dataModel.combo + 1;
            // Example with comboBaseBonus 20, comboPlusBonus 10 and maxComboCount 5: combo 1 gives
            // 0, 3 gives 30, and 5 or more gives 50.
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
            // Example with minReactTime 0.5, maxReactTime 3, reactGap 0.5 and reactGapBonus 10:
            // 1.2 s gives floor(3.6)*10 = 30, and a time-up at a questionTime above 3 s is held to
            // 3 and gives 0.
            int reactBonus = Mathf.FloorToInt((dataModel.maxReactTime - Mathf.Clamp(reactionTime, dataModel.minReactTime, dataModel.maxReactTime)) / dataModel.reactGap) * dataModel.reactGapBonus;
            // The full bonus is what an answer at minReactTime earns; with the numbers above,
            // floor(5)*10 = 50.
            int maxReactBonus = Mathf.FloorToInt((dataModel.maxReactTime - dataModel.minReactTime) / dataModel.reactGap) * dataModel.reactGapBonus;

            // With baseScore 100 and the numbers above, a third correct answer in a row at 1.2 s
            // earns 100+30+30 = 160 out of a limit of 180.
            marksLimit = dataModel.baseScore + comboBonus + maxReactBonus;
            int marks = isCorrect ? dataModel.baseScore + comboBonus + reactBonus : 0;
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);

            dataModel.currentScore += marks;
            dataModel.currentStageScore += marks;
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentStageQuestion, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentStageQuestion, marks, dataModel.currentScore, marksLimit);
            // The stage limit saved here is the fixed maxStageMarks.
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentStageScore, dataModel.currentScore, dataModel.maxStageMarks);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
            return marks;
        }

        IEnumerator QuestionEnd(bool isCorrect)
        {
            yield return StartCoroutine(base.QuestionEnd());

            float now = GameGM.instance.GetUnscaledGameTime();
            // currentQuestion is zero-based, so + 1 is the number of questions done.
            ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);
            recordModel.SaveEndQuestionRecordBoolIsCorrect(dataModel.currentStage, dataModel.currentStageQuestion, isCorrect, dataModel.combo);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentStageQuestion, now);
            answeredCount++;
            if (isCorrect)
            {
                dataModel.correctQuestion++;
            }

            // The hint animation runs on its own while this waits 1 s.
            StartCoroutine(isCorrect ? hintPresenter.CorrectHintAnim() : hintPresenter.IncorrectHintAnim());
            yield return new WaitForSeconds(1f);
            // Ends the hint animation also where the hints did not remove themselves.
            hintPresenter.RemoveAllHints();

            dataModel.currentStageQuestion++;
            // currentQuestion is still the index of the question just ended.
            bool isLastQuestion = dataModel.currentQuestion == dataModel.totalQuestion - 1;
            // A stage holds totalQuestion / totalStage questions, at least 1. Example: 10
            // questions over 3 stages give 3 per stage, and the tenth question, index 9, makes a
            // fourth stage that ends the game.
            if (isLastQuestion || dataModel.currentStageQuestion == Mathf.Max(1, dataModel.totalQuestion / dataModel.totalStage))
            {
                recordModel.CreateEndStageRecord(dataModel.currentStage, now);
                // Umbrellas still on screen have their detail records ended, play their out
                // animation and stop.
                foreach (UmbrellaView uv in umbrellaPresenter.listOfUmbrellas)
                {
                    recordModel.SaveEndStageDetails(null, dataModel.currentStage, uv.umbrellaId, uv.transform.position, now);
                    uv.PlayOutAnim();
                    uv.StopMovement();
                }
                // The last question ends the game without removing the umbrellas here.
                if (isLastQuestion)
                {
                    GameEnd(GameEndState.complete);
                    yield break;
                }
                // The 0.5 s wait lets the out animations play before the views go.
                yield return new WaitForSeconds(0.5f);
                umbrellaPresenter.RemoveAllUmbrellas();
                // currentQuestion moves on in both branches; only this one also raises
                // currentStage.
                dataModel.currentStage++;
                dataModel.currentQuestion++;
                StartCoroutine(StageStart());
            }
            else
            {
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup());
            }
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // The tap is logged in world coordinates against the current stage question.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentStageQuestion, AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        protected override void StopPlay()
        {
            startQuestionTimer = false;
            // Stopping play also freezes every umbrella, not only the timer.
            umbrellaPresenter.listOfUmbrellas.ForEach(uv => uv.StopMovement());
        }

        protected override void SceneClear()
        {
            // Clearing the scene removes every umbrella and hint view.
            umbrellaPresenter.RemoveAllUmbrellas();
            hintPresenter.RemoveAllHints();
        }

        //------Game End----------
        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // The average covers answering taps only, is 0 when there were none, and is shown with
            // two decimals.
            float averageReaction = tapCount > 0 ? totalReactionTime / tapCount : 0;
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = averageReaction.ToString("0.00");
            // Integer percent over every ended question, time-ups included; for example, 7 correct
            // out of 9 gives 77.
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
