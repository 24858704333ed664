/*
 * Replays a recorded hiking game without live input. Init copies the saved record and builds three
 * lists with one slot per question, flattened across stages. GameStart runs the intro and
 * countdown, and its countdown handler sets up the first page. From then on, Update calls
 * ReplayActions every frame; ReplayActions asks ReplayStepDue what is due next and plays an input,
 * sets up a page or ends the replay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelraVio;

namespace m010_hiking {
	public class GameEngineReplay : GameEngineBase {

		BackgroundViewPresenter backgroundPresenter;
		GridViewPresenter gridPresenter;
		MapView mapView;
		GameDataModel dataModel;

		/// <summary>
		/// Set true only when the countdown ends; until then ReplayActions does nothing.
		/// </summary>
		bool gameStarted;
		bool finishAllRecord;
		List<Vector2> finalStep = new List<Vector2>();

		GameRecord record;

		/// <summary>
		/// These three lists are parallel and share one index: the question's place in all stages'
		/// questions taken in order.
		/// </summary>
		List<float> questionStartTimeList; 
		List<bool> questionStartedList; 
		List<bool> questionReadyList; 

		/// <summary>
		/// Position in record.inputRecords of the next input to play.
		/// </summary>
		int inputDetailNum;
		int inputActionDetailNum;
		/// <summary>
		/// Count of correct answers in a row; a wrong answer resets it to 0.
		/// </summary>
		int combo;

		void Start()
		{
			gameStarted = false;
			finishAllRecord = false;
		}

		void Update () {
			base.Update ();
			ReplayActions ();
		}

		/// <summary>
		/// Each frame: the next recorded input once its page shows and its time has come; else
		/// the next page at its recorded start, once the one before it shows; else, with all
		/// played, the end.
		/// </summary>
		void ReplayActions()
		{
			if (!gameStarted || finishAllRecord) {
				return;
			}
			// Flattened in the same order as the three lists, so an index here matches an index
			// there.
			List<GameQuestionRecord> questions = record.stageRecords.SelectMany (s => s.questionRecords).ToList ();
			// Past the last input this is null, so inputQuestion becomes -1 and the time passed on
			// becomes null through the ?. operator.
			GameInputRecord input = record.inputRecords.ElementAtOrDefault (inputDetailNum);
			int inputQuestion = input == null ? -1 : questions.FindIndex (q => q.stage_index == input.stage_index && q.question_index == input.question_index);
			switch (ReplayStepDue (GameGM.instance.GetUnscaledGameTime (), inputQuestion, input?.action_detail [inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList)) {
				case ReplayStep.Input:
					// An input on the final question gets no page turn after it.
					PlayInput (input, questions [inputQuestion], inputQuestion == questions.Count - 1);
					inputDetailNum++;
					GameGM.instance.commonUI.hud.UpdateCurrentQuestion (inputDetailNum);
					break;
				case ReplayStep.Question:
					StartCoroutine (QuestionSetup ());
					break;
				case ReplayStep.End:
					// Set before the coroutine starts, so later frames return early and the end
					// plays once.
					finishAllRecord = true;
					StartCoroutine (ReplayEnd ());
					break;
			}
		}

		/// <summary>
		/// A recorded tap: the item it hit, with the feedback the game gave (a wrong one circles
		/// the new item) and the score it left; a second later the page turns, unless it was the last.
		/// </summary>
		void PlayInput(GameInputRecord input, GameQuestionRecord question, bool last)
		{
			GridView gv = gridPresenter.listOfItems.Find (item => item.positionId.ToString () == input.element);
			gridPresenter.listOfItems.ForEach (item => item.OffButton ());
			// With three correct answers in a row, combo is 3 and the level passed on is Clamp(2,
			// 0, 9) = 2; from the eleventh in a row the level stays at 9.
			combo = input.is_correct == true ? combo + 1 : 0;
			if (input.is_correct == true) {
				gv.AfterCorrect ();
				GameGM.instance.commonUI.AnswerCorrect (gv.transform.position, Vector3.one, Mathf.Clamp (combo - 1, 0, 9), true);
			} else {
				gv.WrongClickedAnim ();
				GameGM.instance.commonUI.AnswerWrong (gv.transform.position, Vector3.one, true);
				// Marks the item whose positionId equals the recorded correct answer.
				gridPresenter.listOfItems.Find (item => item.positionId == question.correct_ans).Circled ();
			}
			// Shows the recorded running total instead of working out a score.
			GameGM.instance.commonUI.hud.SetGameScore (input.marks_cumulative.Value);
			if (!last) {
				StartCoroutine (TurnPage (1f));
			}
		}

		IEnumerator TurnPage(float wait)
		{
			yield return new WaitForSeconds (wait);
			// Clears the old text and labels before the map moves to the next set; MapContinue
			// runs half a second after the page-flip sound.
			mapView.DisappearText ();
			gridPresenter.ResetLabel ();
			mapView.MapNextSet ();
			GameGM.instance.commonUI.PlaySFX (mapView.flipPages);
			yield return new WaitForSeconds (0.5f);
			mapView.MapContinue ();
		}

		IEnumerator ReplayEnd()
		{
			yield return new WaitForSeconds (1f);
			GameGM.instance.StopGameTimer ();
			GameGM.instance.commonUI.hud.SetGameScore (record.marks.Value);
			// Any value of active other than true, null included, ends in the idle-overtime state.
			GameGM.instance.commonUI.CallGameEndStatePopup (record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
		}

		public IEnumerator Init(List<GameObject> background) {
			// The base setup finishes before the shortcut fields are filled and used.
			yield return StartCoroutine (base.Init ());

			SetupShortCut ();
			backgroundPresenter.Init ();
			gridPresenter.Init ();
			mapView.Init ();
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
			// With stages of 2 and 3 questions, each list gets 5 entries: indices 0 and 1 for
			// stage 0, and 2 to 4 for stage 1.
			for (int i = 0; i < record.stageRecords.Count; i++) {
				foreach (var _question in record.stageRecords[i].questionRecords) {
					questionStartTimeList.Add (_question.start_time.Value);
					questionStartedList.Add (false);
					questionReadyList.Add (false);
				}
			}

			Debug.Log("Record = " + JsonHandler.Serialize(record));
			AssignViewEvents ();
			SetupCommonUI ();

			// Fired only after the record, the lists and the UI are all ready.
			if (onEngineReady != null) {
				onEngineReady.Invoke ();
			}
		}

		void SetupShortCut()
		{
			backgroundPresenter = GameGM.instance.backgroundViewPresenter;
			gridPresenter = GameGM.instance.gridViewPresenter;
			mapView = GameGM.instance.mapView;
			dataModel = GameGM.instance.gameDataModel;
		}

		// No live input: a tap on an item answers nothing.
		void AssignViewEvents()
		{
			// Removes every grid click listener, so a tap on an item answers nothing.
			gridPresenter.onGridClickedListener.RemoveAllListeners ();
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

			// Handlers are removed before SetupCommonUI, so none attached earlier stays on these
			// events.
			GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners ();
			GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners ();

			GameGM.instance.commonUI.SetupCommonUI (hudData, pauseData);
		}
		#endregion

		public IEnumerator GameStart(bool startFromStart2 = false) {
			yield return StartCoroutine (base.GameStart ());

			// The Start2 path skips the background music and waits 0.5 seconds; the other path
			// plays the music, then waits 1 second.
			if (startFromStart2) {
				backgroundPresenter.PlayStart2Anim ();
				yield return new WaitForSeconds (0.5f);
			} else {
				GameGM.instance.commonUI.PlayBGM (backgroundPresenter.bgm);
				backgroundPresenter.PlayStartAnim ();
				yield return new WaitForSeconds (1);
			}
			mapView.MapStart ();
			GameGM.instance.commonUI.PlaySFX (mapView.flipPages);

			yield return StartCoroutine (ShowTarget (GameCommonUI.TargetPopUpType.levelUpScoreTarget));
			
			GameGM.instance.commonUI.Show321 ();
			// Clearing first means a second call does not stack another countdown handler.
			GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners ();
			GameGM.instance.commonUI.on321CountEnd.AddListener (() => {
				GameGM.instance.StartGameTimer();
				gameStarted = true;
				// The start time and the first page setup come in the same frame that gameStarted
				// turns true.
				dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
				StartCoroutine(QuestionSetup(true));
			});
		}

		IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
		{
			// The listener sets this flag, and the coroutine waits on it, then waits another half
			// second.
			bool targetEnd = false;
			GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners ();
			GameGM.instance.commonUI.onTargetPopupEnd.AddListener (() => {
				targetEnd = true;
			});
			GameGM.instance.commonUI.ShowTargetScorePopup (dataModel.targetScore, type);
			yield return new WaitUntil(() => targetEnd);
			yield return new WaitForSeconds (0.5f);
		}

		/// <summary>
		/// Shows the next recorded page: its items in their recorded places, the others empty,
		/// dropped in. The page to remember turns after a second an item.
		/// </summary>
		IEnumerator QuestionSetup(bool stageUpdate = false)
		{
			// Takes the first page not yet started and marks it at once.
			int k = questionStartedList.IndexOf (false);
			questionStartedList [k] = true;
			GameQuestionRecord question = record.stageRecords.SelectMany (s => s.questionRecords).ElementAt (k);
			yield return StartCoroutine (base.QuestionSetup ());
			yield return StartCoroutine (base.QuestionStart ());
			// Each place gets an item if the page has a detail with that pos_index, else an empty
			// space. With maxChoiceNum 6 and details at 0, 2 and 5, places 1, 3 and 4 are spaces.
			for (int place = 0; place < dataModel.maxChoiceNum; place++) {
				GameQuestionDetailRecord detail = question.questionDetailRecords.Find (d => d.item_attr.pos_index == place);
				if (detail == null) {
					gridPresenter.CreateSpace (place);
				} else {
					gridPresenter.CreateItem (place, detail.item_attr.type.Value);
				}
			}
			// Text 0 is for a memorization page, and text 1 for the other pages.
			mapView.SetText (dataModel.wordsToBeUsed [question.is_memorization ? 0 : 1]);
			if (question.is_memorization) {
				gridPresenter.listOfItems.ForEach (gv => gv.OffButton ());
			}
			yield return StartCoroutine (gridPresenter.DropDownAnimation ());
			// The page counts as ready only after the drop animation ends; this flag goes to
			// ReplayStepDue.
			questionReadyList [k] = true;
			if (question.is_memorization) {
				// A memorization page with 4 items turns after 4 seconds.
				StartCoroutine (TurnPage (question.questionDetailRecords.Count));
			}
		}
	}
}
