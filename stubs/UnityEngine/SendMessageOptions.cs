// Stand-in for UnityEngine (Unity engine), written for this project: whether SendMessage needs a receiver.
namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
