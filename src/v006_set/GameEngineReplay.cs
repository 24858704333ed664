using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using PelraVio;

namespace v006_set
{
    public class GameEngineReplay : GameEngineBase
    {
        BackgroundViewPresenter backgroundPresenter;
        GameDataModel dataModel;


        bool gameStarted;

        bool finishAllRecord;
        GameRecord record;
        List<float> questionStartTimeList;
        List<bool> questionStartedList, questionReadyList;

        List<Vector2> finalStep = new List<Vector2>();

        int inputDetailNum;
        int inputActionDetailNum;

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

        #region Replay

        private void ReplayActions()
        {

        }
        #endregion

        #region Game Start and setup

        public IEnumerator Init(List<GameObject> background)
        {
            // Base setup must finish before SetupShortCut, which reads the shared presenter and
            // data model from GameGM.
            yield return StartCoroutine(base.Init());
            SetupShortCut();

            backgroundPresenter.Init();
            // An existing background is kept, so only the first Init builds one from the passed
            // objects.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);

            // If no record is stored, record keeps its earlier value, and the loop below reads it
            // without a null check.
            if (GameGM.instance.gameRecordModel.record != null)
                record = GameGM.instance.gameRecordModel.record;

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // The three lists are filled in step, one entry per question across all stages in
            // record order, so an index means the same question in each list.
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (var stage in record.stageRecords[i].questionRecords)
                {
                    // start_time is nullable; a question record without a start time throws here
                    // rather than being skipped.
                    questionStartTimeList.Add(stage.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();

            if (onEngineReady != null)
                onEngineReady.Invoke();
        }

        void SetupShortCut()
        {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        void AssignViewEvents()
        {
        }

        void SetupCommonUI()
        {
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

            PauseMenuDataClass pauseData = new PauseMenuDataClass();
            pauseData.chineseName = dataModel.gameChineseName;
            pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // Listeners are cleared before SetupCommonUI so handlers from an earlier session are
            // not left attached to the shared HUD.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The start2 path skips the music and uses a shorter 0.5 second wait instead of 1
            // second.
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
            // Clearing first keeps a repeated GameStart from queuing a second timer start and
            // question setup.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(delegate ()
            {
                // The game timer and the recorded start time are taken only when the countdown
                // ends, not when it begins.
                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool isTargetPopupEnd = false;
            // The flag is local to each call, so a stale listener from an earlier popup cannot end
            // this wait.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate ()
            {
                isTargetPopupEnd = true;
            });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);

            yield return new WaitUntil(() => isTargetPopupEnd);
            // After the popup closes there is a further half second before the countdown appears.
            yield return new WaitForSeconds(0.5f);
        }


        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }
        #endregion
    }
}
