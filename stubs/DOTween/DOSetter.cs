// Stand-in for DG.Tweening.Core.DOSetter<T> (DOTween): writes the value DOTween.To tweens.
namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}
