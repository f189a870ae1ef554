// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvents that really call their listeners,
// the persistent ones (stored with the event, as a prefab stores them: a target and a method name) first; and the editor's
// UnityEventTools (UnityEditor.Events) that stores a persistent listener (with an object or int argument of its own, if given).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Unity's enum also has Float, String and Bool modes, which this stub lacks.
    /// </summary>
    public enum PersistentListenerMode { EventDefined, Void, Object, Int }

    [Serializable]
    class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode;
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal int m_IntArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> listeners = new List<Delegate>();
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void AddCall(Delegate call) { if (call != null) listeners.Add(call); }
        // A copy, so listeners may add or remove listeners while being called.
        protected Delegate[] Calls() { return listeners.ToArray(); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
        public Object GetPersistentTarget(int index) { return m_PersistentCalls[index].m_Target; }
        public string GetPersistentMethodName(int index) { return m_PersistentCalls[index].m_MethodName; }

        internal void AddPersistentCall(Delegate call, PersistentListenerMode mode, Object argument = null, int intArgument = 0)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = (Object)call.Target, m_MethodName = call.Method.Name, m_Mode = mode, m_ObjectArgument = argument, m_IntArgument = intArgument });
        }

        // The persistent listeners whose target lives, with the event's values (or none, or their own object or int).
        protected void InvokePersistent(object[] args)
        {
            foreach (var c in m_PersistentCalls.ToArray())
            {
                if (!c.m_Target) continue;
                var values = c.m_Mode == PersistentListenerMode.Void ? new object[0] : c.m_Mode == PersistentListenerMode.Object ? new object[] { c.m_ObjectArgument } : c.m_Mode == PersistentListenerMode.Int ? new object[] { c.m_IntArgument } : args;
                var method = Array.Find(c.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                    m => m.Name == c.m_MethodName && m.GetParameters().Length == values.Length);
                try { method.Invoke(c.m_Target, values); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void Invoke() { InvokePersistent(new object[0]); foreach (UnityAction a in Calls()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (UnityAction<T0> a in Calls()) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(new object[] { arg0, arg1 }); foreach (UnityAction<T0, T1> a in Calls()) a(arg0, arg1); }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { unityEvent.AddPersistentCall(call, PersistentListenerMode.EventDefined); }
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) { unityEvent.AddPersistentCall(call, PersistentListenerMode.EventDefined); }
        public static void AddPersistentListener<T0, T1>(UnityEvent<T0, T1> unityEvent, UnityAction<T0, T1> call) { unityEvent.AddPersistentCall(call, PersistentListenerMode.EventDefined); }
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) { unityEvent.AddPersistentCall(call, PersistentListenerMode.Void); }
        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : UnityEngine.Object { unityEvent.AddPersistentCall(call, PersistentListenerMode.Object, argument); }
        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument) { unityEvent.AddPersistentCall(call, PersistentListenerMode.Int, null, argument); }
    }
}
