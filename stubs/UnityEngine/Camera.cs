// Stand-in for UnityEngine (Unity engine), written for this project: the camera: orthographic, looking along +z, on a 1280x720 screen.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float ScreenWidth = 1280f, ScreenHeight = 720f;

        [SerializeField] private bool m_Orthographic = true;
        [SerializeField] private float m_OrthographicSize = 5f;

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        // Half the view's height in world units.
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        // Viewport (0..1 across the view, z = distance in front of the camera) to and from world points.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float h = m_OrthographicSize, w = h * ScreenWidth / ScreenHeight;
            return new Vector3(c.x + (position.x * 2f - 1f) * w, c.y + (position.y * 2f - 1f) * h, c.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float h = m_OrthographicSize, w = h * ScreenWidth / ScreenHeight;
            return new Vector3(((position.x - c.x) / w + 1f) * 0.5f, ((position.y - c.y) / h + 1f) * 0.5f, position.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / ScreenWidth, position.y / ScreenHeight, position.z));

        // Used by the host to put the pointer on a world point.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * ScreenWidth, v.y * ScreenHeight, v.z);
        }
    }
}
