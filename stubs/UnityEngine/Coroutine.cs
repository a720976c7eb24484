// Stand-in for UnityEngine (Unity engine), written for this project: a running coroutine, as StartCoroutine returns it (StandIn.World steps it).
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitingFor;
        internal double wakeTime;
        internal int steppedFrame;
        internal Coroutine() { }
    }
}
