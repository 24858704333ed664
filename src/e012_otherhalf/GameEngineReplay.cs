/*
 * Replays a recorded game session on screen without live input. Init takes the record from the
 * game manager and builds three lists indexed by each question's position in stage-then-question
 * order. GameStart plays the intro, and when the countdown ends it starts the game timer and the
 * first question. From then on, each Update calls ReplayActions, which chooses one due step: play
 * a recorded touch through PlayTouch, build the next question with QuestionSetup, or run
 * ReplayEnd. Two cursors, inputDetailNum and inputActionDetailNum, mark the next input and the
 * next touch point within it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelraVio;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;


namespace e012_otherhalf
{
    public class GameEngineReplay : GameEngineBase
    {
        /// <summary>
        /// Shortcuts to the game manager's presenters and data model, filled by SetupShortCut at
        /// the start of Init; everything below relies on them being set.
        /// </summary>
        private BackgroundViewPresenter backgroundPresenter;
        private GridViewPresenter gridPresenter;
        private FishGroupViewPresenter fishGroupPresenter;
        private FishViewPresenter fishPresenter;
        private GameDataModel dataModel;

        // Unity Components
        [SerializeField]
        private GridLayoutGroup gridLayout;

        /// <summary>
        /// Set to true only in the countdown-end listener in GameStart, so ReplayActions does
        /// nothing before the game timer runs.
        /// </summary>
        private bool gameStarted;
        /// <summary>
        /// Set once the end step is chosen, so later frames return early and ReplayEnd starts only
        /// once.
        /// </summary>
        private bool finishAllRecord;


        private List<Vector2> finalStep = new List<Vector2>();

        /// <summary>
        /// The replayed game: stages holding question records, plus one flat list of input records
        /// across all questions.
        /// </summary>
        private GameRecord record;
        /// <summary>
        /// The three lists run in parallel, with one entry per question. Entry k is the k-th
        /// question when all stages' question lists are joined in order, the same order SelectMany
        /// yields in ReplayActions and QuestionSetup.
        /// </summary>
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;

        /// <summary>
        /// Index into record.inputRecords of the input still being played.
        /// </summary>
        private int inputDetailNum;
        /// <summary>
        /// Index into that input's action_detail of the next touch point; it goes back to 0 when
        /// the input moves on.
        /// </summary>
        private int inputActionDetailNum;


        public GameEngineReplay()
        {
        }


        void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        void Update()
        {
            // The base update runs before this frame's replay step.
            base.Update();

            ReplayActions();
        }

        /// <summary>
        /// Each frame: the next touch of the next recorded input once its question shows and its
        /// time has come; else the next question at its recorded start, once the one before it
        /// shows; else, with all played, the end. The game recorded its times on the unscaled game
        /// clock.
        /// </summary>
        void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            // Rebuilt every frame in the same stage-then-question order as the lists built in
            // Init, so an index into it is also an index into those lists.
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // Past the last input this yields null, which marks all inputs as played.
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            // The input's question is found by its stage and question numbers, giving that
            // question's flattened position, or -1 when no input is left.
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            // The current touch point's time t is passed, or null once no input remains.
            switch (ReplayStepDue(GameGM.instance.GetUnscaledGameTime(), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList))
            {
                case ReplayStep.Input:
                    PlayTouch(input, questions[inputQuestion], inputQuestion);
                    // PlayTouch has already read the cursor, so advancing here is safe. For
                    // example, with 3 touch points the cursor goes 0, 1, 2, and after the third it
                    // resets and the next input begins.
                    if (++inputActionDetailNum == input.action_detail.Count)
                    {
                        inputActionDetailNum = 0;
                        inputDetailNum++;
                    }
                    break;
                case ReplayStep.Question:
                    // QuestionSetup picks the first question not yet started by itself.
                    StartCoroutine(QuestionSetup());
                    break;
                case ReplayStep.End:
                    // Set before the coroutine starts, so the next frame cannot choose End again.
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd());
                    break;
            }
        }

        /// <summary>
        /// One touch of a recorded input on a fish group: a tap turns a group that turns (or shakes
        /// one that does not) when the finger lifts; a drag lifts a group that moves on its first
        /// touch (or shakes one that does not), follows the finger and on its last touch swaps with
        /// the group at its end cell, or goes back to its own cell (shaking a group it cannot swap
        /// with). The solved question's last input solves it.
        /// </summary>
        void PlayTouch(GameInputRecord input, GameQuestionRecord question, int k)
        {
            // The group whose fishGroupIndex, written as text, equals the input's element; First
            // throws if none matches.
            FishGroupView fishGroup = fishGroupPresenter.totalFishGroupList.First(g => g.attr.fishGroupIndex.ToString() == input.element);
            bool last = inputActionDetailNum == input.action_detail.Count - 1;
            // Only shift and free groups are dragged, and only for actions other than click and
            // click_error. A drag recorded on a rotate or locked group therefore falls through to
            // the tap branches and shakes the group on its last touch.
            bool drag = (fishGroup.GetFishGroupType() == FishGroupType.shift || fishGroup.GetFishGroupType() == FishGroupType.free)
                        && input.action != InputActions.click.ToString() && input.action != InputActions.click_error.ToString();
            // On the first touch the layout is turned off, so reparenting the group onto the grid
            // does not snap it into a cell; as the last sibling it draws above the cells.
            if (drag && inputActionDetailNum == 0)
            {
                fishGroup.BeginDragAnim();
                gridLayout.enabled = false;
                fishGroup.transform.SetParent(gridLayout.transform);
                fishGroup.transform.SetAsLastSibling();
            }
            else if (drag && !last)
            {
                // Recorded points are world positions; the main camera turns them into the screen
                // position that Drag reads from the pointer event.
                ELLEVO.Vector2 touch = input.action_detail[inputActionDetailNum].p;
                fishGroup.Drag(new PointerEventData(EventSystem.current) { position = Camera.main.WorldToScreenPoint(new Vector3(touch.x, touch.y, 0)) });
            }
            else if (drag)
            {
                gridLayout.enabled = true;
                // end_grid_index must have a value for a drag, because Value throws on null.
                GridView from = gridPresenter.totalGridList[fishGroup.GetBelongingGridIndex()];
                GridView to = gridPresenter.totalGridList[input.end_grid_index.Value];
                // Only a plain drag action swaps: the start cell takes the target's group, that
                // group shifts into the start cell, and the target cell takes the dragged group,
                // which then shifts there. Dropping on its own cell swaps nothing and shakes
                // nothing.
                if (input.action == InputActions.drag.ToString() && to != from)
                {
                    from.FishGroupUpdate(to.fishGroupView);
                    to.fishGroupView.Shift(from, false);
                    to.FishGroupUpdate(fishGroup);
                    from = to;
                }
                else if (to != from)
                {
                    to.fishGroupView.WrongActionAnim();
                }
                fishGroup.Shift(from, true);
                fishGroup.DropAnim();
                GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.dragEndSound);
            }
            else if (last && input.action == InputActions.click.ToString())
            {
                fishGroup.DropAnim();
                fishGroup.Rotate();
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect);
                GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.pressObjectSound);
            }
            else if (last)
            {
                // The last touch of a click_error, or of any action that is not a drag, shakes the
                // group with the incorrect sound.
                fishGroup.WrongActionAnim();
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
            }
            // inputDetailNum has not moved on yet, so this matches only when the current input is
            // the last one recorded for its question.
            if (last && question.is_correct == true && record.inputRecords.FindLastIndex(i => i.stage_index == input.stage_index && i.question_index == input.question_index) == inputDetailNum)
            {
                StartCoroutine(QuestionEnd(question, k));
            }
        }

        /// <summary>
        /// The end of a question, solved or run out of time: the score it left, then its fish
        /// groups go.
        /// </summary>
        IEnumerator QuestionEnd(GameQuestionRecord question, int k)
        {
            // A null is_correct counts as not solved.
            bool isCorrect = question.is_correct == true;
            if (isCorrect)
            {
                GameGM.instance.commonUI.AnswerCorrect();
            }
            // k is zero-based, so the HUD shows k + 1.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
            GameGM.instance.commonUI.hud.SetGameScore(question.marks_cumulative.Value);
            yield return new WaitForSeconds(1.5f);
            bool fishGroupsGone = false;
            bool fishGone = false;
            // Listeners are cleared before the local flags are captured, so handlers from an
            // earlier question cannot linger; both disappear events must fire before the clear-up.
            fishGroupPresenter.onFishGroupsDisappearEnd.RemoveAllListeners();
            fishGroupPresenter.onFishGroupsDisappearEnd.AddListener(() => fishGroupsGone = true);
            fishGroupPresenter.onFishDisappearEnd.RemoveAllListeners();
            fishGroupPresenter.onFishDisappearEnd.AddListener(() => fishGone = true);
            fishGroupPresenter.DisappearAllFishGroups(isCorrect);
            GameGM.instance.commonUI.PlaySFX(fishGroupPresenter.fishDisappearSound);
            yield return new WaitUntil(() => fishGroupsGone && fishGone);
            // Removes every child of the grid: its cells, plus any group moved onto the grid by a
            // drag. The next QuestionSetup builds a fresh grid.
            foreach (Transform cell in gridLayout.transform)
            {
                Destroy(cell.gameObject);
            }
        }

        /// <summary>
        /// At the recorded end of the game: the game timer stops, the recorded score, the end state.
        /// </summary>
        IEnumerator ReplayEnd()
        {
            // The replay waits for the recorded end time even when the last input finished
            // earlier.
            yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= record.end_time);
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            backgroundPresenter.PlayEndAnim();
            yield return new WaitForSeconds(1f);
            // The record's active flag picks between the complete and the idle-overtime end
            // popups.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }


        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            GameGM.instance.sharedViewPresenter.Init();
            gridPresenter.Init();
            fishGroupPresenter.Init();
            fishPresenter.Init();
            backgroundPresenter.Init();
            // Base cell size, which QuestionSetup scales down for tall grids.
            gridLayout.cellSize = new Vector2(325, 325);

            // The passed backgrounds are set up only when none is present yet.
            bool isSetup = backgroundPresenter.GetCurrentBackground();

            if (!isSetup)
            {
                backgroundPresenter.SetupBackground(background);
            }

            if (GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // Lists are filled stage by stage and question by question, matching the SelectMany
            // order used elsewhere; each start_time is stored as a float.
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord questionRecord in record.stageRecords[i].questionRecords)
                {
                    questionStartTimeList.Add((float)questionRecord.start_time);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();

            // Signals listeners that the replay engine is ready.
            onEngineReady?.Invoke();
        }


        void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            gridPresenter = GameGM.instance.gridViewPresenter;
            fishGroupPresenter = GameGM.instance.fishGroupViewPresenter;
            fishPresenter = GameGM.instance.fishViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }


        // No live input: a tap or a drag on a fish group answers nothing.
        void AssignViewEvents()
        {
            fishGroupPresenter.onFishGroupPointerDown.RemoveAllListeners();
            fishGroupPresenter.onFishGroupPointerUp.RemoveAllListeners();
            fishGroupPresenter.onFishGroupBeginDrag.RemoveAllListeners();
            fishGroupPresenter.onFishGroupDrag.RemoveAllListeners();
            fishGroupPresenter.onFishGroupEndDrag.RemoveAllListeners();
        }

        void SetupCommonUI()
        {
            // The HUD starts at question 0 with zero score and timer; the star thresholds and the
            // maximum score come from the data model.
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.currentQuestion = 0;
            hudData.questionTimer = 0;
            hudData.currentScore = 0;
            hudData.currentScoreBonus = 0;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
            pauseMenuData.chineseName = dataModel.gameChineseName;
            pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // The quick-recap drag and pause-button events are left with no listeners here.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }


        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The second start animation skips the background music and waits 0.5 s; the normal
            // start plays music and waits 1 s.
            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1.0f);
            }

            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            GameGM.instance.commonUI.Show321();

            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            // The listener is cleared first, so only this start responds to the countdown.
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                // The game timer starts here, and all recorded times are compared against the
                // unscaled game time from this point.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool targetPopUpEnded = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            // The flag is set by the popup-end event, and the wait below releases on it; after
            // that comes another 0.5 s pause.
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
                                                                  {
                                                                      targetPopUpEnded = true;
                                                                  });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => targetPopUpEnded);

            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Shows the next recorded question: its grid, each fish group of its kind in its cell with
        /// its fish as recorded, the cells without a group hidden, all scaled to the grid's rows.
        /// A question not solved ends when its time runs out.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            int k = questionStartedList.IndexOf(false);
            // The question is marked as started before the first yield, so a call on the next
            // frame cannot claim the same question.
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            List<FishGroupAttrRecord> fishGroups = question.questionDetailRecords.Select(d => d.fishgroup_attr).ToList();
            // The base setup runs first, then the presenters are re-initialised for a fresh grid.
            yield return StartCoroutine(base.QuestionSetup());
            gridPresenter.Init();
            fishGroupPresenter.Init();
            fishPresenter.Init();
            // The layout is turned back on in case a drag left it off, so the new cells are
            // placed.
            gridLayout.enabled = true;

            int rows = question.grid_row.Value;
            int columns = question.grid_column.Value;
            gridPresenter.InitGridList();
            gridPresenter.CreateGridPosArray(rows, columns);
            gridLayout.constraintCount = columns;
            for (int i = 0; i < rows * columns; i++)
            {
                // Cell i sits at row i / columns and column i % columns. For example, with 3
                // columns cell 7 sits at row 2, column 1. The list order therefore matches
                // gridIndex, which grid_index in the record indexes.
                gridPresenter.CreateGrid(new GridAttr() { gridIndex = i, gridRowPosIndex = i / columns, gridColumnPosIndex = i % columns }, gridLayout.transform);
                gridPresenter.totalGridList.Add(gridPresenter.gridPosArray[i / columns, i % columns]);
            }
            // The group arrays are sized by counting each type among the recorded groups before
            // any group is created.
            fishGroupPresenter.SetupFishGroupArrays(fishGroups.Count(g => g.type == (int)FishGroupType.rotate), fishGroups.Count(g => g.type == (int)FishGroupType.shift),
                                                    fishGroups.Count(g => g.type == (int)FishGroupType.free), fishGroups.Count(g => g.type == (int)FishGroupType.locked));
            foreach (FishGroupAttrRecord fishGroup in fishGroups)
            {
                GridView targetGrid = gridPresenter.totalGridList[fishGroup.grid_index];
                fishGroupPresenter.CreateFishGroup(new FishGroupAttr() { fishGroupTypeIndex = fishGroup.type, belongingGridIndex = fishGroup.grid_index, fishGroupIndex = fishGroup.group_index }, targetGrid);
                gridPresenter.usedGridList.Add(targetGrid);
                for (int j = 0; j < fishGroup.fishes.Count; j++)
                {
                    // Fish j of the new group view gets the recorded colour and pattern, so the
                    // view needs at least as many fish as the record lists.
                    fishPresenter.SetupFish(targetGrid.fishGroupView.fish[j], new FishAttr() { colorId = fishGroup.fishes[j].color_index, patternId = fishGroup.fishes[j].pattern_index });
                }
            }
            gridPresenter.unusedGridList = gridPresenter.totalGridList.Except(gridPresenter.usedGridList).ToList();
            foreach (GridView unused in gridPresenter.unusedGridList)
            {
                // The image on the first child of each cell without a group is hidden.
                unused.transform.GetChild(0).GetComponent<Image>().enabled = false;
            }
            // From the fourth row on, each row makes the cells and groups 0.15 smaller, down to 0.55.
            float targetScale = 1 - 0.15f * Mathf.Clamp(rows - 3, 0, 3);
            // For example, with 5 rows the clamp gives 2, so the scale is 0.7 and each cell is
            // 227.5 wide.
            gridLayout.cellSize = new Vector2(325 * targetScale, 325 * targetScale);
            foreach (GridView used in gridPresenter.usedGridList)
            {
                // Groups are scaled too, to fit the smaller cells.
                used.fishGroupView.GetComponent<RectTransform>().localScale = new Vector3(targetScale, targetScale, 1);
            }
            // Set only once the grid is built; ReplayActions passes this list when choosing the
            // next step.
            questionReadyList[k] = true;

            if (question.is_correct != true)
            {
                // An unsolved question ends at its start plus the question time; for example, a
                // start of 12 with 60 s allowed ends at 72. Solved questions are ended by
                // PlayTouch instead.
                yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= question.start_time + dataModel.questionTime);
                StartCoroutine(QuestionEnd(question, k));
            }
        }
    }
}
