// Stand-in for UnityEngine.Rect (Unity engine): a 2D rectangle (x, y = lower-left corner).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        float m_X, m_Y, m_Width, m_Height;

        public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_Width = width; m_Height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public float x { get => m_X; set => m_X = value; }
        public float y { get => m_Y; set => m_Y = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector2 position { get => new Vector2(m_X, m_Y); set { m_X = value.x; m_Y = value.y; } }
        public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
        public float xMin { get => Math.Min(m_X, m_X + m_Width); set { float old = xMax; m_X = value; m_Width = old - m_X; } }
        public float yMin { get => Math.Min(m_Y, m_Y + m_Height); set { float old = yMax; m_Y = value; m_Height = old - m_Y; } }
        public float xMax { get => Math.Max(m_X, m_X + m_Width); set => m_Width = value - m_X; }
        public float yMax { get => Math.Max(m_Y, m_Y + m_Height); set => m_Height = value - m_Y; }

        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;

        public override string ToString() => "(x:" + m_X.ToString("F2") + ", y:" + m_Y.ToString("F2") + ", width:" + m_Width.ToString("F2") + ", height:" + m_Height.ToString("F2") + ")";
    }
}
