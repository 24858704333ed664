// Stand-in for UnityEngine.AnimationClip (Unity engine): holds its length, its events and the curves of its object's
// localPosition.x/y/z; an Animator that is told to play a state or trigger of the clip's name calls the events' methods
// on its object when their time comes and moves the object along the curves.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Motion
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        internal readonly List<(string property, AnimationCurve curve)> m_Curves = new List<(string, AnimationCurve)>();

        public float length { get; set; }
        public AnimationEvent[] events => m_Events.ToArray();
        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { m_Curves.Add((propertyName, curve)); }

        // Puts the object where the curves are at that time of the clip.
        internal void Sample(Transform target, float time)
        {
            Vector3 p = target.localPosition;
            foreach (var (property, curve) in m_Curves)
            {
                float v = curve.Evaluate(time);
                if (property == "localPosition.x") p.x = v;
                else if (property == "localPosition.y") p.y = v;
                else if (property == "localPosition.z") p.z = v;
            }
            if (m_Curves.Count > 0) target.localPosition = p;
        }
    }
}
