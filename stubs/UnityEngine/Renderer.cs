// Stand-in for UnityEngine (Unity engine), written for this project: the base of renderers; keeps its state only.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private Material m_Material;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public Material material
        {
            get { if (m_Material == null) m_Material = new Material(Shader.Find("Sprites/Default")); return m_Material; }
            set => m_Material = value;
        }
    }
}
