/*
 * Small serializable bulb types: position and colour IDs, the four part colours, and UnityEvents
 * that carry the tapped BulbView (and pointer data for answer checks).
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace m015_correctcolor
{
    [Serializable]
    public class BulbAttr
    {
        public int posID;
        public int colorID;
    }

    [Serializable]
    public class OnAnswerCheckEvent : UnityEngine.Events.UnityEvent<BulbView, PointerEventData>
    {

    }

    [Serializable]
    public class OnCheckWhichCorrectParticlesEvent : UnityEngine.Events.UnityEvent<BulbView>
    {

    }

    [Serializable]
    public class BulbColor
    {
        public Color32 top;
        public Color32 bot;
        public Color32 inside;
        public Color32 leaf;
    }
}
