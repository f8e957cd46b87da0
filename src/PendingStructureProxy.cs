using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Local stand-in content that reserves a tile while a structure is being delivered. It carries
    /// the prefab's placement profile, so placement rules see the tile as taken by that structure.
    /// </summary>
    public class PendingStructureProxy : ITileContent
    {
        public TileContentID StructureID { get; }
        public HexTile OriginTile { get; }
        public IReadOnlyList<HexTile> Footprint { get; }
        public PlacementProfile PlacementProfile { get; }
        /// <summary>The context the structure will be placed with when it lands.</summary>
        public PlacementContext Context { get; }
        /// <summary>The delivery order; its DeliveryId cancels the delivery.</summary>
        public StructureDeliveryArgs Args { get; }

        public PendingStructureProxy(TileContentID structureId, HexTile originTile, IEnumerable<HexTile> footprint, Structure prefab, PlacementContext ctx, StructureDeliveryArgs args)
        {
            StructureID = structureId;
            OriginTile = originTile;
            Footprint = footprint?.ToArray();
            PlacementProfile = prefab.PlacementProfile;
            Context = ctx;
            Args = args;
        }

        /// <summary>The delivery manager adds and removes the proxy itself, so these do nothing.</summary>
        public void Place(PlacementContext ctx) { }
        public void OnRemove() { }
        public void RotateToNeighbor(int index) { }
        public void OnNeighborTileChanged(HexTile neighborTile) { }

        public PlacementContext MakePlacementContext(HexTile tile, int rotationIndex)
        {
            return new PlacementContext(tile, ((ITileContent)this).GetFootprintTiles(tile), this, rotationIndex);
        }
    }
}
