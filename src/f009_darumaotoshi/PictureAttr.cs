/*
 * A serializable shape type, arrow direction and color id for one picture.
 */
using System;
using UnityEngine;

namespace f009_darumaotoshi
{
    [Serializable]
    public class PictureAttr
    {
        public ShapeType shapeType;
        public ArrowDirection direction;
        public int colorId;
    }
}
