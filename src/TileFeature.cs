/*
 * Networked tile content type that adds no members of its own.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class TileFeature : NetworkTileContentBase
    {
    }
}
