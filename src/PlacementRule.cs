/*
 * Base for one placement check, returning validity and a reason for failure.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public abstract class PlacementRule : ScriptableObject
	{
		public abstract (bool Valid, string Reason) Validate(PlacementContext ctx);
	}
}
