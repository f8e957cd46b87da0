/*
 * Checks each occupant of the target tile and returns the first conflict found: both sides block
 * the tile, the occupant has the incoming profile, or the occupant's profile is in this rule's
 * blocked list.
 */
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	[CreateAssetMenu(menuName = "Placement/Rules/Coexistence")]
	public class CoexistenceRule : PlacementRule
	{
		[SerializeField]
		private bool blocksTile = true;
		public bool BlocksTile => blocksTile;

		[SerializeField]
		private bool blocksSameType = true;

		[SerializeField]
		private PlacementProfile[] blockedRules;

		public override (bool Valid, string Reason) Validate(PlacementContext ctx)
		{
			foreach (ITileContent occupant in ctx.Tile.AllContents)
			{
				// Occupants without a profile cannot conflict.
				if (occupant == null || occupant.PlacementProfile == null)
					continue;

				PlacementProfile occupantProfile = occupant.PlacementProfile;
				CoexistenceRule occupantCoexRule = occupantProfile.GetRule<CoexistenceRule>();
				RequiredContentRule reqRule = ctx.PlacementProfile.GetRule<RequiredContentRule>();

				bool contentMeetsRequirements = false;

				if (reqRule != null && ctx.Footprint != null)
				{
					// If the incoming profile has a required-content rule that any footprint tile
					// satisfies, the mutual tile-blocking check below is skipped for this
					// occupant.
					contentMeetsRequirements = ctx.Footprint.Any(tile => reqRule.Check(tile));
				}

				bool incomingBlocks = blocksTile;
				// A missing coexistence rule on the occupant's profile counts as not blocking.
				bool occupantBlocks = occupantCoexRule != null && occupantCoexRule.BlocksTile;

				if ((!contentMeetsRequirements && incomingBlocks) && occupantBlocks)
					return (false, "Tile is blocked by another structure");

				if (blocksSameType && occupantProfile == ctx.PlacementProfile)
					return (false, "Structure of same type already exists");

				if (blockedRules != null && blockedRules.Length > 0)
				{
					foreach (var blockedRule in blockedRules)
					{
						if (occupantProfile == blockedRule)
							return (false, $"Rule blocked by {occupantProfile.name}");
					}
				}
			}

			return (true, "");
		}
	}
}
