/*
 * Runs a game session. Init chooses one of four engines and forces the interactive tutorial over
 * normal or training when tutorial data demands it. It loads the data models that engine needs,
 * wires the engine's events to handlers here and on GameController, then starts the engine's Init
 * coroutine. An engine's ready event calls GameStart, which starts that engine's game coroutine.
 * Awake publishes the static instance that CardView and GameDataModel read. The idle checker runs
 * only in normal and training, and is paused around the pause menu.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
//Json Converter
using Newtonsoft.Json;
using UnityEngine.Events;

namespace a013_dropcard
{
    public class GameGM : GameGMBase<GameGM>
    {
        /// <summary>
        /// Inspector-assigned engines. Only the one matching currentGameEngine gets its events
        /// wired and is started.
        /// </summary>
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;

        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;

        public SharedGameViewPresenter sharedViewPresenter;
        public BackgroundViewPresenter backgroundViewPresenter;

        public LineViewPresenter lineViewPresenter;
        public CardViewPresenter cardViewPresenter;

        public HintViewPresenter hintViewPresenter;

        #region External Components
        public CanvasInputReceiver gameCanvasInput;
    #endregion
        #region 生命週期

        public GameGM() {
            
            
        }
        void Awake()
        {
            // CardView and GameDataModel read this static instance, so it has to be set before
            // they use it.
            instance = this;
        }
        
        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);
            // Only one touch is processed at a time, so cards see a single pointer.
            Input.multiTouchEnabled = false;
            // Tutorial data is loaded for every mode because the forced-tutorial decision below
            // depends on it.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);
            // For normal or training, a forced tutorial changes only currentGameEngine;
            // targetGameEngine keeps the requested mode, and GameStart later compares the two.
            switch (targetGameEngine)
            {
                default:
                    break;
                case GameController.GameEngine.normal:
                    if (GETutorial.CheckIfForceTutorial())
                    {
                        currentGameEngine = GameController.GameEngine.interactiveTutorial;
                    }
                    break;
                case GameController.GameEngine.training:
                    if (GETutorial.CheckIfForceTutorial())
                    {
                        currentGameEngine = GameController.GameEngine.interactiveTutorial;
                    }
                    break;
           }

            // Keeps the level within 1 to 30, for example 0 becomes 1 and 45 becomes 30. Replay
            // ignores this value and uses the record's start_level.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameController.GameEngine.training:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                // The tutorial path skips gameDataModel setup entirely and uses only the tutorial
                // data.
                case GameController.GameEngine.interactiveTutorial:
                    tutorialDataModel.SetTutorial();
                    break;
                case GameController.GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record supplied, replay falls back to test_record.json in
                    // StreamingAssets. If that file is missing too, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        string path = System.IO.Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (System.IO.File.Exists(path))
                        {
                            string jsonStringFromFile = System.IO.File.ReadAllText(path);
                            // Assigned through the static instance, which Awake set to this
                            // object, so it is the same gameRecordModel.
                            instance.gameRecordModel.record = PelraVio.JsonHandler.Deserialize<GameRecord>(jsonStringFromFile);
                            Debug.Log("Get Path Record");
                            Debug.Log(jsonStringFromFile);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            // Returning here skips HUD setup and the engine start.
                            return;
                        }
                    }
                    // Replay loads the level the record started on rather than serverLevel.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
            }

            /// Initiate HUD
            commonUI.Init();
            /// Setup Volume
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            /// EngineStart
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    // GameController hands end-of-game data from the app through this delegate,
                    // and OnGameEndDataFromAppToGame routes it to the active engine.
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    onEngineExit.RemoveAllListeners();
                    // Exit chain: engine onEngineExit, then BackToApp here, which runs GameExit,
                    // then GameGM.onEngineExit, then GameController.BackToApp.
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);
                    
                    onRecordReady.RemoveAllListeners();
                    // Record chain: engine onRecordReady, then GameGM.onRecordReady, then
                    // OnRecordIsReady, which passes the record to GameController.
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    GENormal.onRecordReady.AddListener(()=>{
                        if (onRecordReady != null)
                        {
                            onRecordReady.Invoke();
                        }
                    });
                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);
                    //ui
                    GENormal.onEngineReady.RemoveAllListeners();
                    GENormal.onEngineReady.AddListener(GameStart);
                    GENormal.onGameEnd.RemoveAllListeners();
                    GENormal.onGameEnd.AddListener(() =>
                    {
                        // Started by method name, so renaming GameEnd would silently stop this
                        // from starting.
                        StartCoroutine("GameEnd");
                    });
                    
                    // The idle checker is set up only for normal and training.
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
                    GETraining.onRecordReady.AddListener(()=>{
                        if (onRecordReady != null)
                        {
                            onRecordReady.Invoke();
                        }
                    });
                    GETraining.onNextTraining.RemoveAllListeners();
                    // Training additionally forwards next and continue requests to GameController.
                    GETraining.onNextTraining.AddListener(OnNextTraining);
                    GETraining.onContinueTraining.RemoveAllListeners();
                    GETraining.onContinueTraining.AddListener(OnContinueTraining);
                    
                    //ui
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
                    onEngineSwitch.RemoveAllListeners();
                    // Tutorial has no record or game-end wiring. Its switch event goes to
                    // TutorialToGame, which raises GameGM.onEngineSwitch, and that reaches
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
                    // Replay wires only exit and ready: no record, game-end or idle-checker
                    // handling.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GEReplay.onEngineExit.RemoveAllListeners();
                    GEReplay.onEngineExit.AddListener(BackToApp);
                    
                    GEReplay.onEngineReady.RemoveAllListeners();
                    GEReplay.onEngineReady.AddListener(GameStart);
                    
                    StartCoroutine(GEReplay.Init(backgrounds));
                    break;
            };
        }

        void InitIdleChecker() {
            if (gameDataModel.hasIdleChecker) {
                // The IdleChecker component is looked up once and reused on later Inits.
                if (idleChecker == null)
                {
                    idleChecker = this.gameObject.GetComponent<IdleChecker>() as IdleChecker;    
                } 
                idleChecker.InitTimer(gameTimer);
            }
        }

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
        }
		
        void PauseOn()
        {
        }

        void PauseOff()
        {
        }

        #endregion

        #region 遊戲進程
        
        protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine, mid_game_restart);
            // The restart kind is kept for the next GameStart, which passes it to the engine and
            // then clears it.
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
            // Makes the game that follows the tutorial start with true passed to the engine's
            // GameStart.
            startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }
        
        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            
            // Stored before routing; tutorial and replay receive nothing further.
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
        #endregion

        #region 遊戲緩衝
        protected override void GameStart() {
            base.GameStart();
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    // startEngineByStart2 is consumed once per start and reset below.
                    StartCoroutine(GENormal.GameStart(startEngineByStart2));
                    break;
                case GameController.GameEngine.training:
                    StartCoroutine(GETraining.GameStart(startEngineByStart2));
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    // True when the tutorial was forced in place of the requested normal or
                    // training mode.
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine != targetGameEngine));
                    break;
                case GameController.GameEngine.replay:
                    // Replay always starts with false.
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
            }
            
            
           startEngineByStart2 = false;

        }

        /// <summary>
        /// Starts idle checking once play has begun. It registers callbacks and the popup handlers
        /// on every call.
        /// </summary>
        public void GameStartEnd()
        {
            if (gameDataModel.hasIdleChecker) {
               IdleCheckerViewSetup();
               StartIdleChecker();
            }

        }
        #endregion

        #region 遊戲結束
        protected override IEnumerator GameEnd()
        {
            yield return StartCoroutine(base.GameEnd());
        }

		
        private void BackToApp()
        {
            
            // GameExit runs before the exit event, so teardown finishes before control goes back
            // to the app.
            GameExit();
            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
		}
		
        protected override void GameExit() {
            base.GameExit();
        }

        #endregion

        #region 閒置關閉

        private void IdleCheckerForcedFinish() {
            // Stops the checker first, then makes the active engine finish. Other engines do
            // nothing beyond stopping the checker.
            StopIdleChecker();
            if (currentGameEngine == GameController.GameEngine.normal) {
                GENormal.IdleCheckerForcedFinish();
            } else if (currentGameEngine == GameController.GameEngine.training) {
                GETraining.IdleCheckerForcedFinish();
            }
        }

        private void IdleCheckerViewSetup() {
            // The checker receives the forced-finish and popup callbacks. The popup's confirm
            // action finishes the game, while cancel closes it and then restores game and HUD
            // input, undoing IdleCheckerCallPopup.
            idleChecker.RegisterEvent(IdleCheckerForcedFinish,IdleCheckerCallPopup);
            commonUI.IdlePopupSetup(() => {
                IdleCheckerForcedFinish();
                idleChecker.PopUpConfirm();
                commonUI.IdlePopOff(null);
            }, () => {
                idleChecker.PopUpCancel();
                commonUI.IdlePopOff(() => {
                    if (currentGameEngine == GameController.GameEngine.normal) {
                        GENormal.EnableInput(InputGroupType.game);
                        GENormal.EnableInput(InputGroupType.hud);
                        GENormal.DisableInput(InputGroupType.commonUI);
                    } else if (currentGameEngine == GameController.GameEngine.training) {
                        GETraining.EnableInput(InputGroupType.game);
                        GETraining.EnableInput(InputGroupType.hud);
                        GETraining.DisableInput(InputGroupType.commonUI);
                    }
                });
            });
        }

        private void IdleCheckerCallPopup() {
            if (currentGameEngine == GameController.GameEngine.normal) {
                // Blocks game and HUD input and enables common UI input, so only the popup
                // responds.
                GENormal.DisableInput(InputGroupType.game);
                GENormal.DisableInput(InputGroupType.hud);
                GENormal.EnableInput(InputGroupType.commonUI);
            } else if (currentGameEngine == GameController.GameEngine.training) {
                GETraining.DisableInput(InputGroupType.game);
                GETraining.DisableInput(InputGroupType.hud);
                GETraining.EnableInput(InputGroupType.commonUI);
            }
            commonUI.IdlePopIn();
        }

        private void StartIdleChecker() {
            idleChecker.StartChecker();
        }

        private void StopIdleChecker() {
            idleChecker.StopChecker();
        }

        #endregion

        #region Pause Relative

        public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData) {
            if (gameDataModel.hasIdleChecker) {
                // The checker is stopped while the pause menu shows and started again by
                // PauseMenuResumeGame.
                StopIdleChecker();
            }
            commonUI.ShowPauseMenu(this.currentGameEngine, hudDataClass, pauseData);
        }

        public void PauseMenuResumeGame() {
            if (gameDataModel.hasIdleChecker) {
                StartIdleChecker();
            }
            commonUI.PauseMenuResumeGame();
        }

        #endregion
    }
}
