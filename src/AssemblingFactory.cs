/*
 * Assembling factory whose only change to the Factory base is taking input from two tiles.
 */
namespace ZenleVia.PlanetFactory
{
    public class AssemblingFactory : Factory
    {
        public override int InputTileCount => 2;
    }
}
