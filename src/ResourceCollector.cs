/*
 * Collector with no input tiles whose single fixed recipe is built on placement from the first
 * resource feature on its origin tile. Without that recipe it reports an invalid tile and picks no
 * recipe.
 */
using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public abstract class ResourceCollector : ProductionStructure
	{
		public override int InputTileCount => 0;

		private Recipe? resourceRecipe;

		protected override bool IsOnValidTile()
		{
			return resourceRecipe != null;
		}

		protected override Recipe? DetermineNextRecipe()
		{
			return resourceRecipe;
		}

		protected override void OnPlaced(IOPlacementContext ctx)
		{
			base.OnPlaced(ctx);

			var features = new List<ResourceFeature>();
			if (OriginTile.GetContentsOfType(features) == 0)
			{
				Debug.LogWarning($"Placed {name} on tile with no resource features. It will not be able to collect anything.");
				return;
			}

			var feature = features.First();

			var resource = (feature.ResourceItem.Value, feature.Richness);

			// The recipe yields one unit per cycle with a base time equal to the feature's
			// richness; for example, richness 2 gives 2 s before the multiplier.
			Recipe recipe = new Recipe()
			{
				inputItems = new ItemStack[0],
				outputItem = new ItemStack(resource.Value.ItemID, 1),
				baseProductionTime = 1.0f * resource.Richness,
			};

			resourceRecipe = recipe;
		}
	}
}
