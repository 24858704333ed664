/*
 * Defines small serializable value types for 2D and 3D vectors, RGBA colors and a touch sample
 * that pairs a time with a position. The vector and color types expose public float fields, and
 * each of their constructors defaults every component to zero, so a Color built with no arguments
 * has zero alpha. The Object alias points to System.Object rather than to Unity's object type.
 */
using System;
using Object = System.Object;

namespace ELLEVO
{
    /// <summary>
    /// Inside the ELLEVO namespace, these names resolve to these serializable structs, not to the
    /// UnityEngine types.
    /// </summary>
    [Serializable]
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x = 0, float _y = 0)
        {
            x = _x;
            y = _y;
        }
    }

    [Serializable]
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x = 0, float _y = 0, float _z = 0)
        {
            x = _x;
            y = _y;
            z = _z;
        }
    }

    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float _r = 0, float _g = 0, float _b = 0, float _a = 0)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }
    }

    /// <summary>
    /// Unlike the three types above, TouchRecord stores its values in auto-properties rather than
    /// public fields.
    /// </summary>
    [Serializable]
    public struct TouchRecord
    {
        public float t { get; set; } //touchTIme
        public Vector2 p { get; set; } //touch position
    }

}
