using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using PelraVio;

namespace m010_hiking {
	public class GameEngineReplay : GameEngineBase {

		BackgroundViewPresenter backgroundPresenter;
		GameDataModel dataModel;

		bool gameStarted;
		bool finishAllRecord;
		List<Vector2> finalStep = new List<Vector2>();

		GameRecord record;

		List<float> questionStartTimeList; 
		List<bool> questionStartedList; 
		List<bool> questionReadyList; 

		int inputDetailNum;
		int inputActionDetailNum;

		void Start()
		{
			gameStarted = false;
			finishAllRecord = false;
		}

		void Update () {
			base.Update ();
			ReplayActions ();
		}

		void ReplayActions()
		{
		}

		public IEnumerator Init(List<GameObject> background) {
			yield return StartCoroutine (base.Init ());

			SetupShortCut ();
			backgroundPresenter.Init ();
			if (!backgroundPresenter.GetCurrentBackground ()) {
				backgroundPresenter.SetupBackground (background);
			}

			//Handle GameRecord
			if (GameGM.instance.gameRecordModel.record != null) {
				record = GameGM.instance.gameRecordModel.record;
			}
			questionStartTimeList = new List<float> ();
			questionStartedList = new List<bool> ();
			questionReadyList = new List<bool> ();
			// The three lists are filled in step, one entry per question across all stages in
			// stage order, so the same index refers to the same question in each list.
			for (int i = 0; i < record.stageRecords.Count; i++) {
				foreach (var _question in record.stageRecords[i].questionRecords) {
					// start_time is read with .Value, so every recorded question needs a start
					// time or this throws.
					questionStartTimeList.Add (_question.start_time.Value);
					questionStartedList.Add (false);
					questionReadyList.Add (false);
				}
			}

			Debug.Log("Record = " + JsonHandler.Serialize(record));
			SetupCommonUI ();

			if (onEngineReady != null) {
				onEngineReady.Invoke ();
			}
		}

		void SetupShortCut()
		{
			backgroundPresenter = GameGM.instance.backgroundViewPresenter;
			dataModel = GameGM.instance.gameDataModel;
		}

		void AssignViewEvents()
		{
		}

		#region COMMON UI

		void SetupCommonUI()
		{
			HUDDataClass hudData = new HUDDataClass ();
			hudData.hudType = HUDTypeName.Type2;
			hudData.hudIcon = dataModel.hudIcon;
			hudData.totalQuestion = dataModel.totalQuestion;
			hudData.currentQuestion = 0;
			hudData.questionTimer = 0;
			hudData.currentScore = 0;
			hudData.currentScoreBonus = 0;
			hudData.firstStarScore = dataModel.oneStarScore;
			hudData.secondStarScore = dataModel.twoStarScore;
			hudData.thirdStarScore = dataModel.threeStarScore;
			hudData.maxScore = dataModel.maxScore;

			PauseMenuDataClass pauseData = new PauseMenuDataClass ();
			pauseData.chineseName = dataModel.gameChineseName;
			pauseData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
			pauseData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString ();

			// Listeners are cleared before SetupCommonUI so handlers from an earlier session do
			// not fire again in replay.
			GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners ();
			GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners ();

			GameGM.instance.commonUI.SetupCommonUI (hudData, pauseData);
		}
		#endregion

		public IEnumerator GameStart(bool startFromStart2 = false) {
			yield return StartCoroutine (base.GameStart ());

			// The Start2 path skips the background music and uses a shorter half-second wait
			// instead of one second.
			if (startFromStart2) {
				backgroundPresenter.PlayStart2Anim ();
				yield return new WaitForSeconds (0.5f);
			} else {
				GameGM.instance.commonUI.PlayBGM (backgroundPresenter.bgm);
				backgroundPresenter.PlayStartAnim ();
				yield return new WaitForSeconds (1);
			}

			yield return StartCoroutine (ShowTarget (GameCommonUI.TargetPopUpType.levelUpScoreTarget));
			
			GameGM.instance.commonUI.Show321 ();
			// Clearing first keeps repeated GameStart calls from stacking timer starts and
			// question setups.
			GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners ();
			GameGM.instance.commonUI.on321CountEnd.AddListener (() => {
				GameGM.instance.StartGameTimer();
				// The start time is taken only after the countdown ends, so the intro, target
				// popup and countdown are not counted as play time.
				dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
				StartCoroutine(QuestionSetup(true));
			});
		}

		IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
		{
			bool targetEnd = false;
			GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners ();
			GameGM.instance.commonUI.onTargetPopupEnd.AddListener (() => {
				targetEnd = true;
			});
			GameGM.instance.commonUI.ShowTargetScorePopup (dataModel.targetScore, type);
			// Waits until the popup reports its end, then pauses another half second before the
			// countdown is shown.
			yield return new WaitUntil(() => targetEnd);
			yield return new WaitForSeconds (0.5f);
		}

		IEnumerator QuestionSetup(bool stageUpdate = false)
		{
			yield return null;
		}
	}
}
