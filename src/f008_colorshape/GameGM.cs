/*
 * Sets up and wires one run of the color-and-shape game, connecting each engine's events to
 * GameController so that results, restarts and exits reach the host app. Init decides whether a
 * forced tutorial replaces normal or training play, clamps the level and prepares the data models.
 * Only after that does it subscribe handlers and start the chosen engine's Init coroutine. When an
 * engine reports ready, GameStart launches its play coroutine with the one-shot
 * startEngineByStart2 flag. For normal and training, an idle checker can block input behind a
 * popup and force the game to finish; the pause menu stops and restarts it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelraVio;

namespace f008_colorshape
{
    /// <summary>
    /// GameDataModel.SetTargetScore reads currentGameEngine through GameGM.instance, so Init sets
    /// the engine before it calls BasicSetup.
    /// </summary>
    public class GameGM : GameGMBase<GameGM>
    {
        #region Private Params:
        #region 遊戲引擎:
        /// <summary>
        /// One engine per mode, assigned in the Inspector; Init and GameStart only touch the one
        /// that matches currentGameEngine.
        /// </summary>
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;
        #endregion
        #region 資料模型:
        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;
        #endregion
        #region View Presenter等:
        public SharedGameViewPresenter sharedViewPresenter;
        public BackgroundViewPresenter backgroundViewPresenter;
        public TargetViewPresenter targetPresenter;
        public SignalViewPresenter signalPresenter;
        public LineViewPresenter linePresenter;
        public LeakageViewPresenter leakagePresenter;
        public ScreenDetectorView detectorView;
        #endregion
        #region 輸入控制器:
        public CanvasInputReceiver gameCanvasInput;

        #endregion
        #endregion

        /// <summary>
        /// Sets the shared instance so that lookups such as GameGM.instance inside GameDataModel
        /// resolve to this object.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);
            // Only a single touch is tracked during play.
            Input.multiTouchEnabled = false;

            // Tutorial data is loaded for every engine, because the forced-tutorial check below
            // needs the progress list even when normal or training was requested.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            switch (targetGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    // The current engine becomes the interactive tutorial while targetGameEngine
                    // keeps the original request; GameStart later compares the two.
                    if (GETutorial.CheckIfForceTutorial())
                    {
                        currentGameEngine = GameController.GameEngine.interactiveTutorial;
                    }
                    break;

                default:
                    break;
            }

            // Levels outside 1 to 30 are moved to the nearest end, e.g. 0 becomes 1 and 45 becomes
            // 30; replay ignores this value and uses the recorded start level.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // BasicSetup must follow InitGameData, otherwise the reset would zero the
                    // target score it sets.
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();                    
                break;

                case GameController.GameEngine.interactiveTutorial:
                    // The tutorial path does not load level settings or a target score into the
                    // game data model.
                    tutorialDataModel.SetTutorial();
                    break;

                case GameController.GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record supplied, a test_record.json under StreamingAssets is read
                    // instead. If that file is also absent, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        string path = System.IO.Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (System.IO.File.Exists(path))
                        {
                            string stringRecord = System.IO.File.ReadAllText(path);
                            // instance was set to this object in Awake, so this writes the same
                            // gameRecordModel checked above.
                            instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(stringRecord);
                            Debug.Log("Get Path Record");
                            Debug.Log(stringRecord);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            // Returning here skips UI setup and engine wiring, so no engine is
                            // started.
                            return;
                        }
                    }
                    // The replay level is the record's start_level cast to int, not the clamped
                    // serverLevel.
                    gameDataModel.BasicSetup((int)gameRecordModel.record.start_level);
                    tutorialDataModel.SetQuickRecapString();
                    break;

                default:
                    break;
            }

            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    // Assigning the handler replaces any earlier one, so the app's end-of-game
                    // data goes only to OnGameEndDataFromAppToGame.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;

                    // Each event is cleared before it is subscribed, so calling Init again does
                    // not stack duplicate handlers.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);

                    // An engine exit runs the private BackToApp, which calls GameExit and then
                    // raises onEngineExit, which calls GameController.BackToApp.
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);

                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);

                    GENormal.onRecordReady.RemoveAllListeners();
                    // The engine's record event is relayed through this object's onRecordReady,
                    // which calls OnRecordIsReady to pass gameRecordModel.record to
                    // GameController.
                    GENormal.onRecordReady.AddListener(
                        () =>
                        {
                            if (onRecordReady != null)
                                onRecordReady.Invoke();
                        }
                    );

                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);

                    GENormal.onEngineReady.RemoveAllListeners();
                    GENormal.onEngineReady.AddListener(GameStart);

                    GENormal.onGameEnd.RemoveAllListeners();
                    // GameEnd is started by name, so renaming that coroutine would stop this call
                    // from finding it.
                    GENormal.onGameEnd.AddListener(() =>
                    {
                        StartCoroutine("GameEnd");
                    });

                    InitIdleChecker();
                    
                    // The engine's Init coroutine starts last, so every handler, including
                    // onEngineReady leading to GameStart, is in place before the engine can raise
                    // it.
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
                    GETraining.onRecordReady.AddListener(
                        () =>
                        {
                            if (onRecordReady != null)
                                onRecordReady.Invoke();
                        }
                    );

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

                    onEngineSwitch.RemoveAllListeners();
                    // The tutorial's switch request goes through TutorialToGame, which marks the
                    // next start before GameController.TutSwitchToGame runs.
                    onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);

                    GETutorial.onEngineReady.RemoveAllListeners();
                    GETutorial.onEngineReady.AddListener(GameStart);

                    GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
                    GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);

                    GETutorial.onEngineSwitch.RemoveAllListeners();
                    GETutorial.onEngineSwitch.AddListener(TutorialToGame);

                    StartCoroutine(GETutorial.Init(backgrounds));
                break;

                // Replay subscribes only to exit and ready; it gets no record, game-end or idle
                // handling here.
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
        /// Fetches the IdleChecker component once, reuses it afterwards, and binds it to the
        /// inherited gameTimer; when hasIdleChecker is false, nothing is done.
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

        /// <summary>
        /// mid_game_restart is kept so that the next GameStart passes it to the engine.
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
        /// The flag stays true until the next GameStart reads it and clears it.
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
        /// Stores the app's best score on the data model first, then forwards the data only to a
        /// normal or training engine; the other engines receive nothing.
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
        /// The flag is cleared after the switch, so only this one start sees a restart or a switch.
        /// For the tutorial, true means it was forced in place of the requested normal or training
        /// game; replay always starts with false.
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
                    StartCoroutine(GETutorial.TutorialStart((currentGameEngine == targetGameEngine) ? false : true));
                    break;

                case GameController.GameEngine.replay:
                    StartCoroutine(GEReplay.GameStart(false));
                    break;

                default:
                    break;
            }
            startEngineByStart2 = false;
        }

        /// <summary>
        /// Needs InitIdleChecker to have run for this engine first, so that idleChecker is set
        /// before callbacks are registered and the checker starts.
        /// </summary>
        public void GameStartEnd()
        {
            //啟用IdleChecker:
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

        private void BackToApp()
        {
            GameExit();

            if (onEngineExit != null)
                onEngineExit.Invoke();
        }

        protected override void GameExit()
        {
            base.GameExit();


        }

        /// <summary>
        /// Stops the checker first so it cannot fire again while the engine finishes; tutorial and
        /// replay engines are not notified.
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
        /// Confirm ends the game through IdleCheckerForcedFinish; cancel resumes the checker and
        /// restores input.
        /// </summary>
        private void IdleCheckerViewSetup()
        {
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);

            commonUI.IdlePopupSetup(
                () =>   //on confirm:
                {
                    IdleCheckerForcedFinish();
                    idleChecker.PopUpConfirm();
                    commonUI.IdlePopOff(null);
                },
                () =>   //on cancel:
                {
                    idleChecker.PopUpCancel();
                    // Input is restored in the popup's close callback, so game and HUD input stay
                    // off until the popup has finished closing.
                    commonUI.IdlePopOff(() =>
                    {
                        //重開啟所有輸入:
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
        /// Only the popup can be used while it is shown; the cancel path in IdleCheckerViewSetup
        /// reverses exactly these three input calls.
        /// </summary>
        private void IdleCheckerCallPopup()
        {
            //關閉所有輸入:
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
        /// The idle checker is stopped while paused so the player is not timed out in the menu;
        /// PauseMenuResumeGame starts it again.
        /// </summary>
        public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData)
        {
            if (gameDataModel.hasIdleChecker)
            {
                //Idle Check:
                StopIdleChecker();
            }

            commonUI.ShowPauseMenu(currentGameEngine, hudDataClass, pauseData);
        }

        public void PauseMenuResumeGame()
        {
            //Idle Check:
            if (gameDataModel.hasIdleChecker)
            {
                StartIdleChecker();
            }

            commonUI.PauseMenuResumeGame();
        }
    }

    /// <summary>
    /// Position and line index of one leakage, grouped so they can be passed together.
    /// </summary>
    public class LeakageHandlingDataClass
    {
        public Vector2 leakagePos;
        public int leakageLine;
    }

    public class SignalAndTargetDataClass
    {
        public Sprite[] lines;
        public Sprite[] back;
        public Sprite[] img;
        public Color[] colorPool;
    }
}
