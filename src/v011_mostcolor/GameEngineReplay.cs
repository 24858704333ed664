using DG.Tweening;
using PelraVio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCommonUI;

namespace v011_mostcolor
{
    /// <summary>
    /// Replays a saved session: loads the record, lists per-question start times, then runs the
    /// intro, target popup and countdown before the first question.
    /// </summary>
    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;
        private GameDataModel dataModel;
        private bool gameStarted;
        private bool finishAllRecord;
        private GameRecord record;
        private List<Vector2> finalStep = new List<Vector2>();
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;

        private int inputDetailNum;
        private int inputActionDetailNum;

        private void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update()
        {
            // Runs the base frame logic before the replay step each frame.
            base.Update();

            ReplayActions();
        }

        private void ReplayActions()
        {

        }

        #region Init

        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            backgroundPresenter.Init();
            // An existing background is kept, so the passed-in objects are only used when none is
            // set up yet.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // If the model holds no record, the field keeps its earlier value; when that is still
            // null, the loop below throws before onEngineReady is raised.
            if (GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // The three lists are parallel and share one index per question, counted across all
            // stages in stage order, so index n is the nth question of the whole recorded session.
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord question in record.stageRecords[i].questionRecords)
                {
                    questionStartTimeList.Add((float)question.start_time);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();

            onEngineReady?.Invoke();
        }

        private void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        private void AssignViewEvents()
        {

        }

        private void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass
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

            PauseMenuDataClass pauseData = new PauseMenuDataClass
            {
                chineseName = dataModel.gameChineseName,
                quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab,
                quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString()
            };

            // Both events are emptied before setup, so listeners from earlier use of the shared UI
            // are dropped here.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
        }

        #endregion Init

        #region Game Start

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The start2 path skips the BGM call and waits 0.5 seconds instead of 1.0.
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

            yield return StartCoroutine(ShowTarget(TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();
            // Listeners are cleared first so a repeated GameStart does not stack callbacks and
            // start the timer or the first question twice.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                // set up timer of the game
                GameGM.instance.StartGameTimer();

                // Taken right after the timer starts, so recorded question start times can be
                // measured from this point.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();

                // show first question
                StartCoroutine(QuestionSetup(stageUpdate: true));
            });
        }

        private IEnumerator ShowTarget(TargetPopUpType type)
        {
            bool triggered = false;
            // Clearing first keeps an earlier popup's listener from setting another call's flag.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => { triggered = true; });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => triggered);
            // Waits 0.5 seconds after the popup closes before the countdown appears.
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }

        #endregion Game Start
    }
}
