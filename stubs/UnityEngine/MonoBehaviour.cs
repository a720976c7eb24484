// Stand-in for UnityEngine (Unity engine), written for this project: the base of scripts: lifecycle state and coroutines (run by StandIn.World and StandIn.Engine).
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableCalled, started;

        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine, null);
        public void StopCoroutine(Coroutine routine) => World.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => World.StopCoroutines(this, c => c.routine == routine);
        // Stops only coroutines that were started by name.
        public void StopCoroutine(string methodName) => World.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => World.StopCoroutines(this, c => true);

        // Invoke is not used by the scripts, so there is never anything to cancel.
        public void CancelInvoke() { }
    }
}
