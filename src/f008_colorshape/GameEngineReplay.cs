using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PelraVio;
using UnityEngine;

namespace f008_colorshape
{
    /// <summary>
    /// Replays a saved session: reads the stored record instead of live input, then drives the
    /// intro, target popup and countdown.
    /// </summary>
    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;

        private GameDataModel dataModel;
        private bool gameStarted;

        private GameRecord record;

        private List<float> questionStartTimeList;

        private List<bool> questionStartedList;
        private List<bool> questionReadyList;
        private bool finishAllRecord;

        private int inputDetailNum;
        private int inputActionDetailNum;

        List<Vector2> finalStep = new List<Vector2>();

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
            yield return StartCoroutine(base.Init());

            //shortcut
            SetupShortCut();
            backgroundPresenter.Init();
            // Reuses the current background if one is already set, and only builds from the passed
            // list when none exists.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);

            if (GameGM.instance.gameRecordModel.record != null)
                record = GameGM.instance.gameRecordModel.record;

            questionStartTimeList = new List<float>();

            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // Flattens all stages into one list in stage-then-question order, so index n in the
            // three lists refers to the same question across stages. If no record was stored,
            // record stays null and this loop throws.
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord questionRecord in record.stageRecords[i].questionRecords)
                {
                    // start_time is nullable; .Value throws if any recorded question has no start
                    // time.
                    questionStartTimeList.Add(questionRecord.start_time.Value);
                    // Started and ready flags start false for every question and run parallel to
                    // questionStartTimeList.
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();
            if (onEngineReady != null)
                onEngineReady.Invoke();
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
            //set common UI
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
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The Start2 path skips the BGM and waits 0.5s instead of 1.0s.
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

            //show start target
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            //show 321 count
            GameGM.instance.commonUI.Show321();
            // Clearing first keeps listeners from an earlier run from firing again, so the timer
            // starts only once per countdown.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(delegate
            {
                GameGM.instance.StartGameTimer();
                // Read just after the timer starts, so it uses the same unscaled clock as the
                // recorded start times.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool isPopupEnd = false;

            // Listeners are cleared before the popup shows so a stale handler cannot set a
            // previous run's flag.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate { isPopupEnd = true; });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            // Blocks until the popup reports it has ended; if onTargetPopupEnd never fires, this
            // coroutine never finishes.
            yield return new WaitUntil(() => isPopupEnd);

            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }
    }
}
