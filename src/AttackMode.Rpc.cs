using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public partial class AttackMode
    {
        /// <summary>
        /// Only the owning client may change this player's weapon; the server writes weaponID and
        /// OnWeaponChanged picks it up on every peer that listens.
        /// </summary>
        [Rpc(SendTo.Server)]
        private void SetWeaponServerRpc(ItemID weaponId, RpcParams rpcParams = default)
        {
            if (rpcParams.Receive.SenderClientId != OwnerClientId)
                return;

            weaponID.Value = weaponId;
        }

        /// <summary>
        /// Reports the outcome of a fire request to the attacking player.
        /// </summary>
        [Rpc(SendTo.Owner)]
        private void AttackResultClientRpc(AttackResult result)
        {
            if (result.IsSuccess)
                DLogger.Log($"Attack: {result.Message}", this);
            else
                DLogger.LogWarning($"Attack: {result.Message}", this);
        }
    }
}
