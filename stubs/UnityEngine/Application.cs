// Stand-in for UnityEngine (Unity engine), written for this project: the running application.
namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;
    }
}
