// Stand-in for UnityEngine.Events (Unity events), written for this project: an event with one argument.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0)
        {
            foreach (var d in listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
