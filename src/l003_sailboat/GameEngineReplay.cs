using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using PelraVio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace l003_sailboat
{
    public class GameEngineReplay : GameEngineBase
    {
        List<Vector2> finalStep = new List<Vector2>();

        BackgroundViewPresenter backgroundPresenter;
        GameDataModel dataModel;

        bool gameStarted;
        bool finishAllRecord;
        GameRecord record;
        List<float> questionStartTimeList;
        List<bool> questionStartedList;
        List<bool> questionReadyList;

        int inputDetailNum;
        int inputActionDetailNum;

        // Start is called before the first frame update
        void Start()
        {
            gameStarted = false;
            finishAllRecord = false;
        }

        // Update is called once per frame
        void Update()
        {
            // Base per-frame logic runs before replayed actions for that frame.
            base.Update();
            ReplayActions();
        }

        void ReplayActions()
        {

        }

        public IEnumerator Init(List<GameObject> background)
        {
            // The base engine must finish its own setup before shortcuts are read, since
            // backgroundPresenter and dataModel come from GameGM.
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();

            // The background is only built when none is present, so a repeated Init keeps the
            // existing scenery.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);


            if (GameGM.instance.gameRecordModel.record != null)
                record = GameGM.instance.gameRecordModel.record;

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();

            // The three per-question lists are filled in the same order, one entry per question
            // across all stages, so index i refers to the same question in each list. If no record
            // was stored on GameGM, record is still null here.
            for (int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (var question in record.stageRecords[i].questionRecords)
                {
                    questionStartTimeList.Add((float)question.start_time);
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

            // Quick recap and pause button handlers are cleared so none from an earlier setup stay
            // attached.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());

            // The Start2 path skips the music and uses a shorter 0.5 second pause instead of 1
            // second before the target popup.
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
            // Listeners are cleared before adding, so a repeated GameStart does not start the
            // timer and question setup more than once per countdown.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                // The start time is taken when the countdown ends, after the opening animation and
                // target popup, not when GameStart was called.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
        {
            bool isTargetPopupEnd = false;
            // Clearing old listeners keeps a previous popup's handler from setting a stale flag or
            // running twice.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                isTargetPopupEnd = true;
            });

            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);

            yield return new WaitUntil(() => isTargetPopupEnd);
            // A short pause after the popup closes, before the caller moves on to the countdown.
            yield return new WaitForSeconds(0.5f);
        }

        IEnumerator QuestionSetup(bool stageUpdate = false)
        {

            yield return null;
        }
    }
}
