// Stand-in for UnityEngine.SceneManagement (Unity scenes), written for this project: a scene (its name only).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }
}
