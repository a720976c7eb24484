// Stand-in for DG.Tweening (DOTween), written for this project: the tween manager: tweens play from creation and advance each frame with scaled time.
using System.Collections.Generic;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> playing = new List<Tween>();

        public static Sequence Sequence() => Play(new Sequence());

        // Stops the tweens of that target, also sequences with a part on it; with complete they first jump to their end (OnComplete runs).
        public static int Kill(object targetOrId, bool complete = false)
        {
            var hit = playing.FindAll(t => t.Targets(targetOrId));
            playing.RemoveAll(t => hit.Contains(t));
            if (complete) foreach (var t in hit) t.Run(float.PositiveInfinity);
            return hit.Count;
        }

        internal static T Play<T>(T tween) where T : Tween { playing.Add(tween); return tween; }
        internal static void Remove(Tween tween) => playing.Remove(tween);

        // Engine.Step hook: advance every tween by scaled time; finished ones and those whose target was destroyed are dropped.
        internal static void StepAll(float deltaTime)
        {
            foreach (var t in playing.ToArray())
            {
                if (!playing.Contains(t)) continue;
                if (t.TargetGone) { playing.Remove(t); continue; }
                float left;
                try { left = t.Run(deltaTime); }
                catch (System.Exception e) { UnityEngine.Debug.LogException(e); left = 0f; }
                if (left >= 0f) playing.Remove(t);
            }
        }

        // Engine.Reset hook: drop every tween.
        internal static void ResetState() => playing.Clear();
    }
}
