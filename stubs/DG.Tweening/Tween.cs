// Stand-in for DG.Tweening (DOTween), written for this project: the base of tweens: target, ease, completion callback, and the run of time.
namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;

        // Advances by dt. Returns the time left over once the tween has reached its end (OnComplete called), else -1.
        internal abstract float Run(float dt);

        // The target (or, for a Sequence, a part's target) is obj.
        internal virtual bool Targets(object obj) => ReferenceEquals(target, obj);

        // A tween on a destroyed engine object is dropped.
        internal virtual bool TargetGone => target is UnityEngine.Object o && o == null;

        internal float Finish(float leftover)
        {
            onComplete?.Invoke();
            return leftover;
        }
    }
}
