// Replacement for the maker's library class ZenleVia.UnityUtils.Runtime.ActionStacks.ActionStack, written from the callers in src/.
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;

namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    /// <summary>
    /// A component stack of any actions.
    /// </summary>
    public class ActionStack : ActionStackBase<IAction>
    {
    }
}
