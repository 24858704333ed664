// Stand-in for UnityEngine.UI.Graphic (Unity UI): the base of the UI visuals; holds its colour and renderer alpha, draws nothing.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        CanvasRenderer m_CanvasRenderer;
        Coroutine fade;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null) m_CanvasRenderer = GetComponent<CanvasRenderer>();
                if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }

        // Fades the renderer's alpha (not color) over duration in a coroutine on this object, stopping an earlier fade;
        // on an inactive object the alpha is set at once, as in Unity.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (fade != null) { StopCoroutine(fade); fade = null; }
            if (!gameObject.activeInHierarchy) { canvasRenderer.SetAlpha(alpha); return; }
            fade = StartCoroutine(Fade(canvasRenderer.GetAlpha(), alpha, duration, ignoreTimeScale));
        }

        IEnumerator Fade(float from, float to, float duration, bool ignoreTimeScale)
        {
            for (float t = 0f; t < duration; )
            {
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                canvasRenderer.SetAlpha(Mathf.Lerp(from, to, Mathf.Clamp01(t / duration)));
                yield return null;
            }
            canvasRenderer.SetAlpha(to);
            fade = null;
        }
    }
}
