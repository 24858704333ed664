/*
 * Replays a recorded memory-card game by driving the views from a stored record instead of live
 * taps. Init takes the record from the record model and builds three per-question lists (start
 * time, started, ready) in stage-then-question order. GameStart runs the intro, the target popup
 * and the countdown, and the countdown's end starts the timer and sets up the first question. From
 * then on, each Update's ReplayActions starts one coroutine per due step: QuestionSetup, PlayInput
 * or ReplayEnd. The flags questionClosing and screenClicked pass state between these coroutines,
 * and Init must finish before GameStart because both use the record and the lists.
 */
using PelraVio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace m006_memorycard
{
	public class GameEngineReplay : GameEngineBase
	{
		private BackgroundViewPresenter backgroundPresenter;

		private CardViewPresenter cardViewPresenter;

		private GameDataModel dataModel;

		/// <summary>
		/// Set true only when the countdown ends in GameStart; until then ReplayActions returns at
		/// once.
		/// </summary>
		private bool gameStarted;

		/// <summary>
		/// Set when the end step is picked, so ReplayEnd is started just once.
		/// </summary>
		private bool finishAllRecord;

		private GameRecord record;

		/// <summary>
		/// The three lists hold one entry per question, in the same order as the flattened question
		/// list, so an index k names the same question in all of them.
		/// </summary>
		private List<float> questionStartTimeList;

		private List<bool> questionStartedList;

		private List<bool> questionReadyList;

		/// <summary>
		/// Index of the next entry in record.inputRecords to play, advanced as each input starts.
		/// </summary>
		private int inputDetailNum;

		/// <summary>
		/// Index into the current input's action_detail whose timestamp decides when that input is
		/// due.
		/// </summary>
		private int inputActionDetailNum;

		private List<Vector2> finalStep = new List<Vector2>();

		/// <summary>
		/// Set by a recorded screen tap and read by QuestionSetup's memorising wait.
		/// </summary>
		private bool screenClicked;

		/// <summary>
		/// True while PlayInput runs a question's closing animations, which holds back every replay
		/// step.
		/// </summary>
		private bool questionClosing;

		private void Start()
		{
			gameStarted = false;
			finishAllRecord = false;
		}

		private new void Update()
		{
			// The base update runs first, then one replay step may start.
			base.Update();
			ReplayActions();
		}

		/// <summary>
		/// Each frame, once the question before has closed as in the game: the next recorded input
		/// once its question shows and its time has come; else the next question at its recorded
		/// start, once the one before it shows; else, with all played, the end. The game recorded
		/// its times on the scaled game clock.
		/// </summary>
		private void ReplayActions()
		{
			if (!gameStarted || finishAllRecord || questionClosing)
			{
				return;
			}
			// Flattened again each frame, stages first and then their questions, matching the
			// order of the three lists.
			List<GameQuestionRecord> questions = record.stageRecords.SelectMany(s => s.questionRecords).ToList();
			// Past the last input this is null, so inputQuestion becomes -1 and the due time
			// passed below is null.
			GameInputRecord input = record.inputRecords.ElementAtOrDefault(inputDetailNum);
			// The value is -1 when no question matches the input's stage and question index.
			int inputQuestion = input == null ? -1 : questions.FindIndex(q => q.stage_index == input.stage_index && q.question_index == input.question_index);
			switch (ReplayStepDue(GameGM.instance.GetScaledGameTime(), inputQuestion, input?.action_detail[inputActionDetailNum].t, questionStartTimeList, questionStartedList, questionReadyList))
			{
				case ReplayStep.Input:
					StartCoroutine(PlayInput(input, questions[inputQuestion], inputQuestion));
					inputDetailNum++;
					break;
				case ReplayStep.Question:
					// QuestionSetup picks the first unstarted question itself.
					StartCoroutine(QuestionSetup());
					break;
				case ReplayStep.End:
					// Set before the coroutine starts, so the next frame returns early.
					finishAllRecord = true;
					StartCoroutine(ReplayEnd());
					break;
			}
		}

		/// <summary>
		/// A recorded input: a tap on the screen closes the shown cards; a tap on a card turns it
		/// over with the feedback the game gave, and a fire card or the question's last card ends
		/// the question.
		/// </summary>
		private IEnumerator PlayInput(GameInputRecord input, GameQuestionRecord question, int k)
		{
			// A fast_start input is the recorded screen tap, which ends the memorising wait in
			// QuestionSetup.
			if (input.action == InputActions.fast_start.ToString())
			{
				screenClicked = true;
				yield break;
			}
			// The card is matched by its position index, as text, against the recorded element.
			CardView cv = cardViewPresenter.listOfCards.Find(card => card.attr.pos_index.ToString() == input.element);
			GameGM.instance.commonUI.PlaySFX(cardViewPresenter.flipSound);
			cv.FlipOpenAnimation();
			// StartCoroutine runs this part before ReplayActions increments inputDetailNum, so the
			// count covers this question's correct inputs up to and including this one. For
			// example, with inputDetailNum 4, inputs 0 to 4 are counted.
			List<GameInputRecord> rightCards = record.inputRecords.Take(inputDetailNum + 1).Where(i => i.stage_index == input.stage_index && i.question_index == input.question_index && i.is_correct == true).ToList();
			if (input.is_correct != true)
			{
				GameGM.instance.flipButtonView.flipInstantly.SetActive(true);
				GameGM.instance.commonUI.AnswerWrong(true);
			}
			else
			{
				// The level is the number of earlier correct taps, capped at 9: the third correct
				// card gives 2.
				GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.correct, Mathf.Clamp(rightCards.Count - 1, 0, 9));
				cv.CorrectAnimation();
				// Correct inputs must carry a cumulative mark, because Value on an empty nullable
				// throws.
				GameGM.instance.commonUI.hud.SetGameScore(input.marks_cumulative.Value);
				if (input.is_combo == true)
				{
					// The combo runs only after this card's correct animation has finished.
					yield return new WaitUntil(() => cv.correctAnimFinished);
					cardViewPresenter.ComboAllCards(cv.attr.type);
					GameGM.instance.commonUI.PlaySFX(cardViewPresenter.groupCorrectSound);
				}
			}
			// The question ends on a wrong tap, or when the correct taps equal the cards whose
			// type is not 0. With 9 cards of which 3 have type 0, it ends on the 6th correct tap.
			if (input.is_correct != true || rightCards.Count == question.questionDetailRecords.Count(card => card.card_attr.type != 0))
			{
				bool isCorrect = input.is_correct == true;
				questionClosing = true;
				// The HUD counts from one: question index 0 shows 1.
				GameGM.instance.commonUI.hud.UpdateCurrentQuestion(k + 1);
				yield return new WaitForSeconds(isCorrect ? 0f : 0.25f);
				cardViewPresenter.OpenAllCards();
				yield return new WaitForSeconds(0.5f);
				GameGM.instance.commonUI.PlaySFX(isCorrect ? cardViewPresenter.leafSound : cardViewPresenter.fireSound);
				yield return StartCoroutine(isCorrect ? cardViewPresenter.LeafAllCards() : cardViewPresenter.BurnAllCards());
				yield return new WaitForSeconds(0.5f);
				cardViewPresenter.ResetLabel();
				questionClosing = false;
			}
		}

		/// <summary>
		/// At the recorded end of the game: the game timer stops, the recorded score, the end state.
		/// </summary>
		private IEnumerator ReplayEnd()
		{
			// This waits on the unscaled clock against end_time, while the other steps use the
			// scaled clock.
			yield return new WaitUntil(() => GameGM.instance.GetUnscaledGameTime() >= record.end_time);
			GameGM.instance.StopGameTimer();
			GameGM.instance.commonUI.hud.SetGameScore(record.marks.Value);
			backgroundPresenter.PlayEndAnim();
			yield return new WaitForSeconds(1f);
			cardViewPresenter.ResetLabel();
			GameGM.instance.commonUI.CallGameEndStatePopup(record.active ? GameCommonUI.GameEndState.complete : GameCommonUI.GameEndState.idleOvertime);
		}

		public new IEnumerator Init(List<GameObject> background)
		{
			yield return StartCoroutine(base.Init());
			SetupShortCut();
			backgroundPresenter.Init();
			cardViewPresenter.Init();
			// The background is set up only when none is current.
			if (!((bool)backgroundPresenter.GetCurrentBackground()))
			{
				backgroundPresenter.SetupBackground(background);
			}
			// When the model has no record, the field keeps its earlier value, and the loop below
			// needs it to be non-null.
			if (GameGM.instance.gameRecordModel.record != null)
			{
				record = GameGM.instance.gameRecordModel.record;
			}
			questionStartTimeList = new List<float>();
			questionStartedList = new List<bool>();
			questionReadyList = new List<bool>();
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
			AssignViewEvents();
			SetupCommonUI();
			// Raised last, once the lists, listeners and HUD are ready.
			if (this.onEngineReady != null)
			{
				this.onEngineReady.Invoke();
			}
		}

		private void SetupShortCut()
		{
			// Presenters are cached here because Init uses them straight after.
			backgroundPresenter = GameGM.instance.backgroundViewPresenter;
			cardViewPresenter = GameGM.instance.cardViewPresenter;
			dataModel = GameGM.instance.gameDataModel;
		}

		// No live input: a tap on a card or on the screen answers nothing.
		private void AssignViewEvents()
		{
			cardViewPresenter.onCardClickedListener.RemoveAllListeners();
			GameGM.instance.flipButtonView.onScreenClickedListener.RemoveAllListeners();
		}

		private void SetupCommonUI()
		{
			HUDDataClass hUDDataClass = new HUDDataClass();
			hUDDataClass.hudType = HUDTypeName.Type2;
			hUDDataClass.hudIcon = dataModel.hudIcon;
			hUDDataClass.totalQuestion = dataModel.totalQuestion;
			// The HUD starts at question 0 and score 0; PlayInput and ReplayEnd update it.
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
			GameGM.instance.commonUI.onQuickRecapDrag.RemoveAllListeners();
			GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
			GameGM.instance.commonUI.SetupCommonUI(hUDDataClass, pauseMenuDataClass);
		}

		public new IEnumerator GameStart(bool startFromStart2 = false)
		{
			yield return StartCoroutine(base.GameStart());
			// A second start plays a different animation, with a shorter wait and no music change.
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
			// Listeners are cleared so only this handler runs when the countdown ends.
			GameGM.instance.commonUI.on321CountEnd.RemoveAllListeners();
			GameGM.instance.commonUI.on321CountEnd.AddListener(delegate
			{
				GameGM.instance.StartGameTimer();
				gameStarted = true;
				// The start moment is stored on the unscaled clock.
				dataModel.gameStartTime = GameGM.instance.GetUnscaledGameTime();
				StartCoroutine(QuestionSetup(true));
			});
		}

		private IEnumerator ShowTarget(GameCommonUI.TargetPopUpType type)
		{
			// The captured local lets the wait below end when the popup reports its end.
			bool targetGot2 = false;
			GameGM.instance.commonUI.onTargetPopupEnd.RemoveAllListeners();
			GameGM.instance.commonUI.onTargetPopupEnd.AddListener(delegate
			{
				targetGot2 = true;
			});
			GameGM.instance.commonUI.ShowTargetScorePopup(dataModel.targetScore, type);
			yield return new WaitUntil(() => targetGot2);
			yield return new WaitForSeconds(0.5f);
		}

		/// <summary>
		/// Shows the next recorded question: its cards in their places, in rows as square as their
		/// number allows, shown open until the recorded tap on the screen or the memorising time
		/// has passed, then turned over.
		/// </summary>
		private IEnumerator QuestionSetup(bool stageUpdate = false)
		{
			// This needs a question still unstarted, because IndexOf gives -1 when none is left.
			int k = questionStartedList.IndexOf(false);
			// The question is marked before the first yield, so later frames already see it as
			// started.
			questionStartedList[k] = true;
			GameQuestionRecord question = record.stageRecords.SelectMany(s => s.questionRecords).ElementAt(k);
			yield return StartCoroutine(base.QuestionSetup());
			int cardNum = question.questionDetailRecords.Count;
			// rowNum becomes the largest divisor of cardNum not above its square root. For 12
			// cards, sqrt gives 3, which divides 12, so there are 3 rows of 4. For 10 cards, 3
			// fails and 2 gives 2 rows of 5. Zero cards would make this 0 and the modulo throw.
			int rowNum = (int)Mathf.Sqrt(cardNum);
			while (cardNum % rowNum != 0)
			{
				rowNum--;
			}
			cardViewPresenter.LayoutSetup(rowNum);
			foreach (GameQuestionDetailRecord card in question.questionDetailRecords)
			{
				// A card's row is its position divided by cards per row: with 12 cards in 3 rows,
				// position 9 is row 2.
				cardViewPresenter.CreateCard(card.card_attr, card.card_attr.pos_index / (cardNum / rowNum));
			}
			// The flag is reset so an earlier tap cannot skip this question's memorising time.
			screenClicked = false;
			GameGM.instance.flipButtonView.CreateButton();
			GameGM.instance.flipButtonView.flipInstantly.SetActive(true);
			cardViewPresenter.InitOpenAllCards();
			yield return new WaitForSeconds(0.2f);
			questionReadyList[k] = true;
			// The deadline is set on the scaled clock: now plus waitTime.
			float timer = GameGM.instance.GetScaledGameTime() + dataModel.waitTime;
			yield return new WaitUntil(() => screenClicked || timer <= GameGM.instance.GetScaledGameTime());
			cardViewPresenter.CloseAllCards();
			yield return new WaitForSeconds(0.2f);
			GameGM.instance.flipButtonView.flipInstantly.SetActive(false);
		}
	}
}
