// Stand-in for UnityEngine.EventSystems (Unity UI events), written for this project: the data of one pointer event.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }
}
