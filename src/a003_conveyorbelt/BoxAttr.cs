/*
 * Serializable value holder describing a box by its BoxType and two colors, one for the top and
 * one for the bottom.
 */
using System;
using UnityEngine;

namespace a003_conveyorbelt
{
    [Serializable]
    public class BoxAttr
    {
        public BoxType type { get; set; }
        public Color topColor { get; set; }
        public Color bottomColor { get; set; }

        /// <summary>
        /// All three values are set only here; the public setters allow later changes.
        /// </summary>
        public BoxAttr(BoxType _type, Color _topColor, Color _bottomColor)
        {
            type = _type;
            topColor = _topColor;
            bottomColor = _bottomColor;
        }
    }
}
