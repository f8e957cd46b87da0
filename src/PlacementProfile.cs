/*
 * Runs its rules in list order and returns the first failure with its reason, so order decides
 * which reason is shown. GetRule returns the first rule of the requested type, or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	[CreateAssetMenu(menuName = "Placement/Profile")]
	public class PlacementProfile : ScriptableObject
	{
		[HideInInspector, SerializeField]
		private List<PlacementRule> rules = new();

		public (bool Valid, string Reason) CanPlace(PlacementContext ctx)
		{
			foreach (var rule in rules)
			{
				var result = rule.Validate(ctx);
				if (!result.Valid)
					return result;
			}
			return (true, "");
		}

		public T GetRule<T>() where T : PlacementRule
		{
			for (int i = 0; i < rules.Count; i++)
				if (rules[i] is T r)
					return r;
			return null;
		}
	}
}
