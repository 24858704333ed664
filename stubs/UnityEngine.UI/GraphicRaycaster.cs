// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): finds the graphics under a screen point, topmost first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
        // Active raycast-target graphics below this object whose rect holds the point, skipping those under a
        // CanvasGroup that blocks no raycasts. The camera is the canvas's, unless it is a screen-space overlay.
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            Camera camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic g = graphics[i];
                RectTransform rt = g.rectTransform;
                Vector2 local;
                if (!g.raycastTarget || !g.isActiveAndEnabled || rt == null || Blocked(rt)) continue;
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, camera, out local) && rt.rect.Contains(local))
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, screenPosition = eventData.position });
            }
        }

        static bool Blocked(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.blocksRaycasts) return true;
            }
            return false;
        }
    }
}
