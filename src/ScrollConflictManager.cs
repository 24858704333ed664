using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Sits on a scroll view inside a page of the ScrollStepManager. A drag that starts mostly
    /// sideways is handed to the page scroller and this scroll view keeps still until it ends; any
    /// other drag stays with this scroll view.
    /// </summary>
    public class ScrollConflictManager : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private ScrollStepManager scrollStepManager;
        private ScrollRect scrollRect;
        private bool routeToParent = false;

        public void Init(ScrollStepManager scrollStepManager)
        {
            this.scrollStepManager = scrollStepManager;
            scrollRect = GetComponent<ScrollRect>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            routeToParent = scrollStepManager != null && Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y);
            if (routeToParent)
            {
                if (scrollRect != null)
                {
                    scrollRect.enabled = false;
                }
                scrollStepManager.scrollRect.OnBeginDrag(eventData);
                scrollStepManager.OnBeginDrag(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (routeToParent)
            {
                scrollStepManager.scrollRect.OnDrag(eventData);
                scrollStepManager.OnDrag(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (routeToParent)
            {
                scrollStepManager.scrollRect.OnEndDrag(eventData);
                scrollStepManager.OnEndDrag(eventData);
                if (scrollRect != null)
                {
                    scrollRect.enabled = true;
                }
                routeToParent = false;
            }
        }
    }
}
