// Stand-in for UnityEngine (Unity engine), written for this project: the base of things a coroutine can yield.
namespace UnityEngine
{
    public class YieldInstruction { }
}
