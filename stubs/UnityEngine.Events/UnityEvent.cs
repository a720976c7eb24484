// Stand-in for UnityEngine.Events (Unity events), written for this project: an event without arguments.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke()
        {
            foreach (var d in listeners.ToArray()) ((UnityAction)d)();
        }
    }
}
