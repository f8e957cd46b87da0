using System.Linq;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public partial class BuildMode
    {
        /// <summary>
        /// Share of the placement costs given back when a built structure is removed; a cancelled
        /// delivery gives back everything.
        /// </summary>
        private const float RemovalRefundRatio = 0.5f;

        /// <summary>
        /// Answers the owner's hover by writing netIsValidPlacement; an unknown tile is invalid.
        /// </summary>
        [Rpc(SendTo.Server)]
        private void RequestPlacementValidationServerRpc(int tileId, TileContentID id)
        {
            HexTile tile = targetPlanetSphere?.GetTile(tileId);
            if (tile == null)
            {
                netIsValidPlacement.Value = false;
                return;
            }

            ValidatePlacement(tile, id);
        }

        /// <summary>
        /// Validates again on the server, orders the delivery and, once it is accepted, takes the
        /// placement costs from the player's resources.
        /// </summary>
        [Rpc(SendTo.Server)]
        private void PlaceServerRpc(TileContentID id, int tileId, int rotationIndex)
        {
            HexTile tile = targetPlanetSphere?.GetTile(tileId);
            if (tile == null) return;

            TileContentData data = structureDatabase.GetStructureByID(id);
            ValidatePlacement(tile, id);
            if (!netIsValidPlacement.Value)
            {
                var (canHold, reason) = data?.Prefab != null ? tile.CanHoldContent(data.Prefab) : (false, "Unknown structure");
                DLogger.LogDev($"Placement of {data?.DisplayName ?? id.ToString()} on tile {tileId} refused: {(canHold ? "Not enough resources" : reason)}", this, LogCategory);
                return;
            }

            if (!StructureDeliveryManager.Instance.RequestStructureDelivery(id, tile, rotationIndex, OwnerClientId))
                return;

            foreach (ItemStack cost in data.PlacementCosts)
                player.PlayerResources.RemoveResource(cost.itemID, cost.quantity);

            DLogger.LogDev($"Delivering {data.DisplayName} to tile {tileId}, landing in {data.DeliveryTime} s", this, LogCategory);
        }

        /// <summary>
        /// Cancels a pending delivery of the structure on the tile (full refund) or despawns the built
        /// structure (partial refund). Does nothing when the tile holds neither.
        /// </summary>
        [Rpc(SendTo.Server)]
        private void RemoveServerRpc(int tileId, TileContentID id)
        {
            HexTile tile = targetPlanetSphere?.GetTile(tileId);
            if (tile == null) return;

            TileContentData data = structureDatabase.GetStructureByID(id);
            foreach (ITileContent content in tile.AllContents.ToArray())
            {
                if (content is PendingStructureProxy proxy && proxy.StructureID == id)
                {
                    StructureDeliveryManager.Instance.CancelDelivery(proxy.Args.DeliveryId);
                    RefundResources(data, 1f);
                    DLogger.LogDev($"Cancelled the delivery of {data.DisplayName} to tile {tileId}", this, LogCategory);
                    return;
                }

                if (content is IStructure structure && structure.ID == id && content is NetworkBehaviour networkContent)
                {
                    networkContent.NetworkObject.Despawn();
                    RefundResources(data, RemovalRefundRatio);
                    DLogger.LogDev($"Removed {data.DisplayName} from tile {tileId}", this, LogCategory);
                    return;
                }
            }
        }
    }
}
