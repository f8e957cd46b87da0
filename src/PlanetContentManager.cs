namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Former holder of a planet's tile contents; PlanetStateSystem does this now.
    /// </summary>
    public class PlanetContentManager
    {
    }
}
