using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PelraVio;

namespace m014_sushimi
{
  /// <summary>
  /// Replays a saved game record: builds per-question start times from the record, then runs intro,
  /// target popup and 3-2-1 countdown before starting the game timer.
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
    List<Vector2> finalStep = new List<Vector2>();

  private int inputDetailNum = 0;
  private int inputActionDetailNum = 0;

    public GameEngineReplay() { }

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

    private void ReplayActions()
    {
      

    }

    public IEnumerator Init(List<GameObject> background)
    {

      // Base initialisation must finish before the shortcuts are read, since SetupShortCut pulls
      // presenters and models from GameGM.instance.
      yield return StartCoroutine(base.Init());

      SetupShortCut();
      backgroundPresenter.Init(dataModel.beltCount, GameGM.instance.sharePresenter.dishColor);
      // The background is set up only when none is current, so a replay that re-enters Init keeps
      // the existing one.
      if (!backgroundPresenter.GetCurrentBackground())
        backgroundPresenter.SetupBackground(background);
      // If the model holds no record, the field keeps its previous value; when that is still null
      // the loop below throws.
      if (GameGM.instance.gameRecordModel.record != null)
        record = GameGM.instance.gameRecordModel.record;


      //初始化
      questionStartTimeList = new List<float>();
      questionStartedList = new List<bool>();
      questionReadyList = new List<bool>();
      // Flattens questions across all stages in recorded order, so index n in all three lists is
      // the same question; two stages with 3 and 2 questions give indices 0 to 4.
      for (int i = 0; i < record.stageRecords.Count; i++)
      {
        foreach (var q in record.stageRecords[i].questionRecords)
        {
          // start_time is nullable and .Value throws if any question was saved without one.
          questionStartTimeList.Add(q.start_time.Value);
          questionStartedList.Add(false);
          questionReadyList.Add(false);
        }
      }

      Debug.Log("Record = " + PelraVio.JsonHandler.Serialize<GameRecord>(record));
      SetupCommonUI();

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

      PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
      pauseMenuData.chineseName = dataModel.gameChineseName;
      pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
      pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();

      GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
      GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
      GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
    }

    public IEnumerator GameStart(bool startFromStart2 = false)
    {

      yield return StartCoroutine(base.GameStart());

      // The Start2 path skips the BGM and waits 0.5 s instead of 1 s.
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

      //start game
      GameGM.instance.commonUI.Show321();
      GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
      // The timer starts only when the countdown ends, so gameStartTime excludes intro, target
      // popup and countdown time; listeners are cleared first so a repeated GameStart does not
      // start the timer twice.
      GameGM.instance.commonUI.on321CountEnd.AddListener(delegate{
        GameGM.instance.StartGameTimer();
        dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
        StartCoroutine(QuestionSetup(true));
      });
    }

    private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
    {
      bool showTargetEnd = false;
      // Clearing listeners keeps a handler from an earlier popup from setting a flag that is no
      // longer awaited.
      GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
      GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate {
        showTargetEnd = true;
      });

      GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
      yield return new WaitUntil(() => showTargetEnd);
      // Extra pause after the popup closes, before the countdown shows.
      yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator QuestionSetup(bool stageUpdate = false)
    {
      yield return null;

    }
  }
}
