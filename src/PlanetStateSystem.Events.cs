using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
	public partial class PlanetStateSystem
	{
		/// <summary>
		/// Applies a replicated change of one tile's state to its bucket and notifies the neighbours.
		/// Only element writes are applied; the list is filled and cleared before this is attached.
		/// </summary>
		private void OnTileStatesChanged(NetworkListEvent<TileState> e)
		{
			if (e.Type == NetworkListEvent<TileState>.EventType.Value && tileBuckets.ContainsKey(e.Index))
				ApplyTileStateChange(e.Index, e.Value, initialBuild: false);
		}
	}
}
