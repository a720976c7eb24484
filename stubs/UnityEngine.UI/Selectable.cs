// Stand-in for UnityEngine.UI (Unity UI), written for this project: the base of UI controls.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }
}
