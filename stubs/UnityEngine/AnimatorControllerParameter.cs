// Stand-in for UnityEngine (Unity engine), written for this project: an animator parameter (name and type).
namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name { get; internal set; }
        public AnimatorControllerParameterType type { get; internal set; }
    }
}
