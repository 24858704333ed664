/*
 * Runs an interactive tutorial for a ship-and-wave choice game on top of GameTutEngineBase. Init
 * caches presenters from GameGM.instance and wires events; TutorialStart then settles chapter
 * progress and either forces a tutorial goal or opens the finish window. Each goal moves through
 * numbered steps: TutorialStepSetup builds the scene for the current tutStepNum, and NextStep or a
 * correct button click advances it. Progress lives in the shared tutorialProgress list, which
 * methods here pad, open and increment, reporting changes through onTutorialProgressUpdate. Pause,
 * progress, skip, leave and finish windows hand control to one another, while inputEnableList
 * decides which of the game, HUD and common UI input groups may act.
 */
using DG.Tweening;
using PelraVio;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace l003_sailboat
{
    public class GameEngineTutorial : GameTutEngineBase
    {
        private TutorialDataModel tutDataModel;
        private BackgroundViewPresenter backgroundPresenter;
        private ButtonViewPresenter buttonPresenter;
        private ShipViewPresenter shipPresenter;
        private WaveView waveView;
        private GameCommonUI.CommonUI ui;
        private RectTransform uiCanvasRect;

        /// <summary>
        /// Ship position on a 0..timeLimit scale. ShipSlowMoveBack lowers it and ShipFastMoveFront
        /// starts from its value, so the ship resumes from wherever the drift left it.
        /// </summary>
        private float shipTimer = 0;
        /// <summary>
        /// Length of the ship scale, used as a divisor. It stays 0 until TutorialGameObjectSetup1
        /// sets it, so the ship coroutines that divide by it must not start earlier.
        /// </summary>
        private float timeLimit = 0;
        /// <summary>
        /// The ship coroutine currently running, kept so it can be stopped before another replaces
        /// it or when the scene is cleared.
        /// </summary>
        private IEnumerator shipMovement = null;
        /// <summary>
        /// Remembers whether the current step wants game input, so _ResumeTutorial can restore the
        /// game group after a pause instead of always enabling it.
        /// </summary>
        private bool stepNeedGameInput = false;

        /// <summary>
        /// Input groups that are currently enabled. It is created in Init, so any EnableInput,
        /// DisableInput or CheckInputEnabled call before Init throws on null.
        /// </summary>
        List<InputGroupType> inputEnableList = null;
        #region For Input Enabling   

        /// <summary>
        /// Adds the group at most once, so a single DisableInput always removes it fully. HUD and
        /// common UI groups also switch their real UI interactivity; the game group lives only in
        /// the list and is read by ButtonClicked.
        /// </summary>
        private void EnableInput( InputGroupType theType )
        {
            if( !inputEnableList.Contains( theType ) )
            {
                inputEnableList.Add( theType );
            }
            if( theType == InputGroupType.hud )
            {
                HUDViewInputUpdate( true );
            }
            if( theType == InputGroupType.commonUI )
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = true;
            }
        }

        private void DisableInput( InputGroupType theType )
        {
            // List.Remove does nothing if the group is absent, so disabling an already disabled
            // group is harmless.
            inputEnableList.Remove( theType );
            if( theType == InputGroupType.hud )
            {
                HUDViewInputUpdate( false );
            }
            if( theType == InputGroupType.commonUI )
            {
                GameGM.instance.commonUI.uiBlocker.blocksRaycasts = false;
            }
        }

        private void HUDViewInputUpdate( bool canInput )
        {
            GameGM.instance.commonUI.hud.SetInteractable( canInput );
        }

        /// <summary>
        /// Callers use this as a one-shot gate: TutorialGoalStartFromWindow checks it and then
        /// disables the group, so a second click on the same window is ignored.
        /// </summary>
        private bool CheckInputEnabled( InputGroupType theType )
        {
            if( inputEnableList.Contains( theType ) == true )
            {
                return true;
            }
            return false;
        }
        #endregion

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {            
            base.Update();
        }

        /// <summary>
        /// Clears every subscriber of the five engine events, so outside listeners are no longer
        /// called through a destroyed engine.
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
        /// Order matters: SetupShortCut must fill the presenter fields before their Init calls, and
        /// the goal and step numbers are reset to -1 before onEngineReady tells listeners the
        /// engine can start.
        /// </summary>
        public IEnumerator Init( List<GameObject> background )
        {
            yield return StartCoroutine( base.Init() );
            SetupShortCut();
            
            buttonPresenter.Init();
            shipPresenter.Init();
            backgroundPresenter.Init();
            // Keeps any background that is already present and builds the passed list only when
            // none exists.
            if( backgroundPresenter.GetCurrentBackground() == false )
            {
                backgroundPresenter.SetupBackground( background );
            }
            
            inputEnableList = new List<InputGroupType>();

            // -1 marks no goal selected. TextSetup would index out of range with it, so a goal
            // must be chosen by DetermineProgress or TutorialGoalStart first.
            tutGoalNum = -1;
            tutStepNum = -1;
            goalsCount = 0;
            AssignViewEvents();
            SetupCommonUI();
            onEngineReady?.Invoke();
        }

        private void SetupShortCut()
        {
            tutDataModel = GameGM.instance.tutorialDataModel;
            buttonPresenter = GameGM.instance.buttonPresenter;
            backgroundPresenter = GameGM.instance.backgroundViewPresenter;
            shipPresenter = GameGM.instance.shipPresenter;
            waveView = GameGM.instance.waveView;
            ui = GameGM.instance.commonUI;
            uiCanvasRect = ui.tutorHintsParent.root.GetComponent<RectTransform>();
        }

        private void AssignViewEvents()
        {
            // Listeners are replaced, not added, so repeated Init calls never make one click run
            // ButtonClicked twice.
            buttonPresenter.onButtonClicked.RemoveAllListeners();
            buttonPresenter.onButtonClicked.AddListener( ButtonClicked );
        }

        private void SetupCommonUI()
        {
            HUDDataClass hData = new HUDDataClass();
            hData.hudType = HUDTypeName.TutType0;
            
            GameGM.instance.commonUI.onPauseBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onPauseBtnClick.AddListener( () => { PauseTutorial( GameCommonUI.TutorialWindowType.progressWindow ); } );

            GameGM.instance.commonUI.onSkipTutBtnClick.RemoveAllListeners();
            GameGM.instance.commonUI.onSkipTutBtnClick.AddListener( () => { PauseTutorial( GameCommonUI.TutorialWindowType.skipWindow ); } );
            // NextStep is handed over as the callback the common UI uses to advance the tutorial.
            GameGM.instance.commonUI.SetupTutorialCommonUI( hData, NextStep );
        }

        #region Tutorial
        /// <summary>
        /// Makes tutorialProgress as long as totalList, with -1 marking a chapter never opened. A
        /// non-negative entry counts finished goals in that chapter. A negative serverLevel only
        /// pads the list and leaves a longer list untouched.
        /// </summary>
        public void SetTutorialProgress( int[] totalList )
        {
            if( GameGM.instance.serverLevel < 0 ) // Debug
            {
                if( GameGM.instance.tutorialDataModel.tutorialProgress == null )
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }
                int num = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                for( int i = 0; i < num; i++ )
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add( -1 );
                }
            }
            else
            {
                if( GameGM.instance.tutorialDataModel.tutorialProgress == null )
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                }
                int num = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;

                // A saved list longer than totalList is discarded and rebuilt as all -1.
                if( num < 0 )
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress = new List<int>();
                    num = totalList.Length - GameGM.instance.tutorialDataModel.tutorialProgress.Count;
                }
                else if( num == 0 )
                {
                    // An entry above its chapter's goal total is reset to 0, not capped. Example:
                    // totals {6,4} and progress {7} give num 1; entry 0 becomes 0 and one -1 is
                    // appended, giving {0,-1}.
                    for( int i = 0; i < totalList.Length; i++ )
                    {
                        if( totalList[ i ] < GameGM.instance.tutorialDataModel.tutorialProgress[ i ] )
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[ i ] = 0;
                        }
                    }
                }
                else
                {
                    for( int i = 0; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++ )
                    {
                        if( totalList[ i ] < GameGM.instance.tutorialDataModel.tutorialProgress[ i ] )
                        {
                            GameGM.instance.tutorialDataModel.tutorialProgress[ i ] = 0;
                        }
                    }
                }

                for( int i = 0; i < num; i++ )
                {
                    GameGM.instance.tutorialDataModel.tutorialProgress.Add( -1 );
                }
            }
        }

        /// <summary>
        /// Returns true when chapter 0 was never opened, regardless of level. For a positive
        /// serverLevel it also returns true when any later chapter's level requirement is met but
        /// that chapter is still -1.
        /// </summary>
        public bool CheckIfForceTutorial()
        {
            if( GameGM.instance.tutorialDataModel.tutorialProgress != null
                && GameGM.instance.tutorialDataModel.tutorialProgress.Count > 0 )
            {
                if( GameGM.instance.tutorialDataModel.tutorialProgress[ 0 ] == -1 )
                {
                    return true;
                }
                // Check new things to teach.
                if( GameGM.instance.serverLevel > 0 )
                {
                    for( int i = 1; i < GameGM.instance.tutorialDataModel.tutorialProgress.Count; i++ )
                    {
                        if( ( GameGM.instance.serverLevel >= GameGM.instance.tutorialDataModel.tutLevelList[ i ] )
                            && ( GameGM.instance.tutorialDataModel.tutorialProgress[ i ] == -1 ) )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Chooses the goal to force, totals the goals of unlocked chapters, records the last
        /// unlocked chapter index, and opens (sets to 0) unlocked chapters still at -1. The event
        /// fires only if an entry actually changed.
        /// </summary>
        private void DetermineProgress( bool wasForcedToTutorial )
        {
            bool changed = false;
            if( wasForcedToTutorial
                && tutDataModel.tutorialProgress != null
                && tutDataModel.tutorialProgress.Count > 0 )
            {
                if( tutDataModel.tutorialProgress[ 0 ] == -1 )
                {
                    tutGoalNum = 0;
                }
                // Every later chapter that is unlocked and unopened overwrites tutGoalNum, so the
                // last such index wins over 0. Example: level 5, tutLevelList {0,3,8}, progress
                // {2,-1,-1} gives tutGoalNum 1.
                if( GameGM.instance.serverLevel > 0 )
                {
                    // Check new things to teach.
                    for( int i = 1; i < tutDataModel.tutorialProgress.Count; i++ )
                    {
                        if( ( GameGM.instance.serverLevel >= tutDataModel.tutLevelList[ i ] )
                            && ( tutDataModel.tutorialProgress[ i ] == -1 ) )
                        {
                            tutGoalNum = i;
                        }
                    }
                }
            }
            if( tutDataModel.tutorialProgress != null
                && tutDataModel.tutorialProgress.Count > 0 )
            {
                // Reset before summing, so repeated calls do not grow it. With the example above
                // and totals {6,4,5}, goalsCount is 10, availableTutBigChapter is 1, and progress
                // becomes {2,0,-1}.
                goalsCount = 0;
                if( GameGM.instance.serverLevel > 0 )
                {
                    for( int i = 0; i < tutDataModel.tutorialProgress.Count; i++ )
                    {
                        if( GameGM.instance.serverLevel >= tutDataModel.tutLevelList[ i ] )
                        {
                            goalsCount += tutDataModel.totalList[ i ];
                            // The last index whose level requirement is met, not necessarily the
                            // count of chapters minus one. Later loops run
                            // 0..availableTutBigChapter and assume every chapter in that range is
                            // unlocked.
                            availableTutBigChapter = i; // The latest tut chapter could be played.
                            if( tutDataModel.tutorialProgress[ i ] == -1 )
                            {
                                tutDataModel.tutorialProgress[ i ] = 0;
                                changed = true;
                            }
                        }
                    }
                    Debug.Log( "DetermineProgress: progress_list = " + JsonHandler.Serialize( tutDataModel.tutorialProgress ) );
                    Debug.Log( "Goals count = " + goalsCount );
                }
                else // For Debug
                {
                    // Debug levels only consider chapter 0. goalsCount and availableTutBigChapter
                    // are set on every call; it is opened only if it was still -1.
                    for( int i = 0; i < tutDataModel.tutorialProgress.Count; i++ )
                    {
                        // A serverLevel of 0 also lands in this branch, since the other branch
                        // needs a positive level.
                        if( i == 0 )
                        {
                            if( GameGM.instance.serverLevel >= tutDataModel.tutLevelList[ i ] )
                            {
                                goalsCount += tutDataModel.totalList[ i ];
                                availableTutBigChapter = i;
                                if( tutDataModel.tutorialProgress[ i ] == -1 )
                                {
                                    tutDataModel.tutorialProgress[ i ] = 0;
                                    changed = true;
                                }
                            }
                        }
                    }
                }
            }
            if( changed )
            {
                onTutorialProgressUpdate?.Invoke( tutDataModel.tutorialProgress );
            }
        }

        /// <summary>
        /// DetermineProgress must run before either path: the forced path needs tutGoalNum, and the
        /// finish window needs goalsCount and availableTutBigChapter.
        /// </summary>
        public IEnumerator TutorialStart( bool isForcedToTutorial )
        {
            yield return StartCoroutine( base.GameStart() );
            ui.PlayBGM( backgroundPresenter.bgm );
            backgroundPresenter.PlayStartAnim();
            backgroundPresenter.BGMoving( true );
            DetermineProgress( isForcedToTutorial );

            if( isForcedToTutorial )
            {
                ForcedTutorial();
            }
            else
            {
                StartCoroutine( SetupFinishWindow() );
            }
        }

        private void ForcedTutorial()
        {
            TutorialGoalStart();
        }

        /// <summary>
        /// The common UI check makes window clicks single-shot; the group is disabled before
        /// anything else, so a repeated click while the window closes does nothing.
        /// </summary>
        private void TutorialGoalStartFromWindow( int goalNum )
        {
            if( CheckInputEnabled( InputGroupType.commonUI ) == true )
            {
                DisableInput( InputGroupType.commonUI );
                ui.TutorialGoalStartFromWindow();
                // Clears the previous goal's ship, wave, button texts and hints before starting
                // the chosen goal.
                SceneClear();
                TutorialGoalStart( goalNum );
            }
        }

        /// <summary>
        /// With no goal given, the tutGoalNum chosen by DetermineProgress is kept. Any step or
        /// finish-tick coroutine still running is stopped first, so an old step cannot act on the
        /// new goal.
        /// </summary>
        private void TutorialGoalStart( int? goal = null )
        {
            ui.hud.PlayHUDAnim( "in" );

            if( tutStepIEumerator != null )
            {
                StopCoroutine( tutStepIEumerator );
            }

            if( tutFinishTickIEnumerator != null )
            {
                StopCoroutine( tutFinishTickIEnumerator );
            }

            if( goal != null )
            {
                tutGoalNum = ( int )goal;
            }
            tutStepNum = 0;

            // An out-of-range goal only logs an error and leaves the HUD text unchanged; TextSetup
            // below still indexes tutString with that goal.
            if( ( tutGoalNum >= 0 ) && ( tutGoalNum < tutDataModel.tutorialTitles.Length ) )
            {
                ui.hud.SetupHUDTutGoalText( tutDataModel.tutorialTitles[ tutGoalNum ].Replace( "\n", string.Empty ) );
            }
            else
            {
                Debug.LogError( "Incorrect \"tutGoalNum\" !!!" );
            }

            TextSetup();
            tutStepIEumerator = TutorialStepSetup();
            StartCoroutine( tutStepIEumerator );
            TimeScaleControl( 1f );
            AllowGameInput( false );
            EnableInput( InputGroupType.hud );
            // Only the forced start enables common UI here. Starting from a window leaves it
            // disabled until a step turns it on, as step 0 of goal 0 does.
            if( goal == null )
            {
                EnableInput( InputGroupType.commonUI );
            }
        }

        /// <summary>
        /// Builds the scene for the current goal and step. It waits for the end of the frame first,
        /// so UI changes made by NextStep and TextSetup in the same frame are applied before the
        /// scene changes. Only goal 0 has steps; any other goal does nothing here. Most steps
        /// reveal the continue button after one second; step 4 does not, because the player must
        /// click the answer instead.
        /// </summary>
        public IEnumerator TutorialStepSetup()
        {
            yield return new WaitForEndOfFrame();
            switch( tutGoalNum )
            {
                case 0:
                    {
                        switch( tutStepNum )
                        {
                            case 0:
                                {
                                    // Tutorial Introduction.
                                    EnableInput( InputGroupType.commonUI );
                                    AllowGameInput( false );
                                    ui.TutorialDialogActive( true );
                                    ui.TutorialContinueBtnActive( false );

                                    yield return new WaitForSeconds( 1f );
                                    ui.TutorialContinueBtnActive( true );
                                    break;
                                }
                            case 1:
                                {
                                    // Explain Clues.
                                    yield return StartCoroutine( TutorialGameObjectSetup1() );
                                    // TutFrameFollower keeps running while tutStepNum is 1;
                                    // incrementing the step in NextStep ends its loop.
                                    StartCoroutine( TutFrameFollower() );

                                    yield return new WaitForSeconds( 1f );
                                    ui.TutorialContinueBtnActive( true );
                                    break;
                                }
                            case 2:
                                {
                                    StopCoroutine( TutFrameFollower() );
                                    // Puts the two answer texts on the choice buttons before the
                                    // mask is built around them.
                                    TutorialGameObjectSetup2();
                                    // Show which buttons to click
                                    ClearShownTutorialHints();
                                    RectTransform hintRect = null;
                                    Vector2 targetPos1 = buttonPresenter.choicesButtons[ 0 ].transform.position;
                                    Vector2 targetSize = new Vector2( 600, 300 );
                                    Vector2 targetPos2 = buttonPresenter.choicesButtons[ 1 ].transform.position;
                                    // One mask highlights both choice buttons, each with a 600 by
                                    // 300 area around its screen position.
                                    hintRect = ui.CreateTextureMask( Camera.main, new Vector2[] { targetPos1, targetPos2 }, new Vector2[] { targetSize, targetSize },
                                        ui.tutorHintsParent );
                                    AddTutorialHintsToList( hintRect );

                                    yield return new WaitForSeconds( 1f );
                                    ui.TutorialContinueBtnActive( true );
                                    break;
                                }
                            case 3:
                                {
                                    // Show which buttons to click
                                    ClearShownTutorialHints();
                                    yield return new WaitForSeconds( 1f );

                                    RectTransform hintRect = null;
                                    Vector2 targetPos = buttonPresenter.choicesButtons[ 0 ].transform.position;
                                    Vector2 targetSize = new Vector2( 600, 300 );
                                    hintRect = ui.CreateTextureMask( Camera.main, new Vector2[] { targetPos }, new Vector2[] { targetSize }, ui.tutorHintsParent );
                                    AddTutorialHintsToList( hintRect );

                                    yield return new WaitForSeconds( 1f );
                                    ui.TutorialContinueBtnActive( true );
                                    break;
                                }
                            case 4:
                                {
                                    // Let players click the correct answer.
                                    AllowGameInput( true );
                                    ClearShownTutorialHints();
                                    RectTransform hintRect = null;
                                    Vector2 pos = buttonPresenter.choicesButtons[ 1 ].transform.position;
                                    // The hand points at choice button 1, the button the step-4
                                    // click is expected on.
                                    hintRect = ui.CreateClickHand( Camera.main, pos, parent: ui.tutorHintsParent );
                                    AddTutorialHintsToList( hintRect );
                                    break;
                                }
                            case 5:
                                {
                                    // Show the finish dialog (tick).
                                    StopCoroutine( shipMovement );
                                    shipMovement = ShipFastMoveFront();
                                    StartCoroutine( shipMovement );

                                    ClearShownTutorialHints();
                                    ui.TutorialDialogActive( true );
                                    ui.TutorialContinueBtnActive( false );
                                    yield return new WaitForSeconds( 1f );

                                    // The finish-tick animation is stored in the base field so
                                    // TutorialGoalStart can stop it if a new goal starts
                                    // mid-animation.
                                    tutFinishTickIEnumerator = ui.PlayFinishTutAnim();
                                    yield return StartCoroutine( tutFinishTickIEnumerator );

                                    ui.TutorialContinueBtnActive( true );
                                    break;
                                }
                        }
                        break;
                    }

            }
        }

        /// <summary>
        /// Step 5 of goal 0 ends the goal. Any other step advances the counter, refreshes the text
        /// and rebuilds the scene. tutStepNum must be incremented before TextSetup and
        /// TutorialStepSetup read it.
        /// </summary>
        public void NextStep()
        {
            switch( (int)tutGoalNum )
            {
                case 0:
                    {
                        switch( tutStepNum )
                        {
                            case 5:
                                {
                                    // End of the tutorial.
                                    ui.TutorialDialogActive( false );
                                    FinishTutPart( 0 );
                                    break;
                                }
                            default:
                                {
                                    ui.TutorialNextStep();
                                    tutStepNum++;
                                    TextSetup();

                                    tutStepIEumerator = TutorialStepSetup();
                                    StartCoroutine( tutStepIEumerator );
                                    break;
                                }
                        }
                        break;
                    }

            }
        }

        /// <summary>
        /// Shows the hint for the current goal and step, plus a step counter of the form
        /// (tutStepNum + 1) / number of hints. Example: step 2 of six hints shows 3 / 6. tutGoalNum
        /// and tutStepNum must be valid indices into tutString.
        /// </summary>
        private void TextSetup()
        {
            ui.TutorialTextSetup( 
                tutDataModel.tutString[ ( int )tutGoalNum ].hintTxt[ tutStepNum ],
                "步驟 " + ( tutStepNum + 1 ).ToString() + " / " + ( tutDataModel.tutString[ ( int )tutGoalNum ].hintTxt.Length ).ToString()
                );
        }

        /// <summary>
        /// Records the choice so a later resume restores exactly this game-input state.
        /// </summary>
        private void AllowGameInput( bool allow )
        {
            if( allow )
            {
                EnableInput( InputGroupType.game );
            }
            else
            {
                DisableInput( InputGroupType.game );
            }
            stepNeedGameInput = allow;
        }

        /// <summary>
        /// Acts only when game input is on, the button's word equals the second text set in
        /// TutorialGameObjectSetup2, and step 4 is active; every other click is ignored. Game input
        /// is turned off first, so later clicks cannot advance again while step 5 plays.
        /// </summary>
        private void ButtonClicked( ButtonView bv, UnityEngine.EventSystems.PointerEventData ped )
        {
            if( inputEnableList.Contains( InputGroupType.game )
                && ( bv.word == "豪氣" ) && ( tutStepNum == 4 ) )
            {
                AllowGameInput( false );
                bv.CorrectAnim();
                tutStepNum++;
                TextSetup();

                tutStepIEumerator = TutorialStepSetup();
                StartCoroutine( tutStepIEumerator );
            }
        }
        #endregion

        #region Correct Object Functions
        private void AddTutorialHintsToList( RectTransform theObject )
        {
            ui.shownTutorHintList.Add( theObject );
        }

        #endregion

        #region ClearTutGoals
        /// <summary>
        /// Destroys the tracked hints, then every remaining child of the hint parent, so objects
        /// created under that parent but never registered are removed too.
        /// </summary>
        private void ClearShownTutorialHints()
        {
            for( int i = ui.shownTutorHintList.Count - 1; i >= 0; i-- )
            {
                GameObject obj = ui.shownTutorHintList[ i ].gameObject;
                ui.shownTutorHintList.RemoveAt( i );
                Destroy( obj );
            }

            for( int i = ui.tutorHintsParent.transform.childCount - 1; i >= 0; i-- )
            {
                Destroy( ui.tutorHintsParent.transform.GetChild( i ).gameObject );
            }
        }

        /// <summary>
        /// Resets the game objects to their starting state: texts cleared, ship coroutine stopped,
        /// ship destroyed and wave back at full position 1.
        /// </summary>
        private void ClearAllTutorialObjects()
        {
            buttonPresenter.ResetTexts();
            if ( shipMovement != null )
            {
                StopCoroutine( shipMovement );
            }
            shipPresenter.DestroyCurrentShip();
            waveView.MoveWave( 1f );
        }

        private void ShowShownTutorialHints( bool isShow )
        {
            for( int i = ui.shownTutorHintList.Count - 1; i >= 0; i-- )
            {
                ui.shownTutorHintList[ i ].gameObject.SetActive( isShow );
            }
        }

        private void ShowAllTutorialObjects( bool isShow )
        {

        }
        #endregion
        #region Gameplay Flow                
        /// <summary>
        /// Chapters before tutGoalNum that are still -1 are opened as 0, so the progress window can
        /// index them. The window then runs in finished mode, where GoalStateSetup counts the
        /// completed goal.
        /// </summary>
        private void FinishTutPart( int part )
        {
            for( int i = 0; i < tutGoalNum; i++ )
            {
                if( tutDataModel.tutorialProgress[ i ] < 0 )
                {
                    tutDataModel.tutorialProgress[ i ] = 0;
                }
            }
            this.StartCoroutine( SetupProgressWindow( part, true ) );
        }

        /// <summary>
        /// Disables all three input groups and sets time scale to 0, so ship and wave coroutines
        /// that use Time.deltaTime freeze. The windows opened here wait in real time, so they keep
        /// working while time is stopped.
        /// </summary>
        private void PauseTutorial( GameCommonUI.TutorialWindowType _type )
        {
            Debug.Log( "PauseTutorial: " + _type.ToString() );
            DisableInput( InputGroupType.game );
            DisableInput( InputGroupType.commonUI );
            DisableInput( InputGroupType.hud );

            TimeScaleControl( 0f );
            ui.hud.PlayHUDAnim( "out" ); 
            ui.TutorialDialogActive( false );
            ShowAllTutorialObjects( false );            
            switch( _type )
            {
                case GameCommonUI.TutorialWindowType.progressWindow:
                    {
                        this.StartCoroutine( SetupProgressWindow( tutGoalNum, false ) );
                        break;
                    }
                case GameCommonUI.TutorialWindowType.skipWindow:
                    {
                        this.StartCoroutine( SetupSkipWindow() );
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void ResumeTutorial()
        {
            StartCoroutine( _ResumeTutorial() );
        }

        /// <summary>
        /// The listener is replaced rather than added, so finishAnim is set only by this resume.
        /// Input comes back only after the window's exit animation, and game input returns only if
        /// the paused step had it.
        /// </summary>
        IEnumerator _ResumeTutorial()
        {
            DisableInput( InputGroupType.commonUI );
            bool finishAnim = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener( () => { finishAnim = true; } );
            ui.ResumeTutorial();
            yield return new WaitUntil( () => { return finishAnim; } );
            ui.hud.PlayHUDAnim( "in" );
            ui.TutorialDialogActive( true );
            ShowShownTutorialHints( true );
            TimeScaleControl( 1f );
            EnableInput( InputGroupType.commonUI );
            if( stepNeedGameInput == true )
            {
                EnableInput( InputGroupType.game );
            }
            EnableInput( InputGroupType.hud );
        }

        /// <summary>
        /// Builds and shows the progress window. finished is true after a goal ends and false when
        /// the player pauses. GoalStateSetup runs before the count, because in finished mode it
        /// increments tutorialProgress, and the count must include the goal just completed.
        /// </summary>
        private IEnumerator SetupProgressWindow( int currentPart, bool finished, bool playHUDAnim = true )
        {
            if( playHUDAnim == true )
            {
                ui.hud.PlayHUDAnim( "out" );
            }

            DisableInput( InputGroupType.hud );
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = GameGM.instance.tutorialDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup( currentPart, finished );
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = GameGM.instance.tutorialDataModel.totalList;
            data.place = ui.tutorWindowList[ 0 ].layoutGroupParent;
            data.subtitleTxt = GameGM.instance.tutorialDataModel.gameChineseName;
            // Count total
            int count = 0;
            // Counts finished goals across unlocked chapters. Example: progress {2,0} with
            // goalsCount 10 shows 2 / 10.
            for( int i = 0; i < availableTutBigChapter + 1; i++ )
            {
                if( tutDataModel.tutorialProgress[ i ] >= 1 )
                {
                    count += tutDataModel.tutorialProgress[ i ];
                }
            }
            data.progressTxt = "教學進度" + "  <size=60><color=#115B74FF>" + count.ToString() + " / " + goalsCount.ToString() + "</color></size>";
            data.currentGoal = currentPart;
            data.bigChapterCount = availableTutBigChapter + 1;

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener( TutorialGoalStartFromWindow );

            if( finished )
            {
                // While the last unlocked chapter still has unfinished goals, the right button
                // starts goal currentPart + 1. Otherwise the only action moves on to the finish
                // window.
                if( tutDataModel.tutorialProgress[ availableTutBigChapter ] < tutDataModel.totalList[ availableTutBigChapter ] )
                {
                    data.leftAction = ExitEngine;
                    data.leftString = "離開";
                    data.rightAction = () => { ui.CloseActiveWindow(); TutorialGoalStartFromWindow( currentPart + 1 ); };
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
                data.rightAction = () => { ResumeTutorial(); };
                data.rightString = "繼續教學";
            }

            yield return StartCoroutine( ui.SetupProgressWindow( data ) );
            // Common UI stays disabled until the window's setup coroutine completes, so its
            // buttons cannot be used while it animates in.
            EnableInput( InputGroupType.commonUI );
        }

        /// <summary>
        /// Summary window shown when the tutorial is not forced or all goals are done.
        /// GoalStateSetup is called without a current goal, so it only classifies goals and never
        /// changes progress.
        /// </summary>
        private IEnumerator SetupFinishWindow()
        {
            TutorialWindowDataClass data = new TutorialWindowDataClass();
            data.scrollStringArray = tutDataModel.tutorialTitles;
            data.goalStates = GoalStateSetup();
            data.progressList = tutDataModel.tutorialProgress;
            data.totalList = tutDataModel.totalList;
            data.place = ui.tutorWindowList[ 1 ].layoutGroupParent;

            data.bigChapterCount = availableTutBigChapter + 1;
            bool allFinish = false;
            // allFinish becomes true only if the loop reaches the last unlocked chapter without
            // finding any chapter whose progress is below its total; the first short chapter
            // breaks out.
            for( int i = 0; i < availableTutBigChapter + 1; i++ )
            {
                if( tutDataModel.tutorialProgress[ i ] < tutDataModel.totalList[ i ] )
                {
                    break;
                }
                else
                {
                    if( i == availableTutBigChapter )
                    {
                        allFinish = true;
                    }
                }
            }
            if( allFinish == true )
            {
                data.progressTxt = "此遊戲的互動教學已完成。\n你可點選「重溫」以進行該教學部份";
            }
            else
            {
                data.progressTxt = "此遊戲的互動教學尚未完成。\n你可點選「教學」或「重溫」以進行該教學部份";
            }

            ui.onPlayTutorGoalBtnClick.RemoveAllListeners();
            ui.onPlayTutorGoalBtnClick.AddListener( TutorialGoalStartFromWindow );
            data.leftAction = ExitEngine;
            data.leftString = "離開";
            data.rightAction = LeaveTutToGameFromFinishWindow;
            data.rightString = "開始遊戲";

            yield return StartCoroutine( ui.FinishWindowSetup( data ) );
            EnableInput( InputGroupType.commonUI );
        }

        private IEnumerator SetupSkipWindow()
        {
            yield return new WaitForEndOfFrame();
            TutorialWindowDataClass data = SkipWindowSetting( LeaveTutToGameFromSkipPopUp, ResumeTutorial );
            yield return StartCoroutine( ui.SetupSkipTutWindow( data ) );
            EnableInput( InputGroupType.commonUI );
        }

        private IEnumerator SetupLeaveWindow()
        {
            yield return new WaitForEndOfFrame();
            // Choosing to go back reopens the progress window in paused mode for the current goal,
            // without the HUD animation.
            TutorialWindowDataClass data = LeaveWindowSetting( ExitEngine, () => { SwitchWindowToProgressWindow( tutGoalNum, false ); } );
            yield return StartCoroutine( ui.SetupLeaveTutWindow( data ) );
            EnableInput( InputGroupType.commonUI );
        }

        /// <summary>
        /// Returns one state per goal, with goals numbered across all unlocked chapters in order.
        /// For each index, the chapter is found by subtracting chapter totals, preNum is the number
        /// of goals in earlier chapters, and the chapter's progress value is compared with the
        /// goal's index inside its chapter. It may increment tutorialProgress for _currentPart and
        /// report that change.
        /// </summary>
        private GameCommonUI.TutorialGoalStateType[] GoalStateSetup( int? _currentPart = null, bool setupForFinishedTutorial = false ) // _currentPart = goal number
        {
            GameCommonUI.TutorialGoalStateType[] theGoalStates = new GameCommonUI.TutorialGoalStateType[ goalsCount ];
            int bigChapter = 0;
            bool needUpdateProgress = false;
            for( int i = 0; i < goalsCount; i++ )
            {
                int small = i;
                // Example with totals {6,4}: goal 7 subtracts 6 at chapter 0, leaving 1, which is
                // below 4, so bigChapter is 1 and the local index is 1.
                for( int j = 0; j < availableTutBigChapter + 1; j++ )
                {
                    if( small >= tutDataModel.totalList[ j ] )
                    {
                        small -= tutDataModel.totalList[ j ];
                    }
                    else
                    {
                        bigChapter = j;
                        break;
                    }
                }
                int preNum = 0;
                if( ( _currentPart != null ) && ( i == ( int )_currentPart ) )
                {
                    for( int j = 0; j < bigChapter; j++ )
                    {
                        preNum += tutDataModel.totalList[ j ];
                    }
                }
                else
                {
                    for( int j = 0; j < bigChapter; j++ )
                    {
                        preNum += tutDataModel.totalList[ j ];
                    }
                }
                // Finished-mode example: totals {6,4}, progress {6,1}, current 7. Goal 7 raises
                // progress[1] to 2 and waits for its finish animation. Goal 6 is finished because
                // 1 > 0 was read before the increment. Goals 8 and 9 stay not opened.
                if( setupForFinishedTutorial == true )
                {
                    if( ( ( _currentPart != null ) && ( i == ( int )_currentPart ) ) && ( tutDataModel.tutorialProgress[ bigChapter ] < ( ( int )_currentPart - preNum + 1 ) ) )
                    {
                        tutDataModel.tutorialProgress[ bigChapter ] = tutDataModel.tutorialProgress[ bigChapter ] + 1;
                        theGoalStates[ i ] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
                        needUpdateProgress = true;
                    }
                    else if( ( tutDataModel.tutorialProgress[ bigChapter ] > i - preNum ) )
                    {
                        theGoalStates[ i ] = GameCommonUI.TutorialGoalStateType.finished;
                    }
                    else if( ( tutDataModel.tutorialProgress[ bigChapter ] == i - preNum ) )
                    {
                        // After the current goal is counted, any later goal whose local index
                        // equals the new progress is shown as not opened rather than next, because
                        // the just-finished goal is still waiting for its finish animation.
                        if( needUpdateProgress == false )
                        {
                            theGoalStates[ i ] = GameCommonUI.TutorialGoalStateType.notFinished;
                        }
                        else
                        {
                            theGoalStates[ i ] = GameCommonUI.TutorialGoalStateType.notOpened;
                        }
                    }
                    else
                    {
                        theGoalStates[ i ] = GameCommonUI.TutorialGoalStateType.notOpened;
                    }
                }
                else
                {
                    // Paused mode uses the same classification, but the current goal is marked and
                    // counted only when progress is below its local index, with no + 1.
                    if( ( _currentPart != null ) && ( i == ( int )_currentPart ) && ( tutDataModel.tutorialProgress[ bigChapter ] < ( ( int )_currentPart - preNum ) ) )
                    {
                        tutDataModel.tutorialProgress[ bigChapter ] = tutDataModel.tutorialProgress[ bigChapter ] + 1;
                        theGoalStates[ i ] = GameCommonUI.TutorialGoalStateType.waitForFinishAnim;
                        needUpdateProgress = true;
                    }
                    else if( ( tutDataModel.tutorialProgress[ bigChapter ] > i - preNum ) )
                    {
                        theGoalStates[ i ] = GameCommonUI.TutorialGoalStateType.finished;
                    }
                    else if( ( tutDataModel.tutorialProgress[ bigChapter ] == i - preNum ) )
                    {
                        theGoalStates[ i ] = GameCommonUI.TutorialGoalStateType.notFinished;
                    }
                    else
                    {
                        theGoalStates[ i ] = GameCommonUI.TutorialGoalStateType.notOpened;
                    }
                }                
            }

            if( needUpdateProgress == true )
            {
                onTutorialProgressUpdate?.Invoke( tutDataModel.tutorialProgress );
            }
            return theGoalStates;
        }

        /// <summary>
        /// Window hand-offs disable common UI, wait 0.8 seconds in real time so they also work at
        /// time scale 0, and then set up the next window, which re-enables common UI.
        /// </summary>
        private void ProgressWindowToFinishWindow()
        {
            StartCoroutine( _ProgressWindowToFinishWindow() );
        }

        private IEnumerator _ProgressWindowToFinishWindow()
        {
            DisableInput( InputGroupType.commonUI );
            ui.ProgressWindowToFinishWindow();
            yield return new WaitForSecondsRealtime( 0.8f );
            this.StartCoroutine( SetupFinishWindow() );
        }

        private void SwitchWindowToLeaveWindow()
        {
            StartCoroutine( _SwitchWindowToLeaveWindow() );
        }

        private IEnumerator _SwitchWindowToLeaveWindow()
        {
            DisableInput( InputGroupType.commonUI );
            ui.SwitchWindowToLeaveWindow();
            yield return new WaitForSecondsRealtime( 0.8f );
            this.StartCoroutine( SetupLeaveWindow() );
        }

        private void SwitchWindowToProgressWindow( int currentPart, bool finished )
        {
            StartCoroutine( _SwitchWindowToProgressWindow( currentPart, finished ) );
        }

        private IEnumerator _SwitchWindowToProgressWindow( int currentPart, bool finished )
        {
            DisableInput( InputGroupType.commonUI );
            ui.SwitchWindowToProgressWindow();
            yield return new WaitForSecondsRealtime( 0.8f );
            this.StartCoroutine( SetupProgressWindow( currentPart, finished, false ) );
        }

        #region Game Events
        private void ExitEngine()
        {
            this.StartCoroutine( _ExitEngine() );
        }

        /// <summary>
        /// The engine exit event fires half a real-time second after the UI exit starts.
        /// </summary>
        private IEnumerator _ExitEngine()
        {
            ui.TutorialExitEngine();
            yield return new WaitForSecondsRealtime( 0.5f );
            onEngineExit?.Invoke();
        }

        private void LeaveTutToGameFromFinishWindow()
        {
            StartCoroutine( _LeaveTutToGameFromFinishWindow() );
        }

        /// <summary>
        /// Waits for the finish window to leave, plays the restart animation, then waits for the
        /// restart popup to end. Only then does it clear the scene, stop this engine's coroutines,
        /// restore time scale and raise onEngineSwitch.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromFinishWindow()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener( () => { finishAnim = true; } );
            ui.StartGameFromFinishWindow();
            yield return new WaitUntil( () => { return finishAnim; } );

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime( 0.5f );

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener( () => { afterRestartPopupShown = true; } );
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil( () => { return afterRestartPopupShown; } );

            GameReset();
            TimeScaleControl( 1f );
            onEngineSwitch?.Invoke();
        }

        private void LeaveTutToGameFromSkipPopUp()
        {
            StartCoroutine( _LeaveTutToGameFromSkipPopUp() );
        }

        /// <summary>
        /// Same sequence as leaving from the finish window; only the UI call that closes the skip
        /// popup differs.
        /// </summary>
        private IEnumerator _LeaveTutToGameFromSkipPopUp()
        {
            bool finishAnim = false;
            bool afterRestartPopupShown = false;
            ui.onActiveTutorWindowOut.RemoveAllListeners();
            ui.onActiveTutorWindowOut.AddListener( () => { finishAnim = true; } );
            ui.StartGameFromSkipPopUp();
            yield return new WaitUntil( () => { return finishAnim; } );

            backgroundPresenter.PlayRestartAnim();
            yield return new WaitForSecondsRealtime( 0.5f );

            GameGM.instance.commonUI.onRestartPopupEnd.RemoveAllListeners();
            GameGM.instance.commonUI.onRestartPopupEnd.AddListener( () => { afterRestartPopupShown = true; } );
            GameGM.instance.commonUI.ShowRestartPopup();
            yield return new WaitUntil( () => { return afterRestartPopupShown; } );
            
            GameReset();
            TimeScaleControl( 1f );
            onEngineSwitch?.Invoke();
        }
        #endregion

        /// <summary>
        /// StopAllCoroutines also stops any ship, step or window coroutine on this engine, so
        /// nothing from the tutorial keeps moving objects after the switch.
        /// </summary>
        private void GameReset()
        {
            Debug.Log( "Reset Game" );
            SceneClear();
            StopAllCoroutines();
        }
        #endregion

        private void SceneClear()
        {
            ClearAllTutorialObjects();

            ClearShownTutorialHints();
        }

        private IEnumerator _AnswerCheck()
        {
            yield return StartCoroutine( base.CheckAnswer() );
        }

        private int CountMatchedConnectPoints()
        {
            int matchedPoints = 0;

            return matchedPoints;
        }

        /// <summary>
        /// Endless drift: it must be stopped through shipMovement. Each frame the timer drops by
        /// four times deltaTime and is clamped to between 10% and 100% of timeLimit. Example: with
        /// timeLimit 20, the ratio falls from 1 to 0.1 in (20 - 2) / 4 = 4.5 seconds of game time.
        /// </summary>
        private IEnumerator ShipSlowMoveBack()
        {
            shipTimer = timeLimit;
            while( true )
            {
                shipTimer -= Time.deltaTime * 4f;
                shipTimer = Mathf.Clamp( shipTimer, timeLimit * 0.1f, timeLimit );
                float timePercentage = shipTimer / timeLimit;
                waveView.MoveWave( timePercentage );
                shipPresenter.SetPosition( timePercentage );
                yield return null;
            }
        }
        /// <summary>
        /// Moves the boost position up by 0.015 per frame until it reaches 1, which takes 67
        /// frames, so its length depends on frame rate. The position is set to exactly 1 afterwards
        /// before the effects are switched back to idle.
        /// </summary>
        private IEnumerator ShipBoostFront()
        {
            GameGM.instance.commonUI.PlaySFX( shipPresenter.boostSFX );
            shipPresenter.PlayParticle( true );
            shipPresenter.BoostAnim( 0.25f );
            float position = 0f;
            while( position < 1f )
            {
                position = Mathf.Clamp( position + 0.015f, position, 1f );
                shipPresenter.SetBoostPosition( position );                
                yield return null;
            }
            shipPresenter.SetBoostPosition( 1f );
            shipPresenter.PlayParticle( false );
            shipPresenter.IdleAnim( 0.25f );
        }

        /// <summary>
        /// Starts from shipTimer and adds 0.2 per frame up to timeLimit. Example: from 2 with a
        /// limit of 20, it takes 90 frames. The final SetPosition(1f) leaves the ship exactly at
        /// the end.
        /// </summary>
        private IEnumerator ShipFastMoveFront()
        {
            float position = shipTimer;
            while( position < timeLimit )
            {
                position = Mathf.Clamp( position + 0.2f, position, timeLimit );
                float timePercentage = position / timeLimit;
                shipPresenter.SetPosition( timePercentage );
                waveView.MoveWave( timePercentage );
                yield return null;
            }
            shipPresenter.SetPosition( 1f );
        }

        private IEnumerator TutFrameFollower()
        {
            // Both frames are registered as hints, so ClearShownTutorialHints removes them when
            // the next step starts.
            RectTransform frame1 = Instantiate( tutDataModel.tutorialHintsPrefabArray[ 0 ], waveView.transform.position, Quaternion.identity, ui.tutorHintsParent );
            RectTransform frame2 = Instantiate( tutDataModel.tutorialHintsPrefabArray[ 1 ], shipPresenter.currentShip.transform.position, Quaternion.identity, ui.tutorHintsParent );
            AddTutorialHintsToList( frame1 );
            AddTutorialHintsToList( frame2 );

            // The frames follow the wave and ship each frame with fixed world offsets; building a
            // Vector3 from two values sets z to 0.
            while( tutStepNum == 1 )
            {
                frame1.position = waveView.transform.position;
                frame1.position = new Vector3( frame1.position.x - 15f, frame1.position.y + 2f );
                frame2.position = shipPresenter.currentShip.transform.position;
                frame2.position = new Vector3( frame2.position.x, frame2.position.y + 2.4f );

                yield return null;
            }
        }

        /// <summary>
        /// The boost runs to completion before the drift starts. timeLimit is set to 20 before
        /// ShipSlowMoveBack starts, because that coroutine divides by it.
        /// </summary>
        private IEnumerator TutorialGameObjectSetup1()
        {
            shipPresenter.CreateShip( 0 );
            shipPresenter.IdleAnim( 0.25f );
            shipMovement = ShipBoostFront();
            yield return StartCoroutine( shipMovement );
            StartCoroutine( waveView.Starts() );
            StopCoroutine( shipMovement );
            timeLimit = 20f;
            shipMovement = ShipSlowMoveBack();
            StartCoroutine( shipMovement );
            shipPresenter.BoostAnim( 0.25f );
        }

        /// <summary>
        /// The second text is the one ButtonClicked accepts at step 4.
        /// </summary>
        private void TutorialGameObjectSetup2()
        {
            buttonPresenter.ChangeAnim();
            List<string> texts = new List<string>();
            texts.Add( "毫氣" );
            texts.Add( "豪氣" );
            buttonPresenter.SetTexts( texts );
        }
    }
}
