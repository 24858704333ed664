using PelraVio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace m017_embroidery
{
    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;
        private GameDataModel dataModel;
        private bool gameStarted;
        private bool finishAllRecord;
        private GameRecord record;
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;

        private List<Vector2> finalStep = new List<Vector2>();


        private int inputDetailNum;
        private int inputActionDetailNum;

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

        public IEnumerator Init(List<GameObject> background)
        {
            // The base setup has to finish first, since the shortcuts and presenters below are
            // used right after it.
            yield return StartCoroutine(base.Init());
            SetupShortCut();

            backgroundPresenter.Init();
            // Don't reinitialize the background if it has been set
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            // Setup record
            if (GameGMBase<GameGM>.instance.gameRecordModel.record != null)
            {
                // If the recording model holds no record, the field keeps its earlier value, and
                // the loop below reads record.stageRecords, so it needs a record from this or an
                // earlier run.
                record = GameGMBase<GameGM>.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // The three lists are filled in the same order, stage by stage and then question by
            // question, so one index refers to the same question in all three. start_time.Value
            // throws if any recorded question has no start time.
            for (int s = 0; s < record.stageRecords.Count; s++)
            {
                foreach (var questionRecord in record.stageRecords[s].questionRecords)
                {
                    questionStartTimeList.Add(questionRecord.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();
            // Callers are told the engine is ready only after the question lists exist.
            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        private void SetupShortCut()
        {
            backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;

            dataModel = GameGMBase<GameGM>.instance.gameDataModel;
        }

        private void AssignViewEvents()
        {

        }

        private void SetupCommonUI()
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

            PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
            pauseMenuData.chineseName = dataModel.gameChineseName;
            pauseMenuData.quickRecapPrefab = GameGMBase<GameGM>.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGMBase<GameGM>.instance.tutorialDataModel.GetQuickRecapString();

            // Existing listeners are cleared before the UI is set up again, so a repeated setup
            // does not stack handlers from an earlier game.
            GameGMBase<GameGM>.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }



        public new IEnumerator GameStart(bool startFromStart2 = false)
        {
            // This hides the base GameStart instead of overriding it, so it only runs when the
            // caller's reference has this type.
            yield return StartCoroutine(base.GameStart());
            // The second start animation skips the background music call and waits a shorter 0.5
            // seconds instead of 1.0.
            if (startFromStart2)
            {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGMBase<GameGM>.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1.0f);
            }

            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGMBase<GameGM>.instance.commonUI.Show321();
            // The countdown's end event is cleared and bound again, so the timer starts only once
            // per call.
            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGMBase<GameGM>.instance.StartGameTimer();
                // The start time is taken from unscaled game time, so changes to the time scale do
                // not shift it.
                dataModel.gameStartTime = GameGMBase<GameGM>.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            // The wait ends only when onTargetPopupEnd fires. If the popup never closes, this
            // coroutine never finishes.
            bool closed = false;
            GameGMBase<GameGM>.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onTargetPopupEnd.AddListener(() => closed = true);
            GameGMBase<GameGM>.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => closed);
            yield return new WaitForSeconds(.5f);
        }

        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }
    }
}
