// Stand-in for UnityEngine.EventSystems (Unity UI events), written for this project: one UI object under the pointer.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
