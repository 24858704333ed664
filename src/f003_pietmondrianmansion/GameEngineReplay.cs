/*
 * Replays a recorded session of the lift game with no live input. Once the 3-2-1 count ends,
 * Update runs ReplayActions each frame against the unscaled game clock. Questions play strictly
 * one at a time, in the record's stage-then-question order: QuestionSetup shows the next one when
 * its recorded start time passes, and QuestionEnd plays its recorded answer or miss when that
 * answer's time, or the question's end time, passes. Three per-question lists built in Init, plus
 * counters of ended questions and consumed inputs, carry the state between them. Init must run
 * before GameStart, since it loads the record and the presenters that everything else reads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
		FloorViewPresenter floorPresenter;
		LiftViewPresenter liftPresenter;
		ButtonViewPresenter buttonPresenter;
		SharedGameViewPresenter sharePresenter;
		GameDataModel dataModel;
		
		/// <summary>
		/// ReplayActions does nothing until the 3-2-1 callback sets gameStarted, and stays idle
		/// again once finishAllRecord is set after the last question's end animation.
		/// </summary>
		bool gameStarted;
		bool finishAllRecord;
		

		#region Record
		
		GameRecord record;
		
		/// <summary>
		/// These are parallel lists with one entry per question in the flattened
		/// stage-then-question order, the same order SelectMany gives elsewhere, so an index names
		/// the same question in all three and in the record.
		/// </summary>
		List<float> questionStartTimeList;
		List<bool> questionStartedList;
		List<bool> questionReadyList;
		
		/// <summary>
		/// Index into record.inputRecords of the next input not yet played; it only advances when a
		/// question ends with a matching input, so a miss leaves it for the later question it
		/// belongs to.
		/// </summary>
		int inputDetailNum;
		/// <summary>
		/// Which action_detail entry of that input gives the time at which the answer is played.
		/// </summary>
		int inputActionDetailNum;
		// Questions whose answer or miss has been played; the floor the lift is on; right answers in a row.
		int questionEndNum;
		int currentFloor;
		int combo;
		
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

		/// <summary>
		/// Each frame: the shown question's recorded answer at its time (a miss, without an input,
		/// at the question's recorded end); else the next question at its recorded start.
		/// </summary>
		private void ReplayActions()
		{
			if(!gameStarted || finishAllRecord)
			{
				return;
			}
			float time = GameGM.instance.GetUnscaledGameTime();
			List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
			// First unstarted question, or -1 once all have started.
			int next = questionStartedList.IndexOf(false);
			// A started but unended question takes priority, and the next cannot start until it
			// ends, so questions never overlap; for example, three started with questionEndNum 2
			// means question 2 is still open.
			if(questionEndNum < questionStartedList.Count(started => started))
			{
				GameQuestionRecord question = questions[questionEndNum];
				GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
				if(input != null && (input.stage_index != question.stage_index || input.question_index != question.question_index))
				{
					input = null;   // missed: the next input belongs to a later question
				}
				// The ready check holds the end back until QuestionSetup's animations finish, even
				// if the recorded time has already passed.
				if(questionReadyList[questionEndNum] && time >= (input != null ? input.action_detail[inputActionDetailNum].t : question.end_time))
				{
					// QuestionEnd runs synchronously up to its first yield, so it still sees the
					// old questionEndNum before the increments below.
					StartCoroutine(QuestionEnd(question, input, questionEndNum == questions.Count - 1));
					inputDetailNum += input != null ? 1 : 0;
					questionEndNum++;
				}
			}
			else if(next >= 0 && time >= questionStartTimeList[next])
			{
				// QuestionSetup marks its question started before its first yield, so the next
				// frame does not start it again.
				StartCoroutine(QuestionSetup());
			}
		}

		/// <summary>
		/// A recorded answer (✓ left, X right) or miss, with the feedback the game gave, the score it
		/// left and the lift's move; after the last question, the fireworks and the end.
		/// </summary>
		IEnumerator QuestionEnd(GameQuestionRecord question, GameInputRecord input, bool last)
		{
			// A null is_correct counts as wrong.
			bool isCorrect = question.is_correct == true;
			if(input != null)
			{
				ButtonView button = input.element == "left" ? buttonPresenter.leftButton : buttonPresenter.rightButton;
				if (isCorrect) button.CorrectAnim(); else button.WrongAnim();
			}
			GameGM.instance.commonUI.hud.SetGameScore(question.marks_cumulative.Value);
			// questionEndNum is still this question's zero-based index here, so the first question
			// shows as 1.
			GameGM.instance.commonUI.hud.UpdateCurrentQuestion(questionEndNum + 1);
			backgroundPresenter.ResetHintText(question.questionDetailRecords[0].lift_attr.is_light_on == true ? 0 : 1);
			int lastFloor = currentFloor;
			combo = isCorrect ? combo + 1 : 0;
			if(isCorrect)
			{
				// Combo 1 passes 0, combo 4 passes 3, and any combo from 10 up passes 9.
				GameGM.instance.commonUI.AnswerCorrect(Mathf.Clamp(combo - 1, 0, 9));
				currentFloor++;
				// The new floor is built first so Appear has something to show.
				EnsureFloor(currentFloor);
				backgroundPresenter.PlayUpAnim();
				floorPresenter.Appear(currentFloor);
				floorPresenter.Disappear(lastFloor);
				yield return StartCoroutine(backgroundPresenter.NextQuestionAnim());
			}
			else
			{
				GameGM.instance.commonUI.AnswerWrong();
				liftPresenter.lift.WordWrongAnim();
				// The drop is capped at the current floor so the lift never goes below 0: on floor
				// 1 with dropWhenWrong 2 it falls one floor to 0.
				currentFloor -= Mathf.Min(dataModel.dropWhenWrong, currentFloor);
				yield return new WaitForSeconds(0.5f);
				// On floor 0 nothing drops, so the floor change animation is skipped.
				if(currentFloor != lastFloor)
				{
					floorPresenter.Appear(currentFloor);
					floorPresenter.Disappear(lastFloor);
					yield return StartCoroutine(backgroundPresenter.NextQuestionWrongAnim(lastFloor - currentFloor));
				}
			}
			if(last)
			{
				backgroundPresenter.PlayFireworksParticle();
				yield return new WaitForSeconds(1f);
				finishAllRecord = true;
				GameGM.instance.StopGameTimer();
				GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
				// Only active set to true gives the complete state; false or null gives
				// idleOvertime.
				GameGM.instance.commonUI.CallGameEndStatePopup(record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
			}
		}

		/// <summary>
		/// Builds the floors up to the given one, each with the window and colour a question on it
		/// recorded; a floor no question recorded (the one reached by the last answer) gets the first
		/// window and the colour after the floor below.
		/// </summary>
		void EnsureFloor(int floor)
		{
			IEnumerable<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords);
			// Several missing floors are built in order, so each fallback colour can read the
			// floor just below it.
			while(floorPresenter.listOfFloor.Count <= floor)
			{
				int count = floorPresenter.listOfFloor.Count;
				// The first question whose floor_attr names this floor index supplies its window
				// and colour name.
				FloorAttrRecord kept = questions.Select(q => q.floor_attr).FirstOrDefault(f => f != null && f.floor_index == count);
				// With no record for the floor, the floor below having colour 4 and colorPoolNum 5
				// gives (4 + 1) % 5 = 0.
				int color = kept != null ? sharePresenter.CC.FindIndex(c => c.name == kept.floor_color)
					: count == 0 ? 0 : (floorPresenter.listOfFloor[count - 1].attr.floorColorId + 1) % dataModel.colorPoolNum;
				floorPresenter.CreateFloor(new FloorAttr(count, kept != null ? kept.window_index.Value : 0, color));
			}
		}

		#endregion
		
		#region Unity Coroutine
        
		public IEnumerator Init(List<GameObject> background)
		{
			yield return StartCoroutine(base.Init());

			// The presenter shortcuts must be set before the presenter calls below use them.
			SetupShortCut();

			sharePresenter.Init();
			floorPresenter.Init(sharePresenter.CC);
			liftPresenter.Init();
			buttonPresenter.Init();
			backgroundPresenter.Init();
			if(!backgroundPresenter.GetCurrentBackground())
			{
				backgroundPresenter.SetupBackground(background);
			}

			// When the record model holds none, the record this engine already has is used.
			if(GameGM.instance.gameRecordModel.record != null)
			{
				record = GameGM.instance.gameRecordModel.record;
			}
			questionStartTimeList = new List<float>();
			questionStartedList = new List<bool>();
			questionReadyList = new List<bool>();

			for(int s = 0; s < record.stageRecords.Count; s++)
			{
				foreach(GameQuestionRecord qRecord in record.stageRecords[s].questionRecords)
				{
					questionStartTimeList.Add((float)qRecord.start_time);
					questionStartedList.Add(false);
					questionReadyList.Add(false);
				}
			}

			Debug.Log("Record = " + JsonHandler.Serialize(record));
			AssignViewEvents();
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
			floorPresenter = GameGM.instance.floorPresenter;
			liftPresenter = GameGM.instance.liftPresenter;
			buttonPresenter = GameGM.instance.buttonPresenter;
			sharePresenter = GameGM.instance.sharePresenter;
			dataModel = GameGM.instance.gameDataModel;
		}
		
		// No live input: ✓ and X answer nothing.
		private void AssignViewEvents()
		{
			buttonPresenter.onButtonClicked.RemoveAllListeners();
		}
		
		private void SetupCommonUI()
		{
			HUDDataClass hudData = new HUDDataClass();
			hudData.hudType = HUDTypeName.Type2;
			hudData.hudIcon = dataModel.hudIcon;
			hudData.totalQuestion = dataModel.totalQuestion;
			// The HUD starts from zero; QuestionEnd later fills in score and question number from
			// the record.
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
			
			// Clearing these leaves the quick recap drag and the pause button without handlers
			// during the replay.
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
			// Floor 0 is built and shown before the count so the lift starts on a visible floor.
			EnsureFloor(0);
			floorPresenter.Appear(0);
			
			//064EN02 - Replay / Tutorial Should Have 321 after levelup target reveal
			GameGM.instance.commonUI.Show321();
			// Clearing first stops a repeated GameStart from stacking callbacks that would start
			// the timer and the first question twice.
			GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
			GameGM.instance.commonUI.on321CountEnd.AddListener(() =>
			                                                   {
				GameGM.instance.StartGameTimer();
				gameStarted = true;
				dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
				
				// The first question starts here directly; ReplayActions starts the later ones at
				// their recorded times.
				StartCoroutine(QuestionSetup(true));
			});
			
		}
		
		private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
		{
			bool ended = false;
			GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
			GameGM.instance.commonUI.onTargetPopupEnd.AddListener(() =>
			                                                      {
				ended = true;
			});
			
			GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
			
			// The flag set by the popup's end callback is polled each frame, then half a second
			// more passes before the caller continues.
			yield return new WaitUntil(() =>
			                           {
				return ended;
			});
			
			yield return new WaitForSeconds(0.5f);
		}
		
		/// <summary>
		/// Shows the next recorded question: the lift's lights, its word in its ink as recorded, and
		/// the hint of what to judge.
		/// </summary>
		private IEnumerator QuestionSetup(bool stageUpdate = false)
		{
			int k = questionStartedList.IndexOf(false);
			questionStartedList[k] = true;
			// The lift's state comes from the question's first detail record, the same one
			// QuestionEnd reads to reset the hint.
			LiftAttrRecord lift = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k).questionDetailRecords[0].lift_attr;
			yield return StartCoroutine(base.QuestionSetup());
			yield return StartCoroutine(base.QuestionStart());
			bool isInkMode = lift.is_light_on == true;
			// The lights animate only on a change, so consecutive questions in the same mode leave
			// the lift as it is.
			if(liftPresenter.LightsOn() != isInkMode)
			{
				if (isInkMode) liftPresenter.LightsOnAnim(); else liftPresenter.LightsOffAnim();
			}
			// The word's ink is the wall colour of the palette entry named in the record.
			liftPresenter.SetText(lift.lift_char, sharePresenter.CC.Find(c => c.name == lift.lift_color).wall);
			// Hint 0 is for light-on (ink) questions and 1 for the others.
			backgroundPresenter.SetHintText(isInkMode ? 0 : 1);
			// Only from here on may ReplayActions play this question's answer.
			questionReadyList[k] = true;
		}

		#endregion
	}
}
