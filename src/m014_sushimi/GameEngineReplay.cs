/*
 * Replays a recorded game of the conveyor-belt dish game from a GameRecord, with no live input.
 * Init copies the record and builds three lists with one entry per recorded round, in stage order.
 * GameStart plays the opening and the 3-2-1 count, then sets gameStarted and starts the first
 * round. From then on Update calls ReplayActions each frame. ReplayActions, at the recorded times,
 * places and removes dishes, plays recorded taps and starts later rounds through QuestionSetup,
 * and finally hands over to ReplayEnd. ShowSushi and PlayInput share the belt lists of the sushi
 * presenter, and sushiDetailNum and beltSpeed carry their state from frame to frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PelraVio;

namespace m014_sushimi
{
  public class GameEngineReplay : GameEngineBase
  {
    private BackgroundViewPresenter backgroundPresenter;
    private ResultViewPresenter resultPresenter;
    private SushiViewPresenter sushiPresenter;
    private BeltViewPresenter beltPresenter;
    private GameDataModel dataModel;
    /// <summary>
    /// Set by the 3-2-1 callback in GameStart; until then ReplayActions does nothing.
    /// </summary>
    private bool gameStarted;
    /// <summary>
    /// Set once ReplayEnd is started, so it starts only once.
    /// </summary>
    private bool finishAllRecord;
    private GameRecord record;
    /// <summary>
    /// The three lists below run in parallel: entry i belongs to the i-th round of
    /// record.stageRecords flattened in order, the same order ReplayActions and QuestionSetup build
    /// with SelectMany.
    /// </summary>
    private List<float> questionStartTimeList;
    /// <summary>
    /// True once QuestionSetup has begun round i; the first false entry is the next round to start.
    /// </summary>
    private List<bool> questionStartedList;
    /// <summary>
    /// True once round i's first dishes are placed and its belts are cleared of the last round's
    /// dishes.
    /// </summary>
    private List<bool> questionReadyList;
    List<Vector2> finalStep = new List<Vector2>();

  /// <summary>
  /// Position in record.inputRecords of the next tap to play.
  /// </summary>
  private int inputDetailNum = 0;
  private int inputActionDetailNum = 0;
    /// <summary>
    /// Position in the current round's questionDetailRecords of the next dish to place;
    /// QuestionSetup resets it to 0 for each round.
    /// </summary>
    private int sushiDetailNum = 0;
    /// <summary>
    /// Speed given to each new dish, so dishes added during the fast start or after the belts stop
    /// match those already riding.
    /// </summary>
    private float beltSpeed = 0f;

    public GameEngineReplay() { }

    void Start()
    {
      gameStarted = false;
      finishAllRecord = false;


    }

    void Update()
    {
      // The base update runs first, then the replay step for this frame.
      base.Update();
      ReplayActions();
    }

    /// <summary>
    /// Each frame: the round's dishes that come and go on the belts by now; the next recorded tap
    /// once its round shows and its time has come; else the next round at its recorded start, once
    /// the one before it shows; else, with all played, the end. The game recorded its times on the
    /// scaled game clock.
    /// </summary>
    private void ReplayActions()
    {
      if (!gameStarted || finishAllRecord)
        return;
      float time = GameGM.instance.GetScaledGameTime();
      List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
      int next = questionStartedList.IndexOf(false);
      // The round on screen is the one before the first unstarted round, or the last round once
      // all have started; with rounds 0 and 1 started, next is 2 and shown is 1.
      int shown = (next < 0 ? questions.Count : next) - 1;
      // QuestionSetup marks a round started before it marks it ready, so during its setup shown
      // already points at the new round and no dishes are added to the belts being cleared.
      if (questionReadyList[shown])
        ShowSushi(questions[shown], time);
      GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
      // Stays -1 when every tap has been played; otherwise it is the flat index of the round the
      // tap belongs to.
      int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
      switch (ReplayStepDue(time, inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList))
      {
        case ReplayStep.Input:
          PlayInput(input, questions[inputQuestion]);
          // Only one tap plays per frame; a second tap due at the same time plays on the next
          // frame.
          inputDetailNum++;
          break;
        case ReplayStep.Question:
          StartCoroutine(QuestionSetup());
          break;
        case ReplayStep.End:
          finishAllRecord = true;
          StartCoroutine(ReplayEnd());
          break;
      }
    }

    /// <summary>
    /// The round's dishes as recorded: each one put on its belt behind the last dish there once
    /// its time has come, and taken off the belt where it rode off untapped (a dish still on the
    /// belt when the round ended has the round's end time).
    /// </summary>
    private void ShowSushi(GameQuestionRecord question, float time)
    {
      // The loop resumes at sushiDetailNum, so each recorded dish is placed once, and it stops at
      // the first dish whose start time has not come; this relies on the details being in
      // start-time order.
      for (; sushiDetailNum < question.questionDetailRecords.Count && question.questionDetailRecords[sushiDetailNum].start_time <= time; sushiDetailNum++)
      {
        GameQuestionDetailRecord detail = question.questionDetailRecords[sushiDetailNum];
        BeltView belt = beltPresenter.listOfUsingBelts[detail.belt_index.Value];
        List<SushiView> onBelt = sushiPresenter.allSushisInBelt[detail.belt_index.Value];
        Vector2 position = belt.startPos.GetComponent<RectTransform>().anchoredPosition;
        // A dish joins behind the last one on its belt, one displacement step along x, or at the
        // belt start when the belt is empty.
        if (onBelt.Count > 0)
        {
          position = onBelt[onBelt.Count - 1].GetComponent<RectTransform>().anchoredPosition;
          position.x += belt.displacement;
        }
        // The two-character type becomes its indexes: a letter counted from 'a' and a digit
        // counted from '1', so "b3" gives SushiAttr(1, 2).
        sushiPresenter.CreateSushi(int.Parse(detail.element_index), question.stage_index.Value, detail.belt_index.Value, new SushiAttr(detail.sushi_attr.type[0] - 'a', detail.sushi_attr.type[1] - '1'),
                                   position, belt.parentForSushi, belt.startPos.position, belt.endPos.position, belt.time);
        sushiPresenter.SpeedControl(beltSpeed);
      }
      // Iterates a copy, so dishes can be destroyed while the loop runs.
      foreach (SushiView sv in sushiPresenter.allSushisInBelt.SelectMany(b => b).ToList())
      {
        // The detail is looked up by the dish's sushiIndex, so that index must equal the dish's
        // position in questionDetailRecords.
        GameQuestionDetailRecord detail = question.questionDetailRecords[sv.sushiIndex];
        // Tapped dishes (is_correct set) are left to PlayInput. Dishes whose end time reaches the
        // round's end time stay until the next round clears them.
        if (detail.is_correct == null && detail.end_time <= time && !(detail.end_time >= question.end_time))
          sushiPresenter.DestroyOneSushi(sv, sv.beltNum);
      }
    }

    /// <summary>
    /// A recorded tap on a dish: a kind not taken yet flies to the dish, a kind taken again ends
    /// the round, with the feedback the game gave and the score it left.
    /// </summary>
    private void PlayInput(GameInputRecord input, GameQuestionRecord question)
    {
      // Finds the tapped dish by comparing its index as text with the recorded element; First
      // throws if no dish on the belts has that index.
      SushiView sv = sushiPresenter.allSushisInBelt.SelectMany(b => b).First(sushi => sushi.sushiIndex.ToString() == input.element);
      sv.clicked = true;
      // Counts the correct taps of this stage up to and including this one; with two earlier
      // correct taps and this one correct, combo is 3 and the sound gets 2.
      int combo = record.inputRecords.Take(inputDetailNum + 1).Count(i => i.stage_index == input.stage_index && i.is_correct == true);
      GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
      if (input.is_correct != true)
      {
        GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.incorrect);
        StartCoroutine(RoundEnd(sv, false, question));
        return;
      }
      GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, combo - 1);
      GameGM.instance.commonUI.hud.UpdateCurrentQuestion(combo);
      sv.transform.SetParent(backgroundPresenter.dishContainer.transform);
      // Only the first correct tap of a round lights up the dish when its sushi arrives.
      if (combo == 1)
      {
        sv.onSushiReachTheDish = new OnSushiReachTheDishEvent();
        sv.onSushiReachTheDish.AddListener(() => backgroundPresenter.ActiveDish(true));
      }
      sushiPresenter.MoveToDish(sv, backgroundPresenter.dish.transform.position, 0.5f);
      // A dish taken before the last one leaves its belt list, so later dishes queue behind the
      // dishes still on the belt. The last correct tap keeps its dish listed and ends the round.
      if (combo < dataModel.totalQuestion)
        sushiPresenter.allSushisInBelt[sv.beltNum].Remove(sv);
      else
        StartCoroutine(RoundEnd(sv, true, question));
    }

    /// <summary>
    /// The end of a round: the belts stop, then the result page shows the kinds taken (a kind taken
    /// twice on the wrong dish colour) until the next round starts.
    /// </summary>
    private IEnumerator RoundEnd(SushiView last, bool isCorrect, GameQuestionRecord question)
    {
      // beltSpeed 0 makes any dish ShowSushi still adds after the round ends stand still as well.
      beltSpeed = 0f;
      sushiPresenter.SpeedControl(0);
      last.SpeedSetup(0);
      if (!isCorrect)
        last.WrongAnim();
      // Takes every tap of this stage in the whole record, not only those played so far; each
      // tapped dish's type becomes the same indexes ShowSushi uses.
      List<GameInputRecord> taps = record.inputRecords.Where(i => i.stage_index == question.stage_index).ToList();
      List<SushiAttr> taken = taps.Select(i => question.questionDetailRecords[int.Parse(i.element)].sushi_attr.type).Select(type => new SushiAttr(type[0] - 'a', type[1] - '1')).ToList();
      yield return new WaitForSeconds(2f);
      if (isCorrect)
        StartCoroutine(backgroundPresenter.WinParticle());
      resultPresenter.RefreshScene();
      resultPresenter.SetAnswerText(dataModel.totalQuestion, taps.Count(i => i.is_correct == true));
      yield return StartCoroutine(resultPresenter.FadeInAnim());
      resultPresenter.CanSkip();
      if (!isCorrect)
        resultPresenter.WrongDishSetup(last);
      // The taken kinds appear one every 0.25 s. On a wrong round, a kind that matches the last
      // tapped dish is drawn on dish colour 2 with the incorrect sound; every other kind uses the
      // stage's colour.
      foreach (SushiView sv in sushiPresenter.ReturnSushi(taken))
      {
        bool repeated = !isCorrect && sv.attr.typeId == last.attr.typeId && sv.attr.numberId == last.attr.numberId;
        GameGM.instance.commonUI.PlaySFX(repeated ? GameCommonUI.CommonGameSoundType.incorrect : GameCommonUI.CommonGameSoundType.correct);
        resultPresenter.ShowSushi(sv, sushiPresenter.dishColor[repeated ? 2 : question.stage_index.Value]);
        yield return new WaitForSeconds(0.25f);
      }
    }

    /// <summary>
    /// At the recorded end of the game: the game timer stops, the recorded score, the end state.
    /// </summary>
    private IEnumerator ReplayEnd()
    {
      // Waits on the unscaled clock for the recorded end time, while the taps were timed on the
      // scaled clock.
      yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= record.end_time);
      GameGM.instance.StopGameTimer();
      GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
      resultPresenter.OffButton();
      // An active record ends with the result and end animations and the complete popup; otherwise
      // with the pause animation and the idle-overtime popup.
      if (record.active)
      {
        resultPresenter.ResultEndAnim();
        StartCoroutine(backgroundPresenter.ChangeBGColor(0));
        yield return new WaitForSeconds(1f);
        backgroundPresenter.PlayEndAnim();
      }
      else
      {
        backgroundPresenter.PlayPauseAnim();
        GameGM.instance.commonUI.hud.PlayHUDAnim("out");
      }
      yield return new WaitForSeconds(1f);
      resultPresenter.RefreshScene();
      sushiPresenter.DestroyAllSushi();
      GameGM.instance.commonUI.CallGameEndStatePopup(record.active ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
    }

    public IEnumerator Init(List<GameObject> background)
    {

      yield return StartCoroutine(base.Init());

      // The presenter shortcuts must be set before the presenters are initialised below.
      SetupShortCut();
      GameGM.instance.sharePresenter.Init();
      resultPresenter.Init();
      backgroundPresenter.Init(dataModel.beltCount, GameGM.instance.sharePresenter.dishColor);
      sushiPresenter.Init(dataModel.beltCount, GameGM.instance.sharePresenter.dishColor);
      beltPresenter.Init(dataModel.beltCount);
      if (!backgroundPresenter.GetCurrentBackground())
        backgroundPresenter.SetupBackground(background);
      // With no record on the model, record keeps whatever it held before.
      if (GameGM.instance.gameRecordModel.record != null)
        record = GameGM.instance.gameRecordModel.record;


      //初始化
      questionStartTimeList = new List<float>();
      // One entry per recorded round, so ReplayActions, ShowSushi and QuestionSetup index the
      // rounds by the same flat position.
      questionStartedList = new List<bool>();
      questionReadyList = new List<bool>();
      for (int i = 0; i < record.stageRecords.Count; i++)
      {
        foreach (var q in record.stageRecords[i].questionRecords)
        {
          questionStartTimeList.Add(q.start_time.Value);
          questionStartedList.Add(false);
          questionReadyList.Add(false);
        }
      }

      Debug.Log("Record = " + PelraVio.JsonHandler.Serialize<GameRecord>(record));
      // Clearing these listeners leaves taps on dishes and on the result page without effect, and
      // dishes leave only through ShowSushi.
      AssignViewEvents();
      SetupCommonUI();

      if (onEngineReady != null)
        onEngineReady.Invoke();


    }

    private void SetupShortCut()
    {
      backgroundPresenter = GameGM.instance.backgroundViewPresenter;
      resultPresenter = GameGM.instance.resultPresenter;
      sushiPresenter = GameGM.instance.sushiPresenter;
      beltPresenter = GameGM.instance.beltPresenter;
      dataModel = GameGM.instance.gameDataModel;
    }

    // No live input: a tap on a dish or on the result page answers nothing, and the dishes leave
    // the belts at their recorded times.
    private void AssignViewEvents()
    {
      sushiPresenter.onSushiClicked.RemoveAllListeners();
      sushiPresenter.onSushiReachEnd.RemoveAllListeners();
      resultPresenter.onScreenClicked.RemoveAllListeners();
    } 

    private void SetupCommonUI()
    {
      // The HUD starts at zero score and round 0; PlayInput later sets the recorded scores.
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

      // Both listeners are cleared before the common UI is set up.
      GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
      GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
      GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
    }

    public IEnumerator GameStart(bool startFromStart2 = false)
    {

      yield return StartCoroutine(base.GameStart());

      // The start2 path plays a shorter animation (0.5 s) and starts no background music.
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
      // The listener is replaced, not added to, so calling GameStart again does not stack
      // callbacks.
      GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
      GameGM.instance.commonUI.on321CountEnd.AddListener(delegate{
        GameGM.instance.StartGameTimer();
        // gameStarted is set before QuestionSetup runs; QuestionSetup marks round 0 started before
        // its first yield, so the first ReplayActions call already finds a shown round.
        gameStarted = true;
        backgroundPresenter.ParticlesActive(true);
        dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
        StartCoroutine(QuestionSetup(true));
      });
    }

    private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
    {
      // The popup's end event sets this flag; the coroutine waits for it and then pauses 0.5 s
      // more.
      bool showTargetEnd = false;
      GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
      GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate {
        showTargetEnd = true;
      });

      GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
      yield return new WaitUntil(() => showTargetEnd);
      yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Starts the next recorded round: the last round's result page and dishes cleared, the
    /// round's first dishes on the belts, the round's colours, the belts fast for a moment.
    /// </summary>
    private IEnumerator QuestionSetup(bool stageUpdate = false)
    {
      int k = questionStartedList.IndexOf(false);
      // Marking the round started first moves ReplayActions off the previous round before the old
      // dishes are destroyed.
      questionStartedList[k] = true;
      GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
      yield return StartCoroutine(base.QuestionSetup());
      resultPresenter.OffButton();
      sushiPresenter.DestroyAllSushi();
      GameGM.instance.commonUI.hud.UpdateCurrentQuestion(0);
      sushiDetailNum = 0;
      beltSpeed = 5f;
      // Clears the dish counter and speeds the belts to 5, then places every dish recorded at or
      // before the round's start time.
      ShowSushi(question, question.start_time.Value);
      questionReadyList[k] = true;
      // Only rounds of a later stage hide the dish, fade out the result page and switch colours.
      if (question.stage_index > 0)
      {
        backgroundPresenter.ActiveDish(false);
        resultPresenter.FadeOutAnim();
        backgroundPresenter.ColorSetup(question.stage_index.Value);
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(backgroundPresenter.ChangeBGColor(question.stage_index.Value));
      }
      // The belts run fast for 1.7 s, then settle at speed 1 for the rest of the round.
      yield return new WaitForSeconds(1.7f);
      beltSpeed = 1f;
      sushiPresenter.SpeedControl(beltSpeed);
    }
  }
}
