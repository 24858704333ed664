/*
 * Runs one launch of the game: it chooses which of four engines runs, prepares the data models for
 * that engine, and wires the engine's events to itself and to GameController. Init works in a
 * fixed order: tutorial data first, so a normal or training launch can be redirected to the
 * interactive tutorial, then model setup, then common UI, then event wiring and the chosen
 * engine's Init coroutine. The engine's ready event calls GameStart, which starts that engine's
 * play coroutine. Exits, restarts, records and training steps flow outward to GameController. An
 * optional idle checker, tied to pause and popup input, can force-finish normal or training play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GameController;
using PelraVio;

namespace m015_correctcolor
{
    public class GameGM : GameGMBase<GameGM>
    {
        /// <summary>
        /// There is one engine per GameEngine value, and only the one matching currentGameEngine is
        /// initialised and started.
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

        public SharedGameViewPresenter sharedViewPresenter;
        public BackgroundViewPresenter backgroundViewPresenter;
        public GridViewPresenter gridViewPresenter;
        public BulbViewPresenter bulbViewPresenter;
        public RowViewPresenter rowViewPresenter;
        public CanvasInputReceiver gameCanvasInput;

        private void Awake()
        {
            // Set in Awake so that instance is ready before Init, which
            // GameDataModel.SetTargetScore reads through GameGM.instance.
            instance = this;
        }

        public override void Init(GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);
            // With multi-touch off, Unity reports only one touch at a time, and the setting is
            // global rather than limited to this object.
            Input.multiTouchEnabled = false;
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);

            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);
            // Only a normal or training launch can be diverted into the interactive tutorial.
            // targetGameEngine keeps the requested engine, which lets GameStart tell that the
            // tutorial was forced.
            switch (targetGameEngine)
            {
                case GameEngine.normal:
                case GameEngine.training:
                    if (GETutorial.CheckIfForceTutorial())
                    {
                        currentGameEngine = GameEngine.interactiveTutorial;
                    }
                    break;
                default:
                    break;
            }
            // Levels outside 1 to 30 are pulled to the nearest end before any level row is looked
            // up; for example, 0 becomes 1 and 42 becomes 30.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            // Model R/W
            switch (currentGameEngine)
            {
                case GameEngine.normal:
                case GameEngine.training:
                    // BasicSetup runs only after the engine choice above is final, because the
                    // target score it sets depends on currentGameEngine.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameEngine.interactiveTutorial:
                    // The tutorial path never loads level settings or calls BasicSetup.
                    tutorialDataModel.SetTutorial();
                    break;
                case GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record handed in, replay falls back to a JSON file in
                    // StreamingAssets. If that file is also absent, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        string _filepath = System.IO.Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (System.IO.File.Exists(_filepath))
                        {
                            string _rawData = System.IO.File.ReadAllText(_filepath);
                            // After Awake, instance is this object, so the record lands in this
                            // gameRecordModel.
                            GameGM.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(_rawData);
                            Debug.Log("Get Path Record");
                            Debug.Log(_rawData);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            return;
                        }
                    }
                    // Replay sets up from the level stored in the record, not from serverLevel.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                default:
                    break;
            }

            // Init UI
            commonUI.Init();
            // Common UI is ready before any engine starts its Init coroutine below.
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            // Init GameEngine
            switch (currentGameEngine)
            {
                case GameEngine.normal:
                    // Data coming back from the app after a game is routed to
                    // OnGameEndDataFromAppToGame, replacing any earlier handler.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;

                    // Each listener list is cleared before it is added to, so a second Init does
                    // not stack duplicate handlers. An engine exit calls BackToApp here, which
                    // runs GameExit and then this onEngineExit, which reaches
                    // GameController.BackToApp.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);

                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);

                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);

                    GENormal.onRecordReady.RemoveAllListeners();
                    // The engine's record event is relayed through this object's onRecordReady,
                    // which ends in OnRecordIsReady handing the record to GameController.
                    GENormal.onRecordReady.AddListener(() => { if (onRecordReady != null) { onRecordReady.Invoke(); } });

                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);

                    GENormal.onEngineReady.RemoveAllListeners();
                    GENormal.onEngineReady.AddListener(GameStart);

                    GENormal.onGameEnd.RemoveAllListeners();
                    // Started by name, so the coroutine that runs is the GameEnd override below.
                    GENormal.onGameEnd.AddListener(() => StartCoroutine("GameEnd"));

                    // Only the normal and training paths set up the idle checker.
                    InitIdleChecker();

                    // Readiness comes back through onEngineReady, which is wired to GameStart
                    // above.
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
                    GETraining.onRecordReady.AddListener(() => { if (onRecordReady != null) { onRecordReady.Invoke(); } });

                    GETraining.onNextTraining.RemoveAllListeners();
                    // Training adds next and continue events, each forwarded to GameController
                    // through the overrides below.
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
                case GameEngine.interactiveTutorial:
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);

                    GETutorial.onEngineExit.RemoveAllListeners();
                    GETutorial.onEngineExit.AddListener(BackToApp);

                    onEngineSwitch.RemoveAllListeners();
                    // Leaving the tutorial for real play goes from TutorialToGame to this
                    // onEngineSwitch and then to GameController.TutSwitchToGame.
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
                    // Replay wires only exit and ready; it has no record, game-end, app-data or
                    // idle-checker hookup.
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

        private void InitIdleChecker()
        {
            if (gameDataModel.hasIdleChecker)
            {
                // The IdleChecker component on this GameObject is fetched once and then reused.
                if (idleChecker == null)
                {
                    idleChecker = GetComponent<IdleChecker>();
                }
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

        protected override void OnEngineRestart(GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine, mid_game_restart);
            // A mid-game restart makes the next GameStart pass true to the engine, and GameStart
            // clears the flag after that one use.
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
            // Setting the flag makes the first GameStart after the switch begin with it set.
            startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        /// <summary>
        /// Reached through onRecordReady, which is wired only on the normal and training paths.
        /// </summary>
        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            // The best score is stored before the active engine is notified, and only normal and
            // training engines receive the data.
            gameDataModel.highestSelfScore = data.highestSelfScore;
            switch (currentGameEngine)
            {
                case GameEngine.normal:
                    if (GENormal.onGameEndDataFromAppToGame != null)
                    {
                        GENormal.onGameEndDataFromAppToGame.Invoke(data);
                    }
                    break;
                case GameEngine.training:
                    if (GETraining.onGameEndDataFromAppToGame != null)
                    {
                        GETraining.onGameEndDataFromAppToGame.Invoke(data);
                    }
                    break;
                default:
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
                    StartCoroutine(GENormal.GameStart(startEngineByStart2));
                    break;
                case GameEngine.training:
                    StartCoroutine(GETraining.GameStart(startEngineByStart2));
                    break;
                case GameEngine.interactiveTutorial:
                    // True only when the tutorial replaced a requested normal or training run,
                    // because currentGameEngine then differs from targetGameEngine.
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameEngine.replay:
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
                default:
                    break;
            }
            // Cleared so the flag affects only the start it was set for.
            startEngineByStart2 = false;
        }

        public void GameStartEnd()
        {
            // Registers the idle callbacks and starts the checker, but only when the data model
            // enables one.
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

        private void IdleCheckerForcedFinish()
        {
            StopIdleChecker();
            // Only normal and training engines have a forced finish; under other engines this just
            // stops the checker.
            if (currentGameEngine == GameEngine.normal)
            {
                GENormal.IdleCheckerForcedFinish();
            }
            else if (currentGameEngine == GameEngine.training)
            {
                GETraining.IdleCheckerForcedFinish();
            }
        }

        private void IdleCheckerViewSetup()
        {
            // The checker is given the forced-finish and popup methods to call.
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            // The first action confirms: play is force-finished, then the popup closes. The second
            // cancels: the popup closes, and only then are game and HUD input restored and
            // common-UI input turned off, undoing IdleCheckerCallPopup.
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
            // While the popup is up, game and HUD input are blocked and only common-UI input stays
            // live.
            if (currentGameEngine == GameEngine.normal)
            {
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
            // Pausing stops the idle checker and PauseMenuResumeGame starts it again, in both
            // cases only when the data model has one.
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
