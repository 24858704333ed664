// Stand-in for Spine.Unity.SkeletonGraphic (Spine runtime for Unity UI): holds its AnimationState, which records what it is told to play.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonGraphic : MonoBehaviour
    {
        [NonSerialized]
        Spine.AnimationState state;

        public Spine.AnimationState AnimationState
        {
            get { return state ?? (state = new Spine.AnimationState()); }
        }
    }
}
