// Stand-in for DG.Tweening.DOTween (DOTween): creates and kills tweens; they run from a hidden component on a
// DontDestroyOnLoad object made on first use. When that object is destroyed, the running tweens are dropped.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new Tweener(null, duration, () =>
            {
                float from = getter();
                return e => setter(Tweener.Lerp(from, endValue, e));
            }));
        }

        public static int KillAll(bool complete = false)
        {
            Tween[] all = tweens.ToArray();
            foreach (Tween t in all) t.Stop(complete);
            return all.Length;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                DropAll();
                GameObject go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) { tweens.Remove(tween); }

        // A tween a callback kills stops at once; one it starts moves from the next frame on.
        internal static void Update(float deltaTime)
        {
            foreach (Tween t in tweens.ToArray()) if (t.active) t.Step(deltaTime);
        }

        internal static void Dropped(DOTweenComponent component)
        {
            if (ReferenceEquals(component, runner)) DropAll();
        }

        static void DropAll()
        {
            foreach (Tween t in tweens) t.active = false;
            tweens.Clear();
        }
    }
}
