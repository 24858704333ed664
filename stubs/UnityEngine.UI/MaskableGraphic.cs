// Stand-in for UnityEngine.UI.MaskableGraphic (Unity UI): a Graphic a mask can clip (nothing is clipped here).
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
