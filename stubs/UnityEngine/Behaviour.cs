// Stand-in for UnityEngine.Behaviour (Unity engine): a component that can be enabled or disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        // Turning a MonoBehaviour on or off on an active object sends OnEnable/OnDisable.
        public bool enabled
        {
            get => m_Enabled;
            set => StandIn.Engine.SetEnabled(this, value);
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
