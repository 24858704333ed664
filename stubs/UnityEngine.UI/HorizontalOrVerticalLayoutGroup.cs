// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup (Unity UI): a row or column layout; holds its spacing.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }
}
