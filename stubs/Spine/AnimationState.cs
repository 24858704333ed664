// Stand-in for Spine.AnimationState (Spine runtime): records the animation set on each track; nothing is animated.
using System.Collections.Generic;

namespace Spine
{
    public class AnimationState
    {
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public float TimeScale { get; set; } = 1f;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry { TrackIndex = trackIndex, AnimationName = animationName, Loop = loop };
            tracks[trackIndex] = entry;
            return entry;
        }

        // The entry last set on the track, or null.
        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry entry;
            tracks.TryGetValue(trackIndex, out entry);
            return entry;
        }
    }
}
