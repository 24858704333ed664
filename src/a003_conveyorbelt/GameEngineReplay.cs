using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace a003_conveyorbelt
{
    public class GameEngineReplay : GameEngineBase
    {
        [SerializeField] BackgroundViewPresenter backgroundPresenter;
        GameDataModel dataModel;

        bool gameStarted;
        bool finishAllRecord;

        GameRecord record;
        List<float> questionStartTimeList;
        List<bool> questionStartedList;
        List<bool> questionReadyList;

        int inputDetailNum;
        int inputActionDetailNum;
        List<Vector2> finalStep = new List<Vector2>();
        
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

        public IEnumerator Init(List<GameObject> background)
        {
            // The base engine's setup must finish before the record is read and the ready callback
            // fires.
            yield return StartCoroutine(base.Init());
            //custom init

            SetupShortCut();

            // If the model holds no record, the field keeps its previous value, and the loop below
            // dereferences it.
            if(GameGM.instance.gameRecordModel.record != null)
            {
                record = GameGM.instance.gameRecordModel.record;
            }

            // The three lists are rebuilt on every call and stay index-aligned: one entry per
            // question, stages in order, questions in order within each stage.
            questionStartTimeList = new List<float>();
            questionStartedList = new List<bool>();
            questionReadyList = new List<bool>();

            //Init question start time
            for(int i = 0; i < record.stageRecords.Count; i++)
            {
                foreach (GameQuestionRecord question in record.stageRecords[i].questionRecords)
                {
                    // start_time is nullable; a question record without a start time throws here.
                    questionStartTimeList.Add(question.start_time.Value);
                    questionStartedList.Add(false);
                    questionReadyList.Add(false);
                }
            }

            Debug.Log("Record = " + PelraVio.JsonHandler.Serialize<GameRecord>(record));
            SetupCommonUI();


            //End of Init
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

        //init commonUI gameobject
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

            // Listeners left from an earlier session are cleared so quick-recap drags and pause
            // clicks do not trigger stale handlers.
            GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();

            GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
        }

        
        public IEnumerator GameStart(bool startFromStart2 = false)
        {
            yield return StartCoroutine(base.GameStart());
            //custom gameStart
            if (startFromStart2)
            {
                // The second entry path skips the music and waits only half a second after the
                // alternate animation.
                backgroundPresenter.PlayStart2Anim();

                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
                backgroundPresenter.PlayStartAnim();

                // The one-second wait lets the intro animation play before the target popup covers
                // it.
                yield return new WaitForSeconds(1f);

            }
            yield return StartCoroutine(ShowTarget());

            GameGM.instance.commonUI.Show321();

            // Clearing first keeps repeated starts from stacking timer starts on the same
            // countdown event.
            GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
            GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
            {
                GameGM.instance.StartGameTimer();
                // The start time is taken when the countdown ends, after the timer starts, so
                // intro, target popup and countdown are not counted.
                dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
                StartCoroutine(QuestionSetup(true));
            });

        }

        IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type = GameCommonUI.TargetPopUpType.levelUpScoreTarget)
        {
            // The local flag is captured by the listener; the coroutine resumes only once the
            // popup reports it has closed.
            bool endBool = false;
            GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
            {
                endBool = true;
            });
            GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
            yield return new WaitUntil(() => endBool);

            // A short pause after the popup closes, before the caller shows the countdown.
            yield return new WaitForSeconds(0.5f);

        }

        IEnumerator QuestionSetup(bool stageUpdate = false)
        {
            
            yield return null;
        }

    }
}
