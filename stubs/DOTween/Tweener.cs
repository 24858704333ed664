// Stand-in for DG.Tweening.Tweener (DOTween): a tween of one value from its value at start to an end value.
using System;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        readonly Func<Action<float>> start;
        Action<float> apply;

        // start reads the start value and returns the setter for an eased fraction.
        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> start) : base(target, duration)
        {
            this.start = start;
        }

        protected override void Apply(float eased)
        {
            if (apply == null) apply = start();
            apply(eased);
        }

        internal static float Lerp(float from, float to, float eased) { return eased >= 1f ? to : from + (to - from) * eased; }

        internal static UnityEngine.Vector3 Lerp(UnityEngine.Vector3 from, UnityEngine.Vector3 to, float eased)
        {
            return new UnityEngine.Vector3(Lerp(from.x, to.x, eased), Lerp(from.y, to.y, eased), Lerp(from.z, to.z, eased));
        }
    }
}
