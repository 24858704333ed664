using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PelraVio;
using UnityEngine.Events;

namespace m015_correctcolor {
    /// <summary>
    /// Replays a saved session: Init must finish before GameStart, since both rely on the presenter
    /// and data model fetched in SetupShortCut.
    /// </summary>
    public class GameEngineReplay : GameEngineBase {
        BackgroundViewPresenter backgroundPresenter;
        GameDataModel dataModel;
        bool gameStarted = false;
        bool finishAllRecord = false;
        GameRecord record = null;
        List<float> questionStartTimeList = null;
        List<bool> questionStartedList = null;
        List<bool> questionReadyList = null;
        int inputDetailNum = 0;
        int inputActionDetailNum = 0;
        List<UnityEngine.Vector2> finalStep = new List<UnityEngine.Vector2>();
        public GameEngineReplay() {}

        void Start(){
            gameStarted = false;
            finishAllRecord = false;
        }

        void Update() {
            base.Update();
            ReplayActions();
        }
        
        void ReplayActions()
        {
            
        }
        

        public IEnumerator Init(List<GameObject> background)
        {
            // The base setup runs to completion first, so anything it prepares is in place before
            // the shortcuts and background are touched.
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();
            // A background already on screen is kept; the passed list is used only when none is
            // set.
            if(!backgroundPresenter.GetCurrentBackground()) {
                backgroundPresenter.SetupBackground(background);
            }

            // With no saved record, record stays null and the loop below throws before
            // onEngineReady is raised.
            if(GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            // These three lists run in parallel: index n is the nth question across all stages, in
            // stage order. With two stages of 3 and 4 questions, index 3 is the first question of
            // the second stage.
            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();

            for(int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach(GameQuestionRecord r in record.stageRecords[i].questionRecords)
                {
                    // start_time is nullable; .Value throws if any question record lacks a start
                    // time.
                    questionStartTimeList.Add(r.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }


            

            Debug.Log("Record = " + JsonHandler.Serialize(record));
            SetupCommonUI();
            if(this.onEngineReady != null) this.onEngineReady.Invoke();
        }

        void SetupShortCut() {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        void AssignViewEvents() {}

        void SetupCommonUI() {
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

			PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();

            pauseMenuData.chineseName = dataModel.gameChineseName;

            pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // Clearing these listeners stops handlers from an earlier session firing again when
            // the UI is reused.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);    
        }

        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());
            // The second start animation waits 0.5s instead of 1s and does not restart the
            // background music.
            if(startFromStart2) {
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            } else {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1f);
            }
            
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

            GameGM.instance.commonUI.Show321();
            // Listeners are cleared before adding, so a repeated GameStart does not start the
            // timer or question setup twice.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(()=>{
                GameGM.instance.StartGameTimer();
                // The start time is taken on the same callback as the timer start, so both share
                // one reference point.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });
        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type) {
            bool targetPopupEnd = false;
            // The flag is local to each call, so a new popup never sees an earlier popup's
            // finished state.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(()=>{
                targetPopupEnd = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(()=>targetPopupEnd);
            // A short pause after the popup closes, before the countdown is shown.
            yield return new WaitForSeconds(0.5f);
        }

        IEnumerator QuestionSetup(bool stageUpdate = false) {
            yield return null;
        }

    }
}
