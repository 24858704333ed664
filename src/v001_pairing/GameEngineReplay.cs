/*
 * Replays a recorded game session on the live game view, with no player input. Init copies the
 * record, gets the presenters and data model from the game manager, builds per-question start
 * times and flags, and sets up the HUD. GameStart shows the target popup and the countdown; when
 * the countdown ends, the game clock starts and the first question is set up. From then on each
 * Update runs ReplayActions, which plays one due step from the record: a touch through PlayTouch,
 * the next question through QuestionSetup, or the end through ReplayEnd. The steps share the
 * record, the input counters and the per-question lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using PelraVio;

namespace v001_pairing
{
    public class GameEngineReplay : GameEngineBase
    {
        public GameEngineReplay() : base() { }

        private BackgroundViewPresenter backgroundPresenter;
        private BlockGroupViewPresenter blockGroupViewPresenter;
        private MapViewPresenter mapViewPresenter;
        private TipsViewPresenter tipsViewPresenter;
        private GameDataModel dataModel;

        /// <summary>
        /// gameStarted stays false until the countdown ends, and finishAllRecord turns true once
        /// the end step is chosen; while gameStarted is false or finishAllRecord is true,
        /// ReplayActions does nothing.
        /// </summary>
        private bool gameStarted;
        private bool finishAllRecord;
        private GameRecord record;
        /// <summary>
        /// These three lists are indexed by a question's position across all stages, taken stage by
        /// stage. ReplayActions and QuestionSetup flatten the questions with SelectMany in the same
        /// order, so one index k names the same question everywhere.
        /// </summary>
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;
        /// <summary>
        /// inputDetailNum points at the current entry of record.inputRecords, and
        /// inputActionDetailNum points at the touch within its action_detail.
        /// </summary>
        private int inputDetailNum;
        private int inputActionDetailNum;
        private List<Vector2> finalStep = new List<Vector2>();

        #region event functions

        private void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update()
        {
            base.Update();

            ReplayActions();
        }

        /// <summary>
        /// Each frame: the next touch of the next recorded input once its question shows and its
        /// time has come; else the next question at its recorded start, once the one before it
        /// shows; else, with all played, the end. The game recorded its times on the unscaled game
        /// clock.
        /// </summary>
        private void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            // Rebuilt every frame in stage-then-question order, so the index from FindIndex
            // matches the per-question lists built in Init.
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // Null once every input has been played; inputQuestion is then -1 and the touch time
            // passed on is null.
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            // FindIndex also gives -1 when no question matches the input's stage and question
            // index.
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            switch (ReplayStepDue(GameGMBase<GameGM>.instance.GetUnscaledGameTime(), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList))
            {
                case ReplayStep.Input:
                    PlayTouch(input, questions[inputQuestion], inputQuestion);
                    // After the last touch of an input, the touch counter resets and the next
                    // input becomes current; an input with 3 touches takes 3 Input steps, at
                    // counts 0, 1 and 2.
                    if (++inputActionDetailNum == input.action_detail.Count)
                    {
                        inputActionDetailNum = 0;
                        inputDetailNum++;
                    }
                    break;
                case ReplayStep.Question:
                    StartCoroutine(QuestionSetup());
                    break;
                case ReplayStep.End:
                    // Set before the coroutine starts waiting for the end time, so later frames
                    // return at once and the end is not started twice.
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd());
                    break;
            }
        }

        /// <summary>
        /// One touch of a recorded input: a tap on the hints shows the next hint, a tap on reset
        /// sends the pieces on the wall back to the panel; a drag picks its piece up on its first
        /// touch, moves it with the next and on its last drops it as the record says: on the wall
        /// (at its cell, or where it was for an unchanged drop), or back to the panel where it did
        /// not fit. The question's last drop fills the wall.
        /// </summary>
        private void PlayTouch(GameInputRecord input, GameQuestionRecord question, int k)
        {
            // A question without a layout was never shown, so its recorded inputs are used up
            // without moving anything.
            if (question.layout == null)
            {
                return;
            }
            if (input.action == "hint")
            {
                // Hint requests past the last hint do nothing. Colours cycle through hintColor:
                // with 3 colours, the fifth hint (index 4) takes colour 1.
                if (dataModel.currentHintIndex < dataModel.hint.Count)
                {
                    foreach (Vector2 cell in dataModel.GetCurrentBlockWorldPosition())
                    {
                        mapViewPresenter.AddHint(cell, dataModel.hintColor[dataModel.currentHintIndex % dataModel.hintColor.Length]);
                    }
                    dataModel.currentHintIndex++;
                    tipsViewPresenter.SetTips(dataModel.currentHintIndex.ToString() + " / " + dataModel.hint.Count);
                }
                return;
            }
            if (input.action == "reset")
            {
                // BackToUnfilledPanel removes the piece from blockDragViewsInMap, so the list
                // shrinks on each pass and the loop ends; the last piece placed goes back first.
                while (dataModel.blockDragViewsInMap.Count > 0)
                {
                    BackToUnfilledPanel(dataModel.blockDragViewsInMap[dataModel.blockDragViewsInMap.Count - 1]);
                }
                return;
            }
            // Looks in both the panel grid and the drag layer, including inactive objects, and
            // matches the piece's group index as text against input.element; First throws if no
            // piece matches.
            BlockDragView piece = blockGroupViewPresenter.blockGroupGrid.GetComponentsInChildren<BlockDragView>(true).Concat(mapViewPresenter.dragParent.GetComponentsInChildren<BlockDragView>(true))
                .First(view => view.blockQuestion.blockGroupIndex.ToString() == input.element);
            ELLEVO.Vector2 touch = input.action_detail[inputActionDetailNum].p;
            // The first touch lifts the piece. If it was in the panel, it is taken out, resized to
            // wall cells and moved under the drag layer; if it was on the wall, it is dropped from
            // the wall's list. Either way it is drawn above its siblings.
            if (inputActionDetailNum == 0)
            {
                GameGMBase<GameGM>.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.selectDeselect, 0);
                if (blockGroupViewPresenter.HasBlockGroup(piece))
                {
                    blockGroupViewPresenter.RemoveBlockGroup(piece);
                    piece.SetSize(dataModel.unitBlockSize, dataModel.unitBlockSpace);
                    piece.transform.SetParent(mapViewPresenter.dragParent);
                }
                dataModel.blockDragViewsInMap.Remove(piece);
                piece.transform.SetAsLastSibling();
            }
            else if (inputActionDetailNum < input.action_detail.Count - 1)
            {
                // Touches between the first and the last move the piece to the recorded point; the
                // last touch's point is never used as a position.
                piece.SetPos(new Vector2(touch.x, touch.y));
            }
            else if (input.action == "drag_out")
            {
                GameGMBase<GameGM>.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect, 0);
                BackToUnfilledPanel(piece);
            }
            else
            {
                GameGMBase<GameGM>.instance.commonUI.PlaySFX(mapViewPresenter.blockPlaceSFX);
                // Without a recorded grid_pos, the piece goes back to its current answer cell;
                // currentAnsPos.Value throws when it has none.
                Vector2 cell = input.grid_pos.HasValue ? new Vector2(input.grid_pos.Value.x, input.grid_pos.Value.y) : piece.currentAnsPos.Value;
                float blockTotalSize = dataModel.unitBlockSpace + dataModel.unitBlockSize;
                float mapSize = blockTotalSize * dataModel.mapLength;
                // Centres the piece in its cell, with the map centred in the grid. For example,
                // with size 40 and space 10, each cell is 50; with mapLength 6 the map is 300; a
                // 320-wide grid gives an offset of 10; so cell (2,3) lands at (2.5,3.5)*50+10 =
                // (135,185).
                piece.SetLocalPos((cell + new Vector2(0.5F, 0.5F)) * blockTotalSize + new Vector2(mapViewPresenter.rtMapGrid.sizeDelta.x - mapSize, mapViewPresenter.rtMapGrid.sizeDelta.y - mapSize) / 2);
                piece.SetAnsPos(cell);
                dataModel.blockDragViewsInMap.Add(piece);
                // Only the last recorded input of a correct question ends that question:
                // FindLastIndex over all inputs for the same stage and question must equal the
                // current inputDetailNum. The HUD shows k + 1 because k counts from zero.
                if (question.is_correct == true && record.inputRecords.FindLastIndex(i => i.stage_index == input.stage_index && i.question_index == input.question_index) == inputDetailNum)
                {
                    GameGMBase<GameGM>.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
                    GameGMBase<GameGM>.instance.commonUI.hud.SetGameScore(question.marks_cumulative.Value);
                    StartCoroutine(QuestionEnd());
                }
            }
        }

        /// <summary>
        /// Takes the piece off the wall's list, clears its answer cell, restores the panel size and
        /// adds it back to the panel presenter.
        /// </summary>
        private void BackToUnfilledPanel(BlockDragView piece)
        {
            dataModel.blockDragViewsInMap.Remove(piece);
            piece.ResetAnsPos();
            piece.SetSize(dataModel.unfilledPanelBlockSize, dataModel.unfilledPanelBlockSpace);
            blockGroupViewPresenter.AddBlockGroup(piece);
        }

        /// <summary>
        /// Plays the presenters' end-of-question state and hides the tips, then after half a second
        /// clears the wall, panel and tips for the next question.
        /// </summary>
        private IEnumerator QuestionEnd()
        {
            blockGroupViewPresenter.QuestionEnd();
            mapViewPresenter.QuestionEnd();
            tipsViewPresenter.Disactive();
            yield return new WaitForSeconds(0.5F);
            blockGroupViewPresenter.Clear();
            mapViewPresenter.Clear();
            tipsViewPresenter.Clear();
        }

        /// <summary>
        /// At the recorded end of the game: the game timer stops, the recorded score, the end state.
        /// </summary>
        private IEnumerator ReplayEnd()
        {
            // Waits on the same unscaled clock that the record's times are compared against.
            yield return new WaitUntil(() => GameGMBase<GameGM>.instance.GetUnscaledGameTime() >= record.end_time);
            GameGMBase<GameGM>.instance.StopGameTimer();
            GameGMBase<GameGM>.instance.commonUI.hud.SetGameScore(record.marks.Value);
            yield return new WaitForSeconds(1F);
            blockGroupViewPresenter.Clear();
            mapViewPresenter.Clear();
            tipsViewPresenter.Clear();
            // An active record ends in the complete state; otherwise the popup shows idle
            // overtime.
            GameGMBase<GameGM>.instance.commonUI.CallGameEndStatePopup(record.active ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        #endregion

        #region public functions
        public IEnumerator Init(List<GameObject> background)
        {
            // Base setup finishes before the presenters are read from the game manager.
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();
            // A background already in place is kept; the passed list is used only when there is
            // none.
            if (!backgroundPresenter.GetCurrentBackground())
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
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord q in record.stageRecords[i].questionRecords)
                {
                    // Every question record needs a start_time, since Value on a null nullable
                    // throws.
                    questionStartTimeList.Add(q.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }
            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();

            // Listeners hear that the engine is ready only after the record, the views and the HUD
            // are set.
            onEngineReady?.Invoke();
        }
        private void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            blockGroupViewPresenter = GameGM.instance.blockGroupViewPresenter;
            mapViewPresenter = GameGM.instance.mapViewPresenter;
            tipsViewPresenter = GameGM.instance.tipsViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a drag of a piece answers nothing.
        private void AssignViewEvents()
        {
            blockGroupViewPresenter.AssignEvents(null, null, null, null, null);
        }

        private void SetupCommonUI()
        {
            HUDDataClass hud = new HUDDataClass();
            hud.hudType = HUDTypeName.Type2;
            hud.hudIcon = dataModel.hudIcon;
            hud.totalQuestion = dataModel.totalQuestion;
            // The HUD starts at question 0 with no score; PlayTouch and ReplayEnd later set the
            // recorded question numbers and scores.
            hud.currentQuestion = 0;
            hud.questionTimer = 0;
            hud.currentScore = 0;
            hud.currentScoreBonus = 0;
            hud.firstStarScore = dataModel.oneStarScore;
            hud.secondStarScore = dataModel.twoStarScore;
            hud.thirdStarScore = dataModel.threeStarScore;
            hud.maxScore = dataModel.maxScore;

            PauseMenuDataClass pause = new PauseMenuDataClass();
            pause.chineseName = dataModel.gameChineseName;
            pause.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pause.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            //clear old event
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hud, pause);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {

            yield return StartCoroutine(base.GameStart());

            // bgm
            if (startFromStart2)
            {


            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
            }

            // The target popup must close before the countdown shows.
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            // 321 count
            GameGM.instance.commonUI.Show321();
            // Cleared first, so listeners from an earlier start do not fire along with this one.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                // The clock that ReplayActions and ReplayEnd compare recorded times against starts
                // only now. gameStarted then lets ReplayActions run, and the first question is set
                // up at once.
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();

                StartCoroutine(QuestionSetup(true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // The listener captures flag and sets it when the popup ends; the coroutine then waits
            // another half second.
            bool flag = false;


            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                flag = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => flag);
            yield return new WaitForSeconds(0.5f);

        }

        /// <summary>
        /// Shows the next recorded question: the wall's layout, the hints in their order and the
        /// pieces (kind, colour, the image of each part) as the game made them; the hints open half
        /// a second later, as in the game. The record keeps them once the question is won.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // k is the first question not yet started. It is marked started before the first
            // yield, so the next QuestionSetup takes the question after it.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            yield return StartCoroutine(base.QuestionSetup());
            if (question.layout == null)
            {
                // A question left unfinished: shows nothing, and its inputs have nothing to move.
                questionReadyList[k] = true;
                yield break;
            }
            dataModel.QuestionSetup();
            dataModel.layout = question.layout;
            // Hints keep the order of the detail records that carry hint_attr.
            dataModel.hint = question.questionDetailRecords.Where(d => d.hint_attr != null)
                .Select(d => new BlockGroupHint() { type = d.hint_attr.type.Value, mapPos = new Vector2(d.hint_attr.grid_pos.x, d.hint_attr.grid_pos.y) }).ToList();
            dataModel.blockQuestions = question.questionDetailRecords.Where(d => d.block_attr != null).Select(d => Piece(d.block_attr)).ToList();
            // Counts pieces per kind: kinds 2, 2 and 5 give {2: 2, 5: 1}. The kinds are sorted for
            // the panel setup below.
            dataModel.totemCount = dataModel.blockQuestions.GroupBy(piece => piece.type).ToDictionary(kind => kind.Key, kind => kind.Count());
            // Cell size and spacing are worked out from the map grid's width, before the map is
            // built with them.
            dataModel.CalUnitSpaceAndSize(mapViewPresenter.rtMapGrid.sizeDelta.x);
            mapViewPresenter.Init(dataModel.layout, dataModel.unitBlockSpace, dataModel.unitBlockSize);
            tipsViewPresenter.Init("0 / " + dataModel.hint.Count, null);
            blockGroupViewPresenter.SetupUnfilledPanel();
            // The reset button gets a handler that does nothing; resets come only from recorded
            // inputs.
            blockGroupViewPresenter.SetUpResetButton(data => { });
            dataModel.CalUnfilledPanelSize(blockGroupViewPresenter.unfilledBlocksPanelRectTransform.rect.height);
            blockGroupViewPresenter.SetupBlock(dataModel.totemCount.Keys.OrderBy(type => type).ToList(), dataModel.blockQuestions, dataModel.availableGenblockGroup,
                                               dataModel.blocksColor, dataModel.unfilledPanelBlockSpace, dataModel.unfilledPanelBlockSize);
            yield return new WaitForSeconds(0.5F);
            tipsViewPresenter.Active();
            // Marked ready only after the tips open, half a second after the wall and pieces
            // appear.
            questionReadyList[k] = true;
        }

        // A piece as the record keeps it: its kind's shape, its colour and the image of each part.
        private BlockQuestion Piece(BlockAttrRecord block)
        {
            BlockQuestion piece = new BlockQuestion();
            piece.blockGroupIndex = block.block_index.Value;
            piece.type = block.type.Value;
            piece.colorIndex = block.color_index.Value;
            piece.blockGroupGenData = dataModel.GetBlockGroupGenDataById(piece.type);
            // Each part of the kind's shape is cloned and given the image at the same position in
            // image_types, read as a digit: "120" gives images 1, 2 and 0. image_types needs a
            // character for every part.
            piece.blockDatas = piece.blockGroupGenData.blockDatas.Select((part, i) =>
            {
                BlockData shown = part.Clone();
                shown.imageIndex = block.image_types[i] - '0';
                return shown;
            }).ToArray();
            return piece;
        }

        #endregion public functions

    }

}
