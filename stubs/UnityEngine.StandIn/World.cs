// Stand-in for UnityEngine (Unity engine), written for this project: the scene's objects and the lifecycle (Awake, OnEnable, Start, Update, OnDisable, OnDestroy), destroys and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<(Object obj, double due)> pendingDestroy = new List<(Object, double)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Clear()
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); pendingDestroy.Clear(); coroutines.Clear();
        }

        // ---- scene membership ----
        internal static void AddToScene(GameObject go)
        {
            go.inScene = true;
            objects.Add(go);
            foreach (var c in go.components) if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        internal static IEnumerable<T> FindAll<T>() where T : Object
        {
            for (int i = 0; i < objects.Count; i++)
            {
                var go = objects[i];
                if (!go.activeInHierarchy) continue;
                if (go is T g) { yield return g; continue; }
                for (int k = 0; k < go.components.Count; k++) if (go.components[k] is T t && !t.destroyed) yield return t;
            }
        }

        internal static RectTransform MakeRectTransform(GameObject go)
        {
            var old = go.transform;
            if (old is RectTransform r) return r;
            var rt = new RectTransform { m_GameObject = go, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.children[old.m_Parent.children.IndexOf(old)] = rt;
            foreach (var ch in old.children) { ch.m_Parent = rt; rt.children.Add(ch); }
            go.components[0] = rt;
            old.destroyed = true;
            return rt;
        }

        // ---- lifecycle ----
        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = Method(mb.GetType(), name);
            // The return value is discarded, so an IEnumerator Start never runs its body. Unity
            // starts such a Start as a coroutine.
            if (m != null) Invoke(m, mb, null);
        }

        static void Invoke(MethodInfo m, object target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // A component that exists on an object that is (now) active in the hierarchy.
        internal static void ComponentActivated(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed || !c.m_GameObject.activeInHierarchy) return;
            if (c.m_GameObject.inScene && !behaviours.Contains(mb)) behaviours.Add(mb);
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (!mb.destroyed && mb.enabled && mb.m_GameObject.activeInHierarchy && !mb.enableCalled) Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            mb.enableCalled = true;
            Call(mb, "OnEnable");
            if (!mb.started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
        }

        static void Disable(MonoBehaviour mb)
        {
            mb.enableCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.enabled && !mb.enableCalled) Enable(mb);
            else if (!mb.enabled && mb.enableCalled) Disable(mb);
        }

        // go's activeInHierarchy changed: every object below it that follows it changes too.
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var c in go.components.ToArray())
            {
                if (nowActive) ComponentActivated(c);
                else if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, _ => true);
                    if (mb.enableCalled) Disable(mb);
                }
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.m_GameObject.activeSelf) ActiveChanged(child.m_GameObject, nowActive);
        }

        internal static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var mb in list)
                    if (!mb.destroyed && !mb.started && mb.isActiveAndEnabled) { mb.started = true; Call(mb, "Start"); }
            }
        }

        internal static void RunUpdates()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (!mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
                var m = Method(mb.GetType(), "Update");
                if (m != null) Invoke(m, mb, null);
            }
        }

        internal static void Quit()
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.m_GameObject.activeInHierarchy) Call(mb, "OnApplicationQuit");
        }

        internal static bool SendMessage(GameObject go, string name, object arg, bool hasArg)
        {
            bool found = false;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = Array.Find(t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                        x => x.Name == name && x.GetParameters().Length == (hasArg ? 1 : 0));
                    if (m == null) continue;
                    Invoke(m, mb, hasArg ? new[] { arg } : null);
                    found = true;
                    break;
                }
            }
            return found;
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t) => pendingDestroy.Add((obj, Time.timeD + t));

        internal static void RunDestroys()
        {
            var due = pendingDestroy.FindAll(p => p.due <= Time.timeD + 1e-6);
            pendingDestroy.RemoveAll(p => p.due <= Time.timeD + 1e-6);
            foreach (var p in due) DestroyNow(p.obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                go.transform.m_Parent?.children.Remove(go.transform);
                go.transform.m_Parent = null;
                DestroyTree(go);
            }
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) Teardown(mb);
                c.m_GameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) Teardown(mb);
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.m_GameObject);
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            objects.Remove(go);
        }

        static void Teardown(MonoBehaviour mb)
        {
            StopCoroutines(mb, _ => true);
            if (mb.enableCalled) Disable(mb);
            if (mb.awoken) Call(mb, "OnDestroy");
            behaviours.Remove(mb);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == (object)owner && match(co)) { co.done = true; coroutines.Remove(co); }
        }

        static void Advance(Coroutine co)
        {
            co.steppedFrame = Engine.FrameCount;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (co.done) return;
            if (!more || co.owner.destroyed)
            {
                co.done = true;
                coroutines.Remove(co);
                // A coroutine waiting for this one goes on in the same frame.
                foreach (var waiter in coroutines.ToArray()) if (!waiter.done && waiter.waitingFor == co) Advance(waiter);
                return;
            }
            object y = co.routine.Current;
            if (y is WaitForSeconds w) co.wakeTime = Time.timeD + w.seconds;
            else if (y is IEnumerator nested && !(y is CustomYieldInstruction)) y = StartCoroutine(co.owner, nested, null);
            co.waitingFor = y;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingFor)
            {
                case WaitForSeconds _: return Time.timeD + 1e-6 >= co.wakeTime;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        internal static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.steppedFrame != Engine.FrameCount && Ready(co)) Advance(co);
        }
    }
}
