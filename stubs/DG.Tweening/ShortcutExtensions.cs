// Stand-in for DG.Tweening (DOTween), written for this project: tween shortcuts on transforms.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) => new Tweener { target = target };
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) => new Tweener { target = target };
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) => new Tweener { target = target };
    }
}
