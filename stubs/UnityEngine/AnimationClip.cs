// Stand-in for UnityEngine.AnimationClip (Unity engine): holds its length and its events; an Animator that is told to play
// a state or trigger of the clip's name calls the events' methods on its object when their time comes.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Motion
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public float length { get; set; }
        public AnimationEvent[] events => m_Events.ToArray();
        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
    }
}
