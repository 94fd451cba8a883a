// Stand-in for the engine's UnityEngine.Events: UnityAction and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public abstract class UnityEventBase
    {
        public abstract int ListenerCount { get; }
        public abstract void RemoveAllListeners();

        // As the engine does, a listener on a destroyed object is not called.
        protected static bool Live(Delegate call) => !(call.Target is UnityEngine.Object target) || target != null;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        /// <summary>
        /// List.Remove takes out only the first match, so a listener added twice is still called
        /// once. Unity's RemoveListener removes every matching call.
        /// </summary>
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public override int ListenerCount => listeners.Count;
        public void Invoke() { foreach (UnityAction l in listeners.ToArray()) { if (Live(l)) l(); } }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public override int ListenerCount => listeners.Count;
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in listeners.ToArray()) { if (Live(l)) l(arg0); } }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public override int ListenerCount => listeners.Count;
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> l in listeners.ToArray()) { if (Live(l)) l(arg0, arg1); } }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1, T2>> listeners = new List<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public override int ListenerCount => listeners.Count;
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> l in listeners.ToArray()) { if (Live(l)) l(arg0, arg1, arg2); } }
    }
}
