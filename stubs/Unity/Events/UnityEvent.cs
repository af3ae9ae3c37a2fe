// Stand-in for UnityEngine.Events: UnityEvents keep the listeners that a scene wires (persistent,
// added through EngineHost.AddPersistentListener) and those added at run time, and invoke
// persistent ones first, as Unity does. RemoveAllListeners removes only run-time listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> m_PersistentCalls = new List<Delegate>();
        [NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

        public void RemoveAllListeners() => m_Calls.Clear();
        public int GetPersistentEventCount() => m_PersistentCalls.Count;
        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].Method.Name;
        public Object GetPersistentTarget(int index) => m_PersistentCalls[index].Target as Object;
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }

        protected void AddCall(Delegate d) => m_Calls.Add(d);
        protected void RemoveCall(Delegate d) { m_Calls.Remove(d); }
        internal void AddPersistent(Delegate d) => m_PersistentCalls.Add(d);

        protected void InvokeAll(params object[] args)
        {
            foreach (Delegate d in m_PersistentCalls.Concat(m_Calls ??= new List<Delegate>()).ToList())
            {
                if (d.Target is Object o && o == null) continue;
                try { d.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(arg0, arg1, arg2);
    }
}
