// Stand-in for Spine.TrackEntry (Spine runtime): which animation a track was told to play.
namespace Spine
{
    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }

        public string AnimationName { get; internal set; }

        public bool Loop { get; internal set; }
    }
}
