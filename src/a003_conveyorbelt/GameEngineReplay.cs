/*
 * Replays a recorded conveyor-belt game from its record, with no live input. Init reads the
 * record, lists each question's start time, sorts the questions that have an end time into
 * arrivals, and builds the recorded level. GameStart plays the intro, the target popup and the
 * 3-2-1 count; when the count ends, the timer starts and the first box is sent out. From then on,
 * each frame ReplayActions compares unscaled game time with recorded times to send out boxes,
 * replay bridge taps and play arrivals, and ReplayEnd shows the end state once all are played. The
 * three question lists share their index with questions, in stage-then-question order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace a003_conveyorbelt
{
    public class GameEngineReplay : GameEngineBase
    {
        /// <summary>
        /// Set in the inspector, but SetupShortCut replaces it with the game manager's presenter.
        /// </summary>
        [SerializeField] BackgroundViewPresenter backgroundPresenter;
        /// <summary>
        /// Shortcuts to the game manager's presenters and data model, filled by SetupShortCut at
        /// the start of Init.
        /// </summary>
        SharedGameViewPresenter sharePresenter;
        SwitchViewPresenter switchPresenter;
        EndPointViewPresenter endPointPresenter;
        LevelPrefabViewPresenter levelPrefabPresenter;
        BoxViewPresenter boxPresenter;
        GameDataModel dataModel;

        /// <summary>
        /// False until the 3-2-1 count ends, and ReplayActions does nothing before then.
        /// </summary>
        bool gameStarted;
        /// <summary>
        /// Set when the end begins, so ReplayEnd is started only once.
        /// </summary>
        bool finishAllRecord;

        GameRecord record;
        /// <summary>
        /// Parallel to questions: each box's recorded start time, whether it has been sent out, and
        /// whether it is on the belt so that its taps may play.
        /// </summary>
        List<float> questionStartTimeList;
        List<bool> questionStartedList;
        List<bool> questionReadyList;

        /// <summary>
        /// Index of the next input record to replay.
        /// </summary>
        int inputDetailNum;
        /// <summary>
        /// Which action_detail entry's time t gates a tap.
        /// </summary>
        int inputActionDetailNum;
        List<Vector2> finalStep = new List<Vector2>();
        // The boxes (one a question), and those that reached an entrance in the order they did.
        List<GameQuestionRecord> questions;
        List<GameQuestionRecord> arrivals;
        /// <summary>
        /// Count of arrivals played so far, also shown on the HUD as the current question.
        /// </summary>
        int arrivalNum;
        StartPointView startPoint;
        /// <summary>
        /// Set by the first express box, so the alarm and speed-up happen once.
        /// </summary>
        bool expressStarted;
        /// <summary>
        /// Speed last given to belts and boxes, so that each new box gets the current speed.
        /// </summary>
        float beltSpeed;
        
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
            base.Update();
            ReplayActions();
        }

        /// <summary>
        /// Each frame: the next recorded bridge tap once its box is out and its time has come; else
        /// the next box to reach its entrance at its recorded time; else the next box at its
        /// recorded start; else, with all played, the end.
        /// </summary>
        void ReplayActions()
        {
            if (!gameStarted || finishAllRecord)
            {
                return;
            }
            // Recorded times are compared with this clock directly.
            float time = GameGM.instance.GetUnscaledGameTime();
            // First box not yet sent out, or -1 when all have been.
            int next = questionStartedList.IndexOf(false);
            // A tap waits until its question's box is on the belt: a tap recorded at 3.2 for a box
            // that is set up at 3.5 plays at 3.5. The element field is the bridge's index, as
            // text.
            if (inputDetailNum < record.inputRecords.Count && questionReadyList[record.inputRecords[inputDetailNum].question_index.Value] && time >= record.inputRecords[inputDetailNum].action_detail[inputActionDetailNum].t)
            {
                switchPresenter.Switch(switchPresenter.listOfCurrentSwitch[int.Parse(record.inputRecords[inputDetailNum].element)]);
                inputDetailNum++;
                // At most one action per frame, with taps first, so two taps due together play on
                // consecutive frames.
                return;
            }
            if (arrivalNum < arrivals.Count && time >= arrivals[arrivalNum].end_time)
            {
                // arrivalNum is raised before the call, so the first arrival shows question 1 on
                // the HUD.
                BoxReached(arrivals[arrivalNum++]);
                return;
            }
            if (next >= 0)
            {
                // QuestionSetup marks the box as started before this frame ends, so it is not sent
                // out twice.
                if (time >= questionStartTimeList[next])
                {
                    StartCoroutine(QuestionSetup());
                }
            }
            else if (inputDetailNum == record.inputRecords.Count && arrivalNum == arrivals.Count)
            {
                finishAllRecord = true;
                StartCoroutine(ReplayEnd());
            }
        }

        /// <summary>
        /// A box at the entrance it reached, with the game's feedback for it as recorded; a right
        /// box counts a limited entrance down.
        /// </summary>
        void BoxReached(GameQuestionRecord question)
        {
            // Only the first detail record of a question is used.
            GameQuestionDetailRecord box = question.questionDetailRecords[0];
            BoxView bv = boxPresenter.listOfBoxes.Find(b => b.boxId == question.question_index);
            // The recorded answer is the index of the entrance the box went into.
            EndPointView epv = endPointPresenter.listOfCurrentEndPoint[box.player_ans.Value];
            if (box.is_correct == true && epv.limitExit)
            {
                epv.CountChange();
            }
            bv.DestroyAnim();
            // Right, right, wrong gives a combo of 1, 2, 0.
            dataModel.combo = box.is_correct == true ? dataModel.combo + 1 : 0;
            if (box.is_correct == true)
            {
                // The combo is passed less one, so the first right box in a row passes 0.
                GameGM.instance.commonUI.AnswerCorrect(bv.transform.position, Vector3.one, dataModel.combo - 1, true);
            }
            else
            {
                GameGM.instance.commonUI.AnswerWrong(bv.transform.position, Vector3.one, true);
            }
            // The score is the record's cumulative marks, not counted here.
            GameGM.instance.commonUI.hud.SetGameScore(question.marks_cumulative.Value);
            GameGM.instance.commonUI.hud.UpdateCurrentQuestion(arrivalNum);
        }

        IEnumerator ReplayEnd()
        {
            // Waits a second after the last action, then stops the belts and the timer.
            yield return new WaitForSeconds(1f);
            SpeedControl(0);
            GameGM.instance.StopGameTimer();
            GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
            // The state is complete only when active is true; false or null gives idleOvertime.
            GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
        }

        /// <summary>
        /// The recorded level's roads, with its entrances of the recorded kinds and limits.
        /// </summary>
        void SetupLevel()
        {
            levelPrefabPresenter.DestroyGameObject();
            // currentLevel is passed less one, so level 1 loads index 0.
            levelPrefabPresenter.Init(dataModel.currentLevel - 1, sharePresenter.origColor, sharePresenter.blinkColor);
            LevelPrefabView level = levelPrefabPresenter.currentLevelGameObject;
            startPoint = level.GetComponentInChildren<StartPointView>();
            endPointPresenter.Init(level.GetComponentsInChildren<EndPointView>(), sharePresenter.noUseColor);
            GameGM.instance.roadPresenter.Init(level.GetComponentsInChildren<NormalRoadView>());
            switchPresenter.Init(level.GetComponentsInChildren<SwitchView>());
            boxPresenter.Init(level.boxParent, sharePresenter.boxColors, sharePresenter.doubleBoxColors);
            // The belts stand still until the first box is sent out.
            SpeedControl(0);
            // Entrances take their kinds, colours and box counts from the first stage's details
            // only.
            endPointPresenter.AssignDetails(record.stageRecords[0].stageDetailRecords.ConvertAll(d =>
                new EndPointAttr(d.endpoint_index.Value, MakeBoxAttr(d.endpoint_attr.type, d.endpoint_attr.color_index1.Value, d.endpoint_attr.color_index2), d.endpoint_attr.box_count)));
        }

        BoxAttr MakeBoxAttr(string type, int color1, int? color2)
        {
            // With no second colour, both halves take boxColors[color1]; with color1 2 and color2
            // null, top and bottom are both boxColors[2].
            Color bottom = color2 == null ? sharePresenter.boxColors[color1] : sharePresenter.doubleBoxColors[color2.Value];
            // The type text must name a BoxType value, or Enum.Parse throws.
            return new BoxAttr((BoxType)System.Enum.Parse(typeof(BoxType), type), sharePresenter.boxColors[color1], bottom);
        }

        /// <summary>
        /// Keeps beltSpeed, the roads and the boxes at one speed.
        /// </summary>
        void SpeedControl(float speed)
        {
            beltSpeed = speed;
            GameGM.instance.roadPresenter.SpeedControl(speed);
            boxPresenter.SpeedControl(speed);
        }

        public IEnumerator Init(List<GameObject> background)
        {
            // SetupShortCut must run before anything below, which all goes through the presenters.
            yield return StartCoroutine(base.Init());
            //custom init

            SetupShortCut();

            if(GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();

            //Init question start time
            for(int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord question in record.stageRecords[i].questionRecords)
                {
                    questionStartTimeList.Add(question.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
            // Only boxes with an end time reached an entrance; OrderBy keeps the record's order
            // for equal times.
            arrivals = questions.Where(q => q.end_time != null).OrderBy(q => q.end_time).ToList();
            // The shared colours are set up before SetupLevel uses them.
            sharePresenter.Init();
            backgroundPresenter.ParticlesActive(false);
            SetupLevel();

            Debug.Log("Record = " + PelraVio.JsonHandler.Serialize<GameRecord>(record));
            AssignViewEvents();
            SetupCommonUI();


            //End of Init
            if (onEngineReady != null)
                onEngineReady.Invoke();
        }

        void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            sharePresenter = GameGM.instance.sharePresenter;
            switchPresenter = GameGM.instance.switchPresenter;
            endPointPresenter = GameGM.instance.endPointPresenter;
            levelPrefabPresenter = GameGM.instance.levelPrefabPresenter;
            boxPresenter = GameGM.instance.boxPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        // No live input: a tap on a bridge turns nothing, and the boxes' own arrivals answer
        // nothing (the record gives them).
        void AssignViewEvents()
        {
            switchPresenter.onSwitchClicked.RemoveAllListeners();
            boxPresenter.onBoxReachEnd.RemoveAllListeners();
        }

        //init commonUI gameobject
        void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;

            hudData.totalQuestion = dataModel.totalQuestion;

            // The HUD starts at zero, and BoxReached moves the score and question count on.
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

            // Clears listeners on quick recap drags and pause clicks before the UI is set up.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }

        
        /// <summary>
        /// startFromStart2 plays the second start animation with a shorter wait and no music.
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());
            //custom gameStart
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
            yield return StartCoroutine(ShowTarget());

            GameGM.instance.commonUI.Show321();

            // Clearing first keeps listeners from stacking if the game is started again.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                gameStarted = true;
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                // The first box is sent out with stageUpdate set, which turns on the particles and
                // sets the belt speed.
                StartCoroutine(QuestionSetup(true));
            });

        }

        /// <summary>
        /// Waits for the target popup's end event, then half a second more.
        /// </summary>
        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type = GameCommonUI.TargetPopUpType.levelUpScoreTarget)
        {
            bool endBool = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                endBool = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => endBool);

            yield return new WaitForSeconds(0.5f);

        }

        /// <summary>
        /// The next recorded box leaves the start point, of its recorded kind; at the stage's start
        /// the belts run, and the first express box sounds the alarm and speeds every belt up.
        /// </summary>
        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            // The first box not yet sent out; both callers run this only while one remains.
            int k = questionStartedList.IndexOf(false);
            questionStartedList[k] = true;
            BoxAttrRecord box = questions[k].questionDetailRecords[0].box_attr;
            if (stageUpdate)
            {
                backgroundPresenter.ParticlesActive(true);
                // At the stage's start, the belts take the normal goods speed.
                beltSpeed = dataModel.goodsSpeed;
            }
            if (box.is_express == true && !expressStarted)
            {
                expressStarted = true;
                backgroundPresenter.PlayExpress();
                GameGM.instance.commonUI.PlaySFX(backgroundPresenter.alert);
                beltSpeed = dataModel.expressGoodsSpeed;
            }
            // The box is created at the level's start point with its recorded id, kind and
            // colours.
            boxPresenter.CreateBox(box.box_index.Value, MakeBoxAttr(box.type, box.color_index1.Value, box.color_index2), startPoint);
            // The speed is applied after the box exists, so the new box moves at it too.
            SpeedControl(beltSpeed);
            levelPrefabPresenter.LightsBlink();
            // From here on, taps recorded for this question may play.
            questionReadyList[k] = true;
            // No yield comes before this line, so the whole setup happens in the frame that starts
            // it.
            yield break;
        }

    }
}
