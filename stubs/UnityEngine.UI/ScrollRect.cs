// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): a scroll view; holds its normalized position, which a drag moves
// by the pointer's delta over the part of the content that does not fit its rect; a change fires onValueChanged.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        // Starts at the left and top, where a list's content begins.
        [SerializeField] Vector2 m_Position = new Vector2(0f, 1f);
        bool dragging;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public Vector2 normalizedPosition
        {
            get { return m_Position; }
            set
            {
                if (m_Position.x == value.x && m_Position.y == value.y) return;
                m_Position = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition { get { return m_Position.x; } set { normalizedPosition = new Vector2(value, m_Position.y); } }
        public float verticalNormalizedPosition { get { return m_Position.y; } set { normalizedPosition = new Vector2(m_Position.x, value); } }

        public virtual void OnBeginDrag(PointerEventData eventData) { dragging = isActiveAndEnabled; }

        // Dragging the content right or up moves towards the left or bottom end; the position stays within 0..1.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || !isActiveAndEnabled || m_Content == null) return;
            Vector2 range = m_Content.rect.size - ((RectTransform)transform).rect.size;
            Vector2 p = m_Position;
            if (range.x > 0f) p.x = Mathf.Clamp01(p.x - eventData.delta.x / range.x);
            if (range.y > 0f) p.y = Mathf.Clamp01(p.y - eventData.delta.y / range.y);
            normalizedPosition = p;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }
    }
}
