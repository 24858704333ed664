/*
 * Drives one game session by choosing an engine, preparing data for it, wiring its events and
 * forwarding results to GameController. Init first loads tutorial progress, which can turn a
 * normal or training request into the interactive tutorial. It then loads level or replay data,
 * initialises the common UI and connects the chosen engine's events before starting that engine's
 * Init coroutine. When the engine fires onEngineReady, GameStart starts the engine's own start
 * coroutine with the startEngineByStart2 flag and then clears the flag. Idle checking and pause
 * handling apply only when the data model enables an idle checker, and they act only on the normal
 * and training engines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Events;
using UnityEngine.UI;

using PelraVio;


namespace e012_otherhalf {
	public class GameGM : GameGMBase<GameGM> {
		#region System Variable
		/// <summary>
		/// Only one engine is driven per session, chosen by currentGameEngine; the other engine
		/// references are left unused.
		/// </summary>
		[SerializeField] protected GameEngineNormal GENormal;
		[SerializeField] protected GameEngineTraining GETraining;
		[SerializeField] protected GameEngineTutorial GETutorial;
		[SerializeField] protected GameEngineReplay GEReplay;

		#endregion

		#region Data Variable
		public GameDataModel gameDataModel;
		public GameRecordModel gameRecordModel;
		public TutorialDataModel tutorialDataModel;

		public SharedGameViewPresenter sharedViewPresenter;
		public GridViewPresenter gridViewPresenter;
		public FishGroupViewPresenter fishGroupViewPresenter;
		public FishViewPresenter fishViewPresenter;
		public BackgroundViewPresenter backgroundViewPresenter;

		public CanvasInputReceiver gameCanvasInput;

		#endregion

		#region Mono and GameController Function
		private void Awake(){
			// Assigned in Awake so that code reaching GameGM.instance, such as
			// GameDataModel.SetTargetScore, finds it before Init runs.
			instance = this;
		}

		public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null) {
			base.Init(gameEngine, datas);

			// With this off, Unity reports only a single touch.
			Input.multiTouchEnabled = false;

			// Tutorial progress must be loaded here because CheckIfForceTutorial below reads it.
			tutorialDataModel.Init();
			tutorialDataModel.LoadDatas(datas);
			GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

			switch (this.targetGameEngine) {
				case GameController.GameEngine.normal:
				case GameController.GameEngine.training:
					// Only currentGameEngine changes; targetGameEngine keeps the requested engine,
					// and GameStart compares the two later.
					if (GETutorial.CheckIfForceTutorial()) { this.currentGameEngine = GameController.GameEngine.interactiveTutorial; }
					break;
				default:
					break;
			} //接手設定最後引擎

			// Keeps the level within 1 to 30, for example 0 becomes 1 and 45 becomes 30. Replay
			// uses its record's start_level instead, which is not clamped.
			serverLevel = Mathf.Clamp(serverLevel, 1, 30);

			switch (this.currentGameEngine) {
				case GameController.GameEngine.normal:
				case GameController.GameEngine.training:
					// Order is load, reset, then level setup, because BasicSetup overwrites
					// settings and sets targetScore from the freshly parsed level.
					gameDataModel.LoadDatas(datas);
					gameDataModel.InitGameData();
					gameDataModel.BasicSetup(serverLevel);
					tutorialDataModel.SetQuickRecapString();
					break;
				case GameController.GameEngine.interactiveTutorial:
					// The tutorial path prepares only tutorial data and skips GameDataModel
					// entirely.
					tutorialDataModel.SetTutorial();
					break;
				case GameController.GameEngine.replay:
					gameDataModel.LoadDatas(datas);
					gameDataModel.InitGameData();
					// With no record handed in by the app, replay falls back to test_record.json
					// under StreamingAssets; if that file is missing too, control goes back to
					// the app.
					if (gameRecordModel.record == null) {
						string recordPath = System.IO.Path.Combine(Application.streamingAssetsPath, "test_record.json");
						if (System.IO.File.Exists(recordPath)) {
							string jsonStr = System.IO.File.ReadAllText(recordPath);
							GameGM.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord>(jsonStr);
							Debug.Log("Get Path Record");
							Debug.Log(jsonStr);
						} else {
							Debug.LogError("Cannot Get File Path!");
							// Returning here skips the common UI setup and all event wiring, so no
							// engine is started.
							GameController.instance.BackToApp();
							return;
						}
					}
					// The replayed level comes from the record rather than serverLevel.
					gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);
					tutorialDataModel.SetQuickRecapString();
					break;
				default:
					break;
			}

			// Runs for every engine after its data is prepared, so the volume comes from the
			// current audio settings.
			commonUI.Init();
			commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

			switch (this.currentGameEngine) {
				case GameController.GameEngine.normal:
					// Clearing the field first makes this handler the only one, rather than one
					// added to a chain.
					GameController.instance.onAfterGameDataProcessFinish = null;
					GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;

					//在遊戲結束時呼叫
					onEngineExit.RemoveAllListeners();
					onEngineExit.AddListener(GameController.instance.BackToApp);

					//Combine Events
					GENormal.onEngineExit.RemoveAllListeners();
					GENormal.onEngineExit.AddListener(BackToApp);

					onRecordReady.RemoveAllListeners();
					onRecordReady.AddListener(OnRecordIsReady);

					GENormal.onRecordReady.RemoveAllListeners();
					// Relays the engine's signal into this manager's onRecordReady. That event
					// runs OnRecordIsReady, which hands gameRecordModel.record to GameController.
					GENormal.onRecordReady.AddListener(() => {
						if (onRecordReady != null)
							onRecordReady.Invoke();
					});

					GENormal.onEngineRestart.RemoveAllListeners();
					GENormal.onEngineRestart.AddListener(OnEngineRestart);

					GENormal.onEngineReady.RemoveAllListeners();
					GENormal.onEngineReady.AddListener(GameStart);

					GENormal.onGameEnd.RemoveAllListeners();
					// GameEnd is started by its name as a string, so the call depends on the
					// method keeping that exact name.
					GENormal.onGameEnd.AddListener(() => { StartCoroutine("GameEnd"); });

					// Only normal and training set up the idle checker, and they do it before the
					// engine starts.
					InitIdleChecker();

					// The engine's Init coroutine later fires onEngineReady, which calls
					// GameStart.
					StartCoroutine(GENormal.Init(this.backgrounds));
					break;
				case GameController.GameEngine.training:
					GameController.instance.onAfterGameDataProcessFinish = null;
					GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;

					//在遊戲結束時呼叫
					onEngineExit.RemoveAllListeners();
					onEngineExit.AddListener(GameController.instance.BackToApp);

					//Combine Events
					GETraining.onEngineExit.RemoveAllListeners();
					GETraining.onEngineExit.AddListener(BackToApp);

					onRecordReady.RemoveAllListeners();
					onRecordReady.AddListener(OnRecordIsReady);

					GETraining.onRecordReady.RemoveAllListeners();
					GETraining.onRecordReady.AddListener(() => {
						if (onRecordReady != null)
							onRecordReady.Invoke();
					});

					// Next and continue are wired only for training, and both are forwarded to
					// GameController.
					GETraining.onNextTraining.RemoveAllListeners();
					GETraining.onNextTraining.AddListener(OnNextTraining);

					GETraining.onContinueTraining.RemoveAllListeners();
					GETraining.onContinueTraining.AddListener(OnContinueTraining);

					GETraining.onEngineReady.RemoveAllListeners();
					GETraining.onEngineReady.AddListener(GameStart);

					GETraining.onGameEnd.RemoveAllListeners();
					GETraining.onGameEnd.AddListener(() => { StartCoroutine("GameEnd"); });

					InitIdleChecker();


					StartCoroutine(GETraining.Init(this.backgrounds));
					break;
				case GameController.GameEngine.interactiveTutorial:
					//在遊戲結束時呼叫
					onEngineExit.RemoveAllListeners();
					onEngineExit.AddListener(GameController.instance.BackToApp);

					//Combine Events
					GETutorial.onEngineExit.RemoveAllListeners();
					GETutorial.onEngineExit.AddListener(BackToApp);

					onEngineSwitch.RemoveAllListeners();
					// Switching out of the tutorial runs GETutorial.onEngineSwitch, then
					// TutorialToGame, which sets startEngineByStart2 and invokes this event, which
					// reaches GameController.TutSwitchToGame.
					onEngineSwitch.AddListener(GameController.instance.TutSwitchToGame);

					GETutorial.onEngineReady.RemoveAllListeners();
					GETutorial.onEngineReady.AddListener(GameStart);

					GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
					GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);

					GETutorial.onEngineSwitch.RemoveAllListeners();
					GETutorial.onEngineSwitch.AddListener(TutorialToGame);

					StartCoroutine(GETutorial.Init(this.backgrounds));
					break;
				case GameController.GameEngine.replay:
					//在遊戲結束時呼叫
					onEngineExit.RemoveAllListeners();
					onEngineExit.AddListener(GameController.instance.BackToApp);

					//Combine Events
					GEReplay.onEngineExit.RemoveAllListeners();
					GEReplay.onEngineExit.AddListener(BackToApp);

					GEReplay.onEngineReady.RemoveAllListeners();
					GEReplay.onEngineReady.AddListener(GameStart);

					// Replay wires only exit and ready: no record, restart, game-end or idle
					// handlers.
					StartCoroutine(GEReplay.Init(this.backgrounds));
					break;
				default:
					break;
			}
		}

		private void InitIdleChecker() {
			// The IdleChecker component is fetched only when none is cached yet.
			if (gameDataModel.hasIdleChecker) {
				// Set up idle checker
				if (this.idleChecker == null)
					this.idleChecker = this.GetComponent<IdleChecker>();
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
		#endregion

		#region Delegate
		protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart) {
			base.OnEngineRestart(engine, mid_game_restart);

			// Remembered so that the next GameStart tells the engine whether this start follows a
			// mid-game restart.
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

			this.startEngineByStart2 = true;

			onEngineSwitch.Invoke();
		}

		protected override void OnRecordIsReady() {
			GameController.instance.RecordReady(gameRecordModel.record);
		}

		protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data) {
			// Stored for every engine, but forwarded only to the normal or training engine, and
			// only when that engine has a handler.
			this.gameDataModel.highestSelfScore = data.highestSelfScore;

			switch (this.currentGameEngine) {
				case GameController.GameEngine.normal:
					if(GENormal.onGameEndDataFromAppToGame != null)
						GENormal.onGameEndDataFromAppToGame.Invoke(data);
					break;
				case GameController.GameEngine.training:
					if (GETraining.onGameEndDataFromAppToGame != null)
						GETraining.onGameEndDataFromAppToGame.Invoke(data);
					break;
				default:
					break;
			}
		}

		protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress) {
			GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
		}
		#endregion

		#region Game Flow

		protected override void GameStart() {
			base.GameStart();

			switch(this.currentGameEngine) {
				case GameController.GameEngine.normal:
					StartCoroutine(GENormal.GameStart(startEngineByStart2));
					break;
				case GameController.GameEngine.training:
					StartCoroutine(GETraining.GameStart(startEngineByStart2));
					break;
				case GameController.GameEngine.interactiveTutorial:
					// Passes true when the tutorial was forced in place of the requested normal or
					// training engine.
					StartCoroutine(GETutorial.TutorialStart(currentGameEngine != targetGameEngine));
					break;
				case GameController.GameEngine.replay:
					// Replay always starts with the flag false.
					StartCoroutine(GEReplay.GameStart(false));
					break;
				default:
					break;
			}

			// Cleared after every start, so a restart or tutorial switch affects only the next
			// start.
			startEngineByStart2 = false;
		}

		public void GameStartEnd(){
			// The popup callbacks are registered before the checker starts, so an idle timeout
			// always has handlers.
			if(gameDataModel.hasIdleChecker) {
				IdleCheckerViewSetup();
				StartIdleChecker();
			}
		}

		protected override IEnumerator GameEnd() {
			yield return StartCoroutine(base.GameEnd());
		}

		private void BackToApp() {
			GameExit();
			if (onEngineExit != null)
				onEngineExit.Invoke();
		}

		protected override void GameExit() {
			base.GameExit();
		}

		#endregion

		#region Idle Handling
		private void IdleCheckerForcedFinish() {
			// The checker is stopped first so it cannot fire again while the engine finishes the
			// game.
			StopIdleChecker();

			if(currentGameEngine == GameController.GameEngine.normal) {
				GENormal.IdleCheckerForcedFinish();
			} else if(currentGameEngine == GameController.GameEngine.training) {
				GETraining.IdleCheckerForcedFinish();
			}
		}

		private void IdleCheckerViewSetup() {
			// Confirming the popup ends the game through the forced finish. Cancelling closes the
			// popup and, once it is closed, gives input back to the game and HUD and takes it from
			// the common UI.
			idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);

			commonUI.IdlePopupSetup(
				() => {
					IdleCheckerForcedFinish();
					idleChecker.PopUpConfirm();
					commonUI.IdlePopOff(null);
				},
				() => {
					idleChecker.PopUpCancel();

					commonUI.IdlePopOff(() => {
                        if (currentGameEngine == GameController.GameEngine.normal) {
							GENormal.EnableInput(InputGroupType.game);
							GENormal.EnableInput(InputGroupType.hud);
							GENormal.DisableInput(InputGroupType.commonUI);
						} else if(currentGameEngine == GameController.GameEngine.training) {
							GETraining.EnableInput(InputGroupType.game);
							GETraining.EnableInput(InputGroupType.hud);
							GETraining.DisableInput(InputGroupType.commonUI);
						}
					});
				}
			);
		}

		/// <summary>
		/// While the idle popup is shown, only the common UI receives input.
		/// </summary>
		private void IdleCheckerCallPopup() {
			if (currentGameEngine == GameController.GameEngine.normal) {
				GENormal.DisableInput(InputGroupType.game);
				GENormal.DisableInput(InputGroupType.hud);
				GENormal.EnableInput(InputGroupType.commonUI);
			} else if (currentGameEngine == GameController.GameEngine.training) {
				GETraining.DisableInput(InputGroupType.game);
				GETraining.DisableInput(InputGroupType.hud);
				GETraining.EnableInput(InputGroupType.commonUI);
			}
			commonUI.IdlePopIn();
		}

		private void StartIdleChecker() {
			idleChecker.StartChecker();
		}

		private void StopIdleChecker() {
			idleChecker.StopChecker();
		}
		#endregion

		#region Pause Handling

		public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData) {
			// The idle checker stops while the pause menu is open, and PauseMenuResumeGame
			// restarts it.
			if(gameDataModel.hasIdleChecker) { StopIdleChecker(); } //Stop idle checker if there is one

			//show pause screen
			commonUI.ShowPauseMenu(currentGameEngine, hudDataClass, pauseData);
		}

		public void PauseMenuResumeGame() {
			if (gameDataModel.hasIdleChecker) { StartIdleChecker(); } //Start idle checker if there is one

			commonUI.PauseMenuResumeGame();
		}
		#endregion
	}
}
