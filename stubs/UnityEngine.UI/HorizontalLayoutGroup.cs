// Stand-in for UnityEngine.UI.HorizontalLayoutGroup (Unity UI): a row layout.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
