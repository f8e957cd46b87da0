/*
 * Checks that the hex-sphere generator builds the dual of a subdivided icosahedron; the assembly
 * attribute runs all tests in this assembly one at a time.
 */
using System.Linq;
using Xunit;
using ZenleVia.PlanetFactory.HexSphere;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenleVia.PlanetFactory.Tests
{
    public class HexSphereGeneratorTests
    {
        [Fact]
        public void GeneratesTheDualOfAnIcosphere()
        {
            const int subdivisions = 2;
            const float radius = 7f;
            var tiles = new HexSphereGenerator().Generate(subdivisions, radius);

            // With 2 subdivisions there are 10 * 4^2 + 2 = 162 tiles, 12 of them pentagons.
            Assert.Equal(10 * (1 << (2 * subdivisions)) + 2, tiles.Count);
            Assert.Equal(12, tiles.Count(t => t.NeighbourIds.Count == 5));
            Assert.All(tiles.Where(t => t.NeighbourIds.Count != 5), t => Assert.Equal(6, t.NeighbourIds.Count));
            Assert.All(tiles, t => Assert.Equal(radius, t.CenterPosition.magnitude, 3));
        }
    }
}
