/*
 * Drives one session of the mushroom game scene and routes events between four engine components,
 * the data models and GameController. Init picks the engine, possibly redirecting normal or
 * training play into the interactive tutorial, and prepares the data models for it. It then sets
 * up the shared UI, rewires that engine's UnityEvents to handlers here and starts the engine's
 * Init coroutine. The engine raises onEngineReady, which runs GameStart and starts the engine's
 * own start coroutine; exits, restarts, records and end-of-game data flow back through handlers
 * here to GameController. An optional idle checker and the pause menu share the input-group
 * toggling done here, and the file ends with the mushroom attribute types used in play and in
 * records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;


namespace v006_set
{
    public class GameGM : GameGMBase<GameGM>
    {
        // Game Engines
        [SerializeField]
        protected GameEngineNormal GENormal;
        [SerializeField]
        protected GameEngineTraining GETraining;
        [SerializeField]
        protected GameEngineTutorial GETutorial;
        [SerializeField]
        protected GameEngineReplay GEReplay;

        public GameDataModel gameDataModel;
        public GameRecordModel gameRecordModel;
        public TutorialDataModel tutorialDataModel;

        public BackgroundViewPresenter backgroundViewPresenter;
        public MushroomViewPresenter mushroomPresenter;
        public SharedGameViewPresenter sharePresenter;

        public CanvasInputReceiver gameCanvasInput;

        // ==================================================================== //

        #region Init Setup

        void Awake()
        {
            // Setting the static instance here lets GameDataModel.SetTargetScore, which reads
            // GameGMBase<GameGM>.instance, find this object during Init.
            instance = this;
        }

        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            // Runs before targetGameEngine, currentGameEngine or serverLevel are read below.
            base.Init(gameEngine, datas);

            // Unity then reports only a single touch, so simultaneous fingers are not handled as
            // separate touches.
            Input.multiTouchEnabled = false;

            // Tutorial data is loaded before the check below because GETutorial needs the progress
            // list to decide whether the tutorial must be forced.
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

            // check if force enter tutorial game engine
            if (targetGameEngine == GameController.GameEngine.normal ||
                targetGameEngine == GameController.GameEngine.training)
            {
                // Only normal and training play can be redirected. When this happens,
                // currentGameEngine no longer equals targetGameEngine, and GameStart passes that
                // difference to TutorialStart.
                if (GETutorial.CheckIfForceTutorial())
                {
                    currentGameEngine = GameController.GameEngine.interactiveTutorial;
                }
            }

            // Set up data
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            // serverLevel has just been clamped into 1..30, so 0 becomes 1 and 45 becomes 30.
            // Normal and training load data, zero the round variables and then apply the level, in
            // that order because InitGameData resets targetScore. The tutorial branch leaves
            // gameDataModel untouched.
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                case GameController.GameEngine.training:
                    {
                        gameDataModel.LoadDatas(datas);
                        gameDataModel.InitGameData();
                        gameDataModel.BasicSetup(serverLevel);
                        tutorialDataModel.SetQuickRecapString();

                        break;
                    }
                case GameController.GameEngine.interactiveTutorial:
                    {
                        tutorialDataModel.SetTutorial();
                        
                        break;
                    }
                case GameController.GameEngine.replay:
                    {
                        gameDataModel.LoadDatas(datas);
                        gameDataModel.InitGameData();

                        // A replay with no record handed in falls back to a JSON file in
                        // StreamingAssets. If that file is missing, control goes back to the app.
                        if (gameRecordModel.record == null)
                        {
                            string scriptFileName = "test_record.json";
                            string scriptPath = System.IO.Path.Combine(Application.streamingAssetsPath, scriptFileName);
                            if (System.IO.File.Exists(scriptPath))
                            {
                                string scriptJSON = System.IO.File.ReadAllText(scriptPath);

                                // Written through the static instance, which Awake set to this
                                // object, so it lands in the same gameRecordModel checked above.
                                GameGMBase<GameGM>.instance.gameRecordModel.record = PelraVio.JsonHandler.Deserialize<GameRecord>(scriptJSON);
                                Debug.Log("Get Path Record");
                                Debug.Log(scriptJSON);
                            }
                            else
                            {
                                Debug.LogError("Cannot Get File Path!");
                                GameController.instance.BackToApp();
                                // Returning here skips the shared UI setup and all engine wiring
                                // below.
                                return;
                            }
                        }

                        // A replay uses the level stored in the record rather than serverLevel.
                        gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
                        tutorialDataModel.SetQuickRecapString();

                        break;
                    }
            }

            // Common UI init
            commonUI.Init();
            // The shared UI is initialised before any engine's Init coroutine is started in the
            // next switch.
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

            // Each event is cleared before its listener is added, so running Init again does not
            // stack listeners. An engine's onEngineExit leads to this BackToApp, which runs
            // GameExit and then this.onEngineExit, bound to GameController.BackToApp. An engine's
            // onRecordReady is relayed through this.onRecordReady to OnRecordIsReady.
            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    {
                        // Assigning null first drops any handler left by an earlier Init, leaving
                        // exactly one subscriber.
                        GameController.instance.onAfterGameDataProcessFinish = null;
                        GameController.instance.onAfterGameDataProcessFinish += OnGameEndDataFromAppToGame;
                        this.onEngineExit.RemoveAllListeners();
                        this.onEngineExit.AddListener(GameController.instance.BackToApp);
                        GENormal.onEngineExit.RemoveAllListeners();
                        GENormal.onEngineExit.AddListener(BackToApp);
                        this.onRecordReady.RemoveAllListeners();
                        this.onRecordReady.AddListener(OnRecordIsReady);
                        GENormal.onRecordReady.RemoveAllListeners();
                        GENormal.onRecordReady.AddListener(delegate
                        {
                            if(onRecordReady != null)
                                onRecordReady.Invoke();
                        });
                        GENormal.onEngineRestart.RemoveAllListeners();
                        GENormal.onEngineRestart.AddListener(OnEngineRestart);
                        GENormal.onEngineReady.RemoveAllListeners();
                        GENormal.onEngineReady.AddListener(GameStart);
                        GENormal.onGameEnd.RemoveAllListeners();
                        GENormal.onGameEnd.AddListener(delegate
                        {
                            // The coroutine is started by name, which runs the GameEnd override
                            // defined in this class.
                            StartCoroutine("GameEnd");
                        });

                        InitIdleChecker();

                        // Started after the wiring so that onEngineReady already has GameStart as
                        // a listener when the engine signals it is ready.
                        StartCoroutine(GENormal.Init(backgrounds));

                        break;
                    }
                case GameController.GameEngine.training:
                    {
                        GameController.instance.onAfterGameDataProcessFinish = null;
                        GameController.instance.onAfterGameDataProcessFinish += OnGameEndDataFromAppToGame;
                        this.onEngineExit.RemoveAllListeners();
                        this.onEngineExit.AddListener(GameController.instance.BackToApp);
                        GETraining.onEngineExit.RemoveAllListeners();
                        GETraining.onEngineExit.AddListener(BackToApp);
                        this.onRecordReady.RemoveAllListeners();
                        this.onRecordReady.AddListener(OnRecordIsReady);
                        GETraining.onRecordReady.RemoveAllListeners();
                        GETraining.onRecordReady.AddListener(delegate
                        {
                            if (onRecordReady != null)
                                onRecordReady.Invoke();
                        });
                        // Training wires next and continue requests where normal play wires the
                        // restart event.
                        GETraining.onNextTraining.RemoveAllListeners();
                        GETraining.onNextTraining.AddListener(OnNextTraining);
                        GETraining.onContinueTraining.RemoveAllListeners();
                        GETraining.onContinueTraining.AddListener(OnContinueTraining);
                        GETraining.onEngineReady.RemoveAllListeners();
                        GETraining.onEngineReady.AddListener(GameStart);
                        GETraining.onGameEnd.RemoveAllListeners();
                        GETraining.onGameEnd.AddListener(delegate
                        {
                            StartCoroutine("GameEnd");
                        });

                        InitIdleChecker();

                        StartCoroutine(GETraining.Init(backgrounds));

                        break;
                    }
                // The tutorial gets no record, end-data or idle-checker wiring. Its onEngineSwitch
                // leads through TutorialToGame to GameController.TutSwitchToGame.
                case GameController.GameEngine.interactiveTutorial:
                    {
                        this.onEngineExit.RemoveAllListeners();
                        this.onEngineExit.AddListener(GameController.instance.BackToApp); 
                        GETutorial.onEngineExit.RemoveAllListeners();
                        GETutorial.onEngineExit.AddListener(BackToApp);
                        this.onEngineSwitch.RemoveAllListeners();
                        this.onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);
                        GETutorial.onEngineReady.RemoveAllListeners();
                        GETutorial.onEngineReady.AddListener(GameStart);
                        GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
                        GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);
                        GETutorial.onEngineSwitch.RemoveAllListeners();
                        GETutorial.onEngineSwitch.AddListener(TutorialToGame);
                        
                        StartCoroutine(GETutorial.Init(backgrounds));

                        break;
                    }
                // Replay wires only exit and start handling; no record, game-end or idle-checker
                // setup is made.
                case GameController.GameEngine.replay:
                    {
                        this.onEngineExit.RemoveAllListeners();
                        this.onEngineExit.AddListener(GameController.instance.BackToApp);
                        GEReplay.onEngineExit.RemoveAllListeners();
                        GEReplay.onEngineExit.AddListener(BackToApp);
                        GEReplay.onEngineReady.RemoveAllListeners();
                        GEReplay.onEngineReady.AddListener(GameStart);

                        StartCoroutine(GEReplay.Init(backgrounds));

                        break;
                    }
            }
        }

        /// <summary>
        /// Does nothing unless the data model enables the idle checker. The IdleChecker component
        /// on this object is looked up once and cached, then bound to gameTimer.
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

        #endregion

        void Start()
        {
            
        }

        void Update()
        {
            
        }

        // ------------------------------------------------------------------- //

        #region GM functions

        void PauseOn()
        {

        }

        void PauseOff()
        {

        }

        #endregion

        //-------------------------------------Reframing-------------------------------------

        #region Events

        protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine, mid_game_restart);
            // Stored so the next GameStart hands it to the engine's GameStart coroutine; GameStart
            // then clears it.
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

        protected override void TutorialToGame()
        {
            base.TutorialToGame();

            // remember to start game by starting first
            this.startEngineByStart2 = true;
            // Raises this object's onEngineSwitch, which Init bound to
            // GameController.TutSwitchToGame.
            this.onEngineSwitch.Invoke();
        }

        protected override void OnRecordIsReady()
        {
            // Passes the finished record to GameController. This is reached from the engine's
            // onRecordReady via this.onRecordReady.
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            // The best score is stored on the data model under every engine before the data is
            // forwarded. Only normal and training receive anything further.
            gameDataModel.highestSelfScore = data.highestSelfScore;

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    {
                        if (GENormal.onGameEndDataFromAppToGame != null)
                            GENormal.onGameEndDataFromAppToGame.Invoke(data);
                        break;
                    }
                case GameController.GameEngine.training:
                    {
                        if (GETraining.onGameEndDataFromAppToGame != null)
                            GETraining.onGameEndDataFromAppToGame.Invoke(data);
                        break;
                    }
            }
        }

        protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress)
        {
            GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
        }

        #endregion

        #region game flow

        
        /// <summary>
        /// Called through each engine's onEngineReady. startEngineByStart2 goes to normal and
        /// training and is reset to false at the end, so it applies to a single start. The tutorial
        /// receives true only when it was forced in place of the requested engine, and replay
        /// always receives false.
        /// </summary>
        protected override void GameStart()
        {
            base.GameStart();

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    {
                        StartCoroutine(GENormal.GameStart(this.startEngineByStart2));
                        break;
                    }
                case GameController.GameEngine.training:
                    {
                        StartCoroutine(GETraining.GameStart(this.startEngineByStart2));
                        break;
                    }
                case GameController.GameEngine.interactiveTutorial:
                    {
                        StartCoroutine(GETutorial.TutorialStart(currentGameEngine != targetGameEngine));
                        break;
                    }
                case GameController.GameEngine.replay:
                    {
                        StartCoroutine(GEReplay.GameStart(false));
                        break;
                    }
            }

            this.startEngineByStart2 = false;
        }

        public void GameStartEnd()
        {
            // Sets up the idle popup callbacks and starts the checker, but only when the data
            // model enables it.
            if (gameDataModel.hasIdleChecker)
            {
                IdleCheckerViewSetup();
                StartIdleChecker();
            }
        }

        protected override IEnumerator GameEnd()
        {
            // Waits for the base GameEnd coroutine to finish before this one ends.
            yield return StartCoroutine(base.GameEnd());
        }

        //After Result presented, get out of the game. Not a overriding => base.GameExit
        void BackToApp()
        {
            // GameExit runs before onEngineExit, which Init bound to GameController.BackToApp.
            GameExit();

            if (onEngineExit != null)
                onEngineExit.Invoke();
        }

        protected override void GameExit()
        {
            base.GameExit();
        }
        #endregion

        #region game utility

        //Idle Checker function

        void IdleCheckerForcedFinish()
        {
            // Stops the checker before asking the running engine to finish early; tutorial and
            // replay have no forced finish here.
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
        void IdleCheckerViewSetup()
        {
            // Registers the forced-finish and popup callbacks and gives the popup its two actions.
            // Confirming finishes the round, confirms to the checker and closes the popup.
            // Cancelling tells the checker and closes the popup; once it is off, game and HUD
            // input are restored and commonUI input is turned off, undoing IdleCheckerCallPopup.
            idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
            commonUI.IdlePopupSetup(
                new Action(
                    () => 
                    {
                        IdleCheckerForcedFinish();
                        idleChecker.PopUpConfirm();
                        commonUI.IdlePopOff(null);
                    }),
                new Action(
                    () =>
                    {
                        idleChecker.PopUpCancel();
                        commonUI.IdlePopOff(new Action(
                            () =>
                            {
                                //Resume input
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
                            }
                            ));
                    }
                    ));
        }
        void IdleCheckerCallPopup()
        {
            //Disable input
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

        //Pause functions
        public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData)
        {
            // The idle checker is stopped while the pause menu is up and restarted by
            // PauseMenuResumeGame.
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

    /// <summary>
    /// One mushroom's attributes in play: color, shape and pattern from their pools, a count, and a
    /// position id. The constructor leaves mushroomIndex at 0 until it is set separately.
    /// </summary>
    [Serializable]
    public class MushroomAttr
    {
        // define
        public ColorPool mushroomColor;
        public ShapePool mushroomShape;
        public PatternPool mushroomPattern;
        public int mushroomNum;
        public int positionId;
        public int mushroomIndex;

        // constructor
        public MushroomAttr(ColorPool _mushroomColor, ShapePool _mushroomShape, PatternPool _mushroomPattern, int _mushroomNum, int _locationId)
        {
            mushroomColor = _mushroomColor;
            mushroomShape = _mushroomShape;
            mushroomPattern = _mushroomPattern;
            mushroomNum = _mushroomNum;
            positionId = _locationId;
        }
    }

    /// <summary>
    /// Record form of MushroomAttr with nullable fields. Color is stored as the enum's integer
    /// value, shape and pattern as enum names, and size as mushroomNum + 1, so mushroomNum 2 is
    /// stored as size 3.
    /// </summary>
    [Serializable]
    public class MushroomAttrRecord
    {
        public int? color_index;
        public string shape;
        public string pattern;
        public int? size;
        public int? pos_index;
        public int index;

        public MushroomAttrRecord(MushroomAttr _attr)
        {
            color_index = (int)_attr.mushroomColor;
            shape = _attr.mushroomShape.ToString();
            pattern = _attr.mushroomPattern.ToString();
            size = _attr.mushroomNum + 1;
            pos_index = _attr.positionId;
            index = _attr.mushroomIndex;
        }

        /// <summary>
        /// Creates a record with every field at its default, to be filled in afterwards.
        /// </summary>
        public MushroomAttrRecord()
        {

        }
    }

    /// <summary>
    /// A concrete subclass gives the two-argument UnityEvent, carrying the clicked MushroomView and
    /// its pointer data, a non-generic type that serialized fields can use.
    /// </summary>
    [Serializable]
    public class OnMushRoomClickedEvent : UnityEvent<MushroomView, UnityEngine.EventSystems.PointerEventData>
    {

    }
}
