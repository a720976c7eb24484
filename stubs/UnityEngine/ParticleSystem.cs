// Stand-in for UnityEngine (Unity engine), written for this project: a particle system; keeps whether it plays only.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { isPlaying = false; }
        public void Clear(bool withChildren) { }
    }
}
