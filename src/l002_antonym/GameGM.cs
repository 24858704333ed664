/*
 * Runs one session of the antonym game. Init loads tutorial progress and may turn a normal or
 * training launch into the interactive tutorial. It then prepares the data model for the chosen
 * mode, connects the matching engine's UnityEvents to this class and to GameController, and starts
 * that engine's Init coroutine. When the engine reports it is ready, GameStart starts the engine's
 * game coroutine and passes along the startEngineByStart2 flag that restarts and tutorial switches
 * set. Exits run from the engine through BackToApp and onEngineExit to GameController. In normal
 * and training mode with hasIdleChecker set, an IdleChecker shows a popup that can force the
 * engine to finish, and the pause menu suspends that checker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelraVio;
using System.IO;
using UnityEngine.Events;

namespace l002_antonym
{
    public class GameGM : GameGMBase<GameGM>
    {
        /// <summary>
        /// There is one engine per mode. Init wires and initialises only the engine matching
        /// currentGameEngine and leaves the other three untouched.
        /// </summary>
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;

        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;
        //---uiPresenter
        public BackgroundViewPresenter backgroundViewPresenter;
        public BubbleViewPresenter bubblePresenter;
        public BoundaryViewPresenter boundaryPresenter;
        public SharedGameViewPresenter sharePresenter;
        public CanvasInputReceiver gameCanvasInput;

        /// <summary>
        /// Sets the shared singleton before Init runs. GameDataModel.SetTargetScore and the replay
        /// fallback reach this object through GameGMBase&lt;GameGM&gt;.instance, so this must
        /// happen first.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);
            // Unity reports only one touch at a time while this game runs.
            Input.multiTouchEnabled = false;
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            // Progress is handed to the tutorial engine first, so CheckIfForceTutorial can be
            // asked right after.
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);
            // A normal or training launch becomes the interactive tutorial when the tutorial
            // engine demands it. targetGameEngine keeps the requested mode, and GameStart later
            // compares the two to tell a forced tutorial from a chosen one.
            switch (targetGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    if (GETutorial.CheckIfForceTutorial())
                    {
                        currentGameEngine = GameController.GameEngine.interactiveTutorial;
                    }
                    break;
            }
            //---
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);
            // LoadDatas must run before InitGameData and BasicSetup, because BasicSetup reads the
            // level settings that LoadDatas supplies.
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                // The tutorial path only prepares tutorialDataModel; gameDataModel is not loaded
                // or set up here.
                case GameController.GameEngine.interactiveTutorial:
                    tutorialDataModel.SetTutorial();
                    break;
                case GameController.GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record passed in, replay falls back to a record file in
                    // StreamingAssets; if that file is also absent, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        string pathToJson = Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (File.Exists(pathToJson))
                        {
                            string json = File.ReadAllText(pathToJson);
                            GameGMBase<GameGM>.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(json);
                            Debug.Log("Get Path Record");
                            Debug.Log(json);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            return;
                        }
                    }
                    // Replay uses the level stored in the record instead of serverLevel.
                    // start_level is nullable, so .Value throws if the record has no level.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
            }
            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);
            // Every event is cleared with RemoveAllListeners before AddListener, and the app
            // callback is set to null before +=. This keeps a repeated Init, for example after a
            // restart, from stacking duplicate handlers.
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    // The app sends end-of-game data back through this callback, and
                    // OnGameEndDataFromAppToGame passes it on to the engine.
                    GameController.instance.onAfterGameDataProcessFinish += OnGameEndDataFromAppToGame;

                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);

                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // Relays the engine's record event to this class's onRecordReady, whose
                    // listener OnRecordIsReady hands the record to GameController.
                    GENormal.onRecordReady.AddListener(() =>
                    {
                        if (onRecordReady != null)
                        {
                            onRecordReady.Invoke();
                        }
                    });

                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);
                    GENormal.onEngineReady.RemoveAllListeners();
                    // When the engine signals it is ready, GameStart starts its game coroutine.
                    GENormal.onEngineReady.AddListener(GameStart);

                    GENormal.onGameEnd.RemoveAllListeners();
                    GENormal.onGameEnd.AddListener(() =>
                    {
                        // Started by name, so this runs the GameEnd override on this class.
                        StartCoroutine("GameEnd");
                    });
                    // Only normal and training set up the idle checker; tutorial and replay do
                    // not.
                    InitIdleChecker();
                    StartCoroutine(GENormal.Init(backgrounds));
                    break;


                case GameController.GameEngine.training:
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish += OnGameEndDataFromAppToGame;

                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETraining.onEngineExit.RemoveAllListeners();
                    GETraining.onEngineExit.AddListener(BackToApp);

                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GETraining.onRecordReady.RemoveAllListeners();
                    GETraining.onRecordReady.AddListener(() =>
                    {
                        if (onRecordReady != null)
                        {
                            onRecordReady.Invoke();
                        }
                    });

                    // Training mode also forwards next and continue requests through the overrides
                    // below to GameController.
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

                case GameController.GameEngine.interactiveTutorial:
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETutorial.onEngineExit.RemoveAllListeners();
                    GETutorial.onEngineExit.AddListener(BackToApp);

                    // The tutorial has no record or game-end wiring. When it finishes, the
                    // engine's onEngineSwitch calls TutorialToGame, which raises this
                    // onEngineSwitch, which in turn calls GameController.TutSwitchToGame.
                    onEngineSwitch.RemoveAllListeners();
                    onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);
                    GETutorial.onEngineReady.RemoveAllListeners();
                    GETutorial.onEngineReady.AddListener(GameStart);

                    GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
                    GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);
                    GETutorial.onEngineSwitch.RemoveAllListeners();
                    GETutorial.onEngineSwitch.AddListener(TutorialToGame);
                    StartCoroutine(GETutorial.Init(backgrounds));
                    break;

                // Replay wires only exit and ready. It has no record, game-end or idle handling.
                case GameController.GameEngine.replay:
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

        /// <summary>
        /// Runs only when the data model enables the idle checker. The IdleChecker component is
        /// fetched from this GameObject on first use and kept, and its timer is bound to gameTimer.
        /// GameStartEnd later registers the callbacks and starts it.
        /// </summary>
        private void InitIdleChecker()
        {
            if (gameDataModel.hasIdleChecker)
            {
                if (idleChecker == null)
                {
                    idleChecker = this.GetComponent<IdleChecker>();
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

        void PauseOn()
        {
        }

        void PauseOff()
        {
        }

        /// <summary>
        /// mid_game_restart is kept in startEngineByStart2, so the next GameStart passes it to the
        /// engine; GameController then performs the restart.
        /// </summary>
        protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine, mid_game_restart);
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

        /// <summary>
        /// Sets startEngineByStart2 so the game that follows the tutorial starts with true, then
        /// raises onEngineSwitch, which Init points at GameController.TutSwitchToGame.
        /// </summary>
        protected override void TutorialToGame()
        {
            base.TutorialToGame();
            startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        /// <summary>
        /// Stores the app's highestSelfScore in the data model first, then forwards the data to the
        /// active engine. In any mode other than normal or training, only the score is stored.
        /// </summary>
        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            gameDataModel.highestSelfScore = data.highestSelfScore;
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    if (GENormal.onGameEndDataFromAppToGame != null)
                    {
                        GENormal.onGameEndDataFromAppToGame.Invoke(data);
                    }
                    break;
                case GameController.GameEngine.training:
                    if (GETraining.onGameEndDataFromAppToGame != null)
                    {
                        GETraining.onGameEndDataFromAppToGame.Invoke(data);
                    }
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
                case GameController.GameEngine.normal:
                    StartCoroutine(GENormal.GameStart(startEngineByStart2));
                    break;
                case GameController.GameEngine.training:
                    StartCoroutine(GETraining.GameStart(startEngineByStart2));
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    // The flag is true when the tutorial replaced a requested normal or training
                    // game, because current and target modes differ. It is false when the tutorial
                    // itself was requested.
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameController.GameEngine.replay:
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
            }
            // Cleared after use, so only the start that directly follows a restart or a tutorial
            // switch sees true.
            startEngineByStart2 = false;
        }

        /// <summary>
        /// Registers the idle callbacks and starts timing only when the data model has an idle
        /// checker.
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

        /// <summary>
        /// Runs the GameExit cleanup first, then raises onEngineExit, which Init points at
        /// GameController.BackToApp.
        /// </summary>
        void BackToApp()
        {
            GameExit();
            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        protected override void GameExit()
        {
            base.GameExit();
        }

        /// <summary>
        /// Stops the checker before telling the active normal or training engine to finish; other
        /// modes get no engine call.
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
        /// Registers the forced-finish and popup callbacks with the checker. The popup's confirm
        /// action ends the game and closes the popup. Its cancel action informs the checker, and
        /// only after the popup has closed does it give input back to game and HUD and take it away
        /// from commonUI, undoing IdleCheckerCallPopup.
        /// </summary>
        private void IdleCheckerViewSetup()
        {
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            commonUI.IdlePopupSetup(
                () =>
                {
                    IdleCheckerForcedFinish();
                    idleChecker.PopUpConfirm();
                    commonUI.IdlePopOff();
                },
                () =>
                {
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
                }
            );
        }
        /// <summary>
        /// Raised by the idle checker. It locks game and HUD input and enables only commonUI input
        /// before showing the popup, so only the popup responds to touches.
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

        /// <summary>
        /// Call this to start Idle checker
        /// </summary>
        private void StartIdleChecker()
        {
            idleChecker.StartChecker();
        }
        /// <summary>
        /// Call This to stop idle checker
        /// </summary>
        private void StopIdleChecker()
        {
            idleChecker.StopChecker();
        }

        /// <summary>
        /// The checker is stopped while paused, so pause time is not counted as idle, and
        /// PauseMenuResumeGame starts it again.
        /// </summary>
        public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData)
        {
            if (gameDataModel.hasIdleChecker)
            {
                StopIdleChecker();
            }
            commonUI.ShowPauseMenu(this.currentGameEngine, hudDataClass, pauseData);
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
