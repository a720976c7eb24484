// Stand-in for UnityEngine.EventSystems (Unity UI events), written for this project: the UI event system (declarations; clicks and pointer-over come with the UI work).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public bool IsPointerOverGameObject() => false;
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }

        // Engine.ClickUI hook: a UI click on target (Engine has already pressed mouse button 0 for the next Step).
        internal static void Click(GameObject target) { }
        // Engine hook: the pointer is no longer over UI (frame end, world tap).
        internal static void ClearPointerOver() { }
        // Engine.Reset hook.
        internal static void ResetState() { }
    }
}
