// Stand-in for DG.Tweening (DOTween), written for this project: tweens run one after another; time left over by one part goes to the next.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> parts = new List<Tween>();
        int index;

        internal override float Run(float dt)
        {
            while (index < parts.Count)
            {
                float left = parts[index].Run(dt);
                if (left < 0f) return -1f;
                index++;
                dt = left;
            }
            return Finish(dt);
        }

        internal override bool Targets(object obj) => parts.Exists(p => p.Targets(obj));
        internal override bool TargetGone => parts.Exists(p => p.TargetGone);
    }
}
