// Stand-in for UnityEngine (Unity engine), written for this project: one clip event of the stand-in Animator: while bool @while is true, send message call every 'every' seconds.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimatorEvent
    {
        public string @while;
        public string call;
        public float every;
    }
}
