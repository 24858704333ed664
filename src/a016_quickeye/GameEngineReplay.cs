/*
 * Replays a recorded game session on the live board by comparing the unscaled game clock with the
 * times stored in a GameRecord. Init reads the record and flattens its stages into one ordered
 * list of questions and one ordered list of shown elements (numbers and birds), plus lists that
 * track each question's start time and state by the same index. GameStart plays the intro, the
 * target popup and the 3-2-1 countdown; when the countdown ends, gameStarted is set and the first
 * question is set up. From then on, each Update calls ReplayActions, which moves three cursors
 * forward: the next element, the next tap and the next question. When all of these are played, the
 * hive's end animation and the end popup follow.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PelraVio;
using UnityEngine;

namespace a016_quickeye
{
    public class GameEngineReplay : GameEngineBase
    {
        /// <summary>
        /// Shortcuts to the shared presenters and the data model on GameGM, filled by SetupShortCut
        /// at the start of Init.
        /// </summary>
        private BackgroundViewPresenter backgroundPresenter;
        private CellViewPresenter cellPresenter;
        private BeeHouseViewPresenter beeHousePresenter;
        private BirdViewPresenter birdPresenter;
        private HoneyBarView honeyBarView;
        private GameDataModel dataModel;
        /// <summary>
        /// Gates ReplayActions; it stays false until the countdown handler in GameStart sets it.
        /// </summary>
        private bool gameStarted = false;
        /// <summary>
        /// Set once the end is reached, so that ReplayEnd is started only once.
        /// </summary>
        private bool finishAllRecord;
        private List<Vector2> finalStep = new List<Vector2>();

        GameRecord record;
        /// <summary>
        /// The next three lists are indexed like questions, because Init fills them in the same
        /// stage-then-question order.
        /// </summary>
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;
        /// <summary>
        /// Index of the next recorded tap in record.inputRecords.
        /// </summary>
        private int inputDetailNum = 0;
        private int inputActionDetailNum = 0;
        // The questions, and the numbers and birds as they appeared, in record order.
        private List<GameQuestionRecord> questions;
        /// <summary>
        /// Every stage's detail records, concatenated in stage order; elementNum is the next one to
        /// show.
        /// </summary>
        private List<GameStageDetailRecord> elements;
        private int elementNum = 0;

        /// <summary>
        /// Clears both flags so no replay runs before Init and the countdown have finished.
        /// </summary>
        private void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        /// <summary>
        /// Runs the base frame logic first, then advances the replay by at most one step.
        /// </summary>
        private void Update()
        {
            base.Update();
            ReplayActions();
        }

        /// <summary>
        /// Each frame: the next recorded tap (once its question shows) or number or bird, whichever
        /// came first, when its time has come; else the next question at its recorded start,
        /// once the one before it shows; else, with all played, the end at the last question's end.
        /// </summary>
        private void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            float time = GameGM.instance.GetUnscaledGameTime();
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            // Position of the tap's question in the flattened questions list, or -1 when no taps
            // remain.
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            // When no tap remains, its time is float.MaxValue, so elements and questions are never
            // held back by it.
            float inputTime = input == null ? float.MaxValue : input.action_detail[inputActionDetailNum].t;
            // Taps and elements in the order of their times; a number that a right tap brings comes
            // after the tap.
            float elementTime = elementNum < elements.Count ? elements[elementNum].start_time.Value : float.MaxValue;
            // The comparison is strict, so an element and a tap with equal times play the tap
            // first; for example, a right tap at 12.0 and its new number at 12.0 play the tap now
            // and the number on a later frame.
            if (elementTime < inputTime && time >= elementTime)
            {
                ShowElement(elements[elementNum++]);
                return;
            }
            // The last question decides both the end time and whether the ending is a win.
            GameQuestionRecord last = questions[questions.Count - 1];
            // ReplayStepDue gets the tap's question and time together with the start-time, started
            // and ready lists, and picks which step is due this frame.
            switch (ReplayStepDue(time, inputQuestion, inputTime, questionStartTimeList, questionStartedList, questionReadyList))
            {
                case ReplayStep.Input:
                    PlayInput(input, inputQuestion);
                    inputDetailNum++;
                    break;
                case ReplayStep.Question:
                    // The first unstarted question; next is at least 1 here, because the countdown
                    // handler runs QuestionSetup synchronously up to its first yield, which marks
                    // question 0 as started, so next - 1 is a valid index.
                    int next = questionStartedList.IndexOf(false);
                    StartCoroutine(QuestionSetup(questions[next].stage_index != questions[next - 1].stage_index));
                    break;
                // If the last question has no end time, the record's overall end time is used
                // instead.
                case ReplayStep.End when time >= (last.end_time ?? record.end_time):
                    finishAllRecord = true;
                    // A win is passed only when the last question has an is_correct value.
                    StartCoroutine(ReplayEnd(last.is_correct != null));
                    break;
            }
        }

        /// <summary>
        /// A recorded tap: the bird it sent away, or the cell it hit with the feedback the game gave;
        /// the honey and the score it left.
        /// </summary>
        private void PlayInput(GameInputRecord input, int k)
        {
            honeyBarView.SetBarValue(input.honey_remaining.Value);
            if (input.action == InputActions.click_bird.ToString())
            {
                // Birds are matched by their index as a string against the recorded element.
                birdPresenter.listOfBird.Find(b => b.index.ToString() == input.element).OutAnim();
                GameGM.instance.commonUI.PlaySFX(birdPresenter.birdClickedSound);
                return;
            }
            CellView cv = cellPresenter.listOfExistCells.Find(c => c.attr.cellIndex.ToString() == input.element);
            // A wrong tap resets the combo; a right tap adds one, so the first right tap in a row
            // passes 0 to AnswerCorrect.
            dataModel.combo = input.is_correct == true ? dataModel.combo + 1 : 0;
            if (input.is_correct == true)
            {
                cv.CorrectAnim();
                GameGM.instance.commonUI.AnswerCorrect(cv.transform.position, Vector3.one, dataModel.combo - 1, true);
                // The answered cell goes back to the empty list, so a later ShowElement can find
                // it again by its position.
                cellPresenter.listOfExistCells.Remove(cv);
                cellPresenter.listOfEmptyCells.Add(cv);
                cv.SetNullAnswer();
                cv.DisappearAnim();
            }
            else
            {
                beeHousePresenter.WrongAnim(false);
                GameGM.instance.commonUI.AnswerWrong(cv.transform.position, Vector3.one, true);
            }
            GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
            // k is zero-based, so the HUD shows k + 1.
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
        }

        /// <summary>
        /// A number put on its cell, or a hummingbird flying in from its side, with the honey then.
        /// </summary>
        private void ShowElement(GameStageDetailRecord element)
        {
            honeyBarView.SetBarValue(element.start_honey.Value);
            if (element.cell_attr != null)
            {
                // The cell is found among empty cells by the recorded position index and moved to
                // the existing cells, where PlayInput looks it up by cell index.
                CellView cv = cellPresenter.listOfEmptyCells.Find(c => c.attr.posIndex == element.cell_attr.pos_index);
                cellPresenter.listOfEmptyCells.Remove(cv);
                cellPresenter.listOfExistCells.Add(cv);
                cv.SetAnswer(element.cell_attr.value, element.cell_attr.cell_index);
                return;
            }
            // An off-screen bird is reused if there is one; otherwise InstBird is called and the
            // list's last entry is taken as the new bird.
            int index = birdPresenter.listOfBird.FindIndex(b => !b.inTheScreen);
            if (index == -1)
            {
                birdPresenter.InstBird();
                index = birdPresenter.listOfBird.Count - 1;
            }
            // The recorded direction is a name that Enum.Parse turns into a Direction value; a
            // name that doesn't match makes Enum.Parse throw.
            birdPresenter.BirdAppear((int)System.Enum.Parse(typeof(Direction), element.bird_attr.direction), index, element.bird_attr.bird_index);
            GameGM.instance.commonUI.PlaySFX(birdPresenter.birdAppearedSound);
        }

        /// <summary>
        /// The hive's win after the last answer, or its lose when the honey ran out; then the end.
        /// </summary>
        private IEnumerator ReplayEnd(bool isWin)
        {
            birdPresenter.AllBirdsOut();
            if (isWin)
            {
                beeHousePresenter.BeforeWinAnim();
                beeHousePresenter.WinAnim();
            }
            else
            {
                beeHousePresenter.LoseAnim();
            }
            // Gives the hive animation one second before the timer stops and the final score is
            // shown.
            yield return new WaitForSeconds(1f);
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            // An active record ends in the complete state; any other record ends in the
            // idle-overtime state.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// Prepares the replay: the presenters, the background if none is set, the record and its
        /// flattened lists, the honey bar, and the HUD; onEngineReady fires last, after all of
        /// these are set.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();
            GameGM.instance.sharePresenter.Init();
            cellPresenter.Init();
            beeHousePresenter.Init();
            birdPresenter.Init();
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

            // Adds one entry per question, in the same stage-then-question order as the SelectMany
            // below, so that index k refers to the same question in all four lists.
            for(int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (var qR in record.stageRecords[i].questionRecords)
                {
                    questionStartTimeList.Add(qR.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            elements = record.stageRecords.SelectMany(s => s.stageDetailRecords).ToList();
            honeyBarView.Active(true);
            // The bar shows the model's starting honey until the first element or question sets a
            // recorded value.
            honeyBarView.SetBarValue(dataModel.startHoney);

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();

            onEngineReady?.Invoke();
        }

        private void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            cellPresenter = GameGM.instance.cellViewPresenter;
            beeHousePresenter = GameGM.instance.beeHouseViewPresenter;
            birdPresenter = GameGM.instance.birdViewPresenter;
            honeyBarView = GameGM.instance.honeyBarView;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on a cell or a bird answers nothing.
        private void AssignViewEvents()
        {
            // Removing the click listeners keeps taps on the board from changing the replayed
            // state.
            cellPresenter.onCellClicked.RemoveAllListeners();
            birdPresenter.onBirdClicked.RemoveAllListeners();
        }

        private void SetupCommonUI()
        {
            // The HUD starts at zero; PlayInput then sets the score and question number from the
            // record.
            var hudDataType2 = new HUDDataClass
            {
                hudType = HUDTypeName.Type2,
                hudIcon = dataModel.hudIcon,
                totalQuestion = dataModel.totalQuestion,
                currentQuestion = 0,
                questionTimer = 0,
                currentScore = 0,
                currentScoreBonus = 0,
                firstStarScore = dataModel.oneStarScore,
                secondStarScore = dataModel.twoStarScore,
                thirdStarScore = dataModel.threeStarScore,
                maxScore = dataModel.maxScore
            };
            var pauseMenuData = new PauseMenuDataClass
            {
                chineseName = dataModel.gameChineseName,
                quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab,
                quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString()
            };

            // Clears the earlier quick-recap and pause handlers before the common UI is set up
            // again.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudDataType2, pauseMenuData);
        }

        /// <summary>
        /// startFromStart2 plays the shorter start animation without starting the music; both paths
        /// then show the target popup and the countdown.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);

                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1);
            }
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();
            // Clearing the listeners first keeps repeated calls from stacking several countdown
            // handlers.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                // The first question always builds its stage's board.
                StartCoroutine(QuestionSetup(true));
            });
        }

        /// <summary>
        /// Waits until the target popup reports its end, then waits half a second more; old
        /// listeners are removed first so that only this flag is set.
        /// </summary>
        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool targetPopUpEnd = false;

            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>  {
                targetPopUpEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => targetPopUpEnd);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Shows the next recorded question: at a stage's start its honeycomb (the recorded holes;
        /// the cells in the first colour), then, once the numbers shown before it are on the board,
        /// the number the beehive asks for and the honey then.
        /// </summary>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // k is the first unstarted question; it is marked started at once, so a later frame
            // doesn't start it again.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = questions[k];
            if (stageUpdate)
            {
                List<int> layout = record.stageRecords.Find(s => s.stage_index == question.stage_index).layout;
                List<CellAttr> attrs = new List<CellAttr>();
                // Rows alternate in length: even rows have width - 1 cells and odd rows have width
                // cells, and odd rows are shifted by one column step. With width 5 and height 3,
                // the rows hold 4, 5 and 4 cells, 13 in all, so the layout needs at least 13
                // entries. Cell j = 2 has x 4 in row 0 and x 5 in row 1.
                for (int y = 0; y < dataModel.height; y++)
                {
                    for (int j = 0; j < (y % 2 == 0 ? dataModel.width - 1 : dataModel.width); j++)
                    {
                        // attrs.Count serves both as the new cell's index and as its position in
                        // the layout list.
                        attrs.Add(new CellAttr(attrs.Count, 2 * j + y % 2, y, null, layout[attrs.Count] == 1, cellPresenter.cellColors[0]));
                    }
                }
                cellPresenter.CreateRows(dataModel.height);
                cellPresenter.CreateAllCells(attrs);
            }
            // ReplayActions shows the elements, so this waits until every element timed at or
            // before the question's start is on the board, or until no elements are left.
            yield return new WaitUntil(() => elementNum == elements.Count || elements[elementNum].start_time > question.start_time);
            beeHousePresenter._Reset();
            yield return StartCoroutine(beeHousePresenter.SetAnswer(question.question));
            honeyBarView.SetBarValue(question.start_honey.Value);
            // The ready flag goes to ReplayStepDue, so that a tap for this question plays only
            // after its question shows.
            questionReadyList[k] = true;
        }
    }
}
