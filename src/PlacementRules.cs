/*
 * Placement settings asset whose CanPlace and CanCoexist accept everything unless overridden. It
 * also offers biome and required-content checks, each of which passes when its list is null or
 * empty.
 */
using System;
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	[Obsolete("This class has been replaced with 'PlacementProfile'")]
	public class PlacementRules : ScriptableObject
	{
		[Header("Rules")]
		[SerializeField]
		private BiomeDefinition[] allowedBiomes;

		[SerializeField]
		private PlacementRules[] blockedRules;

		[SerializeField]
		private bool blocksTile = true;

		[SerializeField]
		private bool blocksSameType = true;

		[Header("Tile Requirements")]
		[SerializeField, InfoBox("At least one of these contexts must exist on the tile to return true")]
		private TileContentDefinition[] requiredContents;

		/// <summary>
		/// Subclasses add their checks on top of this always-true base.
		/// </summary>
		public virtual bool CanPlace(PlacementContext ctx) => true;

		public virtual bool CanCoexist(ITileContent self, ITileContent other) => true;

		public bool IsBiomeAllowed(BiomeDefinition biome)
		{
			if (allowedBiomes == null || allowedBiomes.Length == 0)
				return true;

			return allowedBiomes.Contains(biome);
		}

		public bool HasRequiredContent(HexTile tile)
		{
			if (requiredContents == null || requiredContents.Length == 0)
				return true;

			// A tile qualifies when any of its network contents has the same ID as any required
			// definition's value.
			return requiredContents.Any(contentDef => tile.NetworkContents.Any(c => c.ID == contentDef.Value.ID));
		}
	}
}
