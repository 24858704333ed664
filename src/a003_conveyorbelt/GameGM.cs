/*
 * Runs a conveyor belt game session. It picks the engine mode, prepares the data models and shared
 * views, and connects one of four engine components (normal, training, tutorial, replay) to
 * GameController through events. Init first loads tutorial state, which can turn a normal or
 * training launch into the interactive tutorial. It then loads level data and wires the chosen
 * engine's events, except in normal mode, where the wiring waits for LevelClicked after a level is
 * picked. Engines report readiness, records, game end and exit back through these events.
 * GameStart starts the engine coroutine and, when enabled, the idle checker. startEngineByStart2
 * carries a one-shot flag from a restart or a tutorial switch into the next GameStart.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using PelraVio;
using UnityEngine;
using UnityEngine.UI;

namespace a003_conveyorbelt
{
    /// <summary>
    /// Game Master
    /// 遊戲核心邏輯都在這支 Script
    /// </summary>
    public class GameGM : GameGMBase<GameGM>
    {
        /// <summary>
        /// Engine components set in the Inspector; only the one that matches currentGameEngine is
        /// initialized and wired.
        /// </summary>
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;

        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;
        public SharedGameViewPresenter sharePresenter;
        public BackgroundViewPresenter backgroundViewPresenter;
        public LevelSelectViewPresenter levelSelectPresenter;
        public SwitchViewPresenter switchPresenter;
        public RoadViewPresenter roadPresenter;
        public EndPointViewPresenter endPointPresenter;
        public LevelPrefabViewPresenter levelPrefabPresenter;
        public BoxViewPresenter boxPresenter;
        public CanvasInputReceiver gameCanvasInput;

        /// <summary>
        /// Set in Awake, which Unity runs before Start, so lookups through instance work from then
        /// on.
        /// </summary>
        void Awake()
        {
            instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            // base.Init runs before any of the mode checks below.
            base.Init(gameEngine, datas);

            // Multi-touch is turned off so that only one touch drives input.
            Input.multiTouchEnabled = false;

            // Tutorial progress is handed to GETutorial before CheckIfForceTutorial is asked, so
            // the forced-tutorial check sees it.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);
            // Only normal and training launches can be redirected to the interactive tutorial.
            // targetGameEngine keeps the requested mode, and GameStart later compares the two.
            switch (targetGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    if (GETutorial.CheckIfForceTutorial())
                    {
                        currentGameEngine = GameController.GameEngine.interactiveTutorial;
                    }

                    break;
                default:
                    break;
            }
            // Clamped to 1..30 before any level load uses it, so 0 becomes 1 and 45 becomes 30.
            serverLevel = Mathf.Clamp(serverLevel,1,30);
            Debug.Log("Level :" + serverLevel);
            switch (currentGameEngine)
            {
				// Normal mode loads data but skips BasicSetup; the level comes later from the
				// player's pick in LevelClicked.
				case GameController.GameEngine.normal:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameController.GameEngine.training:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // Training has no level selection, so it loads the server level right away.
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    // The interactive tutorial sets up tutorial data only and leaves gameDataModel
                    // untouched here.
                    tutorialDataModel.SetTutorial();
                    break;
                case GameController.GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record passed in, replay falls back to a JSON file in
                    // StreamingAssets; if that file is also absent, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        var filePath = Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (File.Exists(filePath))
                        {
                            var dataAsJson = File.ReadAllText(filePath);
                            GameGMBase<GameGM>.instance.gameRecordModel.record =
                                JsonHandler.Deserialize<GameRecord>(dataAsJson);
                            Debug.Log("Get Path Record");
                            Debug.Log(dataAsJson);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            return;
                        }
                    }
                    // start_level is nullable, and .Value throws when the record has no start
                    // level.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                default:
                    break;
            }
            // Shared UI and background setup run for every mode that reaches this point.
            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);
            backgroundViewPresenter.Init();
            if (!backgroundViewPresenter.GetCurrentBackground())//防止重複init
            {
                backgroundViewPresenter.SetupBackground(backgrounds);
            }

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    levelSelectPresenter.Init(serverLevel);
                    // Listeners are cleared before being added, here and below, so a repeated Init
                    // never attaches the same handler twice.
                    levelSelectPresenter.onBackSelected.RemoveAllListeners();
                    levelSelectPresenter.onBackSelected.AddListener(BackClicked);
                    levelSelectPresenter.onLevelSelected.RemoveAllListeners();
                    levelSelectPresenter.onLevelSelected.AddListener(LevelClicked);
                    break;
                case GameController.GameEngine.training:
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    //不用選關
                    break;
                case GameController.GameEngine.replay:
                    //不用選關
                    break;
                default:
                    break;
            }

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    break;
                case GameController.GameEngine.training:
                    // Assigning null first drops any earlier subscribers, so only this handler
                    // receives game-end data from the app.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish += OnGameEndDataFromAppToGame;
                    // Exit chain: the engine's onEngineExit calls BackToApp, which runs GameExit
                    // and then raises this onEngineExit, which hands control back to
                    // GameController.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETraining.onEngineExit.RemoveAllListeners();
                    GETraining.onEngineExit.AddListener(BackToApp);
                    // Record chain: the engine's onRecordReady raises this onRecordReady, whose
                    // handler OnRecordIsReady passes gameRecordModel.record to GameController.
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GETraining.onRecordReady.RemoveAllListeners();
                    GETraining.onRecordReady.AddListener(() => { onRecordReady?.Invoke(); });
                    GETraining.onNextTraining.RemoveAllListeners();
                    GETraining.onNextTraining.AddListener(OnNextTraining);
                    GETraining.onContinueTraining.RemoveAllListeners();
                    GETraining.onContinueTraining.AddListener(OnContinueTraining);
                    GETraining.onEngineReady.RemoveAllListeners();
                    GETraining.onEngineReady.AddListener(GameStart);
                    GETraining.onGameEnd.RemoveAllListeners();
                    // The coroutine is started by name, so the string must match the GameEnd
                    // method name exactly.
                    GETraining.onGameEnd.AddListener(() => { StartCoroutine("GameEnd"); });
                    // The idle checker is bound to gameTimer before the engine coroutine starts.
                    InitIdleChecker();
                    // Engine setup runs as a coroutine; its onEngineReady, wired above, leads to
                    // GameStart.
                    StartCoroutine(GETraining.Init(backgrounds));
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETutorial.onEngineExit.RemoveAllListeners();
                    GETutorial.onEngineExit.AddListener(BackToApp);
                    onEngineSwitch.RemoveAllListeners();
                    // The tutorial switch goes through TutorialToGame, which raises this
                    // onEngineSwitch and so reaches GameController.TutSwitchToGame.
                    onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);
                    GETutorial.onEngineReady.RemoveAllListeners();
                    GETutorial.onEngineReady.AddListener(GameStart);
                    GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
                    GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);
                    GETutorial.onEngineSwitch.RemoveAllListeners();
                    GETutorial.onEngineSwitch.AddListener(TutorialToGame);
                    StartCoroutine(GETutorial.Init(backgrounds));
                    break;
                // Replay wires only exit and ready; it has no record, game-end, restart or
                // idle-checker handling.
                case GameController.GameEngine.replay:
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GEReplay.onEngineExit.RemoveAllListeners();
                    GEReplay.onEngineExit.AddListener(BackToApp);
                    GEReplay.onEngineReady.RemoveAllListeners();
                    GEReplay.onEngineReady.AddListener(GameStart);
                    StartCoroutine(GEReplay.Init(backgrounds));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the level has no idle checker. Otherwise it looks up the IdleChecker
        /// component once, caches it, and binds it to gameTimer.
        /// </summary>
        private void InitIdleChecker()
        {
            if (gameDataModel.hasIdleChecker)
            {
                if (idleChecker == null)
                {
                    idleChecker = GetComponent<IdleChecker>();
                }

                idleChecker.InitTimer(gameTimer);
            }
        }

        void Start()
        {
        }

        void Update()
        {
        }

        /// <summary>
        /// Sets the exit target to GameController before leaving, because in normal mode the full
        /// exit chain is wired only after a level is picked.
        /// </summary>
        void BackClicked()
        {
            onEngineExit.RemoveAllListeners();
            onEngineExit.AddListener(GameController.instance.BackToApp);
            BackToApp();
        }

        void DisableLevel()
        {
            levelSelectPresenter.SwitchOff();
        }

        void LevelClicked(LevelSelectButtonView lsbv)
        {
            // Listeners are removed first so that a second click cannot start the level again.
            levelSelectPresenter.onLevelSelected.RemoveAllListeners();

			switch (currentGameEngine)
                {
                case GameController.GameEngine.normal:
                    GENormal.onDisableLevelSelect.RemoveAllListeners();
                    GENormal.onDisableLevelSelect.AddListener(DisableLevel);
                    // Loads the picked level's settings before the engine is wired and
                    // initialized.
                    gameDataModel.BasicSetup(lsbv.level);
                    break;
                case GameController.GameEngine.training:
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    //默認不會選關
                    break;
                case GameController.GameEngine.replay:
                    //不會選關
                    break;
                default:
                    break;
            }
            
			switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    // Same wiring as training in Init, with onEngineRestart in place of the next
                    // and continue training events.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish += OnGameEndDataFromAppToGame;
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    GENormal.onRecordReady.AddListener(() => { onRecordReady?.Invoke(); });
                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);
                    GENormal.onEngineReady.RemoveAllListeners();
                    GENormal.onEngineReady.AddListener(GameStart);
                    GENormal.onGameEnd.RemoveAllListeners();
                    GENormal.onGameEnd.AddListener(() => { StartCoroutine("GameEnd"); });
                    InitIdleChecker();
                    StartCoroutine(GENormal.Init(backgrounds));
                    break;
                case GameController.GameEngine.training:
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    //默認不會選關
                    break;
                case GameController.GameEngine.replay:
                    //不會選關
                    break;
                default:
                    break;
            }
        }

        void PauseOn()
        {
        }

        void PauseOff()
        {
        }

        /// <summary>
        /// Stores whether the restart happened mid-game so the next GameStart passes it to the
        /// engine, then lets GameController restart.
        /// </summary>
        protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine, mid_game_restart);
            startEngineByStart2 = mid_game_restart;
            GameController.instance.OnEngineRestart(engine);
        }

        /// <summary>
        /// Runs the base handling, then lets GameController move on to the next training.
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
        /// Sets the one-shot flag before raising onEngineSwitch, so the next GameStart passes true
        /// to the engine.
        /// </summary>
        protected override void TutorialToGame()
        {
            base.TutorialToGame();
            startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        /// <summary>
        /// Forwards the current record from gameRecordModel to GameController.
        /// </summary>
        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        /// <summary>
        /// Stores the app's highest self score, then passes the data on to the running engine;
        /// other modes only store the score.
        /// </summary>
        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            gameDataModel.highestSelfScore = data.highestSelfScore;
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    GENormal.onGameEndDataFromAppToGame?.Invoke(data);
                    break;
                case GameController.GameEngine.training:
                    GETraining.onGameEndDataFromAppToGame?.Invoke(data);
                    break;
            }
        }

        protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress)
        {
            GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
        }

        protected override void GameStart()
        {
            base.GameStart();
            // Normal and training start the engine with the one-shot flag and, if the level has
            // one, start the idle checker.
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    StartCoroutine(GENormal.GameStart(startEngineByStart2));
                    if (gameDataModel.hasIdleChecker)
                    {
                        IdleCheckerViewSetup();
                        StartIdleChecker();
                    }

                    break;
                case GameController.GameEngine.training:
                    StartCoroutine(GETraining.GameStart(startEngineByStart2));
                    if (gameDataModel.hasIdleChecker)
                    {
                        IdleCheckerViewSetup();
                        StartIdleChecker();
                    }

                    break;
                case GameController.GameEngine.interactiveTutorial:
                    // Tells the tutorial whether it replaced the requested mode: a normal launch
                    // forced into the tutorial passes true.
                    StartCoroutine(
                        GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameController.GameEngine.replay:
                    // Replay always starts with false, whatever the flag holds.
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
                default:
                    break;
            }

            // Reset after use so the flag affects only one start.
            startEngineByStart2 = false;
        }

        protected override IEnumerator GameEnd()
        {
            // Waits until the base class's end sequence has finished.
            yield return StartCoroutine(base.GameEnd());
        }

        private void BackToApp() //離開遊戲，回到app
        {
            GameExit();
            onEngineExit?.Invoke();
        }

        protected override void GameExit()
        {
            base.GameExit();
        }

        /// <summary>
        /// Stops the checker first, then ends the round on the normal or training engine; other
        /// modes only stop the checker.
        /// </summary>
        private void IdleCheckerForcedFinish()
        {
            StopIdleChecker();

            if (currentGameEngine == GameController.GameEngine.normal)
            {
                GENormal.IdleCheckerForcedFinish();
            }
            else if (currentGameEngine == GameController.GameEngine.training)
            {
                GETraining.IdleCheckerForcedFinish();
            }
        }

        /// <summary>
        /// Registers the timeout and popup callbacks. The popup's confirm action ends the round and
        /// confirms to the checker; its cancel action restores HUD input and tells the checker it
        /// was cancelled. Both close the popup.
        /// </summary>
        private void IdleCheckerViewSetup()
        {
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            commonUI.IdlePopupSetup(() =>
            {
                IdleCheckerForcedFinish();
                idleChecker.PopUpConfirm();
                commonUI.IdlePopOff(null);
            }, () =>
            {
                commonUI.hud.SetInteractable(true);
                idleChecker.PopUpCancel();
                commonUI.IdlePopOff(null);
            });
        }

        private void IdleCheckerCallPopup()
        {
            // HUD input stays blocked while the popup shows; the cancel action set in
            // IdleCheckerViewSetup turns it back on.
            commonUI.hud.SetInteractable(false);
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
        /// The idle checker is stopped while the menu is open and restarted by PauseMenuResumeGame,
        /// so time spent paused does not count as idle.
        /// </summary>
        public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData)
        {
            if (gameDataModel.hasIdleChecker)
            {
                StopIdleChecker();
            }
            commonUI.ShowPauseMenu(currentGameEngine, hudDataClass, pauseData);
        }

        public void PauseMenuResumeGame()
        {
            if (gameDataModel.hasIdleChecker)
            {
                StartIdleChecker();
            }

            commonUI.PauseMenuResumeGame();
        }
    }
}
