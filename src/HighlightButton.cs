/*
 * A toggle button whose colors follow isOn: Init sets label and state, a click flips the state,
 * plays a click sound and reports index, while On and Off set the state without reporting.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class HighlightButton : MonoBehaviour
{
    /// <summary>
    /// Stays -1 until Init assigns the index passed back on click.
    /// </summary>
    public int index = -1;
    public bool isOn;

    public int elementIndex;

    public Image imgButtonBg;
    public Image imgBg;
    public Text txtDay;

    public Button button;

    private Action<int> onClick;

    private void Awake()
    {
        button.onClick.AddListener(OnClick);
    }

    public void Init(int index, int elementIndex, string buttonName, bool isOn, Action<int> onClick)
    {
        this.index = index;
        this.isOn = isOn;
        this.onClick = onClick;
        this.elementIndex = elementIndex;
        txtDay.text = buttonName;

        Set();
    }

    void OnClick()
    {
        SoundManager.instance.PlayNormalButtonClick();
        // The state and colors change before the callback, so the handler sees the new isOn.
        isOn = !isOn;
        Set();
        onClick?.Invoke(index);
    }

    public void On()
    {
        isOn = true;
        Set();
    }

    public void Off()
    {
        isOn = false;
        Set();
    }

    /// <summary>
    /// The one place that maps isOn to the highlighted or normal color set.
    /// </summary>
    void Set()
    {
        if (isOn)
        {
            SetToOn();
        }
        else
        {
            SetToOff();
        }
    }

    void SetToOn()
    {
        imgButtonBg.color = PublicColor.HighlightedButtonBg;
        imgBg.color = PublicColor.HighlightedButtonFront;
        txtDay.color = PublicColor.HighlightedText;
    }

    void SetToOff()
    {
        imgButtonBg.color = PublicColor.NormalButtonBg;
        imgBg.color = PublicColor.NormalButtonFornt;
        txtDay.color = PublicColor.NormalText;
    }
}
