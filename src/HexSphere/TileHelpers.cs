/*
 * Walks depth steps from origin, each time taking the current tile's neighbour at directionIndex,
 * so depth 0 returns origin itself.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;

using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public static class TileHelpers
    {
        public static HexTile GetTileAtDepth(HexTile origin, int directionIndex, int depth)
        {
            var current = origin;

            for (int i = 0; i < depth; i++)
            {
                current = current.Neighbors[directionIndex];
            }

            return current;
        }

    }
}
