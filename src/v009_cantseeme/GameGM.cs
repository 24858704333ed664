/*
 * Drives one session of the game by choosing one of four engines (normal, training, interactive
 * tutorial or replay) and wiring it to the app-level GameController. Init loads the tutorial data
 * and may swap a normal or training request for a forced tutorial. It then prepares GameDataModel
 * for the level or for a replay record, binds the engine's events and starts that engine's Init
 * coroutine. Engines report back through UnityEvents: onEngineReady leads to GameStart, exit and
 * record events are forwarded to GameController, and an optional idle checker blocks input behind
 * a popup. currentGameEngine, targetGameEngine and startEngineByStart2 decide which engine each
 * call reaches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using PelraVio;

namespace v009_cantseeme
{
    public class GameGM : GameGMBase<GameGM>
    {
        /// <summary>
        /// Scene references, one per engine; Init starts one of them according to
        /// currentGameEngine.
        /// </summary>
        [SerializeField] protected GameEngineNormal GENormal;
        [SerializeField] protected GameEngineTraining GETraining;
        [SerializeField] protected GameEngineTutorial GETutorial;
        [SerializeField] protected GameEngineReplay GEReplay;

        /// <summary>
        /// Public so other code can reach them through the static instance; Init itself writes
        /// gameRecordModel.record that way.
        /// </summary>
        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;

        public SharedGameViewPresenter sharePresenter;
        public UmbrellaViewPresenter umbrellaPresenter;
        public HintViewPresenter hintPresenter;
        public BackgroundViewPresenter backgroundViewPresenter;
        public CanvasInputReceiver gameCanvasInput;

        #region Initialization

        /// <summary>
        /// Sets the static instance early. GameDataModel.SetTargetScore reads
        /// GameGM.instance.currentGameEngine, so Init must not run before this.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);

            Input.multiTouchEnabled = false;                                            //  Turn off mult-touch
            // Tutorial data is loaded whatever the engine, before the forced-tutorial check below
            // consults GETutorial.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            #region Training Condition Check
            // Only a normal or training request can be redirected. When the tutorial is forced,
            // currentGameEngine becomes interactiveTutorial while targetGameEngine keeps the
            // original request. That mismatch later makes GameStart pass true to TutorialStart.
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
            #endregion
            //	GameProgress Stuff

            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            // Model setup follows the settled engine. The level was just clamped to 1–30, so a
            // server value of 0 loads level 1 and 45 loads level 30. Replay ignores that value and
            // uses the record's start_level instead.
            switch (currentGameEngine)
            {
                /*  Normal & Training   */
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    // Counters are zeroed by InitGameData before BasicSetup derives the level
                    // settings and the target score.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData(); 
                    gameDataModel.BasicSetup(serverLevel);
                    tutorialDataModel.SetQuickRecapString();
                    break;
                /*  Interactive Tutorial    */
                case GameController.GameEngine.interactiveTutorial:
                    // The tutorial path skips gameDataModel setup entirely.
                    tutorialDataModel.SetTutorial();
                    break;
                /*  Replay  */
                case GameController.GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    // With no record supplied, replay falls back to a JSON file in
                    // StreamingAssets; if that file is absent, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        var _path = Path.Combine(Application.streamingAssetsPath, "test_record.json");
                        if (File.Exists(_path))
                        {
                            var _dataAsJson = File.ReadAllText(_path);
                            GameGM.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(_dataAsJson);
                            Debug.Log("Get Path Record");
                            Debug.Log(_dataAsJson);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            return;
                        }
                    }
                    // start_level is read with .Value, so a record without it throws here.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                    tutorialDataModel.SetQuickRecapString();
                    break;
            }

            // Runs for every engine except a replay whose record file is missing, which has
            // already returned.
            commonUI.Init();

            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            switch (currentGameEngine)
            {
                // Each binding clears its listeners before adding one, so a second Init on the
                // same objects leaves one handler per event rather than stacked copies.
                case GameController.GameEngine.normal:
                    //  Bind Events   
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    // The app hands end-of-game data back through this delegate, which lands in
                    // OnGameEndDataFromAppToGame.
                    GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);

                    // Exit chain: the engine's onEngineExit calls the private BackToApp, which
                    // runs GameExit and then raises this object's onEngineExit, which calls
                    // GameController.BackToApp.
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // Record chain: the engine's onRecordReady raises this object's onRecordReady,
                    // which calls OnRecordIsReady, which passes the current record to
                    // GameController.RecordReady.
                    GENormal.onRecordReady.AddListener(() => { if (onRecordReady != null) onRecordReady.Invoke(); });

                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);
                    GENormal.onEngineReady.RemoveAllListeners();
                    // GameStart runs once the engine signals that it is ready.
                    GENormal.onEngineReady.AddListener(GameStart);
                    GENormal.onGameEnd.RemoveAllListeners();
                    // Started by name so that the GameEnd override below runs as a coroutine on
                    // this object.
                    GENormal.onGameEnd.AddListener(() => { StartCoroutine("GameEnd"); });

                    // Runs before the engine starts; GameStartEnd later uses the idleChecker
                    // cached here.
                    InitIdleChecker();

                    StartCoroutine(GENormal.Init(backgrounds));
                    break;
                // Same wiring as normal, plus the next and continue training events, which are
                // forwarded to GameController.
                case GameController.GameEngine.training:
                    //  Bind Events   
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
                    GETraining.onGameEnd.AddListener(() => { StartCoroutine("GameEnd"); });

                    InitIdleChecker();

                    StartCoroutine(GETraining.Init(backgrounds));
                    break;
                // The tutorial binds no record or end-data events. Its exit follows the same
                // chain, and its switch event ends in GameController.TutSwitchToGame.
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
                // Replay binds only exit and ready, so it sets up no idle checker and forwards no
                // record.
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
        /// Does nothing unless the model enables idle checking. The IdleChecker component on this
        /// GameObject is fetched once, cached, and bound to gameTimer.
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

        #endregion

        #region Event Processing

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
        /// mid_game_restart is kept in startEngineByStart2 for the next GameStart, which reads it
        /// and then clears it.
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
        /// The flag is set before onEngineSwitch is raised, so the next GameStart passes true to
        /// its engine.
        /// </summary>
        protected override void TutorialToGame()
        {
            base.TutorialToGame();
            startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        /// <summary>
        /// Sends gameRecordModel.record as it stands at the moment the engine signals.
        /// </summary>
        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        /// <summary>
        /// highestSelfScore is stored whatever the engine, but the data is forwarded only to the
        /// normal and training engines; the other two get nothing.
        /// </summary>
        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            gameDataModel.highestSelfScore = data.highestSelfScore;

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    if (GENormal.onGameEndDataFromAppToGame != null)
                        GENormal.onGameEndDataFromAppToGame.Invoke(data);
                    break;
                case GameController.GameEngine.training:
                    if (GETraining.onGameEndDataFromAppToGame != null)
                        GETraining.onGameEndDataFromAppToGame.Invoke(data);
                    break;
            }
        }

        protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress)
        {
            GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
        }

        #endregion

        #region Flow Control

        /// <summary>
        /// startEngineByStart2 is used once and cleared at the end, so a later GameStart with no
        /// restart or tutorial switch passes false. The tutorial gets true only when it replaced a
        /// requested normal or training game, and replay always gets false.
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
        /// Registers the popup callbacks before starting the checker, and relies on the idleChecker
        /// cached by InitIdleChecker.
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
        /// Base GameExit runs before onEngineExit is raised, so it has finished by the time
        /// GameController.BackToApp is reached.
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

        #endregion

        #region Idle Checker

        /// <summary>
        /// Stops the checker before telling the active engine to finish; tutorial and replay
        /// engines are not called.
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
        /// The checker can call IdleCheckerForcedFinish or IdleCheckerCallPopup itself. The popup's
        /// confirm button forces the finish, and its cancel button calls PopUpCancel and closes the
        /// popup.
        /// </summary>
        private void IdleCheckerViewSetup()
        {
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            commonUI.IdlePopupSetup(() => 
            {
                IdleCheckerForcedFinish();
                idleChecker.PopUpConfirm();
                commonUI.IdlePopOff();
            }, () => 
            {
                idleChecker.PopUpCancel();
                // Input is restored in the close callback, so game and HUD input stay off until
                // the popup is gone, and the common UI loses input again.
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
        /// Mirror of the cancel path: game and HUD input are turned off and common UI input on,
        /// then the popup is shown.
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

        #endregion

        /// <summary>
        /// The checker is stopped while the pause menu is shown and restarted by
        /// PauseMenuResumeGame, but only when the model enables idle checking.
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
