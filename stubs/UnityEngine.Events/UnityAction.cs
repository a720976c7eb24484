// Stand-in for UnityEngine.Events (Unity events), written for this project: a listener without arguments.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
