/*
 * Replays a stored game session instead of taking live taps. Init loads the record and builds
 * three lists with one slot per question, in stage-then-question order. GameStart runs the intro
 * and the countdown, and its countdown callback sets gameStarted and builds the first question.
 * From then on, Update calls ReplayActions every frame, which starts later questions through
 * QuestionSetup and plays recorded taps through PlayInput. Once ReplayStepDue reports the end,
 * ReplayEnd clears the board and shows the end popup with the recorded score.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine; 
using UnityEngine.UI;
using PelraVio;
using Pathfinding.Serialization.JsonFx;

namespace a009_insect
{

    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;
        private InsectViewPresenter insectPresenter;
        private GameDataModel dataModel;
        private bool gameStarted;
        private bool finishAllRecord;

        /// <summary>
        /// The session being replayed, taken from GameGM's record model in Init.
        /// </summary>
        private GameRecord record;

        private List<Vector2> finalStep = new List<Vector2>();
        /// <summary>
        /// One entry per question across all stages, in the order SelectMany flattens stageRecords,
        /// so index k here matches question k in ReplayActions and QuestionSetup. A question's
        /// started flag turns true when QuestionSetup begins it, and its ready flag turns true once
        /// its insects are placed and the leaves open.
        /// </summary>
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;
        /// <summary>
        /// Index in record.inputRecords of the next tap to play. Past the end, ElementAtOrDefault
        /// gives null and inputQuestion becomes -1.
        /// </summary>
        private int inputDetailNum;
        /// <summary>
        /// Index into each input's action_detail for its time. Nothing here changes it, so it stays
        /// 0.
        /// </summary>
        private int inputActionDetailNum;
        /// <summary>
        /// Count of correct taps in a row; a wrong tap resets it to 0.
        /// </summary>
        private int combo;

        private void Start()
        {
            // Keeps ReplayActions idle until the countdown callback in GameStart sets gameStarted.
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update()
        {
            base.Update();
            ReplayActions();
        }
        /// <summary>
        /// Each frame: the next recorded input once its question shows and its time has come; else
        /// the next question at its recorded start, once the one before it shows; else, with all
        /// played, the end.
        /// </summary>
        private void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            // Rebuilt each frame in the same order the lists were filled in Init, so list indices
            // and question indices agree.
            List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
            int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
            // With no input left, null is passed as the tap time, together with inputQuestion -1.
            switch (ReplayStepDue(GameGM.instance.GetUnscaledGameTime(), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList))
            {
                case ReplayStep.Input:
                    PlayInput(input, questions[inputQuestion]);
                    // HUD question numbers are 1-based, so question index 0 shows as 1.
                    GameGM.instance.commonUI.hud.UpdateCurrentQuestion(inputQuestion + 1);
                    inputDetailNum++;
                    break;
                case ReplayStep.Question:
                    // This is the first question not yet started. A new stage is built only when
                    // its stage_index differs from the question before it. Question 0 is started
                    // from the countdown callback instead.
                    int next = questionStartedList.IndexOf(false);
                    StartCoroutine(QuestionSetup(questions[next].stage_index != questions[next - 1].stage_index));
                    break;
                case ReplayStep.End:
                    // Set before the coroutine starts, so ReplayActions returns early on every
                    // later frame.
                    finishAllRecord = true;
                    StartCoroutine(ReplayEnd());
                    break;
            }
        }

        /// <summary>
        /// A recorded tap: the insect it hit, with the feedback the game gave (a wrong one shows
        /// the unique insect) and the score it left; a second later the leaves close.
        /// </summary>
        private void PlayInput(GameInputRecord input, GameQuestionRecord question)
        {
            // Insects are matched by their index as text against the recorded element.
            InsectView iv = insectPresenter.listOfInsects.Find(insect => insect.attr.insectIndex.ToString() == input.element);
            // A null is_correct counts as wrong. Example: three correct taps in a row give combo
            // 3, a ComboAnim and a bonus level of 2. The first correct tap gives combo 1,
            // CorrectAnim and level 0.
            combo = input.is_correct == true ? combo + 1 : 0;
            if (input.is_correct == true)
            {
                if (combo > 1)
                {
                    iv.ComboAnim();
                }
                else
                {
                    iv.CorrectAnim();
                }
                GameGM.instance.commonUI.AnswerCorrect(iv.transform.position, Vector3.one, Mathf.Clamp(combo - 1, 0, 9), true);
            }
            else
            {
                iv.WrongAnim();
                GameGM.instance.commonUI.AnswerWrong(iv.transform.position, Vector3.one, true);
                // After a wrong tap, the insect named by the question's correct_ans is also
                // animated as correct.
                insectPresenter.listOfInsects.Find(insect => insect.attr.insectIndex.ToString() == question.correct_ans).CorrectAnim();
            }
            // The HUD score comes from the recorded running total, not from anything computed
            // here.
            GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
            // Runs as its own coroutine, so PlayInput returns at once.
            StartCoroutine(CloseLeaves());
        }

        private IEnumerator CloseLeaves()
        {
            yield return new WaitForSeconds(1f);
            backgroundPresenter.CloseLeaves();
        }

        private IEnumerator ReplayEnd()
        {
            yield return new WaitForSeconds(2f);
            insectPresenter.RemoveAllInsect();
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            // Only an active value of true counts as complete; false or null ends as idle
            // overtime.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// Initiation 初始化 Enumerator
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            // The base Init runs to completion before the cached references and presenters are set
            // up.
            yield return StartCoroutine(Init());
            SetupShortCut();
            backgroundPresenter.Init();
            GameGM.instance.sharePresenter.Init();
            // sharePresenter is initialised first, since its colour strings are passed on here.
            insectPresenter.Init(GameGM.instance.sharePresenter.colorStrings);
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // When the model has no record, the record already held here is kept.
            if (GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }
            
            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            
            // Example: two stages with 3 and 2 questions give five slots, and stage 1's second
            // question lands at index 4.
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (var questionRecord in record.stageRecords[i].questionRecords)
                {
                    questionStartTimeList.Add(questionRecord.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            AssignViewEvents();
            SetupCommonUI();
            
            if (onEngineReady != null)
                onEngineReady.Invoke();
        }
      
        /// <summary>
        /// ShortCut
        /// </summary>
        private void SetupShortCut()
        {
            // Must run before the presenters or dataModel are used in Init and SetupCommonUI.
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            insectPresenter = GameGM.instance.insectPresenter;
            dataModel=GameGM.instance.gameDataModel;
            
        }

      

        /// <summary>
        /// 訂閱事件: no live input, a tap on an insect answers nothing.
        /// </summary>
        private void AssignViewEvents()
        {
            insectPresenter.onInsectClicked.RemoveAllListeners();
        }

    
        /// <summary>
        /// 設定共同UI資訊
        /// </summary>
        private void SetupCommonUI()
        {
            // The HUD starts at question 0 with a zero score, bonus and timer. PlayInput and
            // ReplayEnd set the score later.
            HUDDataClass tempHUDDataClass = new HUDDataClass();
            tempHUDDataClass.hudType = HUDTypeName.Type2;
            tempHUDDataClass.hudIcon = dataModel.hudIcon;
            tempHUDDataClass.totalQuestion = dataModel.totalQuestion;
            tempHUDDataClass.currentQuestion = 0;
            tempHUDDataClass.questionTimer = 0;
            tempHUDDataClass.currentScore = 0;
            tempHUDDataClass.currentScoreBonus = 0;
            tempHUDDataClass.firstStarScore = dataModel.oneStarScore;
            tempHUDDataClass.secondStarScore = dataModel.twoStarScore;
            tempHUDDataClass.thirdStarScore = dataModel.threeStarScore;
            tempHUDDataClass.maxScore = dataModel.maxScore;
         

            PauseMenuDataClass pauseMenuDataClass = new PauseMenuDataClass();
            pauseMenuDataClass.chineseName = dataModel.gameChineseName;
            pauseMenuDataClass.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuDataClass.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
            
            // Cleared before setup, so dragging the quick recap or pressing pause runs no handler
            // added earlier.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(tempHUDDataClass,pauseMenuDataClass);

        }

        

        /// <summary>
        /// Game開始 Enumerator
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());
            // With startFromStart2, only the second start animation plays, with no BGM and a 0.5 s
            // wait. Otherwise the BGM starts, the start animation plays and the wait is 1 s.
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
            
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            GameGM.instance.commonUI.Show321();
            // Cleared first so only this callback runs when the countdown ends.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                // From here ReplayActions starts acting. The first question is built with
                // stageUpdate true so the columns exist.
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true)); //實際跑題目
            });
        }

        /// <summary>
        /// Show Target UI and wait to close
        /// 目標UI 顯示Enumerator
        /// </summary>
        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // Local flag captured by the listener. The coroutine waits until the popup's end event
            // sets it, then 0.5 s more.
            bool buttonPressed = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate {
                buttonPressed = true;
            });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
      
            yield return new WaitUntil(() => buttonPressed == true);
            yield return new WaitForSeconds(0.5f);
        }

    
        


        
        
        //---------------題目---------------
        /// <summary>
        /// 題目變數設定 Enumerator
        /// </summary>
        /// <param name="stageUpdate">是否要 更新物品 </param>
        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // Marked started before the first yield, so ReplayActions on a later frame does not
            // pick this question again.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
            if (stageUpdate)
            {
                // The stage's columns, shifted as recorded.
                insectPresenter.RemoveAllColumns();
                insectPresenter.InstantiateColumns(dataModel.currentMaxRow);
                // One frame passes between creating the columns and shifting them to the stage's
                // recorded column_pos.
                yield return null;
                insectPresenter.RandomShiftColumns(record.stageRecords.First(s => s.questionRecords.Contains(question)).column_pos);
            }
            yield return StartCoroutine(base.QuestionSetup());
            // Insects from the previous question are removed between the base setup and the base
            // start, then rebuilt from the record.
            insectPresenter.RemoveAllInsect();
            yield return StartCoroutine(base.QuestionStart());
            foreach (GameQuestionDetailRecord detail in question.questionDetailRecords)
            {
                InsectAttrRecord r = detail.insect_attr;
                // Shape is parsed from its name. Direction -90 maps to east, 90 to west, 180 to
                // south and any other value to north. Rotation 1 is clockwise, -1 anticlockwise
                // and anything else stationary.
                InsectAttr attr = new InsectAttr(r.color_index, r.pattern_index, (int)System.Enum.Parse(typeof(Shape), r.shape),
                    r.direction == -90 ? Direction.east : r.direction == 90 ? Direction.west : r.direction == 180 ? Direction.south : Direction.north,
                    r.rotation == 1 ? Rotation.clockwise : r.rotation == -1 ? Rotation.anticlockwise : Rotation.stationary);
                attr.insectIndex = r.insect_index;
                // Grid position is cast to int, so 2.0 gives 2.
                attr.x = (int)r.pos_index.x;
                attr.y = (int)r.pos_index.y;
                insectPresenter.InstantiateInsect(attr);
            }
            backgroundPresenter.OpenLeaves();
            // Set only after every insect exists and the leaves open. ReplayStepDue receives it
            // through questionReadyList.
            questionReadyList[k] = true;
        }
        
    }
}
