// Stand-in for UnityEngine (Unity engine), written for this project: the result of a 2D raycast.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }
}
