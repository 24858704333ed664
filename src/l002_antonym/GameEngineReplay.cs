using UnityEngine;
using UnityEngine.UI;
using PelraVio;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace l002_antonym {
    /// <summary>
    /// Replay engine: builds per-question start times from a saved GameRecord, then runs the intro,
    /// target popup and 3-2-1 countdown before starting the timer and question flow.
    /// </summary>
    public class GameEngineReplay : GameEngineBase {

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

        void Start() {
            gameStarted = false;
            finishAllRecord = false;
        }

        void Update() {
            base.Update();
            ReplayActions();
        }

        void ReplayActions() {
        }

        new public IEnumerator Init(List<GameObject> background) {
            yield return StartCoroutine(base.Init());

            // Must run before backgroundPresenter is used on the next line, since the shortcut
            // fields are only assigned here.
            SetupShortCut();
            backgroundPresenter.Init();

            if (backgroundPresenter.GetCurrentBackground() == null)
                backgroundPresenter.SetupBackground(background);

            // If the model holds no record, the previous value of record is kept; with none set,
            // the loop below fails on record.stageRecords.
            if (GameGM.instance.gameRecordModel.record != null)
                record = GameGM.instance.gameRecordModel.record;

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();

            // The three lists stay index-aligned: one entry per question, flattened in stage order
            // then question order. A record with two stages of three questions gives six entries
            // each.
            for (int i = 0; i < record.stageRecords.Count; i++) {
                foreach (GameQuestionRecord questionRecord in record.stageRecords[i].questionRecords) {
                    // start_time is read with .Value, so a question record without a start time
                    // throws here and Init never reaches onEngineReady.
                    questionStartTimeList.Add(questionRecord.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize<GameRecord>(record));
            SetupCommonUI();

            if (onEngineReady != null)
                onEngineReady.Invoke();
        }

        private void SetupShortCut() {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        void AssignViewEvents() {
        }

        void SetupCommonUI() {
            HUDDataClass dc = new HUDDataClass();
            dc.hudType = HUDTypeName.Type2;
            dc.hudIcon = dataModel.hudIcon;
            dc.totalQuestion = dataModel.totalQuestion;
            dc.currentQuestion = 0;
            dc.questionTimer = 0;
            dc.currentScore = 0;
            dc.currentScoreBonus = 0;
            dc.firstStarScore = dataModel.oneStarScore;
            dc.secondStarScore = dataModel.twoStarScore;
            dc.thirdStarScore = dataModel.threeStarScore;
            dc.maxScore = dataModel.maxScore;

            PauseMenuDataClass pauseDataClass = new PauseMenuDataClass();
            pauseDataClass.chineseName = dataModel.gameChineseName;
            pauseDataClass.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseDataClass.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // Clearing these drops earlier handlers so replay input does not reach them.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(dc, pauseDataClass);
        }

        new public IEnumerator GameStart(bool startFromStart2 = false) {
            yield return StartCoroutine(base.GameStart());

            // The start2 path skips the BGM call and uses a shorter 0.5 s wait instead of 1.0 s.
            if (startFromStart2) {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            } else {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();

                yield return new WaitForSeconds(1.0f);
            }

            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();
            // Listeners are cleared before adding so a repeated GameStart does not start the timer
            // and QuestionSetup more than once per countdown end.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => {
                GameGM.instance.StartGameTimer();
                // gameStartTime is taken after StartGameTimer so it marks the moment the countdown
                // finished.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type) {
            bool targetPopUpEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => {
                targetPopUpEnd = true;
            });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);

            // Blocks until the popup reports its end through the listener registered above; if
            // that event never fires, the caller waits forever.
            yield return new WaitUntil(() => targetPopUpEnd);
            yield return new WaitForSeconds(0.5f);
        }

        IEnumerator QuestionSetup(bool stageUpdate = false) {
            yield return null;
        }
    }
}
