using System.Collections.Generic;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public partial class StructureDeliveryManager
    {
        /// <summary>
        /// Shows a delivery on every peer: a drop pod flying the path from hub tile 0 to the target
        /// tile, timed by server time, and a hologram ghost on the target tile. Peers that cannot
        /// resolve both planets show nothing.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        private void NotifyVisualsClientRpc(StructureDeliveryArgs args, float travelTime, float serverStartTime)
        {
            TileContentData data = TileContentDatabase.Instance.GetStructureByID(args.StructureId);
            NetworkPlanet hubPlanet = PlanetManager.Instance.HubPlanet;
            NetworkPlanet targetPlanet = PlayerManager.Instance.GetPlayerPlanet(args.TargetPlayerId);
            if (data == null || data.Prefab == null || !hubPlanet || !targetPlanet
                || !hubPlanet.HexSphere.TryGetTile(0, out HexTile hubTile)
                || !targetPlanet.HexSphere.TryGetTile(args.TargetTileId, out HexTile targetTile))
                return;

            GameObject pod = CreateVisual(data.DropPodPrefab);
            deliveryVisuals[args.DeliveryId] = pod;

            // Without a ghost prefab of its own, the structure's prefab shows as the ghost.
            GameObject ghost = CreateVisual(data.PlacementGhostPrefab != null ? data.PlacementGhostPrefab : data.Prefab.gameObject);
            ghost.transform.SetParent(targetPlanet.transform, false);
            ghost.transform.SetPositionAndRotation(targetTile.WorldPosition, Quaternion.FromToRotation(Vector3.up, targetTile.Normal));
            foreach (Renderer r in ghost.GetComponentsInChildren<Renderer>())
                r.material = hologramMaterial;
            constructionGhosts[args.DeliveryId] = ghost;

            var path = new ProjectilePath(hubPlanet, hubTile, targetPlanet, targetTile)
                .WithSubdivisions(pathSubdivisions)
                .WithArcHeight(pathArcHeight);
            StartCoroutine(UpdatePodVisualCoroutine(pod, path, travelTime, serverStartTime));
        }

        /// <summary>
        /// Removes the pod and the ghost of a delivery that has landed.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        private void OnStructureLandedClientRpc(StructureDeliveryArgs args)
        {
            DLogger.LogDev($"{TileContentDatabase.Instance.GetStructureByID(args.StructureId)?.DisplayName} landed on tile {args.TargetTileId}", this, LogCategory);
            if (deliveryVisuals.Remove(args.DeliveryId, out GameObject pod))
                Destroy(pod);

            if (constructionGhosts.Remove(args.DeliveryId, out GameObject ghost))
                Destroy(ghost);
        }

        /// <summary>
        /// A copy of the prefab with its scripts and colliders stripped, so it only shows.
        /// </summary>
        private static GameObject CreateVisual(GameObject prefab)
        {
            GameObject visual = Instantiate(prefab);
            var parts = new List<Object>(visual.GetComponentsInChildren<MonoBehaviour>());
            parts.AddRange(visual.GetComponentsInChildren<Collider>());
            foreach (Object part in parts)
                Destroy(part);
            return visual;
        }
    }
}
