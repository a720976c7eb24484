// Stand-in for UnityEngine.EventSystems (Unity UI events), written for this project: receiver of pointer enters.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
