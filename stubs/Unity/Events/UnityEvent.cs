// Stand-in for UnityEngine.Events' UnityEvent family (part of the Unity engine, which can't run here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Base of the events: a listener list invoked in the order the listeners were added.</summary>
    public abstract class UnityEventBase
    {
        private protected readonly List<Delegate> listeners = new();

        public void RemoveAllListeners() => listeners.Clear();

        private protected void Add(Delegate d) => listeners.Add(d);

        /// <summary>A copy, so listeners may add or remove listeners while the event runs.</summary>
        private protected Delegate[] Snapshot() => listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (var d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
