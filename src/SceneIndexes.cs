/*
 * Names the scenes by index: Bootstrapper is 0, MainMenu is 1 and Game is 2.
 */
namespace ZenleVia.PlanetFactory
{
    public enum SceneIndexes
    {
        Bootstrapper,
        MainMenu,
        Game
    }
}
