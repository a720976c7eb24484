// Stand-in for UnityEngine.Audio (Unity audio mixing), written for this project: a mixer that keeps its groups and exposed floats (declarations; behaviour comes with the later work).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new AudioMixerGroup[0];
        public bool SetFloat(string name, float value) { floats[name] = value; return true; }
    }
}
