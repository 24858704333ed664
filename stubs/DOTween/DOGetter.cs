// Stand-in for DG.Tweening.Core.DOGetter<T> (DOTween): reads the value DOTween.To tweens.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
}
