// Stand-in for UnityEngine (Unity engine), written for this project: frame time, advanced by StandIn.Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD;
        public static float deltaTime { get; internal set; }
        public static float time => (float)timeD;
        public static float timeScale { get; set; } = 1f;

        internal static void Reset() { timeD = 0; deltaTime = 0f; timeScale = 1f; }
    }
}
