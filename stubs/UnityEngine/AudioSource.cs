// Stand-in for UnityEngine (Unity engine), written for this project: an audio source that plays nothing and keeps its state; a non-looping clip plays for its length of game time.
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
        [SerializeField] private AudioClip m_LastOneShot;   // stand-in record of the last PlayOneShot, for the inspector
        private bool playing, paused;
        private double endTime, remaining;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public AudioMixerGroup outputAudioMixerGroup { get => m_Output; set => m_Output = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public int priority { get => m_Priority; set => m_Priority = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool isPlaying => playing && (m_Loop || Time.timeD < endTime);

        public void Play()
        {
            paused = false;
            playing = m_Clip != null;
            // Pitch is ignored here, so a clip at pitch 2 still counts as playing for its full
            // length, whereas Unity plays it in half the time.
            if (playing) endTime = Time.timeD + m_Clip.length;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            playing = false;
            paused = true;
            remaining = endTime - Time.timeD;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            playing = true;
            endTime = Time.timeD + remaining;
        }

        public void Stop() { playing = paused = false; }

        /// <summary>
        /// Nothing plays and volumeScale is ignored; only the clip is recorded, while Unity plays
        /// it at that volume.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { m_LastOneShot = clip; }
    }
}
