using System.Collections;
using System.Collections.Generic;
using PelraVio;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


namespace e012_otherhalf
{
    /// <summary>
    /// Replay engine: rebuilds the scene from a saved GameRecord and drives the start sequence,
    /// taking no live input.
    /// </summary>
    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;
        private GameDataModel dataModel;

        private bool gameStarted;
        private bool finishAllRecord;


        private List<Vector2> finalStep = new List<Vector2>();

        private GameRecord record;
        /// <summary>
        /// questionStartTimeList, questionStartedList and questionReadyList share one index per
        /// question, flattened across all stages in record order.
        /// </summary>
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;

        private int inputDetailNum;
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
            base.Update();

            ReplayActions();
        }

        void ReplayActions()
        {
        }


        /// <summary>
        /// Waits for the base engine to finish initialising before touching shortcuts, then raises
        /// onEngineReady only after the record lists are built.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            SetupShortCut();

            backgroundPresenter.Init();

            // The background is set up only when the presenter has none yet, so a background that
            // is already set is kept.
            bool isSetup = backgroundPresenter.GetCurrentBackground();

            if (!isSetup)
            {
                backgroundPresenter.SetupBackground(background);
            }

            // When the model holds no record, the field keeps its earlier value; if that is also
            // null, the loop below throws.
            if (GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord questionRecord in record.stageRecords[i].questionRecords)
                {
                    // start_time is narrowed to float so it can be compared with the game clock.
                    questionStartTimeList.Add((float)questionRecord.start_time);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();

            onEngineReady?.Invoke();
        }


        /// <summary>
        /// Must run before any use of backgroundPresenter or dataModel, which are null until here.
        /// </summary>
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

            PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
            pauseMenuData.chineseName = dataModel.gameChineseName;
            pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // Clearing these listeners leaves the quick recap drag and pause button with no
            // handlers during a replay.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }


        /// <summary>
        /// startFromStart2 skips the BGM and plays the shorter second start animation with a 0.5 s
        /// wait instead of 1.0 s.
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
                yield return new WaitForSeconds(1.0f);
            }

            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            GameGM.instance.commonUI.Show321();

            // Listeners are cleared first so a repeated GameStart does not start the timer and
            // question flow twice.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                // gameStartTime is stamped in unscaled time right after the timer starts, so
                // pausing does not shift it.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool targetPopUpEnded = false;
            // Any old popup listener is removed so the flag below is set only by this popup.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
                                                                  {
                                                                      targetPopUpEnded = true;
                                                                  });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => targetPopUpEnded);

            // An extra 0.5 s pause after the popup closes, before the countdown.
            yield return new WaitForSeconds(0.5f);
        }

        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }
    }
}
