/*
 * Base for assets that fill a tile with biome content; subclasses build objects in Populate and
 * pass their root to RegisterToPlanet, which wraps it as TileFoliage and places it with facing
 * index 0.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;

using System;

using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere.Populators
{
    public abstract class BiomePopulator : ScriptableObject
    {
        /// <summary>
        /// Spawns biome-appropriate contents on the given tile.
        /// </summary>
        public abstract void Populate(HexTile tile, NetworkPlanet planet, System.Random rng); 


        protected void RegisterToPlanet(GameObject foliage, HexTile tile)
        {
            var tileContent = new TileFoliage(foliage);
            var ctx = tileContent.MakePlacementContext(tile, 0);
            tileContent.Place(ctx);
        }
    }
}
