// Replacement for the maker's library interface ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.IAction, written from the callers in src/.
namespace ZenleVia.UnityUtils.Runtime.ActionStacks.Actions
{
    /// <summary>
    /// A state on an action stack. The stack calls OnInitialize when first pushed (and on a push told to reinitialize), OnBegin each
    /// time it becomes the top, OnUpdate/OnLateUpdate every frame while on top, OnInterrupt when another action is
    /// pushed over it and OnFinish when it is popped. The stack pops it once IsDone is true.
    /// </summary>
    public interface IAction
    {
        bool IsDone { get; }
        void OnInitialize();
        void OnBegin();
        void OnUpdate();
        void OnLateUpdate();
        void OnInterrupt();
        void OnFinish();
    }
}
