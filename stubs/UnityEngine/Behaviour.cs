// Stand-in for UnityEngine (Unity engine), written for this project: a component that can be enabled and disabled.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour mb) World.EnabledChanged(mb); }
        }

        internal bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
