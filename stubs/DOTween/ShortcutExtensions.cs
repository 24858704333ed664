// Stand-in for DG.Tweening.ShortcutExtensions (DOTween): the Transform tweens the code uses.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The SDK's DOLocalMove, DOLocalMoveX and DOLocalMoveY also take an optional snapping
        /// argument, which these stub methods lack.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 from = target.localPosition;
                return e => target.localPosition = Tweener.Lerp(from, endValue, e);
            }));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.localPosition.x;
                return e => { Vector3 p = target.localPosition; p.x = Tweener.Lerp(from, endValue, e); target.localPosition = p; };
            }));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.localPosition.y;
                return e => { Vector3 p = target.localPosition; p.y = Tweener.Lerp(from, endValue, e); target.localPosition = p; };
            }));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale;
                return e => target.localScale = Tweener.Lerp(from, endValue, e);
            }));
        }
    }
}
