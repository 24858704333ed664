/*
 * Singleton coordinator that picks which game engine runs, prepares the data models for it and
 * relays events between that engine and GameController. Init resolves the engine, switching a
 * normal or training request to the interactive tutorial when one is forced. It then clamps the
 * level, loads data, wires each engine's events to handlers here and starts the engine's Init
 * coroutine. A ready signal from the engine runs GameStart, while exit, record, restart and
 * training events come back through this class and are forwarded to GameController. The flag
 * startEngineByStart2 is set by a restart or a tutorial switch and cleared after the next
 * GameStart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;

namespace f003_pietmondrianmansion
{
    public class GameGM : GameGMBase<GameGM>
    {
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;

        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;
        public BackgroundViewPresenter backgroundViewPresenter;
        public FloorViewPresenter floorPresenter;
        public LiftViewPresenter liftPresenter;
        public ButtonViewPresenter buttonPresenter;
        public SharedGameViewPresenter sharePresenter;
        public CanvasInputReceiver gameCanvasInput;

        private void Awake()
        {
            // Other classes read this shared instance, including GameDataModel when it picks the
            // target score.
            GameGM.instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);

            //螢幕一次只能接受一個觸控, 防止快速雙擊造成莫名的異常  
            Input.multiTouchEnabled = false; 

            // Tutorial data loads for every engine, and its progress list reaches GETutorial
            // before the forced-tutorial check runs.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
          
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);
            // Only a normal or training request can be redirected to the tutorial.
            // targetGameEngine keeps the requested engine, and GameStart later compares it with
            // currentGameEngine.
            switch (targetGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    if (GETutorial.CheckIfForceTutorial())
                    {
                        //強制進新手教學
                        currentGameEngine = GameController.GameEngine.interactiveTutorial;
                    }
                    break;
            }

            // Keeps the level within 1 to 30; for example, 0 becomes 1 and 45 becomes 30. Replay
            // does not use this value and takes the record's start_level instead.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            // base setup for model and view 
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    //GameDataModel
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);

                    tutorialDataModel.SetQuickRecapString();
                    break;
                // The interactive tutorial skips GameDataModel entirely, so no level settings or
                // target score are loaded for it.
                case GameController.GameEngine.interactiveTutorial:
                    tutorialDataModel.SetTutorial();
                    break;
                case GameController.GameEngine.replay:
                    //GameDataModel
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record passed in, replay falls back to a JSON file in
                    // StreamingAssets. If that file is missing, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        string path = Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (File.Exists(path))
                        {
                            string json = File.ReadAllText(path);
                            GameGM.instance.gameRecordModel.record = PelraVio.JsonHandler.Deserialize<GameRecord>(json);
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

                    // The record must carry start_level, since .Value throws when it is null.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);

                    tutorialDataModel.SetQuickRecapString();
                    break;
            }

            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);
            //engine setup
            switch (currentGameEngine)
            {
                // Each listener list is cleared before a handler is added, so running Init again
                // leaves one handler per event instead of stacking duplicates.
                case GameController.GameEngine.normal:
                    // Assigning the delegate replaces any earlier handler, so game-end data from
                    // the app arrives at OnGameEndDataFromAppToGame.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;            

                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    // An engine exit goes through the private BackToApp, which runs GameExit and
                    // then raises onEngineExit, reaching GameController.BackToApp.
                    GENormal.onEngineExit.AddListener(BackToApp);

                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);

                    GENormal.onRecordReady.RemoveAllListeners();
                    // The engine's record event is relayed to this class's onRecordReady, whose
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
                    // Once the engine finishes its Init coroutine and reports ready, GameStart
                    // begins the round.
                    GENormal.onEngineReady.AddListener(GameStart);
                    GENormal.onGameEnd.RemoveAllListeners();
                    GENormal.onGameEnd.AddListener(() =>
                    {
                        // GameEnd is started by name as a coroutine.
                        StartCoroutine("GameEnd");
                    });
                    //idle checker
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

                    // These two training-only events go straight to GameController through the
                    // overrides below.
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
                    //idle checker
                    InitIdleChecker();                   

                    StartCoroutine(GETraining.Init(backgrounds));
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETutorial.onEngineExit.RemoveAllListeners();
                    GETutorial.onEngineExit.AddListener(BackToApp);

                    onEngineSwitch.RemoveAllListeners();
                    // Only the tutorial wires onEngineSwitch, which TutorialToGame raises to hand
                    // the switch into the game to GameController.
                    onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);
                    GETutorial.onEngineReady.RemoveAllListeners();
                    GETutorial.onEngineReady.AddListener(GameStart);
                    GETutorial.onTutorialProgressUpdate.RemoveAllListeners();              
                    GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);
                    GETutorial.onEngineSwitch.RemoveAllListeners();
                    GETutorial.onEngineSwitch.AddListener(TutorialToGame);

                    StartCoroutine(GETutorial.Init(backgrounds));
                    break;
                // Replay wires only exit and ready; it has no record, restart, game-end or idle
                // handling.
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
        /// Does nothing unless the data model enables the idle checker. The IdleChecker component
        /// is fetched from this GameObject once, reused afterwards and handed gameTimer.
        /// </summary>
        private void InitIdleChecker()
        {
            if (gameDataModel.hasIdleChecker)
            {
                if (idleChecker == null)
                {
                    idleChecker = gameObject.GetComponent<IdleChecker>();                   
                }
                idleChecker.InitTimer(this.gameTimer);
            }
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        private void PauseOn()
        {
        }

        private void PauseOff()
        {
        }      

        //callback from engine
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
        /// Marks the next start as a switched start, then raises onEngineSwitch, which Init wired
        /// to GameController.TutSwitchToGame.
        /// </summary>
        protected override void TutorialToGame()
        {
            base.TutorialToGame();
            startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        /// <summary>
        /// Runs through the onRecordReady relay and passes the finished record to GameController.
        /// </summary>
        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        /// <summary>
        /// Copies the app's best score into the data model before forwarding the data to the active
        /// engine. The tutorial and replay engines receive nothing.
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
        /// Each engine gets the start flag, and the flag is then cleared, so only the start right
        /// after a restart or tutorial switch sees true.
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
                    // Passes true only when the tutorial was forced in place of a normal or
                    // training request, because only then does targetGameEngine differ from
                    // currentGameEngine.
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameController.GameEngine.replay:
                    // Replay always starts with false, whatever the flag holds.
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
            }

            startEngineByStart2 = false;
        }

        /// <summary>
        /// When the data model enables idle checking, registers the idle callbacks and popup
        /// actions, then starts the checker.
        /// </summary>
        public void GameStartEnd()
        {
            if (gameDataModel.hasIdleChecker)
            {
                //idle checker
                IdleCheckerViewSetup();
                StartIdleChecker();
            }
        }

        protected override IEnumerator GameEnd()
        {
            // Waits until the base end sequence has finished before this coroutine completes.
            yield return StartCoroutine(base.GameEnd());
        }

        /// <summary>
        /// GameExit runs first, so the base teardown happens before onEngineExit hands control to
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
        /// Stops the checker first so it cannot fire again, then asks the active engine to finish.
        /// Under other engines, only the checker is stopped.
        /// </summary>
        private void IdleCheckerForcedFinish()
        {
            //force finish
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
        /// Confirm forces the finish, confirms to the checker and closes the popup. Cancel resumes
        /// the checker and, once the popup has closed, restores game and HUD input and disables
        /// common UI input again, undoing IdleCheckerCallPopup.
        /// </summary>
        private void IdleCheckerViewSetup()
        {
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            commonUI.IdlePopupSetup(
                () => {
                    //confirm forced finish                    
                    IdleCheckerForcedFinish();
                    idleChecker.PopUpConfirm();
                    commonUI.IdlePopOff(null);
                },
                () => {
                    //cancel forced finish, resume
                    idleChecker.PopUpCancel();
                    commonUI.IdlePopOff(() =>
                    {//on pop off action
                        //decide which input to disable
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
        /// Blocks game and HUD input and leaves only common UI input open while the idle popup is
        /// shown. The input changes apply only to normal and training.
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
        /// The idle checker is stopped while the pause menu is shown and restarted by
        /// PauseMenuResumeGame, so it does not run during a pause.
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
