/*
 * Handles structure deliveries on the server and shows them on clients. RequestStructureDelivery
 * validates the request, then either spawns the structure at once or reserves the target tile with
 * a proxy and starts a coroutine. That coroutine waits out the travel time, removes the proxy,
 * spawns the structure and notifies clients. Four dictionaries keyed by delivery id track the
 * running delivery, its coroutine, its flying pod and its construction ghost. CancelDelivery tears
 * these down and broadcasts the cancel. Clients place the pod by measuring elapsed time against
 * the server start time sent in the RPC.
 */
using System.Collections;
using System.Collections.Generic;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public partial class StructureDeliveryManager : NetworkBehaviour
    {
        public static readonly DLogCategory LogCategory = new("StructureDelivery", Color.yellow);

        /// <summary>
        /// Set by the first instance to wake, and any later duplicate destroys its own GameObject.
        /// </summary>
        public static StructureDeliveryManager Instance { get; private set; }

        [Header("Orbital Logistics Defaults")]
        [SerializeField] private int pathSubdivisions = 15;
        [SerializeField] private float pathArcHeight = 12f;

        [Header("Ghost Visuals")]
        [SerializeField] private Material hologramMaterial;

        // --- State Tracking ---
        private class ActiveDelivery
        {
            public StructureDeliveryArgs args;
            public PendingStructureProxy proxy;
            public Structure prefab;
        }

        /// <summary>
        /// An entry is added when a delivery's coroutine starts and removed when the structure
        /// lands or the delivery is canceled. CancelDelivery only acts on ids found here.
        /// </summary>
        private readonly Dictionary<ulong, ActiveDelivery> activeDeliveries = new();
        private readonly Dictionary<ulong, GameObject> deliveryVisuals = new();
        private readonly Dictionary<ulong, GameObject> constructionGhosts = new();
        private readonly Dictionary<ulong, Coroutine> activeDeliveryCoroutines = new(); 
        /// <summary>
        /// Starts at 1 and goes up by one for each delayed delivery. Instant spawns don't use an
        /// id.
        /// </summary>
        private ulong nextDeliveryId = 1;

        #region Lifecycle

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        #endregion

        #region Authority Logic (Server Side)

        /// <summary>
        /// Returns false, with nothing changed, if there is no hub planet, the hub has no tile 0,
        /// the structure id or its prefab is missing, the tile refuses the content, or the prefab
        /// is not a Structure.
        /// </summary>
        public bool RequestStructureDelivery(TileContentID structureId, HexTile targetTile, int rotationIndex, ulong targetPlayerId)
        {
            PlanetManager pm = PlanetManager.Instance;
            if (!pm.HubPlanet) return false;

            NetworkPlanet targetPlanet = targetTile.Planet;
            NetworkPlanet hubPlanet = pm.HubPlanet;

            // Hub tile 0 is the launch point for every delivery path.
            if (!hubPlanet.HexSphere.TryGetTile(0, out HexTile hubTile)) return false;

            TileContentData structureData = TileContentDatabase.Instance.GetStructureByID(structureId);
            if (structureData == null || structureData.Prefab == null) return false;

            PlacementContext ctx = structureData.Prefab.MakePlacementContext(targetTile, rotationIndex);
            
            var (canHold, reason) = targetTile.CanHoldContent(structureData.Prefab);
            if (!canHold)
            {
                DLogger.LogDev($"Placement rejected: {reason}", this, LogCategory);
                return false;
            }

            if (structureData.Prefab is not Structure prefab) return false;

            float travelTime = structureData.DeliveryTime;

            // A delivery time of 0.1 seconds or less skips the flight and places the structure
            // right away.
            if (travelTime <= 0.1f)
            {
                SpawnStructure(structureId, prefab, targetTile, ctx);
                return true;
            }
            else
            {
                // FootprintIds is not set here, so it is sent as an empty list.
                StructureDeliveryArgs args = new StructureDeliveryArgs
                {
                    DeliveryId = nextDeliveryId++,
                    StructureId = structureId,
                    TargetPlayerId = targetPlayerId,
                    TargetTileId = targetTile.Data.ID,
                    RotationIndex = rotationIndex
                };

                // The proxy occupies the target tile for the whole flight, so other placement
                // checks see the tile as taken.
                PendingStructureProxy proxy = new PendingStructureProxy(structureId, targetTile, ctx.Footprint, prefab, ctx, args);
                targetTile.AddContent(proxy);

                // StartCoroutine runs the coroutine up to its first yield, so the activeDeliveries
                // entry already exists when the handle is stored on the next line.
                Coroutine deliveryCoroutine = StartCoroutine(ProcessDeliveryCoroutine(args, proxy, prefab, hubPlanet, hubTile, targetPlanet, targetTile, travelTime));
                activeDeliveryCoroutines[args.DeliveryId] = deliveryCoroutine;
                
                return true;
            }
        }

        /// <summary>
        /// An id that isn't in activeDeliveries, such as one that has already landed, is ignored.
        /// </summary>
        public void CancelDelivery(ulong deliveryId)
        {
            if (activeDeliveries.TryGetValue(deliveryId, out ActiveDelivery delivery))
            {
                if (activeDeliveryCoroutines.TryGetValue(deliveryId, out Coroutine coroutine))
                {
                    StopCoroutine(coroutine);
                    activeDeliveryCoroutines.Remove(deliveryId);
                }

                // Frees the reserved tile so that it can hold other content again.
                delivery.proxy.OriginTile.RemoveContent(delivery.proxy);
                
                if (deliveryVisuals.TryGetValue(deliveryId, out GameObject flyingPod))
                {
                    Destroy(flyingPod);
                    deliveryVisuals.Remove(deliveryId);
                }
                
                if (constructionGhosts.TryGetValue(deliveryId, out GameObject ghost))
                {
                    Destroy(ghost);
                    constructionGhosts.Remove(deliveryId);
                }

                activeDeliveries.Remove(deliveryId);
                OnDeliveryCanceledClientRpc(deliveryId);
            }
        }


        private IEnumerator ProcessDeliveryCoroutine(StructureDeliveryArgs args, PendingStructureProxy proxy, Structure prefab, NetworkPlanet hubPlanet, HexTile hubTile, NetworkPlanet targetPlanet, HexTile targetTile, float travelTime)
        {
            var path = new ProjectilePath(hubPlanet, hubTile, targetPlanet, targetTile)
                .WithSubdivisions(pathSubdivisions)
                .WithArcHeight(pathArcHeight);

            // Server time is sent to clients so they can compute progress from the shared network
            // clock instead of their own frame timing.
            float serverStartTime = NetworkManager.Singleton.ServerTime.TimeAsFloat;
            NotifyVisualsClientRpc(args, travelTime, serverStartTime);

            activeDeliveries[args.DeliveryId] = new ActiveDelivery { args = args, proxy = proxy, prefab = prefab };

            float elapsed = 0f;
            // The server measures travel with local frame time and only decides when the structure
            // lands. The pod's motion comes from the client coroutine.
            while (elapsed < travelTime)
            {
                elapsed += Time.deltaTime;
                path.UpdatePath();
                yield return null;
            }

            // The reservation is removed before the real structure is placed on the same tile.
            proxy.OriginTile.RemoveContent(proxy);
            
            SpawnStructure(args.StructureId, prefab, targetTile, proxy.Context);
            OnStructureLandedClientRpc(args);

            activeDeliveries.Remove(args.DeliveryId);
            activeDeliveryCoroutines.Remove(args.DeliveryId);
        }

        private void SpawnStructure(TileContentID id, Structure prefab, HexTile tile, PlacementContext ctx)
        {
            Structure structure = Instantiate(prefab);
            // Initialize runs before Place, so the structure knows its content id when it is
            // placed.
            structure.Initialize(id);
            structure.Place(ctx);
        }

        #endregion

        #region Authority Logic (Client Side)

        /// <summary>
        /// Moves a pod along the path until it arrives or is destroyed. Example: 3 of 6 seconds
        /// elapsed gives t = 0.5.
        /// </summary>
        private IEnumerator UpdatePodVisualCoroutine(GameObject pod, ProjectilePath path, float travelTime, float serverStartTime)
        {
            while (pod != null)
            {
                float now = (float)NetworkManager.Singleton.ServerTime.Time;
                float elapsed = now - serverStartTime;
                float t = travelTime > 0f ? Mathf.Clamp01(elapsed / travelTime) : 1f;

                Vector3 pos = path.SamplePoint(t);
                // The point sampled 0.01 further along sets the heading. At t = 1 both samples are
                // the same point, so the previous rotation is kept.
                Vector3 ahead = path.SamplePoint(Mathf.Min(t + 0.01f, 1f));

                pod.transform.position = pos;
                if (ahead != pos)
                {
                    Vector3 dir = (ahead - pos).normalized;
                    // Turns the pod so that its local down axis points along the direction of
                    // travel.
                    pod.transform.rotation = Quaternion.FromToRotation(Vector3.down, dir);
                }

                path.UpdatePath();

                if (t >= 1f) yield break;

                yield return null;
            }
        }

        #endregion

        #region Client RPCs

        /// <summary>
        /// Also runs on the host, after the server-side cleanup has already removed these entries.
        /// The lookups then find nothing, so running it a second time does no harm.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        private void OnDeliveryCanceledClientRpc(ulong deliveryId)
        {
            if (deliveryVisuals.TryGetValue(deliveryId, out GameObject flyingPod))
            {
                Destroy(flyingPod);
                deliveryVisuals.Remove(deliveryId);
            }
            
            if (constructionGhosts.TryGetValue(deliveryId, out GameObject ghost))
            {
                Destroy(ghost);
                constructionGhosts.Remove(deliveryId);
            }
        }

        #endregion
    }
}
