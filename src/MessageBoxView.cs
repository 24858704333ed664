/*
 * Shows a message pop-up with an optional title and one button per entry in the PopUpVO's
 * buttonCallbacks, hiding the button area when that array is null. A click records the chosen
 * index, disables every button, reports whether it was the first button, then closes; once Close
 * calls back, that entry's click callback and then its destroy callback run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class MessageBoxView : PopUpBaseView
{
    /// <summary>
    /// 訊息內容
    /// </summary>
    public Text txtTitle;
    public Text txtMessage;
    public Transform buttonParent;
    public GameObject buttonPrefab;

    private PopUpButton[] buttons;

    // data
    private PopUpVO popUpVO;

    //event
    private Action<bool> onClick;

    /// <summary>
    /// Stays -1 until a button is clicked; both Invoke methods return early while it is negative.
    /// </summary>
    private int selectIndex = -1;

    public void Init(PopUpVO popUpVO, Action<bool> onClick, Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "MessageBoxView::Init");
        }
        Init(onClose, onGameObjectRelease);

        this.popUpVO = popUpVO;
        this.onClick = onClick;

        // An empty or null title hides the title text instead of showing a blank line.
        if (String.IsNullOrEmpty(popUpVO.title))
        {
            txtTitle.gameObject.SetActive(false);
        }
        else
        {
            txtTitle.text = popUpVO.title;
        }
        txtMessage.text = popUpVO.message;

        //when dont have any button
        if (popUpVO.buttonCallbacks != null)
        {
            buttons = new PopUpButton[popUpVO.buttonCallbacks.Length];

            for (int i = 0; i < buttons.Length; i++)
            {
                GameObject go = GameObject.Instantiate(buttonPrefab);
                go.transform.SetParent(buttonParent, false);
                buttons[i] = go.GetComponent<PopUpButton>();
                buttons[i].Init(i, popUpVO.buttonCallbacks[i].name, OnClick);
            }
        }
        else
        {
            buttonParent.gameObject.SetActive(false);
        }

        PopOn();
    }

    protected virtual void OnClick(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "MessageBoxView::OnClick");
        }
        selectIndex = index;

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].DisableButton();
        }
        if (onClick != null)
        {
            // Index 0 counts as the confirming button, so a three-button box passes true only for
            // the first and false for the other two.
            onClick(index == 0);
        }

        Close(() =>
        {
                InvokeClickCallback();
                InvokeDestroyCallback();
        });
    }

    public void InvokeClickCallback()
    {
        if (selectIndex < 0)
        {
            return;
        }
        // Also returns when the index lies past the end of the callback array.
        if (popUpVO.buttonCallbacks.Length <= selectIndex)
        {
            return;
        }

        if (popUpVO.buttonCallbacks[selectIndex].clickCallback != null)
        {
            // The click callback receives null as its content argument.
            popUpVO.buttonCallbacks[selectIndex].clickCallback(null);
        }

    
    }

    public void InvokeDestroyCallback()
    {
        if (selectIndex < 0)
        {
            return;
        }
        if (popUpVO.buttonCallbacks.Length <= selectIndex)
        {
            return;
        }
        if (popUpVO.buttonCallbacks[selectIndex].destroyCallback != null)
        {
            popUpVO.buttonCallbacks[selectIndex].destroyCallback();
        }
    }
}
