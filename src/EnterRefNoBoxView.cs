/*
 * Shows a pop-up with a title, a text input and one button per entry in PopUpVO.buttonCallbacks.
 * The button at index 0 acts as confirm and requires non-empty input. After a valid click, the
 * buttons are disabled and the pop-up closes. Once the close finishes, the chosen entry's click
 * callback receives the input text, and its destroy callback runs afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EnterRefNoBoxView : PopUpBaseView
{
    public Text txtTitle;
    public InputField inputField;
    public Text txtWarning;
    public Transform buttonParent;
    public GameObject buttonPrefab;
    private PopUpButton[] buttons;
    private PopUpVO popUpVO;
    private Action<bool> onClick;
    /// <summary>
    /// -1 until a button passes validation; the Invoke methods do nothing while it is negative.
    /// </summary>
    private int selectIndex = -1;

    /// <summary>
    /// Without buttonCallbacks, the button area is hidden and no buttons are created.
    /// </summary>
    public void Init(PopUpVO popUpVO, Action<bool> onClick, Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease)
    {
        Init(onClose, onGameObjectRelease);

        this.popUpVO = popUpVO;
        this.onClick = onClick;
        txtTitle.text = popUpVO.title;

        if (popUpVO.buttonCallbacks != null)
        {
            buttons = new PopUpButton[popUpVO.buttonCallbacks.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                var buttonGameObject = Instantiate(buttonPrefab);
                buttonGameObject.transform.SetParent(buttonParent, false);
                buttons[i] = buttonGameObject.GetComponent<PopUpButton>();
                // Each button is given its array index, which OnClick uses both to find the
                // matching callback and to spot confirm at 0.
                buttons[i].Init(i, popUpVO.buttonCallbacks[i].name, OnClick);
            }
        }
        else
        {
            buttonParent.gameObject.SetActive(false);
        }

        PopOn();
    }

    /// <summary>
    /// onClick is reported before validation, so it also fires for a confirm that then shows the
    /// warning and keeps the pop-up open.
    /// </summary>
    protected virtual void OnClick(int index)
    {
        bool isConfirmButton = (index == 0);

        if (onClick != null)
        {
            onClick(isConfirmButton);
        }

        if (isConfirmButton && string.IsNullOrEmpty(inputField.text))
        {
            txtWarning.gameObject.SetActive(true);
            return;
        }

        txtWarning.gameObject.SetActive(false);
        selectIndex = index;

        // Disabling every button stops a second click from overwriting selectIndex while the close
        // is running.
        foreach (PopUpButton b in buttons)
        {
            b.DisableButton();
        }
        // The callbacks run only after Close finishes, in the order click, then destroy.
        Close(() => {
            InvokeClickCallback();
            InvokeDestroyCallback();
        });
    }

    public void InvokeClickCallback()
    {
        // The click callback receives the current input text wrapped in a MessageClickContent.
        var mCC = new MessageClickContent();
        mCC.message = inputField.text;
        if (selectIndex >= 0 && popUpVO.buttonCallbacks.Length > selectIndex && popUpVO.buttonCallbacks[selectIndex].clickCallback != null)
        {
            popUpVO.buttonCallbacks[selectIndex].clickCallback(mCC);
        }
    }

    public void InvokeDestroyCallback()
    {
        if (selectIndex >= 0 && popUpVO.buttonCallbacks.Length > selectIndex && popUpVO.buttonCallbacks[selectIndex].destroyCallback != null)
        {
            popUpVO.buttonCallbacks[selectIndex].destroyCallback();
        }
    }
}
