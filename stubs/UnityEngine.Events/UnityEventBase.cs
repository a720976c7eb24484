// Stand-in for UnityEngine.Events (Unity events), written for this project: the base of events; listeners added at run time are not serialized (Instantiate does not copy them).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
        public void RemoveAllListeners() { listeners.Clear(); }
    }
}
