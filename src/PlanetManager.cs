using System.Collections.Generic;
using ZenleVia.Logging;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Scene singleton that owns the planets' places in space. On the server it spawns the hub planet
    /// (the source of every delivery) and hands out player planets, each on its own free slot of a
    /// ring around the hub.
    /// </summary>
    public class PlanetManager : NetworkBehaviour
    {
        public static readonly DLogCategory LogCategory = new("PlanetManager", Color.cyan);

        public static PlanetManager Instance { get; private set; }

        [SerializeField] private NetworkPlanet hubPlanetPrefab;
        [SerializeField] private NetworkPlanet planetPrefab;
        [Tooltip("Distance between neighbouring planets.")]
        [SerializeField] private float planetSpacing = 40f;
        [Tooltip("Player planets on the first ring; each further ring holds as many more.")]
        [SerializeField] private int planetsPerRing = 6;

        /// <summary>Player planets by slot; a null entry is a free slot.</summary>
        private readonly List<NetworkPlanet> playerPlanets = new();

        /// <summary>The server's hub planet; null until the manager spawned it.</summary>
        public NetworkPlanet HubPlanet { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (!IsServer || hubPlanetPrefab == null) return;

            HubPlanet = Instantiate(hubPlanetPrefab, transform.position, Quaternion.identity);
            HubPlanet.gameObject.name = "Hub Planet";
            HubPlanet.NetworkObject.Spawn();
            DLogger.Log("Spawned the hub planet", LogCategory);
        }

        /// <summary>
        /// Instantiates a player planet at the first free slot and registers it. It is not spawned:
        /// the caller names, turns and spawns it.
        /// </summary>
        public NetworkPlanet CreatePlayerPlanet()
        {
            int slot = playerPlanets.IndexOf(null);
            if (slot < 0)
            {
                slot = playerPlanets.Count;
                playerPlanets.Add(null);
            }

            // Ring n (from 1) holds n * planetsPerRing slots at distance n * planetSpacing.
            int ring = 1, first = 0;
            while (slot >= first + ring * planetsPerRing)
            {
                first += ring * planetsPerRing;
                ring++;
            }
            float angle = 360f * (slot - first) / (ring * planetsPerRing);
            Vector3 position = transform.position + Quaternion.Euler(0f, angle, 0f) * Vector3.forward * (ring * planetSpacing);

            NetworkPlanet planet = Instantiate(planetPrefab, position, Quaternion.identity);
            playerPlanets[slot] = planet;
            return planet;
        }

        /// <summary>
        /// Frees the planet's slot; call before despawning it.
        /// </summary>
        public void UnregisterPlanet(NetworkPlanet planet)
        {
            int slot = playerPlanets.IndexOf(planet);
            if (slot >= 0) playerPlanets[slot] = null;
        }
    }
}
