/*
 * Coordinates one session of the game across its four engines: normal, training, interactive
 * tutorial and replay. Awake registers the singleton. Init then picks the engine, loads the data
 * that engine needs, initialises the shared UI and wires the engine's events to this class and to
 * GameController, and finally starts that engine's Init coroutine. When the engine reports it is
 * ready, GameStart launches its start coroutine and passes the one-shot startEngineByStart2 flag.
 * An idle checker runs only when the data model enables it, and it is stopped during the pause
 * menu and restarted on resume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PelraVio;
using System.IO;

namespace l003_sailboat
{
	public class GameGM : GameGMBase<l003_sailboat.GameGM>
	{
		/// <summary>
		/// Each engine is assigned in the Inspector, and Init wires and starts only the one
		/// matching currentGameEngine.
		/// </summary>
		[SerializeField]
		protected GameEngineNormal GENormal;
		[SerializeField]
		protected GameEngineTraining GETraining;
		[SerializeField]
		protected GameEngineTutorial GETutorial;
		[SerializeField]
		protected GameEngineReplay GEReplay;

		// The Data Model
		public GameDataModel gameDataModel;
		public GameRecordModel gameRecordModel;
		public TutorialDataModel tutorialDataModel;

		// Presenter
		public BackgroundViewPresenter backgroundViewPresenter;
		public ButtonViewPresenter buttonPresenter;
		public ShipViewPresenter shipPresenter;
		public SharedGameViewPresenter sharePresenter;
		public WaveView waveView;

		public CanvasInputReceiver gameCanvasInput;

		void Awake()
		{
			// Set before Init runs, because GameDataModel.SetTargetScore reaches this object
			// through the static instance.
			GameGMBase<GameGM>.instance = this;
		}

		/// <summary>
		/// The order is fixed: tutorial data first, then the forced-tutorial check, then per-engine
		/// data, then the shared UI, and last the event wiring that starts the engine.
		/// </summary>
		public override void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
		{
			base.Init (gameEngine, datas);

			// Allows a single touch at a time for the whole session.
			Input.multiTouchEnabled = false;
			tutorialDataModel.Init ();
			tutorialDataModel.LoadDatas (datas);
			// The tutorial engine receives its progress list before the force-tutorial check
			// below.
			GETutorial.SetTutorialProgress (tutorialDataModel.totalList);

			// Check if need to force tutorial
			switch (targetGameEngine) {
			case GameController.GameEngine.normal:
			case GameController.GameEngine.training:
				// Only currentGameEngine changes here, while targetGameEngine keeps normal or
				// training. GameStart later compares the two to tell a forced tutorial from a
				// chosen one.
				if (GETutorial.CheckIfForceTutorial ()) {
					currentGameEngine = GameController.GameEngine.interactiveTutorial;
				}
				break;
			default:
				break;
			};

			// Keeps the level between 1 and 30, so 0 becomes 1 and 45 becomes 30.
			serverLevel = Mathf.Clamp (base.serverLevel, 1, 30);
				
			// The tutorial branch loads no game data, and replay takes its level from the record
			// rather than the clamped value.
			switch (currentGameEngine) {
			case GameController.GameEngine.normal:
			case GameController.GameEngine.training:
				gameDataModel.LoadDatas (datas);
				gameDataModel.InitGameData ();
				gameDataModel.BasicSetup (base.serverLevel);
				tutorialDataModel.SetQuickRecapString ();
				break;
			case GameController.GameEngine.interactiveTutorial:
				tutorialDataModel.SetTutorial ();
				break;
			case GameController.GameEngine.replay:
				gameDataModel.LoadDatas (datas);
				gameDataModel.InitGameData ();
				// If no record was supplied, replay falls back to test_record.json in
				// StreamingAssets. If that file is missing, Init returns before the UI and events
				// are set up.
				if ( gameRecordModel.record == null ) {
					string path = Path.Combine (Application.streamingAssetsPath, "test_record.json");

					if (System.IO.File.Exists (path)) {
						string recordJson = System.IO.File.ReadAllText(path);
						instance.gameRecordModel.record = JsonHandler.Deserialize<GameRecord> (recordJson);
						Debug.Log ("Get Path Record");
						Debug.Log (recordJson);
					} 
					else {
						Debug.LogError ("Cannot Get File Path!");
						GameController.instance.BackToApp ();
						return;
					}
				}
				gameDataModel.BasicSetup (gameRecordModel.record.start_level.Value);
				tutorialDataModel.SetQuickRecapString ();
				break;
			default:
				break;
			}

			// Runs after data loading for every engine, except when the replay fallback has
			// already returned.
			commonUI.Init ();
			commonUI.SetVolume (gameAudioSettings.sfxVolume, gameAudioSettings.bgmVolume);

			// Each listener list is cleared before its handler is added, so calling Init again
			// does not stack duplicate handlers.
			switch (currentGameEngine)
			{
			case GameController.GameEngine.normal:

				// Data the app sends back after the game ends is routed to
				// OnGameEndDataFromAppToGame.
				GameController.instance.onAfterGameDataProcessFinish = null;
				GameController.instance.onAfterGameDataProcessFinish = OnGameEndDataFromAppToGame;

				// Exit takes two steps: the engine's exit calls the private BackToApp, which runs
				// GameExit and then this class's onEngineExit, which reaches
				// GameController.BackToApp.
				onEngineExit.RemoveAllListeners ();
				onEngineExit.AddListener (GameController.instance.BackToApp);
				GENormal.onEngineExit.RemoveAllListeners ();
				GENormal.onEngineExit.AddListener (BackToApp);

				// The engine's record-ready event is relayed through this class's onRecordReady to
				// OnRecordIsReady, which passes the record to GameController.
				onRecordReady.RemoveAllListeners ();
				onRecordReady.AddListener (OnRecordIsReady);
				GENormal.onRecordReady.RemoveAllListeners ();
				GENormal.onRecordReady.AddListener (delegate() {
					if (onRecordReady != null) {
						onRecordReady.Invoke();
					}
				});

				GENormal.onEngineRestart.RemoveAllListeners();
				GENormal.onEngineRestart.AddListener (OnEngineRestart);
				GENormal.onEngineReady.RemoveAllListeners ();
				GENormal.onEngineReady.AddListener (GameStart);
				GENormal.onGameEnd.RemoveAllListeners ();
				// Started by name, so the coroutine runs through the GameEnd override below.
				GENormal.onGameEnd.AddListener (delegate {
					StartCoroutine ("GameEnd");
				});

				// The idle timer is prepared before the engine starts, and it is actually started
				// later by GameStartEnd.
				InitIdleChecker();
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
				GETraining.onRecordReady.AddListener (delegate() {
					if (onRecordReady != null) {
						onRecordReady.Invoke();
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

				InitIdleChecker ();
				StartCoroutine (GETraining.Init (backgrounds));
				break;

			// The tutorial has no record or game-end wiring. It can switch into the game through
			// TutorialToGame, which leads on to GameController.TutSwitchToGame.
			case GameController.GameEngine.interactiveTutorial:
				onEngineExit.RemoveAllListeners ();
				onEngineExit.AddListener (GameController.instance.BackToApp);
				GETutorial.onEngineExit.RemoveAllListeners ();
				GETutorial.onEngineExit.AddListener (BackToApp);
				onEngineSwitch.RemoveAllListeners ();
				onEngineSwitch.AddListener (GameController.instance.TutSwitchToGame);

				GETutorial.onEngineReady.RemoveAllListeners ();
				GETutorial.onEngineReady.AddListener (GameStart);
				GETutorial.onTutorialProgressUpdate.RemoveAllListeners ();
				GETutorial.onTutorialProgressUpdate.AddListener (OnTutorialProgressUpdate);
				GETutorial.onEngineSwitch.RemoveAllListeners ();
				GETutorial.onEngineSwitch.AddListener (TutorialToGame);

				StartCoroutine (GETutorial.Init (backgrounds));
				break;

			// Replay wires only exit and ready, so it never reports a record or a game end.
			case GameController.GameEngine.replay:
				onEngineExit.RemoveAllListeners ();
				onEngineExit.AddListener (GameController.instance.BackToApp);
				GEReplay.onEngineExit.RemoveAllListeners ();
				GEReplay.onEngineExit.AddListener (BackToApp);
				GEReplay.onEngineReady.RemoveAllListeners ();
				GEReplay.onEngineReady.AddListener (GameStart);

				StartCoroutine (GEReplay.Init (backgrounds));
				break;

			default:
				break;
			}

		}

		/// <summary>
		/// Fetches the IdleChecker component from this object the first time it is needed, then
		/// gives it the game timer.
		/// </summary>
		private void InitIdleChecker() 
		{
			if (gameDataModel.hasIdleChecker == true) {
				if (idleChecker == null) {
					idleChecker = GetComponent<IdleChecker> ();
				}
				idleChecker.InitTimer (gameTimer);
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

		protected override void OnEngineRestart(GameController.GameEngine engine, bool mid_game_restart)
		{	
			base.OnEngineRestart (engine, mid_game_restart);

			// Stored for the next GameStart, which passes it to the engine and then clears it.
			startEngineByStart2 = mid_game_restart;
			GameController.instance.OnEngineRestart (engine);
		}

		protected override void OnNextTraining()
		{
			base.OnNextTraining ();
			GameController.instance.OnNextTraining ();
		}

		protected override void OnContinueTraining()
		{
			base.OnContinueTraining ();
			GameController.instance.OnContinueTraining ();
		}

		protected override void TutorialToGame()
		{
			base.TutorialToGame ();

			// Marks the next GameStart as a switch from the tutorial before GameController is
			// asked to switch engines.
			startEngineByStart2 = true;
			onEngineSwitch.Invoke ();
		}

		protected override void OnRecordIsReady ()
		{
			GameController.instance.RecordReady (gameRecordModel.record);
		}

		/// <summary>
		/// The self score is stored for every engine, but only normal and training forward the data
		/// to their engine.
		/// </summary>
		protected override void OnGameEndDataFromAppToGame(TrainingGameEndData data)
		{
			// 存起 App record 中的 self score
			gameDataModel.highestSelfScore = data.highestSelfScore;

			switch (currentGameEngine) {
			case GameController.GameEngine.normal:
				if (GENormal.onGameEndDataFromAppToGame != null) {
					GENormal.onGameEndDataFromAppToGame.Invoke (data);
					break;
				}
				break;
			case GameController.GameEngine.training:
				if (GETraining.onGameEndDataFromAppToGame != null) {
					GETraining.onGameEndDataFromAppToGame.Invoke (data);
					break;
				}
				break;
			default:
				break;
			}
		}

		protected override void OnTutorialProgressUpdate (List<int> tutorialPorgress)
		{
			GameController.instance.OnTutorialProgressUpdate (tutorialPorgress);
		}

		/// <summary>
		/// The interactive tutorial gets true when it was forced, because current differs from
		/// target then. Replay always gets false.
		/// </summary>
		protected override void GameStart ()
		{
			base.GameStart ();

			switch (currentGameEngine)
			{
			case GameController.GameEngine.normal:
				StartCoroutine (GENormal.GameStart (startEngineByStart2));
				break;
			case GameController.GameEngine.training:
				StartCoroutine (GETraining.GameStart (startEngineByStart2));
				break;
			case GameController.GameEngine.interactiveTutorial:
				StartCoroutine (GETutorial.TutorialStart (!(currentGameEngine == targetGameEngine)));
				break;
			case GameController.GameEngine.replay:
				StartCoroutine (GEReplay.GameStart(false));
				break;
			default:
				break;
			}

			// Cleared after each start, so only the start right after a restart or tutorial switch
			// sees true.
			startEngineByStart2 = false;
		}

		// This function will be invoked for each game. e.g. Special things need to be done for drag games
		public void GameStartEnd()
		{
			// The popup callbacks are registered before the checker starts, so an idle timeout
			// always has handlers.
			if (gameDataModel.hasIdleChecker == true) {
				IdleCheckerViewSetup ();
				StartIdleChecker ();
			}
		}

		/// <summary>
		/// Waits for the base class's end sequence to finish and adds nothing of its own.
		/// </summary>
		protected override IEnumerator GameEnd()
		{
			yield return StartCoroutine (base.GameEnd ());
		}

		/// <summary>
		/// GameExit runs before the exit event, so the game cleans up before control returns to the
		/// app.
		/// </summary>
		private void BackToApp()
		{
			GameExit ();
			if (onEngineExit != null) {
				onEngineExit.Invoke ();
			}
		}

		protected override void GameExit ()
		{
			base.GameExit ();
		}

		#region Game Idle Related
		/// <summary>
		/// Stops the checker first so it cannot fire again, then ends the game for normal or
		/// training. Other engines only have the checker stopped.
		/// </summary>
		private void IdleCheckerForcedFinish()
		{
			StopIdleChecker ();

			// Force Game to End
			if (currentGameEngine == GameController.GameEngine.normal) {
				GENormal.IdleCheckerForcedFinish ();
			} else if (currentGameEngine == GameController.GameEngine.training) {
				GETraining.IdleCheckerForcedFinish ();
			}
		}

		/// <summary>
		/// Registers the timeout and popup callbacks with the checker, then sets up the popup's two
		/// buttons.
		/// </summary>
		private void IdleCheckerViewSetup()
		{
			idleChecker.RegisterEvent (IdleCheckerForcedFinish, IdleCheckerCallPopup);

			// Confirming ends the game, tells the checker, and closes the popup.
			commonUI.IdlePopupSetup (delegate {
				IdleCheckerForcedFinish ();
				idleChecker.PopUpConfirm ();
				commonUI.IdlePopOff (null);
			}, delegate {
				idleChecker.PopUpCancel ();
				commonUI.IdlePopOff (delegate {

					if (currentGameEngine == GameController.GameEngine.normal) {
						GENormal.EnableInput (InputGroupType.game);
						GENormal.EnableInput (InputGroupType.hud);
						GENormal.DisableInput (InputGroupType.commonUI);
					} else if (currentGameEngine == GameController.GameEngine.training) {
						GETraining.EnableInput (InputGroupType.game);
						GETraining.EnableInput (InputGroupType.hud);
						GETraining.DisableInput (InputGroupType.commonUI);
					}

				});
			});
		}

		/// <summary>
		/// While the idle popup is shown, only common-UI input stays enabled, so the game and HUD
		/// ignore touches.
		/// </summary>
		private void IdleCheckerCallPopup()
		{
			if (currentGameEngine == GameController.GameEngine.normal) {
				GENormal.DisableInput (InputGroupType.game);
				GENormal.DisableInput (InputGroupType.hud);
				GENormal.EnableInput (InputGroupType.commonUI);
			} else if (currentGameEngine == GameController.GameEngine.training) {
				GETraining.DisableInput (InputGroupType.game);
				GETraining.DisableInput (InputGroupType.hud);
				GETraining.EnableInput (InputGroupType.commonUI);
			}

			commonUI.IdlePopIn ();
		}

		private void StartIdleChecker()
		{
			idleChecker.StartChecker ();
		}

		private void StopIdleChecker()
		{
			idleChecker.StopChecker ();
		}
		#endregion
		#region Pause Menu
		/// <summary>
		/// The checker is stopped while the pause menu is open and restarted by
		/// PauseMenuResumeGame.
		/// </summary>
		public void ShowPauseMenu(HUDDataClass hudDataClass, PauseMenuDataClass pauseData)
		{
			if (gameDataModel.hasIdleChecker == true) {
				StopIdleChecker ();
			}
			commonUI.ShowPauseMenu (currentGameEngine, hudDataClass, pauseData);
		}

		public void PauseMenuResumeGame()
		{
			if (gameDataModel.hasIdleChecker == true) {
				StartIdleChecker ();
			}
			commonUI.PauseMenuResumeGame ();
		}
		#endregion
	}
}
