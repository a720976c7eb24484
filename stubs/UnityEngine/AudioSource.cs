// Stand-in for UnityEngine (Unity engine), written for this project: an audio source that keeps its state and plays nothing (declarations; timing comes with the later work).
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private AudioMixerGroup m_Output;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private int m_Priority = 128;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        private bool playing;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public AudioMixerGroup outputAudioMixerGroup { get => m_Output; set => m_Output = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public int priority { get => m_Priority; set => m_Priority = value; }
        public float volume { get => m_Volume; set => m_Volume = value; }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool isPlaying => playing;

        public void Play() { playing = m_Clip != null; }
        public void Pause() { playing = false; }
        public void UnPause() { playing = m_Clip != null; }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
