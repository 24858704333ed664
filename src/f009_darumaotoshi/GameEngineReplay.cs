using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelraVio;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    /// <summary>
    /// Replay counterpart of the game engine: rebuilds per-question timing from a saved GameRecord
    /// rather than reading live input.
    /// </summary>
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

        private int inputDetailNum;
        private int inputActionDetailNum;
        private List<Vector2> finalStep = new List<Vector2>();


        private void Start()
        {
            this.gameStarted = false;
            this.finishAllRecord = false;
        }

        private void Update()
        {
            base.Update();
            this.ReplayActions();
        }

        private void ReplayActions()
        {
        }

        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());

            this.SetupShortCut();

            this.backgroundPresenter.Init();

            // Only builds the background when none is active yet, so re-entering Init keeps the
            // existing one.
            if (!this.backgroundPresenter.GetCurrentBackground())
            {
                this.backgroundPresenter.SetupBackground(background);
            }

            if (GameGM.instance.gameRecordModel.record != null)
            {
                this.record = GameGM.instance.gameRecordModel.record;
            }

            this.questionStartTimeList = new List<float>();
            this.questionStartedList = new List<bool>() ;
            this.questionReadyList = new List<bool>();

            // Flattens every stage's questions into one index, so position k in all three lists
            // refers to the same question in stage-then-question order.
            for (var i = 0; i < this.record.stageRecords.Count; i++) {
                for (var j = 0; j < this.record.stageRecords[i].questionRecords.Count; j++) {
                    // start_time is read with .Value, so a question record whose start time was
                    // never set throws here.
                    this.questionStartTimeList.Add( this.record.stageRecords[i].questionRecords[j].start_time.Value);
                    this.questionStartedList.Add(false);
                    this.questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(this.record));
            this.SetupCommonUI();

            if (this.onEngineReady != null)
            {
                this.onEngineReady.Invoke();
            }
        }

        private void SetupShortCut()
        {
            this.backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            this.dataModel = GameGM.instance.gameDataModel;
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

            // Clears earlier quick-recap and pause handlers before the common UI is set up again,
            // so listeners from a previous session cannot pile up.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The second start path skips the BGM and uses a shorter 0.5 s wait instead of 1 s.
            if (startFromStart2)
            {
                this.backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(this.backgroundPresenter.bgm);

                this.backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }
            yield return StartCoroutine(this.ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();

            // The countdown event is shared, so old listeners are removed first; otherwise the
            // timer and question setup could start more than once.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => {
                GameGM.instance.StartGameTimer();

                // Taken with unscaled time so the recorded start stays correct while timeScale is
                // changed, for example during pause.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();

                this.StartCoroutine(this.QuestionSetup(true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool isEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            // Flag captured by the lambda; the coroutine waits on it until the popup reports that
            // it has closed.
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => {
                isEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(this.dataModel.targetScore, type);

            yield return new WaitUntil(() => isEnd);

            // Short pause after the popup closes, before the 3-2-1 countdown appears.
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }
    }
}
