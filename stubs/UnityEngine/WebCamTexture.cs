// Stand-in for UnityEngine.WebCamTexture (Unity engine): no camera device unless the host gives frames
// (StandIn.Engine.SetCameraFrame); a playing texture then shows the last frame given.
using System;

namespace UnityEngine
{
    public sealed class WebCamTexture : Texture
    {
        static Color32[] s_Frame;
        static int s_FrameWidth, s_FrameHeight, s_FrameNumber;
        int m_SeenFrame = -1, m_SeenAt = -1;

        internal static void SetFrame(Color32[] pixels, int width, int height)
        {
            s_Frame = pixels;
            s_FrameWidth = pixels == null ? 0 : width;
            s_FrameHeight = pixels == null ? 0 : height;
            s_FrameNumber++;
        }

        internal static void Clear() { SetFrame(null, 0, 0); }

        public static WebCamDevice[] devices
            => s_Frame == null ? new WebCamDevice[0] : new[] { new WebCamDevice { m_Name = "StandIn Camera" } };

        /// <summary>
        /// requestedWidth and requestedHeight are dropped, and every texture shows the one shared
        /// frame whatever deviceName names; Unity keeps the requested size and opens the named
        /// device.
        /// </summary>
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = deviceName;
            m_Width = m_Height = 16;   // Unity reports 16x16 until the first frame arrives
        }

        public string deviceName { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }

        public override int width { get => isPlaying && s_Frame != null ? s_FrameWidth : m_Width; set { } }
        public override int height { get => isPlaying && s_Frame != null ? s_FrameHeight : m_Height; set { } }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        // True during the engine frame in which a new frame the host gave is first seen.
        public bool didUpdateThisFrame
        {
            get
            {
                if (!isPlaying || s_Frame == null) return false;
                if (m_SeenFrame != s_FrameNumber) { m_SeenFrame = s_FrameNumber; m_SeenAt = Time.frameCount; }
                return m_SeenAt == Time.frameCount;
            }
        }

        Color32 Pixel(int x, int y)
        {
            if (!isPlaying || s_Frame == null || x < 0 || y < 0 || x >= s_FrameWidth || y >= s_FrameHeight) return default;
            return s_Frame[y * s_FrameWidth + x];
        }

        public Color32[] GetPixels32(Color32[] colors = null)
        {
            int n = width * height;
            if (colors == null || colors.Length < n) colors = new Color32[n];
            for (int i = 0; i < n; i++) colors[i] = Pixel(i % width, i / width);
            return colors;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    block[j * blockWidth + i] = Pixel(x + i, y + j);
            return block;
        }
    }
}
