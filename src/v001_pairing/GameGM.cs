/*
 * Sets up and routes one game session across four engines: normal, training, interactive tutorial
 * and replay. Init loads tutorial progress, may redirect a normal or training start into the
 * interactive tutorial, clamps the server level and prepares the data models. It then replaces the
 * chosen engine's event listeners with handlers here and on GameController before starting that
 * engine's Init coroutine. The engine's ready event leads to GameStart, which starts the matching
 * engine coroutine and consumes the startEngineByStart2 flag. For normal and training with
 * hasIdleChecker set, an idle checker drives a popup that moves input between the game and the
 * common UI.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PelraVio;

namespace v001_pairing
{
    public class GameGM : GameGMBase<GameGM>
    {
        // 可以複用的遊戲Engine
        [SerializeField]
        protected GameEngineNormal GENormal;
        [SerializeField]
        protected GameEngineTraining GETraining;
        [SerializeField]
        protected GameEngineTutorial GETutorial;
        [SerializeField]
        protected GameEngineReplay GEReplay;

        /// <summary>
        /// Shared state for the session. Init fills gameDataModel and tutorialDataModel, and
        /// gameRecordModel.record is what replay plays back and what OnRecordIsReady hands to
        /// GameController.
        /// </summary>
        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;

        public SharedGameViewPresenter sharedViewPresenter;
        public BackgroundViewPresenter backgroundViewPresenter;
        public BlockGroupViewPresenter blockGroupViewPresenter;
        public MapViewPresenter mapViewPresenter;
        public TipsViewPresenter tipsViewPresenter;
        public HintViewPresenter hintViewPresenter;

        public CanvasInputReceiver gameCanvasInput;
        public GraphicRaycaster graphicRaycaster;

        /// <summary>
        /// The replay branch of Init reads and writes the record through GameGM.instance, so Awake
        /// must have run before Init.
        /// </summary>
        void Awake()
        {
            // 初始化資料
            instance = this;
        }

        /// <summary>
        /// Order matters here. Tutorial data is loaded before the forced-tutorial check, and the
        /// data models are set up before commonUI. Listeners are wired before each engine's Init
        /// coroutine is started.
        /// </summary>
        override public void Init(GameController.GameEngine gameEngine, Dictionary<string, System.Object> datas = null)
        {
            base.Init(gameEngine, datas);

            // 處理多點觸控
            Input.multiTouchEnabled = false;

            // tutorial 相關
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            // Gives the tutorial engine the loaded progress list before CheckIfForceTutorial is
            // asked below.
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            // 看目前進度有沒有新手引導需要強制觸發
            switch (targetGameEngine)
            {
                // Only normal and training targets can be redirected. When they are,
                // currentGameEngine differs from targetGameEngine for the rest of the session, and
                // GameStart turns that into a true argument for TutorialStart.
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    if (GETutorial.CheckIfForceTutorial()) currentGameEngine = GameController.GameEngine.interactiveTutorial;
                    break;
            }


            // 防止後台給錯關卡或亂數給數值
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    // Normal and training load raw data, initialise it, then apply the clamped
                    // level, in that order. The tutorial branch sets up no game data here.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    tutorialDataModel.SetTutorial();
                    break;
                case GameController.GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // A record already placed in gameRecordModel is replayed as is. Only when none
                    // exists is test_record.json read from the streaming assets folder and
                    // deserialized into it.
                    if (gameRecordModel.record == null)
                    {
                        string path = Path.Combine(Application.streamingAssetsPath, "test_record.json" );
                        if (File.Exists (path))
                        {
                            string json = File.ReadAllText(path);
                            GameGM.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord> (json);
                            Debug.Log ("Get Path Record");
                            Debug.Log(json);
                        }
                        else
                        {
                            // Without the file, control goes back to the app.
                            Debug.LogError ("Cannot Get File Path!");
                            GameController.instance.BackToApp ();
                            // Returning here skips commonUI and engine setup, and it keeps the
                            // still-null record from being read for start_level below.
                            return;
                        }
                    }

                    // start_level is nullable, and .Value throws InvalidOperationException when it
                    // has no value, so a replayed record must carry a start level.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
            }

            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    // The delegate is assigned rather than added to, so only this session's
                    // OnGameEndDataFromAppToGame receives game-end data from the app.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    // Each event is cleared before its listener is added. Running Init again, for
                    // example after a restart, therefore leaves one handler per event instead of
                    // stacking duplicates.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // Relays the engine's record event to this class's onRecordReady, which runs
                    // OnRecordIsReady and passes gameRecordModel.record to GameController.
                    GENormal.onRecordReady.AddListener(()=>{
                        if(onRecordReady!=null) onRecordReady.Invoke();
                    });
                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);
                    GENormal.onEngineReady.RemoveAllListeners();
                    GENormal.onEngineReady.AddListener(GameStart);
                    GENormal.onGameEnd.RemoveAllListeners();
                    // GameEnd is started by its name string, so renaming the method breaks this
                    // call at run time rather than at compile time.
                    GENormal.onGameEnd.AddListener(()=>{ StartCoroutine("GameEnd"); });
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
                        if(onRecordReady!=null) onRecordReady.Invoke();
                    });
                    // Training differs from normal only in these two events, which forward next
                    // and continue requests to GameController.
                    GETraining.onNextTraining.RemoveAllListeners();
                    GETraining.onNextTraining.AddListener(OnNextTraining);
                    GETraining.onContinueTraining.RemoveAllListeners();
                    GETraining.onContinueTraining.AddListener(OnContinueTraining);
                    GETraining.onEngineReady.RemoveAllListeners();
                    GETraining.onEngineReady.AddListener(GameStart);
                    GETraining.onGameEnd.RemoveAllListeners();
                    GETraining.onGameEnd.AddListener(()=>{ StartCoroutine("GameEnd"); });
                    InitIdleChecker();
                    StartCoroutine(GETraining.Init(backgrounds));
                    break;

                // The tutorial gets no end-data callback, no record relay and no idle checker. Its
                // switch event runs TutorialToGame, which raises this class's onEngineSwitch and
                // so calls GameController.TutSwitchToGame.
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

                // Replay wires only the exit and ready events, so it relays no record and sets up
                // no idle checker.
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
        /// Fetches the IdleChecker from this GameObject on first use and reuses it afterwards. When
        /// hasIdleChecker is set, the component must be present, or InitTimer is called on null.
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
        /// Keeps mid_game_restart in startEngineByStart2 so the next GameStart passes it to the
        /// engine, then reports the restart to GameController.
        /// </summary>
        protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine, mid_game_restart);
            this.startEngineByStart2 = mid_game_restart;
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
        /// Sets startEngineByStart2 before raising onEngineSwitch, so a GameStart on this object
        /// after the switch passes true to the engine.
        /// </summary>
        protected override void TutorialToGame()
        {
            base.TutorialToGame();
            this.startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        /// <summary>
        /// The best score is stored for every engine. Only normal and training forward the data to
        /// their engine, and tutorial and replay stop after storing it.
        /// </summary>
        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            gameDataModel.highestSelfScore = data.highestSelfScore;
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    if (GENormal.onGameEndDataFromAppToGame != null) GENormal.onGameEndDataFromAppToGame.Invoke(data);
                    break;
                case GameController.GameEngine.training:
                    if (GETraining.onGameEndDataFromAppToGame != null) GETraining.onGameEndDataFromAppToGame.Invoke(data);
                    break;
            }
        }

        protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress)
        {
            GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
        }

        /// <summary>
        /// startEngineByStart2 is read once and then cleared. After a mid-game restart,
        /// GENormal.GameStart gets true, and any later start gets false unless something sets the
        /// flag again. Replay always starts with false.
        /// </summary>
        protected override void GameStart()
        {
            base.GameStart();

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    StartCoroutine(GENormal.GameStart(this.startEngineByStart2));
                    break;
                case GameController.GameEngine.training:
                    StartCoroutine(GETraining.GameStart(this.startEngineByStart2));
                    break;
                case GameController.GameEngine.interactiveTutorial:
                    // The argument is true when Init redirected a normal or training target to the
                    // tutorial, and false when the tutorial was the target itself.
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameController.GameEngine.replay:
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
            }
            this.startEngineByStart2 = false;
        }

        /// <summary>
        /// Sets up the popup and starts idle checking only for sessions whose data model enables
        /// it. InitIdleChecker must have fetched idleChecker first, and Init calls it only for
        /// normal and training.
        /// </summary>
        public void GameStartEnd()
        {
            if (gameDataModel.hasIdleChecker)
            {
                IdleCheckerViewSetup();
                StartIdleChecker();
            }
        }

        override protected IEnumerator GameEnd()
        {
            // Waits on the base GameEnd coroutine, so this one finishes only when the base one
            // has.
            yield return StartCoroutine(base.GameEnd());
        }


        /// <summary>
        /// Runs GameExit cleanup before raising onEngineExit, which Init wires to
        /// GameController.BackToApp.
        /// </summary>
        void BackToApp()
        {
            GameExit();
            if (onEngineExit != null) onEngineExit.Invoke();
        }

        protected override void GameExit()
        {
            base.GameExit();
        }


        /// <summary>
        /// Stops the checker before telling the engine to finish. For tutorial and replay, only the
        /// stop happens.
        /// </summary>
        void IdleCheckerForcedFinish()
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
        /// Confirm forces the finish, acknowledges the checker and closes the popup. Cancel
        /// acknowledges the checker and closes the popup. Once the popup has closed, it gives input
        /// back to the game and HUD and takes it from the common UI, undoing IdleCheckerCallPopup.
        /// </summary>
        void IdleCheckerViewSetup()
        {
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            commonUI.IdlePopupSetup(
                () =>
                {
                    IdleCheckerForcedFinish();
                    idleChecker.PopUpConfirm();
                    commonUI.IdlePopOff(null);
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
                });
        }

        /// <summary>
        /// Blocks game and HUD input and enables common UI input, so only the idle popup can be
        /// used while it shows.
        /// </summary>
        void IdleCheckerCallPopup()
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

        void StartIdleChecker()
        {
            idleChecker.StartChecker();
        }

        void StopIdleChecker()
        {
            idleChecker.StopChecker();
        }

        /// <summary>
        /// Idle checking is suspended while the pause menu is open, and PauseMenuResumeGame
        /// restarts it. Both steps happen only when hasIdleChecker is set.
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
