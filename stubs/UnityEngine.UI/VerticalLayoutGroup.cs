// Stand-in for UnityEngine.UI.VerticalLayoutGroup (Unity UI): a column layout.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
