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

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> m_PersistentCalls = new List<Delegate>();
        [NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

        public void RemoveAllListeners() => m_Calls.Clear();

        protected void AddCall(Delegate d) => m_Calls.Add(d);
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
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }
}
