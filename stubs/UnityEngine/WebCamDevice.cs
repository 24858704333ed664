// Stand-in for UnityEngine.WebCamDevice (Unity engine).
namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal string m_Name;
        public string name => m_Name;
    }
}
