// Stand-in for DG.Tweening (DOTween), written for this project: ease kinds.
namespace DG.Tweening
{
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, OutBack }
}
