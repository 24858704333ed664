using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PelraVio;
using UnityEngine;

namespace a016_quickeye
{
    /// <summary>
    /// Replay driver for a recorded session: Init builds per-question lists from the saved record,
    /// GameStart plays the intro, target popup and 3-2-1 countdown.
    /// </summary>
    public class GameEngineReplay : GameEngineBase
    {
        private BackgroundViewPresenter backgroundPresenter;
        private GameDataModel dataModel;
        private bool gameStarted = false;
        private bool finishAllRecord;
        private List<Vector2> finalStep = new List<Vector2>();

        GameRecord record;
        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;
        private int inputDetailNum = 0;
        private int inputActionDetailNum = 0;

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
            SetupShortCut();
            backgroundPresenter.Init();
            // Keeps a background that is already present instead of building a second one from the
            // passed list.
            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            if (GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();

            // Flattens questions across all stages in order, so index k in the three lists is the
            // k-th question of the whole session; the lists always have equal length.
            for(int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (var qR in record.stageRecords[i].questionRecords)
                {
                    // start_time is nullable; Value throws if any recorded question has no start
                    // time. This loop also needs record set, which only happens when the model
                    // holds one.
                    questionStartTimeList.Add(qR.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();

            // Raised only after the record lists exist, so listeners can rely on them.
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
            var hudDataType2 = new HUDDataClass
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
            var pauseMenuData = new PauseMenuDataClass
            {
                chineseName = dataModel.gameChineseName,
                quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab,
                quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString()
            };

            // Clears listeners left by an earlier setup so a button does not fire handlers twice.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudDataType2, pauseMenuData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The Start2 path skips the BGM and uses a shorter 0.5 s wait instead of 1 s.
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
            // Listeners are cleared before adding, so repeated GameStart calls start the timer and
            // questions once per countdown, not once per call.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                // Unscaled time keeps the start stamp independent of Time.timeScale, e.g. while
                // paused.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool targetPopUpEnd = false;

            // Reset each time because targetPopUpEnd is local to this call; an old listener would
            // set a stale flag.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>  {
                targetPopUpEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => targetPopUpEnd);
            // Extra half-second pause after the popup closes before the countdown appears.
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }
    }
}
