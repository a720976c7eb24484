// Stand-in for UnityEngine (Unity engine), written for this project: 2D physics as plain geometry: queries over enabled box and circle colliders, bodies moved by velocity (no gravity), trigger enters, mouse-down under the pointer.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Physics2D
    {
        const int DefaultRaycastLayers = ~(1 << 2); // every layer but "Ignore Raycast"

        // Collider pairs (instance ids, smaller first) that overlapped at the last step.
        static HashSet<(int, int)> touching = new HashSet<(int, int)>();

        // A collider in world space: a circle, or a box kept axis-aligned (the object's rotation only moves the offset).
        struct Shape { public Vector2 c, h; public float r; public bool circle; }

        static Shape ShapeOf(Collider2D col)
        {
            var t = col.transform;
            Vector3 s = t.lossyScale;
            var sh = new Shape { c = t.TransformPoint(col.offset) };
            if (col is CircleCollider2D cc) { sh.circle = true; sh.r = cc.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
            else if (col is BoxCollider2D bc) sh.h = new Vector2(Mathf.Abs(bc.size.x * s.x), Mathf.Abs(bc.size.y * s.y)) * 0.5f;
            return sh;
        }

        // Distance from p to the shape, 0 inside.
        static float Dist(Shape s, Vector2 p)
        {
            if (s.circle) return Mathf.Max(0f, (p - s.c).magnitude - s.r);
            float dx = Mathf.Max(0f, Mathf.Abs(p.x - s.c.x) - s.h.x), dy = Mathf.Max(0f, Mathf.Abs(p.y - s.c.y) - s.h.y);
            return MathF.Sqrt(dx * dx + dy * dy);
        }

        static bool Overlap(Shape a, Shape b)
        {
            if (a.circle) return Dist(b, a.c) <= a.r;
            if (b.circle) return Dist(a, b.c) <= b.r;
            return Mathf.Abs(a.c.x - b.c.x) <= a.h.x + b.h.x && Mathf.Abs(a.c.y - b.c.y) <= a.h.y + b.h.y;
        }

        // Enabled colliders of active objects in the scene, optionally on the layers of a mask.
        static List<Collider2D> Colliders(int layerMask)
        {
            var list = new List<Collider2D>();
            foreach (var c in World.FindAll<Collider2D>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) list.Add(c);
            return list;
        }

        static List<Collider2D> Overlapping(Shape q, int layerMask) => Colliders(layerMask).FindAll(c => Overlap(ShapeOf(c), q));

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            var hits = Overlapping(new Shape { circle = true, c = point, r = radius }, layerMask);
            return hits.Count > 0 ? hits[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => OverlapCircleAll(point, radius, DefaultRaycastLayers);
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
            Overlapping(new Shape { circle = true, c = point, r = radius }, layerMask).ToArray();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            var hits = Overlapping(new Shape { circle = true, c = point, r = radius }, layerMask);
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        // The angle is not used: the box is axis-aligned (the scripts pass 0).
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask) =>
            Overlapping(new Shape { c = point, h = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * 0.5f }, layerMask).ToArray();

        // The nearest collider along the ray; a collider holding the origin is hit at distance 0.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            Collider2D best = null;
            float bestT = 0f;
            foreach (var c in Colliders(layerMask))
            {
                float t = Enter(ShapeOf(c), origin, d);
                if (t >= 0f && t <= distance && (best == null || t < bestT)) { best = c; bestT = t; }
            }
            return new RaycastHit2D { collider = best };
        }

        // Distance along the unit direction d at which the ray from o enters the shape, or -1.
        static float Enter(Shape s, Vector2 o, Vector2 d)
        {
            if (Dist(s, o) <= 0f) return 0f;
            if (s.circle)
            {
                Vector2 m = o - s.c;
                float b = Vector2.Dot(m, d), disc = b * b - (m.sqrMagnitude - s.r * s.r);
                if (disc < 0f) return -1f;
                float t = -b - MathF.Sqrt(disc);
                return t >= 0f ? t : -1f;
            }
            float tmin = 0f, tmax = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, ci = i == 0 ? s.c.x : s.c.y, hi = i == 0 ? s.h.x : s.h.y;
                if (Mathf.Abs(di) < 1e-8f)
                {
                    if (Mathf.Abs(oi - ci) > hi) return -1f;
                    continue;
                }
                float t1 = (ci - hi - oi) / di, t2 = (ci + hi - oi) / di;
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
                if (tmin > tmax) return -1f;
            }
            return tmin;
        }

        static bool Live(Collider2D c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        // Engine.Step: moves each body by its velocity, then sends OnTriggerEnter2D to both objects of every pair
        // that begins to overlap, where one collider is a trigger and one side has a Rigidbody2D.
        internal static void StepPhysics(float deltaTime)
        {
            foreach (var rb in World.FindAll<Rigidbody2D>())
                rb.transform.position += (Vector3)(rb.velocity * deltaTime);

            var cols = Colliders(~0);
            var shapes = cols.ConvertAll(ShapeOf);
            var bodies = cols.ConvertAll(c => c.GetComponentInParent<Rigidbody2D>());
            var now = new HashSet<(int, int)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (!(a.isTrigger || b.isTrigger) || (bodies[i] == null && bodies[j] == null)) continue;
                    if (a.gameObject == b.gameObject || (bodies[i] != null && bodies[i] == bodies[j])) continue;
                    if (!Overlap(shapes[i], shapes[j])) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    now.Add(key);
                    if (!touching.Contains(key)) entered.Add((a, b));
                }
            touching = now;

            foreach (var (a, b) in entered)
            {
                if (Live(a) && Live(b)) World.SendMessage(a.gameObject, "OnTriggerEnter2D", b, true);
                if (Live(a) && Live(b)) World.SendMessage(b.gameObject, "OnTriggerEnter2D", a, true);
            }
        }

        // Engine.Step on a left press off the UI: OnMouseDown to the object of the topmost collider under the pointer
        // (nearest the camera; on equal depth the smallest collider, as the one drawn over the others).
        internal static void DispatchMouseDown()
        {
            var cam = Camera.main;
            if (cam == null) return;
            Vector2 p = cam.ScreenToWorldPoint(Engine.PointerScreen);
            Collider2D top = null;
            float topZ = 0f, topArea = 0f;
            foreach (var c in Colliders(DefaultRaycastLayers))
            {
                var s = ShapeOf(c);
                if (Dist(s, p) > 0f) continue;
                float z = c.transform.position.z, area = s.circle ? MathF.PI * s.r * s.r : 4f * s.h.x * s.h.y;
                if (top == null || z < topZ || (z == topZ && area < topArea)) { top = c; topZ = z; topArea = area; }
            }
            if (top != null) World.SendMessage(top.gameObject, "OnMouseDown", null, false);
        }

        // Engine.Reset: forget the overlapping pairs.
        internal static void ResetState() { touching.Clear(); }
    }
}
