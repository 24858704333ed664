using DG.Tweening;
using Facebook.Unity;
using PelraVio;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace e002_ice
{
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

        // Update is called once per frame
        void Update()
        {
            base.Update();
            ReplayActions();
        }

        /// <summary>
        /// Replay player action
        /// </summary>
        private void ReplayActions()
        {
        }

        /// <summary>
        /// Init game engine
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();

            // An existing background is kept, so the passed list is only used the first time a
            // background is needed.
            if(!backgroundPresenter.GetCurrentBackground()) backgroundPresenter.SetupBackground(background);

            // When the record model has no record, the field keeps its previous value, so the loop
            // below reads whatever record this engine held before, or a null one on first use.
            if (GameGM.instance.gameRecordModel.record != null) record = GameGM.instance.gameRecordModel.record;

            // The three lists are rebuilt on every Init and stay index-aligned: entry n in each
            // belongs to the nth question across all stages, in stage order and then question
            // order.
            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord gameQuestionRecord in record.stageRecords[i].questionRecords)
                {
                    // start_time is nullable, and .Value throws if any recorded question has no
                    // start time, which aborts Init before onEngineReady fires.
                    questionStartTimeList.Add(gameQuestionRecord.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();

            if (this.onEngineReady != null)
                this.onEngineReady.Invoke();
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
            HUDDataClass hudDataClass = new HUDDataClass();
            hudDataClass.hudType = HUDTypeName.Type2;
            hudDataClass.hudIcon = dataModel.hudIcon;
            hudDataClass.totalQuestion = dataModel.totalQuestion;
            hudDataClass.currentQuestion = 0;
            hudDataClass.questionTimer = 0f;
            hudDataClass.currentScore = 0;
            hudDataClass.currentScoreBonus = 0;
            hudDataClass.firstStarScore = dataModel.oneStarScore;
            hudDataClass.secondStarScore = dataModel.twoStarScore;
            hudDataClass.thirdStarScore = dataModel.threeStarScore;
            hudDataClass.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseMenuDataClass = new PauseMenuDataClass();
            pauseMenuDataClass.chineseName = dataModel.gameChineseName;
            pauseMenuDataClass.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuDataClass.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // Listeners are cleared so handlers from an earlier session do not fire alongside this
            // one.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudDataClass, pauseMenuDataClass);
        }

        /// <summary>
        /// Start game and set up readygo
        /// </summary>
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());
            // The start2 path skips starting the BGM, so whatever music is already playing
            // continues.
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
            // Clearing before adding keeps a repeated GameStart from stacking callbacks that would
            // start the timer and question setup more than once.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                // The timer and gameStartTime are set only once the countdown ends, so the target
                // popup and countdown are excluded from game time.
                GameGM.instance.StartGameTimer();
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool targetEnd = false;
            // Listeners are reset before showing the popup so only this wait's flag is set when it
            // closes.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                targetEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => targetEnd);
            // Extra pause after the popup closes before the caller shows the countdown.
            yield return new WaitForSeconds(0.5f);
        }

        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }
    }
}
