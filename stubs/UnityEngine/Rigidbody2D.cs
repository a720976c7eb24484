// Stand-in for UnityEngine (Unity engine), written for this project: a 2D body moved by its velocity (no gravity).
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        [SerializeField] private Vector2 m_Velocity;
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
    }
}
