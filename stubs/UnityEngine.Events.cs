// A plain stand-in for Unity's events (namespace UnityEngine.Events): listeners added at run time.
using System;

namespace UnityEngine.Events
{
    /// <summary>
    /// What both events share, so that a copied object gets events of its own.
    /// </summary>
    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private Action calls;

        public void AddListener(Action call) => calls += call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private Action<T0> calls;

        public void AddListener(Action<T0> call) => calls += call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}
