using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCommonUI
{
    /// <summary>
    /// The in-game UI shared by every game (the "CommonUI" scene): HUD, 3-2-1 countdown, target,
    /// restart, idle and game-end popups, pause menu, quick recap, result screen, mini training
    /// progress, tutorial dialog, hints and windows, BGM and SFX. Engines drive it through the
    /// methods below and hear back through the events, which fire when the matching view's action
    /// or animation ends.
    /// </summary>
    [RequireComponent(typeof(CanvasInputReceiver))]
    public class CommonUI : MonoBehaviour
    {
        public static CommonUI instance { get; private set; }

        /// <summary>
        /// Scope name and colour (#RRGGBB), keyed by the short scope code ("m", "a", "e", "f", "v",
        /// "l").
        /// </summary>
        public Dictionary<string, string> scopeChinese;
        public Dictionary<string, string> scopeColorCode;

        [SerializeField] Canvas uiCanvas;
        public HUD hud;
        /// <summary>
        /// blocksRaycasts is the engines' switch for the commonUI input group.
        /// </summary>
        public CanvasGroup uiBlocker;

        [SerializeField] GameTargetView targetView;
        [SerializeField] RestartPopupView restartPopupView;
        [SerializeField] PauseView pauseView;
        [SerializeField] QuickRecapView quickRecapView;
        [SerializeField] ResultPopupView resultPopupView;
        [SerializeField] MiniTrainingProgressView miniTrainingProgressView;

        [SerializeField] GameObject countdownRoot;
        [SerializeField] Text countdownText;

        [SerializeField] GameObject gameEndStatePopup;
        [SerializeField] Text gameEndStateText;

        [SerializeField] GameObject idlePopup;
        [SerializeField] Button idleConfirmBtn;
        [SerializeField] Button idleCancelBtn;

        [SerializeField] SimpleParticlePlayer correctEffect;
        [SerializeField] SimpleParticlePlayer wrongEffect;

        [Header("Tutorial")]
        [SerializeField] TutorialDialogView tutorialDialogView;
        public RectTransform tutorHintsParent;
        /// <summary>
        /// 0: progress window, 1: finish window, 2: skip and leave popup.
        /// </summary>
        public List<TutorialWindowView> tutorWindowList;
        public List<RectTransform> shownTutorHintList;
        [SerializeField] TutorialGoalView tutorGoalPrefab;
        [SerializeField] RectTransform clickHandPrefab;
        [SerializeField] TextureMask textureMaskPrefab;
        [SerializeField] RectTransform blinkingBorderPrefab;
        [SerializeField] GameObject tutorFinishAnim;

        [Header("Audio")]
        [SerializeField] AudioSource bgmSource;
        [SerializeField] AudioSource sfxSource;
        /// <summary>
        /// One clip per combo step; the combo index picks the clip, clamped to the last one.
        /// </summary>
        [SerializeField] AudioClip[] correctSounds;
        [SerializeField] AudioClip incorrectSound;
        [SerializeField] AudioClip selectDeselectSound;
        [SerializeField] AudioClip boomSound;

        public OnBasicAnimEndEvent on321CountEnd = new OnBasicAnimEndEvent();
        public OnBasicAnimEndEvent onTargetPopupEnd = new OnBasicAnimEndEvent();
        public OnBasicAnimEndEvent onRestartPopupEnd = new OnBasicAnimEndEvent();
        public OnBasicAnimEndEvent onGameEndStatePopUpFinishShow = new OnBasicAnimEndEvent();
        public OnBasicAnimEndEvent onGameEndStatePopUpFinishClose = new OnBasicAnimEndEvent();
        public OnBasicBtnClickEvent onPauseBtnClick = new OnBasicBtnClickEvent();
        public OnBasicBtnClickEvent onSkipTutBtnClick = new OnBasicBtnClickEvent();
        public OnBasicDragEvent onQuickRecapDrag = new OnBasicDragEvent();
        public OnBasicDragEvent onResultDrag = new OnBasicDragEvent();
        public OnPlayTutorialGoalBtnClickEvent onPlayTutorGoalBtnClick = new OnPlayTutorialGoalBtnClickEvent();
        public OnBasicAnimEndEvent onActiveTutorWindowOut = new OnBasicAnimEndEvent();

        UnityEvent onMiniProgressBarClick = new UnityEvent();

        IEnumerator countdown;
        TutorialWindowView activeWindow;
        Vector3 correctEffectHome;
        Vector3 wrongEffectHome;

        void Awake()
        {
            instance = this;

            scopeChinese = new Dictionary<string, string>();
            scopeColorCode = new Dictionary<string, string>();
            for (int i = 0; i < (int)PublicEnum.ScopeKeyShort.Count; i++)
            {
                string scope = ((PublicEnum.ScopeKeyShort)i).ToString();
                Color color = PublicColor.ScopeGameButton[i];
                scopeChinese.Add(scope, PublicString.ScopeName[i]);
                scopeColorCode.Add(scope, string.Format("#{0:X2}{1:X2}{2:X2}", Mathf.RoundToInt(color.r * 255), Mathf.RoundToInt(color.g * 255), Mathf.RoundToInt(color.b * 255)));
            }

            correctEffectHome = correctEffect.transform.localPosition;
            wrongEffectHome = wrongEffect.transform.localPosition;
        }

        /// <summary>
        /// Runs at every GameGM.Init (also on restart): renders through the shared camera, sets up
        /// the views and links their events to this class's events, and hides the popups. The
        /// commonUI input group starts off.
        /// </summary>
        public void Init()
        {
            if (CommonCamera.instance != null)
            {
                uiCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                uiCanvas.worldCamera = CommonCamera.instance.camera;
            }

            uiBlocker.blocksRaycasts = false;

            targetView.Init();
            targetView.onTargetViewAnimEnd.AddListener(OnTargetViewEnd);

            restartPopupView.Init();
            restartPopupView.onAfterRestartView.AddListener(OnRestartViewEnd);

            pauseView.Init();

            quickRecapView.Init();
            quickRecapView.onDrag.AddListener(OnQuickRecapViewDrag);

            for (int i = 0; i < tutorWindowList.Count; i++)
            {
                tutorWindowList[i].Init();
                tutorWindowList[i].onAfterWindowOut.AddListener(OnTutorWindowOut);
            }
            activeWindow = null;
            shownTutorHintList.Clear();

            countdownRoot.SetActive(false);
            gameEndStatePopup.SetActive(false);
            idlePopup.SetActive(false);
            tutorFinishAnim.SetActive(false);
        }

        #region Audio

        public void SetVolume(float sfxVolume, float bgmVolume)
        {
            sfxSource.volume = sfxVolume;
            bgmSource.volume = bgmVolume;
        }

        public void PlayBGM(AudioClip clip)
        {
            bgmSource.clip = clip;
            bgmSource.Play();
        }

        public void PlaySFX(AudioClip clip)
        {
            sfxSource.PlayOneShot(clip);
        }

        /// <summary>
        /// index is the combo step for correct (a higher step plays a later clip); the other
        /// sounds have one clip.
        /// </summary>
        public void PlaySFX(CommonGameSoundType type, int index = 0)
        {
            switch (type)
            {
                case CommonGameSoundType.correct:
                    PlaySFX(correctSounds[Mathf.Clamp(index, 0, correctSounds.Length - 1)]);
                    break;
                case CommonGameSoundType.incorrect:
                    PlaySFX(incorrectSound);
                    break;
                case CommonGameSoundType.selectDeselect:
                    PlaySFX(selectDeselectSound);
                    break;
                case CommonGameSoundType.boom:
                    PlaySFX(boomSound);
                    break;
            }
        }

        #endregion

        #region HUD, countdown, popups

        /// <summary>
        /// Sets up the game HUD; the pause data's recap part (prefabs, strings, recap actions)
        /// fills the quick recap.
        /// </summary>
        public void SetupCommonUI(HUDDataClass hudTypedata, PauseMenuDataClass pauseMenuData)
        {
            // HUD.Init replaces the HUD's click events, so the forwarding listener comes after it.
            hud.Init();
            hud.onPauseButtonClick.AddListener(OnHUDPauseClick);
            hud.SetHUDType(hudTypedata);

            quickRecapView.SetupQuickRecap(pauseMenuData.chineseName, pauseMenuData);
        }

        /// <summary>
        /// Brings the HUD in and counts 3-2-1 in unscaled time (the game may still be paused);
        /// on321CountEnd fires at the end.
        /// </summary>
        public void Show321()
        {
            hud.PlayHUDAnim("in");
            if (countdown != null)
            {
                StopCoroutine(countdown);
            }
            countdown = CountDown321();
            StartCoroutine(countdown);
        }

        /// <summary>
        /// Back from the pause menu or the quick recap: the HUD comes in again with a 3-2-1.
        /// </summary>
        public void GameResumeEvent()
        {
            Show321();
        }

        IEnumerator CountDown321()
        {
            countdownRoot.SetActive(true);
            for (int i = 3; i > 0; i--)
            {
                countdownText.text = i.ToString();
                yield return WaitUnscaled(1f);
            }
            countdownRoot.SetActive(false);
            countdown = null;

            on321CountEnd.Invoke();
        }

        IEnumerator WaitUnscaled(float seconds)
        {
            float endTime = Time.unscaledTime + seconds;
            while (Time.unscaledTime < endTime)
            {
                yield return null;
            }
        }

        public void ShowTargetScorePopup(int targetScore, TargetPopUpType type)
        {
            targetView.ShowTargetScore(targetScore, type);
        }

        void OnTargetViewEnd()
        {
            onTargetPopupEnd.Invoke();
        }

        public void ShowRestartPopup()
        {
            restartPopupView.ShowRestartPopup();
        }

        void OnRestartViewEnd()
        {
            onRestartPopupEnd.Invoke();
        }

        void OnHUDPauseClick()
        {
            onPauseBtnClick.Invoke();
        }

        void OnHUDSkipClick()
        {
            onSkipTutBtnClick.Invoke();
        }

        /// <summary>
        /// Feedback for a correct answer: the effect plays at its own place, and the correct sound
        /// for the combo step plays unless the caller already played it.
        /// </summary>
        public void AnswerCorrect(int combo = 0, bool playSound = true)
        {
            correctEffect.transform.localPosition = correctEffectHome;
            correctEffect.transform.localScale = Vector3.one;
            correctEffect.PlayPart();
            if (playSound)
            {
                PlaySFX(CommonGameSoundType.correct, combo);
            }
        }

        /// <summary>
        /// Same, with the effect at a world position and scale.
        /// </summary>
        public void AnswerCorrect(Vector3 position, Vector3 scale, int combo, bool playSound)
        {
            correctEffect.transform.position = position;
            correctEffect.transform.localScale = scale;
            correctEffect.PlayPart();
            if (playSound)
            {
                PlaySFX(CommonGameSoundType.correct, combo);
            }
        }

        public void AnswerWrong(bool playSound = true)
        {
            wrongEffect.transform.localPosition = wrongEffectHome;
            wrongEffect.transform.localScale = Vector3.one;
            wrongEffect.PlayPart();
            if (playSound)
            {
                PlaySFX(CommonGameSoundType.incorrect);
            }
        }

        public void AnswerWrong(Vector3 position, Vector3 scale, bool playSound)
        {
            wrongEffect.transform.position = position;
            wrongEffect.transform.localScale = scale;
            wrongEffect.PlayPart();
            if (playSound)
            {
                PlaySFX(CommonGameSoundType.incorrect);
            }
        }

        #endregion

        #region Idle popup

        public void IdlePopupSetup(Action onOkBtnClick, Action onCancelBtnClick)
        {
            idleConfirmBtn.onClick.RemoveAllListeners();
            idleConfirmBtn.onClick.AddListener(() => onOkBtnClick());
            idleCancelBtn.onClick.RemoveAllListeners();
            idleCancelBtn.onClick.AddListener(() => onCancelBtnClick());
        }

        public void IdlePopIn()
        {
            idlePopup.SetActive(true);
        }

        /// <summary>
        /// Closes the popup, then calls onClosed.
        /// </summary>
        public void IdlePopOff(Action onClosed = null)
        {
            idlePopup.SetActive(false);
            if (onClosed != null)
            {
                onClosed();
            }
        }

        #endregion

        #region Pause menu and quick recap

        public void ShowPauseMenu(GameController.GameEngine engine, HUDDataClass hudData, PauseMenuDataClass pauseData)
        {
            pauseView.GamePauseMenuSetup(hudData, pauseData);
            pauseView.PageIn();
        }

        public void PauseMenuResumeGame()
        {
            pauseView.PageOut();
        }

        public void PauseMenuRestartGame()
        {
            pauseView.PageOut();
        }

        public void PauseMenuExitGame()
        {
            pauseView.PageOut();
        }

        /// <summary>
        /// The recap comes in over the pause menu; onPageInEnd runs when it is in.
        /// </summary>
        public void ShowQuickRecap(UnityAction onPageInEnd)
        {
            quickRecapView.onPageInEnd.RemoveAllListeners();
            quickRecapView.onPageInEnd.AddListener(onPageInEnd);
            quickRecapView.PageIn();
        }

        void OnQuickRecapViewDrag(PointerEventData data)
        {
            onQuickRecapDrag.Invoke(data);
        }

        /// <summary>
        /// Moves the recap pages for a drag the engine allowed.
        /// </summary>
        public void QuickRecapCanDrag(PointerEventData data)
        {
            quickRecapView.scrollSnapRect.DragPage(data);
        }

        public void QuickRecapBackToMenu(UnityAction onPageOutEnd)
        {
            quickRecapView.onPageOutToMenuAnimEnd.RemoveAllListeners();
            quickRecapView.onPageOutToMenuAnimEnd.AddListener(onPageOutEnd);
            quickRecapView.PageOutToMenu();
        }

        /// <summary>
        /// Straight back to the game: the recap and the pause menu under it both leave.
        /// </summary>
        public void QuickRecapBackToGame()
        {
            quickRecapView.PageOutToGame();
            pauseView.PageOut();
        }

        #endregion

        #region Game end and result screen

        /// <summary>
        /// The game has ended: the HUD leaves (with the idle popup, if the game ended while it was
        /// open) and the end state shows; onGameEndStatePopUpFinishShow fires once it has shown.
        /// </summary>
        public void CallGameEndStatePopup(GameEndState state)
        {
            idlePopup.SetActive(false);
            hud.PlayHUDAnim("out");

            switch (state)
            {
                case GameEndState.complete:
                    gameEndStateText.text = "遊戲完成";
                    break;
                case GameEndState.idleOvertime:
                    gameEndStateText.text = "閒置時間過長";
                    break;
                default:
                    gameEndStateText.text = "遊戲結束";
                    break;
            }
            StartCoroutine(GameEndStatePopupIn());
        }

        IEnumerator GameEndStatePopupIn()
        {
            gameEndStatePopup.SetActive(true);
            yield return WaitUnscaled(1f);
            onGameEndStatePopUpFinishShow.Invoke();
        }

        public void CloseGameEndStatePopup()
        {
            StartCoroutine(GameEndStatePopupOut());
        }

        IEnumerator GameEndStatePopupOut()
        {
            yield return WaitUnscaled(0.3f);
            gameEndStatePopup.SetActive(false);
            onGameEndStatePopUpFinishClose.Invoke();
        }

        /// <summary>
        /// Clears the last result and fills the screen from data; it shows with ShowResultView.
        /// </summary>
        public void ResultViewSetup(ResultMenuDataClass data)
        {
            // Init replaces the view's events, so the listeners come after it.
            resultPopupView.Init();
            resultPopupView.onDrag.AddListener(OnResultViewDrag);
            resultPopupView.onPlayStarAnim.AddListener(OnPlayStarAnim);
            resultPopupView.BasicSetup(data);
        }

        public void SetupLineChart(List<float> scales, List<Vector2> lineScales, List<bool> activePoints, string highest)
        {
            resultPopupView.SetupLineChart(scales, lineScales, activePoints, highest);
        }

        public void ShowResultView()
        {
            resultPopupView.PageIn();
        }

        public void CanShine(bool can)
        {
            resultPopupView.CanShine(can);
        }

        public IEnumerator ResultAnimShowName()
        {
            return resultPopupView.ShowName();
        }

        public IEnumerator ResultAnimShowStar(int starAmount)
        {
            return resultPopupView.ShowStar(starAmount);
        }

        public IEnumerator ResultAnimShowStat()
        {
            return resultPopupView.ShowStat();
        }

        public IEnumerator ResultAnimShowDetail()
        {
            return resultPopupView.ShowDetail();
        }

        public IEnumerator ResultAnimShowTrainingBar(string nameSpace, float startProgress, float endProgress, int targetScore)
        {
            return resultPopupView.ShowTrainingBar(nameSpace, startProgress, endProgress, targetScore);
        }

        void OnPlayStarAnim(int starIndex)
        {
            PlaySFX(CommonGameSoundType.correct, starIndex);
        }

        void OnResultViewDrag(PointerEventData data)
        {
            onResultDrag.Invoke(data);
        }

        /// <summary>
        /// Moves the result pages for a drag the engine allowed.
        /// </summary>
        public void ResultViewCanDrag(PointerEventData data)
        {
            resultPopupView.scrollSnapRect.DragPage(data);
        }

        public void ResultViewRestartGame()
        {
            resultPopupView.PageOut();
        }

        public void ResultViewExit()
        {
            resultPopupView.PageOut();
        }

        public void ResultViewNextTraining()
        {
            resultPopupView.PageOut();
        }

        public void ResultViewFinishTraining()
        {
            resultPopupView.PageOut();
        }

        #endregion

        #region Mini training progress

        /// <summary>
        /// Clears the click actions; AddProgressBarEvent adds the engine's.
        /// </summary>
        public void MiniTrainingProgressInit()
        {
            onMiniProgressBarClick.RemoveAllListeners();
            miniTrainingProgressView.Init(OnMiniProgressBarClick);
        }

        public void AddProgressBarEvent(UnityAction onClick)
        {
            onMiniProgressBarClick.AddListener(onClick);
        }

        void OnMiniProgressBarClick()
        {
            onMiniProgressBarClick.Invoke();
        }

        /// <summary>
        /// todayProgress is the number of trainings done today before this one; dots up to it
        /// light up.
        /// </summary>
        public void MiniTrainingProgressViewSetup(int todayProgress)
        {
            miniTrainingProgressView.SetProgress(todayProgress);
        }

        public void ShowMiniTrainingProgressView()
        {
            miniTrainingProgressView.In();
        }

        public void MiniTrainingProgressBarOut()
        {
            miniTrainingProgressView.Out();
        }

        public void ClickedMiniTrainingProgressBar()
        {
            miniTrainingProgressView.Out();
        }

        #endregion

        #region Tutorial

        /// <summary>
        /// Sets up the tutorial HUD (pause and skip buttons) and the dialog, whose continue button
        /// calls nextStep.
        /// </summary>
        public void SetupTutorialCommonUI(HUDDataClass hudData, UnityAction nextStep)
        {
            hud.Init();
            hud.onPauseButtonClick.AddListener(OnHUDPauseClick);
            hud.onSkipTutButtonClick.AddListener(OnHUDSkipClick);
            hud.SetTutorialHUDType(hudData);

            tutorialDialogView.DialogSetup(nextStep);
        }

        public void TutorialDialogActive(bool active)
        {
            tutorialDialogView.SetDialogActive(active);
        }

        public void TutorialContinueBtnActive(bool active)
        {
            tutorialDialogView.SetContinueBtnActive(active);
        }

        public void TutorialTextSetup(string hintText, string stepText)
        {
            tutorialDialogView.SetTutorialText(hintText, stepText);
        }

        /// <summary>
        /// The continue button hides until the next step shows it again, so one step cannot be
        /// skipped twice.
        /// </summary>
        public void TutorialNextStep()
        {
            tutorialDialogView.SetContinueBtnActive(false);
        }

        /// <summary>
        /// Shows the goal-finished animation; ends when it has played.
        /// </summary>
        public IEnumerator PlayFinishTutAnim()
        {
            tutorFinishAnim.SetActive(true);
            yield return new WaitForSeconds(1.5f);
            tutorFinishAnim.SetActive(false);
        }

        /// <summary>
        /// A hand pointing at a world position, placed in parent (the hints layer). size is in
        /// canvas units; null keeps the prefab's.
        /// </summary>
        public RectTransform CreateClickHand(Camera camera, Vector2 position, Vector2? size = null, Transform parent = null)
        {
            if (parent == null)
            {
                parent = tutorHintsParent;
            }
            RectTransform hand = Instantiate(clickHandPrefab, parent);
            hand.anchoredPosition = WorldToLocalPoint(camera, position, (RectTransform)parent);
            if (size != null)
            {
                hand.sizeDelta = size.Value;
            }
            return hand;
        }

        /// <summary>
        /// A dark layer with one cut-out per position (size in canvas units), placed in parent.
        /// </summary>
        public RectTransform CreateTextureMask(Camera camera, Vector2[] positions, Vector2[] sizes, Transform parent)
        {
            TextureMask mask = Instantiate(textureMaskPrefab, parent);
            RectTransform maskRect = mask.GetComponent<RectTransform>();

            // The mask builds its texture in Start, with cut-out centres counted from its
            // bottom-left corner.
            mask.aryRect = new Rect[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                Vector2 centre = WorldToLocalPoint(camera, positions[i], maskRect) + maskRect.sizeDelta / 2f;
                mask.aryRect[i] = new Rect(centre.x, centre.y, sizes[i].x, sizes[i].y);
            }
            return maskRect;
        }

        /// <summary>
        /// A blinking frame of the given size around a world position, placed in parent.
        /// </summary>
        public RectTransform CreateBlinkingBorder(Camera camera, Vector2 position, Vector2 size, Transform parent, Vector2? scale = null)
        {
            RectTransform border = Instantiate(blinkingBorderPrefab, parent);
            border.anchoredPosition = WorldToLocalPoint(camera, position, (RectTransform)parent);
            border.sizeDelta = size;
            Vector2 borderScale = scale ?? Vector2.one;
            border.localScale = new Vector3(borderScale.x, borderScale.y, 1f);
            return border;
        }

        Vector2 WorldToLocalPoint(Camera camera, Vector2 worldPosition, RectTransform rect)
        {
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(camera, worldPosition);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, uiCanvas.worldCamera, out localPoint);
            return localPoint;
        }

        public IEnumerator SetupProgressWindow(TutorialWindowDataClass data)
        {
            return OpenWindow(tutorWindowList[0], data, true);
        }

        public IEnumerator FinishWindowSetup(TutorialWindowDataClass data)
        {
            return OpenWindow(tutorWindowList[1], data, true);
        }

        public IEnumerator SetupSkipTutWindow(TutorialWindowDataClass data)
        {
            return OpenWindow(tutorWindowList[2], data, false);
        }

        public IEnumerator SetupLeaveTutWindow(TutorialWindowDataClass data)
        {
            return OpenWindow(tutorWindowList[2], data, false);
        }

        /// <summary>
        /// Fills the window and opens it; ends when its in-animation has ended, then plays the
        /// tick on goals that have just been finished.
        /// </summary>
        IEnumerator OpenWindow(TutorialWindowView window, TutorialWindowDataClass data, bool listGoals)
        {
            activeWindow = window;

            window.ResetBtns();
            window.SetHeaderDescription(data.subtitleTxt, data.progressTxt);

            List<TutorialGoalView> finishingGoals = new List<TutorialGoalView>();
            if (listGoals)
            {
                window.ClearGoalContent();
                for (int i = 0; i < data.goalStates.Length; i++)
                {
                    TutorialGoalView goal = Instantiate(tutorGoalPrefab, data.place);
                    goal.Init();
                    goal.SetContentText(data.scrollStringArray[i], i);
                    goal.ActiveBG(i == data.currentGoal);
                    goal.onPlayTutorBtnClick.AddListener(OnTutorGoalBtnClick);
                    switch (data.goalStates[i])
                    {
                        case TutorialGoalStateType.notOpened:
                            goal.DisplayAsNotOpened();
                            break;
                        case TutorialGoalStateType.notFinished:
                            goal.DisplayAsNotFinish();
                            break;
                        case TutorialGoalStateType.waitForFinishAnim:
                            goal.DisplayAsNotFinishButWaitForAnim();
                            finishingGoals.Add(goal);
                            break;
                        case TutorialGoalStateType.finished:
                            goal.DisplayAsFinish();
                            break;
                    }
                }
            }

            if (data.leftAction != null)
            {
                window.LeftBtnSetup(data.leftString, data.leftAction);
            }
            if (data.rightAction != null)
            {
                window.RightBtnSetup(data.rightString, data.rightAction);
            }

            bool windowIn = false;
            window.onAfterWindowIn.RemoveAllListeners();
            window.onAfterWindowIn.AddListener(() => { windowIn = true; });
            window.OpenWindow();
            yield return new WaitUntil(() => windowIn);

            if (listGoals)
            {
                window.ResetScrollBar(data.currentGoal);
                for (int i = 0; i < finishingGoals.Count; i++)
                {
                    finishingGoals[i].PlayFinishGoalAnim();
                }
            }
        }

        void OnTutorGoalBtnClick(int goalId)
        {
            onPlayTutorGoalBtnClick.Invoke(goalId);
        }

        void OnTutorWindowOut()
        {
            onActiveTutorWindowOut.Invoke();
        }

        /// <summary>
        /// Closes the open window, if any; onActiveTutorWindowOut fires when it is out.
        /// </summary>
        public void CloseActiveWindow()
        {
            if (activeWindow != null)
            {
                activeWindow.CloseWindow();
                activeWindow = null;
            }
        }

        public void ResumeTutorial()
        {
            CloseActiveWindow();
        }

        public void TutorialGoalStartFromWindow()
        {
            CloseActiveWindow();
        }

        public void ProgressWindowToFinishWindow()
        {
            CloseActiveWindow();
        }

        public void SwitchWindowToLeaveWindow()
        {
            CloseActiveWindow();
        }

        public void SwitchWindowToProgressWindow()
        {
            CloseActiveWindow();
        }

        public void StartGameFromFinishWindow()
        {
            CloseActiveWindow();
        }

        public void StartGameFromSkipPopUp()
        {
            CloseActiveWindow();
        }

        public void TutorialExitEngine()
        {
            CloseActiveWindow();
        }

        #endregion
    }
}
