/*
 * One scope tab. Init gives it an index, a scope and a press callback, and a press reports only
 * the index. On and Off recolor the tab, with the on colors looked up per scope.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TabButton : MonoBehaviour
{
    public Image shadowImg;
    public Text scopeText;
    public Button button;
    public Image imgBG;
    public Animator animator;

    private int index;
    private Action<int> onFilterPress;

    private PublicEnum.ScopeKey scopeKey;

    private void Awake()
    {
        button.onClick.AddListener(Press);
    }


    public void Init(int index, PublicEnum.ScopeKey scopeKey, Action<int> onFilterPress)
    {
        this.onFilterPress = onFilterPress;
        this.index = index;
        this.scopeKey = scopeKey;
        // The label comes from the scope value, not the index, although StatProgressView passes
        // the same number for both.
        scopeText.text = PublicString.ScopeKeyName[(int)scopeKey];
    }

    public void On()
    {
        shadowImg.color = PublicColor.ScopeTabStatButtonShadowOn[(int)scopeKey];
        imgBG.color = PublicColor.ScopeTabStatButtonBGOn[(int)scopeKey];
        scopeText.color = PublicColor.White;
    }

    public void Off()
    {
        shadowImg.color = PublicColor.ScopeTabStatButtonShadowOff;
        imgBG.color = PublicColor.ScopeTabStatButtonBGOff;
        scopeText.color = PublicColor.ProgressViewButtonTextOff;

    }

    /// <summary>
    /// Pressing does not change the tab's own look; the owner calls On or Off.
    /// </summary>
    public void Press()
    {
        if (onFilterPress != null)
            onFilterPress(index);
    }


}
