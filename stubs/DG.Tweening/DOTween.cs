// Stand-in for DG.Tweening (DOTween), written for this project: the tween manager (declarations; stepping comes with the tween work).
namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
        public static int Kill(object targetOrId, bool complete = false) => 0;

        // Engine.Step hook: advance every tween by scaled time.
        internal static void StepAll(float deltaTime) { }
        // Engine.Reset hook: drop every tween.
        internal static void ResetState() { }
    }
}
