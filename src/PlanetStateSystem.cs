/*
 * Tracks what sits on each tile of a runtime planet: a replicated list holds one state per tile,
 * and each state's object references are turned into a local bucket of content per tile. The
 * server writes references through AddContent and RemoveContent, and every instance rebuilds
 * buckets from the list, diffing old against new contents so registration, type counts and
 * structure-ID indexes stay in step. Local, unreplicated content is attached straight to a bucket.
 * Per-client shroud sets on the server decide, through NetworkHide and NetworkShow, which clients
 * can see each networked content object. Buckets must exist before any lookup by tile index, so
 * NetworkInitializeComponent has to run first.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;

using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	/// <summary>
	/// Handles a runtime planet instance's tile state and content management.
	/// </summary>
	public partial class PlanetStateSystem : RuntimePlanetComponentBase
	{
		public IReadOnlyCollection<ITileContent> AllContents => allContents;

		/// <summary>
		/// One entry per tile, where the position in the list is the tile index; only server-side
		/// calls change it, and other instances receive the changes by replication.
		/// </summary>
		private readonly NetworkList<TileState> netTileStates;

		private readonly Dictionary<int, TileContentBucket> tileBuckets = new();

		/// <summary>
		/// Server-side only, keyed by client ID; a client gets an entry the first time SetShrouded
		/// is called for it.
		/// </summary>
		private readonly Dictionary<ulong, HashSet<int>> shroudedTilesPerClient = new();
		private readonly HashSet<int> localShroudedTiles = new();

		/// <summary>
		/// Guards registration, so each content object is counted once however often it is
		/// registered.
		/// </summary>
		private readonly HashSet<ITileContent> allContents = new();
		/// <summary>
		/// Keyed by exact runtime type, so a subclass is counted under its own type and not its
		/// base.
		/// </summary>
		private readonly Dictionary<Type, int> typeCounts = new();
		private readonly Dictionary<TileContentID, HashSet<INetworkedTileContent>> byStructureID = new();

		public PlanetStateSystem(NetworkList<TileState> tileStates)
		{
			netTileStates = tileStates;
		}


		/// <summary>
		/// The server fills the list before the buckets are built so there is one bucket per tile;
		/// the change handler is attached last so the setup writes are not handled as changes.
		/// </summary>
		public override void NetworkInitializeComponent()
		{
			base.NetworkInitializeComponent();

			if (IsServer)
				InitializeTileStates();

			InitializeBuckets();


			netTileStates.OnListChanged += OnTileStatesChanged;
		}

		private void InitializeTileStates()
		{
			// Cleared first so initialising again does not append a second set of tiles.
			netTileStates.Clear();

			// Build initial state for all tiles
			int tileCount = Planet.HexSphere.Tiles.Count();
			for (int i = 0; i < tileCount; i++)
				netTileStates.Add(new TileState());  // Initially a neutral state
		}

		private void InitializeBuckets()
		{
			// Initialize buckets for all tiles and build initial contents
			tileBuckets.Clear();
			// The bucket count follows the list, not the tile count, so on a client it matches
			// whatever state has replicated.
			for (int i = 0; i < netTileStates.Count; i++)
			{
				var bucket = new TileContentBucket();
				tileBuckets[i] = bucket;
				Planet.HexSphere.GetTile(i).InitializeState(bucket);
				// Passing initialBuild as true skips neighbour notifications while the buckets are
				// still being created.
				ApplyTileStateChange(i, netTileStates[i], initialBuild: true);
			}
		}

		private void ApplyTileStateChange(
		    int tileIndex,
		    TileState newState,
		    bool initialBuild)
		{
		    var bucket = tileBuckets[tileIndex];

		    // Resolve networked objects first
		    var resolvedContents = ResolveStateContents(newState);

		    // Find removed contents
		    var oldContents = bucket.NetworkedContents.ToList();
		    // The set difference uses object equality: with old {A, B} and new {B, C}, A is
		    // unregistered, C is registered and B is left alone.
		    foreach (var removed in oldContents.Except(resolvedContents))
		        UnregisterContentInternal(removed);

		    // Find added contents
		    foreach (var added in resolvedContents.Except(oldContents))
		        RegisterContentInternal(added);

		    // Finally update bucket
		    bucket.NetworkedContents.Clear();
		    // The bucket then holds exactly the resolved contents, in the order of the state's
		    // references.
		    bucket.NetworkedContents.AddRange(resolvedContents);

		    if (!initialBuild)
		        NotifyNeighbors(tileIndex);
		}

		private List<INetworkedTileContent> ResolveStateContents(TileState state)
		{
		    var result = new List<INetworkedTileContent>();

		    // A reference that does not resolve to a spawned object carrying the content component
		    // is skipped, so the bucket can hold fewer items than the state has references.
		    for (int i = 0; i < state.ContentRefs.Length; i++)
		    {
		        if (state.ContentRefs[i].TryGet(out NetworkObject netObj)
		            && netObj.TryGetComponent(out INetworkedTileContent content))
		        {
		            result.Add(content);
		        }
		    }

		    return result;
		}

		public (bool Success, string Error) AddContent(
			IEnumerable<HexTile> footprint,
			INetworkedTileContent content)
		{
			// Tile Data.ID is used as the index into the state list.
			return AddContent(footprint.Select(t => t.Data.ID), content);
		}


		public (bool Success, string Error) AddContent(IEnumerable<int> footprint, INetworkedTileContent content)
		{
			if (!IsServer)
				return (false, "Only server may place content.");

			if (content is not NetworkBehaviour netContentBehaviour)
				return (false, "Content must be NetworkBehaviour.");

			// Each index is checked only when its turn comes, so tiles written before an invalid
			// index keep their new reference when the error returns.
			foreach (int index in footprint)
			{
				if (index < 0 || index >= netTileStates.Count)
					return (false, $"Footprint contains invalid tile index {index}.");

				DLogger.LogDev($"Adding content to tile {index}", Planet);

				// The state is copied out, changed and written back through the indexer, which is
				// what makes the list record and replicate the change.
				TileState state = netTileStates[index];

				// Nothing checks for an existing reference, so adding the same content twice to a
				// tile stores it twice.
				state.ContentRefs.Add(netContentBehaviour.NetworkObject);
				netTileStates[index] = state;
			}

			// Visibility is decided from the content's own Footprint, not from the footprint
			// passed in.
			ApplyShroud(content);

			return (true, string.Empty);
		}
		
		private void ApplyShroud(INetworkedTileContent content)
		{
			if (content is not NetworkBehaviour behaviour)
				return;

			var networkObject = behaviour.NetworkObject;

			var tiles = content.Footprint.Select(t => t.Data.ID);

			// Only clients that have a shroud entry are shown or hidden; any other client keeps
			// the object's default visibility.
			foreach (var kvp in shroudedTilesPerClient)
			{
				ulong clientId = kvp.Key;
				var shroudedTiles = kvp.Value;

				// Hidden from a client while any tile of the footprint is shrouded for it, with one
				// show or hide call per client.
				if (tiles.Any(shroudedTiles.Contains))
				{
					networkObject.NetworkHide(clientId);
				}
				else
				{
					networkObject.NetworkShow(clientId);
				}
			}
		}
		

		public (bool Success, string Error) RemoveContent(IEnumerable<HexTile> footprint, INetworkedTileContent content)
		{
			return RemoveContent(footprint.Select(t => t.Data.ID), content);
		}

		public (bool Success, string Error) RemoveContent(IEnumerable<int> footprint, INetworkedTileContent content)
		{
			if (!IsServer)
				return (false, "Only server may remove content.");

			foreach (int index in footprint)
			{
				if (index < 0 || index >= netTileStates.Count)
					return (false, $"Footprint contains invalid tile index {index}.");

				TileState state = netTileStates[index];

				// Only the first matching reference is removed, so a duplicated reference needs
				// one call per copy.
				int removeIndex = -1;
				for (int j = 0; j < state.ContentRefs.Length; j++)
				{
					if (state.ContentRefs[j].TryGet(out var referencedObject) &&
						referencedObject == ((NetworkBehaviour)content).NetworkObject)
					{
						removeIndex = j;
						break;
					}
				}

				// As in AddContent, tiles handled before the failing one have already been
				// changed.
				if (removeIndex == -1)
					return (false, "Content not found on tile.");

				state.ContentRefs.RemoveAt(removeIndex);
				netTileStates[index] = state;
			}

			return (true, string.Empty);
		}


		/// <summary>
		/// Local content is registered at once and never touches the replicated state, so no
		/// neighbour notification is sent.
		/// </summary>
		public void AttachLocalContent(int tileIndex, ITileContent content)
		{
			var bucket = tileBuckets[tileIndex];
			bucket.LocalContents.Add(content);
			RegisterContentInternal(content);
		}

		public void RemoveLocalContent(int tileIndex, ITileContent content)
		{
			var bucket = tileBuckets[tileIndex];
			// Unregistering, and so OnRemove, happens only if the content was actually in this
			// tile's bucket.
			if (bucket.LocalContents.Remove(content))
				UnregisterContentInternal(content);
		}

		public TileState GetTileState(int tileIndex)
		{
			// An out-of-range index gets a logged warning and a default state rather than an
			// exception.
			if (tileIndex < 0 || tileIndex >= netTileStates.Count)
			{
				DLogger.LogDevWarning($"Attempted to get tile state for invalid index {tileIndex}. Returning default state.", Planet);
				return new TileState();
			}
			return netTileStates[tileIndex];
		}

		public (bool success, string error) SetDestroyed(int tileIndex, bool isDestroyed)
		{
			if (!IsServer)
				return (false, "Only server may modify tile state.");

			var state = netTileStates[tileIndex];
			state.IsDestroyed = isDestroyed;
			netTileStates[tileIndex] = state;

			return (true, string.Empty);
		}

		/// <summary>
		/// Changes only the server's per-client set and the visibility of content already on the
		/// tile; the replicated tile state is not touched.
		/// </summary>
		public (bool success, string error) SetShrouded(ulong clientId, int tileIndex, bool isShrouded)
		{
			if (!IsServer)
				return (false, "Only server may modify tile state.");

			// Update tracking
			if (!shroudedTilesPerClient.TryGetValue(clientId, out var set))
			{
				set = new HashSet<int>();
				shroudedTilesPerClient[clientId] = set;
			}

			if (isShrouded)
				set.Add(tileIndex);
			else
				set.Remove(tileIndex);

			// Update ALL contents on this tile
			var contents = GetNetworkedContentsOnTile(tileIndex);

			foreach (var content in contents)
			{
				var netObj = ((NetworkBehaviour)content).NetworkObject;

				// Content reaching onto another shrouded tile stays hidden.
				if (isShrouded || content.Footprint.Any(t => set.Contains(t.Data.ID)))
					netObj.NetworkHide(clientId);
				else
					netObj.NetworkShow(clientId);
			}

			return (true, string.Empty);
		}


		private void RegisterContentInternal(ITileContent content)
		{
			// Registering content that is already present is a no-op, which keeps typeCounts from
			// counting it twice.
			if (!allContents.Add(content))
				return; // already registered

			var type = content.GetType();
			// Because of the exact-type key, GetContentCount<T> counts only objects whose type is
			// exactly T, while GetContentsOfType<T> also returns subclasses.
			typeCounts[type] = typeCounts.TryGetValue(type, out int count) ? count + 1 : 1;

			if (content is INetworkedTileContent networked)
			{
				if (!byStructureID.TryGetValue(networked.ID, out var set))
					byStructureID[networked.ID] = set = new HashSet<INetworkedTileContent>();

				set.Add(networked);
			}
		}

		private void UnregisterContentInternal(ITileContent content)
		{
			if (!allContents.Remove(content))
				return; // not registered

			var type = content.GetType();
			if (typeCounts.TryGetValue(type, out int count))
			{
				count--;
				// The key is dropped at zero, so GetContentCount falls back to 0 instead of
				// reading a stored zero.
				if (count <= 0) typeCounts.Remove(type);
				else typeCounts[type] = count;
			}

			if (content is INetworkedTileContent networked &&
				byStructureID.TryGetValue(networked.ID, out var set))
			{
				set.Remove(networked);
				if (set.Count == 0)
					byStructureID.Remove(networked.ID);
			}

			// Called only for content that was registered, so each registered object gets OnRemove
			// once per removal.
			content.OnRemove();
		}

		public IEnumerable<INetworkedTileContent> GetNetworkedContentsOnTile(int tileIndex)
		{
			var bucket = tileBuckets[tileIndex];
			// Returns the bucket's live list, which the next state change for that tile clears and
			// refills.
			return bucket.NetworkedContents;
		}

		public IEnumerable<ITileContent> GetContentsOnTile(int tileIndex)
		{
			var bucket = tileBuckets[tileIndex];
			return bucket.AllContents;
		}

		public IEnumerable<T> GetContentsOfType<T>() where T : ITileContent
		{
			return allContents.OfType<T>();
		}

		public int GetContentCount<T>() where T : ITileContent =>
			typeCounts.TryGetValue(typeof(T), out int count) ? count : 0;


		public IEnumerable<INetworkedTileContent> GetByStructureId(TileContentID id)
		{
			return byStructureID.TryGetValue(id, out var set)
				? set
				: Enumerable.Empty<INetworkedTileContent>();
		}


		/// <summary>
		/// Neighbours are notified first and the changed tile last.
		/// </summary>
		private void NotifyNeighbors(int tileIndex)
		{
			// Notify neighbors of this tile that a change occurred
			foreach (var neighbor in Planet.HexSphere.GetTile(tileIndex).Neighbors)
				NotifyTile(neighbor.Data.ID);

			// Also notify the tile that changed
			NotifyTile(tileIndex);
		}

		private void NotifyTile(int tileIndex)
		{
			// Notify all content on a tile that its neighbors have changed
			foreach (var content in tileBuckets[tileIndex].AllContents)
			{
				var tile = Planet.HexSphere.GetTile(tileIndex);
				content.OnNeighborTileChanged(tile);
			}
		}


		public override void CleanupComponent()
		{
			// After this, every lookup by tile index fails until the buckets are built again.
			tileBuckets.Clear();

			netTileStates.OnListChanged -= this.OnTileStatesChanged;
		}
	}

	public class TileContentBucket
	{
		public List<INetworkedTileContent> NetworkedContents { get; } = new();
		public List<ITileContent> LocalContents { get; } = new();

		/// <summary>
		/// Networked contents come first, then local ones.
		/// </summary>
		public IEnumerable<ITileContent> AllContents => NetworkedContents.Concat<ITileContent>(LocalContents);
		public bool IsEmpty => NetworkedContents.Count == 0 && LocalContents.Count == 0;
	}
}
