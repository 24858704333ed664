/*
 * Runs one session of the game in one of four modes: normal, training, interactive tutorial or
 * replay. Init goes through four steps in order. It loads tutorial data and may turn a normal or
 * training run into the tutorial. It prepares the data models for the chosen mode, sets up the
 * shared UI, then connects the chosen engine's events to this class and to GameController before
 * starting that engine's Init coroutine. When the engine reports ready, GameStart launches its
 * game coroutine, and startEngineByStart2 passes along whether the start came from a restart or
 * from the tutorial. When the data model enables it, an idle checker runs from GameStartEnd onward
 * and stops while the pause menu is open.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using PelraVio;
using DG.Tweening;
using static GameController;
using UnityEngine.Events;

namespace m017_embroidery
{
    /// <summary>
    /// Awake stores this object as the singleton, which other code reaches through
    /// GameGMBase&lt;GameGM&gt;.instance, so Init must run after Awake.
    /// </summary>
    public class GameGM : GameGMBase<GameGM>
    {
        #region SerializeField
        /// <summary>
        /// There is one engine per mode; Init wires and starts only the one that matches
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
        #endregion 

        #region Model
        public GameDataModel gameDataModel = null;
        public GameRecordModel gameRecordModel = null;
        public TutorialDataModel tutorialDataModel = null;
        #endregion

        #region Presenter
        public SharedGameViewPresenter sharedViewPresenter = null;
        public BackgroundViewPresenter backgroundViewPresenter = null;
        public EmbroideryViewPresenter embroideryViewPresenter = null;
        #endregion

        #region  Input Receiver
        public CanvasInputReceiver gameCanvasInput = null;

        #endregion
        
        #region 遊戲例行性流程-通用
        private void Awake()
        {
            instance = this;
        }
        /// <summary>
        /// The four steps must stay in order. The tutorial check can change currentGameEngine, and
        /// every later switch reads that value. Listeners are attached only after the data models
        /// hold the level settings.
        /// </summary>
        public override void Init(GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);
            // Turns multi-touch off so the game receives only one touch at a time.
            Input.multiTouchEnabled = false;

            //tutorial & training datamodel setup (A)
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            // The engine gets the tutorial progress before CheckIfForceTutorial runs, so the check
            // can use it.
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            // Only a normal or training target can be redirected to the interactive tutorial.
            // targetGameEngine keeps the requested mode, which GameStart uses later.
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
            // Keeps the level between 1 and 30, so 0 becomes 1 and 45 becomes 30.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);
            //data setup (B)
            switch (currentGameEngine)
            {
                case GameEngine.normal:
                case GameEngine.training:
                    // LoadDatas must come first because BasicSetup parses the level settings it
                    // provides.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                // The tutorial path loads no game data, so gameDataModel's level fields are not
                // set in this mode.
                case GameEngine.interactiveTutorial:
                    tutorialDataModel.SetTutorial();
                    break;
                case GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record supplied, the replay reads test_record.json from
                    // StreamingAssets.
                    if (gameRecordModel.record == null)
                    {
                        string path = Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (File.Exists(path))
                        {
                            string test_json = File.ReadAllText(path);
                            instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(test_json);
                            Debug.Log("Get Path Record");
                            Debug.Log(test_json);
                        }
                        else
                        {
                            // Without the file, control goes back to the app.
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            // Returning here skips the UI and listener setup, so no engine starts.
                            return;
                        }
                    }
                    // A replay uses the level stored in the record, not serverLevel.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;

            }
            //presenter setup (C)
            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);
            //listener setup (D)
            switch (currentGameEngine)
                {
                    // Every listener is cleared before it is added, so a repeated Init does not
                    // stack handlers. The engine's exit goes to BackToApp, which calls GameExit
                    // before handing control to GameController.
                    case GameEngine.normal:
                        GameController.instance.onAfterGameDataProcessFinish = null;
                        GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                        onEngineExit.RemoveAllListeners();
                        onEngineExit.AddListener(GameController.instance.BackToApp);
                        GENormal.onEngineExit.RemoveAllListeners();
                        GENormal.onEngineExit.AddListener(BackToApp);
                        onRecordReady.RemoveAllListeners();
                        onRecordReady.AddListener(OnRecordIsReady);
                        GENormal.onRecordReady.RemoveAllListeners();
                        // Relays the engine's record-ready event to this object's own
                        // onRecordReady, which calls OnRecordIsReady and passes the record to
                        // GameController.
                        GENormal.onRecordReady.AddListener(() => { if (onRecordReady != null) onRecordReady.Invoke(); });
                        GENormal.onEngineRestart.RemoveAllListeners();
                        GENormal.onEngineRestart.AddListener(OnEngineRestart);
                        GENormal.onEngineReady.RemoveAllListeners();
                        GENormal.onEngineReady.AddListener(GameStart);
                        GENormal.onGameEnd.RemoveAllListeners();
                        // GameEnd is started by its name, as a coroutine on this object.
                        GENormal.onGameEnd.AddListener(() => { StartCoroutine(nameof(GameEnd)); });
                        // The idle checker gets its timer before the engine starts, but it runs
                        // only once GameStartEnd is called.
                        InitIdleChecker();
                        StartCoroutine(GENormal.Init(backgrounds));
                        break;
                    // Wired like normal, plus the two training events that hand the next or
                    // continued training step to GameController.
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
                        GETraining.onRecordReady.AddListener(() => { if (onRecordReady != null) onRecordReady.Invoke(); });
                        GETraining.onNextTraining.RemoveAllListeners();
                        GETraining.onNextTraining.AddListener(OnNextTraining);
                        GETraining.onContinueTraining.RemoveAllListeners();
                        GETraining.onContinueTraining.AddListener(OnContinueTraining);
                        GETraining.onEngineReady.RemoveAllListeners();
                        GETraining.onEngineReady.AddListener(GameStart);
                        GETraining.onGameEnd.RemoveAllListeners();
                        GETraining.onGameEnd.AddListener(() => { StartCoroutine(nameof(GameEnd)); });
                        InitIdleChecker();
                        StartCoroutine(GETraining.Init(backgrounds));
                        break;
                    // The tutorial sends no records or game-end data. Its switch event runs
                    // TutorialToGame, which raises onEngineSwitch, which calls
                    // GameController.TutSwitchToGame.
                    case GameEngine.interactiveTutorial:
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
                    // A replay only needs exit and ready handling.
                    case GameEngine.replay:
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
        /// Finds the IdleChecker component the first time it is needed and attaches it to
        /// gameTimer; nothing happens when the data model turns idle checking off.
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

        /// <summary>
        /// Saves whether the restart came mid-game, so the next GameStart passes it to the engine.
        /// </summary>
        protected override void OnEngineRestart(GameEngine engine, bool mid_game_restart)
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
        /// Sets the flag so the game engine that follows the tutorial starts by the same path as a
        /// mid-game restart.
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
        /// The highest score from the app is stored before the data goes to the engine. Only normal
        /// and training engines receive it.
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
            }
        }

        protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress)
        {
            GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
        }

        /// <summary>
        /// The tutorial receives true only when it replaced the requested mode. For example, a
        /// normal request turned into a forced tutorial gives true, while a direct tutorial request
        /// gives false.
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
            }
            // The flag is cleared after the engine coroutines receive its value, so it affects
            // only one start.
            startEngineByStart2 = false;
        }

        /// <summary>
        /// Idle checking starts here, not in Init: popup callbacks are registered first, then the
        /// checker starts.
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

        private void BackToApp()
        {
            // GameExit runs before control goes back through onEngineExit.
            GameExit();
            if (onEngineExit != null)
                onEngineExit.Invoke();
        }

        protected override void GameExit()
        {
            base.GameExit();
        }

        
        #endregion
        #region IdleChecker
        
        
        /// <summary>
        /// Stops the checker and ends the run in the active engine; for other modes it only stops
        /// the checker.
        /// </summary>
        private void IdleCheckerForcedFinish()
        {
            StopIdleChecker();
            if (currentGameEngine == GameEngine.normal)
                GENormal.IdleCheckerForcedFinish();
            else if (currentGameEngine == GameEngine.training)
                GETraining.IdleCheckerForcedFinish();
        }

        private void IdleCheckerViewSetup()
        {
            // The checker calls IdleCheckerForcedFinish on timeout and IdleCheckerCallPopup when
            // it shows its warning.
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            // The first callback confirms the popup and ends the run. The second cancels it and
            // returns input to the game once the popup has closed.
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
                    commonUI.IdlePopOff(
                        () =>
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
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Turns off game and HUD input and turns on shared-UI input, so only the popup responds to
        /// taps.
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

        /// <summary>
        /// The checker stops while the menu is open, so time spent paused does not count as idle;
        /// PauseMenuResumeGame starts it again.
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
        #endregion
    }
}
