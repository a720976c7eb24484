// Stand-in for UnityEngine (Unity engine), written for this project: a circle-shaped 2D collider.
namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
    }
}
