// Stand-in for the Unity engine (UnityEngine): GameObject really holding components, activation, tags, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly HashSet<GameObject> all = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        [ThreadStatic] internal static GameObject constructing;
        internal readonly List<Component> comps = new List<Component>();
        internal int sceneHandle;
        internal bool asset, activeSelfValue = true;
        /// <summary>
        /// Any int is accepted here, while Unity only allows layers 0 through 31.
        /// </summary>
        public int layer;
        public bool isStatic;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false) { foreach (var t in components) AddComponent(t); }
        internal GameObject(string name, bool rect)
        {
            _name = name;
            sceneHandle = SceneManager.TargetHandle;
            CreateComponent(rect ? typeof(RectTransform) : typeof(Transform));
            all.Add(this);
        }

        internal static GameObject[] Snapshot() { var a = new GameObject[all.Count]; all.CopyTo(a); return a; }
        internal void Unregister() { all.Remove(this); }

        public Transform transform { get { return (Transform)comps[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parentValue)
                {
                    var g = t.gameObject;
                    if (!g.activeSelfValue || g.destroyed || (g.asset && t.parentValue == null)) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (!was && now) EngineHost.ActivateTree(this);
            else if (was && !now) EngineHost.DeactivateTree(this);
        }

        internal Component CreateComponent(Type type)
        {
            var prev = constructing;
            constructing = this;
            try { var c = (Component)Activator.CreateInstance(type, true); Object.FillSerialized(c); c.gameObject = this; comps.Add(c); EngineHost.Register(c); return c; }
            finally { constructing = prev; }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (destroyed) return null;
            if (type == typeof(RectTransform)) return transform is RectTransform r ? r : transform.ToRect();
            if (type == typeof(Transform)) return null;
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = CreateComponent(type);
            if (c is MonoBehaviour mb && activeInHierarchy) EngineHost.Wake(mb);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (c is T t && !c.destroyed) return t; return default(T); }
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in comps) if (c.GetType().Name == type && !c.destroyed) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); Collect(l, false, false); return l.ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, true, includeInactive, true); return l.Count > 0 ? l[0] : default(T); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, true, includeInactive); return l.ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>(); Collect(l, true, includeInactive);
            return l.FindAll(type.IsInstanceOfType).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parentValue)
                if (includeInactive || t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (var t = transform; t != null; t = t.parentValue)
                if (includeInactive || t.gameObject.activeInHierarchy) t.gameObject.Collect(l, false, true);
            return l.ToArray();
        }

        // a lookup counts a prefab asset's own active parts (Unity's GetComponentInChildren on a prefab finds them), though none runs
        bool activeForLookup { get { for (var t = transform; t != null; t = t.parentValue) if (!t.gameObject.activeSelfValue || t.gameObject.destroyed) return false; return true; } }

        bool Collect<T>(List<T> list, bool children, bool includeInactive, bool firstOnly = false)
        {
            if (children && !includeInactive && !activeForLookup) return false;
            foreach (var c in comps)
                if (c is T t && !c.destroyed) { list.Add(t); if (firstOnly) return true; }
            if (children)
                foreach (var ch in transform.children.ToArray())
                    if (ch.gameObject.Collect(list, true, includeInactive, firstOnly) && firstOnly) return true;
            return list.Count > 0;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Snapshot())
            {
                if (!go.activeInHierarchy || go.transform.parentValue != null) continue;
                if (name.IndexOf('/') < 0 ? go._name == name : name.StartsWith(go._name + "/")) { if (name.IndexOf('/') < 0) return go; var t = go.transform.Find(name.Substring(go._name.Length + 1)); if (t && t.gameObject.activeInHierarchy) return t.gameObject; }
            }
            foreach (var go in Snapshot()) if (go.activeInHierarchy && go._name == name) return go;
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// A tag that is not defined gives null here, and an empty array from
        /// FindGameObjectsWithTag, unlike Unity, which throws for a tag not defined in the project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { foreach (var go in Snapshot()) if (go.tag == tag && go.activeInHierarchy) return go; return null; }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Array.FindAll(Snapshot(), go => go.tag == tag && go.activeInHierarchy); }
    }
}
