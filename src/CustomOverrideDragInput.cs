/*
 * Extends Unity's standalone input module so that the most recently awoken instance is reachable
 * statically and other code can run its protected drag processing on a given PointerEventData.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomOverrideDragInput : StandaloneInputModule
{
    public static CustomOverrideDragInput instance;
    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public void NewProcessDrag(PointerEventData pointerEventData)
    {
        ProcessDrag(pointerEventData);
    }
}
