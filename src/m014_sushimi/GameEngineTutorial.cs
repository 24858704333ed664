/*
 * Runs the interactive tutorial for the sushi conveyor game. It keeps one progress entry per
 * tutorial chapter, decides whether the player must play the tutorial, and plays goal 0 as a chain
 * of numbered steps. Init caches the presenters and common UI from GameGM, and TutorialStart then
 * either starts the forced goal or shows the finish window. TutorialStepSetup stages each
 * goal/step pair, and the pair is advanced by NextStep (handed to the common UI) or by
 * SushiClicked when the expected sushi is tapped. A list of input groups gates HUD, common UI and
 * game taps, and the pause, progress, skip, leave and finish windows turn these groups off and
 * back on around their animations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using GameCommonUI;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using PelraVio;

using Random = UnityEngine.Random;

namespace m014_sushimi
{
    public class GameEngineTutorial : GameTutEngineBase
    {   

        /// <summary>
        /// References copied from GameGM.instance by SetupShortCut during Init. Every later method
        /// reads them, so nothing below may run before Init has reached that call.
        /// </summary>
        TutorialDataModel tutDataModel;
        SharedGameViewPresenter sharePresenter;
        BackgroundViewPresenter backgroundPresenter;
        SushiViewPresenter sushiPresenter;
        BeltViewPresenter beltPresenter;

        /// <summary>
        /// ui is the same object that other methods reach as GameGM.instance.commonUI; uiCanvasRect
        /// is the RectTransform on the root of ui.tutorHintsParent.
        /// </summary>
        CommonUI ui;
        RectTransform uiCanvasRect;
        
        /// <summary>
        /// Attributes of the four sushi built by TutorialGameObjecSetup1 at goal 0 step 1, in the
        /// order they are placed on belt 0. SushiClicked checks taps against entries 0, 1 and 3.
        /// The list stays null until step 1 has run.
        /// </summary>
        List<SushiAttr> listOfAttr;
        
        /// <summary>
        /// Set by AllowGameInput so that _ResumeTutorial can give back the game group after a
        /// pause, which always removes it.
        /// </summary>
        bool stepNeedGameInput = false;
        /// <summary>
        /// Input groups that are currently allowed, created in Init. EnableInput never adds a group
        /// twice, so the single Remove in DisableInput is enough to turn a group off.
        /// </summary>
        List<InputGroupType> inputEnableList;
        /// <summary>
        /// Besides recording the group, hud and commonUI also switch real UI state: the HUD
        /// interactable flag and the raycast blocking on the common UI blocker. The game group
        /// exists only in the list and is read by SushiClicked.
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
        /// Mirror of EnableInput. Removing a group that is not in the list leaves the list
        /// unchanged, so calling this twice is harmless.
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
        /// Used as a guard by TutorialGoalStartFromWindow. The first accepted click removes
        /// commonUI, so a second click is ignored until the group is enabled again.
        /// </summary>
        private bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
                return true;
            else
                return false;
        }

        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
        }
        
        /// <summary>
        /// Drops every listener on the five engine events when this component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }

        /// <summary>
        /// Waits for the base Init, caches references, then sets up the presenters. The background
        /// list is used only when the background presenter has none yet. Goal and step are reset to
        /// -1 and goalsCount to 0, view and common UI events are wired, and onEngineReady fires
        /// last.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());
            
            SetupShortCut();
            //Shared🔖
            sharePresenter.Init();
            // sharePresenter.Init runs first because its dishColor is passed here and to the sushi
            // presenter.
            backgroundPresenter.Init(1, sharePresenter.dishColor);
            sushiPresenter.Init(1, sharePresenter.dishColor);
            
            beltPresenter.Init(1);
            // A background that already exists is kept, so the passed objects are set up only on
            // the first run.
            if (!backgroundPresenter.GetCurrentBackground())
                backgroundPresenter.SetupBackground(background);
            
            // Created before AssignViewEvents hooks SushiClicked, so the handler never sees a null
            // list.
            inputEnableList = new List<InputGroupType>();

            //components
            tutGoalNum = -1;
            // -1 means no goal or step has been chosen yet; DetermineProgress or a window button
            // sets the goal later.
            tutStepNum = -1;
            goalsCount = 0;
            AssignViewEvents();
            //UI
            SetupCommonUI();
            
            // Listeners are told only after presenters, input list, events and UI are all in
            // place.
            if (onEngineReady != null)
                onEngineReady.Invoke();
        }
       
        /// <summary>
        /// Copies the GameGM members once so the rest of the class does not go through the
        /// singleton each time.
        /// </summary>
        void SetupShortCut()
        {
            tutDataModel = GameGM.instance.tutorialDataModel;
            sharePresenter = GameGM.instance.sharePresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            sushiPresenter = GameGM.instance.sushiPresenter;
            beltPresenter = GameGM.instance.beltPresenter;

            ui = GameGM.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }
        /// <summary>
        /// Clearing first keeps exactly one SushiClicked handler even when Init runs more than
        /// once.
        /// </summary>
        void AssignViewEvents()
        {
            sushiPresenter.onSushiClicked.RemoveAllListeners();
            sushiPresenter.onSushiClicked.AddListener(SushiClicked);
        }

        /// <summary>
        /// The pause button opens the progress window and the skip button opens the skip window.
        /// Each event is cleared before its listener is added so repeated setups do not stack
        /// handlers. NextStep is handed to the tutorial common UI setup as its step callback.
        /// </summary>
        void SetupCommonUI()
        {
            HUDDataClass hudData = new HUDDataClass();
            hudData.hudType = HUDTypeName.TutType0;
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener(delegate { PauseTutorial(TutorialWindowType.progressWindow); });
            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener(delegate { PauseTutorial(TutorialWindowType.skipWindow); });
            GameGM.instance.commonUI.SetupTutorialCommonUI(hudData, NextStep);
        }

        /* 須注意這個 function 執行完後，會直接執行 serverLevel 題目的 InitLevel 開啟第一關遊戲，
         * 也就是說，tutorialProgress 會在 loading 縮卡的時候先設定好，
         * 使得 gm 的 InitLevel 執行時，會馬上接著執行 ForcedTutorial 進入教學關卡    
         */
        public void SetTutorialProgress(int[] totalList)
        {
            // Pads tutorialProgress with -1 (chapter not started) until it has one entry per
            // chapter in totalList. When serverLevel is below zero the list is only extended:
            // totalList of length 3 with stored [2] gives count 2 and progress [2, -1, -1]. A
            // stored list that is longer than totalList is left unchanged in this branch.
            if (GameGM.instance.serverLevel < 0)    //新手 // tutorial always forced
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();

                int count = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                for (int i = 0; i < count; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            else    //進階遊戲
            {
                // For serverLevel 0 and above, stored data is also checked against totalList. A
                // stored list that is too long is rebuilt from scratch, and any entry larger than
                // its chapter total is reset to 0.
                if (GameGM.instance.tutorialDataModel.tutorialProgress == null)
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();

                int count = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                // For example, with totalList of length 2 and 3 stored entries, the list is
                // replaced and count becomes 2, giving [-1, -1].
                if (count < 0)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    count = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if(count == 0)
                {
                    // Lengths match, so every entry is compared with its chapter total.
                    for (int i = 0; i < totalList.Length; i++)
                    { 
                        if(totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                else
                {
                    // The stored list is shorter, so only the existing entries are checked before
                    // the padding loop. For example, totalList [7, 5] with stored [9] gives [0]
                    // and then [0, -1].
                    for (int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (totalList[i] < GameGM.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }
                
                for (int i = 0; i < count; i++)
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }       
        /// <summary>
        /// Returns true when chapter 0 was never started. When serverLevel is above 0, it also
        /// returns true when any later chapter whose tutLevelList threshold is reached still holds
        /// -1. A null or empty progress list never forces the tutorial. tutLevelList is read at the
        /// same index as the progress list, so it needs at least as many entries.
        /// </summary>
        public bool CheckIfForceTutorial()
        {            
            if (GameGM.instance.tutorialDataModel.tutorialProgress != null && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGM.instance.tutorialDataModel.tutorialProgress[0] == -1) 
                    return true;
                // With serverLevel 0 or below, only chapter 0 can force the tutorial.
                if (GameGM.instance.serverLevel > 0)
                {
                    for (int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[i] &&
                            GameGM.instance.tutorialDataModel.tutorialProgress[i] == -1)
                        {
                            return true;
                        }
                    }
                }
            }            
            return false;
        }

        /// <summary>
        /// Picks the goal to play when the tutorial is forced. It then counts the goals that are
        /// open for this level and marks reached chapters as started, saving through
        /// onTutorialProgressUpdate when anything changed.
        /// </summary>
        private void DetermineProgress(bool wasForcedToTutorial)
        {
            bool saveData = false;

            if (wasForcedToTutorial && tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                // Chapter 0 pending selects goal 0, but the loop below can overwrite it, so the
                // last reached chapter still at -1 wins. With progress [-1, -1, 3], tutLevelList
                // [0, 2, 5] and serverLevel 6, tutGoalNum ends as 1.
                if (tutDataModel.tutorialProgress[0] == -1) //force tutorial No.0
                    tutGoalNum = 0;
                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++) // force tutorial No.1~n
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i] && 
                            tutDataModel.tutorialProgress[i] == -1)
                        {
                            tutGoalNum = i;
                        }
                    }
                }
            }

            // Runs whether or not the tutorial was forced. goalsCount becomes the sum of totalList
            // over every chapter whose level threshold is reached, and availableTutBigChapter ends
            // at the last such index. A -1 entry in a reached chapter becomes 0 (started, nothing
            // done). For example, totalList [7, 5], tutLevelList [0, 3], serverLevel 4 and
            // progress [-1, -1] give goalsCount 12, availableTutBigChapter 1 and progress [0, 0].
            if (tutDataModel.tutorialProgress != null && tutDataModel.tutorialProgress.Count > 0)
            {
                goalsCount = 0;
                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i]++;
                                saveData = true;
                            }
                        }
                    }
                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                else
                {
                    // For serverLevel 0 or below, only index 0 can count, and only when
                    // serverLevel still reaches tutLevelList[0].
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (i == 0 &&  GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i]++;
                                saveData = true;
                            }
                        }
                    }
                }

                // The whole list is sent once, after all chapters are updated.
                if (saveData)
                {
                    if (onTutorialProgressUpdate != null)
                        onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
                }
            }
        }

        /// <summary>
        /// Must follow Init. After the base GameStart it starts music and the intro animation, then
        /// computes progress. It then runs the chosen goal when forced, or opens the finish window
        /// so the player can pick a goal or start the game.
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
        /// Starts the goal that DetermineProgress stored in tutGoalNum. Passing no goal also makes
        /// TutorialGoalStart enable the commonUI group.
        /// </summary>
        void ForcedTutorial()
        {
            TutorialGoalStart();
        }
        /// <summary>
        /// Handler for the goal buttons in the progress and finish windows, and target of the
        /// progress window's next-goal action. It clears the sushi and hints of any earlier run
        /// before the new goal starts.
        /// </summary>
        private void TutorialGoalStartFromWindow(int goalNum)
        {
            if (CheckInputEnabled(InputGroupType.commonUI))
            {
                DisableInput(InputGroupType.commonUI);
                ui.TutorialGoalStartFromWindow();
                SceneClear();
                TutorialGoalStart(goalNum);
            }
        }
        /// <summary>
        /// Stops any running step or finish-animation coroutine so an older step cannot keep acting
        /// on the new goal, then restarts at step 0.
        /// </summary>
        void TutorialGoalStart(int? goal = null)
        {
            ui.hud.PlayHUDAnim("in");

            if (tutStepIEumerator != null)
                StopCoroutine(tutStepIEumerator);
            if (tutFinishTickIEnumerator != null)
                StopCoroutine(tutFinishTickIEnumerator);

            // A null goal keeps the current tutGoalNum.
            if (goal != null)
            {
                tutGoalNum = (int)goal;
            }
            
            tutStepNum = 0;

            // The bounds check covers only the title lookup. Newline characters are removed from
            // the title shown on the HUD.
            if (tutGoalNum >= 0 && tutGoalNum < tutDataModel.tutorialTitles.Length)
            {
                ui.hud.SetupHUDTutGoalText($"{tutDataModel.tutorialTitles[tutGoalNum].Replace("\n", string.Empty)}");
            }
            else
            {
                Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }
            



            // Text is set before the step coroutine starts. The coroutine waits until the end of
            // the frame before it changes anything.
            TextSetup();
            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);

            // Time scale goes back to 1 because pausing sets it to 0. Game taps stay off until a
            // step turns them on.
            TimeScaleControl(1f);
            AllowGameInput(false);
            EnableInput(InputGroupType.hud);
            // When started from a window, commonUI was just removed by TutorialGoalStartFromWindow
            // and stays off here. Step 0 of goal 0 enables it itself.
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }
        /// <summary>
        /// Stages the visuals for the current tutGoalNum and tutStepNum after waiting for the end
        /// of the frame. Only goal 0 is handled, with steps 0 to 6: intro, filling the belt, tap
        /// steps 2, 3 and 5, a viewing step 4, and the finish animation at 6. Tap steps show no
        /// continue button and move on through SushiClicked; the other steps move on through
        /// NextStep.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            yield return new WaitForEndOfFrame();
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        // The continue button stays hidden for one second after the dialog
                        // appears.
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Places four sushi on belt 0, runs the belt at speed 5 for 1.91 seconds
                        // and then stops it. The mask positions below are read only after the
                        // stop, so they match the still sushi.
                        case 1:
                            //Reset
                            TutorialGameObjecSetup1();

                            sushiPresenter.SpeedControl(5);

                            yield return new WaitForSeconds(1.91f);
                            sushiPresenter.SpeedControl(0);
                            //hint
                            {
                                RectTransform hintRect2 = null;
                                RectTransform hintRect3 = null;

                                // Indexes 0 to 3 of belt 0 follow the order in which
                                // TutorialGameObjecSetup1 created the sushi.
                                Vector2 targetPos0 = sushiPresenter.allSushisInBelt[0][0].transform.position;
                                Vector2 targetPos1 = sushiPresenter.allSushisInBelt[0][1].transform.position;
                                Vector2 targetPos2 = sushiPresenter.allSushisInBelt[0][2].transform.position;
                                Vector2 targetPos3 = sushiPresenter.allSushisInBelt[0][3].transform.position;

                                // Each of the four holes in the texture mask is 400 by 400.
                                Vector2 targetSize = new Vector2(400, 400);
                                hintRect2 = ui.CreateTextureMask(Camera.main
                                    , new Vector2[4] { targetPos0, targetPos1, targetPos2, targetPos3 }
                                    , new Vector2[4] { targetSize, targetSize, targetSize, targetSize }
                                    , ui.tutorHintsParent);




                                // Registering the hint lets ClearShownTutorialHints destroy it and
                                // lets pause and resume hide and show it.
                                AddTutorialHintsToList(hintRect2);
                            }
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Game taps are allowed and a hand points at the first sushi. SushiClicked
                        // advances only when the tapped sushi matches listOfAttr[0].
                        case 2:
                            //Reset
                            ClearShownTutorialHints();
                            AllowGameInput(true);
                            //hint
                            {
                                Vector2 targetPos0 = sushiPresenter.allSushisInBelt[0][0].transform.position;

                                RectTransform hintRect3 = ui.CreateClickHand(Camera.main, targetPos0, null, ui.tutorHintsParent);



                                AddTutorialHintsToList(hintRect3);
                            }
                            break;
                        // Same as step 2 for the second sushi, matched against listOfAttr[1].
                        case 3:
                            //Reset
                            ClearShownTutorialHints();
                            AllowGameInput(true);
                            //hint
                            {
                                Vector2 targetPos1 = sushiPresenter.allSushisInBelt[0][1].transform.position;
                                RectTransform hintRect4 = ui.CreateClickHand(Camera.main, targetPos1, null, ui.tutorHintsParent);



                                AddTutorialHintsToList(hintRect4);
                            }
                            break;
                        // A viewing step with game taps off: hint prefab 0 and a single mask hole
                        // sit over the sushi at index 2 of belt 0. The continue button appears
                        // after 3 seconds.
                        case 4:
                            //Reset
                            ClearShownTutorialHints();
                            AllowGameInput(false);
                            //hint
                            {
                                Vector2 targetPos0 = sushiPresenter.allSushisInBelt[0][2].transform.position;
                                Vector2 targetPos1 = sushiPresenter.allSushisInBelt[0][2].transform.position;

                                Vector2 targetSize = new Vector2(400, 400);
                                RectTransform hintRect = Instantiate(tutDataModel.tutorialHintsPrefabArray[0], targetPos1, Quaternion.identity, ui.tutorHintsParent);
                                RectTransform hintRect2 = ui.CreateTextureMask(Camera.main
                                    , new Vector2[1] { targetPos0 }
                                    , new Vector2[1] { targetSize }, ui.tutorHintsParent);




                                AddTutorialHintsToList(hintRect);
                                AddTutorialHintsToList(hintRect2);
                            }
                            yield return new WaitForSeconds(3f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Tap step for the sushi at index 3, matched against listOfAttr[3].
                        case 5:
                            //Reset
                            ClearShownTutorialHints();
                            AllowGameInput(true);
                            //hint
                            {
                                Vector2 targetPos0 = sushiPresenter.allSushisInBelt[0][3].transform.position;

                                RectTransform hintRect3 = ui.CreateClickHand(Camera.main, targetPos0, null, ui.tutorHintsParent);



                                AddTutorialHintsToList(hintRect3);
                            }
                            break;
                        // After one second the sushi at index 2 of belt 0 is destroyed. A second
                        // later the finish animation plays.
                        case 6:
                            //Reset
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1f);
                            sushiPresenter.DestroyOneSushi(sushiPresenter.allSushisInBelt[0][2], 0);
                            yield return new WaitForSeconds(1f);

                            // Play FinishTutAnim
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// At goal 0 step 6 it closes the dialog and finishes part 0. Any other step increments
        /// tutStepNum and stages the next step. SushiClicked repeats the same increment, TextSetup
        /// and new coroutine sequence, so both paths leave the same state.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        case 6:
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
         /// Shows the hint for the current goal and step with a step counter. For example, step
         /// index 2 with 7 hints shows 3 / 7. Both numbers must be valid indexes into tutString, so
         /// this cannot run with the -1 values that Init sets.
         /// </summary>
         void TextSetup()
        {
            ui.TutorialTextSetup(
                tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], 
                $"步驟 {(tutStepNum + 1).ToString()} / {tutDataModel.tutString[tutGoalNum].hintTxt.Length}");
        }

        /// <summary>
        /// Changes the game input group and records the wish in stepNeedGameInput, so a resume
        /// restores the same state.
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
        /// <summary>
        /// Hints in shownTutorHintList are the ones that pause hides and resume shows again.
        /// </summary>
        void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }
        /// <summary>
        /// The list is walked backwards so RemoveAt never shifts entries that have not been visited
        /// yet. The second loop destroys every child still under the hints parent, including any
        /// that were never registered.
        /// </summary>
        void ClearShownTutorialHints()
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; --i)
            {
                var o = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(o);
            }
            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; --i)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }
        void ClearAllTutorialObjects()
        {
            sushiPresenter.DestroyAllSushi();
        }
        /// <summary>
        /// Only registered hints are toggled; other children of the hints parent are left as they
        /// are.
        /// </summary>
        void ShowShownTutorialHints(bool isShow)
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; --i)
            {
                ui.shownTutorHintList[i].gameObject.SetActive(isShow);
            }
        }
        void ShowAllTutorialObjects(bool isShow)
        {
            
        }

        /// <summary>
        /// Every chapter before the current goal that is still -1 becomes 0. The progress window
        /// then opens in finished mode, where GoalStateSetup records the completed goal. With
        /// tutGoalNum 0 the loop does not run.
        /// </summary>
        void FinishTutPart(int part)
        {
            for (int i = 0; i < tutGoalNum; ++i)
            {
                if (tutDataModel.tutorialProgress[i] < 0)
                {
                    tutDataModel.tutorialProgress[i] = 0;  
                }
            }
            StartCoroutine(SetupProgressWindow(part, true));
        }

        /// <summary>
        /// All three input groups are turned off and time is stopped while a window is shown. The
        /// HUD slides out and the dialog and hints are hidden. The progress window receives the
        /// current goal as not finished.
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
        /// Waits for the window-out event before restoring the HUD, dialog, hints, time scale and
        /// input. The listener list is replaced so that only this flag is set. Game taps come back
        /// only if the paused step had enabled them.
        /// </summary>
        IEnumerator _ResumeTutorial()
        {
            DisableInput(InputGroupType.commonUI);

            bool finishAnim = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate { finishAnim = true; });

            ui.ResumeTutorial();

            yield return new WaitUntil(() => finishAnim);

            ui.hud.PlayHUDAnim("in");
            ui.TutorialDialogActive(true);
            ShowShownTutorialHints(true);
            ShowAllTutorialObjects(true);
            TimeScaleControl(1f);

            EnableInput(InputGroupType.commonUI);
            if (stepNeedGameInput)
            {
                EnableInput(InputGroupType.game);
            }
            EnableInput(InputGroupType.hud);
        }

        /// <summary>
        /// Fills the window data and waits for the common UI to build the window. HUD input stays
        /// off and commonUI is enabled only after the window is ready. goalStates is built before
        /// the count below, so a goal that GoalStateSetup just marked complete is included. With
        /// progress [3, 0] and goalsCount 12 the text shows 3 / 12.
        /// </summary>
        IEnumerator SetupProgressWindow(int currentPart, bool finished, bool playHUDAnim = true)
        {
            if (playHUDAnim)
            {
                ui.hud.PlayHUDAnim("out");
            }

            DisableInput(InputGroupType.hud);

            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = GameGMBase<GameGM>.instance.tutorialDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGMBase<GameGM>.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGMBase<GameGM>.instance.tutorialDataModel.gameChineseName;
            int count = 0;
            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                    count += tutDataModel.tutorialProgress[i];
            }
            data.progressTxt = "教學進度  <size=60><color=#115B74FF>" + (count).ToString() + " / " + goalsCount.ToString() + "</color></size>";
            data.currentGoal = currentPart;

            data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // After a finished goal the window offers exit or the next goal (currentPart + 1)
            // while the last available chapter is below its total. Otherwise it offers only a
            // button to continue to the finish window.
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
                // In the pause view, leaving switches to the leave window and the right button
                // resumes the tutorial.
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";

                data.rightAction = delegate
                {
                    ResumeTutorial();
                };
                data.rightString = "繼續教學";
            }
            
            yield return StartCoroutine(ui.SetupProgressWindow(data));

            EnableInput(InputGroupType.commonUI);
        }
        /// <summary>
        /// Lists every available goal with the start-game and exit buttons. allFinish becomes true
        /// only when every available chapter has reached its total, because the loop stops at the
        /// first chapter that has not. For example, progress [7, 2] with totals [7, 5] shows the
        /// unfinished text.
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
                else if (i == availableTutBigChapter)
                {
                    allFinish = true;
                }
            }
            if (allFinish) {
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
        /// Skipping leaves for the game, and cancelling resumes the tutorial. The window is built
        /// one frame later.
        /// </summary>
        IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);
            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }
        /// <summary>
        /// Leaving exits the engine, and cancelling goes back to the progress window for the
        /// current goal as not finished.
        /// </summary>
        IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, 
                () => { SwitchWindowToProgressWindow(tutGoalNum, false); });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Builds one state per open goal. Each flat index i is split into a chapter and a local
        /// index by subtracting chapter totals. For example, with totals [3, 4] and i 5,
        /// subtracting 3 leaves 2, which is below 4, so the chapter is 1, preIndex is 3 and the
        /// local index is 2. Progress above the local index means finished, equal means notFinished
        /// and below means notOpened. The current part may raise progress by one and get
        /// waitForFinishAnim, which then triggers a save.
        /// </summary>
        private TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            TutorialGoalStateType[] goalStates = new TutorialGoalStateType[goalsCount];
            int bigChapterIndex = 0;
            bool waitForFinishAnimCalled = false;
            for (int i = 0; i < goalsCount; i++)
            {
                int j = i;
                for (int k = 0; k < availableTutBigChapter + 1; k++)
                {
                    if (j >= tutDataModel.totalList[k])
                    {
                        j -= tutDataModel.totalList[k];
                    }
                    else
                    {
                        bigChapterIndex = k;
                        break;
                    }
                }
                // preIndex is the number of goals in all earlier chapters.
                int preIndex = 0;
                if (_currentPart != null && i == _currentPart)
                {
                    for (int k = 0; k < bigChapterIndex; k++)
                    {
                        preIndex += tutDataModel.totalList[k];
                    }                    
                }
                else
                {
                    for (int k = 0; k < bigChapterIndex; k++)
                    {
                        preIndex += tutDataModel.totalList[k];
                    }
                }
                
                // In finished mode the current goal counts as done. With currentPart 0 and
                // progress[0] 0, progress becomes 1 and goal 0 waits for its animation. Goal 1
                // then matches progress but stays notOpened, because waitForFinishAnimCalled is
                // set.
                if (setupForFinishedTutorial)
                {
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapterIndex] < _currentPart - preIndex + 1)
                    {
                        tutDataModel.tutorialProgress[bigChapterIndex]++;
                        goalStates[i] = TutorialGoalStateType.waitForFinishAnim;
                        waitForFinishAnimCalled = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterIndex] > i - preIndex)
                    {
                        goalStates[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterIndex] == i - preIndex && !waitForFinishAnimCalled)
                    {
                        goalStates[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        goalStates[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // In the pause view the current goal is raised only when progress is below its
                    // local index. For example, currentPart 2 in chapter 0 with progress 1 raises
                    // progress to 2.
                    if (_currentPart != null && i == _currentPart && tutDataModel.tutorialProgress[bigChapterIndex] < _currentPart - preIndex)
                    {
                        tutDataModel.tutorialProgress[bigChapterIndex]++;
                        goalStates[i] = TutorialGoalStateType.waitForFinishAnim;
                        waitForFinishAnimCalled = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterIndex] > i - preIndex)
                    {
                        goalStates[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterIndex] == i - preIndex)
                    {
                        goalStates[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        goalStates[i] = TutorialGoalStateType.notOpened;
                    }
                }

            }
            // Progress is saved only when this call changed it.
            if (waitForFinishAnimCalled && onTutorialProgressUpdate != null)
                onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
            return goalStates;
        }

        void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }
        /// <summary>
        /// Realtime waits are used because Time.timeScale may be 0 while windows are shown, and
        /// WaitForSecondsRealtime ignores the time scale.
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
            StartCoroutine(SetupProgressWindow(currentPart, finished, false));
        }

        void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }
        /// <summary>
        /// The exit animation gets half a second of real time before onEngineExit lets listeners
        /// tear the engine down.
        /// </summary>
        IEnumerator _ExitEngine()
        {
            ui.TutorialExitEngine();
            yield return new WaitForSecondsRealtime(0.5f);
            if (onEngineExit != null)
                onEngineExit.Invoke();
        }

        void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }
        /// <summary>
        /// Waits, in order, for the window to leave, the restart animation and the restart popup.
        /// It then clears the scene, stops this component's coroutines, restores time and raises
        /// onEngineSwitch. Each wait flag is set only by the listener added just before it.
        /// </summary>
        IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate { finishAnim = true; });
            ui.StartGameFromFinishWindow();
            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);
            
            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(
                delegate
                {
                    afterRestartPopupShown = true;
                });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();
            TimeScaleControl(1);

            if (onEngineSwitch != null)
                onEngineSwitch.Invoke();
        }

        void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine(_LeaveTutToGameFromSkipPopUp());
        }
        /// <summary>
        /// Same sequence as leaving from the finish window, except that the skip popup starts the
        /// window exit.
        /// </summary>
        IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;

            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener(delegate { finishAnim = true; });
            ui.StartGameFromSkipPopUp();
            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime(0.5f);

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener(
                delegate
                {
                    afterRestartPopupShown = true;
                });
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();
            TimeScaleControl(1);

            if (onEngineSwitch != null)
                onEngineSwitch.Invoke();
        }


        /// <summary>
        /// Removes all sushi and hints and stops every coroutine started by this component,
        /// including step and finish coroutines.
        /// </summary>
        void GameReset()
        {
            Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        void SceneClear()
        {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }

        /// <summary>
        /// Ignored unless the game group is enabled. The expected attribute depends on the step;
        /// outside steps 2, 3 and 5 the compared value is a new SushiAttr(0, 0). On a match the
        /// sushi moves to the dish in 0.5 seconds, game taps are turned off at once, the correct
        /// sound plays and the next step is staged. A tap that does not match does nothing.
        /// </summary>
        private void SushiClicked(SushiView sv, int beltNum, Vector3 pos)
        {
            if (inputEnableList.Contains(InputGroupType.game))
            {
                SushiAttr SushiAttrToCheck = new SushiAttr(0,0);
                if (tutGoalNum == 0)
                {
                    if (tutStepNum == 2)
                    {
                        SushiAttrToCheck = listOfAttr[0];
                    }
                    if (tutStepNum == 3)
                    {
                        SushiAttrToCheck = listOfAttr[1];
                    }
                    if (tutStepNum == 5)
                    {
                        SushiAttrToCheck = listOfAttr[3];
                    }
                    
                }
                if (sv.attr == SushiAttrToCheck)
                {
                    sushiPresenter.MoveToDish(sv, backgroundPresenter.dish.transform.position, 0.5f);
                    if (tutStepNum == 2)
                    {
                        // A new event object replaces any earlier listeners, so only the sushi
                        // tapped at step 2 lights the dish when it arrives.
                        sv.onSushiReachTheDish = new OnSushiReachTheDishEvent();
                        sv.onSushiReachTheDish.AddListener(SushiReachDish);
                    }

                    AllowGameInput(false);
                    ui.PlaySFX(CommonGameSoundType.correct, 0);
                    tutStepNum++;
                    TextSetup();
                    tutStepIEumerator = TutorialStepSetup();
                    StartCoroutine(tutStepIEumerator);
                }
            }
        }


        /// <summary>
        /// Called when the step 2 sushi reaches the dish.
        /// </summary>
        private void SushiReachDish()
        {
            backgroundPresenter.ActiveDish(true);
        }

        /// <summary>
        /// Lets the base CheckAnswer coroutine be started and awaited from this class.
        /// </summary>
        IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(CheckAnswer());
        }




        int CountMatchedConnectPoints()
        {
            int count = 0;
            
            return count;
        }
        /// <summary>
        /// Creates the four goal-0 sushi on belt 0. The first goes at the belt's start anchor; each
        /// later one starts from the anchored position of the last sushi in allSushisInBelt[0].
        /// Subtracting the negated displacement times 0.8 adds to x: with displacement 100, each
        /// sushi sits 80 units further along x.
        /// </summary>
        void TutorialGameObjecSetup1()
        {
            listOfAttr = new List<SushiAttr>();
            // The order of these entries is the belt order that steps 2, 3, 4, 5 and 6 refer to by
            // index.
            listOfAttr.Add(new SushiAttr(0, 2));
            listOfAttr.Add(new SushiAttr(5, 2));
            listOfAttr.Add(new SushiAttr(0, 2));
            listOfAttr.Add(new SushiAttr(1, 0));
                       
            //sushi
            for (int i = 0; i < listOfAttr.Count; ++i)
            {
                int beltnum = 0 ;
                SushiAttr attr = listOfAttr[i];
                if (sushiPresenter.allSushisInBelt[beltnum].Count == 0)
                {
                    sushiPresenter.CreateSushi(0, 0, beltnum, attr, beltPresenter.listOfUsingBelts[beltnum].startPos.GetComponent<RectTransform>().anchoredPosition,
                    beltPresenter.listOfUsingBelts[beltnum].parentForSushi, beltPresenter.listOfUsingBelts[beltnum].startPos.position,
                    beltPresenter.listOfUsingBelts[beltnum].endPos.position, beltPresenter.listOfUsingBelts[beltnum].time);
                    // Logs the anchored start position used for the first sushi.
                    Debug.Log("start pos for the belt: " + beltPresenter.listOfUsingBelts[beltnum].startPos.GetComponent<RectTransform>().anchoredPosition);
                }
                else
                {
                    int sushiTotal = sushiPresenter.allSushisInBelt[beltnum].Count;
                    Vector2 nextPointForStart = sushiPresenter.allSushisInBelt[beltnum][sushiTotal - 1].GetComponent<RectTransform>().anchoredPosition;
                    nextPointForStart.x -= -beltPresenter.listOfUsingBelts[beltnum].displacement * 0.8f;
                    sushiPresenter.CreateSushi(0, 0, beltnum, attr, nextPointForStart,
                    beltPresenter.listOfUsingBelts[beltnum].parentForSushi, beltPresenter.listOfUsingBelts[beltnum].startPos.position,
                    beltPresenter.listOfUsingBelts[beltnum].endPos.position, beltPresenter.listOfUsingBelts[beltnum].time);
                }
            }        
        }
    }    
}    
