// Stand-in for UnityEngine (Unity engine), written for this project: a particle system; keeps whether it plays only.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing;
        public void Play(bool withChildren) { playing = true; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { playing = false; }
        public void Clear(bool withChildren) { }
    }
}
