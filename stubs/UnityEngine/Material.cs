// Stand-in for UnityEngine.Material (Unity engine): holds the colours it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : Color.clear;
    }
}
