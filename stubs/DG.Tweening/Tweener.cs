// Stand-in for DG.Tweening (DOTween), written for this project: a tween of one value from where it is when the tween starts to its end value.
using System;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        readonly float duration;
        readonly Func<Action<float>> startup;   // reads the start value, returns the setter for an eased fraction
        Action<float> apply;
        float elapsed;

        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
        }

        internal override float Run(float dt)
        {
            if (apply == null) apply = startup();
            elapsed += dt;
            if (elapsed < duration)
            {
                apply(Eased(ease, elapsed / duration));
                return -1f;
            }
            apply(1f);
            return Finish(elapsed - duration);
        }

        // Fraction of time to fraction of change.
        static float Eased(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutBack:
                    const float s = 1.70158f;
                    float u = t - 1f;
                    return 1f + (s + 1f) * u * u * u + s * u * u;
                default: return 1f - (1f - t) * (1f - t);   // OutQuad, DOTween's default
            }
        }
    }
}
