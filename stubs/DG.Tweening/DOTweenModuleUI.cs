// Stand-in for DG.Tweening (DOTween), written for this project: tween shortcuts on UI graphics.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            DOTween.Play(new Tweener(target, duration, () =>
            {
                float from = target.color.a;
                return p => { Color c = target.color; c.a = from + (endValue - from) * p; target.color = c; };
            }));
    }
}
