// Stand-in for UnityEngine (Unity engine), written for this project: Instantiate: a deep copy of a hierarchy and its serialized fields.
namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation) => null;
    }
}
