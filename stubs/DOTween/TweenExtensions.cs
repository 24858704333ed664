// Stand-in for DG.Tweening.TweenExtensions (DOTween): controls a running tween.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        // Stops the tween; with complete it first jumps to its end and fires OnComplete.
        public static void Kill(this Tween t, bool complete = false) { t.Stop(complete); }
    }
}
