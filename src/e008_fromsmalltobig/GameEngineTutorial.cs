/*
 * Runs a scripted, step-by-step interactive tutorial for one game, together with the windows shown
 * around it, on top of GameTutEngineBase. Init caches presenters from the GameGM instance and
 * wires the label click and the common UI buttons. TutorialStart then picks a goal from the saved
 * per-chapter progress list and either starts that goal or opens the finish window. Inside a goal,
 * tutGoalNum and tutStepNum select the script position: TutorialStepSetup builds the board, hints
 * and buttons for that step, and either NextStep (continue button) or Clicked (a highlighted
 * label) advances the step and reruns it. Which input is live is kept in inputEnableList, and the
 * pause, progress, skip, leave and finish windows switch it along with the time scale and the
 * saved progress list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PelraVio;
using GameCommonUI;

namespace e008_fromsmalltobig
{
    /// <summary>
    /// Shared state for all coroutines below: tutGoalNum and tutStepNum from the base class pick
    /// the script position, while goalsCount and availableTutBigChapter, set in DetermineProgress,
    /// size the goal lists that the windows show.
    /// </summary>
    public class GameEngineTutorial : GameTutEngineBase
    {
        /// <summary>
        /// Shortcuts to models and presenters of the GameGM instance, filled by SetupShortCut
        /// during Init; every method below that uses them needs Init to have run first.
        /// </summary>
        TutorialDataModel tutDataModel;
        LabelViewPresenter labelViewPresenter;
        BackgroundViewPresenter backgroundPresenter;
        CommonUI ui;

        /// <summary>
        /// Root RectTransform of the hint parent, taken in SetupShortCut.
        /// </summary>
        RectTransform uiCanvasRect;

        #region Transform buildIn functions
        /// <summary>
        /// Whether the current step waits for a label click. Only AllowGameInput sets it, so a
        /// pause that switches game input off through DisableInput leaves it intact, and
        /// _ResumeTutorial can bring game input back afterward.
        /// </summary>
        bool stepNeedGameInput = false;
        /// <summary>
        /// Created anew in Init, so calling any of the input methods before Init runs into a null
        /// list.
        /// </summary>
        List<InputGroupType> inputEnableList; // 記錄目前有哪些input是被允許的

        /// <summary>
        /// Enable相對應的input
        /// </summary>
        /// <param name="theType"></param>
        void EnableInput(InputGroupType theType)
        {
            // Added only when absent, so the list never holds duplicates and the single Remove in
            // DisableInput is enough to clear a group.
            if (!inputEnableList.Contains(theType))
            {
                inputEnableList.Add(theType);
            }
            // The game group exists only in the list and is read by Clicked; the hud and commonUI
            // groups also switch real UI state.
            if (theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(true);
            }
            if (theType == InputGroupType.commonUI)
            {
                // Common UI input is switched by the blocker's blocksRaycasts flag.
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Disable相對應的input
        /// </summary>
        /// <param name="theType"></param>
        void DisableInput(InputGroupType theType)
        {
            // Remove does nothing when the group is absent, but the UI side effects below still
            // run on every call.
            inputEnableList.Remove(theType);
            if (theType == InputGroupType.hud)
            {
                HUDViewInputUpdate(false);
            }
            if (theType == InputGroupType.commonUI)
            {
                GameGMBase<GameGM>.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
        }

        //使 HUD 可以點擊， 第一次需要手動打開
        //因為HUD裏面的UIHitBoxCallback沒做
        void HUDViewInputUpdate(bool canInput)
        {
            GameGMBase<GameGM>.instance.commonUI.hud.SetInteractable(canInput);
        }

        /// <summary>
        /// 確認類型中的Input是否被允許
        /// </summary>
        /// <param name="theType"></param>
        /// <returns></returns>
        bool CheckInputEnabled(InputGroupType theType)
        {
            if (inputEnableList.Contains(theType))
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Start and Update only defer to the base; all setup for this engine happens in Init.
        /// </summary>
        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
        }

        #region OnDestroy
        void OnDestroy()
        {
            // Drops the runtime listeners from the five base engine events when this object is
            // destroyed.
            onEngineReady.RemoveAllListeners();
            onEngineRestart.RemoveAllListeners();
            onEngineExit.RemoveAllListeners();
            onTutorialProgressUpdate.RemoveAllListeners();
            onEngineSwitch.RemoveAllListeners();
        }
        #endregion

        /// <summary>
        /// Coroutine that has to complete before TutorialStart: it awaits the base Init, fills the
        /// shortcuts that the presenter Init calls below depend on, resets the script position to
        /// -1 / -1 with goalsCount 0, creates inputEnableList, wires the events, and only then
        /// raises onEngineReady. The given background objects are applied only when the background
        /// presenter has none yet, so a repeat Init keeps the existing one.
        /// </summary>
        public IEnumerator Init(List<GameObject> background)
        {
            yield return StartCoroutine(base.Init());
            SetupShortCut();
            backgroundPresenter.Init();
            labelViewPresenter.Init();

            if (!backgroundPresenter.GetCurrentBackground())
            {
                backgroundPresenter.SetupBackground(background);
            }

            inputEnableList = new List<InputGroupType>();
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;

            AssignViewEvents();
            SetupCommonUI();

            if (onEngineReady != null)
            {
                onEngineReady.Invoke();
            }
        }

        #region Setup functions
        /// <summary>
        /// Reads everything from the GameGM instance once; later code uses both these fields and
        /// the instance directly for the same objects.
        /// </summary>
        void SetupShortCut()
        {
            backgroundPresenter = GameGMBase<GameGM>.instance.backgroundViewPresenter;
            labelViewPresenter = GameGMBase<GameGM>.instance.labelViewPresenter;
            tutDataModel = GameGMBase<GameGM>.instance.tutorialDataModel;
            ui = GameGMBase<GameGM>.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        void AssignViewEvents()
        {
            // Removing first keeps Clicked registered exactly once, even when Init runs again.
            labelViewPresenter.onLabelClickedListener.RemoveAllListeners();
            labelViewPresenter.onLabelClickedListener
            .AddListener(Clicked);
        }

        // 讓UI和HUD讀到DataClass
        void SetupCommonUI()
        {
            // The HUD gets the TutType0 layout. SetupTutorialCommonUI also receives NextStep as
            // its continue callback, which is how the continue button advances steps.
            HUDDataClass hudDataClass = new HUDDataClass();
            hudDataClass.hudType = HUDTypeName.TutType0;

            // Both window buttons replace their listeners instead of adding to them: pause opens
            // the progress window and skip opens the skip popup, each through PauseTutorial.
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onPauseBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.progressWindow);
            });

            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onSkipTutBtnClick.AddListener(() =>
            {
                PauseTutorial(TutorialWindowType.skipWindow);
            });

            GameGMBase<GameGM>.instance.commonUI.SetupTutorialCommonUI(hudDataClass, () =>
            {
                NextStep();
            });
        }
        #endregion

        #region Setup functions for tutorial levels
        /// <summary>
        /// Makes the saved progress list match totalList in length, one entry per chapter, and pads
        /// new entries with -1. For serverLevel &gt;= 0 it also rebuilds a list that is too long as
        /// all -1s, and resets to 0 any entry larger than its chapter total. Example: totalList
        /// {12, 8, 13} with saved {5, 20} gives a difference of 1; entry 1 is 20 &gt; 8 so it
        /// becomes 0, then one -1 is appended, giving {5, 0, -1}.
        /// </summary>
        public void SetTutorialProgress(int[] totalList)
        {
            //
            // if serverLevel < 0 表示使用者沒註冊
            //
            if (GameGMBase<GameGM>.instance.serverLevel < 0)
            {
                // This path only pads the list: a saved list longer than totalList makes the
                // difference negative, the loop does not run, and the extra entries stay.
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                //
                // 使用者沒註冊會跑的流程
                //
                int progreessCountDifference = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                // Example: totalList with 3 entries and a saved list with 1 entry appends two -1
                // entries.
                for (int i = 0; i < progreessCountDifference; i++)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
            //
            // if serverLevel >= 0 表示使用者有註冊
            //
            else
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress == null)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }

                int progressCountDifference = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                bool doUpdate = false; // 確認是否有東西要被更新上去

                if (progressCountDifference != 0)
                {
                    doUpdate = true;
                }

                if (progressCountDifference < 0)
                {
                    // 如果發生無法預期的錯誤，重新給value，已新的為基準，現有的值都改為-1
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    // The list is empty now, so the difference equals totalList.Length and the
                    // loop at the end fills every chapter with -1.
                    progressCountDifference = totalList.Length - GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if (progressCountDifference == 0)
                {
                    // 確認hard coded的totalList是否改變，再修該對應的值位
                    for (int i = 0; i < totalList.Length; i++)
                    {
                        // Entries are only lowered: any entry at or below its chapter total is
                        // kept as it is, -1 included.
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                            doUpdate = true;
                        }
                    }
                }
                else
                {
                    // 確認hard coded的totalList是否改變，再修該對應的值位
                    for (int i = 0; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                    {
                        // Loops over the saved length only, because totalList is longer here and
                        // its extra chapters are appended as -1 below.
                        if (totalList[i] < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i])
                        {
                            GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] = 0;
                        }
                    }
                }

                // Runs only when progressCountDifference is positive, appending one -1 for each
                // chapter the saved list lacked.
                for (int i = 0; i < progressCountDifference; i++)
                {
                    GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Add(-1);
                }
            }
        }

        /// <summary>
        /// Check if all goals are finished first time
        /// </summary>
        /// <returns></returns>
        public bool CheckIfForceTutorial()
        {
            // Returns true when chapter 0 has never been started (-1), or, when serverLevel > 0,
            // when any later chapter whose required level tutLevelList[i] is at most serverLevel
            // is still -1. A null or empty progress list gives false. Example: serverLevel 3,
            // tutLevelList {0, 2, 5}, progress {4, -1, -1}: chapter 1 qualifies because 3 >= 2, so
            // the result is true; chapter 2 would not, since 3 < 5.
            if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress != null
                && GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count > 0)
            {
                if (GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[0] == -1)
                {
                    return true;
                }
                else
                {
                    if (GameGMBase<GameGM>.instance.serverLevel > 0)
                    {
                        // tutLevelList needs at least as many entries as the progress list,
                        // because both are indexed with the same i.
                        for (int i = 1; i < GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress.Count; i++)
                        {
                            if (GameGMBase<GameGM>.instance.serverLevel >= GameGMBase<GameGM>.instance.tutorialDataModel.tutLevelList[i]
                                && GameGMBase<GameGM>.instance.tutorialDataModel.tutorialProgress[i] == -1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 只需要執行一次，用來設定教學到底要跳到哪個部分
        /// </summary>
        /// <param name="wasForcedToTutorial"></param>
        void DetermineProgress(bool wasForcedToTutorial)
        {
            // doUpdate becomes true only when a -1 entry is turned into 0; if so,
            // onTutorialProgressUpdate fires once at the end with the whole list.
            bool doUpdate = false; // 確認是否有東西要被更新上去

            //
            // if serverLevel < 0 表示尚未註冊， 第一次進來時會觸發互動教學
            //
            if (wasForcedToTutorial == true
                && tutDataModel.tutorialProgress != null
            && tutDataModel.tutorialProgress.Count > 0)
            {
                // On the forced path the starting goal is chosen here: 0 when chapter 0 is
                // untouched, and then the loop below overwrites it with the highest-index later
                // chapter that is unlocked and still -1. Example: serverLevel 3, tutLevelList {0,
                // 2, 5} and progress {-1, -1, -1} set 0 and then 1, so tutGoalNum ends at 1. If
                // nothing matches, tutGoalNum keeps its earlier value, which is -1 after Init.
                if (tutDataModel.tutorialProgress[0] == -1)
                {
                    tutGoalNum = 0;
                }

                //如果已將hardcoded的分類做完，還會進來就跳到全部玩過之後的視窗
                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    // Starts at 1 because chapter 0 was handled just above.
                    for (int i = 1; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i]
                            && tutDataModel.tutorialProgress[i] == -1)
                        {
                            tutGoalNum = i;
                        }
                    }
                }
            }

            // 重設目前game terminal的值
            if (tutDataModel.tutorialProgress != null
            && tutDataModel.tutorialProgress.Count > 0)
            {
                // goalsCount is recomputed from zero as the sum of totalList over the chapters the
                // level unlocks, and availableTutBigChapter becomes the last unlocked index; the
                // windows later size their goal lists from these two values.
                goalsCount = 0;

                //
                // 表示已註冊
                //
                if (GameGMBase<GameGM>.instance.serverLevel > 0)
                {
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        // Example: serverLevel 3, tutLevelList {0, 2, 5}, totalList {12, 8, 13}
                        // and progress {-1, -1, -1}: chapters 0 and 1 pass, so goalsCount = 20,
                        // availableTutBigChapter = 1 and progress becomes {0, 0, -1}, which
                        // triggers the update event.
                        if (GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;

                            // A chapter moves from -1 to 0 when it unlocks, and only on that
                            // change is anything saved.
                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                doUpdate = true;
                            }
                        }
                    }
                    Debug.Log("DetermineProgress: progress_list = " + JsonHandler.Serialize(tutDataModel.tutorialProgress));
                    Debug.Log("Goals count = " + goalsCount);
                }
                //
                // 表示沒有註冊
                //
                else
                {
                    // Without registration only chapter 0 is considered. It is counted on every
                    // visit, and its entry is changed to 0 only while it is still -1.
                    for (int i = 0; i < tutDataModel.tutorialProgress.Count; i++)
                    {
                        //
                        // 只有一關，如果沒有登入，不會跑完其他關卡
                        // 故，我們是寫死第一關，不良的寫法，直接改
                        //
                        if (i == 0 && GameGMBase<GameGM>.instance.serverLevel >= tutDataModel.tutLevelList[i])
                        {
                            // If serverLevel is below tutLevelList[0], nothing is counted,
                            // goalsCount stays 0, and GoalStateSetup then returns an empty array.
                            goalsCount += tutDataModel.totalList[i];
                            availableTutBigChapter = i;

                            if (tutDataModel.tutorialProgress[i] == -1)
                            {
                                tutDataModel.tutorialProgress[i] = 0;
                                doUpdate = true;
                            }
                        }
                    }
                }
            }
            //
            // 如果tutorial 已經有結果，但是沒有1或0時，就執行update progress
            //
            if (doUpdate == true)
            {
                if (onTutorialProgressUpdate != null)
                {
                    onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
                }
            }
        }

        /// <summary>
        /// 開始教學
        /// </summary>
        /// <param name="isForcedToTutorial"></param>
        /// <returns></returns>
        public IEnumerator TutorialStart(bool isForcedToTutorial)
        {
            // The order matters: the base GameStart is awaited first, then music and the start
            // animation play, and only then does DetermineProgress fix tutGoalNum, goalsCount and
            // availableTutBigChapter, which both the forced goal start and the finish window read.
            yield return StartCoroutine(GameStart());
            ui.PlayBGM(backgroundPresenter.bgm);
            backgroundPresenter.PlayStartAnim();

            DetermineProgress(isForcedToTutorial);

            // 強制教學的話直接進入第0關
            if (isForcedToTutorial)
            {
                // The forced path starts at whatever tutGoalNum DetermineProgress chose; the other
                // path shows the chapter list and lets the player pick.
                ForcedTutorial();
            }
            else
            {
                StartCoroutine(SetupFinishWindow());
            }
        }
        void ForcedTutorial()
        {
            TutorialGoalStart();
        }
        #endregion

        #region Tutorial system
        /// <summary>
        /// Handler for the play-goal button in the windows. It checks commonUI and then disables
        /// it, so a repeated click is ignored until commonUI is enabled again and a goal cannot be
        /// started twice. The scene is cleared before the new goal builds its own board.
        /// </summary>
        void TutorialGoalStartFromWindow(int goalNum)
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
        /// Starts the given goal, or the current tutGoalNum when goal is null, at step 0. Any
        /// running step coroutine and finish animation are stopped first, so two step scripts never
        /// run at once.
        /// </summary>
        void TutorialGoalStart(int? goal = null)
        {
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
                UnityEngine.Debug.LogError("Incorrect \"tutGoalNum\" !!!");
            }

            TextSetup();
            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine(tutStepIEumerator);
            // Time scale returns to 1 and game input is switched off, because step 0 is a dialog
            // step that advances through the continue button, not a label click.
            TimeScaleControl(1f);
            AllowGameInput(false);

            // The HUD becomes clickable on every goal start.
            EnableInput(InputGroupType.hud);

            // Only the forced start, with no goal given, enables commonUI here. A start from a
            // window leaves commonUI off until step 0 of TutorialStepSetup enables it for goals 0
            // to 2, one frame later.
            if (goal == null)
            {
                EnableInput(InputGroupType.commonUI);
            }
        }

        /// <summary>
        /// Runs the script for one (tutGoalNum, tutStepNum) pair and then ends; it never advances
        /// by itself. Steps that finish by showing the continue button wait for NextStep, and steps
        /// that call AllowGameInput(true) wait for Clicked on the one label whose button was turned
        /// on. Goals other than 0, 1 and 2 do nothing. WaitForSeconds here uses scaled time, unlike
        /// the WaitForSecondsRealtime used by the window transitions.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            yield return new WaitForEndOfFrame();

            switch (tutGoalNum)
            {
                case 0:

                    switch (tutStepNum)
                    {
                        // Step 0 of each goal shows the dialog and hides the continue button for
                        // one second, so the first second cannot be skipped, then shows the
                        // button.
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Builds the first board, waits a second, points the hand at label 0,
                        // turns on only that label's button and allows game input; the click then
                        // goes through Clicked, which increments the step.
                        case 1:
                            TutorialGameObjectSetup1Part1();
                            yield return new WaitForSeconds(1f);
                            var targetPosHand1 = (Vector2)labelViewPresenter.listOfLabels[0].transform.position;
                            var hintRectHand1 = HintHandFunct(targetPosHand1);
                            labelViewPresenter.listOfLabels[0].OnButton();
                            AddTutorialHintsToList(hintRectHand1);
                            AllowGameInput(true);
                            break;
                        // Steps 2 to 4 repeat the pattern for labels 1, 2 and 3, clearing the
                        // previous hand first; listOfLabels needs at least four entries here.
                        case 2:
                            ClearShownTutorialHints();
                            var targetPosHand2 = (Vector2)labelViewPresenter.listOfLabels[1].transform.position;
                            var hintRectHand2 = HintHandFunct(targetPosHand2);
                            labelViewPresenter.listOfLabels[1].OnButton();
                            AddTutorialHintsToList(hintRectHand2);
                            AllowGameInput(true);
                            break;
                        case 3:
                            ClearShownTutorialHints();
                            var targetPosHand3 = (Vector2)labelViewPresenter.listOfLabels[2].transform.position;
                            var hintRectHand3 = HintHandFunct(targetPosHand3);
                            labelViewPresenter.listOfLabels[2].OnButton();
                            AddTutorialHintsToList(hintRectHand3);
                            AllowGameInput(true);
                            break;
                        case 4:
                            ClearShownTutorialHints();
                            var targetPosHand4 = (Vector2)labelViewPresenter.listOfLabels[3].transform.position;
                            var hintRectHand4 = HintHandFunct(targetPosHand4);
                            labelViewPresenter.listOfLabels[3].OnButton();
                            AddTutorialHintsToList(hintRectHand4);
                            AllowGameInput(true);
                            break;
                        // End of a sub-round: the end animation is started without waiting for it,
                        // hints are cleared, and after one second the labels and rows are reset
                        // before the continue button comes back.
                        case 5:
                            StartCoroutine(labelViewPresenter.PlayEndAnim());
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1f);
                            ClearAllTutorialObjects();
                            ui.TutorialContinueBtnActive(true);
                            break;

                        // Second board for goal 0: a texture mask with two 334 x 443 openings at
                        // the positions of labels 0 and 3, created through Camera.main and tracked
                        // so that ClearShownTutorialHints removes it later.
                        case 6:
                            TutorialGameObjectSetup1Part2();
                            yield return new WaitForSeconds(1f);
                            RectTransform hintRect2 = null;
                            var targetPos1 = (Vector2)labelViewPresenter.listOfLabels[0].transform.position;
                            var targetPos2 = (Vector2)labelViewPresenter.listOfLabels[3].transform.position;
                            var targetSize = new Vector2(334, 443);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1, targetPos2 }, new Vector2[] { targetSize, targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // Steps 7 to 10 require clicks on labels 1, 3, 0 and 2, in that order.
                        case 7:
                            ClearShownTutorialHints();
                            var targetPosHand5 = (Vector2)labelViewPresenter.listOfLabels[1].transform.position;
                            var hintRectHand5 = HintHandFunct(targetPosHand5);
                            labelViewPresenter.listOfLabels[1].OnButton();
                            AddTutorialHintsToList(hintRectHand5);
                            AllowGameInput(true);
                            break;
                        case 8:
                            ClearShownTutorialHints();
                            var targetPosHand6 = (Vector2)labelViewPresenter.listOfLabels[3].transform.position;
                            var hintRectHand6 = HintHandFunct(targetPosHand6);
                            labelViewPresenter.listOfLabels[3].OnButton();
                            AddTutorialHintsToList(hintRectHand6);
                            AllowGameInput(true);
                            break;
                        case 9:
                            ClearShownTutorialHints();
                            var targetPosHand7 = (Vector2)labelViewPresenter.listOfLabels[0].transform.position;
                            var hintRectHand7 = HintHandFunct(targetPosHand7);
                            labelViewPresenter.listOfLabels[0].OnButton();
                            AddTutorialHintsToList(hintRectHand7);
                            AllowGameInput(true);
                            break;
                        case 10:
                            ClearShownTutorialHints();
                            var targetPosHand8 = (Vector2)labelViewPresenter.listOfLabels[2].transform.position;
                            var hintRectHand8 = HintHandFunct(targetPosHand8);
                            labelViewPresenter.listOfLabels[2].OnButton();
                            AddTutorialHintsToList(hintRectHand8);
                            AllowGameInput(true);
                            break;
                        // Final step: game input goes off, the board is cleared, and the finish
                        // animation is kept in tutFinishTickIEnumerator so that TutorialGoalStart
                        // can stop it. NextStep treats step 11 of goal 0 as the end and calls
                        // FinishTutPart(0).
                        case 11:
                            StartCoroutine(labelViewPresenter.PlayEndAnim());
                            DisableInput(InputGroupType.game);
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1f);
                            ClearAllTutorialObjects();
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                    }

                    break;
                // Goal 1 uses a single board and a mask on label 0, then a waiting step, then
                // clicks on labels 1, 2, 3 and 0, and ends at step 7.
                case 1:
                    switch (tutStepNum)
                    {
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            TutorialGameObjectSetup2();
                            yield return new WaitForSeconds(1f);
                            RectTransform hintRect2 = null;
                            var targetPos1 = (Vector2)labelViewPresenter.listOfLabels[0].transform.position;
                            var targetSize = new Vector2(334, 443);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        // This step only brings the continue button back after one second; the
                        // mask from step 1 stays until step 3 clears it.
                        case 2:
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 3:
                            ClearShownTutorialHints();
                            var targetPosHand1 = (Vector2)labelViewPresenter.listOfLabels[1].transform.position;
                            var hintRectHand1 = HintHandFunct(targetPosHand1);
                            labelViewPresenter.listOfLabels[1].OnButton();
                            AddTutorialHintsToList(hintRectHand1);
                            AllowGameInput(true);
                            break;
                        case 4:
                            ClearShownTutorialHints();
                            var targetPosHand2 = (Vector2)labelViewPresenter.listOfLabels[2].transform.position;
                            var hintRectHand2 = HintHandFunct(targetPosHand2);
                            labelViewPresenter.listOfLabels[2].OnButton();
                            AddTutorialHintsToList(hintRectHand2);
                            AllowGameInput(true);
                            break;
                        case 5:
                            ClearShownTutorialHints();
                            var targetPosHand3 = (Vector2)labelViewPresenter.listOfLabels[3].transform.position;
                            var hintRectHand3 = HintHandFunct(targetPosHand3);
                            labelViewPresenter.listOfLabels[3].OnButton();
                            AddTutorialHintsToList(hintRectHand3);
                            AllowGameInput(true);
                            break;
                        case 6:
                            ClearShownTutorialHints();
                            var targetPosHand4 = (Vector2)labelViewPresenter.listOfLabels[0].transform.position;
                            var hintRectHand4 = HintHandFunct(targetPosHand4);
                            labelViewPresenter.listOfLabels[0].OnButton();
                            AddTutorialHintsToList(hintRectHand4);
                            AllowGameInput(true);
                            break;
                        case 7:
                            StartCoroutine(labelViewPresenter.PlayEndAnim());
                            DisableInput(InputGroupType.game);
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1f);
                            ClearAllTutorialObjects();
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                    }

                    break;
                // Goal 2 uses two boards like goal 0: clicks on labels 3, 2, 0 and 1 after the
                // first, and on 1, 0, 2 and 3 after the second, ending at step 12.
                case 2:

                    switch (tutStepNum)
                    {
                        case 0:
                            EnableInput(InputGroupType.commonUI);
                            ui.TutorialDialogActive(true);
                            ui.TutorialContinueBtnActive(false);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 1:
                            TutorialGameObjectSetup3Part1();
                            yield return new WaitForSeconds(1f);
                            RectTransform hintRect2 = null;
                            var targetPos1 = (Vector2)labelViewPresenter.listOfLabels[1].transform.position;
                            var targetSize = new Vector2(334, 443);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 2:
                            ClearShownTutorialHints();
                            var targetPosHand1 = (Vector2)labelViewPresenter.listOfLabels[3].transform.position;
                            var hintRectHand1 = HintHandFunct(targetPosHand1);
                            labelViewPresenter.listOfLabels[3].OnButton();
                            AddTutorialHintsToList(hintRectHand1);
                            AllowGameInput(true);
                            break;
                        case 3:
                            ClearShownTutorialHints();
                            var targetPosHand2 = (Vector2)labelViewPresenter.listOfLabels[2].transform.position;
                            var hintRectHand2 = HintHandFunct(targetPosHand2);
                            labelViewPresenter.listOfLabels[2].OnButton();
                            AddTutorialHintsToList(hintRectHand2);
                            AllowGameInput(true);
                            break;
                        case 4:
                            ClearShownTutorialHints();
                            var targetPosHand3 = (Vector2)labelViewPresenter.listOfLabels[0].transform.position;
                            var hintRectHand3 = HintHandFunct(targetPosHand3);
                            labelViewPresenter.listOfLabels[0].OnButton();
                            AddTutorialHintsToList(hintRectHand3);
                            AllowGameInput(true);
                            break;
                        case 5:
                            ClearShownTutorialHints();
                            var targetPosHand4 = (Vector2)labelViewPresenter.listOfLabels[1].transform.position;
                            var hintRectHand4 = HintHandFunct(targetPosHand4);
                            labelViewPresenter.listOfLabels[1].OnButton();
                            AddTutorialHintsToList(hintRectHand4);
                            AllowGameInput(true);
                            break;
                        case 6:
                            StartCoroutine(labelViewPresenter.PlayEndAnim());
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1f);
                            ClearAllTutorialObjects();
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 7:
                            TutorialGameObjectSetup3Part2();
                            yield return new WaitForSeconds(1f);
                            // These locals were declared in case 1 of this switch; C# scopes
                            // switch-section declarations to the whole switch block, so they are
                            // reassigned here instead of being declared again.
                            hintRect2 = null;
                            targetPos1 = (Vector2)labelViewPresenter.listOfLabels[1].transform.position;
                            targetSize = new Vector2(334, 443);
                            hintRect2 = ui.CreateTextureMask(Camera.main, new Vector2[] { targetPos1 }, new Vector2[] { targetSize }, ui.tutorHintsParent);
                            AddTutorialHintsToList(hintRect2);
                            yield return new WaitForSeconds(1f);
                            ui.TutorialContinueBtnActive(true);
                            break;
                        case 8:
                            ClearShownTutorialHints();
                            var targetPosHand5 = (Vector2)labelViewPresenter.listOfLabels[1].transform.position;
                            var hintRectHand5 = HintHandFunct(targetPosHand5);
                            labelViewPresenter.listOfLabels[1].OnButton();
                            AddTutorialHintsToList(hintRectHand5);
                            AllowGameInput(true);
                            break;
                        case 9:
                            ClearShownTutorialHints();
                            var targetPosHand6 = (Vector2)labelViewPresenter.listOfLabels[0].transform.position;
                            var hintRectHand6 = HintHandFunct(targetPosHand6);
                            labelViewPresenter.listOfLabels[0].OnButton();
                            AddTutorialHintsToList(hintRectHand6);
                            AllowGameInput(true);
                            break;
                        case 10:
                            ClearShownTutorialHints();
                            var targetPosHand7 = (Vector2)labelViewPresenter.listOfLabels[2].transform.position;
                            var hintRectHand7 = HintHandFunct(targetPosHand7);
                            labelViewPresenter.listOfLabels[2].OnButton();
                            AddTutorialHintsToList(hintRectHand7);
                            AllowGameInput(true);
                            break;
                        case 11:
                            ClearShownTutorialHints();
                            var targetPosHand8 = (Vector2)labelViewPresenter.listOfLabels[3].transform.position;
                            var hintRectHand8 = HintHandFunct(targetPosHand8);
                            labelViewPresenter.listOfLabels[3].OnButton();
                            AddTutorialHintsToList(hintRectHand8);
                            AllowGameInput(true);
                            break;
                        case 12:
                            StartCoroutine(labelViewPresenter.PlayEndAnim());
                            DisableInput(InputGroupType.game);
                            ClearShownTutorialHints();
                            yield return new WaitForSeconds(1f);
                            ClearAllTutorialObjects();
                            tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                            yield return StartCoroutine(tutFinishTickIEnumerator);
                            ui.TutorialContinueBtnActive(true);
                            break;
                    }

                    break;


                default:
                    break;
            }

        }

        /// <summary>
        /// Handler for the continue button. The last step of each goal (11, 7 and 12 for goals 0, 1
        /// and 2) hides the dialog and finishes the goal; any other step advances by one, updates
        /// the text and starts the next step script. These numbers have to match the last case of
        /// each goal in TutorialStepSetup.
        /// </summary>
        public void NextStep()
        {
            switch (tutGoalNum)
            {
                case 0:
                    switch (tutStepNum)
                    {
                        case 11:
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
                case 1:
                    switch (tutStepNum)
                    {
                        case 7:
                            ui.TutorialDialogActive(false);
                            FinishTutPart(1);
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
                case 2:
                    switch (tutStepNum)
                    {
                        case 12:
                            ui.TutorialDialogActive(false);
                            FinishTutPart(2);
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
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the hint for the current step together with a counter based on the hint array
        /// length. Example: step index 3 with 12 hints gives "步驟 4 / 12". tutGoalNum and tutStepNum
        /// must be valid indexes into tutString and hintTxt.
        /// </summary>
        void TextSetup()
        {
            ui.TutorialTextSetup(tutDataModel.tutString[tutGoalNum].hintTxt[tutStepNum], "步驟 " + (tutStepNum + 1).ToString() + " / " + tutDataModel.tutString[tutGoalNum].hintTxt.Length.ToString());
        }

        /// <summary>
        /// Handler for label clicks from labelViewPresenter. It acts only while the game group is
        /// enabled and the label reports canClick, and it switches game input off first, so a
        /// second click that arrives before the next step cannot advance twice. A correct click
        /// plays the correct sound, runs the label's click and colour animation with the first
        /// entry of correctOrWrongColor, and moves to the next step. Clicks that fail the check are
        /// ignored.
        /// </summary>
        void Clicked(LabelView lv, UnityEngine.EventSystems.PointerEventData ped)
        {
            if (inputEnableList.Contains(InputGroupType.game) && lv.canClick == true)
            {
                AllowGameInput(false);
                GameGMBase<GameGM>.instance.commonUI.PlaySFX(CommonGameSoundType.correct, 0);
                lv.AfterClick();
                lv.CorrectClickedAnim(labelViewPresenter.correctOrWrongColor[0]);
                tutStepNum++;
                TextSetup();
                tutStepIEumerator = TutorialStepSetup();
                StartCoroutine(tutStepIEumerator);
            }
        }

        /// <summary>
        /// Use this instead of EnableInput or DisableInput for the game group whenever a step needs
        /// or ends a click, so that stepNeedGameInput stays in step and a resume restores game
        /// input.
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
        /// Tracks a hint so it can be hidden on pause and destroyed at the next step.
        /// </summary>
        void AddTutorialHintsToList(RectTransform theObject)
        {
            ui.shownTutorHintList.Add(theObject);
        }

        /// <summary>
        /// Destroys tracked hints from back to front so that RemoveAt never shifts an entry not yet
        /// visited, then destroys every child of tutorHintsParent as well, tracked or not. Unity
        /// defers Destroy to the end of the frame, so the child count does not shrink during the
        /// second loop.
        /// </summary>
        void ClearShownTutorialHints()
        {
            for (int i = ui.shownTutorHintList.Count - 1; i >= 0; i--)
            {
                var node = ui.shownTutorHintList[i].gameObject;
                ui.shownTutorHintList.RemoveAt(i);
                Destroy(node);
            }

            for (int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ui.tutorHintsParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Resets labels and rows in the presenter; hints are handled separately by
        /// ClearShownTutorialHints.
        /// </summary>
        void ClearAllTutorialObjects()
        {
            labelViewPresenter.ResetLabel();
            labelViewPresenter.ResetRow();
        }

        /// <summary>
        /// Hides or shows the tracked hints without destroying them; pause and resume use it.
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

        /// <summary>
        /// Finishing a goal sets any still-negative progress entries before index tutGoalNum to 0,
        /// then opens the progress window in finished mode, where GoalStateSetup adds the completed
        /// goal to the saved count. Example: tutGoalNum 2 with progress {-1, -1, -1} becomes {0, 0,
        /// -1} before the window is built.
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
        #endregion


        #region Pause Resume for opening window during tutorial
        /// <summary>
        /// Freezes the current step: all three input groups go off, the time scale goes to 0, the
        /// HUD plays out, the dialog and hints are hidden, and the requested window opens. Game
        /// input is switched off with DisableInput instead of AllowGameInput, so stepNeedGameInput
        /// still records whether the step was waiting for a click.
        /// </summary>
        void PauseTutorial(TutorialWindowType _type)
        {
            UnityEngine.Debug.Log("PauseTutorial: " + _type);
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
        /// Closes the window and waits for onActiveTutorWindowOut; the listener is replaced rather
        /// than added, so only this wait sees the event. Once it fires, the HUD, dialog and hints
        /// return, the time scale goes back to 1, and commonUI, game (only if the step needed it)
        /// and hud input are enabled again.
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
            yield return new WaitUntil(() => finishAnim);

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

        /// <summary>
        /// Builds and shows the progress window for goal currentPart. finished is true after a goal
        /// ends and false when the window comes from a pause; playHUDAnim is false when switching
        /// back from the leave window. commonUI input comes back only after the window coroutine
        /// has finished.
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
            // GoalStateSetup runs before the count below and can raise one chapter's progress by
            // one, so both the count and the saved list already include the goal just finished.
            data.goalStates = GoalStateSetup(currentPart, finished);
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGMBase<GameGM>.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[0].layoutGroupParent;
            data.subtitleTxt = GameGMBase<GameGM>.instance.tutorialDataModel.gameChineseName;

            // Sums progress over chapters 0 to availableTutBigChapter, skipping entries below 1
            // such as -1. Example: progress {12, 3, -1} with availableTutBigChapter 1 and
            // goalsCount 20 gives a count of 15 and the text "15 / 20" inside size and colour
            // rich-text tags.
            int count = 0;

            for (int i = 0; i < availableTutBigChapter + 1; i++)
            {
                if (tutDataModel.tutorialProgress[i] >= 1)
                {
                    count += tutDataModel.tutorialProgress[i];
                }
            }
            data.progressTxt = "教學進度  <size=60>" + "<color=" + "#115B74FF" + ">"
                + count.ToString() + " / " + goalsCount.ToString() + "</color></size>";

            // The window lists one more chapter than the last available index.
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            //Button Functions
            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            // The play button inside the window starts a chosen goal through
            // TutorialGoalStartFromWindow, which first checks that commonUI is enabled.
            ui.onPlayTutorGoalBtnClick.AddListener(TutorialGoalStartFromWindow);

            // After a goal ends, the choice depends only on the last available chapter: while its
            // progress is below its total, the window offers exit or the next goal (currentPart +
            // 1); otherwise a single button leads to the finish window and no left action is set.
            if (finished)
            {
                if (tutDataModel.tutorialProgress[availableTutBigChapter] < tutDataModel.totalList[availableTutBigChapter])
                {
                    //在完成目前目標後，還有後續tutorial可玩玩
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";

                    data.rightAction = () =>
                    {
                        ui.CloseActiveWindow();
                        // The window is closed before the next goal starts;
                        // TutorialGoalStartFromWindow needs commonUI enabled, which it is once
                        // SetupProgressWindow has finished.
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
                // Window opened by a pause: leaving first goes through the leave confirmation
                // window, and continuing resumes the paused step.
                data.leftAction = SwitchWindowToLeaveWindow;
                data.leftString = "離開";

                data.rightAction = () =>
                {
                    ResumeTutorial();
                };
                data.rightString = "繼續教學";
            }

            yield return StartCoroutine(ui.SetupProgressWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Shows the chapter list without a current goal, so GoalStateSetup only reports states and
        /// changes no progress. allFinish is true only when every chapter from 0 to
        /// availableTutBigChapter has progress at least equal to its total, because the loop breaks
        /// at the first chapter that falls short. Example: progress {12, 5} with totals {12, 8}
        /// breaks at index 1, so the not-finished text is shown.
        /// </summary>
        IEnumerator SetupFinishWindow()
        {
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = tutDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            // The finish window goes into the second entry of tutorWindowList, while the progress
            // window uses the first.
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

            //Button Functions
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
        /// The skip and leave popups both wait one frame, take their data from SkipWindowSetting or
        /// LeaveWindowSetting with a confirm and a cancel action, and enable commonUI only after
        /// the popup has been set up.
        /// </summary>
        IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = SkipWindowSetting(LeaveTutToGameFromSkipPopUp, ResumeTutorial);

            yield return StartCoroutine(ui.SetupSkipTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();

            TutorialWindowDataClass data = LeaveWindowSetting(ExitEngine, () =>
            {
                // Cancelling the leave popup returns to the progress window for the current goal
                // in paused mode.
                SwitchWindowToProgressWindow(tutGoalNum, false);
            });

            yield return StartCoroutine(ui.SetupLeaveTutWindow(data));

            EnableInput(InputGroupType.commonUI);
        }

        /// <summary>
        /// Returns one state for each of the goalsCount goals, flattened across chapters. For goal
        /// i the inner loop subtracts chapter totals to find its chapter (bigChapterCount), and
        /// subtractValue is the total of all earlier chapters, so i - subtractValue is the goal's
        /// index inside its chapter, which is then compared with that chapter's progress.
        /// </summary>
        TutorialGoalStateType[] GoalStateSetup(int? _currentPart = null, bool setupForFinishedTutorial = false)
        {
            TutorialGoalStateType[] returnList = new TutorialGoalStateType[goalsCount];
            int bigChapterCount = 0;
            bool doUpdate = false; //check if there's anything to be updated

            for (int i = 0; i < goalsCount; i++)
            {
                // Example: totalList {12, 8}, goalsCount 20 and i = 14: 14 >= 12 leaves 2, and 2 <
                // 8 stops at chapter 1, so subtractValue = 12 and the index inside the chapter is
                // 2.
                int tempValue = i;

                for (int j = 0; j < availableTutBigChapter + 1; j++)
                {
                    if (tempValue >= tutDataModel.totalList[j])
                    {
                        tempValue -= tutDataModel.totalList[j];
                    }
                    else
                    {
                        bigChapterCount = j;
                        break;
                    }
                }

                // Both branches below compute the same sum, the totals of all chapters before
                // bigChapterCount.
                int subtractValue = 0;

                //Calculate largest subtractValue in all smaller tutorial chapter
                if (_currentPart != null && i == _currentPart)
                {
                    for (int h = 0; h < bigChapterCount; h++)
                    {
                        subtractValue += tutDataModel.totalList[h];
                    }
                }
                else
                {
                    for (int h = 0; h < bigChapterCount; h++)
                    {
                        subtractValue += tutDataModel.totalList[h];
                    }
                }

                // In finished mode the current goal counts as done when progress is below its
                // in-chapter index plus one: progress goes up by one and the goal is marked
                // waitForFinishAnim. Example: currentPart 14, progress[1] = 2 and index 2 give 2 <
                // 3, so progress becomes 3. Goals with a lower index are finished, the goal whose
                // index equals progress is notFinished only if no raise happened earlier in this
                // pass, and the rest are notOpened; after the raise above, goal 15 (index 3,
                // progress 3) is notOpened.
                if (setupForFinishedTutorial)
                {
                    if (_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[bigChapterCount] < _currentPart.Value - subtractValue + 1)
                    {
                        tutDataModel.tutorialProgress[bigChapterCount]++;
                        returnList[i] = TutorialGoalStateType.waitForFinishAnim;
                        doUpdate = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterCount] > i - subtractValue)
                    {
                        returnList[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterCount] == i - subtractValue && !doUpdate)
                    {
                        returnList[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        returnList[i] = TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // In paused mode a raise happens only when progress is strictly below the
                    // in-chapter index itself, so when progress equals the index of the goal being
                    // played, that goal shows as notFinished and nothing is raised.
                    if (_currentPart != null && i == _currentPart.Value && tutDataModel.tutorialProgress[bigChapterCount] < _currentPart.Value - subtractValue)
                    {
                        tutDataModel.tutorialProgress[bigChapterCount]++;
                        returnList[i] = TutorialGoalStateType.waitForFinishAnim;
                        doUpdate = true;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterCount] > i - subtractValue)
                    {
                        returnList[i] = TutorialGoalStateType.finished;
                    }
                    else if (tutDataModel.tutorialProgress[bigChapterCount] == i - subtractValue)
                    {
                        returnList[i] = TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        returnList[i] = TutorialGoalStateType.notOpened;
                    }
                }
            }

            // Any raise is reported once through onTutorialProgressUpdate with the whole list.
            if (doUpdate == true)
            {
                if (onTutorialProgressUpdate != null)
                {
                    onTutorialProgressUpdate.Invoke(tutDataModel.tutorialProgress);
                }
            }


            return returnList;
        }

        void ProgressWindowToFinishWindow()
        {
            StartCoroutine(_ProgressWindowToFinishWindow());
        }

        /// <summary>
        /// Window switches run in three stages: commonUI goes off so no button works during the
        /// transition, the UI transition plays, and a 0.8 second wait passes before the next window
        /// is built. WaitForSecondsRealtime ignores Time.timeScale, unlike the WaitForSeconds used
        /// in the step scripts.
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

        /// <summary>
        /// Plays the UI exit, waits 0.5 seconds of real time, then raises onEngineExit.
        /// </summary>
        void ExitEngine()
        {
            StartCoroutine(_ExitEngine());
        }

        IEnumerator _ExitEngine()
        {
            ui.TutorialExitEngine();
            yield return new WaitForSecondsRealtime(0.5f);

            if (onEngineExit != null)
            {
                onEngineExit.Invoke();
            }
        }
        #endregion

        #region in-game restart
        void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine(_LeaveTutToGameFromFinishWindow());
        }

        /// <summary>
        /// Leaving for the game waits in turn for the tutorial window to go out, for the background
        /// restart animation plus 0.5 seconds of real time, and for the end of the restart popup;
        /// each wait uses a captured flag set by a replaced listener. After that the scene is
        /// cleared, all coroutines on this object are stopped, the time scale is set to 1 and
        /// onEngineSwitch fires.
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

            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd
            .AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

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
        /// Same sequence as _LeaveTutToGameFromFinishWindow, except that it starts from the skip
        /// popup's closing transition.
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

            yield return new WaitUntil(() => finishAnim);

            backgroundPresenter.PlayRestartAnim();

            yield return new WaitForSecondsRealtime(0.5f);
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGMBase<GameGM>.instance.commonUI.onRestartPopupEnd
            .AddListener(() =>
            {
                afterRestartPopupShown = true;
            });
            GameGMBase<GameGM>.instance.commonUI.ShowRestartPopup();

            yield return new WaitUntil(() => afterRestartPopupShown);

            GameReset();
            TimeScaleControl(1);
            if (onEngineSwitch != null)
            {
                onEngineSwitch.Invoke();
            }
        }
        #endregion

        #region GameReset
        /// <summary>
        /// StopAllCoroutines also ends any step script or finish animation still running on this
        /// object.
        /// </summary>
        void GameReset()
        {
            UnityEngine.Debug.Log("Reset Game");
            SceneClear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Removes the board and all hints; used when a goal restarts from a window and on reset.
        /// </summary>
        void SceneClear()
        {
            ClearAllTutorialObjects();
            ClearShownTutorialHints();
        }
        #endregion

        IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine(CheckAnswer());
        }

        int CountMatchedConnectPoints()
        {
            int countMatched = 0;

            return countMatched;
        }
        #region TutorialGameObjectSetup functions

        /// <summary>
        /// Builds the first goal 0 board: rows from CreateRow(3, 2), four labels and two empties,
        /// each label coloured from genColorPool[0..1, 0..1], since Random.Range with int arguments
        /// excludes its upper bound. All buttons start off so that a step can enable exactly one,
        /// and the start animation plays last.
        /// </summary>
        void TutorialGameObjectSetup1Part1()
        {
            labelViewPresenter.ResetRow();
            labelViewPresenter.CreateRow(3, 2);
            labelViewPresenter.EnableLayouts();

            var attr = new LabelAttr("0", 0);
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr("1", 1);
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(1);
            attr = new LabelAttr("2", 2);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr("3", 3);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(2);

            foreach (var node in labelViewPresenter.listOfLabels)
            {
                node.OffButton();
            }

            labelViewPresenter.PlayStartAnim();
        }

        /// <summary>
        /// Second goal 0 board with the same layout calls but different labels; unlike
        /// TutorialGameObjectSetup1Part1 it does not call EnableLayouts.
        /// </summary>
        void TutorialGameObjectSetup1Part2()
        {
            labelViewPresenter.ResetRow();
            labelViewPresenter.CreateRow(3, 2);

            var attr = new LabelAttr(tutDataModel.chineseWords[0, 5], 5);
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr("3", 3);
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(1);
            attr = new LabelAttr("6", 6);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr("dice", 4);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(2);

            foreach (var node in labelViewPresenter.listOfLabels)
            {
                node.OffButton();
            }

            labelViewPresenter.PlayStartAnim();
        }

        /// <summary>
        /// Board for goal 1, built the same way as the goal 0 boards; some label text comes from
        /// tutDataModel.chineseWords.
        /// </summary>
        void TutorialGameObjectSetup2()
        {
            labelViewPresenter.ResetRow();
            labelViewPresenter.CreateRow(3, 2);
            labelViewPresenter.EnableLayouts();

            var attr = new LabelAttr("4+5", 12);
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr("6", 6);
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(1);
            attr = new LabelAttr("dice", 7);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr(tutDataModel.chineseWords[0, 8], 8);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(2);

            foreach (var node in labelViewPresenter.listOfLabels)
            {
                node.OffButton();
            }

            labelViewPresenter.PlayStartAnim();
        }

        /// <summary>
        /// First goal 2 board; one label passes a third LabelAttr argument, built here from
        /// chineseWords plus a suffix.
        /// </summary>
        void TutorialGameObjectSetup3Part1()
        {
            labelViewPresenter.ResetRow();
            labelViewPresenter.CreateRow(3, 2);
            labelViewPresenter.EnableLayouts();

            var attr = new LabelAttr(tutDataModel.chineseWords[1, 1] + tutDataModel.chineseWords[0, 2], 12);
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr("70", 14, tutDataModel.chineseWords[0, 2] + "折");
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(1);
            attr = new LabelAttr("dice", 10);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr("8", 8);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(2);

            foreach (var node in labelViewPresenter.listOfLabels)
            {
                node.OffButton();
            }

            labelViewPresenter.PlayStartAnim();
        }

        /// <summary>
        /// Second goal 2 board, again without EnableLayouts.
        /// </summary>
        void TutorialGameObjectSetup3Part2()
        {
            labelViewPresenter.ResetRow();
            labelViewPresenter.CreateRow(3, 2);

            var attr = new LabelAttr("19", 19);
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr("80", 16, "-80%");
            labelViewPresenter.InitLabel(attr, 0, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(1);
            attr = new LabelAttr("dice", 22);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            attr = new LabelAttr(tutDataModel.chineseWords[1, 2] + tutDataModel.chineseWords[0, 5], 25);
            labelViewPresenter.InitLabel(attr, 1, labelViewPresenter.genColorPool[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)]);
            labelViewPresenter.InitEmpty(2);

            foreach (var node in labelViewPresenter.listOfLabels)
            {
                node.OffButton();
            }

            labelViewPresenter.PlayStartAnim();
        }

        /// <summary>
        /// Creates the pointing-hand hint at a world position through Camera.main under
        /// tutorHintsParent, tilts it 45 degrees about z, and returns it so the caller can track it
        /// with AddTutorialHintsToList.
        /// </summary>
        RectTransform HintHandFunct(Vector2 targetPosHand)
        {
            var tempRect = ui.CreateClickHand(Camera.main, targetPosHand, parent: ui.tutorHintsParent);
            tempRect.Rotate(0, 0, 45);
            return tempRect;
        }
        #endregion
    }
}
