/*
 * A tab button that reports its index through the callback given to Init when clicked. On and Off
 * switch its shadow, background and text colours and fire the animator between selected and
 * unselected looks.
 */
using UnityEngine;
using UnityEngine.UI;

//按钮不包含文本
//图片包含文本
//基础的tab按钮
public class BaseTabButton : MonoBehaviour
{
    public Image shadowImg;//按钮的背影
    public Text text;//tab文本
    public Button button;//按钮本体
    public Image imgBG;//每个按钮的图片底框
    public Animator animator;//按钮动画器

    private int index;//tab的index
    private System.Action<int> onPress;//选中回调

    private void Awake()
    {
        // The listener is added in Awake, before Init has run, so a click before Init calls
        // nothing because onPress is still null.
        button.onClick.AddListener(Press);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="index">tab的游戏对应index</param>
    /// <param name="text">tab的文本</param>
    /// <param name="onPress">选中spress的回调</param>
    public void Init(int index, string text, System.Action<int> onPress)
    {
        this.onPress = onPress;
        this.index = index;
        this.text.text = text;
    }

    /// <summary>
    /// 改变button的外部显示设置，同批所有tab显示效果设置
    /// </summary>
    public virtual void On()
    {
        shadowImg.color = PublicColor.BaseTabButtonShadowOn;
        imgBG.color = PublicColor.BaseTabButtonBgOn;
        text.color = PublicColor.BaseTabButtonTextOn;
        // The animator's controller must have select and deselect triggers for On and Off to
        // animate.
        animator.SetTrigger("select");
        shadowImg.SetAlpha(1);
    }

    /// <summary>
    /// 改变button的外部显示设置，同批所有tab显示效果设置
    /// </summary>
    public virtual void Off()
    {
        shadowImg.SetAlpha(0);
        animator.SetTrigger("deselect");
        shadowImg.color = PublicColor.BaseTabButtonShadowOff;
        imgBG.color = PublicColor.BaseTabButtonBgOff;
        text.color = PublicColor.BaseTabButtonTextOff;
    }

    public void Press()
    {
        onPress?.Invoke(index);
    }
}
