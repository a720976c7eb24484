// Stand-in for UnityEngine (Unity engine), written for this project: a scene object: components, tag and layer, active state, messages.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        internal bool m_Active = true;
        internal string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool inScene)
        {
            m_Name = name;
            var t = new Transform();
            t.m_GameObject = this;
            components.Add(t);
            if (inScene) World.AddToScene(this);
        }

        public Transform transform => (Transform)components[0];
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            set { ProjectSettings.CheckTag(value); m_Tag = value; }
        }

        public bool activeSelf => m_Active;
        internal bool ActiveChain => m_Active && (transform.m_Parent == null || transform.m_Parent.m_GameObject.ActiveChain);
        public bool activeInHierarchy => inScene && !destroyed && ActiveChain;

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy) World.ActiveChanged(this, !was);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            ProjectSettings.CheckTag(tag);
            foreach (var go in World.FindAll<GameObject>()) if (go.m_Tag == tag) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            ProjectSettings.CheckTag(tag);
            var list = new List<GameObject>();
            foreach (var go in World.FindAll<GameObject>()) if (go.m_Tag == tag) list.Add(go);
            return list.ToArray();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return World.MakeRectTransform(this);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            components.Add(c);
            if (activeInHierarchy) World.ComponentActivated(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        // Children searches look at active objects only, starting with this one.
        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            if (ActiveChain) Collect(transform, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, List<T> list)
        {
            foreach (var c in t.m_GameObject.components) if (c is T x && !c.destroyed) list.Add(x);
            foreach (var child in t.children) if (child.m_GameObject.activeSelf) Collect(child, list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                var c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // Calls the named method on every script of this object (disabled ones too); inactive objects get nothing.
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            bool found = activeInHierarchy && World.SendMessage(this, methodName, null, false);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
