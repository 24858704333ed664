/*
 * Sets up one session of the insect game and routes events between the app-level GameController
 * and four engine components: normal, training, interactive tutorial and replay. Init first loads
 * tutorial progress, which can turn a normal or training start into a forced tutorial. It then
 * clamps the level to 1–30, loads game data for the chosen engine and initialises the common UI.
 * Next it rewires each event with RemoveAllListeners before AddListener, so repeated Init calls do
 * not stack handlers, and starts that engine's Init coroutine. The engine later fires
 * onEngineReady, which reaches GameStart and starts the matching engine coroutine. The idle
 * checker and pause menu start and stop an IdleChecker only when the data model enables one.
 */
using Facebook.Unity;
using static GameController;
using PelraVio;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace a009_insect
{
    public class GameGM : GameGMBase<GameGM>
    {
        #region Adjust in Inspector
        /// <summary>
        /// Inspector references; Init wires and starts only the one matching currentGameEngine.
        /// </summary>
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;
        #endregion
        #region Data
        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;
        #endregion
        #region Components
        public BackgroundViewPresenter backgroundViewPresenter;
        public InsectViewPresenter insectPresenter;

        public SharedGameViewPresenter sharePresenter;
        #endregion


        public CanvasInputReceiver gameCanvasInput;

        /// <summary>
        /// Sets the singleton that GameDataModel.SetTargetScore and the replay loader reach through
        /// GameGMBase&lt;GameGM&gt;.instance.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        public override void Init(GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);
            // Only one touch is processed at a time during the game.
            Input.multiTouchEnabled = false;

            #region Data 開關

            // Tutorial data is loaded for every engine, because CheckIfForceTutorial below reads
            // the progress list.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);    //提早加入，解決取值問題
            // Only a normal or training target can be redirected to interactiveTutorial; for other
            // targets currentGameEngine is left as it was.
            switch (targetGameEngine)
            {
                case GameEngine.normal:
                case GameEngine.training:
                    if (GETutorial.CheckIfForceTutorial())
                        currentGameEngine = GameEngine.interactiveTutorial;
                    break;
                default:
                    break;
            }

            // For example, level 0 becomes 1 and level 45 becomes 30.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            switch (currentGameEngine)
            {
                case GameEngine.normal:
                case GameEngine.training:
                    // LoadDatas, InitGameData, BasicSetup must run in this order; the recap string
                    // is set once the level is loaded.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameEngine.interactiveTutorial:
                    // The tutorial path loads no level data from gameDataModel.
                    tutorialDataModel.SetTutorial();
                    break;
                case GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();

                    // A replay with no record falls back to test_record.json in StreamingAssets;
                    // if that file is missing, it logs an error, returns to the app and leaves
                    // Init early, skipping UI and engine setup.
                    if (gameRecordModel.record == null)
                    {
                        string path = Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (File.Exists(path))
                        {
                            string str = File.ReadAllText(path);
                            GameGMBase<GameGM>.instance.gameRecordModel.record = PelraVio.JsonHandler.Deserialize<GameRecord>(str);
                            Debug.Log("Get Path Record");
                            Debug.Log(str);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            return;
                        }
                    }

                    // Replay runs at the level the record started at, not at serverLevel.
                    gameDataModel.BasicSetup((int)gameRecordModel.record.start_level);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                default:
                    break;
            }
            #endregion

            // Reached by every engine path except the replay early return above.
            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);
            #region 遊戲開關( Init GameData )

            switch (currentGameEngine)
            {
                case GameEngine.normal:
                    //0.	Event Reset
                    GameController.instance.onAfterGameDataProcessFinish = null;

                    #region GameController事件配置

                    // App-side end-of-game data comes back through OnGameEndDataFromAppToGame,
                    // which passes it to the active engine.
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);

                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    #endregion

                    #region EngineNormal GameEvent配置

                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // Relay: the engine's record-ready event fires GameGM's onRecordReady, which
                    // calls OnRecordIsReady and hands the record to GameController.
                    GENormal.onRecordReady.AddListener(() => { if (onRecordReady != null) onRecordReady.Invoke(); });
                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);
                    GENormal.onEngineReady.RemoveAllListeners();
                    GENormal.onEngineReady.AddListener(GameStart);
                    GENormal.onGameEnd.RemoveAllListeners();
                    // Started by name, so the coroutine can also be stopped with
                    // StopCoroutine("GameEnd").
                    GENormal.onGameEnd.AddListener(() => StartCoroutine("GameEnd"));
                    #endregion

                    // Only normal and training set up idle checking.
                    InitIdleChecker();

                    //2.	Engine Normal
                    StartCoroutine(GENormal.Init(backgrounds));
                    break;
                case GameEngine.training:
                    //0.	Event Reset
                    GameController.instance.onAfterGameDataProcessFinish = null;

                    #region GameController事件配置

                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);

                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    #endregion

                    #region EngineTraining GameEvent配置

                    // Training wires next and continue training hooks in place of the restart hook
                    // used by normal.
                    GETraining.onEngineExit.RemoveAllListeners();
                    GETraining.onEngineExit.AddListener(BackToApp);
                    GETraining.onRecordReady.RemoveAllListeners();
                    GETraining.onRecordReady.AddListener(() => { if (onRecordReady != null) onRecordReady.Invoke(); });
                    GETraining.onNextTraining.RemoveAllListeners();
                    GETraining.onNextTraining.AddListener(OnNextTraining);
                    GETraining.onContinueTraining.RemoveAllListeners();
                    GETraining.onContinueTraining.AddListener(OnContinueTraining);
                    GETraining.onEngineReady.RemoveAllListeners();
                    GETraining.onEngineReady.AddListener(GameStart);
                    GETraining.onGameEnd.RemoveAllListeners();
                    GETraining.onGameEnd.AddListener(() => StartCoroutine("GameEnd"));
                    #endregion

                    InitIdleChecker();

                    //2.	Engine Training
                    StartCoroutine(GETraining.Init(backgrounds));
                    break;
                // The tutorial has no record or game-end wiring; its switch event runs
                // TutorialToGame, which fires onEngineSwitch and so
                // GameController.TutSwitchToGame.
                case GameEngine.interactiveTutorial:
                    #region EngineGuide GameEvent配置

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
                    #endregion

                    StartCoroutine(GETutorial.Init(backgrounds));
                    break;
                // Replay wires only exit and ready; it has no record, restart or game-end
                // listeners.
                case GameEngine.replay:
                    #region EngineReplay GameEvent配置

                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);

                    GEReplay.onEngineExit.RemoveAllListeners();
                    GEReplay.onEngineExit.AddListener(BackToApp);                   
                    GEReplay.onEngineReady.RemoveAllListeners();
                    GEReplay.onEngineReady.AddListener(GameStart);         
                    #endregion

                    StartCoroutine(GEReplay.Init(backgrounds));
                    break;
                default:
                    break;
            }

            #endregion
        }

        /// <summary>
        /// Fetches the IdleChecker from this GameObject on first use and binds it to gameTimer;
        /// does nothing when the data model has no idle checker.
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

        void Start()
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

        /// <summary>
        /// Keeps mid_game_restart in startEngineByStart2 so the next GameStart passes it to the
        /// engine.
        /// </summary>
        protected override void OnEngineRestart(GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine ,mid_game_restart);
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
        /// Sets the flag before invoking onEngineSwitch, so the game started after the tutorial
        /// gets true in GameStart.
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
        /// Stores the app's best score first, then forwards the data to the normal or training
        /// engine; other engines ignore it.
        /// </summary>
        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            gameDataModel.highestSelfScore = data.highestSelfScore;

            switch (currentGameEngine)
            {
                case GameEngine.normal:
                    if (GENormal.onGameEndDataFromAppToGame != null)
                        GENormal.onGameEndDataFromAppToGame.Invoke(data);
                    break;
                case GameEngine.training:
                    if (GETraining.onGameEndDataFromAppToGame != null)
                        GETraining.onGameEndDataFromAppToGame.Invoke(data);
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
        /// Starts the active engine's coroutine. The tutorial gets true when it was forced, because
        /// currentGameEngine differs from targetGameEngine, and false when it was chosen directly.
        /// Replay always gets false.
        /// </summary>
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
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameEngine.replay:
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
                default:
                    break;
            }

            // Reset after use, so a restart or tutorial switch affects only the next start.
            startEngineByStart2 = false;
        }

        /// <summary>
        /// Registers the popup handlers before starting the timer, so a timeout always finds its
        /// callbacks.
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
        /// Runs GameExit, then onEngineExit, whose listener from Init is GameController.BackToApp.
        /// </summary>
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

        #region Idle Stuff
        /// <summary>
        /// Stops the timer first so it cannot fire again while the normal or training engine
        /// finishes the game.
        /// </summary>
        private void IdleCheckerForcedFinish()
        {
            StopIdleChecker();

            if (currentGameEngine == GameEngine.normal)
                GENormal.IdleCheckerForcedFinish();
            else if (currentGameEngine == GameEngine.training)
                GETraining.IdleCheckerForcedFinish();
        }

        //  IdleStuff
        private void IdleCheckerViewSetup()
        {
            // The timer calls IdleCheckerForcedFinish on timeout and IdleCheckerCallPopup to warn
            // first.
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);

            // The first callback (confirm) ends the game and closes the popup. The second (cancel)
            // closes it and, once it is off, restores game and HUD input and turns common UI input
            // off.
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

        /// <summary>
        /// Blocks game and HUD input so that only the common UI popup takes touches; the cancel
        /// path in IdleCheckerViewSetup undoes this.
        /// </summary>
        private void IdleCheckerCallPopup()
        {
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
        #endregion

        /// <summary>
        /// The idle timer is stopped while paused and started again in PauseMenuResumeGame.
        /// </summary>
        public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData)
        {
            if (gameDataModel.hasIdleChecker)
                StopIdleChecker();

            commonUI.ShowPauseMenu(currentGameEngine, hudDataClass, pauseData);
        }

        public void PauseMenuResumeGame()
        {
            if (gameDataModel.hasIdleChecker)
                StartIdleChecker();

            commonUI.PauseMenuResumeGame();
        }
    }
}
