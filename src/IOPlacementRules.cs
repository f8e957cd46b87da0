/*
 * Adds input and output checks to the base placement test for IO structures. A structure with
 * outputs needs a primary output tile, and one with inputs needs at least its stated count of
 * non-null input tiles.
 */
using System;
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	[Obsolete]
	[CreateAssetMenu(fileName = "FactoryPlacementRules", menuName = "PlanetFactory/FactoryPlacementRules", order = 2)]
	public class IOPlacementRules : PlacementRules
	{
		public override bool CanPlace(PlacementContext ctx)
		{
			if (ctx == null) return false;
			if (!base.CanPlace(ctx)) return false;

			// Other contexts or contents pass on the base result alone.
			if (ctx is IOPlacementContext ioCtx && ioCtx.Content is IOStructure factory)
			{
				if (factory.OutputTileCount > 0 && ioCtx.PrimaryOutput == null) return false;
				if (factory.InputTileCount > 0)
				{
					if (ioCtx.Inputs == null || ioCtx.Inputs.Any(t => t == null)) return false;
					if (ioCtx.Inputs.Count < factory.InputTileCount) return false;
				}
			}
			return true;
		}
	}
}
