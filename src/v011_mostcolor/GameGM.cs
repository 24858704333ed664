/*
 * Coordinates one play session of a colour game by choosing an engine (normal, training,
 * interactive tutorial or replay), preparing the data models for it, and wiring that engine's
 * events to GameController. Init runs in a fixed order: it loads tutorial progress, may force the
 * tutorial, sets up game data, initialises the common UI, connects listeners, and then starts the
 * engine's Init coroutine. The engine's onEngineReady calls GameStart, which starts the engine's
 * own start coroutine. The idle checker and the pause menu share one timer, which is stopped while
 * the pause menu is open and restarted on resume.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PelraVio;

namespace v011_mostcolor {
	/// <summary>
	/// Holds one instance of each engine. Init wires and starts only the one that matches
	/// currentGameEngine, and the other three stay idle.
	/// </summary>
	public class GameGM : GameGMBase<GameGM> {
		[SerializeField]
		protected GameEngineNormal GENormal;
		[SerializeField]
		protected GameEngineTraining GETraining;
		[SerializeField]
		protected GameEngineTutorial GETutorial;
		[SerializeField]
		protected GameEngineReplay GEReplay;

		#region Game data model(single)
		public GameDataModel gameDataModel;
		public GameRecordModel gameRecordModel;
		public TutorialDataModel tutorialDataModel;
		#endregion

		#region Game view presenter(single)
		public SharedGameViewPresenter sharedViewPresenter;
		public BackgroundViewPresenter backgroundViewPresenter;
		public GridLayoutViewPresenter gridViewPresenter;
		public CanvasInputReceiver gameCanvasInput;
		#endregion

		/// <summary>
		/// Sets the shared instance before any Init call, because the replay branch of Init writes
		/// to it through GameGM.instance.
		/// </summary>
		void Awake() {
			instance = this;
		}

		public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null) {
			base.Init (gameEngine, datas);

			Input.multiTouchEnabled = false;

			tutorialDataModel.Init();
			tutorialDataModel.LoadDatas(datas);

			// Progress has to reach the tutorial engine before the switch below, because
			// CheckIfForceTutorial reads it.
			GETutorial.SetTutorialProgress(tutorialDataModel.totalList);

			// Only currentGameEngine is replaced, so targetGameEngine still holds the requested
			// mode, and GameStart compares the two to detect a forced tutorial.
			switch (targetGameEngine) {
			case GameController.GameEngine.normal:
			case GameController.GameEngine.training:
				if (GETutorial.CheckIfForceTutorial()) {
					currentGameEngine = GameController.GameEngine.interactiveTutorial;
				}
				break;
			}

			// Keeps the level within 1..30 before BasicSetup uses it. For example, 0 becomes 1 and
			// 45 becomes 30. Replay ignores this value.
			serverLevel = Mathf.Clamp (serverLevel, 1, 30);

			switch (currentGameEngine) {
			case GameController.GameEngine.normal:
			case GameController.GameEngine.training:
				gameDataModel.LoadDatas(datas);
				gameDataModel.InitGameData();
				gameDataModel.BasicSetup(serverLevel);

				tutorialDataModel.SetQuickRecapString();
				break;
			// The tutorial path loads no game data and builds no recap string.
			case GameController.GameEngine.interactiveTutorial:
				tutorialDataModel.SetTutorial();
				break;
			case GameController.GameEngine.replay:
				gameDataModel.LoadDatas(datas);
				gameDataModel.InitGameData();

				// With no record supplied, replay falls back to test_record.json under
				// StreamingAssets. If that file is absent, control goes back to the app.
				if (gameRecordModel.record == null) {
					string path = Path.Combine(Application.streamingAssetsPath, "test_record.json");
					if (File.Exists(path)) {
						string s = File.ReadAllText(path);
						GameGM.instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord> (s);
						Debug.Log("Get Path Record");
						Debug.Log(s);
					}
					else {
						Debug.LogError("Cannot Get File Path!");
						GameController.instance.BackToApp();
						return;
					}
				}

				// Replay takes its level from the record rather than serverLevel, so start_level
				// must have a value here.
				gameDataModel.BasicSetup(gameRecordModel.record.start_level.Value);

				tutorialDataModel.SetQuickRecapString();
				break;
			}

			commonUI.Init();
			commonUI.SetVolume(gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

			// Each branch removes existing listeners before adding its own, so calling Init again
			// does not stack duplicate handlers.
			switch (currentGameEngine) {
			case GameController.GameEngine.normal:
				GameController.instance.onAfterGameDataProcessFinish = null;
				GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;

				// Exit goes through two hops: the engine's exit calls this class's BackToApp,
				// which runs GameExit and then this onEngineExit, which returns to the app through
				// GameController.
				onEngineExit.RemoveAllListeners ();
				onEngineExit.AddListener (GameController.instance.BackToApp);

				GENormal.onEngineExit.RemoveAllListeners ();
				GENormal.onEngineExit.AddListener (BackToApp);

				onRecordReady.RemoveAllListeners ();
				onRecordReady.AddListener (OnRecordIsReady);

				GENormal.onRecordReady.RemoveAllListeners ();
				// The engine's record event is relayed to onRecordReady, which OnRecordIsReady
				// handles by passing gameRecordModel.record to GameController.
				GENormal.onRecordReady.AddListener (delegate {
					if (onRecordReady != null) {
						onRecordReady.Invoke ();
					}
				});

				GENormal.onEngineRestart.RemoveAllListeners ();
				GENormal.onEngineRestart.AddListener (OnEngineRestart);

				GENormal.onEngineReady.RemoveAllListeners ();
				GENormal.onEngineReady.AddListener (GameStart);

				GENormal.onGameEnd.RemoveAllListeners ();
				// Starting the coroutine by method name runs this class's GameEnd override.
				GENormal.onGameEnd.AddListener (delegate {
					StartCoroutine ("GameEnd");
				});

				// The idle timer is prepared before the engine starts, and only if the data model
				// enables it.
				InitIdleChecker();

				// GameStart is reached only later, through the engine's onEngineReady.
				StartCoroutine (GENormal.Init (backgrounds));
				break;
			case GameController.GameEngine.training:
				GameController.instance.onAfterGameDataProcessFinish = null;
				GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;

				onEngineExit.RemoveAllListeners ();
				onEngineExit.AddListener (GameController.instance.BackToApp);

				GETraining.onEngineExit.RemoveAllListeners ();
				GETraining.onEngineExit.AddListener (BackToApp);

				onRecordReady.RemoveAllListeners ();
				onRecordReady.AddListener (OnRecordIsReady);

				GETraining.onRecordReady.RemoveAllListeners ();
				GETraining.onRecordReady.AddListener (delegate {
					if (onRecordReady != null) {
						onRecordReady.Invoke ();
					}
				});

				GETraining.onNextTraining.RemoveAllListeners ();
				GETraining.onNextTraining.AddListener (OnNextTraining);

				GETraining.onContinueTraining.RemoveAllListeners ();
				GETraining.onContinueTraining.AddListener (OnContinueTraining);

				GETraining.onEngineReady.RemoveAllListeners ();
				GETraining.onEngineReady.AddListener (GameStart);

				GETraining.onGameEnd.RemoveAllListeners ();
				GETraining.onGameEnd.AddListener (delegate {
					StartCoroutine ("GameEnd");
				});

				InitIdleChecker();

				StartCoroutine(GETraining.Init(backgrounds));
				break;
			// The tutorial sets no app data callback, no record relay and no idle checker. It adds
			// an engine switch that ends in GameController.TutSwitchToGame.
			case GameController.GameEngine.interactiveTutorial:
				onEngineExit.RemoveAllListeners ();
				onEngineExit.AddListener (GameController.instance.BackToApp);

				GETutorial.onEngineExit.RemoveAllListeners ();
				GETutorial.onEngineExit.AddListener (BackToApp);

				onEngineSwitch.RemoveAllListeners ();
				onEngineSwitch.AddListener (GameController.instance.TutSwitchToGame);

				GETutorial.onEngineReady.RemoveAllListeners ();
				GETutorial.onEngineReady.AddListener (GameStart);

				GETutorial.onTutorialProgressUpdate.RemoveAllListeners();
				GETutorial.onTutorialProgressUpdate.AddListener(OnTutorialProgressUpdate);

				GETutorial.onEngineSwitch.RemoveAllListeners();
				GETutorial.onEngineSwitch.AddListener(TutorialToGame);

				StartCoroutine (GETutorial.Init (backgrounds));
				break;
			// Replay needs only exit and ready handling.
			case GameController.GameEngine.replay:
				onEngineExit.RemoveAllListeners ();
				onEngineExit.AddListener (GameController.instance.BackToApp);

				GEReplay.onEngineExit.RemoveAllListeners ();
				GEReplay.onEngineExit.AddListener (BackToApp);

				GEReplay.onEngineReady.RemoveAllListeners ();
				GEReplay.onEngineReady.AddListener (GameStart);

				StartCoroutine (GEReplay.Init (backgrounds));
				break;
			}
		}

		/// <summary>
		/// Fetches the IdleChecker from this GameObject on first use, then re-initialises its timer
		/// with gameTimer on every call.
		/// </summary>
		void InitIdleChecker() {
			if (gameDataModel.hasIdleChecker) {
				if (idleChecker == null) {
					idleChecker = GetComponent<IdleChecker> ();
				}
				idleChecker.InitTimer (gameTimer);
			}
		}

		void Start () {
		}

		void Update () {
		}

		void PauseOn() {
		}

		void PauseOff() {
		}

		#region Engine Action
		/// <summary>
		/// Stores the mid-game flag so that the next GameStart passes it to the engine's GameStart.
		/// </summary>
		protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart) {
			base.OnEngineRestart (engine, mid_game_restart);
			startEngineByStart2 = mid_game_restart;
			GameController.instance.OnEngineRestart(engine);
		}

		protected override void OnNextTraining() {
			base.OnNextTraining ();
			GameController.instance.OnNextTraining();
		}

		protected override void OnContinueTraining() {
			base.OnContinueTraining();
			GameController.instance.OnContinueTraining();

		}

		/// <summary>
		/// Sets the flag to true before the switch so that the game engine started afterwards
		/// receives true in GameStart.
		/// </summary>
		protected override void TutorialToGame() {
			base.TutorialToGame ();
			startEngineByStart2 = true;
			onEngineSwitch.Invoke();
		}
		#endregion

		#region Data Delegate Action
		protected override void OnRecordIsReady() {
			GameController.instance.RecordReady(gameRecordModel.record);
		}

		/// <summary>
		/// The score is stored for every mode, but the data is forwarded only to the normal or
		/// training engine.
		/// </summary>
		protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data) {
			gameDataModel.highestSelfScore = data.highestSelfScore;

			switch (currentGameEngine) {
			case GameController.GameEngine.normal:
				if (GENormal.onGameEndDataFromAppToGame != null) {
					GENormal.onGameEndDataFromAppToGame.Invoke(data);
				}
				break;
			case GameController.GameEngine.training:
				if (GETraining.onGameEndDataFromAppToGame != null) {
					GETraining.onGameEndDataFromAppToGame.Invoke(data);
				}
				break;
			}
		}

		protected override void OnTutorialProgressUpdate(List<int> tutorialPorgress) {
			GameController.instance.OnTutorialProgressUpdate(tutorialPorgress);
		}
		#endregion

		#region Game Start and End
		protected override void GameStart() {
			base.GameStart ();

			// startEngineByStart2 is used by this switch and then reset to false, so each restart
			// or tutorial switch affects one start only.
			switch (currentGameEngine) {
			case GameController.GameEngine.normal:
				StartCoroutine (GENormal.GameStart(startEngineByStart2));
				break;
			case GameController.GameEngine.training:
				StartCoroutine (GETraining.GameStart(startEngineByStart2));
				break;
			case GameController.GameEngine.interactiveTutorial:
				// This is true when the tutorial replaced a requested normal or training game.
				StartCoroutine (GETutorial.TutorialStart(currentGameEngine==targetGameEngine?false:true));
				break;
			case GameController.GameEngine.replay:
				// Replay always starts with false.
				StartCoroutine (GEReplay.GameStart(false));
				break;
			}

			startEngineByStart2 = false;
		}

		/// <summary>
		/// The idle popup is set up and the checker started only when the data model enables the
		/// idle checker.
		/// </summary>
		public void GameStartEnd() {
			if (gameDataModel.hasIdleChecker) {
				IdleCheckerViewSetup();

				StartIdleChecker();
			}
		}

		protected override IEnumerator GameEnd() {
			yield return StartCoroutine (base.GameEnd());
		}

		/// <summary>
		/// Exits the game before notifying listeners, so GameController returns to the app after
		/// GameExit has run.
		/// </summary>
		void BackToApp() {
			GameExit ();
			if (onEngineExit != null) {
				onEngineExit.Invoke ();
			}
		}

		protected override void GameExit() {
			base.GameExit ();
		}

		/// <summary>
		/// Stops the timer first. Only the normal and training engines are told to finish, and
		/// other modes just stop the checker.
		/// </summary>
		void IdleCheckerForcedFinish() {
			StopIdleChecker ();

			if (currentGameEngine == GameController.GameEngine.normal) {
				GENormal.IdleCheckerForcedFinish ();
			} else if (currentGameEngine == GameController.GameEngine.training) {
				GETraining.IdleCheckerForcedFinish ();
			}
		}
		#endregion

		#region Idle Checker
		/// <summary>
		/// Registers IdleCheckerForcedFinish and IdleCheckerCallPopup with the checker. The popup's
		/// first action ends the game, and the second cancels and restores input once the popup has
		/// closed.
		/// </summary>
		void IdleCheckerViewSetup() {
			idleChecker.RegisterEvent(IdleCheckerForcedFinish, IdleCheckerCallPopup);

			commonUI.IdlePopupSetup(delegate {
				IdleCheckerForcedFinish();
				idleChecker.PopUpConfirm();
				commonUI.IdlePopOff(null);
			}, delegate {
				idleChecker.PopUpCancel();
				commonUI.IdlePopOff(delegate {
					if (currentGameEngine == GameController.GameEngine.normal) {
						GENormal.EnableInput(InputGroupType.game);
						GENormal.EnableInput(InputGroupType.hud);
						GENormal.DisableInput(InputGroupType.commonUI);
					} else if (currentGameEngine == GameController.GameEngine.training) {
						GETraining.EnableInput(InputGroupType.game);
						GETraining.EnableInput(InputGroupType.hud);
						GETraining.DisableInput(InputGroupType.commonUI);
					}
				});
			});
		}

		/// <summary>
		/// Moves input to the common UI group so that only the popup responds. The cancel action in
		/// IdleCheckerViewSetup reverses this.
		/// </summary>
		void IdleCheckerCallPopup() {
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

		void StartIdleChecker() {
			idleChecker.StartChecker();
		}

		void StopIdleChecker() {
			idleChecker.StopChecker();
		}
		#endregion

		#region Pause Method
		/// <summary>
		/// The idle checker is stopped while the pause menu is open and restarted by
		/// PauseMenuResumeGame.
		/// </summary>
		public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData) {
			if (gameDataModel.hasIdleChecker) {
				StopIdleChecker();
			}
			commonUI.ShowPauseMenu(currentGameEngine, hudDataClass, pauseData);
		}

		public void PauseMenuResumeGame() {
			if (gameDataModel.hasIdleChecker) {
				StartIdleChecker();
			}
			commonUI.PauseMenuResumeGame();
		}
		#endregion
	}
}
