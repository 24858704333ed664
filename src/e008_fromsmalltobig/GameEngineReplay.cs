using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace e008_fromsmalltobig {
	public class GameEngineReplay : GameEngineBase {
		private BackgroundViewPresenter backgroundPresenter;
		private GameDataModel dataModel;
		private List<Vector2> finalStep = new List<Vector2>();

		private bool gameStarted;
		private bool finishAllRecord;
		private GameRecord record;
		private List<float> questionStartTimeList;
		private List<bool> questionStartedList;
		private List<bool> questionReadyList;

		private int inputDetailNum;
		private int inputActionDetailNum;
		
		#region Override Functions
		
		private void Start () {
			gameStarted = false;
			finishAllRecord = false;
		}

		private void Update () {
			base.Update ();

			ReplayActions ();
		}

		private void ReplayActions () {
			if (!gameStarted) {
				return;
			}
		}

		public System.Collections.IEnumerator Init (List<GameObject> background) {
			// Base initialisation has to finish before the shortcuts and background presenter are
			// used, so it is awaited instead of just started.
			yield return StartCoroutine (base.Init ());
			SetupShortCut ();
			backgroundPresenter.Init ();
			// The supplied background is only set up when none is showing yet, so an existing one
			// stays in place.
			if (!backgroundPresenter.GetCurrentBackground ())
				backgroundPresenter.SetupBackground (background);

			// When the model holds no record, the previous record field is kept, and it is still
			// null on a first run.
			if (GameGM.instance.gameRecordModel.record != null) {
				record = GameGM.instance.gameRecordModel.record;
			}

			questionStartTimeList = new List<float> ();
			questionStartedList = new List<bool> ();
			questionReadyList = new List<bool> ();

			// Start times are flattened across all stages in stage order, so list index is a
			// running question number rather than a per-stage index. Every question record must
			// carry a start_time; an empty one throws when Value is read.
			for (int i = 0; i < record.stageRecords.Count; i++) {
				foreach (GameQuestionRecord item in record.stageRecords[i].questionRecords) {
					questionStartTimeList.Add (item.start_time.Value);
					questionStartedList.Add (false);
					questionReadyList.Add (false);
				}
			}
			Debug.Log ("Record = " + PelraVio.JsonHandler.Serialize (record));
			SetupCommonUI ();

			if (onEngineReady != null)
				onEngineReady.Invoke ();
		}

		private void SetupShortCut () {
			backgroundPresenter = GameGM.instance.backgroundViewPresenter;
			dataModel = GameGM.instance.gameDataModel;
		}

		void AssignViewEvents () {

		}

		void SetupCommonUI () {
			var t_HUD_data = new HUDDataClass ();
			t_HUD_data.hudType = HUDTypeName.Type2;
			t_HUD_data.hudIcon = dataModel.hudIcon;
			t_HUD_data.totalQuestion = dataModel.totalQuestion;
			t_HUD_data.currentQuestion = 0;
			t_HUD_data.questionTimer = 0;
			t_HUD_data.currentScore = 0;
			t_HUD_data.currentScoreBonus = 0;
			t_HUD_data.firstStarScore = dataModel.oneStarScore;
			t_HUD_data.secondStarScore = dataModel.twoStarScore;
			t_HUD_data.thirdStarScore = dataModel.threeStarScore;
			t_HUD_data.maxScore = dataModel.maxScore;

			var t_pauseMenu_data = new PauseMenuDataClass ();
			t_pauseMenu_data.chineseName = dataModel.gameChineseName;
			t_pauseMenu_data.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
			t_pauseMenu_data.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString ();

			// Listeners from an earlier session are cleared so pause and recap drags do not fire
			// old handlers.
			GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners ();
			GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners ();

			GameGM.instance.commonUI.SetupCommonUI (t_HUD_data, t_pauseMenu_data);
		}

		public System.Collections.IEnumerator GameStart (bool startFromStart2 = false) {
			yield return StartCoroutine (base.GameStart ());
			if (startFromStart2) {
				backgroundPresenter.PlayStart2Anim ();
				yield return new WaitForSeconds (0.5f);
			} else {
				GameGM.instance.commonUI.PlayBGM (backgroundPresenter.bgm);
				backgroundPresenter.PlayStartAnim ();
				yield return new WaitForSeconds (1f);
			}
			yield return StartCoroutine (ShowTarget (GameCommonUI.TargetPopUpType.levelUpScoreTarget));

			GameGM.instance.commonUI.Show321 ();
			// Listeners are cleared before adding, so a repeated start runs the timer start only
			// once per countdown.
			GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners ();
			GameGM.instance.commonUI.on321CountEnd.AddListener (delegate {
				GameGM.instance.StartGameTimer ();

				// The start time is read when the countdown ends, not when the intro begins.
				dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime ();

				StartCoroutine (QuestionSetup (true));
			});
		}
		
		IEnumerator ShowTarget (GameCommonUI.TargetPopUpType type) {
			bool onShowEnd = false;
			GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners ();
			GameGM.instance.commonUI.onTargetPopupEnd.AddListener (delegate {
				onShowEnd = true;
			});

			GameGM.instance.commonUI.ShowTargetScorePopup (dataModel.targetScore, type);

			// Waits for the popup's end event, then pauses another half second before the
			// countdown.
			yield return new WaitUntil (() => onShowEnd);
			
			yield return new WaitForSeconds (0.5f);
		}

		IEnumerator QuestionSetup (bool stageUpdate = false) {
			yield return null;
		}

		#endregion
	}
}
