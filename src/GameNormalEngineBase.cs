using System.Collections;
using System.Collections.Generic;
using GameCommonUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Base for the games' normal and training engines: the flow around the questions, the same in
/// every game. It sets up the HUD and the pause menu, plays the intro, the target popup and the
/// 3-2-1, and runs pause, resume, quick recap, restart and exit. It ends the game on the last
/// question or when the player is idle (level rule on the star scores, stars, end popup, the app's
/// end data), and shows the result screen (data, line chart, animations, buttons). It also keeps
/// the input groups and the question timer. The game supplies its own part through the abstract
/// and virtual hooks. A training engine turns on isTraining: the mini progress bar, the training
/// result with its buttons and bar, and Continue (onContinueTraining) where normal restarts.
/// </summary>
public abstract class GameNormalEngineBase<TGM, TData> : GameEngineBase
    where TGM : GameGMBase<TGM>
    where TData : GameDataModelBase<TData>
{
    public OnRecordReadyEvent onRecordReady;
    public OnGameEndEvent onGameEnd;
    public OnGameEndDataFromAppToGameEvent onGameEndDataFromAppToGame;
    // Training only.
    public OnNextTrainingEvent onNextTraining;
    public OnContinueTrainingEvent onContinueTraining;

    protected bool receivedGameEndDataFromApp;
    protected TrainingGameEndData endData;
    protected IEnumerator resultViewAnim;
    protected List<InputGroupType> inputEnableList = new List<InputGroupType>();
    // Whether the game took taps when it was paused.
    bool resumeGameInput;

    protected TData dataModel;
    protected CommonUI ui;

    // The question timer (StartQuestionTimer): on while a question waits for its answer.
    protected bool startQuestionTimer;
    protected float questionEndTime;
    float questionTimeLimit;

    static TGM GM
    {
        get { return GameGMBase<TGM>.instance; }
    }

    /// <summary>
    /// On in the training engine.
    /// </summary>
    protected virtual bool isTraining
    {
        get { return false; }
    }

    //------The game's part----------
    /// <summary>
    /// Init: the shortcuts (dataModel among them), the presenters, the background if none yet, the
    /// game's state, its input events and the game canvas's invalid taps (InvalidInputReceive).
    /// </summary>
    protected abstract void InitGame(List<GameObject> background);

    /// <summary>
    /// The HUD: its type, icon, question count, star scores and maximum score. The star scores
    /// also give the level rule and the stars.
    /// </summary>
    protected abstract HUDDataClass HUDData();

    /// <summary>
    /// The quick recap's pages and texts, from the game's tutorial data.
    /// </summary>
    protected abstract void QuickRecapData(PauseMenuDataClass pauseData);

    /// <summary>
    /// The intro: the background's start (with the BGM) or start2 animation and its wait.
    /// </summary>
    protected abstract IEnumerator PlayStartAnim(bool startFromStart2);

    /// <summary>
    /// After the target popup, before the 3-2-1.
    /// </summary>
    protected virtual IEnumerator BeforeCountdown()
    {
        yield break;
    }

    /// <summary>
    /// The 3-2-1 has ended and the game timer runs: the record (CreateRecord, SaveStartGameTime),
    /// GameGM.GameStartEnd and the game's play.
    /// </summary>
    protected abstract IEnumerator PlayStart();

    /// <summary>
    /// Stops the game's play at the end or a restart (its timers, spawns, moving things).
    /// </summary>
    protected virtual void StopPlay()
    {
    }

    /// <summary>
    /// The end records (SaveEndGameResult, SaveEndGameTime from dataModel.gameEndTime), the three
    /// stats' values and SaveStats.
    /// </summary>
    protected abstract void RecordGameEnd(int starNum, bool active, int endLevel);

    /// <summary>
    /// The background's end animation.
    /// </summary>
    protected abstract void PlayEndAnim(int starNum);

    /// <summary>
    /// The result screen's three stat lines: right answers out of the question count, then the
    /// other two stats with their units.
    /// </summary>
    protected virtual string[] StatContents()
    {
        return new string[]
        {
            dataModel.correctQuestion + "/" + HUDData().totalQuestion + dataModel.stats[0].unit,
            dataModel.stats[1].value + dataModel.stats[1].unit,
            dataModel.stats[2].value + dataModel.stats[2].unit
        };
    }

    /// <summary>
    /// The pause: the background's pause animation and whatever of the game's own must stop.
    /// </summary>
    protected abstract override void OnPause();

    /// <summary>
    /// After the resume 3-2-1, before time runs again: the background's resume animation and
    /// whatever of the game's own was paused.
    /// </summary>
    protected abstract void ResumePlay();

    /// <summary>
    /// Clears the game's views before the pause menu's restart.
    /// </summary>
    protected abstract void SceneClear();

    /// <summary>
    /// The result screen has paged out, before its button's action.
    /// </summary>
    protected virtual void ResultViewLeft()
    {
    }

    /// <summary>
    /// A tap on nothing (either canvas), recorded as invalid input.
    /// </summary>
    protected abstract void InvalidInputReceive(PointerEventData data);

    // The GameGM's pause menu calls (each game's own GameGM).
    protected abstract void ShowPauseMenu(HUDDataClass hudData, PauseMenuDataClass pauseData);

    protected abstract void PauseMenuResumeGame();

    //------UnityDefault----------
    protected virtual void OnDestroy()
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

    //------Question Timer----------
    /// <summary>
    /// Gives the question timeLimit seconds. The timer runs on scaled game time, so it stands still
    /// while the game is paused; each frame the HUD's question bar shows the time left.
    /// </summary>
    protected void StartQuestionTimer(float timeLimit)
    {
        questionTimeLimit = timeLimit;
        questionEndTime = GM.GetScaledGameTime() + timeLimit;
        startQuestionTimer = true;
    }

    /// <summary>
    /// The question's time has run out (the timer is off by then).
    /// </summary>
    protected virtual void QuestionTimeUp()
    {
    }

    protected override void Update()
    {
        base.Update();
        if (startQuestionTimer)
        {
            float timeLeft = Mathf.Clamp(questionEndTime - GM.GetScaledGameTime(), 0, questionTimeLimit);
            ui.hud.UpdateQuestionTimer(timeLeft / questionTimeLimit);
            if (timeLeft <= 0)
            {
                startQuestionTimer = false;
                QuestionTimeUp();
            }
        }
    }

    //------Init----------
    public IEnumerator Init(List<GameObject> background)
    {
        yield return StartCoroutine(base.Init());

        ui = GM.commonUI;
        receivedGameEndDataFromApp = false;
        endData = null;
        inputEnableList = new List<InputGroupType>();
        InitGame(background);

        // Cleared first, because Init runs again on every restart.
        GM.uiCanvasInput.onCanvasPointerDown.RemoveAllListeners();
        GM.uiCanvasInput.onCanvasPointerDown.AddListener(InvalidInputReceive);
        onGameEndDataFromAppToGame.RemoveAllListeners();
        onGameEndDataFromAppToGame.AddListener(GameEndDataProcessDone);
        SetupCommonUI();

        yield return null;
        onEngineReady.Invoke();
    }

    void SetupCommonUI()
    {
        PauseMenuDataClass pauseData = new PauseMenuDataClass();
        pauseData.chineseName = dataModel.gameChineseName;
        QuickRecapData(pauseData);
        pauseData.recapToMenuAction = QuickRecapBackToMenu;
        pauseData.recapToGameAction = QuickRecapBackToGame;
        ui.onQuickRecapDrag.RemoveAllListeners();
        ui.onQuickRecapDrag.AddListener(OnCheckQuickRecapCanDrag);
        ui.onPauseBtnClick.RemoveAllListeners();
        ui.onPauseBtnClick.AddListener(PauseGame);

        ui.SetupCommonUI(HUDData(), pauseData);
        if (isTraining)
        {
            ui.MiniTrainingProgressInit();
            ui.AddProgressBarEvent(OnClickMiniProgressBar);
        }
    }

    //------Start----------
    public IEnumerator GameStart(bool startFromStart2 = false)
    {
        yield return StartCoroutine(base.GameStart());
        yield return StartCoroutine(PlayStartAnim(startFromStart2));

        // Training shows its score target only at progress 0; the other modes show the level-up
        // target.
        if (GM.currentGameEngine != GameController.GameEngine.training)
        {
            yield return StartCoroutine(ShowTarget(TargetPopUpType.levelUpScoreTarget));
        }
        else if (dataModel.currentTrainingProgress.progress == 0)
        {
            yield return StartCoroutine(ShowTarget(TargetPopUpType.scoreTarget));
        }
        yield return StartCoroutine(BeforeCountdown());

        ui.on321CountEnd.RemoveAllListeners();
        // The game timer and the record start when the countdown ends, so the intro is not game
        // time.
        ui.on321CountEnd.AddListener(() =>
        {
            GM.StartGameTimer();
            dataModel.gameStartTime = GM.GetUnscaledGameTime();
            StartCoroutine(PlayStart());
        });
        ui.Show321();
    }

    IEnumerator ShowTarget(TargetPopUpType type)
    {
        yield return StartCoroutine(WaitForUI(ui.onTargetPopupEnd, () => ui.ShowTargetScorePopup(dataModel.targetScore, type)));
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Calls the common UI and waits until it reports the end of that animation.
    /// </summary>
    protected IEnumerator WaitForUI(OnBasicAnimEndEvent uiEvent, UnityAction call)
    {
        bool ended = false;
        uiEvent.RemoveAllListeners();
        uiEvent.AddListener(() => ended = true);
        call();
        yield return new WaitUntil(() => ended);
    }

    //------End----------
    public void IdleCheckerForcedFinish()
    {
        GameEnd(GameEndState.idleOvertime);
    }

    /// <summary>
    /// Stops the question flow and the game's play, so only the end sequence runs.
    /// </summary>
    protected void GameEnd(GameEndState state)
    {
        StopAllCoroutines();
        StopPlay();
        StartCoroutine(_GameEnd(state));
    }

    IEnumerator _GameEnd(GameEndState state)
    {
        DisableInput(InputGroupType.game);
        DisableInput(InputGroupType.hud);
        GM.StopGameTimer();

        // One level up from the two-star score, one down below the one-star score, within 1..30.
        HUDDataClass hudData = HUDData();
        int startLevel = dataModel.currentLevel;
        int endLevel = startLevel;
        if (dataModel.currentScore >= hudData.secondStarScore)
        {
            endLevel = Mathf.Clamp(startLevel + 1, 1, 30);
        }
        else if (dataModel.currentScore < hudData.firstStarScore)
        {
            endLevel = Mathf.Clamp(startLevel - 1, 1, 30);
        }
        int starNum = DetermineStarNum(dataModel.currentScore);
        dataModel.gameEndTime = GM.GetUnscaledGameTime();
        RecordGameEnd(starNum, state != GameEndState.idleOvertime && state != GameEndState.none, endLevel);

        PlayEndAnim(starNum);
        yield return new WaitForSeconds(1f);
        onGameEnd.Invoke();

        yield return StartCoroutine(WaitForUI(ui.onGameEndStatePopUpFinishShow, () => ui.CallGameEndStatePopup(state)));
        onRecordReady.Invoke();
        // The app answers the record with its end data (GameEndDataProcessDone); the result
        // screen needs it.
        yield return new WaitUntil(() => receivedGameEndDataFromApp);
        yield return StartCoroutine(WaitForUI(ui.onGameEndStatePopUpFinishClose, ui.CloseGameEndStatePopup));

        Color scopeColor;
        ColorUtility.TryParseHtmlString(ui.scopeColorCode[dataModel.gameScope], out scopeColor);
        ResultMenuDataClass data = new ResultMenuDataClass
        {
            chineseName = dataModel.gameChineseName,
            startLevel = startLevel,
            endLevel = endLevel,
            targetScore = dataModel.targetScore.ToString(),
            score = dataModel.currentScore.ToString(),
            isNewHighScore = dataModel.currentScore > dataModel.highestSelfScore,
            scopeColor = scopeColor,
            infoStatTitle = new string[] { dataModel.stats[0].type, dataModel.stats[1].type, dataModel.stats[2].type },
            infoStatContent = StatContents()
        };
        SetupResultButtons(data);

        ui.onResultDrag.RemoveAllListeners();
        ui.onResultDrag.AddListener(OnCheckResultViewCanDrag);
        ui.ResultViewSetup(data);
        SetupLineChart();

        resultViewAnim = PlayGameEndResultAnim(starNum);
        StartCoroutine(resultViewAnim);
        yield return new WaitForSeconds(2f);
        EnableInput(InputGroupType.commonUI);
    }

    int DetermineStarNum(int score)
    {
        HUDDataClass hudData = HUDData();
        if (score >= hudData.thirdStarScore) return 3;
        if (score >= hudData.secondStarScore) return 2;
        if (score >= hudData.firstStarScore) return 1;
        return 0;
    }

    /// <summary>
    /// Normal: Restart and Exit. Training: with today's progress finished only Finish; otherwise
    /// Next once this training reached its target (progress 1), else Continue, each beside Exit.
    /// </summary>
    void SetupResultButtons(ResultMenuDataClass data)
    {
        data.btnLeftAction = ResultViewRestartGame;
        data.btnRightAction = ResultViewExitEngine;
        if (!isTraining)
        {
            data.engineType = GameController.GameEngine.normal;
            return;
        }
        data.engineType = GameController.GameEngine.training;
        data.nameSpace = dataModel.tName;
        data.startProgress = endData.startProgress;
        data.endProgress = endData.endProgress;
        if (endData.isFinishTodayProgress)
        {
            data.btnLeftTextType = ResultMenuBtnTextType.FinishTraining;
            data.btnLeftAction = ResultViewFinishTraining;
            data.btnRightEnable = false;
        }
        else if (endData.endProgress >= 1f)
        {
            data.btnLeftTextType = ResultMenuBtnTextType.NextTraining;
            data.btnLeftAction = ResultViewStartNextTraining;
        }
        else
        {
            data.btnLeftTextType = ResultMenuBtnTextType.ContinueTraining;
        }
        ui.MiniTrainingProgressViewSetup(endData.todayProgress);
    }

    void GameEndDataProcessDone(TrainingGameEndData trainingData)
    {
        endData = trainingData;
        receivedGameEndDataFromApp = true;
    }

    /// <summary>
    /// Ten points: the last trainings' marks over the best score, oldest first, padded at the
    /// front with zeros.
    /// </summary>
    void SetupLineChart()
    {
        List<float> rates = new List<float>();
        List<bool> hasRecord = new List<bool>();
        List<TrainingGameRecord> lastTrainings = endData.lastTrainings;
        if (lastTrainings != null)
        {
            int count = Mathf.Min(lastTrainings.Count, 10);
            for (int i = count; i < 10; i++)
            {
                rates.Add(0);
                hasRecord.Add(false);
            }
            for (int i = count - 1; i >= 0; i--)
            {
                rates.Add(Mathf.Clamp01((float)lastTrainings[i].marks.Value / dataModel.highestSelfScore));
                hasRecord.Add(true);
            }
        }
        ui.SetupLineChart(rates, new List<Vector2>(), hasRecord, dataModel.highestSelfScore.ToString());
    }

    IEnumerator PlayGameEndResultAnim(int star)
    {
        ui.CanShine(star >= 2);
        ui.ShowResultView();
        yield return new WaitForSeconds(1f);
        if (isTraining)
        {
            ui.ShowMiniTrainingProgressView();
        }
        yield return StartCoroutine(ui.ResultAnimShowName());
        yield return StartCoroutine(ui.ResultAnimShowStar(star));
        yield return StartCoroutine(ui.ResultAnimShowStat());
        yield return StartCoroutine(ui.ResultAnimShowDetail());
        if (isTraining)
        {
            yield return StartCoroutine(ui.ResultAnimShowTrainingBar(dataModel.tName, endData.startProgress, endData.endProgress, dataModel.targetScore));
        }
    }

    //------Result View----------
    void OnCheckResultViewCanDrag(PointerEventData data)
    {
        if (CheckInputEnabled(InputGroupType.commonUI))
        {
            ui.ResultViewCanDrag(data);
        }
    }

    /// <summary>
    /// Normal plays again through the GameGM; training continues through the app.
    /// </summary>
    void ResultViewRestartGame()
    {
        if (isTraining)
        {
            LeaveResultView(OnRestart, () => { ui.ResultViewRestartGame(); ui.MiniTrainingProgressBarOut(); }, onContinueTraining.Invoke);
        }
        else
        {
            LeaveResultView(OnRestart, ui.ResultViewRestartGame, () => onEngineRestart.Invoke(GM.currentGameEngine, false));
        }
    }

    public void ResultViewTestReplay()
    {
        LeaveResultView(OnRestart, ui.ResultViewExit, () => GM.Init(GameController.GameEngine.replay));
    }

    void ResultViewExitEngine()
    {
        LeaveResultView(OnExit, ui.ResultViewExit, onEngineExit.Invoke);
    }

    void ResultViewStartNextTraining()
    {
        LeaveResultView(OnExit, ui.ResultViewNextTraining, onNextTraining.Invoke);
    }

    void ResultViewFinishTraining()
    {
        LeaveResultView(OnExit, ui.ResultViewFinishTraining, onEngineExit.Invoke);
    }

    /// <summary>
    /// The mini progress bar leaves through the result screen's exit.
    /// </summary>
    void OnClickMiniProgressBar()
    {
        if (CheckInputEnabled(InputGroupType.commonUI))
        {
            ui.ClickedMiniTrainingProgressBar();
            ResultViewExitEngine();
        }
    }

    /// <summary>
    /// A result button: runs once, stops the result animation, pages the screen out and hands
    /// over 0.8 s later.
    /// </summary>
    void LeaveResultView(UnityAction hook, UnityAction pageOut, UnityAction then)
    {
        if (UseCommonUIInput())
        {
            hook();
            StartCoroutine(_LeaveResultView(pageOut, then));
        }
    }

    IEnumerator _LeaveResultView(UnityAction pageOut, UnityAction then)
    {
        if (resultViewAnim != null)
        {
            StopCoroutine(resultViewAnim);
        }
        pageOut();
        yield return new WaitForSeconds(0.8f);
        ResultViewLeft();
        then();
    }

    //------Input----------
    /// <summary>
    /// The hud group also switches the HUD buttons, the commonUI group the UI raycast blocker.
    /// </summary>
    public void EnableInput(InputGroupType theType)
    {
        if (!inputEnableList.Contains(theType))
        {
            inputEnableList.Add(theType);
        }
        SetInputSideEffect(theType, true);
    }

    public void DisableInput(InputGroupType theType)
    {
        inputEnableList.Remove(theType);
        SetInputSideEffect(theType, false);
    }

    void SetInputSideEffect(InputGroupType theType, bool enable)
    {
        if (theType == InputGroupType.hud)
        {
            ui.hud.SetInteractable(enable);
        }
        else if (theType == InputGroupType.commonUI)
        {
            ui.uiBlocker.blocksRaycasts = enable;
        }
    }

    protected bool CheckInputEnabled(InputGroupType theType)
    {
        return inputEnableList.Contains(theType);
    }

    /// <summary>
    /// Takes the commonUI input for one menu action, so a second tap does nothing.
    /// </summary>
    bool UseCommonUIInput()
    {
        if (!CheckInputEnabled(InputGroupType.commonUI))
        {
            return false;
        }
        DisableInput(InputGroupType.commonUI);
        return true;
    }

    //------Pause Menu----------
    void PauseGame()
    {
        if (CheckInputEnabled(InputGroupType.hud))
        {
            OnPause();
            TimeScaleControl(0);
            resumeGameInput = CheckInputEnabled(InputGroupType.game);
            DisableInput(InputGroupType.hud);
            DisableInput(InputGroupType.game);
            ui.hud.PlayHUDAnim("out");

            HUDDataClass hudData = HUDData();
            ShowPauseMenu(
                new HUDDataClass
                {
                    gameIcon = dataModel.gameIcon, currentScore = dataModel.currentScore, firstStarScore = hudData.firstStarScore,
                    secondStarScore = hudData.secondStarScore, thirdStarScore = hudData.thirdStarScore
                },
                new PauseMenuDataClass
                {
                    chineseName = dataModel.gameChineseName, scope = dataModel.gameScopeChinese, currentLevel = dataModel.currentLevel,
                    pageInEndAction = () => EnableInput(InputGroupType.commonUI),
                    resumeAction = ResumeGame,
                    // Training has no restart in the pause menu (the GameGM wires none for it).
                    restartAction = isTraining ? null : PauseViewRestartGame,
                    exitAction = PauseMenuExitEngine,
                    quickRecapAction = QuickRecap
                });
        }
    }

    void ResumeGame()
    {
        if (UseCommonUIInput())
        {
            OnResume();
            StartCoroutine(_ResumeGame(PauseMenuResumeGame));
        }
    }

    void QuickRecapBackToGame()
    {
        if (UseCommonUIInput())
        {
            OnResume();
            StartCoroutine(_ResumeGame(ui.QuickRecapBackToGame));
        }
    }

    /// <summary>
    /// The menu pages out, a 3-2-1 runs, then time and input come back (the game's input only if
    /// it was on when paused).
    /// </summary>
    IEnumerator _ResumeGame(UnityAction pageOut)
    {
        pageOut();
        yield return new WaitForSecondsRealtime(0.5f);
        yield return StartCoroutine(WaitForUI(ui.on321CountEnd, ui.GameResumeEvent));

        ResumePlay();
        TimeScaleControl(1);
        if (resumeGameInput)
        {
            EnableInput(InputGroupType.game);
        }
        // The HUD tweens back in first.
        yield return new WaitForSeconds(0.5f);
        EnableInput(InputGroupType.hud);
    }

    void PauseViewRestartGame()
    {
        if (UseCommonUIInput())
        {
            OnRestart();
            StartCoroutine(_PauseViewRestartGame());
        }
    }

    IEnumerator _PauseViewRestartGame()
    {
        GM.StopGameTimer();
        ui.PauseMenuRestartGame();
        yield return new WaitForSecondsRealtime(0.5f);
        yield return StartCoroutine(WaitForUI(ui.onRestartPopupEnd, ui.ShowRestartPopup));

        StopPlay();
        SceneClear();
        // Stops the question flow before the restart runs Init on this engine again; this
        // coroutine runs on to its end, as it does not yield again. Time goes back to 1, or the
        // next run would start frozen.
        StopAllCoroutines();
        TimeScaleControl(1);
        onEngineRestart.Invoke(GM.currentGameEngine, true);
    }

    void PauseMenuExitEngine()
    {
        if (UseCommonUIInput())
        {
            OnExit();
            StartCoroutine(_PauseMenuExitEngine());
        }
    }

    IEnumerator _PauseMenuExitEngine()
    {
        ui.PauseMenuExitGame();
        yield return new WaitForSecondsRealtime(0.5f);
        TimeScaleControl(1);
        onEngineExit.Invoke();
    }

    void QuickRecap()
    {
        if (UseCommonUIInput())
        {
            OnQuickRecap();
            ui.ShowQuickRecap(() => EnableInput(InputGroupType.commonUI));
        }
    }

    void OnCheckQuickRecapCanDrag(PointerEventData data)
    {
        if (CheckInputEnabled(InputGroupType.commonUI))
        {
            ui.QuickRecapCanDrag(data);
        }
    }

    void QuickRecapBackToMenu()
    {
        if (UseCommonUIInput())
        {
            ui.QuickRecapBackToMenu(() => EnableInput(InputGroupType.commonUI));
        }
    }
}
