// Replacement for the maker's library class ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.ActionMB, written from the callers in src/.
using UnityEngine;

namespace ZenleVia.UnityUtils.Runtime.ActionStacks.Actions
{
    /// <summary>
    /// Component action with empty virtual hooks; subclasses set IsDone to be popped. See <see cref="IAction"/>.
    /// </summary>
    public abstract class ActionMB : MonoBehaviour, IAction
    {
        public bool IsDone { get; protected set; }
        public virtual void OnInitialize() { }
        public virtual void OnBegin() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnInterrupt() { }
        public virtual void OnFinish() { }
    }
}
