/*
 * Merges clicks from two ButtonView instances into one onButtonClicked event, passing the pointer
 * data through. The event's first argument is true for the left button and false for the right.
 * Init must run before any clicks arrive, because it creates the event and wires both buttons to
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace f003_pietmondrianmansion {
public class ButtonViewPresenter : GameViewPresenterBase {

    public ButtonView leftButton;
    public ButtonView rightButton;

    public OnButtonClickedEvent onButtonClicked;

    public void Init() {
        base.Init();

        onButtonClicked = new OnButtonClickedEvent();

        leftButton.Init();
        rightButton.Init();

        leftButton.onButtonClicked.RemoveAllListeners();
        leftButton.onButtonClicked.AddListener(LeftClicked);

        rightButton.onButtonClicked.RemoveAllListeners();
        rightButton.onButtonClicked.AddListener(RightClicked);
    }

    /// <summary>
    /// The incoming bool is ignored, so the side is decided only by which handler fires.
    /// </summary>
    void LeftClicked(bool any, PointerEventData ped) {
        onButtonClicked.Invoke(true, ped);
    }

    void RightClicked(bool any, PointerEventData ped) {
        onButtonClicked.Invoke(false, ped);
    }


    void Update() {
    }

    void OnDestroy() {
        if(onButtonClicked != null) {
            onButtonClicked.RemoveAllListeners();
        }
    }
}

}
