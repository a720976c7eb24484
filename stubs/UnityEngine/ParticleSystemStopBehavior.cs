// Stand-in for UnityEngine (Unity engine), written for this project: how a particle system stops.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
}
