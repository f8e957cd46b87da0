using System.Collections.Generic;
using System.Dynamic;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZenleVia.PlanetFactory {
  public interface ITileContent {
    HexTile OriginTile { get; }
    IReadOnlyList<HexTile> Footprint { get; }
    PlacementProfile PlacementProfile { get; }

    void Place(PlacementContext ctx);
    void OnRemove();
    void RotateToNeighbor(int index);
    PlacementContext MakePlacementContext(HexTile tile, int rotationIndex);
    /// <summary>
    /// Called when a neighboring tile's content changes, allowing this tile to respond if needed.
    /// </summary>
    /// <remarks>
    /// Primarily used for conveyors to update their visuals when a neighbor structure is added or removed.
    /// </remarks>
    void OnNeighborTileChanged(HexTile neighborTile);

    #region Default Implementations
    /// <summary>
    /// The default footprint is the origin tile alone. Content covering several tiles has to supply
    /// its own footprint, or placement will treat it as one tile.
    /// </summary>
    public IEnumerable<HexTile> GetFootprintTiles(HexTile origin) {
      yield return origin;
    }
    #endregion
  }


}
