using System;
using UnityEngine;

namespace f009_darumaotoshi
{
    [Serializable]
    public class PictureObject //only the assembled pic
    {
        public Sprite innerObject;
        public Sprite lineObject;
    }
}
