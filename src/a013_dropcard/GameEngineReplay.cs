using PelraVio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace a013_dropcard
{
    public class GameEngineReplay : GameEngineBase
    {
        private List<Vector2> finalStep = new List<Vector2> {};

        private BackgroundViewPresenter backgroundPresenter;
        private GameDataModel dataModel;

        bool gameStarted;
        bool finishAllRecord;
        private GameRecord record;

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
            // A background set up earlier is kept; only an empty slot is filled from the passed
            // list.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);

            // When the record model holds no record, record stays as it was; if it was never set,
            // the loop below throws on record.stageRecords.
            if (GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // The three lists are filled in step: the question at index n across all stages, in
            // stage order, has its start time at index n and its flags at index n in the other two
            // lists.
            for(int i=0; i<record.stageRecords.Count; i++)
            {
                foreach(GameQuestionRecord r in record.stageRecords[i].questionRecords)
                {
                    // start_time is nullable; .Value throws if any recorded question lacks a start
                    // time, so every question record needs one.
                    questionStartTimeList.Add(r.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }
            
            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();

            // onEngineReady fires only after the record and lists are ready, so listeners can read
            // them.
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
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.currentQuestion = 0;
            hudData.questionTimer = 0f;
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

            // Listeners are cleared before the UI is set up so handlers left from an earlier
            // session do not fire during this replay.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // A restart plays only the second start animation and waits 0.5 s; a fresh start also
            // begins the BGM and waits 1 s for the longer intro.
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
            // Clearing first means the countdown end fires only this handler, even when GameStart
            // runs more than once.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() => {
                GameGM.instance.StartGameTimer();
                // The start time is taken from unscaled time when the countdown ends, so the wait
                // for the intro and target popup is not counted.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });

        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool isTargetPopupEnd = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            // The flag is captured by the lambda; the WaitUntil below polls it each frame until
            // the popup reports its end.
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => {
                isTargetPopupEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore,type);
            yield return new WaitUntil(() => isTargetPopupEnd);
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            yield return null;
        }
    }
}
