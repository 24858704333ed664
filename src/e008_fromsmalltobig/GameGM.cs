/*
 * Chooses one of four game engines, prepares the data for it and connects it to the app-level
 * GameController. Init loads tutorial progress and may redirect a normal or training request into
 * the interactive tutorial. It then sets up the data models and common UI, wires the chosen
 * engine's events to handlers here, and starts that engine's Init coroutine. The engine's ready
 * event calls GameStart, which runs the engine's start coroutine, while exit, restart, training
 * and record events are forwarded to GameController. When gameDataModel.hasIdleChecker is set, the
 * idle checker starts in GameStartEnd, stops while the pause menu shows and on a forced finish,
 * and restarts on resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PelraVio;
using UnityEngine;
using UnityEngine.Events;

namespace e008_fromsmalltobig
{
    public class GameGM : GameGMBase<GameGM>
    {
        /// <summary>
        /// There is one engine per mode, and Init wires and starts only the one that matches
        /// currentGameEngine.
        /// </summary>
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;
        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;
        public LabelViewPresenter labelViewPresenter;
        public BackgroundViewPresenter backgroundViewPresenter;
        public SharedGameViewPresenter sharePresenter;
        public CanvasInputReceiver gameCanvasInput;

        private void Awake()
        {
            // Sets the singleton that other code, including GameDataModel.SetTargetScore, reads
            // through GameGM.instance.
            instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);
            // Turns off multi-touch so that Unity reports only one touch at a time.
            Input.multiTouchEnabled = false;
            // ======== Game Setting ===========
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas); // Load serverProgress
            // The tutorial engine must receive the loaded progress before the redirect check
            // below, because that check depends on it.
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);
            // Only the requested engine is checked here. When a request is redirected,
            // currentGameEngine becomes interactiveTutorial while targetGameEngine keeps normal or
            // training, and GameStart later passes that difference on to the tutorial.
            switch (targetGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                {
                    if (GETutorial.CheckIfForceTutorial()) // 依照 TutorialProgress，可判斷是否要進入 Tutorial
                        currentGameEngine = GameController.GameEngine.interactiveTutorial;
                    break;
                }
            }

            // Clamps the level to the range 1 to 30, so 0 becomes 1 and 45 becomes 30. Replay does
            // not use this value and takes its level from the record instead.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                {
                    // The order matters: InitGameData zeroes targetScore and the counters, and
                    // BasicSetup then parses the level and sets targetScore. Reversing the two
                    // calls would leave the target at 0.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                }

                case GameController.GameEngine.interactiveTutorial:
                {
                    tutorialDataModel.SetTutorial();
                    break;
                }

                case GameController.GameEngine.replay:
                {
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    #region editorTest
                    // With no record passed in, replay falls back to test_record.json in
                    // StreamingAssets; if that file is absent, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        // Editor Check
                        var file_path = System.IO.Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (System.IO.File.Exists(file_path))
                        {
                            var data = System.IO.File.ReadAllText(file_path);
                            GameGM.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(data);
                            Debug.Log("Get Path Record");
                            Debug.Log(data);
                        }
                        else
                        {   
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            // Returning here skips the common UI setup and the engine wiring
                            // below, so no engine is started.
                            return;
                        }
                    }
                    #endregion
                    // The replay level comes from the record's start_level, which is not clamped
                    // the way serverLevel is.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                }
            }

            #region Common UI Setup
            // Runs for every engine that reaches this point, after data setup and before any
            // engine Init starts.
            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);
            #endregion

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                {
                    // Replaces any earlier handler, so end data coming from the app reaches
                    // OnGameEndDataFromAppToGame on this instance.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    // Each event is cleared before its handler is added, so running Init again
                    // does not leave duplicate listeners that fire twice. RemoveAllListeners
                    // removes only listeners added from code, not those set in the Inspector.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // The engine's record event is relayed through this object's onRecordReady,
                    // which calls OnRecordIsReady and hands the record to GameController.
                    GENormal.onRecordReady.AddListener(() => onRecordReady?.Invoke());
                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);
                    GENormal.onEngineReady.RemoveAllListeners();
                    GENormal.onEngineReady.AddListener(GameStart);
                    GENormal.onGameEnd.RemoveAllListeners();
                    // GameEnd is started by name, so the coroutine can also be stopped by that
                    // name.
                    GENormal.onGameEnd.AddListener(()=> { StartCoroutine(nameof(GameEnd)); });
                    // IdleChecker init
                    InitIdleChecker();
                    // trigger init
                    StartCoroutine(GENormal.Init(backgrounds));
                    break;
                }
                case GameController.GameEngine.training:
                {
                    // The wiring is the same as for normal, plus the next-training and
                    // continue-training events, which are forwarded to GameController.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETraining.onEngineExit.RemoveAllListeners();
                    GETraining.onEngineExit.AddListener(BackToApp);
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GETraining.onRecordReady.RemoveAllListeners();
                    GETraining.onRecordReady.AddListener(() => onRecordReady?.Invoke());
                    GETraining.onNextTraining.RemoveAllListeners();
                    GETraining.onNextTraining.AddListener(OnNextTraining);
                    GETraining.onContinueTraining.RemoveAllListeners();
                    GETraining.onContinueTraining.AddListener(OnContinueTraining);
                    GETraining.onEngineReady.RemoveAllListeners();
                    GETraining.onEngineReady.AddListener(GameStart);
                    GETraining.onGameEnd.RemoveAllListeners();
                    GETraining.onGameEnd.AddListener(()=> { StartCoroutine(nameof(GameEnd)); });
                    // IdleChecker init
                    InitIdleChecker();
                    // trigger init
                    StartCoroutine(GETraining.Init(backgrounds));
                    break;
                }
                case GameController.GameEngine.interactiveTutorial:
                {
                    // The tutorial gets no record, game-end or idle-checker handling. Its switch
                    // event goes through TutorialToGame and on to GameController.TutSwitchToGame.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETutorial.onEngineExit.RemoveAllListeners();
                    GETutorial.onEngineExit.AddListener(BackToApp);
                    onEngineSwitch.RemoveAllListeners();
                    onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);
                    GETutorial.onEngineReady.RemoveAllListeners();
                    GETutorial.onEngineReady.AddListener(GameStart);
                    GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
                    GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);
                    GETutorial.onEngineSwitch.RemoveAllListeners();
                    GETutorial.onEngineSwitch.AddListener(TutorialToGame);
                    // trigger init
                    StartCoroutine(GETutorial.Init(backgrounds));
                    break;
                }
                case GameController.GameEngine.replay:
                {
                    // Replay wires only the exit and ready events, so no record handling and no
                    // idle checker are set up for it.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GEReplay.onEngineExit.RemoveAllListeners();
                    GEReplay.onEngineExit.AddListener(BackToApp);
                    GEReplay.onEngineReady.RemoveAllListeners();
                    GEReplay.onEngineReady.AddListener(GameStart);
                    // trigger init
                    StartCoroutine(GEReplay.Init(backgrounds));
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the model enables idle checking. Otherwise it fetches the
        /// IdleChecker component on this GameObject on first use and binds it to gameTimer.
        /// </summary>
        private void InitIdleChecker()
        {
            if (gameDataModel.hasIdleChecker)
            {
                if (idleChecker == null)
                    idleChecker = GetComponent<IdleChecker>();
                
                idleChecker.InitTimer(gameTimer);
            }
        }

        private void Start()
        {
        }

        private void Update()
        {
        }

        private void PauseOn()
        {
        }
        private void PauseOff()
        {
        }

        /// <summary>
        /// Saves whether the restart happened mid-game, so the next GameStart passes that flag to
        /// the engine, and then lets GameController restart the engine.
        /// </summary>
        protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine, mid_game_restart);
            startEngineByStart2 = mid_game_restart;
            GameController.instance.OnEngineRestart(engine);
        }
        /// <summary>
        /// Both training handlers run the base handling first and then forward the event to
        /// GameController.
        /// </summary>
        protected override void OnNextTraining()
        {
            base.OnNextTraining();
            GameController.instance.OnNextTraining();
        }
        protected override void OnContinueTraining()
        {
            base.OnContinueTraining();
            GameController.instance.OnContinueTraining();
        }

        /// <summary>
        /// Sets startEngineByStart2 so the game that follows starts with that flag. It then raises
        /// onEngineSwitch, which Init wires to GameController.TutSwitchToGame.
        /// </summary>
        protected override void TutorialToGame()
        {
            base.TutorialToGame();
            startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        /// <summary>
        /// Reached through onRecordReady in normal and training, and hands the current record to
        /// GameController.
        /// </summary>
        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }
        /// <summary>
        /// Stores the app's highest self score on the model, then passes the data to the normal or
        /// training engine. Other engines get only the stored score.
        /// </summary>
        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            gameDataModel.highestSelfScore = data.highestSelfScore;
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                {
                    if (GENormal.onGameEndDataFromAppToGame != null)
                        GENormal.onGameEndDataFromAppToGame.Invoke(data);
                    break;
                }
                case GameController.GameEngine.training:
                {
                    if (GETraining.onGameEndDataFromAppToGame != null)
                        GETraining.onGameEndDataFromAppToGame.Invoke(data);
                    break;
                }
            }
        }
        /// <summary>
        /// Forwards the tutorial engine's progress list to GameController without changing it.
        /// </summary>
        protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress)
        {
            GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
        }
        /// <summary>
        /// This is the onEngineReady handler for all four engines.
        /// </summary>
        protected override void GameStart()
        {
            base.GameStart();
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                {
                    StartCoroutine(GENormal.GameStart(startEngineByStart2));
                    break;
                }
                case GameController.GameEngine.training:
                {
                    StartCoroutine(GETraining.GameStart(startEngineByStart2));
                    break;
                }
                case GameController.GameEngine.interactiveTutorial:
                {
                    // The argument is true when normal or training was redirected into the
                    // tutorial, and false when the tutorial itself was requested.
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine != targetGameEngine));
                    break;
                }
                case GameController.GameEngine.replay:
                {
                    // Replay always starts with false and ignores startEngineByStart2.
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
                }
            }

            // The flag is reset after the coroutines have received its value, so a restart or
            // tutorial switch affects only the next start.
            startEngineByStart2 = false;
        }

        /// <summary>
        /// A public hook for after the game start completes; it sets up the idle popup and starts
        /// the checker only when the model has idle checking enabled.
        /// </summary>
        public void GameStartEnd()
        {
            if (gameDataModel.hasIdleChecker) // 啟動閒置判定
            {
                IdleCheckerViewSetup();
                StartIdleChecker();
            }
        }

        /// <summary>
        /// Only waits for the base end sequence. It is reached from the normal and training
        /// engines' onGameEnd events.
        /// </summary>
        protected override IEnumerator GameEnd()
        {
            yield return StartCoroutine(base.GameEnd());
        }

        /// <summary>
        /// Runs GameExit before raising onEngineExit, which Init wires to GameController.BackToApp.
        /// Each engine reaches this method through its own onEngineExit.
        /// </summary>
        private void BackToApp()
        {
            GameExit();
            onEngineExit?.Invoke();
        }

        protected override void GameExit()
        {
            base.GameExit();
        }

        /// <summary>
        /// Stops the checker, then asks the normal or training engine to finish the game. For the
        /// other engines it only stops the checker.
        /// </summary>
        private void IdleCheckerForcedFinish()
        {
            StopIdleChecker();
            if (currentGameEngine == GameController.GameEngine.normal)
                GENormal.IdleCheckerForcedFinish();
            else if (currentGameEngine == GameController.GameEngine.training)
                GETraining.IdleCheckerForcedFinish();
        }
        /// <summary>
        /// Registers the timeout and popup callbacks with the checker and sets the popup's confirm
        /// and cancel actions. Cancel restores the input state that IdleCheckerCallPopup changed,
        /// but only once the popup has finished closing.
        /// </summary>
        private void IdleCheckerViewSetup()
        {
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            commonUI.IdlePopupSetup(() =>
            {
                // PopUp confirm button -> 強制結束遊戲
                IdleCheckerForcedFinish();
                idleChecker.PopUpConfirm();
                commonUI.IdlePopOff(null);
            }, () =>
            {
                // PopUp cancel button -> 清除諮詢次數，關閉 PopUp，Reset Timer，開啟輸入
                idleChecker.PopUpCancel();
                commonUI.IdlePopOff(() =>
                {
                    if (currentGameEngine == GameController.GameEngine.normal)
                    {
                        GENormal.EnableInput(InputGroupType.game);
                        GENormal.EnableInput(InputGroupType.hud);
                        GENormal.DisableInput(InputGroupType.commonUI);
                    }
                    else if (currentGameEngine == GameController.GameEngine.training)
                    {
                        GETraining.EnableInput(InputGroupType.game);
                        GETraining.EnableInput(InputGroupType.hud);
                        GETraining.DisableInput(InputGroupType.commonUI);
                    }
                });
            });
        }
        /// <summary>
        /// Blocks game and HUD input and enables common UI input so that only the popup can be
        /// used, then shows the popup.
        /// </summary>
        private void IdleCheckerCallPopup()
        {
            if (currentGameEngine == GameController.GameEngine.normal)
            {
                GENormal.DisableInput(InputGroupType.game);
                GENormal.DisableInput(InputGroupType.hud);
                GENormal.EnableInput(InputGroupType.commonUI);
            }
            else if (currentGameEngine == GameController.GameEngine.training)
            {
                GETraining.DisableInput(InputGroupType.game);
                GETraining.DisableInput(InputGroupType.hud);
                GETraining.EnableInput(InputGroupType.commonUI);
            }
            commonUI.IdlePopIn();
        }
        private void StartIdleChecker()
        {
            idleChecker.StartChecker();
        }
        private void StopIdleChecker()
        {
            idleChecker.StopChecker();
        }

        /// <summary>
        /// Stops the idle checker while paused so that pause time is not counted toward idling, and
        /// PauseMenuResumeGame starts it again.
        /// </summary>
        public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData)
        {
            if (gameDataModel.hasIdleChecker)
                StopIdleChecker();

            commonUI.ShowPauseMenu(currentGameEngine, hudDataClass, pauseData);
        }
        public void PauseMenuResumeGame()
        {
            if (gameDataModel.hasIdleChecker)
                StartIdleChecker();
            commonUI.PauseMenuResumeGame();
        }
    }

    /// <summary>
    /// Holds one label's data: the shown text, the hidden value and an optional extra text that
    /// defaults to null. The constructor does not set typeIndex and posIndex, so they stay 0 until
    /// assigned.
    /// </summary>
    [Serializable]
    public class LabelAttr
    {
        public string displayText;
        public int actualValue; // hidden
        public string discountText;
        public int typeIndex;
        public int posIndex;

        public LabelAttr(string _displayText, int _actualValue, string _discountValue = null)
        {
            displayText = _displayText;
            actualValue = _actualValue;
            discountText = _discountValue;
        }
    }

    /// <summary>
    /// A concrete subclass is needed for Unity to serialize a generic UnityEvent. This one carries
    /// the clicked LabelView and its pointer data.
    /// </summary>
    [Serializable]
    public class OnLabelClickedEvent : UnityEvent<LabelView, UnityEngine.EventSystems.PointerEventData>
    {
    }
}
