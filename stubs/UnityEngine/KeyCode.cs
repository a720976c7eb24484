// Stand-in for UnityEngine (Unity engine), written for this project: keyboard keys.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
    }
}
