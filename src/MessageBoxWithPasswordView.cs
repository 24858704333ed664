/*
 * Shows a message pop-up with a password field that must match before the first button closes it.
 * The PopUpVO passed to Init has to be a MessageBoxWithPasswordPopUpVO, whose password field is
 * compared with the Sec.GetHashString result of the typed text. Other buttons close without a
 * check, and on close the chosen entry's click callback then destroy callback run. Ending an edit
 * also toggles the warning when the text is too short.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PelraVio;

public class MessageBoxWithPasswordPopUpVO : PopUpVO
{
    /// <summary>
    /// Compared against Sec.GetHashString of the input text, so it must hold the value in that same
    /// hashed form.
    /// </summary>
    public string password;
}

public class MessageBoxWithPasswordView : PopUpBaseView
{
    [SerializeField]
    private RectTransform rectTransform;

    public InputfieldSlideScreen inputfieldSlideScreen;
    /// <summary>
    /// 訊息內容
    /// </summary>
    public Text txtTitle;
    public Text txtMessage;
    public InputField inputField;
    public Transform buttonParent;
    public GameObject buttonPrefab;
    public GameObject warning;

    private PopUpButton[] buttons;

    // data
    private PopUpVO popUpVO;

    //event
    private Action<bool> onClick;

    /// <summary>
    /// Stays -1 until a button is clicked; both Invoke methods return early while it is negative.
    /// </summary>
    private int selectIndex = -1;

    protected override void Awake()
    {
        // Overwrites the serialized reference with this object's own RectTransform, which Init
        // later hands to inputfieldSlideScreen.
        rectTransform = GetComponent<RectTransform>();
        inputField.onEndEdit.AddListener(OnInputFieldEndEdit);
    }

    private void OnInputFieldEndEdit(string s)
    {
        // Empty text or 6 or more characters hides the warning; 1 to 5 characters, such as abc,
        // shows it.
        if (string.IsNullOrEmpty(s) || s.Length >= 6)
        {
            warning.SetActive(false);
        }
        else
        {
            warning.SetActive(true);
        }
    }

    public void Init(PopUpVO popUpVO, Action<bool> onClick, Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "MessageBoxWithPasswordView::Init");
        }
        Init(onClose, onGameObjectRelease);

        this.popUpVO = popUpVO;
        this.onClick = onClick;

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

        inputfieldSlideScreen.Init(rectTransform);
        PopOn();
    }

    protected virtual void OnClick(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "MessageBoxWithPasswordView::OnClick");
        }
        selectIndex = index;
        bool shouldClose = false;
        if (onClick != null)
        {
            // onClick hears index 0 as true before the password is checked, so it fires even when
            // the password turns out wrong.
            onClick(index == 0);
        }
        if (index == 0)
        {
            // The cast throws InvalidCastException if Init received a plain PopUpVO.
            if (Sec.GetHashString(inputField.text) != ((MessageBoxWithPasswordPopUpVO)popUpVO).password)
            {
                warning.SetActive(true);
            }
            else
            {
                warning.SetActive(false);
                shouldClose = true;
            }
        }
        else
        {
            shouldClose = true;
        }

        // On a wrong password the buttons stay enabled and the box stays open, so the user can try
        // again.
        if (shouldClose)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].DisableButton();
            }


            Close(() =>
            {
                InvokeClickCallback();
                InvokeDestroyCallback();
            });
        }
    }

    public void InvokeClickCallback()
    {
        if (selectIndex < 0)
        {
            return;
        }
        if (popUpVO.buttonCallbacks.Length <= selectIndex)
        {
            return;
        }

        if (popUpVO.buttonCallbacks[selectIndex].clickCallback != null)
        {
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
