/*
 * Name-editing pop-up. Init stores the current name as sourceName, puts it in the field and plays
 * the pop-out; the confirm and close buttons then compare the field with sourceName. An unchanged
 * name just closes, and a changed non-empty name is sent to onComfirm after a delay while the
 * pop-up closes. Close tells the owner whether there is an unsaved change. A hint and an n/20
 * counter follow the field's length through CheckCount.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditNameView : BaseView
{
    public CanvasGroup rootCanvasGroup;

    public Animator animator;
    public Button btnClose;
    public Button btnComfirm;
    public InputField inputField;
    public EventTrigger inputFieldTrigger;
    public GameObject hint;
    public Text countWords;

    public Transform boxTrans;

    private Action onClose;
    private Action<bool> onClickClose;
    private Action<string> onComfirm;

    private string sourceName = string.Empty;

    protected override void Awake()
    {
        base.Awake();

        btnClose.onClick.AddListener(OnClickClose);
        btnComfirm.onClick.AddListener(OnClickComfirm);

        hint.SetActive(false);

        // CheckCount is given for both callbacks, and the 20-character limit matches the counter's
        // "/20".
        inputField.InitWord(
            TouchScreenKeyboardType.Default,
            InputField.CharacterValidation.None,
            "輸入新的顯示名稱",
            20,
            CheckCount,
            CheckCount
        );
    }

    protected override void Update()
    {
        if (inputField.isFocused)
        {
            // Checked every frame: the box is raised 340 units while the field has focus and
            // returned to its origin otherwise.
            boxTrans.localPosition = Vector3.up * 340;
        }
        else
        {
            boxTrans.localPosition = Vector3.zero;
        }
    }

    public void Init(string name, Action onClose, Action<bool> onClickClose, Action<string> onComfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditNameView::Init");
        }

        this.onClose = onClose;
        this.onClickClose = onClickClose;
        this.onComfirm = onComfirm;

        sourceName = name;
        inputField.text = name;

        PopOut();
    }

    public void PopOut()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditNameView::PopOut");
        }

        animator.SetTrigger("PopOut");

        PlayPopUpSound();
    }

    public void PopOff()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditNameView::PopOff");
        }

        // Both buttons are disabled so a second click cannot start another close; onClose runs
        // after WaitConst.Wait0500.
        DisableButton();
        animator.SetTrigger("PopOff");

        Wait(WaitConst.Wait0500, () =>
        {
            if (onClose != null)
            {
                onClose();
            }
        });
    }

    private void OnClickClose()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditNameView::OnClickClose");
        }

        // True when the text differs from the name given to Init. The owner decides what to do
        // with this, and the view does not close itself here.
        var isDoSave = inputField.text != sourceName;

        if (!isDoSave)
        {
            PlayOtherButtonSound();
        }

        if (onClickClose != null)
        {
            onClickClose(isDoSave);
        }
    }

    private void OnClickComfirm()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EditNameView::OnClickComfirm");
        }

        if (inputField.text == sourceName)
        {
            PopOff();
        }
        else 
        {
            // A changed but empty name does nothing besides the click sound, and the pop-up stays
            // open.
            if (inputField.text.Length > 0)
            {
                // onComfirm reads inputField.text when the delay ends, not when the button was
                // pressed.
                Wait(WaitConst.Wait0500, () =>
                {
                    if (onComfirm != null)
                    {
                        onComfirm(inputField.text);
                    }
                });
                PopOff();
            }
        }

        PlayNormalButtonSound();
    }

    private void DisableButton()
    {
        btnClose.interactable = false;
        btnComfirm.interactable = false;
    }

    public void CheckCount()
    {
        if (inputField.text.Length > 0)
        {
            if (hint.activeSelf)
            {
                hint.SetActive(false);
            }
        }
        else
        {
            if (hint.activeSelf == false)
            {
                hint.SetActive(true);
            }
        }

        // Example: "Alex" hides the hint and shows "4/20"; an empty field shows the hint and
        // "0/20".
        var size = inputField.text.Length;
        countWords.text = size + "/" + 20; 
    }

    private void PlayNormalButtonSound()
    {
        // These helpers lock the canvas for the sound's WaitConst delay, then unlock it.
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayNormalButtonClick();
        Wait(WaitConst.Wait0783, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }

    private void PlayOtherButtonSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayOtherButtonClick();
        Wait(WaitConst.Wait0261, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }

    private void PlayPopUpSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayPopUpAppear();
        Wait(WaitConst.Wait1000, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }
}
