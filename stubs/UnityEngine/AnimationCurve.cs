// Stand-in for UnityEngine (Unity engine), written for this project: a curve of keys with tangents, evaluated as a cubic Hermite between keys and held at the end values outside them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        // Kept in time order.
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set { m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        }

        // Flat tangents at both ends: slow start, slow finish.
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        // A key with smooth tangents: their slope is that of the line through its neighbours (through its one
        // neighbour at an end). Keys added this way are smoothed again as their neighbours change.
        // Returns the new key's index, or -1 if a key already sits at that time.
        public int AddKey(float time, float value)
        {
            var list = new List<Keyframe>(m_Keys);
            if (list.Exists(k => k.time == time)) return -1;
            list.Add(new Keyframe(time, value) { smooth = true });
            list.Sort((a, b) => a.time.CompareTo(b.time));
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].smooth) continue;
                Keyframe k = list[i], prev = list[Math.Max(i - 1, 0)], next = list[Math.Min(i + 1, list.Count - 1)];
                k.inTangent = k.outTangent = next.time > prev.time ? (next.value - prev.value) / (next.time - prev.time) : 0f;
                list[i] = k;
            }
            m_Keys = list.ToArray();
            return list.FindIndex(k => k.time == time);
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (time > m_Keys[i + 1].time) i++;
            Keyframe a = m_Keys[i], b = m_Keys[i + 1];
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
