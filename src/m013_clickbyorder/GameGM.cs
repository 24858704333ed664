/*
 * Runs one session of the game. Awake registers the singleton. Init loads tutorial progress, may
 * redirect normal or training to the interactive tutorial, clamps the server level, and prepares
 * the data model for the chosen engine. Replay may read a record from streaming assets. Init then
 * rewires that engine's events and starts its Init coroutine. When the engine raises
 * onEngineReady, GameStart runs its game coroutine with the one-shot startEngineByStart2 flag. An
 * idle checker, used only when hasIdleChecker is set, is stopped by the pause menu and drives a
 * popup that swaps input groups. Exit goes through BackToApp, which calls GameExit and then
 * onEngineExit.
 */
using System.Collections;
using System.Collections.Generic;
using PelraVio;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

namespace m013_clickbyorder {
  public class GameGM : GameGMBase<GameGM> {
    /// <summary>
    /// There is one engine per mode. Only the engine matching currentGameEngine is wired and
    /// started by Init.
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
    public StarViewPresenter starViewPresenter;

    public CanvasInputReceiver gameCanvasInput;

    private void Awake() {
      // The instance is set in Awake so code such as GameDataModel.SetTargetScore can reach
      // GameGM.instance during Init.
      GameGMBase<GameGM>.instance = this;
    }

    public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null) {
      base.Init(gameEngine, datas);

      // Only a single touch is processed at a time.
      Input.multiTouchEnabled = false;

      /// Prepare Tutorial Progress List based on tutorial setting.
      tutorialDataModel.Init();
      // Tutorial progress must be loaded before CheckIfForceTutorial reads it below.
      tutorialDataModel.LoadDatas(datas);
      GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

      /// DevOnly & Edge Case
      switch(targetGameEngine) {
        case GameController.GameEngine.normal:
        case GameController.GameEngine.training:
          if (GETutorial.CheckIfForceTutorial())
            currentGameEngine = GameController.GameEngine.interactiveTutorial;
          break;
      }

      /// Clamp ServerLevel
      serverLevel = Mathf.Clamp(serverLevel, 1, 30);

      /// Init & Load GameData
      switch(currentGameEngine) {
        case GameController.GameEngine.normal:
        case GameController.GameEngine.training:
          // LoadDatas must come before BasicSetup, which reads the level tables that LoadDatas
          // fills.
          gameDataModel.LoadDatas(datas);
          gameDataModel.InitGameData();
          gameDataModel.BasicSetup(serverLevel);
          tutorialDataModel.SetQuickRecapString();
          break;

        case GameController.GameEngine.interactiveTutorial:
          tutorialDataModel.SetTutorial();
          break;

        case GameController.GameEngine.replay:
          //--- Get Record Path
          gameDataModel.LoadDatas(datas);
          gameDataModel.InitGameData();
          // A record already set on gameRecordModel is used as is. Only when none exists is
          // test_record.json read.
          if (gameRecordModel.record == null) {
            var jsonPath = System.IO.Path.Combine(Application.streamingAssetsPath, "test_record.json");

            if(System.IO.File.Exists(jsonPath)) {
                var textFromJson = System.IO.File.ReadAllText(jsonPath);
                GameGM.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(textFromJson);
                Debug.Log("Get Path Record");
                Debug.Log(textFromJson);
            }
            else {
              // When neither a record nor the file exists, control goes back to the app.
              Debug.LogError("Cannot Get File Path!");
              GameController.instance.BackToApp();
              return;
            }
          }
          //--- Read Record
          gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);

          tutorialDataModel.SetQuickRecapString();
          break;
      }

      /// Init Common UI && Volume
      commonUI.Init();
      commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);


      /// Switch GameEngine Events  
      switch(currentGameEngine) {
        case GameController.GameEngine.normal:

          // Assigning the delegate replaces any earlier handler, so end-of-game data from the app
          // reaches only OnGameEndDataFromAppToGame.
          GameController.instance.onAfterGameDataProcessFinish = null;
          GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;
          // Each event is cleared before a listener is added, so running Init again after a
          // restart does not stack handlers that would fire twice.
          onEngineExit.RemoveAllListeners();
          onEngineExit.AddListener(GameController.instance.BackToApp);

          GENormal.onEngineExit.RemoveAllListeners();
          GENormal.onEngineExit.AddListener(BackToApp);
          onRecordReady.RemoveAllListeners();
          onRecordReady.AddListener(OnRecordIsReady);
          GENormal.onRecordReady.RemoveAllListeners();
          // The engine's record signal is relayed through this class's onRecordReady, whose
          // listener OnRecordIsReady hands the record to GameController.
          GENormal.onRecordReady.AddListener(() => {
            if(onRecordReady != null)
              onRecordReady.Invoke();
          });
          GENormal.onEngineRestart.RemoveAllListeners();
          GENormal.onEngineRestart.AddListener(OnEngineRestart);
          GENormal.onEngineReady.RemoveAllListeners();
          GENormal.onEngineReady.AddListener(GameStart);
          GENormal.onGameEnd.RemoveAllListeners();
          GENormal.onGameEnd.AddListener(() => {
            StartCoroutine("GameEnd");
          });
          // The idle checker is prepared before the engine starts, and only for normal and
          // training.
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
          GETraining.onRecordReady.AddListener(() => {
            if(onRecordReady != null)
              onRecordReady.Invoke();
          });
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

        case GameController.GameEngine.interactiveTutorial:
          onEngineExit.RemoveAllListeners();
          onEngineExit.AddListener(GameController.instance.BackToApp);

          GETutorial.onEngineExit.RemoveAllListeners();
          GETutorial.onEngineExit.AddListener(BackToApp);
          onEngineSwitch.RemoveAllListeners();
          // When the tutorial ends, the engine calls TutorialToGame. That sets startEngineByStart2
          // and fires onEngineSwitch, which reaches GameController.TutSwitchToGame.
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
          onEngineExit.RemoveAllListeners();
          onEngineExit.AddListener(GameController.instance.BackToApp);

          // Replay wires only exit and ready, with no record, restart or idle handling.
          GEReplay.onEngineExit.RemoveAllListeners();
          GEReplay.onEngineExit.AddListener(BackToApp);
          GEReplay.onEngineReady.RemoveAllListeners();
          GEReplay.onEngineReady.AddListener(GameStart);
          StartCoroutine(GEReplay.Init(backgrounds));
          break;
      }
    }

    private void InitIdleChecker() {
      // The IdleChecker component is fetched lazily on first use and then given the game timer.
      if (gameDataModel.hasIdleChecker) {
        if (idleChecker == null)
          idleChecker = GetComponent<IdleChecker>();
        idleChecker.InitTimer(gameTimer);
      }
    }

    private void Start() {
    }

    private void Update() {
    }

    private void PauseOn() {
    }

    private void PauseOff() {
    }

    protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart) {
      base.OnEngineRestart(engine, mid_game_restart);
      // The restart kind is kept so the next GameStart passes it to the engine.
      startEngineByStart2 = mid_game_restart;
      GameController.instance.OnEngineRestart(engine);
    }

    protected override void OnNextTraining() {
      base.OnNextTraining();
      GameController.instance.OnNextTraining();
    }

    protected override void OnContinueTraining() {
      base.OnContinueTraining();
      GameController.instance.OnContinueTraining();
    }

    protected override void TutorialToGame() {
      base.TutorialToGame();
      startEngineByStart2 = true;
      onEngineSwitch.Invoke();
    }

    protected override void OnRecordIsReady() {
      GameController.instance.RecordReady(gameRecordModel.record);
    }

    protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data) {

      // The highest self score is stored on the data model before the data goes to the active
      // engine. Only normal and training forward it.
      gameDataModel.highestSelfScore = data.highestSelfScore;

      switch(currentGameEngine) {
        case GameController.GameEngine.normal:
          if(GENormal.onGameEndDataFromAppToGame != null)
            GENormal.onGameEndDataFromAppToGame.Invoke(data);
          break;

        case GameController.GameEngine.training:
          if(GETraining.onGameEndDataFromAppToGame != null)
            GETraining.onGameEndDataFromAppToGame.Invoke(data);
          break;
      }
    }

    protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress) {
      GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
    }

    protected override void GameStart() {
      base.GameStart();

      switch(currentGameEngine) {
        case GameController.GameEngine.normal:
          StartCoroutine(GENormal.GameStart(startEngineByStart2));
          break;

        case GameController.GameEngine.training:
          StartCoroutine(GETraining.GameStart(startEngineByStart2));
          break;

        case GameController.GameEngine.interactiveTutorial:
          // This passes true when the tutorial runs in place of a requested normal or training
          // engine, because then currentGameEngine differs from targetGameEngine.
          StartCoroutine(GETutorial.TutorialStart(currentGameEngine == targetGameEngine ? false : true));
          break;

        case GameController.GameEngine.replay:
          StartCoroutine(GEReplay.GameStart(false));
          break;
      }
      // The flag is cleared after use, so it affects only one start.
      startEngineByStart2 = false;
    }


    /// <summary>
    /// Callbacks and the popup are registered before the timer starts, so a timeout always has
    /// handlers.
    /// </summary>
    public void GameStartEnd() {
      if (gameDataModel.hasIdleChecker) {
        IdleCheckerViewSetup();
        StartIdleChecker();
      }
    }

    protected override IEnumerator GameEnd() {
      yield return StartCoroutine(base.GameEnd());
    }

    private void BackToApp() {
      GameExit();
      if(onEngineExit != null) {
        onEngineExit.Invoke();
      }
    }

    protected override void GameExit() {
      base.GameExit();
    }

    private void IdleCheckerForcedFinish() {
      // The timer is stopped first so it cannot fire again while the engine finishes.
      StopIdleChecker();
      if (currentGameEngine == GameController.GameEngine.normal) {
        GENormal.IdleCheckerForcedFinish();
      }
      else if (currentGameEngine == GameController.GameEngine.training) {
        GETraining.IdleCheckerForcedFinish();
      }
    }

    private void IdleCheckerViewSetup() {
      // Confirming forces the finish and closes the popup. Cancelling closes it and then restores
      // the game and HUD input, the inverse of IdleCheckerCallPopup.
      idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);
      commonUI.IdlePopupSetup(() => {/* popup confirm */
        IdleCheckerForcedFinish();
        idleChecker.PopUpConfirm();
        commonUI.IdlePopOff(null);
      }, () => {/* popup cancel */
        idleChecker.PopUpCancel();
        commonUI.IdlePopOff(() => {
          if (currentGameEngine == GameController.GameEngine.normal) {
            GENormal.EnableInput(InputGroupType.game);
            GENormal.EnableInput(InputGroupType.hud);
            GENormal.DisableInput(InputGroupType.commonUI);
          }
          else if (currentGameEngine == GameController.GameEngine.training) {
            GETraining.EnableInput(InputGroupType.game);
            GETraining.EnableInput(InputGroupType.hud);
            GETraining.DisableInput(InputGroupType.commonUI);
          }
        });
      });
    }

    /// <summary>
    /// Game and HUD input are disabled while the popup shows, so only the common UI responds.
    /// </summary>
    private void IdleCheckerCallPopup() {
      if (currentGameEngine == GameController.GameEngine.normal) {
        GENormal.DisableInput(InputGroupType.game);
        GENormal.DisableInput(InputGroupType.hud);
        GENormal.EnableInput(InputGroupType.commonUI);
      }
      else if (currentGameEngine == GameController.GameEngine.training) {

        GETraining.DisableInput(InputGroupType.game);
        GETraining.DisableInput(InputGroupType.hud);
        GETraining.EnableInput(InputGroupType.commonUI);
      }

      commonUI.IdlePopIn();
    }

    private void StartIdleChecker() => idleChecker.StartChecker();
    private void StopIdleChecker() => idleChecker.StopChecker();

    /// <summary>
    /// The idle checker is stopped while the pause menu shows and restarted by PauseMenuResumeGame,
    /// so pause time is not counted.
    /// </summary>
    public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData) {
      if (gameDataModel.hasIdleChecker) 
        StopIdleChecker();

      commonUI.ShowPauseMenu(currentGameEngine, hudDataClass, pauseData);
    }

    public void PauseMenuResumeGame() {
      if (gameDataModel.hasIdleChecker)
        StartIdleChecker();
      commonUI.PauseMenuResumeGame();
    }
  }
}
