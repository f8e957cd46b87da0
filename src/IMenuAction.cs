using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Marks a menu that can be pushed onto the MenuStack.
    /// </summary>
    public interface IMenuAction : IAction
    {
    }
}
