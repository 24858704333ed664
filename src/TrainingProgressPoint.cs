/*
 * Drives one clickable point on a training-progress display. SetTrainingProgressButtonVO fills the
 * icon, texts, scope colours, particle tints and remaining bar from a TrainingProgressButtonVO.
 * The other methods move an Animator between tall and short poses, a detail card and a current
 * card, the remaining-score bar, a flipped face and a finished state. Boolean flags mirror the
 * animator, so guarded methods fire a trigger only on a real change. Force methods jump to the end
 * of a state on a fixed layer: 0 for pose and cards, 1 for the bar, 2 for scale, 3 for the flip, 4
 * for the flag.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrainingProgressPoint : BaseView
{
    public Image imgIcon;
    public Text txtScope;
    public Text txtRemainScore;
    public Image imgOutterRing;
    public Image imgOutterColor;
    public Image imgInnerRing;
    public Image imgBasePoint;
    public Image imgRemainProgressBar;
    public Image imgMoveLight;
    public CanvasGroup questionBlock;
    public ParticleSystem genGameParticle;
    public ParticleSystem idleParticle;
    public ParticleSystem finishParticle;
    /// <summary>
    /// Cached once in Awake so SetLayerToFront and SetLayerToDefault can change sorting without
    /// looking the renderers up again.
    /// </summary>
    private ParticleSystemRenderer genGameParticleRenderer;
    private ParticleSystemRenderer idleParticleRenderer;
    private ParticleSystemRenderer finishParticleRenderer;
    public Button btnScopeGroup;
    [Header("Scope Detail")]
    public Image imgDetailScope;
    public Text txtDetailScope;
    public Text txtGameName;
    public Text txtTrainingNum;
    public Text txtPreformance;
    public Animator animator;

    /// <summary>
    /// Stored by SetTrainingProgressButtonVO; PlayProgressBarAnimation later reads its end
    /// progress, so the VO has to be set first.
    /// </summary>
    public TrainingProgressButtonVO trainingProgressButtonVO;
    /// <summary>
    /// Receives this point and true when the click happened face-up, that is while isTurnedOver is
    /// false.
    /// </summary>
    private Action<TrainingProgressPoint, bool> onClickProgressButton;
    /// <summary>
    /// SetTrainingProgressButtonVO resets these five flags to false without touching the animator,
    /// so the animator keeps whatever state it was in.
    /// </summary>
    public bool isTurnedOver = false;
    public bool isShowBar = false;
    public bool isShowCurrent = false;
    public bool isShow = false;
    public bool isTall = false;

    /// <summary>
    /// True while either the detail card (isShow) or the current card (isShowCurrent) is displayed.
    /// </summary>
    public bool isShowDetail
    {
        get { return isShow || isShowCurrent; }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    protected override void Awake()
    {
        btnScopeGroup.onClick.AddListener(OnClickProgressButton);

        genGameParticleRenderer = genGameParticle.GetComponent<ParticleSystemRenderer>();
        idleParticleRenderer = idleParticle.GetComponent<ParticleSystemRenderer>();
        finishParticleRenderer = finishParticle.GetComponent<ParticleSystemRenderer>();
    }

    /// <summary>
    /// 当点击此按钮被按下
    /// </summary>
    private void OnClickProgressButton()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "TrainingProgressPoint::OnClickProgressButton");

        // button不可能主动出现在背面
        if(!isTurnedOver)
            Shake();

        // The flag is passed negated, so listeners get true for a face-up click; if Init never ran
        // the click only shakes.
        if(onClickProgressButton != null)
        {
            onClickProgressButton(this, !isTurnedOver);
        }
    }

    /// <summary>
    /// 初始化进度点
    /// </summary>
    /// <param name="onClickProgressButton">这个按钮按下后回调方法</param>
    public void Init(Action<TrainingProgressPoint, bool> onClickProgressButton)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "TrainingProgressPoint::Init");

        this.onClickProgressButton = onClickProgressButton;
    }

    /// <summary>
    /// 设置整个进度按钮的颜色、Icon和VO
    /// </summary>
    /// <param name="trainingProgressButtonVO"></param>
    public void SetTrainingProgressButtonVO(TrainingProgressButtonVO trainingProgressButtonVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "TrainingProgressPoint::SetTrainingProgressButtonVO");

        this.trainingProgressButtonVO = trainingProgressButtonVO;

        // 显示的游戏Icon
        imgIcon.sprite = PrefabTool.GetIcon(trainingProgressButtonVO.localTrainingInfo.name);
        // 游戏展牌显示的名称
        txtScope.text = trainingProgressButtonVO.localTrainingInfo.nameChinese;

        // 根据scope的类型
        // 按钮展牌颜色
        Color scopeButtonColor = PublicColor.ScopeGameButton[(int)PublicEnum.GetScopeTypeShort(trainingProgressButtonVO.localTrainingInfo.scope)];

        // The button colour, particle colour and scope name tables are all indexed by the short
        // scope type, so each must hold an entry for every value it returns.
        Color scopeParticleColor = PublicColor.ScopeParticleColor[(int)PublicEnum.GetScopeTypeShort(trainingProgressButtonVO.localTrainingInfo.scope)];
        // Reading Renderer.material gives each particle system its own material instance, so
        // tinting this point does not recolour others that share the asset.
        genGameParticle.GetComponent<Renderer>().material.SetColor("_TintColor", scopeParticleColor);
        idleParticle.GetComponent<Renderer>().material.SetColor("_TintColor", scopeParticleColor);
        finishParticle.GetComponent<Renderer>().material.SetColor("_TintColor", scopeParticleColor);

        // 得分展牌颜色
        imgDetailScope.color = 
            txtScope.color =
                imgOutterColor.color =
                imgOutterRing.color =
                imgBasePoint.color =
                imgRemainProgressBar.color = scopeButtonColor;

        // 游戏展牌显示的类型名称
        txtDetailScope.text = PublicString.ScopeName[(int)PublicEnum.GetScopeTypeShort(trainingProgressButtonVO.localTrainingInfo.scope)];
        // 游戏展牌显示的游戏名称
        txtGameName.text = trainingProgressButtonVO.localTrainingInfo.nameChinese;

        // 剩余红条
        float progress = 0;
        // A missing start progress counts as 0, giving an empty bar; the width is 330 times the
        // fraction, e.g. 0.4 gives 132, while the height is kept.
        if(trainingProgressButtonVO.startTrainingProgress.progress.HasValue)
        {
            progress = trainingProgressButtonVO.startTrainingProgress.progress.Value;
        }
        imgRemainProgressBar.rectTransform.sizeDelta = new Vector2(330 * progress, imgRemainProgressBar.rectTransform.sizeDelta.y);
        // Parks the sweeping light at x = -50, the start point for PlayMoveLightAnimation, which
        // carries it to 380.
        imgMoveLight.transform.localPosition = Vector3.right * -50;

        // 此次本游戏训练回合数
        if (trainingProgressButtonVO.endTrainingProgress.progress_count.HasValue)
        {
            txtTrainingNum.text = trainingProgressButtonVO.endTrainingProgress.progress_count.Value.ToString();

            // A rating is shown only when the end progress reached exactly 1; any other value
            // leaves the placeholder.
            if (trainingProgressButtonVO.endTrainingProgress.progress.Value == 1)
            {
                // 表现
                switch (trainingProgressButtonVO.endTrainingProgress.progress_count.Value)
                {
                    // Fewer rounds earn a better label: 1 excellent, 2 good, 3 or 4 average, 5 and
                    // above the lowest grade, and 0 the placeholder.
                    case 0:
                        txtPreformance.text = "--";
                        break;
                    case 1:
                        txtPreformance.text = "優秀";
                        break;
                    case 2:
                        txtPreformance.text = "良好";
                        break;
                    case 3:
                    case 4:
                        txtPreformance.text = "一般";
                        break;
                    default:
                        txtPreformance.text = "勉強";
                        break;
                }
            }
            else
            {
                txtPreformance.text = "--";
            }
        }
        else
        {
            txtTrainingNum.text = "0";
            txtPreformance.text = "--";
        }

        // Each new VO starts with every state flag cleared.
        isTurnedOver = false;
        isShowBar = false;
        isShowCurrent = false;
        isShow = false;
        isTall = false;

        // Rendered as score/target from the start progress, e.g. 120/300; SetRemainScore can
        // overwrite it later.
        txtRemainScore.text = trainingProgressButtonVO.startTrainingProgress.GetScore() + "/" + trainingProgressButtonVO.startTrainingProgress.GetTargetScore();
    }

    /// <summary>
    /// 摇晃
    /// </summary>
    public void Shake() 
    {
        // Not guarded, so every call fires the shake trigger, including each face-up click.
        animator.SetTrigger("shake");
    }

    /// <summary>
    /// 站直了
    /// </summary>
    public void Tall()
    {
        // Unlike Short, this trigger is not guarded by isTall, so calling it on a tall point fires
        // the trigger again.
        animator.SetTrigger("tall");
        isTall = true;
    }

    /// <summary>
    /// 强制站直了
    /// </summary>
    public void ForceTall()
    {
        // 强制进入long状态
        animator.Play("ScopeTall", 0, 1);
        // Play with normalized time 1 lands at the end of the state on layer 0, so the flag is set
        // directly rather than through a trigger.
        isTall = true;
    }

    /// <summary>
    /// 强制站直了（按钮缩放）
    /// </summary>
    public void ForceTallScale()
    {
        // 强制进入long状态
        animator.Play("ScopeTallScale", 2, 1);
    }

    /// <summary>
    /// 站矮了
    /// </summary>
    public void Short()
    {
        // Guarded so the short trigger fires only from the tall state; the toggle therefore always
        // lands on false.
        if (isTall)
        {
            animator.SetTrigger("short");
            isTall = !isTall;
        }
    }

    /// <summary>
    /// 强制站矮了
    /// </summary>
    public void ForceShort()
    {
        // Jumps to the end of the short state on layer 0 whatever the current flag says.
        animator.Play("ScopeShort", 0, 1);
        isTall = false;
    }

    /// <summary>
    /// 强制站矮了（按钮缩放）
    /// </summary>
    public void ForceShortScale()
    {
        // Only the scale layer 2 is set, so isTall is left as it was.
        animator.Play("ScopeShortScale", 2, 1);
    }

    /// <summary>
    /// 显示进度条
    /// </summary>
    public void ShowBar()
    {
        // Same guard pattern as Short: repeated ShowBar or HideBar calls fire one trigger per
        // actual change of isShowBar.
        if (!isShowBar)
        {
            animator.SetTrigger("show_bar");
            isShowBar = !isShowBar;
        }
    }

    /// <summary>
    /// 强制显示进度条
    /// </summary>
    public void ForceShowBar()
    {
        // Layer 1 holds the remaining-score bar states.
        animator.Play("ShowTrainingProgressRemain", 1, 1);
        isShowBar = true;
    }

    /// <summary>
    /// 隐藏进度条
    /// </summary>
    public void HideBar()
    {
        if (isShowBar)
        {
            animator.SetTrigger("hide_bar");
            isShowBar = !isShowBar;
        }
    }

    /// <summary>
    /// 强制隐藏进度条
    /// </summary>
    public void ForceHideBar()
    {
        animator.Play("HideTrainingProgressRemain 0", 1, 1);
        isShowBar = false;
    } 

    /// <summary>
    /// 完成
    /// </summary>
    public void Finish()
    {
        // Finishing drops isTall without a short transition, so a later Short does nothing until
        // Tall or ForceTall runs again.
        animator.SetTrigger("finish");
        isTall = false;
    }   

    // 展示隐藏分数牌 
    public void SwitchShowOrHide(bool isDone)
    {
        // A finished point toggles between the current card and standing tall; an unfinished one
        // between the detail card and standing short. Example: done with no current card shown,
        // Short runs (a no-op unless tall) and ShowCurrent follows.
        if(isDone)
        {
            // 完成的点
            if(isShowCurrent)
            {
                HideCurrent();
                // The second step is passed to the inherited Wait rather than run inline, so it
                // comes after the first transition is started.
                Wait(null, () =>
                {                
                    Tall();
                });
            }
            else
            {
                Short();
                Wait(null, () =>
                {
                    ShowCurrent();
                });
            }
        }
        else 
        {
            // 未完成的点
            if(isShow)
            {
                Hide();
                Wait(null, () =>
                {                
                    Short();
                });
            }
            else
            {
                Short();
                Wait(null, () =>
                {                
                    Show();
                });
            }
        }
    }

    /// <summary>
    /// 直接设置为辙原
    /// </summary>
    public void ResetToShort()
    {
        // The current card takes priority and at most one card is hidden; Short then follows
        // through Wait and does nothing if the point is not tall.
        if (isShowCurrent)
        {
            HideCurrent();
        }
        else if (isShow)
        {
            Hide();
        }
        Wait(null, () =>
        {
            Short();
        });
    }


    /// <summary>
    /// 隐藏当前展牌
    /// </summary>
    public void HideCurrent()
    {
        // Each card method flips its flag only when the trigger actually fires, keeping the flag
        // equal to the card's visibility.
        if (isShowCurrent)
        {
            animator.SetTrigger("hide_current");
            isShowCurrent = !isShowCurrent;
        }
    }

    /// <summary>
    /// 显示当前展牌
    /// </summary>
    public void ShowCurrent()
    {
        if (!isShowCurrent)
        {
            animator.SetTrigger("show_current");
            isShowCurrent = !isShowCurrent;
        }
    }

    /// <summary>
    /// 隐藏
    /// </summary>
    public void Hide()
    {
        if(isShow)
        {
            animator.SetTrigger("hide");
            isShow = !isShow;
        }
    }

    /// <summary>
    /// 强制隐藏
    /// </summary>
    public void ForceHide()
    {
        // Jumps layer 0 to the end of the hidden detail state; the scale layer is reset separately
        // by ForceHideScale.
        animator.Play("HideScopeDetail", 0, 1);
        isShow = false;
    }

    /// <summary>
    /// 强制隐藏并复位缩放
    /// </summary>
    public void ForceHideScale()
    {
        animator.Play("HideScopeDetailScale", 2, 1);
    }

    /// <summary>
    /// 显示
    /// </summary>
    public void Show()
    {
        if (!isShow)
        {
            animator.SetTrigger("show");
            isShow = !isShow;
        }
    }

    /// <summary>
    /// 开
    /// </summary>
    public void On()
    {
        // Fires on without changing isTurnedOver, unlike Off, which marks the point as turned
        // over.
        animator.SetTrigger("on");
    }

    public void TurnOver(bool turnToFront)
    {
        // Layer 3 drives the flip. isTurnedOver simply takes the argument, so after TurnOver(true)
        // clicks pass false and skip the shake.
        if(turnToFront)
        {
            animator.Play("UnknowDeactive", 3);
        }
        else
        {
            animator.Play("UnknowActive", 3);
        }
        isTurnedOver = turnToFront;
    }

    /// <summary>
    /// 关
    /// </summary>
    public void Off()
    {
        isTurnedOver = true;
        animator.SetTrigger("off");
    }

    /// <summary>
    /// 显示扩散效果，
    /// </summary>
    public void PlayParticle()
    {
        // Widens the idle emitter to radius 1.5 before activating its object and playing it.
        ParticleLarge();

        idleParticle.gameObject.SetActive(true);
        idleParticle.Play();
    }

    public void ParticleLarge()
    {
        // ShapeModule is a handle onto the live particle system, so assigning radius on this local
        // copy changes the system itself.
        var idleParticleShapeModule = idleParticle.shape;

        idleParticleShapeModule.radius = 1.5f;
    }


    /// <summary>
    /// 关闭扩散
    /// </summary>
    public void StopParticle()
    {
        // Stops emission and deactivates the object, the reverse of PlayParticle; the radius set
        // by ParticleLarge stays.
        idleParticle.Stop();
        idleParticle.gameObject.SetActive(false);
    }

    public void ActiveFlag()
    {
        // Layer 4 holds the flag states.
        animator.Play("FlagActive", 4);
    }

    public void DectiveFlag()
    {
        animator.Play("FlagDeactive", 4);
    }

    /// <summary>
    /// 缩放到1
    /// </summary>
    public void ScaleToOne()
    {
        // Plays on scale layer 2 without a normalized time, unlike the Force scale methods, which
        // jump to the state's end.
        animator.Play("ForceScaleToOne", 2);

    }

    /// <summary>
    /// 设置剩余分数
    /// </summary>
    /// <param name="remainScore"></param>
    public void SetRemainScore(string remainScore)
    {
        txtRemainScore.text = remainScore;
    }

    /// <summary>
    /// 播放进度条动画
    /// </summary>
    public void PlayProgressBarAnimation(Action onComplete)
    {
        // Uses the same 330 width scale as the initial bar, aiming at 330 times the end progress
        // over 0.5 seconds, e.g. 0.7 gives 231; end progress must have a value.
        imgRemainProgressBar.rectTransform.DoSizeX(330 * trainingProgressButtonVO.endTrainingProgress.progress.Value, 0.5f).OnComplete(
            delegate ()
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }

    public void PlayMoveLightAnimation(Action onComplete)
    {
        // Moves the light from the -50 set in SetTrainingProgressButtonVO to x = 380 in 0.25
        // seconds; onComplete may be null.
        imgMoveLight.rectTransform.DOLocalMoveX(380, 0.25f).OnComplete(delegate()
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// 立刻对Text设置0透明度，意味着立刻消失
    /// </summary>
    public void SetZeroAlphaTextScope()
    {
        txtScope.SetAlpha(0);
    }

    /// <summary>
    /// 放到UI层前面
    /// </summary>
    public void SetLayerToFront()
    {
        // Clicks are disabled while raised, and all three particle renderers move to the
        // UIPopUpBack sorting layer at order 1; SetLayerToDefault restores Default, order 0 and
        // the button.
        btnScopeGroup.interactable = false;

        genGameParticleRenderer.sortingOrder = 1;
        genGameParticleRenderer.sortingLayerName = "UIPopUpBack";

        idleParticleRenderer.sortingOrder = 1;
        idleParticleRenderer.sortingLayerName = "UIPopUpBack";

        finishParticleRenderer.sortingOrder = 1;
        finishParticleRenderer.sortingLayerName = "UIPopUpBack";
    }

    /// <summary>
    /// 放到游戏层正常显示
    /// </summary>
    public void SetLayerToDefault()
    {
        btnScopeGroup.interactable = true;

        genGameParticleRenderer.sortingOrder = 0;
        genGameParticleRenderer.sortingLayerName = "Default";

        idleParticleRenderer.sortingOrder = 0;
        idleParticleRenderer.sortingLayerName = "Default";

        finishParticleRenderer.sortingOrder = 0;
        finishParticleRenderer.sortingLayerName = "Default";
    }
}
