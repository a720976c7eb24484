// Stand-in for UnityEngine.SceneManagement (Unity scenes), written for this project: the one scene the host builds.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = "GameScene" };
    }
}
