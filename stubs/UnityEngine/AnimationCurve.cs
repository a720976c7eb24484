// Stand-in for UnityEngine (Unity engine), written for this project: a curve of keys (declarations; evaluation comes with the later work).
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys ?? new Keyframe[0]; }

        public Keyframe[] keys { get => (Keyframe[])m_Keys.Clone(); set => m_Keys = value ?? new Keyframe[0]; }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public int AddKey(float time, float value)
        {
            var list = new System.Collections.Generic.List<Keyframe>(m_Keys) { new Keyframe(time, value) };
            list.Sort((a, b) => a.time.CompareTo(b.time));
            m_Keys = list.ToArray();
            return list.FindIndex(k => k.time == time);
        }

        public float Evaluate(float time) => m_Keys.Length == 0 ? 0f : m_Keys[0].value;
    }
}
