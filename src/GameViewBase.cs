/*
 * Base class for views that react to pointer input. On Start it finds or adds an EventTrigger on
 * the same object and registers entries for pointer down, pointer up, drag begin, drag and drag
 * end. Each entry casts the event data to PointerEventData and forwards it to a protected virtual
 * method that does nothing here, so a subclass overrides only the callbacks it needs. A subclass
 * that overrides Start must call base.Start, or no entries are registered.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GameViewBase : MonoBehaviour {
    protected EventTrigger eventTrigger;

    public GameViewBase()
    {
    }

    // 初始化方法
    virtual protected void Start() {
        // Reuses an EventTrigger already on the object, so entries set up in the editor stay and
        // the new ones are appended to its list.
        eventTrigger = gameObject.GetComponent<EventTrigger>();
        if(eventTrigger == null){
            eventTrigger = gameObject.AddComponent<EventTrigger>();
        }

        // 设置点击监听
        EventTrigger.Entry down = new EventTrigger.Entry();
        down.eventID = EventTriggerType.PointerDown;
        down.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data); });
        eventTrigger.triggers.Add(down);
        EventTrigger.Entry up = new EventTrigger.Entry();
        up.eventID = EventTriggerType.PointerUp;
        up.callback.AddListener((data) => { OnPointerUpDelegate((PointerEventData)data); });
        eventTrigger.triggers.Add(up);
        // 拖拽开始
        EventTrigger.Entry begin = new EventTrigger.Entry();
        begin.eventID = EventTriggerType.BeginDrag;
        begin.callback.AddListener((data) => { OnBeginDragDelegate((PointerEventData)data); });
        eventTrigger.triggers.Add(begin);
        // 拖拽
        EventTrigger.Entry drag = new EventTrigger.Entry();
        drag.eventID = EventTriggerType.Drag;
        drag.callback.AddListener((data) => { OnPointerDragDelegate((PointerEventData)data); });
        eventTrigger.triggers.Add(drag);
        // 拖拽接受
        EventTrigger.Entry end = new EventTrigger.Entry();
        end.eventID = EventTriggerType.EndDrag;
        end.callback.AddListener((data) => { OnEndDragDelegate((PointerEventData)data); });
        eventTrigger.triggers.Add(end);
    }

    // 按压了背景
    virtual protected void OnPointerDownDelegate(PointerEventData data) {
    }

    // 释放了背景
    virtual protected void OnPointerUpDelegate(PointerEventData data) {
    }

    // 开始拖拽
    virtual protected void OnBeginDragDelegate(PointerEventData data) {
    }

    // 拖拽
    virtual protected void OnPointerDragDelegate(PointerEventData data) {
    }

    // 结束拖拽
    virtual protected void OnEndDragDelegate(PointerEventData data) {
    }
}
