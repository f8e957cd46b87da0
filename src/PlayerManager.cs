/*
 * Keeps the roster of connected players and the player and planet objects that belong to each of
 * them. On the server, each new connection reads its approved join data, creates a planet and a
 * player owned by that client, spawns both and adds a PlayerInfo to a replicated list; a
 * disconnect despawns both and removes the entry. On every instance, each change to that list
 * rebuilds a lookup from client ID to the resolved objects, raises OnPlayerLookupRebuilt and
 * releases any queued local-player-ready callbacks once the local player resolves. UserCredentials
 * stores the username and user ID in PlayerPrefs.
 */
using ZenleVia.Logging;
using ZenleVia.Util;
using ZenleVia.Util.Networking;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using TMPro;

using Unity.Netcode;
using Unity.Collections;

using UnityEngine;
using UnityEngine.Events;

namespace ZenleVia.PlanetFactory
{
	/// <summary>
	/// Manages connected player info + the currently local player for this instance.
	/// </summary>
	[RequireComponent(typeof(AdminManager))]
	public class PlayerManager : NetworkBehaviour
	{
		/// <summary>
		/// Set in Awake; a second instance logs an error and destroys its own GameObject.
		/// </summary>
		public static PlayerManager Instance { get; private set; }

		protected static DLogCategory LogCategory = new("PlayerManager", Color.green);

		[SerializeField] private NetworkPlayer playerPrefab;

		/// <summary>
		/// Only the server writes this list; every instance reads it by replication.
		/// </summary>
		private readonly NetworkList<PlayerInfo> connectedClients = new();
		/// <summary>
		/// Derived from connectedClients; a client appears only once both of its object references
		/// resolve on this instance.
		/// </summary>
		private readonly Dictionary<ulong, (NetworkPlayer player, NetworkPlanet planet)> playerLookup = new();
		private PlanetManager planetManager;


		/// <summary>
		/// A new read-only wrapper over the live dictionary is returned on each access.
		/// </summary>
		public ReadOnlyDictionary<ulong, (NetworkPlayer player, NetworkPlanet planet)> PlayerLookup =>
			new(playerLookup);

		public event Action OnPlayerLookupRebuilt;

		public IReadOnlyList<ulong> ConnectedClientIDs => NetworkManager.ConnectedClientsIds;

		public AdminManager AdminManager { get; private set; }


		#region Instance Management

		private void Awake()
		{
			if (Instance != null)
			{
				DLogger.LogError("Multiple PlayerManager instances detected! This is not supported.", LogCategory);
				Destroy(gameObject);
				return;
			}
			Instance = this;

			planetManager = FindFirstObjectByType<PlanetManager>();
			AdminManager = GetComponent<AdminManager>();

			// Subscribed in Awake so replicated list changes lead to a rebuild on every instance.
			connectedClients.OnListChanged += HandleConnectedClientsUpdated;
		}


		private event Action<NetworkPlayer> _onLocalPlayerReady;
		public event Action<NetworkPlayer> OnLocalPlayerReady
		{
			// A handler added after the local player has resolved runs at once and is not stored;
			// otherwise it waits for BuildPlayerLookup to call it.
			add
			{
				var player = GetLocalPlayer();
				if (player != null)
					value(player);
				else
					_onLocalPlayerReady += value;
			}
			remove => this._onLocalPlayerReady -= value;
		}

		#endregion

		#region Lookup Interface

		/// <summary>
		/// Linear search of the replicated list; returns null when no entry has this ID.
		/// </summary>
		public PlayerInfo? GetPlayerInfo(ulong clientId)
		{
			foreach (var info in connectedClients)
				if (info.ClientId == clientId)
					return info;

			return null;
		}

		public PlayerInfo[] GetAllPlayerInfo()
		{
			PlayerInfo[] result = new PlayerInfo[connectedClients.Count];
			for (int i = 0; i < connectedClients.Count; i++)
				result[i] = connectedClients[i];
			return result;
		}


		public (NetworkPlayer player, NetworkPlanet planet)? GetPlayerObjects(ulong clientId) =>
			playerLookup.TryGetValue(clientId, out var v) ? v : null;

		public NetworkPlayer GetPlayer(ulong clientId) =>
			playerLookup.TryGetValue(clientId, out var v) ? v.player : null;

		public NetworkPlanet GetPlayerPlanet(ulong clientId) =>
			playerLookup.TryGetValue(clientId, out var v) ? v.planet : null;

		public string GetPlayerName(ulong clientId) =>
			GetPlayerInfo(clientId)?.Username.ToString() ?? "Unknown";

		public PlayerInfo? GetPlayerInfoByName(string playerName)
		{
			if (string.IsNullOrEmpty(playerName)) return null;

			foreach (var info in connectedClients)
			{
				// Case-insensitive match, and the first matching entry wins.
				if (info.Username.ToString().Equals(playerName, StringComparison.OrdinalIgnoreCase))
					return info;
			}

			return null;
		}

		public NetworkPlayer GetLocalPlayer() =>
			NetworkManager.Singleton == null
				? null
				: GetPlayer(NetworkManager.Singleton.LocalClientId);

		public NetworkPlanet GetLocalPlayerPlanet() =>
			GetPlayerPlanet(NetworkManager.Singleton.LocalClientId);

		public PlayerInfo? GetLocalPlayerInfo() =>
			GetPlayerInfo(NetworkManager.Singleton.LocalClientId);

		private void HandleConnectedClientsUpdated(NetworkListEvent<PlayerInfo> changeEvent)
		{
			BuildPlayerLookup();
		}

		private void BuildPlayerLookup()
		{
			// Rebuilt in full on each list change, which drops entries for players who have left.
			playerLookup.Clear();
			foreach (var info in connectedClients)
			{
				if (info.PlayerObject.TryGet(out var player) &&
					info.PlanetObject.TryGet(out var planet))
				{
					playerLookup[info.ClientId] = (player.GetComponent<NetworkPlayer>(), planet.GetComponent<NetworkPlanet>());
				}
			}

			OnPlayerLookupRebuilt?.Invoke();

			// Check if local player ready
			if (playerLookup.TryGetValue(NetworkManager.Singleton.LocalClientId, out var pair))
			{
				var player = pair.player;
				if (player != null && player.IsOwner)
				{
					_onLocalPlayerReady?.Invoke(player);
					_onLocalPlayerReady = null;
				}
			}
		}

		#endregion

		#region Spawn / Despawn

		public override void OnNetworkSpawn()
		{
			if (IsServer)
			{
				// Cleared before the connection callbacks are hooked up, so the list starts empty
				// for this session.
				connectedClients.Clear();
				NetworkManager.OnClientConnectedCallback += OnClientConnected;
				NetworkManager.OnClientDisconnectCallback += OnClientDisconnect;
			}

			// Builds from whatever list state is present at spawn, which on a client may already
			// include players who joined earlier.
			BuildPlayerLookup();
		}

		public override void OnNetworkDespawn()
		{
			if (IsServer)
			{
				NetworkManager.OnClientConnectedCallback -= OnClientConnected;
				NetworkManager.OnClientDisconnectCallback -= OnClientDisconnect;
				connectedClients.Clear();
			}
			playerLookup.Clear();
		}

		#endregion

		#region Connection

		private void OnClientConnected(ulong clientId)
		{
			// Without a payload stored for this client during approval, no player or planet is
			// created for it.
			if (!ApprovedConnectionsCache.Approved.TryGetValue(clientId, out JoinPayload joinPayload))
			{
				Debug.LogError("Client joined without approval data!");
				return;
			}

			var (playerObj, planetObj) = CreatePlayer(clientId);

			// Spawned with the client as owner: the player as its player object, the planet
			// through ownership.
			playerObj.SpawnAsPlayerObject(clientId);
			planetObj.SpawnWithOwnership(clientId);

			DLogger.Log($"Spawned Player and Planet for playerID: {clientId}", LogCategory);

			PlayerInfo info = new() {
				ClientId = clientId,
				UserID = joinPayload.UserID,
				Username = joinPayload.Username,
				PlayerObject = new NetworkObjectReference(playerObj),
				PlanetObject = new NetworkObjectReference(planetObj)
			};

			// Adding the entry replicates it, and every instance then rebuilds its lookup.
			connectedClients.Add(info);
			DLogger.Log($"Added player data for playerID: {clientId}, Username: {joinPayload.Username}", LogCategory);

			// The approval entry is removed so it is used only once.
			ApprovedConnectionsCache.Approved.Remove(clientId);
		}

		private void OnClientDisconnect(ulong clientID)
		{
			if (playerLookup.TryGetValue(clientID, out var pair))
			{
				// Only clients whose objects resolved in the lookup have their planet unregistered
				// and their objects despawned.
				planetManager.UnregisterPlanet(pair.planet);

				if (pair.player.IsSpawned)
					pair.player.NetworkObject.Despawn();

				if (pair.planet.IsSpawned)
					pair.planet.NetworkObject.Despawn();

				playerLookup.Remove(clientID);

				DLogger.Log($"Removed tracked player and planet for playerID: {clientID}", LogCategory);
			}

			// Remove from NetworkList
			for (int i = 0; i < connectedClients.Count; i++)
			{
				if (connectedClients[i].ClientId == clientID)
				{
					connectedClients.RemoveAt(i);
					break;
				}
			}
		}

		#endregion

		#region Player Creation

		private (NetworkObject, NetworkObject) CreatePlayer(ulong clientID)
		{
			// The result is a turn about the Y axis only, somewhere between no turn and a random
			// whole-degree yaw from 0 to 359.
			var randomPlanetRotation = Quaternion.Lerp(
				Quaternion.identity,
				Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0),
				UnityEngine.Random.value
			);

			var planet = planetManager.CreatePlayerPlanet();
			planet.transform.rotation = randomPlanetRotation;
			planet.gameObject.name = $"Planet (ID:{clientID})";

			// The player starts at the planet's position with the same rotation as the planet.
			var playerInstance = Instantiate(playerPrefab, planet.transform.position, randomPlanetRotation);
			playerInstance.name = $"Player (ID:{clientID})";


			return (playerInstance.NetworkObject, planet.NetworkObject);
		}
		#endregion
	}

	/// <summary>
	/// Represents all the individual data for the player present from the network's perspective
	/// </summary>
	public struct PlayerInfo : INetworkSerializable, System.IEquatable<PlayerInfo>
	{
		public ulong ClientId;
		public NetworkGuid UserID;
		public FixedString64Bytes Username;
		public NetworkObjectReference PlayerObject;
		public NetworkObjectReference PlanetObject;

		/// <summary>
		/// All fields zeroed, including ClientId 0 and empty references.
		/// </summary>
		public static PlayerInfo INVALID = default;

		public bool Equals(PlayerInfo other)
		{
			// UserID and Username are not compared, so two entries that differ only in name count
			// as equal.
			return ClientId == other.ClientId && PlayerObject.Equals(other.PlayerObject) && PlanetObject.Equals(other.PlanetObject);
		}

		public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
		{
			// Fields are read and written in this same order, so the order must match at both
			// ends.
			serializer.SerializeValue(ref ClientId);
			serializer.SerializeValue(ref UserID);
			serializer.SerializeValue(ref Username);
			serializer.SerializeNetworkSerializable(ref PlayerObject);
			serializer.SerializeNetworkSerializable(ref PlanetObject);
		}
	}


	/// <summary>
	/// Holds information about the user for the current game instance.
	/// </summary>
	public static class UserCredentials
	{
		/// <summary>
		/// While this is true, the static constructor makes and saves a new ID on every run, and
		/// the saved ID is never read back.
		/// </summary>
		private static bool randomizeOnStart = true;

		public static System.Guid UserID { get; private set; }

		private static string _username;
		public static string Username
		{
			get => _username;
			set
			{
				_username = value;

				// Each assignment is written and saved to PlayerPrefs at once.
				PlayerPrefs.SetString("Username", _username);
				PlayerPrefs.Save();
			}
		}


		/// <summary>
		/// Runs once, on first use of the class, and loads the stored name or falls back to
		/// "Player".
		/// </summary>
		static UserCredentials()
		{
			_username = PlayerPrefs.GetString("Username", "Player");
			var savedUserID = PlayerPrefs.GetString("UserID", string.Empty);

			if (string.IsNullOrEmpty(savedUserID) || randomizeOnStart)
			{
				UserID = Guid.NewGuid();
				PlayerPrefs.SetString("UserID", UserID.ToString());
				PlayerPrefs.Save();
			}
			else
			{
				// The Guid constructor throws FormatException if the stored text is not a valid
				// GUID.
				UserID = new Guid(savedUserID);
			}
		}
	}
}
