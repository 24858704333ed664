/*
 * Runs one scored session of the page-memory game as a chain of coroutines. InitGame caches the
 * scene's presenters, resets the per-session state and routes grid taps to AnswerCheck. PlayStart
 * opens the records and enters the loop QuestionSetup → GeneratePage → QuestionStart → QuestionEnd
 * → QuestionSetup. The first page runs out on a timer and reaches QuestionEnd without an answer;
 * every later page waits for a tap, which AnswerCheck scores through ScoreCalculation before
 * QuestionEnd. QuestionEnd adjusts choiceNum, stores the page's items in previousItems for the
 * next GeneratePage, and either turns the page or ends the game.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using GameCommonUI;

namespace m010_hiking
{
    /// <summary>
    /// The scored game. A first page of items is shown to remember; every later page keeps all
    /// but one item of the page before and adds one new item, and one tap on the new item answers
    /// it (the page is then the one to remember). correctToLevelUp correct answers in a row put
    /// one more item on the pages, wrongToLevelDown wrong ones in a row one fewer. The game ends
    /// after totalQuestion answered pages.
    /// The flow around the questions (start, pause, end, result) is GameNormalEngineBase's.
    /// </summary>
    public class GameEngineNormal : GameNormalEngineBase<GameGM, GameDataModel>
    {
        // Question: items are sprite ids, a page holds one per place (-1 for an empty place).
        int choiceNum;
        /// <summary>
        /// Items of the page just finished; null until the first page ends, and that null is what
        /// IsMemorizePage tests.
        /// </summary>
        List<int> previousItems;
        /// <summary>
        /// One entry per place (maxChoiceNum of them): an item id, or -1 where the place is empty.
        /// </summary>
        List<int> pageItems;
        /// <summary>
        /// Place of the one new item on an answerable page, compared against the tapped grid's
        /// positionId.
        /// </summary>
        int answerPlace;
        /// <summary>
        /// Scaled time at which the current page became answerable; the start of the reaction time.
        /// </summary>
        float lastReactTime;
        /// <summary>
        /// Taps answered this session, the divisor of the accuracy stat in RecordGameEnd.
        /// </summary>
        int answeredCount;

        // Short Cut
        protected BackgroundViewPresenter backgroundPresenter;
        GridViewPresenter gridPresenter;
        MapView mapView;
        protected GameRecordModel recordModel;

        //------Init----------
        protected override void InitGame(List<GameObject> background)
        {
            // Cached on every InitGame, so each restart picks up the current scene objects.
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            gridPresenter = GameGM.instance.gridViewPresenter;
            recordModel = GameGM.instance.gameRecordModel;
            dataModel = GameGM.instance.gameDataModel;
            mapView = GameGM.instance.mapView;

            backgroundPresenter.Init();
            gridPresenter.Init();
            mapView.Init();
            // A restart keeps the background already set up.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Resetting previousItems to null makes the first page after a restart a page to
            // remember again.
            answeredCount = 0;
            choiceNum = dataModel.choiceNum;
            previousItems = null;

            AssignEvents();
        }

        void AssignEvents()
        {
            // Cleared before adding, because Init runs again on every restart.
            gridPresenter.onGridClickedListener.RemoveAllListeners();
            // Only grid clicks reach AnswerCheck; any other press on the canvas is logged as
            // invalid input.
            gridPresenter.onGridClickedListener.AddListener(AnswerCheck);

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
            // Both branches finish by opening the map and playing its page-flip sound; only the
            // background animation and its wait differ.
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
            mapView.MapStart();
            ui.PlaySFX(mapView.flipPages);
        }

        protected override IEnumerator PlayStart()
        {
            // The game record must exist before the stage and question data below are added to it.
            recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);
            recordModel.SaveStartGameTime(dataModel.gameStartTime);
            GameGM.instance.GameStartEnd();

            // Stage totals start from zero because ScoreCalculation adds to them on each answer.
            dataModel.stageScore = 0;
            dataModel.stageScoreLimit = 0;
            recordModel.CreateStartStageData(dataModel.currentStage, dataModel.gameStartTime);
            return QuestionSetup();
        }

        IEnumerator QuestionSetup()
        {
            // The base setup runs first, then the page is built, and only then is the page shown.
            yield return StartCoroutine(base.QuestionSetup());
            GeneratePage();
            StartCoroutine(QuestionStart());
        }

        /// <summary>
        /// The first page holds choiceNum items of the level's pool. A later page keeps
        /// choiceNum - 1 items of the page before (all of them if it had fewer) and adds one item
        /// that was not on it; the items go to random places.
        /// </summary>
        void GeneratePage()
        {
            // The pool is the first itemPool ids of typeActualNum, e.g. itemPool 8 gives the first
            // 8 ids.
            List<int> pool = dataModel.typeActualNum.Take(dataModel.itemPool).ToList();
            // The first page draws from the pool itself; a later page draws from a copy of the
            // page before, so previousItems is not shuffled.
            List<int> items = previousItems == null ? pool : previousItems.ToList();
            items.Shuffle();
            int newItem = -1;
            if (previousItems == null)
            {
                // Example: choiceNum 4 with a pool of 8 gives 4 distinct random items.
                items = items.GetRange(0, choiceNum);
            }
            else
            {
                // Keeping choiceNum - 1 old items and adding one moves the page size by at most
                // one per page: from 4 items with choiceNum 5 it keeps 4 and adds 1 (5 items);
                // with choiceNum 3 it keeps 2 and adds 1 (3 items).
                items = items.GetRange(0, Mathf.Min(choiceNum - 1, items.Count));
                // The new item comes only from pool items that were not on the page before, so it
                // is the only unseen item on this page.
                newItem = pool.Except(previousItems).ChooseRandomly();
                items.Add(newItem);
            }

            // The places are shuffled and the first items.Count of them get the items, so the page
            // holds at most maxChoiceNum items.
            List<int> places = Enumerable.Range(0, dataModel.maxChoiceNum).ToList();
            places.Shuffle();
            pageItems = Enumerable.Repeat(-1, places.Count).ToList();
            for (int i = 0; i < items.Count; i++)
            {
                pageItems[places[i]] = items[i];
            }
            // On the page to remember, newItem stays -1 and this finds an empty place (or -1),
            // which is never used as an answer.
            answerPlace = pageItems.IndexOf(newItem);
        }

        bool IsMemorizePage()
        {
            // True only until the first QuestionEnd, which stores previousItems.
            return previousItems == null;
        }

        IEnumerator QuestionStart()
        {
            yield return StartCoroutine(base.QuestionStart());

            float now = GameGM.instance.GetUnscaledGameTime();
            // Records use currentDataQ, which counts every page including the one to remember,
            // while currentQuestion counts answered pages only.
            recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentDataQ, now);
            for (int place = 0; place < pageItems.Count; place++)
            {
                // Empty places get a space on the grid too, so the grid always has maxChoiceNum
                // cells.
                if (pageItems[place] < 0)
                {
                    gridPresenter.CreateSpace(place);
                }
                else
                {
                    gridPresenter.CreateItem(place, pageItems[place]);
                    // Each shown item is recorded with its place and id when it appears;
                    // QuestionEnd records the same pairs when they disappear.
                    recordModel.SaveQuestionDetailRecords(dataModel.currentStage, dataModel.currentDataQ, now, new ItemAttrRecord(place, pageItems[place]));
                }
            }
            // wordsToBeUsed[0] is the text of the page to remember and [1] the text of an
            // answerable page.
            mapView.SetText(dataModel.wordsToBeUsed[IsMemorizePage() ? 0 : 1]);
            if (IsMemorizePage())
            {
                // The items cannot be tapped on the page to remember.
                gridPresenter.listOfItems.ForEach(gv => gv.OffButton());
            }
            yield return StartCoroutine(gridPresenter.DropDownAnimation());

            EnableInput(InputGroupType.hud);
            if (IsMemorizePage())
            {
                // A second an item to remember the first page.
                yield return new WaitForSeconds(choiceNum);
                // Example: choiceNum 4 shows the first page for 4 seconds; QuestionEnd then gets
                // null for both arguments.
                StartCoroutine(QuestionEnd(null, null));
            }
            else
            {
                // Taken after the drop-down animation, so the animation is not counted in the
                // reaction time.
                lastReactTime = GameGM.instance.GetScaledGameTime();
                EnableInput(InputGroupType.game);
            }
        }

        void AnswerCheck(GridView gv, Vector3 pos)
        {
            // A tap with game input off is ignored; this also drops a second tap after the first
            // has been taken.
            if (!CheckInputEnabled(InputGroupType.game))
            {
                return;
            }
            // Both input groups stay off until the next answerable page turns them on again.
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            gridPresenter.listOfItems.ForEach(item => item.OffButton());

            float reactionTime = GameGM.instance.GetScaledGameTime() - lastReactTime;
            answeredCount++;
            // Correct only when the tapped place holds the new item.
            bool isCorrect = gv.positionId == answerPlace;

            recordModel.SaveClick(dataModel.currentStage, dataModel.currentDataQ, GameGM.instance.GetUnscaledGameTime(), reactionTime,
                isCorrect, gv.positionId, Camera.main.ScreenToWorldPoint(pos));
            int marksLimit;
            // Scores before the feedback and QuestionEnd: it updates dataModel.combo, which the
            // combo effect below and the level check in QuestionEnd read.
            int marks = ScoreCalculation(isCorrect, reactionTime, out marksLimit);
            recordModel.SaveInputMarks(dataModel.currentStage, dataModel.currentDataQ, gv.positionId, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentDataQ, gv.positionId, marks, dataModel.currentScore, marksLimit, isCorrect);

            if (isCorrect)
            {
                gv.AfterCorrect();
                // The combo is already updated here, so the first correct answer in a row passes 0
                // and the tenth and later pass 9.
                ui.AnswerCorrect(gv.transform.position, Vector3.one, Mathf.Clamp(dataModel.combo - 1, 0, 9), true);
            }
            else
            {
                gv.WrongClickedAnim();
                ui.AnswerWrong(gv.transform.position, Vector3.one, true);
                // Circles the item that was new.
                gridPresenter.ReturnGrid(pageItems[answerPlace]).Circled();
            }

            // The same coroutine ends the page to remember, but with a non-null result it also
            // counts the answer and can change the level.
            StartCoroutine(QuestionEnd(isCorrect, gv));
        }

        /// <summary>
        /// Marks for one answer: baseScore, a combo bonus from the second correct answer in a row
        /// (comboBaseBonus, then comboPlusBonus more per answer until maxComboCount) and
        /// timeGapBouns for each timeGap seconds under maxTime (the time held to
        /// minTime..maxTime). A wrong answer scores 0 and ends the combo. The limit is
        /// what the answer would have earned if correct and at once.
        /// </summary>
        int ScoreCalculation(bool isCorrect, float reactionTime, out int marksLimit)
        {
            // The combo this answer would reach if correct.
            int combo = dataModel.combo + 1;
            // Example: comboBaseBonus 10, comboPlusBonus 5, maxComboCount 5 and a combo of 4 give
            // 10 + 5 * min(2, 3) = 20; a combo of 1 gives 0.
            int comboBonus = combo < 2 ? 0 : dataModel.comboBaseBonus + dataModel.comboPlusBonus * Mathf.Min(combo - 2, dataModel.maxComboCount - 2);
            // Example: maxTime 5, minTime 1, timeGap 1, timeGapBouns 10 and 2.4 s give floor(2.6)
            // * 10 = 20; 0.5 s is held to 1 and gives 40; 6 s is held to 5 and gives 0.
            int reactBonus = Mathf.FloorToInt((dataModel.maxTime - Mathf.Clamp(reactionTime, dataModel.minTime, dataModel.maxTime)) / dataModel.timeGap) * dataModel.timeGapBouns;
            // The reaction bonus at minTime, the most one answer can earn from speed (40 in the
            // example).
            int maxReactBonus = Mathf.FloorToInt((dataModel.maxTime - dataModel.minTime) / dataModel.timeGap) * dataModel.timeGapBouns;

            // With baseScore 100 and the numbers above the limit is 100 + 20 + 40 = 160 and a
            // correct answer at 2.4 s earns 140; a wrong answer still adds 160 to the limit.
            marksLimit = dataModel.baseScore + comboBonus + maxReactBonus;
            int marks = isCorrect ? dataModel.baseScore + comboBonus + reactBonus : 0;
            // A wrong answer resets the combo to 0, so the next correct answer starts again at
            // combo 1 with no bonus.
            dataModel.combo = isCorrect ? combo : 0;
            dataModel.highestCombo = Mathf.Max(dataModel.highestCombo, dataModel.combo);

            // The session, stage and HUD totals all grow by the same marks.
            dataModel.currentScore += marks;
            dataModel.stageScore += marks;
            dataModel.stageScoreLimit += marksLimit;
            recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentDataQ, marks, dataModel.currentScore, marksLimit);
            recordModel.SaveStageMarks(dataModel.currentStage, dataModel.stageScore, dataModel.currentScore, dataModel.stageScoreLimit);
            recordModel.SaveGameMarks(dataModel.currentScore);
            ui.hud.AddGameScore(marks);
            return marks;
        }

        /// <summary>
        /// isCorrect and gv are null for the page to remember.
        /// </summary>
        IEnumerator QuestionEnd(bool? isCorrect, GridView gv)
        {
            // The page's end is recorded after the base end step, for answered pages and the page
            // to remember alike.
            yield return StartCoroutine(base.QuestionEnd());

            float now = GameGM.instance.GetUnscaledGameTime();
            // The level recorded is the choiceNum the page was built with, before any change
            // below.
            QuestionData questionData = new QuestionData
            {
                isMemorize = IsMemorizePage(),
                isCorrect = isCorrect,
                level = choiceNum,
                questionIndex = dataModel.currentQuestion,
                playerAnswerPosition = gv != null ? gv.positionId : (int?)null,
                correctAnswerPosition = IsMemorizePage() ? (int?)null : answerPlace
            };
            recordModel.SaveEndQuestionRemainData(dataModel.currentStage, dataModel.currentDataQ, questionData);
            // Matches the appearance records made in QuestionStart, one for each non-empty place.
            for (int place = 0; place < pageItems.Count; place++)
            {
                if (pageItems[place] >= 0)
                {
                    recordModel.SaveQuestionDetailDisappear(dataModel.currentStage, dataModel.currentDataQ, now, new ItemAttrRecord(place, pageItems[place]));
                }
            }
            recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentDataQ, now);

            // Only an answered page advances the HUD counter, changes the level or waits before
            // the page turns.
            if (isCorrect != null)
            {
                // Shows the number of pages answered so far, before currentQuestion itself is
                // increased below.
                ui.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);
                // combo counts the correct answers in a row, wrongAnswerCombo the wrong ones.
                int maxChoiceNum = Mathf.Min(dataModel.maxChoiceNum, dataModel.itemPool - 1);
                // The cap of itemPool - 1 keeps every page smaller than the pool, so a later page
                // always has a pool item left to add as new.
                if (isCorrect == true)
                {
                    dataModel.correctQuestion++;
                    dataModel.wrongAnswerCombo = 0;
                    // Example: correctToLevelUp 3 raises choiceNum after the 3rd, 6th, 9th correct
                    // answer in a row; combo was already updated in ScoreCalculation.
                    if (dataModel.combo % dataModel.correctToLevelUp == 0)
                    {
                        choiceNum = Mathf.Clamp(choiceNum + 1, dataModel.minChoiceNum, maxChoiceNum);
                    }
                }
                else if (++dataModel.wrongAnswerCombo % dataModel.wrongToLevelDown == 0)
                {
                    // The counter is raised before the test, so with wrongToLevelDown 2 the 2nd
                    // and 4th wrong answers in a row lower choiceNum; a correct answer resets it.
                    choiceNum = Mathf.Clamp(choiceNum - 1, dataModel.minChoiceNum, maxChoiceNum);
                }
                yield return new WaitForSeconds(1f);
            }

            // The page to remember always goes on to a question. Example: with totalQuestion 10,
            // the answer given while currentQuestion is 9 ends the game.
            if (isCorrect == null || dataModel.currentQuestion < dataModel.totalQuestion - 1)
            {
                if (isCorrect != null)
                {
                    dataModel.currentQuestion++;
                }
                // currentDataQ moves on for every page, so the page to remember and the first
                // question get separate records.
                dataModel.currentDataQ++;
                // Only the filled places are kept, so the next GeneratePage draws from this page's
                // items.
                previousItems = pageItems.Where(item => item >= 0).ToList();

                // The page turns to the next one.
                mapView.DisappearText();
                // The text and grid are cleared before the map turns its page and the next page
                // drops in.
                gridPresenter.ResetLabel();
                mapView.MapNextSet();
                ui.PlaySFX(mapView.flipPages);
                // Gives the page-turn animation time before the map continues and the next page is
                // built.
                yield return new WaitForSeconds(0.5f);
                mapView.MapContinue();
                StartCoroutine(QuestionSetup());
            }
            else
            {
                // Only reached after an answered page, so the stage ends with the last question's
                // records.
                recordModel.CreateEndStageRecord(dataModel.currentStage, now);
                GameEnd(GameEndState.complete);
            }
        }

        protected override void InvalidInputReceive(PointerEventData data)
        {
            // Logs a press on the canvas that did not hit a grid cell; the Vector2 cast drops the
            // depth of the world point.
            recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentDataQ, AssortedInput.invalid,
                GameGM.instance.GetUnscaledGameTime(), (Vector2)Camera.main.ScreenToWorldPoint(data.pressPosition));
        }

        protected override void SceneClear()
        {
            // Clears the grid of the page on screen.
            gridPresenter.ResetLabel();
        }

        //------Game End----------
        protected override void RecordGameEnd(int starNum, bool active, int endLevel)
        {
            // The stats are filled in after the end result and time are saved, and SaveStats
            // stores them.
            recordModel.SaveEndGameResult(starNum, active, endLevel);
            recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());
            dataModel.stats[0].value = dataModel.correctQuestion.ToString();
            dataModel.stats[1].value = dataModel.highestCombo.ToString();
            // Accuracy as a whole percentage, rounded down by integer division: 7 correct of 9
            // answers gives 77; with no answers it shows 0.
            dataModel.stats[2].value = (answeredCount > 0 ? dataModel.correctQuestion * 100 / answeredCount : 0).ToString();
            recordModel.SaveStats(dataModel.stats);
        }

        protected override void PlayEndAnim(int starNum)
        {
            // The map closes together with the background's end animation.
            backgroundPresenter.PlayEndAnim();
            mapView.MapEndGame();
        }

        //------Pause----------
        protected override void OnPause()
        {
            // The map pauses and resumes together with the background.
            backgroundPresenter.PlayPauseAnim();
            mapView.MapPause();
        }

        protected override void ResumePlay()
        {
            backgroundPresenter.PlayResumeAnim();
            mapView.MapResume();
        }

        protected override void ShowPauseMenu(HUDDataClass hudData, PauseMenuDataClass pauseData)
        {
            // The pause menu and the return from it are left to GameGM.
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }

        protected override void PauseMenuResumeGame()
        {
            GameGM.instance.PauseMenuResumeGame();
        }
    }
}
