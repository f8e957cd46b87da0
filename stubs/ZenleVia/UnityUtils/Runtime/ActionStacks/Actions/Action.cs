// Replacement for the maker's library class ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.Action, written from the callers in src/.
namespace ZenleVia.UnityUtils.Runtime.ActionStacks.Actions
{
    /// <summary>
    /// Plain (non-component) action with empty virtual hooks; see <see cref="IAction"/>.
    /// </summary>
    public abstract class Action : IAction
    {
        public virtual bool IsDone => false;
        public virtual void OnInitialize() { }
        public virtual void OnBegin() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnInterrupt() { }
        public virtual void OnFinish() { }
    }
}
