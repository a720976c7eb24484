// Stand-in for UnityEngine (Unity engine), written for this project: a sound asset (name and length; never decoded).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }
}
