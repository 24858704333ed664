using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PelraVio;

namespace f003_pietmondrianmansion
{
	public class GameEngineReplay : GameEngineBase
	{
		#region Replay attributes
		
		List<Vector2> finalStep = new List<Vector2>();
		
		#endregion

		BackgroundViewPresenter backgroundPresenter;
		GameDataModel dataModel;
		
		bool gameStarted;
		bool finishAllRecord;
		

		#region Record
		
		GameRecord record;
		
		List<float> questionStartTimeList;
		List<bool> questionStartedList;
		List<bool> questionReadyList;
		
		int inputDetailNum;
		int inputActionDetailNum;
		
		#endregion
        

        #region Unity Function

        private void Start()
		{
			gameStarted = false;
			finishAllRecord = false;
		}
		
		private void Update()
		{
			base.Update();

			ReplayActions();
		}

		private void ReplayActions()
		{
			
		}

		#endregion
		
		#region Unity Coroutine
        
		public IEnumerator Init(List<GameObject> background)
		{
			yield return StartCoroutine(base.Init());

			SetupShortCut();

			backgroundPresenter.Init();
			// Only builds a background when none is current, so re-initialising keeps the existing
			// one.
			if(!backgroundPresenter.GetCurrentBackground())
			{
				backgroundPresenter.SetupBackground(background);
			}

			if(GameGM.instance.gameRecordModel.record != null)
			{
				record = GameGM.instance.gameRecordModel.record;
			}
			// The three lists are parallel, one entry per question across all stages in stage
			// order, so index i refers to the same question in each.
			questionStartTimeList = new List<float>();
			questionStartedList = new List<bool>();
			questionReadyList = new List<bool>();

			// Assumes record is non-null here: if the model held no record, this field is unset
			// and the loop throws.
			for(int s = 0; s < record.stageRecords.Count; s++)
			{
				foreach(GameQuestionRecord qRecord in record.stageRecords[s].questionRecords)
				{
					// start_time is narrowed to float; per-question flags start false and are
					// flipped as replay reaches each question.
					questionStartTimeList.Add((float)qRecord.start_time);
					questionStartedList.Add(false);
					questionReadyList.Add(false);
				}
			}

			Debug.Log("Record = " + JsonHandler.Serialize(record));
			SetupCommonUI();

			if(onEngineReady != null)
			{
				onEngineReady.Invoke();
			}
		}

		#endregion
		
		#region Setup
		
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
			HUDDataClass hudData = new HUDDataClass();
			hudData.hudType = HUDTypeName.Type2;
			hudData.hudIcon = dataModel.hudIcon;
			hudData.totalQuestion = dataModel.totalQuestion;
			hudData.currentQuestion = 0;
			hudData.questionTimer = 0f;
			hudData.currentScore = 0;
			hudData.currentScoreBonus = 0;
			hudData.firstStarScore = dataModel.oneStarScore;
			hudData.secondStarScore = dataModel.twoStarScore;
			hudData.thirdStarScore = dataModel.threeStarScore;
			hudData.maxScore = dataModel.maxScore;
			
			PauseMenuDataClass pauseMenuData = new PauseMenuDataClass();
			pauseMenuData.chineseName = dataModel.gameChineseName;
			pauseMenuData.quickRecapPrefab = GameGM.instance.tutorialDataModel.quickRecapPrefab;
			pauseMenuData.quickRecapString = GameGM.instance.tutorialDataModel.GetQuickRecapString();
			
			// Quick-recap and pause listeners are dropped so no previous handlers stay attached in
			// replay.
			GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
			
			GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
			
			GameGM.instance.commonUI.SetupCommonUI(hudData, pauseMenuData);
		}
		
		public IEnumerator GameStart(bool startFromStart2 = false)
		{
			yield return StartCoroutine(base.GameStart());

			//play start animation from here!!!!

			if (startFromStart2)
			{
				backgroundPresenter.PlayStart2Anim();
				yield return new WaitForSeconds(0.5f);
			}
			else
			{
				GameGM.instance.commonUI.PlayBGM(backgroundPresenter.bgm);

				backgroundPresenter.PlayStartAnim();
				yield return new WaitForSeconds(1.0f);
			}

			//064EN02 - Replay / Tutorial Level up should show target score

			yield return StartCoroutine(ShowTarget(GameCommonUI.TargetPopUpType.levelUpScoreTarget));
			
			//064EN02 - Replay / Tutorial Should Have 321 after levelup target reveal
			GameGM.instance.commonUI.Show321();
			// Listeners are cleared before adding so repeated GameStart calls do not start the
			// timer or question flow more than once.
			GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
			GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
			                                                   {
				GameGM.instance.StartGameTimer();
				// Game start time is taken only after the countdown, so intro, target popup and
				// 3-2-1 are excluded.
				dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
				
				StartCoroutine(QuestionSetup(true));
			});
			
		}
		
		private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
		{
			bool ended = false;
			// Cleared first so a stale listener cannot flip another call's flag; the coroutine
			// waits until the popup reports its end, then pauses 0.5 s.
			GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
			GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
			                                                      {
				ended = true;
			});
			
			GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
			
			yield return new WaitUntil(() =>
			                           {
				return ended;
			});
			
			yield return new WaitForSeconds(0.5f);
		}
		
		private IEnumerator QuestionSetup(bool stageUpdate = false)
		{
			
			yield return null;
		}

		#endregion
	}
}
