// Stand-in for UnityEngine (Unity engine), written for this project: a shader by name: the project's placeholders in Resources/Shaders and "Sprites/Default".
namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => StandIn.Assets.FindShader(name);
    }
}
