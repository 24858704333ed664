/*
 * Wraps a UI Button and re-raises its clicks through onButtonClick. Init creates that event anew
 * and disables the button, so callers must subscribe after Init and call SetInteractable(true) to
 * enable clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class HUDButtonView : MonoBehaviour
{
    [SerializeField] Button buttonView;
    public GameCommonUI.OnBasicBtnClickEvent onButtonClick;

    /// <summary>
    /// Removes listeners from both the Button and the wrapper event when this object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        buttonView.onClick.RemoveAllListeners();
        if (onButtonClick != null)
        {
            onButtonClick.RemoveAllListeners();
        }
    }

    public void Init()
    {
        onButtonClick = new GameCommonUI.OnBasicBtnClickEvent();
        buttonView.interactable = false;
        AssignButtonEvent();
    }

    public void SetInteractable(bool _interactable)
    {
        buttonView.interactable = _interactable;
    }

    public void AssignButtonEvent()
    {
        buttonView.onClick.RemoveAllListeners();
        buttonView.onClick.AddListener(OnHUDButtonClick);
    }

    void OnHUDButtonClick()
    {
        if(onButtonClick != null)
        {
            onButtonClick.Invoke();
        }
    }
}
