/*
 * Coordinates one session of the hiking game by choosing one of four engines (normal, training,
 * interactive tutorial or replay) and wiring it to GameController. Init first loads tutorial data,
 * which may swap a normal or training start for a forced tutorial. It then prepares the data
 * models for the chosen engine, rebinds every event and starts that engine's Init coroutine. When
 * the engine signals it is ready, GameStart runs the matching start coroutine and clears the
 * one-shot startEngineByStart2 flag. The idle checker is used only when
 * gameDataModel.hasIdleChecker is set. It is wired in GameStartEnd, stopped for the pause menu and
 * ended through IdleCheckerForcedFinish.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using static GameController;
using UnityEngine;
using UnityEngine.Events;

namespace m010_hiking
{
    public class GameGM : GameGMBase<GameGM>
    {
        /// <summary>
        /// Only the engine matching currentGameEngine is initialised and driven in a session; the
        /// others stay idle.
        /// </summary>
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;

        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;

        public GridViewPresenter gridViewPresenter;
        public BackgroundViewPresenter backgroundViewPresenter;

        public MapView mapView;

        public CanvasInputReceiver gameCanvasInput;

        void Awake()
        {
            // Sets the singleton that GameDataModel.SetTargetScore and the replay loader read, so
            // Awake has to run before Init.
            instance = this;
        }

        public override void Init(GameEngine gameEngine, Dictionary<string, object> datas = null)
	    {
            base.Init(gameEngine, datas);
            // With multi-touch off, Unity reports only the first touch, so one finger drives the
            // game at a time.
            Input.multiTouchEnabled = false;

            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            // The tutorial progress is handed to the tutorial engine before the forced-tutorial
            // check below.
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            // Only normal and training targets can be redirected. targetGameEngine keeps its
            // value, and GameStart later compares the two fields to detect a forced tutorial.
            switch (targetGameEngine)
            {
                case GameEngine.normal:
                case GameEngine.training:
                    if (GETutorial.CheckIfForceTutorial())
                    {
                        currentGameEngine = GameEngine.interactiveTutorial;
                    }
                    break;
            }

            // Keeps the level inside 1 to 30, so 0 becomes 1 and 45 becomes 30, before it is used
            // as the levelSetting key.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);
            switch (currentGameEngine)
            {
                case GameEngine.normal:
                case GameEngine.training:
                    // The settings loaded here feed BasicSetup. InitGameData must run before
                    // BasicSetup because it resets targetScore to 0.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameEngine.interactiveTutorial:
                    // The tutorial path prepares only tutorial data; gameDataModel is left
                    // unloaded.
                    tutorialDataModel.SetTutorial();
                    break;
                case GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();

                    // A record handed in through datas wins; the streaming-assets file is read
                    // only when none arrived, and without it control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        string readFilePath = Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (File.Exists(readFilePath))
                        {
                            string recordData = File.ReadAllText(readFilePath);
                            instance.gameRecordModel.record = PelraVio.JsonHandler.Deserialize<GameRecord>(recordData);
                            Debug.Log("Get Path Record");
                            Debug.Log(recordData);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            // Returning here skips the UI setup and all engine wiring below.
                            return;
                        }
                    }

                    // start_level is not clamped like serverLevel.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
            }

            commonUI.Init();
            // Volumes come from the inherited gameAudioSettings and are applied once the common UI
            // is initialised.
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);
            switch (currentGameEngine)
            {
                case GameEngine.normal:
                    // The delegate is replaced rather than added to, so end-of-game data from the
                    // app reaches only OnGameEndDataFromAppToGame.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;

                    // Every event is cleared before a listener is added, so running Init again
                    // does not stack duplicate handlers.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    // An exit from the engine goes to the private BackToApp. That runs GameExit
                    // and then fires onEngineExit, which is bound to GameController.BackToApp just
                    // above.
                    GENormal.onEngineExit.AddListener(BackToApp);

                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // The engine's signal is relayed through this class's onRecordReady. Its
                    // listener, OnRecordIsReady, passes gameRecordModel.record to GameController.
                    GENormal.onRecordReady.AddListener(() =>
                    {
                        onRecordReady?.Invoke();
                    });

                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);

                    GENormal.onEngineReady.RemoveAllListeners();
                    GENormal.onEngineReady.AddListener(GameStart);

                    GENormal.onGameEnd.RemoveAllListeners();
                    GENormal.onGameEnd.AddListener(() =>
                    {
                        // GameEnd is started by its name as a string.
                        StartCoroutine("GameEnd");
                    });

                    // The idle timer is prepared only for normal and training; the tutorial and
                    // replay branches never call this.
                    InitIdleChecker();
                    StartCoroutine(GENormal.Init(backgrounds));
                    break;
                case GameEngine.training:
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;

                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETraining.onEngineExit.RemoveAllListeners();
                    GETraining.onEngineExit.AddListener(BackToApp);

                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GETraining.onRecordReady.RemoveAllListeners();
                    GETraining.onRecordReady.AddListener(() =>
                    {
                        onRecordReady?.Invoke();
                    });

                    // These two events exist only on the training path and are forwarded to
                    // GameController through the overrides below.
                    GETraining.onNextTraining.RemoveAllListeners();
                    GETraining.onNextTraining.AddListener(OnNextTraining);

                    GETraining.onContinueTraining.RemoveAllListeners();
                    GETraining.onContinueTraining.AddListener(OnContinueTraining);

                    GETraining.onEngineReady.RemoveAllListeners();
                    GETraining.onEngineReady.AddListener(GameStart);

                    GETraining.onGameEnd.RemoveAllListeners();
                    GETraining.onGameEnd.AddListener(() =>
                    {
                        StartCoroutine("GameEnd");
                    });

                    InitIdleChecker();
                    StartCoroutine(GETraining.Init(backgrounds));
                    break;
                case GameEngine.interactiveTutorial:
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETutorial.onEngineExit.RemoveAllListeners();
                    GETutorial.onEngineExit.AddListener(BackToApp);

                    onEngineSwitch.RemoveAllListeners();
                    // The tutorial engine's own switch goes to TutorialToGame, which sets
                    // startEngineByStart2 and then fires this event.
                    onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);

                    GETutorial.onEngineReady.RemoveAllListeners();
                    GETutorial.onEngineReady.AddListener(GameStart);

                    GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
                    GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);
                    GETutorial.onEngineSwitch.RemoveAllListeners();
                    GETutorial.onEngineSwitch.AddListener(TutorialToGame);

                    StartCoroutine(GETutorial.Init(backgrounds));
                    break;
                case GameEngine.replay:
                    // Replay binds only exit and ready, with no record, game-end or idle handling.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GEReplay.onEngineExit.RemoveAllListeners();
                    GEReplay.onEngineExit.AddListener(BackToApp);

                    GEReplay.onEngineReady.RemoveAllListeners();
                    GEReplay.onEngineReady.AddListener(GameStart);

                    StartCoroutine(GEReplay.Init(backgrounds));
                    break;
            }
        }

        private void InitIdleChecker()
        {
            // Falls back to an IdleChecker on this same GameObject when none is assigned.
            if (gameDataModel.hasIdleChecker)
            {
                if (idleChecker == null)
                    idleChecker = GetComponent<IdleChecker>();
                idleChecker.InitTimer(gameTimer);
            }
        }

        void Start()
        {

        }

        void Update()
        {

        }

        void PauseOn()
        {
        }

        void PauseOff()
        {
        }

        protected override void OnEngineRestart(GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine, mid_game_restart);
            // Stored so the next GameStart passes the mid-game-restart flag to the engine.
            startEngineByStart2 = mid_game_restart;
            GameController.instance.OnEngineRestart(engine);
        }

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

        protected override void TutorialToGame()
        {
            base.TutorialToGame();
            // Makes the next GameStart pass true to the engine that follows the tutorial.
            startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            // The best score is stored for every engine, but only normal and training forward the
            // data to their engine.
            gameDataModel.highestSelfScore = data.highestSelfScore;
            switch (currentGameEngine)
            {
                case GameEngine.normal:
                    GENormal.onGameEndDataFromAppToGame?.Invoke(data);
                    break;
                case GameEngine.training:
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
            switch (currentGameEngine)
            {
                case GameEngine.normal:
                    // GameStart passes the one-shot startEngineByStart2 flag to the engine and
                    // then clears it.
                    StartCoroutine(GENormal.GameStart(startEngineByStart2));
                    break;
                case GameEngine.training:
                    StartCoroutine(GETraining.GameStart(startEngineByStart2));
                    break;
                case GameEngine.interactiveTutorial:
                    // True only when the tutorial was forced in place of another target. For
                    // example, a normal start redirected by CheckIfForceTutorial passes true,
                    // while a tutorial that was itself the target passes false.
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameEngine.replay:
                    // Replay always starts with false.
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
            }
            // Cleared after every start, so only the first start after a restart or a tutorial
            // switch sees true.
            startEngineByStart2 = false;
        }

        /// <summary>
        /// The idle popup and timer are set up here, not in GameStart, and only when the data model
        /// enables idle checking.
        /// </summary>
        public void GameStartEnd()
        {
            if (gameDataModel.hasIdleChecker)
            {
                IdleCheckerViewSetup();
                StartIdleChecker();
            }
        }

        protected override IEnumerator GameEnd()
        {
            yield return StartCoroutine(base.GameEnd());
        }

        void BackToApp()
        {
            // GameExit runs before the exit event is fired, so it finishes before control returns
            // to GameController.
            GameExit();
            onEngineExit?.Invoke();
        }

        protected override void GameExit()
        {
            base.GameExit();
        }

        private void IdleCheckerForcedFinish()
        {
            // The timer is stopped before the engine is told to finish.
            StopIdleChecker();
            if (currentGameEngine == GameEngine.normal)
            {
                GENormal.IdleCheckerForcedFinish();
            }
            else if (currentGameEngine == GameEngine.training)
            {
                GETraining.IdleCheckerForcedFinish();
            }
        }

        /// <summary>
        /// Confirm stops the timer, ends the game and closes the popup. Cancel closes the popup and
        /// then gives input back to the game and HUD, undoing IdleCheckerCallPopup.
        /// </summary>
        private void IdleCheckerViewSetup()
        {
            // The first callback runs a forced finish and the second opens the popup.
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            commonUI.IdlePopupSetup(() =>
            {
                IdleCheckerForcedFinish();
                idleChecker.PopUpConfirm();
                commonUI.IdlePopOff(null);
            }, () =>
            {
                idleChecker.PopUpCancel();
                commonUI.IdlePopOff(() =>
                {
                    if (currentGameEngine == GameEngine.normal)
                    {
                        GENormal.EnableInput(InputGroupType.game);
                        GENormal.EnableInput(InputGroupType.hud);
                        GENormal.DisableInput(InputGroupType.commonUI);
                    }
                    else if (currentGameEngine == GameEngine.training)
                    {
                        GETraining.EnableInput(InputGroupType.game);
                        GETraining.EnableInput(InputGroupType.hud);
                        GETraining.DisableInput(InputGroupType.commonUI);
                    }
                });
            });
        }

        private void IdleCheckerCallPopup()
        {
            if (currentGameEngine == GameEngine.normal)
            {
                // Game and HUD input are switched off and common-UI input on, so only the popup
                // responds while it is shown.
                GENormal.DisableInput(InputGroupType.game);
                GENormal.DisableInput(InputGroupType.hud);
                GENormal.EnableInput(InputGroupType.commonUI);
            }
            else if (currentGameEngine == GameEngine.training)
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

        public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData)
        {
            // Stops the idle timer so time on the pause menu is not counted as idle;
            // PauseMenuResumeGame starts it again.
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
