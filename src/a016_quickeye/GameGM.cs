/*
 * Drives one session of the quick-eye game. Init picks which of four engines runs (normal,
 * training, interactive tutorial or replay), loads level data into GameDataModel, and wires that
 * engine's UnityEvents to handlers here and in GameController. It then starts the engine's Init
 * coroutine. When the engine raises onEngineReady, GameStart launches its game coroutine; exit,
 * record, restart, training and tutorial events are passed on to GameController. An optional
 * IdleChecker can block input behind a popup and force the game to finish. The file also declares
 * the grid-cell data class and the UnityEvent types for cell and bird clicks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace a016_quickeye
{
    public class GameGM : GameGMBase<GameGM>
    {
        /// <summary>
        /// Scene references to the four engines. Init wires and starts only the one that matches
        /// currentGameEngine.
        /// </summary>
        [SerializeField] protected GameEngineNormal    GENormal;
        [SerializeField] protected GameEngineTraining  GETraining;
        [SerializeField] protected GameEngineTutorial  GETutorial;
        [SerializeField] protected GameEngineReplay    GEReplay;
        
        /// <summary>
        /// Models and view presenters are public scene references. Engines and views reach them
        /// through GameGM.instance.
        /// </summary>
        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;

        public BackgroundViewPresenter backgroundViewPresenter;
        public CellViewPresenter cellViewPresenter;
        public BeeHouseViewPresenter beeHouseViewPresenter;
        public BirdViewPresenter birdViewPresenter;
        public HoneyBarView honeyBarView;
        public SharedGameViewPresenter sharePresenter;
        public CanvasInputReceiver gameCanvasInput;





        private void Awake()
        {
            // The singleton is set here, before any Init. GameDataModel relies on it when it reads
            // GameGM.instance to choose the target score.
            GameGM.instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);

            // Unity's global Input setting is switched to track a single touch for the rest of the
            // session.
            Input.multiTouchEnabled = false;

            // Tutorial data is loaded for every engine, because the forced-tutorial check below
            // needs its progress list.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);

            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            // A forced tutorial overrides only normal and training requests. currentGameEngine
            // becomes interactiveTutorial while targetGameEngine keeps the requested mode, and
            // GameStart later passes that difference to the tutorial.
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

            // The level is held to 1..30, so 0 becomes 1 and 45 becomes 30. The replay branch
            // takes the record's start_level instead, which does not go through this clamp.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    // The order matters: LoadDatas, then InitGameData (which zeroes targetScore),
                    // then BasicSetup, which parses the level and sets the target.
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();
                    gameDataModel.BasicSetup(serverLevel);

                    tutorialDataModel.SetQuickRecapString();
                    
                    break;



                case GameController.GameEngine.interactiveTutorial:
                    // The tutorial builds its own setup, and gameDataModel is not loaded on this
                    // path.
                    tutorialDataModel.SetTutorial();
                    break;

                case GameController.GameEngine.replay:
                    gameDataModel.LoadDatas(datas);
                    gameDataModel.InitGameData();

                    // With no record passed in, replay falls back to a file in StreamingAssets. If
                    // that file is missing too, control goes back to the app.
                    if (gameRecordModel.record == null)
                    {
                        string path = System.IO.Path.Combine(Application.streamingAssetsPath, "test_record.json");

                        if (System.IO.File.Exists(path))
                        {
                            string jsonString = System.IO.File.ReadAllText(path);
                            GameGM.instance.gameRecordModel.record = PelraVio.JsonHandler.Deserialize<GameRecord>(jsonString);
                            Debug.Log("Get Path Record");
                            Debug.Log(jsonString);
                        }
                        else
                        {
                            Debug.LogError("Cannot Get File Path!");
                            GameController.instance.BackToApp();
                            // Returning here skips commonUI setup and all event wiring below, so
                            // no engine is started.
                            return;
                        }
                    }

                    // The level comes from the record's start_level, whether the record was passed
                    // in or read from the file.
                    gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);

                    tutorialDataModel.SetQuickRecapString();
                    break;



                default:
                    break;
            }

            // Common UI is set up after data loading and before any engine starts, because the
            // engines and the idle popup use it.
            commonUI.Init();
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:

                    // Assigning null first drops any handler left by an earlier Init, so
                    // OnGameEndDataFromAppToGame ends up attached once.
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish += OnGameEndDataFromAppToGame;

                    // Every event is cleared before a listener is added, so calling Init again
                    // does not stack duplicate handlers.
                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    // An engine exit runs GameGM.BackToApp, which calls GameExit and then fires
                    // onEngineExit, which reaches GameController.BackToApp.
                    GENormal.onEngineExit.RemoveAllListeners();
                    GENormal.onEngineExit.AddListener(BackToApp);

                    
                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GENormal.onRecordReady.RemoveAllListeners();
                    // The engine's record-ready signal is forwarded to GameGM's own onRecordReady.
                    // Its listener, OnRecordIsReady, hands the record to GameController.
                    GENormal.onRecordReady.AddListener(() => { if (onRecordReady != null) { onRecordReady.Invoke(); } });

                    GENormal.onEngineRestart.RemoveAllListeners();
                    GENormal.onEngineRestart.AddListener(OnEngineRestart);
                    GENormal.onEngineReady.RemoveAllListeners();
                    GENormal.onEngineReady.AddListener(GameStart);
                    GENormal.onGameEnd.RemoveAllListeners();
                    // The coroutine is started by its name string, so renaming GameEnd breaks this
                    // without any build error.
                    GENormal.onGameEnd.AddListener(() => StartCoroutine("GameEnd"));


                    // The idle checker is only prepared here. It starts counting in GameStartEnd.
                    InitIdleChecker();
                    StartCoroutine(GENormal.Init(backgrounds));
                    break;
                // Training is wired the same way as normal, plus next-training and
                // continue-training events that go through to GameController.
                case GameController.GameEngine.training:
                    GameController.instance.onAfterGameDataProcessFinish = null;
                    GameController.instance.onAfterGameDataProcessFinish += OnGameEndDataFromAppToGame;

                    onEngineExit.RemoveAllListeners();
                    onEngineExit.AddListener(GameController.instance.BackToApp);
                    GETraining.onEngineExit.RemoveAllListeners();
                    GETraining.onEngineExit.AddListener(BackToApp);


                    onRecordReady.RemoveAllListeners();
                    onRecordReady.AddListener(OnRecordIsReady);
                    GETraining.onRecordReady.RemoveAllListeners();
                    GETraining.onRecordReady.AddListener(() => { if (onRecordReady != null) { onRecordReady.Invoke(); } });
                    GETraining.onNextTraining.RemoveAllListeners();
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

                // The tutorial has no record, game-end or idle wiring. Its onEngineSwitch leads to
                // TutorialToGame, which fires GameGM's onEngineSwitch into
                // GameController.TutSwitchToGame.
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


                // Replay wires only exit and ready. It has no record, game-end or idle checker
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



                default:
                    break;
            }
        }
        





        /// <summary>
        /// Runs only when the data model enables idle checking. If no IdleChecker is assigned, it
        /// takes the one on this GameObject, then binds it to gameTimer.
        /// </summary>
        private void InitIdleChecker()
        {
            if(gameDataModel.hasIdleChecker)
            {
                if(idleChecker == null)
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
        /// mid_game_restart is kept in startEngineByStart2, which decides what the next GameStart
        /// passes to the engine.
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
        /// Sets startEngineByStart2 so that the engine started after the switch receives true. It
        /// then asks GameController to switch.
        /// </summary>
        protected override void TutorialToGame()
        {
            base.TutorialToGame();
            this.startEngineByStart2    = true;
            onEngineSwitch.Invoke();
        }

        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }
        
        /// <summary>
        /// highestSelfScore is stored before forwarding, so the engine's handler can read it from
        /// the model. Only normal and training forward the data.
        /// </summary>
        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            this.gameDataModel.highestSelfScore = data.highestSelfScore;
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    if(GENormal.onGameEndDataFromAppToGame != null)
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
                default:break;
            }
        }


        protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress)
        {
            GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
        }
        /// <summary>
        /// Reached from each engine's onEngineReady. The tutorial gets true when a forced tutorial
        /// replaced the requested mode, and replay always gets false. The flag is cleared
        /// afterwards, so a restart or switch affects only one start.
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
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine != targetGameEngine));
                    break;
                case GameController.GameEngine.replay:
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
                default:
                    break;
            }

            this.startEngineByStart2    = false;
        }

        /// <summary>
        /// Registers the idle callbacks and popup buttons and then starts counting. It does nothing
        /// when idle checking is disabled.
        /// </summary>
        public void GameStartEnd()
        {
            if (gameDataModel.hasIdleChecker)
            {
                IdleCheckerViewSetup();

                StartIdleChecker();
            }
        }

        /// <summary>
        /// Waits until the base class's end routine has run to completion, starting it through cri.
        /// </summary>
        protected override IEnumerator GameEnd()
        {
            yield return StartCoroutine(cri());
        }
        /// <summary>
        /// Serves as the engines' exit listener. GameExit runs before the outward onEngineExit, so
        /// local cleanup happens before GameController leaves the game.
        /// </summary>
        void BackToApp()
        {
            GameExit();
            if(onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }
        protected override void GameExit()
        {
            base.GameExit();
            
        }
        /// <summary>
        /// The checker is stopped first so it cannot fire again while the engine finishes. Only
        /// normal and training have a forced finish.
        /// </summary>
        void IdleCheckerForcedFinish()
        {
            StopIdleChecker();
            if(currentGameEngine == GameController.GameEngine.normal)
            {
                GENormal.IdleCheckerForcedFinish();
            }
            else if(currentGameEngine == GameController.GameEngine.training)
            {
                GETraining.IdleCheckerForcedFinish();
            }
        }
        /// <summary>
        /// The confirm button finishes the game, tells the checker and closes the popup. The cancel
        /// button tells the checker, closes the popup, and only after the close completes gives
        /// game and HUD input back and takes it from the common UI.
        /// </summary>
        void IdleCheckerViewSetup()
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
        /// Blocks game and HUD input and enables common UI input before showing the popup, so only
        /// the popup accepts taps. The cancel path reverses this.
        /// </summary>
        void IdleCheckerCallPopup()
        {
            //Stop game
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
        /// The idle checker is stopped while the pause menu is open, so time spent there does not
        /// count as idle. PauseMenuResumeGame starts it again.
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

        /// <summary>
        /// Wraps base.GameEnd in a plain method so the GameEnd iterator can start it as a
        /// coroutine.
        /// </summary>
        IEnumerator cri() { return base.GameEnd(); }
    }




    /// <summary>
    /// Data for one grid cell. posIndex takes the constructor's id, ans may be null, and cellIndex
    /// is not set by the constructor, so it is 0 until assigned.
    /// </summary>
    [Serializable]
    public class CellAttr
    {
        public int posIndex;
        public int cellIndex;
        public int x;
        public int y;
        public int? ans;
        public bool isActive;
        public Color color;

        public CellAttr(int _id, int _x, int _y, int? _ans, bool _isActive, Color _color)
        {
            posIndex = _id;
            x = _x;
            y = _y;
            ans = _ans;
            color = _color;
            isActive = _isActive;
             
        }
    }

    /// <summary>
    /// These are concrete subclasses of the generic UnityEvent, so Unity can serialize them and
    /// show them in the inspector. Each passes the clicked view, and the click events also pass the
    /// pointer data.
    /// </summary>
    [Serializable]
    public class OnCellClickedEvent : UnityEvent<CellView, UnityEngine.EventSystems.PointerEventData> { }

    [Serializable]
    public class OnBirdClickedEvent : UnityEvent<BirdView, UnityEngine.EventSystems.PointerEventData> { }

    [Serializable]
    public class OnBirdStartStealingEvent : UnityEvent<BirdView> { }

}
