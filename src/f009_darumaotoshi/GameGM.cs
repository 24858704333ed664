/*
 * Controls one run of the game scene: it chooses which of the four engine components runs,
 * prepares the data models, and wires UnityEvents between that engine, itself and GameController.
 * Init may first switch a normal or training request to the interactive tutorial. It then clamps
 * the level, loads data for the chosen engine, initializes the common UI, replaces every listener,
 * and starts the engine's Init coroutine. When the engine reports ready, GameStart starts its play
 * coroutine with startEngineByStart2, which restart and tutorial-switch handlers set and GameStart
 * clears. In normal and training runs the idle checker can end the game through a popup that swaps
 * input groups.
 */
using static GameController;
using PelraVio;
using Newtonsoft.Json;
using Pathfinding.Serialization.JsonFx;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace f009_darumaotoshi
{
    /// <summary>
    /// The singleton instance is set in Awake; GameDataModel.SetTargetScore reads it during Init,
    /// so Awake must run before Init.
    /// </summary>
    public class GameGM : GameGMBase<GameGM>
    {
        [SerializeField]
        protected GameEngineNormal GENormal;
        [SerializeField]
        protected GameEngineTraining GETraining;
        [SerializeField]
        protected GameEngineTutorial GETutorial;
        [SerializeField]
        protected GameEngineReplay GEReplay;

        /// <summary>
        /// These models and presenters are public references assigned outside this code.
        /// </summary>
        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;

        public SharedGameViewPresenter sharedViewPresenter;
        public PictureViewPresenter pictureViewPresenter;
        public BoardViewPresenter boardViewPresenter;
        public BackgroundViewPresenter backgroundViewPresenter;
        public PlatformViewPresenter platformViewPresenter;
        public DarumaViewPresenter darumaViewPresenter;

        public DetectorView detectorView;
        public CanvasInputReceiver gameCanvasInput;

        public GameGM()
        {
        }

        private void Awake()
        {
            GameGM.instance = this;
        }

        public override void Init(GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);
            // Only one pointer is accepted at a time.
            Input.multiTouchEnabled = false;

            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            // The tutorial progress is passed to the engine before CheckIfForceTutorial runs, so
            // the forced-tutorial decision can use it.
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            //Tutorial Check
            switch (targetGameEngine)
            {
                case GameEngine.normal:
                case GameEngine.training:
                    //Force Player to Try Tutorial
                    if (GETutorial.CheckIfForceTutorial())
                    {
                        currentGameEngine = GameEngine.interactiveTutorial;
                    }
                    break;
            }

            // This keeps the level inside 1 to 30 for the table lookups: 0 becomes 1 and 45
            // becomes 30. A replay uses its recorded start level instead.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);
            switch (currentGameEngine)
            {
                case GameEngine.normal:
                case GameEngine.training:
                    // Data is loaded, the counters are reset, and then the level is set up;
                    // BasicSetup needs currentGameEngine, which was already fixed above.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                case GameEngine.interactiveTutorial:
                    tutorialDataModel.SetTutorial();
                    break;
                case GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record supplied, a replay falls back to test_record.json in
                    // StreamingAssets.
                    if (gameRecordModel.record == null)
                    {
                        var test_file_path = Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (File.Exists(test_file_path))
                        {
                            var record_string = File.ReadAllText(test_file_path);
                            GameGM.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(record_string);
                            Debug.Log("Get Path Record");
                            Debug.Log(record_string);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            // This returns early, so the common UI and the listeners are never set
                            // up for this failed replay.
                            return;
                        }
                    }
                    // The replay's level comes from its record and does not pass through the clamp
                    // above.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
            }

            // The common UI is initialized after the data setup and before any engine is started,
            // whichever engine was chosen.
            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            switch (currentGameEngine)
            {
                case GameEngine.normal:
                    // The app callback is replaced rather than added to, so only this handler
                    // receives the game-end data.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    // Each event is cleared before its listener is added, so a repeated Init never
                    // registers the same handler twice.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GENormal.onEngineExit.RemoveAllListeners();
                    // An engine exit runs the private BackToApp, which calls GameExit and then
                    // onEngineExit, and that event leads to GameController.instance.BackToApp.
                    GENormal.onEngineExit.AddListener(BackToApp);
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // The engine's record event is relayed to this object's onRecordReady, which
                    // ends in OnRecordIsReady sending the record to GameController.
                    GENormal.onRecordReady.AddListener(() => {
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
                    GENormal.onGameEnd.AddListener(() => {
                        // The coroutine is started by its name, so it resolves to the GameEnd
                        // method on this component; renaming that method breaks this call without
                        // a compile error.
                        StartCoroutine("GameEnd");
                    });
                    InitIdleChecker();
                    // The engine initializes as a coroutine; play starts only once its
                    // onEngineReady event calls GameStart.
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
                    GETraining.onRecordReady.AddListener(() => {
                        if (onRecordReady != null)
                        {
                            onRecordReady.Invoke();
                        }
                    });
                    // Training adds next and continue handlers, but, unlike normal, registers no
                    // restart handler.
                    GETraining.onNextTraining.RemoveAllListeners();
                    GETraining.onNextTraining.AddListener(OnNextTraining);
                    GETraining.onContinueTraining.RemoveAllListeners();
                    GETraining.onContinueTraining.AddListener(OnContinueTraining);
                    GETraining.onEngineReady.RemoveAllListeners();
                    GETraining.onEngineReady.AddListener(GameStart);
                    GETraining.onGameEnd.RemoveAllListeners();
                    GETraining.onGameEnd.AddListener(() => {
                        StartCoroutine("GameEnd");
                    });
                    InitIdleChecker();
                    StartCoroutine(GETraining.Init(backgrounds));
                    break;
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
                    // The tutorial's switch leads to TutorialToGame, which then invokes
                    // onEngineSwitch to reach GameController.TutSwitchToGame.
                    GETutorial.onEngineSwitch.AddListener(TutorialToGame);
                    StartCoroutine(GETutorial.Init(backgrounds));
                    break;
                // A replay wires only exit and ready; it has no record, idle-checker or game-end
                // handlers.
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

        private void InitIdleChecker()
        {
            // Nothing happens when the model has no idle checker; otherwise the IdleChecker
            // component on this GameObject is fetched once and then reused.
            if (gameDataModel.hasIdleChecker)
            {
                if (this.idleChecker == null)
                {
                    this.idleChecker = GetComponent<IdleChecker>();
                }
                this.idleChecker.InitTimer(this.gameTimer);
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
            // The restart flag is stored so that the next GameStart passes it to the engine.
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
            // The flag is set before the switch is reported, so the game started after the
            // tutorial receives true.
            startEngineByStart2 = true;
            this.onEngineSwitch.Invoke();
        }

        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            // The highest score is stored for every engine, but only a normal or training engine
            // gets the data forwarded.
            gameDataModel.highestSelfScore = data.highestSelfScore;
            switch(currentGameEngine)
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
                    // The tutorial receives true only when it was forced in place of the requested
                    // engine, as set in Init.
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameEngine.replay:
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
            }
            // The flag is cleared after each start, so only the first start after a restart or
            // tutorial switch sees true.
            startEngineByStart2 = false;
        }

        /// <summary>
        /// This sets up the idle popup callbacks and starts the checker; it does nothing when the
        /// model has no idle checker.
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
            // This waits until the base end sequence has fully finished.
            yield return StartCoroutine(base.GameEnd());
        }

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

        #region Idle Helper Functions
        /// <summary>
        /// Start game end flow
        /// </summary>
        private void IdleCheckerForcedFinish()
        {
            // The checker is stopped first so it cannot fire again while the engine finishes the
            // game.
            StopIdleChecker();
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
            // The checker receives two callbacks: one to end the game and one to show the popup.
            this.idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            this.commonUI.IdlePopupSetup
                (() =>
                {
                    IdleCheckerForcedFinish();
                    this.idleChecker.PopUpConfirm();
                    this.commonUI.IdlePopOff(null);
                }, 
                () => {
                    this.idleChecker.PopUpCancel();
                    // After the popup closes, cancel restores game and HUD input and turns off
                    // common UI input, undoing IdleCheckerCallPopup.
                    this.commonUI.IdlePopOff(() => {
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
            // Game and HUD input are turned off and common UI input on, so only the popup
            // responds; a replay or tutorial only shows the popup.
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
            this.commonUI.IdlePopIn();
        }

        private void StartIdleChecker()
        {
            this.idleChecker.StartChecker();
        }

        private void StopIdleChecker()
        {
            this.idleChecker.StopChecker();
        }
        #endregion

        #region Pause Menu
        public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData)
        {
            // The idle checker is stopped while the pause menu is shown, and PauseMenuResumeGame
            // starts it again.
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
