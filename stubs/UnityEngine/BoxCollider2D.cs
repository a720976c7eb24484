// Stand-in for UnityEngine (Unity engine), written for this project: a box-shaped 2D collider.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = new Vector2(1f, 1f);
        public Vector2 size { get => m_Size; set => m_Size = value; }
    }
}
