// Stand-in for DG.Tweening (DOTween), written for this project: the base of tweens (declarations; stepping comes with the tween work).
namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
    }
}
