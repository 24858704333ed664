// Stand-in for UnityEngine.ParticleSystemRenderer (Unity engine).
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer { }
}
