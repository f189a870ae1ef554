// Stand-in for the Unity engine (UnityEngine): the player loop the host program drives — lifecycle messages, the GUI pass, coroutines, Invoke, destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class Invocation { public MonoBehaviour owner; public string method; public float time, rate; }
        /// <summary>
        /// Unity also sends OnApplicationPause, OnApplicationFocus, OnValidate, physics trigger and
        /// collision callbacks and more. None of these is looked up here, so such methods never
        /// run.
        /// </summary>
        sealed class Messages { public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit, OnBecameVisible, OnBecameInvisible; }

        static readonly Dictionary<Type, Messages> messages = new Dictionary<Type, Messages>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static int suppress;
        static long tick;

        public static bool QuitRequested { get; private set; }
        public static event Action BeforeUpdate, EndOfFrame, Quitting;

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            SceneManager.ProcessQueue();
            Resume(c => c.wait is AsyncOperation op && op.isDone); // as in Unity, a finished load resumes its waiting coroutines before the new scene's Start
            RunStarts();
            BeforeUpdate?.Invoke();
            float fdt = Time.fixedDeltaTime;
            while (fdt > 0f && Time.fixedTime + fdt <= Time.scaledTime)
            {
                Time.fixedTime += fdt;
                Time.inFixed = true;
                try { Broadcast(m => m.FixedUpdate); Resume(c => c.wait is WaitForFixedUpdate); }
                finally { Time.inFixed = false; }
            }
            Broadcast(m => m.Update);
            RunInvokes();
            Resume(c => c.frame >= Time.frameCount ? false : c.wait == null ? c.until <= 0f || Time.time >= c.until
                : c.wait is AsyncOperation op ? op.isDone
                : c.wait is Coroutine ch && ch.done);
            Broadcast(m => m.LateUpdate);
            ProcessDestroys();
            // Unity calls OnGUI at least twice a frame, for a layout and a repaint event, and
            // again for each input event. Code that relies on the layout pass coming before
            // repaint gets a single call here.
            Broadcast(m => m.OnGUI); // once a frame, after the scene is drawn
            Resume(c => c.wait is WaitForEndOfFrame);
            ProcessDestroys();
            Draw();
            EndOfFrame?.Invoke();
        }

        // the renderers the cameras draw (none is culled: each enabled one of an active object): an awake script beside one
        // hears when it starts or stops being drawn, a disabled one too (OnBecameVisible, OnBecameInvisible)
        static void Draw()
        {
            foreach (var mb in behaviours.ToArray())
            {
                var m = Get(mb);
                if (m.OnBecameVisible == null && m.OnBecameInvisible == null || !mb.awake || mb.destroyed) continue;
                var r = mb.GetComponent<Renderer>();
                bool now = r != null && r.isVisible;
                if (now == mb.drawn) continue;
                mb.drawn = now;
                Call(mb, now ? m.OnBecameVisible : m.OnBecameInvisible);
            }
        }

        public static void Quit()
        {
            Quitting?.Invoke();
            foreach (var mb in behaviours.ToArray()) if (mb.awake && !mb.destroyed) Call(mb, Get(mb).OnApplicationQuit);
            foreach (var go in GameObject.Snapshot()) if (go && go.transform.parentValue == null) DestroyNow(go);
        }

        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name) { asset = true, sceneHandle = 0 };
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        static Messages Get(object target)
        {
            var type = target.GetType();
            if (messages.TryGetValue(type, out var m)) return m;
            m = new Messages();
            foreach (var f in typeof(Messages).GetFields()) f.SetValue(m, FindMethod(type, f.Name, false));
            return messages[type] = m;
        }

        internal static MethodInfo FindMethod(Type type, string name, bool oneArg)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var mi in t.GetMember(name, MemberTypes.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (((MethodInfo)mi).GetParameters().Length == (oneArg ? 1 : 0)) return (MethodInfo)mi;
            return null;
        }

        static object Call(object mb, MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        static void Broadcast(Func<Messages, MethodInfo> pick)
        {
            behaviours.RemoveAll(b => b.destroyed);
            foreach (var mb in behaviours.ToArray())
            {
                var m = pick(Get(mb));
                if (m != null && mb.started && mb.isActiveAndEnabled) Call(mb, m);
            }
        }

        internal static void Register(Component c) { if (c is MonoBehaviour mb) behaviours.Add(mb); }

        internal static void Wake(MonoBehaviour mb)
        {
            if (suppress > 0 || mb.destroyed) return;
            if (!mb.awake) { mb.awake = true; Call(mb, Get(mb).Awake); }
            if (mb.enabledValue && !mb.onEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            mb.onEnabled = true;
            if (!mb.started && !toStart.Contains(mb)) toStart.Add(mb);
            Call(mb, Get(mb).OnEnable);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Call(mb, Get(mb).OnDisable);
        }

        static void RunStarts()
        {
            while (toStart.Count > 0)
            {
                var batch = toStart.ToArray();
                toStart.Clear();
                foreach (var mb in batch)
                {
                    if (mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    if (Call(mb, Get(mb).Start) is IEnumerator e) StartCoroutine(mb, e, null);
                }
            }
        }

        internal static void ActivateTree(GameObject go)
        {
            if (suppress > 0 || !go.activeInHierarchy) return;
            foreach (var c in go.comps.ToArray())
                if (c is MonoBehaviour mb && mb.gameObject == go && go.activeInHierarchy) Wake(mb);
            foreach (var ch in go.transform.children.ToArray())
                if (ch.gameObject.activeSelfValue) ActivateTree(ch.gameObject);
        }

        internal static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.comps.ToArray())
                if (c is MonoBehaviour mb) { Disable(mb); StopCoroutines(mb, x => true); }
            foreach (var ch in go.transform.children.ToArray())
                if (ch.gameObject.activeSelfValue) DeactivateTree(ch.gameObject);
        }

        internal static void InitScriptable(ScriptableObject so)
        {
            Call(so, Get(so).Awake);
            Call(so, Get(so).OnEnable);
        }

        internal static void ScheduleDestroy(Object obj, float time)
        {
            if (!toDestroy.Exists(p => ReferenceEquals(p.Key, obj) && p.Value <= time)) toDestroy.Add(new KeyValuePair<Object, float>(obj, time));
        }

        static void ProcessDestroys()
        {
            var due = toDestroy.FindAll(p => p.Value <= Time.time);
            toDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) if (p.Key) DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) DeactivateTree(go);
                foreach (var ch in go.transform.children.ToArray()) DestroyNow(ch.gameObject);
                foreach (var c in go.comps.ToArray()) if (!(c is Transform)) DestroyNow(c);
                var t = go.transform;
                if (t.parentValue != null) t.parentValue.children.Remove(t);
                t.destroyed = true;
                go.Unregister();
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                // Unity refuses to destroy a Transform and logs an error saying to destroy the
                // GameObject instead; here the call returns silently.
                if (c is Transform) return;
                if (c is MonoBehaviour mb)
                {
                    if (c.gameObject.activeInHierarchy) Disable(mb);
                    StopCoroutines(mb, x => true);
                    invokes.RemoveAll(i => i.owner == mb);
                    if (mb.awake) Call(mb, Get(mb).OnDestroy);
                }
                c.gameObject.comps.Remove(c);
                c.destroyed = true;
            }
            else
            {
                if (obj is ScriptableObject so) { Call(so, Get(so).OnDisable); Call(so, Get(so).OnDestroy); }
                obj.destroyed = true;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy || owner.destroyed)
            {
                Debug.LogWarning("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = name };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in coroutines) if (c.owner == owner && !c.done && match(c)) c.done = true;
        }

        static void Advance(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (co.done) return;
            if (!more) { Finish(co); return; }
            object y = co.routine.Current;
            co.wait = null; co.until = 0f; co.tick = tick; co.frame = Time.frameCount;
            if (y is WaitForSeconds ws) co.until = Time.time + ws.seconds;
            else if (y is WaitForEndOfFrame || y is WaitForFixedUpdate || y is AsyncOperation) co.wait = y;
            else if (y is Coroutine ch) { if (!ch.done) { co.wait = ch; ch.parent = co; } }
            else if (y is IEnumerator e)
            {
                var child = new Coroutine { owner = co.owner, routine = e };
                co.wait = child; child.parent = co;
                coroutines.Add(child);
                Advance(child);
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            var p = co.parent;
            if (p != null && !p.done && p.wait == co) Advance(p);
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            long now = ++tick;
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.tick >= now || !ready(co)) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time, rate = rate });
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!i.owner) { invokes.Remove(i); continue; }
                if (i.time > Time.time || !i.owner.gameObject.activeInHierarchy) continue;
                if (i.rate > 0f) i.time += i.rate; else invokes.Remove(i);
                // Unity logs an error when the named method cannot be found. Here FindMethod gives
                // null and Call returns without a message, while a repeating entry stays
                // scheduled.
                Call(i.owner, FindMethod(i.owner.GetType(), i.method, false));
            }
        }
    }
}
