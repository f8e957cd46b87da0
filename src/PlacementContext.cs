using System.Collections.Generic;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory {
  /// <summary>
  /// Represents the context for placing and connecting structures on a sphere.
  /// </summary>
  /// <param name="Tile">The (center of) tile on which the structure is to be placed.</param>
  /// <param name="Footprint">The collection of tiles that the structure will occupy.</param>
  public record PlacementContext(
    HexTile Tile,
    IEnumerable<HexTile> Footprint,
    ITileContent Content,
    int FacingNeighborIndex
  ) {
    /// <summary>
    /// This is null when no content is attached, so callers must handle a missing profile.
    /// </summary>
    public PlacementProfile PlacementProfile => Content?.PlacementProfile;
  }
}
