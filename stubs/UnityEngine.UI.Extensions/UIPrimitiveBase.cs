// Stand-in for UnityEngine.UI.Extensions.UIPrimitiveBase (Unity UI Extensions): the base of the drawn primitives.
namespace UnityEngine.UI.Extensions
{
    public class UIPrimitiveBase : MaskableGraphic
    {
    }
}
