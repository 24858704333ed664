/*
 * A scope filter tab: Init labels it and dims it, On and Off switch the animator state and colors,
 * and a click reports the index given in Init through onFilterPress.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FilterButton : MonoBehaviour
{
    public Image shadowImg;
    public Text scopeText;
    public Button button;
    public GameObject goRightVerticalLine;
    public Animator animator;

    public Action<int> onFilterPress;
    private int index;
    public PublicEnum.ScopeTabType scopeType;

    private void Awake()
    {
        button.onClick.AddListener(Press);
    }

    public void Init(int index, PublicEnum.ScopeTabType scopeType, Action<int> onFilterPress)
    {
        this.onFilterPress = onFilterPress;
        this.index = index;
        this.scopeType = scopeType;
        scopeText.text = PublicString.ScopeTabName[(int)scopeType];

        // Labels of four or more characters get a wider underline shadow, 175 by 8.
        if (scopeText.text.Length >= 4)
        {
            shadowImg.GetComponent<RectTransform>().sizeDelta = new Vector2(175f, 8f);
        }

        // The look after Init matches Off: dim text and an invisible shadow.
        scopeText.color = PublicColor.GameButtonOff;
        shadowImg.SetAlpha(0);
    }

    public void On()
    {

        animator.SetTrigger("select");
        // On tints both shadow and text with the scope's own color, indexed by the scope enum
        // value.
        Color color = PublicColor.ScopeGameButton[(int)scopeType];
        shadowImg.color = color;
        scopeText.color = color;
    }

    public void Off()
    {
        animator.SetTrigger("deselect");
        scopeText.color = PublicColor.GameButtonOff;
        shadowImg.SetAlpha(0);
    }

    public void Press()
    {
        onFilterPress?.Invoke(index);
    }
}
