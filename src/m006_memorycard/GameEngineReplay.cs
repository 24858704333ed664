using PelraVio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace m006_memorycard
{
	/// <summary>
	/// Replays a recorded memory-card session: loads the stored record, builds per-question timing
	/// lists, then runs intro, target popup and countdown before the first question.
	/// </summary>
	public class GameEngineReplay : GameEngineBase
	{
		private BackgroundViewPresenter backgroundPresenter;

		private GameDataModel dataModel;

		private bool gameStarted;

		private bool finishAllRecord;

		private GameRecord record;

		private List<float> questionStartTimeList;

		private List<bool> questionStartedList;

		private List<bool> questionReadyList;

		private int inputDetailNum;

		private int inputActionDetailNum;

		private List<Vector2> finalStep = new List<Vector2>();

		private void Start()
		{
			gameStarted = false;
			finishAllRecord = false;
		}

		private new void Update()
		{
			base.Update();
			ReplayActions();
		}

		private void ReplayActions()
		{
		}

		public new IEnumerator Init(List<GameObject> background)
		{
			yield return StartCoroutine(base.Init());
			SetupShortCut();
			backgroundPresenter.Init();
			// Only builds the background when none is active, so a restart keeps the existing one.
			if (!((bool)backgroundPresenter.GetCurrentBackground()))
			{
				backgroundPresenter.SetupBackground(background);
			}
			// If the model holds no record, a record from an earlier Init is kept; with none at
			// all, the loop below throws on record.stageRecords.
			if (GameGM.instance.gameRecordModel.record != null)
			{
				record = GameGM.instance.gameRecordModel.record;
			}
			// Recreated on every Init so a repeated call starts from empty lists rather than
			// appending to the previous run's entries.
			questionStartTimeList = new List<float>();
			questionStartedList = new List<bool>();
			questionReadyList = new List<bool>();
			// Flattens questions across all stages into one index space; the three lists stay
			// parallel, so index i in each refers to the same question.
			for (int j = 0; j < record.stageRecords.Count; j++)
			{
				foreach (GameQuestionRecord questionRecord in record.stageRecords[j].questionRecords)
				{
					questionStartTimeList.Add((float)questionRecord.start_time);
					questionStartedList.Add(false);
					questionReadyList.Add(false);
				}
			}
			UnityEngine.Debug.Log("Record = " + JsonHandler.Serialize(record));
			SetupCommonUI();
			if (this.onEngineReady != null)
			{
				this.onEngineReady.Invoke();
			}
		}

		private void SetupShortCut()
		{
			backgroundPresenter = GameGM.instance.backgroundViewPresenter;
			dataModel = GameGM.instance.gameDataModel;
		}

		private void AssignViewEvents()
		{
		}

		private void SetupCommonUI()
		{
			HUDDataClass hUDDataClass = new HUDDataClass();
			hUDDataClass.hudType = HUDTypeName.Type2;
			hUDDataClass.hudIcon = dataModel.hudIcon;
			hUDDataClass.totalQuestion = dataModel.totalQuestion;
			hUDDataClass.currentQuestion = 0;
			hUDDataClass.questionTimer = 0f;
			hUDDataClass.currentScore = 0;
			hUDDataClass.currentScoreBonus = 0;
			hUDDataClass.firstStarScore = dataModel.oneStarScore;
			hUDDataClass.secondStarScore = dataModel.twoStarScore;
			hUDDataClass.thirdStarScore = dataModel.threeStarScore;
			hUDDataClass.maxScore = dataModel.maxScore;
			PauseMenuDataClass pauseMenuDataClass = new PauseMenuDataClass();
			pauseMenuDataClass.chineseName = dataModel.gameChineseName;
			pauseMenuDataClass.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
			pauseMenuDataClass.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
			// Clears earlier listeners so repeated setups do not stack handlers on shared UI
			// events.
			GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
			GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
			GameGM.instance.commonUI.SetupCommonUI(hUDDataClass, pauseMenuDataClass);
		}

		public new IEnumerator GameStart(bool startFromStart2 = false)
		{
			yield return StartCoroutine(base.GameStart());
			if (startFromStart2)
			{
				backgroundPresenter.PlayStart2Anim();
				yield return new WaitForSeconds(0.5f);
			}
			else
			{
				GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);
				backgroundPresenter.PlayStartAnim();
				yield return new WaitForSeconds(1f);
			}
			yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
			GameGM.instance.commonUI.Show321();
			// Cleared before adding so each GameStart registers exactly one start callback.
			GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
			GameGM.instance.commonUI.on321CountEnd.AddListener(delegate
			{
				GameGM.instance.StartGameTimer();
				// Start time is taken once the countdown ends, after the timer starts, so intro
				// and popup time are not counted.
				dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
				StartCoroutine(QuestionSetup(true));
			});
		}

		private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
		{
			bool targetGot2 = false;
			// The local flag is captured by the listener; the coroutine waits on it, then pauses
			// 0.5 s before continuing.
			GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
			GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate
			{
				targetGot2 = true;
			});
			GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
			yield return new WaitUntil(() => targetGot2);
			yield return new WaitForSeconds(0.5f);
		}

		private IEnumerator QuestionSetup(bool stageUpdate = false)
		{
			yield return null;
		}
	}
}
