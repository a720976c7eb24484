// Stand-in for UnityEngine.Events (Unity events), written for this project: a listener with one argument.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
}
