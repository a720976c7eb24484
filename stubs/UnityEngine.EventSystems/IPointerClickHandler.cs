// Stand-in for UnityEngine.EventSystems (Unity UI events), written for this project: receiver of pointer clicks.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
