/*
 * Runs one session of this game: it picks which of four engines runs, prepares the data models for
 * it, and connects engine events to the app-level GameController. Init first decides the actual
 * engine, since a normal or training start can be diverted to the interactive tutorial. It then
 * loads level data, wires listeners and starts that engine's Init coroutine. When the engine
 * reports ready, GameStart launches its play coroutine with the one-shot startEngineByStart2 flag.
 * An optional idle checker can block input behind a popup and force the run to finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PelraVio;

namespace e002_ice
{
    /// <summary>
    /// The four engine references are assigned in the Inspector; currentGameEngine chooses which
    /// one receives calls, and the others stay idle.
    /// </summary>
    public class GameGM : GameGMBase<GameGM>
    {
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;
        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;
        public SharedGameViewPresenter sharePresenter;
        public BackgroundViewPresenter backgroundViewPresenter;
        public IceViewPresenter iceViewPresenter;
        public QuestionTagViewPresenter questionViewPresenter;
        public CanvasInputReceiver gameCanvasInput;

        /// <summary>
        /// Sets the shared instance on Awake, so GameDataModel and the replay loader can reach this
        /// object through GameGM.instance before Init runs.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);

            // Input.multiTouchEnabled is a global Unity setting, so this affects every scene until
            // something sets it back.
            Input.multiTouchEnabled = false;

            // Tutorial data is loaded for every engine, because CheckIfForceTutorial below needs
            // the progress list.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            // Only normal and training starts can be redirected. targetGameEngine keeps the
            // requested engine while currentGameEngine becomes interactiveTutorial, and GameStart
            // later compares the two.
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

            // The level is clamped to 1..30 before lookup, so a server value of 0 plays level 1
            // and 42 plays level 30; replay ignores it.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    // LoadDatas runs before InitGameData, and InitGameData before BasicSetup, so
                    // the target score set by BasicSetup is not reset afterwards.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    // The forced tutorial skips level data entirely.
                    tutorialDataModel.SetTutorial();
                    break;
                case GameController.GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record handed in, replay falls back to a JSON file in
                    // StreamingAssets; if that file is also missing, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        string path = System.IO.Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (File.Exists(path))
                        {
                            string jsonString = File.ReadAllText(path);
                            GameGM.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(jsonString);
                            Debug.Log("Get Path Record");
                            Debug.Log(jsonString);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            return;
                        }
                    }
                    // Replay takes its level from the record's start_level cast to int, not from
                    // the clamped serverLevel.
                    gameDataModel.BasicSetup((int)gameRecordModel.record.start_level);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                default:
                    break;
            }

            // Runs for every engine except a replay that returned early above for lack of a
            // record.
            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            // Each listener list is cleared before adding, so calling Init again on the same
            // objects does not register a handler twice.
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    // Points the app controller's end-data callback at this object, which stores
                    // the best score and forwards the data to the active engine.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // The engine's record-ready event is relayed to this object's onRecordReady,
                    // whose listener OnRecordIsReady hands the record to GameController.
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
                    GENormal.onGameEnd.AddListener(() =>
                    {
                        // GameEnd is started by name, so a StopCoroutine call with the same name
                        // can halt it.
                        StartCoroutine(nameof(GameEnd));
                    });
                    // Idle checking is set up only for normal and training.
                    InitIdleChecker();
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
                    // Training also forwards next-training and continue-training requests to
                    // GameController.
                    GETraining.onNextTraining.RemoveAllListeners();
                    GETraining.onNextTraining.AddListener(OnNextTraining);
                    GETraining.onContinueTraining.RemoveAllListeners();
                    GETraining.onContinueTraining.AddListener(OnContinueTraining);
                    GETraining.onEngineReady.RemoveAllListeners();
                    GETraining.onEngineReady.AddListener(GameStart);
                    GETraining.onGameEnd.RemoveAllListeners();
                    GETraining.onGameEnd.AddListener(() =>
                    {
                        StartCoroutine(nameof(GameEnd));
                    });
                    InitIdleChecker();
                    StartCoroutine(GETraining.Init(backgrounds));
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETutorial.onEngineExit.RemoveAllListeners();
                    GETutorial.onEngineExit.AddListener(BackToApp);
                    onEngineSwitch.RemoveAllListeners();
                    // A tutorial switch goes from the engine to TutorialToGame, which flags the
                    // next start and then invokes this event to reach
                    // GameController.TutSwitchToGame.
                    onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);
                    GETutorial.onEngineReady.RemoveAllListeners();
                    GETutorial.onEngineReady.AddListener(GameStart);
                    GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
                    GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);
                    GETutorial.onEngineSwitch.RemoveAllListeners();
                    GETutorial.onEngineSwitch.AddListener(TutorialToGame);
                    StartCoroutine(GETutorial.Init(backgrounds));
                    break;
                case GameController.GameEngine.replay:
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GEReplay.onEngineExit.RemoveAllListeners();
                    GEReplay.onEngineExit.AddListener(BackToApp);
                    // Replay wires only exit and ready, with no record, end-of-game or idle
                    // handlers.
                    GEReplay.onEngineReady.RemoveAllListeners();
                    GEReplay.onEngineReady.AddListener(GameStart);
                    StartCoroutine(GEReplay.Init(backgrounds));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fetches the IdleChecker on this GameObject once and re-arms its timer on every call; it
        /// does nothing unless the data model enables idle checking.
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

        // Start is called before the first frame update
        private void Start()
        {

        }

        // Update is called once per frame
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
        /// A mid-game restart sets startEngineByStart2, so the next GameStart passes true to the
        /// engine; a restart between games leaves it false.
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
        /// Sets startEngineByStart2 before the switch, so the game started after the tutorial
        /// receives true.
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
        /// Stores the player's best score on the data model before forwarding, so the engine's
        /// handler can read it; replay and tutorial ignore the data.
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
                default:
                    break;
            }
        }

        protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress)
        {
            GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
        }

        /// <summary>
        /// Called through onEngineReady. startEngineByStart2 is consumed here and cleared
        /// afterwards, so it affects only one start.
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
                    // The tutorial receives true when it was forced in place of a normal or
                    // training start, and false when the tutorial itself was requested.
                    StartCoroutine(GETutorial.TutorialStart((currentGameEngine == targetGameEngine) ? false : true));
                    break;
                case GameController.GameEngine.replay:
                    // Replay is always started with false.
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
                default:
                    break;
            }
            startEngineByStart2 = false;
        }

        /// <summary>
        /// Arms the idle checker once play has begun; without idle checking it does nothing.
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
        /// Runs GameExit before notifying, so its cleanup finishes before onEngineExit calls
        /// GameController.BackToApp.
        /// </summary>
        private void BackToApp()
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
        /// Stops the timer first so it cannot fire again while the engine finishes the run;
        /// tutorial and replay have no forced finish here.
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
        /// Registers the timeout and warning callbacks and the popup's two buttons. Confirm ends
        /// the run; cancel closes the popup and, once it is closed, gives input back to the game
        /// and HUD.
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
        /// Locks game and HUD input and opens common UI input before showing the popup; the cancel
        /// path reverses exactly these three switches.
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
        /// The idle timer is stopped while the pause menu is open and restarted on resume, so time
        /// spent paused is not counted as idle.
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
