// Stand-in for UnityEngine.EventSystems (Unity UI events), written for this project: the UI event system: the current one, pointer-over and UI clicks (fed by StandIn.Engine.ClickUI).
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        // The UI object the pointer is over (set by a UI click, cleared by a world tap and by the frame end after the click frame).
        static GameObject pointerOver;

        public static EventSystem current { get; set; }

        private void OnEnable() { current = this; }
        private void OnDisable() { if (current == this) current = null; }

        public bool IsPointerOverGameObject() => pointerOver != null;

        // The object under the pointer first, then the UI objects behind it up the hierarchy (those with a graphic).
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            if (pointerOver == null) return;
            raycastResults.Add(new RaycastResult { gameObject = pointerOver });
            for (Transform t = pointerOver.transform.parent; t != null; t = t.parent)
                if (t.GetComponent<UI.Graphic>() != null) raycastResults.Add(new RaycastResult { gameObject = t.gameObject });
        }

        // Engine.ClickUI hook (Engine has already pressed mouse button 0 for the next Step): the pointer moves to the
        // target and is over it.
        internal static void Point(GameObject target)
        {
            Engine.PointerScreen = (Vector2)target.transform.position;
            pointerOver = target;
        }

        // Engine hook, after the Updates of the click's frame (the press comes before the click, as in the engine):
        // OnPointerEnter, then OnPointerClick go to the handlers on the first object up from the target that has
        // handlers of that kind (active and enabled ones only).
        internal static void Click(GameObject target)
        {
            if (!target.activeInHierarchy)
            {
                Debug.LogWarning("UI click on inactive object '" + target.name + "': nothing receives it.");
                return;
            }
            var data = new PointerEventData(current) { position = Engine.PointerScreen };
            foreach (var h in Handlers<IPointerEnterHandler>(target)) Send(() => h.OnPointerEnter(data));
            foreach (var h in Handlers<IPointerClickHandler>(target)) Send(() => h.OnPointerClick(data));
        }

        // As in the engine, an exception in a handler is logged and the others still run.
        static void Send(System.Action call)
        {
            try { call(); }
            catch (System.Exception e) { Debug.LogException(e); }
        }

        static List<T> Handlers<T>(GameObject target)
        {
            var list = new List<T>();
            for (Transform t = target.transform; t != null && list.Count == 0; t = t.parent)
                foreach (var c in t.gameObject.GetComponents<T>())
                    if (!(c is Behaviour b) || b.isActiveAndEnabled) list.Add(c);
            return list;
        }

        // Engine hook: the pointer is no longer over UI (frame end, world tap).
        internal static void ClearPointerOver() { pointerOver = null; }
        // Engine.Reset hook.
        internal static void ResetState() { pointerOver = null; }
    }
}
