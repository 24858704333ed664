// Stand-in for UnityEngine.RectOffset (Unity engine; listed with the UI in the notes, used only as LayoutGroup.padding):
// the four edge offsets of a rect.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public int left { get { return m_Left; } set { m_Left = value; } }
        public int right { get { return m_Right; } set { m_Right = value; } }
        public int top { get { return m_Top; } set { m_Top = value; } }
        public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
    }
}
