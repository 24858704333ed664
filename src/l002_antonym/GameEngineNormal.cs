/*
 * Runs the pairing game as a stream of bubbles. GameSetup spawns the first ones and starts
 * SpawnLoop; each SpawnBubble either brings the partner of a lone bubble or starts a new pair,
 * taken in turn from the shuffled pairOrder. BubbleClicked holds up to two selected bubbles,
 * judges the pair, scores it through ScoreCalculation and, on a match, moves on through
 * QuestionEnd. bubbleQuestion ties each bubble to the question open when it spawned, so later
 * records still name that question. Both ways out, all pairs found or BubbleTouchCeiling, go
 * through CloseQuestion and StopPlaying before GameEnd.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace l002_antonym
{
    /// <summary>
    /// Normal mode: word bubbles rise from the bottom, startNum at once and one more every
    /// bubbleTimer seconds. The player pairs a blue and an orange bubble of opposite meaning; each
    /// pair is a question and earns baseScore plus a combo bonus. The game ends when totalQuestion
    /// pairs are found or a bubble reaches the top.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Unscaled time of the previous tap, or of the setup; every tap, deselects included,
        /// measures its reaction time from it.
        /// </summary>
        float lastReactTime;
        /// <summary>
        /// Lets only the first ceiling touch end the game; StopPlaying and StopPlay clear it.
        /// </summary>
        bool playing;
        /// <summary>
        /// Kept so StopPlaying can stop the spawn stream.
        /// </summary>
        Coroutine spawnRoutine;
        /// <summary>
        /// Holds 0 or 1 bubble between taps; after a second pick is judged, the list is replaced by
        /// an empty one.
        /// </summary>
        List<BubbleView> selected;
        /// <summary>
        /// Each bubble on the field mapped to the question open when it spawned, for the detail,
        /// mark and disappear records.
        /// </summary>
        Dictionary<BubbleView, int> bubbleQuestion;
        /// <summary>
        /// Shuffled indices into currentLevelWords; NextPair walks them in turn, starting again
        /// from the front when it reaches the end.
        /// </summary>
        List<int> pairOrder;
        /// <summary>
        /// Running bubble id, stored as attr.index.
        /// </summary>
        int bubbleCount;
        /// <summary>
        /// Wrong pairs in the open question; OpenQuestion resets it.
        /// </summary>
        int questionWrong;
        /// <summary>
        /// Judged pairs, right or wrong; it is the accuracy divisor in RecordGameEnd.
        /// </summary>
        int attemptCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        BubbleViewPresenter bubblePresenter;
        BoundaryViewPresenter boundaryPresenter;
        GameRecordModel recordModel;

        int Stage { get { return dataModel.currentStage; } }
        int Question { get { return dataModel.currentQuestion; } }
        /// <summary>
        /// Unscaled, so record times keep running through a pause.
        /// </summary>
        float Now { get { return GameGM.instance.GetUnscaledGameTime(); } }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            bubblePresenter = GameGM.instance.bubblePresenter;
            boundaryPresenter = GameGM.instance.boundaryPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            GameGM.instance.sharePresenter.Init();
            backgroundPresenter.Init();
            bubblePresenter.Init();
            boundaryPresenter.Init();
            // An existing background is kept; the passed list is only used when there is none yet.
            if (backgroundPresenter.GetCurrentBackground() == false)
            {
                backgroundPresenter.SetupBackground(background);
            }

            playing = false;
            selected = new List<BubbleView>();
            bubbleQuestion = new Dictionary<BubbleView, int>();
            bubbleCount = 0;
            attemptCount = 0;
            pairOrder = new List<int>();
            // Each entry of currentLevelWords is one pair, indexed by side 0 or 1 in SpawnBubble.
            for (int i = 0; i < dataModel.currentLevelWords.Count; i++)
            {
                pairOrder.Add(i);
            }
            HelperFunctions.Shuffle(pairOrder);

            // Listeners are cleared before they are added, so a second InitGame does not call each
            // handler twice.
            bubblePresenter.onBubbleClicked.RemoveAllListeners();
            bubblePresenter.onBubbleClicked.AddListener(BubbleClicked);
            boundaryPresenter.onBubbleTouchCeiling.RemoveAllListeners();
            boundaryPresenter.onBubbleTouchCeiling.AddListener(BubbleTouchCeiling);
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
            // The setup's enumerator is returned instead of yielded, so the caller runs GameSetup
            // as the rest of PlayStart.
            return GameSetup();
        }

        /// <summary>
        /// Opens the stage and the first question, puts startNum bubbles up and starts the spawn
        /// stream; the bubbles carry on from one question to the next.
        /// </summary>
        IEnumerator GameSetup()
        {
            // The base question setup finishes before the stage and the first question are opened.
            yield return StartCoroutine(base.QuestionSetup());
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(Stage, Now);
            OpenQuestion();
            // playing is set before the first spawns, so a ceiling touch from then on ends the
            // game.
            playing = true;
            bubblePresenter.SetSpawnPoints(dataModel.amtOfStep);
            // startNum bubbles appear together; SpawnLoop then adds one each bubbleTimer.
            for (int i = 0; i < dataModel.startNum; i++)
            {
                SpawnBubble();
            }
            // The loop's first spawn comes bubbleTimer after this point.
            spawnRoutine = StartCoroutine(SpawnLoop());
            lastReactTime = Now;
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void OpenQuestion()
        {
            questionWrong = 0;
            recordModel.CreateStartQuestionData(Stage, Question, Now);
        }

        IEnumerator SpawnLoop()
        {
            while (true)
            {
                // The loop never ends by itself; StopPlaying stops it with StopCoroutine.
                yield return new WaitForSeconds(dataModel.bubbleTimer);
                SpawnBubble();
            }
        }

        /// <summary>
        /// With chanceOfNormalBubble a bubble brings the partner of a bubble that is still alone on
        /// the field; otherwise it starts the next word pair not on the field. colorIndex is the
        /// word's side of the pair (0 blue, 1 orange), wordIndex the pair.
        /// </summary>
        void SpawnBubble()
        {
            List<BubbleView> field = bubblePresenter.bubbleList;
            // A bubble is alone when no bubble of the same pair with the other colour is on the
            // field. Example: blue 3, orange 3 and blue 5 on the field leave only blue 5.
            List<BubbleView> alone = field.FindAll(b => !field.Exists(o => o.attr.wordIndex == b.attr.wordIndex && o.attr.colorIndex != b.attr.colorIndex));
            BubbleAttr attr = new BubbleAttr();
            // With no lone bubble, a new pair always starts, whatever chanceOfNormalBubble is.
            if (alone.Count > 0 && Random.value < dataModel.chanceOfNormalBubble)
            {
                BubbleAttr other = HelperFunctions.ChooseRandomly(alone).attr;
                attr.wordIndex = other.wordIndex;
                // 1 - colorIndex turns 0 into 1 and 1 into 0, giving the missing side.
                attr.colorIndex = 1 - other.colorIndex;
            }
            else
            {
                attr.wordIndex = NextPair(field);
                attr.colorIndex = Random.Range(0, 2);
            }
            attr.index = bubbleCount++;
            // The word is the chosen side of the chosen pair.
            attr.word = dataModel.currentLevelWords[attr.wordIndex][attr.colorIndex];
            attr.scaleIndex = Random.Range(0, dataModel.amtOfStep);
            // scaleIndex spreads scales evenly from minScale to maxScale; with amtOfStep 5, index
            // 2 gives t 0.5, the midpoint.
            attr.scale = Mathf.Lerp(dataModel.minScale, dataModel.maxScale, attr.scaleIndex / (float)(dataModel.amtOfStep - 1));
            attr.spawnTime = Now;
            // The spawn point is drawn on its own, apart from the scale index.
            bubblePresenter.CreateBubble(Random.Range(0, dataModel.amtOfStep), attr);
            // The new bubble is taken as the last one in bubbleList.
            BubbleView bv = field[field.Count - 1];
            bubbleQuestion[bv] = Question;
            recordModel.SaveBubbleDetails(Stage, Question, attr.wordIndex, new BubbleAttrRecord(bv.transform.position, attr));
        }

        int NextPair(List<BubbleView> field)
        {
            int count = dataModel.currentLevelWords.Count;
            for (int n = 0; n < count; n++)
            {
                // currentDataQ goes up on every try and is kept between calls, so the order
                // carries on round-robin. Example: count 4, order [2, 0, 3, 1] and currentDataQ 5
                // try pair 0 first, then pair 3.
                int pair = pairOrder[dataModel.currentDataQ++ % count];
                if (!field.Exists(b => b.attr.wordIndex == pair))
                {
                    return pair;
                }
            }
            // When every pair already has a bubble on the field, a random pair is used, which may
            // repeat one.
            return Random.Range(0, count);
        }

        /// <summary>
        /// A tap selects a bubble, or deselects it when already selected. The second selected
        /// bubble is judged: words of one pair in the two colours burst and end the question; a
        /// wrong pair grows both bubbles by enlargeScale and clears the selection.
        /// </summary>
        void BubbleClicked(BubbleView bv, Vector3 pos)
        {
            // Taps on a bubble that cannot be clicked, or while game input is off, are dropped
            // without a record.
            if (!CheckInputEnabled(InputGroupType.game) || !bv.canClicked)
            {
                return;
            }
            // The reaction time covers every accepted tap, not only those that close a pair.
            float reactionTime = Now - lastReactTime;
            lastReactTime = Now;
            bool? isCorrect = null;
            // Remove returns true when the bubble was already selected, so a second tap deselects
            // it and isCorrect stays null.
            if (selected.Remove(bv))
            {
                bv.UnselectAnim();
            }
            else
            {
                selected.Add(bv);
                bv.SelectAnim();
                bv.PlaySelectParticle();
                if (selected.Count == 2)
                {
                    // A match needs the same pair and different sides; two bubbles of one side
                    // never match.
                    isCorrect = selected[0].attr.wordIndex == selected[1].attr.wordIndex && selected[0].attr.colorIndex != selected[1].attr.colorIndex;
                }
            }
            BubbleAttrRecord clickRecord = new BubbleAttrRecord(bv.transform.position, bv.attr);
            // Every accepted tap is recorded, with the selection as it stands after the tap.
            recordModel.SaveClick(Stage, Question, isCorrect, Now, reactionTime, InputActions.click.ToString(), clickRecord, selected.ConvertAll(b => b.attr), pos);

            // A null isCorrect means no pair was judged: only the select sound plays.
            if (isCorrect == null)
            {
                ui.PlaySFX(CommonGameSoundType.selectDeselect);
                return;
            }
            attemptCount++;
            // Scoring runs first, because it updates the combo that AnswerCorrect reads.
            ScoreCalculation(isCorrect == true, bv, clickRecord);
            if (isCorrect == true)
            {
                ui.AnswerCorrect(dataModel.combo - 1, true);
                foreach (BubbleView b in selected)
                {
                    b.playCorrectParticle();
                    recordModel.SaveBubbleDisappear(Stage, bubbleQuestion[b], true, new BubbleAttrRecord(b.transform.position, b.attr));
                    // Removed bubbles drop out of bubbleList, so SpawnBubble, NextPair and
                    // StopPlaying no longer see them.
                    bubblePresenter.RemoveBubbleFromList(b);
                }
                selected = new List<BubbleView>();
                QuestionEnd();
            }
            else
            {
                questionWrong++;
                ui.AnswerWrong(true);
                foreach (BubbleView b in selected)
                {
                    // Each bubble runs its own enlarge coroutine.
                    b.StartCoroutine(b.IncorrectEnlarge(dataModel.enlargeScale));
                }
                selected = new List<BubbleView>();
            }
        }

        int ComboBonus(int combo)
        {
            if (combo < 2) return 0;
            // Example with comboBaseBonus 5, comboPlusBonus 2 and maxComboCount 5: combo 1 gives
            // 0, 2 gives 5, 3 gives 7, and 6 gives 5 + 2 × 3 = 11.
            return dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
        }

        int QuestionLimit()
        {
            // The limit takes the combo as Question + 1, a streak where every question so far was
            // right. Question 0 gives baseScore alone; question 2 gives baseScore plus
            // ComboBonus(3).
            return dataModel.baseScore + ComboBonus(Question + 1);
        }

        /// <summary>
        /// A pair earns baseScore and the combo bonus; a wrong pair earns 0 and ends the streak.
        /// The marks go to the tap that closed the pair.
        /// </summary>
        void ScoreCalculation(bool isCorrect, BubbleView bv, BubbleAttrRecord clickRecord)
        {
            int marks = 0;
            if (isCorrect)
            {
                // The combo goes up before the bonus is worked out, so the first right pair scores
                // with combo 1 and gets no bonus.
                dataModel.combo++;
                dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
                marks = dataModel.baseScore + ComboBonus(dataModel.combo);
            }
            else
            {
                dataModel.combo = 0;
                dataModel.wrongCount++;
            }
            dataModel.stageScore += marks;
            dataModel.currentScore += marks;
            recordModel.SaveInputMarks(Stage, clickRecord, marks, dataModel.currentScore, QuestionLimit());
            // The detail marks go under the question the closing bubble spawned in, which may be
            // older than the open one.
            recordModel.SaveQuestionDetailMarks(Stage, bubbleQuestion[bv], bv.attr.index, marks, dataModel.currentScore, QuestionLimit());
            recordModel.SaveQuestionMarks(Stage, Question, marks, dataModel.currentScore, QuestionLimit());
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
        }

        /// <summary>
        /// The next question opens at once, so bubbles spawned from now on are recorded in it.
        /// </summary>
        void QuestionEnd()
        {
            // The HUD shows Question + 1 before currentQuestion moves on, that is, the number of
            // pairs found so far.
            ui.hud.UpdateCurrentQuestion(Question + 1);
            dataModel.correctQuestion++;
            // The question is closed before currentQuestion goes up, so its end records land on
            // the finished question.
            CloseQuestion(1);
            // The next question opens at once, so later spawns are recorded under it.
            if (dataModel.correctQuestion < dataModel.totalQuestion)
            {
                dataModel.currentQuestion++;
                OpenQuestion();
            }
            else
            {
                StopPlaying(true);
                StartCoroutine(GameClear());
            }
        }

        /// <summary>
        /// All pairs found: the top opens and the bubbles left float away.
        /// </summary>
        IEnumerator GameClear()
        {
            // Removing the win bound lets the bubbles pushed up below leave through the top.
            boundaryPresenter.RemoveWinBound();
            ui.PlaySFX(backgroundPresenter.winAudio);
            backgroundPresenter.WinParticle();
            bubblePresenter.PushAllBubbleUp();
            yield return new WaitForSeconds(1.5f);
            GameEnd(GameEndState.complete);
        }

        void CloseQuestion(int correctCount)
        {
            // Each closed question adds its limit once, right or not.
            dataModel.stageScoreLimit += QuestionLimit();
            recordModel.SaveStageMarks(Stage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionRecordRemainData(Stage, Question, correctCount, questionWrong);
            recordModel.CreateEndQuestionRecord(Stage, Question, Now);
        }

        /// <summary>
        /// Ends the bubble stream: no more spawns or taps, the bubbles left are recorded as gone
        /// and the stage closes.
        /// </summary>
        void StopPlaying(bool cleared)
        {
            playing = false;
            // spawnRoutine was set in GameSetup, which has always run before any way here.
            StopCoroutine(spawnRoutine);
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            foreach (BubbleView b in bubblePresenter.bubbleList)
            {
                // Bubbles left when all pairs are found are recorded with null; bubbles left on a
                // ceiling end are recorded with false.
                recordModel.SaveBubbleDisappear(Stage, bubbleQuestion[b], cleared ? (bool?)null : false, new BubbleAttrRecord(b.transform.position, b.attr));
            }
            recordModel.CreateEndStageRecord(Stage, Now);
        }

        /// <summary>
        /// A bubble reached the top line: the screen is full and the game ends with the open
        /// question unanswered.
        /// </summary>
        void BubbleTouchCeiling()
        {
            // Later ceiling touches, while the bubbles burst or after a clear, are ignored.
            if (playing)
            {
                // The open question is closed with no right answer before the stage is closed in
                // StopPlaying.
                CloseQuestion(0);
                StopPlaying(false);
                StartCoroutine(EndByCeiling());
            }
        }

        IEnumerator EndByCeiling()
        {
            // GameEnd waits until the burst of all bubbles has finished.
            yield return StartCoroutine(bubblePresenter.BurstAllBubble());
            GameEnd(GameEndState.complete);
        }

        protected override void SceneClear()
        {
            // Destroys every bubble still on the field.
            bubblePresenter.DestroyAllBubble();
        }

        protected override void StopPlay()
        {
            playing = false;
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            // Accuracy is right pairs out of judged pairs, in whole percent; 8 of 10 gives 80. Max
            // with 1 avoids dividing by 0 when no pair was judged.
            dataModel.stats[2].value = (dataModel.correctQuestion * 100 / Mathf.Max(1, attemptCount)).ToString();
            recordModel.SaveStats(dataModel.stats);
        }

        protected override void PlayEndAnim(int starNum)
        {
            backgroundPresenter.PlayEndAnim();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // The press point is cast to Vector2, dropping z.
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
