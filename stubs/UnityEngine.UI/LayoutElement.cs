// Stand-in for UnityEngine.UI.LayoutElement (Unity UI): size wishes of a layout child; -1 means none.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredHeight = -1f;

        public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }
}
