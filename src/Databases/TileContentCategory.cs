/*
 * Single-choice category for tile content; it is not a flags enum, so each entry holds exactly one
 * value.
 */
namespace ZenleVia.PlanetFactory.Databases
{
    public enum TileContentCategory
    { 
        Production,
        Logistics,
        Defense,
        Utility,
        Feature
    }
}
