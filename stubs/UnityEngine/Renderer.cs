// Stand-in for UnityEngine.Renderer (Unity engine): holds its material and sorting; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;
        public Material material { get => m_Material ?? (m_Material = new Material()); set => m_Material = value; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }
}
