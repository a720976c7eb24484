// Stand-in for DG.Tweening (DOTween), written for this project: a tween callback.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
