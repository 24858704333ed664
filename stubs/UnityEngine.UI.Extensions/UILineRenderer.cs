// Stand-in for UnityEngine.UI.Extensions.UILineRenderer (Unity UI Extensions): a line graphic (the code only holds one).
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : UIPrimitiveBase
    {
    }
}
