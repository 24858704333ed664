/*
 * Runs a game in which each question shows two words of a pair on two buttons, and the player taps
 * the correctly written one while the ship drifts back as the question time runs down. InitGame
 * caches GameGM's presenters and wires the answer, Continue and canvas events. PlayStart opens the
 * record and starts a chain: QuestionSetup calls QuestionGenerate and starts QuestionStart, and a
 * tap or a timeout leads to QuestionEnd. QuestionEnd starts the next QuestionSetup, or ends the
 * game after the last question. Score, combo and the reaction totals build up in the data model
 * and in fields that RecordGameEnd and StatContents read, and each step writes to the record model
 * keyed by stage and question.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace l003_sailboat
{
    /// <summary>
    /// The game itself: each question shows two words of the level's list (Resources words: one
    /// "correct,miswritten" pair per entry), and the player taps the correctly written one. While
    /// the question runs the ship drifts back towards the wave; a right answer boosts it to the
    /// front. If questionTime runs out the wave sinks the ship, and the Continue button brings a
    /// new one. The game ends after totalQuestion questions. The flow around the questions (start,
    /// pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// lastReactTime is the scaled time at which the buttons went live. totalReactTime and
        /// answerCount add up tapped answers only, because timeouts skip AnswerCheck, and they give
        /// the average reaction stat.
        /// </summary>
        float lastReactTime, totalReactTime;
        int answerCount;

        // Question
        List<int> unusedWords;
        /// <summary>
        /// words holds the two button texts in button order, and correctWord is the pair's first
        /// entry, which AnswerCheck compares with the tapped text.
        /// </summary>
        List<string> words;
        string correctWord;
        /// <summary>
        /// The count of sunk ships, which is passed to CreateShip for each new ship.
        /// </summary>
        int shipsLost;
        /// <summary>
        /// shipPosition is 1 at the front and falls towards 0 as time runs down. continueShownTime
        /// is the scaled time the Continue button appeared, used to time the Continue click.
        /// </summary>
        float shipPosition, continueShownTime;
        /// <summary>
        /// Set while QuestionEnd waits on a sunk ship; ContinueClicked clears it, which releases
        /// the WaitUntil.
        /// </summary>
        bool waitingContinue;

        // Short Cut
        BackgroundViewPresenter backgroundPresenter;
        ButtonViewPresenter buttonPresenter;
        ShipViewPresenter shipPresenter;
        SharedGameViewPresenter sharePresenter;
        WaveView waveView;
        GameRecordModel recordModel;

        //------UnityDefault----------
        protected override void Update()
        {
            if (startQuestionTimer)
            {
                // The fraction of question time left sets the ship's place, e.g. with questionTime
                // 10 and 4 s left the ship sits at 0.4. The clamp holds it at 0 once the time has
                // passed.
                SetShipPosition(Mathf.Clamp01((questionEndTime - GameGM.instance.GetScaledGameTime()) / dataModel.questionTime));
            }
            base.Update();
        }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            // Must run before the Init calls below, since they use the cached fields; it also
            // fills dataModel.
            SetupShortCut();
            sharePresenter.Init();
            buttonPresenter.Init();
            shipPresenter.Init();
            waveView.Init();
            backgroundPresenter.Init();
            // Reinitialising on restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Per-game state is reset here because InitGame runs again on restart.
            startQuestionTimer = false;
            lastReactTime = totalReactTime = 0;
            answerCount = shipsLost = 0;
            shipPosition = 1;
            waitingContinue = false;
            // An empty list makes the first QuestionGenerate fill it from the level's words.
            unusedWords = new List<int>();

            AssignEvents();
        }

        void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            buttonPresenter = GameGM.instance.buttonPresenter;
            shipPresenter = GameGM.instance.shipPresenter;
            sharePresenter = GameGM.instance.sharePresenter;
            waveView = GameGM.instance.waveView;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
        }

        void AssignEvents()
        {
            // Cleared first, because Init runs again on every restart.
            buttonPresenter.onButtonClicked.RemoveAllListeners();
            buttonPresenter.onButtonClicked.AddListener(AnswerCheck);
            buttonPresenter.onContinueButtonClicked.RemoveAllListeners();
            buttonPresenter.onContinueButtonClicked.AddListener(ContinueClicked);

            // Pointer-downs on the canvas are logged as invalid input by InvalidInputReceive.
            GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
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
            // The Start2 path plays no BGM and waits 0.5 s instead of 1 s; both paths then set the
            // background moving.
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
            backgroundPresenter.BGMoving(true);
        }

        protected override IEnumerator BeforeCountdown()
        {
            // The ship is created and has boosted in before the countdown, so it is in place when
            // the first question starts.
            yield return StartCoroutine(NewShip());
        }

        protected override IEnumerator PlayStart()
        {
            // The game record is created before QuestionSetup(true) adds the first stage's start
            // data to it.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();
            // The enumerator is returned rather than yielded, so the caller runs QuestionSetup
            // itself.
            return QuestionSetup(true);
        }

        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return StartCoroutine(base.QuestionSetup());

            if (stageUpdate)
            {
                // Only PlayStart passes true, so stage score and limit are reset once per game;
                // calls from QuestionEnd use the default false.
                dataModel.stageScore = 0;
                dataModel.stageScoreLimit = 0;
                recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            }

            QuestionGenerate();
            // QuestionStart is started without waiting, so this coroutine finishes while the
            // question runs.
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// Words are drawn from the level's list without repeats until it runs out; the correct
        /// one goes on a random button.
        /// </summary>
        void QuestionGenerate()
        {
            // With three words the indexes 0, 1 and 2 are added; each question removes one, and
            // the fourth question refills the list.
            if (unusedWords.Count == 0)
            {
                for (int i = 0; i < dataModel.currentLevelWords.Count; i++) unusedWords.Add(i);
            }
            dataModel.playerAnsIndex = HelperFunctions.ChooseRandomly(unusedWords);
            unusedWords.Remove(dataModel.playerAnsIndex);

            List<string> pair = dataModel.currentLevelWords[dataModel.playerAnsIndex];
            correctWord = pair[0];
            // wrongAns 0 puts the miswritten word on the first button and the correct one on the
            // second; 1 puts the correct word first.
            dataModel.wrongAns = Random.Range(0, 2);
            words = dataModel.wrongAns == 0 ? new List<string> { pair[1], pair[0] } : new List<string> { pair[0], pair[1] };
        }

        /// <summary>
        /// A new ship (the next prefab for every ship lost) boosts in from the start point, and
        /// the waves start behind it.
        /// </summary>
        IEnumerator NewShip()
        {
            // The old ship is removed before its replacement is made.
            shipPresenter.DestroyCurrentShip();
            shipPresenter.CreateShip(shipsLost);
            shipPresenter.IdleAnim(0.25f);
            // The wave is reset to the front. The boost goes through SetBoostPosition rather than
            // SetShipPosition, so shipPosition is set to 1 by hand beforehand.
            waveView.MoveWave(1f);
            shipPosition = 1;
            yield return StartCoroutine(MoveShip(0, 1, true, shipPresenter.SetBoostPosition));
            // The waves start as their own coroutine, which NewShip does not wait for.
            StartCoroutine(waveView.Starts());
        }

        /// <summary>
        /// Moves the ship (and with SetPosition the wave) from one position to another in 0.5 s,
        /// with the boost animation, particles and sound if boost is set.
        /// </summary>
        IEnumerator MoveShip(float from, float to, bool boost, UnityAction<float> setPosition)
        {
            if (boost)
            {
                ui.PlaySFX(shipPresenter.boostSFX);
                shipPresenter.PlayParticle(true);
                shipPresenter.BoostAnim(0.25f);
            }
            // Frame steps of Time.deltaTime give a Lerp fraction of t / 0.5, e.g. t = 0.25 is
            // halfway. The loop exits before t reaches 0.5, so the last setPosition(to) is needed
            // to land exactly.
            for (float t = 0; t < 0.5f; t += Time.deltaTime)
            {
                setPosition(Mathf.Lerp(from, to, t / 0.5f));
                yield return null;
            }
            setPosition(to);
            if (boost)
            {
                shipPresenter.PlayParticle(false);
                shipPresenter.IdleAnim(0.25f);
            }
        }

        void SetShipPosition(float position)
        {
            // Keeping shipPosition in step with the view lets later MoveShip calls start from
            // where the ship really is.
            shipPosition = position;
            shipPresenter.SetPosition(position);
            waveView.MoveWave(position);
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            // One detail record is written per word, indexed by its button position i.
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, dataModel.playerAnsIndex, GameGM.instance.GetUnscaledGameTime());
            for (int i = 0; i < words.Count; i++)
            {
                recordModel.SaveQuestionDetailRecords(dataModel.currentStage, dataModel.currentQuestion, words[i], i);
            }

            // A ship left behind by a wrong answer comes back to the front first.
            if (shipPosition < 1)
            {
                // The return trip has no boost effects and moves the wave with the ship.
                yield return StartCoroutine(MoveShip(shipPosition, 1, false, SetShipPosition));
            }
            buttonPresenter.ChangeAnim();
            buttonPresenter.SetTexts(words);

            // The reaction clock starts after the ship's return and the new texts, so those
            // animations do not count.
            lastReactTime = GameGM.instance.GetScaledGameTime();
            StartQuestionTimer(dataModel.questionTime);
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
        }

        void AnswerCheck(ButtonView bv, PointerEventData data)
        {
            // The buttons report taps even when they cannot be clicked.
            if (CheckInputEnabled(InputGroupType.game) && bv.canClick)
            {
                // Input off and the timer flag cleared first: a second tap then fails
                // CheckInputEnabled, and Update stops moving the ship.
                DisableInput(InputGroupType.game);
                startQuestionTimer = false;
                buttonPresenter.CantClick();

                float reactTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
                // Right or wrong is decided by comparing the button's text with correctWord.
                bool isCorrect = bv.word == correctWord;
                if (isCorrect) bv.CorrectAnim(); else bv.WrongAnim();

                // The record stores the button index as text and the tap converted to world
                // coordinates.
                recordModel.SaveClick(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(), reactTime,
                    bv.leftRightIndex.ToString(), bv.word, isCorrect, Camera.main.ScreenToWorldPoint(data.position));
                totalReactTime += reactTime;
                answerCount++;

                StartCoroutine(QuestionEnd(isCorrect, bv, reactTime));
            }
        }

        /// <summary>
        /// Time is up: the wave sinks the ship and the buttons show the right word. The question
        /// counts as wrong.
        /// </summary>
        protected override void QuestionTimeUp()
        {
            DisableInput(InputGroupType.game);
            buttonPresenter.CantClick();
            // The buttons are found by the correct word's text, one for it and one for the other
            // word.
            buttonPresenter.CorrectButtonView(correctWord).TimesUpCorrectAnim();
            buttonPresenter.WrongButtonView(correctWord).TimesUpWrongAnim();
            waveView.LostAnim();
            shipPresenter.DestroyAnim();
            ui.PlaySFX(waveView.waveSFX);
            // A null answer marks the sunk ship for QuestionEnd, and the full questionTime stands
            // in as its reaction time; it is not added to totalReactTime.
            StartCoroutine(QuestionEnd(false, null, dataModel.questionTime));
        }

        void ContinueClicked(PointerEventData data)
        {
            // Clicks while nothing waits are ignored, and only the first click is recorded, with
            // its delay since the button appeared.
            if (waitingContinue)
            {
                waitingContinue = false;
                recordModel.SaveContinueClick(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime(),
                    GameGM.instance.GetScaledGameTime() - continueShownTime, Camera.main.ScreenToWorldPoint(data.position));
            }
        }

        IEnumerator QuestionEnd(bool isCorrect, ButtonView playerAns, float reactTime)
        {
            // HUD input stays off through the end sequence and is enabled again by the next
            // QuestionStart.
            DisableInput(InputGroupType.hud);
            yield return StartCoroutine(base.QuestionEnd());

            ScoreCalculation(isCorrect, reactTime, playerAns);
            // The HUD counter is 1-based, so it shows currentQuestion + 1 before the index moves
            // on.
            ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

            QuestionData qData = new QuestionData();
            qData.isCorrect = isCorrect;
            qData.correctAns = correctWord;
            qData.playerAns = playerAns != null ? playerAns.word : null;
            recordModel.SaveEndQuestionRemainData(dataModel.currentStage, dataModel.currentQuestion, qData);
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

            // With totalQuestion 10, question index 9 is the last.
            bool isLast = dataModel.currentQuestion >= dataModel.totalQuestion - 1;
            if (isCorrect)
            {
                dataModel.correctQuestion++;
                // ScoreCalculation has already updated combo: the first right answer passes 0, the
                // fifth passes 4, and from the tenth on it stays at 9.
                ui.AnswerCorrect(Mathf.Clamp(dataModel.combo - 1, 0, 9));
                // The boost uses SetShipPosition, so the wave follows the ship back to 1.
                yield return StartCoroutine(MoveShip(shipPosition, 1, true, SetShipPosition));
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                ui.AnswerWrong();
                // After a wrong tap the ship stays where it stopped, and the next QuestionStart
                // brings it back to the front.
                yield return new WaitForSeconds(1f);
                // A sunk ship waits for Continue and a new ship, unless the game is over.
                if (playerAns == null && !isLast)
                {
                    buttonPresenter.ActiveContinueButton();
                    continueShownTime = GameGM.instance.GetScaledGameTime();
                    waitingContinue = true;
                    yield return new WaitUntil(() => !waitingContinue);
                    buttonPresenter.InactiveContinueButton();
                    // The count rises after Continue, so NewShip creates the next ship.
                    shipsLost++;
                    yield return StartCoroutine(NewShip());
                }
            }
            buttonPresenter.ResetTexts();

            if (!isLast)
            {
                // The next setup starts as its own coroutine and this one ends.
                dataModel.currentQuestion++;
                StartCoroutine(QuestionSetup());
            }
            else
            {
                backgroundPresenter.EndIslandEnterAnim();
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
        void ScoreCalculation(bool isCorrect, float reactTime, ButtonView playerAns)
        {
            // combo is the run length this answer would make if it is right. With comboBaseBonus
            // 10, comboPlusBonus 5 and maxComboCount 5: combo 1 gives 0, 2 gives 10, 4 gives 10 +
            // 5 × 2 = 20, and 7 is clamped to 3 steps, giving 25.
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxComboCount - 2);
            // The limit is computed for wrong answers too, so the stage limit grows with every
            // question.
            int limit = dataModel.baseScore + comboBonus + TimeBonus(dataModel.minTime);
            int marks = isCorrect ? dataModel.baseScore + comboBonus + TimeBonus(reactTime) : 0;

            // A wrong answer or timeout resets the run to 0, and highestCombo keeps the best run.
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            ui.hud.AddGameScore(marks);

            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit);
            // A missed question's marks go to the right word's detail record.
            int buttonIndex = (playerAns != null ? playerAns : buttonPresenter.CorrectButtonView(correctWord)).leftRightIndex;
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, buttonIndex, marks, dataModel.currentScore, limit, isCorrect);
            // Input marks are saved only for tapped answers, since a timeout has no input.
            if (playerAns != null)
            {
                recordModel.SaveInputMarks(dataModel.currentStage, dataModel.currentQuestion, buttonIndex, marks, dataModel.currentScore, limit);
            }
        }

        int TimeBonus(float time)
        {
            // With minTime 1, maxTime 5, timeGap 1 and timeGapBonus 10: 2.4 s gives floor(2.6) ×
            // 10 = 20, 0.5 s is clamped to 1 and gives 40, and 7 s is clamped to 5 and gives 0.
            float t = Mathf.Clamp(time, dataModel.minTime, dataModel.maxTime);
            return Mathf.FloorToInt((dataModel.maxTime - t) / dataModel.timeGap) * dataModel.timeGapBonus;
        }

        protected override void SceneClear()
        {
            // Clears the texts, the ship and the wave position, and stops the background;
            // ResultViewLeft uses it too.
            buttonPresenter.ResetTexts();
            shipPresenter.DestroyCurrentShip();
            waveView.MoveWave(1f);
            backgroundPresenter.BGMoving(false);
        }

        protected override void StopPlay()
        {
            // With the flag cleared, Update no longer moves the ship.
            startQuestionTimer = false;
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            // The average is rounded to two decimals, and the answerCount check avoids dividing by
            // zero when nothing was tapped.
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
            if (answerCount == 0)
            {
                contents[2] = "---";
            }
            return contents;
        }

        protected override void ResultViewLeft()
        {
            SceneClear();
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // The press position, not the current pointer position, is converted to world
            // coordinates.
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
            // The pause menu is shown by GameGM with the HUD and recap data prepared here.
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }

        protected override void PauseMenuResumeGame()
        {
            GameGM.instance.PauseMenuResumeGame();
        }
    }
}
