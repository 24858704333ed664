/*
 * Runs the memory-card session. Init may swap normal or training for a forced interactive
 * tutorial, clamps the server level and prepares the data models for the chosen engine. It then
 * wires that engine's UnityEvents to this class and to GameController, and starts the engine's
 * Init coroutine. The engine's ready event calls GameStart, which starts the engine's own start
 * coroutine. Exit, restart, training and record events are passed on to GameController. For normal
 * and training, an idle checker is prepared in Init, started from GameStartEnd and paused by the
 * pause menu. Its popup swaps input between the game and the common UI.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using m006_memorycard;

namespace m006_memorycard
{
    // This GM controls the flow of the game
    public class GameGM : GameGMBase<GameGM>
    {
        /// <summary>
        /// Four engines are serialised, but each Init wires and starts only the one matching
        /// currentGameEngine.
        /// </summary>
        [SerializeField]
        protected GameEngineNormal GENormal;
        [SerializeField]
        protected GameEngineTraining GETraining;
        [SerializeField]
        protected GameEngineTutorial GETutorial;
        [SerializeField]
        protected GameEngineReplay GEReplay;

        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;

        public TutorialDataModel tutorialDataModel;

        public BackgroundViewPresenter backgroundViewPresenter;
        public SharedGameViewPresenter sharePresenter;

        public CardViewPresenter cardViewPresenter;

        public FlipButtonView flipButtonView;

        public CanvasInputReceiver gameCanvasInput;

        /// <summary>
        /// Sets the shared singleton that GameDataModel.SetTargetScore reads through
        /// GameGMBase&lt;GameGM&gt;.instance. It must run before Init reaches BasicSetup.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);

            // With multi-touch off, Unity reports only one touch at a time, so several fingers
            // cannot flip cards at once.
            Input.multiTouchEnabled = false;

            // Tutorial data is loaded and handed to GETutorial before the forced-tutorial check
            // below, which depends on that progress.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);


            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            // Only normal and training can be redirected to the tutorial. Replay and the tutorial
            // itself keep their engine. After this, currentGameEngine may differ from
            // targetGameEngine, and GameStart relies on that difference.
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



            // Clamping keeps level lookups in range: 0 becomes 1 and 45 becomes 30, so the level
            // table is read with keys "1" to "30".
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:

                    // Data loading, counter reset and level setup go in this order because
                    // BasicSetup needs both loaded tables and the settled currentGameEngine.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);

                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    // The tutorial path never loads gameDataModel, so its level fields keep their
                    // defaults in this engine.
                    tutorialDataModel.SetTutorial();

                    break;

                case GameController.GameEngine.replay:

                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();

                    // With no record passed in, the replay falls back to test_record.json in
                    // StreamingAssets. If that file is missing, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        string path = Path.Combine(Application.streamingAssetsPath, "test_record.json");

                        if (File.Exists(path))
                        {
                            string recordStr = File.ReadAllText(path);
                            instance.gameRecordModel.record = PelraVio.JsonHandler.Deserialize<GameRecord>(recordStr);
                            Debug.Log("Get Path Record");
                            Debug.Log(recordStr);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            return;
                        }
                    }
                    // Replay takes its level from the record's start_level, not from the clamped
                    // serverLevel.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
            }

            // The common UI is set up after the data and before engine wiring, so engines can use
            // it from their Init.
            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    // Assigning the handler with = replaces any earlier delegate.
                    // RemoveAllListeners before each AddListener drops listeners added at runtime,
                    // so running Init again does not stack duplicate handlers.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // The engine's record-ready event is relayed to this class's own
                    // onRecordReady, which calls OnRecordIsReady and sends the record to
                    // GameController.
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
                    GENormal.onEngineReady.AddListener(GameStart);
                    GENormal.onGameEnd.RemoveAllListeners();
                    // The coroutine is started by name, so the GameEnd override in this class is
                    // the one that runs.
                    GENormal.onGameEnd.AddListener(() => StartCoroutine("GameEnd"));
                    InitIdleChecker();
                    // When the engine raises onEngineReady at the end of its setup, GameStart
                    // (wired above) begins play.
                    StartCoroutine(GENormal.Init(backgrounds));
                    break;
                case GameController.GameEngine.training:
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
                        if (onRecordReady != null)
                        {
                            onRecordReady.Invoke();
                        }
                    });
                    GETraining.onNextTraining.RemoveAllListeners();
                    GETraining.onNextTraining.AddListener(OnNextTraining);
                    GETraining.onContinueTraining.RemoveAllListeners();
                    GETraining.onContinueTraining.AddListener(OnContinueTraining);
                    GETraining.onEngineReady.RemoveAllListeners();
                    GETraining.onEngineReady.AddListener(GameStart);
                    GETraining.onGameEnd.RemoveAllListeners();
                    GETraining.onGameEnd.AddListener(() => StartCoroutine("GameEnd"));
                    InitIdleChecker();
                    StartCoroutine(GETraining.Init(backgrounds));
                    break;
                // The tutorial has no record or end-data handlers. Its switch event goes through
                // TutorialToGame, then this class's onEngineSwitch, to
                // GameController.TutSwitchToGame.
                case GameController.GameEngine.interactiveTutorial:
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
                    StartCoroutine(GETutorial.Init(backgrounds));
                    break;
                // Replay wires only exit and ready, so it produces no record and gets no end data
                // from the app.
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
        /// The IdleChecker is fetched from this GameObject once and cached, so the component must
        /// be present whenever hasIdleChecker is true.
        /// </summary>
        void InitIdleChecker()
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

        void PauseOn()
        {

        }

        void PauseOff()
        {

        }

        /// <summary>
        /// The mid-game flag is kept until the next GameStart passes it to the engine, then
        /// cleared.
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
        /// Setting the flag before raising the switch event makes the game that follows the
        /// tutorial start with true.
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
        /// The app's end-of-game data first updates the stored best score, then goes only to a
        /// normal or training engine. Other engines ignore it.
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

        /// <summary>
        /// The tutorial gets true only when it was forced in place of the requested engine, that is
        /// when currentGameEngine differs from targetGameEngine. Clearing startEngineByStart2
        /// afterwards makes a restart or switch flag apply to one start only.
        /// </summary>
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
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameController.GameEngine.replay:
                    StartCoroutine(GEReplay.GameStart(false));
                    break;

            }

            startEngineByStart2 = false;
        }

        /// <summary>
        /// Called once the engine's start sequence has finished. The popup callbacks are registered
        /// before the timer starts, so an idle timeout always has handlers.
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
        /// Local exit work runs before onEngineExit, which Init wired to GameController.BackToApp.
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
        /// The checker is stopped first so it cannot fire again while the engine forces the end.
        /// Tutorial and replay have no forced finish.
        /// </summary>
        void IdleCheckerForcedFinish()
        {
            StopIdleChecker();
            if(currentGameEngine == GameController.GameEngine.normal)
            {
                GENormal.IdleCheckerForcedFinish();
            }
            else if(currentGameEngine == GameController.GameEngine.training)
            {
                GETraining.IdleCheckerForcedFinish();
            }
        }

        /// <summary>
        /// The first callback ends the game and the second shows the popup. Confirm forces the
        /// finish and closes the popup. Cancel resets the checker and, once the popup has closed,
        /// reverses IdleCheckerCallPopup's input changes.
        /// </summary>
        void IdleCheckerViewSetup()
        {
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
                    if(currentGameEngine == GameController.GameEngine.normal)
                    {
                        GENormal.EnableInput(InputGroupType.game);
                        GENormal.EnableInput(InputGroupType.hud);
                        GENormal.DisableInput(InputGroupType.commonUI);
                    }
                    else if(currentGameEngine == GameController.GameEngine.training)
                    {
                        GETraining.EnableInput(InputGroupType.game);
                        GETraining.EnableInput(InputGroupType.hud);
                        GETraining.DisableInput(InputGroupType.commonUI);
                    }
                });
            });
        }

        /// <summary>
        /// Game and HUD input are blocked while the idle popup is up, so only the common UI can be
        /// tapped.
        /// </summary>
        void IdleCheckerCallPopup()
        {
            if(currentGameEngine == GameController.GameEngine.normal)
            {
                GENormal.DisableInput(InputGroupType.game);
                GENormal.DisableInput(InputGroupType.hud);
                GENormal.EnableInput(InputGroupType.commonUI);
            }
            else if(currentGameEngine == GameController.GameEngine.training)
            {
                GETraining.DisableInput(InputGroupType.game);
                GETraining.DisableInput(InputGroupType.hud);
                GETraining.EnableInput(InputGroupType.commonUI);
            }
            commonUI.IdlePopIn();
        }

        void StartIdleChecker()
        {
            idleChecker.StartChecker();

        }

        void StopIdleChecker()
        {
            idleChecker.StopChecker();
        }

        /// <summary>
        /// Stopping the checker while the menu is open means time spent paused cannot trigger the
        /// idle popup.
        /// </summary>
        public void ShowPauseMenu(HUDDataClass hudDataClass,PauseMenuDataClass pauseData)
        {
            if (gameDataModel.hasIdleChecker)
            {
                StopIdleChecker();
            }
            commonUI.ShowPauseMenu(currentGameEngine,hudDataClass, pauseData);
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
