// Stand-in for the Unity engine (UnityEngine): Object base with Unity null semantics, Instantiate (real hierarchy copy), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal string _name = "";
        internal bool destroyed;
        public HideFlags hideFlags;

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return _name; }
        internal virtual void SetName(string value) { _name = value; }
        public int GetInstanceID() { return id; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (obj) EngineHost.ScheduleDestroy(obj, Time.time + Math.Max(0f, t)); }
        public static void DestroyImmediate(Object obj) { if (obj) EngineHost.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.sceneHandle = SceneManager.DontDestroyHandle;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { foreach (var o in Find(type, false)) return o; return null; }
        public static T[] FindObjectsOfType<T>() where T : Object { var l = new List<T>(); foreach (var o in Find(typeof(T), false)) l.Add((T)o); return l.ToArray(); }
        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.Snapshot())
            {
                if (!go || go.asset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.comps.ToArray())
                    if (type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.enabled)) yield return c;
            }
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, false, position, rotation); }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, false);
                copy.id = ++nextId;
                copy.destroyed = false;
                copy._name = original._name + "(Clone)";
                if (copy is ScriptableObject so) EngineHost.InitScriptable(so);
                return copy;
            }
            EngineHost.suppress++;
            var root = CloneTree(src, map);
            foreach (var kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map, true);
            root._name = src._name + "(Clone)";
            var t = root.transform;
            root.sceneHandle = parent ? parent.gameObject.sceneHandle : SceneManager.TargetHandle;
            if (pos.HasValue)
            {
                if (parent) t.SetParent(parent, false);
                t.position = pos.Value; t.rotation = rot.Value;
            }
            else if (parent)
            {
                t.SetParent(parent, false);
                if (worldStays) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            }
            else { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; }
            EngineHost.suppress--;
            EngineHost.ActivateTree(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src._name, src.transform is RectTransform);
            map[src] = go;
            go.layer = src.layer; go.tag = src.tag; go.isStatic = src.isStatic; go.hideFlags = src.hideFlags;
            go.activeSelfValue = src.activeSelf;
            src.transform.CopyTo(go.transform);
            map[src.transform] = go.transform;
            foreach (var c in src.comps)
            {
                if (c is Transform || !c) continue;
                var nc = go.CreateComponent(c.GetType());
                nc.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)nc).enabledValue = b.enabledValue;
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.parentValue = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(GameObject), typeof(ScriptableObject) };

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, bool skipCore)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (skipCore && coreTypes.Contains(t)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!skipCore || IsSerialized(f)) f.SetValue(dst, Remap(f.GetValue(src), map));
            }
        }

        // a script's copy keeps what Unity serializes: public or [SerializeField], not [NonSerialized] or readonly, of a serializable type
        static bool IsSerialized(FieldInfo f) =>
            (f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && IsSerializable(f.FieldType);

        // as Unity's serializer leaves a script: serialized fields of serializable classes, lists and arrays are never null
        internal static void FillSerialized(Component c)
        {
            if (!(c is MonoBehaviour)) return;
            for (var t = c.GetType(); t != null && !coreTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    if (f.GetValue(c) != null || !IsSerialized(f) || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft) || ft.IsValueType || ft.IsAbstract || (!ft.IsArray && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)) continue;
                    f.SetValue(c, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft, true));
                }
        }

        static bool IsSerializable(Type t)
        {
            // Nested arrays and lists, such as List<List<int>> or int[][], count as serializable
            // here through this recursion, while Unity's serializer does not serialize such
            // multilevel types.
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
            // The map keeps references shared in the copy: two serialized fields that point to one
            // plain serializable object, list or array still point to a single copy. Unity's
            // serializer instead copies each reference on its own, so after Unity's Instantiate
            // those two fields hold two separate instances.
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Object) return v;
            var t = v.GetType();
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                if (!t.GetElementType().IsValueType) for (int i = 0; i < na.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return map[v] = na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t, ((ICollection)v).Count);
                map[v] = nl;
                foreach (var e in (IList)v) nl.Add(Remap(e, map));
                return nl;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
            {
                var copy = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                CopyFields(v, copy, map, false);
                return copy;
            }
            return v;
        }
    }

    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
