/*
 * Lets a networked player pick a target planet and fire its weapon at the hovered tile, while the
 * server owns the chosen target and weapon. The owner asks for changes through server RPCs that
 * check who sent them. The server then writes the network variables, and their change callbacks
 * set targetPlanet and currentWeapon on the owner and the server. While the action runs, the
 * primary input is hooked: pressing opens a hold bar, releasing early cancels it, and a finished
 * press sends a fire request that the server passes to the weapon manager.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(PlayerResources))]
    public partial class AttackMode : NetActionBehaviour, INetworkPlayerComponent
    {
        /// <summary>
        /// Only the server writes this; the owner asks for a change through SetWeaponServerRpc.
        /// </summary>
        private readonly NetworkVariable<ItemID> weaponID = new(writePerm: NetworkVariableWritePermission.Server);
        private readonly NetworkVariable<NetworkObjectReference> targetPlanetRef
            = new(writePerm: NetworkVariableWritePermission.Server);

        private PlayerResources playerResources;
        private ItemDatabase itemDatabase;

        private NetworkPlanet targetPlanet;
        private NetworkPlanet ownerPlanet;

        /// <summary>
        /// Stays null until weaponID changes to an item that is a WeaponItemData; FireAtTile does
        /// nothing while it is null.
        /// </summary>
        WeaponItemData currentWeapon;

        private void Awake()
        {
            enabled = false;

            itemDatabase = ItemDatabase.Instance;
            playerResources = GetComponent<PlayerResources>();
        }

        public void Initialize(NetworkPlayer player)
        {
            // Other clients return here, so their copies never track a target or weapon.
            if (!IsOwner && !IsServer)
                return;

            ownerPlanet = player.PlayerPlanet;

            targetPlanetRef.OnValueChanged += OnTargetChanged;
            weaponID.OnValueChanged += OnWeaponChanged;

            // A server-only instance stops here and just mirrors the variables.
            if (!IsOwner)
                return;

            // Listen to selection events
            InteractionManager.Instance.OnSelectedPlanetChanged += OnSelectedPlanetChanged;

            // Target the player's own planet initially
            NetworkPlanet playerPlanet = PlayerManager.Instance.GetPlayerPlanet(OwnerClientId);
            // Goes through the server, so targetPlanet is set only once OnTargetChanged runs; a
            // null planet is ignored.
            SetTargetPlanet(playerPlanet);
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();

            // The manager may already be gone during teardown, so the handler is removed only if
            // it still exists.
            if (InteractionManager.Instance != null)
            {
                InteractionManager.Instance.OnSelectedPlanetChanged -= OnSelectedPlanetChanged;
            }
        }

        public override void OnBegin()
        {
            IsDone = false;

            InputManager.Instance
                .RegisterActionCallback("Action_Primary", OnPrimaryActionStarted, InputActionPhase.Started);
            InputManager.Instance
                .RegisterActionCallback("Action_Primary", OnPrimaryActionCanceled, InputActionPhase.Canceled);
            InputManager.Instance
                .RegisterActionCallback("Action_Primary", OnPrimaryActionPerformed, InputActionPhase.Performed);
        }

        public override void OnUpdate()
        {
            if (!IsSpawned || !IsOwner || targetPlanet == null)
                return;

            if (InteractionManager.Instance.GetHoveredTile(targetPlanet.HexSphere, out HexTile tile))
            {
                // Looks the tile up again by ID on the target sphere and draws a red marker half a
                // unit upward.
                Vector3 tilePosition = targetPlanet.HexSphere.GetTile(tile.Data.ID).WorldPosition;

                Debug.DrawLine(
                    tilePosition,
                    tilePosition + (Vector3.up * 0.5f),
                    Color.red
                );
            }
        }

        public override void OnInterrupt()
        {
            // OnInterrupt and OnFinish both remove the same three callbacks that OnBegin
            // registers, so any change to those registrations must be made in all three places.
            IsDone = true;

            InputManager.Instance
                .UnregisterActionCallback("Action_Primary", OnPrimaryActionStarted, InputActionPhase.Started);
            InputManager.Instance
                .UnregisterActionCallback("Action_Primary", OnPrimaryActionCanceled, InputActionPhase.Canceled);
            InputManager.Instance
                .UnregisterActionCallback("Action_Primary", OnPrimaryActionPerformed, InputActionPhase.Performed);
        }

        public override void OnFinish()
        {
            IsDone = true;

            InputManager.Instance
                .UnregisterActionCallback("Action_Primary", OnPrimaryActionStarted, InputActionPhase.Started);
            InputManager.Instance
                .UnregisterActionCallback("Action_Primary", OnPrimaryActionCanceled, InputActionPhase.Canceled);
            InputManager.Instance
                .UnregisterActionCallback("Action_Primary", OnPrimaryActionPerformed, InputActionPhase.Performed);
        }

        private void SetTargetPlanet(NetworkPlanet planet)
        {
            // Skipping the current planet avoids a redundant RPC; targetPlanet is the local copy
            // of the server's choice.
            if (!IsOwner || planet == null || planet == targetPlanet)
                return;

            SetTargetPlanetServerRpc(planet.NetworkObject);
        }

        private void OnSelectedPlanetChanged(NetworkPlanet planet)
        {
            // A null selection, such as a deselect, keeps the current target.
            if (planet != null)
                SetTargetPlanet(planet);
        }

        private void OnTargetChanged(NetworkObjectReference oldRef, NetworkObjectReference newRef)
        {
            // If the reference can't be resolved, a dev warning is logged and the previous
            // targetPlanet is kept.
            if (newRef.TryGet(out NetworkObject planetObject))
            {
                targetPlanet = planetObject.GetComponent<NetworkPlanet>();
            }
            else
            {
                Logging.DLogger.LogDevWarning("Failed to get target planet from reference.", this);
            }
        }

        [Rpc(SendTo.Server)]
        private void SetTargetPlanetServerRpc(NetworkObjectReference planetRef, RpcParams rpcParams = default)
        {
            // Rejects requests from any client but the owner.
            if (rpcParams.Receive.SenderClientId != OwnerClientId)
                return;

            if (!planetRef.TryGet(out NetworkObject planetObject))
            {
                return;
            }

            // Only objects carrying a NetworkPlanet are accepted as targets.
            if (!planetObject.TryGetComponent<NetworkPlanet>(out _))
                return;

            targetPlanetRef.Value = planetRef;
        }

        public void SetWeapon(ItemID weaponId)
        {
            // Sends nothing when the weapon is unchanged.
            if (!IsOwner || weaponID.Value == weaponId)
                return;

            SetWeaponServerRpc(weaponId);
        }

        private void OnWeaponChanged(ItemID oldWeaponId, ItemID newWeaponId)
        {
            // An unknown ID or an item that isn't a weapon leaves the previous currentWeapon in
            // place.
            if (itemDatabase.TryGetData(newWeaponId, out var item) && item is WeaponItemData weapon)
            {
                currentWeapon = weapon;
            }
        }

        private void OnPrimaryActionStarted(InputAction.CallbackContext context)
        {
            // The bar lasts the Input System's default hold time. It is red if the action name
            // contains "secondary" and green otherwise.
            float holdTime = InputSystem.settings.defaultHoldTime;
            Color holdColor = context.action.name.ToLower().Contains("secondary")
                ? Color.red
                : Color.green;

            ActionBarEvents.RequestHold(holdTime, color: holdColor);
        }

        private void OnPrimaryActionCanceled(InputAction.CallbackContext context)
        {
            ActionBarEvents.CancelHold();
        }

        private void OnPrimaryActionPerformed(InputAction.CallbackContext context)
        {
            // Fires only in the performed phase and only once a target planet is known.
            if (!context.performed || targetPlanet == null)
                return;

            if (InteractionManager.Instance.GetHoveredTile(targetPlanet.HexSphere, out HexTile hoveredTile))
            {
                FireAtTile(hoveredTile.Data.ID);
            }
        }

        public void FireAtTile(int tileId)
        {
            if (!IsOwner || currentWeapon == null || targetPlanet == null)
                return;

            FireAtTileServerRpc(tileId);
        }

        [Rpc(SendTo.Server)]
        private void FireAtTileServerRpc(int tileId, RpcParams rpcParams = default)
        {
            ulong attackerId = rpcParams.Receive.SenderClientId;

            if (rpcParams.Receive.SenderClientId != OwnerClientId)
                return;

            // The server's copies of these are filled by the change callbacks subscribed in
            // Initialize.
            if (currentWeapon == null || targetPlanet == null)
                return;

            // The out attackUpdate is not used here; only the result is logged and sent back.
            AttackResult result = WeaponManager.Instance.RequestAttack(attackerId, currentWeapon.ItemID, targetPlanet, tileId, out var attackUpdate);
            Debug.Log($"Attack result: {result}");
            AttackResultClientRpc(result);
        }
    }
}
