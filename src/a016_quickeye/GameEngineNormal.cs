/*
 * Runs one stage of the number-hunt game for GameNormalEngineBase. InitGame caches the presenters
 * from GameGM.instance, sets the honey to startHoney and wires the cell, bird and canvas events;
 * PlayStart then builds the board and asks the first number before setting playing. While playing,
 * Update drains honey and brings birds on the scaled clock, and CellClicked judges each tap on a
 * numbered cell, scores it and moves numbers between listOfExistCells and listOfEmptyCells. Each
 * numbered-cell tap ends a question, right or wrong, and StageEnd runs after the last one or when
 * the honey reaches 0.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace a016_quickeye
{
    /// <summary>
    /// The honey drains over time. The beehive asks for a number; tapping a cell answers the
    /// question: the cell with that number refills the honey, and its number moves to another
    /// cell. Hummingbirds (when BirdAppearSpeed is set) steal honey until tapped away. The game
    /// ends after the last question or when the honey runs out.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        /// <summary>
        /// Unscaled time the current question was shown; both cell and bird reactions are measured
        /// from it.
        /// </summary>
        float lastReactTime;

        // Short Cut
        SharedGameViewPresenter sharePresenter;
        /// <summary>
        /// Shortcuts filled from GameGM.instance in InitGame; they are null until it runs.
        /// </summary>
        BackgroundViewPresenter backgroundPresenter;
        CellViewPresenter cellPresenter;
        BeeHouseViewPresenter beeHousePresenter;
        BirdViewPresenter birdPresenter;
        HoneyBarView honeyBarView;
        protected GameRecordModel recordModel;

        /// <summary>
        /// Gates Update's drain and birds; PlayStart sets it and StopPlay clears it.
        /// </summary>
        bool playing;
        /// <summary>
        /// Honey as a bar fraction, kept within 0 to 1: Update clamps it and CellClicked caps each
        /// refill at 1.
        /// </summary>
        float honey;
        /// <summary>
        /// Scaled time of the last drain step; PlayStart resets it so time before the stage is not
        /// drained.
        /// </summary>
        float lastHoneyTime;
        /// <summary>
        /// Scaled time the next bird is due.
        /// </summary>
        float nextBirdTime;
        /// <summary>
        /// Birds brought in this stage; the count is each new bird's id in BirdAppear and in the
        /// records.
        /// </summary>
        int birdCount;
        /// <summary>
        /// Numbers placed so far, passed to SetAnswer for each new number.
        /// </summary>
        int numberCount;
        /// <summary>
        /// The number the hive asks for now; QuestionSetup avoids asking it twice in a row.
        /// </summary>
        int askedNumber;
        /// <summary>
        /// Numbered-cell taps, right or wrong, for the accuracy stat.
        /// </summary>
        int answeredCount;
        /// <summary>
        /// Sum of the reactions of right taps; each right tap adds one to correctQuestion, so their
        /// ratio is the mean.
        /// </summary>
        float reactionTotal;

        /// <summary>
        /// The honey drains by HoneyDecreaseSpeed a second, plus BirdStealSpeed for each stealing
        /// bird, on the scaled clock.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (playing)
            {
                float now = GameGM.instance.GetScaledGameTime();
                // Only birds in Stealing status add to the drain.
                int stealing = birdPresenter.listOfBird.FindAll(b => b.status == Status.Stealing).Count;
                // Drain is rate times elapsed scaled time: speed 0.02, two stealing birds at 0.03
                // and 0.5 s elapsed take 0.5 × 0.08 = 0.04.
                honey -= (now - lastHoneyTime) * (dataModel.honeyDecreaseSpeed + stealing * dataModel.birdStealSpeed);
                lastHoneyTime = now;
                // Clamped to 0 to 1 before the bar is set.
                honey = Mathf.Clamp01(honey);
                honeyBarView.SetBarValue(honey);
                if (honey <= 0)
                {
                    // A started coroutine runs to its first yield at once, and StageEnd calls
                    // StopPlay before yielding, so playing is off before the next frame and the
                    // end starts only once.
                    StartCoroutine(StageEnd(false));
                }
                else if (dataModel.birdAppearSpeed > 0 && now >= nextBirdTime)
                {
                    // Birds come only when BirdAppearSpeed is positive, at most one per frame and
                    // not on the frame the honey runs out; BirdAppear sets the next one a
                    // BirdAppearSpeed later.
                    BirdAppear();
                }
            }
        }

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            // Every later method reads these shortcuts, so they are taken before any presenter is
            // initialised.
            sharePresenter = GameGM.instance.sharePresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            cellPresenter = GameGM.instance.cellViewPresenter;
            beeHousePresenter = GameGM.instance.beeHouseViewPresenter;
            birdPresenter = GameGM.instance.birdViewPresenter;
            honeyBarView = GameGM.instance.honeyBarView;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;

            sharePresenter.Init();
            cellPresenter.Init();
            beeHousePresenter.Init();
            birdPresenter.Init();
            backgroundPresenter.Init();
            // A background is set up only when none is current, so a replay keeps the one already
            // shown.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }
            // The bar shows startHoney until PlayStart begins the drain.
            honeyBarView.Active(true);
            honey = dataModel.startHoney;
            honeyBarView.SetBarValue(honey);

            // No drain or birds until PlayStart.
            playing = false;

            AssignEvents();
        }

        void AssignEvents()
        {
            // Clearing before adding keeps one listener per event however often InitGame runs.
            cellPresenter.onCellClicked.RemoveAllListeners();
            cellPresenter.onCellClicked.AddListener(CellClicked);
            birdPresenter.onBirdClicked.RemoveAllListeners();
            birdPresenter.onBirdClicked.AddListener(BirdClicked);

            // Canvas pointer downs go to InvalidInputReceive, which records them as invalid input.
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

            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            // The board is built before QuestionSetup, which picks the asked number from
            // listOfExistCells.
            CreateCells();

            reactionTotal = 0;
            answeredCount = 0;
            birdCount = 0;
            // The drain starts from now, and the first bird is due one BirdAppearSpeed later.
            lastHoneyTime = GameGM.instance.GetScaledGameTime();
            nextBirdTime = lastHoneyTime + dataModel.birdAppearSpeed;
            QuestionSetup();
            // playing turns on only after the first question is shown.
            playing = true;
            EnableInput(InputGroupType.game);
            EnableInput(InputGroupType.hud);
            yield break;
        }

        /// <summary>
        /// Height rows of Width - 1 and Width cells in turn (the tutorial's 3-4-3 honeycomb);
        /// DisableCell of them are holes, EmptyCell of the others carry no number and the rest
        /// distinct numbers between MinNum and MaxNum.
        /// </summary>
        void CreateCells()
        {
            List<CellAttr> attrs = new List<CellAttr>();
            // Even rows have Width - 1 cells, odd rows Width, and x = 2j + y % 2 shifts odd rows
            // by one. With Width 4 and Height 3: row 0 at x 0, 2, 4; row 1 at 1, 3, 5, 7; row 2 at
            // 0, 2, 4; ten cells indexed 0 to 9.
            for (int y = 0; y < dataModel.height; y++)
            {
                int rowCells = y % 2 == 0 ? dataModel.width - 1 : dataModel.width;
                for (int j = 0; j < rowCells; j++)
                {
                    // The cell index is attrs.Count at creation; the colour is cellColors 0 or 1,
                    // as integer Random.Range excludes 2.
                    attrs.Add(new CellAttr(attrs.Count, 2 * j + y % 2, y, null, true, cellPresenter.cellColors[Random.Range(0, 2)]));
                }
            }
            // The shuffled copy holds the same CellAttr objects, so turning off its first
            // DisableCell entries makes random holes in attrs.
            List<CellAttr> holes = new List<CellAttr>(attrs);
            HelperFunctions.Shuffle(holes);
            List<int> layout = new List<int>();
            for (int i = 0; i < dataModel.disableCell; i++)
            {
                holes[i].isActive = false;
            }
            // layout holds 1 for a usable cell and 0 for a hole, in cell index order.
            foreach (CellAttr attr in attrs)
            {
                layout.Add(attr.isActive ? 1 : 0);
            }
            // Rows are created before the cells.
            cellPresenter.CreateRows(dataModel.height);
            cellPresenter.CreateAllCells(attrs);
            recordModel.SaveStageRemainData(dataModel.currentStage, layout);

            numberCount = 0;
            // listOfEmptyCells is read after CreateAllCells; with 8 cells in it and EmptyCell 2,
            // six numbers are placed.
            int numbered = cellPresenter.listOfEmptyCells.Count - dataModel.emptyCell;
            for (int i = 0; i < numbered; i++)
            {
                PutNewNumber();
            }
        }

        /// <summary>
        /// Puts a number not on the board on a random cell without one; each number shown is a new
        /// cell element in the record.
        /// </summary>
        void PutNewNumber()
        {
            List<int> free = new List<int>();
            // Numbers run from MinNum to MaxNum inclusive; a number counts as free when
            // PosIndexOfNumber returns -999 for it.
            for (int n = dataModel.minNum; n <= dataModel.maxNum; n++)
            {
                if (cellPresenter.PosIndexOfNumber(n) == -999)
                {
                    free.Add(n);
                }
            }
            // The chosen cell moves from the empty list to the numbered list before it gets its
            // number.
            CellView cv = HelperFunctions.ChooseRandomly(cellPresenter.listOfEmptyCells);
            cellPresenter.listOfEmptyCells.Remove(cv);
            cellPresenter.listOfExistCells.Add(cv);
            // numberCount is passed before it goes up, so the first number gets 0.
            cv.SetAnswer(HelperFunctions.ChooseRandomly(free), numberCount++);
            // Opens the record of this number on this cell, with the honey at that moment.
            recordModel.CreateStartCellStageDetail(dataModel.currentStage, cv.attr.cellIndex, new CellAttrRecord(cv.GetAns(), cv.attr.posIndex, cv.attr.cellIndex), honey, GameGM.instance.GetUnscaledGameTime());
        }

        void QuestionSetup()
        {
            // Cells whose number is not the last asked one; with none left, the whole numbered
            // list is used so a number can still be asked.
            List<CellView> choices = cellPresenter.listOfExistCells.FindAll(c => c.GetAns() != askedNumber);
            askedNumber = HelperFunctions.ChooseRandomly(choices.Count > 0 ? choices : cellPresenter.listOfExistCells).GetAns();
            // The hive is reset before the new number is shown.
            beeHousePresenter._Reset();
            StartCoroutine(beeHousePresenter.SetAnswer(askedNumber.ToString()));

            QuestionData qData = new QuestionData();
            qData.question = askedNumber;
            // The right answer recorded is the position of the cell holding the number.
            qData.correctAns = cellPresenter.PosIndexOfNumber(askedNumber);
            qData.startHoney = honey;
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
            recordModel.SaveStartQuestionRecordRemainData(dataModel.currentStage, dataModel.currentQuestion, qData);
            lastReactTime = GameGM.instance.GetUnscaledGameTime();
        }

        /// <summary>
        /// A tap on a numbered cell answers the question. The right cell refills the honey and
        /// gives its number up; a new number appears on another cell.
        /// </summary>
        void CellClicked(CellView cv, PointerEventData data)
        {
            // A tap while game input is off, or on a cell without a number, is ignored and ends no
            // question.
            if (!CheckInputEnabled(InputGroupType.game) || cv.attr.ans == null)
            {
                return;
            }
            int q = dataModel.currentQuestion;
            float now = GameGM.instance.GetUnscaledGameTime();
            // Reaction runs from when the question was shown.
            float reaction = now - lastReactTime;
            bool isCorrect = cv.GetAns() == askedNumber;
            // The refill is capped at what the bar can take: honey 0.85 and a refill of 0.3 add
            // 0.15; a wrong cell adds 0.
            float added = isCorrect ? Mathf.Min(dataModel.honeyRefillAmout, 1 - honey) : 0;
            honey += added;
            honeyBarView.SetBarValue(honey);
            // The amount actually added is what gets recorded.
            recordModel.SaveCellClick(dataModel.currentStage, q, now, reaction, cv.attr, honey, added, isCorrect, data.position);
            recordModel.SaveEndQuestionRecordRemainData(dataModel.currentStage, q, isCorrect, cv.GetAns(), honey, added);
            // Scored before the animations, which read the combo ScoreCalculation has just set.
            ScoreCalculation(isCorrect, reaction, cv.attr.cellIndex);
            // Counts every numbered-cell tap for accuracy.
            answeredCount++;

            if (isCorrect)
            {
                dataModel.correctQuestion++;
                reactionTotal += reaction;
                cv.CorrectAnim();
                GameGM.instance.commonUI.AnswerCorrect(cv.transform.position, Vector3.one, dataModel.combo - 1, true);
                // This number's cell record is closed before a new number opens one.
                recordModel.CreateEndCellStageDetail(dataModel.currentStage, true, now, honey, cv.attr.cellIndex);
                // The new number is placed while this cell still holds the asked one: the asked
                // number is not free and this cell is not in the empty list, so the new number
                // differs from it and lands on another cell. Only then is this cell emptied.
                PutNewNumber();
                cellPresenter.listOfExistCells.Remove(cv);
                cellPresenter.listOfEmptyCells.Add(cv);
                cv.SetNullAnswer();
                cv.DisappearAnim();
            }
            else
            {
                // A wrong cell adds no honey and, through ScoreCalculation, resets the combo; the
                // question still ends.
                beeHousePresenter.WrongAnim(false);
                GameGM.instance.commonUI.AnswerWrong(cv.transform.position, Vector3.one, true);
            }

            // Right or wrong, the question ends here and the HUD moves on.
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, q, now);
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(q + 1);
            // After the last question the stage ends as a win.
            if (q + 1 >= dataModel.totalQuestion)
            {
                StartCoroutine(StageEnd(true));
            }
            else
            {
                dataModel.currentQuestion++;
                QuestionSetup();
            }
        }

        /// <summary>
        /// A hummingbird flies in from a random side; an idle bird is reused, or a new one made.
        /// </summary>
        void BirdAppear()
        {
            // The next bird is scheduled from the current scaled time before this one is placed.
            nextBirdTime = GameGM.instance.GetScaledGameTime() + dataModel.birdAppearSpeed;
            // A bird not on screen is reused; otherwise a new one is made and taken as the last
            // list entry.
            int index = birdPresenter.listOfBird.FindIndex(b => !b.inTheScreen);
            if (index == -1)
            {
                birdPresenter.InstBird();
                index = birdPresenter.listOfBird.Count - 1;
            }
            // 0 or 1, which the record casts to Direction left or right.
            int dir = Random.Range(0, 2);
            birdPresenter.BirdAppear(dir, index, birdCount);
            GameGM.instance.commonUI.PlaySFX(birdPresenter.birdAppearedSound);
            // Opens the bird's record under birdCount, which then goes up by one.
            recordModel.CreateStartBirdStageDetail(dataModel.currentStage, birdCount, new BirdAttrRecord(birdCount, ((Direction)dir).ToString()), honey, GameGM.instance.GetUnscaledGameTime());
            birdCount++;
        }

        void BirdClicked(BirdView bv, PointerEventData data)
        {
            // Only a bird that can be clicked counts, and only while game input is on; the tap
            // neither scores nor ends a question.
            if (CheckInputEnabled(InputGroupType.game) && bv.canClick)
            {
                float now = GameGM.instance.GetUnscaledGameTime();
                bv.OutAnim();
                GameGM.instance.commonUI.PlaySFX(birdPresenter.birdClickedSound);
                // Reaction is measured from the current question's start, as birds do not reset
                // lastReactTime.
                recordModel.SaveBirdClick(dataModel.currentStage, dataModel.currentQuestion, now, now - lastReactTime, bv.GetDirection(), bv.index, honey, 0, data.position);
                recordModel.CreateEndBirdStageDetail(dataModel.currentStage, now, honey, bv.index);
            }
        }

        /// <summary>
        /// A right tap earns baseScore, the combo bonus (none on the first in a row, comboBaseBonus
        /// on the second, then comboPlusBonus more each up to MaxComboCount) and the reaction bonus
        /// floor((maxReactTime - t) / reactGap) * reactGapBonus, t kept within min and max. The
        /// limit is what a right tap at the fastest time would have earned.
        /// </summary>
        void ScoreCalculation(bool isCorrect, float reaction, int cellIndex)
        {
            // combo is the streak this tap would make; comboBaseBonus 10, comboPlusBonus 5 and
            // MaxCombo 5 give 0, 10, 15, 20, 25 and 25 for streaks 1 to 6.
            int combo = dataModel.combo + 1;
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Clamp(combo - 2, 0, dataModel.maxCombo - 2);
            // The limit counts for right and wrong taps alike.
            int limit = dataModel.baseScore + comboBonus + ReactBonus(dataModel.minReactTime);
            int marks = isCorrect ? dataModel.baseScore + comboBonus + ReactBonus(reaction) : 0;
            // A wrong tap resets the streak; highestCombo keeps the best one.
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += limit;

            // The HUD and each record level get the same marks and totals.
            GameGM.instance.commonUI.hud.AddGameScore(marks);
            recordModel.SaveGameMarks(dataModel.currentScore);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, marks, dataModel.currentScore, limit);
            recordModel.SaveCellMarks(dataModel.currentStage, cellIndex, marks, dataModel.currentScore, limit);
            recordModel.SaveClickMarks(dataModel.currentStage, cellIndex, marks, dataModel.currentScore, limit);
        }

        int ReactBonus(float reaction)
        {
            // With min 0.5, max 3, reactGap 0.5 and reactGapBonus 2: t 1.2 gives floor(3.6) = 3
            // steps, 6 points; t 5 clamps to 3 for 0.
            float t = Mathf.Clamp(reaction, dataModel.minReactTime, dataModel.maxReactTime);
            return Mathf.FloorToInt((dataModel.maxReactTime - t) / dataModel.reactGap) * dataModel.reactGapBonus;
        }

        /// <summary>
        /// Ends with the hive's win animation after the last question, or its lose animation when
        /// the honey has run out; numbers and birds still shown close their records.
        /// </summary>
        IEnumerator StageEnd(bool isWin)
        {
            // Play and input stop first, so no drain, bird or tap lands while the end is recorded.
            StopPlay();
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            float now = GameGM.instance.GetUnscaledGameTime();
            // Numbers still on the board close their records with a null result.
            foreach (CellView cv in cellPresenter.listOfExistCells)
            {
                recordModel.CreateEndCellStageDetail(dataModel.currentStage, null, now, honey, cv.attr.cellIndex);
            }
            // Birds that can still be clicked close their records before all birds leave.
            foreach (BirdView bv in birdPresenter.listOfBird.FindAll(b => b.canClick))
            {
                recordModel.CreateEndBirdStageDetail(dataModel.currentStage, now, honey, bv.index);
            }
            birdPresenter.AllBirdsOut();
            // A win follows a question already closed in CellClicked.
            if (isWin)
            {
                beeHousePresenter.BeforeWinAnim();
                beeHousePresenter.WinAnim();
            }
            else
            {
                // The question shown is left unanswered.
                recordModel.SaveEndQuestionRecordRemainData(dataModel.currentStage, dataModel.currentQuestion, null, null, honey, null);
                // Closes the record of the unanswered question.
                recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, now);
                beeHousePresenter.LoseAnim();
            }
            // The base StageEnd runs once the hive animation has started, then a 1 s wait comes
            // before the end record and GameEnd.
            yield return StartCoroutine(base.StageEnd());
            yield return new WaitForSeconds(1f);
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameEndState.complete);
        }

        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            // Mean reaction of right taps, 0 when there are none.
            float average = dataModel.correctQuestion > 0 ? reactionTotal / dataModel.correctQuestion : 0;
            // Accuracy in percent of numbered-cell taps: 12 right of 16 gives 75.
            int accuracy = answeredCount > 0 ? Mathf.RoundToInt(dataModel.correctQuestion * 100f / answeredCount) : 0;
            // Stats order: right questions, mean reaction, accuracy.
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = average.ToString("0.00");
            dataModel.stats[2].value = accuracy.ToString();
            recordModel.SaveStats(dataModel.stats);
        }

        /// <summary>
        /// No right cell leaves the reaction time empty.
        /// </summary>
        protected override string[] StatContents()
        {
            // Index 1 holds the mean reaction set in RecordGameEnd.
            string[] contents = base.StatContents();
            if (dataModel.correctQuestion == 0)
            {
                contents[1] = "---";
            }
            return contents;
        }

        protected override void StopPlay()
        {
            // Only the flag is cleared, which stops the drain and new birds; board and birds are
            // reset by SceneClear.
            playing = false;
        }

        protected override void SceneClear()
        {
            // Stops play, resets the cells by running cellPresenter.Init again, then resets the
            // birds and the hive.
            StopPlay();
            cellPresenter.Init();
            birdPresenter.ResetAllBirds();
            beeHousePresenter._Reset();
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
            // Pausing plays only the background animation; playing stays set.
            backgroundPresenter.PlayPauseAnim();
        }

        protected override void ResumePlay()
        {
            backgroundPresenter.PlayResumeAnim();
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
