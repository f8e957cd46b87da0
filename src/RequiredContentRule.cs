/*
 * Passes when no content is required, or when the tile holds network content whose ID matches any
 * required definition's value. Validate checks only the origin tile, while the coexistence rule
 * also calls Check on footprint tiles.
 */
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	[CreateAssetMenu(menuName = "Placement/Rules/Required Content")]
	public class RequiredContentRule : PlacementRule
	{
		[SerializeField, InfoBox("At least one of these contexts must exist on the tile to return true")]
		private TileContentDefinition[] requiredContents;

		public override (bool Valid, string Reason) Validate(PlacementContext ctx)
		{
			if (Check(ctx.Tile))
				return (true, "");

			return (false, "Required content missing on tile");
		}

		public bool Check(HexTile tile)
		{
			if (requiredContents == null || requiredContents.Length == 0)
				return true;

			return requiredContents.Any(contentDef => tile.NetworkContents.Any(c => c.ID == contentDef.Value.ID));
		}
	}
}
