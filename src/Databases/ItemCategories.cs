/*
 * Bit flags for item categories; values combine with bitwise OR, so one item can be in several
 * categories.
 */
namespace ZenleVia.PlanetFactory.Databases
{
    [System.Flags]
    public enum ItemCategories
    { 
        None            = 0,
        RawMaterial     = 1 << 0,
        ProcessedMaterial = 1 << 1,
        Component       = 1 << 2,
        Burnable        = 1 << 3,
        Weapon          = 1 << 4,
    }
}
