// Stand-in for DG.Tweening (DOTween), written for this project: tweens run one after another.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> parts = new List<Tween>();
    }
}
