/*
 * Drives the training progress screen: a row of four stage points over a fill bar, a dimming
 * block, a submit button whose label follows progress, and a four-dot mini bar that the row can
 * shrink into at the top right. A controller calls Init once with its callbacks, ResetView to
 * rebuild the points and dots, and SetTrainingProgressButtonVOs and SetProgress to feed data, then
 * one of the transition methods such as ShowProgressBar, GenerateGame, ProgressBarToRightTop or a
 * From...ToTrainingPage method. currentProgress, with its floored copy currentProgressInt, and
 * uiProgress are compared against the point indexes 0 to 3, and 4 is treated as finished.
 * Animations are DOTween tweens chained through completion callbacks and Wait delays, and
 * rootCanvasGroup.interactable is switched off while some of them run.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrainingPageView : BaseView
{
    public CanvasGroup rootCanvasGroup;
    public GameObject progressPointPrefab;
    public RectTransform progressPointParent;
    public RectTransform backParent;
    public Image imgProgressFrontBar;
    public Image imgProgressBackBar;
    public Image animationFrontBlock;
    public Text txtSuggest;
    public Text txtProgress;
    public Button btnSubmit;
    public Text txtSubmit;
    public CanvasGroup goTrainingButtonCanvasGroup;
    public Button btnPressScreenNext;
    public Canvas progressBarCanvas;
    public CanvasGroup progressBarCanvasGroup;
    public CanvasGroup backCanvasGroup;
    public RectTransform topRightParent;
    public RectTransform originalParent;
    public RectTransform topRightToCenterReference;
    public GameObject progressDotPrefab;
    /// <summary>
    /// Replaced by four freshly instantiated dots on every CreateGameObject, so values assigned in
    /// the Inspector do not survive ResetView.
    /// </summary>
    public Image[] imgProgressDot;
    public Animator titleAnimator;
    public Button btnMiniProgressBar;

    /// <summary>
    /// Always four entries once CreateGameObject has run; index i is stage i, and
    /// SetTrainingProgressButtonVOs fills them by position.
    /// </summary>
    private TrainingProgressPoint[] trainingProgressPoints; //進度Point
    private System.Action onClickNextScreen; //點擊滾螢幕
    private System.Action<TrainingProgressButtonVO> onClickProgressButton; //點擊進度的「遊戲按鈕」
    private System.Action onClickSubmit; //進入/繼續遊戲
    private System.Action onClickMiniProgressBar; //點擊迷你進度列
    private System.Action onClickBackToGameRoom; //回到遊戲室

    /// <summary>
    /// Set by ShowProgressBar and ForceShowProgressBar and cleared only by ResetView, so the intro
    /// animation in ShowProgressBar plays once per reset.
    /// </summary>
    private bool isShowedProgressBar = false;
    /// <summary>
    /// Chooses which label SetSubmitButtonText shows once progress reaches 4.
    /// </summary>
    private bool isOTMode = false;

    /// <summary>
    /// -1 means no stage is shown yet; the setter redraws the mini dots on every assignment.
    /// </summary>
    private int _uiProgress = -1;
    private int uiProgress { get { return _uiProgress; } set {
            _uiProgress = value;
            UpdateMiniProgressBar();
        } }
    /// <summary>
    /// Fractional stage position; the setter keeps currentProgressInt equal to its floor, e.g. 2.7
    /// gives 2 and -1 gives -1.
    /// </summary>
    private float _currentProgress = -1f;
    private float currentProgress
    {
        get { return _currentProgress; }
        set
        {
            _currentProgress = value;
            currentProgressInt = Mathf.FloorToInt(_currentProgress);
        }
    }
    /// <summary>
    /// Written by the currentProgress setter; the array lookups, bar fills and button labels all
    /// read this integer.
    /// </summary>
    private int currentProgressInt = -1;

    protected override void Awake()
    {
        btnSubmit.onClick.AddListener(OnClickSubmitButton);
        btnPressScreenNext.onClick.AddListener(OnClickNextScreen);
        btnMiniProgressBar.onClick.AddListener(OnClickMiniProgressBar);

        // Places the reference minus half the screen width and height from its parent's origin,
        // e.g. (-960, -540) for a 1920x1080 root; ToCenter reparents the row and back dots under
        // it and tweens them to its zero point.
        topRightToCenterReference.localPosition = new Vector3(UIRoot.ScreenRoot.rect.width / -2, UIRoot.ScreenRoot.rect.height / -2);
    }

    /// <summary>
    /// Only stores the mode and callbacks, and builds nothing, so ResetView must still run before
    /// methods that index trainingProgressPoints or imgProgressDot.
    /// </summary>
    public void Init(bool isOTMode, System.Action<TrainingProgressButtonVO> onClickProgressButton, System.Action onClickSubmit, System.Action onClickNextScreen, System.Action onClickMiniProgressBar)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::Init");
        }

        this.isOTMode = isOTMode;
        this.onClickNextScreen = onClickNextScreen;
        this.onClickProgressButton = onClickProgressButton;
        this.onClickSubmit = onClickSubmit;
        this.onClickMiniProgressBar = onClickMiniProgressBar;
    }

    /// <summary>
    /// Builds the four stage points and four mini dots. The points share 1214 units of width, so
    /// width is about 404.67 and the x positions come out near -607, -202.3, 202.3 and 607; each
    /// starts at scale zero until a point routine grows it. The dots sit at x -150, -50, 50 and 150
    /// at scale 0.6.
    /// </summary>
    private void CreateGameObject()
    {
        this.trainingProgressPoints = new TrainingProgressPoint[4];

        float width = 1214f / (trainingProgressPoints.Length - 1); //生成遊戲按鈕間距
        for (int i = 0; i < trainingProgressPoints.Length; i++)
        {
            GameObject obj = GameObject.Instantiate(progressPointPrefab);
            trainingProgressPoints[i] = obj.GetComponent<TrainingProgressPoint>();
            // Default SetParent keeps the world position, which the next line overwrites with an
            // explicit local position anyway.
            trainingProgressPoints[i].transform.SetParent(progressPointParent);
            trainingProgressPoints[i].transform.localPosition = new Vector3(width * i - 607f, 0);
            trainingProgressPoints[i].transform.localScale = Vector3.zero;
            trainingProgressPoints[i].Init(OnClickProgressButton);
        }

        this.imgProgressDot = new Image[4];
        for (int i = 0; i < 4; i++) {
            GameObject dot = GameObject.Instantiate(progressDotPrefab);
            // Passing false keeps the prefab's local values so the dot is laid out in backParent's
            // space.
            dot.transform.SetParent(this.backParent, false);
            dot.transform.localPosition = new Vector3(-150 + 100 * i, 0);
            dot.transform.localScale = new Vector3(0.6f, .6f, .6f);
            this.imgProgressDot[i] = dot.GetComponent<Image>();
        }
    }

    /// <summary>
    /// Destroys the current points and dots if they exist; the arrays keep the destroyed references
    /// until CreateGameObject replaces them.
    /// </summary>
    private void RemoveGameObject()
    {
        if (trainingProgressPoints != null)
        for (int i = 0; i < trainingProgressPoints.Length; i++) {
            GameObject.Destroy(trainingProgressPoints[i].gameObject);
        }

        if (imgProgressDot != null)
        for (int i = 0; i < imgProgressDot.Length; i++) {
                GameObject.Destroy(imgProgressDot[i].gameObject);
        }
    }

    //還原成訓練前狀態
    public void ResetView()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::ResetView");
        }

        imgProgressFrontBar.fillAmount = 0;
        imgProgressBackBar.fillAmount = 0;
        // Assigning -1 through the setter skips the dot loop, because UpdateMiniProgressBar acts
        // only on zero or more, so it is harmless before the dots are rebuilt.
        uiProgress = -1;
        currentProgress = -1;
        DisableSubmitButton();
        isShowedProgressBar = false;
        // Old objects are removed before new ones are made, so the arrays never hold a mix of both
        // sets.
        RemoveGameObject();
        CreateGameObject();
    }

    //設定訓練狀態
    public void SetTrainingProgressButtonVOs(TrainingProgressButtonVO[] trainingProgressButtonVOs)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::SetTrainingProgressButtonVOs");
        }

        // Loops over the four points and reads the VO with the same index, so the array passed in
        // needs at least four entries; any beyond that are ignored.
        for (int i = 0; i < trainingProgressPoints.Length; i++)
        {
            trainingProgressPoints[i].SetTrainingProgressButtonVO(trainingProgressButtonVOs[i]);
        }
    }

    public void OnGoGame()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::OnGoGame");
        }

        btnMiniProgressBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// The uiProgress setter redraws the dots, and the front bar jumps to uiProgress/3 without a
    /// tween, e.g. 2 gives about 0.667.
    /// </summary>
    public void SetProgress(float currentProgress, int uiProgress)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::SetProgress");
        }

        this.currentProgress = currentProgress;
        this.uiProgress = uiProgress;
        btnMiniProgressBar.gameObject.SetActive(false);
        UpdateProgressFrontBar();
    }

    /// <summary>
    /// Dots up to and including uiProgress turn on at full size and later ones go off at 0.6; with
    /// uiProgress 1, dots 0 and 1 are on and dots 2 and 3 are off. A negative value leaves the dots
    /// as they are.
    /// </summary>
    private void UpdateMiniProgressBar()
    {
        int progress = Mathf.FloorToInt(uiProgress);
        if (progress >= 0) {
            for (int i = 0; i < imgProgressDot.Length; i++)
            {
                if (progress >= i)
                {
                    imgProgressDot[i].color = PublicColor.MiniProgressBarPointOn;
                    imgProgressDot[i].transform.localScale = Vector3.one;
                }
                else
                {
                    imgProgressDot[i].color = PublicColor.MiniProgressBarPointOff;
                    imgProgressDot[i].transform.localScale = new Vector3(.6f, .6f, .6f);
                }
            }
        }
    }

    /// <summary>
    /// Plays the opening sequence only on the first call after ResetView; later calls do nothing
    /// and onComplete is not invoked. After a delay the bars fill and points 0 to 3 switch on one
    /// after another, then the submit button appears with the label for currentProgressInt, and
    /// onComplete fires after one more delay.
    /// </summary>
    public void ShowProgressBar(System.Action onComplete = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::ShowProgressBar");
        }

        if (isShowedProgressBar == false)
        {
            isShowedProgressBar = true;

            DisableSuggestionText();
            // Sets each point's final state without touching scale, so the staggered On calls
            // below can supply the grow-in.
            CheckPointStateWithoutScale();
            imgProgressFrontBar.fillAmount = 0;
            Wait(WaitConst.Wait1000, () =>
            {
                PlayProgressBackBarAnimation();
                PlayProgressFrontBarAnimation();
                trainingProgressPoints[0].On();
                Wait(WaitConst.Wait00417, () =>
                {
                    trainingProgressPoints[1].On();
                    Wait(WaitConst.Wait00417, () =>
                    {
                        trainingProgressPoints[2].On();
                        Wait(WaitConst.Wait00417, () =>
                        {
                            trainingProgressPoints[3].On();
                            Wait(WaitConst.Wait0500, () =>
                            {
                                EnableSubmitButton();
                                SetSubmitButtonText(currentProgressInt);
                                Wait(WaitConst.Wait1000, () =>
                                {
                                    if (onComplete != null)
                                    {
                                        onComplete();
                                    }
                                });
                            });
                        });
                    });
                });
            });
        }
    }

    //設置開始按鈕文字
    public void SetSubmitButtonText(float progress)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::SetSubmitButtonText");
        }

        if (progress < 0)
        {
            this.txtSubmit.text = "開始訓練";
        }
        else if (progress == 4)
        {
            if (isOTMode == true)
            {
                this.txtSubmit.text = "前往遊戲室";
            }
            else
            {
                this.txtSubmit.text = "查看訓練結果";
            }
        }
        else
        {
            this.txtSubmit.text = "繼續";
        }
    }

    /// <summary>
    /// Always fills the back bar to full over 0.5 s, whatever the progress.
    /// </summary>
    private void PlayProgressBackBarAnimation()
    {
        this.imgProgressBackBar.DoFillAmount(1, 0.5f);
    }

    /// <summary>
    /// Fills the front bar to currentProgressInt/3 and scales the duration with the distance, so a
    /// full bar takes 0.5 s; with 2 it tweens to 0.667 over about 0.333 s. At 0 or below nothing
    /// moves.
    /// </summary>
    private void PlayProgressFrontBarAnimation()
    {
        if (currentProgressInt > 0)
        {
            this.imgProgressFrontBar.DoFillAmount(currentProgressInt / 3f, 0.5f * currentProgressInt / 3f);
        }
    }

    /// <summary>
    /// Same tween as PlayProgressFrontBarAnimation, plus a completion callback; when
    /// currentProgressInt is 0 or less no tween starts and onComplete is not called.
    /// </summary>
    private void PlayNextProgressFrontBarAnimation(System.Action onComplete)
    {
        if (currentProgressInt > 0)
        {
            this.imgProgressFrontBar.DoFillAmount(currentProgressInt / 3f, 0.5f * currentProgressInt / 3f).OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }
    }

    private void ForceProgressBackBar()
    {
        imgProgressBackBar.fillAmount = 1;
    }

    /// <summary>
    /// Jumps the fill to uiProgress/3 but only when currentProgressInt is above 0, so a fresh stage
    /// 0 keeps whatever fill was there.
    /// </summary>
    private void UpdateProgressFrontBar()
    {
        if (currentProgressInt > 0)
        {
            imgProgressFrontBar.fillAmount = uiProgress / 3f;
        }
    }

    /// <summary>
    /// Invoked by a point with a flag; the shake case plays only the other click sound and stops.
    /// Otherwise the clicked point toggles its detail, with true passed when it is the current
    /// stage, every other point collapses to short, and the controller gets the clicked point's VO.
    /// </summary>
    private void OnClickProgressButton(TrainingProgressPoint trainingProgressPoint, bool isShake)
    {
        if (isShake == true)
        {
            PlayOtherButtonSound();
        }
        else
        {
            PlayNormalButtonSound();

            //若是目前進度，顯示遊戲說明；否則縮小遊戲點
            for (int i = 0; i < trainingProgressPoints.Length; i++)
            {
                if (trainingProgressPoints[i] == trainingProgressPoint)
                {
                    trainingProgressPoints[i].SwitchShowOrHide(i == Mathf.FloorToInt(currentProgress));
                }
                else
                {
                    trainingProgressPoints[i].ResetToShort();
                }
            }

            if (onClickProgressButton != null)
            {
                onClickProgressButton(trainingProgressPoint.trainingProgressButtonVO);
            }
        }
    }

    private void OnClickSubmitButton()
    {
        PlayNormalButtonSound();

        if (onClickSubmit != null)
        {
            onClickSubmit();
        }
    }

    /// <summary>
    /// Shows the stage-picking pause: raycasts on the bar are blocked, the submit button hides, the
    /// suggestion text and dim block appear, and the bar is drawn above the block. After a wait the
    /// chosen point shows its bar, uiProgress catches up to currentProgressInt, and the full-screen
    /// next button waits for a tap; onComplete receives the new uiProgress.
    /// </summary>
    public void GenerateGame(System.Action<int> onComplete = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::GenerateGame");
        }

        progressBarCanvasGroup.blocksRaycasts = false;
        DisableSubmitButton();
        EnableSuggestionText();
        ActiveAnimationFrontBlock();
        ProgressBarCanvasToFront();
        for (int i = 0; i < trainingProgressPoints.Length; i++)
        {
            // Only the chosen stage stays visible while the suggestion text shows. This needs
            // currentProgressInt between 0 and 3.
            if (i == currentProgressInt)
            {
                trainingProgressPoints[i].Off();
            }
            else
            {
                trainingProgressPoints[i].Hide();
            }
        }
        // currentProgressInt is read again when the delay ends, so it needs to stay in the 0 to 3
        // range until then.
        Wait(WaitConst.Wait4000, () =>
        {
            trainingProgressPoints[currentProgressInt].ShowBar();
            btnPressScreenNext.gameObject.SetActive(true);
            DisableSuggestionText();
            uiProgress = currentProgressInt;
            CheckParticle();
            if (onComplete != null) { onComplete(uiProgress); }
        });
    }

    public void ActiveAnimationFrontBlock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::ActiveAnimationFrontBlock");
        }

        // The block is reset to black at alpha 0 before fading to 0.7 over 0.3 s, so each call
        // starts from clear regardless of earlier fades.
        this.animationFrontBlock.gameObject.SetActive(true);
        this.animationFrontBlock.color = PublicColor.Black;
        this.animationFrontBlock.SetAlpha(0);
        this.animationFrontBlock.DoFade(0.7f, .3f).SetEase(Ease.OutQuad);
    }

    public void DeactiveAnimationFrontBlock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::DeactiveAnimationFrontBlock");
        }

        // The object is switched off only after the fade ends, so a new ActiveAnimationFrontBlock
        // during the fade can still be overtaken by this deactivation.
        this.animationFrontBlock.DoFade(0, .3f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            this.animationFrontBlock.gameObject.SetActive(false);
        });
    }

    private void EnableSuggestionText()
    {
        this.txtSuggest.text = "正為你挑選合適的訓練...";
        this.txtSuggest.gameObject.SetActive(true);
    }

    private void DisableSuggestionText()
    {
        this.txtSuggest.text = string.Empty;
        this.txtSuggest.gameObject.SetActive(false);
    }

    /// <summary>
    /// Undoes GenerateGame's input block and dim, and hides itself so the tap is taken once.
    /// </summary>
    private void OnClickNextScreen()
    {
        progressBarCanvasGroup.blocksRaycasts = true;
        this.animationFrontBlock.DoFade(0, .3f).SetEase(Ease.OutQuad);
        btnPressScreenNext.gameObject.SetActive(false);
        if (onClickNextScreen != null)
        {
            onClickNextScreen();
        }
    }

    /// <summary>
    /// Does nothing until currentProgress has been set to 0 or more; it then clears the current
    /// point's bar, highlight and particle before shrinking the row to the corner.
    /// </summary>
    public void ProgressBarToRightTop()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::ProgressBarToRightTop");
        }

        if (currentProgress > -1)
        {
            trainingProgressPoints[currentProgressInt].HideBar();
            trainingProgressPoints[currentProgressInt].HideCurrent();
            trainingProgressPoints[currentProgressInt].StopParticle();
            DisableSubmitButton();
            // Reached with currentProgressInt from the guard above, which must be a valid point
            // index for the three calls before it.
            ToTopRight();
        }
    }

    /// <summary>
    /// Brings the row back to the centre, then shows the submit button after a delay and restarts
    /// the particle on the uiProgress point.
    /// </summary>
    public void FromSplashGameToTrainingPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::FromSplashGameToTrainingPage");
        }

        ProgressBarToCenter(() =>
        {
            PlayEnableSubmitButtonAnimation(() =>
            {
                CheckParticle();
            });
        });
    }

    /// <summary>
    /// Snaps point states and labels first, so the tween into the centre starts from the right
    /// look.
    /// </summary>
    private void ProgressBarToCenter(System.Action onComplete)
    {
        ForceShowProgressBar();
        ToCenter(onComplete);
    }

    /// <summary>
    /// The button fade-in starts after a fixed delay, and onComplete runs only when that fade has
    /// finished.
    /// </summary>
    public void PlayEnableSubmitButtonAnimation(System.Action onComplete = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::PlayEnableSubmitButtonAnimation");
        }

        Wait(WaitConst.Wait1000, () =>
        {
            EnableSubmitButton(onComplete);
        });
    }

    /// <summary>
    /// At progress 4 the finished message fades in alongside the button; the button's group fades
    /// from its current alpha to 1 over 0.5 s.
    /// </summary>
    public void EnableSubmitButton(System.Action onComplete = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::EnableSubmitButton");
        }

        if (this.currentProgressInt == 4){
            DoFadeInProgressText();
        }
        btnSubmit.gameObject.SetActive(true);
        this.goTrainingButtonCanvasGroup.DoFade(1, 0.5f).OnComplete(() =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// Hides the button and zeroes its group alpha so the next EnableSubmitButton fades in from
    /// nothing.
    /// </summary>
    private void DisableSubmitButton()
    {
        btnSubmit.gameObject.SetActive(false);
        this.goTrainingButtonCanvasGroup.alpha = 0;
    }

    /// <summary>
    /// Reparents the row and back dots under topRightParent, keeping their world position, then
    /// tweens both to the new origin over 1.15 s. The row shrinks from 1 to 0.12 while the dots go
    /// from 4 to 0.48, so the two meet at the mini size as the dim block fades, the back dots
    /// appear and the main bar fades out; the mini button is enabled when the fade completes.
    /// </summary>
    private void ToTopRight()
    {
        this.progressPointParent.SetParent(topRightParent);
        this.backParent.SetParent(topRightParent);
        this.progressPointParent.localScale = Vector3.one;
        this.backParent.localScale = Vector3.one * 4;
        this.progressPointParent.DOLocalMove(Vector3.zero, 1.15f).SetEase(Ease.InOutQuart);
        this.progressPointParent.DOScale(Vector3.one * 0.12f, 1.15f).SetEase(Ease.InOutQuart);
        this.backParent.DOLocalMove(Vector3.zero, 1.15f).SetEase(Ease.InOutQuart);
        this.backParent.DOScale(Vector3.one * 0.48f, 1.15f).SetEase(Ease.InOutQuart);
        this.animationFrontBlock.DoFade(0, 1.15f).SetEase(Ease.InOutQuart);
        this.backCanvasGroup.DoFade(1, 1.15f).SetEase(Ease.InOutQuart);
        this.progressBarCanvasGroup.DoFade(0, 1.15f).SetEase(Ease.InOutQuart).OnComplete(() =>
        {
            this.btnMiniProgressBar.gameObject.SetActive(true);
            this.animationFrontBlock.gameObject.SetActive(false);
            ProgressBarCanvasToDefault();
        });
    }

    /// <summary>
    /// Instant form of ToTopRight's end state with no tweens, used so ToCenter always starts from
    /// the corner. SetParent with false keeps local values, which are then overwritten.
    /// </summary>
    private void ForceToToRight()
    {
        this.progressPointParent.SetParent(topRightParent, false);
        this.backParent.SetParent(topRightParent, false);
        this.progressPointParent.localPosition = new Vector3(0, 0, 0);
        this.progressPointParent.localScale = new Vector3(0.12f, 0.12f, 0.12f);
        this.backParent.localPosition = new Vector3(0, 0, 0);
        this.backParent.localScale = new Vector3(0.48f, 0.48f, 0.48f);
        this.animationFrontBlock.SetAlpha(0);
        this.animationFrontBlock.gameObject.SetActive(false);
        this.backCanvasGroup.alpha = 1;
        this.progressBarCanvasGroup.alpha = 0;
    }

    /// <summary>
    /// Reverse of ToTopRight: from the corner scales 0.12 and 0.48, the row and back dots tween to
    /// the reference's origin at scales 1 and 4 over 1.15 s. Each is handed to originalParent when
    /// its own tween ends; the back dots move when the row's scale tween completes. onComplete
    /// fires after a Wait rather than from a tween callback.
    /// </summary>
    private void ToCenter(System.Action onComplete)
    {
        this.animationFrontBlock.gameObject.SetActive(true);
        btnMiniProgressBar.gameObject.SetActive(false);
        this.progressBarCanvasGroup.gameObject.SetActive(true);
        this.progressPointParent.SetParent(this.topRightToCenterReference);
        this.backParent.SetParent(this.topRightToCenterReference);
        this.progressPointParent.localScale = Vector3.one * 0.12f;
        this.backParent.localScale = Vector3.one * 0.48f;
        this.progressPointParent.DOLocalMove(Vector3.zero, 1.15f).SetEase(Ease.InOutQuart).OnComplete(() =>
        {
            this.progressPointParent.SetParent(this.originalParent);
        });
        this.progressPointParent.DOScale(Vector3.one, 1.15f).SetEase(Ease.InOutQuart).OnComplete(() =>
        {
            this.backParent.SetParent(this.originalParent);
        });
        this.backParent.DOLocalMove(Vector3.zero, 1.15f).SetEase(Ease.InOutQuart);
        this.backParent.DOScale(Vector3.one * 4, 1.15f).SetEase(Ease.InOutQuart);
        this.animationFrontBlock.DoFade(0, 1.15f).SetEase(Ease.InOutQuart).OnComplete(() =>
        {
            this.animationFrontBlock.gameObject.SetActive(false);
        });
        ProgressBarCanvasToDefault();
        this.backCanvasGroup.DoFade(0, 1.15f).SetEase(Ease.InOutQuart);
        this.progressBarCanvasGroup.DoFade(1, 1.15f).SetEase(Ease.InOutQuart);
        Wait(WaitConst.Wait1150, onComplete);
    }

    /// <summary>
    /// Starts the move back to the centre before the click sound, and only then notifies the
    /// controller.
    /// </summary>
    private void OnClickMiniProgressBar()
    {
        FromSplashGameToTrainingPage();
        PlayNormalButtonSound();

        if (onClickMiniProgressBar != null)
        {
            onClickMiniProgressBar();
        }
    }

    public void CloseMiniProgressBar()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::CloseMiniProgressBar");
        }

        // Triggers the title's "out" animator state and hides the mini button; the row itself is
        // not moved.
        titleAnimator.SetTrigger("out");
        btnMiniProgressBar.gameObject.SetActive(false);
    }

    public void FromExitGameToTrainingPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::FromExitGameToTrainingPage");
        }

        // Same snap-then-tween order as ShowPointProgressBarAndToCenter. ProgressBarToCenter
        // already calls ForceShowProgressBar, so the last line repeats it after the tween has started.
        ForceToToRight();
        ProgressBarToCenter(() =>
        {
            PlayEnableSubmitButtonAnimation(() =>
            {
                CheckParticle();
            });
        });
        ForceShowProgressBar();
    }

    /// <summary>
    /// After the bar returns to the centre and any point-score animation ends, the submit button
    /// fades in and then onComplete runs.
    /// </summary>
    public void FromCompleteGameToTrainingPage(System.Action onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::FromCompleteGameToTrainingPage");
        }

        ShowPointProgressBarAndToCenter(() =>
        {
            PlayEnableSubmitButtonAnimation(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        });
    }

    /// <summary>
    /// Same return to the centre, but with no submit button; onComplete runs as soon as the bar is
    /// centred and any score animation has ended.
    /// </summary>
    public void FromCompleteGameAndCompleteTrainingToTrainingPage(System.Action onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::FromCompleteGameAndCompleteTrainingToTrainingPage");
        }
        
        ShowPointProgressBarAndToCenter(() =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// After the bar is centred, the current stage may be advanced to the one after uiProgress and
    /// GenerateGame picks that stage. For example uiProgress 1 with currentProgress 1.5 becomes 2;
    /// when the two already match, currentProgress stays.
    /// </summary>
    public void FromCompleteGameAndNextTrainingToTrainingPage(System.Action onProgresBarShowed, System.Action<int> onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::FromCompleteGameAndNextTrainingToTrainingPage");
        }

        ShowPointProgressBarAndToCenter(() =>
        {
            if (onProgresBarShowed != null)
            {
                onProgresBarShowed();
            }
            if (currentProgress != uiProgress)
            {
                currentProgress = Mathf.Floor(uiProgress + 1); //點取正趨當前訓練進度
            }
            currentProgressInt = Mathf.FloorToInt(currentProgress);
            GenerateGame(p =>
            {
                if (onComplete != null)
                {
                    onComplete(p);
                }
            });
        });
    }

    /// <summary>
    /// Snaps the row to the corner and tweens it back to the centre, choosing what happens on
    /// arrival. When the point at uiProgress gained progress in the game, its score label is set
    /// from the end value and its bar animation runs before input returns. Otherwise only the
    /// particles are refreshed.
    /// </summary>
    private void ShowPointProgressBarAndToCenter(System.Action onComplete)
    {
        rootCanvasGroup.interactable = false;
        System.Action callback = null;
        //將進度點的分數換成完成進度
        if (trainingProgressPoints.Length > uiProgress)
        {
            TrainingProgressPoint trainingProgressPoint = trainingProgressPoints[uiProgress];
            float original = 0;
            if (trainingProgressPoint.trainingProgressButtonVO.startTrainingProgress.progress != null)
            {
                original = trainingProgressPoint.trainingProgressButtonVO.startTrainingProgress.progress.Value;
            }
            float target = 0;
            if (trainingProgressPoint.trainingProgressButtonVO.endTrainingProgress.progress != null)
            {
                target = trainingProgressPoint.trainingProgressButtonVO.endTrainingProgress.progress.Value;
            }
            if (target > original) //遊戲中訓練進度大於關卡訓練進度才要做動畫
            {
                string scoreString = string.Empty;
                // The score is rounded from the end fraction times the start target, e.g. 0.5 and
                // 10 give "5/10".
                int scoreTarget = trainingProgressPoint.trainingProgressButtonVO.startTrainingProgress.target.Value;
                scoreString = Mathf.RoundToInt(target * scoreTarget) + "/" + scoreTarget;
                trainingProgressPoint.SetRemainScore(scoreString);
                callback = () =>
                {
                    UpdateTrainingPage(() =>
                    {
                        // Input is blocked at the top of this method and comes back only after the
                        // point animation ends. The other branches restore it once the bar
                        // reaches the centre.
                        rootCanvasGroup.interactable = true;
                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    });
                };
            }
            else
            {
                callback = () =>
                {
                    CheckParticle();
                    rootCanvasGroup.interactable = true;
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                };
            }
        }
        else
        {
            callback = () =>
            {
                CheckParticle();
                rootCanvasGroup.interactable = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            };
        }

        ForceToToRight();
        ProgressBarToCenter(callback);
        ForceShowProgressBar();
    }

    /// <summary>
    /// Only the point whose index equals uiProgress plays its particle; at -1 or 4 every particle
    /// stops.
    /// </summary>
    public void CheckParticle()
    {
        for (int i = 0; i < trainingProgressPoints.Length; i++)
        {
            if (i == uiProgress)
            {
                trainingProgressPoints[i].PlayParticle();
            }
            else
            {
                trainingProgressPoints[i].StopParticle();
            }
        }
    }

    /// <summary>
    /// Snaps the whole bar to the state for the current values with no intro, and sets
    /// isShowedProgressBar so a later ShowProgressBar does not replay the intro.
    /// </summary>
    public void ForceShowProgressBar()
    {
        isShowedProgressBar = true;
        ForceProgressBackBar();
        SetSubmitButtonText(currentProgressInt);
        DisableSuggestionText();
        CheckParticle();
        CheckPointStateWithScale();
    }

    /// <summary>
    /// The three handlers are for completed, current and not-yet-done points; this set leaves scale
    /// alone, while CheckPointStateWithScale also forces scale.
    /// </summary>
    private void CheckPointStateWithoutScale()
    {
        CheckPointState(
            trainingProgressPoints =>
            {
                trainingProgressPoints.TurnOver(true);
                trainingProgressPoints.ForceHide();
                trainingProgressPoints.ForceHideBar();
                trainingProgressPoints.ActiveFlag();
            },
            trainingProgressPoints =>
            {
                trainingProgressPoints.TurnOver(true);
                trainingProgressPoints.ForceTall();
                trainingProgressPoints.ForceShowBar();
                trainingProgressPoints.DectiveFlag();
            },
            trainingProgressPoints =>
            {
                trainingProgressPoints.TurnOver(false);
                trainingProgressPoints.ForceShort();
                trainingProgressPoints.ForceHideBar();
                trainingProgressPoints.DectiveFlag();
            });
    }

    private void CheckPointStateWithScale()
    {
        CheckPointState(
            trainingProgressPoints =>
            {
                trainingProgressPoints.TurnOver(true);
                trainingProgressPoints.ForceHide();
                trainingProgressPoints.ForceHideScale();
                trainingProgressPoints.ForceHideBar();
                trainingProgressPoints.ActiveFlag();
            },
            trainingProgressPoints =>
            {
                trainingProgressPoints.TurnOver(true);
                trainingProgressPoints.ForceTall();
                trainingProgressPoints.ForceTallScale();
                trainingProgressPoints.ForceShowBar();
                trainingProgressPoints.DectiveFlag();
            },
            trainingProgressPoints =>
            {
                trainingProgressPoints.TurnOver(false);
                trainingProgressPoints.ForceShort();
                trainingProgressPoints.ForceShortScale();
                trainingProgressPoints.ForceHideBar();
                trainingProgressPoints.DectiveFlag();
            });
    }

    /// <summary>
    /// Sorts points by uiProgress: indexes below it get pointCompleted, the index itself gets
    /// pointCurrent, and those above get pointNotComplete. With 2 that is 0 and 1 completed, 2
    /// current and 3 not done. With 4 all four are completed, and with -1 all four are not done.
    /// </summary>
    private void CheckPointState(System.Action<TrainingProgressPoint> pointCompleted, System.Action<TrainingProgressPoint> pointCurrent, System.Action<TrainingProgressPoint> pointNotComplete)
    {
        int index = Mathf.FloorToInt(uiProgress);
        if (index > 0)
        {
            for (int i = 0; i < index; i++)
            {
                pointCompleted(trainingProgressPoints[i]);
            }
        }
        if (index < 4)
        {
            if (index > -1)
            {
                pointCurrent(trainingProgressPoints[index]);
            }
            // Counts down from the last index to just above index, so each point gets exactly one
            // handler.
            for (int i = 3; i > index && i >= 0; i--)
            {
                pointNotComplete(trainingProgressPoints[i]);
            }
        }
    }

    /// <summary>
    /// Runs the point at uiProgress through its bar animation. When its end progress reaches 1 or
    /// more it plays the light move, finishes, sounds and waits; the front bar then advances only
    /// if the current stage is ahead. Since uiProgress is 0 or more there, currentProgressInt is at
    /// least 1 and the tween's callback does run.
    /// </summary>
    public void UpdateTrainingPage(System.Action onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingPageView::UpdateTrainingPage");
        }

        TrainingProgressPoint trainingProgressPoint = trainingProgressPoints[uiProgress];
        trainingProgressPoint.PlayProgressBarAnimation(() =>
        {
            if (trainingProgressPoint.trainingProgressButtonVO.endTrainingProgress.progress.Value >= 1)
            {
                trainingProgressPoint.PlayMoveLightAnimation(() =>
                {
                    trainingProgressPoint.SetRemainScore(string.Empty);
                    trainingProgressPoint.SetZeroAlphaTextScope();
                    trainingProgressPoint.Finish();
                    trainingProgressPoint.HideBar();
                    trainingProgressPoint.StopParticle();
                    PlayTrainingFinishSound();
                    Wait(WaitConst.Wait1000, () =>
                    {
                        if (uiProgress < currentProgressInt)
                        {
                            PlayNextProgressFrontBarAnimation(() =>
                            {
                                if (onComplete != null)
                                {
                                    onComplete();
                                }
                            });
                        }
                        else
                        {
                            if (onComplete != null)
                            {
                                onComplete();
                            }
                        }
                    });
                });
            }
            else
            {
                CheckParticle();
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        });
    }

    /// <summary>
    /// Puts the bar canvas on the "UIPopUpBack" sorting layer at order 1 and moves each point's
    /// layer too, lifting them over the dimming block during GenerateGame.
    /// </summary>
    private void ProgressBarCanvasToFront()
    {
        progressBarCanvas.sortingLayerName = "UIPopUpBack";
        progressBarCanvas.sortingOrder = 1;
        for (int i = 0; i < trainingProgressPoints.Length; i++)
        {
            trainingProgressPoints[i].SetLayerToFront();
        }
    }

    /// <summary>
    /// Restores the "Default" layer at order 0 for the canvas and every point.
    /// </summary>
    private void ProgressBarCanvasToDefault()
    {
        progressBarCanvas.sortingLayerName = "Default";
        progressBarCanvas.sortingOrder = 0;
        for (int i = 0; i < trainingProgressPoints.Length; i++)
        {
            trainingProgressPoints[i].SetLayerToDefault();
        }
    }

    /// <summary>
    /// Blocks the whole page's input for a short wait while the normal click sound plays, which
    /// limits repeated taps.
    /// </summary>
    private void PlayNormalButtonSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayNormalButtonClick();
        Wait(WaitConst.Wait0783, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }

    /// <summary>
    /// Same input pause as PlayNormalButtonSound, with the other click sound and a shorter wait.
    /// </summary>
    private void PlayOtherButtonSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayOtherButtonClick();
        Wait(WaitConst.Wait0261, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }

    public void DoFadeInProgressText(){
        this.txtProgress.text = "你已經完成今天的訓練。";
        this.txtProgress.DoFade(1f, 0.5f);
    }

    /// <summary>
    /// The text is cleared only after the 0.5 s fade has finished, so it stays readable while
    /// fading.
    /// </summary>
    public void DoFadeOutProgressText(){
        this.txtProgress.DoFade(0, 0.5f).OnComplete(() =>{
            this.txtProgress.text = string.Empty;
        });
    }

    private void PlayTrainingFinishSound()
    {
        SoundManager.instance.PlayTrainingFinish();
    }
}
