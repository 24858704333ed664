using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PelraVio;
using UnityEngine;

namespace v009_cantseeme
{
    //game状態を制御するclass
    public class GameEngineReplay : GameEngineBase {

        BackgroundViewPresenter backgroundPresenter;
        GameDataModel dataModel;
        
        private bool gameStarted = false;
        private bool finishAllRecord = false;
        private GameRecord record;
        private List<Vector2> finalStep = new List<Vector2>();

        private List<float> questionStartTimeList;
        private List<bool> questionStartedList;
        private List<bool> questionReadyList;
        private int inputDetailNum = 0;
        private int inputActionDetailNum = 0;

        #region 生命周期

        private void Start() {
            gameStarted = false;
            finishAllRecord = false;
        }

        private void Update() {
            base.Update();
            ReplayActions();
        }

        private void ReplayActions() {

        }

        public IEnumerator Init(List<GameObject> background) {
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();

            if(!backgroundPresenter.GetCurrentBackground()) {
                backgroundPresenter.SetupBackground(background);
            }

            if(GameGM.instance.gameRecordModel.record != null) {
                record = GameGM.instance.gameRecordModel.record;
            }

            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();
            // Every question in every stage gets one entry in each of the three lists, so a shared
            // index refers to the same question in all of them. Two stages of 3 and 4 questions
            // give 7 entries, indexes 0 to 6. This loop needs record to be set, either here or
            // earlier.
            for(int si = 0; si < record.stageRecords.Count; si++) {
            foreach(GameQuestionRecord k in record.stageRecords[si].questionRecords) {
                    // start_time is read with .Value, so a recorded question with no start time
                    // throws here and Init never reaches onEngineReady.
                    questionStartTimeList.Add(k.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + JsonHandler.Serialize<GameRecord>(record));
            SetupCommonUI();
            // Fires only after the record and the question lists are ready, so listeners can
            // replay from them.
            onEngineReady?.Invoke();
        }
        private void SetupShortCut() {
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            dataModel = GameGM.instance.gameDataModel;
        }

        private void AssignViewEvents() {

        }

        private void SetupCommonUI(){
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.Type2;
            hudData.hudIcon = dataModel.hudIcon;
            hudData.totalQuestion = dataModel.totalQuestion;
            hudData.currentQuestion = 0;
            hudData.questionTimer = 0.0f;
            hudData.currentScore = 0;
            hudData.currentScoreBonus = 0;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;
            hudData.maxScore = dataModel.maxScore;

            PauseMenuDataClass pMD = new PauseMenuDataClass();
            pMD.chineseName = dataModel.gameChineseName;
            pMD.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
            pMD.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

            // Clears old handlers before the common UI is set up again, so earlier games do not
            // stay attached and fire twice.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pMD);
        }

        public IEnumerator GameStart(bool startFromStart2 = false) {
            yield return StartCoroutine(base.GameStart());

            if(startFromStart2){
                backgroundPresenter.PlayStart2Anim();
                yield return new WaitForSeconds(0.5f);
            }
            else{
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();
                yield return new WaitForSeconds(1.0f);
            }
            yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
            GameGM.instance.commonUI.Show321();
            // Old countdown listeners are removed so that the timer starts only once per
            // GameStart.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(
                () => {
                    // The game timer starts only when the 3-2-1 countdown ends, not when GameStart
                    // returns. The intro, the target popup and the countdown therefore are not
                    // counted in game time.
                    GameGM.instance.StartGameTimer();
                    // Uses unscaled time, so the start mark does not follow Time.timeScale.
                    dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                    StartCoroutine(QuestionSetup(true));
                }
            );
        }

        private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type) {
            // Set by the popup-end event and polled by WaitUntil below. The coroutine waits until
            // the popup closes and then holds a further 0.5 s.
            bool targetScoreClosed = false;
            // Only this coroutine's flag may be set by the popup end, so earlier listeners are
            // removed first.
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener( () => {
                targetScoreClosed = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => targetScoreClosed);
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator QuestionSetup(bool stageUpdate = false) {
            yield return null;
        }

        #endregion
    }
}
