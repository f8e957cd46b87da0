/*
 * Tracks health for each tile of a planet's hex sphere in a networked list that the server writes
 * and every peer reads. On the server, Setup fills the list from each tile's biome and builds an
 * id-to-index lookup. On any peer, Setup then copies the destroyed flags onto the tiles, counts
 * the standing tiles and subscribes to list changes. ApplyDamageToTile and DestroyTile act only on
 * the server; they lower health or mark tiles destroyed and clear their contents. Change callbacks
 * raise the damage and destroy events, lower the count and refresh visuals.
 */
using System.Collections.Generic;
using System.Linq;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.Util;
using ZenleVia.Util.UniTerminal;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public struct TileStatusInfo : INetworkSerializable, System.IEquatable<TileStatusInfo>
	{
		public int TileId;
		public int PreviousHealth;
		public int CurrentHealth;
		public int DefaultHealth;
		public bool IsDestroyed;
		public bool IsDamageable;

		public readonly bool Equals(TileStatusInfo other)
		{
			return TileId == other.TileId &&
			       CurrentHealth == other.CurrentHealth &&
			       PreviousHealth == other.PreviousHealth &&
			       DefaultHealth == other.DefaultHealth &&
			       IsDestroyed == other.IsDestroyed;
		}

		/// <summary>
		/// One method both reads and writes, so the field order stays the same on both sides.
		/// </summary>
		public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
		{
			serializer.SerializeValue(ref TileId);
			serializer.SerializeValue(ref PreviousHealth);
			serializer.SerializeValue(ref CurrentHealth);
			serializer.SerializeValue(ref DefaultHealth);
			serializer.SerializeValue(ref IsDestroyed);
			serializer.SerializeValue(ref IsDamageable);
		}
	}

	[RequireComponent(typeof(HexSphere.HexSphere))]
	public class PlanetDamageManager : NetworkBehaviour, IPlanetComponent
	{
		public delegate void TileDamageEventDelegate(int tileId, NetworkPlanet planet, int oldHealth, int newHealth);

		public event TileDamageEventDelegate OnTileDamaged;
		public event System.Action<int, NetworkPlanet> OnTileDestroyed;

		/// <summary>
		/// Filled only on the server in Setup, so FindTileIndex returns -1 on clients.
		/// </summary>
		private readonly Dictionary<int, int> tileIndexLookup = new Dictionary<int, int>();
		private readonly NetworkList<TileStatusInfo> tileInfo = new NetworkList<TileStatusInfo>();

		private NetworkPlanet planet;
		private HexSphere.HexSphere hexSphere;

		/// <summary>
		/// -1 until Setup counts the tiles.
		/// </summary>
		private int remainingTiles = -1;

		public int RemainingTiles => remainingTiles;

		public int TotalTiles => tileInfo.Count;

		/// <summary>
		/// 80 standing tiles out of 100 gives 0.8; an empty list reports 1.
		/// </summary>
		public float RemainingTileFraction => tileInfo.Count > 0 ? (float)remainingTiles / tileInfo.Count : 1f;

		public void InitializeComponent(NetworkPlanet planet)
		{
			this.planet = planet;
			this.hexSphere = planet.HexSphere;
		}

		public void GenerateComponent(System.Random rng, bool isServer)
		{
			Setup();
		}

		private void Setup()
		{
			if (IsServer)
			{
				tileInfo.Clear();
				for (int i = 0; i < hexSphere.TilesLookup.Count; i++)
				{
					HexTile tile = hexSphere.TilesLookup[i];
					int defaultHealth = tile.Data.Biome.TileDefaultHealth;
					bool damageable = tile.Data.Biome.IsDamageable;
					tileInfo.Add(new TileStatusInfo
					{
						TileId = tile.Data.ID,
						PreviousHealth = defaultHealth,
						CurrentHealth = defaultHealth,
						DefaultHealth = defaultHealth,
						IsDestroyed = false,
						IsDamageable = damageable
					});

					tileIndexLookup[tile.Data.ID] = i;
				}
			}

			foreach (TileStatusInfo info in tileInfo)
			{
				// Linear search per entry; entries whose ID matches no tile are skipped.
				HexTile tile = hexSphere.Tiles.FirstOrDefault(t => t.Data.ID == info.TileId);
				if (tile != null)
				{
					bool wantDestroyed = info.IsDestroyed;
					// Only tiles whose flag differs are changed and redrawn.
					if (tile.IsDestroyed != wantDestroyed)
					{
						tile.IsDestroyed = wantDestroyed;
						hexSphere.RefreshTileVisuals(tile);
					}
				}
			}

			int remaining = 0;
			foreach (TileStatusInfo info in tileInfo)
			{
				if (!info.IsDestroyed)
				{
					remaining++;
				}
			}

			remainingTiles = remaining;
			// Subscribed after the initial fill and sync, so those first values raise no events.
			tileInfo.OnListChanged += OnTileInfoChanged;
		}

		public override void OnNetworkDespawn()
		{
			tileInfo.OnListChanged -= OnTileInfoChanged;
		}

		private void OnTileInfoChanged(NetworkListEvent<TileStatusInfo> change)
		{
			TileStatusInfo info = change.Value;

			// The destroy write sets IsDestroyed, so it takes the destroy path below instead of
			// raising a damage event.
			if (info.PreviousHealth != info.CurrentHealth && !info.IsDestroyed)
			{
				// Tile was damaged (but not destroyed)
				OnTileDamaged?.Invoke(info.TileId, planet, info.PreviousHealth, info.CurrentHealth);
			}

			HexTile tile = hexSphere.GetTile(info.TileId);
			if (tile != null)
			{
				// Acts only when the flag differs from the tile's, so a repeated change event
				// neither double-counts nor removes contents twice.
				if (info.IsDestroyed != tile.IsDestroyed)
				{
					tile.IsDestroyed = info.IsDestroyed;
					OnTileDestroyed?.Invoke(info.TileId, planet);
					remainingTiles--;
					RemoveTileContents(tile);
					hexSphere.RefreshTileVisuals(tile);
				}
			}
		}

		public void DestroyTile(int tileId)
		{
			if (!IsServer)
			{
				DLogger.LogWarning($"DestroyTile called on client for tileId {tileId}. This should only be called on the server.");
				return;
			}

			if (!hexSphere.TryGetTile(tileId, out HexTile tile))
			{
				return;
			}

			if (tile.IsDestroyed)
			{
				return;
			}

			DestroyTileInternal(tileId);
		}

		public void ApplyDamageToTile(AttackArguments args)
		{
			if (!IsServer)
			{
				DLogger.LogDevWarning($"ApplyDamageToTile called on client for tileId {args.TargetTileId}. This should only be called on the server.");
				return;
			}

			// With health 30 and damage 45, newHealth is clamped to 0, leaving PreviousHealth 30
			// and CurrentHealth 0, and the tile is destroyed next.
			int idx = FindTileIndex(args.TargetTileId);
			if (idx == -1)
			{
				DLogger.LogWarning($"Tile ID {args.TargetTileId} not found in tile index lookup. Cannot apply damage.");
				return;
			}

			TileStatusInfo info = tileInfo[idx];

			// Skip if not damageable or already destroyed
			if (!info.IsDamageable || info.IsDestroyed)
			{
				return;
			}

			// Update health in network list (clamp at 0)
			int newHealth = Mathf.Max(0, info.CurrentHealth - args.DamageAmount);
			info.PreviousHealth = info.CurrentHealth;
			info.CurrentHealth = newHealth;
			// The struct is a copy, so it must be written back into the list to change it and to
			// sync.
			tileInfo[FindTileIndex(args.TargetTileId)] = info;

			// Check for destruction
			if (newHealth <= 0)
			{
				// Here the entry already has CurrentHealth 0, so the destroy write makes
				// PreviousHealth 0 as well.
				DestroyTileInternal(args.TargetTileId);
			}
		}

		private void DestroyTileInternal(int tileId)
		{
			if (!hexSphere.TryGetTile(tileId, out HexTile tile))
			{
				return;
			}

			// Both the tile's flag and the list entry are checked before anything changes.
			if (tile.IsDestroyed)
			{
				return;
			}

			int idx = FindTileIndex(tileId);
			if (idx == -1)
			{
				return;
			}

			TileStatusInfo info = tileInfo[idx];
			if (info.IsDestroyed)
			{
				return;
			}

			RemoveTileContents(tile);

			info.PreviousHealth = info.CurrentHealth;
			info.CurrentHealth = 0;
			info.IsDestroyed = true;
			tileInfo[idx] = info;
			tile.IsDestroyed = true;

			hexSphere.RefreshTileVisuals(tile);
		}

		private void RemoveTileContents(HexTile tile)
		{
			// Copied to an array first because RemoveContent changes the collection being looped
			// over.
			foreach (ITileContent content in tile.AllContents.ToArray())
			{
				// if we're the server and its a networkobject, we can despawn it
				if (content is NetworkBehaviour networkContent && IsServer && networkContent.NetworkObject != null && networkContent.NetworkObject.IsSpawned)
				{
					networkContent.NetworkObject.Despawn();
				}

				tile.RemoveContent(content);
			}
		}

		private int FindTileIndex(int tileId)
		{
			if (tileIndexLookup != null && tileIndexLookup.TryGetValue(tileId, out int idx))
			{
				return idx;
			}

			return -1;
		}

		#region terminal commands

		[ConsoleCommand("destroy_tile", "Destroys a specific tile on a player's planet. Usage: destroy_tile <playerName> <tileId>",
			AutoCompleteProvider = nameof(AutoComplete_DestroyTileCommand))]
		private static void DestroyTileCommand(CommandResponseDelegate response, string playerName, int tileId = -1)
		{
			PlayerInfo? pi = PlayerManager.Instance.GetPlayerInfoByName(playerName);
			if (pi == null)
			{
				response("Player '" + playerName + "' not found.", true);
				return;
			}

			NetworkPlanet playerPlanet = PlayerManager.Instance.GetPlayerPlanet(pi.Value.ClientId);
			if (playerPlanet == null)
			{
				response?.Invoke("Player '" + playerName + "' does not have a planet.", true);
				return;
			}

			PlanetDamageManager damageController = playerPlanet.GetComponent<PlanetDamageManager>();
			if (damageController == null)
			{
				response?.Invoke("PlanetDamageController not found on player '" + playerName + "' planet.", true);
				return;
			}

			// A missing (-1) or out-of-range tileId picks a random index from 0 to Count - 1.
			if (tileId < 0 || tileId > damageController.hexSphere.TilesLookup.Count - 1)
			{
				tileId = Random.Range(0, damageController.hexSphere.TilesLookup.Count);
			}

			damageController.DestroyTile(tileId);
			response?.Invoke($"Tile {tileId} destroyed on player '{playerName}' planet.", true);
		}

		private static IEnumerable<string> AutoComplete_DestroyTileCommand(int argIndex)
		{
			// Only the first argument, the player name, gets completions.
			if (argIndex != 0)
			{
				return System.Array.Empty<string>();
			}

			// Autocomplete connected player client usernames
			return PlayerManager.Instance.GetAllPlayerInfo()
			                    .Select(p => p.Username.ToString());
		}

		#endregion
	}
}
