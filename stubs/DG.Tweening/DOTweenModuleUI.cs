// Stand-in for DG.Tweening (DOTween), written for this project: tween shortcuts on UI graphics.
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Image target, float endValue, float duration) => new Tweener { target = target };
    }
}
