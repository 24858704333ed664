// Stand-in for UnityEngine.UI.LayoutGroup (Unity UI): the base of the layout groups; holds padding and alignment (no layout is computed).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] RectOffset m_Padding = new RectOffset();
        [SerializeField] TextAnchor m_ChildAlignment;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
    }
}
