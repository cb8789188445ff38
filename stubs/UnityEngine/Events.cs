// Stand-in for UnityEngine.Events (Unity can't run here): only what the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Listeners of an event: the persistent ones (wired by the scene, see
    /// <see cref="Host.AddPersistentListener"/>) run first, then the runtime ones (AddListener).
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> persistent = new();
        internal readonly List<Delegate> runtime = new();

        internal abstract Type CallType { get; }

        internal Delegate[] Calls()
        {
            return persistent.Concat(runtime).ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        internal override Type CallType => typeof(UnityAction);

        public void AddListener(UnityAction call)
        {
            runtime.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in Calls())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        internal override Type CallType => typeof(UnityAction<T0>);

        public void AddListener(UnityAction<T0> call)
        {
            runtime.Add(call);
        }

        /// <summary>
        /// Listeners added without a parameter (see Host.AddPersistentListener) are called without
        /// the value.
        /// </summary>
        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls())
            {
                if (call is UnityAction<T0> action)
                {
                    action(arg0);
                }
                else
                {
                    ((UnityAction)call)();
                }
            }
        }
    }
}
