using ZenleVia.UnityUtils.Runtime.ActionStacks;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// A singleton action stack that manages the different menus in the game
    /// </summary>
    public class MenuStack : SingletonActionStack<MenuStack, IMenuAction>
    {
        /// <summary>
        /// The stack is rebuilt for each scene instead of surviving scene loads.
        /// </summary>
        protected override bool PersistAcrossScenes => false;
    }
}
