// Stand-in for DG.Tweening.Ease (DOTween): the easing curves the code uses.
namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        InOutQuart,
    }
}
