// Stand-in for UnityEngine.RangeAttribute (Unity engine): inspector-only, no effect here.
namespace UnityEngine
{
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
