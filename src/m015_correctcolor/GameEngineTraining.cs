/*
 * Runs one training session of a bulb color-memory game. Each question drops bulbs of several
 * colors onto random grid cells, shows them for a memory period, turns them off, and then recolors
 * them using the answer color id; the player must then tap every answer bulb. Init takes
 * presenters and models from GameGM.instance and wires listeners, and GameStart plays the intro
 * and the 3-2-1 countdown. QuestionSetup, QuestionStart, the tap handler _AnswerCheck and
 * QuestionEnd then loop until the last question, after which _GameEnd saves results, waits for end
 * data from the app and builds the result view. Tap and menu handlers act only while their group
 * is in inputEnableList, and every tap, score and timing is written to the record model as it
 * happens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Newtonsoft.Json.Linq;

namespace m015_correctcolor
{
  public class GameEngineTraining : GameEngineBase
  {
    /// <summary>
    /// onRecordReady fires in _GameEnd once the end-state popup has shown, and _GameEnd then waits
    /// until onGameEndDataFromAppToGame delivers TrainingGameEndData through
    /// GameEndDataProcessDone.
    /// </summary>
    public OnRecordReadyEvent onRecordReady;
    public OnGameEndEvent onGameEnd;
    public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;

    /* Game End Flag */
    bool receivedGameEndDataFromApp;
    /// <summary>
    /// Set only by GameEndDataProcessDone. _GameEnd, SetupLineChart and PlayGameEndResultAnim read
    /// it only after receivedGameEndDataFromApp has turned true.
    /// </summary>
    TrainingGameEndData endData;
    /// <summary>
    /// Held so that the result-view button handlers can stop the running result animation with
    /// StopCoroutine.
    /// </summary>
    IEnumerator resultViewAnim;
    /// <summary>
    /// Groups whose input is currently accepted. EnableInput adds a group without making
    /// duplicates, DisableInput removes it, and CheckInputEnabled tests whether it is present.
    /// </summary>
    List<InputGroupType> inputEnableList;

    /* Event */
    public OnNextTrainingEvent onNextTraining;
    public OnContinueTrainingEvent onContinueTraining;

    /* ViewPresenter by Type */
    SharedGameViewPresenter sharedPresenter;
    BackgroundViewPresenter backgroundPresenter;
    GridViewPresenter gridPresenter;
    BulbViewPresenter bulbPresenter;
    RowViewPresenter rowPresenter;

    /* Record and Data */
    GameRecordModel recordModel;
    GameDataModel dataModel;

    /// <summary>
    /// Timer state for the helpers near the end of the class: questionEndTime is the scaled game
    /// time at which the question expires, and questionTimer is the remaining time clamped to [0,
    /// timeLimit].
    /// </summary>
    bool startQuestionTimer;
    float questionTimer;
    float questionEndTime, timeLimit;

    /// <summary>
    /// Slot k holds how many questions left in the stage use k+1 answer bulbs. DetermineAnsBulbNum
    /// spends one slot per question, so {2,1,0} allows two one-bulb questions and one two-bulb
    /// question.
    /// </summary>
    int[] bulbAnsNumArray;
    /// <summary>
    /// Number of answer bulbs in the current question (1 to 3). ansRemain counts down with each
    /// correct tap, and the question is finished when it reaches 0.
    /// </summary>
    int ansBulbNum;
    int ansRemain;
    int ansColorId;
    Color32 ansColor;
    /// <summary>
    /// QuestionEnd resets each streak when the opposite outcome happens. The streaks drive level up
    /// and down and the choice of particle effect.
    /// </summary>
    int consecutiveWin;
    int consecutiveLose;
    int highestConsecutiveWin;
    /// <summary>
    /// Sum over slots of count times bulbs per question, computed once per stage in
    /// SetupBulbAnswerInfo.
    /// </summary>
    int totalGameBulbs;
    int correctBulbsClicked;
    /// <summary>
    /// ansPosList holds the grid positions of this question's answer bulbs, and playerChoiceList
    /// holds the positions tapped, in tap order. QuestionEnd compares the two to mark each bulb as
    /// right, wrong or untouched.
    /// </summary>
    List<int> ansPosList;
    List<int> playerChoiceList;
    /// <summary>
    /// Points already won within the current question. On a wrong tap, ScoreCalculation subtracts
    /// this from the question maximum to find what is still added to the stage limit.
    /// </summary>
    int thisQuestionScore;

    /// <summary>
    /// lastRectTime is the time of the previous tap, or of the bulb drop for the first tap.
    /// reactionTime is the gap between that time and the current tap.
    /// </summary>
    float lastRectTime;
    float reactionTime;
    /// <summary>
    /// Id returned by CreateInputRecord for the latest tap. ScoreCalculation attaches marks to it,
    /// so the record must be created before scoring.
    /// </summary>
    int inputRecID;

    protected override void Start()
    {
        base.Start();

        startQuestionTimer = false;
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Drops every listener on this engine's own events when the component is destroyed.
    /// </summary>
    void OnDestroy()
    {
      onEngineReady.RemoveAllListeners();
      onRecordReady.RemoveAllListeners();
      onEngineRestart.RemoveAllListeners();
      onEngineExit.RemoveAllListeners();
      onGameEnd.RemoveAllListeners();
      onGameEndDataFromAppToGame.RemoveAllListeners();
      onNextTraining.RemoveAllListeners();
      onContinueTraining.RemoveAllListeners();
    }

    /********** Game Setup / Process / End **********/
    public IEnumerator Init(List<GameObject> background)
    {
        // The base setup must finish before anything here runs. The presenter and model fields
        // stay unset until SetupShortCut copies them from GameGM.instance.
        yield return StartCoroutine(base.Init());

        // Setup shortcut
        SetupShortCut();

        // These Init calls must follow SetupShortCut, because the presenter fields are null until
        // it assigns them.
        sharedPresenter.Init();
        gridPresenter.Init();
        bulbPresenter.Init();
        rowPresenter.Init();

        backgroundPresenter.Init();
        // A background is built from the passed list only when none is current, so a repeated Init
        // keeps the existing one.
        if (!backgroundPresenter.GetCurrentBackground())
            backgroundPresenter.SetupBackground(background);

        // Clears the end-of-game handshake so that a new session waits for fresh end data instead
        // of reusing the last result.
        receivedGameEndDataFromApp = false;
        endData = null;
        // A fresh list starts every input group as disabled. QuestionStart enables game and hud
        // input only after the bulbs are recolored.
        inputEnableList = new List<InputGroupType>();

        startQuestionTimer = false;
        questionTimer = questionEndTime = timeLimit = 0f;
        consecutiveWin = 0;
        consecutiveLose = 0;
        highestConsecutiveWin = 0;
        inputRecID = 0;
        lastRectTime = reactionTime = 0f;
        correctBulbsClicked = 0;

        // Assign Events
        AssignEvents();

        // Setup the information on the common UI
        SetupCommonUI();

        if (onEngineReady != null)
          onEngineReady.Invoke();
    }

    void SetupShortCut()
    {
      sharedPresenter = GameGM.instance.sharedViewPresenter;
      backgroundPresenter = GameGM.instance.backgroundViewPresenter;
      gridPresenter = GameGM.instance.gridViewPresenter;
      bulbPresenter = GameGM.instance.bulbViewPresenter;
      rowPresenter = GameGM.instance.rowViewPresenter;

      recordModel = GameGM.instance.gameRecordModel;
      dataModel = GameGM.instance.gameDataModel;
    }

    /// <summary>
    /// Each listener is removed before it is added, so calling Init again does not register a
    /// handler twice.
    /// </summary>
    void AssignEvents()
    {
        // Assign Event to bulbPresenter
        bulbPresenter.onAnsCheck.RemoveAllListeners();
        bulbPresenter.onAnsCheck.AddListener(AnswerCheck);

        bulbPresenter.onCheckWhichCorrectParticles.RemoveAllListeners();
        bulbPresenter.onCheckWhichCorrectParticles.AddListener(CheckWhichCorrectParticles);

        // Assign Input Event
        GameGM.instance.gameCanvasInput.onCanvasPointerDown.RemoveAllListeners();
        // Pointer-down events on both canvases are logged as invalid inputs and never count as
        // answers. Bulb taps reach AnswerCheck through bulbPresenter instead.
        GameGM.instance.gameCanvasInput.onCanvasPointerDown.AddListener(InvalidGameInputReceive);

        GameGM.instance.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
        GameGM.instance.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidUIInputReceive);

        onGameEndDataFromAppToGame.RemoveAllListeners();
        // GameEndDataProcessDone is the only code that sets receivedGameEndDataFromApp, and that
        // releases the wait in _GameEnd.
        onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
    }

    /// <summary>
    /// The HUD starts at question 0 with a score of 0 and takes its star thresholds and maximum
    /// from the data model. The pause data carries the quick-recap callbacks used later by the
    /// recap view.
    /// </summary>
    void SetupCommonUI()
    {
        // Setup HUD
        HUDDataClass hudData = new HUDDataClass();
        hudData.hudType = HUDTypeName.Type0;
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

        // Setup Quick Recap
        PauseMenuDataClass pauseData = new PauseMenuDataClass();
        pauseData.chineseName = dataModel.gameChineseName;
        pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
        pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
        pauseData.recapToMenuAction = QuickRecapBackToMenu;
        pauseData.recapToGameAction = QuickRecapBackToGame;

        // Add Quick Recap Event when drag
        GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
        GameGM.instance.commonUI.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);

        // Assign Pause Btn Event
        GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
        GameGM.instance.commonUI.onPauseBtnClick.AddListener(PauseGame);

        GameGM.instance.commonUI.SetupCommonUI(hudData, pauseData);

        // Mini Progress Bar
        GameGM.instance.commonUI.MiniTrainingProgressInit();
        // A click on the mini progress bar acts only while commonUI input is enabled, which
        // happens on the result view.
        GameGM.instance.commonUI.AddProgressBarEvent(OnClickMiniProgressBar);
    }

    /* Can override for different starting method (ex. with story-telling) */
    public IEnumerator GameStart(bool startFromStart2 = false)
    {
      // With startFromStart2 set, only the second start animation plays and the wait is 0.5 s.
      // Otherwise the BGM starts, the full start animation plays and the wait is 1 s.
      yield return StartCoroutine(base.GameStart());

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

      // If just start the game, show target popup
      if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
      {
        // For the training engine, the score target popup appears only when training progress is
        // 0. Any other engine takes the else branch and shows the level-up score target.
        if (dataModel.currentTrainingProgress.progress == 0)
          yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.scoreTarget));
      }
      else
        yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));

      GameGM.instance.commonUI.Show321();

      GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
      // When the countdown ends, the record is created, the game timer starts and the start time
      // is saved, all before QuestionSetup(true, true) begins the first stage and writes
      // start-stage data into the record.
      GameGM.instance.commonUI.on321CountEnd.AddListener(() => {

        // Setup record
        recordModel.CreateRecord(dataModel.gameScope, dataModel.tId, dataModel.tName, dataModel.currentLevel);

        // Start Count Time
        GameGM.instance.StartGameTimer();

        // Save Game Start Time
        dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
        recordModel.SaveStartGameTime(dataModel.gameStartTime);

        // Call GM to start calculate time
        GameGM.instance.GameStartEnd();

        // Both flags are true for the first question, so the stage is reset and level data is
        // loaded for startLevel.
        StartCoroutine(QuestionSetup(true, true));
      });
    }

    /// <summary>
    /// Waits on a local flag that the popup-end listener sets, then pauses 0.5 s before the
    /// countdown.
    /// </summary>
    IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
    {
      bool popupEnd = false;
      GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
      GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() => { popupEnd = true; });
      GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
      yield return new WaitUntil(() => popupEnd);

      yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// stageUpdate starts a new stage and rebuilds the answer-count budget. updateLevelData reloads
    /// parameters for stageLevel. QuestionEnd passes updateInLevelData, so level data is reloaded
    /// only when the level has just changed.
    /// </summary>
    IEnumerator QuestionSetup(bool updateLevelData, bool stageUpdate = false)
    {
        yield return StartCoroutine(base.QuestionSetup());

        // Start a new stage
        // Reset level data, bulb info array
        if (stageUpdate)
        {
          // Reset variables
          StageVarReset();

          // The answer-count budget is rebuilt once per stage and then spent one question at a
          // time.
          bulbAnsNumArray = SetupBulbAnswerInfo();

          // The level returns to startLevel here, and the updateLevelData step below loads that
          // level's parameters.
          dataModel.stageLevel = dataModel.startLevel; // Reset stage level

          recordModel.CreateStartStageData(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
        }

        // Update Level Data For current level
        if (updateLevelData)
          dataModel.UpdateStageLevelData(dataModel.stageLevel);

        // Reset variables
        QuestionVarReset();

        // Determine ans bulb num
        ansRemain = ansBulbNum = DetermineAnsBulbNum(ref bulbAnsNumArray);

        // Generate question
        QuestionGenerate();

        StartCoroutine(QuestionStart());
    }

    /// <summary>
    /// stageScoreLimit grows through CalculateMaxStageScore, so it must be zeroed at the start of
    /// each stage.
    /// </summary>
    void StageVarReset()
    {
        dataModel.stageScore = 0;
        dataModel.stageScoreLimit = 0;
    }

    /// <summary>
    /// The new lists mean ansPosList and playerChoiceList hold only this question's data.
    /// ansColorId stays -1 until SetBulbNumForColors picks a color, and ansRemain is overwritten
    /// right after this call by DetermineAnsBulbNum.
    /// </summary>
    void QuestionVarReset()
    {
      gridPresenter.Reset();
      bulbPresenter.Reset();

      ansRemain = -1;
      thisQuestionScore = 0;
      ansColorId = -1;
      ansColor = new Color32();
      ansPosList = new List<int>();
      playerChoiceList = new List<int>();

      lastRectTime = reactionTime = 0;
    }

    /// <summary>
    /// Timeline: bulbs drop, start data is recorded, bulbs stay visible for memoryTime seconds,
    /// they are lit off, then after waitingTime seconds they are recolored and input is enabled.
    /// Taps made before that point fail the game-input check in AnswerCheck.
    /// </summary>
    IEnumerator QuestionStart()
    {
        yield return StartCoroutine(base.QuestionStart());

        // Drop all bulbs
        bulbPresenter.DropAllActiveBulbs();

        // Last Rect Time
        lastRectTime = GameGM.instance.GetUnscaledGameTime();
        // lastRectTime is taken just above, at the drop, so the first tap's reactionTime includes
        // memoryTime and waitingTime.
        recordModel.CreateStartQuestionData(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());
        recordModel.SaveStartQuestionInfo(dataModel.currentStage, dataModel.currentQuestion, dataModel.stageLevel, ansColorId, ansRemain, ansPosList);
        // One start detail entry per active bulb, keyed by its grid position as a string and
        // holding its color and position ids.
        for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
        {
          BulbAttr attr = bulbPresenter.bulbActiveList[i].attr;
          BulbAttrRecord record = new BulbAttrRecord();
          record.color_index = attr.colorID;
          record.pos_index = attr.posID;
          recordModel.CreateStartQuestionDetailData(dataModel.currentStage, dataModel.currentQuestion, attr.posID + "", GameGM.instance.GetUnscaledGameTime(), record);
        }

        // Bulb Anim and Audio
        GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);

        yield return new WaitForSeconds(dataModel.memoryTime);

        // Light off all the active bulbs
        bulbPresenter.LightOffAllActiveBulbs();

        // After X time, visible the actual color for answer bulbs
        yield return new WaitForSeconds(dataModel.waitingTime);
        bulbPresenter.ChangeAllActiveBulbsColor(ansColorId);
        GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbQuestionStart);

        // Enable Input
        EnableInput(InputGroupType.game);
        EnableInput(InputGroupType.hud);
    }

    /***** Main Game *****/
    int[] SetupBulbAnswerInfo()
    {
      // Example: one=2, two=1, three=1 gives {2,1,1}, and totalGameBulbs = 2*1 + 1*2 + 1*3 = 7.
      int[] bulbInfo = new int[3];

      bulbInfo[0] = dataModel.oneBulbAnsNum;
      bulbInfo[1] = dataModel.twoBulbAnsNum;
      bulbInfo[2] = dataModel.threeBulbAnsNum;

      // Determine the total num of bulbs to be used in this game, for future check purpose
      totalGameBulbs = 0;
      for (int k = 0; k < bulbInfo.Length; k++)
        totalGameBulbs += bulbInfo[k] * (k + 1);
      // -----

      return bulbInfo;
    }

    // Determine the answer bulb num based on the condition dictated in background manager
    int DetermineAnsBulbNum(ref int[] bulbArray)
    {
        // Random.Range with int arguments excludes the maximum, so the index is 0 to 2. Empty
        // slots are redrawn. After 1000 draws it returns 1 without spending any slot, which is
        // what happens once the stage has more questions than its budget. Example: {0,1,2} with
        // index 2 drawn becomes {0,1,1} and returns 3.
        int loopCountTooMuch = 0;
        int ansIndex = -1;
        do
        {
            loopCountTooMuch++;
            ansIndex = UnityEngine.Random.Range(0, bulbArray.Length);
            if (loopCountTooMuch > 1000)
            {
                Debug.LogError("Loop too many times! Set to 1-bulb answer");
                return 1;
            }
        } while (bulbArray[ansIndex] == 0);

        // Reduce the chosen number in bulbArray
        bulbArray[ansIndex]--;

        return ansIndex + 1;
    }

    // Generate question based on data info in the dataModel
    void QuestionGenerate()
    {
        // Must run after ansBulbNum is set, because SetBulbNumForColors reads it. Colors are
        // chosen first, then counts are assigned (including which color is the answer), then bulbs
        // are placed on grids.
        List<int> colorToBeUsed = new List<int>();

        Dictionary<int, int> colorAndNumber = new Dictionary<int, int>();

        // Choose colors for "Distracting" bulbs (not include Ans Color)
        colorToBeUsed = ChooseColorFromPool();

        SetBulbNumForColors(ref colorAndNumber, colorToBeUsed);

        SetupBulbsAndGrids(colorAndNumber);
    }

    // Choose colors for "Distracting" bulbs (not include Ans Color)
    List<int> ChooseColorFromPool()
    {
        // Draws minColor distinct ids from 0 to colorPool-1 without replacement; for example,
        // colorPool 6 and minColor 3 give three different ids. SetBulbNumForColors later takes the
        // answer color from this list. minColor must not exceed colorPool, otherwise the draw
        // indexes an empty list.
        List<int> colorList = new List<int>();
        List<int> colorToBeUsed = new List<int>();

        // Create color list based on the color pool
        for (int i = 0; i < dataModel.colorPool; i++)
            colorList.Add(i);

        for (int j = 0; j < dataModel.minColor; j++)
        {
            int colorIndex = UnityEngine.Random.Range(0, colorList.Count);
            colorToBeUsed.Add(colorList[colorIndex]);
            colorList.RemoveAt(colorIndex);
        }

        return colorToBeUsed;
    }

    // Set bulb number for each color used
    void SetBulbNumForColors(ref Dictionary<int, int> _colorAndNum, List<int> colors)
    {
        // After the shuffle, the last color becomes the answer color with ansBulbNum bulbs, and
        // every other color starts with 1. Example: minColor 3, ansBulbNum 2, bulbNum 6,
        // maxSameColorBulb 3 gives currentBulbs 4 and a cap of 3*2+2 = 8, so 6-4 = 2 extra bulbs
        // go to non-answer colors.
        int currentBulbs = 0;

        // Shuffle the order of the colors
        colors.Shuffle();

        // Append Ans Color to the color list and color dictionary
        ansColorId = colors[colors.Count - 1];
        // The answer color value is the bot entry of the presenter's color array at ansColorId.
        ansColor = bulbPresenter.colorArray[ansColorId].bot;

        // Add all color to dictionary
        for (int i = 0; i < colors.Count; i++)
        {
            // Last Index Ans bulb number
            if (i == colors.Count - 1)
            {
                _colorAndNum.Add(colors[i], ansBulbNum);
                currentBulbs += ansBulbNum;
            }
            else // Other Colors at least 1 number
            {
                _colorAndNum.Add(colors[i], 1);
                currentBulbs++;
            }
        }
        // -----
        // Bulb Number Not Desired by Question
        // Determine bulb ratio for not ans colors
        if (ansBulbNum > dataModel.maxSameColorBulb)
            Debug.LogError("Ans Bulb Num > MaxSameColorBulb !");

        // Check for Bulb Number exceeding the constraints
        int maxBulbsInConstraint = dataModel.maxSameColorBulb * (dataModel.minColor - 1) + ansBulbNum;
        if (maxBulbsInConstraint < dataModel.bulbNum)
            Debug.LogError("Bulb Num exceeds the constraints!");

        // Clamping bulbNum to the cap keeps the extras within what the non-answer colors can hold.
        // A negative difference means the minimum already exceeds bulbNum, so no extras are added
        // and the question uses currentBulbs bulbs.
        int differenceOfBulbs = Mathf.Clamp(dataModel.bulbNum, 0, maxBulbsInConstraint)
                                - currentBulbs;

        if (differenceOfBulbs < 0)
            Debug.LogError("There was not enough bulbs to gen required ans bulbs! Auto increase the total bulb num to " + currentBulbs);
        else
        {
            for (int i = 0; i < differenceOfBulbs; i++)
            {
                // Rebuilt on each pass so that colors already at maxSameColorBulb, and the answer
                // color, are never chosen. Each pass adds one bulb to a random eligible color.
                Dictionary<int, int> tempList = new Dictionary<int, int>();

                foreach (int _key in _colorAndNum.Keys)
                {
                    if (_key != ansColorId && _colorAndNum[_key] < dataModel.maxSameColorBulb)
                        tempList.Add(_key, _colorAndNum[_key]);
                }

                _colorAndNum[tempList.Keys.ChooseRandomly()]++;
            }
        }
    }

    // Setup Bulbs, highlight the ans bulbs, and setup Grids
    void SetupBulbsAndGrids(Dictionary<int, int> _colorAndNum)
    {
        // Copies the grid list so that removing used grids leaves the presenter's list intact.
        // Each bulb takes a distinct random grid, so the grid count must be at least the total
        // number of bulbs.
        List<GridView> availableGrids = new List<GridView>(gridPresenter.gridTotalList);

        // Check the number of bulbs
        int numOfActiveBulbs = 0;
        foreach (int value in _colorAndNum.Values)
            numOfActiveBulbs += value;

        // Setup the bulbs and the grid
        for (int i = 0; i < numOfActiveBulbs; i++)
        {
            // Activate Grids and remove the grid from the list
            int gridIndex = UnityEngine.Random.Range(0, availableGrids.Count);
            gridPresenter.AddViewToActiveList(availableGrids[gridIndex]);
            availableGrids.RemoveAt(gridIndex);

            // Determine Bulb Color
            bool isAnsBulb;
            // Colors are drawn uniformly among those with bulbs left. Each color is removed from
            // the dictionary at 0, so the final counts match the dictionary exactly. The caller's
            // dictionary is emptied by this loop.
            int targetBulbColor = _colorAndNum.Keys.ChooseRandomly();

            _colorAndNum[targetBulbColor]--;
            // If the target bulb color bulb num reach 0, remove it
            if (_colorAndNum[targetBulbColor] <= 0)
                _colorAndNum.Remove(targetBulbColor);

            if (targetBulbColor == ansColorId)
                isAnsBulb = true;
            else
                isAnsBulb = false;

            // Set up the bulb attribute and activate the bulb
            BulbAttr bulbAttr = new BulbAttr();

            bulbAttr.posID = gridPresenter.gridActiveList[i].gridId;
            bulbAttr.colorID = targetBulbColor;
            bulbPresenter.SetupBulb(bulbAttr, isAnsBulb);
        }

        // Setup Bulb Attributes
        List<BulbAttr> attrList = new List<BulbAttr>();
        for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
          attrList.Add(bulbPresenter.bulbActiveList[i].attr);

        // Setup Ans Bulb Attributes
        for (int i = 0; i < bulbPresenter.bulbAnsList.Count; i++)
          ansPosList.Add(bulbPresenter.bulbAnsList[i].attr.posID);
    }

    /********** Bulb Answer Logic **********/
    void CheckWhichCorrectParticles(BulbView _view)
    {
      // consecutiveWin counts fully correct questions in a row. After two, taps in the next
      // question get the true particle variant.
      if (consecutiveWin > 1)
        _view.CorrectParticles(true);
      else
        _view.CorrectParticles(false);
    }

    /// <summary>
    /// Taps count only while game input is enabled, which QuestionStart sets after recoloring and
    /// which a wrong or final tap clears.
    /// </summary>
    void AnswerCheck(BulbView _view, PointerEventData _data)
    {
        if (CheckInputEnabled(InputGroupType.game))
          StartCoroutine(_AnswerCheck(_view, _data));
    }

    /// <summary>
    /// The input record is created before ScoreCalculation so that inputRecID points at this tap. A
    /// correct tap that is not the last scores the base amount. The last correct tap disables
    /// input, counts the question correct and adds the bonus. Any wrong tap ends the question at
    /// once.
    /// </summary>
    IEnumerator _AnswerCheck(BulbView view, PointerEventData data)
    {
        yield return StartCoroutine(base.CheckAnswer());

        // View Bulb Answered, so that no longer can be pressed
        view.BulbAnswered(true);

        // Record player choice
        playerChoiceList.Add(view.attr.posID);

        // Calculate reaction time
        reactionTime = GameGM.instance.GetUnscaledGameTime() - lastRectTime;
        lastRectTime = GameGM.instance.GetUnscaledGameTime();

        // Answer Check
        inputRecID = recordModel.CreateInputRecord(dataModel.currentStage,
                                   dataModel.currentQuestion,
                                   GameGM.instance.GetUnscaledGameTime(),
                                   reactionTime,
                                   view.attr.posID + "",
                                   GameGM.instance.GetUnscaledGameTime(),
                                   Camera.main.ScreenToWorldPoint(data.position));

        // Membership is tested by view reference in the presenter's answer list.
        if (bulbPresenter.bulbAnsList.Contains(view))
        {
            // View Correct Anim
            view.MoreAnsOn();

            ansRemain--;
            correctBulbsClicked++;

            // If no more ans bulb remain, question is done
            if (ansRemain > 0)
            {
                ScoreCalculation(true, view.attr);
                GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, 0);
            }
            // Get the last Ans bulb
            else
            {
                DisableInput(InputGroupType.game);
                DisableInput(InputGroupType.hud);

                dataModel.correctQuestion++;

                ScoreCalculation(true, view.attr, true);
                GameGM.instance.commonUI.AnswerCorrect(0, true);

                StartCoroutine(QuestionEnd(true));
            }
        }
        else
        {
            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.hud);

            ScoreCalculation(false, view.attr);

            // Plays Wrong Anim
            GameGM.instance.commonUI.AnswerWrong(view.transform.position, Vector3.one, true);
            view.IncorrectAnim();

            StartCoroutine(QuestionEnd(false, view));
        }
    }

    void TimesUp()
    {

    }

    /// <summary>
    /// wrongChoice is set only for a wrong tap and is animated away first. On a correct answer, the
    /// answer bulbs animate first and the rest follow after 0.5 s waits.
    /// </summary>
    IEnumerator QuestionEnd(bool isCorrect, BulbView wrongChoice = null)
    {
        yield return StartCoroutine(base.QuestionEnd());

        bool gameEnd = false;
        bool updateInLevelData = false;

        // currentQuestion is zero-based, so the HUD receives the number of questions finished, for
        // example 1 after the first.
        GameGM.instance.commonUI.hud.UpdateCurrentQuestion(dataModel.currentQuestion + 1);

        // If Wrong
        if (!isCorrect && wrongChoice != null)
        {
            // Record Consecutive win/lose
            consecutiveWin = 0;
            consecutiveLose++;

            // Add Wait between element dropping
            // Wrong bulb moves up first
            wrongChoice.MoveUpBulb();

            yield return new WaitForSeconds(0.5f);
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);

            yield return new WaitForSeconds(0.5f);

            // Then, rest of the bulbs
            for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
            {
                // Check for the bulb is not the wrong bulb
                if (bulbPresenter.bulbActiveList[i] != wrongChoice)
                    bulbPresenter.bulbActiveList[i].MoveUpBulb();
            }
            yield return new WaitForSeconds(0.5f);
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);
        }
        else if (isCorrect) // If Correct
        {
            // Record Consecutive win/lose
            consecutiveWin++;
            consecutiveLose = 0;
            if (consecutiveWin > highestConsecutiveWin)
                highestConsecutiveWin = consecutiveWin;

            // Add Wait between element dropping
            // Correct Bulbs move up
            for (int i = 0; i < bulbPresenter.bulbAnsList.Count; i++)
              bulbPresenter.bulbAnsList[i].CorrectAnim();

            yield return new WaitForSeconds(0.5f);

            for (int i = 0; i < bulbPresenter.bulbAnsList.Count; i++)
              bulbPresenter.bulbAnsList[i].MoveUpBulb();

            yield return new WaitForSeconds(0.5f);
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);

            yield return new WaitForSeconds(0.5f);

            // Then, rest of the bulbs
            for (int i = 0; i < bulbPresenter.bulbActiveList.Count; i++)
            {
                // Check for the bulb is not an answer bulb
                if (!bulbPresenter.bulbAnsList.Contains(bulbPresenter.bulbActiveList[i]))
                    bulbPresenter.bulbActiveList[i].MoveUpBulb();
            }
            yield return new WaitForSeconds(0.5f);
            GameGM.instance.commonUI.PlaySFX(bulbPresenter.bulbInOut);
        }

        // Check if Level changes, else, just continue the game
        if (consecutiveWin > 0 && consecutiveWin % dataModel.correctToLevelUp == 0)
        {
          // Plus Level
          dataModel.stageLevel = Mathf.Clamp(dataModel.stageLevel + 1, dataModel.minLevel, dataModel.maxLevel);
          // Example: correctToLevelUp 3 raises the level at streaks of 3, 6, 9, always clamped to
          // [minLevel, maxLevel]. Each outcome zeroes the other streak, so only one branch can
          // fire. Both divisors must be nonzero.
          updateInLevelData = true;
        }
        // Check if Level changes, else, just continue the game
        else if (consecutiveLose > 0 && consecutiveLose % dataModel.wrongToLevelDown == 0)
        {
          // Reduce Level
          dataModel.stageLevel = Mathf.Clamp(dataModel.stageLevel - 1, dataModel.minLevel, dataModel.maxLevel);
          updateInLevelData = true;
        }
        else
          updateInLevelData = false;

        // Clear all active bulbs after X time
        yield return new WaitForSeconds(1.5f);

        // Each bulb's end detail is true for a tapped answer bulb, false for a tapped non-answer
        // bulb and null for an untouched one. This runs before SceneClear resets the presenter's
        // bulbs.
        foreach (BulbView _view in bulbPresenter.bulbActiveList)
        {
          bool? isCorrectOption;

          if (playerChoiceList.Contains(_view.attr.posID))
          {
            if (ansPosList.Contains(_view.attr.posID))
              isCorrectOption = true;
            else
              isCorrectOption = false;
          }
          else
            isCorrectOption = null;

          recordModel.CreateEndQuestionDetailData(dataModel.currentStage, dataModel.currentQuestion, _view.attr.posID + "", GameGM.instance.GetUnscaledGameTime(), isCorrectOption);
        }

        recordModel.SaveEndQuestionInfo(dataModel.currentStage, dataModel.currentQuestion, isCorrect, playerChoiceList);
        recordModel.CreateEndQuestionRecord(dataModel.currentStage, dataModel.currentQuestion, GameGM.instance.GetUnscaledGameTime());

        SceneClear();

        // Check if it's the stage end or game end
        // Check if it's the last question, Update score / clear unused bulbs
        if (dataModel.currentQuestion < dataModel.totalQuestion - 1)
        {
          // Example: with totalQuestion 10, questions 0 to 8 advance and question 9 ends the game.
          gameEnd = false;

          dataModel.currentQuestion++;
        }
        else
          gameEnd = true;

        //  Start new question or end the stage
        if (!gameEnd)
            StartCoroutine(QuestionSetup(updateInLevelData));
        else
        {
            // The stage end is recorded before GameEnd stops this behaviour's coroutines.
            recordModel.CreateEndStageRecord(dataModel.currentStage, GameGM.instance.GetUnscaledGameTime());
            GameEnd(GameCommonUI.GameEndState.complete);
        }
    }

    void SceneClear()
    {
        bulbPresenter.Reset();
    }

    /***** Game END *****/
    public void IdleCheckerForcedFinish()
    {
      // An idle end marks the saved result as inactive in _GameEnd.
      GameEnd(GameCommonUI.GameEndState.idleOvertime);
    }

    void GameEnd(GameCommonUI.GameEndState state)
    {
      // StopAllCoroutines halts any question flow still running on this behaviour, so a forced end
      // is not followed by another QuestionSetup.
      StopAllCoroutines();

      StartCoroutine(_GameEnd(state));
    }
    /// <summary>
    /// Level rule: a score at or above twoStarScore moves up one level, and a score below
    /// oneStarScore moves down one, both clamped to 1 to 30. For example, level 30 with two stars
    /// stays at 30.
    /// </summary>
    IEnumerator _GameEnd(GameCommonUI.GameEndState state)
    {
      bool gameEndStateShown = false;
      bool gameEndStateClosed = false;

      // Check Level Inc / Dec / Keep
      int startLevel = dataModel.currentLevel;
      int endLevel = startLevel;

      // Stop Timer
      GameGM.instance.StopGameTimer();

      // Determine End Level
      if      (dataModel.currentScore >= dataModel.twoStarScore)
        endLevel = Mathf.Clamp(startLevel + 1, 1, 30);
      else if (dataModel.currentScore < dataModel.oneStarScore)
        endLevel = Mathf.Clamp(startLevel - 1, 1, 30);
      else
        endLevel = startLevel;

      int starNum = DetermineStarNum(dataModel.currentScore);

      /* Game Data Record */
      bool activeRecord;
      // States idleOvertime and none save the result with activeRecord false, and every other
      // state saves it as true.
      if (state == GameCommonUI.GameEndState.idleOvertime || state == GameCommonUI.GameEndState.none)
        activeRecord = false;
      else
        activeRecord = true;

      recordModel.SaveEndGameResult(starNum, activeRecord, endLevel);

      // Save Game End Time
      dataModel.gameEndTime = GameGM.instance.GetUnscaledGameTime();
      recordModel.SaveEndGameTime(dataModel.gameEndTime, GameGM.instance.GetScaledGameTime());

      float totalGameTime = GameGM.instance.GetScaledGameTime();

      // Update dataModel, Training accuracy is equal to total accuracy
      dataModel.stats[0].value = "" + dataModel.correctQuestion;
      dataModel.stats[1].value = "" + highestConsecutiveWin;
      dataModel.stats[2].value = ((float)dataModel.correctQuestion / (float)dataModel.totalQuestion * 100).ToString("F0");

      // Get Data output interface
      recordModel.SaveStats(dataModel.stats);

      // End Anim start
      backgroundPresenter.PlayEndAnim();

      yield return new WaitForSeconds(1f);

      if (onGameEnd != null)
        onGameEnd.Invoke();

      GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.RemoveAllListeners();
      GameGM.instance.commonUI.onGameEndStatePopUpFinishShow.AddListener(() => {

        gameEndStateShown = true;
      });

      GameGM.instance.commonUI.CallGameEndStatePopup(state);

      // Order of the handshake: the popup finishes showing, onRecordReady fires, the engine waits
      // for the app's end data, the popup closes, and only then is endData read.
      yield return new WaitUntil(() => gameEndStateShown);

      // DELAY, Wait for API RecordData completed
      if (onRecordReady != null)
        onRecordReady.Invoke();

      yield return new WaitUntil(() => receivedGameEndDataFromApp);

      // Call End Anim
      GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.RemoveAllListeners();
      GameGM.instance.commonUI.onGameEndStatePopUpFinishClose.AddListener(() => {

        gameEndStateClosed = true;
      });

      GameGM.instance.commonUI.CloseGameEndStatePopup();

      yield return new WaitUntil(() => gameEndStateClosed);

      /* Result Menu Set Up */
      // Data
      ResultMenuDataClass data = new ResultMenuDataClass();

      data.nameSpace = dataModel.tName;
      data.engineType = GameController.GameEngine.training;
      data.startProgress = endData.startProgress;
      data.endProgress = endData.endProgress;

      data.chineseName = dataModel.gameChineseName;

      data.startLevel = startLevel;
      data.endLevel = endLevel;

      data.targetScore = "" + dataModel.targetScore;
      data.score = "" + dataModel.currentScore;

      // Check is New Highest Score
      if (dataModel.currentScore > dataModel.highestSelfScore)
        data.isNewHighScore = true;
      else
        data.isNewHighScore = false;

      // Check Scope Color
      Color tempColor = new Color();
      // The scope color comes from an HTML color code looked up by gameScope.
      ColorUtility.TryParseHtmlString(GameGM.instance.commonUI.scopeColorCode[dataModel.gameScope], out tempColor);
      data.scopeColor = tempColor;

      string[] statTitle = new string[3];
      string[] statContent = new string[3];
      statTitle[0] = dataModel.stats[0].type;
      statTitle[1] = dataModel.stats[1].type;
      statTitle[2] = dataModel.stats[2].type;
      // The first stat is shown as correct/total plus unit, such as "7/10", rather than its stored
      // value.
      statContent[0] = dataModel.correctQuestion + "/" + dataModel.totalQuestion + dataModel.stats[0].unit;
      statContent[1] = dataModel.stats[1].value + dataModel.stats[1].unit;
      statContent[2] = dataModel.stats[2].value + dataModel.stats[2].unit;

      data.infoStatTitle = statTitle;
      data.infoStatContent = statContent;

      // Finishing today's progress offers only the finish button with the right button off. An
      // endProgress of 1 or more offers the next training. Anything else offers to continue, which
      // restarts the game.
      if (endData.isFinishTodayProgress)
      {
        data.btnLeftTextType = ResultMenuBtnTextType.FinishTraining;
        data.btnLeftAction = ResultViewFinishTraining;
        data.btnRightEnable = false;
      }
      else if (endData.endProgress >= 1)
      {
        data.btnLeftTextType = ResultMenuBtnTextType.NextTraining;
        data.btnLeftAction = ResultViewStartNextTraining;
        data.btnRightAction = ResultViewExitEngine;
      }
      else
      {
        data.btnLeftTextType = ResultMenuBtnTextType.ContinueTraining;
        data.btnLeftAction = ResultViewRestartGame;
        data.btnRightAction = ResultViewExitEngine;
      }

      // Mini Progress Bar
      GameGM.instance.commonUI.MiniTrainingProgressViewSetup(endData.todayProgress);

      // Pull out result view can drag
      GameGM.instance.commonUI.onResultDrag.RemoveAllListeners();
      GameGM.instance.commonUI.onResultDrag.AddListener(OnCheckResultViewCanDrag);

      // Setup Result View
      GameGM.instance.commonUI.ResultViewSetup(data);

      // Setup Line Chart
      SetupLineChart();

      if (resultViewAnim != null)
          resultViewAnim = null;

      // The new animation coroutine is kept in resultViewAnim so that the button handlers can stop
      // it.
      resultViewAnim = PlayGameEndResultAnim(starNum);
      StartCoroutine(resultViewAnim);

      // commonUI input is enabled only 2 s after the result animation starts, so earlier presses
      // on result buttons and drags are ignored.
      yield return new WaitForSeconds(2f);

      EnableInput(InputGroupType.commonUI);
    }

    void GameEndDataProcessDone(TrainingGameEndData trainingData)
    {
      endData = trainingData;
      receivedGameEndDataFromApp = true;
    }

    /// <summary>
    /// Builds 10 points: zeros padded on the left for missing entries, then up to 10 records from
    /// the highest index down, each as marks / highestSelfScore clamped to [0,1]. Example: 3
    /// records give 7 zeros flagged false, then records 2, 1, 0. A null list sends empty series.
    /// </summary>
    void SetupLineChart()
    {
      List<float> chartData = new List<float>();
      List<Vector2> chartRef = new List<Vector2>();
      List<bool> octColor = new List<bool>();

      List<TrainingGameRecord> lastTrainings = endData.lastTrainings;

      if (lastTrainings != null)
      {
        float emptyChartNum = Mathf.Clamp(10 - lastTrainings.Count, 0, 10);
        for (int i = 0; i < emptyChartNum; i++)
        {
          chartData.Add(0);
          octColor.Add(false);
        }

        for (int i = Mathf.Clamp(lastTrainings.Count, 0, 10) - 1; i >= 0; i--)
        {
          // Get Progress
          chartData.Add(Mathf.Clamp01((float)lastTrainings[i].marks.Value / (float)dataModel.highestSelfScore));
          octColor.Add(true);
        }
      }
        
      GameGM.instance.commonUI.SetupLineChart(chartData, chartRef, octColor, dataModel.highestSelfScore + "");
    }

    void OnCheckResultViewCanDrag(PointerEventData data)
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
        GameGM.instance.commonUI.ResultViewCanDrag(data);
    }

    /// <summary>
    /// Result buttons follow one pattern: check commonUI input, call the base hook, and then in the
    /// coroutine disable commonUI so a second press does nothing, play the leaving UI, wait 0.8 s
    /// and raise the outgoing event.
    /// </summary>
    void ResultViewRestartGame()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnRestart();

        StartCoroutine(_ResultViewRestartGame());
      }
    }

    IEnumerator _ResultViewRestartGame()
    {
      DisableInput(InputGroupType.commonUI);

      StopCoroutine(resultViewAnim);

      GameGM.instance.commonUI.ResultViewRestartGame();
      GameGM.instance.commonUI.MiniTrainingProgressBarOut();

      yield return new WaitForSeconds(0.8f);

      if (onContinueTraining != null)
        onContinueTraining.Invoke();
    }

    /// <summary>
    /// Instead of raising an event, this reinitialises GameGM with the replay engine after the
    /// result view leaves.
    /// </summary>
    public void ResultViewTestReplay()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnRestart();

        StartCoroutine(_ResultViewTestReplay());
      }
    }

    IEnumerator _ResultViewTestReplay()
    {
      DisableInput(InputGroupType.commonUI);

      StopCoroutine(resultViewAnim);

      GameGM.instance.commonUI.ResultViewExit();

      yield return new WaitForSeconds(0.8f);

      GameGM.instance.Init(GameController.GameEngine.replay);
    }


    void ResultViewStartNextTraining()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnExit();

        StartCoroutine(_ResultViewStartNextTraining());
      }
    }

    IEnumerator _ResultViewStartNextTraining()
    {
      DisableInput(InputGroupType.commonUI);

      GameGM.instance.commonUI.ResultViewNextTraining();
      
      yield return new WaitForSeconds(0.8f);

      if (onNextTraining != null)
        onNextTraining.Invoke();
    }

    void ResultViewFinishTraining()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnExit();

        StartCoroutine(_ResultViewFinishTraining());
      }
    }

    IEnumerator _ResultViewFinishTraining()
    {
      DisableInput(InputGroupType.commonUI);

      StopCoroutine(resultViewAnim);

      GameGM.instance.commonUI.ResultViewFinishTraining();

      yield return new WaitForSeconds(0.8f);

      if (onEngineExit != null)
        onEngineExit.Invoke();
    }

    /// <summary>
    /// ResultViewExitEngine checks the commonUI gate again, which is still enabled at that point.
    /// </summary>
    void OnClickMiniProgressBar()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        // Click sfx
        GameGM.instance.commonUI.ClickedMiniTrainingProgressBar();

        ResultViewExitEngine();
      }
    }

    void ResultViewExitEngine()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnExit();

        StartCoroutine(_ResultViewExitEngine());
      }
    }

    IEnumerator _ResultViewExitEngine()
    {
      DisableInput(InputGroupType.commonUI);

      StopCoroutine(resultViewAnim);

      GameGM.instance.commonUI.ResultViewExit();

      yield return new WaitForSeconds(0.8f);

      if (onEngineExit != null)
        onEngineExit.Invoke();
    }

    /* Animation when Win / Lose */
    IEnumerator PlayGameEndResultAnim(int star)
    {
        // Decide Shining Effect
        if (star >= 2)
          GameGM.instance.commonUI.CanShine(true);
        else
          GameGM.instance.commonUI.CanShine(false);

        // Shine is turned on for two or more stars. The view then reveals name, stars, stats,
        // detail and training bar in turn, each awaited before the next.
        GameGM.instance.commonUI.ShowResultView();

        yield return new WaitForSeconds(1f);

        GameGM.instance.commonUI.ShowMiniTrainingProgressView();

        yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowName());

        yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStar(star));

        yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowStat());

        yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowDetail());

        yield return StartCoroutine(GameGM.instance.commonUI.ResultAnimShowTrainingBar(dataModel.tName, endData.startProgress, endData.endProgress, dataModel.targetScore));

        yield return null;
    }

    /* Utility */
    int DetermineStarNum(int currentScore)
    {
        // Thresholds are checked from the highest down. Example: thresholds 100/200/300 and a
        // score of 250 give 2 stars.
        if (currentScore >= dataModel.threeStarScore)
          return 3;
        else if (currentScore >= dataModel.twoStarScore)
          return 2;
        else if (currentScore >= dataModel.oneStarScore)
          return 1;
        else return 0;
    }

    /********** Input / Update Handler ***********/
    public void EnableInput(InputGroupType theType)
    {
        // Besides the list, hud also sets HUD interactability and commonUI sets
        // uiBlocker.blocksRaycasts to true.
        if (!inputEnableList.Contains(theType))
          inputEnableList.Add(theType);

        if (theType == InputGroupType.hud)
        HUDViewInputUpdate(true);

        if (theType == InputGroupType.commonUI)
        GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
    }

    public void DisableInput(InputGroupType theType)
    {
        // List.Remove ignores an absent item, so disabling a group twice has no effect.
        inputEnableList.Remove(theType);

        if (theType == InputGroupType.hud)
        HUDViewInputUpdate(false);

        if (theType == InputGroupType.commonUI)
        GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
    }

    // Update Functions
    // HUD
    void HUDViewInputUpdate(bool canInput)
    {
      GameGM.instance.commonUI.hud.SetInteractable(canInput);
    }

    bool CheckInputEnabled(InputGroupType theType)
    {
      if (inputEnableList.Contains(theType))
        return true;
      else
        return false;
    }

    /* Invalid Input */
    void InvalidGameInputReceive(PointerEventData data)
    {
      // Logged with the current stage and question and the world-space press position, whatever
      // input groups are enabled.
      recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
    }

    void InvalidUIInputReceive(PointerEventData data)
    {
        recordModel.SaveAssortedInput(dataModel.currentStage, dataModel.currentQuestion, AssortedInput.invalid, GameGM.instance.GetUnscaledGameTime(), Camera.main.ScreenToWorldPoint(data.pressPosition));
    }

    /* Score Calculation */
    void ScoreCalculation(bool isCorrect, BulbAttr attr, bool getFullQuestionBonus = false)
    {
      // Example with base 10, bonus 20 and 3 answer bulbs: correct taps add 10, 10, then 30 to the
      // score and to stageScoreLimit, 50 in total. A wrong tap after one correct tap adds 0,
      // records totalQuestionScore 10 because ansRemain is 2, and adds 50-10 = 40 to the limit.
      // Either way the limit grows by the question maximum of 50.
      int baseScore = dataModel.baseScore;
      int correctBonus = dataModel.correctBonus;

      int awardedScore;
      int totalQuestionScore;
      int maxQuestionScore;
      int maxScoreLimit;

      // Check if Bulb is Ans
      if (isCorrect)
      {
        if (!getFullQuestionBonus)
        {
          awardedScore = baseScore;
          totalQuestionScore = baseScore;
          maxQuestionScore = baseScore;
        }
        else
        {
          awardedScore = baseScore + correctBonus;
          totalQuestionScore = baseScore + correctBonus;
          maxQuestionScore = ansBulbNum * baseScore + correctBonus;
        }
        
        thisQuestionScore += awardedScore;      

        dataModel.currentScore += awardedScore;

        maxScoreLimit = CalculateMaxStageScore(totalQuestionScore);
      }
      else
      {
        awardedScore = 0;

        if (ansRemain > 1)
          totalQuestionScore = baseScore;
        else
          totalQuestionScore = baseScore + correctBonus;

        maxQuestionScore = ansBulbNum * baseScore + correctBonus;

        maxScoreLimit = CalculateMaxStageScore(maxQuestionScore - thisQuestionScore);
      }

      // Save Mark
      recordModel.SaveStageMarks(dataModel.currentStage, dataModel.currentScore, dataModel.currentScore, maxScoreLimit);
      recordModel.SaveQuestionMarks(dataModel.currentStage, dataModel.currentQuestion, thisQuestionScore, dataModel.currentScore, maxQuestionScore);
      recordModel.SaveQuestionDetailMarks(dataModel.currentStage, dataModel.currentQuestion, attr.posID + "", awardedScore, dataModel.currentScore, totalQuestionScore);
      recordModel.SaveInputMarks(inputRecID, isCorrect, awardedScore, dataModel.currentScore, totalQuestionScore);
      recordModel.SaveGameMarks(dataModel.currentScore);

      // The HUD gets only this tap's points and adds them to its shown score.
      GameGM.instance.commonUI.hud.AddGameScore(awardedScore);
    }

    /// <summary>
    /// Running total of the stage's reachable score. StageVarReset zeroes it at the start of each
    /// stage.
    /// </summary>
    int CalculateMaxStageScore(int scoreLimit)
    {
      dataModel.stageScoreLimit += scoreLimit;

      return dataModel.stageScoreLimit;
    }

    /* HUD */
    // Control
    void StartQuestionTimer(float? questionTime = null)
    {
      // With a value, a new deadline is set and timeLimit becomes that value. Without one, the
      // previous deadline and limit are kept.
      if (questionTime.HasValue)
      {
        questionEndTime = GameGM.instance.GetScaledGameTime() + questionTime.Value;
        timeLimit = questionTime.Value;
      }

      startQuestionTimer = true;
    }

    void StopQuestionTimer()
    {
        startQuestionTimer = false;
    }

    void ResumeQuestionTimer()
    {
        startQuestionTimer = true;
    }

    void ResetQuestionTimer()
    {
      GameGM.instance.commonUI.hud.ResetQuestionTimer();
    }

    /// <summary>
    /// Example: timeLimit 10 with 4 s left sends 0.4 to the HUD. At 0 the timer stops and then
    /// TimesUp is called. Deadlines use scaled time, so a time scale of 0 freezes them.
    /// </summary>
    void QuestionTimerControl()
    {
      if (startQuestionTimer)
      {
        questionTimer = Mathf.Clamp(questionEndTime - GameGM.instance.GetScaledGameTime(), 0, timeLimit);
        GameGM.instance.commonUI.hud.UpdateQuestionTimer(questionTimer / timeLimit);

        if (questionTimer <= 0)
        {
            StopQuestionTimer();
            TimesUp();
        }
      }
    }

    /****** Pause/Resume/Restart/Quit******/
    void PauseGame()
    {
        // Acts only while hud input is enabled. Game time is frozen, hud and game input are turned
        // off, and commonUI input returns through pageInEndAction once the pause menu finishes
        // paging in.
        if (CheckInputEnabled(InputGroupType.hud))
        {
            OnPause();

            // Stop Question Timer
            StopQuestionTimer();

            // Pause Time Scale
            TimeScaleControl(0);

            // Disable All Input
            DisableInput(InputGroupType.hud);
            DisableInput(InputGroupType.game);

            // Play Pause Anim
            backgroundPresenter.PlayPauseAnim();
            GameGM.instance.commonUI.hud.PlayHUDAnim("out");

            // Get HUD Data for Pause View
            HUDDataClass hudData = new HUDDataClass();
            hudData.gameIcon = dataModel.gameIcon;
            hudData.currentScore = dataModel.currentScore;
            hudData.firstStarScore = dataModel.oneStarScore;
            hudData.secondStarScore = dataModel.twoStarScore;
            hudData.thirdStarScore = dataModel.threeStarScore;

            // Get Data for Pause View
            PauseMenuDataClass pauseData = new PauseMenuDataClass();
            pauseData.chineseName = dataModel.gameChineseName;
            pauseData.scope = dataModel.gameScopeChinese;
            pauseData.currentLevel = dataModel.currentLevel;
            pauseData.pageInEndAction = () => { EnableInput(InputGroupType.commonUI); };
            pauseData.resumeAction = ResumeGame;
            pauseData.exitAction = PauseMenuExitEngine;
            pauseData.quickRecapAction = QuickRecap;

            // Show Pause Menu
            GameGM.instance.ShowPauseMenu(hudData, pauseData);
        }
    }

    void ResumeGame()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnResume();

        DisableInput(InputGroupType.commonUI);

        StartCoroutine(_ResumeGame());
      }
    }

    /// <summary>
    /// WaitForSecondsRealtime is needed because the time scale is still 0 here and scaled waits
    /// would not advance. The time scale returns to 1 only after the countdown, then game input
    /// returns, with hud input 0.5 s later.
    /// </summary>
    IEnumerator _ResumeGame()
    {
      bool after321Count = false;

      GameGM.instance.PauseMenuResumeGame();

      yield return new WaitForSecondsRealtime(0.5f);

      GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
      GameGM.instance.commonUI.on321CountEnd.AddListener(() => 
      {

        after321Count = true;
      });

      GameGM.instance.commonUI.GameResumeEvent();

      yield return new WaitUntil(() => after321Count);

      // Play Pause Anim
      backgroundPresenter.PlayResumeAnim();

      // Resume Time Scale
      TimeScaleControl(1);
      ResumeQuestionTimer();

      EnableInput(InputGroupType.game);
      yield return new WaitForSeconds(0.5f);
      
      // Enable HUD Input
      EnableInput(InputGroupType.hud);
    }

    void PauseViewRestartGame()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnRestart();

        DisableInput(InputGroupType.commonUI);

        StartCoroutine(_PauseViewRestartGame());
      }
    }

    /// <summary>
    /// The game timer stops and the engine waits in real time while scale is 0 for the restart
    /// popup. GameReset then clears the bulbs, and the time scale is set back to 1 before
    /// onEngineRestart fires.
    /// </summary>
    IEnumerator _PauseViewRestartGame()
    {
      bool afterRestartPopupShown = false;

      // Stop Timer
      GameGM.instance.StopGameTimer();

      GameGM.instance.commonUI.PauseMenuRestartGame();

      yield return new WaitForSecondsRealtime(0.5f);

      GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
      GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() => { afterRestartPopupShown = true; });

      GameGM.instance.commonUI.ShowRestartPopup();

      yield return new WaitUntil(() => afterRestartPopupShown);

      GameReset();

      // Event
      if (onEngineRestart != null)
      {
        TimeScaleControl(1);
        onEngineRestart.Invoke(GameGM.instance.currentGameEngine, true);
      }
    }

    void GameReset()
    {
      Debug.Log("Reset Game");

      SceneClear();

      StopAllCoroutines();
    }

    void PauseMenuExitEngine()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnExit();

        DisableInput(InputGroupType.commonUI);

        StartCoroutine(_PauseMenuExitEngine());
      }
    }

    /// <summary>
    /// The wait uses real time because the game is paused at scale 0, and the scale is restored to
    /// 1 before onEngineExit fires.
    /// </summary>
    IEnumerator _PauseMenuExitEngine()
    {
      GameGM.instance.commonUI.PauseMenuExitGame();

      yield return new WaitForSecondsRealtime(0.5f);

      TimeScaleControl(1);

      if (onEngineExit != null)
      {
        onEngineExit.Invoke();
      }
    }

    /* Quick Recap */
    void QuickRecap()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnQuickRecap();

        DisableInput(InputGroupType.commonUI);

        StartCoroutine(_QuickRecap());
      }
    }

    /// <summary>
    /// commonUI input, disabled by QuickRecap, comes back through the callback once the recap view
    /// has shown.
    /// </summary>
    IEnumerator _QuickRecap()
    {
      GameGM.instance.commonUI.ShowQuickRecap(() => { EnableInput(InputGroupType.commonUI); });
      yield return null;
    }

    void OnCheckQuickRecapCanDrag(PointerEventData data)
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
        GameGM.instance.commonUI.QuickRecapCanDrag(data);
    }

    void QuickRecapBackToMenu()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        DisableInput(InputGroupType.commonUI);

        GameGM.instance.commonUI.QuickRecapBackToMenu(() => { EnableInput(InputGroupType.commonUI); });
      }
    }

    void QuickRecapBackToGame()
    {
      if (CheckInputEnabled(InputGroupType.commonUI))
      {
        OnResume();

        DisableInput(InputGroupType.commonUI);

        StartCoroutine(_QuickRecapBackToGame());
      }
    }

    /// <summary>
    /// Same return path as _ResumeGame: a real-time wait while paused, then the countdown, the time
    /// scale back to 1, game input, and hud input 0.5 s later.
    /// </summary>
    IEnumerator _QuickRecapBackToGame()
    {
      bool after321Count = false;

      GameGM.instance.commonUI.QuickRecapBackToGame();

      yield return new WaitForSecondsRealtime(0.5f);

      GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
      GameGM.instance.commonUI.on321CountEnd.AddListener(() => 
      {

        after321Count = true;
      });

      GameGM.instance.commonUI.GameResumeEvent();

      yield return new WaitUntil(() => after321Count);

      // Play Pause Anim
      backgroundPresenter.PlayResumeAnim();

      // Resume Time Scale
      TimeScaleControl(1);
      ResumeQuestionTimer();

      EnableInput(InputGroupType.game);
      yield return new WaitForSeconds(0.5f);

      // Enable HUD Input
      EnableInput(InputGroupType.hud);
    }

    /***** Cheat *****/
    public void CheatAnswer()
    {
    }

    IEnumerator _CheatAnswer()
    {
        yield return StartCoroutine(base.CheckAnswer());
    }
  }
}
