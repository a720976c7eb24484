// Stand-in for UnityEngine.Audio (Unity audio mixing), written for this project: a mixer group.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
