/*
 * Extends the placement context with the tiles a structure draws from and delivers to. The primary
 * input and output are the first entries, or null when a list is empty.
 */
using System.Collections.Generic;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
	public record IOPlacementContext(
		HexTile Tile,
		IEnumerable<HexTile> Footprint,
		ITileContent Content,
		int FacingNeighborIndex,
		IReadOnlyList<HexTile> Outputs,
		IReadOnlyList<HexTile> Inputs
	) : PlacementContext(Tile, Footprint, Content, FacingNeighborIndex)
	{
		public IReadOnlyList<HexTile> Outputs { get; init; } = Outputs;
		public IReadOnlyList<HexTile> Inputs { get; init; } = Inputs;

		public HexTile PrimaryOutput => Outputs.Count > 0 ? Outputs[0] : null;
		public HexTile PrimaryInput => Inputs.Count > 0 ? Inputs[0] : null;
	}
}
