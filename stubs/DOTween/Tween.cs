// Stand-in for DG.Tweening.Tween (DOTween): a running tween; moves over the frame loop's scaled time with its ease,
// then fires OnComplete. As in DOTween's safe mode, a tween whose target is destroyed or whose setter throws is dropped
// (with a warning for the latter), and an exception in OnComplete is logged without stopping the other tweens.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        readonly UnityEngine.Object target;
        readonly bool hasTarget;
        readonly float duration;
        float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool active = true;

        protected Tween(UnityEngine.Object target, float duration)
        {
            this.target = target;
            hasTarget = !ReferenceEquals(target, null);
            this.duration = duration;
        }

        // Sets the value for an eased fraction 0..1 (the start value is read on the first call).
        protected abstract void Apply(float eased);

        internal void Step(float deltaTime)
        {
            if (hasTarget && target == null) { Drop(); return; }
            elapsed += deltaTime;
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            if (TryApply(Evaluate(t)) && t >= 1f) Finish();
        }

        internal void Stop(bool complete)
        {
            if (!active) return;
            if (complete && !(hasTarget && target == null)) { if (TryApply(1f)) Finish(); }
            else Drop();
        }

        bool TryApply(float eased)
        {
            try { Apply(eased); return true; }
            catch (Exception e) { Debug.LogWarning("Tween dropped: " + e); Drop(); return false; }
        }

        void Drop() { active = false; DOTween.Remove(this); }

        void Finish()
        {
            Drop();
            try { if (onComplete != null) onComplete(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        float Evaluate(float t)
        {
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.InOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f);
                default: return t * (2f - t);
            }
        }
    }
}
