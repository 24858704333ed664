// Stand-in for UnityEngine.Texture2D (Unity engine): holds its pixels; PNG/JPG encoding is the stand-in's own plain
// dump ("STANDIN1", width, height, RGBA bytes), which LoadImage reads back.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        static readonly byte[] s_Magic = { (byte)'S', (byte)'T', (byte)'A', (byte)'N', (byte)'D', (byte)'I', (byte)'N', (byte)'1' };
        internal Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }

        void Resize(int w, int h)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color[m_Width * m_Height];
        }

        Color[] Pixels => m_Pixels ?? (m_Pixels = new Color[m_Width * m_Height]);

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            // Coordinates are always clamped here, whereas Unity clamps or repeats them by the
            // texture's wrap mode, which is Repeat by default.
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() => (Color[])Pixels.Clone();
        /// <summary>
        /// The mip level is ignored and the full-size pixels come back, whereas Unity returns the
        /// smaller array of that level.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            // Any length other than width*height throws here, whereas Unity also accepts a longer
            // array.
            if (colors == null || colors.Length != Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        public void Apply() { }

        // Nothing is drawn, so the screen reads back as black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, Color.black);
        }

        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(s_Magic);
            w.Write(m_Width);
            w.Write(m_Height);
            foreach (Color c in Pixels)
            {
                Color32 p = c;
                w.Write(p.r); w.Write(p.g); w.Write(p.b); w.Write(p.a);
            }
            return ms.ToArray();
        }

        public byte[] EncodeToJPG() => EncodeToPNG();

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 16) return false;
            for (int i = 0; i < s_Magic.Length; i++) if (data[i] != s_Magic[i]) return false;
            int w = BitConverter.ToInt32(data, 8), h = BitConverter.ToInt32(data, 12);
            if (w < 0 || h < 0 || data.Length < 16 + 4L * w * h) return false;
            Resize(w, h);
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = new Color32(data[16 + 4 * i], data[17 + 4 * i], data[18 + 4 * i], data[19 + 4 * i]);
            return true;
        }
    }
}
