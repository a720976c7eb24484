// Stand-in for UnityEngine (Unity engine), written for this project: Instantiate, a deep copy of a hierarchy and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject src = original is GameObject g ? g : (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)New(original.GetType());
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject root = CloneTree(src, map);
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            root.m_Name = src.name + "(Clone)";

            Transform t = root.transform;
            if (parent != null) { t.m_Parent = parent; parent.children.Add(t); }
            else if (!hasPose) { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; }
            if (hasPose) { t.position = position; t.rotation = rotation; }

            if (parent == null || parent.m_GameObject.inScene)
            {
                AddTree(root);
                if (root.activeInHierarchy) World.ActiveChanged(root, true);
            }
            return original is Component oc ? map[oc] : root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { layer = src.layer, m_Tag = src.m_Tag, m_Active = src.m_Active };
            map[src] = go;
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                Component copy;
                if (c is Transform) copy = c is RectTransform ? World.MakeRectTransform(go) : go.transform;
                else
                {
                    copy = (Component)New(c.GetType());
                    copy.m_GameObject = go;
                    go.components.Add(copy);
                }
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.m_GameObject, map);
                cc.transform.m_Parent = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static void AddTree(GameObject go)
        {
            World.AddToScene(go);
            foreach (var child in go.transform.children) AddTree(child.m_GameObject);
        }

        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // Fields Unity would serialize: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // A nested array such as int[][] passes this check; Unity does not serialize nested
            // arrays.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            // A list of lists passes this check; Unity does not serialize nested collections.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            // Any struct passes this check; Unity serializes a custom struct only when it is
            // marked [Serializable].
            if (t.IsValueType) return true;
            // Dictionary is marked [Serializable], so it passes this check, though Unity never
            // serializes it.
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (IsSerialized(f)) yield return f;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType())) f.SetValue(dst, CloneValue(f.GetValue(src), map));
        }

        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in list) copy.Add(CloneValue(e, map));
                    return copy;
            }
            Type t = v.GetType();
            if (t.IsValueType || !t.IsSerializable) return v;
            var obj = New(t);
            CopyFields(v, obj, map);
            return obj;
        }
    }
}
