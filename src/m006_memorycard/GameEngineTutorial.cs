/*
 * Runs the scripted tutorial for the memory-card game. Init pulls shared presenters from
 * GameGM.instance, hooks card, flip-button, pause and skip events, and resets goal and step state.
 * TutorialStart then either plays goal 0's steps or opens the finish window. Each step is a
 * TutorialStepSetup coroutine keyed by tutGoalNum and tutStepNum, and NextStep, Clicked or
 * ClickedScreen advances the step and starts it again. A list of enabled input groups gates game,
 * HUD and common-UI input across pause, resume and window changes. Per-chapter progress on the
 * tutorial data model is reconciled, opened by server level and reported through
 * onTutorialProgressUpdate. Init must finish before TutorialStart, because it creates the input
 * list and the presenter references the later methods use.
 */
using GameCommonUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PelraVio;

namespace m006_memorycard
{
    public class GameEngineTutorial : GameTutEngineBase
    {
        private TutorialDataModel tutDataModel;

        private CardViewPresenter cardViewPresenter;
        private FlipButtonView flipButtonView;
        private BackgroundViewPresenter backgroundPresenter;

        private CommonUI ui;

        private RectTransform uiCanvasRect;

        /// <summary>
        /// Records whether the current step wants card or screen input, so _ResumeTutorial can turn
        /// the game group back on after a pause only when the step needs it.
        /// </summary>
        private bool stepNeedGameInput;
        /// <summary>
        /// Holds the input groups that are currently enabled. EnableInput checks before adding, so
        /// each group appears at most once. The list is created in Init, so no input method may run
        /// before Init.
        /// </summary>
        private List<InputGroupType> inputEnableList;

        /// <summary>
        /// Adds the group if it is missing, then applies it to the UI. The hud group makes the HUD
        /// interactable, and the commonUI group lets the common UI blocker catch raycasts. For the
        /// game group, the list entry is the only effect this method has.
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
            if (theType == InputGroupType.commonUI)
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Mirrors EnableInput. Remove leaves the list unchanged when the group is absent, so
        /// disabling a group twice has no further effect on the list. The UI side effect for hud or
        /// commonUI is still applied every time.
        /// </summary>
        private void DisableInput(InputGroupType theType)
        {
            inputEnableList.Remove(theType);

            if (theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(false);
            }
            if (theType == InputGroupType.commonUI)
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
        }

        private void HUDViewInputUpdate(bool canInput)
        {
            GameGM.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// Reports whether the group is in the enabled list. TutorialGoalStartFromWindow uses it to
        /// ignore window goal clicks while common-UI input is off.
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
            {
                return true;
            }

            return false;
        }
        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }
        
        /// <summary>
        /// Clears every listener on the engine's events when the component is destroyed, so
        /// handlers attached by other objects are no longer reachable through this instance.
        /// </summary>
        void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }

        /// <summary>
        /// Awaits the base Init first. SetupShortCut must run before backgroundPresenter.Init and
        /// cardViewPresenter.Init, because those fields stay null until it fills them. The order
        /// continues: background, card UI, input list, goal and step counters, view events, common
        /// UI. onEngineReady is raised last, once everything is wired.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            #region Basic Setup
            yield return StartCoroutine(Init());
            //Setup Scene Input
            SetupShortCut();

            //Setup Background
            backgroundPresenter.Init();

            //Setup Card UI
            cardViewPresenter.Init();
            #endregion

            //Setup Tut Background
            if (!(backgroundPresenter.GetCurrentBackground()))
            {
                // The passed background is applied only when the presenter has none, so calling
                // Init again keeps any background that is already showing.
                backgroundPresenter.SetupBackground(background);
            }

            //Setup Scene State
            inputEnableList = new List<InputGroupType>();
            // Goal and step start at -1, meaning no goal is active. DetermineProgress or a goal
            // chosen from a window replaces the goal value before any step runs. goalsCount is
            // rebuilt in DetermineProgress.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            //Assign Event Listener
            AssignViewEvents();

            //Setup Common UI
            SetupCommonUI();

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        /// <summary>
        /// Caches the presenters and common UI from the GameGM singleton, so the rest of the class
        /// can reach them directly. uiCanvasRect is the RectTransform on the root of the hint
        /// parent's hierarchy.
        /// </summary>
        private void SetupShortCut()
        {
            tutDataModel = GameGM.instance.tutorialDataModel;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            cardViewPresenter = GameGM.instance.cardViewPresenter;
            flipButtonView = GameGM.instance.flipButtonView;
            ui = GameGM.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Clears listeners before adding them, so a repeated Init leaves one Clicked and one
        /// ClickedScreen handler instead of duplicates.
        /// </summary>
        private void AssignViewEvents()
        {
            cardViewPresenter.onCardClickedListener.RemoveAllListeners();
            cardViewPresenter.onCardClickedListener.AddListener(Clicked);
            flipButtonView.onScreenClickedListener.RemoveAllListeners();
            flipButtonView.onScreenClickedListener.AddListener(ClickedScreen);
        }

        /// <summary>
        /// The pause button opens the progress window and the skip button opens the skip window;
        /// both go through PauseTutorial. NextStep is handed to SetupTutorialCommonUI as its
        /// callback, alongside a HUD of type TutType0.
        /// </summary>
        private void SetupCommonUI()
        {
            var hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.TutType0;

            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.progressWindow);
            });
            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.skipWindow);
            });

            GameGM.instance.commonUI.SetupTutorialCommonUI(hudData, NextStep);
        }
        #region Tutorial Part
        /// <summary>
        /// Brings the stored per-chapter progress list into line with totalList, the goal count per
        /// chapter, and adds -1 for chapters not yet opened. With a negative server level the list
        /// is only padded. Otherwise a longer stored list is rebuilt from scratch, and an equal or
        /// shorter one has each overlapping entry that exceeds its total reset to 0 before padding.
        /// Example: totalList {9,3}, stored {12}, level 2 gives a count of 1; 12 &gt; 9 resets
        /// entry 0 to 0, and padding gives {0,-1}.
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            //*** Checking serverLevel ***********
            if (GameGM.instance.serverLevel < 0)
            {
                //Make a new instance if there is none
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                // With a negative server level and a stored list longer than totalList, this count
                // is negative, the loop does nothing and the list keeps its length.
                int progressListCount = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < progressListCount; i++)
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

                int progressListCount = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                if (progressListCount < 0) //On Server has more element than new List
                {
                    //Reset List To 0
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    // After the reset the list is empty, so the count becomes totalList.Length and
                    // the final loop fills every chapter with -1.
                    progressListCount = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (progressListCount == 0) //Same Count, Normaly Update.
                {
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                else //Client has more element than Server, Update Front
                {
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                for (int i = 0; i < progressListCount; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }

        /// <summary>
        /// Returns true when chapter 0 is unopened (-1). It also returns true when, with server
        /// level above 0, a later chapter whose tutLevelList requirement is met is still -1.
        /// Example: level 3, levels {0,2,5}, progress {4,-1,-1} returns true at i = 1. A null or
        /// empty list returns false.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1)
                {
                    return true;
                }

                if (GameGM.instance.serverLevel > 0)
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
        /// Chooses the goal to force and counts the goals the player can reach. When forced,
        /// tutGoalNum becomes 0 if chapter 0 is unopened. Any later qualifying chapter overwrites
        /// it, so the highest one wins; if none qualifies, the value from Init stays. Every chapter
        /// the level unlocks adds its total to goalsCount and is opened from -1 to 0. Example:
        /// level 3, levels {0,2,5}, totals {9,4,6} gives goalsCount 13 and availableTutBigChapter
        /// 1.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            bool needUpdateServerProgress = false;

            if (wasForcedToTutorial && tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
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

            //Count the total goals
            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                goalsCount = 0;
                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            // Set on every qualifying index, so it ends as the highest unlocked
                            // chapter index even if tutLevelList is not in ascending order.
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;//Open the Available Tut
                                needUpdateServerProgress = true;
                            }
                        }
                    }
                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                else
                {
                    // With a non-positive server level, only chapter 0 can open. Its goals are
                    // counted whether or not it was already opened.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        // If the level is below tutLevelList[0], nothing is counted: goalsCount
                        // stays 0 and availableTutBigChapter keeps its earlier value.
                        if (i == 0 && GameGM.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            //Count the total goals
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;//Open the Available Tut
                                needUpdateServerProgress = true;
                            }
                        }
                    }
                }
            }

            // The update is raised only when at least one chapter moved from -1 to 0 in this call.
            if (needUpdateServerProgress && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }
        }

        /// <summary>
        /// Awaits the base GameStart, then starts music and the background start animation.
        /// DetermineProgress must run before the branch, because both paths read tutGoalNum,
        /// goalsCount and availableTutBigChapter.
        /// </summary>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            yield return StartCoroutine(GameStart());
            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayStartAnim();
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

        /// <summary>
        /// Passes no goal, so TutorialGoalStart keeps the tutGoalNum chosen by DetermineProgress
        /// and enables common-UI input itself.
        /// </summary>
        void ForcedTutorial()
        {
            TutorialGoalStart();
        }

        /// <summary>
        /// Acts only while common-UI input is on, and turns it off at once, so a second goal click
        /// during the window-out animation is ignored. SceneClear removes the previous cards'
        /// labels and hints before the chosen goal starts.
        /// </summary>
        void TutorialGoalStartFromWindow(int goalNum)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                //Send Window Out Anim
                ui.TutorialGoalStartFromWindow();
                SceneClear();
                TutorialGoalStart(goalNum);
            }
        }

        /// <summary>
        /// Stops the previous step coroutine and any running finish animation, so an old step
        /// cannot keep changing the UI after the restart. Then it sets the goal if one was given,
        /// resets the step to 0, shows the goal title with line breaks removed and starts step 0.
        /// An out-of-range goal only logs an error and the setup goes on.
        /// </summary>
        void TutorialGoalStart(int? goal = null)
        {
            //Send HUD In Anim
            ui.hud.PlayHUDAnim("in");

            if (tutStepIEumerator != null)
            {
                StopCoroutine(tutStepIEumerator);
            }

            if (tutFinishTickIEnumerator != null)
            {
                StopCoroutine(tutFinishTickIEnumerator);
            }

            if (goal != null)
            {
                tutGoalNum = goal.Value;
            }
            tutStepNum = 0;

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

            TimeScaleControl(1);
            AllowGameInput(false);
            EnableInput(InputGroupType.hud);
            // From a window, common-UI input stays off here. Step 0 of goal 0 turns it back on
            // after its end-of-frame wait.
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }

        /// <summary>
        /// Waits for the end of the frame, then runs the current step. Only goal 0 has steps,
        /// numbered 0 to 8, and other goals do nothing here. Steps that wait for the continue
        /// button turn it on when done. Steps 4 to 7 turn on game input and wait for a card click,
        /// which goes through Clicked. Step 3 waits for a screen tap, which goes through
        /// ClickedScreen.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            yield return new WaitForEndOfFrame();

            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        case 0:
                            {
                                // Re-enables the common UI, covering the window path where
                                // TutorialGoalStart leaves it off.
                                EnableInput(InputGroupType.commonUI);

                                TutorialGameObjecSetup1();

                                ui.TutorialDialogActive(true);

                                ui.TutorialContinueBtnActive(false);
                                // The continue button stays hidden for one second, so the dialog
                                // is shown before the player can move on.
                                yield return new WaitForSeconds(1);
                                ui.TutorialContinueBtnActive(true);
                            }
                            break;
                        case 1:
                            {
                                RectTransform hintRect2 = null;
                                RectTransform hintRect3 = null;

                                //Create the NEW Texture Mask Hint
                                Vector2 targetPos = cardViewPresenter.listOfCards[2].transform.position;
                                // The mask is centred on card 2 at a fixed size of 375 by 500, and
                                // the hint prefab is placed at the same card's position.
                                Vector2 targetSize = new Vector2(375f, 500f);

                                hintRect2 = ui.CreateTextureMask(Camera.main,
                                new Vector2[] { targetPos },
                                new Vector2[] { targetSize },
                                ui.tutorHintsParent);

                                // Every hint goes into shownTutorHintList, so pause can hide it
                                // and ClearShownTutorialHints can destroy it.
                                AddTutorialHintsToList(hintRect2);

                                //Instantiate and show hint
                                Vector3 newPos = cardViewPresenter.listOfCards[2].transform.position;
                                hintRect3 = Instantiate(tutDataModel.tutorialHintsPrefabArray[0],
                                    newPos, Quaternion.identity, ui.tutorHintsParent).GetComponent<RectTransform>();

                                AddTutorialHintsToList(hintRect3);

                                yield return new WaitForSeconds(2);

                                ui.TutorialContinueBtnActive(true);
                            }
                            break;
                        case 2:
                            {
                                ClearShownTutorialHints();

                                // Cards 0 and 3 flash cyan, then cards 1 and 4 flash red. Cards 0
                                // and 3 are then lit cyan again while 1 and 4 stay red, and the
                                // continue button appears.
                                cardViewPresenter.listOfCards[0].Highlight(Color.cyan);
                                cardViewPresenter.listOfCards[3].Highlight(Color.cyan);

                                yield return new WaitForSeconds(1);

                                cardViewPresenter.listOfCards[0].UnHighlight();
                                cardViewPresenter.listOfCards[3].UnHighlight();

                                cardViewPresenter.listOfCards[1].Highlight(Color.red);
                                cardViewPresenter.listOfCards[4].Highlight(Color.red);

                                yield return new WaitForSeconds(1);

                                cardViewPresenter.listOfCards[0].Highlight(Color.cyan);
                                cardViewPresenter.listOfCards[3].Highlight(Color.cyan);     
                                
                                ui.TutorialContinueBtnActive(true);
                            }
                            break;
                        case 3:
                            {
                                ClearShownTutorialHints();

                                // Removes the highlights left by step 2 before the flip button is
                                // created and its instant-flip object is shown.
                                foreach (CardView cv in cardViewPresenter.listOfCards)
                                {
                                    cv.UnHighlight();
                                }

                                flipButtonView.CreateButton();
                                flipButtonView.flipInstantly.SetActive(true);

                                //Scale Visual
                                Vector2 targetPos = cardViewPresenter.listOfCards[4].transform.position;
                                // The click hand is placed at card 4 moved by 0.4 on x and 5.5 on
                                // y, which marks a point away from the card itself. This step has
                                // no continue button; ClickedScreen advances it.
                                targetPos.y += 5.5f;
                                targetPos.x += 0.4f;

                                var hintRect = ui.CreateClickHand(Camera.main,
                                    targetPos, null,
                                    ui.tutorHintsParent);

                                AddTutorialHintsToList(hintRect);
                            }
                            break;
                        case 4:
                            {
                                ClearShownTutorialHints();

                                // Only card 0 gets OnButton here, and the click hand points at it.
                                // Clicking it runs Clicked, which moves on to step 5.
                                cardViewPresenter.listOfCards[0].OnButton();

                                Vector2 targetPos = cardViewPresenter.listOfCards[0].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main,
                                    targetPos, null,
                                    ui.tutorHintsParent);

                                AddTutorialHintsToList(hintRect);

                                AllowGameInput(true);
                            }
                            break;
                        case 5:
                            {
                                ClearShownTutorialHints();

                                // Card 3 is the next target. Cards 0 and 3 are the pair lit cyan
                                // in step 2.
                                cardViewPresenter.listOfCards[3].OnButton();

                                Vector2 targetPos = cardViewPresenter.listOfCards[3].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main,
                                    targetPos, null,
                                    ui.tutorHintsParent);

                                AddTutorialHintsToList(hintRect);

                                AllowGameInput(true);
                            }
                            break;
                        case 6:
                            {                                
                                // ComboAllCards(1) runs before the hints are cleared, and card 1
                                // then becomes the clickable target.
                                cardViewPresenter.ComboAllCards(1);
                                ClearShownTutorialHints();

                                cardViewPresenter.listOfCards[1].OnButton();

                                Vector2 targetPos = cardViewPresenter.listOfCards[1].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main,
                                    targetPos, null,
                                    ui.tutorHintsParent);

                                AddTutorialHintsToList(hintRect);

                                AllowGameInput(true);
                            }
                            break;
                        case 7:
                            {
                                ClearShownTutorialHints();

                                // Card 4 is the last target. Cards 1 and 4 are the pair lit red in
                                // step 2.
                                cardViewPresenter.listOfCards[4].OnButton();

                                Vector2 targetPos = cardViewPresenter.listOfCards[4].transform.position;
                                var hintRect = ui.CreateClickHand(Camera.main,
                                    targetPos, null,
                                    ui.tutorHintsParent);

                                AddTutorialHintsToList(hintRect);

                                AllowGameInput(true);
                            }
                            break;
                        case 8:
                            {
                                // Closes goal 0. Card 2 flips open, all cards leaf with a sound,
                                // and the finish animation plays. Its enumerator is kept in
                                // tutFinishTickIEnumerator so TutorialGoalStart can stop it. The
                                // continue button then leads NextStep into FinishTutPart.
                                ClearShownTutorialHints();
                                cardViewPresenter.ComboAllCards(4);
                                cardViewPresenter.listOfCards[2].FlipOpenAnimation();
                                yield return new WaitForSeconds(0.5f);

                                yield return StartCoroutine(cardViewPresenter.LeafAllCards());
                                GameGM.instance.commonUI.PlaySFX(cardViewPresenter.leafSound);
                                yield return new WaitForSeconds(0.5f);

                                tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                                yield return StartCoroutine(tutFinishTickIEnumerator);

                                ui.TutorialContinueBtnActive(true);
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the continue button for goal 0 only. At step 8 it closes the dialog and finishes
        /// part 0. At any other step it advances the step, refreshes the text and starts the step
        /// coroutine again. Any other goal number does nothing.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        case 8:
                            ui.TutorialDialogActive(false);
                            FinishTutPart(0);
                            break;
                        default:
                            ui.TutorialNextStep();
                            tutStepNum++;
                            TextSetup();

                            tutStepIEumerator = TutorialStepSetup();
                            StartCoroutine(tutStepIEumerator);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the hint for the current goal and step, plus a counter of tutStepNum + 1 over the
        /// number of hint strings for the goal. Step index 2 with nine hints shows 3 / 9.
        /// </summary>
        void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1) + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length);
        }

        /// <summary>
        /// Toggles the game input group and records the choice in stepNeedGameInput, which is what
        /// _ResumeTutorial consults after a pause.
        /// </summary>
        void AllowGameInput(bool allow)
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

        void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// Removes registered hints from the end of the list, so RemoveAt does not shift entries
        /// still to be visited. It then destroys any remaining children of the hint parent, which
        /// catches objects never added to the list.
        /// </summary>
        void ClearShownTutorialHints()
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                GameObject tempObjectToClear = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(tempObjectToClear);
            }

            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        void ClearAllTutorialObjects()
        {
            cardViewPresenter.ResetLabel();
        }

        /// <summary>
        /// Hides or shows the registered hints without destroying them, so pause and resume can
        /// restore the same hints.
        /// </summary>
        void ShowShownTutorialHints(bool isShow)
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
            }
        }

        void ShowAllTutorialObjects(bool isShow)
        {
        }
        #endregion

        /// <summary>
        /// Marks every chapter before tutGoalNum as opened by raising -1 to 0; with tutGoalNum 0
        /// the loop does nothing. It then opens the progress window in finished mode, with part as
        /// the current flat goal index.
        /// </summary>
        void FinishTutPart(int part)
        {
            for (int i = 0; i < tutGoalNum; i++)
            {
                if (tutDataModel.tutorialProgress[i] < 0)
                {
                    tutDataModel.tutorialProgress[i] = 0;
                }
            }
            StartCoroutine(SetupProgressWindow(part, true));
        }

        #region HUD Button Action
        /// <summary>
        /// Turns off all three input groups and calls TimeScaleControl(0). It hides the HUD, dialog
        /// and hints, then opens the window for the button that was pressed. _ResumeTutorial
        /// reverses each of these steps.
        /// </summary>
        void PauseTutorial(TutorialWindowType _type)
        {
            Debug.Log("PauseTutorial: " + _type);

            DisableInput(InputGroupType.game);
            DisableInput(InputGroupType.commonUI);
            DisableInput(InputGroupType.hud);

            TimeScaleControl(0);

            ui.hud.PlayHUDAnim("out");
            ui.TutorialDialogActive(false);
            ShowShownTutorialHints(false);
            ShowAllTutorialObjects(false);

            switch (_type)
            {
                case TutorialWindowType.progressWindow:
                    StartCoroutine(SetupProgressWindow(tutGoalNum, false));
                    break;
                case TutorialWindowType.skipWindow:
                    StartCoroutine(SetupSkipWindow());
                    break;
                default:
                    break;
            }
        }

        void ResumeTutorial()
        {
            StartCoroutine(_ResumeTutorial());
        }

        /// <summary>
        /// Replaces any earlier window-out listener, so only this coroutine's flag is set. It waits
        /// for the window to leave, then restores the HUD, dialog, hints and time scale. Common-UI
        /// and HUD input come back, and game input comes back only when the paused step had asked
        /// for it.
        /// </summary>
        IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;
            });

            ui.ResumeTutorial();

            yield return new WaitUntil(() =>
            {
                return finishAnim;
            });

            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);

            TimeScaleControl(1);

            EnableInput(InputGroupType.commonUI);

            if (stepNeedGameInput)
            {
                EnableInput(InputGroupType.game);
            }
            EnableInput(InputGroupType.hud);
        }
        #endregion

        #region Tutorial Window Function

        /// <summary>
        /// Builds the progress window. GoalStateSetup runs first and may increment the chapter's
        /// progress, so the count and the finished check below already include the goal just
        /// completed. The count adds only entries of 1 or more across unlocked chapters, so entries
        /// of 0 and -1 add nothing. For example, progress {3,0} with 13 goals shows 3 / 13.
        /// </summary>
        IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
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

            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                {
                    count += tutDataModel.tutorialProgress[i];
                }
            }
            data.progressTxt = "教學進度" + "  <size=60><color=#115B74FF>" + count + " / " + goalsCount + "</color></size>";

            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // In finished mode, an incomplete last unlocked chapter offers exit or the next flat
            // goal (currentPart + 1). Once that chapter is full, the only action leads to the
            // finish window.
            if (finished)
            {
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
                    data.rightAction = delegate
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
                // Opened from pause, the window lets the player go to the leave window or resume
                // the paused step.
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";
                data.rightAction = delegate
                {
                    ResumeTutorial();
                };
                data.rightString = "繼續教學";
            }

            // Common-UI input comes back only after the window setup coroutine completes, so no
            // window button is live during its entry.
            yield return StartCoroutine(ui.SetupProgressWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Builds the end-of-tutorial window. GoalStateSetup is called without a current part, so
        /// no progress is changed here. allFinish is set only when every unlocked chapter has
        /// reached its total; the loop stops at the first chapter that falls short. Example: totals
        /// {9,4}, progress {9,2}, last chapter 1 stops at i = 1, so allFinish stays false.
        /// </summary>
        IEnumerator SetupFinishWindow()
        {
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = tutDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            data.place = ui.tutorWindowList[1].layoutGroupParent;
            data.bigChapterCount = availableTutBigChapter + 1;

            bool allFinish = false;

            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] < tutDataModel.totalList[i])
                {
                    break;
                }

                if (i == availableTutBigChapter)
                {
                    allFinish = true;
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

        /// <summary>
        /// Waits one frame, then shows the skip window. Its actions are leaving to the game or
        /// resuming the tutorial.
        /// </summary>
        IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Leaving exits the engine. Going back reopens the progress window for the current goal in
        /// unfinished mode.
        /// </summary>
        IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, delegate { SwitchWindowToProgressWindow(tutGoalNum, false); });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Lays out one state per reachable goal across unlocked chapters. For each flat index, it
        /// subtracts chapter totals to find the chapter, and i - goalIndex is the position within
        /// that chapter. For the current part, progress below position + 1 in finished mode, or
        /// below position otherwise, is incremented and marked waitForFinishAnim. Otherwise the
        /// goal is finished, notFinished or notOpened. Example: totals {9,4}, progress 2, part 2,
        /// finished: goals 0 and 1 are finished, goal 2 raises progress to 3, and goal 3 becomes
        /// notOpened.
        /// </summary>
        TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            TutorialGoalStateType[] goalState = new TutorialGoalStateType[goalsCount];

            int bigChapter = 0;
            int goalIndex = 0;
            bool needToUpdateTutProgress = false;
            for (int i = 0; i < goalsCount; i++)
            {
                int k = i;

                //Determine bigChapter Number
                for (int j = 0; j < availableTutBigChapter + 1; j++)
                {
                    if (k >= tutDataModel.totalList[j])
                    {
                        k -= tutDataModel.totalList[j];
                    }
                    else
                    {
                        bigChapter = j;
                        break;
                    }
                }

                //Determine goalIndex
                goalIndex = 0;
                // Both branches sum the totals of the chapters before bigChapter, so goalIndex is
                // the flat index of that chapter's first goal.
                if (_currentPart != null && i == _currentPart.Value)
                {
                    for (int j = 0; j < bigChapter; j++)
                    {
                        goalIndex += tutDataModel.totalList[j];
                    }
                }
                else
                {
                    for (int j = 0; j < bigChapter; j++)
                    {
                        goalIndex += tutDataModel.totalList[j];
                    }
                }

                if (setupForFinishedTutorial)
                {
                    if (_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[bigChapter] < (_currentPart.Value - goalIndex + 1))
                    {
                        tutDataModel.tutorialProgress[bigChapter]++;
                        goalState[i] = TutorialGoalStateType.waitForFinishAnim;
                        needToUpdateTutProgress = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > (i - goalIndex))
                    {
                        goalState[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == (i - goalIndex) && !needToUpdateTutProgress)
                    {
                        goalState[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        goalState[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    if (_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[bigChapter] < (_currentPart.Value - goalIndex))
                    {
                        tutDataModel.tutorialProgress[bigChapter]++;
                        goalState[i] = TutorialGoalStateType.waitForFinishAnim;
                        needToUpdateTutProgress = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] > (i - goalIndex))
                    {
                        goalState[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapter] == (i - goalIndex))
                    {
                        goalState[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        goalState[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }

            // The update is raised only when a progress entry was incremented in this call.
            if (needToUpdateTutProgress && onTutorialProgressUpdate != null)
            {
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            }


            return goalState;
        }

        //Interact Window
        void ProgressWindowToFinishWindow()
        {
            // Starts the switch to the finish window.
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// Each window switch turns off common-UI input, starts the outgoing animation and waits
        /// 0.8 seconds before building the next window. WaitForSecondsRealtime is unaffected by
        /// Time.timeScale, so the wait does not depend on the time-scale change made in
        /// PauseTutorial.
        /// </summary>
        IEnumerator _ProgressWindowToFinishWindow()
        {
            DisableInput(InputGroupType.commonUI);

            ui.ProgressWindowToFinishWindow();

            yield return new WaitForSecondsRealtime(0.8f);

            StartCoroutine(SetupFinishWindow());
        }

        void SwitchWindowToLeaveWindow()
        {
            StartCoroutine(_SwitchWindowToLeaveWindow());
        }

        IEnumerator _SwitchWindowToLeaveWindow()
        {
            DisableInput(InputGroupType.commonUI);

            ui.SwitchWindowToLeaveWindow();

            yield return new WaitForSecondsRealtime(0.8f);

            StartCoroutine(SetupLeaveWindow());
        }

        void SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            StartCoroutine(_SwitchWindowToProgressWindow(currentPart, finished));
        }

        IEnumerator _SwitchWindowToProgressWindow(int currentPart, bool finished)
        {
            DisableInput(InputGroupType.commonUI);

            ui.SwitchWindowToProgressWindow();

            yield return new WaitForSecondsRealtime(0.8f);

            // playHUDAnim is false because the HUD was already sent out when the tutorial was
            // paused.
            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }


        void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        /// <summary>
        /// Gives the exit animation 0.5 seconds of real time, then raises onEngineExit.
        /// </summary>
        IEnumerator _ExitEngine()
        {
            ui.TutorialExitEngine();
            yield return new WaitForSecondsRealtime(0.5f);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }

        void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Waits for the finish window to leave, plays the restart animation and shows the restart
        /// popup, waiting for its end event. GameReset then stops every coroutine on this
        /// component, this one included. The lines after it still run, because no yield follows,
        /// and they restore the time scale and raise onEngineSwitch.
        /// </summary>
        IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;

            });

            ui.StartGameFromFinishWindow();

            yield return new WaitUntil(() =>
            {
                return finishAnim;
            });

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() =>
            {
                return afterRestartPopupShown;
            });

            GameReset();

            TimeScaleControl(1);
            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }

        /// <summary>
        /// Follows the same sequence as leaving from the finish window, but starts with the skip
        /// popup's out animation.
        /// </summary>
        IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(() =>
            {
                finishAnim = true;

            });

            ui.StartGameFromSkipPopUp();

            yield return new WaitUntil(() =>
            {
                return finishAnim;
            });

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGM.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() =>
            {
                return afterRestartPopupShown;
            });

            GameReset();
            TimeScaleControl(1);
            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }

        //Scene Reset
        void GameReset()
        {
            // Clears the scene and stops every coroutine on this component, including any pending
            // step or window setup.
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Resets the card labels, then destroys every tutorial hint.
        /// </summary>
        void SceneClear()
        {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }
        #endregion

        #region Card + Flip Button
        //Card
        void Clicked(CardView cv, Vector3 pos)
        {
            AllowGameInput(false);

            cv.OffButton();
            cv.FlipOpenAnimation();
            cv.CorrectAnimation();

            tutStepNum++;
            TextSetup();

            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);
        }

        //Flip Button
        void ClickedScreen(Vector3 _pos)
        {
            AllowGameInput(false);

            cardViewPresenter.CloseAllCards();
            flipButtonView.flipInstantly.SetActive(false);

            tutStepNum++;
            TextSetup();

            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);
        }
        #endregion
        #region Gameplay Test
        /// <summary>
        /// Awaits the base CheckAnswer coroutine.
        /// </summary>
        IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(CheckAnswer());
        }

        int CountMatchedConnectPoints()
        {
            int result = 0;
            return result;
        }
        #endregion

        /// <summary>
        /// Sets up layout 1 and creates five cards with attributes (1,0), (4,0), (0,0), (1,0) and
        /// (4,0), in that order. Every card has its button turned off before all are opened. Later
        /// steps call OnButton on one card at a time.
        /// </summary>
        void TutorialGameObjecSetup1()
        {
            cardViewPresenter.LayoutSetup(1);

            cardViewPresenter.CreateCard(new CardAttr(1, 0));
            cardViewPresenter.CreateCard(new CardAttr(4, 0));
            cardViewPresenter.CreateCard(new CardAttr(0, 0));
            cardViewPresenter.CreateCard(new CardAttr(1, 0));
            cardViewPresenter.CreateCard(new CardAttr(4, 0));

            foreach (var cv in cardViewPresenter.listOfCards)
            {
                cv.OffButton();
            }

            cardViewPresenter.OpenAllCards();
        }
    }
}
