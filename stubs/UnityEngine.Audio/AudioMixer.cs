// Stand-in for UnityEngine.Audio (Unity audio mixing), written for this project: a mixer that keeps its groups and exposed floats.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [SerializeField] private AudioMixerGroup[] m_Groups = new AudioMixerGroup[0];
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        // Groups are named by path ("Master/Music"); a group matches when its path ends with subPath.
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            System.Array.FindAll(m_Groups, g => g != null && (g.name == subPath || g.name.EndsWith("/" + subPath)));

        public bool SetFloat(string name, float value) { floats[name] = value; return true; }
    }
}
