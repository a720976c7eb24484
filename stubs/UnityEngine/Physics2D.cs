// Stand-in for UnityEngine (Unity engine), written for this project: 2D physics queries and the per-frame physics step (declarations; behaviour comes with the physics work).
namespace UnityEngine
{
    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => default;
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => null;
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => new Collider2D[0];
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) => new Collider2D[0];
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask) => 0;
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask) => new Collider2D[0];

        // Engine.Step hooks: move bodies and send trigger enters; send OnMouseDown under the pointer.
        internal static void StepPhysics(float deltaTime) { }
        internal static void DispatchMouseDown() { }
        // Engine.Reset hook: forget physics state (overlap pairs).
        internal static void ResetState() { }
    }
}
