// Stand-in for UnityEngine.UI (Unity UI), written for this project: the base of UI graphics.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }
}
