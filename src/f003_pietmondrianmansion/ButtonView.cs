/*
 * Button view that raises onButtonClicked with true and the pointer data as soon as a pointer goes
 * down on it, and plays correct or wrong Animator triggers as feedback. Init must run before any
 * press, because it creates the event and caches the Animator. OnDestroy drops all listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace f003_pietmondrianmansion
{
/// <summary>
/// The view of Button object.
/// </summary>
public class ButtonView : GameViewBase
{
    public OnButtonClickedEvent onButtonClicked;

    Animator anim;

    public void Init() 
    {
        anim = GetComponent<Animator>();
        onButtonClicked = new OnButtonClickedEvent();
    }

    protected override void OnPointerDownDelegate(PointerEventData data) 
    {
        onButtonClicked.Invoke(true, data);
    }

    public void CorrectAnim()
    {
        anim.SetTrigger("correct");
    }

    public void WrongAnim()
    {
        anim.SetTrigger("wrong");
    }
    // Start is called before the first frame update
    void Start () 
    {
        base.Start();
    }

    void OnDestroy()
    {
        if (onButtonClicked != null) 
        {
            onButtonClicked.RemoveAllListeners();
        } 
    }
}
}
