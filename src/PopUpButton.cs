/*
 * Sets up one pop-up button with a message and an index. The button at index 0 gets the first
 * color pair and every other index gets the second, and a click reports the index; DisableButton
 * makes the button non-interactive.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopUpButton : MonoBehaviour
{
    public Button button;
    public Text text;

    Action<int> onClick;
    int index = -1;

    void Awake()
    {
        button.onClick.AddListener(OnClick);
    }

    public void Init(int index, string message, Action<int> onClick)
    {
        this.index = index;
        text.text = message;
        this.onClick = onClick;

        if (index == 0)
        {
            button.image.color = PublicColor.PopUpButtonBG1;
            text.color = PublicColor.PopUpButtonWord1;
        }
        else
        {
            button.image.color = PublicColor.PopUpButtonBG2;
            text.color = PublicColor.PopUpButtonWord2;
        }
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(index);
        }
    }

    public void DisableButton()
    {
        button.interactable = false;
    }
}
