// Stand-in for Unity's UnityEngine.Events: listeners added at run time and invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _calls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            _calls.Clear();
        }

        protected void AddCall(Delegate call)
        {
            _calls.Add(call);
        }

        protected void InvokeCalls(params object[] arguments)
        {
            // DynamicInvoke wraps a listener's exception in TargetInvocationException; Unity's
            // events let it through unwrapped.
            foreach (Delegate call in _calls.ToArray()) call.DynamicInvoke(arguments);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke() => InvokeCalls();
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void Invoke(T0 arg0) => InvokeCalls(arg0);
    }
}
