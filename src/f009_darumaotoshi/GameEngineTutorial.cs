/*
 * Runs a scripted, step-by-step tutorial on top of the shared game views. Init wires the
 * presenters, detector events and HUD, TutorialStart settles chapter progress and picks a forced
 * goal or the finish window, and TutorialStepSetup plays the hints for the current pair of
 * tutGoalNum and tutStepNum. Each step ends either on the continue button, which calls NextStep,
 * or by enabling game input, so a swipe or tap reaches AnswerCheck, whose correct answer advances
 * through QuestionEnd. inputEnableList is the shared gate checked by every input handler.
 * tutDataModel.tutorialProgress holds one entry per chapter, where -1 means not opened. Pause,
 * progress, finish, skip and leave windows are chained coroutines that each end by turning common
 * UI input back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using PelraVio;

namespace f009_darumaotoshi
{
	public class GameEngineTutorial : GameTutEngineBase
	{
		/// <summary>
		/// Shortcuts to GameGM's shared model, presenters and views, assigned in SetupShortCut
		/// during Init; every other method reads them, so nothing here works before Init has run.
		/// </summary>
		private TutorialDataModel tutDataModel;
		private SharedGameViewPresenter sharedPresenter;
		private BackgroundViewPresenter backgroundPresenter;
		private PictureViewPresenter picturePresenter;
		private BoardViewPresenter boardPresenter;
		private DarumaViewPresenter darumaPresenter;
		private PlatformViewPresenter platformPresenter;
		private DetectorView detector;
		private GameCommonUI.CommonUI ui;

		private RectTransform uiCanvasRect;

		/// <summary>
		/// Remembers whether the current step opened game input, so _ResumeTutorial can restore
		/// that state after a pause that switched every group off.
		/// </summary>
		private bool stepNeedGameInput;
		private bool isTouching;
		private bool isDragging;

		/// <summary>
		/// Input groups currently allowed. EnableInput adds each group at most once, DisableInput
		/// removes it, and CheckInputEnabled reads it for touches, answers and window buttons. It
		/// is created in Init.
		/// </summary>
		List<InputGroupType> inputEnableList;
		/// <summary>
		/// Holds the detector's EventTrigger; toggling its enabled flag switches the game group on
		/// and off at the component level.
		/// </summary>
		EventTrigger[] eventTriggerArray;
		/// <summary>
		/// Per-goal flags cleared by TutVarReset; bombAnimFinish is set false when a bomb board is
		/// answered and true when the board presenter reports its bomb animation finished.
		/// </summary>
		private bool darumaSpawned;
		private bool afterDarumaFinish;
		private bool bombAnimFinish;

		/// <summary>
		/// boardIndex points at the board being answered in boardPresenter.totalBoardList;
		/// QuestionEnd moves it forward by one per answered board, and TutVarReset returns it to 0.
		/// </summary>
		private BoardView currentPlatformBoard;
		private int boardIndex = 0;

		private MainQuestionMode mainQMode;

		/// <summary>
		/// Scripted board definitions and picture hint pairs for the current goal, filled by
		/// TutorialGameObjecSetup1 or 2 and replaced with fresh lists at each goal start.
		/// </summary>
		private List<BoardAttr> totalBoardAttrList;
		private List<PictureSets> picHintSets;

		/// <summary>
		/// Number of bomb boards hit in this goal; PicChangeQuestion uses it as the index into
		/// picHintSets.
		/// </summary>
		int switchCount = 0;

		/// <summary>
		/// Board-spawning coroutine that is running, kept so ClearAllTutorialObjects can stop it
		/// before every board has been created.
		/// </summary>
		IEnumerator genQuestionIE;


        public GameEngineTutorial()
        {
		}


		#region MCT functions

		/// <summary>
		/// Adds the group at most once, then turns on its view side: HUD interactability for hud,
		/// the detector's EventTrigger for game. commonUI gets only the list entry and no view
		/// change.
		/// </summary>
		private void EnableInput(InputGroupType theType)
		{
			if (!inputEnableList.Contains(theType))
			{
				inputEnableList.Add(theType);
			}

			if (theType == InputGroupType.hud)
			{
				HUDViewInputUpdate(true);
			}
			else if (theType == InputGroupType.game)
			{
				InputControlArrayEnable(true);
			}
		}


		/// <summary>
		/// Remove on a missing entry leaves the list as it is, so disabling a group twice is
		/// allowed; the view side is still switched off on each call.
		/// </summary>
		private void DisableInput(InputGroupType theType)
		{
			inputEnableList.Remove(theType);

			if (theType == InputGroupType.hud)
			{
				HUDViewInputUpdate(false);
			}
			else if (theType == InputGroupType.game)
			{
				InputControlArrayEnable(false);
			}
		}


		private void HUDViewInputUpdate(bool canInput)
		{
			GameGM.instance.commonUI.hud.SetInteractable(canInput);
		}


		private bool CheckInputEnabled(InputGroupType theType)
		{
			if (inputEnableList.Contains(theType))
			{
				return true;
			}

			return false;
		}
		

		/// <summary>
		/// Builds a one-element array holding the detector's EventTrigger; it needs detector, so it
		/// must run after SetupShortCut.
		/// </summary>
		private void SetupInputControlArray()
		{
			eventTriggerArray = new EventTrigger[1];

			for (int i = 0; i < 1; i++)
			{
				eventTriggerArray[i] = detector.GetComponent<EventTrigger>();
			}
		}


		/// <summary>
		/// Sets enabled on every trigger in the array; needs SetupInputControlArray to have run
		/// first.
		/// </summary>
		private void InputControlArrayEnable(bool enable)
		{
			for (int i = 0; i < eventTriggerArray.Length; i++)
			{
				eventTriggerArray[i].enabled = enable;
			}
		}
		

		#endregion


		#region Monobehaviours


		protected override void Start()
		{
			base.Start();
		}


		protected override void Update()
		{
			base.Update();
		}


		/// <summary>
		/// Clears the listeners of all five engine events when this object is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			onEngineReady.RemoveAllListeners();
			onEngineRestart.RemoveAllListeners();
			onEngineExit.RemoveAllListeners();
			onTutorialProgressUpdate.RemoveAllListeners();
			onEngineSwitch.RemoveAllListeners();
		}


		#endregion




		#region Initialization


		/// <summary>
		/// The order of these steps matters. The base Init comes first, then the shortcuts, then
		/// the presenter Init calls that read those shortcuts, with the board presenter given
		/// sharedPresenter.colorData. Next come the input list, event wiring, common UI and trigger
		/// array. Last, the scene is cleared and variables reset before onEngineReady fires.
		/// </summary>
		public IEnumerator Init(List<GameObject> background)
		{
			yield return StartCoroutine(Init());

			SetupShortCut();

			sharedPresenter.Init();
			picturePresenter.Init(tutDataModel.totalPossibleDirection, 4);
			boardPresenter.Init(sharedPresenter.colorData);
            detector.Init();
			platformPresenter.Init();
			backgroundPresenter.Init();
            
			// The background is installed only when the presenter has none yet, so a repeated Init
			// keeps the one already present.
			if (!backgroundPresenter.GetCurrentBackground())
			{
				backgroundPresenter.SetupBackground(background);
			}

			inputEnableList = new List<InputGroupType>();

			// -1 for goal and step marks that no goal is running; DetermineProgress or a window
			// button sets a real goal later.
			tutGoalNum = -1;
			tutStepNum = -1;
			goalsCount = 0;

			AssignViewEvents();
			SetupCommonUI();
            SetupInputControlArray();

			SceneClear();

			TutVarReset();

			onEngineReady?.Invoke();
		}


		private void SetupShortCut()
		{
			tutDataModel = GameGM.instance.tutorialDataModel;
			sharedPresenter = GameGM.instance.sharedViewPresenter;
			picturePresenter = (PictureViewPresenter)GameGM.instance.pictureViewPresenter;
			boardPresenter = GameGM.instance.boardViewPresenter;
			backgroundPresenter = GameGM.instance.backgroundViewPresenter;
			platformPresenter = GameGM.instance.platformViewPresenter;
			darumaPresenter = GameGM.instance.darumaViewPresenter;
            detector = GameGM.instance.detectorView;
			ui = GameGM.instance.commonUI;
			uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
		}


		/// <summary>
		/// Each event is cleared before its handler is added, so repeated Init calls leave exactly
		/// one listener per handler.
		/// </summary>
		private void AssignViewEvents()
		{
			detector.onDetectorDown.RemoveAllListeners();
			detector.onDetectorDown.AddListener(StartTouch);

			detector.onDetectorUp.RemoveAllListeners();
			detector.onDetectorUp.AddListener(EndTouch);

			detector.onDetectorDrag.RemoveAllListeners();
			detector.onDetectorDrag.AddListener(Dragging);

			boardPresenter.onAfterBombFinish.RemoveAllListeners();
			boardPresenter.onAfterBombFinish.AddListener(AfterBombFinish);

			picturePresenter.onChangePicQuestion.RemoveAllListeners();
			picturePresenter.onChangePicQuestion.AddListener(PicChangeQuestion);
		}


		/// <summary>
		/// The pause and skip buttons both lead to PauseTutorial with different window types.
		/// NextStep is handed to the common UI setup as its step callback.
		/// </summary>
		private void SetupCommonUI()
		{
			HUDDataClass hudData = new HUDDataClass();

			hudData.hudType = HUDTypeName.TutType0;

			GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
			GameGM.instance.commonUI.onPauseBtnClick.AddListener(() => PauseTutorial(GameCommonUI.TutorialWindowType.progressWindow));

			GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
			GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(() => PauseTutorial(GameCommonUI.TutorialWindowType.skipWindow));

			GameGM.instance.commonUI.SetupTutorialCommonUI(hudData, NextStep);
		}


		/// <summary>
		/// Called from Init and at every goal start. Fresh lists mean hint pairs and boards from an
		/// earlier goal never carry over. combo restarts at 0, so the first correct answer plays
		/// the plain correct animation.
		/// </summary>
		private void TutVarReset()
        {
			picHintSets = new List<PictureSets>();
            totalBoardAttrList = new List<BoardAttr>();
            switchCount = 0;
            darumaSpawned = false;
			afterDarumaFinish = false;
			bombAnimFinish = false;
			boardIndex = 0;
			tutDataModel.combo = 0;
            currentPlatformBoard = null;
		}


		// Called after got progress from server.
		public void SetTutorialProgress(int[] totalList)
		{
			// With a negative server level the local list is only padded with -1 (not opened)
			// until it is as long as totalList; a longer local list is left untouched.
			if (GameGM.instance.serverLevel < 0)  // Local data.
            {
				if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
				{
					GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
				}

				// For example, totalList of length 3 and local [2] give difference 2, so the list
				// becomes [2, -1, -1].
				int difference = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
				for (int i = 0; i < difference; i++)
				{
					GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
				}
			}
			else
            {
				if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
				{
					GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
				}

				int difference = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                if (difference < 0)  // Rare situation: Server data has less series count than local, reset all.
				{
					GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
					// After the reset the difference equals totalList.Length, so the padding loop
					// below rebuilds the list as all -1.
					difference = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
				}
                else if (difference == 0)  // Almost always the situation. Local series count is equal to server.
                {
					for (int i = 0; i < totalList.Length; i++)  // Check one by one.
                    {
                        // An entry above its chapter's total is reset to 0, e.g. local 5 against
                        // total 3 becomes 0; equal or lower values stay as they are.
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
							// Local progress exceeds the total.
							GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
						}
					}
				}
                else  // Local series count is less than server.
                {
					// Only the existing local entries are compared; totalList is longer here, so
					// indexes stay in range and the extra server chapters are appended as -1
					// below.
					for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)  // Check one by one.
					{
						if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
						{
							// Local progress exceeds the total.
							GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
						}
					}
				}
				

				for (int i = 0; i < difference; i++)
				{
					GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
				}
			}
		}


        /// <summary>
        /// True when chapter 0 has never been opened. With a positive server level it is also true
        /// when any later chapter whose unlock level tutLevelList[i] has been reached is still -1.
        /// A null or empty list gives false. E.g. serverLevel 5, tutLevelList [0, 3], progress [4,
        /// -1] returns true through chapter 1.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1)
                {
					return true;
                }
                else if (GameGM.instance.serverLevel > 0)
                {
					for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
					{
						if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i] && GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
						{
							return true;
						}
					}
				}
			}

			return false;
		}


		/// <summary>
		/// First picks tutGoalNum for a forced run: 0 if chapter 0 is not opened, then overwritten
		/// by the highest unlocked later chapter still at -1, because the loop keeps the last
		/// match. It then sums goalsCount over unlocked chapters, sets availableTutBigChapter to
		/// the last unlocked index and opens those chapters from -1 to 0. Listeners are notified
		/// only if something changed.
		/// </summary>
		private void DetermineProgress(bool wasForcedToTutorial)
		{
			bool changed = false;  // Progress has been changed.

			if(wasForcedToTutorial && tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)  // Forced to tutorial must be the part has not ever been played/progress list is correct.
            {
				if (tutDataModel.tutorialProgress[0] == -1)
				{
					tutGoalNum = 0;
				}

				if (GameGM.instance.serverLevel > 0)
				{
					for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
					{
						if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i] && tutDataModel.tutorialProgress[i] == -1)
						{
							tutGoalNum = i;
						}
					}
				}
			}

			if(tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
			{
				goalsCount = 0;

				if(GameGM.instance.serverLevel > 0)
                {
					// E.g. serverLevel 4, tutLevelList [0, 3, 6], totalList [1, 1, 2]: chapters 0
					// and 1 qualify, goalsCount becomes 2 and availableTutBigChapter becomes 1.
					for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
					{
						if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
						{
							goalsCount += tutDataModel.totalList[i];
							availableTutBigChapter = i;

							if (tutDataModel.tutorialProgress[i] == -1)
							{
								tutDataModel.tutorialProgress[i] = 0;
								changed = true;
							}
						}
					}

					Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize<List<int>>(tutDataModel.tutorialProgress));
					Debug.Log("Goals count = " + goalsCount);
				}
				else
				{
					// Without a positive server level, only chapter 0 can count. It counts even if
					// already opened, and is marked opened only while still -1.
					for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
					{
						// With serverLevel 0 and tutLevelList[0] at 0, chapter 0 still qualifies;
						// a negative server level counts it only if tutLevelList[0] is no higher.
						if(i == 0 && GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
						{
							goalsCount += tutDataModel.totalList[i];
							availableTutBigChapter = i;

							if (tutDataModel.tutorialProgress[i] == -1)
							{
								tutDataModel.tutorialProgress[i] = 0;
								changed = true;
							}
						}
					}
				}
			}

			if (changed)
			{
				onTutorialProgressUpdate?.Invoke(tutDataModel.tutorialProgress);
			}
		}


		/// <summary>
		/// Progress is settled after the base GameStart coroutine and the background intro. A
		/// forced run then starts the chosen goal directly, and any other run shows the finish
		/// window with the chapter list.
		/// </summary>
		public IEnumerator TutorialStart(bool isForcedToTutorial)
		{
			yield return StartCoroutine(GameStart());

			ui.PlayBGM(backgroundPresenter.bgm);
			backgroundPresenter.PlayStartAnim();
			backgroundPresenter.PlayBoxGroupUpAnim();
			DetermineProgress(isForcedToTutorial);

			if (isForcedToTutorial)
            {
				ForcedTutorial();
            }
			else 
            {
				StartCoroutine(SetupFinishWindow());
            }
		}


		private void ForcedTutorial()
        {
			TutorialGoalStart();
		}


		// Called from tutorial window buttons.
		private void TutorialGoalStartFromWindow(int goalNum)
		{
			if (CheckInputEnabled(InputGroupType.commonUI))
            {
				DisableInput(InputGroupType.commonUI);
				ui.TutorialGoalStartFromWindow();

				SceneClear();
				TutorialGoalStart(goal: goalNum);
			}
		}


		/// <summary>
		/// Stops any running step or finish-animation coroutine before resetting, so an old step
		/// cannot keep placing hints over the new goal. A null goal keeps the tutGoalNum chosen by
		/// DetermineProgress. Game input starts off and the HUD starts on.
		/// </summary>
		private void TutorialGoalStart(int? goal = null)
		{
			ui.hud.PlayHUDAnim("in");

			if (tutStepIEumerator != null)
			{
				StopCoroutine(tutStepIEumerator);
			}
			if(tutFinishTickIEnumerator != null)
            {
				StopCoroutine(tutFinishTickIEnumerator);
			}

			if (goal != null)
			{
				tutGoalNum = (int)goal;
			}
			tutStepNum = 0;
			TutVarReset();

			// An out-of-range goal index only logs an error here, and the HUD title is left
			// unchanged.
			if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
			{
				ui.hud.SetupHUDTutGoalText(tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty));
			}
			else
			{
				Debug.LogError("Incorrect \"tutGoalNum\" !!!");
			}
			TextSetup();
			tutStepIEumerator = TutorialStepSetup();
			StartCoroutine(tutStepIEumerator);
			TimeScaleControl(1.0f);
			AllowGameInput(false);
			EnableInput(InputGroupType.hud);

			if (goal == null)  // Only allowed to enter from main platform.
            {
				EnableInput(InputGroupType.commonUI);
			}
		}


		/// <summary>
		/// One coroutine runs per step, restarted by NextStep after tutStepNum changes; it waits
		/// for end of frame first and then shows that step's hints. A step ends in one of two ways.
		/// It can enable the continue button, which calls NextStep on click. It can instead enable
		/// game input, where a correct answer calls NextStep through QuestionEnd.
		/// </summary>
		public IEnumerator TutorialStepSetup()
		{
			yield return new WaitForEndOfFrame();
			// Goal 0 runs steps 0 to 11: intro, board spawn, picture 0 with a left swipe (step 3),
			// picture 1 with a right swipe (step 6), both pictures again, a tap on the front board
			// (step 10), then the finish animation.
			if (tutGoalNum == 0)
			{
				switch (tutStepNum)
				{
					case 0:

						// Dialog text setup.
						EnableInput(InputGroupType.commonUI);
						ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);

                        break;

					case 1:
						// Spawns the scripted boards one every 0.25 s; e.g. 8 boards take about 2
						// s, which fits inside the 3 s wait before continue appears.
						TutorialGameObjecSetup1();

						yield return new WaitForSeconds(3f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 2:
						picturePresenter.OpenSinglePictureAnim(0);
						yield return new WaitForSeconds(0.5f);

						// Pictures.
						RectTransform hintRect = null;
						// Picture hints are placed 3.7 world units below the picture's position
						// and combined with the first board into one mask built from two positions
						// and sizes.
						Vector2 targetPos = picturePresenter.pictureViewList[0].transform.position;
						targetPos.y -= 3.7f;

						// Left board.
						Vector2 boardPos = boardPresenter.totalBoardList[0].transform.position;
						Vector2 targetSize = new Vector2(500, 700);
						Vector2 boardSize = new Vector2(630, 260);
						hintRect = ui.CreateTextureMask(
										Camera.main,
										new Vector2[] { targetPos, boardPos },
										new Vector2[] { targetSize, boardSize },
										ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 3:

						// Step 3 waits for a left swipe; CheckTutValidInput accepts left at this
						// step of goal 0, and a tap or right swipe fails the correctAction match,
						// so they do nothing.
						ClearShownTutorialHints();

						RectTransform hintLeftArrow = (RectTransform)Instantiate(tutDataModel.tutorialHintsPrefabArray[0], ui.tutorHintsParent);
						AddTutorialHintsToList(hintLeftArrow);

						AllowGameInput(true);

                        break;

					case 4:

						// Reached after the left answer, once QuestionEnd has moved boardIndex to
						// 1 and called NextStep.
						ClearShownTutorialHints();

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 5:
						picturePresenter.OpenSinglePictureAnim(1);
						yield return new WaitForSeconds(0.5f);

						// Pictures.
						hintRect = null;
						targetPos = picturePresenter.pictureViewList[1].transform.position;
						targetPos.y -= 3.7f;

						// Left board.
						boardPos = boardPresenter.totalBoardList[0].transform.position;
						targetSize = new Vector2(500, 700);
						boardSize = new Vector2(630, 260);
						hintRect = ui.CreateTextureMask(
										Camera.main,
										new Vector2[] { targetPos, boardPos },
										new Vector2[] { targetSize, boardSize },
										ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 6:

						ClearShownTutorialHints();

						RectTransform hintRightArrow = (RectTransform)Instantiate(tutDataModel.tutorialHintsPrefabArray[1], ui.tutorHintsParent);
						AddTutorialHintsToList(hintRightArrow);

						AllowGameInput(true);

						break;

					case 7:
                        ClearShownTutorialHints();

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					// Steps 8 and 9 repeat the picture and board masks with no interaction, first
					// for picture 0 and then for picture 1.
					case 8:
						// Pictures.
						hintRect = null;
						targetPos = picturePresenter.pictureViewList[0].transform.position;
						targetPos.y -= 3.7f;

						// Left board.
						boardPos = boardPresenter.totalBoardList[0].transform.position;
						targetSize = new Vector2(500, 700);
						boardSize = new Vector2(630, 260);
						hintRect = ui.CreateTextureMask(
										Camera.main,
										new Vector2[] { targetPos, boardPos },
										new Vector2[] { targetSize, boardSize },
										ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 9:

						ClearShownTutorialHints();

						yield return new WaitForSeconds(0.5f);

						// Pictures.
						hintRect = null;
						targetPos = picturePresenter.pictureViewList[1].transform.position;
						targetPos.y -= 3.7f;

						// Left board.
						boardPos = boardPresenter.totalBoardList[0].transform.position;
						targetSize = new Vector2(500, 700);
						boardSize = new Vector2(630, 260);
						hintRect = ui.CreateTextureMask(
										Camera.main,
										new Vector2[] { targetPos, boardPos },
										new Vector2[] { targetSize, boardSize },
										ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 10:

						ClearShownTutorialHints();

						// Show mask & hand.
						targetPos = boardPresenter.totalBoardList[0].transform.position;
						RectTransform hintRect3 = ui.CreateClickHand(
													Camera.main,
													targetPos,
													null,
													ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect3);

						AllowGameInput(true);
						break;

					case 11:

						ClearShownTutorialHints();

						yield return new WaitForSeconds(0.5f);
						// Stored in tutFinishTickIEnumerator so a goal restart can stop the finish
						// animation partway through.
						tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
						yield return StartCoroutine(tutFinishTickIEnumerator);

						ui.TutorialContinueBtnActive(true);
						break;
				}
			}
			else if (tutGoalNum == 1)
			{
                // Goal 1 runs steps 0 to 12, and its board 0 is a bomb. Step 2 triggers the bomb
                // through AnswerCheck with triggeredByBomb set, which bypasses the input gate. The
                // later left, right and click answers land on boards 1 to 3.
                switch (tutStepNum)
                {
                    case 0:

						// Dialog text setup.
						EnableInput(InputGroupType.commonUI);
                        ui.TutorialDialogActive(true);
						ui.TutorialContinueBtnActive(false);
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);

						break;

                    case 1:

						TutorialGameObjecSetup2();
						yield return new WaitForSeconds(2.5f);
						picturePresenter.OpenAllPicturesAnim();
						yield return new WaitForSeconds(0.5f);

						// Highlights the board at boardIndex, which is still 0 (the bomb) at this
						// step.
						Vector2 currentQPos = boardPresenter.totalBoardList[boardIndex].transform.position;
						RectTransform hintRect = ui.CreateBlinkingBorder(
										Camera.main,
										currentQPos,
										new Vector2(800, 380),
										ui.tutorHintsParent,
										Vector2.one);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 2:
						ClearShownTutorialHints();
						// A bomb answer does not advance the step by itself, because
						// QuestionEnd(true) skips NextStep, so this step ends with the continue
						// button after its waits.
						AnswerCheck(CorrectAction.none, true);

						yield return new WaitForSeconds(2f);

						// Pictures.
						hintRect = null;
						currentQPos = picturePresenter.pictureViewList[0].transform.position;
						currentQPos.y -= 3.8f;
						hintRect = ui.CreateBlinkingBorder(
										Camera.main,
										currentQPos,
										new Vector2(600, 750),
										ui.tutorHintsParent,
										Vector2.one);
						AddTutorialHintsToList(hintRect);

						currentQPos = picturePresenter.pictureViewList[1].transform.position;
						currentQPos.y -= 3.8f;
						hintRect = ui.CreateBlinkingBorder(
										Camera.main,
										currentQPos,
										new Vector2(600, 750),
										ui.tutorHintsParent,
										Vector2.one);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 3:
						ClearShownTutorialHints();
						hintRect = null;
						Vector2 targetPos = picturePresenter.pictureViewList[0].transform.position;
						targetPos.y -= 3.7f;

						// Left board.
						Vector2 boardPos = boardPresenter.totalBoardList[0].transform.position;
						Vector2 targetSize = new Vector2(500, 700);
						Vector2 boardSize = new Vector2(630, 260);
						hintRect = ui.CreateTextureMask(
										Camera.main,
										new Vector2[] { targetPos, boardPos },
										new Vector2[] { targetSize, boardSize },
										ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

                    case 4:
                        ClearShownTutorialHints();

						RectTransform hintLeftArrow = (RectTransform)Instantiate(tutDataModel.tutorialHintsPrefabArray[0], ui.tutorHintsParent);
						AddTutorialHintsToList(hintLeftArrow);

						AllowGameInput(true);

						break;

					case 5:

						ClearShownTutorialHints();
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);

						break;

					case 6:
						// Pictures.
						hintRect = null;
						targetPos = picturePresenter.pictureViewList[1].transform.position;
						targetPos.y -= 3.7f;

						// Left board.
						boardPos = boardPresenter.totalBoardList[0].transform.position;
						targetSize = new Vector2(500, 700);
						boardSize = new Vector2(630, 260);
						hintRect = ui.CreateTextureMask(
										Camera.main,
										new Vector2[] { targetPos, boardPos },
										new Vector2[] { targetSize, boardSize },
										ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 7:

						ClearShownTutorialHints();

						// Step 7 waits for a right swipe, answered on board 2.
						hintRect = (RectTransform)Instantiate(tutDataModel.tutorialHintsPrefabArray[1], ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect);

						AllowGameInput(true);

						break;

					case 8:

						ClearShownTutorialHints();
						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);

						break;

					case 9:
						// True board.
						hintRect = null;
						boardSize = new Vector2(630, 260);
						targetPos = boardPresenter.totalBoardList[0].transform.position;
						hintRect = ui.CreateTextureMask(
										Camera.main,
										new Vector2[] { targetPos },
										new Vector2[] { boardSize },
										ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect);

						yield return new WaitForSeconds(1f);
						ui.TutorialContinueBtnActive(true);
						break;

					case 10:

						ClearShownTutorialHints();

						yield return new WaitForSeconds(0.5f);

                        hintRect = null;

                        // Masks the first board and both pictures together in one mask.
                        Vector2 boardPos1 = boardPresenter.totalBoardList[0].transform.position;
                        Vector2 boardSize1 = new Vector2(630, 260);
                        Vector2 picPos1 = picturePresenter.pictureViewList[0].transform.position;
                        picPos1.y -= 3.7f;
                        Vector2 targetSize2 = new Vector2(500, 700);

                        Vector2 picPos2 = picturePresenter.pictureViewList[1].transform.position;
                        picPos2.y -= 3.7f;
                        Vector2 targetSize3 = new Vector2(500, 700);
                        hintRect = ui.CreateTextureMask(
                                        Camera.main,
                                        new Vector2[] { boardPos1, picPos1, picPos2 },
                                        new Vector2[] { boardSize1, targetSize2, targetSize3 },
                                        ui.tutorHintsParent);
                        AddTutorialHintsToList(hintRect);

                        yield return new WaitForSeconds(1f);
                        ui.TutorialContinueBtnActive(true);
						break;

					case 11:

						ClearShownTutorialHints();

						// Show mask & hand.
						targetPos = boardPresenter.totalBoardList[0].transform.position;
						// Step 11 waits for a tap, checked against board 3, whose correctAction is
						// click.
						RectTransform hintRect3 = ui.CreateClickHand(
													Camera.main,
													targetPos,
													null,
													ui.tutorHintsParent);
						AddTutorialHintsToList(hintRect3);

						AllowGameInput(true);
						break;

					case 12:

						ClearShownTutorialHints();

						yield return new WaitForSeconds(0.5f);
						tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
						yield return StartCoroutine(tutFinishTickIEnumerator);

						ui.TutorialContinueBtnActive(true);
						break;

				}
		   }
		}


        /// <summary>
        /// Moves goals 0 and 1 one step forward and restarts TutorialStepSetup. On the last step
        /// (11 for goal 0, 12 for goal 1) it hides the dialog and records the goal through
        /// FinishTutPart instead. Any other goal number does nothing. Called from the continue
        /// button and from QuestionEnd after a correct answer.
        /// </summary>
        public void NextStep()
        {
			switch (tutGoalNum)
			{
				case 0:
					if (tutStepNum == 11)
					{
						ui.TutorialDialogActive(false);
						FinishTutPart(0);
					}
					else
					{
						ui.TutorialContinueBtnActive(false);
						tutStepNum++;
						TextSetup();

						tutStepIEumerator = TutorialStepSetup();
						StartCoroutine(tutStepIEumerator);
					}
					break;

				case 1:
					if (tutStepNum == 12)
					{
						ui.TutorialDialogActive(false);
						FinishTutPart(1);
					}
					else
					{
						ui.TutorialContinueBtnActive(false);
						tutStepNum++;
						TextSetup();

						tutStepIEumerator = TutorialStepSetup();
						StartCoroutine(tutStepIEumerator);
					}
					break;
			}
		}


		private void TextSetup()
        {
			// Shows hint text tutStepNum of the goal with a counter of the form (step + 1) /
			// number of hints, e.g. step 0 of 12 hints shows 1 / 12.
			ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
		}


		private void AllowGameInput(bool allow)
        {
			if (allow)
			{
				EnableInput(InputGroupType.game);
			}
			else
			{
				DisableInput(InputGroupType.game);
			}
			stepNeedGameInput = allow;
		}


		private void AddTutorialHintsToList(RectTransform theObject)
        {
			ui.shownTutorHintList.Add(theObject);
		}


		/// <summary>
		/// Destroys tracked hints from back to front so RemoveAt never shifts entries not yet
		/// visited. It then destroys every remaining child of the hints parent, which also removes
		/// hints never added to the list.
		/// </summary>
		private void ClearShownTutorialHints()
        {
			for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
				GameObject temp = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);

				Destroy(temp);
            }

			int childs = ui.tutorHintsParent.transform.childCount;
			for (int i = childs - 1; i >= 0; i--)
			{
				Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
			}
		}


		private void ClearAllTutorialObjects()
        {
			// Stops a spawn in progress before clearing boards, so no board appears after the
			// clear.
			if(genQuestionIE != null)
            {
				StopCoroutine(genQuestionIE);
            }

			boardPresenter.ClearAllBoards();
			picturePresenter.ResetPictures();
        }


		/// <summary>
		/// Only toggles activity; hints stay in the list so a resume can show them again.
		/// </summary>
		private void ShowShownTutorialHints(bool isShow)
        {
			for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
			{
				ui.shownTutorHintList[i].gameObject.SetActive(isShow);
			}
		}


		private void ShowAllTutorialObjects(bool isShow)
        {

		}


		/// <summary>
		/// Opens, from -1 to 0, every chapter before the current goal number, then shows the
		/// progress window in finished mode; the progress count itself is raised inside
		/// GoalStateSetup when that window is built.
		/// </summary>
		private void FinishTutPart(int part)
        {
			for (int i = 0; i < tutGoalNum; i++)
            {
                if (tutDataModel.tutorialProgress[i] < 0)
                {
					tutDataModel.tutorialProgress[i] = 0;
				}
            }

			StartCoroutine(SetupProgressWindow(part, finished: true));
		}

		
		/// <summary>
		/// Freezes the tutorial by switching off all three input groups, setting time scale to 0,
		/// sliding the HUD out and hiding the dialog and hints. It then builds the matching window.
		/// The window transitions below wait with WaitForSecondsRealtime, which still advances
		/// while the time scale is 0.
		/// </summary>
		private void PauseTutorial(GameCommonUI.TutorialWindowType _type)
		{
			Debug.Log("PauseTutorial: " + _type.ToString());
			DisableInput(InputGroupType.game);
			DisableInput(InputGroupType.commonUI);
			DisableInput(InputGroupType.hud);
			TimeScaleControl(0.0f);

			ui.hud.PlayHUDAnim("out");
			ui.TutorialDialogActive(false);
			ShowShownTutorialHints(false);
			ShowAllTutorialObjects(false);

			switch (_type)
            {
				case GameCommonUI.TutorialWindowType.progressWindow:
					StartCoroutine(SetupProgressWindow(tutGoalNum, finished: false));
					break;
				case GameCommonUI.TutorialWindowType.skipWindow:
					StartCoroutine(SetupSkipWindow());
					break;
			}
        }


		// Called from "Resume" button from progress window/skip window.
		private void ResumeTutorial()
        {
			StartCoroutine(_ResumeTutorial());
		}


		/// <summary>
		/// Waits for the common UI to report its window-out animation through
		/// onActiveTutorWindowOut. It then restores the HUD, dialog, hints and time scale. Game
		/// input comes back only if the paused step had enabled it.
		/// </summary>
		private IEnumerator _ResumeTutorial()
        {
			DisableInput(InputGroupType.commonUI);

			bool finishAnim = false;
			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(delegate
			{
				finishAnim = true;
			});

			ui.ResumeTutorial();

			yield return new WaitUntil(() => finishAnim == true);

			ui.hud.PlayHUDAnim("in");

			ui.TutorialDialogActive(true);
			ShowShownTutorialHints(true);
			ShowAllTutorialObjects(true);

			TimeScaleControl(1.0f);

			EnableInput(InputGroupType.commonUI);

			if (stepNeedGameInput)
			{
				EnableInput(InputGroupType.game);
			}

			EnableInput(InputGroupType.hud);
		}


		/// <summary>
		/// GoalStateSetup runs while the window data is filled and may raise tutorialProgress, so
		/// the count computed after it already includes a goal just finished.
		/// </summary>
		private IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
		{
			if (playHUDAnim)
			{
				ui.hud.PlayHUDAnim("out");
			}

			DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
			data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;

			int count = 0;
			// Sums progress over opened chapters up to availableTutBigChapter, skipping 0 and -1;
			// e.g. progress [1, 0] with goalsCount 2 shows 1 / 2.
			for (int i = 0; i < availableTutBigChapter + 1; i++)
			{
				if(tutDataModel.tutorialProgress[i] >= 1)
				{
					count += tutDataModel.tutorialProgress[i];
				}
			}

			data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + count + " / " + goalsCount + "</color></size>";
			data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

			ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
			ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

			// In finished mode, if the last available chapter still has goals left, the window
			// offers leave or the next goal (currentPart + 1); otherwise it shows one continue
			// button leading to the finish window. When paused it offers leave (through the leave
			// confirmation) or resume.
			if (finished)
			{
				if(tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
					data.leftAction = ExitEngine;
					data.leftString = "離開";
					data.rightAction = () =>
					{
						ui.CloseActiveWindow();
						TutorialGoalStartFromWindow(currentPart + 1);
					};
					data.rightString = "下一項教學";
				}
                else
                {
					data.rightAction = ProgressWindowToFinishWindow;
					data.rightString = "按此繼續";
				}
			}
			else
            {
				data.leftAction = SwitchWindowToLeaveWindow;
				data.leftString = "離開";
				data.rightAction = () =>
				{
					ResumeTutorial();
				};
				data.rightString = "繼續教學";
			}

			yield return StartCoroutine(ui.SetupProgressWindow(data));

			// Common UI input is turned back on only after the window's setup coroutine ends.
			EnableInput(InputGroupType.commonUI);
		}


		private IEnumerator SetupFinishWindow()
		{
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = tutDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            data.place = ui.tutorWindowList[1].layoutGroupParent;
            data.bigChapterCount = availableTutBigChapter + 1;

			// allFinish turns true only when the loop reaches the last available chapter without
			// meeting one below its total; e.g. totalList [1, 1] and progress [1, 0] break at
			// chapter 1 and keep false.
			bool allFinish = false;
			for (int i = 0; i < availableTutBigChapter + 1; i++)
			{
				if (tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i])
				{
					// If any chapter is not fully finished, then all fully finished will be false.
					break;
				}
				else
                {
					// Only while searching to last chapter all finished, then all fully finished will be true.
					if(i == availableTutBigChapter)
                    {
						allFinish = true;
					}
				}
			}

			if (allFinish)
            {
				data.progressTxt = "此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
			}
			else
			{
				data.progressTxt = "此遊戲的互動教學尚未完成。\n你可點選「教學」或「重溫」以進行該教學部份";
			}

			ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
			ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

			data.leftAction = ExitEngine;
			data.leftString = "離開";
			data.rightAction = LeaveTutToGameFromFinishWindow;
			data.rightString = "開始遊戲";

			yield return StartCoroutine(ui.FinishWindowSetup(data));

			EnableInput(InputGroupType.commonUI);
		}


		private IEnumerator SetupSkipWindow()
		{
			// Waits for end of frame, then hands the leave-to-game and resume callbacks to
			// SkipWindowSetting and shows the skip window.
			yield return new WaitForEndOfFrame();

			TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

			yield return StartCoroutine(ui.SetupSkipTutWindow(data));

			EnableInput(InputGroupType.commonUI);
		}


		private IEnumerator SetupLeaveWindow()
		{
			yield return new WaitForEndOfFrame();

			// Confirming exits the engine; cancelling goes back to the paused progress window for
			// the current goal.
			TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, () =>
			{
				SwitchWindowToProgressWindow(tutGoalNum, finished: false);
			});

			yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

			EnableInput(InputGroupType.commonUI);
		}


		/// <summary>
		/// Returns one state per goal across all available chapters, goalsCount entries in total.
		/// For each flat index i it finds the chapter (bigChapterIndex) and real_index, the flat
		/// index of that chapter's first goal. i - real_index is then compared with that chapter's
		/// progress. E.g. totalList [1, 1], progress [1, 0] and no current part: i 0 is finished (1
		/// &gt; 0), and i 1 is notFinished (0 == 0).
		/// </summary>
		private GameCommonUI.TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
		{
			GameCommonUI.TutorialGoalStateType[] returned = new GameCommonUI.TutorialGoalStateType[goalsCount];

            int bigChapterIndex = 0;
			bool changed = false;
            for (int i = 0; i < goalsCount; i++)
            {
				// Finds the chapter holding flat goal i by subtracting chapter sizes, e.g.
				// totalList [2, 3] and i 3: 3 ≥ 2 leaves 1, and 1 < 3 stops at chapter 1.
				int goalIndexInsideChapter = i;
				for (int j = 0; j < availableTutBigChapter + 1; j++)
                {
					if(goalIndexInsideChapter >= tutDataModel.totalList[j])
                    {
						goalIndexInsideChapter -= tutDataModel.totalList[j];
					}
                    else
                    {
						bigChapterIndex = j;
						break;
                    }
				}

				// Calculate real index in the whole progress list.
				int real_index = 0;
                if (_currentPart != null && i == _currentPart)
                {
					// In order to set the final goal as played/not finish (play done part but not finish the game).
					for (int j = 0; j < bigChapterIndex; j++)
					{
						real_index += tutDataModel.totalList[j];
					}
				}
				else
				{
					for (int j = 0; j < bigChapterIndex; j++)
					{
						real_index += tutDataModel.totalList[j];
					}
				}

				// Finished mode applies when the current part is the goal just completed and its
				// chapter progress is below its position plus one. The progress is raised once and
				// the goal is marked waitForFinishAnim. E.g. part 0 with progress 0: 0 < 1, so
				// progress becomes 1. changed then keeps later goals in this call from showing
				// notFinished.
				if (setupForFinishedTutorial)
                {
					if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapterIndex] < ((int)_currentPart + 1) - real_index)
					{
						// The finished part will be not played/finished when opened the tutorial, but The progress of it have to be increased.
						tutDataModel.tutorialProgress[bigChapterIndex]++;
						returned[i] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
						changed = true;
					}
					else if (tutDataModel.tutorialProgress[bigChapterIndex] > i - real_index)
					{
						returned[i] = GameCommonUI.TutorialGoalStateType.finished;
					}
					else if (tutDataModel.tutorialProgress[bigChapterIndex] == i - real_index && !changed)
					{
						returned[i] = GameCommonUI.TutorialGoalStateType.notFinished;
					}
					else
					{
						returned[i] = GameCommonUI.TutorialGoalStateType.notOpened;
					}
				}
                else
                {
					// Paused mode tests progress below the position itself; e.g. pausing at part 1
					// of a chapter starting at flat index 0 with progress 0 raises it to 1 and
					// marks part 1 waitForFinishAnim.
					if(_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapterIndex] < (int)_currentPart - real_index)
                    {
						// The finished part will be not played/finished when opened the tutorial, but The progress of it have to be increased.
						tutDataModel.tutorialProgress[bigChapterIndex]++;
						returned[i] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
						changed = true;
					}
					else if (tutDataModel.tutorialProgress[bigChapterIndex] > i - real_index)
					{
						returned[i] = GameCommonUI.TutorialGoalStateType.finished;
					}
					else if (tutDataModel.tutorialProgress[bigChapterIndex] == i - real_index)
					{
						returned[i] = GameCommonUI.TutorialGoalStateType.notFinished;
					}
					else
					{
						returned[i] = GameCommonUI.TutorialGoalStateType.notOpened;
					}
				}
			}

			// Listeners hear about the new progress once, after every state has been built.
			if (changed)
			{
				onTutorialProgressUpdate?.Invoke(tutDataModel.tutorialProgress);
			}

			return returned;
		}


		private void ProgressWindowToFinishWindow()
		{
			StartCoroutine(_ProgressWindowToFinishWindow());
		}


		private IEnumerator _ProgressWindowToFinishWindow()
		{
			DisableInput(InputGroupType.commonUI);
			ui.ProgressWindowToFinishWindow();
			// Waits 0.8 s of real time for the window switch, which still advances with the time
			// scale at 0, before building the finish window.
			yield return new WaitForSecondsRealtime(0.8f);

			StartCoroutine(SetupFinishWindow());
		}


		private void SwitchWindowToLeaveWindow()
		{
			StartCoroutine(_SwitchWindowToLeaveWindow());
		}


		private IEnumerator _SwitchWindowToLeaveWindow()
		{
			DisableInput(InputGroupType.commonUI);
			ui.SwitchWindowToLeaveWindow();
			yield return new WaitForSecondsRealtime(0.8f);

			StartCoroutine(SetupLeaveWindow());
		}


		private void SwitchWindowToProgressWindow(int currentPart, bool finished)
		{
			StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
		}


		private IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished)
		{
			DisableInput(InputGroupType.commonUI);
			// The HUD already played its out animation when the tutorial paused, so the rebuilt
			// progress window is told not to play it again.
			ui.SwitchWindowToProgressWindow();
			yield return new WaitForSecondsRealtime(0.8f);
			StartCoroutine(SetupProgressWindow(currentPart, finished, playHUDAnim: false));
		}


		// Called from "Leave" buttons.
		private void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
		}


		private IEnumerator _ExitEngine()
		{
			// The exit event fires 0.5 s of real time after the UI exit call.
			ui.TutorialExitEngine();

			yield return new WaitForSecondsRealtime(0.5f);

			onEngineExit?.Invoke();
		}


		// Called from finish window.
		private void LeaveTutToGameFromFinishWindow()
        {
			StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }


		/// <summary>
		/// Waits for the finish window's out animation, then plays the background restart and
		/// box-down animations and waits 0.5 s of real time. Next it shows the restart popup and
		/// waits for its end. Finally it clears the scene, stops this engine's coroutines and
		/// restores time scale before telling listeners to switch to the game.
		/// </summary>
		private IEnumerator _LeaveTutToGameFromFinishWindow()
		{
			bool finishAnim = false;
			bool afterRestartPopupShown = false;
			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(delegate
			{
				finishAnim = true;
			});

			ui.StartGameFromFinishWindow();
			yield return new WaitUntil(() => finishAnim == true);


			backgroundPresenter.PlayRestartAnim();
			backgroundPresenter.PlayBoxGroupDownAnim();

			yield return new WaitForSecondsRealtime(0.5f);
			GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
			GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate
			{
				afterRestartPopupShown = true;
			});
			GameGM.instance.commonUI.ShowRestartPopup();

			yield return new WaitUntil(() => afterRestartPopupShown == true);

			GameReset();
			TimeScaleControl(1.0f);

			onEngineSwitch?.Invoke();
		}


		// Called from skip popup.
		private void LeaveTutToGameFromSkipPopUp()
        {
			StartCoroutine(_LeaveTutToGameFromSkipPopUp());
		}


		/// <summary>
		/// Same sequence as the finish-window path, started from the skip popup instead.
		/// </summary>
		private IEnumerator _LeaveTutToGameFromSkipPopUp()
		{
			bool finishAnim = false;
			bool afterRestartPopupShown = false;
			ui.onActiveTutorWindowOut.RemoveAllListeners();
			ui.onActiveTutorWindowOut.AddListener(delegate
			{
				finishAnim = true;
			});

			ui.StartGameFromSkipPopUp();
			yield return new WaitUntil(() => finishAnim == true);


			backgroundPresenter.PlayRestartAnim();
			backgroundPresenter.PlayBoxGroupDownAnim();

			yield return new WaitForSecondsRealtime(0.5f);
			GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
			GameGM.instance.commonUI.onRestartPopupEnd.AddListener(delegate
			{
				afterRestartPopupShown = true;
			});
			GameGM.instance.commonUI.ShowRestartPopup();

			yield return new WaitUntil(() => afterRestartPopupShown == true);

			GameReset();
			TimeScaleControl(1.0f);

			onEngineSwitch?.Invoke();
		}


		/// <summary>
		/// StopAllCoroutines ends any step, spawn or window coroutine still running on this engine,
		/// after the scene is cleared.
		/// </summary>
		private void GameReset()
		{
			Debug.Log("Reset Game");
			// Clear up previous objects data.
			SceneClear();

			StopAllCoroutines();
		}


		/// <summary>
		/// Stops board spawning, clears boards and pictures, removes the daruma and destroys all
		/// hint objects.
		/// </summary>
		private void SceneClear()
		{
			ClearAllTutorialObjects();
			darumaPresenter.ClearDaruma();
			ClearShownTutorialHints();
		}


		#endregion


		#region Game functions


		#region Control.

		/// <summary>
		/// A touch start reaches the detector only while game input is on.
		/// </summary>
		private void StartTouch(PointerEventData data)
		{
			if (CheckInputEnabled(InputGroupType.game))
            {
                detector.StartTouching(data);
            }
        }


		/// <summary>
		/// Converts the drag start and current pointer to world space. Once the horizontal distance
		/// reaches validDragDistance it answers right or left by direction. It then ends the touch
		/// with triggeredByFunction true, so the release does not also count as a click. E.g. start
		/// x 0 and end x -1.5 with validDragDistance 1 answer left.
		/// </summary>
		private void Dragging(PointerEventData data, Vector3 startPos)
		{
			if (CheckInputEnabled(InputGroupType.game))
			{
				Vector3 start = Camera.main.ScreenToWorldPoint(startPos);
				Vector3 end = Camera.main.ScreenToWorldPoint(data.position);

				if (Mathf.Abs(start.x - end.x) >= tutDataModel.validDragDistance)
				{
					if (end.x > start.x)
					{
						AnswerCheck(CorrectAction.right);
					}
					else
					{
						AnswerCheck(CorrectAction.left);
					}
					EndTouch(data, true);
				}
			}
		}


		private void EndTouch(PointerEventData data, bool triggeredByFunction)
		{
			if (CheckInputEnabled(InputGroupType.game))
			{
				// A plain release that no drag has already answered counts as a click answer.
				if (!triggeredByFunction)
				{
					AnswerCheck(CorrectAction.click);
				}

				detector.EndTouching();
			}
		}


		#endregion


		#region Game mechanics.


		/// <summary>
		/// Player answers need game input; the bomb path from step 2 of goal 1 passes
		/// triggeredByBomb so it runs while game input is off.
		/// </summary>
		private void AnswerCheck(CorrectAction action, bool triggeredByBomb = false)
		{
			if(!triggeredByBomb)
            {
				if (CheckInputEnabled(InputGroupType.game))
				{
					StartCoroutine(_AnswerCheck(action));
				}
			}
            else
            {
				StartCoroutine(_AnswerCheck(action));
			}
		}


		/// <summary>
		/// After the base CheckAnswer coroutine, the board at boardIndex decides the result. A
		/// normal board needs a matching correctAction and CheckTutValidInput for the current step;
		/// anything else is ignored with no feedback, and input stays on. A bomb board plays its
		/// animation, changes the pictures and moves on without advancing the step.
		/// </summary>
		private IEnumerator _AnswerCheck(CorrectAction action)
		{
			yield return StartCoroutine(CheckAnswer());
			BoardView currentBoard = boardPresenter.totalBoardList[boardIndex];

			if(!currentBoard.attr.isBomb)
            {
				if (currentBoard.attr.correctAction == action)
                {
					if(CheckTutValidInput(action))
                    {
						// combo starts at 0 for each goal, so the first correct answer plays the
						// plain animation and later ones the combo animation; in goal 1 the bomb
						// has already raised combo to 1.
						if (tutDataModel.combo > 0)
						{
							currentBoard.PlayComboAnim(action);
						}
						else
						{
							currentBoard.PlayCorrectAnim(action);
						}

						// next question.
						DisableInput(InputGroupType.game);
						// The next board's position and the combo count go to the UI's
						// correct-answer feedback.
						ui.AnswerCorrect(boardPresenter.totalBoardList[boardIndex + 1].transform.position, Vector3.one, tutDataModel.combo, true);
						StartCoroutine(QuestionEnd());
					}
				}
			}
            else
            {
				bombAnimFinish = false;

                // switchCount is raised before ChangePictures, so any PicChangeQuestion call after
                // this reads the next pair, e.g. pair 1 after the first bomb.
                switchCount++;

				GameGM.instance.commonUI.PlaySFX(GameCommonUI.CommonGameSoundType.boom);
				currentBoard.PlayBombAnim();
				picturePresenter.ChangePictures();
				StartCoroutine(QuestionEnd(true));
			}
		}


		/// <summary>
		/// Waits one frame, then moves to the next board, raises combo and removes that board's
		/// shade; only non-bomb answers call NextStep.
		/// </summary>
		private IEnumerator QuestionEnd(bool isBomb = false)
        {
			yield return null;
			boardIndex++;
			tutDataModel.combo++;

			boardPresenter.totalBoardList[boardIndex].RemoveShade();

			// Flow of tutorial.
			if (!isBomb)
			{
				NextStep();
			}
		}


		/// <summary>
		/// Accepts a gesture only at the step that asks for it: left at goal 0 step 3 or goal 1
		/// step 4, right at step 6 or 7, click at step 10 or 11. Every other combination returns
		/// false.
		/// </summary>
		private bool CheckTutValidInput(CorrectAction action)
		{
			switch (action)
			{
				case CorrectAction.left:
					if (tutGoalNum == 0 && tutStepNum == 3
						|| tutGoalNum == 1 && tutStepNum == 4)
					{
						return true;
					}
					break;

				case CorrectAction.right:
					if (tutGoalNum == 0 && tutStepNum == 6
						|| tutGoalNum == 1 && tutStepNum == 7)
					{
						return true;
					}
					break;

				case CorrectAction.click:
					if (tutGoalNum == 0 && tutStepNum == 10
						|| tutGoalNum == 1 && tutStepNum == 11)
					{
						return true;
					}
					break;
			}

			return false;
		}


		/// <summary>
		/// Left picture first, right second; PicChangeQuestion indexes pics by the picture view's
		/// list position, so this order lines up with the views.
		/// </summary>
		public void AddPictureAttrSet(PictureAttr leftAttr, PictureAttr rightAttr)
		{
			PictureSets set = new PictureSets();
			set.pics.Add(leftAttr);
			set.pics.Add(rightAttr);
			picHintSets.Add(set);
		}


		/// <summary>
		/// Creates boardsNeed boards from totalBoardAttrList starting at startIndex, 0.25 s apart
		/// when there is more than one, otherwise one frame apart; when starting from 0, only the
		/// first board has its shade removed.
		/// </summary>
		IEnumerator InstantiateQuestions(int startIndex, int boardsNeed)
		{
			for (int i = 0; i < boardsNeed; i++)
			{
				boardPresenter.CreateBoard(totalBoardAttrList[i + startIndex]);
				if (startIndex == 0)
				{
					if (i == 0)
					{
						boardPresenter.totalBoardList[i].RemoveShade();
					}
				}

				if (boardsNeed > 1)
				{
					yield return new WaitForSeconds(0.25f);
				}
				else
				{
					yield return null;
				}

			}
		}


		/// <summary>
		/// Finds which picture view changed and redraws it from the pair at switchCount, using the
		/// same index for the view and for the attribute in the pair.
		/// </summary>
		private void PicChangeQuestion(PictureView pic)
		{
			int index = picturePresenter.pictureViewList.IndexOf(pic);
			picturePresenter.SetupSinglePicture(index, picHintSets[switchCount].pics[index], sharedPresenter.colorData.boardColors);
		}


		private void AfterBombFinish()
		{
			bombAnimFinish = true;
		}


		#endregion


		#region Others.


		/// <summary>
		/// Goal 0 script: one picture pair, then boards 0 to 3 answered left, right, click and
		/// none. Random filler boards with no valid answer follow, up to maxShowingBoards.
		/// </summary>
		private void TutorialGameObjecSetup1()
		{

			mainQMode = MainQuestionMode.color;

			PictureAttr leftPicAttr = new PictureAttr();
			PictureAttr rightPicAttr = new PictureAttr();

			// Left which is true.
			leftPicAttr.shapeType = ShapeType.board;
			leftPicAttr.colorId = 2;
			leftPicAttr.direction = ArrowDirection.none;

			// Right which is false.
			rightPicAttr.shapeType = ShapeType.rhombus;
			rightPicAttr.colorId = 1;
			rightPicAttr.direction = ArrowDirection.none;

			AddPictureAttrSet(leftPicAttr, rightPicAttr);

			BoardAttr boardData = new BoardAttr();
			boardData.boardColorId = 2;
			boardData.rhombusColorId = 0;
			boardData.direction = ArrowDirection.up;
			boardData.boardId = 0;
			boardData.correctAction = CorrectAction.left;
			totalBoardAttrList.Add(boardData);

			boardData = new BoardAttr();
			boardData.boardColorId = 0;
			boardData.rhombusColorId = 1;
			boardData.direction = ArrowDirection.down;
			boardData.boardId = 1;
			boardData.correctAction = CorrectAction.right;
			totalBoardAttrList.Add(boardData);

			boardData = new BoardAttr();
			boardData.boardColorId = 1;
			boardData.rhombusColorId = 2;
			boardData.direction = ArrowDirection.right;
			boardData.boardId = 2;
			boardData.correctAction = CorrectAction.click;
			totalBoardAttrList.Add(boardData);

			boardData = new BoardAttr();
			boardData.boardColorId = 2;
			boardData.rhombusColorId = 1;
			boardData.direction = ArrowDirection.left;
			boardData.boardId = 3;
			boardData.correctAction = CorrectAction.none;
			totalBoardAttrList.Add(boardData);

			// Starts at 4 because four boards are scripted above; if maxShowingBoards is 4 or
			// less, no filler is added. Integer Random.Range excludes its upper bound, so color
			// ids are 0 to 2 and direction indexes run up to count - 1.
			for (int i = 4; i < tutDataModel.maxShowingBoards; i++)
			{
				boardData = new BoardAttr();
				boardData.boardColorId = Random.Range(0, 3);
				boardData.rhombusColorId = Random.Range(0, 3);
				boardData.direction = (ArrowDirection)Random.Range(0, tutDataModel.totalPossibleDirection.Count);
				boardData.boardId = i;
				boardData.correctAction = CorrectAction.none;
				totalBoardAttrList.Add(boardData);
			}

			// Pictures show pair 0 at once, while board spawning runs as a coroutine kept in
			// genQuestionIE.
			picturePresenter.SetupPictures(picHintSets[0].pics, sharedPresenter.colorData.boardColors);
			genQuestionIE = InstantiateQuestions(0, tutDataModel.maxShowingBoards);
			StartCoroutine(genQuestionIE);
		}


		/// <summary>
		/// Goal 1 script: two picture pairs, the second used after the bomb. Board 0 is a bomb,
		/// boards 1 to 3 answer left, right and click, and random filler follows as in goal 0.
		/// </summary>
		private void TutorialGameObjecSetup2()
		{

			mainQMode = MainQuestionMode.color;

			PictureAttr leftPicAttr = new PictureAttr();
			PictureAttr rightPicAttr = new PictureAttr();

			// Left which is true.
			leftPicAttr.shapeType = ShapeType.board;
			leftPicAttr.colorId = 0;
			leftPicAttr.direction = ArrowDirection.none;

			// Right which is false.
			rightPicAttr.shapeType = ShapeType.rhombus;
			rightPicAttr.colorId = 2; ;
			rightPicAttr.direction = ArrowDirection.none;

			AddPictureAttrSet(leftPicAttr, rightPicAttr);

			leftPicAttr = new PictureAttr();
			rightPicAttr = new PictureAttr();

			// Left which is true.
			leftPicAttr.shapeType = ShapeType.arrow;
			leftPicAttr.colorId = -1;
			leftPicAttr.direction = ArrowDirection.up;

			// Right which is false.
			rightPicAttr.shapeType = ShapeType.arrow;
			rightPicAttr.colorId = -1;
			rightPicAttr.direction = ArrowDirection.down;

			AddPictureAttrSet(leftPicAttr, rightPicAttr);

			BoardAttr boardData = new BoardAttr();
			boardData.boardColorId = -1;
			boardData.rhombusColorId = -1;
			boardData.direction = ArrowDirection.none;
			boardData.boardId = 0;
			boardData.isBomb = true;
			boardData.correctAction = CorrectAction.none;
			totalBoardAttrList.Add(boardData);

			boardData = new BoardAttr();
			boardData.boardColorId = 0;
			boardData.rhombusColorId = 2;
			boardData.direction = ArrowDirection.up;
			boardData.boardId = 1;
			boardData.correctAction = CorrectAction.left;
			totalBoardAttrList.Add(boardData);

			boardData = new BoardAttr();
			boardData.boardColorId = 1;
			boardData.rhombusColorId = 2;
			boardData.direction = ArrowDirection.down;
			boardData.boardId = 2;
			boardData.correctAction = CorrectAction.right;
			totalBoardAttrList.Add(boardData);

			boardData = new BoardAttr();
			boardData.boardColorId = 2;
			boardData.rhombusColorId = 0;
			boardData.direction = ArrowDirection.right;
			boardData.boardId = 3;
			boardData.correctAction = CorrectAction.click;
			totalBoardAttrList.Add(boardData);

			for (int i = 4; i < tutDataModel.maxShowingBoards; i++)
			{
				boardData = new BoardAttr();
				boardData.boardColorId = Random.Range(0, 3);
				boardData.rhombusColorId = Random.Range(0, 3);
				boardData.direction = (ArrowDirection)Random.Range(0, tutDataModel.totalPossibleDirection.Count);
				boardData.boardId = i;
				boardData.correctAction = CorrectAction.none;
				totalBoardAttrList.Add(boardData);
			}

			picturePresenter.SetupPictures(picHintSets[0].pics, sharedPresenter.colorData.boardColors);
			genQuestionIE = InstantiateQuestions(0, tutDataModel.maxShowingBoards);
			StartCoroutine(genQuestionIE);
		}


		#endregion


		#endregion


	}
}
