// Stand-in for UnityEngine (Unity engine), written for this project: pointer and keyboard input, fed by StandIn.Engine.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Engine.PointerScreen;
        public static bool GetMouseButtonDown(int button) => Engine.MouseDown(button);
        public static bool GetKeyDown(KeyCode key) => Engine.KeyDown(key);
    }
}
