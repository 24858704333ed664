// Stand-in for UnityEngine.ParticleSystem (Unity engine): holds whether it plays and what it was told; no particles.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }
            public float radius { get => m_System.m_ShapeRadius; set => m_System.m_ShapeRadius = value; }
        }

        float m_ShapeRadius = 1f;
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }
        public Color startColor { get; set; } = Color.white;
        public ShapeModule shape => new ShapeModule(this);

        public void Play() { Play(true); }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { particleCount = 0; }
        /// <summary>
        /// Only Emit raises particleCount, and only Clear or a restarting Simulate lowers it;
        /// unlike Unity, emitted particles never expire here.
        /// </summary>
        public void Emit(int count) { particleCount += count; }
        public void Simulate(float t, bool withChildren, bool restart) { if (restart) particleCount = 0; }
    }
}
