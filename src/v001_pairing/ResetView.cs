/*
 * Reset control that first runs the base pointer handling and then the single callback stored by
 * RegistEvent. A later RegistEvent call replaces the earlier callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace v001_pairing
{
    public class ResetView : GameViewBase
    {
        public System.Action<PointerEventData> onPointerDown;

        public void RegistEvent(System.Action<PointerEventData> onPointerDown)
        {
            this.onPointerDown = onPointerDown;
        }


        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            base.OnPointerDownDelegate(data);
            // Nothing is forwarded until a callback has been registered.
            if (onPointerDown != null)
                onPointerDown(data);
        }
    }
}
