/*
 * A factory needing one input tile, so recipes are looked up only once an input buffer holds an
 * item. Production is unchanged from the base.
 */
using Unity.Collections;
using Unity.Netcode;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class ProcessingFactory : Factory
	{
		public override int InputTileCount => 1;

		protected override void Produce()
		{
			base.Produce();
		}
	}
}
