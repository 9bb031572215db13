// Stand-in for UnityEngine.Events: UnityEvent and UnityAction. Listeners added at run time (AddListener) are kept
// in order and Invoke calls each of them with the arguments, as Unity does; a listener added while the event is
// being invoked takes effect from the next Invoke. There are no persistent (Inspector) listeners here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void Add(Delegate d) { if (d != null) m_Listeners.Add(d); }
        protected Delegate[] Snapshot() => m_Listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke()
        {
            foreach (var d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
