using System.Collections;
using System.Collections.Generic;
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
        private GameDataModel dataModel;

        private bool gameStarted;
        private bool finishAllRecord;
        private GameRecord record;
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;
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

        private void ReplayActions()
        {

        }

        #endregion

        #region public functions
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Only overwrites record when the model holds one; otherwise the previous record is
            // kept, and the loop below needs a non-null record.
            if (GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }
            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // Flattens every stage's questions into one sequence, so index k in the three lists
            // refers to the same question in recorded order.
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord q in record.stageRecords[i].questionRecords)
                {
                    // start_time is nullable; .Value throws if a recorded question has no start
                    // time.
                    questionStartTimeList.Add(q.start_time.Value);
                    // Started and ready flags begin false and stay parallel to
                    // questionStartTimeList, one entry per question.
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }
            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();

            // Raised only after the record is loaded and the lists are built, so listeners can
            // rely on them.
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
            HUDDataClass hud = new HUDDataClass();
            hud.hudType = HUDTypeName.Type2;
            hud.hudIcon = dataModel.hudIcon;
            hud.totalQuestion = dataModel.totalQuestion;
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

        /// <summary>
        /// startFromStart2 skips starting the BGM and leaves the current track unchanged.
        /// </summary>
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

            // The countdown waits until the target popup has closed, plus the short delay in
            // ShowTarget.
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            // 321 count
            GameGM.instance.commonUI.Show321();
            // Cleared first so repeated GameStart calls register one handler and start the timer
            // once.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                // Stored in unscaled time, so it is not affected by Time.timeScale while the game
                // is paused.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();

                StartCoroutine(QuestionSetup(true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool flag = false;


            // The flag is captured by the lambda; clearing old listeners keeps an earlier popup
            // from releasing this wait.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                flag = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => flag);
            // Adds a half-second pause after the popup closes and before control returns.
            yield return new WaitForSeconds(0.5f);

        }

        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }

        #endregion public functions

    }

}
