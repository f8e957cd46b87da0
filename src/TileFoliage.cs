/*
 * Non-networked tile content that wraps an existing foliage GameObject. It can be placed on any
 * tile, coexists with any content, and ignores rotation and neighbour changes.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class TileFoliage : ITileContent
    {
        private readonly GameObject foliageInstance;

        /// <summary>
        /// Set only by Place; until then OnRemove leaves the GameObject alone.
        /// </summary>
        public HexTile OriginTile { get; private set; }

        public IReadOnlyList<HexTile> Footprint { get; private set; }

        public PlacementProfile PlacementProfile { get; private set; }

        public TileFoliage(GameObject foliageInstance)
        {
            this.foliageInstance = foliageInstance;
        }

        /// <summary>
        /// Stores the origin tile and registers with it; the footprint in ctx is not kept.
        /// </summary>
        public void Place(PlacementContext ctx)
        {
            OriginTile = ctx.Tile;
            OriginTile.AddContent(this);
        }

        public void OnRemove()
        {
            if (OriginTile != null)
                foliageInstance.SetActive(false);
        }

        public void RotateToNeighbor(int index) { }
        public void OnNeighborTileChanged(HexTile neighborTile) { }

        public bool CanPlace(PlacementContext ctx) => true;
        public bool CanCoexist(ITileContent self, ITileContent other) => true;

        /// <summary>
        /// The footprint comes from the interface's GetFootprintTiles, called through a cast
        /// because it is an interface member.
        /// </summary>
        public PlacementContext MakePlacementContext(HexTile tile, int rotationIndex)
        {
            return new PlacementContext(
                tile,
                ((ITileContent)this).GetFootprintTiles(tile),
                this,
                rotationIndex);
        }
    }
}
