/*
 * Coordinates one play session as a singleton. Init picks the engine, possibly replacing a
 * requested normal or training game with a forced interactive tutorial. It prepares the data
 * models for that engine, wires the engine's UnityEvents to handlers here and on GameController,
 * and starts the engine's Init coroutine. When the engine signals ready, GameStart launches its
 * game coroutine; exit, record, restart and training events later flow back through this class to
 * GameController. In normal and training games, an idle checker can block input behind a popup and
 * force the game to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement; //Necessary to be able to load scenes
using System.IO;
using PelraVio;
using UnityEngine.UI;
using System.Linq;

namespace m014_sushimi
{
    public class GameGM : GameGMBase<GameGM>
    {
        #region field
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

        public SharedGameViewPresenter sharePresenter;

        public BackgroundViewPresenter backgroundViewPresenter;

        public BeltViewPresenter beltPresenter;

        public SushiViewPresenter sushiPresenter;

        public ResultViewPresenter resultPresenter;

        public CanvasInputReceiver gameCanvasInput;
        #endregion field

        // call when the GameObject is enabled.
        void Awake()
        {
            // GameDataModel.SetTargetScore reads GameGM.instance, so this assignment has to happen
            // before Init runs BasicSetup.
            instance = this;
        }

        #region initiate function

        /// <summary>
        /// The order matters here. Tutorial data and progress are loaded before the forced-tutorial
        /// check, the final engine is decided before any model setup, and event wiring comes last,
        /// just before the chosen engine's Init coroutine starts.
        /// </summary>
        public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
        {
            base.Init(gameEngine, datas);
            // Restricts input to a single touch for the whole session.
            Input.multiTouchEnabled = false;
            //fill the parameter from app
            tutorialDataModel.Init();
            tutorialDataModel.LoadDatas(datas);

            // GETutorial needs the progress list before CheckIfForceTutorial can judge it.
            GETutorial.SetTutorialProgress(tutorialDataModel.totalList);
            // This tests the requested targetGameEngine but overwrites currentGameEngine. Every
            // branch below reads currentGameEngine, so a forced tutorial skips the gameDataModel
            // setup.
            if (targetGameEngine == GameController.GameEngine.normal || targetGameEngine == GameController.GameEngine.training)
            {
                if (GETutorial.CheckIfForceTutorial() == true)
                {
                    currentGameEngine = GameController.GameEngine.interactiveTutorial;
                }
            }

            // Keeps the level within 1 to 30 before it is used as a levelSetting key: 0 becomes 1
            // and 45 becomes 30.
            serverLevel = Mathf.Clamp(serverLevel, 1, 30);

            //basic setup (Tutorial have a sperate process)
            if (currentGameEngine == GameController.GameEngine.normal || currentGameEngine == GameController.GameEngine.training)
            {
                // LoadDatas, InitGameData and BasicSetup must run in this order, because
                // BasicSetup computes targetScore, which InitGameData would otherwise reset to 0.
                gameDataModel.LoadDatas(datas);
                gameDataModel.InitGameData(); //init the game parameter
                gameDataModel.BasicSetup(serverLevel); //setup parameter from script

                //應該只有Game engine要記數
                tutorialDataModel.SetQuickRecapString();
            }
            else if (currentGameEngine == GameController.GameEngine.interactiveTutorial)
            {
                tutorialDataModel.SetTutorial();
            }
            else if (currentGameEngine == GameController.GameEngine.replay)
            {
                // Replay resets the counters like a normal game, but its difficulty comes from the
                // record's start_level rather than from the clamped serverLevel.
                gameDataModel.LoadDatas(datas);
                gameDataModel.InitGameData(); //init the game parameter

                //random record
                if (gameRecordModel.record == null)
                {
                    // With no record supplied, replay falls back to a test file in
                    // StreamingAssets. If that file is missing, control goes back to the app.
                    string path = Path.Combine(Application.streamingAssetsPath, "test_record.json");
                    //Read the text directly from the test_record.json file
                    if (System.IO.File.Exists(path))
                    {
                        string json = System.IO.File.ReadAllText(path);
                        // instance is this object, so this fills the same gameRecordModel that
                        // BasicSetup reads below.
                        instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(json);
                        Debug.Log("Get Path Record");
                        Debug.Log(json);
                    }
                    else
                    {
                        Debug.LogError("Cannot Get File Path!");
                        // The early return skips commonUI setup and all engine wiring, leaving
                        // control with the app.
                        GameController.instance.BackToApp();
                        return;
                    }
                }
                gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value); //setup replay stage difficulty

                //應該只有Game engine要記數
                tutorialDataModel.SetQuickRecapString();
            }
            else
            {
                //no thing to do
            }

            commonUI.Init();
            //audio setting
            commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);


            if (currentGameEngine == GameController.GameEngine.normal)
            {
                // Assigning null before += leaves exactly one handler, even if Init runs more than
                // once.
                GameController.instance.onAfterGameDataProcessFinish = null;
                GameController.instance.onAfterGameDataProcessFinish += this.OnGameEndDataFromAppToGame;

                // Every event is cleared before a listener is added, so re-running Init does not
                // stack duplicate handlers. Exit is two-staged: the engine's exit calls BackToApp
                // here, which runs GameExit and then this class's onEngineExit, which calls
                // GameController.BackToApp.
                onEngineExit.RemoveAllListeners();
                onEngineExit.AddListener(GameController.instance.BackToApp);
                this.GENormal.onEngineExit.RemoveAllListeners();
                this.GENormal.onEngineExit.AddListener(this.BackToApp);

                this.onRecordReady.RemoveAllListeners();
                this.onRecordReady.AddListener(this.OnRecordIsReady);
                this.GENormal.onRecordReady.RemoveAllListeners();
                // Relays the engine's record signal to onRecordReady, which hands
                // gameRecordModel.record to GameController through OnRecordIsReady.
                this.GENormal.onRecordReady.AddListener(() => { if (this.onRecordReady != null) this.onRecordReady.Invoke(); });

                this.GENormal.onEngineRestart.RemoveAllListeners();
                this.GENormal.onEngineRestart.AddListener(this.OnEngineRestart);

                this.GENormal.onEngineReady.RemoveAllListeners();
                this.GENormal.onEngineReady.AddListener(this.GameStart);

                this.GENormal.onGameEnd.RemoveAllListeners();
                // Starts the GameEnd coroutine by its method name.
                this.GENormal.onGameEnd.AddListener(() => { StartCoroutine("GameEnd"); });

                // The idle checker is prepared before the engine starts initialising; GameStartEnd
                // later starts it.
                InitIdleChecker();

                StartCoroutine(GENormal.Init(backgrounds));

            }
            else if (currentGameEngine == GameController.GameEngine.training)
            {
                GameController.instance.onAfterGameDataProcessFinish = null;
                GameController.instance.onAfterGameDataProcessFinish += this.OnGameEndDataFromAppToGame;

                onEngineExit.RemoveAllListeners();
                onEngineExit.AddListener(GameController.instance.BackToApp);
                this.GETraining.onEngineExit.RemoveAllListeners();
                this.GETraining.onEngineExit.AddListener(this.BackToApp);

                this.onRecordReady.RemoveAllListeners();
                this.onRecordReady.AddListener(this.OnRecordIsReady);
                this.GETraining.onRecordReady.RemoveAllListeners();
                this.GETraining.onRecordReady.AddListener(() => { if (this.onRecordReady != null) this.onRecordReady.Invoke(); });

                // Training wires onNextTraining and onContinueTraining where normal wires
                // onEngineRestart.
                this.GETraining.onNextTraining.RemoveAllListeners();
                this.GETraining.onNextTraining.AddListener(this.OnNextTraining);

                this.GETraining.onContinueTraining.RemoveAllListeners();
                this.GETraining.onContinueTraining.AddListener(this.OnContinueTraining);

                this.GETraining.onEngineReady.RemoveAllListeners();
                this.GETraining.onEngineReady.AddListener(this.GameStart);

                this.GETraining.onGameEnd.RemoveAllListeners();
                this.GETraining.onGameEnd.AddListener(() => { StartCoroutine("GameEnd"); });

                InitIdleChecker();

                StartCoroutine(GETraining.Init(backgrounds));
            }
            else if (currentGameEngine == GameController.GameEngine.interactiveTutorial)
            {
                onEngineExit.RemoveAllListeners();
                onEngineExit.AddListener(GameController.instance.BackToApp);
                this.GETutorial.onEngineExit.RemoveAllListeners();
                this.GETutorial.onEngineExit.AddListener(this.BackToApp);

                // A tutorial that finishes raises GETutorial.onEngineSwitch, which calls
                // TutorialToGame. That sets startEngineByStart2 and invokes this onEngineSwitch,
                // which asks GameController to switch to the game. No idle checker or record
                // events are wired for tutorials.
                onEngineSwitch.RemoveAllListeners();
                onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);
                this.GETutorial.onEngineReady.RemoveAllListeners();
                this.GETutorial.onEngineReady.AddListener(this.GameStart);

                this.GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
                this.GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);

                this.GETutorial.onEngineSwitch.RemoveAllListeners();
                this.GETutorial.onEngineSwitch.AddListener(this.TutorialToGame);

                StartCoroutine(GETutorial.Init(backgrounds));
            }
            else if (currentGameEngine == GameController.GameEngine.replay)
            {
                // Replay wires only exit and ready; it has no record, restart or idle checking.
                onEngineExit.RemoveAllListeners();
                onEngineExit.AddListener(GameController.instance.BackToApp);
                this.GEReplay.onEngineExit.RemoveAllListeners();
                this.GEReplay.onEngineExit.AddListener(this.BackToApp);

                this.GEReplay.onEngineReady.RemoveAllListeners();
                this.GEReplay.onEngineReady.AddListener(this.GameStart);

                StartCoroutine(GEReplay.Init(backgrounds));
            }
            else
            {
                //no thing to do
            }

        }

        private void InitIdleChecker()
        {
            // The IdleChecker is fetched from this GameObject only the first time and reused
            // afterwards.
            if (gameDataModel.hasIdleChecker)
            {
                if (idleChecker == null)
                {
                    idleChecker = this.GetComponent<IdleChecker>();
                }
                idleChecker.InitTimer(gameTimer);
            }
        }
        #endregion initiate function

        #region GameFlow Control(SHARE)
        // Start is called before the first frame update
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

        protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart)
        {
            base.OnEngineRestart(engine, mid_game_restart);

            // Stores the restart kind so the next GameStart passes it to the engine.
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
            // Marks the next GameStart as following a tutorial switch before handing control to
            // GameController.
            this.startEngineByStart2 = true;
            onEngineSwitch.Invoke();
        }

        protected override void OnRecordIsReady()
        {
            GameController.instance.RecordReady(gameRecordModel.record);
        }

        /// <summary>
        /// Stores the app's highestSelfScore in the model before forwarding the data. Only normal
        /// and training engines receive it; other engines get nothing.
        /// </summary>
        protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
        {
            gameDataModel.highestSelfScore = data.highestSelfScore;

            switch (currentGameEngine)
            {
                case GameController.GameEngine.normal:
                    if (this.GENormal.onGameEndDataFromAppToGame != null)
                        this.GENormal.onGameEndDataFromAppToGame.Invoke(data);
                    break;
                case GameController.GameEngine.training:
                    if (this.GETraining.onGameEndDataFromAppToGame != null)
                        this.GETraining.onGameEndDataFromAppToGame.Invoke(data);
                    break;
            }

        }

        protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress)
        {
            GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
        }
        #endregion GameFlow Control(SHARE)

        #region Start game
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
                    // Passes true when the tutorial replaced a requested game. If normal was
                    // requested and the tutorial was forced, the engines differ and the call gets
                    // true; if the tutorial was requested directly, it gets false.
                    StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
                    break;
                case GameController.GameEngine.replay:
                    StartCoroutine(GEReplay.GameStart(false));
                    break;
            }

            // Cleared after each start, so the restart or switch flag affects only one GameStart.
            this.startEngineByStart2 = false;
        }

        /// <summary>
        /// Starts idle checking only after the game has started, and only when the model enables
        /// it.
        /// </summary>
        public void GameStartEnd()
        {
            if (gameDataModel.hasIdleChecker)
            {
                IdleCheckerViewSetup();
                StartIdleChecker();
            }
        }
        #endregion Start game

        #region End game
        protected override IEnumerator GameEnd()
        {
            //結算
            yield return StartCoroutine(base.GameEnd());
        }
        #endregion End game

        #region 離開遊戲
        /// <summary>
        /// Runs GameExit before notifying listeners, so cleanup finishes before GameController
        /// leaves the game.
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
        #endregion 離開遊戲

        #region Idle Checker
        /// <summary>
        /// Stops the checker first so it cannot fire again while the engine finishes. Tutorial and
        /// replay engines are left untouched.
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

        private void IdleCheckerViewSetup()
        {
            // The first callback forces the game to finish and the second shows the popup.
            this.idleChecker.RegisterEvent(() => this.IdleCheckerForcedFinish(), () => this.IdleCheckerCallPopup());

            // OK ends the game through the forced finish. Cancel resumes the checker and, once the
            // popup has closed, restores game and HUD input, which reverses IdleCheckerCallPopup.
            commonUI.IdlePopupSetup(
                onOkBtnClick: () =>
                {
                    this.IdleCheckerForcedFinish();
                    idleChecker.PopUpConfirm();
                    commonUI.IdlePopOff();

                },
                onCancelBtnClick: () =>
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
                }
            );
        }

        /// <summary>
        /// Blocks game and HUD input and enables common UI input before showing the popup, so only
        /// the popup's buttons respond.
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
        #endregion Idle Checker

        #region PauseMenu
        /// <summary>
        /// The idle checker is stopped while the pause menu is open and restarted by
        /// PauseMenuResumeGame, so pausing does not count as idling.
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
        #endregion PauseMenu
    }
}
