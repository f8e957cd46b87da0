/*
 * Rejects placement on a destroyed tile. If allowed biomes are configured, it also requires the
 * tile's biome to be one of them. A null or empty list accepts every biome.
 */
using System.Linq;
using UnityEngine;
using ZenleVia.PlanetFactory.HexSphere;

namespace ZenleVia.PlanetFactory
{
	[CreateAssetMenu(menuName = "Placement/Rules/Biome")]
	public class BiomeRule : PlacementRule
	{
		[SerializeField]
		private BiomeDefinition[] allowedBiomes;

		public override (bool Valid, string Reason) Validate(PlacementContext ctx)
		{
			if (ctx.Tile.IsDestroyed)
				return (false, "Tile is destroyed");

			if (allowedBiomes == null || allowedBiomes.Length == 0)
				return (true, "");

			if (!allowedBiomes.Contains(ctx.Tile.Data.Biome))
				return (false, "Biome not allowed");

			return (true, "");
		}
	}
}
