// Stand-in for UnityEngine.UI.AspectRatioFitter (Unity UI): keeps a rect at an aspect ratio; holds mode and ratio (nothing is resized).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth }

        [SerializeField] AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] float m_AspectRatio = 1f;

        public AspectMode aspectMode { get { return m_AspectMode; } set { m_AspectMode = value; } }
        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
    }
}
