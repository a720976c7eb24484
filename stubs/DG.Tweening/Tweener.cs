// Stand-in for DG.Tweening (DOTween), written for this project: a tween of one value.
namespace DG.Tweening
{
    public class Tweener : Tween { }
}
