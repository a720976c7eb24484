// Stand-in for DG.Tweening (DOTween), written for this project: tween shortcuts on transforms.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// This stub ignores snapping, whereas in DOTween true rounds the tweened values to whole
        /// numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.Play(new Tweener(target, duration, () =>
            {
                Vector3 from = target.position;
                return p => target.position = from + (endValue - from) * p;
            }));

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Play(new Tweener(target, duration, () =>
            {
                float from = target.localPosition.y;
                return p => { Vector3 v = target.localPosition; v.y = from + (endValue - from) * p; target.localPosition = v; };
            }));

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Play(new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale;
                return p => target.localScale = from + (endValue - from) * p;
            }));
    }
}
