// Stand-in for UnityEngine.Texture (Unity engine): size and filter mode.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
}
