/*
 * Replays a recorded game session instead of taking live taps. Init loads the record and builds
 * three per-question lists: start time, started and ready. GameStart runs the intro, and when the
 * 3-2-1 count ends it starts the timer and the first question. From then on, each Update frame
 * ReplayActions asks ReplayStepDue whether the next recorded tap, the next question or the end is
 * due, and hands off to PlayInput, QuestionSetup or ReplayEnd. Questions are addressed everywhere
 * by their index in the record's stages flattened in order, so the lists, the HUD count and the
 * lookup of each input's question all share that order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace e008_fromsmalltobig {
	public class GameEngineReplay : GameEngineBase {
		private BackgroundViewPresenter backgroundPresenter;
		private LabelViewPresenter labelPresenter;
		private GameDataModel dataModel;
		private List<Vector2> finalStep = new List<Vector2>();

		/// <summary>
		/// Together with finishAllRecord this gates ReplayActions: nothing replays before the 3-2-1
		/// count ends, and nothing after the end has been scheduled.
		/// </summary>
		private bool gameStarted;
		private bool finishAllRecord;
		private GameRecord record;
		/// <summary>
		/// These three lists run parallel to the flattened question order and are filled in Init. A
		/// question's started flag is set as QuestionSetup begins, and its ready flag once its
		/// cards have dropped.
		/// </summary>
		private List<float> questionStartTimeList;
		private List<bool> questionStartedList;
		private List<bool> questionReadyList;

		/// <summary>
		/// Index of the next input record to play; it advances by one per played tap.
		/// </summary>
		private int inputDetailNum;
		private int inputActionDetailNum;
		// Taps played on the question shown.
		private int questionTaps;
		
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
			if (!gameStarted || finishAllRecord) {
				return;
			}
			// Flattened stage by stage, which gives the same order the per-question lists were
			// built in.
			List<GameQuestionRecord> questions = record.stageRecords.SelectMany (s => s.questionRecords).ToList ();
			// Null once every input has been played; then the question index is -1 and no tap time
			// is passed on.
			GameInputRecord input = record.inputRecords.ElementAtOrDefault (inputDetailNum);
			int inputQuestion = input == null ? -1 : questions.FindIndex (q => q.stage_index == input.stage_index && q.question_index == input.question_index);
			// ReplayStepDue decides from the current unscaled time what is due; this method only
			// acts on its answer.
			switch (ReplayStepDue (GameGM.instance.GetUnscaledGameTime (), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList)) {
				case ReplayStep.Input:
					PlayInput (input, questions[inputQuestion], inputQuestion);
					inputDetailNum++;
					break;
				case ReplayStep.Question:
					// The first question is set up from the 3-2-1 handler, so here the earliest
					// unstarted one is compared with the question before it to tell QuestionSetup
					// whether a new stage begins.
					int next = questionStartedList.IndexOf (false);
					StartCoroutine (QuestionSetup (questions[next].stage_index != questions[next - 1].stage_index));
					break;
				case ReplayStep.End:
					// Set before the coroutine starts, so later frames return early instead of
					// scheduling the end again.
					finishAllRecord = true;
					StartCoroutine (ReplayEnd ());
					break;
			}
		}

		/// <summary>
		/// A recorded tap on a card, with the game's right or wrong feedback and the score it left;
		/// a wrong tap or the last right one ends the question.
		/// </summary>
		private void PlayInput (GameInputRecord input, GameQuestionRecord question, int k) {
			// The tapped card is found by its position index written as text, compared with the
			// recorded element.
			LabelView lv = labelPresenter.listOfLabels.Find (label => label.attr.posIndex.ToString () == input.element);
			lv.AfterClick ();
			questionTaps++;
			if (input.is_correct == true) {
				lv.CorrectClickedAnim (labelPresenter.correctOrWrongColor[0]);
				lv.CorrectParticle ();
				// The tap count minus one picks the sound, so the first right tap plays index 0
				// and the second plays index 1.
				GameGM.instance.commonUI.PlaySFX (GameCommonUI.CommonGameSoundType.correct, questionTaps - 1);
			} else {
				lv.WrongClickedAnim (labelPresenter.correctOrWrongColor[1]);
				lv.WrongParticle ();
			}
			// Shows the cumulative score the record held after this tap, not a score worked out
			// here.
			GameGM.instance.commonUI.hud.SetGameScore (input.marks_cumulative.Value);
			// Example: with three correct answers, the third right tap brings questionTaps to 3
			// and ends the question; a wrong tap ends it at once.
			if (input.is_correct != true || questionTaps == question.correct_ans.Count) {
				StartCoroutine (QuestionEnd (input.is_correct == true, k));
			}
		}

		private IEnumerator QuestionEnd (bool isCorrect, int k) {
			// k is zero-based, so finishing the first question shows 1.
			GameGM.instance.commonUI.hud.UpdateCurrentQuestion (k + 1);
			if (isCorrect) {
				GameGM.instance.commonUI.AnswerCorrect (0, false);
			} else {
				GameGM.instance.commonUI.AnswerWrong (true);
			}
			yield return new WaitForSeconds (0.5f);
			StartCoroutine (labelPresenter.PlayEndAnim ());
		}

		// The cards go as the next question (or the end) comes, as in the game.
		private void SceneClear () {
			labelPresenter.ResetLabel ();
			labelPresenter.ResetRow ();
		}

		/// <summary>
		/// At the recorded end: the end state with the recorded score.
		/// </summary>
		private IEnumerator ReplayEnd () {
			// Waits on the same unscaled clock that drives the replay, so the end lands at the
			// recorded end time.
			yield return new WaitUntil (() => GameGM.instance.GetUnscaledGameTime () >= record.end_time);
			SceneClear ();
			GameGM.instance.StopGameTimer ();
			GameGM.instance.commonUI.hud.SetGameScore (record.marks.Value);
			backgroundPresenter.PlayEndAnim ();
			yield return new WaitForSeconds (1f);
			// A record not marked active, including one whose flag is null, ends as idle overtime.
			GameGM.instance.commonUI.CallGameEndStatePopup (record.active == true ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
		}

		public System.Collections.IEnumerator Init (List<GameObject> background) {
			yield return StartCoroutine (base.Init ());
			SetupShortCut ();
			backgroundPresenter.Init ();
			labelPresenter.Init ();
			if (!backgroundPresenter.GetCurrentBackground ())
				backgroundPresenter.SetupBackground (background);

			if (GameGM.instance.gameRecordModel.record != null) {
				record = GameGM.instance.gameRecordModel.record;
			}

			questionStartTimeList = new List<float> ();
			questionStartedList = new List<bool> ();
			questionReadyList = new List<bool> ();

			// The lists are built from record, so a record must be loaded by this point; they
			// follow the same stage-then-question order used in ReplayActions and QuestionSetup.
			for (int i = 0; i < record.stageRecords.Count; i++) {
				foreach (GameQuestionRecord item in record.stageRecords[i].questionRecords) {
					questionStartTimeList.Add (item.start_time.Value);
					questionStartedList.Add (false);
					questionReadyList.Add (false);
				}
			}
			Debug.Log ("Record = " + PelraVio.JsonHandler.Serialize (record));
			AssignViewEvents ();
			SetupCommonUI ();

			if (onEngineReady != null)
				onEngineReady.Invoke ();
		}

		private void SetupShortCut () {
			backgroundPresenter = GameGM.instance.backgroundViewPresenter;
			labelPresenter = GameGM.instance.labelViewPresenter;
			dataModel = GameGM.instance.gameDataModel;
		}

		// No live input: a tap on a card answers nothing.
		void AssignViewEvents () {
			labelPresenter.onLabelClickedListener.RemoveAllListeners ();
		}

		void SetupCommonUI () {
			var t_HUD_data = new HUDDataClass ();
			t_HUD_data.hudType = HUDTypeName.Type2;
			t_HUD_data.hudIcon = dataModel.hudIcon;
			t_HUD_data.totalQuestion = dataModel.totalQuestion;
			// The HUD starts at zero; the score then follows the record's cumulative marks as taps
			// replay.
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

			// Clearing these leaves the quick recap drag and the pause button with no handlers
			// during the replay.
			GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners ();
			GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners ();

			GameGM.instance.commonUI.SetupCommonUI (t_HUD_data, t_pauseMenu_data);
		}

		public System.Collections.IEnumerator GameStart (bool startFromStart2 = false) {
			yield return StartCoroutine (base.GameStart ());
			// The Start2 path skips the background music and waits 0.5 s instead of 1 s.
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
			// Cleared first so only this handler runs when the count ends.
			GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners ();
			GameGM.instance.commonUI.on321CountEnd.AddListener (delegate {
				GameGM.instance.StartGameTimer ();
				// From here on, Update starts stepping the replay.
				gameStarted = true;

				dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime ();

				// The first question counts as a new stage.
				StartCoroutine (QuestionSetup (true));
			});
		}
		
		IEnumerator ShowTarget (GameCommonUI.TargetPopUpType type) {
			bool onShowEnd = false;
			// The flag is flipped by the popup's end event; the coroutine waits for it, then for
			// 0.5 s more.
			GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners ();
			GameGM.instance.commonUI.onTargetPopupEnd.AddListener (delegate {
				onShowEnd = true;
			});

			GameGM.instance.commonUI.ShowTargetScorePopup (dataModel.targetScore, type);

			yield return new WaitUntil (() => onShowEnd);
			
			yield return new WaitForSeconds (0.5f);
		}

		/// <summary>
		/// Shows the next recorded question: its cards in their rows and places, with the text
		/// (a discount's price and tag split where the digits end), kind and colour they had, then
		/// their drop.
		/// </summary>
		IEnumerator QuestionSetup (bool stageUpdate = false) {
			int k = questionStartedList.IndexOf (false);
			// Marked before the first yield, so the next frame's ReplayActions does not pick this
			// question again while it is still being set up.
			questionStartedList[k] = true;
			GameQuestionRecord question = record.stageRecords.SelectMany (s => s.questionRecords).ElementAt (k);
			// Reset so PlayInput counts taps for this question only.
			questionTaps = 0;
			List<CardAttrRecord> cards = question.questionDetailRecords.Select (d => d.card_attr).ToList ();
			int perRow = cards.Count <= 4 ? 2 : 3;
			SceneClear ();
			// Up to four cards use two per row and more use three; five cards give (5 + 3 - 1) / 3
			// = 2 rows.
			labelPresenter.CreateRow ((cards.Count + perRow - 1) / perRow, perRow);
			labelPresenter.EnableLayouts ();
			foreach (CardAttrRecord card in cards) {
				// For type 4 the text is split after its leading digits: "120ab" gives length 3,
				// label "120" and tag "ab". Other types keep the whole text and get no tag.
				int price = card.type == 4 ? card.display_value.TakeWhile (char.IsDigit).Count () : card.display_value.Length;
				LabelAttr attr = new LabelAttr (card.display_value.Substring (0, price), card.value, card.type == 4 ? card.display_value.Substring (price) : null);
				attr.typeIndex = card.type;
				attr.posIndex = card.pos_index;
				// The row is position / perRow, so position 4 with three per row lands in row 1;
				// colour index 5 picks genColorPool[2, 1].
				labelPresenter.InitLabel (attr, attr.posIndex / perRow, labelPresenter.genColorPool[card.color_index / 2, card.color_index % 2]);
			}
			labelPresenter.PlayStartAnim ();
			yield return new WaitForSeconds (0.5f);
			// Set only after the drop animation and its 0.5 s wait; ReplayActions passes this flag
			// to ReplayStepDue.
			questionReadyList[k] = true;
		}

		#endregion
	}
}
